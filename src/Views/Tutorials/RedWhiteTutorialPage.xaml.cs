/*
 * Code-behind for a tutorial page that loads its compiled XAML and binds it to a new
 * TutorialViewModel for each page instance.
 */
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelveLia.Models;

namespace MelveLia.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedWhiteTutorialPage : ContentPage
    {
        TutorialViewModel vm;

        public RedWhiteTutorialPage()
        {
            InitializeComponent();

            // The vm field and the XAML bindings share this one view model object.
            BindingContext = vm = new TutorialViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}

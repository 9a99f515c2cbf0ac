/*
 * Shows a compiled-XAML training page bound to its own new view model instance.
 */
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelveLia.Models;

namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuicideInterventionPage : ContentPage
    {
		ResponseTrainingViewModel vm;

        public SuicideInterventionPage()
        {
            InitializeComponent();
            BindingContext = vm = new ResponseTrainingViewModel();
            // Labels the back button shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "Back");

        }
    }
}

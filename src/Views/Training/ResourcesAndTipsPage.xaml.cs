/*
 * Builds the page's compiled XAML, then binds it to a new ResponseTrainingViewModel and sets its
 * back-button title.
 */
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesAndTipsPage : ContentPage
    {
        ResponseTrainingViewModel vm;

        public ResourcesAndTipsPage()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the XAML bindings resolve against this instance,
            // which the field also keeps.
            BindingContext = vm = new ResponseTrainingViewModel();

            NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}

/*
 * Builds this page from its compiled XAML, binds it to a new response-training view model, and
 * sets the back-button text shown on pages pushed from here.
 */
namespace MelveLia.Views.Training {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using MelveLia.ViewModels;
    using MelveLia.Models;
    using MelveLia.Helpers;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedWhiteSmokeTrainingPage : ContentPage {
        ResponseTrainingViewModel vm;
        public RedWhiteSmokeTrainingPage () {
            InitializeComponent ();
            // The field and BindingContext hold the same instance, so code in this class works on
            // the view model that the XAML bindings read.
            BindingContext = vm = new ResponseTrainingViewModel( );

            NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}

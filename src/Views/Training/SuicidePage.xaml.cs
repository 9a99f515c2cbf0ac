/*
 * Displays a compiled-XAML training page bound to a view model created for each page instance.
 */
using MelveLia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuicidePage : ContentPage
    {
        ResponseTrainingViewModel vm;

        public SuicidePage()
        {
            InitializeComponent();
            // The field and BindingContext hold the same view model object.
            BindingContext = vm = new ResponseTrainingViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");

        }
    }
}

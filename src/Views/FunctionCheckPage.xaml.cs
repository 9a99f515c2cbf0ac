/*
 * Sets up the function check page with a new view model and, on a first visit, stores a tutorial
 * flag in the persisted app properties and shows an intro popup.
 */
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionCheckPage : ContentPage
    {
        private FunctionCheckViewModel vm;
        public FunctionCheckPage()
        {
            InitializeComponent();
            this.Title = "Function Check";
            // The view model is kept in vm and also used as the binding context.
            this.BindingContext = vm = new FunctionCheckViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");

            bool functionalCheckIntro = false;
            // A missing key leaves the flag false, which counts as a first visit.
            if (Application.Current.Properties.ContainsKey("FunctionCheckTutorial"))
            {
                functionalCheckIntro = (bool)Application.Current.Properties["FunctionCheckTutorial"];
            }
            if (functionalCheckIntro == false)
            {
                // Storing true makes later page constructions skip the popup.
                Application.Current.Properties.Add("FunctionCheckTutorial", true);
                Application.Current.SavePropertiesAsync();
                PopupNavigation.Instance.PushAsync(new FunctionCheckPopupView(), true);
            }
        }
    }
}

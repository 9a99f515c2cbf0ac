/*
 * Presents a compiled-XAML training page bound to a view model built in its constructor.
 */
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuicideWarningSignPage : ContentPage
    {
        ResponseTrainingViewModel vm;

        public SuicideWarningSignPage()
        {
            InitializeComponent();
			BindingContext = vm = new ResponseTrainingViewModel();
			// Affects pages navigated to from here, not this page's own back button.
			NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}

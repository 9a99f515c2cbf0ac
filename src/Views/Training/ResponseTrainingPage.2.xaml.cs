using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResponseTrainingPage : ContentPage
    {
        ResponseTrainingViewModel vm;

        /// <summary>
        /// Markup is compiled ahead of time, so InitializeComponent must run before anything
        /// touches named elements or bindings.
        /// </summary>
        public ResponseTrainingPage()
        {
            InitializeComponent();
            BindingContext = vm = new ResponseTrainingViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");

        }
                
    }
}

/*
 * Shows a training menu page bound to a new ResponseTrainingViewModel, whose click handlers each
 * push one of three training or resource pages onto the current navigation stack.
 */
using System;
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Training
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResponseTrainingPage : ContentPage
    {
        ResponseTrainingViewModel vm;

        public ResponseTrainingPage()
        {
            InitializeComponent();
            // The field and the binding context hold the same instance, so code-behind and XAML
            // bindings share one view model's state.
            BindingContext = vm = new ResponseTrainingViewModel();
            // Sets the back button caption that pages pushed from here show for returning to this
            // page.
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        /// <summary>
        /// These handlers are async void to fit the event signature, so any exception from
        /// PushAsync is not caught here.
        /// </summary>
        async void btnRedWhiteSmoke_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RedWhiteSmokeTrainingPage());
        }

        async void btnResourceTips_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ResourcesAndTipsPage());
        }

        async void btnWarningSigns_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SuicideWarningSignPage());
        }
    }
}

/*
 * Menu page whose click handlers each push a newly built tutorial page onto the navigation stack,
 * so that page opens above this one.
 */
using System;
using MelveLia.Views.Tutorials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppTutorialsPage : ContentPage
    {
        public AppTutorialsPage()
        {
            InitializeComponent();
            // Sets the back-button text that pages pushed from here show when returning to this
            // menu.
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        /// <summary>
        /// Each tap builds a new page instance, so nothing carries over between visits to a
        /// tutorial.
        /// </summary>
        async void RedWhiteTutorial_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RedWhiteTutorialPage());
        }

        async void FunctionCheckTutorial_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new FunctionCheckInfoPage());
        }

        async void RadioCheckTutorial_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RadioCheckTutorialPage());
        }
    }
}

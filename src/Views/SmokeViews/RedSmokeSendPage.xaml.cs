/*
 * Popup that sends a "red" smoke signal through the view model as soon as it is built, then routes
 * the user onward once closed. Each button sets the shared static flags and pops the popup, and
 * the Popped handler reads them to push a function check or support page onto the main detail
 * stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using MelveLia.ViewModels;

namespace MelveLia.Views.SmokeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedSmokeSendPage : PopupPage
    {
        /// <summary>
        /// Static so values set by a button are still there when the Popped handler runs.
        /// </summary>
        private static bool goToSupport = false;
        private static bool newClose = false;
        private MelveLiaViewModel vm;

		private MainPage RootPage => Application.Current.MainPage as MainPage;

		public RedSmokeSendPage()
        {
            InitializeComponent();
            BindingContext = vm = new MelveLiaViewModel();
            SendSmoke();
            PopupNavigation.Instance.Popped += async (sender, e) =>
            {
                // Only button closes set newClose, so closing the popup any other way navigates
                // nowhere.
                if (e.Page is RedSmokeSendPage && newClose)
                {
                    newClose = false;
                    if (!goToSupport)
                    {
                        await RootPage.Detail.Navigation.PushAsync(new FunctionCheckPage());
                    }
                    else
                    {
                        goToSupport = false;
                        await RootPage.Detail.Navigation.PushAsync( new SupportPage());
                    }
                }
            };
        }
        private async void SendSmoke()
        {
            await vm.SendSmoke("red");
        }

        private async void GetImmediateSupport_Clicked(object sender, EventArgs e)
        {
            newClose = true;
            goToSupport = true;
            // Flags are set first because popping raises the handler that reads them.
            await PopupNavigation.Instance.PopAsync();
        }

        private async void CloseSmokeSignal_Clicked(object sender, EventArgs e)
        {
            newClose = true;
            goToSupport = false;
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

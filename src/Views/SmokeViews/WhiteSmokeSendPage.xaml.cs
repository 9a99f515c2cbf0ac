/*
 * Shows a popup that sends a "white" smoke signal as soon as it is built, through a new view model
 * that is also its binding context. Two buttons close the popup and open a follow-up page on the
 * root page's detail navigation, and one only closes it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelveLia.ViewModels;
using System.Xml.Serialization;

namespace MelveLia.Views.SmokeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhiteSmokeSendPage : PopupPage
    {
        MelveLiaViewModel vm;
        /// <summary>
        /// Read on each access, so it uses whatever main page the application holds when a button
        /// is clicked.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public WhiteSmokeSendPage()
        {
            InitializeComponent();
            BindingContext = vm = new MelveLiaViewModel();
            // SendSmoke is async void, so the constructor returns without waiting for the send to
            // finish.
            SendSmoke();
        }

        private async void SendSmoke()
        {
            await vm.SendSmoke("white");
        }

        private async void FunctionCheck_Clicked(object sender, EventArgs e)
        {
            // The popup is dismissed before the new page is pushed.
            await PopupNavigation.Instance.PopAsync(true);
            await RootPage.Detail.Navigation.PushAsync(new FunctionCheckPage());
        }

        private async void GetImmediateSupport_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            await RootPage.Detail.Navigation.PushAsync(new SupportPage());
        }

        private async void CloseSmokeSignal_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}

/*
 * Shows a popup alert for a smoke-signal chat message, with the message's local date, time and
 * sender nickname. Each button first closes the popup, then either opens the squad chat, goes to
 * the response training page through the main page's menu navigation, or does nothing more.
 */
using MelveLia.Models;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.SmokeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhiteSmokeAlertPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;
        public ChatModel SmokeMessage { get; set; }
        public WhiteSmokeAlertPage(ChatModel smokeMessage)
        {
            InitializeComponent();
            // Must be set before LoadAlert, which reads it.
            SmokeMessage = smokeMessage;
            LoadAlert();
        }
        private void LoadAlert()
        {
            // Converts the creation time to local time, so 5 March shows as "Tuesday March 5" and
            // 2 PM as "2:00 PM".
            CreationDate.Text = SmokeMessage.Created.ToLocalTime().ToString("dddd MMMM d");
            CreationTime.Text = SmokeMessage.Created.ToLocalTime().ToString("h:mm tt");
            UserNickname.Text = SmokeMessage.UserNickname;
        }
        async void GoToSquadChat_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            // Pushes onto the detail page's own navigation stack.
            await RootPage.Detail.Navigation.PushAsync(new Views.SquadChatPage());
        }
        async void HowToHelp_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            await RootPage.NavigateFromMenu((int)MenuItemType.ResponseTrainingPage);
        }
        async void CloseSmokeSignal_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

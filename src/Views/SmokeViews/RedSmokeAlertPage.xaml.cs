/*
 * Shows a popup alert for one chat message, with its local date and time, the sender's nickname
 * and, when the message has coordinates, a map centred on them with a single pin. Each button
 * first closes the popup, then opens squad chat, opens the tutorials menu item on the root page,
 * or does nothing more. Tapping the map opens the pinned spot in an external map app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using MelveLia.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace MelveLia.Views.SmokeViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedSmokeAlertPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The cast yields null when the app's main page is not a MainPage.
        /// </summary>
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public ChatModel SmokeMessage { get; set; }

        public RedSmokeAlertPage(ChatModel smokeMessage)
        {
            InitializeComponent();

            SmokeMessage = smokeMessage;

            // Must run after InitializeComponent, which creates the named controls, and after
            // SmokeMessage is set.
            LoadAlert();
        }

        void LoadAlert()
        {
            // With an en-US culture this gives text like "Tuesday March 5" and "3:07 PM".
            CreationDate.Text = SmokeMessage.Created.ToLocalTime().ToString("dddd MMMM d");
            CreationTime.Text = SmokeMessage.Created.ToLocalTime().ToString("h:mm tt");
            UserNickname.Text = SmokeMessage.UserNickname;


            // Only Latitude is checked; Longitude is cast below on the assumption that it is set
            // whenever Latitude is.
            if (SmokeMessage.Latitude == null)
            {
                SmokeSignalMap.IsVisible = false;

                return;
            }

            SmokeSignalMap.IsVisible = true;

            var location = new Position((double)SmokeMessage.Latitude, (double)SmokeMessage.Longitude);

            // Shows a region 30 miles around the sender.
            SmokeSignalMap.MoveToRegion(MapSpan.FromCenterAndRadius(location, Distance.FromMiles(30)));

            var pin = new Pin
            {
                Label = SmokeMessage.UserNickname,
                Position = location
            };

            SmokeSignalMap.Pins.Add(pin);
        }

        async void GoToSquadChat_Clicked(object sender, EventArgs e)
        {
            // The popup is removed before pushing, so the new page is not left under it.
            await PopupNavigation.Instance.PopAsync();

            await RootPage.Detail.Navigation.PushAsync(new SquadChatPage());
        }

        async void HowToHelp_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();

            await RootPage.NavigateFromMenu((int)MenuItemType.AppTutorials);
        }

        async void SmokeSignalMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            var map = (Xamarin.Forms.Maps.Map)sender;

            // Relies on the one pin added in LoadAlert; the map is only visible when that pin
            // exists.
            var pinName = map.Pins[0].Label;
            var latitude = map.Pins[0].Position.Latitude;
            var longitude = map.Pins[0].Position.Longitude;

            // Uses the Google Maps app if its URL scheme can be opened, and the platform's default
            // map app otherwise.
            if (await Launcher.CanOpenAsync("comgooglemaps://"))
            {
                await Launcher.OpenAsync(string.Format("comgooglemaps://?q={0}, {1}({2}", latitude, longitude, pinName));
            }
            else
            {
                await Xamarin.Essentials.Map.OpenAsync(latitude, longitude, new MapLaunchOptions { Name = pinName });
            }
        }

        async void CloseSmokeSignal_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

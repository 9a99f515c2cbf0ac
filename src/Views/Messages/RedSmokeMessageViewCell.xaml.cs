/*
 * Shows a chat message cell whose map reveals the sender's location when the bound ChatModel has a
 * latitude. On appearing, the cell schedules a one-off step that centres the map and adds a pin
 * labelled with the nickname. A later tap reads that pin back to open an external map app, so the
 * click handler depends on the appearing handler having added it.
 */
using MelveLia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedSmokeMessageViewCell : ViewCell
    {
        public RedSmokeMessageViewCell()
        {
            InitializeComponent();
        }

        private async void SmokeSignalMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            var map = (Xamarin.Forms.Maps.Map)sender;

            // Pins[0] exists only once the timer in RedSmokeViewCell_Appearing has fired.
            var pinName = map.Pins[0].Label;
            double latitude = map.Pins[0].Position.Latitude;
            double longitude = map.Pins[0].Position.Longitude;

            // Prefers the Google Maps app when its URL scheme can be opened; otherwise
            // Xamarin.Essentials opens the platform's default map app.
            if (await Launcher.CanOpenAsync("comgooglemaps://"))
            {
                await Launcher.OpenAsync(
                    $"comgooglemaps://?q={latitude}, {longitude}({pinName}");
            }
            else
            {
                await Xamarin.Essentials.Map.OpenAsync(latitude, longitude, new MapLaunchOptions
                {
                    Name = pinName
                });
            }
        }

        private void RedSmokeViewCell_Appearing(object sender, System.EventArgs e)
        {
            var cell = (ViewCell)sender;
            var SmokeMessage = cell.BindingContext as ChatModel;

            if (SmokeMessage != null)
            {
                // A null latitude hides the map; the casts below assume Longitude is set whenever
                // Latitude is.
                if (SmokeMessage.Latitude == null)
                {
                    SmokeSignalMap.IsVisible = false;
                }
                else
                {
                    SmokeSignalMap.IsVisible = true;
                    Device.StartTimer(System.TimeSpan.FromMilliseconds(250), () =>
                    {
                        var position = new Position((double)SmokeMessage.Latitude, (double)SmokeMessage.Longitude);
                        SmokeSignalMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(30)));
                        SmokeSignalMap.Pins.Add(new Pin
                        {
                            Label = SmokeMessage.UserNickname,
                            Position = position
                        });

                        // Returning false stops the timer, so this runs once per appearance.
                        return false;
                    });
                }
            }
        }
    }
}

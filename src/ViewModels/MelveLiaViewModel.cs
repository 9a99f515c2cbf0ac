/*
 * Sends smoke alerts from the user to the active squad and attaches the device location only to
 * red ones. SendSmoke builds a JSON body of user, squad, color and coordinates, then posts it with
 * the static client, whose Authorization header each constructor sets from App.IdToken. Location
 * and network failures are caught and logged, and any outcome other than a success status ends in
 * an alert to the user.
 */
using Newtonsoft.Json;
using MelveLia.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
namespace MelveLia.ViewModels
{
    public class MelveLiaViewModel : BaseViewModel
    {
        private ChatModel _smokeMessage = new ChatModel();
        public ChatModel SmokeMessage
        {
            get => _smokeMessage;
            set
            {
                _smokeMessage = value;
                NotifyPropertyChanged("SmokeMessage");
            }
        }
        /// <summary>
        /// Captured once at construction. DateTime.Now is already local, so ToLocalTime leaves the
        /// value unchanged.
        /// </summary>
        public DateTime CurrentDate { get; set; } = DateTime.Now.ToLocalTime();
        private static readonly HttpClient client = new HttpClient();
        public MelveLiaViewModel()
        {
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
        }

        /// <summary>
        /// Posts a white or red smoke alert to the active squad. Only red requests the device
        /// location. Other colors, and a red alert whose location lookup returns null, send 0 for
        /// both coordinates. The user is told when the alert did not reach the squad.
        /// </summary>
        public async Task SendSmoke(string color)
        {
            double latitude = 0;
            double longitude = 0;
            // Stays false unless the POST returns a success status, so every caught exception and
            // every error status reaches the alert below.
            bool sent = false;

            try
            {
                if (color == "red")
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                    // When location cannot be used, this throws FeatureNotSupportedException,
                    // FeatureNotEnabledException or PermissionException. These are caught below,
                    // so in that case the red alert is not posted at all, rather than posted with
                    // zeros.
                    var location = await Geolocation.GetLocationAsync(request);

                    if (location != null)
                    {
                        latitude = location.Latitude;
                        longitude = location.Longitude;
                    }
                }

                var parms = new Dictionary<string, string>
                {
                    { "user", App.UserGuid },
                    { "squad", App.ActiveSquad.Guid },
                    { "smoke", color },
                    { "latitude", latitude.ToString(CultureInfo.InvariantCulture) },
                    { "longitude", longitude.ToString(CultureInfo.InvariantCulture) }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage postResponse = await client.PostAsync(App.ApiEndpointUrl + "squad/smoke", messageBody);
                sent = postResponse.IsSuccessStatusCode;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Console.WriteLine(fnsEx.Message);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                Console.WriteLine(fneEx.Message);
            }
            catch (PermissionException pEx)
            {
                Console.WriteLine(pEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Sits outside the try, so the alert also follows a caught exception.
            if (!sent)
            {
                await App.Current.MainPage.DisplayAlert("Smoke Signal Not Sent", "Your smoke signal did not reach your squad. Please verify you have a network connection and try again.", "OK");
            }
        }
    }
}

/*
 * Fetches the profile by App.CognitoId, passes its Guid to App.SetActiveUser, and posts edits back
 * as a flat JSON object. Loading sits behind the IsBusy guard and prints its errors. Saving has
 * neither the guard nor a catch, so a failed request or a non-success status reaches the caller as
 * an exception, after IsBusy has been cleared.
 */
using MelveLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelveLia.ViewModels
{
    /// <summary>
    /// The signed-in user's profile, found on the back end by App.CognitoId.
    /// </summary>
    public class UserProfileViewModel : BaseViewModel
    {
        private UserProfileModel _userProfile = new UserProfileModel();
        public UserProfileModel UserProfile
        {
            get => _userProfile;
            set
            {
                _userProfile = value;
                NotifyPropertyChanged("UserProfile");
            }
        }
        private bool _showNav = false;
        public bool ShowNav
        {
            get => _showNav;
            set
            {
                _showNav = value;
                NotifyPropertyChanged("ShowNav");
            }
        }
        /// <summary>
        /// 51 codes: the 50 states plus DC, ordered by name rather than by code, so AL comes before
        /// AK and DC sits between DE and FL.
        /// </summary>
        public List<string> States { get; } = new List<string>
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS",
            "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC",
            "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY"
        };
        public Command LoadUserProfileCommand { get; set; }
        private static readonly HttpClient client = new HttpClient();
        public UserProfileViewModel()
        {
            // Sets the raw token as the Authorization value on the client shared by all instances
            // of this class.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
            LoadUserProfileCommand = new Command(async () => await ExecuteLoadUserProfileCommand());
        }
        public async Task ExecuteLoadUserProfileCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                HttpResponseMessage profileResponse = await client.GetAsync(App.ApiEndpointUrl + "user?cognito=" + App.CognitoId);
                string responseBody = await profileResponse.Content.ReadAsStringAsync();
                UserProfile = JsonConvert.DeserializeObject<UserProfileModel>(responseBody);
                // Runs only after the profile has been parsed, so a request that fails never
                // changes the active user.
                await App.SetActiveUser(UserProfile.Guid);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public async Task SaveProfile()
        {
            // There is no IsBusy check here, so two overlapping saves both post.
            IsBusy = true;
            try
            {
                // Null fields are sent as JSON null. A ServiceDate of 1 May 2010 with Unspecified
                // kind is sent as "2010-05-01T00:00:00.0000000", with no offset.
                var parms = new Dictionary<string, string>
                {
                    { "user", UserProfile.Guid },
                    { "name", UserProfile.Name },
                    { "email", UserProfile.Email },
                    { "city", UserProfile.City },
                    { "state", UserProfile.State },
                    { "serviceDate", UserProfile.ServiceDate?.ToString("o") },
                    { "rank", UserProfile.Rank }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage messageResponse = await client.PostAsync(App.ApiEndpointUrl + "user", messageBody);
                // Throws HttpRequestException for any non-2xx status; the finally block still
                // clears IsBusy.
                messageResponse.EnsureSuccessStatusCode();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

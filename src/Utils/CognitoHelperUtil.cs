using MelveLia.Models;
using MelveLia.ViewModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MelveLia.Utils
{
    /// <summary>
    /// Calls the hosted sign-in at LoginViewModel.UserPoolDomain: the token endpoint for the code
    /// and refresh grants, the user info endpoint and logout.
    /// </summary>
    public static class CognitoHelperUtil
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static async Task<OAuthToken> GetAccessTokenFromCode(string path, string code)
        {
            return await RequestToken(path, "grant_type=authorization_code&code=" + code + "&redirect_uri=" + new LoginViewModel().RedirectUri);
        }

        public static async Task<OAuthToken> GetRefreshToken(string path, string refreshToken)
        {
            return await RequestToken(path, "grant_type=refresh_token&refresh_token=" + refreshToken);
        }

        private static async Task<OAuthToken> RequestToken(string path, string grant)
        {
            LoginViewModel vm = new LoginViewModel();
            var body = new StringContent(grant + "&client_id=" + vm.ClientId, Encoding.UTF8, "application/x-www-form-urlencoded");
            HttpResponseMessage response = await client.PostAsync(vm.UserPoolDomain + path, body);
            return JsonConvert.DeserializeObject<OAuthToken>(await response.Content.ReadAsStringAsync());
        }

        public static async Task<UserInfoModel> GetAccessToken(string path, string accessToken)
        {
            LoginViewModel vm = new LoginViewModel();
            var request = new HttpRequestMessage(HttpMethod.Get, vm.UserPoolDomain + path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            HttpResponseMessage response = await client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<UserInfoModel>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Ends the hosted session. A failure is only printed, so the callers still clear the
        /// session on the phone when the sign-in service is out of reach.
        /// </summary>
        public static async Task Logout()
        {
            try
            {
                LoginViewModel vm = new LoginViewModel();
                await client.GetAsync(vm.UserPoolDomain + "/logout?client_id=" + vm.ClientId + "&logout_uri=" + vm.RedirectUri);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}

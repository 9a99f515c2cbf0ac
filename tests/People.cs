// Test people: a person signing in on the stand-in's hosted login page, the app user taken through the
// app's own first-run pages to home, and squad mates who use the back end from their own phones.
using System.Net;
using System.Text;
using System.Text.Json;
using MelveLia.Host;
using MelveLia.Server;
using MelveLia.Views;
using MelveLia.Views.Tutorials;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    /// <summary>
    /// These are shared helpers for tests and mates. Wait and Press back PhoneTest's WaitForPage
    /// and Click.
    /// </summary>
    public static class People
    {
        /// <summary>
        /// Redirects are turned off so that the 302 from the login form reaches the caller, and its
        /// Location header can be read.
        /// </summary>
        private static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        // What the hosted login page sends the web view after the person entered a user name and e-mail.
        public static string SignInRedirect(StandInServer server, string user, string email)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "username", user }, { "email", email } });
            var response = http.PostAsync(server.Url + "/login?response_type=code&client_id=YOUR_CLIENT_ID&redirect_uri=melvelia://&state=signedIn", form).Result;
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            return response.Headers.GetValues("Location").First();
        }

        // Accepts the EULA (with the subscription bought), signs in, saves the profile, finishes the tutorial.
        public static HomePage SignInToHome(StandInServer server, string user, string email, string platform = "Android")
        {
            // Both subscription plans are recorded as bought before the app starts.
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription");
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription.year");
            // Each call runs the app on a new temporary folder of its own, not the test's
            // DataFolder.
            Phone.Start(Path.Combine(Path.GetTempPath(), "melvelia-tests", Guid.NewGuid().ToString("N")), platform);
            Press(Wait<InitialDisclaimer>(), "ACCEPT");
            SignIn(server, Wait<LoginPage>(), user, email);
            var profile = Wait<UserProfilePage>();
            // The e-mail must be filled from sign-in before the name is typed. Setting only the
            // name is then enough for SAVE to go on to the tutorial.
            Assert.True(Phone.WaitFor(() => Phone.Find<Entry>(profile, "UserProfileEmail").Text == email));
            Phone.SetText(Phone.Find<Entry>(profile, "UserProfileName"), user);
            Press(profile, "SAVE");
            Press(Wait<RedWhiteTutorialPage>(), "GOT IT");
            var home = Wait<HomePage>();
            // Home is returned only once its view model has stopped loading.
            Assert.True(Phone.WaitFor(() => !((Views.HomeViewModel)home.BindingContext).IsBusy));
            return home;
        }

        public static void SignIn(StandInServer server, LoginPage login, string user, string email)
        {
            // The web view is handed the login redirect as a navigation, as if the hosted page had
            // sent it there.
            Phone.Navigating(Phone.Find<WebView>(login, "CognitoLogin"), SignInRedirect(server, user, email));
        }

        public static T Wait<T>(int timeoutMs = 10000) where T : Page
        {
            // On timeout the message names the expected page and the page shown.
            Assert.True(Phone.WaitFor(() => Phone.CurrentPage is T, timeoutMs), $"expected {typeof(T).Name}, shown: {Phone.CurrentPage?.GetType().Name}");
            return (T)Phone.CurrentPage;
        }

        public static void Press(Element root, string text)
        {
            var button = Phone.FindByText<Button>(root, text);
            Assert.True(button != null, $"no button \"{text}\" on {root.GetType().Name}");
            Phone.Click(button);
        }
    }

    // A squad mate on another phone: signs in on the hosted page and calls the back end directly.
    public sealed class Mate
    {
        /// <summary>
        /// This client keeps the default handler, unlike People.http.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly StandInServer server;

        public Mate(StandInServer server, string user, string email)
        {
            this.server = server;
            People.SignInRedirect(server, user, email);
            Guid = Get("user?cognito=" + user).GetProperty("Guid").GetString();
            Post("user", "name", user);
        }

        public string Guid { get; }

        public string CreateSquad(string name, string nickname) =>
            Post("squad", "operation", "create", "name", name, "nickname", nickname).GetProperty("Guid").GetString();

        public void Invite(string squad, string email) => Post("squad", "operation", "invite", "squad", squad, "email", email);

        public void Join(string squad, string nickname) => Post("squad", "operation", "join", "squad", squad, "nickname", nickname);

        public void Say(string squad, string message) => Post("squad/message", "squad", squad, "message", message);

        /// <summary>
        /// Latitude and longitude are sent only when exactly two strings are given. With none, one
        /// or three, both are left out.
        /// </summary>
        public void Smoke(string squad, string color, params string[] location) =>
            Post("squad/smoke", new[] { "squad", squad, "smoke", color }.Concat(location.Length == 2 ? new[] { "latitude", location[0], "longitude", location[1] } : new string[0]).ToArray());

        public void CheckIn(string squad) => Post("squad/checkin", "squad", squad);

        public JsonElement Get(string path)
        {
            // The call blocks on .Result and fails the test on any status outside the success
            // range.
            var response = http.GetAsync(server.Url + "/dev/" + path).Result;
            Assert.True(response.IsSuccessStatusCode, path + ": " + response.StatusCode);
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        }

        private JsonElement Post(string path, params string[] pairs)
        {
            // The pairs are read as key then value, so the count must be even or pairs[i + 1]
            // throws. A later key replaces an earlier one, "user" included.
            var body = new Dictionary<string, string> { { "user", Guid } };
            for (var i = 0; i < pairs.Length; i += 2)
            {
                body[pairs[i]] = pairs[i + 1];
            }
            var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = http.PostAsync(server.Url + "/dev/" + path, content).Result;
            Assert.True(response.IsSuccessStatusCode, path + ": " + response.StatusCode);
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        }
    }
}

// Jobs 4-6, 9 and 10 (issue 3): log in, token refresh, later starts, log out from the menu, push token.
using MelveLia.Host;
using MelveLia.Models;
using MelveLia.ViewModels;
using MelveLia.Views;
using MelveLia.Views.Tutorials;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    /// <summary>
    /// Drives the app through sign-in, token refresh, later starts, logout from the menu and
    /// push-token storage against the test server, then checks both the phone's saved properties
    /// and the server's records. Most tests begin with SignedIn, which calls Accepted to record
    /// purchases, start the app and accept the disclaimer, then signs in on the login page and
    /// waits for the profile page. Stored reads Application.Current.Properties on the phone's UI
    /// thread, and Owner looks a token up in one of the server store's dictionaries under its Gate
    /// lock. RestartWith rewrites and saves properties before restarting, so each later-start case
    /// begins from a chosen saved state.
    /// </summary>
    public sealed class SignInTests : PhoneTest
    {
        /// <summary>
        /// The login address the sign-in web view is expected to load again after a code is
        /// refused; it is compared with the server URL prepended.
        /// </summary>
        private const string CodeUrl = "/login?response_type=code&client_id=YOUR_CLIENT_ID&redirect_uri=melvelia://&state=signedIn";

        public SignInTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LogInStoresTheTokensAndOpensTheProfile()
        {
            // The restart makes the checks below read the properties as saved and loaded again,
            // not only as held in memory.
            SignedIn("ann");
            Phone.Restart();
            WaitForPage<UserProfilePage>();
            Assert.Equal("ann", Owner(Server.Store.IdTokens, Stored("IdToken")));
            Assert.Equal("ann", Owner(Server.Store.AccessTokens, Stored("AccessToken")));
            Assert.Equal("ann", Owner(Server.Store.RefreshTokens, Stored("RefreshToken")));
            Assert.Equal("ann", Stored("CognitoId"));
            // The expiration must lie more than 364 days ahead, so it was set close to one year
            // from sign-in.
            Assert.True((DateTime)Stored("TokenExpiration") > DateTime.Now.AddDays(364));
            // The refresh time must be about one hour from now; a window of 59 to 61 minutes
            // allows for the time the test takes.
            Assert.InRange((DateTime)Stored("RefreshTime"), DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            AssertNoErrors();
        }

        [Fact]
        public void ARefusedCodeAlertsAndShowsTheSignInPageForAnotherTry()
        {
            Accepted();
            var login = WaitForPage<LoginPage>();
            var web = Phone.Find<WebView>(login, "CognitoLogin");
            // Simulates the web view being redirected to the app's scheme with a code that the
            // server does not know, so the code exchange fails.
            Phone.Navigating(web, "melvelia://?code=bogus");
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Any(a => a.Title == "Login Error") && web.IsVisible));
            // The web view's source is read on the UI thread and must have been set back to the
            // login address so that the user can try again.
            Assert.Equal(Server.Url + CodeUrl, Phone.Run(() => ((UrlWebViewSource)web.Source).Url));
            Assert.Same(login, Phone.CurrentPage);

            // A second sign-in on the same page succeeds, which shows the refused code left the
            // page usable.
            People.SignIn(Server, login, "bob", "bob@example.org");
            WaitForPage<UserProfilePage>();
            Assert.Equal("bob", Stored("CognitoId"));
            AssertNoErrors();
        }

        [Fact]
        public void RefreshStoresNewTokens()
        {
            SignedIn("cal");
            var id = Stored("IdToken");
            var access = Stored("AccessToken");
            var refreshTime = (DateTime)Stored("RefreshTime");
            // Runs the refresh on the UI thread and blocks until it completes, so the stored
            // values below are already updated.
            Phone.RunAsync(App.RefreshAccessToken).Wait();
            Assert.NotEqual(id, Stored("IdToken"));
            Assert.NotEqual(access, Stored("AccessToken"));
            Assert.Equal("cal", Owner(Server.Store.IdTokens, Stored("IdToken")));
            Assert.Equal("cal", Owner(Server.Store.AccessTokens, Stored("AccessToken")));
            // The in-memory token the app uses must match the newly saved one.
            Assert.Equal(Stored("IdToken"), Phone.Run(() => App.IdToken));
            Assert.True((DateTime)Stored("RefreshTime") > refreshTime);
            AssertNoErrors();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ARefusedRefreshAlertsAndLogsOut(bool unreachable)
        {
            // The bool is appended as "False" or "True", so each theory case signs in a different
            // user on the shared server.
            SignedIn("dee" + unreachable);
            // Saves a refresh token the server does not know, then restarts, so the next refresh
            // is refused.
            RestartWith(("RefreshToken", "bogus"));
            WaitForPage<UserProfilePage>();
            // In the unreachable case the refresh request cannot reach any server, and it must
            // still end in the same alert and logout as an outright refusal.
            App.UserPoolDomain = unreachable ? Unreachable() : Server.Url;
            Phone.RunAsync(App.RefreshAccessToken).Wait();
            Assert.Contains(Phone.Alerts, a => a.Title == "Unable to Verify Access");
            WaitForPage<LoginPage>();
            // The logout removes the expiration, which is the property later starts check to
            // decide whether a session exists.
            Assert.Null(Stored("TokenExpiration"));
            AssertNoErrors();
        }

        [Fact]
        public void ResumingPastTheRefreshTimeRefreshes()
        {
            SignedIn("eve");
            var id = Stored("IdToken");
            // Sets the refresh time one minute in the past so that the resume below finds it due.
            Phone.Run(() => App.RefreshTime = DateTime.Now.AddMinutes(-1));
            Phone.Resume();
            // The refresh runs asynchronously after the resume, so the test polls until the stored
            // ID token changes.
            Assert.True(Phone.WaitFor(() => !Equals(id, Stored("IdToken"))));
            Assert.Equal("eve", Owner(Server.Store.IdTokens, Stored("IdToken")));
            // A successful refresh moves the refresh time about an hour forward again.
            Assert.True(Phone.WaitFor(() => App.RefreshTime > DateTime.Now.AddMinutes(59)));
            AssertNoErrors();
        }

        [Fact]
        public void ALaterStartWithEverythingDoneOpensHome()
        {
            SignedIn("fay");
            // Both the completed-profile flag and the tutorial flag are set, so the start skips
            // the profile and the tutorial and opens the home page inside MainPage.
            RestartWith(("ProfileCompleted", true), ("MelveLiaTutorial", true));
            WaitForPage<HomePage>();
            Assert.IsType<MainPage>(Phone.Run(() => Application.Current.MainPage));
            AssertNoErrors();
        }

        [Fact]
        public void LaterStartsOpenTheProfileOrTheTutorialOrLogOutWhenExpired()
        {
            SignedIn("gus");
            // A null value removes the key, so with the tutorial flag missing the start opens the
            // tutorial.
            RestartWith(("ProfileCompleted", true), ("MelveLiaTutorial", null));
            WaitForPage<RedWhiteTutorialPage>();
            // With the profile flag missing the start opens the profile page, even though the
            // tutorial is marked done.
            RestartWith(("ProfileCompleted", null), ("MelveLiaTutorial", true));
            WaitForPage<UserProfilePage>();
            // An expiration one minute in the past makes the start log out and show the login page
            // rather than the profile.
            RestartWith(("ProfileCompleted", true), ("TokenExpiration", DateTime.Now.AddMinutes(-1)));
            WaitForPage<LoginPage>();
            Assert.Null(Stored("TokenExpiration"));
            AssertNoErrors();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogoutFromTheMenuClearsTheSessionAndShowsTheLoginPage(bool unreachable)
        {
            // The user gets a squad on the back end before signing in, so the home page has squad
            // details to load and the logout has them to clear.
            new Mate(Server, "hal" + unreachable, "hal@example.org").CreateSquad("Alpha", "Hal");
            SignedIn("hal" + unreachable);
            RestartWith(("ProfileCompleted", true), ("MelveLiaTutorial", true));
            WaitForPage<HomePage>();
            // Waits until the home page has stored the squad and user, so the check after logout
            // shows they were removed and not merely never saved.
            Assert.True(Phone.WaitFor(() => (string)Stored("SquadName") == "Alpha" && Stored("UserGuid") != null));
            // Server logout count before the logout, so the check below counts only this test's
            // request.
            var logouts = Server.Store.Logouts;
            App.UserPoolDomain = unreachable ? Unreachable() : Server.Url;
            // The menu is the ListView named MelveLiaMenu on the root page's master, fetched on
            // the UI thread.
            var menu = Phone.Find<ListView>(Phone.Run(() => App.RootPage.Master), "MelveLiaMenu");
            // Selecting the Logout item triggers the logout the same way a tap would.
            Phone.Run(() => menu.SelectedItem = ((IEnumerable<MenuItemModel>)menu.ItemsSource).Single(i => i.Title == "Logout"));
            WaitForPage<LoginPage>();
            Assert.All(new[] { "TokenExpiration", "UserGuid", "SquadGuid", "SquadName" }, key => Assert.Null(Stored(key)));
            // The web view cookies must be cleared exactly once.
            Assert.Equal(1, Phone.CookieClears);
            // The server records a logout only when it can be reached; with an unreachable domain
            // the local session is cleared all the same.
            Assert.Equal(logouts + (unreachable ? 0 : 1), Server.Store.Logouts);
            AssertNoErrors();
        }

        [Theory]
        [InlineData("Android", "android")]
        [InlineData("iOS", "ios")]
        public void ThePushTokenIsKeptForTheUser(string platform, string type)
        {
            // The push token has to be set before sign-in so the app can read it.
            Phone.PushToken = "token-" + type;
            SignedIn("ivy-" + type, platform);
            // The user GUID arrives asynchronously after sign-in, and the device record below is
            // keyed by it.
            Assert.True(Phone.WaitFor(() => !string.IsNullOrEmpty(App.UserGuid)));
            Phone.RunAsync(App.StoreFirebaseToken).Wait();
            var device = Server.Store.Devices[Phone.Run(() => App.UserGuid)];
            // The server keeps the token together with the platform written in lower case, for
            // example "android" for the Android run.
            Assert.Equal(("token-" + type, type), (device.Token, device.Type));
            AssertNoErrors();
        }

        /// <summary>
        /// Records both subscription purchases with the billing plugin, starts the app on the given
        /// platform and accepts the disclaimer, leaving the login page open.
        /// </summary>
        private void Accepted(string platform = "Android")
        {
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription");
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription.year");
            Start(platform);
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
        }

        private void SignedIn(string user, string platform = "Android")
        {
            Accepted(platform);
            // Signs the user in on the login page, using the user name followed by a fixed domain
            // as the e-mail.
            People.SignIn(Server, WaitForPage<LoginPage>(), user, user + "@example.org");
            WaitForPage<UserProfilePage>();
        }

        private static object Stored(string key) =>
            Phone.Run(() => Application.Current.Properties.TryGetValue(key, out var value) ? value : null);

        private string Owner(Dictionary<string, string> tokens, object token)
        {
            // The server's threads write the store, so lookups are done under its Gate lock.
            lock (Server.Store.Gate)
            {
                // The token is cast to string and a null becomes an empty string, because
                // Dictionary.TryGetValue throws on a null key.
                return tokens.TryGetValue((string)token ?? "", out var user) ? user : null;
            }
        }

        // Edits the stored properties as an earlier run would have left them, then starts the app again.
        private static void RestartWith(params (string Key, object Value)[] changes)
        {
            // Runs on the UI thread and blocks until the properties are saved, so the restart sees
            // the edited values.
            Phone.RunAsync(() =>
            {
                foreach (var (key, value) in changes)
                {
                    // A null value removes the key, which lets a test simulate a flag that was
                    // never set.
                    if (value == null)
                    {
                        Application.Current.Properties.Remove(key);
                    }
                    else
                    {
                        Application.Current.Properties[key] = value;
                    }
                }
                // Properties are saved before the restart; without this the restarted app would
                // load the values from before the edit.
                return Application.Current.SavePropertiesAsync();
            }).Wait();
            // Restarts the app with the saved properties edited as above.
            Phone.Restart();
        }
    }
}

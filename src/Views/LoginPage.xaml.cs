/*
 * Shows a web view pointed at the view model's CodeUrl and watches each navigation for a redirect
 * to the melvelia scheme that carries a code query parameter. When such a redirect arrives, the
 * web view is hidden and CognitoHelperUtil exchanges the code for tokens and user info. The
 * tokens, user id and refresh time are then set on App and saved to
 * Application.Current.Properties. The saved ProfileCompleted and MelveLiaTutorial flags decide
 * whether the profile page, the tutorial or MainPage becomes the app's main page. The isLoggingIn
 * flag keeps repeated redirect events from starting a second exchange.
 */
using System;
using MelveLia.Utils;
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        LoginViewModel vm;
        /// <summary>
        /// Set when a code redirect is first handled and cleared only when that exchange throws, so
        /// later navigation events for the same redirect return early.
        /// </summary>
        private bool isLoggingIn = false;

        public LoginPage()
        {
            InitializeComponent();

            Title = "Login";

            // The view model is kept in a field because the error path reloads the sign-in page
            // from vm.CodeUrl.
            BindingContext = vm = new LoginViewModel();

            // The handler is attached before Source is set, so the navigations caused by loading
            // the source are seen too.
            CognitoLogin.Navigating += WebView_Navigating;

            CognitoLogin.Source = vm.CodeUrl;
            CognitoLogin.IsVisible = true;
        }
        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Every navigation URL is parsed here, not only matching ones; a malformed URL
                // throws into the outer catch, which shows the web view again.
                var uri = new Uri(e.Url);

                if (e.Url.Contains("melvelia://?code=") || e.Url.Contains("melvelia:///?code"))
                {
                    if (isLoggingIn)
                    {
                        return;
                    }

                    isLoggingIn = true;
                    // The web view stays hidden while the exchange runs and is shown again only if
                    // it fails.
                    CognitoLogin.IsVisible = false;

                   
                    // For a query of "?code=abc&state=x" this yields code "abc"; if there is no
                    // code key, Get returns null and that null is passed on to the exchange.
                    var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                    var code = query.Get("code");

                    // The handler returns at once; the exchange runs on the main thread because it
                    // replaces MainPage and shows alerts. Its exceptions go to the inner catch,
                    // not the outer one.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Set before the exchange, so it remains true even when the exchange
                            // fails.
                            App.NewLogin = true;

                            var tokenInfo = await CognitoHelperUtil.GetAccessTokenFromCode("/oauth2/token", code);
                            // The access token from the first response is used to fetch user info,
                            // whose Username becomes CognitoId.
                            var userInfo = await CognitoHelperUtil.GetAccessToken("/oauth2/userInfo", tokenInfo.AccessToken);

                            // With no id token, nothing is stored and the error page replaces the
                            // login; isLoggingIn stays set.
                            if (tokenInfo.IdToken == null)
                            {
                                Application.Current.MainPage = new ErrorPage("Login");
                                return;
                            }

                            // A login at 10:00 local time gives a refresh time of 11:00, which is
                            // also persisted below.
                            App.RefreshTime = DateTime.Now.AddHours(1);
                            App.IdToken = tokenInfo.IdToken;
                            App.AccessToken = tokenInfo.AccessToken;
                            App.RefreshToken = tokenInfo.RefreshToken;
                            App.CognitoId = userInfo.Username;
                            App.IsUserLoggedIn = true;

                            // Each key is overwritten if present and added otherwise, because Add
                            // throws on a key left over from an earlier login.
                            if (Application.Current.Properties.ContainsKey("IdToken"))
                            {
                                Application.Current.Properties["IdToken"] = tokenInfo.IdToken;
                            }
                            else
                            {
                                Application.Current.Properties.Add("IdToken", tokenInfo.IdToken);
                            }

                            if (Application.Current.Properties.ContainsKey("AccessToken"))
                            {
                                Application.Current.Properties["AccessToken"] = tokenInfo.AccessToken;
                            }
                            else
                            {
                                Application.Current.Properties.Add("AccessToken", tokenInfo.AccessToken);
                            }

                            if (Application.Current.Properties.ContainsKey("RefreshToken"))
                            {
                                Application.Current.Properties["RefreshToken"] = tokenInfo.RefreshToken;
                            }
                            else
                            {
                                Application.Current.Properties.Add("RefreshToken", tokenInfo.RefreshToken);
                            }


                            // Expiration is set 365 days ahead, unlike the one-hour refresh time.
                            if (Application.Current.Properties.ContainsKey("TokenExpiration"))
                            {
                                Application.Current.Properties["TokenExpiration"] = DateTime.Now.AddDays(365);
                            }
                            else
                            {
                                Application.Current.Properties.Add("TokenExpiration", DateTime.Now.AddDays(365));
                            }

                            if (Application.Current.Properties.ContainsKey("RefreshTime"))
                            {
                                Application.Current.Properties["RefreshTime"] = App.RefreshTime;
                            }
                            else
                            {
                                Application.Current.Properties.Add("RefreshTime", App.RefreshTime);
                            }

                            if (Application.Current.Properties.ContainsKey("CognitoId"))
                            {
                                Application.Current.Properties["CognitoId"] = userInfo.Username;
                            }
                            else
                            {
                                Application.Current.Properties.Add("CognitoId", userInfo.Username);
                            }

                            // Everything is persisted before routing, so the stored login survives
                            // a restart even if the next page fails.
                            await Application.Current.SavePropertiesAsync();

                            // A missing key counts as an incomplete profile; a stored value that
                            // is not a bool makes the cast throw into the catch below.
                            var profileComplete = false;

                            if (Application.Current.Properties.ContainsKey("ProfileCompleted"))
                            {
                                profileComplete = (bool)Application.Current.Properties["ProfileCompleted"];
                            }

                            if (!profileComplete)
                            {
                                Application.Current.MainPage = new UserProfilePage();
                                return;
                            }

                            var tutorialCompleted = false;

                            if (Application.Current.Properties.ContainsKey("MelveLiaTutorial"))
                            {
                                tutorialCompleted = (bool)Application.Current.Properties["MelveLiaTutorial"];
                            }

                            // The tutorial is checked only after the profile is complete, so a new
                            // user sees the profile page first.
                            if (!tutorialCompleted)
                            {
                                Application.Current.MainPage = new Views.Tutorials.RedWhiteTutorialPage();
                                return;
                            }

                            Application.Current.MainPage = new MainPage();

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            // The alert is awaited before the reset. Clearing isLoggingIn lets the
                            // next redirect start a fresh exchange, and resetting Source and
                            // reloading restarts the sign-in.
                            await DisplayAlert("Login Error", ex.Message, "OK");
                            isLoggingIn = false;
                            CognitoLogin.Source = vm.CodeUrl;
                            CognitoLogin.Reload();
                            CognitoLogin.IsVisible = true;
                        }
                        
                    });
                }
            }
            catch(Exception ex)
            {
                // Only failures in the synchronous part reach here, such as URL or query parsing.
                Console.WriteLine(ex.Message);
                CognitoLogin.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Hides the navigation bar each time the page appears.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Holds the app's shared static session state and decides which page to show first. The
 * constructor shows a placeholder page, restores saved values from Application.Properties, checks
 * the store subscription, and then picks a page: disclaimer, subscription or error page, login,
 * profile, tutorial or main page. After sign-in, VerifyInfoLoad refreshes tokens, loads the user
 * and squad if missing, registers the push token with the API and starts a chat polling chain. The
 * chain polls every 5 or 30 seconds depending on how recent the last message is, and MessageId
 * carries the last seen sequence between ticks. StartEscalationTimer adds a 30-second check that
 * can open the chat page or dial a phone line after five quiet minutes; OnSleep stops polling and
 * OnResume restarts it.
 */
using MelveLia.Interfaces;
using MelveLia.Models;
using MelveLia.Utils;
using MelveLia.ViewModels;
using MelveLia.Views;
using Plugin.InAppBilling;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net;
using System.Net.Mail;

using MelveLia.Views.Tutorials;

namespace MelveLia
{
    public partial class App : Application
    {
        #region Class Variables  
        /// <summary>
        /// Set true only by a successful RefreshAccessToken and false by UserLogout; OnResume
        /// refreshes tokens only while it is true.
        /// </summary>
        public static bool IsUserLoggedIn { get; set; } = false;
        /// <summary>
        /// Becomes true from the mere presence of the "EulaAccepted" key in Properties; the stored
        /// value is never read.
        /// </summary>
        public static bool IsEulaAccpeted { get; set; } = false;
        /// <summary>
        /// Restored from Properties in AppInit and replaced by RefreshAccessToken; it is sent as
        /// the whole Authorization header value when posting the push token.
        /// </summary>
        public static string IdToken { get; set; }
        public static string AccessToken { get; set; }
        public static string RefreshToken { get; set; }
        public static string CognitoId { get; set; }
        public static string UserGuid { get; set; }
        /// <summary>
        /// The cast uses "as", so this is null whenever MainPage is some other page type, such as a
        /// login or tutorial page.
        /// </summary>
        public static MainPage RootPage => Current.MainPage as MainPage;
        /// <summary>
        /// Set to one hour after the last successful refresh; OnResume refreshes once this moment
        /// has passed.
        /// </summary>
        public static DateTime RefreshTime { get; set; }
        /// <summary>
        /// Request paths such as "user/device" are appended directly, so the trailing slash is
        /// needed.
        /// </summary>
        public static string ApiEndpointUrl = "https://api.squadapp.example/dev/";
        public static string UserPoolDomain = "https://signin.harborlight.example";
        /// <summary>
        /// Starts as an empty model rather than null, so VerifyInfoLoad can read its Guid before
        /// any squad is loaded.
        /// </summary>
        public static SquadModel ActiveSquad { get; set; } = new SquadModel();
        /// <summary>
        /// Sequence of the newest chat message seen, -1 before any. The polling ticks pass it to
        /// GetIncomingMessages, and the escalation tick passes one less.
        /// </summary>
        public static int MessageId { get; set; } = -1;
        /// <summary>
        /// Each polling tick checks this flag; clearing it ends the chain at the next tick without
        /// cancelling the pending timer.
        /// </summary>
        public static bool IsSmokeTimerRunning { get; set; } = false;
        public static bool IsChatTimerRunning { get; set; } = false;
        /// <summary>
        /// While true, the escalation timer repeats and may dial out. A message from another user
        /// or the dial-out itself clears it.
        /// </summary>
        public static bool EscalateAlert { get; set; } = false;
        public static bool NewLogin { get; set; } = false;
        public static bool LoadFromPush { get; set; } = false;
        public static bool FirebaseToken { get; set; } = false;
        /// <summary>
        /// False only while an escalation waits for a reply; it stops the "help has arrived" alert
        /// and navigation from happening twice.
        /// </summary>
        public static bool ResponseReceived { get; set; } = true;
        public static int LastAlertId { get; set; } = -1;

        /// <summary>
        /// Result of the most recent subscription check made during AppInit.
        /// </summary>
        private static bool subscriptionPurchased = false;
        /// <summary>
        /// Generation counter for the polling chain: each StartSmokeTimer increments it, and each
        /// tick stops when its captured number differs. Example: the first start runs loop 1,
        /// OnSleep clears the flag, and OnResume starts loop 2; a loop-1 tick still pending then
        /// sees 1 != 2 and stops, so two chains never run at once.
        /// </summary>
        private static int smokeLoop = 0;
        #endregion

        #region Class Init
        public App()
        {
            InitializeComponent();

            // MainPage must not be null here, because AppInit can call DisplayAlert on it before
            // the queued subscription check picks the real page.
            Current.MainPage = new PlaceholderPage();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS subscribes to connectivity changes; other platforms get no network
                // alert from this class.
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }          

            AppInit();
        }

        /// <summary>
        /// Alerts only when access is Unknown or None; limited, constrained or full access is
        /// ignored.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            switch (e.NetworkAccess)
            {
                case NetworkAccess.Unknown:
                case NetworkAccess.None:
                    Current.MainPage.DisplayAlert("No Network Connection", "A network connection is required for use of this application.", "OK");
                    break;
            }
        }

        /// <summary>
        /// Restores the saved session, then the page choice runs later on the main thread because
        /// it must await the store. Without EULA acceptance the store is never contacted and the
        /// disclaimer is shown at once.
        /// </summary>
        public static void AppInit()
        {
            Application app = Current;

            if (Device.RuntimePlatform == Device.iOS)
            {
                var current = Connectivity.NetworkAccess;

                if (current == NetworkAccess.Unknown || current == NetworkAccess.None)
                {
                    app.MainPage.DisplayAlert("No Network Connection", "A network connection is required for use of this application.", "OK");
                }
            }

            // Only the key's presence is tested, so any stored value counts as accepted.
            if (app.Properties.ContainsKey("EulaAccepted"))
            {
                IsEulaAccpeted = true;
            }

            if (app.Properties.ContainsKey("IdToken"))
            {
                IdToken = (string)app.Properties["IdToken"];
            }

            if (app.Properties.ContainsKey("AccessToken"))
            {
                AccessToken = (string)app.Properties["AccessToken"];
            }

            if (app.Properties.ContainsKey("RefreshToken"))
            {
                RefreshToken = (string)app.Properties["RefreshToken"];
            }

            if (app.Properties.ContainsKey("CognitoId"))
            {
                CognitoId = (string)app.Properties["CognitoId"];
            }

            if (app.Properties.ContainsKey("UserGuid"))
            {
                UserGuid = (string)app.Properties["UserGuid"];
            }

            // SquadName is read without its own key check; SetActiveSquad always writes SquadGuid
            // and SquadName together, which this read relies on.
            if (app.Properties.ContainsKey("SquadGuid"))
            {
                string squadGuid = (string)app.Properties["SquadGuid"];
                string squadName = (string)app.Properties["SquadName"];

                ActiveSquad = new SquadModel
                {
                    Guid = squadGuid,
                    Name = squadName
                };
            }

            if (app.Properties.ContainsKey("RefreshTime"))
            {
                RefreshTime = (DateTime)app.Properties["RefreshTime"];
            }

            if (IsEulaAccpeted)
            {
                // No TokenExpiration key means there is no saved session, so a subscribed user
                // goes straight to the login page.
                if (!app.Properties.ContainsKey("TokenExpiration"))
                {                    
                    Device.BeginInvokeOnMainThread(async () => {
                        // On Android, PurchaseItem opens the store purchase flow if no
                        // subscription is found. On iOS, VerifySubscription only checks, and
                        // SubscriptionsPage is shown when nothing matches.
                        if (Device.RuntimePlatform == "Android")
                        {
                            subscriptionPurchased = await PurchaseItem("melvelia.subscription", "");
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            subscriptionPurchased = await VerifySubscription("melvelia.subscription.year");
                        }

                        await Task.Delay(500);

                        if (subscriptionPurchased)
                        {
                            app.MainPage = new LoginPage();
                        }
                        else
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                app.MainPage = new ErrorPage("Subscription");
                            }
                            else if (Device.RuntimePlatform == "iOS")
                            {
                                app.MainPage = new SubscriptionsPage();
                            }
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        if (Device.RuntimePlatform == "Android")
                        {
                            subscriptionPurchased = await PurchaseItem("melvelia.subscription", "");
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            subscriptionPurchased = await VerifySubscription("melvelia.subscription.year");
                        }

                        await Task.Delay(500);

                        if (subscriptionPurchased)
                        {
                            // An expired session goes through UserLogout, which removes
                            // TokenExpiration and shows LoginPage, so the next start takes the
                            // no-session path.
                            if ((DateTime)app.Properties["TokenExpiration"] < DateTime.Now)
                            {
                                await UserLogout();
                            }
                            else
                            {
                                bool profileCompleted = false;

                                // Missing keys count as false, so the order is: profile page until
                                // ProfileCompleted is true, then the tutorial until
                                // MelveLiaTutorial is true, then MainPage.
                                if (app.Properties.ContainsKey("ProfileCompleted"))
                                {
                                    profileCompleted = (bool)app.Properties["ProfileCompleted"];
                                }

                                if (!profileCompleted)
                                {
                                    app.MainPage = new UserProfilePage();
                                }
                                else
                                {
                                    bool tutorialCompleted = false;

                                    if (app.Properties.ContainsKey("MelveLiaTutorial"))
                                    {
                                        tutorialCompleted = (bool)app.Properties["MelveLiaTutorial"];
                                    }

                                    if (!tutorialCompleted)
                                    {
                                        app.MainPage = new RedWhiteTutorialPage();
                                    }
                                    else
                                    {
                                        app.MainPage = new MainPage();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                app.MainPage = new ErrorPage("Subscription");
                            }
                            else if (Device.RuntimePlatform == "iOS")
                            {
                                app.MainPage = new SubscriptionsPage();
                            }
                        }
                    });
                }
            }
            else
            {
                // The store is not contacted until the EULA has been accepted.
                app.MainPage = new InitialDisclaimer();
            }
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Runs in this order so later API calls carry a fresh IdToken, and StoreFirebaseToken runs
        /// after any user load because it posts UserGuid. When NewLogin is true the token refresh
        /// is skipped.
        /// </summary>
        public static async Task VerifyInfoLoad()
        {
            if (!NewLogin)
            {
                await RefreshAccessToken();
            }

            // Null and empty are both treated as missing; UserLogout sets UserGuid to "", so after
            // a logout this check triggers a reload.
            if (UserGuid == null || UserGuid == "")
            {
                await GetActiveUser();
            }

            if (ActiveSquad.Guid == null || ActiveSquad.Guid == "")
            {
                await GetActiveSquad();
            }

            await StoreFirebaseToken();
            
            StartSmokeTimer();
        }

        /// <summary>
        /// Android waits one second before the call. A non-null AccessToken updates the statics and
        /// Properties, sets RefreshTime and marks the user logged in. A null AccessToken or any
        /// exception shows the alert and logs the user out.
        /// </summary>
        public static async Task RefreshAccessToken()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(1000);
                }
                
                OAuthToken authToken = await CognitoHelperUtil.GetRefreshToken("/oauth2/token",RefreshToken);

                if (authToken.AccessToken != null)
                {
                    if (Current.Properties.ContainsKey("IdToken"))
                    {
                        Current.Properties["IdToken"] = authToken.IdToken;
                    }
                    else
                    {
                        Current.Properties.Add("IdToken", authToken.IdToken);
                    }

                    if (Current.Properties.ContainsKey("AccessToken"))
                    {
                        Current.Properties["AccessToken"] = authToken.AccessToken;
                    }
                    else
                    {
                        Current.Properties.Add("AccessToken", authToken.AccessToken);
                    }

                    // RefreshTime is put into Properties after this save, so it reaches storage
                    // only at a later SavePropertiesAsync, such as in SetActiveUser or
                    // SetActiveSquad.
                    await Current.SavePropertiesAsync();

                    IdToken = authToken.IdToken;
                    AccessToken = authToken.AccessToken;
                    // Example: a refresh at 14:00 sets 15:00, so a resume at 15:05 refreshes again
                    // and a resume at 14:30 does not.
                    RefreshTime = DateTime.Now.AddHours(1);

                    if (Current.Properties.ContainsKey("RefreshTime"))
                    {
                        Current.Properties["RefreshTime"] = RefreshTime;
                    }
                    else
                    {
                        Current.Properties.Add("RefreshTime", RefreshTime);
                    }

                    IsUserLoggedIn = true;
                }
                else
                {
                    await Current.MainPage.DisplayAlert("Unable to Verify Access", "Whoops, we need to re-verify your account - we're returning you to the login page. Please re-enter your account credentials to continue.", "OK");
                    await UserLogout();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                await Current.MainPage.DisplayAlert("Unable to Verify Access", "Whoops, we need to re-verify your account - we're returning you to the login page. Please re-enter your account credentials to continue.", "OK");
                await UserLogout();
            }
        }

        /// <summary>
        /// Keeps the static and the stored "UserGuid" key in step, then saves so the value survives
        /// a restart.
        /// </summary>
        public static async Task SetActiveUser(string userGuid)
        {
            UserGuid = userGuid;

            if (!Current.Properties.ContainsKey("UserGuid"))
            {
                Current.Properties.Add("UserGuid", userGuid);
            }
            else
            {
                Current.Properties["UserGuid"] = userGuid;
            }

            await Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Exceptions are logged and swallowed so VerifyInfoLoad can continue to the squad load and
        /// push registration.
        /// </summary>
        public static async Task GetActiveUser()
        {
            try
            {
                UserProfileViewModel viewModel = new UserProfileViewModel();
                await viewModel.ExecuteLoadUserProfileCommand();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Writes the squad's Guid and Name under the same keys AppInit reads, adding each key if
        /// absent. RemoveActiveSquad passes a fresh model, so the keys stay present and hold that
        /// model's default values.
        /// </summary>
        public static async Task SetActiveSquad(SquadModel squad)
        {
            ActiveSquad = squad;

            if (!Current.Properties.ContainsKey("SquadGuid"))
            {
                Current.Properties.Add("SquadGuid", squad.Guid);
            }
            else
            {
                Current.Properties["SquadGuid"] = squad.Guid;
            }

            if (!Current.Properties.ContainsKey("SquadName"))
            {
                Current.Properties.Add("SquadName", squad.Name);
            }
            else
            {
                Current.Properties["SquadName"] = squad.Name;
            }

            await Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Failures are only logged, so ActiveSquad keeps its previous value when the load throws.
        /// </summary>
        public static async Task GetActiveSquad()
        {
            try
            {
                SquadViewModel viewModel = new SquadViewModel();
                await viewModel.ExecuteLoadSquadsCommand();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static async Task RemoveActiveSquad()
        {
            await SetActiveSquad(new SquadModel());
        }

        /// <summary>
        /// Reads the push token from the IFirebaseToken dependency service and maps the platform to
        /// "android" or "ios", leaving "" on any other platform. It posts {user, type, token} as
        /// JSON to user/device; the response is not checked, and errors are only logged.
        /// </summary>
        public static async Task StoreFirebaseToken()
        {
            HttpClient httpClient = new HttpClient();

            try
            {
                // The single-argument AuthenticationHeaderValue sets only the scheme, so the
                // header carries the bare token with no "Bearer" prefix.
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(IdToken);

                string deviceType = "";
                string firebaseToken = DependencyService.Get<IFirebaseToken>().FirebaseTokenValue();

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        deviceType = "android";
                        break;
                    case Device.iOS:
                        deviceType = "ios";
                        break;
                }

                HttpContent content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>() { { "user", UserGuid }, { "type", deviceType }, { "token", firebaseToken } }), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(ApiEndpointUrl + "user/device", content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// Same request as the overload above, but the caller supplies the type and token, and
        /// nothing is sent while UserGuid is null or empty.
        /// </summary>
        public static async Task StoreFirebaseToken(string deviceType, string firebaseToken)
        {
            HttpClient httpClient = new HttpClient();

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(IdToken);

                if (UserGuid != null && UserGuid != "")
                {
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>() { { "user", UserGuid }, { "type", deviceType }, { "token", firebaseToken } }), Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(ApiEndpointUrl + "user/device", content);
                }                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// The flag guard stops a second chain while one is running. The increment gives the new
        /// chain a fresh generation, so ticks left over from before OnSleep stop.
        /// </summary>
        public static void StartSmokeTimer()
        {
            if (IsSmokeTimerRunning)
            {
                return;
            }

            IsSmokeTimerRunning = true;

            RunFiveSecondTimer(++smokeLoop);
        }

        /// <summary>
        /// The Device timer repeats while its callback returns true. The callback returns
        /// EscalateAlert right after queuing the fetch, so a flag cleared by a polling tick or the
        /// dial-out stops it at the following tick.
        /// </summary>
        public static void StartEscalationTimer()
        {
            EscalateAlert = true;
            ResponseReceived = false;

            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    ChatViewModel chatVm = new ChatViewModel();
                    // Fetches from one below MessageId, one lower than the polling ticks, so the
                    // last message already seen can come back and be tested.
                    await chatVm.GetIncomingMessages(MessageId - 1);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ChatModel lastMessage = new ChatModel();

                        if (chatVm.ChatMessages.Count > 0)
                        {
                            lastMessage = chatVm.ChatMessages.LastOrDefault();

                            if (MessageId != lastMessage.Sequence)
                            {
                                MessageId = lastMessage.Sequence;
                            }

                            // Only a "chat" message from another user counts as a reply.
                            // ResponseReceived is set before navigating, so a later tick does not
                            // show the alert or push the page again.
                            if (lastMessage.UserGuid != UserGuid && lastMessage.MessageType == "chat" && !ResponseReceived)
                            {
                                ResponseReceived = true;
                                Current.MainPage.DisplayAlert("Help Has Arrived", "Squad members have arrived in chat - we're sending you there now.", "OK");
                                // Uses RootPage, so this assumes the current MainPage is a
                                // MainPage; otherwise RootPage is null.
                                RootPage.Detail.Navigation.PushAsync(new SquadChatPage());
                            }

                            // Example: if the last message was created at 10:00, the limit is
                            // 10:05, and a tick at 10:06 with EscalateAlert still true dials out.
                            // ToLocalTime converts only when Created is not already local time.
                            DateTime chatTime = lastMessage.Created;
                            chatTime = chatTime.AddMinutes(5);

                            if (chatTime.ToLocalTime() < DateTime.Now && EscalateAlert == true)
                            {
                                SendToCrisisLine();
                            }
                        }
                    });
                });

                return EscalateAlert;
            });
        }
        #endregion

        #region Timers
        /// <summary>
        /// Each tick is one-shot because the callback returns false. The next tick is scheduled
        /// only after the fetch completes, so polls never overlap and each chain has at most one
        /// pending timer.
        /// </summary>
        private static void RunFiveSecondTimer(int loop)
        {
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // Both the running flag and the generation must match; otherwise this tick ends
                // the chain by scheduling nothing.
                if (IsSmokeTimerRunning && loop == smokeLoop)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        ChatViewModel chatVm = new ChatViewModel();
                        await chatVm.GetIncomingMessages(MessageId);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChatModel lastMessage = new ChatModel();

                            if (chatVm.ChatMessages.Count > 0)
                            {
                                lastMessage = chatVm.ChatMessages.LastOrDefault();

                                if (MessageId != lastMessage.Sequence)
                                {
                                    MessageId = lastMessage.Sequence;
                                }

                                // Any message from someone other than this user ends a pending
                                // escalation, which stops the escalation timer and blocks the
                                // dial-out.
                                if (EscalateAlert && lastMessage.UserGuid != UserGuid)
                                {
                                    EscalateAlert = false;
                                }

                                DateTime chatTime = lastMessage.Created;
                                chatTime = chatTime.AddMinutes(5);

                                // Polls every 5 seconds while the newest message is under five
                                // minutes old, then every 30 seconds. Example: with a last message
                                // at 12:00, a tick at 12:03 stays at 5 s and a tick at 12:06 moves
                                // to 30 s.
                                if (chatTime.ToLocalTime() > DateTime.Now)
                                {
                                    RunFiveSecondTimer(loop);
                                }
                                else
                                {
                                    RunThirtySecondTimer(loop);
                                }
                            }
                            else
                            {
                                // An empty fetch keeps the current 5-second rate; only a message
                                // decides a change of rate.
                                RunFiveSecondTimer(loop);
                            }
                        });

                    });
                }

                return false;
            });
        }

        /// <summary>
        /// Mirrors RunFiveSecondTimer with a 30-second delay, and returns to 5 seconds as soon as a
        /// message newer than five minutes arrives.
        /// </summary>
        private static void RunThirtySecondTimer(int loop)
        {
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                if (IsSmokeTimerRunning && loop == smokeLoop)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        ChatViewModel chatVm = new ChatViewModel();
                        await chatVm.GetIncomingMessages(MessageId);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChatModel lastMessage = new ChatModel();

                            if (chatVm.ChatMessages.Count > 0)
                            {
                                lastMessage = chatVm.ChatMessages.LastOrDefault();

                                if (MessageId != lastMessage.Sequence)
                                {
                                    MessageId = lastMessage.Sequence;
                                }

                                if (EscalateAlert && lastMessage.UserGuid != UserGuid)
                                {
                                    EscalateAlert = false;
                                }

                                DateTime chatTime = lastMessage.Created;
                                chatTime = chatTime.AddMinutes(5);

                                if (chatTime.ToLocalTime() > DateTime.Now)
                                {
                                    RunFiveSecondTimer(loop);
                                }
                                else
                                {
                                    RunThirtySecondTimer(loop);
                                }
                            }
                            else
                            {
                                // An empty fetch keeps the 30-second rate, so a quiet chat stays
                                // on the slow interval.
                                RunThirtySecondTimer(loop);
                            }
                        });

                    });
                }

                return false;
            });
        }

        /// <summary>
        /// Clears EscalateAlert first so neither timer can trigger a second call. The alert is
        /// awaited, so the dialer opens only after the user dismisses it. As an async void method
        /// it catches its own exceptions, since callers cannot observe them.
        /// </summary>
        private static async void SendToCrisisLine()
        {
            try
            {
                EscalateAlert = false;
                await Current.MainPage.DisplayAlert("Call Vets4Warrior Line", "The squad chat is a bit slow today - The Vets4Warrior line has fellow vets standing by to lend an ear and hand. Calling them for you now, until the squad responds.", "OK");
                PhoneDialer.Open("855-838-8255");
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        #endregion

        #region In-App Billing Transactions
        /// <summary>
        /// Only checks existing subscriptions and never starts a purchase. A failed connection
        /// shows an alert and returns false, and every exception also returns false.
        /// </summary>
        public static async Task<bool> VerifySubscription(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                {
                    await Current.MainPage.DisplayAlert("Not Connected", "Unable to connect to the subscription service. Please verify you have a network connection and try again.", "OK");
                    return false;
                }                

                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                await Task.Delay(500);

                // The null-conditional compare makes a null purchase list count as not subscribed;
                // product ids must match exactly.
                if (purchases?.Any(p => p.ProductId == productId) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }                
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Console.WriteLine("Error: " + purchaseEx);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Issue connecting: " + ex);
                return false;
            }
            finally
            {
                // The finally block runs after every return, including the early return on a
                // failed connection, so the billing connection is always closed.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Starts a purchase without checking existing ones. A null purchase or any exception
        /// returns false, and the connection is closed in finally.
        /// </summary>
        public static async Task<bool> PurchaseSubscription(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                {
                    await Current.MainPage.DisplayAlert("Not Connected", "Unable to connect to the subscription service. Please verify you have a network connection and try again.", "OK");
                    return false;
                }
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);

                if (purchase == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Console.WriteLine("Error: " + purchaseEx);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Issue connecting: " + ex);
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns true when a matching subscription already exists; otherwise it starts the store
        /// purchase flow and returns whether a purchase came back. Unlike VerifySubscription, a
        /// failed connection returns false without an alert.
        /// </summary>
        public static async Task<bool> PurchaseItem(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(ItemType.Subscription);
                if (!connected)
                {
                    return false;
                }

                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                await Task.Delay(500);

                if (purchases?.Any(p => p.ProductId == productId) == true)
                {
                    return true;
                }
                else
                {
                    var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);

                    if (purchase == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Console.WriteLine("Error: " + purchaseEx);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Issue connecting: " + ex);
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }
        #endregion

        #region Lifecycle Methods
        protected override void OnStart()
        {
        }

        /// <summary>
        /// Only the flag is cleared; the pending tick sees it and schedules nothing. smokeLoop is
        /// left unchanged until the next StartSmokeTimer.
        /// </summary>
        protected override void OnSleep()
        {
            if (IsSmokeTimerRunning)
            {
                IsSmokeTimerRunning = false;
            }
        }

        /// <summary>
        /// Polling restarts whether or not a user is logged in. The token refresh runs only for a
        /// logged-in user whose RefreshTime has passed.
        /// </summary>
        protected override async void OnResume()
        {
            StartSmokeTimer();

            if (IsUserLoggedIn)
            {
                if (RefreshTime.ToLocalTime() < DateTime.Now.ToLocalTime())
                {
                    await RefreshAccessToken();
                }
            }
        }

        /// <summary>
        /// Removes only the session keys; the stored tokens, EULA, profile and tutorial flags stay
        /// in Properties. An exception at any step is logged and skips the remaining steps,
        /// including the switch to LoginPage.
        /// </summary>
        protected static async Task UserLogout()
        {
            Application app = Current;

            try
            {
                IsUserLoggedIn = false;

                //WebView control cookie cleanup
                DependencyService.Get<IClearWebViewCookies>().ClearAllWebViewCookies();

                await CognitoHelperUtil.Logout();
                
                // Without TokenExpiration, the next AppInit takes the no-session path and shows
                // LoginPage after the subscription check.
                app.Properties.Remove("TokenExpiration");
                app.Properties.Remove("UserGuid");
                app.Properties.Remove("SquadGuid");
                app.Properties.Remove("SquadName");
                await app.SavePropertiesAsync();

                // An empty UserGuid and a fresh squad model make VerifyInfoLoad reload both after
                // the next sign-in.
                UserGuid = "";
                ActiveSquad = new SquadModel();

                app.MainPage =  new LoginPage();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        #endregion
    }
}

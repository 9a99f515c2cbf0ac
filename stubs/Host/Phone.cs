// Stands in for the phone that runs the app: its settings, the start of a fresh app process (Start/Restart), and
// what a person sees on it (pages, alerts, device calls, notifications), recorded for tests and printed.
using System.Collections.Concurrent;
using System.Reflection;
using MelveLia.Interfaces;
using MelveLia.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelveLia.Host
{
    public static partial class Phone
    {
        private static readonly object records = new object();
        private static readonly List<Page> shown = new List<Page>();
        private static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        private static readonly List<Exception> errors = new List<Exception>();
        internal static readonly List<(string Title, string Message)> notifications = new List<(string, string)>();
        internal static int cookieClears;

        static Phone()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(records, Page.AlertSignalName, (page, args) => OnAlert(args));
            DeviceStandIn.Called += call => Log("device: " + call);
        }

        // Settings: set them before Start/Restart; Start does not reset them.
        public static string Platform { get; private set; } = Device.Android;

        public static string DataFolder { get; private set; }

        public static double TimerScale { get; set; } = 1;

        public static string PushToken { get; set; } = "host-device-token";

        public static string NotificationType { get; set; }

        public static Action<string> Log { get; set; } = Console.WriteLine;

        // Alert answers: queued answers first, else AnswerAlert (default: accept when there is an accept button).
        public static ConcurrentQueue<bool> AlertAnswers { get; } = new ConcurrentQueue<bool>();

        public static Func<AlertArguments, bool> AnswerAlert { get; set; } = DefaultAnswer;

        public static bool DefaultAnswer(AlertArguments alert) => alert.Accept != null;

        public static App App { get; private set; }

        // Records since the latest Start/Restart.
        public static IReadOnlyList<Page> Shown => Record(() => shown.ToList());

        public static IReadOnlyList<AlertArguments> Alerts => Record(() => alerts.ToList());

        public static IReadOnlyList<Exception> Errors => Record(() => errors.ToList());

        public static IReadOnlyList<(string Title, string Message)> Notifications => Record(() => notifications.ToList());

        public static int CookieClears => Record(() => cookieClears);

        public static void Start(string dataFolder, string platform = Device.Android)
        {
            Directory.CreateDirectory(dataFolder);
            DataFolder = dataFolder;
            Platform = platform;
            Restart();
        }

        // A fresh app process on the same phone: same data folder; the store account's purchases stay.
        public static void Restart()
        {
            MainThread.NewGeneration();
            Run(() =>
            {
                ResetProcess();
                Device.PlatformServices = new PlatformServices(Platform);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                var parts = new PlatformParts();
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(DataFolder, "properties.json")));
                DependencyService.RegisterSingleton<IFirebaseToken>(parts);
                DependencyService.RegisterSingleton<IClearWebViewCookies>(parts);
                DependencyService.RegisterSingleton<IPushNotification>(parts);
                DependencyService.RegisterSingleton<INotificationManager>(parts);
                Log($"start: {Platform}, data {DataFolder}");
                App = new App();
                App.SendStart();
            });
        }

        public static void Sleep() => Run(() => App.SendSleep());

        public static void Resume() => Run(() => App.SendResume());

        public static void Run(Action action) => MainThread.Invoke(() => { action(); return 0; });

        public static T Run<T>(Func<T> func) => MainThread.Invoke(func);

        public static Task RunAsync(Func<Task> action) => Run(action).WaitAsync(TimeSpan.FromSeconds(30));

        public static Task<T> RunAsync<T>(Func<Task<T>> action) => Run(action).WaitAsync(TimeSpan.FromSeconds(30));

        // Polls the condition on the main thread until it holds; an exception counts as not yet.
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                try
                {
                    if (Run(condition))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
        }

        internal static T Record<T>(Func<T> func)
        {
            lock (records)
            {
                return func();
            }
        }

        internal static void Record(Action action) => Record(() => { action(); return 0; });

        internal static void Fail(Exception e)
        {
            Record(() => errors.Add(e));
            Log("error: " + e);
        }

        private static void ResetProcess()
        {
            // Unlike on a phone, PopupNavigation.Instance outlives a restart here, so its stack
            // and event handlers are emptied through its private fields.
            var popups = PopupNavigation.Instance;
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            ((System.Collections.IList)popups.GetType().GetField("stack", flags).GetValue(popups)).Clear();
            popups.GetType().GetField(nameof(popups.Pushed), flags).SetValue(popups, null);
            popups.GetType().GetField(nameof(popups.Popped), flags).SetValue(popups, null);
            popups.Pushed += OnPopupPushed;
            popups.Popped += OnPopupPopped;
            typeof(Connectivity).GetField(nameof(Connectivity.ConnectivityChanged), flags).SetValue(null, null);
            DeviceStandIn.ClearCalls();
            Record(() =>
            {
                shown.Clear();
                alerts.Clear();
                errors.Clear();
                notifications.Clear();
                cookieClears = 0;
            });
            // A real restart begins a new process with fresh statics, but here App's statics live
            // on, so they are set back by hand.
            MelveLia.App.IsUserLoggedIn = false;
            MelveLia.App.IsEulaAccpeted = false;
            MelveLia.App.IdToken = null;
            MelveLia.App.AccessToken = null;
            MelveLia.App.RefreshToken = null;
            MelveLia.App.CognitoId = null;
            MelveLia.App.UserGuid = null;
            MelveLia.App.RefreshTime = default;
            MelveLia.App.ActiveSquad = new SquadModel();
            MelveLia.App.MessageId = -1;
            MelveLia.App.IsSmokeTimerRunning = false;
            MelveLia.App.IsChatTimerRunning = false;
            MelveLia.App.EscalateAlert = false;
            MelveLia.App.NewLogin = false;
            MelveLia.App.LoadFromPush = false;
            MelveLia.App.FirebaseToken = false;
            MelveLia.App.ResponseReceived = true;
            MelveLia.App.LastAlertId = -1;
            typeof(App).GetField("subscriptionPurchased", flags)?.SetValue(null, false);
        }

        private static void OnAlert(AlertArguments alert)
        {
            var answer = AlertAnswers.TryDequeue(out var queued) ? queued : AnswerAlert(alert);
            Record(() => alerts.Add(alert));
            Log($"alert: {alert.Title} | {alert.Message} | buttons [{alert.Accept}] [{alert.Cancel}] -> {(answer ? alert.Accept : alert.Cancel)}");
            MainThread.Post(() => alert.SetResult(answer));
        }
    }
}

// Stands in for the Xamarin.Forms platform layer of the phone (Xamarin.Forms.Platform.Android / .iOS): platform
// services, animation ticker, screen metrics, system styles and the Application.Properties store, plus the parts the
// app's platform heads register with DependencyService (push token, web view cookies, launch notification, local
// notifications).
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MelveLia.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelveLia.Host
{
    internal sealed class PlatformServices : IPlatformServices
    {
        public PlatformServices(string platform)
        {
            RuntimePlatform = platform;
        }

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        /// <summary>
        /// Always Light in this stub, while on a real phone Xamarin.Forms reports the system's
        /// light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Intervals are scaled by Phone.TimerScale here, while the platform runs the timer at
            // the interval given.
            MainThread.StartTimer(TimeSpan.FromTicks((long)(interval.Ticks * Phone.TimerScale)), callback);
        }

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Caption => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Header => 96,
            NamedSize.Body or NamedSize.Subtitle => 16,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the host.");

        /// <summary>
        /// Only logged in this stub, while the platform hands the URI to the browser or another
        /// app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Log("open uri: " + uri);

        public void QuitApplication() => Phone.Log("quit");

        /// <summary>
        /// Always zero here, while a platform renderer measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    internal sealed class HostTicker : Ticker
    {
        private int version;

        protected override void EnableTimer()
        {
            var current = ++version;
            MainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (current == version)
                {
                    SendSignals();
                }
                return current == version;
            }, exempt: true);
        }

        protected override void DisableTimer() => version++;
    }

    internal sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(411, 731);

        public override double ScalingFactor => 2.625;
    }

    // The Application base constructor asks for system resources right after it becomes Application.Current, so
    // the host attaches to the new app here and sees the pages its constructor sets.
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Phone.Attach(Application.Current);
            return new ResourceDictionary();
        }
    }

    // Application.Properties kept in a file of the data folder; values are strings, booleans, numbers and dates.
    internal sealed class PropertiesFile : IDeserializer
    {
        private readonly string path;

        public PropertiesFile(string path)
        {
            this.path = path;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
                foreach (var pair in stored)
                {
                    properties[pair.Key] = Parse(pair.Value[0], pair.Value[1]);
                }
            }
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var stored = new Dictionary<string, string[]>();
            foreach (var pair in properties.ToList().Where(p => p.Value != null))
            {
                stored[pair.Key] = new[] { pair.Value.GetType().Name, Format(pair.Value) };
            }
            lock (this)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(stored));
            }
            return Task.CompletedTask;
        }

        private static string Format(object value) => value is DateTime time
            ? time.ToString("o", CultureInfo.InvariantCulture)
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static object Parse(string type, string text) => type switch
        {
            nameof(Boolean) => bool.Parse(text),
            nameof(DateTime) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            nameof(Int32) => int.Parse(text, CultureInfo.InvariantCulture),
            nameof(Int64) => long.Parse(text, CultureInfo.InvariantCulture),
            nameof(Double) => double.Parse(text, CultureInfo.InvariantCulture),
            _ => text
        };
    }

    // The platform heads' DependencyService parts.
    internal sealed class PlatformParts : IFirebaseToken, IClearWebViewCookies, IPushNotification, INotificationManager
    {
        public string FirebaseTokenValue() => Phone.PushToken;

        public void ClearAllWebViewCookies()
        {
            Phone.Record(() => Phone.cookieClears++);
            Phone.Log("web view cookies cleared");
        }

        public string GetNotificationType() => Phone.NotificationType;

        public void ClearNotificationType() => Phone.NotificationType = null;

        public void ScheduleNotifications(string title, string message)
        {
            Phone.Record(() => Phone.notifications.Add((title, message)));
            Phone.Log($"notification scheduled: {title} | {message}");
        }
    }
}

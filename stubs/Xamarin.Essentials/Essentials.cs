// Stand-in for the Xamarin.Essentials package, whose served build throws on every device call off a phone.
// Holds the members the app calls. Each device call is added to DeviceStandIn.Calls and raised through
// DeviceStandIn.Called, so a host can print it and a test can read it; the GPS answers with
// DeviceStandIn.Location (a host setting), or null when none is set.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceStandIn
    {
        private static readonly List<string> calls = new List<string>();

        public static event Action<string> Called;

        public static Location Location { get; set; }

        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        public static IReadOnlyList<string> Calls
        {
            get
            {
                lock (calls)
                {
                    return calls.ToArray();
                }
            }
        }

        public static void ClearCalls()
        {
            lock (calls)
            {
                calls.Clear();
            }
        }

        internal static void Record(string call)
        {
            lock (calls)
            {
                calls.Add(call);
            }
            Called?.Invoke(call);
        }

        public static void ChangeNetworkAccess(NetworkAccess access)
        {
            NetworkAccess = access;
            Connectivity.OnConnectivityChanged(new ConnectivityChangedEventArgs(access));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceStandIn.NetworkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void OnConnectivityChanged(ConnectivityChangedEventArgs e)
        {
            ConnectivityChanged?.Invoke(null, e);
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            DeviceStandIn.Record("dial " + number);
        }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy is ignored and no exception is ever thrown, whereas the package
        /// can throw PermissionException or FeatureNotEnabledException when location access is
        /// denied or turned off.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var location = DeviceStandIn.Location;
            DeviceStandIn.Record(location == null ? "gps none" : "gps " + location.Latitude + "," + location.Longitude);
            return Task.FromResult(location);
        }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri)
        {
            DeviceStandIn.Record("can open " + uri);
            // This always answers false, whereas the package reports whether the device has an app
            // that can open the URI.
            return Task.FromResult(false);
        }

        public static Task OpenAsync(string uri)
        {
            DeviceStandIn.Record("open " + uri);
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            DeviceStandIn.Record("maps " + latitude + "," + longitude + " " + options?.Name);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            DeviceStandIn.Record("browse " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string[] recipients)
        {
            Body = body;
            Recipients = new List<string>(recipients);
        }

        public string Body { get; }

        public List<string> Recipients { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            DeviceStandIn.Record("sms " + string.Join(";", message.Recipients) + " " + message.Body);
            return Task.CompletedTask;
        }
    }
}

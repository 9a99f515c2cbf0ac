// Shared set-up: one stand-in server for the whole run; each test starts the phone on a new data folder with
// fast app timers, default phone settings and no store purchases.
using System.Net;
using System.Net.Sockets;
using MelveLia.Host;
using MelveLia.Server;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveLia.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public StandInServer Server { get; } = StandInServer.Start();

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("phone")]
    public sealed class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("phone")]
    public abstract class PhoneTest : IDisposable
    {
        protected PhoneTest(ServerFixture fixture)
        {
            Server = fixture.Server;
            App.ApiEndpointUrl = Server.Url + "/dev/";
            App.UserPoolDomain = Server.Url;
            Phone.TimerScale = 0.01;
            Phone.PushToken = "host-device-token";
            Phone.NotificationType = null;
            Phone.AnswerAlert = Phone.DefaultAnswer;
            Phone.AlertAnswers.Clear();
            DeviceStandIn.Location = null;
            DeviceStandIn.NetworkAccess = NetworkAccess.Internet;
            CrossInAppBilling.Current.ClearPurchases();
            DataFolder = Path.Combine(Path.GetTempPath(), "melvelia-tests", Guid.NewGuid().ToString("N"));
        }

        protected StandInServer Server { get; }

        protected string DataFolder { get; }

        protected void Start(string platform = "Android") => Phone.Start(DataFolder, platform);

        protected static T WaitForPage<T>(int timeoutMs = 10000) where T : Page => People.Wait<T>(timeoutMs);

        protected static void Click(Element root, string text) => People.Press(root, text);

        protected static void AssertNoErrors() => Assert.Empty(Phone.Errors);

        // A loopback address where nothing listens, as a server out of reach.
        protected static string Unreachable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        // Squad messages fetched in a second by one poll at the five-second pace: at most one per 50 ms, with slack.
        protected const int OnePoll = 25;

        // How often the app fetched squad messages in the next second.
        protected int MessageReadsPerSecond()
        {
            Func<int> reads = () =>
            {
                lock (Server.Store.Gate)
                {
                    return Server.Store.MessageReads;
                }
            };
            var start = reads();
            Thread.Sleep(1000);
            return reads() - start;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

// Stand-in host for the app's cloud services: runs the REST back end (BackEnd.cs) and the hosted sign-in (SignIn.cs) in memory on 127.0.0.1.
using System.Text.Json;

namespace MelveLia.Server
{
    public class StandInServer
    {
        private readonly WebApplication app;

        private StandInServer(WebApplication app, Store store)
        {
            this.app = app;
            Store = store;
            Url = app.Urls.First().TrimEnd('/');
        }

        public string Url { get; }

        public Store Store { get; }

        public static StandInServer Start(string url = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var store = new Store();
            BackEnd.Map(app, store);
            SignIn.Map(app, store);
            app.StartAsync().GetAwaiter().GetResult();
            return new StandInServer(app, store);
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = null };

        internal static IResult Json(object value, int status = 200)
        {
            return Results.Text(JsonSerializer.Serialize(value, JsonOptions), "application/json", null, status);
        }

        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--url");
            var server = Start(index >= 0 && index + 1 < args.Length ? args[index + 1] : "http://127.0.0.1:5000");
            Console.WriteLine(server.Url);
            server.app.WaitForShutdown();
        }
    }
}

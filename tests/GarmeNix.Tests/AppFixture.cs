using System;
using System.IO;
using PhoneHost;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// Starts the stand-in trading server, then the app on the phone stand-in pointed at its broker list, as
    /// the start does; once for every test of the "App" collection. The phone's and the app's files live in
    /// a fresh home folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public TradingServer.Host Server { get; }

        public App App { get; }

        public AppFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "garmenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Server = TradingServer.Host.Start(0, 0);
            Xamarin.Essentials.Preferences.Set("ServersListUrl", $"http://127.0.0.1:{Server.HttpPort}/servers");
            Xamarin.Essentials.Preferences.Set("NewsFeedsUrl", $"http://127.0.0.1:{Server.HttpPort}/news");
            Phone.Start();
            App = (App)Phone.LaunchApp(() => new App());
        }

        /// <summary>
        /// Waits (up to 20 s) until the condition holds on the main thread.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(Phone.WaitUntil(condition, TimeSpan.FromSeconds(20)), "timed out waiting for " + what);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

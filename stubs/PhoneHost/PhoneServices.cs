// Stand-in for the Xamarin.Forms Android platform services (what Device.PlatformServices, Device.Info, the ticker
// and the system resources provider give Xamarin.Forms on a phone): see Phone.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// What Xamarin.Forms asks of the platform.
    /// </summary>
    sealed class PhoneServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !Phone.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => Phone.Theme;

        public void BeginInvokeOnMainThread(Action action)
        {
            Phone.BeginInvokeOnMainThread(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default here, unlike the Android platform, which resolves its
            // own named platform colours and gives Color.Default only for names it does not know.
            return Color.Default;
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The sizes are fixed and ignore useOldSizes and targetElementType, unlike the Android
            // platform, whose sizes depend on both.
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Nothing is drawn, so a view takes no room of its own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            // A failed status throws HttpRequestException here, whereas the Android platform logs
            // a warning and gives a null stream.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new PhoneStore(Path.Combine(Phone.DataDirectory, "store"));
        }

        public void OpenUriAction(Uri uri)
        {
            Phone.Print("asked to open " + uri + " (this phone opens nothing)");
        }

        public void QuitApplication()
        {
            Phone.Quit();
        }

        /// <summary>
        /// Calls back on the main thread after each interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.BeginInvokeOnMainThread(() =>
            {
                var again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (Timers)
                        {
                            Timers.Remove(timer);
                        }
                        timer.Dispose();
                    }
                }
            }));
            lock (Timers)
            {
                Timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Drives Xamarin.Forms animations: about 60 signals a second on the main thread while any runs.
    /// </summary>
    sealed class PhoneTicker : Ticker
    {
        Timer timer;
        int pending;

        protected override void EnableTimer()
        {
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 0)
                {
                    Phone.BeginInvokeOnMainThread(() =>
                    {
                        pending = 0;
                        SendSignals();
                    });
                }
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// The phone's screen: 1080 x 2340 pixels at three pixels a unit.
    /// </summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed, unlike the Android platform, which reads them from the device's
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(360, 780);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The system's own resources; this phone brings none.
    /// </summary>
    sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // The dictionary is empty, so Device.Styles keys such as Device.Styles.TitleStyleKey
            // resolve to nothing, unlike the Android platform, which fills them with its text
            // styles.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// The app's own file store (Xamarin.Forms keeps downloaded images there), a folder under DataDirectory.
    /// </summary>
    sealed class PhoneStore : IIsolatedStorageFile
    {
        readonly string root;

        public PhoneStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(root, path));
            return Task.FromResult(true);
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }
}

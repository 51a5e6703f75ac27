// Stand-in for the Forms Android backend's start-up (Xamarin.Forms.Forms.Init): the platform
// services a phone gives Forms, with RuntimePlatform "Android", a real timer, a ticker that ends
// each animation at once, and the phone's screen size and named font sizes.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// The action runs at once on the calling thread, unlike the Android backend, which
            /// posts it to the UI thread's looper.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new InstantTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) =>
                BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            // Lines of text about 0.6 em wide a character, as the phone would measure them.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                string text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
                double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
                return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * fontSize * 0.6), fontSize * 1.5));
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws here, where the Android backend gives the app an isolated storage file.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] opening " + uri);
            public void QuitApplication() => Environment.Exit(0);

            /// <summary>
            /// Callbacks run on thread-pool threads and may overlap when one outlasts the interval,
            /// whereas Android runs them one at a time on the UI thread.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }
        }

        // Sends each animation a step longer than any animation, so it ends at once.
        class InstantTicker : Ticker
        {
            bool enabled;

            protected override void EnableTimer()
            {
                if (enabled)
                    return;
                enabled = true;
                while (enabled)
                    SendSignals(int.MaxValue);
            }

            protected override void DisableTimer() => enabled = false;
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}

// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): headless platform
// services on Android's main thread, a 360x640 screen at scale 1 whose renderers draw nothing but, as
// Android's views do, refuse a change from another thread, and alerts printed instead of shown.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;
            var services = new HeadlessPlatformServices();
            Device.PlatformServices = services;
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            // Alerts are printed and answered false at once, as if cancelled, whereas
            // Xamarin.Forms on Android shows a dialog and waits for the user.
            MessagingCenter.Subscribe<Page, AlertArguments>(services, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{alert.Cancel}]");
                alert.SetResult(false);
            });
        }

        private class HeadlessPlatformServices : IPlatformServices, ISystemResourcesProvider, IIsolatedStorageFile
        {
            public bool IsInvokeRequired => !Android.OS.Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Android.OS.Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// Both hash methods throw here, whereas Xamarin.Forms' Android services compute the
            /// hashes.
            /// </summary>
            public string GetHash(string input) => throw new NotSupportedException();

            public string GetMD5Hash(string input) => throw new NotSupportedException();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => this;

            // No renderer loads images, so the image cache holds no files.
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException();

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Run(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (await Device.InvokeOnMainThreadAsync(callback));
            });

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Every view measures as zero here, whereas the Android renderers measure the native
            /// view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(360, 640);

            public override Size ScaledScreenSize => PixelScreenSize;

            public override double ScalingFactor => 1;
        }

        /// <summary>
        /// No frames are drawn, so animations end at once.
        /// </summary>
        private class HeadlessTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// This body is empty, whereas Xamarin.Forms' activity sets up its native layout here.
        /// </summary>
        protected internal override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Puts the application's main page on a 360x640 screen, with a renderer for each view.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Enable(application.MainPage);
            // The screen size is fixed at 360x640 and never changes for rotation or resizing.
            application.MainPage.Layout(new Rectangle(0, 0, 360, 640));
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                visual.PropertyChanged += Render;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Enable(child);
            }
        }

        private static void Render(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Device.IsInvokeRequired)
            {
                throw new InvalidOperationException($"Only the main thread can touch the views: {((Element)sender).StyleId}.{e.PropertyName}");
            }
        }
    }
}

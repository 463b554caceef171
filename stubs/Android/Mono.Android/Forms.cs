// Stand-in for Xamarin.Forms.Platform.Android's start (Forms.Init, ExportRendererAttribute) and a
// headless IPlatformServices: the main thread is AndroidStandIn.MainThread, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidStandIn;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(Xamarin.Forms.Platform.Android.EditorRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(Xamarin.Forms.Platform.Android.ButtonRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets up Xamarin.Forms for the activity: platform services, system resources, then the
        /// renderers and dependencies that the loaded assemblies export.
        /// </summary>
        public static void Init(Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo();
            // The idiom is fixed to Phone and the flags list is empty, whereas Xamarin.Forms picks
            // Phone or Tablet from the device's screen.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // As the activity's popup manager: Page.DisplayAlert shows a dialog on the screen.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, async (page, alert) =>
                alert.SetResult(await DeviceScreen.Prompts.Ask(alert.Accept == null ? "alert" : "confirm", alert.Title, alert.Message, null,
                    alert.Accept == null ? new[] { alert.Cancel } : new[] { alert.Accept, alert.Cancel }) == alert.Accept));
            IsInitialized = true;
        }

        static readonly object Alerts = new object();

        class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed at 1080×1920 pixels with a scaling of 3, where Xamarin.Forms reads the
            /// activity's real display metrics and follows rotation.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class AndroidPlatformServices : IPlatformServices
        {
            readonly Context context;

            public AndroidPlatformServices(Context context) { this.context = context; }

            public bool IsInvokeRequired => !MainThread.IsMain;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light, whereas Xamarin.Forms follows the device's night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

            public Ticker CreateTicker() => new MainThreadTicker();

            /// <summary>The app's assemblies with those they reference, loaded as Android loads them at start.</summary>
            public Assembly[] GetAssemblies()
            {
                var found = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                // Beyond the domain's own assemblies, references are loaded transitively from the
                // activity's assembly and this one. Names starting with System or Microsoft are
                // skipped, as are netstandard, mscorlib and any assembly that throws an
                // IOException on load. Xamarin.Forms on Android returns only
                // AppDomain.CurrentDomain's assemblies.
                var todo = new Queue<Assembly>(new[] { context.GetType().Assembly, GetType().Assembly });
                while (todo.Count > 0)
                {
                    foreach (var name in todo.Dequeue().GetReferencedAssemblies())
                    {
                        if (name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
                            continue;
                        if (found.Any(a => a.GetName().Name == name.Name))
                            continue;
                        try
                        {
                            var assembly = Assembly.Load(name);
                            found.Add(assembly);
                            todo.Enqueue(assembly);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                return found.ToArray();
            }

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }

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

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(Path.Combine(context.FilesDir.AbsolutePath, ".isolated"));

            /// <summary>Opening a link starts the browser, which shows on the device's screen.</summary>
            public void OpenUriAction(Uri uri)
            {
                context.StartActivity(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri.ToString())));
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                MainThread.PostDelayed(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                }, interval);
            }

            public void QuitApplication() => (context as Android.App.Activity)?.Finish();

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // No native view is measured: any view asks for at most 360 by 40, while
                // Xamarin.Forms measures the renderer's Android view.
                return new SizeRequest(new Size(Math.Min(widthConstraint, 360), Math.Min(heightConstraint, 40)));
            }
        }

        /// <summary>Animation frames every 16 ms on the main thread while an animation runs.</summary>
        class MainThreadTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => MainThread.Post(SendSignals), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }

            void SendSignals() => SendSignals(-1);
        }

        class AppStorage : IIsolatedStorageFile
        {
            readonly string root;

            public AppStorage(string root) { this.root = root; Directory.CreateDirectory(root); }

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

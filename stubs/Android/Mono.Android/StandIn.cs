// Part of the Android stand-in: the device itself (its main thread, folders, camera image, GPS fix,
// rotation, and the intents other apps would receive), which Android would be.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace AndroidStandIn
{
    /// <summary>The app's main (UI) thread: a queue run by whoever drives the device (launcher or test).</summary>
    public static class MainThread
    {
        static readonly object sync = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly LooperContext context = new LooperContext();

        public static Thread Thread { get; private set; }

        /// <summary>Exceptions that reached the main loop (on Android: the app's crash).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        public static bool IsMain => Thread == System.Threading.Thread.CurrentThread;

        public static void Post(Action action)
        {
            lock (sync)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(sync);
            }
        }

        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            // Kept in timers until it fires, since an unreferenced timer may be collected first.
            Timer timer = null;
            lock (timers)
                timers.Add(timer = new Timer(_ =>
                {
                    lock (timers)
                        timers.Remove(timer);
                    timer.Dispose();
                    Post(action);
                }));
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Makes the calling thread the main thread and runs the queue until nothing has been posted
        /// for settle, or until max has passed.
        /// </summary>
        public static void RunUntilIdle(TimeSpan settle, TimeSpan max)
        {
            Thread = System.Threading.Thread.CurrentThread;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            var end = DateTime.UtcNow + max;
            try
            {
                while (true)
                {
                    Action next = null;
                    lock (sync)
                    {
                        var now = DateTime.UtcNow;
                        if (queue.Count == 0 && now < end)
                            Monitor.Wait(sync, settle < end - now ? settle : end - now);
                        if (queue.Count > 0)
                            next = queue.Dequeue();
                    }
                    if (next == null)
                        return;
                    Run(next);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                lock (Crashes)
                    Crashes.Add(e);
                Console.Error.WriteLine("Main thread: " + e);
            }
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMain)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Device
    {
        /// <summary>The app's data folder: GARROVIA_DATA, or a folder in the user's local application data.</summary>
        public static string DataFolder => Plugin.Settings.CrossSettings.DataFolder;

        public static string Folder(string name)
        {
            var folder = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>What the camera sees: the JPEG named by GARROVIA_CAMERA_IMAGE, else a blank picture.</summary>
        public static byte[] CameraImage()
        {
            var path = Environment.GetEnvironmentVariable("GARROVIA_CAMERA_IMAGE");
            if (!string.IsNullOrEmpty(path))
                return File.ReadAllBytes(path);
            using (var stream = typeof(Device).Assembly.GetManifestResourceStream("placeholder.jpg"))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>The GPS fix from GARROVIA_GPS="lat,lon,alt"; null when unset.</summary>
        public static double[] GpsFix()
        {
            var text = Environment.GetEnvironmentVariable("GARROVIA_GPS");
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var parts = text.Split(',');
            var fix = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
                fix[i] = double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            return fix;
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<XDocument> manifest = new Lazy<XDocument>(() => LoadXml("AndroidManifest.xml"));

        /// <summary>The installed app's AndroidManifest.xml (copied beside the app's assemblies); null if none.</summary>
        static XDocument LoadXml(string path)
        {
            path = Path.Combine(AppContext.BaseDirectory, path);
            return File.Exists(path) ? XDocument.Load(path) : null;
        }

        internal static string PackageName => manifest.Value?.Root.Attribute("package")?.Value ?? "app";

        internal static bool Declares(string permission)
        {
            if (manifest.Value == null)
                return true;
            foreach (var uses in manifest.Value.Root.Elements("uses-permission"))
                if ((string)uses.Attribute(android + "name") == permission)
                    return true;
            return false;
        }

        /// <summary>The paths (name, path) of the files-path roots of the FileProvider with this authority; null if none is declared.</summary>
        internal static List<(string name, string path)> ProviderPaths(string authority)
        {
            if (manifest.Value == null)
                return null;
            foreach (var provider in manifest.Value.Descendants("provider"))
            {
                if ((string)provider.Attribute(android + "authorities") != authority)
                    continue;
                var paths = new List<(string, string)>();
                foreach (var meta in provider.Elements("meta-data"))
                {
                    var resource = ((string)meta.Attribute(android + "resource") ?? "").Replace("@xml/", "");
                    var xml = LoadXml(Path.Combine("Resources", "xml", resource + ".xml"));
                    foreach (var root in xml?.Root.Elements("files-path") ?? new XElement[0])
                        paths.Add(((string)root.Attribute("name"), (string)root.Attribute("path") ?? "."));
                }
                return paths;
            }
            return null;
        }

        internal static Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
        internal static Android.Locations.LocationManager LocationManager { get; } = new Android.Locations.LocationManager();

        /// <summary>Turns the device; the display and the orientation listeners see the new rotation.</summary>
        public static void Rotate(Android.Views.SurfaceOrientation rotation)
        {
            WindowManager.DefaultDisplay.Rotation = rotation;
            Android.Views.OrientationEventListener.Notify((int)rotation * 90);
        }

        static readonly List<Android.Content.Intent> intents = new List<Android.Content.Intent>();

        /// <summary>Intents started since the last call (the screen shows them), which empties the list.</summary>
        public static List<Android.Content.Intent> TakeIntents()
        {
            lock (intents)
            {
                var shown = new List<Android.Content.Intent>(intents);
                intents.Clear();
                return shown;
            }
        }

        internal static void Show(Android.Content.Intent intent)
        {
            lock (intents)
                intents.Add(intent);
        }
    }
}

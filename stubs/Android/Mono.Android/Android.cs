// Stand-in for Mono.Android (Xamarin.Android is not to be had here): the Android members 002 and
// its start call, working on this machine. Files live under GARROVIA_DATA (AndroidStandIn.Device).
using System;
using System.Collections.Generic;
using System.IO;
using AndroidStandIn;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            // A plain managed cast here, which throws InvalidCastException unless the object
            // already is a TResult; Xamarin.Android's JavaCast casts the underlying Java object
            // instead.
            return (TResult)instance;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string WindowService = "window";

        public virtual string PackageName => Device.PackageName;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>The app's private files: GARROVIA_DATA/files.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Folder("files"));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WindowService: return (Java.Lang.Object)Device.WindowManager;
                case LocationService: return Device.LocationManager;
                // Any other service name gives null here, unlike Android, which offers further
                // system services.
                default: return null;
            }
        }

        /// <summary>No other app runs here: the intent is put on the device's screen.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // Never throws ActivityNotFoundException here, unlike Android when no activity handles
            // the intent.
            Device.Show(intent);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 268435456 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent() { }

        public Intent(string action) { Action = action; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }

        public override string ToString()
        {
            var text = "Intent { act=" + Action;
            if (Data != null) text += " dat=" + Data;
            if (Type != null) text += " typ=" + Type;
            if (Flags != 0) text += " flg=" + Flags;
            foreach (var extra in Extras)
            {
                var value = extra.Value?.ToString() ?? "null";
                value = value.Replace("\n", " ").Trim();
                text += " " + extra.Key + "=" + (value.Length > 60 ? value.Substring(0, 60) + "..." : value);
            }
            return text + " }";
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));
        }

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            /// <summary>Developer settings of the device: mock locations are off.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Every other setting name gives null here, whereas Android returns whatever value
                // the device stores.
                return name == "mock_location" ? "0" : null;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    using Android.Content;

    public static class ContextCompat
    {
        /// <summary>The grants the user gave, as Plugin.Permissions keeps them for this device.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            Plugin.Permissions.Abstractions.Permission asked;
            if (!AndroidStandIn.Device.Declares(permission))
                return Android.Content.PM.Permission.Denied;
            if (permission.Contains("LOCATION"))
                asked = Plugin.Permissions.Abstractions.Permission.Location;
            else if (permission.Contains("CAMERA"))
                asked = Plugin.Permissions.Abstractions.Permission.Camera;
            else if (permission.Contains("EXTERNAL_STORAGE"))
                asked = Plugin.Permissions.Abstractions.Permission.Storage;
            else
                return Android.Content.PM.Permission.Granted;
            var status = Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(asked).Result;
            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }

    public static class FileProvider
    {
        /// <summary>content://AUTHORITY/NAME/PATH for a file under a files-path root the manifest gives the provider.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var roots = AndroidStandIn.Device.ProviderPaths(authority);
            if (roots == null)
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            foreach (var (name, path) in roots)
            {
                var root = Path.GetFullPath(Path.Combine(context.FilesDir.AbsolutePath, path)).TrimEnd(Path.DirectorySeparatorChar);
                if (file.AbsolutePath.StartsWith(root + Path.DirectorySeparatorChar))
                    return Android.Net.Uri.Parse("content://" + authority + "/" + name + "/" + file.AbsolutePath.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes { Lollipop = 21, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 28, whereas Android reports the running device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        /// <summary>The shared storage: GARROVIA_DATA/sdcard/TYPE.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Device.Folder("sdcard"), type));
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine(tag + ": " + msg);
            // Always 0 here; Android's Log.i returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);
    }

    public enum Format { Unknown = 0, Rgb565 = 4 }

    public class Canvas : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Content;

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
    }

    public class EditText : TextView
    {
        /// <summary>Comes with the system's opaque field background.</summary>
        public EditText(Context context) : base(context)
        {
            SetBackgroundColor(new Android.Graphics.Color(255, 255, 255, 255));
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }
}

// Stand-in for the Java classes of Mono.Android (Xamarin.Android is not to be had here): the
// members 002 calls, done with .NET.
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class Math
    {
        public static double Abs(double a) => System.Math.Abs(a);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly string name;

        Locale(string name) { this.name = name; }

        /// <summary>The device's language: LANG (e.g. fr_FR.UTF-8), else French as the app's own texts.</summary>
        public static Locale Default
        {
            get
            {
                var lang = Environment.GetEnvironmentVariable("LANG");
                if (string.IsNullOrEmpty(lang) || lang == "C" || lang.StartsWith("C.") || lang == "POSIX")
                    lang = "fr_FR";
                return new Locale(lang.Split('.', '@')[0]);
            }
        }

        public override string ToString() => name;
    }

    public class UUID : Java.Lang.Object
    {
        readonly Guid guid;

        UUID(Guid guid) { this.guid = guid; }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override string ToString() => guid.ToString();
    }
}

// Stand-in for the Xam.Plugins.Settings package (not served): CrossSettings.Current as ISettings,
// a key/value store kept in a file under GARROVIA_DATA so that values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// Only string values exist here; the plugin's ISettings also has overloads for other value
        /// types, and members such as Remove and Clear.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings(Path.Combine(DataFolder, "settings.txt")));

        public static ISettings Current => current.Value;

        /// <summary>The app's data folder: GARROVIA_DATA, or a folder in the user's local application data.</summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("GARROVIA_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarroVia");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>One "key=value" line per setting, with \n and \\ escaped.</summary>
    internal class FileSettings : ISettings
    {
        private readonly string path;
        private readonly object sync = new object();

        public FileSettings(string path) { this.path = path; }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (sync)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// fileName is ignored, so every value goes into the one settings.txt; the plugin uses
        /// fileName to pick a separate store.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (sync)
            {
                var values = Read();
                if (values.TryGetValue(key, out var old) && old == value)
                    return false;
                values[key] = value;
                var lines = new List<string>();
                foreach (var pair in values)
                    lines.Add(Escape(pair.Key) + "=" + Escape(pair.Value));
                File.WriteAllLines(path, lines);
                return true;
            }
        }

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(path))
                return values;
            foreach (var line in File.ReadAllLines(path))
            {
                var i = line.IndexOf('=');
                if (i > 0)
                    values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
            }
            return values;
        }

        private static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");

        private static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i] == 'e' ? '=' : s[i]);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}

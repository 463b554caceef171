// Stand-in for the Xam.Plugin.Geolocator package (not served): the device's GPS. Its position is
// GARROVIA_GPS="lat,lon,alt", read each time it is asked; unset means no fix.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; private set; }
    }

    /// <summary>
    /// Carries no error here, unlike the plugin's PositionErrorEventArgs, which has an Error
    /// property saying why the updates failed.
    /// </summary>
    public class PositionErrorEventArgs : EventArgs
    {
    }

    public enum ActivityType { Other }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionErrorEventArgs> PositionError;
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan timeout);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> current = new Lazy<IGeolocator>(() => new EnvironmentGeolocator());

        public static IGeolocator Current => current.Value;
    }

    internal class EnvironmentGeolocator : IGeolocator
    {
        private CancellationTokenSource listening;

        /// <summary>
        /// Kept but never read in this stub; the plugin uses it to choose the accuracy it asks the
        /// device for.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening => listening != null;
        /// <summary>
        /// Both are fixed to true in this stub, whereas the plugin asks the device whether it has a
        /// location provider and whether that provider is turned on.
        /// </summary>
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;

        public event EventHandler<PositionErrorEventArgs> PositionError;
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>Null when the device has no fix, as the plugin answers a request that got none.</summary>
        public Task<Position> GetPositionAsync(TimeSpan timeout)
        {
            // The timeout is ignored and the answer comes at once, whereas the plugin waits up to
            // the timeout for a fix.
            return Task.FromResult(ReadFix());
        }

        /// <summary>
        /// Updates arrive after the call returns, then at most every minimumTime, and a new fix
        /// only once it is minimumDistance metres from the last one reported.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            if (listening != null)
                return Task.FromResult(false);
            var cancel = listening = new CancellationTokenSource();
            Task.Run(async () =>
            {
                Position last = null;
                bool lost = false;
                try
                {
                    await Task.Delay(100, cancel.Token);
                    while (!cancel.IsCancellationRequested)
                    {
                        var fix = ReadFix();
                        if (fix == null && !lost)
                            PositionError?.Invoke(this, new PositionErrorEventArgs());
                        else if (fix != null && (last == null || lost || Distance(last, fix) >= minimumDistance))
                        {
                            last = fix;
                            PositionChanged?.Invoke(this, new PositionEventArgs(fix));
                        }
                        lost = fix == null;
                        await Task.Delay(minimumTime, cancel.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            listening?.Cancel();
            listening = null;
            return Task.FromResult(true);
        }

        private static Position ReadFix()
        {
            var value = Environment.GetEnvironmentVariable("GARROVIA_GPS");
            if (string.IsNullOrWhiteSpace(value))
                return null;
            var parts = value.Split(',');
            var numbers = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    return null;
            }
            if (parts.Length < 2)
                return null;
            return new Position { Latitude = numbers[0], Longitude = numbers[1], Altitude = numbers[2], Timestamp = DateTimeOffset.UtcNow };
        }

        /// <summary>Metres between two fixes (equirectangular, enough for a few km).</summary>
        private static double Distance(Position a, Position b)
        {
            const double R = 6371000;
            double x = (b.Longitude - a.Longitude) * Math.PI / 180 * Math.Cos((a.Latitude + b.Latitude) * Math.PI / 360);
            double y = (b.Latitude - a.Latitude) * Math.PI / 180;
            return Math.Sqrt(x * x + y * y) * R;
        }
    }
}

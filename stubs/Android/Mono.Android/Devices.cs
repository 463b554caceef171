// Stand-in for Mono.Android's camera, location and media members: the camera takes the picture
// GARROVIA_CAMERA_IMAGE names, the GPS reports GARROVIA_GPS (AndroidStandIn.Device).
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;
using AndroidStandIn;

namespace Android.Hardware
{
    /// <summary>
    /// Imitates Android's camera, location and media scanner on this machine: pictures and fixes
    /// come from the Device class, and callbacks are queued with MainThread.Post so they arrive as
    /// they would on the main thread.
    /// </summary>
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        readonly int cameraId;
        Parameters parameters;
        bool released;
        bool previewing;
        Android.Views.ISurfaceHolder display;
        static readonly HashSet<int> opened = new HashSet<int>();

        Camera(int cameraId)
        {
            this.cameraId = cameraId;
            var image = Device.CameraImage();
            var size = JpegSize(image);
            parameters = new Parameters
            {
                SupportedPictureSizes = new List<Size> { size, new Size(size.Width / 2, size.Height / 2) },
                SupportedPreviewSizes = new List<Size> { new Size(640, 480), new Size(1280, 720), new Size(1920, 1080) },
                SupportedFocusModes = new List<string> { "auto", "continuous-picture" },
                FocusMode = "auto"
            };
        }

        /// <summary>As on Android, a camera opened and not yet released can't be opened again.</summary>
        public static Camera Open(int cameraId)
        {
            if (cameraId < 0 || cameraId > 1 || !opened.Add(cameraId))
                throw new Exception("Fail to connect to camera service");
            return new Camera(cameraId);
        }

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
        {
            cameraInfo.Facing = (CameraFacing)cameraId;
            // Orientation is fixed at 90 for the back camera and 270 for the front, and an id
            // other than 0 or 1 doesn't throw, whereas Android reads both from the device.
            cameraInfo.Orientation = cameraId == 0 ? 90 : 270;
        }

        public Parameters GetParameters()
        {
            Check();
            return parameters.Copy();
        }

        public void SetParameters(Parameters value)
        {
            Check();
            // Any values are accepted here; Android throws when a parameter is invalid or
            // unsupported.
            parameters = value.Copy();
        }

        public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder)
        {
            Check();
            display = holder;
        }

        public void SetDisplayOrientation(int degrees)
        {
            // Degrees are ignored here; on Android they rotate the preview.
            Check();
        }

        public void StartPreview()
        {
            Check();
            previewing = true;
        }

        public void StopPreview()
        {
            Check();
            previewing = false;
        }

        public void Release()
        {
            if (!released)
                opened.Remove(cameraId);
            released = true;
            previewing = false;
        }

        /// <summary>As on Android: only while previewing; the preview stops and the JPEG comes on the main thread.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            Check();
            if (!previewing || display == null)
                throw new Exception("takePicture failed");
            previewing = false;
            var data = Device.CameraImage();
            MainThread.Post(() =>
            {
                shutter?.OnShutter();
                raw?.OnPictureTaken(null, this);
                jpeg?.OnPictureTaken(data, this);
            });
        }

        void Check()
        {
            if (released)
                throw new Exception("Camera is being used after Camera.release() was called");
        }

        /// <summary>Width and height from the JPEG's frame header (SOFn), 640x480 if none is found.</summary>
        static Size JpegSize(byte[] jpeg)
        {
            for (int i = 2; i + 9 < jpeg.Length && jpeg[i] == 0xFF;)
            {
                int marker = jpeg[i + 1];
                int length = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new Size((jpeg[i + 7] << 8) | jpeg[i + 8], (jpeg[i + 5] << 8) | jpeg[i + 6]);
                i += 2 + length;
            }
            return new Size(640, 480);
        }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class Parameters : Java.Lang.Object
        {
            public IList<Size> SupportedPreviewSizes { get; internal set; }
            public IList<Size> SupportedPictureSizes { get; internal set; }
            public IList<string> SupportedFocusModes { get; internal set; }
            public string FocusMode { get; set; }
            public Size PictureSize { get; private set; }
            public Size PreviewSize { get; private set; }

            public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);

            public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);

            internal Parameters Copy() => (Parameters)MemberwiseClone();
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing { get; set; }
            public int Orientation { get; set; }
        }

        public interface IPictureCallback : Android.Runtime.IJavaObject
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }

        public interface IShutterCallback : Android.Runtime.IJavaObject
        {
            void OnShutter();
        }
    }
}

namespace Android.Locations
{
    public enum Format { Degrees = 0, Minutes = 1, Seconds = 2 }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public long Time { get; set; }
        public bool IsFromMockProvider { get; set; }

        /// <summary>Android's form: "DDD:MM:SS.SSSSS" for Seconds, "DDD:MM.MMMMM" for Minutes.</summary>
        public static string Convert(double coordinate, Format outputType)
        {
            // No range check here; Android throws IllegalArgumentException for a coordinate
            // outside -180 to 180 or NaN.
            var text = coordinate < 0 ? "-" : "";
            coordinate = Math.Abs(coordinate);
            if (outputType == Format.Degrees)
                return text + coordinate.ToString("0.#####", CultureInfo.InvariantCulture);
            int degrees = (int)Math.Floor(coordinate);
            text += degrees + ":";
            coordinate = (coordinate - degrees) * 60;
            if (outputType == Format.Minutes)
                return text + coordinate.ToString("0.#####", CultureInfo.InvariantCulture);
            int minutes = (int)Math.Floor(coordinate);
            return text + minutes + ":" + ((coordinate - minutes) * 60).ToString("0.#####", CultureInfo.InvariantCulture);
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>The device's fix (GARROVIA_GPS), given by the GPS provider only; null without one.</summary>
        public Location GetLastKnownLocation(string provider)
        {
            var fix = Device.GpsFix();
            if (fix == null || provider != GpsProvider)
                return null;
            return new Location(provider)
            {
                Latitude = fix[0],
                Longitude = fix[1],
                Altitude = fix[2],
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        public void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
        {
            var location = GetLastKnownLocation(provider);
            // The looper argument is ignored here and the update goes through MainThread.Post,
            // whereas Android delivers it on the given looper's thread.
            if (location != null)
                MainThread.Post(() => listener.OnLocationChanged(location));
        }
    }
}

namespace Android.Media
{
    using Android.Content;

    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>The gallery of this device is the folder itself: each file found is reported as scanned.</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                var uri = System.IO.File.Exists(path) ? Android.Net.Uri.Parse("file://" + path) : null;
                if (callback != null)
                    MainThread.Post(() => callback.OnScanCompleted(path, uri));
            }
        }
    }
}

/*
 * Shows a live camera preview inside an Android view, takes a JPEG when a capture page sends
 * "TakePicture", saves it to a temporary file and queues it with the current location for
 * processing. Surface callbacks and the app's sleep and resume events drive the camera: open, then
 * PrepareAndStartCamera for picture size, focus and display surface, then orientation, then
 * StartPreview. OnMeasure and SurfaceChanged share previewSize, which is picked from the sizes
 * cached by the Preview setter. SafeToTakePicture is cleared before each shot and set again once
 * the file is queued, so only one capture runs at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Util;
using Android.Views;

using GarroVia.Pages.Camera;
using GarroVia.Services;

using Xamarin.Forms;

using Camera = Android.Hardware.Camera;
using File = Java.IO.File;

// Ref.: https://developer.xamarin.com/recipes/android/media/take_advantage_of_the_native_camera_overlay/

namespace GarroVia.Droid
{
    /// <summary>
    /// Hosts a SurfaceView for the camera preview, takes pictures when one of the four capture
    /// pages sends "TakePicture", and queues each JPEG for processing. It owns the opened camera:
    /// the camera is opened when the surface is created or the app resumes, and released when the
    /// surface is destroyed or the app sleeps.
    /// </summary>
    public sealed class CameraPreview : ViewGroup, ISurfaceHolderCallback, Camera.IPictureCallback
    {
        SurfaceView surfaceView;
        ISurfaceHolder holder;
        /// <summary>
        /// Chosen by OnMeasure, or by SurfaceChanged when still null, and applied to the camera
        /// only in SurfaceChanged.
        /// </summary>
        Camera.Size previewSize;
        /// <summary>
        /// Filled by the Preview setter; until a camera is assigned it is null and OnMeasure
        /// chooses no preview size. Assigning null to Preview leaves the previous list in place.
        /// </summary>
        IList<Camera.Size> supportedPreviewSizes;
        Camera camera;
        /// <summary>
        /// Camera id used both to open the camera and to read its facing and sensor orientation; as
        /// an int field it is 0 unless assigned.
        /// </summary>
        public int cameraType;
        IWindowManager windowManager;
        private PhotoProofLibrary.FileProcessingService ProcessingService;

        /// <summary>
        /// Capture gate: each message handler clears it before calling TakePicture, and
        /// AddToProcessingService sets it again on the main thread after the file is queued, so
        /// messages that arrive during a capture are dropped.
        /// </summary>
        public bool SafeToTakePicture;
        /// <summary>
        /// True only after StartPreview in SurfaceChanged or on resume; SurfaceCreated skips
        /// opening a camera while it is true, and teardown only stops and releases the camera when
        /// it is true.
        /// </summary>
        private bool mIsPreviewing;

        /// <summary>
        /// Set by Handle_Sleeping when a running preview was released, so that Handle_Resuming
        /// reopens the camera only in that case.
        /// </summary>
        public bool ResumeMe;

        public bool IsPreviewing
        {
            get { return this.mIsPreviewing; }
            set { this.mIsPreviewing = value; }
        }

        /// <summary>
        /// Assigning a camera caches its supported preview sizes and requests a layout, so the next
        /// OnMeasure can choose previewSize for it.
        /// </summary>
        public Camera Preview
        {
            get
            {
                return this.camera;
            }

            set
            {
                this.camera = value;
                if (this.camera != null)
                {
                    this.supportedPreviewSizes = this.Preview.GetParameters().SupportedPreviewSizes;
                    this.RequestLayout();
                }
            }
        }

        public CameraPreview(Context context) : base(context)
        {
            SafeToTakePicture = false;

            // pour que le surfaceChanged soit appelé qd on passe en veille
            ((App)Application.Current).Resuming += this.Handle_Resuming;
            ((App)Application.Current).Sleeping += this.Handle_Sleeping;

            ProcessingService = PhotoProofLibrary.FileProcessingService.Instance;
            surfaceView = new SurfaceView(context);
            this.AddView(this.surfaceView);

            // Kept for setCameraDisplayOrientation, which reads the current display rotation from
            // it.
            this.windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            this.mIsPreviewing = false;

            this.holder = this.surfaceView.Holder;
            // Registers this view for SurfaceCreated, SurfaceChanged and SurfaceDestroyed, which
            // open, configure and release the camera.
            this.holder.AddCallback(this);
        }

        /// <summary>
        /// Unsubscribes all four pages first so no capture can start while the app sleeps, then
        /// releases the camera only if it was previewing.
        /// </summary>
        private void Handle_Sleeping(object sender, EventArgs e)
        {
            Console.WriteLine("OnSleeping Handler");
            SafeToTakePicture = false;

            MessagingCenter.Unsubscribe<TakeTransportPicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakePicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakeRoomPicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakeDocumentPage, string>(this, "TakePicture");

            if (IsPreviewing)
            {
                IsPreviewing = false;

                // StopPreview and Release are in separate try blocks so that Release is still
                // attempted when stopping throws.
                try
                {
                    this.Preview.StopPreview();
                }
                catch (Exception exc)
                {
                }

                try
                {
                    this.Preview.Release();
                }
                catch (Exception exc)
                {
                }

                this.ResumeMe = true;
            }
            else
            {
                this.ResumeMe = false;
            }
        }

        /// <summary>
        /// Subscriptions are restored on every resume, but the camera is reopened only when it was
        /// released by sleep and a user is logged in.
        /// </summary>
        private void Handle_Resuming(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<TakeTransportPicturePage, string>(this, "TakePicture", this.TakeTransportPictureMessageHandler);
            MessagingCenter.Subscribe<TakePicturePage, string>(this, "TakePicture", this.TakePictureMessageHandler);
            MessagingCenter.Subscribe<TakeRoomPicturePage, string>(this, "TakePicture", this.TakeRoomPictureMessageHandler);
            MessagingCenter.Subscribe<TakeDocumentPage, string>(this, "TakePicture", this.TakeDocumentHandler);

            Console.WriteLine("OnResuming Handler");

            if (this.ResumeMe && UserSessionService.Instance.User != null)
            {
                this.ResumeMe = false;

                try
                {
                    this.Preview = Camera.Open(this.cameraType);
                    // Order matters: parameters and display surface first, then orientation, then
                    // StartPreview; SafeToTakePicture is set again at the end.
                    PrepareAndStartCamera();

                    setCameraDisplayOrientation(this.Preview);

                    this.Preview.StartPreview();
                    this.IsPreviewing = true;
                    this.SafeToTakePicture = true;
                }
                catch (Exception exc)
                {
                    Console.WriteLine("OnResuming in CameraPreview: " + exc.Message);
                    Console.WriteLine(exc.Source);
                    Console.WriteLine(exc.StackTrace);
                    // Opening can fail when the camera is held elsewhere; the page is then popped,
                    // and navigation runs on the main thread.
                    Device.BeginInvokeOnMainThread(() => PageNavigationService.Instance.Pop());
                }
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // We purposely disregard child measurements because act as a
            // wrapper to a SurfaceView that centers the camera preview instead
            // of stretching it.
            var width = ResolveSize(this.SuggestedMinimumWidth, widthMeasureSpec);
            var height = ResolveSize(this.SuggestedMinimumHeight, heightMeasureSpec);
            // The view takes whatever size the parent allows, then picks the camera preview size
            // that fits it best.
            this.SetMeasuredDimension(width, height);

            if (this.supportedPreviewSizes != null)
            {
                // Recomputed on every measure, so SurfaceChanged applies the size matching the
                // view's latest dimensions.
                this.previewSize = this.GetOptimalPreviewSize(this.supportedPreviewSizes, width, height);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            // The SurfaceView is measured exactly to this view's size and laid out at the origin,
            // filling it.
            surfaceView.Measure(msw, msh);
            surfaceView.Layout(0, 0, r - l, b - t);
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            MessagingCenter.Subscribe<TakeTransportPicturePage, string>(this, "TakePicture", this.TakeTransportPictureMessageHandler);
            MessagingCenter.Subscribe<TakePicturePage, string>(this, "TakePicture", this.TakePictureMessageHandler);
            MessagingCenter.Subscribe<TakeRoomPicturePage, string>(this, "TakePicture", this.TakeRoomPictureMessageHandler);
            MessagingCenter.Subscribe<TakeDocumentPage, string>(this, "TakePicture", this.TakeDocumentHandler);

            try
            {
                // The Surface has been created, acquire the camera and tell it where
                // to draw.
                if (!this.mIsPreviewing)
                {
                    // A camera is opened only when none is previewing; if Open throws, Preview
                    // keeps its previous value, and with null SurfaceChanged returns early.
                    this.Preview = Camera.Open(this.cameraType);
                }
            }
            catch (Exception exc)
            {
            }

            if (this.Preview != null)
            {
                PrepareAndStartCamera();
            }
        }

        /// <summary>
        /// Prepares but does not start the preview. It keeps the largest picture size under 4096 on
        /// both sides: for 4608x3456, 4000x3000 and 1920x1080, the first is rejected by its
        /// dimensions, 4000x3000 is kept and 1920x1080 has a smaller area. If no size qualifies,
        /// the picture size is left unchanged.
        /// </summary>
        private void PrepareAndStartCamera()
        {
            // Configuration des paramètres recommandés par Google - résolution maximale pour l'appareil photo arrière
            Camera.Parameters mParameters = this.Preview.GetParameters();
            IList<Camera.Size> localSizes = mParameters.SupportedPictureSizes;
            Camera.Size mBestSize = null;

            foreach (Camera.Size s in localSizes)
            {
                if (mBestSize == null || (s.Height * s.Width) > (mBestSize.Height * mBestSize.Width))
                {
                    if (s.Height < 4096 && s.Width < 4096)
                        mBestSize = s;
                }
            }
            if (mBestSize != null)
            {
                mParameters.SetPictureSize(mBestSize.Width, mBestSize.Height);
            }

            IList<string> focusModes = this.Preview.GetParameters().SupportedFocusModes;
            // "continuous-picture" is the Android focus-mode value for continuous autofocus suited
            // to still capture; other devices keep their default mode.
            bool contCapture = focusModes != null && focusModes.Contains("continuous-picture");
            if (contCapture)
            {
                mParameters.FocusMode = "continuous-picture";
            }

            // Set desired camera parameters (image size etc.)
            Preview.SetParameters(mParameters);

            // Binds the camera to the SurfaceView's surface; StartPreview is then called by
            // SurfaceChanged or by Handle_Resuming.
            Preview.SetPreviewDisplay(this.holder);

            this.SafeToTakePicture = true;
        }

        /// <summary>
        /// Stops the preview and releases the camera; the next surface creation opens it again.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {

            MessagingCenter.Unsubscribe<TakeTransportPicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakePicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakeRoomPicturePage, string>(this, "TakePicture");
            MessagingCenter.Unsubscribe<TakeDocumentPage, string>(this, "TakePicture");

            // Preview is set to null after release, so the restart queued by
            // AddToProcessingService skips a released camera.
            if (this.Preview != null && this.mIsPreviewing)
            {
                this.mIsPreviewing = false;
                this.Preview.StopPreview();
                this.Preview.Release();
                this.Preview = null;
            }
        }

        /// <summary>
        /// Stops the preview before changing parameters, applies previewSize and display
        /// orientation, then restarts the preview and reopens the capture gate.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {

            // If your preview can change or rotate, take care of those events here.
            // Make sure to stop the preview before resizing or reformatting it.

            // Configure Preview

            // No camera when opening it failed at surface creation.
            if (this.Preview == null)
            {
                return;
            }

            try
            {
                this.Preview.StopPreview();
            }
            catch (Exception exc)
            {
            }

            Camera.Parameters parameters = this.Preview.GetParameters();

            // previewSize comes from the last OnMeasure, or from the surface's size when the camera
            // was assigned after it.
            if (this.previewSize == null)
            {
                this.previewSize = this.GetOptimalPreviewSize(this.supportedPreviewSizes, width, height);
            }
            parameters.SetPreviewSize(this.previewSize.Width, this.previewSize.Height);

            this.RequestLayout();
            this.setCameraDisplayOrientation(this.Preview);

            try
            {
                // A failure to apply the parameters is ignored, so the preview still starts with
                // the camera's current settings.
                this.Preview.SetParameters(parameters);
            }
            catch (Exception exc)
            {
            }

            this.Preview.StartPreview();
            this.IsPreviewing = true;
            this.SafeToTakePicture = true;
        }

        /// <summary>
        /// Each of the four page handlers checks and clears the gate, then captures with no shutter
        /// or raw callback and this view as the JPEG callback, which leads to OnPictureTaken.
        /// </summary>
        private void TakeTransportPictureMessageHandler(TakeTransportPicturePage sender, string eventArgs)
        {
            if (this.SafeToTakePicture)
            {
                this.SafeToTakePicture = false;

                this.Preview.TakePicture(null, null, this);
            }
        }

        private void TakePictureMessageHandler(TakePicturePage sender, string eventArgs)
        {
            if (this.SafeToTakePicture)
            {
                this.SafeToTakePicture = false;

                this.Preview.TakePicture(null, null, this);
            }
        }

        private void TakeRoomPictureMessageHandler(TakeRoomPicturePage sender, string eventArgs)
        {
            if (this.SafeToTakePicture)
            {
                this.SafeToTakePicture = false;

                this.Preview.TakePicture(null, null, this);
            }
        }

        private void TakeDocumentHandler(TakeDocumentPage sender, string eventArgs)
        {
            if (this.SafeToTakePicture)
            {
                this.SafeToTakePicture = false;

                this.Preview.TakePicture(null, null, this);
            }
        }

        /// <summary>
        /// The Android camera stops its preview after a capture, so nothing is shown until
        /// AddToProcessingService restarts it. The disk write runs on a pool thread through
        /// Task.Run, and the returned task is not awaited.
        /// </summary>
        void Camera.IPictureCallback.OnPictureTaken(byte[] data, Camera camera)
        {
            System.Console.WriteLine("JPG: " + data.Length);

            Task.Run(() =>
            {
                Console.WriteLine("OnPictureTaken.LaunchedTask: " + Task.CurrentId);
                this.AddToProcessingService(data, camera);
            });
        }

        /// <summary>
        /// Writes the JPEG to a unique temporary file, queues it with the current location, then
        /// restarts the preview on the main thread. Null or empty data throws before anything is
        /// written or queued, so the preview is not restarted and SafeToTakePicture stays false.
        /// </summary>
        private async Task AddToProcessingService(byte[] data, Camera camera)
        {
            Console.WriteLine("AddToProcessingService: " + Task.CurrentId);

            Console.WriteLine("Saving picture and adding it to the processing queue...");
            if (data == null || data.Length == 0)
            {
                throw new ApplicationException("Picture is null !");
            }

            // We save the byte[] to the disk
            var filepath = GetTmpFilePath(".jpg");

            using (var fileStream = new FileStream(filepath, System.IO.FileMode.Create, FileAccess.Write))
            {
                await fileStream.WriteAsync(data, 0, data.Length);
                fileStream.Close();
            }
            // Drops this method's reference to the image bytes once they are on disk.
            data = null;

            // We add the file to the processing queue
            var location = PhotoProofLibrary.LocationService.Instance.Location;
            ProcessingService.AddFileToProcess(new PhotoProofLibrary.ProcessingFile(filepath, location));

            // We restart the preview, unless the surface was destroyed and the camera released
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Preview?.StartPreview();
                this.SafeToTakePicture = true;
            });
        }
        

        /// <summary>
        /// First pass: among sizes whose width/height ratio is within 0.1 of w/h, the one whose
        /// height is closest to h. Otherwise it falls back to the closest height overall. Example:
        /// w=1080, h=1920 gives 0.5625, so landscape sizes like 1920x1080 (1.78) all fail and the
        /// fallback picks the height nearest 1920. On ties the first size wins; null sizes return
        /// null.
        /// </summary>
        Camera.Size GetOptimalPreviewSize(IList<Camera.Size> sizes, int w, int h)
        {
            const double AspectTolerance = 0.1;
            double targetRatio = (double)w / h;

            if (sizes == null)
            {
                return null;
            }

            Camera.Size optimalSize = null;
            double minDiff = Double.MaxValue;

            int targetHeight = h;

            foreach (Camera.Size size in sizes)
            {
                double ratio = (double)size.Width / size.Height;

                if (Math.Abs(ratio - targetRatio) > AspectTolerance)
                    continue;
                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }
            if (optimalSize == null)
            {
                minDiff = Double.MaxValue;
                foreach (Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }
            return optimalSize;
        }

        /// <summary>
        /// Rotates the preview against the display: degrees comes from the screen rotation, front
        /// cameras add it to the sensor angle and then mirror, back cameras subtract it. A back
        /// sensor at 90 gives 90 at Rotation0 and 0 at Rotation90; a front sensor at 270 gives 270,
        /// then 90 after mirroring.
        /// </summary>
        public void setCameraDisplayOrientation(Android.Hardware.Camera mCamera)
        {
            if (mCamera == null)
            {
                return;
            }

            Camera.CameraInfo info =
                    new Camera.CameraInfo();
            // Uses cameraType, so it must be the same id that mCamera was opened with.
            Android.Hardware.Camera.GetCameraInfo(this.cameraType, info);
            IWindowManager windowManager = this.windowManager;
            SurfaceOrientation rotation = windowManager.DefaultDisplay.Rotation;

            int degrees = 0;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    degrees = 0;
                    break; // Natural orientation
                case SurfaceOrientation.Rotation90:
                    degrees = 90;
                    break; // Landscape left
                case SurfaceOrientation.Rotation180:
                    degrees = 180;
                    break; // Upside down
                case SurfaceOrientation.Rotation270:
                    degrees = 270;
                    break;// Landscape right
            }

            int result;

            if (info.Facing == CameraFacing.Front)
            {
                result = (info.Orientation + degrees) % 360;
                result = (360 - result) % 360; // compensate the mirror
            }
            else
            { // back-facing
                result = (info.Orientation - degrees + 360) % 360;
            }

            mCamera.SetDisplayOrientation(result);
        }

        /// returns a file name with unique id and specified extension
        private static string GetTmpFilePath(string extension)
        {
            // A random UUID has no dot, so ChangeExtension simply appends the extension to the
            // path in the process temp directory.
            string uid = Java.Util.UUID.RandomUUID().ToString();
            string path = System.IO.Path.GetTempPath();
            string tmpPath = System.IO.Path.Combine(path, uid);
            return System.IO.Path.ChangeExtension(tmpPath, extension);
        }
    }
}

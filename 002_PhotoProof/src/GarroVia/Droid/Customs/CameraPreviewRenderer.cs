using Android.Content;

using GarroVia.Droid.Customs;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GarroVia.Models.Camera.CameraPreview), typeof(CameraPreviewRenderer))]
namespace GarroVia.Droid.Customs
{
    /// <summary>
    /// Shows the Forms CameraPreview of the capture pages with the native CameraPreview, which
    /// opens the camera the element names (Rear = back camera 0, Front = 1).
    /// </summary>
    public class CameraPreviewRenderer : ViewRenderer<GarroVia.Models.Camera.CameraPreview, GarroVia.Droid.CameraPreview>
    {
        public CameraPreviewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GarroVia.Models.Camera.CameraPreview> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                SetNativeControl(new GarroVia.Droid.CameraPreview(Context));
            }

            // Set before the surface is created, since SurfaceCreated opens this camera.
            if (e.NewElement != null)
            {
                Control.cameraType = (int)e.NewElement.Camera;
            }
        }
    }
}

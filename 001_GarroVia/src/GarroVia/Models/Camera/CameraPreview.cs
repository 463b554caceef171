/*
 * Defines a view whose Camera choice is stored in a bindable property, so it can be set through
 * bindings or styles; it defaults to the rear camera.
 */
using Xamarin.Forms;

namespace GarroVia.Models.Camera
{
    public class CameraPreview : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(
            propertyName: "Camera",
            returnType: typeof(CameraOptions),
            declaringType: typeof(CameraPreview),
            defaultValue: CameraOptions.Rear);

        public CameraOptions Camera
        {
            get { return (CameraOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }
    }
}

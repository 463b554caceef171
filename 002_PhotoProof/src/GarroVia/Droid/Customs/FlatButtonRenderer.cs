/*
 * Registers itself as the Android renderer for all Xamarin.Forms buttons; OnDraw only calls the
 * base, so buttons draw as the default renderer does.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Xamarin.Forms;
using GarroVia.Droid.Customs;

// Not developped
[assembly: ExportRenderer(typeof(Xamarin.Forms.Button), typeof(FlatButtonRenderer))]
namespace GarroVia.Droid.Customs
{
    public class FlatButtonRenderer : ButtonRenderer
    {
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }
    }
}

/*
 * Registers an Android renderer for every Xamarin.Forms Entry, which makes the native control's
 * background transparent once the base renderer has created it.
 */
using Android.Graphics;

using GarroVia.Droid.Customs;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace GarroVia.Droid.Customs
{
    public class CustomEntryRenderer: EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        public CustomEntryRenderer()
        {
        }
    }
}

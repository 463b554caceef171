/*
 * Registers an Android renderer for every Xamarin.Forms Editor, which clears the native control's
 * background to transparent after the base renderer has created it.
 */
using Android.Graphics;

using GarroVia.Droid.Customs;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace GarroVia.Droid.Customs
{
    public class CustomEditorRenderer: EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        public CustomEditorRenderer()
        {
        }
    }
}

/*
 * Renders the shared MyMap control on Android and asks the native map view for its GoogleMap once
 * an element is attached. Because this class re-implements IOnMapReadyCallback, the ready callback
 * lands here instead of in the base renderer's own implementation. OnMapReady therefore finds that
 * base method through reflection and passes the map on, so the base renderer still receives it.
 */
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PhotoProof.Source.UI.Gallery.MyMap), typeof(PhotoProof.Android.Source.CustomMapRenderer))]
namespace PhotoProof.Android.Source
{
    public class CustomMapRenderer : MapRenderer, IOnMapReadyCallback
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            Console.WriteLine("OnElementChanged !");
            base.OnElementChanged(e);

            // Both checks are needed: NewElement is null when the element is being detached, and
            // Control, the native map view, must exist before GetMapAsync can call this object
            // back.
            if (e.NewElement != null && Control != null)
            {
                Control.GetMapAsync(this);
            }
        }



        public void OnMapReady(GoogleMap googleMap)
        {
            Console.WriteLine("OnMapReady !");
            InvokeOnMapReadyBaseClassHack(googleMap);
        }

        private void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
        {
            Console.WriteLine("Map hack starting...");
            MethodInfo onMapReadyMethodInfo = null;

            Type lookupType = typeof(Xamarin.Forms.Maps.Android.MapRenderer);

            // DeclaredOnly limits the search to the base MapRenderer's own methods. Through
            // reflection an explicit interface implementation appears as a private, final method
            // named either OnMapReady or something ending in .OnMapReady, hence the two name
            // tests.
            foreach (MethodInfo method in lookupType.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (method.IsFinal && method.IsPrivate)
                {
                    if (string.Equals(method.Name, "OnMapReady", StringComparison.Ordinal))
                    {
                        onMapReadyMethodInfo = method;
                        break;
                    }
                    if (method.Name.EndsWith(".OnMapReady", StringComparison.Ordinal))
                    {
                        onMapReadyMethodInfo = method;
                        break;
                    }
                }
            }

            // When no method matches, nothing is invoked; otherwise Invoke runs the base method on
            // this instance and wraps any exception it throws in TargetInvocationException.
            if (onMapReadyMethodInfo != null)
            {
                Console.WriteLine("Invoking haxxx");
                onMapReadyMethodInfo.Invoke(this, new object[1] { googleMap });
            }
        }

    }
}

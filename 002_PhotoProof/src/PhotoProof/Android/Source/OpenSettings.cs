/*
 * Opens the system's application details settings screen for this app, addressing it through a
 * package: URI built from the context's package name; the method is an explicit interface member,
 * so it is reachable only through IOpenSettings.
 */
using System;
using Android.Content;
using PhotoProof.Source;
using Xamarin.Forms;

namespace PhotoProof.Android.Source
{
    public class OpenSettings : IOpenSettings
    {
        void IOpenSettings.OpenSettings()
        {
            Intent intent = new Intent();
            intent.SetAction(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
            global::Android.Net.Uri uri = global::Android.Net.Uri.FromParts("package", Xamarin.Forms.Forms.Context.PackageName, null);
            intent.SetData(uri);
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }
    }
}

using Android.App;
using Android.OS;

using GarroVia.Droid.SpecificImplementations;

using PhotoProof.Android;
using PhotoProof.Android.Source;
using PhotoProof.Android.Source.Helpers;

using Xamarin.Forms;

namespace GarroVia.Droid
{
    /// <summary>
    /// The app's start: sets up Forms, registers the platform implementations the shared code gets
    /// through DependencyService, then loads the app. Registration must come before new App(),
    /// whose constructor already asks for ILocalize.
    /// </summary>
    [Activity(Label = "GarroVia", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            DependencyService.Register<GarroVia.Localization.ILocalize, Localize>();
            DependencyService.Register<global::PhotoProof.IShare, Share>();
            DependencyService.Register<global::PhotoProof.IFileSystemTools, FileSystemTools>();
            DependencyService.Register<global::PhotoProof.Source.IOpenSettings, OpenSettings>();
            DependencyService.Register<PhotoProofLibrary.ISpecificProcessing, SpecificProcessing>();
            DependencyService.Register<PhotoProofLibrary.ISpecificLocation, SpecificProcessing>();
            DependencyService.Register<PhotoProofLibrary.IGallery, Gallery>();
            DependencyService.Register<XamarinAlrelioCore.services.IFilesystem, Filesystem>();
            DependencyService.Register<PhotoProofLibrary.Interface.IOrientation, DeviceOrientation>();

            LoadApplication(new App());
        }
    }
}

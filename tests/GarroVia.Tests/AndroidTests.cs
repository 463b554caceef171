using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidLauncher;
using GarroVia.Droid.Customs;
using GarroVia.Pages;
using GarroVia.Pages.Objets;
using GarroVia.Services;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// One device per process: Xamarin.Forms' static state (Application.Current, DependencyService) and
// the settings file (permission grants) are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroVia.Tests
{
    /// <summary>
    /// The app started through MainActivity on the Android stand-in, driven as a user would
    /// through AndroidLauncher.Phone. Tests that start the app belong to the "Android" collection.
    /// </summary>
    [Collection("Android")]
    public class AndroidTests : IDisposable
    {
        private static readonly string[] Permissions = { "Camera", "Location", "Photos", "Storage" };

        static AndroidTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GARROVIA_DATA")))
                Environment.SetEnvironmentVariable("GARROVIA_DATA", Path.Combine(Path.GetTempPath(), "garrovia-android-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Sets the device's answer for each permission PermissionService needs, then starts the app as a new process would.</summary>
        internal static string StartApp(bool granted)
        {
            foreach (var permission in Permissions)
                CrossSettings.Current.AddOrUpdateValue("Permission." + permission, granted ? "Granted" : "Denied");
            typeof(PageNavigationService).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Phone.Start();
            return Phone.Screen();
        }

        /// <summary>The grants go back to none given, as other tests expect of a new device.</summary>
        public void Dispose()
        {
            foreach (var permission in Permissions)
                CrossSettings.Current.AddOrUpdateValue("Permission." + permission, "Denied");
        }

        [Fact]
        public void StartWithoutPermissionsShowsPermissionPageThatAsks()
        {
            var screen = StartApp(false);
            Assert.Contains("== PermissionPage", screen);
            Assert.DoesNotContain("LoginPage", screen);

            screen = Phone.Do("tap Autoriser");
            Assert.Contains("dialog permission", screen);
            for (int i = 0; i < 4; i++)
                screen = Phone.Do("tap Deny");
            Assert.Contains("== PermissionPage", screen);
            Assert.DoesNotContain("dialog", screen);
        }

        [Fact]
        public void StartWithPermissionsShowsLoginPage()
        {
            var screen = StartApp(true);
            Assert.Contains("== LoginPage", screen);
            Assert.Contains("entry tbLogin", screen);
            Assert.Contains("entry tbPassword", screen);
        }

        [Fact]
        public void RenderersOf002AreMadeForShownPages()
        {
            StartApp(true);
            var navigation = (NavigationPage)Application.Current.MainPage;
            var login = (LoginPage)navigation.CurrentPage;
            var entry = login.FindByName<Entry>("tbLogin");
            var button = ((Layout<View>)((ScrollView)login.Content).Content).Children.OfType<Button>().First();

            var entryRenderer = Assert.IsType<CustomEntryRenderer>(Platform.GetRenderer(entry));
            Assert.Equal(0, entryRenderer.Control.BackgroundColor.A);
            Assert.IsType<FlatButtonRenderer>(Platform.GetRenderer(button));

            var create = new CreateNewObjetPage();
            navigation.PushAsync(create);
            Phone.Pump();
            var editorRenderer = Assert.IsType<CustomEditorRenderer>(Platform.GetRenderer(create.FindByName<Editor>("DescriptionEditor")));
            Assert.Equal(0, editorRenderer.Control.BackgroundColor.A);
            Assert.Null(Platform.GetRenderer(entry));
        }
    }
}

/*
 * Sets up the Xamarin.Forms application and forwards its lifecycle to subscribers. The constructor
 * applies the device culture to both the localized strings and the platform locale, opens the
 * login page as root and creates the RealmService singleton. Start, sleep and resume raise the
 * Starting, Sleeping and Resuming events; sleep also stops location listening, and resume restarts
 * it in the background.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarroVia.Services;
using GarroVia.Localization;
using PhotoProofLibrary;
using GarroVia.Interfaces;

namespace GarroVia
{
    public partial class App : Application
    {
        public event EventHandler<EventArgs> Starting;
        public event EventHandler<EventArgs> Resuming;
        public event EventHandler<EventArgs> Sleeping;

        public App()
        {
            InitializeComponent();
            var currentCultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            Loc.Culture = currentCultureInfo;
            DependencyService.Get<ILocalize>().SetLocale(currentCultureInfo);

            PageNavigationService.Instance.NavigateToLoginAsRoot();
            // The instance is read only to force the singleton to be created at startup.
            var unused = RealmService.Instance;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            OnStarting();
        }

        protected override void OnSleep()
        {
            OnSleeping();
            PhotoProofLibrary.LocationService.Instance.StopListening();
        }

        protected override void OnResume()
        {
            OnResuming();
            // Runs on the thread pool so resume is not blocked; listening restarts only when the
            // permission check returns true.
            System.Threading.Tasks.Task.Run(async () =>
            {
                if (await PhotoProofLibrary.Service.PermissionService.Instance.CheckNeededPermissions())
                {
                    await PhotoProofLibrary.LocationService.Instance.StartListening();
                }
            });
        }

        private void OnStarting()
        {
            Starting?.Invoke(this, EventArgs.Empty);
        }

        private void OnResuming()
        {
            Resuming?.Invoke(this, EventArgs.Empty);
        }

        private void OnSleeping()
        {
            Sleeping?.Invoke(this, EventArgs.Empty);
        }

    }
}

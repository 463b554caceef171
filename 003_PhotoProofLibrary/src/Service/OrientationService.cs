/*
 * Single shared access point to the platform orientation sensor. The first read of Instance builds
 * the service, which gets IOrientation from DependencyService and calls Init on it once. Later
 * reads return that same object. CurrentOrientation asks the platform on every read instead of
 * caching, and Start and Stop pass straight through to it. OnOrientationChanged is public so
 * outside code can raise OrientationChanged with its own arguments.
 */
using PhotoProofLibrary.Args;
using PhotoProofLibrary.Interface;
using System;
using Xamarin.Forms;

namespace PhotoProofLibrary.Service
{
    public class OrientationService
    {
        private PhotoProofLibrary.Interface.IOrientation OrientationImplementation;
        private static OrientationService orientationService;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public void OnOrientationChanged(OrientationChangedEventArgs args)
        {
            OrientationChanged?.Invoke(this, args);
        }

        public PhotoProofLibrary.Interface.Orientation CurrentOrientation
        {
            get
            {
                return OrientationImplementation.GetCurrentOrientation();
            }
        }


        private OrientationService() {
            OrientationImplementation = DependencyService.Get<PhotoProofLibrary.Interface.IOrientation>();
            OrientationImplementation.Init();
        }
        public static OrientationService Instance
        {
            get
            {
                if (orientationService == null)
                {
                    orientationService = new OrientationService();
                }
                return orientationService;
            }
        }
        public void Start()
        {
            OrientationImplementation.Start();
        }

        public void Stop()
        {
            OrientationImplementation.Stop();
        }
    }
}

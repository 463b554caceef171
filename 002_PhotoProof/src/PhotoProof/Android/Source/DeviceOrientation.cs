/*
 * Init must run before the other members, since it fetches the window manager that
 * GetCurrentOrientation reads and builds the listener that Start and Stop turn on and off.
 * Android's listener fires on small tilts; each call rereads the display rotation and passes an
 * event on only when the mapped value differs from the last one reported.
 */
using Android.Content;
using Android.Views;
using Android.Runtime;
using PhotoProofLibrary.Args;
using PhotoProofLibrary.Interface;
using PhotoProofLibrary.Service;

namespace PhotoProof.Android.Source
{
    /// <summary>
    /// Orientation from the display's rotation. While started, a change of rotation is passed to
    /// OrientationService.OnOrientationChanged.
    /// </summary>
    public class DeviceOrientation : IOrientation
    {
        private IWindowManager windowManager;
        private RotationListener listener;

        public void Init()
        {
            var context = Xamarin.Forms.Forms.Context;
            // GetSystemService returns a plain Java object, so JavaCast is needed to use it as
            // IWindowManager.
            windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            listener = new RotationListener(context, this);
        }

        public Orientation GetCurrentOrientation()
        {
            switch (windowManager.DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0:
                    return Orientation.Portrait;
                case SurfaceOrientation.Rotation90:
                    return Orientation.Landscape;
                case SurfaceOrientation.Rotation180:
                    return Orientation.UpsideDownPortrait;
                case SurfaceOrientation.Rotation270:
                    return Orientation.ReversedLandscape;
                default:
                    return Orientation.Undefined;
            }
        }

        public void Start()
        {
            // Seeding Last before enabling means the first sensor callback raises nothing unless
            // the rotation has changed since Start.
            listener.Last = GetCurrentOrientation();
            listener.Enable();
        }

        public void Stop()
        {
            listener.Disable();
        }

        private class RotationListener : OrientationEventListener
        {
            private readonly DeviceOrientation owner;
            public Orientation Last;

            public RotationListener(Context context, DeviceOrientation owner) : base(context)
            {
                this.owner = owner;
            }

            public override void OnOrientationChanged(int orientation)
            {
                var current = owner.GetCurrentOrientation();
                if (current != Last)
                {
                    // Old is read before Last moves on: turning from Rotation0 to Rotation90 gives
                    // Old Portrait, New Landscape, and Last becomes Landscape.
                    var args = new OrientationChangedEventArgs { OldOrientation = Last, NewOrientation = current };
                    Last = current;
                    OrientationService.Instance.OnOrientationChanged(args);
                }
            }
        }
    }
}

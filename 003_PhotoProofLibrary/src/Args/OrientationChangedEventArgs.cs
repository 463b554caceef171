/*
 * Event data holding the previous and the new device orientation.
 */
using PhotoProofLibrary.Interface;

namespace PhotoProofLibrary.Args
{
    public class OrientationChangedEventArgs
    {
        public Orientation OldOrientation;
        public Orientation NewOrientation;
    }
}

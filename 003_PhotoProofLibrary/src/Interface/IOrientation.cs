/*
 * Platform orientation sensor contract used by OrientationService, and the five orientation values
 * it reports, including Undefined.
 */
using PhotoProofLibrary.Args;

namespace PhotoProofLibrary.Interface
{
    public interface IOrientation {
        void Init();
        Orientation GetCurrentOrientation();
        void Start();
        void Stop();
    }
    public enum Orientation
    {
        Portrait,
        UpsideDownPortrait,
        Landscape,
        ReversedLandscape,
        Undefined
    }
}

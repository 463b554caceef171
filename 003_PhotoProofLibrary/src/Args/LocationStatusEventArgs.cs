/*
 * Event data pairing a location with its status code.
 */
namespace PhotoProofLibrary.Args
{
    public class LocationStatusEventArgs
    {
        public KXLocation.StatusCode LocationStatus;
        public KXLocation Location;
    }
}

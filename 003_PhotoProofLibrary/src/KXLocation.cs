/*
 * Holds one position fix copied from the geolocator plugin, plus a status that tells whether the
 * fix is usable or flagged as mocked. The static Create call takes a fresh fix: it checks that
 * geolocation is available and enabled, waits up to ten seconds, copies the fields, and lets the
 * platform's ISpecificLocation service set the final status.
 */
using System;
using System.Threading.Tasks;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Xamarin.Forms;

namespace PhotoProofLibrary
{
    public class KXLocation
    {
	    /// <summary>
	    /// Only OK and MOCK mean the coordinates hold a real fix, and Metadata writes coordinates
	    /// for those two alone.
	    /// </summary>
	    public enum StatusCode
	    {
		    OK, DISABLED, UNAVAILABLE, MOCK, UNINITIALIZED, SEARCHING, NOTLISTENING
	    }

	    public double Latitude { get; set; }
	    public double Longitude { get; set; }
		public double Accuracy { get; set; }
	    public double Altitude { get; set; }
	    public double AltitudeAccuracy { get; set; }
	    public double Speed { get; set; }
	    public double Heading { get; set; }
	    public DateTimeOffset Timestamp { get; set; }
	    public StatusCode Status { get; set; }

		[Obsolete]
	    public static async Task<KXLocation> Create()
	    {
		    var locator = CrossGeolocator.Current;
		    locator.DesiredAccuracy = 50;

		    if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
		    {
			    // A null position after the wait becomes a TimeoutException instead of being
			    // returned.
			    Position position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));

			    if (position == null)
			    {
				    throw new TimeoutException("GetLocation timeout");
			    }

				KXLocation loc = new KXLocation
			    {
				    Latitude = position.Latitude,
				    Longitude = position.Longitude,
				    Accuracy = position.Accuracy,
				    Altitude = position.Altitude,
				    AltitudeAccuracy = position.AltitudeAccuracy,
				    Timestamp = position.Timestamp,
				    Speed = position.Speed,
				    Heading = position.Heading,
				    Status = StatusCode.UNINITIALIZED
			    };

				loc.Status = DependencyService.Get<ISpecificLocation>().IsMockLocation(loc);

			    if (loc.Status == StatusCode.UNINITIALIZED)
			    {
				    throw new System.MemberAccessException("Status is not initialized, should not happen.");
			    }

				return loc;
			}

		    // When geolocation is unavailable or disabled, every coordinate stays zero, so callers
		    // must check Status first.
		    return new KXLocation {Status = StatusCode.UNAVAILABLE};
	    }
    }
}

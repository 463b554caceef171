/*
 * Keeps one shared listener on the device geolocator, caches the latest position it reports, and
 * turns that cache into KXLocation snapshots and status codes for the rest of the app.
 * StartListening must run before the cache can fill. After that, the plugin's position and error
 * callbacks update the cache and fire LocationStatusChanged. StopListening and DeleteLocation
 * clear the cache, so Location returns an UNAVAILABLE result until the next fix arrives.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using PhotoProofLibrary.Args;

namespace PhotoProofLibrary
{
	public class LocationService
	{

		static LocationService locationService;

		public event EventHandler<LocationStatusEventArgs> LocationStatusChanged;

		IGeolocator Locator;
		Position CurrentLocation;

		/// <summary>
		/// The instance is created on first access, and because the constructor is private this is
		/// the only way to get one.
		/// </summary>
		public static LocationService Instance
		{
			get
			{
				if (locationService == null)
				{
					locationService = new LocationService();
				}
				return locationService;
			}
		}

		public KXLocation Location
		{
			get
			{
				// A cached fix is reported only while geolocation is still available and enabled.
				// Otherwise the result has zero coordinates and status UNAVAILABLE.
				if (CurrentLocation != null && Locator.IsGeolocationAvailable && Locator.IsGeolocationEnabled)
				{
					KXLocation loc = new KXLocation
					{
						Latitude = CurrentLocation.Latitude,
						Longitude = CurrentLocation.Longitude,
						Accuracy = CurrentLocation.Accuracy,
						Altitude = CurrentLocation.Altitude,
						AltitudeAccuracy = CurrentLocation.AltitudeAccuracy,
						Timestamp = CurrentLocation.Timestamp,
						Heading = CurrentLocation.Heading,
						Speed = CurrentLocation.Speed,
						Status = KXLocation.StatusCode.UNINITIALIZED
					};

					// The status comes from the platform's ISpecificLocation service, which is
					// called again on every read.
					loc.Status = DependencyService.Get<ISpecificLocation>().IsMockLocation(loc);

					return loc;
				}

				return new KXLocation { Status = KXLocation.StatusCode.UNAVAILABLE };
			}

		}

		public KXLocation.StatusCode Status
		{
			// The checks run in a fixed order: no locator yet, then unavailable, then disabled,
			// then a cached fix, then whether the plugin is listening.
			get
			{
				if (Locator == null)
				{
					return KXLocation.StatusCode.NOTLISTENING;
				}
				if (!Locator.IsGeolocationAvailable)
				{
					return KXLocation.StatusCode.UNAVAILABLE;
				}
				if (!Locator.IsGeolocationEnabled)
				{
					return KXLocation.StatusCode.DISABLED;
				}
				// Without a position yet, the listening state tells NOTLISTENING from SEARCHING.
				if (CurrentLocation != null)
				{
					return Location.Status;
				}
				if (!Locator.IsListening)
				{
					return KXLocation.StatusCode.NOTLISTENING;
				}

					return KXLocation.StatusCode.SEARCHING;
				}
		}

		/// <summary>
		/// Stops the plugin handlers from being attached twice when StartListening runs again after
		/// StopListening, which would fire each event twice.
		/// </summary>
		bool setListeners = true;
		bool ContinueRunningUpdateTask = true;
		Task StatusUpdateTask;

		private LocationService()
		{
		}

		public async Task StartListening()
		{

			Locator = CrossGeolocator.Current;
			Locator.DesiredAccuracy = 100;

			if (!Locator.IsListening)
			{
				// Updates come at most every five seconds and after about fifty metres of
				// movement, with heading included and no background updates.
				await Locator.StartListeningAsync(TimeSpan.FromSeconds(5), 50, true, new ListenerSettings
				{
					ActivityType = ActivityType.Other,
					AllowBackgroundUpdates = false
				});

				if (setListeners)
				{
					Locator.PositionChanged += OnLocationChanged;
					Locator.PositionError += OnLocationError;
					setListeners = false;
				}
			}
		}

		public async Task StopListening()
		{
			// The cache is cleared before stopping, so Location reports UNAVAILABLE at once; no
			// event is raised here.
			CurrentLocation = null;

			if (Locator != null) await Locator.StopListeningAsync();

		}

		void OnLocationChanged(object sender, PositionEventArgs e)
		{
			CurrentLocation = e.Position;
			RaiseLocationChanged(Location);
		}

		/// <summary>
		/// An error drops the cached fix, so subscribers receive an UNAVAILABLE location snapshot.
		/// </summary>
		async void OnLocationError(object sender, PositionErrorEventArgs e)
		{
			CurrentLocation = null;
			RaiseLocationChanged(Location);
		}

		/// <summary>
		/// Checks enabled before available, so a device that is both off and unavailable reports
		/// DISABLED here, while the Status property reports UNAVAILABLE. Locator must already be
		/// set.
		/// </summary>
		void RaiseLocationChanged(KXLocation location)
		{
			if (!Locator.IsGeolocationEnabled)
			{
				LocationStatusChanged?.Invoke(this, new LocationStatusEventArgs
				{
					LocationStatus = KXLocation.StatusCode.DISABLED,
					Location = location
				});
				return;
			}

			if (!Locator.IsGeolocationAvailable)
			{
				LocationStatusChanged?.Invoke(this, new LocationStatusEventArgs
				{
					LocationStatus = KXLocation.StatusCode.UNAVAILABLE,
					Location = location
				});
				return;
			}

			LocationStatusChanged?.Invoke(this, new LocationStatusEventArgs
			{
				LocationStatus = Location.Status,
				Location = location
			});
		}

		/// <summary>
		/// Locator is checked because RaiseLocationChanged reads it, and it stays null until
		/// StartListening runs.
		/// </summary>
		public void DeleteLocation()
		{
			CurrentLocation = null;
			if (Locator != null) RaiseLocationChanged(Location);
		}
	}
}

/*
 * Tracks one photo through its processing: the path, the identifiers filled in after signing, the
 * location, orientation, camera type, category and a status. Date is fixed to the UTC time of
 * construction and feeds BuildFileName. ImageItem later reads back that name's suffixes to pick
 * its icons.
 */
using System;

using Xamarin.Forms;
using PhotoProofLibrary.Interface;
using Plugin.Geolocator;

using XamarinAlrelioCore.crypto;
using XamarinAlrelioCore.signer;
using XamarinAlrelioCore.representations;

namespace PhotoProofLibrary
{
	/// <summary>
	/// Represent of photo file in localstorage
	/// </summary>
	public class ProcessingFile
	{
		/// <summary>
		/// represent status of the file after keeexing it
		/// </summary>
		public enum StatusCode
		{
			NONLOGINUSER, ORIGINAL, ADDEDMETADATA, CANNOTADDMETADATA,
			KEEEXED, CANNOTKEEEX, TIMESTAMPED, CANNOTTIMESTAMP,
			ADDEDTOLIBRARY, CANNOTADDTOLIBRARY,
			MODIFIED, INVALIDSIGNATURE,
			TIMESTAMPINPROGRESS,NOCONNECTION,
		}

		public string Idx { get; set; }
		public string BtcId { get; set; }
		public string FilePath { get; set; }
		public int CameraType { get; set; }
		public Interface.Orientation Orientation { get; set; }
		public DateTime Date { get; private set; }
		public KXLocation Location { get; set; }
		public KMetadata KMetadata { get; set; }
        public StatusCode Status { get; set; }
	    public TimestampResponse Timestamp { get; set; }
		public string Category { get; set; }

		/// <summary>
		/// This constructor leaves Location null, and Metadata dereferences file.Location, so
		/// Location must be set before building metadata.
		/// </summary>
		public ProcessingFile(string filePath)
		{
			this.FilePath = filePath;
			Idx = null;
			BtcId = null;
			Location = null;
			Category = "MISC";
			Status = StatusCode.ORIGINAL;
			Date = DateTime.UtcNow;
		}

	    /// <summary>
	    /// A null or empty category is accepted here; Metadata later replaces an empty one with
	    /// MISC.
	    /// </summary>
	    public ProcessingFile(string filePath,string category)
		{
			this.FilePath = filePath;
			Idx = null;
			BtcId = null;
			Location = null;
			Category = category;
	        Status = StatusCode.ORIGINAL;
	        Date = DateTime.UtcNow;
		}

		public ProcessingFile(string filePath, KXLocation location)
		{
			this.FilePath = filePath;
			Idx = null;
			BtcId = null;
			this.Location = location;
			Category = "MISC";
			Status = StatusCode.ORIGINAL;
			Date = DateTime.UtcNow;
		}

		public ProcessingFile(string filePath, KXLocation location, string category, Interface.Orientation orientation, int cameraType)
		{
			this.FilePath = filePath;
			Idx = null;
			BtcId = null;
			// Only this constructor replaces a null location. The new KXLocation keeps zero
			// coordinates and Status OK, the enum's first value.
			this.Location = location == null ? new KXLocation() : location;
			this.Category = category;
			Status = StatusCode.ORIGINAL;
			Date = DateTime.UtcNow;
			Orientation = orientation;
			CameraType = cameraType;
		}

		/// <summary>
		/// Build the file name.
		/// </summary>
		/// <param name="category">the category of the picture</param>
		/// <param name="hasLocation">whether the picture has a location</param>
		/// <param name="isTimestamped">whether the picture is timestamped</param>
		/// <returns>the file name</returns>
		public string BuildFileName( string category, bool hasLocation, bool isTimestamped)
		{
			// Each listed name maps to itself, so any category, listed or not, passes through
			// unchanged.
			switch(category)
			{
				case "AUDIT":
					category = "AUDIT";
					break;
				case "CAR":
					category = "CAR";
					break;
				case "HOME":
					category = "HOME";
					break;
				case "LOGISTICS":
					category = "LOGISTICS";
					break;
				case "MISC":
					category = "MISC";
					break;
			}
			// Once signed, the name carries the first 11 characters of Idx, which must then be set
			// and at least that long. Before that a new Guid is used, so each call returns a
			// different name.
			if (Status == StatusCode.KEEEXED || Status == StatusCode.TIMESTAMPED || Status == StatusCode.CANNOTTIMESTAMP)
			{ 
				// Colons from the "s" date format become hyphens, and a null suffix formats as
				// nothing, so a file with both location and timestamp gets no marker.
				return String.Format("{0}Z_{1}_{2}{3}{4}.jpg", Date.ToString("s").Replace(":", "-"),Idx.Substring(0,11), category, hasLocation ? null : "_NOLOCATION",isTimestamped ? null : "_NOTIMESTAMP");				
			}			
			else 
			{
				return String.Format("{0}Z_{1}_{2}{3}{4}.jpg", Date.ToString("s").Replace(":", "-"), Guid.NewGuid().ToString(), category, hasLocation ? null : "_NOLOCATION",isTimestamped ? null : "_NOTIMESTAMP");
			}			
		}

		/// <summary>
		/// determine the place of the file for the next thing to do
		/// </summary>
		/// <returns>an enum</returns>
		public TypeOfPicture GetPlace()
		{
		    // Every file maps to Success, whatever its status.
		    return TypeOfPicture.Success;
		}
	}
}

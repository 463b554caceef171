/*
 * Event data for a listing of pictures, and the item type whose icon names come from markers in
 * its file path. ProcessingFile.BuildFileName writes those same markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PhotoProofLibrary
{
	public class ListedPicturesEventArgs : EventArgs
	{
		public TypeOfPicture Type;
		public List<ImageItem> ImageItems;
	}

	public class ImageItem
	{
		public string Name { get; private set; }
		public string FilePath { get; private set; }
		public string CreationDate { get; private set; }
		public string CategoryImageResource {
			get
			{
				// The markers are checked in order and the first one found wins. FilePath must not
				// be null, since Contains is called on it.
				if (FilePath.Contains("_CAR"))
					return "situations_car.png";
				if (FilePath.Contains("_AUDIT"))
					return "situations_audit.png";
				if (FilePath.Contains("_HOME"))
					return "situations_home.png";
				if (FilePath.Contains("_LOGISTICS"))
					return "situations_logistics.png";
				return "situations_misc.png";
			}
		}
		public string LocationImageResource {
			get
			{
				// BuildFileName adds _NOLOCATION when no location was recorded, which selects the
				// orange icon.
				if (FilePath.Contains("_NOLOCATION"))
					return "location_orange.png";
				return "location_green.png";
			}
		}

		public string TimestampImageResource {
			get {
				if (FilePath.Contains("_NOTIMESTAMP"))
					return "timestamp_red.png";
				return "timestamp_green.png";
			}
		}

		public ImageItem(string name, string filepath, string creationdate)
		{
			Name = name;
			FilePath = filepath;
			CreationDate = creationdate;
		}
	}
}

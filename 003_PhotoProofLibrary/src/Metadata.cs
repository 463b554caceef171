/*
 * Builds the descriptive texts and the metadata block for one captured picture. The constructor
 * runs Init, which rejects a missing user or address, picks the license name, and then builds the
 * name, the description and finally the metadata lines. The last step embeds the first two, so
 * that order must stay. All three steps read file.Location, which must not be null.
 * GenerateMetadata may also set an empty file.Category to MISC on the caller's object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using XamarinAlrelioCore.representations;

namespace PhotoProofLibrary
{
	public class Metadata
	{
		/// <summary>
		/// These fixed tokens are written verbatim into the self, protected and signer lines of
		/// GenerateMetadata.
		/// </summary>
		private const string SIGNER = "MfXsKoL4n8j1McFDgqfq4D8fBCTsJkgkcL";
		private const string FAKE_SELF = "xebab-bybab-bebub-bybib-bebib-bybub-bebab-bybab-bebub-bybib-bebib-bybub-bebab-bybab-bebub-bybib-bexix";
		private const string FAKE_BTCID = "123456789012345678901234567890123456789";
		private const string FAKE_SIGNATURE = "HGkxmOF0nbwwsFnOhTq4d1ZpKkqgHVlXXzJk0xaLLT3kvRAQfNRloFDmTEG8sl8mRGPoF6L8IF8fHup4fE8okHA=";

		/// <summary>
		/// Reference tags: PHOTO_TAG is always added, and the others only for a mock location, a
		/// professional license or an Orange account user.
		/// </summary>
		private const string PHOTO_TAG = "pYX4UAkBQXfSKjfbg9adwSDFoMMLjEYAY6";
		private const string PRO_TAG = "hj1HeM7hvJpkWMJFbuW2JWhq5PgP3ei75f";
		private const string MOCK_TAG = "i8NMXkodx5wm6ftDqw6J3fbvgzW2BQ8BNw";
		private const string ORANGEACCOUNT_TAG = "hcWvuuDJ6YZPFYgaHSQXsSiapK3miaF1xH";


		public string KXMeta { get; private set; }
		public string KXName { get; private set; }
		public string KXDescription { get; private set; }
		public string KXProgramName { get; private set; }

		public Metadata(ProcessingFile file, LoggedUser user, string address, bool isPro)
		{
			Init(file, user, address, isPro);
		}

		private void Init(ProcessingFile file, LoggedUser user, string address, bool isPro)
		{

			// If user is not logged in, we can't build the metadata.
			if ((user == null) || (string.IsNullOrEmpty(address)))
			{
				throw new InvalidOperationException("User not logged in");
			}

			if (!isPro)
			{
				KXProgramName = @"Photo Proof by Examplesoft Personal License";
			}
			else
			{
				KXProgramName = @"Photo Proof by Examplesoft Professional License";
			}

			KXName = BuildName(file, isPro);
			KXDescription = BuildDescription(file, isPro);
			KXMeta = GenerateMetadata(file, user, address, isPro);
		}

		/// <summary>
		/// Drops the first and last characters and wraps the rest in r, so "xABCx" becomes "rABCr".
		/// An input shorter than two characters makes Substring throw.
		/// </summary>
		private string ToIdr(string idx)
		{
			return String.Format("r{0}r", idx.Substring(1, idx.Length - 2));
		}

		/// <summary>
		/// HTML-encodes the text, so the &lt;br&gt; tags built by BuildDescription end up as
		/// &amp;lt;br&amp;gt; entities in the result.
		/// </summary>
		private string Encode(string str)
		{
			return WebUtility.HtmlEncode(str);
		}


		private string BuildName(ProcessingFile file, bool isPro)
		{
			// The date uses the sortable "s" format with a literal Z appended. For a non-mock
			// location the null argument formats as an empty string.
			return Encode(String.Format(
				"PhotoProof protected picture taken on {0}Z with PhotoProof {1}{2}",
				file.Date.ToString("s"),
				isPro ? "professional license" : "personal license",
				(file.Location.Status == KXLocation.StatusCode.MOCK) ? " -- MAYBE MOCK LOCATION" : null
			));
		}

		private string BuildDescription(ProcessingFile file, bool isPro)
		{
			// The self token is appended directly after the certificate address, so the text
			// carries the full certificate reference.
			string desc = String.Format(
				"File keeexed and protected with PhotoProof {0}. See timestamp certificate at {1}{2} {3}",
				isPro ? "professional license" : "personal license. For personal and non-commercial use only",
				"https://services.timestamps.example/timestamps/#idx=",
				FAKE_SELF,
				(file.Location.Status == KXLocation.StatusCode.MOCK) ?
				" -- -- WARNING -- THE LOCATION ON THIS IMAGE MAY NOT BE TRUSTED, AS THE USER HAS MOCK LOCATION ENABLED ON HIS DEVICE<br>"
				: "<br>"
			);

			desc += "<br><br>Location informations<br>";
			desc += "Location status: " + file.Location.Status + "<br>";
			// Coordinates are listed only for OK and MOCK; other statuses show the status line
			// alone. These numbers use the current culture, unlike the invariant values in
			// GenerateMetadata.
			if ((file.Location.Status == KXLocation.StatusCode.OK) ||
				(file.Location.Status == KXLocation.StatusCode.MOCK))
			{
				desc += "Latitude: " + file.Location.Latitude + "°<br>";
				desc += "Longitude: " + file.Location.Longitude + "°<br>";
				desc += "Altitude: " + file.Location.Altitude + "m<br>";
				desc += "Accuracy: " + file.Location.Accuracy + "m<br>";
				desc += "Altitude Accuracy: " + file.Location.AltitudeAccuracy + "m<br>";
				desc += "Speed: " + file.Location.Speed + "m/s<br>";
				desc += "Heading: " + file.Location.Heading + "° relative to true North<br>";
				desc += "Satellites Timestamp: " + file.Location.Timestamp + "<br>";
			}

			return Encode(desc);
		}

		private string GenerateMetadata(ProcessingFile file, LoggedUser user, string address, bool isPro)
		{
			List<string> md = new List<string>();

			// Each metadata line has the form "alrelio <verb> ... xeeek", and the lines are joined
			// with newlines at the end.
			md.Add(String.Format("alrelio self {0} , {1} xeeek", FAKE_SELF, "{main}"));
			md.Add(String.Format("alrelio self {0} , {1} xeeek", FAKE_BTCID, "{alg:sha224,enc:b58,recursive:1}"));
			md.Add(String.Format("alrelio name \"{0}\" , {1} xeeek", KXName, "{main}"));
			// The author is the user's profile idx rewritten by ToIdr.
			md.Add(String.Format("alrelio prop \"kx.author\", \"{0}\" xeeek", ToIdr(user.ProfileIdx)));
			// The "R" format gives the RFC1123 form, which is always in English and marked GMT.
			md.Add(String.Format("alrelio prop \"kx.time\", \"{0}\" xeeek", file.Date.ToString("R")));
			md.Add(String.Format("alrelio prop \"kx.pattern\", \"{0}\" xeeek", "%f"));
			md.Add(String.Format("alrelio prop \"kx.description\", \"{0}\" xeeek", KXDescription));

			// SEARCHING, NOTLISTENING and UNINITIALIZED all fall to the default case and are
			// written as UNINITIALIZED.
			switch (file.Location.Status)
			{
				case KXLocation.StatusCode.MOCK:
					md.Add(String.Format("alrelio prop \"photoproof.location.status\", \"{0}\" xeeek", "MOCK"));
					break;
				case KXLocation.StatusCode.OK:
					md.Add(String.Format("alrelio prop \"photoproof.location.status\", \"{0}\" xeeek", "OK"));
					break;
				case KXLocation.StatusCode.DISABLED:
					md.Add(String.Format("alrelio prop \"photoproof.location.status\", \"{0}\" xeeek", "DISABLED"));
					break;
				case KXLocation.StatusCode.UNAVAILABLE:
					md.Add(String.Format("alrelio prop \"photoproof.location.status\", \"{0}\" xeeek", "UNAVAILABLE"));
					break;
				default:
					md.Add(String.Format("alrelio prop \"photoproof.location.status\", \"{0}\" xeeek", "UNINITIALIZED"));
					break;
			}
			if ((file.Location.Status == KXLocation.StatusCode.MOCK) || (file.Location.Status == KXLocation.StatusCode.OK))
			{
				// Invariant formatting keeps a dot as the decimal separator, so 48.5 is never
				// written as 48,5 on a device set to a comma culture.
				md = AddProp(md, "photoproof.location.longitude", file.Location.Longitude.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.latitude", file.Location.Latitude.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.accuracy", file.Location.Accuracy.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.altitude", file.Location.Altitude.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.altitudeaccuracy", file.Location.AltitudeAccuracy.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.heading", file.Location.Heading.ToString(NumberFormatInfo.InvariantInfo));
				md = AddProp(md, "photoproof.location.speed", file.Location.Speed.ToString(NumberFormatInfo.InvariantInfo));
				// The timestamp is passed as an object and formatted by String.Format with the
				// current culture after conversion to UTC.
				md = AddProp(md, "photoproof.location.timestamp", file.Location.Timestamp.ToUniversalTime());
			}

			// The public key, protection and signer lines follow the properties, and the reference
			// lines come after them.
			md.Add(String.Format("alrelio prop \"kx.publickey\", \"{0}\", {1} xeeek", address, "{bitcoin}"));
			md.Add(String.Format("alrelio protected \"{0}\", {1} xeeek", FAKE_SIGNATURE, "{bitcoin}"));
			md.Add(String.Format("alrelio signer {0} xeeek", SIGNER));
			md.Add(String.Format("alrelio ref {0} xeeek", PHOTO_TAG));
			// An empty category is replaced on the file itself, so the caller sees MISC
			// afterwards.
			if (String.IsNullOrEmpty(file.Category))
			{
				file.Category = "MISC";
			}
			md.Add(String.Format("alrelio ref {0} xeeek", file.Category));
			if (file.Location.Status == KXLocation.StatusCode.MOCK)
			{
				md.Add(String.Format("alrelio ref {0} xeeek", MOCK_TAG));
			}
			if (isPro)
			{
				md.Add(String.Format("alrelio ref {0} xeeek", PRO_TAG));
			}
			if (user.Type == LoggedUser.UserType.Orange)
			{
				md.Add(String.Format("alrelio ref {0} xeeek", ORANGEACCOUNT_TAG));
			}

			// Lines are joined with a bare newline, and no newline is added after the last one.
			return String.Join("\n", md);
		}

		/// <summary>
		/// Returns the same list it was given, so the reassignments at the call sites keep the same
		/// object.
		/// </summary>
		private List<string> AddProp(List<string> md, string prop, object data)
		{
			md.Add(String.Format("alrelio prop \"{0}\", \"{1}\" xeeek", prop, data));

			return md;
		}
	}
}

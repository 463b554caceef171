using System;
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using XamarinAlrelioCore.representations;

namespace PhotoProof.Helpers
{
	/// <summary>
	/// The app's settings, kept on the device through Plugin.Settings like
	/// XamarinAlrelioCore.Helpers.Settings. Non-string values are stored as invariant text.
	/// </summary>
	public static class Settings
	{
		private const string UserNameKey = "username";
		private const string PasswordKey = "password";
		private const string BitcoinSignaturePassPhraseKey = "btc_passphrase";
		private const string CurrentObjetIdKey = "current_objet_id";
		private const string LoggedUserKey = "logged_user";
		private const string OrangeCloudAutoShareKey = "orange_cloud_autoshare";
		private const string LatitudeMockKey = "latitude_mock";
		private const string LongitudeMockKey = "longitude_mock";
		private const string ShowDocPopUpKey = "show_doc_popup";
		private const string ShowPhotoFormsPopUpKey = "show_photo_forms_popup";
		private const string ShowPhotoPopUpKey = "show_photo_popup";
		private const string ShowPhotoPopUpValorisationKey = "show_photo_popup_valorisation";

		private static ISettings AppSettings => CrossSettings.Current;

		public static string UserName
		{
			get { return AppSettings.GetValueOrDefault(UserNameKey, string.Empty); }
			set { AppSettings.AddOrUpdateValue(UserNameKey, value); }
		}

		public static string Password
		{
			get { return AppSettings.GetValueOrDefault(PasswordKey, string.Empty); }
			set { AppSettings.AddOrUpdateValue(PasswordKey, value); }
		}

		/// <summary>
		/// The passphrase of the key that signs the photos: drawn at random on first use and kept,
		/// so each install signs with its own key.
		/// </summary>
		public static string BitcoinSignaturePassPhrase
		{
			get
			{
				var passPhrase = AppSettings.GetValueOrDefault(BitcoinSignaturePassPhraseKey, string.Empty);
				if (string.IsNullOrEmpty(passPhrase))
				{
					passPhrase = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
					AppSettings.AddOrUpdateValue(BitcoinSignaturePassPhraseKey, passPhrase);
				}
				return passPhrase;
			}
		}

		/// <summary>
		/// Server id of the objet being photographed; 0 when it has none.
		/// </summary>
		public static int CurrentObjetId
		{
			get { return GetInt(CurrentObjetIdKey, 0); }
			set { AppSettings.AddOrUpdateValue(CurrentObjetIdKey, value.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Stored as JSON; null when no user is kept.
		/// </summary>
		public static LoggedUser LoggedUser
		{
			get
			{
				var json = AppSettings.GetValueOrDefault(LoggedUserKey, string.Empty);
				return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<LoggedUser>(json);
			}
			set { AppSettings.AddOrUpdateValue(LoggedUserKey, value == null ? string.Empty : JsonConvert.SerializeObject(value)); }
		}

		public static bool OrangeCloudAutoShare
		{
			get { return GetBool(OrangeCloudAutoShareKey, false); }
			set { SetBool(OrangeCloudAutoShareKey, value); }
		}

		/// <summary>
		/// Last position found to be a mock location.
		/// </summary>
		public static float LatitudeMock
		{
			get { return GetFloat(LatitudeMockKey); }
			set { AppSettings.AddOrUpdateValue(LatitudeMockKey, value.ToString("R", CultureInfo.InvariantCulture)); }
		}

		public static float LongitudeMock
		{
			get { return GetFloat(LongitudeMockKey); }
			set { AppSettings.AddOrUpdateValue(LongitudeMockKey, value.ToString("R", CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// The help popups show until the user asks not to see them again.
		/// </summary>
		public static bool ShowDocPopUp
		{
			get { return GetBool(ShowDocPopUpKey, true); }
			set { SetBool(ShowDocPopUpKey, value); }
		}

		public static bool ShowPhotoFormsPopUp
		{
			get { return GetBool(ShowPhotoFormsPopUpKey, true); }
			set { SetBool(ShowPhotoFormsPopUpKey, value); }
		}

		public static bool ShowPhotoPopUp
		{
			get { return GetBool(ShowPhotoPopUpKey, true); }
			set { SetBool(ShowPhotoPopUpKey, value); }
		}

		public static bool ShowPhotoPopUpValorisation
		{
			get { return GetBool(ShowPhotoPopUpValorisationKey, true); }
			set { SetBool(ShowPhotoPopUpValorisationKey, value); }
		}

		private static bool GetBool(string key, bool defaultValue)
		{
			return bool.TryParse(AppSettings.GetValueOrDefault(key, string.Empty), out var value) ? value : defaultValue;
		}

		private static void SetBool(string key, bool value)
		{
			AppSettings.AddOrUpdateValue(key, value.ToString());
		}

		private static int GetInt(string key, int defaultValue)
		{
			return int.TryParse(AppSettings.GetValueOrDefault(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
		}

		private static float GetFloat(string key)
		{
			return float.TryParse(AppSettings.GetValueOrDefault(key, string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0f;
		}
	}
}

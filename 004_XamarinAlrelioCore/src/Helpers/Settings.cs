using System;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace XamarinAlrelioCore.Helpers
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
  	public static class Settings
  	{
	    private const string ActiveAccountKey = "active_account";
	    private static readonly string ActiveAccountDefault = string.Empty;

		private const string ActiveAccountDBKeyKey = "db_key";
		private static readonly string ActiveAccountDBDefault = string.Empty;

		private const string AlreadyLoggedInKey = "loggedin";
		private static readonly string AlreadyLoggedInDefault = "false";

		#region inits

		/// <summary>
		/// Resolved on every access, so the platform settings store must be initialised before any
		/// property is read.
		/// </summary>
		private static ISettings AppSettings => CrossSettings.Current;

		#endregion

		/// <summary>
		/// Here you keep all your strings that you want to save to device. 
		/// Then you'll have static strongly typed propeties to get or set those
		/// saved settings.
		/// 
		/// For every setting you'll have a default as well that will be returned when
		/// a previously saved setting does not exist.
		/// </summary>

		/// <summary>
		/// Example for a string setting that defaults to string.Empty.
		/// </summary>
		public static string ActiveAccount
		{
			get { return AppSettings.GetValueOrDefault(ActiveAccountKey, ActiveAccountDefault); }
			set { AppSettings.AddOrUpdateValue(ActiveAccountKey, value); }
		}

		/// <summary>
		/// Example for a string setting that defaults to string.Empty.
		/// </summary>
		public static string ActiveAccountDBKey
		{
			get { return AppSettings.GetValueOrDefault(ActiveAccountDBKeyKey, ActiveAccountDBDefault); }
			set { AppSettings.AddOrUpdateValue(ActiveAccountDBKeyKey, value); }
		}

		/// <summary>
		/// Stored as text; isLoggedIn compares it with the exact lowercase string "true".
		/// </summary>
		public static string AlreadyLoggedIn
		{
			get { return AppSettings.GetValueOrDefault(AlreadyLoggedInKey, AlreadyLoggedInDefault); }
			set { AppSettings.AddOrUpdateValue(AlreadyLoggedInKey, value); }
		}

		/// <summary>
		/// Logged in if the flag is "true", or if both the account and its db key are non-empty;
		/// either condition alone is enough.
		/// </summary>
		public static bool isLoggedIn() {
			if ( AlreadyLoggedIn.Equals("true") ) {
				return true;
			}
			if ( ActiveAccountDBKey.Length > 0 && ActiveAccount.Length > 0 ) {
				return true;
			}
			return false;

		}


  	}
}

/*
 * Parses a braced list such as {alg:sha224,enc:b58,main} into a dictionary of trimmed keys and
 * values and answers lookups on it. Each comma-separated item is a key with an optional colon and
 * value; an item without a value is stored with an empty string.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using CsvHelper;
using System.IO;
using CsvHelper.Configuration;

namespace XamarinAlrelioCore.signer
{
	
	public class KExtra
	{
		
		public static Regex regEx = new Regex ("^\\{(.*)\\}$");
		/// <summary>
		/// Key, optional colon and value; neither side may contain a colon or newline, so the item
		/// a:b:c is rejected.
		/// </summary>
		public static Regex regExVal = new Regex("^([^:\n]+)(:([^:\n]+))?$");
		
		private String _data;
		public String data { 
			get {
				return this._data;
			}
			set {
				this._data = value;
			} 
		}
		
		private Dictionary< String, String > _value;
		public Dictionary< String, String > value { 
			get {
				return this._value;
			}
			set {
				this._value = value;
			} 
		}
		
		public KExtra( String data, Dictionary< String, String > value ) {
			this.data = data;
			this.value = value;
		}
		
		public static KExtra Parse( String data ) {
			Match m = regEx.Match( data );
			if ( m == Match.Empty ) {
				throw new AlrelioSignerException( "Invalid extra value: " + data );
			}
			var extra = new Dictionary<String, String> ();
			var enu = m.Groups.GetEnumerator ();
			if ( !enu.MoveNext() || !enu.MoveNext() ) {
				throw new AlrelioSignerException ("Invalid extra value: " + data );
			}

			CsvReader reader = new CsvReader( new StringReader( enu.Current.ToString() ) );
			if ( !reader.ReadHeader() ) {
				throw new AlrelioSignerException ("Invalid extra value: " + data);
			}

			foreach ( var item in reader.FieldHeaders) {
				Match m1 = regExVal.Match( item );
				if ( m1 == Match.Empty ) {
					throw new AlrelioSignerException ("Invalid extra value: " + item);
				}
				var enu1 = m1.Groups.GetEnumerator ();
				if ( !enu1.MoveNext() || !enu1.MoveNext() ) {
					throw new AlrelioSignerException ("Invalid extra value: " + item);
				}
				var key = enu1.Current.ToString ();
				// Group 2 is the optional ":value" part, so two steps reach group 3; for a bare
				// key such as main it did not match and yields an empty string.
				if ( !enu1.MoveNext() || !enu1.MoveNext() ) {
					throw new AlrelioSignerException ("Invalid extra value: " + item);
				}

				var val = enu1.Current.ToString ();
				// Dictionary.Add throws on a repeated key, so {alg:x,alg:y} fails with
				// ArgumentException.
				extra.Add (key.Trim(), val.Trim());
			}
			return new KExtra( data, extra );
		}

		public bool Has(string key) {
			return this.value.ContainsKey (key);
		}

		/// <summary>
		/// Returns null for an absent key, unlike a bare key such as main, which returns an empty
		/// string.
		/// </summary>
		public string Get(string key) {
			string val;
			if (!this.value.TryGetValue (key, out val)) {
				return null;
			}
			return val;
		}

	}
}

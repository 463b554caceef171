/*
 * Parses one text command line into a directive, an optional subject and property, a value and an
 * optional KExtra block, and offers checks over the result. Parsing hides commas that sit inside
 * quotes or braces, lets CsvHelper split the rest into fields, then restores the commas and
 * assigns fields by directive.
 */
using System;
using System.Text.RegularExpressions;
using CsvHelper;
using System.IO;

namespace XamarinAlrelioCore.signer {

	public class KComand {

		public string data { get; set; }
		public string directive { get; private set; }

		public string value { get; set; }
		public string prop { get; private set; }
		public string subject { get; private set; }

		public KExtra extra { get; private set; }

		public long position { get; set; }

		/// <summary>
		/// Joined with "|" into the directive regex in doParse; "prop2 x" first matches "prop",
		/// fails on the missing space, and through backtracking ends at "prop2".
		/// </summary>
		private string[] directives = {"self", "name", "signer", "prop", "ref", "previous", "signature", "protected", "prop2", "ref2" };

		public KComand() {}

		public KComand(string directive, string subject, string prop, string value, KExtra extra) {
			this.directive = directive;
			this.subject = subject;
			this.prop = prop;
			this.value = value;
			this.extra = extra;
		}

		/// <summary>
		/// Returns null when the line starts with no known directive followed by a space, and
		/// throws AlrelioSignerException when the matched text yields no fields.
		/// </summary>
		public static KComand Parse(string data) {
			var che = new KComand ();
			if (!che.doParse (data)) {
				return null;
			}
			return che;
		}
		
		public bool Is(string directive) {
			if ( this.directive.Equals( directive ) ) {
				return true;
			}
			return false;
		}

		public bool IsProperty(string prop) {

			if ( directive.Equals("prop") && this.prop.Equals(prop) ) {
				return true;
			}
			return false;
		}

		public bool IsMainSelf() {
			if (directive == null || extra == null) {
				return false;
			}
			if (directive.Equals ("self") && extra.Has ("main")) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// True only for a self entry whose extra has alg sha224, enc b58 and recursive "1"; a
		/// missing key counts as a mismatch.
		/// </summary>
		public bool IsBtcId() {
			if (directive == null || extra == null) {
				return false;
			}
			if (!directive.Equals ("self")) {
				return false;
			}
			var alg = extra.Get ("alg");
			if (alg == null || !alg.Equals("sha224")) {
				return false;
			}
			var enc = extra.Get ("enc");
			if (enc == null || !enc.Equals("b58")) {
				return false;
			}
			var re = extra.Get ("recursive");
			if (re == null || !re.Equals ("1")) {
				return false;
			}
			return true;
		}

		public bool IsMainName() {
			if (directive == null || extra == null) {
				return false;
			}
			if (directive.Equals ("name") && extra.Has ("main")) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// A "main" entry yields a bare id; otherwise alg, enc and recursive are passed on, with
		/// recursive true only for "1". Without an extra block it is a bare id too.
		/// </summary>
		public KID ToID() {
			if ( extra == null || extra.Has("main")) {
				return new KID(value);
			}
			var alg = extra.Get ("alg");
			var enc = extra.Get ("enc");
			var recurse = extra.Get ("recursive");

			return new KID (value, alg, enc, recurse != null && recurse.Equals ("1"));
		}

		/// <summary>
		/// For directives without a property the middle is empty, so a self entry with value abc
		/// prints "self -abc".
		/// </summary>
		public override string ToString() {
			return string.Format ("{0} {1}-{2}", directive, prop, value);
		}

		private string Encode(string data) {

			// Hides each comma followed by an odd number of double quotes before the end, that is,
			// one inside a quoted field; the next two patterns do the same for &quot; quoting and
			// for commas before a closing brace.
			var p = new Regex (",(?=[^\"]*\"(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
			var edata = p.Replace (data, "zçùécomùàma");

			p = new Regex (",(?=((?!&quot;).)*&quot;(?:((?!&quot;).)*&quot;((?!&quot;).)*&quot;)*((?!&quot;).)*$)");
			edata = p.Replace (edata, "zçùécomùàma");

			p = new Regex(",(?=[^{}]*\\})");
			edata = p.Replace (edata, "zçùécomùàma");

			return edata;
		}

		private string Decode(string data) {
			var ddata = System.Net.WebUtility.HtmlDecode (data);
			// HTML entities are decoded first, then the commas hidden by Encode come back and
			// surrounding quotes and whitespace are trimmed.
			return ddata.Replace ("zçùécomùàma", ",").Trim(new Char[] { '"', ' ', '\'', '\t', '\n', '\r' });
		}

		private Boolean doParse(string data) {
			var fdata = Encode (data);

			var p = new Regex (String.Format("^({0}) (.*)", String.Join("|", this.directives )));

			var m = p.Match (fdata);
			if (m == Match.Empty) {
				return false;
			}

			var enu = m.Groups.GetEnumerator ();

			// Group 0 is the whole match, so two steps reach group 1, the directive, and one more
			// reaches group 2, the remaining text.
			if (!enu.MoveNext () || !enu.MoveNext ()) {
				throw new AlrelioSignerException ("Invalid command: " + data);
			}

			this.directive = enu.Current.ToString ();

			if (!enu.MoveNext ()) {
				throw new AlrelioSignerException ("Invalid command: " + data);
			}

			// The remaining text is read as a CSV header row, so each top-level comma-separated
			// field becomes one entry of FieldHeaders.
			CsvReader reader = new CsvReader( new StringReader( enu.Current.ToString() ) );

			if ( !reader.ReadHeader() ) {
				throw new AlrelioSignerException ("Invalid command: " + data);
			}

			var max = reader.FieldHeaders.Length;

			// These take the value first and, only when exactly two fields exist, an extra block.
			if ( directive.Equals ("self") ||
				directive.Equals ("name") ||
				directive.Equals ("signer") ||
				directive.Equals ("ref") ||
				directive.Equals ("previous") ||
				directive.Equals ("protected")
			) {
				value = Decode (reader.FieldHeaders [0]);
				if (max == 2) {
					this.extra = KExtra.Parse (Decode (reader.FieldHeaders [1]));
				}
			} else if ( directive.Equals ("prop")) {
				this.prop = Decode (reader.FieldHeaders [0]);
				value = Decode (reader.FieldHeaders [1]);
				if (max == 3) {
					this.extra = KExtra.Parse (Decode (reader.FieldHeaders [2]));
				}
			}

			else if (directive.Equals ("signature")) {
				prop = Decode (reader.FieldHeaders [0]);
				value = Decode (reader.FieldHeaders [1]);
				if (max == 3) {
					this.extra = KExtra.Parse (Decode (reader.FieldHeaders [2]));
				}
			} else if (directive.Equals ("prop2")) {
				subject = Decode (reader.FieldHeaders [0]);
				prop = Decode (reader.FieldHeaders [1]);
				value = Decode (reader.FieldHeaders [2]);
				if (max == 4) {
					this.extra = KExtra.Parse (Decode (reader.FieldHeaders [3]));
				}
			} else if (directive.Equals ("ref2")) {
				subject = Decode (reader.FieldHeaders [0]);
				value = Decode (reader.FieldHeaders [1]);
				if (max == 3) {
					this.extra = KExtra.Parse (Decode (reader.FieldHeaders [2]));
				}
			}

			return true;
		}

	}
}

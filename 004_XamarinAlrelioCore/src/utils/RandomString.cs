/*
 * Builds random strings from fixed alphabets using a BouncyCastle SecureRandom, and checks e-mail
 * shape with a time-bounded regex.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Security;

namespace XamarinAlrelioCore.utils {
	public class RandomString {
		private static Random random = new SecureRandom ();

		public static string Generate(int length) {
			const string chars = "0123456789" +
			                     "ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
			                     "abcdefghijklmnopqrstuvwxyz" +
			                     "=+-*:?()[]{}/#$@%&";
			// Each of the length characters is drawn independently from the 80-character alphabet;
			// length 0 gives an empty string and a negative length makes Enumerable.Repeat throw.
			return new string (Enumerable.Repeat (chars, length)
				.Select (s => s [random.Next (s.Length)]).ToArray ());
		}

		public static string GenerateHash(int length) {
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			return new string (Enumerable.Repeat (chars, length)
				.Select (s => s [random.Next (s.Length)]).ToArray ());
		}
	}

	public class RegexUtilities {
		public bool IsValidEmail(string strIn) {
			// Return true if strIn is in valid e-mail format.
			if (String.IsNullOrEmpty (strIn))
				return false;
			try {
				return Regex.IsMatch (strIn,
					@"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds (250));
			} catch (RegexMatchTimeoutException) {
				return false;
			}
		}
	}
}

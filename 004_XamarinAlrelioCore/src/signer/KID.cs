/*
 * Holds one ID marker: the text stored in the file, its hash algorithm and encoding, whether it
 * hashes the main ID instead of the content, and the value computed for it. It is valid only when
 * stored and computed text are equal. It also keeps a digest chosen from the algorithm, which
 * Update feeds and ComputeIdx finishes and encodes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto;

namespace XamarinAlrelioCore.signer {
	public class KID {
		private IDigest hash;

		public enum Algorithm {SHA256, SHA224, MD5}
		public enum Encoding {BB, B64, HEX, B58}

		public string actual { get; set; }
		public Algorithm alg { get; set; }
		public Encoding enc { get; set; }
		public bool recursive { get; set; }
		public string computed { get; set; }
		public List<long> positions { get; set; }

		public KID (string actual) {
			this.actual = actual;
			this.alg = Algorithm.SHA256;
			this.enc = Encoding.BB;
			this.recursive = false;
			// Runs after alg is set because getHash picks the digest from it; setting alg later
			// through its setter keeps the old digest.
			getHash();
			this.positions = new List<long>();
		}

		public KID (string actual, Algorithm alg, Encoding enc, bool recursive) {
			this.actual = actual;
			this.alg = alg;
			this.enc = enc;
			this.recursive = recursive;
			getHash();
			this.positions = new List<long>();
		}
		public KID(string actual, String alg, String enc, bool recursive) {
			this.actual = actual;
			this.alg = cvtAgl (alg);
			this.enc = cvtEnc (enc);
			this.recursive = recursive;
			getHash();
			this.positions = new List<long>();
		}
		/// <summary>
		/// The match is exact and case-sensitive; null or unknown names fall back to SHA256, so
		/// "SHA224" gives SHA256.
		/// </summary>
		private Algorithm cvtAgl(String alg) {
			if (alg == null) {
				return Algorithm.SHA256;
			}
			if (alg.Equals("sha224")) {
				return Algorithm.SHA224;
			}
			if (alg.Equals("md5")) {
				return Algorithm.MD5;
			}
			return Algorithm.SHA256;
		}

		/// <summary>
		/// Only "b64" and "b58" are recognised; anything else, "hex" included, gives BB.
		/// </summary>
		private Encoding cvtEnc(String enc) {
			if (enc == null) {
				return Encoding.BB;
			}
			if (enc.Equals("b64")) {
				return Encoding.B64;
			}
			if (enc.Equals("b58")) {
				return Encoding.B58;
			}
			return Encoding.BB;
		}

		private void getHash(){
			if (alg == Algorithm.SHA256) {
				this.hash = KHash.Sha256();
			} else if (alg == Algorithm.SHA224) {
				this.hash = KHash.Sha224();
			} else if (alg == Algorithm.MD5) {
				this.hash = KHash.Md5();
			} else {
				this.hash = null;
			}
		}

		public bool IsMain() {
			return alg == Algorithm.SHA256 & enc == Encoding.BB;
		}

		public bool IsBtc() {
			return alg == Algorithm.SHA224 & enc == Encoding.B58 & recursive;
		}

		public bool IsValid(){
			if (actual == null || computed == null) {
				return false;
			}
			return actual.Equals (computed);
		}
		public void Update(byte[] input, int inOff, int length) {
			if (this.hash != null) {
				this.hash.BlockUpdate (input, inOff, length);
			}
		}

		/// <summary>
		/// DoFinal also resets the BouncyCastle digest, so each run of Update calls yields one
		/// value; returns null when no digest was created.
		/// </summary>
		public string ComputeIdx() {
			if (this.hash == null) {
				return null;
			}
			byte[] digest = new byte[this.hash.GetDigestSize()];
			this.hash.DoFinal(digest, 0);
			if (this.enc == Encoding.B64) {
				computed = Convert.ToBase64String(digest);
			} else if (this.enc == Encoding.B58) {
				Array.Reverse(digest);
				byte[] zero = new byte[1]; //Base58 require a right 00 padded
				digest = digest.Concat(zero).ToArray();
				computed = XamarinAlrelioCore.encoding.Base58Encoding.encode(digest, 39);
			} else if (this.enc == Encoding.BB) {
				computed = XamarinAlrelioCore.encoding.BabbleBubble.Convert(digest);
			} else if (this.enc == Encoding.HEX) {
				computed = KHash.Byte2Hex(digest);
			}
			return computed;
		}
	}
}

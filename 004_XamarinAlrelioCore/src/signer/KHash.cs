/*
 * Wraps BouncyCastle digests in two forms: the factories return a fresh IDigest for hashing input
 * piece by piece, and the byte-array overloads hash a whole buffer in one call and return the
 * digest, such as 32 bytes for SHA-256 and 28 for SHA-224. It also converts between bytes and hex
 * text.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace XamarinAlrelioCore.signer {
	public class KHash {
		public KHash ()
		{
		}
		#region hash c
		public static IDigest Md5(){
			return new MD5Digest ();
		}
	
		public static IDigest Sha224(){
			return new Sha224Digest ();
		}

		public static IDigest Sha256(){
			return new Sha256Digest ();
		}

		public static IDigest Sha512(){
			return new Sha512Digest ();
		}
		/// <summary>
		/// Sizes the output from the digest, so each overload returns exactly one full digest of
		/// the whole source.
		/// </summary>
		public static byte[] Md5(byte[] source) {
			MD5Digest d = new MD5Digest ();
			byte[] hash = new byte[d.GetDigestSize()];
			d.BlockUpdate(source, 0, source.Length);
			d.DoFinal(hash, 0);
			return hash;
		}

		public static byte[] Sha224(byte[] source) {
			Sha224Digest d = new Sha224Digest ();
			byte[] hash = new byte[d.GetDigestSize()];
			d.BlockUpdate(source, 0, source.Length);
			d.DoFinal(hash, 0);
			return hash;
		}

		public static byte[] Sha256(byte[] source) {
			Sha256Digest d = new Sha256Digest ();
			byte[] hash = new byte[d.GetDigestSize()];
			d.BlockUpdate(source, 0, source.Length);
			d.DoFinal(hash, 0);
			return hash;
		}

		public static byte[] Sha512(byte[] source) {
			Sha512Digest d = new Sha512Digest ();
			byte[] hash = new byte[d.GetDigestSize()];
			d.BlockUpdate(source, 0, source.Length);
			d.DoFinal(hash, 0);
			return hash;
		}
		public static byte[] RipeMD160(byte[] source) {
			RipeMD160Digest d = new RipeMD160Digest ();
			byte[] hash = new byte[d.GetDigestSize()];
			d.BlockUpdate(source, 0, source.Length);
			d.DoFinal(hash, 0);
			return hash;
		}
		#endregion



		/// <summary>
		/// Writes two lowercase hex digits per byte, so {0x0a, 0xff} becomes "0aff".
		/// </summary>
		public static string Byte2Hex(byte[] ba){
			StringBuilder sb = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				sb.AppendFormat("{0:x2}", b);
			return sb.ToString();
		}
		/// <summary>
		/// Reads two characters per byte, so "0aff" gives {0x0a, 0xff}; with an odd length the last
		/// Substring call throws.
		/// </summary>
		public static byte[] Hex2Byte(string hex){
			int len = hex.Length;
			byte[] data = new byte[len / 2];
			for (int i = 0; i < len; i += 2) {
				data[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			}
			return data;
		}
	}
}

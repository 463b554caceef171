/*
 * Derives a secp256k1 key pair from a passphrase and uses it to sign and check messages in the
 * Bitcoin signed-message format. The passphrase's SHA-256 hash is the private key. From it the
 * code builds a Base58 private-key string and a Base58 address of the uncompressed public key.
 * SignMessage makes a 65-byte compact signature and finds its header byte by calling
 * VerifyMessage, which recovers the signer's address from a signature. Encode/Decode and
 * Escape/Unescape swap '+' and '/' with ':' and '!'. BitcoinJsonObject carries the two key strings
 * for JSON.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using XamarinAlrelioCore.signer;
using Org.BouncyCastle.Crypto.Signers;
using System.Linq;
using XamarinAlrelioCore.encoding;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace XamarinAlrelioCore.signature
{
	public class BitcoinSignature {
		private byte[] priKey;
		public string address { get; private set; }
		private string priKeyWif;

		public BitcoinSignature() { }

		/// <summary>
		/// Only this constructor sets priKey and address; after the parameterless one, SignMessage
		/// has no key to use.
		/// </summary>
		public BitcoinSignature (string passphrase) {
			Init (passphrase);
		}

		public string SignMessage (string msg) {
			var digest = MsgDigest (msg);
			X9ECParameters ps = SecNamedCurves.GetByName ("secp256k1");
			ECDomainParameters ecSpec = new ECDomainParameters (ps.Curve, ps.G, ps.N, ps.H, ps.GetSeed ());
			byte[] keyData = new byte[32];
			// priKey holds a version byte, the 32 key bytes and a 4-byte checksum, so the raw key
			// starts at offset 1.
			Array.Copy (priKey, 1, keyData, 0, 32);
			var ecPriKey = new  ECPrivateKeyParameters (ToUBigInteger (keyData), ecSpec);
			var ecSigner = new	ECDsaSigner ();
			ecSigner.Init (true, ecPriKey);
			var signatures = ecSigner.GenerateSignature (digest);
			var sigR = signatures [0];
			var sigS = signatures [1];

			// Layout is header byte, r in bytes 1..32 and s in bytes 33..64, each right-aligned; a
			// 31-byte r (BitLength 248) starts at 33-31=2, leaving byte 1 zero.
			byte[] signatureData = new byte[65];
			var rBytes = sigR.ToByteArrayUnsigned ();
			Array.Copy (rBytes, 0, signatureData, 33 - ((sigR.BitLength + 7) / 8), rBytes.Length);
			var sBytes = sigS.ToByteArrayUnsigned ();
			Array.Copy (sBytes, 0, signatureData, 65 - ((sigS.BitLength + 7) / 8), sBytes.Length);

			// Headers 27..30 mark an uncompressed key, which matches how address was built; if no
			// recovery id gives back that address, the result is null.
			for (byte recoveryId = 0; recoveryId < 4; recoveryId++) {
				signatureData [0] = (byte)(27 + recoveryId);
				string signature = Convert.ToBase64String (signatureData);
				if (VerifyMessage (signature, msg) == address)
					return signature;
			}

			return null;
		}

		public string VerifyMessage (string signature, string message) {
			// Base64ToByte runs Decode first, so escaped signatures are accepted too.
			byte[] data = Base64ToByte (signature);
			if (data.Length < 65) {
				return null;
			}
			byte[] bigR_Data = new byte[32];
			byte[] bigS_Data = new byte[32];
			Array.Copy (data, 1, bigR_Data, 0, 32);
			Array.Copy (data, 33, bigS_Data, 0, 32);

			BigInteger bigR = ToUBigInteger (bigR_Data);
			BigInteger bigS = ToUBigInteger (bigS_Data);
			BigInteger bi2 = new BigInteger ("2", 10);
			BigInteger bi4 = new BigInteger ("4", 10);

			bool compressed = false;
			byte first = data [0];

			// Valid headers are 27..34; 31..34 mean a compressed key and are shifted down by 4 to
			// the same recovery id 0..3.
			if (first < 27 || first >= 35) {
				return null;
			}

			if (first >= 31) {
				compressed = true;
				first -= 4;
			}

			BigInteger i = new BigInteger ((first - 27).ToString (), 10);
			X9ECParameters ps = SecNamedCurves.GetByName ("secp256k1");
			FpCurve curve = (FpCurve)ps.Curve;
			BigInteger secp256k1p = curve.A.ToBigInteger ();
			BigInteger secp256k1B = curve.B.ToBigInteger ();
			BigInteger secp256k1p1 = curve.Q;
			FpPoint g = (FpPoint)ps.G;
			BigInteger Gx = g.XCoord.ToBigInteger ();
			BigInteger Gy = g.YCoord.ToBigInteger ();
			BigInteger secp256k1n = ps.N; 

			// i/2 is integer division, so ids 2 and 3 add the curve order n to r.
			BigInteger x = bigR.Add (secp256k1n.Multiply (i.Divide (bi2)));
			BigInteger p = x;
			// Solves y² = x³ + A·x + B mod q and takes the square root as a power (q+1)/4, which
			// works because q ≡ 3 mod 4.
			BigInteger y1 = p.Multiply (p).Multiply (p).Add (secp256k1p.Multiply(p)).Add (secp256k1B).Mod (secp256k1p1)
				.ModPow (secp256k1p1.Add (BigInteger.One).Divide (bi4), secp256k1p1);
			// Keeps the root whose parity matches the low bit of the recovery id.
			BigInteger y2 = IsEven (y1.Subtract (i)) ? y1 : secp256k1p1.Subtract (y1);

			FpPoint R = new FpPoint ((ECCurve)curve, ((ECCurve)curve).FromBigInteger (x), ((ECCurve)curve).FromBigInteger (y2));

			var digest = MsgDigest (message);

			// With E = -e mod n, the next lines compute Q = r⁻¹(sR - eG), the public key that
			// produced the signature.
			BigInteger E = ToUBigInteger (digest).Negate ().Mod (secp256k1n);

			BigInteger eInv = bigR.ModInverse (secp256k1n);
			ECPoint Q = R.Multiply (bigS).Add (((FpPoint)g).Multiply (E)).Multiply (eInv);
			BigInteger publicX = Q.XCoord.ToBigInteger ();
			BigInteger publicY = Q.YCoord.ToBigInteger ();

			// The header's compressed flag decides between 33-byte and 65-byte encoding, and the
			// address differs between them.
			byte[] publicKeyData = Q.GetEncoded (compressed);

			return PublicKeyToAddress (publicKeyData);
		}

		public string Escape(string signature) {
			string escapedSignature = new Regex (@"\+").Replace (signature, ":");
			escapedSignature = new Regex (@"\/").Replace (escapedSignature, "!");
			return escapedSignature;
		}

		public string Unescape (string escapedSignature) {
			string signature = new Regex (@":").Replace (escapedSignature, "+");
			signature = new Regex (@"!").Replace (signature, "/");
			return signature;
		}

		private void Init(string passphrase) {
			// The same passphrase always yields the same key.
			byte[] bytphrase = KHash.Sha256 (Encoding.UTF8.GetBytes(passphrase));
			var hkey = new BigInteger (1, bytphrase);
			// Gives 37 bytes: 0x80, the 32 key bytes, and the first 4 bytes of a double SHA-256
			// checksum.
			var address = ComputeAddress (bytphrase, 0x80);
			priKey = new byte[address.Length];
			// The copy must come before ToBase58, which reverses its argument in place.
			Array.Copy (address, priKey, address.Length);
			priKeyWif = ToBase58 (address);
			X9ECParameters ps = SecNamedCurves.GetByName ("secp256k1");
			var point = ps.G.Multiply (hkey).Normalize ();
			byte[] pubKey, bb;
			pubKey = new byte[65];
			bb = point.YCoord.ToBigInteger ().ToByteArrayUnsigned ();
			// Y fills bytes 33..64 and X fills bytes 1..32, each right-aligned when shorter than
			// 32 bytes.
			Array.Copy (bb, 0, pubKey, 64 - bb.Length + 1, bb.Length);
			bb = point.XCoord.ToBigInteger ().ToByteArrayUnsigned ();
			Array.Copy (bb, 0, pubKey, 32 - bb.Length + 1, bb.Length);
			pubKey [0] = 0x04; // 未压缩公钥
			this.address = PublicKeyToAddress (pubKey);
		}


		private string PublicKeyToAddress(byte[] pubKey) {
			// SHA-256 then RIPEMD-160 gives 20 bytes; with the 0x00 prefix and 4 checksum bytes
			// the address is 25 bytes before Base58.
			byte[] sha256digest = KHash.Sha256 (pubKey);
			var hasher2 = new RipeMD160Digest ();
			byte[] output = new byte[hasher2.GetDigestSize ()];
			hasher2.BlockUpdate (sha256digest, 0, sha256digest.Length);
			hasher2.DoFinal (output, 0);

			byte[] prefixArr = new byte[output.Length + 1];
			prefixArr[0] = 0x00;
			Array.Copy (output, 0, prefixArr, 1, output.Length);
			byte[] theaddress = KHash.Sha256 (KHash.Sha256 (prefixArr));
			byte[] address = ConcatAddress (prefixArr, theaddress);
			Array.Reverse (address);
			byte[] zerobyte = new byte[1];
			zerobyte = address.Concat(zerobyte).ToArray();
			return Base58Encoding.address(address);
		}

		private byte[] ConcatAddress(byte[] RipeHash, byte[] Checksum) {
			byte[] keydata = new byte[RipeHash.Length + 4];
			Array.Copy (RipeHash, keydata, RipeHash.Length);
			Array.Copy (Checksum, 0, keydata, RipeHash.Length, 4);
			return keydata;
		}

		private byte[] ComputeAddress(byte[] src, byte version) {
			var prefix = new byte[] { version };
			var data = prefix.Concat (src).ToArray();
			var checksum = KHash.Sha256 (KHash.Sha256 (data)).Take (4).ToArray ();
			var address = data.Concat (checksum).ToArray ();
			return address;
		}

		private string ToBase58(byte[] data) {
			// Reverses the caller's array, not a copy.
			Array.Reverse (data);
			byte[] zerobyte = new byte[1];
			zerobyte = data.Concat(zerobyte).ToArray();
			return Base58Encoding.encode (zerobyte, zerobyte.Length-1);
		}

		/// <summary>
		/// The leading zero byte keeps the two's-complement BigInteger constructor from reading a
		/// high first bit as negative.
		/// </summary>
		private BigInteger ToUBigInteger(byte[] data) {
			byte[] bb = new byte[data.Length + 1];
			bb [0] = 0x00;
			Array.Copy (data, 0, bb, 1, data.Length);
			return new BigInteger (bb);
		}

		/// <summary>
		/// Lengths below 253 take one byte; 300 becomes 253, 0x2C, 0x01; above 0xFFFF the marker is
		/// 254 plus four little-endian bytes.
		/// </summary>
		private byte[] MsgNumToVarInt (int i) {
			if (i < 253) {
				return new byte[] { (byte)i };
			} else if (i <= 0xFFFF) {
				return new byte[] { 253, (byte)(i & 0xFF), (byte)(i >> 8) };
			} else
				return new byte[] { 254, (byte)(i & 0xFF), (byte)((i >> 8) & 0xFF), (byte)((i >> 16) & 0xFF), (byte)((i >> 24) & 0xFF) };
		}

		private byte[] MsgBytes (string message) {
			byte[] rawMsg = Encoding.UTF8.GetBytes (message);
			return (MsgNumToVarInt (rawMsg.Length)).Concat (rawMsg).ToArray();
		}

		private byte[] MsgDigest (string message) {
			// Both the fixed prefix string and the message are length-prefixed before the double
			// SHA-256.
			var msgBytes = MsgBytes ("Bitcoin Signed Message:\n").Concat(MsgBytes (message)).ToArray();
			return KHash.Sha256 (KHash.Sha256 (msgBytes));
		}

		private byte[] Base64ToByte(string data) {
			char[] charArr = Decode(data).ToCharArray();
			return Convert.FromBase64CharArray (charArr, 0, charArr.Length);
		}

		private bool IsEven(BigInteger number) {
			if (number.DivideAndRemainder (new BigInteger ("2", 10))[1].Equals (BigInteger.One))
				return false;
			return true;
		}

		/// <summary>
		/// PublicKey receives the address, and GeneratedFrom keeps its constructor default.
		/// </summary>
		public BitcoinJsonObject GenerateJsonObject () {
			return new BitcoinJsonObject {
				PrivateKey = priKeyWif,
				PublicKey = this.address
			};
		}

		/// <summary>
		/// Same mapping as Escape, done with string replacement instead of regexes.
		/// </summary>
		public static string Encode (string s) {
			return s.Replace("+", ":").Replace("/", "!");
		}

		public static string Decode (string s) {
			return s.Replace(":", "+").Replace("!", "/");
		}
	}

	public class BitcoinJsonObject {
		[JsonProperty (PropertyName = "publicKey")]
		public string PublicKey { get; set; }

		[JsonProperty (PropertyName = "privateKey")]
		public string PrivateKey { get; set; }

		[JsonProperty (PropertyName = "generatedFrom")]
		public string GeneratedFrom { get; set; }

		public BitcoinJsonObject () {
			this.GeneratedFrom = "random";
		}
	}
}

/*
 * Generates an elliptic-curve key pair on the Bouncy Castle named curve held in CURVE, exports it
 * as hex strings, and derives a shared secret from a hex private key and a hex "x:y" public key.
 * GenerateKeys must run before either export method, because both read keyPair. The static
 * ComputeSecret path uses no instance state: it parses both strings, rebuilds the domain
 * parameters and runs Bouncy Castle's ECDH agreement. It throws if the agreement result is empty
 * or all zero bytes.
 */
using System;

using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.EC;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math.EC;

using XamarinAlrelioCore.utils;
using XamarinAlrelioCore.signer;

namespace XamarinAlrelioCore.crypto
{
    public class ECDH
    {
        /// <summary>
        /// The name is looked up in CustomNamedCurves each time domain parameters are built.
        /// </summary>
        private static String CURVE = "curve25519";

        /// <summary>
        /// Stays null until GenerateKeys runs. The privateKey and publicKey properties throw when
        /// it is absent.
        /// </summary>
        private AsymmetricCipherKeyPair keyPair;

        private static ECDomainParameters GetECDomainParameters()
        {
            X9ECParameters ecParams = CustomNamedCurves.GetByName(CURVE);
            // The domain parameters are rebuilt on each call rather than cached, and every key
            // built in this class uses them.
            return new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H, ecParams.GetSeed());
        }

        private byte[] privateKey
        {
            get
            {
                if (keyPair == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                ECPrivateKeyParameters privKeyParams = keyPair.Private as ECPrivateKeyParameters;
                if (privKeyParams == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                // BigInteger.ToByteArray gives signed big-endian bytes, so a leading zero byte can
                // appear when the top bit is set.
                return privKeyParams.D.ToByteArray();
            }
        }

        private ECPoint publicKey
        {
            get
            {
                if (keyPair == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                ECPublicKeyParameters pubKeyParams = keyPair.Public as ECPublicKeyParameters;
                if (pubKeyParams == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                return pubKeyParams.Q;
            }
        }

        public void GenerateKeys()
        {
            // get domain parameters
            ECDomainParameters ecParams = GetECDomainParameters();

            // create key generator
            IAsymmetricCipherKeyPairGenerator keyPairGenerator = GeneratorUtilities.GetKeyPairGenerator("ECDH");
            // Each call uses a fresh SecureRandom, so every call yields a new key pair.
            keyPairGenerator.Init(new ECKeyGenerationParameters(ecParams, new SecureRandom()));

            keyPair = keyPairGenerator.GenerateKeyPair();
        }

        /// <summary>
        /// The private key bytes are read back as a signed big-endian integer, matching the
        /// D.ToByteArray encoding used on export.
        /// </summary>
        private static byte[] ComputeSecret(byte[] privateKey, ECPoint publicKey)
        {
            //init key agreement
            IBasicAgreement keyAgreement = AgreementUtilities.GetBasicAgreement("ECDH");

            // instantiate own private key with the given bytes
            ECPrivateKeyParameters privKeyParams = new ECPrivateKeyParameters(new BigInteger(privateKey), GetECDomainParameters());
            keyAgreement.Init(privKeyParams);

            // instanciate other party's public key
            ECPublicKeyParameters pubKeyParams = new ECPublicKeyParameters("ECDH", publicKey, GetECDomainParameters());

            // compute shared secret
            byte[] agreement = keyAgreement.CalculateAgreement(pubKeyParams).ToByteArray();

            if (agreement == null || agreement.Length == 0)
            {
                throw new NullReferenceException("Computed secret key is empty");
            }
            else
            {
                // verify that is is not just 0
                bool boolEmpty = true;
                // The scan stops at the first nonzero byte. If every byte is zero, boolEmpty stays
                // true and the method throws.
                foreach (byte b in agreement)
                {
                    if (!b.Equals((byte)0) && boolEmpty)
                    {
                        boolEmpty = false;
                        break;
                    }
                }
                if (boolEmpty)
                {
                    throw new NullReferenceException("Computed secret key is empty");
                }
            }

            // The returned bytes come from a second CalculateAgreement call with the same key
            // parameters.
            return keyAgreement.CalculateAgreement(pubKeyParams).ToByteArray();
        }

        /// <summary>
        /// privateKeyStr is the hex of ExportPrivateKey, and publicKeyStr is the "x:y" hex pair of
        /// ExportPublicKey.
        /// </summary>
        public static byte[] ComputeSecret(String privateKeyStr, String publicKeyStr)
        {
            return ComputeSecret(ToPrivateKey(privateKeyStr), ToPublicKey(publicKeyStr));
        }

        public String ExportPrivateKey()
        {
            // If GenerateKeys was never called, keyPair is null and this line throws
            // NullReferenceException.
            return KHash.Byte2Hex((keyPair.Private as ECPrivateKeyParameters).D.ToByteArray());
        }

        public String ExportPublicKey()
        {
            // The output is the X coordinate hex, a colon, then the Y coordinate hex. ToPublicKey
            // parses exactly this form.
            return KHash.Byte2Hex((keyPair.Public as ECPublicKeyParameters).Q.XCoord.ToBigInteger().ToByteArray()) + ":" + KHash.Byte2Hex((keyPair.Public as ECPublicKeyParameters).Q.YCoord.ToBigInteger().ToByteArray());
        }

        private static byte[] ToPrivateKey(String hex)
        {
            return KHash.Hex2Byte(hex);
        }

        private static ECPoint ToPublicKey(String hex)
        {
            // The split is at the last colon. With no colon, startY is -1 and Substring throws
            // ArgumentOutOfRangeException.
            int startY = hex.LastIndexOf(":");
            String x = hex.Substring(0, startY);
            String y = hex.Substring(startY + 1, hex.Length - startY - 1);

            Org.BouncyCastle.Math.EC.ECCurve curve = GetECDomainParameters().Curve;
            ECFieldElement e = curve.FromBigInteger(new BigInteger(KHash.Hex2Byte(x)));
            ECFieldElement f = curve.FromBigInteger(new BigInteger(KHash.Hex2Byte(y)));
            ECPoint point = new FpPoint(curve, e, f);
            // Rejects the point at infinity and any coordinates that do not lie on the curve.
            if (point.IsInfinity || !point.IsValid())
            {
                throw new ArgumentException("Public key is not a valid point on the curve");
            }
            return point;
        }
    }
}

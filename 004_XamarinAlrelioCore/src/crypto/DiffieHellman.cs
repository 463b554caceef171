/*
 * Performs a Diffie-Hellman key agreement over one fixed group (modulus P, generator G) using
 * BouncyCastle. GenerateKeys creates a key pair and keeps it in the instance, and the privateKey
 * and publicKey getters export its numbers as byte arrays. The static ComputeSecret rebuilds keys
 * from such arrays and derives the shared value. The getters throw until GenerateKeys has run, and
 * every member is marked obsolete.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;

namespace XamarinAlrelioCore.crypto
{
    [Obsolete]
    public class DiffieHellman
    {
        /// <summary>
        /// G and P are static, so every instance and ComputeSecret use the same group; both sides
        /// must share these values for their results to match.
        /// </summary>
        private static BigInteger G = new BigInteger("2", 10);
        private static BigInteger P = new BigInteger("874aede9ef019bb039d4366f46943616b0348ab4e156539f1b566e72d36217e1088b03425a0529288c0cc18ccbb13e63cb1468e52b2b03e8a5d734fc7e31570b", 16);

        private AsymmetricCipherKeyPair keyPair;

        [Obsolete]
        public byte[] privateKey
        {
            get
            {
                if (keyPair == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                var keys = (DHPrivateKeyParameters)keyPair.Private;
                if (keys == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                // ToByteArray gives the signed big-endian form, which the BigInteger(byte[])
                // constructor in ComputeSecret reads back unchanged.
                return keys.X.ToByteArray();
            }
        }

        [Obsolete]
        public byte[] publicKey
        {
            get
            {
                if (keyPair == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                var keys = (DHPublicKeyParameters)keyPair.Public;
                if (keys == null)
                {
                    throw new NullReferenceException("Should generate a keypair first.");
                }
                return keys.Y.ToByteArray();
            }
        }

        [Obsolete]
        public void GenerateKeys()
        {
            var gp = new DHParameters(P, G);

            // Generate a set of keys
            IAsymmetricCipherKeyPairGenerator kpg = GeneratorUtilities.GetKeyPairGenerator("DH");
            DHKeyGenerationParameters pp = new DHKeyGenerationParameters(new SecureRandom(), gp);
            // A fresh SecureRandom supplies the private exponent, and each call replaces any pair
            // made before.
            kpg.Init(pp);

            // Store pair of keys
            keyPair = kpg.GenerateKeyPair();
        }

        [Obsolete]
        public static byte[] ComputeSecret(byte[] privateKey, byte[] publicKey)
        {
            var gp = new DHParameters(P, G);

            var otherPublicKey = new DHPublicKeyParameters(new BigInteger(publicKey), gp);
            var myPrivateKey = new DHPrivateKeyParameters(new BigInteger(privateKey), gp);

            IBasicAgreement ka = AgreementUtilities.GetBasicAgreement("DH");
            // The agreement must be initialised with our private key before CalculateAgreement
            // combines it with the other side's public key; the secret comes back as signed
            // big-endian bytes.
            ka.Init(myPrivateKey);
            return ka.CalculateAgreement(otherPublicKey).ToByteArray();
        }
    }
}

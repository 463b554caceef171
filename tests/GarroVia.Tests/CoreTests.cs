/*
 * Checks the XamarinAlrelioCore building blocks on their own, with no server or app: how KFileEx
 * classes marked documents, how KFile signs them in place, and whether the ciphering, key
 * agreement, key derivation, encodings and message signatures give back their inputs or known
 * outputs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using XamarinAlrelioCore.crypto;
using XamarinAlrelioCore.encoding;
using XamarinAlrelioCore.signature;
using XamarinAlrelioCore.signer;
using Xunit;

namespace GarroVia.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Verify wraps the bytes in a stream and returns the state that KFileEx.Verify reads from
        /// it.
        /// </summary>
        private static async Task<KFileEx.KSTATE> Verify(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return await new KFileEx().Verify(stream);
        }

        [Fact]
        public async Task FileWithoutMarkersIsUnsigned()
        {
            // Text with no marker at all is UNSIGNED, not MODIFIED.
            Assert.Equal(KFileEx.KSTATE.UNSIGNED, await Verify(Encoding.ASCII.GetBytes("no marker here")));
        }

        [Fact]
        public async Task SignersTakeASelfWithoutExtraAShortPlaceholderAndAReplacedProtected()
        {
            // doc holds a self marker followed by extra text (" , {main}"), and a protected marker
            // whose placeholder is the short word "short".
            string self = BabbleBubble.Convert(new byte[32]), doc = "alrelio self " + self + " , {main} xeeek alrelio protected \"short\", {bitcoin} xeeek";
            // A self marker with nothing after it is already read as MODIFIED.
            Assert.Equal(KFileEx.KSTATE.MODIFIED, await Verify(Encoding.ASCII.GetBytes("alrelio self " + self + " xeeek")));
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(doc), true))
            {
                var signer = new KFileEx();
                Assert.Equal(KFileEx.KSTATE.MODIFIED, await signer.Verify(stream));
                // The stream was opened writable. On a document that verifies as MODIFIED, signing
                // with a passphrase returns INVALID_SIGNATURE.
                Assert.Equal(KFileEx.KSTATE.INVALID_SIGNATURE, await signer.AlrelioWithSignature(stream, "pass phrase"));
            }
            // KFile reads through a StreamReader over Latin1 bytes, so the two leading non-ASCII
            // characters arrive as single bytes.
            var kfile = new KFile(new StreamReader(new MemoryStream(Encoding.Latin1.GetBytes("\u00ff\u00d8" + doc))));
            var output = new MemoryStream();
            Assert.Equal(KFile.KSTATE.MODIFIED, kfile.Verify());
            kfile.Sign(output);
            kfile.ReplaceProtected("short", "SHORT");
            // output is read only after ReplaceProtected has run, and it holds "SHORT".
            string signed = Encoding.Latin1.GetString(output.ToArray());
            // The length equals the input's (doc plus the two leading bytes), so signing and
            // replacing leave the size unchanged.
            Assert.Equal(doc.Length + 2, signed.Length);
            Assert.StartsWith("\u00ff\u00d8", signed);
            Assert.Contains("\"SHORT\"", signed);
        }

        [Fact]
        public void Aes256DecipherGivesTheInputBack()
        {
            var aes = AES256.FromSource(Encoding.UTF8.GetBytes("secret"));
            // The input is longer than 16 bytes, so more than one AES block is ciphered.
            var input = Encoding.UTF8.GetBytes("a message longer than one AES block of sixteen bytes");
            var ciphered = aes.Cipher(input);
            Assert.NotEqual(input, ciphered);
            // A second instance built from the same source bytes deciphers the result, so the key
            // depends on the source alone.
            Assert.Equal(input, AES256.FromSource(Encoding.UTF8.GetBytes("secret")).Decipher(ciphered));
        }

        [Fact]
        public void EcdhGivesBothSidesTheSameSecret()
        {
            var alice = new ECDH();
            alice.GenerateKeys();
            var bob = new ECDH();
            bob.GenerateKeys();
            var a = ECDH.ComputeSecret(alice.ExportPrivateKey(), bob.ExportPublicKey());
            var b = ECDH.ComputeSecret(bob.ExportPrivateKey(), alice.ExportPublicKey());
            Assert.Equal(a, b);
        }

        [Fact]
        public void Pbkdf2MatchesRfc6070()
        {
            // digestHex is called for a 20-byte output with 2 iterations, and the result is
            // compared in lowercase.
            Assert.Equal("ea6c014dc72d6f8ccd1ed92ace1d41f0d8de8957",
                new PBKDF2().digestHex(20, Encoding.ASCII.GetBytes("password"), Encoding.ASCII.GetBytes("salt"), 2).ToLowerInvariant());
        }

        [Fact]
        public void Base58AndBubbleBabbleMatchPublishedVectors()
        {
            // Bitcoin address of a version-0 hash160 with its checksum, as Base58Check gives it.
            var bigEndian = Convert.FromHexString("00010966776006953D5567439E5E39F86A0D273BEED61967F6");
            // address takes its bytes reversed, so the big-endian hex is flipped before the call.
            Assert.Equal("16UwLL9Risc3QfPqBUvKofHmBQ7wMtjvM", Base58Encoding.address(bigEndian.Reverse().ToArray()));
            var number = Encoding.ASCII.GetBytes("1234567890");
            Assert.Equal(number, Base58Encoding.decode(Base58Encoding.encode(number)));
            var hash = new byte[] { 0x12, 0xab, 0xff };
            Assert.Equal(hash, Base58Encoding.decode(Base58Encoding.encode(hash)));
            Assert.Equal("xesef-disof-gytuf-katof-movif-baxux", BabbleBubble.Convert(Encoding.ASCII.GetBytes("1234567890")));
        }

        [Fact]
        public void BitcoinSignatureVerifiesItsOwnAndRejectsAChangedMessage()
        {
            var signer = new BitcoinSignature("pass phrase");
            var signature = signer.SignMessage("message");
            Assert.Equal(signer.address, signer.VerifyMessage(signature, "message"));
            // VerifyMessage returns the address it recovers from the signature and message.
            // Changing a single character gives a different address.
            Assert.NotEqual(signer.address, signer.VerifyMessage(signature, "messagE"));
        }
    }
}

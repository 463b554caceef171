using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Engines;
using XamarinAlrelioCore.signer;

namespace XamarinAlrelioCore.crypto
{
    /// <summary>
    /// AES in CBC mode with the engine's default PKCS7 padding. One engine is kept and
    /// re-initialised by every call, so calls on the same instance must not overlap.
    /// </summary>
    public class AES256
    {
        private byte[] key;
        private byte[] iv;
        private PaddedBufferedBlockCipher cipherEngine;
        private ParametersWithIV keyParamWithIV;

        public AES256(byte[] key, byte[] iv)
        {
            this.key = key;
            this.iv = iv;

            // Generate cipher engine with padding
            var engine = new CbcBlockCipher(new AesFastEngine());
            cipherEngine = new PaddedBufferedBlockCipher(engine);

            // Generate init vector
            var knownKeyParameter = new KeyParameter(this.key);
            // Only bytes 0 to 15 of iv are read, so iv must hold at least 16 bytes and longer
            // arrays are cut to that. The key length picks AES-128, 192 or 256.
            keyParamWithIV = new ParametersWithIV(knownKeyParameter, iv, 0, 16);
        }

        /// <summary>
        /// The IV is the hash of the key, so the same src always yields the same key and IV.
        /// </summary>
        public static AES256 FromSource(byte[] src)
        {
            // Hash source with SHA-256
            byte[] aesKey = KHash.Sha256(src);
            byte[] aesIV = KHash.Sha256(aesKey);

            return new AES256(aesKey, aesIV);
        }

        /// <summary>
        /// rs is hashed 2000 times in a chain. The key is one more KHash.Sha256 of the result, and
        /// the IV is the first 16 bytes of its KHash.Sha512. The same rs always gives the same
        /// pair.
        /// </summary>
        public static AES256 FromRS(byte[] rs)
        {
            // Derived hash using 2000 pass
            int derivedCount = 2000;
            byte[] derived_hash = rs;
            for (int i = 0; i < derivedCount; i++)
            {
                derived_hash = KHash.Sha256(derived_hash);
            }
            byte[] derived_key = KHash.Sha256(derived_hash);
            byte[] derived_iv = KHash.Sha512(derived_hash);
            return new AES256(derived_key, derived_iv);
        }

        /// <summary>
        /// Output is the input rounded up to the next multiple of 16, with a whole padding block
        /// added when it is already aligned: 20 bytes give 32, and 32 give 48.
        /// </summary>
        public byte[] Cipher(byte[] input)
        {
            // Initialize cipher engine
            cipherEngine.Init(true, keyParamWithIV);

            // The result is a block of at most the size of the input and is adjusted after the process is completed
            var outputBytes = new byte[cipherEngine.GetOutputSize(input.Length)];

            // Crypt bytes
            int processLen = cipherEngine.ProcessBytes(input, outputBytes, 0);

            // Do the final block
            int outputBytesLength = cipherEngine.DoFinal(outputBytes, processLen);

            // Return ciphered output input
            return outputBytes.Take(processLen + outputBytesLength).ToArray();
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes. To get the string back, decode the output of Decipher(byte[])
        /// as UTF-8.
        /// </summary>
        public byte[] Cipher(string input)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            return Cipher(data);
        }

        /// <summary>
        /// ProcessBytes emits only whole blocks and keeps the rest buffered until the next chunk or
        /// DoFinal, which adds the padding. Neither stream is flushed or disposed here.
        /// </summary>
        public async Task Cipher(Stream istream, Stream ostream)
        {
            int BUFF_LEN = 4096;

            // Initialize cipher engine
            cipherEngine.Init(true, keyParamWithIV);

            int read = 0;
            int outputSize = 0;
            byte[] buff = new byte[BUFF_LEN];
            // Sized once for a full read plus any block the engine still holds. It is reused for
            // every chunk and for the final block.
            byte[] outputBytes = new Byte[cipherEngine.GetOutputSize(buff.Length)];
            do
            {
                // Short reads are fine, because the loop ends only when ReadAsync returns 0.
                read = await istream.ReadAsync(buff, 0, BUFF_LEN);
                if (read > 0)
                {
                    // Crypt bytes
                    outputSize = cipherEngine.ProcessBytes(buff, 0, read, outputBytes, 0);
                    // Write to output file
                    await ostream.WriteAsync(outputBytes, 0, outputSize);
                }
            }
            while (read > 0);

            // Final processing
            outputSize = cipherEngine.DoFinal(outputBytes, 0);
            // Write last data to file
            await ostream.WriteAsync(outputBytes, 0, outputSize);
        }

        /// <summary>
        /// DoFinal strips the padding and throws if the last block is not validly padded, for
        /// example with a wrong key or truncated input. GetOutputSize can overshoot, hence the
        /// trim.
        /// </summary>
        public byte[] Decipher(byte[] input)
        {
            // Initialize cipher engine
            cipherEngine.Init(false, keyParamWithIV);

            // The result is a block of at most the size of the input and is adjusted after the process is completed
            var outputBytes = new byte[cipherEngine.GetOutputSize(input.Length)];

            // Decrypt bytes
            int processLen = cipherEngine.ProcessBytes(input, outputBytes, 0);

            // Do the final block
            int outputBytesLength = cipherEngine.DoFinal(outputBytes, processLen);

            // Return deciphered output
            return outputBytes.Take(processLen + outputBytesLength).ToArray();
        }

        /// <summary>
        /// In decrypt mode the engine holds back the last block until DoFinal removes the padding.
        /// Neither stream is flushed or disposed here.
        /// </summary>
        public async Task Decipher(Stream istream, Stream ostream)
        {
            int BUFF_LEN = 4096;

            // Initialize cipher engine
            cipherEngine.Init(false, keyParamWithIV);

            int read = 0;
            int outputSize = 0;
            byte[] buff = new byte[BUFF_LEN];
            byte[] outputBytes = new Byte[cipherEngine.GetOutputSize(buff.Length)];
            do
            {
                read = await istream.ReadAsync(buff, 0, BUFF_LEN);
                if (read > 0) {
                    // Decrypt bytes
                    outputSize = cipherEngine.ProcessBytes(buff, 0, read, outputBytes, 0);
                    // Write to output file
                    await ostream.WriteAsync(outputBytes, 0, outputSize);
                }
            }
            while (read > 0);

            // Final processing
            outputSize = cipherEngine.DoFinal(outputBytes, 0);
            // Write last data to file
            await ostream.WriteAsync(outputBytes, 0, outputSize);
        }
    }
}

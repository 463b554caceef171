/*
 * Encrypts a file into a single output stream and moves files to and from URLs. CipherFile picks a
 * random 64-character file key (rs) and writes four parts in this order: a fixed 208-byte header,
 * a key block holding one wrapped copy of rs for each accepted user's machine, the length-prefixed
 * encrypted name, and the encrypted content. The output must be seekable because both header
 * builders seek back to fill fixed slots. On the reading side, DecipherRS recovers rs from the key
 * block, and DecipherName and DecipherContent use it as a byte array.
 */
using Newtonsoft.Json;
using Portable.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using XamarinAlrelioCore.crypto;
using XamarinAlrelioCore.models;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.utils;

namespace XamarinAlrelioCore.services
{
    public class FileService
    {
        private static string HEADER_HEAD = "KX";
        private static string HEADER_TAIL = "XK";
        /// <summary>
        /// The header is always this many bytes long; the key block starts at this offset.
        /// </summary>
        private static int HEADER_LEN = 208;
        private static string XHEADER_HEAD = "KEX";
        private static string XHEADER_TAIL = "XEK";
        private static string VERSION = "14";
        private static int HASH_LEN = 32;
        private static int RS_LEN = 64;
        private static int SALT_DEF_LEN = 16;

        /// <summary>
        /// GetInstance creates this on first use and returns the same object after that.
        /// </summary>
        private static FileService instance = null;
        private RestApi rest = RestApi.GetInstance();

        private FileService()
        {

        }

        public static FileService GetInstance()
        {
            if (instance == null)
            {
                instance = new FileService();
            }
            return instance;
        }

        /// <summary>
        /// ResponseHeadersRead lets CopyToAsync stream the body into ofile without buffering the
        /// whole response first. Returns true once copying ends; any exception is rethrown to the
        /// caller.
        /// </summary>
        public async Task<bool> DownloadFileFromUrl(Stream ofile, string url)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                using (var response = await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead))
                    await response.Content.CopyToAsync(ofile);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The stream is sent as a raw octet-stream PUT with a 16 KB copy buffer. Any non-success
        /// status returns false rather than throwing.
        /// </summary>
        public async Task<bool> UploadFileToUrl(Stream ifile, string url)
        {
            using (var client = new System.Net.Http.HttpClient())
            using (var content = new System.Net.Http.StreamContent(ifile, 16384))
            {
                content.Headers.ContentType =
                     new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                var response = await client.PutAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Runs three steps and stops with false at the first one that fails: get a presigned URL
        /// sized to the stream's length, PUT the bytes there, then register the stored key, length
        /// and expiry as a public document.
        /// </summary>
        public async Task<bool> UploadFileToUrl(Stream ifile)
        {
            var len = ifile.Length;
            PresignUrlResponse pur = await rest.GetPresignedUrl(len);
            if (pur == null)
            {
                return false;
            }
            bool a = await UploadFileToUrl(ifile, pur.url);
            if (!a)
            {
                return a;
            }
            PublicDocumentRequest p = new PublicDocumentRequest(pur.key, len, pur.expiredTime);
            a = await rest.MakePublicDocument(p);
            return a;
        }

        /// <summary>
        /// The order matters: each builder writes at the current end of ofile. BuildXHeader must
        /// also finish with the position at the end so that the name follows it.
        /// </summary>
        public async Task<bool> CipherFile(string name, Stream ifile, Stream ofile, List<User> users)
        {
            string hash = RandomString.GenerateHash(HASH_LEN);
            string rs = RandomString.Generate(RS_LEN);

            await BuildHeader(ofile, hash);
            await BuildXHeader(ofile, rs, users);
            await CipherName(ofile, name, rs);
            await CipherContent(ifile, ofile, rs);
            return true;
        }

        /// <summary>
        /// ISO-8859-1 maps one char to one byte, so each string's Length equals its byte count.
        /// After the magic, version and hash, the seek to byte 206 puts the two tail bytes at
        /// 206–207, which closes the header at exactly 208.
        /// </summary>
        private async Task BuildHeader(Stream ofile, string hash)
        {
            //HEADER_HEAD, VERSION, and HASH
            await ofile.WriteAsync(ToByte(HEADER_HEAD), 0, HEADER_HEAD.Length);
            await ofile.WriteAsync(ToByte(VERSION), 0, VERSION.Length);
            await ofile.WriteAsync(ToByte(hash), 0, hash.Length);
            //HEADER TAIL at the END (208 bytes len and before XHEADER position)
            ofile.Seek(HEADER_LEN - HEADER_TAIL.Length, SeekOrigin.Begin);
            await ofile.WriteAsync(ToByte(HEADER_TAIL), 0, HEADER_TAIL.Length);
        }

        /// <summary>
        /// Starts at 14 for the fixed bytes: head (3) + size (4) + count (4) + tail (3). For two
        /// machines whose wrapped keys are 96 bytes each, size = 14 + 2 × (4 + 96) = 214.
        /// </summary>
        private async Task BuildXHeader(Stream ofile, string rs, List<models.User> users)
        {
            //length and content will be specified at the END
            int size = 14;
            int length = 0;

            await ofile.WriteAsync(ToByte(XHEADER_HEAD), 0, XHEADER_HEAD.Length);

            // Taken as the position right after the head, which assumes ofile's position is at its
            // end. The size and count slots are reserved here and filled in later.
            long offset = ofile.Length;
            ofile.Seek(8, SeekOrigin.Current);              //4 bytes (length), 4 bytes (content_length), XHEADER_HEAD already written

            foreach (models.User user in users)
            {
                // Only ACCEPTED users are included. Each of their machines gets its own entry,
                // with the shared secret taken from that machine's key pair.
                if (user.state.Equals(User.State.ACCEPTED.ToString()))
                {
                    for (int k = 0; k < user.machines.Count(); k++)
                    {
                        Machine m = user.machines.ElementAt(k);
                        byte[] sfkey = ECDH.ComputeSecret(m.myPrivateKey, m.contactPublicKey);
                        byte[] data = CipherRS(rs, sfkey, user.email);
                        await ofile.WriteAsync(ToByte(data.Length), 0, 4);
                        await ofile.WriteAsync(data, 0, data.Length);
                        size += 4 + data.Length;
                        length++;
                    }
                }
            }

            await ofile.WriteAsync(ToByte(XHEADER_TAIL), 0, XHEADER_TAIL.Length);
            // Goes back to the reserved slots to write the total size and the entry count, then
            // returns to the end so that the next writer appends.
            ofile.Seek(offset, SeekOrigin.Begin);
            await ofile.WriteAsync(ToByte(size), 0, 4);
            await ofile.WriteAsync(ToByte(length), 0, 4);
            ofile.Seek(0, SeekOrigin.End);
        }

        // secret = ECDH key between private and contact publickey
        // cipher RS first (random salt each time)
        private byte[] CipherRS(string rs, byte[] secret, string email)
        {
            // 16 random chars, then rs, then 16 more, which gives 96 chars. The result is
            // encrypted first with a key from the email and then with the ECDH secret; DecipherRS
            // undoes these in reverse order.
            string tmp = RandomString.Generate(SALT_DEF_LEN) + rs + RandomString.Generate(SALT_DEF_LEN);
            byte[] data = ToByte(tmp);
            data = AES256.FromSource(ToByte(email)).Cipher(data);
            data = AES256.FromSource(secret).Cipher(data);
            return data;
        }

        // secret = ECDH key between private and contact publickey
        private byte[] DecipherRS(byte[] xheader, models.User sender, string email)
        {
            // The count sits after the size field, matching the order BuildXHeader writes them.
            // Entries do not record which machine they belong to, so every entry is tried against
            // every machine of the sender.
            int i = 7;  // skip XHEADER_HEAD (3), size (4)
            int count = BitConverter.ToInt32(xheader, i);
            i += 4;
            for (int j = 0; j < count; j++)
            {
                int length = BitConverter.ToInt32(xheader, i);
                i += 4;
                byte[] elt = xheader.Skip(i).Take(length).ToArray();
                i += length;
                for (int k = 0; k < sender.machines.Count(); k++)
                {
                    try
                    {
                        Machine m = sender.machines.ElementAt(k);
                        byte[] sfkey = ECDH.ComputeSecret(m.myPrivateKey, m.contactPublicKey);
                        // The first combination that deciphers without throwing is returned. A
                        // throw moves on to the next machine, and null means nothing matched.
                        byte[] rs = DecipherRS(elt, sfkey, email);
                        return rs;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            return null;
        }

        // secret = ECDH key between private and contact publickey
        private byte[] DecipherRS(byte[] data, byte[] secret, string email)
        {
            byte[] tmp = data;
            tmp = AES256.FromSource(secret).Decipher(tmp);
            tmp = AES256.FromSource(ToByte(email)).Decipher(tmp);
            // Removes the 16 leading salt chars and keeps the 64-char rs, dropping the trailing
            // salt.
            tmp = tmp.Skip(SALT_DEF_LEN).Take(RS_LEN).ToArray();
            return tmp;
        }

        // cipher filename, prefixed with its length
        private async Task CipherName(Stream ofile, string name, string rs)
        {
            AES256 a = AES256.FromRS(ToByte(rs));
            byte[] data = a.Cipher(ToByte(name));
            // The 4-byte length uses BitConverter's platform byte order, the same order DecipherRS
            // reads counts with.
            await ofile.WriteAsync(ToByte(data.Length), 0, 4);
            await ofile.WriteAsync(data, 0, data.Length);
        }

        private string DecipherName(byte[] data, byte[] rs)
        {
            // rs here is the byte form returned by DecipherRS, which equals ToByte(rs) on the
            // ciphering side.
            AES256 a = AES256.FromRS(rs);
            byte[] tmp = a.Decipher(data);
            return ToString(tmp);
        }

        private async Task CipherContent(Stream ifile, Stream ofile, string rs)
        {
            AES256 aes256 = AES256.FromRS(ToByte(rs));
            await aes256.Cipher(ifile, ofile);
        }

        private async Task DecipherContent(Stream ifile, Stream ofile, byte[] rs)
        {
            AES256 aes256 = AES256.FromRS(rs);
            await aes256.Decipher(ifile, ofile);
        }

        private byte[] ToByte(string str)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(str);
        }

        private byte[] ToByte(int d)
        {
            // Always yields 4 bytes for an int, the width the length fields are written with.
            return BitConverter.GetBytes(d);
        }

        private string ToString(byte[] data)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(data, 0, data.Length);
        }

        private int ToInt(byte[] data)
        {
            return BitConverter.ToInt32(data, 0);
        }
    }
}

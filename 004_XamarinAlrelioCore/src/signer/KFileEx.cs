/*
 * Verifies and rewrites identifier markers embedded in a seekable stream. Verify makes two passes.
 * The first reads 16 KiB chunks, finds every "alrelio ... xeeek" marker and builds commands and
 * ids from them. The second rereads from the start, records where each id's current value sits,
 * strips id values and protected data, and feeds the rest, then a fixed salt, into each
 * non-recursive id's hash; recursive ids hash the main id's result instead. Alrelio and
 * AlrelioWithSignature must follow a Verify that returned MODIFIED, then overwrite the recorded
 * positions with computed ids and optionally a signature.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using XamarinAlrelioCore.signature;


namespace XamarinAlrelioCore.signer
{
    /// <summary>
    /// Scans a document for "alrelio ... xeeek" markers, recomputes the identifiers they declare
    /// and can write them, and a signature, back in place. Text is decoded as ISO-8859-1, so each
    /// character is one byte and string indices equal byte offsets.
    /// </summary>
    public class KFileEx
    {
        /// <summary>
        /// Size of the carry region at the front of buffer. Leftover bytes are moved to end exactly
        /// at this offset, so the next read, which always lands here, follows them without a gap.
        /// </summary>
        private const int BUFF_SIZE = 4 * 1024;
        /// <summary>
        /// Carry region plus one read: the most bytes scanned at once. convertBuffer uses the same
        /// size because each character re-encodes to one byte.
        /// </summary>
        private const int FULL_BUFF_SIZE = 5 * BUFF_SIZE;
        /// <summary>
        /// Bytes requested per read. Both scanning loops stop at the first read that returns fewer
        /// than this.
        /// </summary>
        private const int FILE_BUFF_SIZE = 4 * BUFF_SIZE;
        private const string begin = "alrelio";
        private const string end = "xeeek";
        /// <summary>
        /// Hashed into every non-recursive id after the last chunk of the second pass.
        /// </summary>
        private const string salt = "77ea93c17840be92 this cannot be predicted 591a00fe17a5f43d";

        private Portable.Text.Encoding encoding = Portable.Text.Encoding.GetEncoding("ISO-8859-1");
        private byte[] buffer;
        private byte[] convertBuffer;
        /// <summary>
        /// Start of the carried bytes. The scanned window is always buffer[startIndex, startIndex +
        /// scanLength), and BUFF_SIZE means nothing is carried.
        /// </summary>
        private int startIndex = BUFF_SIZE;
        private int scanLength;
        /// <summary>
        /// Bytes read before the current chunk; it turns window offsets into stream offsets.
        /// </summary>
        private long fileIndex;

        public string path { get; private set; }
        /// <summary>
        /// Both lists are assigned only by doVerify, so they are null until Verify has run.
        /// </summary>
        public List<KID> ids { get; private set; }
        public List<KComand> commands { get; private set; }
        public KSTATE state { get; private set; }

        public enum KSTATE { NOT_VERIFIED, UNSIGNED, MODIFIED, VALID, INVALID_SIGNATURE, NO_MAINIDX, PROTECTED };

        public KFileEx()
        {
            buffer = new byte[FULL_BUFF_SIZE];
            convertBuffer = new byte[FULL_BUFF_SIZE];
            state = KSTATE.NOT_VERIFIED;
        }

        public KFileEx(string path)
            : this()
        {
            this.path = path;

        }

        /// <summary>
        /// The stream must be seekable because the second pass seeks back to the start. Only a
        /// VALID hash result goes on to the signature check, which may turn it into PROTECTED or
        /// INVALID_SIGNATURE.
        /// </summary>
        public async Task<KSTATE> Verify(Stream ifile)
        {
            state = await doVerify(ifile);
            if (state == KSTATE.VALID)
            {
                state = doVerifySignature();
            }
            return state;
        }

        /// <summary>
        /// Any state other than MODIFIED, including NOT_VERIFIED, is returned without writing. The
        /// state becomes VALID without rereading the stream.
        /// </summary>
        public async Task<KSTATE> Alrelio(Stream ofile)
        {
            if (state != KSTATE.MODIFIED)
            {
                return state;
            }

            await doAlrelio(ofile);

            state = KSTATE.VALID;
            return state;
        }

        /// <summary>
        /// The ids are written before the main id is looked up, so a NO_MAINIDX return still leaves
        /// ofile changed. The signed message is the main id's computed value.
        /// </summary>
        public async Task<KSTATE> AlrelioWithSignature(Stream ofile, string passphrase)
        {
            if (state != KSTATE.MODIFIED)
            {
                return state;
            }

            await doAlrelio(ofile);
            var signer = new BitcoinSignature(passphrase);
            string idx = getMainIdx();
            if (idx == null)
            {
                return KSTATE.NO_MAINIDX;
            }
            string signed = signer.SignMessage(idx);
            string signature = signer.Escape(signed);
            // The signature goes into the placeholder of the signed content, so the signature
            // itself is kept out of the hash. Without a placeholder of its length nothing is
            // written, so the file carries no valid signature.
            if (!await doReplaceSignature(ofile, signature))
            {
                return KSTATE.INVALID_SIGNATURE;
            }
            state = KSTATE.PROTECTED;

            return KSTATE.PROTECTED;
        }

        /// <summary>
        /// Needs Verify first, since commands is null before it. Each command takes the first
        /// branch it fits. Scalar fields keep the last such command's value, while ref, previous
        /// and prop entries accumulate. A kx.time that fails to parse is skipped.
        /// </summary>
        public KMetadata ToMetadata()
        {
            var meta = new KMetadata();
            meta.state = state;
            meta.path = path;

            foreach (var command in commands)
            {
                if (command.IsMainSelf())
                {
                    meta.mainIdx = command.value;
                }
                else if (command.IsBtcId())
                {
                    meta.btcId = command.value;
                }
                else if (command.IsMainName())
                {
                    meta.mainName = command.value;
                }
                else if (command.Is("signer"))
                {
                    meta.signer = command.value;
                }
                else if (command.Is("ref"))
                {
                    meta.references.Add(command.value);
                }
                else if (command.Is("previous"))
                {
                    meta.previous.Add(command.value);
                }
                else if (command.IsProperty("kx.author"))
                {
                    meta.author = command.value;
                }
                else if (command.IsProperty("kx.description"))
                {
                    meta.description = command.value;
                }
                else if (command.IsProperty("kx.time"))
                {
                    try
                    {
                        meta.creationTime = DateTime.Parse(command.value);
                    }
                    catch (Exception)
                    {
                        // Do nothing
                    }
                }
                else if (command.IsProperty("kx.publickey") && command.extra.Has("bitcoin"))
                {
                    string pubkey = command.value;
                    // The key is paired with the value of the first protected bitcoin command;
                    // without one, no signature is added.
                    string signature = getSignature("bitcoin");
                    if (signature != null)
                    {
                        meta.signatures.Add(new KSignature(KSignature.Type.BITCOIN, pubkey, signature));
                    }
                }
                else if (command.Is("prop"))
                {
                    meta.properties.Add(new KProperty(command.prop, command.value));
                }
                
            }

            return meta;
        }

        /// <summary>
        /// First pass: only collects commands and ids, it computes no hash.
        /// </summary>
        private async Task<KSTATE> doVerify(Stream ifile)
        {
            ids = new List<KID>();
            commands = new List<KComand>();
            fileIndex = 0;

            int read = 0;

            do
            {
                read = await readFile(ifile);
                int end = parse();

                if (read == FILE_BUFF_SIZE)
                {
                    // Keeps the bytes after the last marker so a marker cut at the chunk edge is
                    // matched whole in the next window. Adding startIndex turns the window offset
                    // into a buffer offset.
                    moveBuffer(end + startIndex);
                }

                fileIndex += read;
            }
            while (read == FILE_BUFF_SIZE);

            // No parsed command means the stream holds no marker at all.
            if (commands.Count == 0)
            {
                return KSTATE.UNSIGNED;
            }

            return await doVerifyHash(ifile);

        }

        /// <summary>
        /// Each id's computed value is written at every stream offset found in the hashing pass,
        /// using buffer as scratch space. The self commands holding the old value are then updated
        /// in memory, so ToMetadata reports the new value.
        /// </summary>
        private async Task doAlrelio(Stream ofile)
        {
            // Write ids
            foreach (KID id in ids)
            {
                int length = encoding.GetBytes(id.computed, 0, id.computed.Length, buffer, 0);

                foreach (long position in id.positions)
                {
                    ofile.Seek(position, SeekOrigin.Begin);
                    await ofile.WriteAsync(buffer, 0, length);
                }

                foreach (var command in commands)
                {
                    if (command.Is("self") && command.value.Equals(id.actual))
                    {
                        command.data = command.data.Replace(id.actual, id.computed);
                        command.value = id.computed;
                    }
                }

            }
        }

        /// <summary>
        /// Second pass. It restarts the window so that positions and hashes cover the stream from
        /// offset 0.
        /// </summary>
        private async Task<KSTATE> doVerifyHash(Stream ifile)
        {
            ifile.Seek(0, SeekOrigin.Begin);
            startIndex = BUFF_SIZE;
            fileIndex = 0;

            int read = 0;
            int end = 0;

            do
            {
                read = await readFile(ifile);
                end = computeHash();
                fileIndex += read;
            }
            while (read == FILE_BUFF_SIZE);

            // The last computeHash call leaves its tail carried but unhashed, so it is hashed
            // here.
            if (end > 0)
            {
                updateIdxHash(buffer, startIndex, end);
            }

            int length = encoding.GetBytes(salt, 0, salt.Length, convertBuffer, 0);
            updateIdxHash(convertBuffer, 0, length);

            // Non-recursive ids are finished first because recursive ids hash the main value. If
            // several ids are main, the last one's value is used.
            string main = null;
            foreach (KID id in ids)
            {
                if (!id.recursive)
                {
                    string computed = id.ComputeIdx();

                    if (id.IsMain())
                    {
                        main = computed;
                    }
                }
            }

            if (main == null)
            {
                return KSTATE.NO_MAINIDX;
            }

            int mlength = encoding.GetBytes(main, 0, main.Length, convertBuffer, 0);

            foreach (KID id in ids)
            {
                if (id.recursive)
                {
                    // Recursive ids receive only the main value's bytes, since updateIdxHash skips
                    // them.
                    id.Update(convertBuffer, 0, mlength);
                    id.ComputeIdx();
                }
            }

            foreach (KID id in ids)
            {
                // One mismatching id is enough for MODIFIED, which is the state Alrelio needs.
                if (!id.IsValid())
                {
                    return KSTATE.MODIFIED;
                }
            }

            return KSTATE.VALID;

        }

        /// <summary>
        /// Moves the bytes from start to the end of buffer so they end at BUFF_SIZE. For example,
        /// start 18000 gives dest 1616 and length 2480, so startIndex becomes 1616. When more than
        /// BUFF_SIZE bytes would remain, as when start is below 16384 or no marker was found, only
        /// the last 4096 are kept and startIndex becomes 0.
        /// </summary>
        private void moveBuffer(int start)
        {
            int dest = start - FILE_BUFF_SIZE;
            int length = FULL_BUFF_SIZE - start;

            if (length > BUFF_SIZE)
            {
                start = FULL_BUFF_SIZE - BUFF_SIZE;
                dest = 0;
                length = BUFF_SIZE;
            }

            Array.Copy(buffer, start, buffer, dest, length);
            startIndex = dest;

        }

        private async Task<int> readFile(Stream ifile)
        {
            int read = await ifile.ReadAsync(buffer, BUFF_SIZE, FILE_BUFF_SIZE);
            // Carried bytes plus new bytes, e.g. startIndex 3000 and read 16384 give 1096 +
            // 16384 = 17480; a read of 0 leaves the carried bytes only.
            scanLength = BUFF_SIZE - startIndex + read;

            return read;
        }
        

        /// <summary>
        /// The lazy group and a dot that does not match newlines make a marker end at the first "
        /// xeeek" on the same line. Returns the window offset just past the last marker, or 0 if
        /// none matched.
        /// </summary>
        private int parse()
        {
            int end = 0;

            Regex pattern = new Regex(string.Format("{0} (.*?) {1}", begin, KFileEx.end));
            String scan = encoding.GetString(buffer, startIndex, scanLength);

            Match match = pattern.Match(scan);
            while (!match.Equals(Match.Empty))
            {
                var index = match.Index;
                var matchLegth = match.Length;
                end = index + matchLegth;

                // The enumerator yields group 0, the whole marker kept as data, then group 1, the
                // inner text given to KComand.Parse.
                var it = match.Groups.GetEnumerator();
                match = match.NextMatch();
                

                if (it.MoveNext())
                {
                    string data = it.Current.ToString();
                    if (it.MoveNext())
                    {
                        // Markers whose text KComand.Parse rejects are dropped. Self commands also
                        // become ids.
                        KComand command = KComand.Parse(it.Current.ToString());
                        if (command != null)
                        {
                            command.data = data;
                            // For example, startIndex 3000, index 100 and fileIndex 16384 give
                            // 3000 + 100 - 4096 + 16384 = 15388. Carried bytes yield a negative
                            // offset within the current read, which fileIndex offsets.
                            command.position = startIndex + index - BUFF_SIZE + fileIndex;
                            commands.Add(command);
                            if (command.Is("self"))
                            {
                                KID id = command.ToID();
                                if (id != null)
                                {
                                    ids.Add(id);
                                }
                            }
                        }
                    }
                }

            }
            return end;
        }

        /// <summary>
        /// Builds the text to hash for this window, hashes all of it but a tail, and copies the
        /// tail back so that it ends at BUFF_SIZE. Returns the tail length.
        /// </summary>
        private int computeHash()
        {
            String scan = encoding.GetString(buffer, startIndex, scanLength);

            // Runs before the removals below because it searches for the id values they delete.
            int end = findReplacementPosition(scan);

            /** remove the actual idx */
            foreach (KID id in ids)
            {
                if (!string.IsNullOrEmpty(id.actual))
                {
                    // Removing the id values keeps the hash independent of what doAlrelio writes,
                    // so rewriting ids does not change the result.
                    scan = scan.Replace(id.actual, "");
                }                
            }
            
            Regex pattern;
            foreach (var command in commands)
            {
                if (command.Is("protected") && command.data != null)
                {
                    // Backslash-escapes regex metacharacters so the protected data is matched
                    // literally.
                    pattern = new Regex(new Regex("([\\.\\+\\*\\?\\\\\\^\\$\\[\\]\\{\\}\\(\\)\\|\\/])").Replace(command.data, "\\$1"));
                    scan = pattern.Replace(scan, "");
                }
                if (command.Is("signature") && command.data != null)
                {
                    // The signature marker's data is rewritten by this pattern into a new pattern,
                    // and its matches are removed from the text.
                    pattern = new Regex(new Regex("(?:alrelio signature (?!,).+?,\\s?)((?!,).+?)(?:,\\s?{(?:(?:(?!v:\\s?\\d+).)+|.*?\\s?v:1.*?)} xeeek)").Replace(command.data, "\\$1"));
                    scan = pattern.Replace(scan, "");
                }
            }

            int length = encoding.GetBytes(scan, 0, scan.Length, convertBuffer, 0);
            int offset = 0;

            // Fewer than 4096 bytes: nothing is hashed and all are carried. More than 4096 bytes
            // after end: all but the last 4096 are hashed. Otherwise, exactly the bytes after end
            // are carried; for example, scanLength 17480 and end 17000 carry 480 bytes from
            // startIndex 3616 and hash length - 480.
            if (length < BUFF_SIZE)
            {
                startIndex = BUFF_SIZE - length;
            }
            else if (scanLength - end > BUFF_SIZE)
            {
                offset = length - BUFF_SIZE;
                startIndex = 0;
                length = BUFF_SIZE;
            }
            else
            {
                offset = length - (scanLength - end);
                startIndex = BUFF_SIZE - (scanLength - end);
                length = scanLength - end;
            }

            if (offset > 0)
            {
                updateIdxHash(convertBuffer, 0, offset);
            }

            Array.Copy(convertBuffer, offset, buffer, startIndex, length);

            return length;
        }

        /// <summary>
        /// Adds to each id's positions the stream offsets of its current value. Returns the end of
        /// the latest id or protected match in window coordinates, or 0. A match changes the result
        /// only if it starts beyond the current value.
        /// </summary>
        private int findReplacementPosition(String content)
        {            
            int position = 0;
            foreach (KID id in ids)
            {

                Regex pattern = new Regex(Regex.Escape(id.actual));
                Match match = pattern.Match(content);
                while (!match.Equals(Match.Empty))
                {
                    // The same file-offset conversion as in parse. These are the positions
                    // doAlrelio overwrites.
                    long fullPosition = startIndex + match.Index - BUFF_SIZE + fileIndex;
                    id.positions.Add(fullPosition);

                    if (match.Index > position)
                    {
                        position = match.Index + match.Length;
                    }


                    match = match.NextMatch();
                }
            }

            foreach (KComand command in commands)
            {
                if (command.Is("protected") && command.data != null)
                {

                    Regex pattern = new Regex(new Regex("([\\.\\+\\*\\?\\\\\\^\\$\\[\\]\\{\\}\\(\\)\\|\\/])").Replace(command.data, "\\$1"));

                    Match match = pattern.Match(content);
                    while (!match.Equals(Match.Empty))
                    {
                        if (match.Index > position)
                        {
                            position = match.Index + match.Length;
                        }


                        match = match.NextMatch();
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Recursive ids are skipped; they are fed the main value in doVerifyHash.
        /// </summary>
        private void updateIdxHash(byte[] input, int inOff, int length)
        {
            foreach (KID id in ids)
            {
                if (!id.recursive)
                {
                    id.Update(input, inOff, length);
                }
            }
        }

        /// <summary>
        /// Later commands override earlier ones, and a signature command supplies the key (its
        /// prop) and the value together. With neither present the state stays VALID; with only one
        /// it is INVALID_SIGNATURE. VerifyMessage's result over the main id must equal the key.
        /// </summary>
        private KSTATE doVerifySignature()
        {
            string pubkey = null;
            string signature = null; 

            foreach (var command in commands)
            {
                if (command.IsProperty("kx.publickey") && command.extra.Has("bitcoin"))
                {
                    pubkey = command.value;
                }
                if (command.Is("protected") && command.extra.Has("bitcoin"))
                {
                    signature = command.value;
                }
                if (command.Is("signature") && command.extra.Has("bitcoin"))
                {
                    pubkey = command.prop;
                    signature = command.value;
                }
            }

            if (pubkey == null && signature == null)
            {
                return KSTATE.VALID;
            }
            if (pubkey == null || signature == null)
            {
                return KSTATE.INVALID_SIGNATURE;
            }

            BitcoinSignature sign = new BitcoinSignature();

            string idx = getMainIdx();            
            string unescaped = sign.Unescape(signature);
            if (!sign.VerifyMessage(unescaped, idx).Equals(pubkey))
            {
                return KSTATE.INVALID_SIGNATURE;
            }

            return KSTATE.PROTECTED;
        }

        /// <summary>
        /// data is the whole marker and position is where it starts, so position + IndexOf(value)
        /// is the placeholder's stream offset. The equal-length check leaves the surrounding bytes
        /// in place, and every matching command is written.
        /// </summary>
        private async Task<bool> doReplaceSignature(Stream ofile, string signature)
        {
            bool replaced = false;
            foreach (var command in commands)
            {
                if (command.Is("protected") && command.extra.Has("bitcoin") && command.value.Length == signature.Length)
                {
                    int dataStart = command.data.IndexOf(command.value);

                    int length = encoding.GetBytes(signature, 0, signature.Length, buffer, 0);
                    ofile.Seek(command.position + dataStart, SeekOrigin.Begin);
                    await ofile.WriteAsync(buffer, 0, length);

                    command.data = command.data.Replace(command.value, signature);
                    command.value = signature;
                    replaced = true;
                }
            }
            return replaced;
        }

        /// <summary>
        /// Returns the first main id's computed value, or null if there is no main id.
        /// </summary>
        private string getMainIdx()
        {
            foreach (KID id in ids)
            {
                if (id.IsMain()) 
                {
                    return id.computed;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value of the first protected command tagged with type, or null.
        /// </summary>
        private string getSignature(string type)
        {
            foreach (var comand in commands)
            {
                if (comand.Is("protected") && comand.extra.Has(type))
                {
                    return comand.value;
                }
            }
            return null;
        }

    }
}

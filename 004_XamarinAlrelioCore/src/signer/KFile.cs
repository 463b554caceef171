/*
 * Reads a whole text stream as ISO-8859-1, finds commands written between "alrelio" and "xeeek"
 * markers, keeps them as metadata and turns main-self and "self" commands into IDs. An ID is
 * checked by hashing the content, with all ID strings and protected commands cut out, plus a fixed
 * salt; a recursive ID instead hashes the main ID. Verify runs Parse, compares each recomputed ID
 * with the stored one, then checks bitcoin signatures against the main ID. Sign needs the ids from
 * an earlier Verify, writes the content with stored IDs replaced by computed ones, and keeps the
 * output stream for ReplaceProtected.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XamarinAlrelioCore.signature;

namespace XamarinAlrelioCore.signer {
	public class KFile {
		public string path { get; set; }
		public StreamReader ifile { get; set; }
		public Stream ofile { get ; set ; }
		/// <summary>
		/// Parse builds its pattern from these two words, so the text "alrelio X xeeek" yields the
		/// command text X.
		/// </summary>
		private String begin = "alrelio";
		private String end = "xeeek";
		/// <summary>
		/// Appended to the cleaned content before hashing each non-recursive ID; changing it
		/// changes every computed ID, so already signed files would then verify as MODIFIED.
		/// </summary>
		private String salt = "77ea93c17840be92 this cannot be predicted 591a00fe17a5f43d";
		/// <summary>
		/// ISO-8859-1 maps each byte to exactly one char and back, so content written by
		/// WriteContent keeps every byte that was not replaced.
		/// </summary>
		private System.Text.Encoding encoding = Portable.Text.Encoding.GetEncoding("ISO-8859-1");
		/// <summary>
		/// Whole input text, loaded once by LoadContent; Sign replaces it with the signed text so
		/// that its own Verify call reparses the result.
		/// </summary>
		private string content;
		/// <summary>
		/// Parse sets this to the stored value of the main-self command; ComputeHash() then
		/// overwrites it with the newly computed main ID, and recursive IDs and bitcoin checks hash
		/// or verify against it.
		/// </summary>
		public string mainIdx { get; private set ; }
		public string mainName {get;private set;}

		public enum KSTATE {UNSIGNED, MODIFIED, VALID, INVALID_SIGNATURE, UNSUPPORTED_SIGNATURE, PROTECTED }

		public List<KID> ids { get; private set ; }
		public List<KComand> metadata { get; private set; }
		public KSTATE state { get; set; }

		public KFile (StreamReader ifile){
			this.ifile = ifile;
		}

		public KFile (StreamReader ifile, string path){
			this.path = path;
			this.ifile = ifile;
		}

		/// <summary>
		/// Returns the first SHA224/B58 ID's computed value, which stays null until that ID has
		/// been hashed; returns null when there is no such ID.
		/// </summary>
		public string GetBtcId() {
			foreach(KID id in ids) {
				if((id.alg == KID.Algorithm.SHA224) && (id.enc == KID.Encoding.B58)) {
					return id.computed;
				}
			}
			return null;
		}

		/// <summary>
		/// Reparses on each call but reuses the cached content; a file with no ID markers is
		/// UNSIGNED before any hashing.
		/// </summary>
		public KSTATE Verify(){
			Parse ();
			if (ids.Count == 0) {
				return KSTATE.UNSIGNED;
			}
			// Stops at the first ID that is not VALID, so state holds that ID's result and
			// signatures are then never checked.
			foreach (KID id in ids) {
				state = Verify(id);
				if(state != KSTATE.VALID){
					break;
				}
			}
			if (state == KSTATE.VALID) {
				state = DoVerifySignatures ();
			}
			return state;
		}

		/// <summary>
		/// Returns VALID when there are no signatures, PROTECTED when every signature is bitcoin
		/// and passes, INVALID_SIGNATURE on the first bitcoin failure, and UNSUPPORTED_SIGNATURE on
		/// the first other type.
		/// </summary>
		private KSTATE DoVerifySignatures(){
			if (metadata == null) {
				return KSTATE.UNSIGNED;
			}
			if (GetSignatures () == null || GetSignatures ().Count == 0) {
				return KSTATE.VALID;
			}
			foreach (KSignature signature in GetSignatures()) {
				KSignature.Type type = signature.type;
				if (type == KSignature.Type.BITCOIN) {
					BitcoinSignature sigCheck = new BitcoinSignature();
					if(mainIdx == null) {
						return KSTATE.INVALID_SIGNATURE;
					}
					// The value VerifyMessage gets from the signature and the main ID must equal
					// the stored public key for the signature to pass.
					if (sigCheck.VerifyMessage(signature.signature, mainIdx).Equals(signature.publicKey)) {
						continue;
					}
					return KSTATE.INVALID_SIGNATURE;
				}else {
					return KSTATE.UNSUPPORTED_SIGNATURE;
				}
			}
			return KSTATE.PROTECTED;
		}
		private KSTATE Verify(KID id){
			if (!ComputeHash (id)) {
				return KSTATE.UNSIGNED;
			} else if (id.IsValid ()) {
				return KSTATE.VALID;
			} else {
				return KSTATE.MODIFIED;
			}
		}
		/// <summary>
		/// Before this, Verify must have run so that ids holds the markers to fill in.
		/// </summary>
		public void Sign(Stream ofile){
			this.ofile = ofile;
			if (!ComputeHash ()) {
				throw new AlrelioSignerException ("Cannot compute hash");
			}
			// With no IDs the loop never clears this flag, so an unsigned file also ends up in the
			// "Sign a valid file" exception.
			bool signed = true;
			foreach (KID id in ids) {
				if (!id.IsValid ()) {
					signed = false;
					break;
				}
			}
			if (signed) {
				throw new AlrelioSignerException ("Sign a valid file");
			}
			string modified = content;
			// Clean removes ID strings before hashing, so putting computed values in place of the
			// stored ones does not change the hash those values came from.
			foreach (KID id in ids) {
				modified = modified.Replace (id.actual, id.computed);
			}
			content = modified;
			// Reparses the new content, so the file is written only if its IDs now check out as
			// VALID or PROTECTED.
			state = Verify ();
			if (state != KSTATE.VALID && state != KSTATE.PROTECTED) {
				throw new AlrelioSignerException ("Fail to compute IDX");
			}
			WriteContent (this.ofile, modified);
		}

		public void Sign(Stream ofile, string path){
			this.path = path;
			Sign (ofile);
		}
		/// <summary>
		/// Needs metadata from Parse. Each kx.publickey prop that carries "bitcoin" is paired with
		/// the first protected command that carries "bitcoin", and it is skipped when there is
		/// none; any other public key becomes an UNSUPPORTED entry.
		/// </summary>
		public List<KSignature> GetSignatures() {
			List<KSignature> signatures = new List<KSignature> ();
			foreach (KComand md in metadata) {
				if (md.directive.Equals ("prop") && md.prop.Equals ("kx.publickey")) {
					String pk = md.value;
					if (md.extra.Has ("bitcoin")) {
						KSignature.Type t = KSignature.Type.BITCOIN;
						String s = GetSignature ("bitcoin");
						if (s != null) {
							KSignature sig = new KSignature (t, pk, s);
							signatures.Add (sig);
						}
					} else {
						KSignature sig = new KSignature (KSignature.Type.UNSUPPORTED, "", "");
						signatures.Add (sig);
					}
				}
			}
			return signatures;
		}

		private String GetSignature(String type) {
			foreach (KComand md in metadata) {
				if (md.directive.Equals ("protected")) {
					if (md.extra.Has (type)) {
						return md.value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the whole output stream from the start, replaces the pattern, rewinds and writes
		/// over it, so ofile must be the seekable, readable stream given to Sign.
		/// </summary>
		public void ReplaceProtected(string pattern, string replacement){
			ofile.Seek (0, SeekOrigin.Begin);
			string modified = new StreamReader(ofile, encoding).ReadToEnd ().Replace(pattern, replacement);
			ofile.Seek (0, SeekOrigin.Begin);
			WriteContent (ofile, modified);
		}

		/// <summary>
		/// Rebuilds ids and metadata from scratch on each call. Group 0 of a match is the whole
		/// marker and group 1 the command text, so each command's data holds its full marker.
		/// </summary>
		private void Parse(){
			Regex alrelio = new Regex(string.Format("{0} (.*?) {1}", begin, end));
			LoadContent ();
			ids = new List<KID> ();
			metadata = new List<KComand> ();
			Match m = alrelio.Match (content);
			// m moves to the next match before any continue, so a skipped match cannot repeat
			// forever.
			while (!m.Equals (Match.Empty)) {
				System.Collections.IEnumerator matches = m.Groups.GetEnumerator ();
				m = m.NextMatch ();
				String data = null;
				if (!matches.MoveNext ()) {
					continue;
				} else {
					data = matches.Current.ToString ();
				}
				if (!matches.MoveNext ()) {
					continue;
				}
				KComand c = KComand.Parse(matches.Current.ToString());
				if (c != null) {
					c.data = data;
					metadata.Add (c);
					// The main-self command both sets mainIdx and becomes an ID, which is what
					// recursive IDs and signature checks hash against.
					if (c.IsMainSelf ()) {
						mainIdx = c.value;
						KID id = c.ToID ();
						if (id != null) {
							ids.Add (id);	
						}
					} else if (c.IsMainName ()) {
						mainName = c.value;
					} else if (c.Is ("self")) {
						KID id = c.ToID ();
						if (id != null) {
							ids.Add (id);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the base stream's full length in a single call and only when content is still
		/// null, so later calls keep the in-memory text.
		/// </summary>
		private void LoadContent(){
			if (content == null) {
				long len = ifile.BaseStream.Length;
				byte[] data = new byte[len];
				ifile.BaseStream.Read (data, 0, (int)len);
				content = encoding.GetString (data, 0, (int)len);
			}
		}

		private void WriteContent(Stream output, string content){
			byte[] data = encoding.GetBytes (content);
			output.Write (data, 0, data.Length);
		}

		/// <summary>
		/// Runs two passes because recursive IDs hash mainIdx, which the first pass sets from the
		/// computed main ID; it returns false at the first ID that cannot be hashed.
		/// </summary>
		private bool ComputeHash(){
			foreach (KID id in ids) {
				if (!id.recursive) {
					if (!ComputeHash (id)) {
						return false;
					}
					if (id.IsMain ()) {
						mainIdx = id.computed;
					}
				}
			}
			foreach (KID id in ids) {
				if (id.recursive) {
					if (!ComputeHash (id)) {
						return false;
					}
				}
			}
			return true;
		}

		private bool ComputeHash(KID id){
			string src = null;
			// A non-recursive ID covers the cleaned content plus the salt, and a recursive one
			// covers only the main ID string.
			if (!id.recursive) {
				src = Clean () + salt;
			} else {
				src = mainIdx;
			}
			byte[] input = encoding.GetBytes (src);
			byte[] hash = null;
			if (id.alg == KID.Algorithm.MD5) {
				hash = KHash.Md5 (input);
			} else if (id.alg == KID.Algorithm.SHA224) {
				hash = KHash.Sha224(input);
			} else if (id.alg == KID.Algorithm.SHA256) {
				hash = KHash.Sha256(input);
			}
			if (hash == null) {
				return false;
			}
			string computed = null;
			if (id.enc == KID.Encoding.B64) {
				computed = Convert.ToBase64String(hash);
			} else if (id.enc == KID.Encoding.B58) {
				Array.Reverse(hash);
				byte[] zero = new byte[1]; //Base58 require a right 00 padded
				hash = hash.Concat(zero).ToArray();
				computed = XamarinAlrelioCore.encoding.Base58Encoding.encode(hash, 39);
			} else if (id.enc == KID.Encoding.BB) {
				computed = XamarinAlrelioCore.encoding.BabbleBubble.Convert(hash);
			}
			// An ID whose encoding has no branch here, HEX included, gets no value, and the whole
			// computation reports failure.
			if (computed == null) {
				return false;
			}
			id.computed = computed;
			return true;
		}

		/// <summary>
		/// Throws if Parse found no commands or no main ID. It deletes every stored ID string and
		/// every protected command's full marker, so for content "a ID b" with ID "ID" the result
		/// is "a  b".
		/// </summary>
		private string Clean(){
			if (metadata == null || metadata.Count == 0) {
				throw new AlrelioSignerException ("Clean unsigned file");
			}
			if (mainIdx == null) {
				throw new AlrelioSignerException ("Clean file not have main idx");
			}
			LoadContent ();
			String buffer = content; 
			foreach (KID id in  ids) {
				buffer = buffer.Replace (id.actual, "");
			}
			foreach(KComand cmd in metadata){
				if (cmd.Is ("protected")) {
					if (cmd.data != null) {
						// Puts a backslash before regex metacharacters so the marker text is
						// removed as literal text, not read as a pattern.
						Regex escaper = new Regex ("([\\.\\+\\*\\?\\\\\\^\\$\\[\\]\\{\\}\\(\\)\\|\\/])");
						String cleaned = escaper.Replace (cmd.data, "\\$1");
						Regex r = new Regex(cleaned);
						buffer = r.Replace(buffer, "");
					}
				}
			}
			return buffer;
		}

		/// <summary>
		/// The first prop with that exact name wins; returns null if none.
		/// </summary>
		private string GetProp(string name){
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("prop") && cmd.prop.Equals (name)) {
					return cmd.value;
				}
			}
			return null;
		}
		public List<KComand> GetPhotoProofLocationProps(){
			List<KComand> cmds = new List<KComand> ();
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("prop") && cmd.prop.StartsWith ("photoproof.location")) {
					cmds.Add(cmd);
				}
			}
			return cmds;
		}
		public string GetPhotoProofLocationStatusCode(){
			return GetProp ("photoproof.location.status");
		}
		public string GetPhotoProofLocationLatitude(){
			return GetProp ("photoproof.location.latitude");
		}
		public string GetPhotoProofLocationLongitude(){
			return GetProp ("photoproof.location.longitude");
		}
		public string GetPhotoProofLocationAltitude(){
			return GetProp ("photoproof.location.altitude");
		}
		public string GetPhotoProofLocationAccuracy(){
			return GetProp ("photoproof.location.accuracy");
		}
		public string GetPhotoProofLocationAltitudeAccuracy(){
			return GetProp ("photoproof.location.altitudeaccuracy");
		}
		public string GetPhotoProofLocationHeading(){
			return GetProp ("photoproof.location.heading");
		}
		public string GetPhotoProofLocationSpeed(){
			return GetProp ("photoproof.location.speed");
		}
		public string GetPhotoProofLocationTimestamp(){
			return GetProp ("photoproof.location.timestamp");
		}
		public string GetAuthor(){
			return GetProp ("kx.author");
		}
		public string GetDescription(){
			return GetProp ("kx.description");
		}
		public List<string> GetReferences(){
			List<string> references = new List<string> ();
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("ref")) {
					references.Add (cmd.value);
				}
			}
			return references;
		}
		public List<string> GetPrevious(){
			List<string> previous = new List<string> ();
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("previous")) {
					previous.Add (cmd.value);
				}
			}
			return previous;
		}
		public string GetSigner(){
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("signer")) {
					return cmd.value;
				}
			}
			return null;
		}
		/// <summary>
		/// A missing kx.time gives DateTime.MinValue; text that DateTime.Parse cannot read makes it
		/// throw.
		/// </summary>
		public DateTime GetCreationTime(){
			string ct = GetProp ("kx.time");
			if (ct == null) {
				return default(DateTime);
			}
			return DateTime.Parse (ct);
		}
		/// <summary>
		/// Collects every prop except the four kx keys that have their own accessors.
		/// </summary>
		public List<KProperty> GetOtherProperties(){
			List<KProperty> props = new List<KProperty> ();
			foreach (KComand cmd in metadata) {
				if (cmd.directive.Equals ("prop") && 
				    !cmd.prop.Equals ("kx.author") &&
				    !cmd.prop.Equals ("kx.description") &&
				    !cmd.prop.Equals ("kx.time") &&
				    !cmd.prop.Equals ("kx.publickey")) {
					props.Add (new KProperty(cmd.prop, cmd.value));
				}
			}
			return props;
		}



	}
}

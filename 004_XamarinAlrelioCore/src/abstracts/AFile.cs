/*
 * Wraps one file behind subclass-supplied read and write streams and drives a KFileEx through
 * verification and then, for files reported as MODIFIED, stamping, optionally signed with a
 * passphrase. Every public method replaces metadata from the KFileEx and records which path it
 * describes, so metadata stays null until one of them has run. The overloads taking an output name
 * stamp in place when it equals path, and otherwise copy the source to the output before stamping
 * the copy.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto.Digests;
using XamarinAlrelioCore.utils;
using System.Security.Cryptography;
using XamarinAlrelioCore.signer;
using System.Threading.Tasks;
using Plugin.Settings.Abstractions;

namespace XamarinAlrelioCore.abstracts
{
	public abstract  class AFile
	{
		public abstract Stream OpenRead (string path);
		public abstract Stream OpenWrite (string path);

		public string path { get; private set; }
		public KMetadata metadata { get; private set; }
		public AFile(string path) {
			this.path = path;

		}

		public async Task<KFileEx.KSTATE> Verify(){
			using var ifile =  OpenRead (this.path);
			var file = new KFileEx ();

			// The stream is disposed once Verify returns, or when it throws.
			var state =  await file.Verify (ifile);
			ifile.Dispose ();

			this.metadata = file.ToMetadata ();
			metadata.path = path;

			return state;
		}

		public async Task<KFileEx.KSTATE> Alrelio() {
			// Opened for writing because this one stream is first verified and then stamped in
			// place.
			using var ifile =  OpenWrite (this.path);
			var file = new KFileEx ();

			var state =  await file.Verify (ifile);
			// Only a MODIFIED file is stamped; any other state returns early with the verified
			// metadata.
			if (state != KFileEx.KSTATE.MODIFIED) {
				ifile.Dispose ();
				this.metadata = file.ToMetadata ();
				metadata.path = path;
				return state;
			}

			state = await file.Alrelio (ifile);
			ifile.Dispose ();

			this.metadata = file.ToMetadata ();
			metadata.path = path;

			return state;
		}

		public async Task<KFileEx.KSTATE> Alrelio(string output) {
			// Plain ordinal string comparison: "docs/a.pdf" and "./docs/a.pdf" differ, so the
			// second form takes the copy path even if both name the same file.
			if (this.path.Equals (output)) {
				return await Alrelio ();
			}

			using var ifile =  OpenRead (this.path);
			var file = new KFileEx ();

			var state =  await file.Verify (ifile);
			if (state != KFileEx.KSTATE.MODIFIED) {
				ifile.Dispose ();
				this.metadata = file.ToMetadata ();
				metadata.path = path;
				return state;
			}

			using var ofile = OpenWrite (output);
			// Verify has already read the source, so it is rewound before copying; OpenRead must
			// therefore return a seekable stream.
			ifile.Seek( 0L, SeekOrigin.Begin );
			ifile.CopyTo (ofile);
			ifile.Dispose ();

			// The copy is stamped while the source stays unchanged.
			state = await file.Alrelio (ofile);
			ofile.Dispose ();

			this.metadata = file.ToMetadata ();
			// Metadata now describes the output file, unlike the in-place and early-return
			// branches, which keep path.
			metadata.path = output;

			return state;
		}

		public async Task<KFileEx.KSTATE> AlrelioWithSignature(string passphrase) {
			using var ifile =  OpenWrite (this.path);
			var file = new KFileEx ();

			var state =  await file.Verify (ifile);
			if (state != KFileEx.KSTATE.MODIFIED) {
				ifile.Dispose ();
				this.metadata = file.ToMetadata ();
				metadata.path = path;
				return state;
			}

			state = await file.AlrelioWithSignature (ifile, passphrase);
			ifile.Dispose ();

			this.metadata = file.ToMetadata ();
			metadata.path = path;

			return state;
		}

		public async Task<KFileEx.KSTATE> AlrelioWithSignature(string output, string passphrase) {
			if ( this.path.Equals( output )) {
				return await AlrelioWithSignature (passphrase);
			}
			
			using var ifile =  OpenRead (this.path);
			var file = new KFileEx ();

			var state =  await file.Verify (ifile);
			if (state != KFileEx.KSTATE.MODIFIED) {
				ifile.Dispose ();
				this.metadata = file.ToMetadata ();
				metadata.path = path;
				return state;
			}

			using var ofile = OpenWrite (output);
			ifile.Seek( 0L, SeekOrigin.Begin );
			ifile.CopyTo (ofile);
			ifile.Dispose ();

			state = await file.AlrelioWithSignature (ofile, passphrase);
			ofile.Dispose ();

			this.metadata = file.ToMetadata ();
			metadata.path = output;

			return state;
		}
	}
}

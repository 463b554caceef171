/*
 * Walks every name a subclass lists, opens each as an AFile and runs verification or stamping on
 * it, appending each file's metadata to the shared result list. Count, Verify, Alrelio and
 * AlrelioWithSignature each enumerate GetAllFiles afresh, and GetTimestampRequest only reads
 * result, so it returns an empty list until one of the passes has run.
 */
using System;
using System.Threading.Tasks;
using XamarinAlrelioCore.signer;
using XamarinAlrelioCore.representations;
using System.Collections.Generic;

namespace XamarinAlrelioCore.abstracts
{
	public abstract class ADirectory
	{
		public string path { get; private set; }
		/// <summary>
		/// Never cleared, so running two passes on one instance lists every file twice, and
		/// GetTimestampRequest then returns duplicate requests.
		/// </summary>
		public List<KMetadata> result { get; private set; }

		public ADirectory (string path)
		{
			this.path = path;
			result = new List<KMetadata> ();
		}
		public abstract System.Collections.Generic.IEnumerable<string> GetAllFiles ();
		public abstract AFile OpenFile (string file);

		public long Count() {
			var count = 0L;

			foreach (var _ in this.GetAllFiles() ) {
				count++;
			}

			return count;
		}

		public async Task Verify() {
			var allFile = GetAllFiles();

			foreach ( var f in allFile) {
				var file = OpenFile (f);
				await file.Verify ();
				result.Add (file.metadata);
			}
		}

		public async Task Alrelio( ) {
			var allFile = GetAllFiles();

			foreach ( var f in allFile) {
				var file = OpenFile (f);
				// ComputeOutput hands back the name unchanged, so the output name always equals
				// the name given to OpenFile.
				var output = ComputeOutput (f);
				await file.Alrelio(output);
				result.Add (file.metadata);
			}
		}

		public async Task AlrelioWithSignature(string passphrase) {
			var allFile = GetAllFiles();

			foreach ( var f in allFile) {
				var file = OpenFile (f);
				var output = ComputeOutput (f);
				await file.AlrelioWithSignature(output, passphrase);
				result.Add (file.metadata);
			}
		}

		public List<TimestampRequest> GetTimestampRequest() {
			var list = new List<TimestampRequest> ();

			foreach (var r in result) {
				if ( r.state == KFileEx.KSTATE.VALID ) {
					list.Add( r.GetTimestampRequest() );
				}
			}

			return list;
		}

		public string ComputeOutput(string file) {
			return file;
		}
	}
}

/*
 * A plain holder that pairs a file's path and name with a stream.
 */
using System.IO;


namespace PhotoProofLibrary
{
	public class UploadingFile
	{
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public Stream FileStream { get; set; }
	}

}

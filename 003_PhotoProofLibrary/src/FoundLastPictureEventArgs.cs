/*
 * Event data that carries a single file path in a public field.
 */
using System;


namespace PhotoProofLibrary
{
	public class FoundLastPictureEventArgs : EventArgs
	{
		public string FilePath;

	}
}

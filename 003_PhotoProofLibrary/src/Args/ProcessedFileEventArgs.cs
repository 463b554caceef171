/*
 * Event data carrying the ProcessingFile that a processing step produced.
 */
using System;

namespace PhotoProofLibrary.Args
{
    public class ProcessedFileEventArgs : EventArgs
    {
        public ProcessingFile File { get; set; }
    }
}

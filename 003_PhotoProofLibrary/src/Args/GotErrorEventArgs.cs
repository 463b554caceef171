/*
 * Event data that wraps an exception reported by an error event.
 */
using System;

namespace PhotoProofLibrary.Args
{
    public class GotErrorEventArgs
    {
        public Exception exception;
    }

}

/*
 * Event data carrying a single integer count after it changes.
 */
using System;

namespace PhotoProofLibrary.Args
{
    public class CountChangedEventArgs : EventArgs
    {
        public int Count { get; set; }
    }
}

/*
 * Event data from a refresh: the logged user, remaining cloud space and remaining credits.
 */
using System;
using XamarinAlrelioCore.representations;

namespace PhotoProofLibrary.Args
{
    public class RefreshedEventArgs : EventArgs
    {
        public LoggedUser loggeduser;
        public long orangeCloudSpaceLeft;
        public RemainingCredits remainingCredits;
    }
}

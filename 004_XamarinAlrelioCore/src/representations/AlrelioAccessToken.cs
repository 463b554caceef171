/*
 * Holds a single token string, kept on LoggedUser beside the Orange token.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class AlrelioAccessToken
    {
        public String token { get; set; }
    }
}

/*
 * Holds a signed-in account's type, name, email, profile and license indexes, a kept-login flag,
 * and separate Alrelio and Orange token objects.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class LoggedUser
    {
        public enum UserType
        {
            Alrelio,
            Orange
        }
 
        public UserType Type   { get; set; }
        public bool KeptLogin  { get; set; }
        public String Name     { get; set; }
        public String Email    { get; set; }
        public String ProfileIdx  { get; set; }
        public String LicenseIdx { get; set; }

        public AlrelioAccessToken AlrelioToken  { get; set; }
        public OrangeAccessToken OrangeToken { get; set; }
    }
}

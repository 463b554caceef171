using System;

namespace XamarinAlrelioCore.utils
{
    public static class Utils
    {
        /// <summary>
        /// The UTF-8 bytes of a string (hashed into the local database key).
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }
    }
}

/*
 * Formats decimal degrees as EXIF degree/minute/second rationals and picks the matching hemisphere
 * letters; SpecificProcessing writes these values into a photo's GPS tags.
 */
using System;
using System.Globalization;
using Android.Util;
using Android.Locations;

namespace PhotoProof.Android.Source
{
    class GPS
    {
        static string pattern = "{0}/1,{1}/1,{2}/1000";

        /// <summary>
        /// Splits Android's seconds format on colons and normalizes a comma decimal separator
        /// before parsing the seconds. The resulting string array fills the three format slots.
        /// </summary>
        public static string getGeoCoordinates(double coordinate)
        {
            if (coordinate == 0)
            {
                return "0/1,0/1,0/1000";
            }

            var splits = Location.Convert(Math.Abs(coordinate), Format.Seconds).Split(':');
            splits[2] = ((int)(double.Parse(splits[2].Replace(',', '.'), CultureInfo.InvariantCulture) * 1000)).ToString();

            return String.Format(pattern, splits);
        }

        /// <summary>
        /// Zero counts as north.
        /// </summary>
        public static string latitudeRef(double latitude)
        {
            if (latitude < 0.0f) return "S";
            else return "N";
        }

        public static string longitudeRef(double longitude)
        {
            if (longitude < 0.0f) return "W";
            else return "E";
        }

        /// <summary>
        /// Produces the same output by arithmetic, with the sign dropped. For 43.296482, degree is
        /// 43; the remainder is 17.78892 minutes, so minute is 17; that leaves 47.3352 seconds, so
        /// second is 47335. The result is 43/1,17/1,47335/1000.
        /// </summary>
        public static string convert(double latitude)
        {
            latitude = Java.Lang.Math.Abs(latitude);
            int degree = (int)latitude;
            latitude *= 60;
            latitude -= (degree * 60.0d);
            int minute = (int)latitude;
            latitude *= 60;
            latitude -= (minute * 60.0d);
            int second = (int)(latitude * 1000.0d);

            return String.Format(pattern, degree, minute, second);
        }
    }
}

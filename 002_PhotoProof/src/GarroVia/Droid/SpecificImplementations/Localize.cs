using System;
using System.Globalization;
using System.Threading;

using Android.Graphics;

using Java.Util;

namespace GarroVia.Droid.SpecificImplementations
{
    /// <summary>
    /// Android implementation of ILocalize.
    /// </summary>
    public class Localize : GarroVia.Localization.ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Applies to the calling thread only; other threads keep their cultures.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Turns the Java locale into a .NET name, for example "fr_BE" to "fr-BE", and remaps the
        /// few codes .NET names differently. If that culture is unknown it tries the language code
        /// alone, then "en". Example: "en_ES" becomes "en-ES", which is not found, so "en" is used.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLanguage = "en";
            var androidLocale = Java.Util.Locale.Default;
            androidLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            System.Globalization.CultureInfo ci = null;
            try
            {
                ci = new System.Globalization.CultureInfo(androidLanguage);
            }
            catch (CultureNotFoundException)
            {
                // Android locale not valid .NET culture (eg. "en-ES" : English in Spain)
                // fallback to first characters, in this case "en"
                try
                {
                    var fallback = ToDotnetFallbackLanguage(new GarroVia.Localization.PlatformCulture(androidLanguage));
                    ci = new System.Globalization.CultureInfo(fallback);
                }
                catch (CultureNotFoundException)
                {
                    // Android language not valid .NET culture, falling back to English
                    ci = new System.Globalization.CultureInfo("en");
                }
            }
            return ci;
        }

        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            // Exact matches only; any other code passes through unchanged.
            if (androidLanguage == "ms-BN" ||
                androidLanguage == "ms-MY" ||
                androidLanguage == "ms-SG")
            {
                netLanguage = "ms"; // closest supported
            }
            else if (androidLanguage == "in-ID") // Indonesian (Indonesia)
                netLanguage = "id-ID"; // correct code for .NET
            else if (androidLanguage == "gsw-CH") // Schwiitzertüütsch (Switzerland)
                netLanguage = "de-CH"; // closest supported
                                       // add more application-specific cases here (if required)
                                       // ONLY use cultures that have been tested and known to work
            return netLanguage;
        }

        private string ToDotnetFallbackLanguage(GarroVia.Localization.PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

            // Only "gsw" is remapped; every other language uses its code as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
                    // add more application-specific cases here (if required)
                    // ONLY use cultures that have been tested and known to work
            }
            return netLanguage;
        }
    }
}

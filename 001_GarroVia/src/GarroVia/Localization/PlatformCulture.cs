using System;

namespace GarroVia.Localization
{
    /// <summary>
    /// A platform locale name split for .NET: "en-ES" (or "en_ES") gives the language code "en".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            }

            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}

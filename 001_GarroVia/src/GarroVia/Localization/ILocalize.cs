/*
 * Declares a contract for reading the current culture and for setting the locale.
 */
using System.Globalization;

namespace GarroVia.Localization
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}

/*
 * Xamarin.Forms text entry that asks for a height of 50 units.
 */
using Xamarin.Forms;

namespace GarroVia.Customs
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
            // Only a request; the parent layout can still assign another height.
            HeightRequest = 50;                                             
        }
    }
}

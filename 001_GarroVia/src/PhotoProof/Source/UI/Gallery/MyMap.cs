/*
 * Declares a map control that takes all its behavior from Xamarin.Forms.Maps.Map unchanged.
 */
using Xamarin.Forms;
namespace PhotoProof.Source.UI.Gallery
{
    public class MyMap : Xamarin.Forms.Maps.Map
    {
        public MyMap()
        {
        }
    }
}

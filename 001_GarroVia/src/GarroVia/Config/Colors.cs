/*
 * Holds the app's fixed palette as static readonly Xamarin.Forms colors, grouped into background,
 * text and border shades, so views can refer to a shade by name instead of repeating RGB values.
 * Each field is built once, when the class is first used, and cannot be reassigned.
 */
using Xamarin.Forms;

namespace GarroVia.Config
{
    public static class Colors
    {
        public static readonly Color BackgroundWhite = Color.FromRgb(255,255,255);
        public static readonly Color BackgroundBlack = Color.FromRgb(0,0,0);
        public static readonly Color BackgroundBordeaux = Color.FromRgb(159,4,62);
        public static readonly Color BackgroundDarkBordeaux = Color.FromRgb(117,13,52);
        public static readonly Color BackgroundPink = Color.FromRgb(226,183,188);
        public static readonly Color BackgroundGray = Color.FromRgb(218,218,218);
        public static readonly Color BackgroundDarkGray = Color.FromRgb(74, 74, 74);
        /// <summary>
        /// An alpha of 120 out of 255 gives black at about 47% opacity, so what lies behind stays
        /// partly visible; every other field here is fully opaque.
        /// </summary>
        public static readonly Color BackgroundDarkOpaque = Color.FromRgba(0,0,0, 120);
        public static readonly Color BackgroundMauve = Color.FromRgb(175,99,169);
        public static readonly Color BackgroundBlue = Color.FromRgb(93, 116, 255);
        public static readonly Color BackgroundLightGray = Color.FromRgb(234,235,245);
        public static readonly Color BackgroundDifferentGray = Color.FromRgb(173, 173, 173);
        public static readonly Color BackgroundYellow = Color.FromRgb(194,176,53);


        public static readonly Color TextYellow = Color.FromRgb(212,174,23);
        /// <summary>
        /// This has the same RGB as BackgroundDarkBordeaux, and TextBordeaux matches
        /// BackgroundBordeaux; changing one of a pair does not change the other.
        /// </summary>
        public static readonly Color TextDarkBordeaux = Color.FromRgb(117,13,52);
        public static readonly Color TextBordeaux = Color.FromRgb(159,4,62);
        public static readonly Color TextWhite = Color.FromRgb(255,255,255);
        public static readonly Color TextDarkBlue = Color.FromRgb(26,65,88);
        public static readonly Color TextGrey = Color.FromRgb(200,200,200);

        public static readonly Color BorderPink = Color.FromRgb(189,38,94);
        public static readonly Color BorderLightBlue = Color.FromRgb(198,205,255);

    }

}

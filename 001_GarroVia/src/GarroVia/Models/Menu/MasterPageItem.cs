/*
 * Describes one menu entry: an id from a fixed set, a title, a target URL, and an icon that is
 * chosen from the id each time ImgSrc is read.
 */
using Xamarin.Forms;

namespace GarroVia.Models.Menu
{
    public class MasterPageItem
    {
        public MENU_ITEM_ID ID { set; get; }
        public string Title {set;get;}
        public enum MENU_ITEM_ID
        {
            MONUMAWEBSITE,
            HELP,
            HOMEPAGE,
            TERMS,
            PRIVACY,
            MONCOMPTE,
            LOGOUT
        }
        public string TargetUrl { set; get; }

        public ImageSource ImgSrc {

            get {
                // HOMEPAGE and the default share ralrimex_red.png, and TERMS and PRIVACY share
                // point_red.png; MONUMAWEBSITE and LOGOUT fall through to the default. Each read
                // builds a new ImageSource.
                switch (this.ID)
                {
                    case (MENU_ITEM_ID.HELP): return ImageSource.FromFile("help_red.png");
                    case (MENU_ITEM_ID.MONCOMPTE): return ImageSource.FromFile("account_red.png");
                    case (MENU_ITEM_ID.HOMEPAGE): return ImageSource.FromFile("ralrimex_red.png");
                    case (MENU_ITEM_ID.TERMS): return ImageSource.FromFile("point_red.png");
                    case (MENU_ITEM_ID.PRIVACY): return ImageSource.FromFile("point_red.png");
                    default: return ImageSource.FromFile("ralrimex_red.png");

                }
            }
        }

    }
}

/*
 * A cached image control set to fill its bounds, fade in even from cache, downsample to view size
 * and retry failed loads three times, plus the Photo it stands for.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

using GarroVia.Models;

namespace GarroVia.Pages.Objets
{
    public class ImagePhoto : CachedImage
    {
        private Photo _CurrentPhoto;
        /// <summary>
        /// Plain storage: setting it does not change the image Source.
        /// </summary>
        public Photo CurrentPhoto { get { return _CurrentPhoto; } set { _CurrentPhoto = value; } }

        public ImagePhoto()
        {
            this.Aspect = Aspect.Fill;
            this.LoadingDelay = 0;
            this.LoadingPriority = FFImageLoading.Work.LoadingPriority.Normal;
            this.FadeAnimationEnabled = true;
            this.FadeAnimationForCachedImages = true;
            this.BitmapOptimizations = false;
            this.DownsampleToViewSize = true;
            this.LoadingPlaceholder = "loading_image";
            this.RetryCount = 3;

        }
    }
}

// Stand-in for the Xamarin.FFImageLoading.Forms package (not served): CachedImage shows its Source
// as a plain Image; the loading options it is given are kept.
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        Normal = 0
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public int? LoadingDelay { get; set; }
        public FFImageLoading.Work.LoadingPriority LoadingPriority { get; set; }
        public bool FadeAnimationEnabled { get; set; }
        public bool FadeAnimationForCachedImages { get; set; }
        public bool? BitmapOptimizations { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public int RetryCount { get; set; }
    }
}

// Stand-in for the Xamarin.FFImageLoading.Forms package (FFImageLoading.Forms; not served on this machine's NuGet).
// A UI library: CachedImage is an Image-like View that holds its source and loading options; nothing is drawn.
using System;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public double DownsampleWidth { get; set; }
        public double DownsampleHeight { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public int? LoadingDelay { get; set; }
        public LoadingPriority LoadingPriority { get; set; }
        public TimeSpan? CacheDuration { get; set; }
    }
}

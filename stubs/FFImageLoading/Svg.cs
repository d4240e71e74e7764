// Stand-in for the Xamarin.FFImageLoading.Svg.Forms package (FFImageLoading.Svg.Forms; not served on this machine's NuGet).
// A UI library: an SVG source wraps where the SVG comes from (file, URL, embedded resource); nothing is rendered.
using System;
using System.Reflection;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }

    public class SvgImageSource : ImageSource
    {
        public SvgImageSource(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        // Where the SVG data comes from.
        public ImageSource ImageSource { get; }

        public static SvgImageSource FromFile(string file)
        {
            return new SvgImageSource(ImageSource.FromFile(file));
        }

        public static SvgImageSource FromUri(Uri uri)
        {
            return new SvgImageSource(ImageSource.FromUri(uri));
        }

        // An embedded resource of the calling assembly.
        public static SvgImageSource FromResource(string resource)
        {
            return new SvgImageSource(ImageSource.FromResource(resource, Assembly.GetCallingAssembly()));
        }

        public override string ToString()
        {
            return ImageSource?.ToString();
        }
    }
}

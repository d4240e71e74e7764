// Stand-in for the Xam.Plugins.Forms.ImageCircle package (not served on this machine's NuGet).
// A UI library: CircleImage is an Image with a round border and fill; nothing is drawn.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }
        public Color FillColor { get; set; }
        public float BorderThickness { get; set; }
    }
}

// Two files of the app import this namespace without using anything from it.
namespace ImageCircle.Forms.Plugin.Forms
{
    internal static class NamespaceMarker
    {
    }
}

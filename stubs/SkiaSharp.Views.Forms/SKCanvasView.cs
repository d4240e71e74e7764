// Stand-in for the SkiaSharp.Views.Forms package (not served on this machine's NuGet), on the real SkiaSharp.
// A UI library: SKCanvasView paints into a real raster surface of its size when the surface is invalidated.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        // As a platform renderer does, paint again whenever the layout gives the view a new size.
        public SKCanvasView()
        {
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // There is one pixel per unit here, so both settings paint the same.
        public bool IgnorePixelScaling { get; set; }

        // Paints at the view's size (its laid-out size, else its requested size); nothing when it has none.
        public void InvalidateSurface()
        {
            int width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
            int height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            if (color.Equals(Color.Default))
                return default(SKColor);
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}

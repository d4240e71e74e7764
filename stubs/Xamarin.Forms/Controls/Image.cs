// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Image and image sources: a source says where the picture comes from (file, URL, stream,
// embedded resource); nothing is decoded or drawn.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill,
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        public static ImageSource FromStream(Func<Stream> stream)
        {
            return new StreamImageSource { Stream = stream };
        }

        /// <summary>An embedded resource of the given assembly (or of the calling one).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource FromResource(string resource, Assembly assembly = null)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            return new StreamImageSource { Resource = resource, Stream = () => assembly.GetManifestResourceStream(resource) };
        }

        public static implicit operator ImageSource(string source)
        {
            if (source == null)
                return null;
            Uri uri;
            return Uri.TryCreate(source, UriKind.Absolute, out uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        }

        public static implicit operator ImageSource(Uri uri)
        {
            return uri == null ? null : FromUri(uri);
        }
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString()
        {
            return File;
        }
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return Uri?.ToString();
        }
    }

    public class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }

        /// <summary>The embedded resource's name when the stream comes from one.</summary>
        public string Resource { get; set; }

        public override string ToString()
        {
            return Resource ?? "stream";
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect { get; set; }
    }
}

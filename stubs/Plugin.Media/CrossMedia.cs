// Stand-in for the Xam.Plugin.Media package (Plugin.Media and Plugin.Media.Abstractions; not served on this machine's NuGet).
// A device feature: the camera and the gallery hand back a file of this machine that the host names,
// through CrossMedia.ChooseFile or else the env var LANLALIA_PICK_FILE; null when none is named.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium,
        Large,
        Full,
        Custom
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum VideoQuality
    {
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
        public bool SaveToAlbum { get; set; }
        public bool? AllowCropping { get; set; }

        // Directory and Name are relative to the app's media folder.
        public void VerifyOptions()
        {
            if (Path.IsPathRooted(Directory ?? ""))
                throw new ArgumentException("options.Directory must be a relative path", "options");
            if (Path.IsPathRooted(Name ?? ""))
                throw new ArgumentException("options.Name must be a file name", "options");
        }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public VideoQuality Quality { get; set; } = VideoQuality.Medium;
    }

    public sealed class MediaFile : IDisposable
    {
        readonly string path;
        Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            this.path = path;
            this.streamGetter = streamGetter;
        }

        public string Path
        {
            get
            {
                if (streamGetter == null)
                    throw new ObjectDisposedException(null);
                return path;
            }
        }

        public Stream GetStream()
        {
            if (streamGetter == null)
                throw new ObjectDisposedException(null);
            return streamGetter();
        }

        public void Dispose()
        {
            streamGetter = null;
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickVideoAsync();
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        /// <summary>
        /// The options are ignored here: the chosen file comes back unchanged, without the resizing
        /// or recompression the real plugin applies for PhotoSize and CompressionQuality.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Choose("PickPhoto");

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            options?.VerifyOptions();
            // Apart from the path check, the options are unused here: the chosen file's own full
            // path is returned, whereas the real plugin saves the capture as a new file under the
            // app's media folder.
            return Choose("TakePhoto");
        }

        public Task<MediaFile> PickVideoAsync() => Choose("PickVideo");

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            options?.VerifyOptions();
            return Choose("TakeVideo");
        }

        static Task<MediaFile> Choose(string action)
        {
            var path = CrossMedia.ChooseFile != null
                ? CrossMedia.ChooseFile(action)
                : Environment.GetEnvironmentVariable("LANLALIA_PICK_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Task.FromResult<MediaFile>(null);
            path = System.IO.Path.GetFullPath(path);
            return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
        }
    }

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        // Set by the host: gets "PickPhoto", "TakePhoto", "PickVideo" or "TakeVideo" and returns the path
        // of a file of this machine, or null when the user cancels.
        public static Func<string, string> ChooseFile { get; set; }
    }
}

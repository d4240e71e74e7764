// Stand-in for the Xam.Plugin.SimpleAudioPlayer package (not served on this machine's NuGet).
// A device feature: nothing is played; the player only keeps what was loaded and whether it plays.
namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);
        void Play();
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        public string LoadedFile { get; private set; }
        public bool IsPlaying { get; private set; }

        public bool Load(string fileName)
        {
            LoadedFile = fileName;
            IsPlaying = false;
            return !string.IsNullOrEmpty(fileName);
        }

        public void Play()
        {
            IsPlaying = LoadedFile != null;
        }
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new SimpleAudioPlayerImplementation();
        }
    }
}

// The app imports this namespace in one file without using anything from it.
namespace Plugin.SimpleAudioPlayer.Abstractions
{
    internal static class NamespaceMarker
    {
    }
}

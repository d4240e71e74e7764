/*
 * Two video tabs: Videos (0) and Playlists (1).
 */
namespace Bravatec.Xamarin.Shell
{
    public enum VideoTab
    {
        Videos = 0,
        Playlists = 1
    }
}

/*
 * Declares one operation that opens a given URL in an embedded browser.
 */
namespace Bravatec.Xamarin.Shell
{
    public interface INativeBrowserService
    {
        void LaunchNativeEmbeddedBrowser(string url);
    }
}

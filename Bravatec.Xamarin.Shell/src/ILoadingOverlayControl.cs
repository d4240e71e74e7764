/*
 * Shows, hides and retitles a loading overlay, and reports whether it is visible; each call
 * returns a bool.
 */
namespace Bravatec.Xamarin.Shell
{
    public interface ILoadingOverlayControl
    {
        bool ShowOverlay();
        bool HideOverlay();
        bool IsOverlayVisible();
        bool ChangeOverlayText(string text);
    }
}

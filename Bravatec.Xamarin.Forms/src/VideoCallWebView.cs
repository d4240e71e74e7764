/*
 * A WebView subclass with no members of its own, so it behaves exactly as WebView.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class VideoCallWebView : WebView
    {

    }
}

/*
 * Adds nothing to WebView; only its distinct type sets it apart.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class MyWebViewAutoHeight : WebView
    {
    }
}

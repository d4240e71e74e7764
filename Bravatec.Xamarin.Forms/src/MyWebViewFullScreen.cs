/*
 * WebView with a DisableGestures flag, a LongPress event raised through OnLongPress, and a
 * WebClientReturnDefault flag that starts as true.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class MyWebViewFullScreen : WebView
    {
        public bool DisableGestures { get; set; }

        public event EventHandler LongPress;

        public void OnLongPress(object sender, EventArgs e)
        {
            if (LongPress != null) // Invoke
                LongPress(sender, e);
        }

        public bool WebClientReturnDefault { get; set; } = true;
    }
}

/*
 * WebView carrying an OpenLinksInNewTab flag, a DisableGestures flag and a LongPress event; none
 * is read in this class, so other code must act on them.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class MyWebView : WebView
    {
        private bool _openLinksInNewTab;
        public bool OpenLinksInNewTab
        {
            get
            {
                return _openLinksInNewTab;
            }
            set
            {
                _openLinksInNewTab = value;
            }
        }
        public bool DisableGestures { get; set; }

        public event EventHandler LongPress;

        /// <summary>
        /// Exposes the protected InvalidateMeasure so outside callers can force a re-measure.
        /// </summary>
        public void Invalidate()
        {
            InvalidateMeasure();
        }

        public void OnLongPress(object sender, EventArgs e)
        {
            if (LongPress != null) // Invoke
                LongPress(sender, e);
        }
    }
}

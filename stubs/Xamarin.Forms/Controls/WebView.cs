// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// WebView without a browser: a new Source "loads" on the main-thread queue (Navigating, which may
// cancel, then Navigated), and NavigateTo is how the host follows a link or a redirect in it.
using System;

namespace Xamarin.Forms
{
    public enum WebNavigationResult
    {
        Success = 1,
        Cancel = 2,
        Timeout = 3,
        Failure = 4,
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url)
        {
            return new UrlWebViewSource { Url = url };
        }

        public static implicit operator WebViewSource(Uri url)
        {
            return new UrlWebViewSource { Url = url?.AbsoluteUri };
        }

        /// <summary>The address a load of this source reports.</summary>
        internal abstract string Address { get; }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }

        internal override string Address
        {
            get { return Url; }
        }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }

        internal override string Address
        {
            get { return "about:blank"; }
        }
    }

    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : EventArgs
    {
        public WebNavigatedEventArgs(string url, WebNavigationResult result)
        {
            Url = url;
            Result = result;
        }

        public string Url { get; private set; }
        public WebNavigationResult Result { get; private set; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, o, n) => ((WebView)b).SourceChanged((WebViewSource)n));

        bool navigatingFromHost;

        public WebViewSource Source
        {
            get { return (WebViewSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        /// <summary>
        /// Goes to a URL as a tapped link or a redirect would: Navigating first (a handler may cancel),
        /// then the page is shown and Navigated follows. Returns false when cancelled.
        /// </summary>
        public bool NavigateTo(string url)
        {
            return Load(new UrlWebViewSource { Url = url }, true);
        }

        void SourceChanged(WebViewSource source)
        {
            if (source == null || navigatingFromHost)
                return;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Source == source)
                    Load(source, false);
            });
        }

        bool Load(WebViewSource source, bool setSource)
        {
            string url = source.Address;
            var navigating = new WebNavigatingEventArgs(url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return false;
            if (setSource)
            {
                navigatingFromHost = true;
                try
                {
                    Source = source;
                }
                finally
                {
                    navigatingFromHost = false;
                }
            }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(url, WebNavigationResult.Success));
            return true;
        }
    }
}

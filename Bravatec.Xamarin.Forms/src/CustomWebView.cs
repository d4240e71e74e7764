/*
 * WebView subclass adding a one-way bindable Uri string with a null default, read and written
 * through GetValue and SetValue.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create<CustomWebView, string>(p => p.Uri, null, BindingMode.OneWay);

        public string Uri {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}

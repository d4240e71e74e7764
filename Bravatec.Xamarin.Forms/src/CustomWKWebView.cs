/*
 * WebView subclass adding a one-way bindable Url string, default null, kept in the bindable
 * property store rather than a field.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class CustomWKWebView : WebView
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url",
            typeof(string), typeof(MyWebView), default(string), BindingMode.OneWay);

        public string Url {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
    }
}

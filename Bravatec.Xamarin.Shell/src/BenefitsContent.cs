/*
 * Renders one benefit tile's HTML content as a full page, styled with the app's background and
 * text colours, with an optional banner image above it, inside a web view chosen by platform.
 */
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class BenefitsContent : ContentPage
    {
        private readonly DataManager dataManager = null;

        public BenefitsContent(DataManager dm, GenericLink Banner, Generic_Configuration TileContent)
        {
            dataManager = dm;
            // The back button and navigation bar are shown on iOS and hidden on every other
            // platform.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            this.BackgroundColor = dataManager.Options.PageBackground;

            // ToHex returns #AARRGGBB, so removing the first three characters leaves the RRGGBB
            // form CSS expects; for example #FF1A2B3C becomes 1A2B3C.
            string html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #" + dataManager.Options.PageBackground.ToHex().Remove(0, 3) + "; color: #" + dataManager.Options.AlternativeTextOnDarkBackground.ToHex().Remove(0, 3) + "; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:calc(100% - 20px);text-align:left;margin-left:10px;margin-right:10px;\">";
            // The banner is widened by 20px and shifted left by 10px to cancel the wrapping div's
            // side margins, so it spans the full page width.
            if (Banner != null) { html += "<img style=\"width:calc(100% + 20px);margin-left:-10px;\" src=\"https://resources.example/media/" + Banner.Link_Id + "_" + Banner.Link_Description + "\" />"; }
            html += TileContent.Value.DecodeEncodedNonAsciiCharacters() + "</div></body></html>";
            if (TileContent != null)
            {
                // iOS gets the WKWebView-based control; every other platform gets MyWebView with
                // links set to open in a new tab.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Content = new CustomWKWebView
                    {
                        Source = new HtmlWebViewSource
                        {
                            Html = html
                        },
                    };
                }
                else
                {
                    Content = new MyWebView
                    {
                        OpenLinksInNewTab = true,
                        Source = new HtmlWebViewSource
                        {
                            Html = html
                        },
                    };
                }
            }
        }
    }
}

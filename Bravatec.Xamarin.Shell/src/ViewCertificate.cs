/*
 * Shows the certificate for an SSO session in a web view, with a Share button beneath it. The web
 * view's source address is chosen by runtime platform. A spinner covers the view until the first
 * navigation finishes. On Android, if the first navigation completes within one second of
 * construction, it is treated as a failed in-app load and the user is offered the browser instead.
 * Accepting that offer changes the Share button's text, so later clicks do nothing.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using global::Xamarin.Forms;
    using Bravatec.Xamarin.Forms;

    public class ViewCertificate : ContentPage
    {
        ActivityIndicator ai_Sub;
        bool androidFailed;

        public ViewCertificate(DataManager DataManager, string s_SsoGuid, bool TempCert)
        {
            //Preperation
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            
            this.Title = "View Certificate";

            this.BackgroundColor = DataManager.Options.PageBackground;

            // Starts running and visible. The Navigated handler stops it, and its IsRunning value
            // also tells that handler whether the first navigation has already been handled.
            ai_Sub = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // Disabled when TempCert is true, so a temporary certificate cannot be shared from
            // here.
            Button shareBtn = new Button
            {
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Share",
                CornerRadius = DataManager.Options.MainButtonBorders,
                IsEnabled = !TempCert
            };

            Frame fr_ShareBtn = new Frame { Padding = 5, BackgroundColor = Color.Transparent, HasShadow = false, Content = shareBtn };

            bool b_AndroidOpenedCorrectly = false;
            // Returning false makes the callback run only once. After one second the flag is set,
            // so any Android navigation from then on is not treated as a failed load.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                b_AndroidOpenedCorrectly = true;
                return false;
            });

            shareBtn.Clicked += (s, e) =>
            {
                // The handler compares the button text rather than a flag, so once the text
                // becomes "Share not available" every click is ignored.
                if (shareBtn.Text == "Share")
                {
                    DependencyService.Get<IShareable>().OpenShareIntent("http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid + "&Share=true");
                }
            };

            WebView wbv_WebView = new WebView { BackgroundColor = DataManager.Options.PageBackground };

            Grid g_Main = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            // Row 0 takes all remaining height for the web view, and row 1 keeps a fixed 50 units
            // for the Share button.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Main.Children.Add(fr_ShareBtn, 0, 1);
            g_Main.Children.Add(wbv_WebView, 0, 0);
            // Added after the web view into the same cell, so the spinner is drawn on top of the
            // page until it is hidden.
            g_Main.Children.Add(ai_Sub, 0, 0);
            Content = g_Main;

            //Main
            if (Device.RuntimePlatform == "iOS")
            {
                wbv_WebView.Source = "https://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid;
            }
            else if (Device.RuntimePlatform == "Android")
            {
                // Android loads the certificate through an embedded document viewer instead of
                // requesting the certificate address directly.
                wbv_WebView.Source = "https://docs.google.com/gview?embedded=true&url=https://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid;
            }
            else
            {
                wbv_WebView.Source = "https://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid + "&Share=true";
            }

            wbv_WebView.Navigated += async (object sender, WebNavigatedEventArgs e) =>
            {
                // The alert appears only on Android, only before the one-second timer has fired,
                // and only while the spinner still runs, which limits it to the first navigation.
                if (!b_AndroidOpenedCorrectly && Device.RuntimePlatform == "Android" && ai_Sub.IsRunning)
                {
                    if (await DisplayAlert("View Certificate", "Unable to view certificate in app", "Open in browser", "Cancel"))
                    {
                        Device.OpenUri(new Uri("https://docs.google.com/gview?embedded=true&url=https://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid));
                        shareBtn.Text = "Share not available";
                    }
                }

                // Runs after every navigation, whether or not the alert was shown or accepted.
                ai_Sub.IsRunning = false;
                ai_Sub.IsVisible = false;
            };
        }
    }
}

/*
 * Builds a page of three round, tappable images stacked in equal rows, and opens a configured link
 * in an in-app web view when one is tapped. The constructor gives all three images one shared
 * TapGestureRecognizer and tells them apart by ClassId. Tap_Tapped switches on that ClassId, reads
 * the matching value from the DataManager's multi-user configuration list, and pushes a new page
 * that holds a WebView for it. The DataManager passed to the constructor is kept in a field
 * because the tap handler needs it later.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Bravatec.Core.Messaging.TransactionMessage;
using Bravatec.Core.Messaging;
using Bravatec.Core.Encoders;
using Bravatec.Core;
using Bravatec.Core.Logging.ExceptionLogging;
using Bravatec.Core.Logging.UsageLogging;


namespace Bravatec.Xamarin.Shell
{
    using ImageCircle = Bravatec.Xamarin.Forms.ImageCircle;
    /// <summary>
    /// Plain holder of two integer ids, exposed as public fields rather than properties.
    /// </summary>
    public class UserGroups
    {
        public int User_Group_Id;
        public int User_Id;

    }

    public class ConnectWithUs : ContentPage      
    {
       
        /// <summary>
        /// Supplies the page colour in the constructor and the configured link values read in
        /// Tap_Tapped.
        /// </summary>
        DataManager data;
        public ConnectWithUs(DataManager dm)
        {
            data = dm;
            // Each image is sized to a third of the main page height minus 30, so the three rows
            // fit on screen. A main page 900 units tall gives 900 / 3 - 30 = 270 for both width
            // and height.
            var height = ((global::Xamarin.Forms.VisualElement)global::Xamarin.Forms.Application.Current.MainPage).Height / 3 - 30;
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The navigation bar is shown only on iOS and is hidden for this page on other
            // platforms.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasBackButton(this, true);

            // Three star rows share the height equally, one image per row, on the background
            // colour from the DataManager options.
            Grid GridMain = new Grid
            {
                RowSpacing = 0,
                Padding = 10,   
                RowDefinitions = {

                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                                 },
                BackgroundColor = dm.Options.PageBackground

            };

            // ClassId is the key Tap_Tapped switches on, so it must match one of the case labels
            // there.
            ImageCircle fb = new ImageCircle //fb
            {
                ClassId = "facebook",
                Source = global::Xamarin.Forms.ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Facebook.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = height,
                WidthRequest = height,
                BorderColor = global::Xamarin.Forms.Color.Transparent,
                BorderWidth = 0,
                BackgroundColor = global::Xamarin.Forms.Color.FromHex("2E4586"),


            };
            GridMain.Children.Add(fb, 0, 0);
            // The same recognizer instance is added to every image, and the sender of its Tapped
            // event identifies which one was hit.
            fb.GestureRecognizers.Add(tapGestureRecognizer);

            ImageCircle twitter = new ImageCircle  //twitter
            {
                ClassId = "twitter",
                Source = global::Xamarin.Forms.ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.twitter.png"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = height,
                WidthRequest = height,
                BorderColor = global::Xamarin.Forms.Color.Transparent,
                BorderWidth=15,
                BackgroundColor = global::Xamarin.Forms.Color.FromHex("399FDC"),


            };
            GridMain.Children.Add(twitter, 0, 1);
            twitter.GestureRecognizers.Add(tapGestureRecognizer);

            ImageCircle instagram = new ImageCircle //instagram
            {
                ClassId = "instagram",
                Source = global::Xamarin.Forms.ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.instagram.png"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = height,
                WidthRequest = height,
                BorderColor = global::Xamarin.Forms.Color.Transparent,
                BorderWidth = 15,
                BackgroundColor = global::Xamarin.Forms.Color.FromHex("C9005C"),
            };
            GridMain.Children.Add(instagram, 0, 2);
            instagram.GestureRecognizers.Add(tapGestureRecognizer);

            // One subscription serves all three images because they share this recognizer.
            tapGestureRecognizer.Tapped += Tap_Tapped;

            Content = GridMain;
            
        }

        /// <summary>
        /// Picks a link by the tapped image's ClassId and opens it. An unknown ClassId, a missing
        /// configuration entry or an empty value leaves uri empty, and the method then returns
        /// without navigating.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to the recognizer shared by the
            // three ImageCircle views.
            Bravatec.Xamarin.Forms.ImageCircle s = (ImageCircle)sender;
           
            Page pageName = null;
            string uri = "";
            switch (s.ClassId) 
            {
                case "facebook":
                    // FirstOrDefault takes the first entry with this key id, so with duplicates
                    // only the first value is used, and null means no entry exists.
                    var fb = data.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 406);
                    if (fb != null)
                        uri = fb.Value;
                break;

                case "twitter":
                    var twitter = data.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 407);
                    if (twitter != null)
                        uri = twitter.Value;
                break;

                case "instagram":
                    var instagram = data.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 1432);
                    if (instagram != null)
                        uri = instagram.Value;
                break;
            }



            if (string.IsNullOrEmpty(uri))
                return;
            // The Uri constructor needs a well-formed absolute URI string. The pushed page is a
            // bare ContentPage whose only content is the WebView.
            pageName = new ContentPage { Content = new WebView { Source = new Uri(uri) } };
            this.Navigation.PushAsync(pageName);
        }
    }


   


}

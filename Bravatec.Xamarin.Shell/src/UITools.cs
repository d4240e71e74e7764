/*
 * Builds a few Xamarin.Forms views and pages: thin Button and Label subclasses, a placeholder
 * page, a full-screen image viewer and a plain session record. The placeholder page takes all its
 * styling from the DataManager's Options. Its body text comes either from a fixed fallback or from
 * an asynchronous stored-procedure call through DataAccess, and the label update is posted back to
 * the main thread. The image viewer keeps zoom and offset state in instance fields that the pinch
 * and pan handlers share, and the pinch handler relies on Started arriving before Running and
 * Completed. Screen sizes are read from the application's main page once, when the viewer is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Bravatec.Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
	#region Button

	/// <summary>
	/// Only calls the base constructor, so it behaves exactly like Button while being a separate
	/// type that styles or renderers can target.
	/// </summary>
	public class WrapButton : Button
    {
        public WrapButton():base(){
        }
    }

    #endregion

    #region Labels

    /// <summary>
    /// Like WrapButton, this and FontButton add no members, giving distinct types with unchanged
    /// base behaviour.
    /// </summary>
    public class FontLabel : Label
    {
        public FontLabel():base(){
        }
    }

    public class FontButton : Button
    {
        public FontButton() : base()
        {
        }
    }
    #endregion

    #region Pages
    /// <summary>
    /// Lays out three grid rows: a 180-unit header image, a star-sized scrolling body, and a
    /// 50-unit Back button that pops this page.
    /// </summary>
    public class ComingSoon : ContentPage
    {
        /// <summary>
        /// BodyText is appended to the bold headline, and i_Key_Id decides whether the body text is
        /// fetched or filled from the fixed fallback.
        /// </summary>
        public ComingSoon(DataManager dm, string BodyText, int? i_Key_Id)
        {


            Grid l_Grid = new Grid();
            l_Grid.BackgroundColor = dm.Options.PageBackground;
            l_Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(180, GridUnitType.Absolute) });
            l_Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            l_Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            l_Grid.Children.Add(new CachedImageExtended
            {
                Source = dm.Options.ComingSoonHeader,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0, 0, 0, 0)
            }, 0, 0);

            ScrollView l_ScrollView = new ScrollView();

            // Starts empty, and the notes or the fallback are appended to it later, either
            // synchronously or from the data callback.
            Label lbl_BodyText = new Label()
            {
                Text = "",
                FontSize = dm.Options.LargeTextSize,
                TextColor = dm.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamily,
                HorizontalTextAlignment = TextAlignment.Start,
            };

            Button back = new BackgroundButton()
            {
                FontFamily = dm.Options.TextFamily,
                BackgroundColor = dm.Options.ButtonBackground,
                TextColor = dm.Options.ButtonText,
                CornerRadius = dm.Options.MainButtonBorders,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18,
                Text = "Back"
            };

            StackLayout l = new StackLayout()
            {
                Margin = new Thickness(10, 5),
                Children =
                        {
                            new Label()
                            {
                                // Plain string concatenation, so a null BodyText leaves the
                                // headline ending after "your ".
                                Text = "Check back soon to access your "+BodyText,
                                FontSize = dm.Options.LargeTextSize+4,
                                TextColor = dm.Options.DarkText,
                                FontAttributes =  FontAttributes.Bold,
                                HorizontalOptions= LayoutOptions.Center,
                                VerticalOptions=LayoutOptions.Center,
                                FontFamily = dm.Options.TextFamily,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0,0,0,20)
                            },
                            new Label()
                            {
                                Text = "But in the mean time, here is a little taster of what to expect...\n\n" ,
                                FontSize = dm.Options.LargeTextSize,
                                TextColor = dm.Options.DarkText,
                                HorizontalOptions= LayoutOptions.FillAndExpand,
                                VerticalOptions=LayoutOptions.Center,
                                FontFamily = dm.Options.TextFamily,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontAttributes = FontAttributes.Italic
                            },

                            lbl_BodyText
                        }

            };

            l_Grid.Children.Add(l_ScrollView, 0, 1);

            // The pop task is not awaited, so the handler returns at once and any error from the
            // navigation is not observed here.
            back.Clicked += (sender, e) =>
       {
           Navigation.PopAsync();
       };

            l_ScrollView.Content = l;
            l_Grid.Children.Add(back, 0, 2);

            this.Content = l_Grid;
            // With a key, the text arrives later from the data call. Without one, the fallback is
            // set immediately, before the page is shown.
            if (i_Key_Id != null)
            {
                // Asks for the notes whose Parent_Id is the key, with configuration table id 125.
                // The lambda runs when the result is delivered and parses it with GetList.
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Notes", new List<Param>() { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 125), new Param("Parent_Id", i_Key_Id) }, notesRes =>
               {
                   var l_AllNotes = dm.DataAccess.GetList<GenericNotes>(notesRes, true, null);

                   // Only the last note in list order is shown. A null or empty list falls back to
                   // the same fixed text as the no-key branch.
                   if (l_AllNotes != null && l_AllNotes.Count > 0)
                   {
                       // The label is changed through BeginInvokeOnMainThread, so the update runs
                       // on the UI thread whichever thread delivers the callback.
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           lbl_BodyText.Text += l_AllNotes.Last().Note;
                       });
                   }
                   else
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           lbl_BodyText.Text += "Training\n\nCompany Information\n\nStaff Engagement";
                       });
                   }
               }
               );
            }
            else
            {
                lbl_BodyText.Text += "Training\n\nCompany Information\n\nStaff Engagement";
            }
        }

    }

    /// <summary>
    /// Shows one image filling the page, with tap and pinch zoom and a button that saves the image
    /// to the device gallery.
    /// </summary>
    public class GenericImageLongPress: ContentPage
    {
        private IDevice _iDevice;
        /// <summary>
        /// Resolves the platform IDevice through DependencyService on first access and reuses the
        /// cached instance afterwards.
        /// </summary>
        public IDevice IDevice
        {
            get
            {
                if (_iDevice == null)
                {
                    _iDevice = DependencyService.Get<IDevice>();
                }
                return _iDevice;
            }
        }
        /// <summary>
        /// The four size fields are captured once during field initialisation from the main page's
        /// current size. Nothing here updates them on rotation, and the screen and original pairs
        /// hold the same values.
        /// </summary>
        private double screenWidth = global::Xamarin.Forms.Application.Current.MainPage.Width;
        private double screenHeight = global::Xamarin.Forms.Application.Current.MainPage.Height;
        private double originalWidth = global::Xamarin.Forms.Application.Current.MainPage.Width;
        private double originalHeight = global::Xamarin.Forms.Application.Current.MainPage.Height;
        /// <summary>
        /// minScale is the lower bound the pinch handler applies. The pinch upper bound is the
        /// literal 5 used below.
        /// </summary>
        const double minScale = 1.0, maxScale = 6.0, Overshoot = 0.15;
        /// <summary>
        /// currentScale starts at 0, so the first Running update is lifted to minScale. For
        /// example, startScale 1 and e.Scale 1.1 give 0.1, which becomes 1.
        /// </summary>
        double startScale, currentScale;
        double xOffset, yOffset;
         /// <summary>
         /// Flipped on each tap, so every second tap acts, with no time limit between the two taps.
         /// </summary>
         bool DoubleTap;
        public GenericImageLongPress(DataManager dataManager, string s_Title, string SourceContent)
        {
            Grid l_Grid = new Grid();
            l_Grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            l_Grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(60, GridUnitType.Absolute)
            });
            CachedImageExtended l_Image = new CachedImageExtended();
            l_Image.Source = SourceContent;
            l_Image.Aspect = Aspect.AspectFit;
            l_Image.DownsampleToViewSize = true; // Decode to size actually used
            l_Image.HeightRequest = 300;

            this.Title = s_Title;
            l_Grid.Children.Add(l_Image, 0, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            var pinchGesture = new PinchGestureRecognizer();
            var panGesture = new PanGestureRecognizer();
            l_Image.GestureRecognizers.Add(tapGestureRecognizer);
            l_Image.GestureRecognizers.Add(pinchGesture);
            l_Image.GestureRecognizers.Add(panGesture);
            Button l_TopButton = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                BackgroundColor = dataManager.Options.Primary,
                TextColor = Color.White,
                FontSize = 14,
                Margin = new Thickness(5, 5, 5, 10),
                Text = "Save to gallery"
            };
            l_Grid.Children.Add(l_TopButton, 0, 1);
            this.Content = l_Grid;

            pinchGesture.PinchUpdated += Pinch_PinchUpdated;
            tapGestureRecognizer.Tapped += OnTapped;
            panGesture.PanUpdated += OnPanUpdated;

            // Only the "Save to gallery" choice does anything. Cancel or dismissing the sheet
            // returns another value and falls through the switch.
            l_TopButton.Clicked += async (object sender, EventArgs e) =>
            {

                var answer = await DisplayActionSheet("Options", "Cancel", null, "Save to gallery");
                switch (answer)
                {
                    case "Save to gallery":
                       
                        // Any exception from building the source or saving it ends in the failure
                        // alert instead of propagating out of the handler.
                        try
                        {
                            Image im = new Image();
                            im.Source = HelperMethods.GetUrl(SourceContent);
                            IDevice.SaveImageSourceToDevice(im.Source);
                            // The success alert is shown once SaveImageSourceToDevice returns
                            // without throwing.
                            await DisplayAlert("Notice", "The image has successfully been saved to your gallery!", "Close");


                        }
                        catch
                        {
                            await DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
                        }
                        break;
                }
            };
        }
        void OnTapped(object sender, EventArgs e)
        {
            if (DoubleTap)
            {
                DoubleTap = false;
                View l_Image = (View)sender;
                // A zoomed image animates back to scale 1 and zero translation over 250 ms.
                // Otherwise it zooms to 6 around its centre, which is above the pinch cap of 5.
                if (l_Image.Scale > 1)
                {
                    l_Image.ScaleTo(1, 250, Easing.CubicInOut);
                    l_Image.TranslateTo(0, 0, 250, Easing.CubicInOut);
                }
                else
                {
                    l_Image.AnchorX = l_Image.AnchorY = 0.5;
                    l_Image.ScaleTo(6, 250, Easing.CubicInOut);
                }
            }
            else
            {
                DoubleTap = true;
            }
        }
        /// <summary>
        /// The body runs only on iOS, so pinches on other platforms leave the image unchanged.
        /// </summary>
        void Pinch_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                CachedImageExtended l_Image = (CachedImageExtended)sender;
                if (e.Status == GestureStatus.Started)
                {
                    // Store the current scale factor applied to the wrapped user interface element,
                    // and zero the components for the center point of the translate transform.
                    startScale = l_Image.Scale;
                    // Anchoring at the top-left makes scale grow right and down from the element's
                    // origin, which the translation maths below assumes.
                    l_Image.AnchorX = 0;
                    l_Image.AnchorY = 0;
                }
                if (e.Status == GestureStatus.Running)
                {
                    // Calculate the scale factor to be applied.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Max(minScale, currentScale);
                    currentScale = Math.Min(currentScale, 5);
                    // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                    // so get the X pixel coordinate.
                    double renderedX = l_Image.X + xOffset;
                    // Turns the element's rendered position into a fraction of the screen and
                    // rescales ScaleOrigin to element-relative units, so the pinch point can be
                    // located on the scaled image.
                    double deltaX = renderedX / screenWidth;
                    double deltaWidth = screenWidth / (l_Image.Width * startScale);
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    // The ScaleOrigin is in relative coordinates to the wrapped user interface element,
                    // so get the Y pixel coordinate.
                    double renderedY = l_Image.Y + yOffset;
                    double deltaY = renderedY / screenHeight;
                    double deltaHeight = screenHeight / (l_Image.Height * startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Calculate the transformed element pixel coordinates.
                    double targetX = xOffset - (originX * l_Image.Width) * (currentScale - startScale);
                    double targetY = yOffset - (originY * l_Image.Height) * (currentScale - startScale);

                    // Apply translation based on the change in origin.
                    l_Image.TranslateTo(Math.Clamp(targetX, -l_Image.Width * (currentScale - 1), 0), Math.Clamp(targetY, -l_Image.Height * (currentScale - 1), 0), 0, Easing.Linear);

                    // Apply scale factor
                    l_Image.Scale = currentScale;
                }
                if (e.Status == GestureStatus.Completed)
                {
                    // Store the translation delta's of the wrapped user interface element.
                    xOffset = l_Image.TranslationX;
                    yOffset = l_Image.TranslationY;

                    //Reset Zoom
                    if (originalWidth * currentScale < screenWidth && screenWidth > screenHeight)
                        xOffset = (screenWidth - (originalWidth * currentScale)) / 2 - l_Image.X;
                    else
                        xOffset = Math.Max(Math.Min(0, xOffset), -Math.Abs((originalWidth * currentScale) - screenWidth));

                    // Mirrors the X rule for portrait height. Because originalHeight equals
                    // screenHeight, the (originalHeight - screenHeight)/2 terms are 0 and the
                    // clamp range is 0 to -|scaled height - screen height|.
                    if (originalHeight * currentScale < screenHeight && screenHeight > screenWidth)
                        yOffset = (screenHeight - (originalHeight * currentScale)) / 2 - l_Image.Y;
                    else
                        yOffset = Math.Max(Math.Min((originalHeight - screenHeight) / 2, yOffset), -Math.Abs((originalHeight * currentScale) - screenHeight - (originalHeight - screenHeight) / 2));
                    // Settles the corrected offsets with a 500 ms bounce.
                    l_Image.TranslateTo(xOffset, yOffset, 500, Easing.BounceOut);
                }
            }
        }


        /// <summary>
        /// Reads the currentScale left by the pinch handler and returns early at exactly 1. No
        /// status in the switch changes the image's translation.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                CachedImageExtended img = (CachedImageExtended)sender;

                // Pan not applicable if currentScale is default (1).
                if (currentScale == 1)
                    return;

                switch (e.StatusType)
                {
                    case GestureStatus.Running:
                        break;
                }
            }
        }
    }

    #endregion


    #region Navigation Routing
    /// <summary>
    /// Plain data holder pairing a numeric id and table id with a session string. It has no
    /// behaviour of its own.
    /// </summary>
    public class UserSessionStorage
    {
        public long Id { get; set; }
        public int TableId { get; set; }
        public string Session { get; set; }
    }
    #endregion

}

/*
 * Builds a full-page message screen showing an image, a title, a body text and an OK button, with
 * colours and fonts taken from the shared DataManager options. Pressing OK pops the page off the
 * navigation stack, which returns to the previous page.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using global::Xamarin.Forms;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;


    public class CustomisedPopUp : MenuContainerPage
    {
        DataManager DataManager;

        /// <summary>
        /// An absolute non-file URI string in Url loads the image from that URI; any other string
        /// is treated as a file source.
        /// </summary>
        public CustomisedPopUp(DataManager dataManager, string s_Title, string s_Text, string Url) : base(false)
        {
            DataManager = dataManager;
            Title = s_Title;
            BackgroundColor = DataManager.Options.PageBackground;
            // The background image is assigned only when one is configured; otherwise the page
            // keeps its default.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }


            Grid FullPageContainer = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground
            };

            // The auto rows for title, text and button take their natural height, and the
            // remaining height is split 5:1. For example, 600 spare units give the image row 500
            // and the empty spacer row 100, which pushes the button towards the bottom.
            Grid SubPageContainer = new Grid
            {
                Padding = new Thickness(5, 10, 5, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                }
            };

            SubPageContainer.Children.Add(
                new Image
                {
                    Source = Url,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }, 0, 0);

            // The title appears both as the page Title and as this larger label under the image.
            SubPageContainer.Children.Add(
                new Label
                {
                    Text = s_Title,
                    TextColor = dataManager.Options.DarkText,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 10),
                }
            , 0, 1);

            SubPageContainer.Children.Add(
                new Label
                {
                    Text = s_Text,
                    TextColor = dataManager.Options.DarkText,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0),
                }
            , 0, 2);

            // The button has a fixed 100 by 40 request, so it keeps its size whatever the font
            // size in the options.
            BackgroundButton OkButton = new BackgroundButton()
            {
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "OK",
                BackgroundColor = this.DataManager.Options.MainButtonBackground,
                TextColor = this.DataManager.Options.MainButtonText,
                BorderRadius = this.DataManager.Options.MainButtonBorders,

                HeightRequest = 40,
                WidthRequest = 100
            };

            SubPageContainer.Children.Add(OkButton, 0, 4);
            // The page closes by popping the navigation stack, so it must have been pushed with
            // PushAsync rather than shown modally.
            OkButton.Clicked += (object sender, EventArgs e) =>
            {
                Navigation.PopAsync();
            };



            // With no row or column given, the inner grid goes into the single cell of the outer
            // grid and fills it.
            FullPageContainer.Children.Add(SubPageContainer);
            Content = FullPageContainer;
        }
    }
}

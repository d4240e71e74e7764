/*
 * Shows a product tile's detail page: its logo, its bold front title and its back description,
 * stacked in three auto-sized rows of a padded grid and coloured from the app's options.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ProductTile : ContentPage
    {
        public ProductTile(DataManager dm, ProductTiles currentTile)
        {
            BackgroundColor = dm.Options.PageBackground;
            // The back button is always requested; whether the navigation bar shows depends on the
            // ShowNavBarMenu option.
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, dm.Options.ShowNavBarMenu);

            var g_Body = new Grid { Padding = 10 };
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Without row arguments the logo goes to row 0, column 0. The Uri constructor throws
            // if InCourseLogoUrl is null or not an absolute URI, which stops the page from being
            // built.
            g_Body.Children.Add(new CachedImageExtended
            {
                Source = ImageSource.FromUri(new Uri(currentTile.InCourseLogoUrl)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 150,
                WidthRequest = 150,
                Margin = 0,
                Aspect = Aspect.AspectFit,
            });
            // The title goes in row 1. Thickness(0, 20) adds 20 units above and below it, so
            // together with the description's own margin there are 40 units between the two texts.
            g_Body.Children.Add(new FontLabel
            {
                Text = currentTile.TitleFront,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = dm.Options.DarkText,
                FontFamily = dm.Options.TextFamilyBold,
                FontSize = 15,
                Margin = new Thickness(0, 20),
            }, 0, 1);
            // The description goes in row 2, in the regular text family at a slightly smaller size
            // than the title.
            g_Body.Children.Add(new FontLabel
            {
                Text = currentTile.BackDesc,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = dm.Options.DarkText,
                FontFamily = dm.Options.TextFamily,
                FontSize = 14,
                Margin = new Thickness(0, 20),
            }, 0, 2);

            Content = g_Body;
        }
    }
}

/*
 * Builds the row view for the navigation list: a white single-row grid with a 60-unit icon column
 * on the left and a detail column filling the rest. Every data-driven value comes from bindings
 * against the cell's binding context by property name, such as Title, ImgIcon and
 * NotificationCount. An item lacking one of those names leaves that part at its initial value.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuNavigationListViewCell : ViewCell
    {
	    public MenuNavigationListViewCell()
        {
			var grid = new Grid
			{
				BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(60, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                }
			};

            // Holds the title label and then a round badge. The 30 by 30 frame with corner radius
            // 15 draws a circle. It stays hidden until ShowNotification binds true, and then shows
            // NotificationCount in white on NotificationBackgroundColor.
            var detailWrapper = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    new Label
                    {
                        // The empty text and size 13 apply only until the bindings below supply
                        // Title and FontSize.
                        Text = "",
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 13
                    }.Bind(Label.TextProperty, "Title")
                    .Bind(Label.TextColorProperty, nameof(MenuSidebarItem.TextColor))
                    .Bind(Label.FontSizeProperty, nameof(MenuSidebarItem.FontSize))
                    .Bind(Label.FontFamilyProperty, nameof(MenuSidebarItem.TextFontFamily))
                    .Bind(Grid.BackgroundColorProperty, "BackgroundColor"),
                    new Frame
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 30,
                        WidthRequest = 30,
                        BorderColor = Color.Transparent,
                        CornerRadius = 15,
                        IsVisible = false,
                        Padding = 0,
                        Margin = new Thickness(10,0,0,0),
                        HasShadow = false,
                        Content = new Label
                        {
                            Text = "",
                            TextColor = Color.White,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 12,
                        }.Bind(Label.TextProperty, "NotificationCount"),
                    }.Bind(Frame.BackgroundColorProperty, "NotificationBackgroundColor")
                    .Bind(Frame.IsVisibleProperty, "ShowNotification"),
                }
            };
			// This transparent BoxView spans both columns of the single row and carries the bound
			// BackgroundColor. It is added first, so the icon and detail views added after it are
			// drawn on top.
			grid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent
			}.Bind(Grid.BackgroundColorProperty, "BackgroundColor"), 0, 2, 0, 1);
			grid.Children.Add(detailWrapper, 1, 0);
            // The SVG icon goes in column 0, row 0, centred at 30 by 30 and downsampled to that
            // size, with its source bound to ImgIcon.
            grid.Children.Add(new SvgCachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = 0,
                DownsampleToViewSize = true,
            }.Bind(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgIcon"), 0, 0);

			View = grid;

        }
    }
}

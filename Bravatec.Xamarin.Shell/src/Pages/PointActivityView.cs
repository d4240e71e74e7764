/*
 * Builds a list cell that shows one points-activity entry: a picture, a name above an action line,
 * a point value and a date, in a grid 60 units high. All content comes from bindings to properties
 * of the cell's BindingContext, so the cell stores no data of its own.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Pages
{
    public class PointActivityView : ViewCell
    {
        public PointActivityView()
        {
            // Both rows size to content. Of the four columns, the image and value columns size to
            // content, the star column takes the remaining width for the two text lines, and the
            // last column is fixed at 40 for the date.
            var grid = new Grid
            {
                RowDefinitions =
                        {
                          new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                          new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }

                        },
                ColumnDefinitions =
                        {
                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },

                           new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },

                        },
                Margin = new Thickness(0, 0, 2, 0),
                HeightRequest = 60,
                RowSpacing = 0
            };

            var profileImage = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, HeightRequest = 50, WidthRequest = 50, Aspect = Aspect.AspectFit };
            var userNameLabel = new Label { TextColor = Color.FromHex("3ACBB0"), FontSize = 16, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            var pointActionLabel = new Label { TextColor = Color.FromRgb(194, 194, 194), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
            var pointDateLabel = new Label { TextColor = Color.FromRgb(194, 194, 194), FontSize = 12, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center };
            var pointValueLabel = new Label { FontSize = 17, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, Margin = new Thickness(5, 0), HorizontalOptions = LayoutOptions.Center };

            // The arguments are left, right, top and bottom, with exclusive end indexes, so (0, 1,
            // 0, 2) puts the image in column 0 spanning both rows.
            grid.Children.Add(profileImage, 0, 1, 0, 2);
            grid.Children.Add(userNameLabel, 1, 2, 0, 1);
            grid.Children.Add(pointActionLabel, 1, 2, 1, 2);
            grid.Children.Add(pointValueLabel, 2, 3, 0, 2);
            grid.Children.Add(pointDateLabel, 3, 4, 0, 2);

            profileImage.SetBinding(Image.SourceProperty, "ProfilePic");
            userNameLabel.SetBinding(Label.TextProperty, "UserName");
            pointActionLabel.SetBinding(Label.TextProperty, "PointAction");
            // Unlike the other labels, whose sizes are fixed above, the action text's size comes
            // from the bound item's FontSize property.
            pointActionLabel.SetBinding(Label.FontSizeProperty, "FontSize");
            pointDateLabel.SetBinding(Label.TextProperty, "PointDate");
            pointValueLabel.SetBinding(Label.TextProperty, "PointValue");

            // The grid becomes the cell's content only through this assignment.
            View = grid;
        }
    }
}

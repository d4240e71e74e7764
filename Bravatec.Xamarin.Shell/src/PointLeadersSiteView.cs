/*
 * Builds a list cell showing one site's rank, name and point total in bold black text, read
 * through bindings from the cell's BindingContext, with a thin grey rule along the bottom of each
 * row.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Row of the site leaderboard in PointLeaders (rank, site name, site total)
    /// </summary>
    public class PointLeadersSiteView : ViewCell
    {
        public PointLeadersSiteView()
        {
            var mainLayout = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0)
            };

            // The rank and points columns have fixed widths of 35 and 50 units so the figures line
            // up from row to row; the site name takes the rest.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var rankLabel = new Label
            {
                FontSize = 17,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            var siteLabel = new Label
            {
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            var pointsLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = 17,
                TextColor = Color.Black
            };

            mainLayout.Children.Add(rankLabel, 0, 0);
            mainLayout.Children.Add(siteLabel, 1, 0);
            mainLayout.Children.Add(pointsLabel, 2, 0);
            // The rule spans columns 0 to 2 of the single row and is aligned to its bottom edge,
            // acting as a separator under the labels.
            mainLayout.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("CECECE"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            }, 0, 3, 0, 1);

            // These path strings must match property names of the bound item; they are not checked
            // at compile time.
            rankLabel.SetBinding(Label.TextProperty, "RankOrder");
            siteLabel.SetBinding(Label.TextProperty, "Site_Name");
            pointsLabel.SetBinding(Label.TextProperty, "Total_Points");

            View = mainLayout;
        }
    }
}

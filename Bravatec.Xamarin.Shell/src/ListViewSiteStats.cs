/*
 * Builds a list row with a name on the left and a four-segment bar on the right, taking every
 * colour and segment width from bindings on the item the list supplies. The outer grid has two
 * equal columns: the name sits in the first, the bar in the second, and a divider spans both along
 * the bottom of the single row. Because the background, text, divider and segment colours are all
 * bound, the item controls the row's look.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewSiteStats : ViewCell
    {
        public ListViewSiteStats()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 10,
            };
            // The row background is bound, so each item can tint its own row.
            grid.SetBinding(Grid.BackgroundColorProperty, "BackgroundColour");
                       
            // Empty definitions keep the default width of one star, so the two columns share the
            // width equally after the 10-unit spacing.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {

            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {

            });

            var labelHolder = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 3
            };

            // The fixed colour is only the value in place before the TextColour binding below
            // supplies one.
            var nameLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            nameLabel.SetBinding(Label.TextProperty, "NameText");
            nameLabel.SetBinding(Label.TextColorProperty, "TextColour");

            labelHolder.Children.Add(nameLabel);

            grid.Children.Add(labelHolder);

            // This is a 14-high strip of four bound columns, with each box filling its column.
            // Col1Width to Col4Width set each segment's share and Col1Colour to Col4Colour its
            // colour; for example, widths of 2*, 1*, 1* and 0* give 50%, 25%, 25% and nothing.
            var subInfoLabelHolder = new Grid
            {
                HeightRequest = 14,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            var c1 = new ColumnDefinition();
            var c2 = new ColumnDefinition();
            var c3 = new ColumnDefinition();
            var c4 = new ColumnDefinition();
            c1.SetBinding(ColumnDefinition.WidthProperty, "Col1Width");
            c2.SetBinding(ColumnDefinition.WidthProperty, "Col2Width");
            c3.SetBinding(ColumnDefinition.WidthProperty, "Col3Width");
            c4.SetBinding(ColumnDefinition.WidthProperty, "Col4Width");
            subInfoLabelHolder.ColumnDefinitions.Add(c1);
            subInfoLabelHolder.ColumnDefinitions.Add(c2);
            subInfoLabelHolder.ColumnDefinitions.Add(c3);
            subInfoLabelHolder.ColumnDefinitions.Add(c4);

            var b1 = new BoxView();
            var b2 = new BoxView();
            var b3 = new BoxView();
            var b4 = new BoxView();
            b1.SetBinding(BoxView.BackgroundColorProperty, "Col1Colour");
            b2.SetBinding(BoxView.BackgroundColorProperty, "Col2Colour");
            b3.SetBinding(BoxView.BackgroundColorProperty, "Col3Colour");
            b4.SetBinding(BoxView.BackgroundColorProperty, "Col4Colour");
            subInfoLabelHolder.Children.Add(b1, 0,0);
            subInfoLabelHolder.Children.Add(b2, 1,0);
            subInfoLabelHolder.Children.Add(b3, 2, 0);
            subInfoLabelHolder.Children.Add(b4, 3, 0);
            
            grid.Children.Add(subInfoLabelHolder,1,0);

            var divider = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
            };
            divider.SetBinding(BoxView.BackgroundColorProperty, "DividerColour");

            // Spanning both columns lets the divider run under both the name and the bar. With no
            // row set it shares row 0, and its bottom alignment keeps it at the row's lower edge.
            divider.SetValue(Grid.ColumnSpanProperty, 2);

            grid.Children.Add(divider);


            base.View = grid;
        }
    }
}

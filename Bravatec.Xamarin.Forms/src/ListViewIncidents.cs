/*
 * Builds a ListView row cell as a single-row, three-column grid: a star-width column for the title
 * and two fixed 90-unit columns for the reported text and the incident date. Every label and the
 * divider take their text and colours from the bound item, so the cell holds no data itself. The
 * item must expose TitleText, ReportedText, IncidentDateText, TextColour and DividerColour. A
 * one-unit divider spans all three columns along the bottom edge.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// ViewCell used in ListView to form rows within ViewController
    /// </summary>
    public class ListViewIncidents : ViewCell
    {

        /// <summary>
        /// Empty constructor. All meaningful parameters should be passed using Bindings. All option parameters should be parameterless functions defined in parent page and passed as Bindings too
        /// </summary>
        public ListViewIncidents()
        {
            Grid gridRow = new Grid { BackgroundColor = Color.White };
            // The star column takes whatever width the two fixed 90-unit columns leave, so a
            // 400-unit-wide row gives the title 220.
            gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });


            // The 10-unit left margin insets the title from the cell edge, and TailTruncation cuts
            // a long title with an ellipsis instead of wrapping it.
            Label labelRef = new Label
            {
                Margin = new Thickness(10,0,0,0),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelRef.SetBinding(Label.TextProperty, "TitleText");
            // Once bound, the item's TextColour replaces the Black set in the initializer; the
            // other two labels bind the same property, so the whole row shares one colour.
            labelRef.SetBinding(Label.TextColorProperty, "TextColour");
            // Children.Add without coordinates places the label at column 0, row 0.
            gridRow.Children.Add(labelRef);

            Label labelReported = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelReported.SetBinding(Label.TextProperty, "ReportedText");
            labelReported.SetBinding(Label.TextColorProperty, "TextColour");
            // Column 1, row 0 puts this label in the first fixed 90-unit column.
            gridRow.Children.Add(labelReported, 1, 0);

            Label labelIncidentDate = new Label
            {
                Margin = new Thickness(5, 0, 5, 0),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,                
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelIncidentDate.SetBinding(Label.TextProperty, "IncidentDateText");
            labelIncidentDate.SetBinding(Label.TextColorProperty, "TextColour");
            // Column 2 is the second fixed 90-unit column, at the right edge of the row.
            gridRow.Children.Add(labelIncidentDate, 2, 0);

            //Add divider line underneath this row
            BoxView dividerBox = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // This binding replaces the LightGray set above, so each item picks its own divider
            // colour.
            dividerBox.SetBinding(BoxView.BackgroundColorProperty, "DividerColour");
            // The arguments are left, right, top and bottom, so columns 0 to 3 (exclusive) and row
            // 0 make the divider span the full width. VerticalOptions End with HeightRequest 1
            // keeps it a line at the bottom instead of filling the cell.
            gridRow.Children.Add(dividerBox, 0, 3, 0, 1);

            View = gridRow;
        }
    }
}

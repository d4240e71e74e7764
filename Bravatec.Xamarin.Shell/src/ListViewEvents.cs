/*
 * Builds a list row whose content comes entirely from bindings on the row's binding context. One
 * four-column grid holds two alternative layouts in the same single row, and the ShowDate and
 * ShowDefault flags decide which views are visible. With ShowDate, the row shows a date across the
 * first three columns and a right-aligned day in the last column. With ShowDefault, it shows a
 * time, a small coloured state marker, a title, a venue and a bottom divider.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewEvents : ViewCell
    {
        #region Constructor
        public ListViewEvents()
        {
            // The first two columns have fixed widths of 65 and 25, and the remaining width is
            // split 7:3. For example, with 300 units left, the title column gets 210 and the venue
            // column gets 90.
            Grid rootGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (65) },
                    new ColumnDefinition { Width = new GridLength (25) },
                    new ColumnDefinition { Width = new GridLength (7, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) }
                }
            };
            rootGrid.SetBinding(Grid.BackgroundColorProperty, "GridBackgroundColor");
            // Once the context supplies firstWidthColumn, its value replaces the fixed 65, so the
            // width of the time column can differ per row.
            rootGrid.ColumnDefinitions[0].SetBinding(ColumnDefinition.WidthProperty, "firstWidthColumn");

            #region When there is a Date
            Label dateLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            dateLabel.SetBinding(Label.TextProperty, "FullDate");
            dateLabel.SetBinding(Label.IsVisibleProperty, "ShowDate");
            dateLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // The span arguments are left, right, top and bottom, with exclusive ends, so the date
            // covers columns 0 to 2 of row 0.
            rootGrid.Children.Add(dateLabel, 0, 3, 0, 1);

            Label dayLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0),
                HorizontalTextAlignment = TextAlignment.End
            };
            dayLabel.SetBinding(Label.TextProperty, "FullDay");
            dayLabel.SetBinding(Label.IsVisibleProperty, "ShowDate");
            dayLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // The day shares column 3 with the venue label, and their visibility is bound to
            // different flags.
            rootGrid.Children.Add(dayLabel, 3, 0);

            Label timeLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            timeLabel.SetBinding(Label.TextProperty, "TimeText");
            timeLabel.SetBinding(Label.IsVisibleProperty, "ShowDefault");
            timeLabel.SetBinding(Label.TextColorProperty, "TextColor");
            // With no position given, the label goes into column 0, row 0, the same cell where the
            // date starts.
            rootGrid.Children.Add(timeLabel);
            #endregion

            #region When no date
            Button stateButton = new Button()
            {
                HeightRequest = 8,
                WidthRequest = 8,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Label.BackgroundColorProperty is the property shared by all visual elements, so the
            // binding colours the 8 by 8 button and turns it into a dot.
            stateButton.SetBinding(Label.BackgroundColorProperty, "StateColor");
            stateButton.SetBinding(Button.IsVisibleProperty, "ShowDefault");
            rootGrid.Children.Add(stateButton, 1, 0);

            Label title = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            title.SetBinding(Label.TextProperty, "TitleText");
            title.SetBinding(Label.IsVisibleProperty, "ShowDefault");
            title.SetBinding(Label.TextColorProperty, "TextColor");
            rootGrid.Children.Add(title, 2, 0);

            Label venueLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 12,
                MaxLines = 2,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                HorizontalTextAlignment = TextAlignment.End
            };
            venueLabel.SetBinding(Label.TextProperty, "VenueText");
            venueLabel.SetBinding(Label.IsVisibleProperty, "ShowDefault");
            venueLabel.SetBinding(Label.TextColorProperty, "TextColor");
            rootGrid.Children.Add(venueLabel, 3, 0);

            BoxView divider = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("F0F0F0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            divider.SetBinding(BoxView.IsVisibleProperty, "ShowDefault");
            // The divider spans all four columns and sits on the row's bottom edge through
            // VerticalOptions End. Its colour is fixed, and only its visibility is bound.
            rootGrid.Children.Add(divider, 0, 4, 0, 1);

            #endregion

            // The grid becomes the cell's content, and the string paths above resolve against
            // whatever binding context the list assigns to the cell.
            View = rootGrid;
        }
        #endregion
    }
}

/*
 * Builds a list row that shows an item's name and a line of detail on the left, and a segmented
 * progress bar on the right. All of it is filled through bindings to the item the list assigns as
 * the cell's context. The outer grid splits the row 5:4 both across and down. The two labels sit
 * on either side of the horizontal split, and the bar spans both rows of the right column. The bar
 * is an inner four-column grid over a full-width track; its column widths, segment visibility and
 * corner radii all come from the item, and a 1-unit-high line closes off the bottom of the row.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewDescStats : ViewCell
    {
        public ListViewDescStats()
        {
            // Star sizing splits space proportionally: with 5 and 4 stars, the left column takes
            // 5/9 of the width and the top row 5/9 of the height, after the 5-unit spacing is
            // taken out.
            Grid listGrid = new Grid
            {
                Padding = new Thickness (0,0,0,0),
                RowSpacing = 5,
                ColumnSpacing = 5,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(5, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(4, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height =  new GridLength(5, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength (4, GridUnitType.Star)
                    }
                }, 
            };

            // No row or column is given for this label, so it lands in row 0, column 0, and its
            // end alignment pushes it down against the boundary with row 1.
            Label nameLabel = new Label
            {
                Margin = new Thickness (10,0,0,0),
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("606060"),
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.End,
            };
            // Both the text and the font family come from the bound item, so the item must expose
            // Name and FontFamilyBold. A single line with tail truncation keeps long names from
            // growing the row.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.SetBinding(Label.FontFamilyProperty, "FontFamilyBold");
            listGrid.Children.Add(nameLabel);

            // This label mirrors the name label but aligns to the start of row 1, so the two lines
            // of text sit together around the row split.
            Label subInfoLabel = new Label()
            {
                Margin = new Thickness (10,0,0,0),
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("989898"),
                FontSize = 12,
                FontAttributes = FontAttributes.Italic,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Start,
            };

            subInfoLabel.SetBinding(Label.TextProperty, "PositionAndSite");
            subInfoLabel.SetBinding(Label.FontFamilyProperty, "FontFamily");

            listGrid.Children.Add (subInfoLabel, 0, 1);

            // Column widths are left to bindings, so the item decides how much of the bar each
            // status occupies.
            var SequentialCircles = new Grid()
            {
                HeightRequest = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5,0,10,0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition()
                }


            };

            // For example, widths of 1*, 2*, 1* and 0* give the failed, in-progress and complete
            // segments 25%, 50% and 25% of the bar. Column 3 gets no box of its own, so its share
            // shows only the track beneath.
            SequentialCircles.ColumnDefinitions[0].SetBinding(ColumnDefinition.WidthProperty, "FailedCourseWidth");
            SequentialCircles.ColumnDefinitions[1].SetBinding(ColumnDefinition.WidthProperty, "InProgressCourseWidth");
            SequentialCircles.ColumnDefinitions[2].SetBinding(ColumnDefinition.WidthProperty, "CompleteCourseWidth");
            SequentialCircles.ColumnDefinitions[3].SetBinding(ColumnDefinition.WidthProperty, "NotStartedCourseWidth");

            // The track spans all four columns (0 to 4) in row 0 and is added first, so the
            // segments draw over it. A radius of 3 on a height of 6 rounds its ends fully.
            SequentialCircles.Children.Add(
                new BoxView
                {
                    CornerRadius = 3,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 6,
                    BackgroundColor = Color.FromHex("F0F0F0"),
                }, 0, 4, 0, 1);

            // Added without a position, this box takes column 0, row 0. Visibility and corner
            // radius are bound per segment, letting the item hide a segment and choose how its
            // ends are rounded.
            var failedBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 6,
                BackgroundColor = Color.FromHex("FE5C6A"),
            };
            failedBox.SetBinding(BoxView.IsVisibleProperty, "ShowFailedCourses");
            failedBox.SetBinding(BoxView.CornerRadiusProperty, "FailedCoursesCornerRadius");
            SequentialCircles.Children.Add(failedBox);

            var inProgressBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 6,
                BackgroundColor = Color.FromHex("9F85F5"),
            };
            inProgressBox.SetBinding(BoxView.IsVisibleProperty, "ShowInProgressCourses");
            inProgressBox.SetBinding(BoxView.CornerRadiusProperty, "InProgressCoursesCornerRadius");
            SequentialCircles.Children.Add(inProgressBox, 1, 0);

            var completeBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 6,
                BackgroundColor = Color.FromHex("45C7B3"),
            };
            completeBox.SetBinding(BoxView.IsVisibleProperty, "ShowCompleteCourses");
            completeBox.SetBinding(BoxView.CornerRadiusProperty, "CompleteCoursesCornerRadius");
            SequentialCircles.Children.Add(completeBox, 2, 0);

            // Columns 1 to 2 and rows 0 to 2 place the bar in the right column across both rows,
            // where its own Center option centres it vertically.
            listGrid.Children.Add(SequentialCircles, 1, 2, 0, 2);

            // The divider runs across both columns in row 1, and its bottom alignment keeps it at
            // the lower edge of the row.
            listGrid.Children.Add(
                new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.FromHex("F0F0F0"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                }, 0, 2, 1, 2);

            // The grid becomes the cell's content, and every binding above resolves against
            // whatever BindingContext the list gives this cell.
            View = listGrid;

        }

    }
}

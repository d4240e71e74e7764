/*
 * Defines the list cell used for each survey row. Every visible value comes from a binding to a
 * property of the row's BindingContext: a formatted title, start and end dates, a status text,
 * status and secondary colours, and a divider colour. A fixed 55-unit grid places the title and
 * status on the left and the two dates stacked on the right. A thin divider runs along the bottom
 * edge.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class SurveysListViewDataTemplate : ViewCell
    {
        private readonly Grid cellGrid;

        public SurveysListViewDataTemplate()
        {
            // A fixed height keeps every row the same size, whatever the text lengths.
            cellGrid = new Grid
            {
                Padding = new Thickness(0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                HeightRequest = 55
            };

            // The left column takes all the width the right column leaves over. The right column
            // is only as wide as the wider of the two date labels.
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

            // Rows split the height 3:2, so a 55-unit cell gives about 33 units to the title row
            // and 22 units to the status row.
            cellGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            cellGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

            // Appraisal title
            var lblTitle = new Label
            {
                TextColor = Color.Black,
                Margin = new Thickness(20, 0, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The title sits at the bottom of the upper row with a 5-unit gap, so it lines up just
            // above the status line.
            lblTitle.SetBinding(Label.TextProperty, new Binding("TitleFormatted"));
            cellGrid.Children.Add(lblTitle, 0, 0);

            // Despite its name, this label shows the bound StartDateFormatted value, placed at the
            // upper right.
            Label appraisalSessionName = new Label()
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 8, 0)
            };
            appraisalSessionName.SetBinding(Label.TextProperty, new Binding("StartDateFormatted"));
            cellGrid.Children.Add(appraisalSessionName, 1, 0);

            Label appraisalEndDate = new Label()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 8, 0)
            };
            appraisalEndDate.SetBinding(Label.TextProperty, new Binding("EndDateFormatted"));
            appraisalEndDate.SetBinding(Label.TextColorProperty, new Binding("SecondaryColor"));
            cellGrid.Children.Add(appraisalEndDate, 1, 1);

            // Appraisal status Colour
            var ellStatusCircle = new Button
            {
                HeightRequest = 10,
                WidthRequest = 10,
                Margin = new Thickness(20, 3, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            ellStatusCircle.SetBinding(Button.BackgroundColorProperty, new Binding("StatusColor"));
            cellGrid.Children.Add(ellStatusCircle, 0, 1);

            // Shares cell (0,1) with the status dot. The 40-unit left margin clears the dot's
            // 20-unit margin plus its 10-unit width.
            Label appraisalStatus = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(40, 0, 0, 0),
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            appraisalStatus.SetBinding(Label.TextProperty, new Binding("SurveyStatus"));
            appraisalStatus.SetBinding(Label.TextColorProperty, new Binding("SecondaryColor"));
            cellGrid.Children.Add(appraisalStatus, 0, 1);

            // Divider
            var boxDivider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            boxDivider.SetBinding(BoxView.BackgroundColorProperty, new Binding("DividerColour"));
            // Spans columns 0 to 2 in row 1. End alignment pins the 1-unit line to the bottom of
            // the whole cell.
            cellGrid.Children.Add(boxDivider, 0, 2, 1, 2);

            View = cellGrid;
        }
    }
}

/*
 * Builds a read-only list row with the same three-column layout as the cancellable row: a status
 * dot, a name above a title, a day at the right and a bottom divider, but with no context actions.
 * The first row is sized to its content with zero row spacing, and the title takes the remaining
 * height. Name and title use 11-point text, and the name may wrap to two lines before truncating.
 * Every value shown is bound from the row's binding context, so the cell keeps no state.
 */
namespace Bravatec.Xamarin.Shell
{
    using SlideOverKit;
    using global::Xamarin.Forms;

    public class ListViewEventsNonApproval : ViewCell
    {
        public ListViewEventsNonApproval()
        {
            // With zero spacing and an Auto first row, the name row's height follows its one or
            // two lines and the title row gets whatever height is left.
            var MainGrid = new Grid { RowSpacing = 0 };
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // A fixed 55-unit gutter for the dot, a star column for the texts and an auto column
            // for the day.
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            MainGrid.SetBinding(VisualElement.BackgroundColorProperty, "GridBackgroundColor");

            Button Imba = new Button
            {
                HeightRequest = 10,
                WidthRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Imba.SetBinding(VisualElement.BackgroundColorProperty, "StateColor");
            // Spans both rows in column 0 so the dot stays centred whatever height the name row
            // takes.
            MainGrid.Children.Add(Imba, 0, 1, 0, 2);

            Label PendingName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.End,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            // Two lines with tail truncation let a long name wrap once and ellipsize the rest,
            // which grows the Auto row.
            PendingName.SetBinding(Label.TextProperty, "PendingName");
            PendingName.SetBinding(Label.TextColorProperty, "TextColor");
            MainGrid.Children.Add(PendingName, 1, 0);

            Label TitleText = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            TitleText.SetBinding(Label.TextProperty, "TitleText");
            TitleText.SetBinding(Label.TextColorProperty, "TextColor");
            MainGrid.Children.Add(TitleText, 1, 1);

            // The day keeps 12-point text while the name and title use 11.
            Label PendingDay = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            PendingDay.SetBinding(Label.TextProperty, "PendingDay");
            PendingDay.SetBinding(Label.TextColorProperty, "TextColor");
            MainGrid.Children.Add(PendingDay, 2, 3, 0, 2);

            BoxView boxTwo = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("F0F0F0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // Spans all columns in the bottom row, aligned to End, so the divider sits at the
            // cell's lower edge.
            MainGrid.Children.Add(boxTwo, 0, 3, 1, 2);
            // No context actions are attached here, unlike the cancellable row.
            View = MainGrid;
        }
    }
}

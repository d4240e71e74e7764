/*
 * Builds one row of an event-approval list: a two-row, three-column grid holding a coloured state
 * dot, name, title and day text, with context actions for Decline and Approve. Every value comes
 * from bindings by property path, so the cell shows data only when its BindingContext exposes
 * those names. Nothing is read or changed in code after construction.
 */
namespace Bravatec.Xamarin.Shell
{
    using global::Xamarin.Forms;
    using EventApprovalObjectInfo = Bravatec.Xamarin.Forms.EventsListItem;

    public class ListViewEventsApproval : ViewCell
    {
        public ListViewEventsApproval()
        {
            // Column 0 is fixed at 55 units for the state dot. Column 1 takes the remaining width
            // for the text, and column 2 sizes to the day text. Both rows share the height
            // equally.
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                }
            };
            // This binding uses a string path rather than nameof, so renaming the source property
            // is not caught at compile time and the default background stays.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "GridBackgroundColor");

            Button backgroundIcon = new Button()
            {
                HeightRequest = 10,
                WidthRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            backgroundIcon.SetBinding(VisualElement.BackgroundColorProperty, nameof(EventApprovalObjectInfo.StateColor));
            // The arguments are left 0, right 1, top 0 and bottom 2, with the end values
            // exclusive. The dot sits in column 0 across both rows, so it is centred in the whole
            // cell.
            grid.Children.Add(backgroundIcon, 0, 1, 0, 2);

            // The name is bottom-aligned in row 0 and the title is top-aligned in row 1, so the
            // two single-line labels sit close around the row boundary. Long text is cut with an
            // ellipsis.
            Label description = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            description.SetBinding(Label.TextProperty, nameof(EventApprovalObjectInfo.PendingName));
            description.SetBinding(Label.TextColorProperty, nameof(EventApprovalObjectInfo.TextColor));
            grid.Children.Add(description, 1, 0);

            Label title = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            title.SetBinding(Label.TextProperty, nameof(EventApprovalObjectInfo.TitleText));
            title.SetBinding(Label.TextColorProperty, nameof(EventApprovalObjectInfo.TextColor));
            grid.Children.Add(title, 1, 1);

            Label dateTime = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            dateTime.SetBinding(Label.TextProperty, nameof(EventApprovalObjectInfo.PendingDay));
            dateTime.SetBinding(Label.TextColorProperty, nameof(EventApprovalObjectInfo.TextColor));
            // The day text spans both rows of column 2, with an 8-unit right margin.
            grid.Children.Add(dateTime, 2, 3, 0, 2);

            BoxView spacingBox = new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("F0F0F0"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            // The box covers all three columns of row 1 and is one unit high and end-aligned,
            // forming a divider along the bottom edge.
            grid.Children.Add(spacingBox, 0, 3, 1, 2);
            View = grid;

            var menuOption = new MenuItem
            {
                ClassId = title.ClassId,
                IsDestructive = true,
                Text = "Decline",
            };
            // The command comes from the cell's binding context, so the bound item handles the
            // decline.
            menuOption.SetBinding(MenuItem.CommandProperty, "DeclineItem");
            ContextActions.Add(menuOption);

            var menuOption2 = new MenuItem
            {
                ClassId = title.ClassId,
                IsDestructive = false,
                Text = "Approve",
            };
            menuOption2.SetBinding(MenuItem.CommandProperty, "ApproveItem");
            ContextActions.Add(menuOption2);
        }
    }
}

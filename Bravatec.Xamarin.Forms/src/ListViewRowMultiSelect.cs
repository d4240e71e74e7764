/*
 * Builds a list row for multi-select message lists: a coloured strip, a checkbox, sender and
 * subject labels, a fixed-width date column, a bottom separator and a Delete context action. The
 * constructor creates all views at once and sets the result as the cell's View. Text, colours and
 * commands come from bindings to the row's BindingContext, the item the ListView assigns to each
 * cell.
 */
namespace Bravatec.Xamarin.Forms
{
    using Bravatec.Xamarin.Forms.Controls;

    using global::Xamarin.Forms;

    /// <summary>
    /// Modified message row for multi-select
    /// </summary>
    /// <seealso cref="global::Xamarin.Forms.ViewCell"/>
    public class ListViewRowMultiSelect : ViewCell
    {
        private Command _onCheck = null;
        /// <summary>
        /// Gets or sets the check command.
        /// </summary>
        public Command OnCheck
        {
            get { return this._onCheck; }
            set { this._onCheck = value; }
        }

        private Command _onUncheck = null;
        /// <summary>
        /// Gets or sets the Uncheck command.
        /// </summary>
        public Command OnUncheck
        {
            get { return this._onUncheck; }
            set { this._onUncheck = value; }
        }

        /// <summary>
        /// Assigned once by the constructor; setting it later does not change what is shown,
        /// because row_layout still holds the first instance.
        /// </summary>
        private global::Xamarin.Forms.StackLayout _rowStack;
        /// <summary>
        /// Gets or sets the row stack.
        /// </summary>
        public StackLayout RowStack
        {
            get { return this._rowStack; }
            set { this._rowStack = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewRowMultiSelect"/> class.
        /// </summary>
        public ListViewRowMultiSelect ()
        {
            // Font size is 13 on Android and 15 elsewhere; long sender text wraps to at most two
            // lines and is then cut at the end. The Black colour applies only until the TextColour
            // binding supplies a value.
            Label sender_label = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.RuntimePlatform == "Android" ? 13 : 15,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Binding paths are resolved against the item, so its property names must match these
            // strings exactly.
            sender_label.SetBinding(Label.TextProperty, "SenderText");
            sender_label.SetBinding(Label.TextColorProperty, "TextColour");

            Label title_label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            title_label.SetBinding(Label.TextProperty, "MessageTitle");
            title_label.SetBinding(Label.TextColorProperty, "SubjectTextColour");

            Grid mid_grid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 3
            };

            // Two Auto rows let each label take its own measured height, with 3 units between
            // them; the sender goes in row 0 and the title in row 1.
            mid_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mid_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mid_grid.Children.Add(sender_label);
            mid_grid.Children.Add(title_label, 0, 1);

            BoxView colour_strip = new BoxView { WidthRequest = 10 };
            // A 10-unit-wide strip tinted by the item's BackgroundColour.
            colour_strip.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");

            Checkbox checkbox = new Checkbox
            {
                HeightRequest = 25,
                WidthRequest = 25,
                IsEnabled = true,
            };

            // Children are laid out left to right in this order: strip, checkbox, text grid, with
            // 15 units between each.
            this.RowStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { colour_strip, checkbox, mid_grid },
                Spacing = 15,
                BackgroundColor = Color.White
            };

            // layout
            Grid row_layout = new Grid
            {
                ColumnSpacing = 1,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) }
                }
            };

            // RowStack fills column 0, which takes whatever width is left after column 1's fixed
            // 70 units.
            row_layout.Children.Add(this.RowStack);
            // The white box fills the date column behind the date label, which is added afterwards
            // and so is drawn on top.
            row_layout.Children.Add(new BoxView { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill }, 1, 0);

            Label date_label = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                FontSize = 13,
                Margin = new Thickness(4, 0, 10, 0),
            };
            date_label.SetBinding(Label.TextProperty, "DateTimeText");
            row_layout.Children.Add(date_label, 1, 0);

            // Spans both columns (0 to 2) in row 0; with height 1 and VerticalOptions End it sits
            // at the bottom as a separator line.
            row_layout.Children.Add(
                new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, HeightRequest = 1, BackgroundColor = Color.LightGray },
                0, 2, 0, 1);

            this.View = row_layout;

            var tap_recognizer = new TapGestureRecognizer();
            checkbox.GestureRecognizers.Add(tap_recognizer);
            // This binds to an OnCheck command on the item, not to this cell's OnCheck property.
            tap_recognizer.SetBinding(TapGestureRecognizer.CommandProperty, "OnCheck");

            // android only
            if (Device.RuntimePlatform == "Android")
            {
                // On Android a tap on the text grid runs the item's OpenMessageTap command.
                var tap_select = new TapGestureRecognizer();
                mid_grid.GestureRecognizers.Add(tap_select);
                tap_select.SetBinding(TapGestureRecognizer.CommandProperty, "OpenMessageTap");
            }

            // The Delete action is marked destructive and takes its ClassId from title_label,
            // which this constructor does not set.
            var del_item = new MenuItem
            {
                ClassId = title_label.ClassId,
                IsDestructive = true,
                Text = "Delete"
            };

            del_item.SetBinding(MenuItem.CommandProperty, "ArchiveItem");

            // Context actions appear on long press or swipe, depending on the platform.
            this.ContextActions.Add(del_item);
        }
    }
}

using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// ViewCell used in ListView to form rows within ViewController
    /// </summary>
    public class ListViewRowRecipients : ViewCell
    {
        /// <summary>
        /// Holds the same contentStack instance the grid displays, so children added to RowStack
        /// appear in the row.
        /// </summary>
        public StackLayout RowStack { get; set; }

        /// <summary>
        /// Empty constructor. All meaningful parameters should be passed using Bindings. All option parameters should be parameterless functions defined in parent page and passed as Bindings too
        /// </summary>
        public ListViewRowRecipients()
        {
            Label labelName = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // FormattedText is bound rather than Text, so TitleTextFormatted must be a
            // FormattedString.
            labelName.SetBinding(Label.FormattedTextProperty, "TitleTextFormatted");
            labelName.SetBinding(Label.TextColorProperty, "TextColour");

            //boxView is the colored square on the left hand side of the label
            BoxView boxView = new BoxView { WidthRequest = 10 };
            boxView.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");

            //contentStack contains the contents of this row - square colour to the left, text to the right
            StackLayout contentStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { boxView, labelName },
                Spacing = 20,
                BackgroundColor = Color.White
            };

            //RowStack is our standard field. The contentStack is stored here, and the delete icon is added to it if required
            RowStack = contentStack;

            // With a single star column, RowStack and dividerBox both land in column 0, row 0. The
            // divider therefore overlays the row's bottom edge instead of adding height.
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    RowStack
                }
            };

            //Add divider line underneath this row
            BoxView dividerBox = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            grid.Children.Add(dividerBox);

            View = grid;
        }
        //This should never happen with a ViewCell, as there are no real properties to bind to, just an empty ViewCell
        private static void HandleCellProperyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Exceptions are caught and discarded, so callers never see a failure from this
            // handler.
            try
            {
                ListViewRow control = bindable as ListViewRow;
                // Nothing to do when there is no stack to change or when both values are null.
                if (control == null || control.RowStack == null || (oldValue == null && newValue == null))
                    return;

                //If we relinked and the newValue is null, look for the oldValue and remove it if found
                if (newValue == null && oldValue != null)
                {
                    // The old view is removed only if it is still a child, so a repeated call with
                    // a null newValue does nothing more.
                    View oldView = oldValue as View;
                    if (oldView != null && control.RowStack.Children.Contains(oldView))
                        control.RowStack.Children.Remove(oldView);

                    return;
                }

                //Otherwise, add the new value to the RowStack
                View view = newValue as View;
                // Values that are not a View are ignored.
                if (view == null)
                    return;

                //Add it to the last position in the stack
                control.RowStack.Children.Add(view);
            }
            catch
            {

            }
        }
    }
}

/*
 * Builds a list row that shows one item as a coloured status strip, two lines of text, a points
 * score and a three-part bar. The whole view tree is built once in the constructor, and every
 * visible value comes from bindings against the row's binding context, which has to expose the
 * properties named through Marker plus one called "BackgroundColour". The two text labels also
 * handle binding-context changes: they rebind their text to the new item and cut it down to a
 * fixed length, so a reused cell shows the current item's text in shortened form. A thin
 * bound-colour divider across the bottom of the row separates it from the next one.
 */
using Bravatec.Xamarin.Forms.MarkupExtensions;
using System;
using Bravatec.Xamarin.Forms.Controls;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A ViewCell that has no state or members of its own; everything it shows depends on the item
    /// the list assigns as its binding context.
    /// </summary>
    public class ListViewTaskSheetViewCell : ViewCell
    {
        /// <summary>
        /// All layout and all bindings are set here, so any change to the row's structure or to the
        /// property names it reads has to be made in this constructor.
        /// </summary>
        public
        ListViewTaskSheetViewCell()
        {
            // The outer grid has a single star column, so its one child takes the full width of
            // the cell.
            View = new Grid
            {
                ColumnDefinitions = {
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                    },
                Children = {
                                new Grid
                                {
                                    // This middle grid adds 2.5 units of padding above and below,
                                    // asks for a height of at least 60, and holds the content in
                                    // one auto-sized row centred both ways.
                                    Padding = new Thickness(0, 2.5),
                                    ColumnDefinitions = {
                                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                                                        },
                                    RowDefinitions = {
                                            new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }
                                                      },
                                    MinimumHeightRequest = 60,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        new Grid
                                        {
                                            // The inner grid takes the row's bound background
                                            // colour and splits the width into a 10-unit status
                                            // strip and star columns weighted 0.5, 0.3 and 0.2,
                                            // with 10 units between columns. For a width of 400,
                                            // the strip and the three gaps use 40 units, so the
                                            // remaining 360 are shared as about 180 for the text,
                                            // 108 for the points and 72 for the bar. The
                                            // bound-colour divider spans all four columns.
                                            Padding = new Thickness(0, 0, 0, 0),
                                            RowSpacing = 0,
                                            ColumnSpacing = 10,
                                            ColumnDefinitions = {
                                                        new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)},
                                                        new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) },
                                                        new ColumnDefinition { Width = new GridLength (0.3, GridUnitType.Star) },
                                                        new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) }
                                                    },
                                            Children =
                                            {
                                                new BoxView
                                                {
                                                }
                                                .BindingBackgroundColor(nameof(Marker.StatusColor)),
                                                //topBottom
                                                new Grid
                                                {
                                                    RowSpacing = 3,
                                                    Margin = new Thickness(0, 5),
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    ColumnDefinitions = {
                                                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                                                                        },
                                                    RowDefinitions = {
                                                            new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                                                            new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }
                                                                  },
                                                    Children =
                                                    {
                                                        new Label
                                                        {
                                                            // This is the top, bold line of text. Its grey
                                                            // colour is only a default, because the binding to
                                                            // the item's text colour just below replaces it.
                                                            TextColor = Color.FromHex("666666"),
                                                            VerticalOptions = LayoutOptions.Center,
                                                            FontSize = 16,
                                                            FontAttributes = FontAttributes.Bold
                                                        }
                                                        .BindingText(nameof(Marker.RowTopText))
                                                        .BindingTextColour(nameof(Marker.TextColour))
                                                        .WhenBindingContextChanged((sender, e) => {
                                                            // The handler runs each time the cell gets a new
                                                            // binding context, for example when the list reuses
                                                            // the cell for another item.
                                                            Label lbl = (Label)sender;
                                                            // The text binding is set again before shortening.
                                                            // The assignment of the shortened text further down
                                                            // replaces the bound value, so without this step a
                                                            // reused cell would not pick up the new item's text.
                                                            lbl.SetBinding(Label.TextProperty, nameof(Marker.RowTopText));
                                                            // Null or empty text is left as the binding set it,
                                                            // and the label is not marked as modified.
                                                            if (string.IsNullOrEmpty(lbl.Text))
                                                                return;
                                                            var txt = lbl.Text;
                                                            // A text of up to 20 characters is shown unchanged;
                                                            // a longer one is shortened to about that length,
                                                            // counting the ellipsis.
                                                            var maxChar = 20;
                                                            if (txt.Length > maxChar)
                                                            {
                                                                // Sixteen characters are kept (20 minus 4), trailing
                                                                // spaces are trimmed, and "..." is added. A
                                                                // 25-character title becomes at most 19 characters;
                                                                // if character 16 is a space, the trim makes the
                                                                // result shorter still.
                                                                txt = txt.Substring(0, maxChar - 4).Trim() + "...";
                                                            }
                                                            // The label gets the shortened or unchanged text and
                                                            // is then tagged with a ClassId marker, so other
                                                            // code can tell that its text was set by this
                                                            // handler.
                                                            lbl.Text = txt;
                                                            ((Label)sender).ClassId = "MODIFIED_TEXT";
                                                        }),
                                                        new Label{
                                                            TextColor = Color.FromHex("666666"),
                                                            Margin = new Thickness(0, 0, 0, 0),
                                                            VerticalOptions = LayoutOptions.Center,
                                                            FontSize = 14,
                                                        }
                                                        .BindingText(nameof(Marker.RowBottomText))
                                                        .WhenBindingContextChanged((sender, e) => {
                                                            // The second line follows the same steps as the top
                                                            // label, with a larger limit and a smaller, non-bold
                                                            // font. It is placed in row 1 of the two-row text
                                                            // grid.
                                                            Label lbl = (Label) sender;
                                                            // Rebinding here keeps the second line tied to the
                                                            // current item's bottom text before the shortened
                                                            // value is assigned below.
                                                            lbl.SetBinding(Label.TextProperty, nameof(Marker.RowBottomText));
                                                            // When the bottom text is missing or empty, the
                                                            // handler returns, so no shortening is done and no
                                                            // ClassId is set.
                                                            if (string.IsNullOrEmpty(lbl.Text))
                                                                return;
                                                            var txt = lbl.Text;
                                                            // The bottom line may have up to 64 characters
                                                            // before it is cut.
                                                            var maxChar = 64;
                                                            if (txt.Length > maxChar)
                                                            {
                                                                // Sixty characters are kept before "..." is
                                                                // appended. For example, a 70-character description
                                                                // becomes the first 60 characters, trimmed, plus
                                                                // "...", which is at most 63 characters.
                                                                txt = txt.Substring(0, maxChar - 4).Trim() + "...";
                                                            }
                                                            // This assignment replaces the bound text with the
                                                            // shortened copy, and the label is then tagged the
                                                            // same way as the top line.
                                                            lbl.Text = txt;
                                                            ((Label)sender).ClassId = "MODIFIED_TEXT";
                                                        })
                                                        .BindingTextColour(nameof(Marker.TextColour))
                                                        .SetGridPosition(rowIndex: 1),
                                                    }
                                                }.SetGridPosition(1, 0),
                                                new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.End,
                                                    Spacing = 0,
                                                    Children =
                                                    {
                                                        new Label
                                                        {
                                                            // The current points are bold and coloured with the
                                                            // item's status colour, matching the strip at the
                                                            // left edge. The "/" separator and the maximum
                                                            // points use the item's normal text colour. The
                                                            // three labels sit next to each other with no
                                                            // spacing, right-aligned in column 2. Column 3 then
                                                            // shows a bar 14 units high with 10 units of padding
                                                            // on the right. The bar is made of three boxes whose
                                                            // column widths and colours all come from the item,
                                                            // so the item sets how the bar is split.
                                                            TextColor = Color.FromHex("666666"),
                                                            VerticalOptions = LayoutOptions.Center,
                                                            FontSize = 16,
                                                            FontAttributes = FontAttributes.Bold
                                                        }
                                                        .BindingText(nameof(Marker.CurrentPoints))
                                                        .BindingTextColour(nameof(Marker.StatusColor)),
                                                        new Label
                                                        {
                                                            TextColor = Color.FromHex("666666"),
                                                            VerticalOptions = LayoutOptions.Center,
                                                            Text = "/",
                                                            FontSize = 14
                                                        }
                                                        .BindingTextColour(nameof(Marker.TextColour)),
                                                        new Label
                                                        {
                                                            TextColor = Color.FromHex("666666"),
                                                            VerticalOptions = LayoutOptions.Center,
                                                            FontSize = 14,
                                                        }
                                                        .BindingText(nameof(Marker.MaxPoints))
                                                        .BindingTextColour(nameof(Marker.TextColour))
                                                    }
                                                }.SetGridPosition(2, 0),
                                                new Grid
                                                {
                                                    HeightRequest = 14,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Padding = new Thickness(0, 0, 10, 0),
                                                    RowSpacing = 0,
                                                    ColumnSpacing = 0,
                                                    ColumnDefinitions =
                                                    {
                                                        new ColumnDefinition().BindingWidth(nameof(Marker.Col1Width)),
                                                        new ColumnDefinition().BindingWidth(nameof(Marker.Col2Width)),
                                                        new ColumnDefinition().BindingWidth(nameof(Marker.Col3Width)),
                                                    },
                                                    Children =
                                                    {
                                                        new BoxView
                                                        {
                                                        }
                                                        .BindingBackgroundColor(nameof(Marker.Col1Colour)),
                                                        new BoxView
                                                        {
                                                        }
                                                        .BindingBackgroundColor(nameof(Marker.Col2Colour))
                                                        .SetGridPosition(1, 0),
                                                        new BoxView
                                                        {
                                                        }
                                                        .BindingBackgroundColor(nameof(Marker.Col3Colour))
                                                        .SetGridPosition(2, 0),
                                                    }
                                                }.SetGridPosition(3,0),
                                                new BoxView
                                                {
                                                    HeightRequest = 1,
                                                    VerticalOptions = LayoutOptions.End
                                                }
                                                .Span(colSpan: 4)
                                                .BindingBackgroundColor(nameof(Marker.DividerColour))
                                            }
                                        }
                                        .BindingBackgroundColor("BackgroundColour")
                                        .SetGridPosition(rowIndex:0)
                                        
                                    }
                                },
                },
            };
        }
    }
}

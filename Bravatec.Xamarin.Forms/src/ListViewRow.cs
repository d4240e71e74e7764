/*
 * Builds a plain white list cell: a horizontal stack of two black 17-point, tail-truncated labels
 * bound to Title and FullName. A bound item without one of these properties leaves that label
 * empty, so one cell type serves rows that carry either.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// ViewCell used in ListView to form a plain row: a survey section shows its Title, a user their FullName
    /// </summary>
    public class ListViewRow : ViewCell
    {
        /// <summary>
        /// Public and settable, but View is assigned only once in the constructor, so setting a new
        /// stack later does not change what the cell shows.
        /// </summary>
        public StackLayout RowStack { get; set; }

        public ListViewRow()
        {
            Label labelTitle = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelTitle.SetBinding(Label.TextProperty, "Title");

            // FillAndExpand lets the name take the leftover width while the title keeps its
            // natural size.
            Label labelName = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelName.SetBinding(Label.TextProperty, "FullName");

            RowStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { labelTitle, labelName },
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.White
            };

            View = RowStack;
        }
    }
}

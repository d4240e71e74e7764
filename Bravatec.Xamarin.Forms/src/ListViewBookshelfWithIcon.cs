/*
 * List row cell showing a cached icon and a title of up to two lines side by side, with a thin
 * light-gray divider along the bottom. Its bindings read IconUrl, ShowIcon, TitleText, TextColour,
 * BackgroundColour and RightIcon from each row's binding context. When RightIcon changes,
 * HandleCellProperyChanged swaps that view in at the end of RowStack, so RowStack must exist
 * before a value arrives.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class ListViewBookshelfWithIcon : ViewCell
    {
        public const int IconSize = 38;

        public static readonly BindableProperty RightIconProperty =
            BindableProperty.Create<ListViewBookshelfWithIcon, View>(p => p.RightIcon, default(View), BindingMode.TwoWay, propertyChanged: HandleCellProperyChanged);

        public View RightIcon {
            get { return (View)GetValue(RightIconProperty); }
            set { SetValue(RightIconProperty, value); }
        }

        public StackLayout RowStack { get; set; }

        public ListViewBookshelfWithIcon()
        {
            var grid = new Grid();

            // Binds RightIcon to the context's RightIcon path, so each item supplies its own
            // trailing view and each change runs the handler.
            this.SetBinding<ListViewBookshelfWithIcon>(RightIconProperty, cell => cell.RightIcon, BindingMode.TwoWay);

            // Decodes the image at 38 units instead of full size, which keeps memory down across
            // long lists.
            var iconView = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                DownsampleWidth = IconSize,
                DownsampleHeight = IconSize,
                DownsampleToViewSize = true
            };
            iconView.SetBinding(CachedImage.SourceProperty, "IconUrl");
            iconView.SetBinding(VisualElement.IsVisibleProperty, "ShowIcon");

            iconView.WidthRequest = iconView.HeightRequest = IconSize;

            var titleView = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5, 5, 5),
                FontSize = 15,
                MaxLines = 2
            };
            titleView.SetBinding(Label.TextProperty, "TitleText");
            titleView.SetBinding(Label.TextColorProperty, "TextColour");

            var layout = new StackLayout();
            layout.Orientation = StackOrientation.Horizontal;
            layout.VerticalOptions = LayoutOptions.Center;
            layout.Children.Add(iconView);
            layout.Children.Add(titleView);

            // Kept as a property because the change handler adds and removes the right icon inside
            // this stack.
            RowStack = layout;
            RowStack.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

            grid.Children.Add(RowStack);

            // Shares the grid's single cell with RowStack and sits at its bottom edge, drawing a
            // 1-unit separator under the row.
            BoxView boxView = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.LightGray
            };

            grid.Children.Add(boxView);

            View = grid;
        }

        private static void HandleCellProperyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var cell = (ListViewBookshelfWithIcon)bindable;
                if (oldValue == null && newValue == null)
                {
                    return;
                }

                // A value that arrives before the constructor assigns RowStack is dropped here.
                if (cell == null || cell.RowStack == null)
                {
                    return;
                }

                // Clearing RightIcon removes the previous view if it is still in the stack.
                if (newValue == null && oldValue != null && oldValue is View && cell.RowStack.Children.Contains((View)oldValue))
                {
                    cell.RowStack.Children.Remove((View)oldValue);
                    return;
                }

                // Replaces the old icon and appends the new one after the title; a non-View value
                // changes nothing, and any exception is swallowed.
                if (newValue is View)
                {
                    if (oldValue is View && cell.RowStack.Children.Contains((View)oldValue))
                    {
                        cell.RowStack.Children.Remove((View)oldValue);
                    }
                    cell.RowStack.Children.Add((View)newValue);
                    return;
                }
            }
            catch
            {
            }
        }
    }
}

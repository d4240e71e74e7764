/*
 * Builds a three-column list row from bindings: an icon in a padded frame, a title filling the
 * middle and a right-aligned description sized to its text. A date label spans the whole row when
 * ShowDate is set, and a divider runs along the bottom. A bindable RightIcon property feeds a
 * change handler that adds views to RowStack or removes them from it, so the handler has an effect
 * only after a caller assigns RowStack. The cell also binds RightIcon to a RightIcon path on its
 * own binding context, so a view supplied by the context flows into the handler.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewRowWithIconMoreText : ViewCell
    {
        #region Properties

        /// <summary>
        /// The default value is null and the binding mode is two-way. Every change runs
        /// HandleCellProperyChanged with the old and new values.
        /// </summary>
        public static readonly BindableProperty RightIconProperty = BindableProperty.Create<ListViewRowWithIconMoreText, View>(p => p.RightIcon, (View)null, BindingMode.TwoWay, null, HandleCellProperyChanged, null, null, null);

        public View RightIcon
        {
            get => (View)GetValue(RightIconProperty);
            set => SetValue(RightIconProperty, value);
        }

        /// <summary>
        /// The constructor does not set this property, and while it is null the change handler
        /// returns without doing anything.
        /// </summary>
        public StackLayout RowStack { get; set; }

        public const int IconSize = 38;
        #endregion
        #region Constructor
        public ListViewRowWithIconMoreText()
        {
            Grid rootGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (55) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) }
                }
            };
            rootGrid.SetBinding(Grid.BackgroundColorProperty, "BackgroundColour");

            // The expression resolves to the path RightIcon on the cell's binding context. Setting
            // the context therefore pushes its view into RightIcon and through the change handler.
            this.SetBinding<ListViewRowWithIconMoreText>(RightIconProperty, cell => cell.RightIcon, BindingMode.TwoWay);

            #region When there is a Date
            Label dateLabel = new Label()
            {
                TextColor = Color.FromHex("515151"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            dateLabel.SetBinding(Label.TextProperty, "FullDate");
            dateLabel.SetBinding(Label.IsVisibleProperty, "ShowDate");

            // The span runs from left 0 to an exclusive right of 3, so the date covers all three
            // columns of the single row.
            rootGrid.Children.Add(dateLabel, 0, 3, 0, 1);
            #endregion

            #region When no date
            // Downsampling to 54 dips matches the 54 by 54 size requested below, so decoded
            // bitmaps are no larger than drawn. TimeSpan(0, 0, 40) keeps cached entries for 40
            // seconds, and the int.MinValue cast gives the lowest loading priority.
            CachedImage icon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                DownsampleWidth = 54,
                DownsampleHeight = 54,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                LoadingDelay = 10,
                LoadingPriority = (LoadingPriority)int.MinValue,
                CacheDuration = new TimeSpan(0, 0, 40)
            };
            icon.SetBinding(CachedImage.SourceProperty, new Binding("IconUrl"));
            icon.WidthRequest = icon.HeightRequest = 54;
            Frame avatarFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = 3,
                Content = icon
            };

            // Once IconPadding is present on the context, the binding overrides the fixed padding
            // of 3.
            avatarFrame.SetBinding(Frame.PaddingProperty, new Binding("IconPadding"));

            // Added with no position, the frame lands in column 0, which has a fixed width of 55.
            rootGrid.Children.Add(avatarFrame);
            avatarFrame.SetBinding(Frame.IsVisibleProperty, "ShowDefault");

            Label title = new Label()
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            title.SetBinding(Label.TextProperty, "TitleText");
            title.SetBinding(Label.TextColorProperty, "TitleTextColour");

            rootGrid.Children.Add(title, 1, 0);
            title.SetBinding(Frame.IsVisibleProperty, "ShowDefault");

            Label descriptionLabel = new Label()
            {
                TextColor = Color.FromHex("666666"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 20, 0)
            };
            descriptionLabel.SetBinding(Label.TextProperty, "DescriptionText");
            descriptionLabel.SetBinding(Label.TextColorProperty, "DescriptionTextColour");

            // Column 2 is auto-sized, so it grows to fit the description. The 20-unit right margin
            // keeps the text off the edge, and the title column takes whatever width remains.
            rootGrid.Children.Add(descriptionLabel, 2, 0);
            descriptionLabel.SetBinding(Frame.IsVisibleProperty, "ShowDefault");
            #endregion

            BoxView divider = new BoxView()
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Unlike the date and default views, the divider has no visibility binding, so it
            // shows in both layouts.
            divider.SetBinding(BoxView.BackgroundColorProperty, "DividerColour");
            rootGrid.Children.Add(divider, 0, 3, 0, 1);


            View = rootGrid;
        }

        static void HandleCellProperyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var cell = (ListViewRowWithIconMoreText)bindable;
                // The handler returns early when no stack is attached or when the value changes
                // between nulls, so nothing is added or removed.
                if (cell == null || cell.RowStack == null || (oldValue == null && newValue == null))
                    return;
                // Clearing the property removes the previous view, but only if that view is still
                // a child of RowStack.
                if (newValue == null && oldValue != null && oldValue is View && cell.RowStack.Children.Contains((View)oldValue))
                {
                    cell.RowStack.Children.Remove((View)oldValue);
                    return;
                }
                if (!(newValue is View))
                    return;
                // A new View is appended to the end of RowStack, and any exception raised during
                // the update is caught and ignored.
                cell.RowStack.Children.Add((View)newValue);
            }
            catch { }
        }
        #endregion
    }
}

/*
 * Defines a menu page for OtherData entries, the entry model itself and the cell template that
 * draws an entry. The page constructor applies the data manager's background, navigation bar and
 * title options. It then sets up a ListView with OtherDataListViewTemplate and a tap handler, and
 * sets the page content to a grid holding a "No data to display!" label. OtherTap turns a tapped
 * entry into either a pushed page or an opened URI, after a confirmation prompt when the entry
 * asks for one. The template binds its label and colours to OtherData properties by name.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class Others: MenuContainerPage
    {
        DataManager DataManager;

        public Others(DataManager dataManager): base(false)
        {
            DataManager = dataManager;
			
            if(DataManager.Options.BackgroundImage != null){
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The title falls back to "Others" when PageTitles is null or lacks that key.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Others") ? DataManager.Options.PageTitles["Others"] : "Others";
			
            var g_Container = new Grid();

            var l_NoResults = new Label
            {
                Text = "No data to display!",
            };

            var lv_Others = new ListView
            {
                RowHeight = 46,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            // With a background image the list is made transparent, so the image shows through
            // instead of the white default.
            if(DataManager.Options.BackgroundImage != null)
                lv_Others.BackgroundColor = Color.Transparent;

            lv_Others.ItemTemplate = new DataTemplate(typeof(OtherDataListViewTemplate));
            lv_Others.ItemTapped += OtherTap;
			
            g_Container.Children.Add(l_NoResults, 0, 0);

            Content = g_Container;
        }

        async void OtherTap(object sender, EventArgs args)
        {
            // The item is read before the selection is cleared, so clearing cannot lose it;
            // clearing keeps the row from staying highlighted.
            var selected = (sender as ListView).SelectedItem;

            (sender as ListView).SelectedItem = null;

            // Any tapped item that is not OtherData is ignored.
            if (!(selected is OtherData))
                return;

            var data = (OtherData)selected;
            var failed = false;

            // ConfirmNavigation defaults to true, so the prompt appears unless an entry turns it
            // off, and choosing Cancel skips navigation.
            if (data.ConfirmNavigation)
            {
                if (!await DisplayAlert("Notice", $"Are you sure you want to navigate to {data.DisplayName}?", "Yes", "Cancel"))
                {
                    failed = true;
                }
            }

            if (!failed)
            {

                // NavigatePage wins over NavigateUri when both are set; with neither set, the tap
                // does nothing.
                if (data.NavigatePage != null)
                {
                    await Navigation.PushAsync(data.NavigatePage);
                }
                else if (data.NavigateUri != null)
                {
                    Device.OpenUri(data.NavigateUri);
                }
            }
        }
    }

    public class OtherData
    {
        /// <summary>
        /// Starts as an empty string rather than null, so the bound label text starts out empty
        /// rather than null.
        /// </summary>
        string _displayName = "";

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public Page NavigatePage { get; set; }
        public Uri NavigateUri { get; set; }

        bool _confirmNavigation = true;

        public bool ConfirmNavigation
        {
            get { return _confirmNavigation; }
            set { _confirmNavigation = value; }
        }

        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
    }

    public class OtherDataListViewTemplate : ViewCell
    {
        public OtherDataListViewTemplate()
        {
            var l_Name = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            // These bindings name OtherData properties as strings, so renaming those properties
            // silently breaks the cell.
            l_Name.SetBinding(Label.TextProperty, "DisplayName");
            l_Name.SetBinding(Label.TextColorProperty, "TextColour");

            var g_Container = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 0),
                RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    }
            };

            g_Container.Children.Add(l_Name);

            // The transparent 10-wide spacer indents the text inside the coloured row, on top of
            // the inner grid's 20-unit padding.
            var bv_EmptyView = new BoxView
            {
                WidthRequest = 10,
                BackgroundColor = Color.Transparent,
            };

            var stl_Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                        {
                            bv_EmptyView,
                            g_Container
                        }
            };

            stl_Content.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            
            var gr_Content = new Grid
            {
                Children =
                {
                    stl_Content,
                },
            };

            // Added to the same single-cell grid as the content, this 1-high separator overlays
            // the row's bottom edge instead of stacking below it.
            var bv_Separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
            };

            bv_Separator.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");

            gr_Content.Children.Add(bv_Separator);

            View = gr_Content;
        }
    }
}

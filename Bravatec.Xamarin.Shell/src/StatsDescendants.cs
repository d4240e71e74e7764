/*
 * Builds and drives a page that shows, for one chosen user and that user's descendants, one row
 * per person with position, site, division, failed-course count and a status cell per product,
 * plus a horizontal strip of summary cards above. The constructor lays out the grids, wires the
 * search, clear and scroll handlers, and then waits until DataManager.l_ProductsUsed has entries
 * before asking for the summary and the first page of stats. Loading runs as a chain of callbacks:
 * the hierarchy user list, then any missing site, division or position lookups, then a paged stats
 * query. MobileHierarchyStatsQueryCompleted turns that result into ParentMIRIVOCombinedDescendants
 * records, which DrawDescStats and DrawUserStack render. More rows are fetched page by page as the
 * body scrolls down, and more product columns are added window by window as the stats scroll
 * right, with i_CurrentPageIndex, i_Skip and i_Take shared between these paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Windows.Input;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Descendants stats page.
	/// </summary>
	public class StatsDescendants : MenuContainerPage
	{
		/// <summary>
		/// Shared service object that supplies options, session id, data access and the cached
		/// lookup lists (products, sites, divisions, positions). Every query and drawing step on
		/// this page reads from it.
		/// </summary>
		private DataManager DataManager;
        /// <summary>
        /// Held as object; the constructor only adds the navigation buttons when it is a Stats
        /// page.
        /// </summary>
        private object p_ParentPage;
		private ActivityIndicator ai_Loading;
        /// <summary>
        /// User whose descendants are shown. A value of 0 means none chosen yet, and
        /// LoadDescLoggedInUserStats replaces 0 with the logged-in user's id. This user's own row
        /// is drawn first and is handled separately when product columns are added.
        /// </summary>
        private int i_CurrentMultiUserId;
        private Label lbl_NoStatsMsg;
        /// <summary>
        /// Zero-based page of descendant rows last requested; CombinedStatsProductsQuery combines
        /// it with i_PageSize to build the row range.
        /// </summary>
        private int i_CurrentPageIndex;
        private bool b_MoreThanOnePageOfData;
        /// <summary>
        /// True while the last response held a full page, so reaching the bottom of the body scroll
        /// may request the next page.
        /// </summary>
        private bool b_MoreDataToLoad;
        private bool b_QueryRunning;
        private bool b_ClearingSearch;
        private StackLayout sl_ItemsList;
        private StackLayout sl_Summary;
        private List<MultiUser> l_Users;
        /// <summary>
        /// Every record received for the current user across all pages so far; the horizontal
        /// column loader walks this list to extend every drawn row.
        /// </summary>
        private List<ParentMIRIVOCombinedDescendants> l_AllParentRawData = new List<ParentMIRIVOCombinedDescendants>();
        /// <summary>
        /// Only the records from the latest response; DrawDescStats draws just these, so earlier
        /// pages are not redrawn when a new page arrives.
        /// </summary>
        private List<ParentMIRIVOCombinedDescendants> l_ParentRawData = new List<ParentMIRIVOCombinedDescendants>();
        private StackLayout sl_DescendantStats;
        private Grid g_DescendantsStats;
        private StackLayout sl_DescendantsNames;
        private StackLayout sl_HeaderStats;
        private Grid g_Main;
        /// <summary>
        /// Rows per page: 35 on iOS or on any tablet, 20 on other phones. With 20, page 0 asks for
        /// rows 1 to 20 and page 1 asks for rows 21 to 40.
        /// </summary>
        private int i_PageSize = Device.RuntimePlatform == "iOS" ? 35 : Device.Idiom == TargetIdiom.Tablet ? 35 : 20;
        /// <summary>
        /// Number of product columns already passed over. The header draws products from i_Skip
        /// onward, while a data row draws every product up to i_Skip + i_Take.
        /// </summary>
        private int i_Skip = 0;
        /// <summary>
        /// Width of one window of product columns: 40 on tablets, 25 otherwise.
        /// </summary>
        private int i_Take = Device.Idiom == TargetIdiom.Tablet ? 40 : 25;
        /// <summary>
        /// Guard set while a timer is adding a window of product columns, so further horizontal
        /// scroll events don't start a second window at the same time.
        /// </summary>
        private bool DrawingMoreProducts;
        private Grid g_Overlay;
        /// <summary>
        /// Set again by LoadDescStats when ClearSearch is true. The next completed query reads it
        /// once to record whether the first response was exactly one page long.
        /// </summary>
        private bool b_FirstLoadForUser = true;
        /// <summary>
        /// When true, the lookup callbacks skip starting the first stats query. It becomes true
        /// when a query for page 0 is issued, or when LoadDescLoggedInUserStats is asked to reload
        /// the user already shown.
        /// </summary>
        private bool CalledFirstQuery;
        private string s_Mode = "";
        private Entry e_Search;
        /// <summary>
        /// Starts as an empty summary and is replaced by the first item the summary call returns;
        /// the summary cards read their values from it.
        /// </summary>
        private MIRIVONextGenDescendantSummary currentSummary = new MIRIVONextGenDescendantSummary();
        /// <summary>
        /// Set once a stats response has been drawn; it is internal, so other code in the assembly
        /// can read it.
        /// </summary>
        internal bool DescStatsDrawn = false;
        /// <summary>
        /// One recognizer shared by every product icon, whether drawn with the header or added
        /// later by scrolling. Its handler reads the tapped image's ClassId, which holds the
        /// product title.
        /// </summary>
        TapGestureRecognizer tap_Course = new TapGestureRecognizer();
        /// <summary>
        /// Attached to the search button frame; its handler only acts while the button is at full
        /// opacity.
        /// </summary>
        TapGestureRecognizer tap_Search = new TapGestureRecognizer();

        /// <summary>
        /// Builds the whole layout into g_Main, hooks up the handlers and finally starts the load.
        /// Several handlers wired here use ai_Loading, sl_DescendantStats and g_Overlay, which are
        /// created further down, so those fields must be assigned before the page can take input.
        /// </summary>
        public StatsDescendants (DataManager dataManager, object ParentPage) : base (false)
		{
			DataManager = dataManager;
            p_ParentPage = ParentPage;
            DescStatsDrawn = false;

            // The page background is set first; a background image, when configured, is set as
            // well.
            BackgroundColor = DataManager.Options.PageBackground;

            //set defaults
            Padding = 0;

			Title = "Descendants Stats";

            // When the menu sits in the navigation bar, the back button is hidden.
            if (DataManager.Options.ShowNavBarMenu)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            // Five rows: 0 for navigation buttons, 1 for summary cards, 2 for the search bar, 3
            // for column headers and 4 for the scrolling body. Rows 0 to 3 start as star rows. Row
            // 1 collapses to zero height while the body is scrolled down.
            g_Main = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The last row sizes to its content.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Navigation buttons go in row 0 only when the page was opened from a Stats page and a
            // user is logged in. ScrollNavButtonIntoView and ChangeMyStatsLabel detect them by
            // checking whether Children[0] is a StatsNavButtons.
            if (p_ParentPage is Stats && DataManager.MultiUser != null) { g_Main.Children.Add(new StatsNavButtons(DataManager, ((Stats)p_ParentPage), StatsPage.DescStats)); }

            sl_Summary = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
            // Horizontal strip that CallDescendantsSummary fills with cards. The body's scroll
            // handler fades it out and collapses its row.
            ScrollView sv_SummaryScroller = new ScrollView { Content = sl_Summary, Orientation = ScrollOrientation.Horizontal, HeightRequest = 150, Padding = new Thickness(0), HorizontalScrollBarVisibility = ScrollBarVisibility.Always, Margin = new Thickness(20, 0, 20, 5) };
            g_Main.Children.Add(sv_SummaryScroller, 0, 1);

            // Header row: a fixed 'Name' cell on the left, and on the right a scroller that holds
            // the column titles and product icons.
            Grid g_HeaderStats = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 1,
                Margin = new Thickness(20, 5, 10, 5)
            };
            g_HeaderStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_HeaderStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            g_Main.Children.Add(g_HeaderStats, 0, 3);

            // The 130-wide 'Name' cell matches the 130 width of each name cell in the body, so the
            // header lines up with the names column below it.
            g_HeaderStats.Children.Add(new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                HeightRequest = 50,
                WidthRequest = 130,
                Children =
                {
                    new FontLabel {
                    Text = "Name",
                    TextColor = DataManager.Options.DarkGrey,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0,0,0),
                    FontSize = 15
            }
                }
            });
            // DrawUserStack(null) adds the header row here. The horizontal loader takes its first
            // child to append more product icons.
            sl_HeaderStats = new StackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = 0, Spacing = 1 };
            // Its scrollbar is hidden because its offset follows the body's horizontal scroller;
            // each scroller mirrors the other.
            ScrollView sv_HeaderScroller = new ScrollView { Content = sl_HeaderStats, Orientation = ScrollOrientation.Horizontal, Padding = new Thickness(0), HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Margin = new Thickness(0, 0, 10, 0) };
            g_HeaderStats.Children.Add(sv_HeaderScroller, 1, 0);

            // Search button content. Its opacity doubles as state: 1 means there is text to
            // search, and 0.8 means there is nothing to search or a search was just sent.
            Grid gr_Refresh = new Grid { Padding = 0, Margin = 0, Opacity = 0.8 };            
            // Disabled until a page of stats has been drawn; DrawDescStats enables it.
            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search (by name or position)", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                FontSize = 15
            };
            // Any non-empty text arms the search button. Emptying the text disarms it, including
            // when the clear button sets the text to an empty string.
            e_Search.TextChanged += (sender, e) =>
            {
                gr_Refresh.Opacity = e.NewTextValue.Length > 0 ? 1 : 0.8;
            };
            // Entry, clear button and search button share row 2 and overlap. Margins and End
            // alignment place the two buttons at the right edge, over the entry's right margin.
            Frame fr_ent = new Frame { BackgroundColor = Color.Transparent, Padding = new Thickness(10, 0, 10, 0), Content = e_Search, HasShadow = false, HeightRequest = 60, Margin = new Thickness(10, 0, 50, 0) };
            g_Main.Children.Add(fr_ent, 0, 2);

            // Clear button: a cross image with a transparent BoxView on top of it.
            Grid gr_ClearSearch = new Grid
            {
                Padding = 0,
                Margin = new Thickness(0, 15, 65, 15),
                BackgroundColor = Color.Transparent,
                HeightRequest = 25,
                WidthRequest = 25,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Children =
            {
                new CachedImageExtended {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.whiteOnGreyX.png"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Margin = 0
                },
                new BoxView {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    HeightRequest = 25
                }
            }
            };
            g_Main.Children.Add(gr_ClearSearch, 0, 2);

            // Clearing only acts when the entry has text. Because all rows and collected records
            // are thrown away first, it reloads the unfiltered list from page 0 rather than
            // restoring the earlier rows.
            gr_ClearSearch.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    if (e_Search.Text?.Length > 0)
                    {
                        // The entry stays disabled until DrawDescStats re-enables it after the
                        // reload has been drawn.
                        e_Search.IsEnabled = false;
                        e_Search.Text = "";
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        b_QueryRunning = true;
                        // Both the stats stack and the names stack are emptied, so new names never
                        // sit beside old stats.
                        sl_DescendantStats.Children.Clear();
                        sl_DescendantsNames.Children.Clear();
                        l_AllParentRawData.Clear();
                        // Paging restarts at page 0, so CombinedStatsProductsQuery asks for the
                        // first row range and marks CalledFirstQuery.
                        i_CurrentPageIndex = 0;
                        CombinedStatsProductsQuery();
                    }
                })
            });

            // Square search button filled with the primary colour; gr_Refresh inside it carries
            // the armed or disarmed opacity.
            Frame fr_Search = new Frame { HeightRequest = 40, WidthRequest = 40, Content = gr_Refresh, IsClippedToBounds = true, BackgroundColor = dataManager.Options.Primary, Padding = 0, Margin = new Thickness(0, 15, 10, 15), HorizontalOptions = LayoutOptions.End };

            gr_Refresh.Children.Add(new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Search.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin = 5
            });
            gr_Refresh.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 30
            });

            g_Main.Children.Add(fr_Search, 0, 2);

            fr_Search.GestureRecognizers.Add(tap_Search);
            // Runs a filtered search only when the button is armed. Setting opacity back to 0.8
            // stops repeat taps until the text changes again.
            tap_Search.Tapped += async (sender, e) =>
            {
                if (gr_Refresh.Opacity == 1)
                {
                    e_Search.IsEnabled = false;
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_QueryRunning = true;
                    gr_Refresh.Opacity = 0.8;
                    // Rows and collected records are cleared so the filtered response replaces
                    // them instead of being appended below.
                    sl_DescendantStats.Children.Clear();
                    sl_DescendantsNames.Children.Clear();
                    l_AllParentRawData.Clear();

                    // The request is sent before the press animation, which takes about 700 ms
                    // (two 250 ms scales and a 200 ms pause), so the animation does not hold back
                    // the query.
                    SearchCombinedStatsProductsQuery(e_Search.Text);

                    await fr_Search.ScaleTo(0.8, 250, null);
                    await Task.Delay(200);
                    await fr_Search.ScaleTo(1, 250, null);
                }
            };

            //---- Main Stats ----//

            ScrollView sv_BodyDescendants = new ScrollView { Orientation = ScrollOrientation.Vertical };

            // Body grid: names on the left (sl_DescendantsNames) and a horizontal scroller of
            // stats rows on the right. Names and stats live in separate stacks, so rows line up
            // only because both stacks use spacing 1 and 60-high rows.
            g_DescendantsStats = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 1,
                Margin = new Thickness(10, 5, 10, 10)
            };

            g_DescendantsStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_DescendantsStats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            sl_DescendantsNames = new StackLayout { Orientation = StackOrientation.Vertical, Margin = new Thickness(10, 0, 0, 5), Spacing = 1, BackgroundColor = Color.Transparent };
            g_DescendantsStats.Children.Add(sl_DescendantsNames);

            // Vertical scrolling drives paging and the summary collapse. Content height is
            // estimated as rows × 60, and the next page is requested once ScrollY passes that
            // height minus the viewport height. For example, 20 rows (1200) in a 500-high viewport
            // give a threshold of 700, so ScrollY 701 loads page 1. The running spinner blocks a
            // second request until the current page has been drawn.
            sv_BodyDescendants.Scrolled += (sender, e2) =>
            {
                try
                {
                    // The viewport height is read on every event because it changes when row 1
                    // collapses or expands.
                    float heightDeviceModifier = (float)sv_BodyDescendants.Height;

                    if ((sl_DescendantStats.Children.Count * 60) - heightDeviceModifier < sv_BodyDescendants.ScrollY && b_MoreDataToLoad && !ai_Loading.IsRunning)
                    {
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        b_QueryRunning = true;
                        // The page index moves before the call, so CombinedStatsProductsQuery
                        // computes the next row range.
                        i_CurrentPageIndex += 1;
                        CombinedStatsProductsQuery();
                    }

                    // Past 170 the summary fades out and row 1 collapses, giving the list more
                    // room. It only comes back when scrolled fully to the top, so between 1 and
                    // 170 the current state is kept.
                    if (sv_BodyDescendants.ScrollY > 170)
                    {
                        sv_SummaryScroller.FadeTo(0, 500);
                        g_Main.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);
                    }
                    else if (sv_BodyDescendants.ScrollY < 1)
                    {
                        sv_SummaryScroller.FadeTo(1, 500);
                        g_Main.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    }
                }
                catch
                {

                }
            };

            // Each child is one person's row, a StackLayout whose ClassId is the MultiUserId; the
            // column loader finds rows by that id.
            sl_DescendantStats = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Margin = 0, Spacing = 1 };
            ScrollView sv_DescScroller = new ScrollView { Content = sl_DescendantStats, Orientation = ScrollOrientation.Horizontal, Padding = new Thickness(0), HorizontalScrollBarVisibility = ScrollBarVisibility.Always, Margin = new Thickness(0, 0, 10, 0) };
            g_DescendantsStats.Children.Add(sv_DescScroller, 1, 0);

            // Horizontal scrolling of the stats keeps the header aligned and adds product columns
            // on demand.
            sv_DescScroller.Scrolled += (sender, e) =>
            {
                double x = sv_DescScroller.ScrollX;

                // Negative offsets (overscroll bounce) are snapped back to 0 and not passed on to
                // the header.
                if (x < 0)
                {
                    sv_DescScroller.ScrollToAsync(0, 0, false);
                    return;
                }

                // Keeps the header icons aligned with the stats columns; the header's own handler
                // does the reverse.
                sv_HeaderScroller.ScrollToAsync(x, 0, false);
                float widthDeviceModifier = (float)sv_DescScroller.Width;

                // Width is estimated from the first row's cell count × 60. For example, 4 info
                // cells + 25 products = 29 cells, or 1740; with a 400-wide viewport, scrolling
                // past 1340 triggers the next window.
                var stackTest = sl_DescendantStats.Children.FirstOrDefault() as StackLayout;

                // Loads only when no window is being drawn and products remain at or beyond the
                // current i_Skip. i_Skip advances before drawing, so with 60 products and i_Take
                // 25 the first trigger draws products 25 to 49 and the second draws 50 to 59.
                if (stackTest != null && stackTest.Children.Count * 60 - widthDeviceModifier < sv_DescScroller.ScrollX && !DrawingMoreProducts 
                    && DataManager.l_ProductsUsed.Count > i_Skip)
                {
                    DrawingMoreProducts = true;
                    i_Skip += i_Take;
                    // A dark overlay with a loading message covers the page while columns are
                    // built.
                    g_Overlay.IsVisible = true;
                    g_Overlay.FadeTo(0.8, 750);

                    // The one-shot 500 ms timer lets the overlay fade begin before the heavy
                    // layout work; returning false stops the timer after one run.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        // Header row added by DrawUserStack(null); new icons are appended after
                        // the existing ones.
                        StackLayout sl_TopBar = sl_HeaderStats.Children.FirstOrDefault() as StackLayout;

                        // Uses the same ordering as DrawUserStack (CustomCourseId, then
                        // ProductId), so column positions match between the header and every row.
                        foreach (var ppu in DataManager.l_ProductsUsed.OrderBy(o => { return o.CustomCourseId; }).ThenBy(t => { return t.ProductId; }).Skip(i_Skip).Take(i_Take))
                        {
                            CachedImageExtended image = new CachedImageExtended
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                DownsampleToViewSize = true,
                                HeightRequest = 50,
                                WidthRequest = 50,
                                Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(ppu.IconUrl),
                                ClassId = ppu.Title
                            };

                            image.GestureRecognizers.Add(tap_Course);

                            sl_TopBar.Children.Add(new Grid()
                            {
                                WidthRequest = 60,
                                Children = { image }
                            });

                            // The current user's row is extended first, matching its place at the
                            // top; other rows follow in surname order.
                            var mu_CurrentUser = l_AllParentRawData.FirstOrDefault(fa => fa.MultiUserId == i_CurrentMultiUserId);

                            if (mu_CurrentUser != null)
                            {
                                StackLayout current_users_cell_stats = sl_DescendantStats.Children.FirstOrDefault(ff => ff.ClassId == mu_CurrentUser.MultiUserId.ToString()) as StackLayout;

                                // A status matches a product either as a product record
                                // (RecordType 1, matching ProductId) or as a custom course record
                                // (RecordType 2, whose ProductId holds the product's
                                // CustomCourseId). When several match, the first one wins.
                                var product_result = mu_CurrentUser.l_ProductStatuses.FirstOrDefault(fr => ((fr.RecordType == 1 && fr.ProductId == ppu.ProductId) || (fr.RecordType == 2 && fr.ProductId == ppu.CustomCourseId)));

                                // Passed shows a tick and Failed shows a cross; any other status,
                                // or no record, shows a text label.
                                if (product_result?.CurrentStatusCalc == "Passed")
                                {
                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        IsClippedToBounds = true,
                                        Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png")
                                            }
                                        }
                                    });
                                }
                                else if (product_result?.CurrentStatusCalc == "Failed")
                                {
                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        IsClippedToBounds = true,
                                        Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png")
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        Children =
                                        {
                                            new FontLabel {
                                                // 'Not Started' shows 0%, and any other status gets
                                                // % appended (for example '45' becomes '45%'). A
                                                // product with no matching record is left blank.
                                                Text = product_result!=null ? (product_result?.CurrentStatusCalc == "Not Started" ? "0" : product_result.CurrentStatusCalc) + "%" : "",
                                                TextColor = Color.Black,
                                                FontFamily = DataManager.Options.TextFamily,
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Center,
                                                Margin= new Thickness(0,10)
                                            }
                                        }
                                    });
                                }
                            }

                            // Other descendants in surname order; the current user is left out
                            // because that row was extended above.
                            foreach (var d in l_AllParentRawData.Where(w => w.MultiUserId != i_CurrentMultiUserId).OrderBy(o => o.Surname))
                            {
                                StackLayout current_users_cell_stats = sl_DescendantStats.Children.FirstOrDefault(df => df.ClassId == d.MultiUserId.ToString()) as StackLayout;

                                var product_result = d.l_ProductStatuses.FirstOrDefault(fs => ((fs.RecordType == 1 && fs.ProductId == ppu.ProductId) || (fs.RecordType == 2 && fs.ProductId == ppu.CustomCourseId)));

                                if (product_result?.CurrentStatusCalc == "Passed")
                                {
                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        IsClippedToBounds = true,
                                        Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png")
                                            }
                                        }
                                    });
                                }
                                else if (product_result?.CurrentStatusCalc == "Failed")
                                {
                                    // For other users, a failed cell wraps its cross in an inner
                                    // grid whose StyleId, ClassId and AutomationId hold the user
                                    // id, product id and record type.
                                    Grid image_container = new Grid
                                    {
                                        StyleId = product_result.MultiUserId.ToString(),
                                        ClassId = product_result.ProductId.ToString(),
                                        AutomationId = product_result.RecordType.ToString(),
                                        Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png")
                                            }
                                        }
                                    };

                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        IsClippedToBounds = true,
                                        Children = { image_container }
                                    });
                                }
                                else
                                {
                                    current_users_cell_stats.Children.Add(new Grid()
                                    {
                                        WidthRequest = 60,
                                        HeightRequest = 60,
                                        Children =
                                        {
                                            new FontLabel {
                                                // Here a blank or whitespace status shows an empty
                                                // label instead of a lone '%'; 'Not Started' still
                                                // shows 0%.
                                                Text = product_result!=null ? (product_result?.CurrentStatusCalc == "Not Started" ? "0%" : (string.IsNullOrWhiteSpace(product_result.CurrentStatusCalc) ? "" : product_result.CurrentStatusCalc + "%")) : "",
                                                TextColor = Color.Black,
                                                FontFamily = DataManager.Options.TextFamily,
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Center,
                                                Margin= new Thickness(0,10)
                                            }
                                        }
                                    });
                                }
                            }
                        }

                        // The overlay is hidden and reset to 0 opacity so the next load fades in
                        // from transparent. Clearing DrawingMoreProducts allows the next window to
                        // start.
                        g_Overlay.IsVisible = false;
                        g_Overlay.Opacity = 0;

                        DrawingMoreProducts = false;

                        // Returning false makes this a single run of the timer.
                        return false;
                    });
                }
            };

            // Mirrors header scrolling back onto the stats so either scroller can move the
            // columns.
            sv_HeaderScroller.Scrolled += (sender, e) =>
            {
                double x = sv_HeaderScroller.ScrollX;

                sv_DescScroller.ScrollToAsync(x, 0, false);
            };

            // The body grid scrolls vertically as one, so names and stats move together.
            sv_BodyDescendants.Content = g_DescendantsStats;

            g_Main.Children.Add(sv_BodyDescendants, 0, 4);

            // Overlay shown while extra product columns are being built.
            g_Overlay = new Grid
            {
                IsVisible = false,
                BackgroundColor = Color.Black,
                Opacity = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        Text= "Loading More Stats...",
                        FontSize = 16,
                        TextColor =Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                    }
                }
            };

            // Spans column 0 and rows 0 to 4, covering the whole page above the children added
            // before it.
            g_Main.Children.Add(g_Overlay, 0, 1, 0, 5);

            // Shown by DrawDescStats when fewer than two stats rows exist.
            lbl_NoStatsMsg = new Label { Text = "No Stats", IsVisible = false };
            lbl_NoStatsMsg.FontSize = 16;
            lbl_NoStatsMsg.TextColor = DataManager.Options.DarkText;
            lbl_NoStatsMsg.HorizontalOptions = LayoutOptions.Center;
            lbl_NoStatsMsg.VerticalOptions = LayoutOptions.Center;
            g_Main.Children.Add(lbl_NoStatsMsg, 0, 4);

            // Starts visible so the spinner shows during the initial wait for products.
            ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30 };

            ai_Loading.HorizontalOptions = LayoutOptions.Center;
            ai_Loading.VerticalOptions = LayoutOptions.Center;

            g_Main.Children.Add(ai_Loading, 0, 4);

            Content = g_Main;
            
            // Tapping any product icon shows its title, taken from ClassId, in an alert.
            tap_Course.Tapped += (sender, e) =>
            {
                CachedImageExtended img = (CachedImageExtended)sender;

                DisplayAlert("", img.ClassId, "OK");
            };
            
            // The initial load is deferred. The timer repeats every 500 ms while
            // DataManager.l_ProductsUsed is empty, because product columns and summary icons
            // depend on it. Once products exist it starts the summary and the logged-in user's
            // stats, and returning false ends the timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (DataManager.l_ProductsUsed.Count == 0) { return true; }
                CallDescendantsSummary();
                LoadDescLoggedInUserStats();
                return false;
            });
        }

        /// <summary>
        /// Completion callback for a course reset request. Reading the result raises any failure as
        /// an exception, which goes to GenericFaultHandling; otherwise a success alert is shown,
        /// marshalled to the main thread.
        /// </summary>
        void CourseResetCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Builds one row on the main thread. With null it builds the header: bold titles plus the
        /// current window of product icons, appended to sl_HeaderStats. With a record it builds a
        /// data row of position, site, division and failed count plus one cell per product, appends
        /// it to sl_DescendantStats, and adds the person's name to sl_DescendantsNames. The try
        /// only wraps posting the action; exceptions thrown later inside the action are not caught
        /// here.
        /// </summary>
        void DrawUserStack(ParentMIRIVOCombinedDescendants hpc)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The titles double as switch keys, so header text and case labels must stay
                    // identical, including the line break in 'Failed\nCourses'.
                    var HeaderNames = new List<string>() { "Position", "Site", "Division", "Failed\nCourses" };

                    // ClassId holds the MultiUserId for data rows and is null for the header; the
                    // column loader finds rows by it. Header rows are transparent and data rows
                    // white.
                    StackLayout stack = new StackLayout
                    {
                        ClassId = hpc?.MultiUserId.ToString(),
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = hpc == null ? Color.Transparent : Color.White,
                        Padding = new Thickness(0, 0)
                    };

                    foreach (var name in HeaderNames)
                    {
                        string txt = name;

                        // For the header the title itself is shown; for a data row the switch
                        // replaces it with the record's value.
                        if (hpc != null)
                        {
                            switch (name)
                            {
                                case "Position":
                                    txt = hpc.Position;
                                    break;
                                case "Site":
                                    txt = hpc.Site;
                                    break;
                                case "Division":
                                    txt = hpc.Division;
                                    break;
                                case "Failed\nCourses":
                                    // Zero failures shows an empty cell rather than 0.
                                    txt = hpc.NoOfFailedCourses != 0 ? hpc.NoOfFailedCourses.ToString() : "";
                                    break;
                            }
                        }

                        // Info cells are 100 wide; header titles use the bold font at size 15, and
                        // data values use the regular font at size 13.
                        stack.Children.Add(new Grid
                        {
                            WidthRequest = 100,
                            HeightRequest = 50,
                            Children =
                            {
                                new FontLabel {
                                    Text = txt,
                                    TextColor = DataManager.Options.DarkGrey,
                                    FontFamily = hpc != null ? DataManager.Options.TextFamily : DataManager.Options.TextFamilyBold,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    MaxLines = 3,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    Margin = new Thickness(0, 5),
                                    FontSize =  hpc != null ? 13 : 15
                                }
                            }
                        });
                    }

                    // Hpc is product header row
                    if (hpc == null)
                    {
                        // Header icons start at i_Skip. The header is drawn only when
                        // sl_HeaderStats is empty, so later windows are appended by the scroll
                        // handler instead.
                        foreach (var ppu in DataManager.l_ProductsUsed.OrderBy(o => { return o.CustomCourseId; }).ThenBy(t => { return t.ProductId; }).Skip(i_Skip).Take(i_Take))
                        {
                            CachedImageExtended image = new CachedImageExtended
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                DownsampleToViewSize = true,
                                HeightRequest = 50,
                                WidthRequest = 50,
                                Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(ppu.IconUrl),
                                ClassId =ppu.Title
                            };

                            image.GestureRecognizers.Add(tap_Course);

                            stack.Children.Add(new Grid()
                            {
                                WidthRequest = 60,
                                Children = { image }
                            });
                        }
                    }
                    else // Adding the individual/descendant stats rows
                    {
                        // The name label carries the user id in ClassId and the position in
                        // AutomationId, so the tap handler can open StatsIndividual without
                        // keeping the record.
                        FontLabel fl_NameText = new FontLabel
                        {
                            AutomationId = (hpc?.Position),
                            ClassId = (hpc?.MultiUserId.ToString()),
                            Text = (hpc?.NameText),
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamilyBold,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(5, 0),
                            MaxLines = 2,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 13
                        };

                        fl_NameText.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                            {
                                // ClassId is parsed back to the int MultiUserId for the individual
                                // stats page.
                                Navigation.PushAsync(new StatsIndividual(DataManager, this, Int32.Parse(fl_NameText.ClassId), fl_NameText.Text, fl_NameText.AutomationId, false));
                            })
                        });

                        // The name column is a separate stack from the stats, so each name cell is
                        // 60 high to line up with its stats row.
                        sl_DescendantsNames.Children.Add(new Grid()
                        {
                            ClassId = (hpc?.MultiUserId.ToString()),
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 60,
                            WidthRequest = 130,
                            Children =
                            {
                                fl_NameText
                            }
                        });

                        // Data rows draw every product up to i_Skip + i_Take, so a row that
                        // arrives after scrolling has added columns still has as many columns as
                        // the header. For example, i_Skip 25 and i_Take 25 give 50 product cells.
                        foreach (var ppu in DataManager.l_ProductsUsed.OrderBy(o => { return o.CustomCourseId; }).ThenBy(t => { return t.ProductId; }).Take(i_Skip + i_Take))
                        {
                            // Same matching rule as the column loader: RecordType 1 by ProductId,
                            // RecordType 2 by CustomCourseId, first match wins.
                            var product_result = hpc.l_ProductStatuses.FirstOrDefault(f => ((f.RecordType == 1 && f.ProductId == ppu.ProductId) || (f.RecordType == 2 && f.ProductId == ppu.CustomCourseId)));

                            // Passed shows a tick and Failed shows a cross; anything else falls
                            // through to the percentage label.
                            if (product_result?.CurrentStatusCalc == "Passed")
                            {
                                stack.Children.Add(new Grid()
                                {
                                    WidthRequest = 60,
                                    HeightRequest = 60,
                                    IsClippedToBounds = true,
                                    Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png")
                                            }
                                        }
                                });
                            }
                            else if (product_result?.CurrentStatusCalc == "Failed")
                            {
                                stack.Children.Add(new Grid()
                                {
                                    WidthRequest = 60,
                                    HeightRequest = 60,
                                    IsClippedToBounds = true,
                                    Children =
                                        {
                                            new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 30,
                                                WidthRequest = 30,
                                                Margin = 20,
                                                Aspect = Aspect.AspectFill,
                                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png")
                                            }
                                        }
                                });
                            }
                            else
                            {
                                stack.Children.Add(new Grid()
                                {
                                    WidthRequest = 60,
                                    HeightRequest = 60,
                                    Children =
                                        {
                                            new FontLabel {
                                                // 'Not Started' shows 0%, any other status gets %
                                                // appended, and no matching record leaves the cell
                                                // blank.
                                                Text = product_result!=null ? (product_result?.CurrentStatusCalc == "Not Started" ? "0" : product_result.CurrentStatusCalc) + "%" : "",
                                                TextColor = Color.Black,
                                                FontFamily = DataManager.Options.TextFamily,
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Center,
                                                Margin= new Thickness(0,10)
                                            }
                                        }
                                });
                            }
                        }
                    }

                    // The header goes into the header scroller, and data rows go into the body's
                    // stats stack.
                    if (hpc == null)
                    {
                        sl_HeaderStats.Children.Add(stack);
                    }
                    else
                    {
                        sl_DescendantStats.Children.Add(stack);
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Requests the summary for the logged-in user (DataManager.MultiUser, not
        /// i_CurrentMultiUserId) and builds five cards from the first returned item. An empty or
        /// null list leaves the strip empty. Cards are appended each time this runs; the strip is
        /// not cleared here.
        /// </summary>
        void CallDescendantsSummary()
        {
            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "nextgendescendantstatssummary",

                new List<Param>()
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
            },
            res =>
            {
                try
                {
                    var list = DataManager.DataAccess.GetList<MIRIVONextGenDescendantSummary>(res, true, null);

                    if (list?.Count > 0)
                    {
                        // Only the first returned summary is used.
                        currentSummary = list[0];

                        // Waits for the product list, polling every 500 ms, because the most and
                        // least accessed cards look up their icons in it.
                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                        {
                            if (DataManager.l_ProductsUsed.Count == 0) { return true; }

                            // Card building touches the visual tree, so it is posted to the main
                            // thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // These titles serve as switch keys below, so the two must stay in
                                // step.
                                var titleLabels = new List<string>();
                                titleLabels.Add("% descendants fully complete");
                                titleLabels.Add("% not started any courses");
                                titleLabels.Add("Total courses not started");
                                titleLabels.Add("Most accessed course");
                                titleLabels.Add("Least accessed course");

                                foreach (var title in titleLabels)
                                {
                                    // Each card is a two-row grid: a 35-high title row with a
                                    // 1-high grey line along its bottom, and a value row added by
                                    // the matching case.
                                    Frame fr = new Frame
                                    {
                                        HeightRequest = 150,
                                        WidthRequest = 250,
                                        Padding = 5,
                                        BackgroundColor = Color.White,
                                        HasShadow = false,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                        Content = new Grid
                                        {
                                            RowDefinitions =
                                            {
                                                 new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) },
                                            },
                                            Children =
                                            {
                                                new FontLabel
                                                {
                                                    Text = title,
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Margin= new Thickness(12,0,0,0)
                                                },
                                                new BoxView
                                                {
                                                    BackgroundColor = Color.LightGray,
                                                    VerticalOptions = LayoutOptions.End,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Margin= new Thickness(0,0,0,0),
                                                    HeightRequest = 1
                                                }
                                            }
                                        },
                                    };

                                    switch (title)
                                    {
                                        case "% descendants fully complete":
                                            {
                                                (fr.Content as Grid).RowDefinitions.Add(new RowDefinition());
                                                // PercentCompliant is printed as it comes, with %
                                                // appended.
                                                FontLabel sumLbl = new FontLabel
                                                {
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Margin = new Thickness(12, 0, 0, 0),
                                                    Text = currentSummary.PercentCompliant.ToString() + "%"
                                                };

                                                (fr.Content as Grid).Children.Add(sumLbl, 0, 1);
                                            }
                                            break;
                                        case "% not started any courses":
                                            {
                                                (fr.Content as Grid).RowDefinitions.Add(new RowDefinition());
                                                FontLabel sumLbl = new FontLabel
                                                {
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Margin = new Thickness(12, 0, 0, 0),
                                                    Text = currentSummary.PercentNotStarted + "%"
                                                };

                                                (fr.Content as Grid).Children.Add(sumLbl, 0, 1);
                                            }
                                            break;
                                        case "Total courses not started":
                                            {
                                                (fr.Content as Grid).RowDefinitions.Add(new RowDefinition());
                                                // A plain count of courses not started, printed
                                                // without a unit.
                                                FontLabel sumLbl = new FontLabel
                                                {
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    Margin = new Thickness(12, 0, 0, 0),
                                                    Text = currentSummary.NotStarted.ToString()
                                                };

                                                (fr.Content as Grid).Children.Add(sumLbl, 0, 1);
                                            }
                                            break;
                                        // The icon sits in a 70-wide column with the course name
                                        // beside it. If MostAccessedProductId matches no product
                                        // in l_ProductsUsed, the image is left without a source
                                        // and only the name shows.
                                        case "Most accessed course":
                                            {
                                                (fr.Content as Grid).RowDefinitions.Add(new RowDefinition());

                                                Grid g = new Grid
                                                {
                                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                                    ColumnDefinitions =
                                                    {
                                                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                                                    }
                                                };

                                                FontLabel sumLbl = new FontLabel
                                                {
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Text = currentSummary.MostAccessed,
                                                    Margin = new Thickness(12, 0, 0, 0)
                                                };

                                                CachedImageExtended cel = new CachedImageExtended
                                                {
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    DownsampleToViewSize = true,
                                                    HeightRequest = 50,
                                                    WidthRequest = 50,
                                                };

                                                g.Children.Add(cel);

                                                var ppu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == currentSummary.MostAccessedProductId);

                                                if (ppu != null)
                                                {
                                                    cel.Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(ppu.IconUrl);
                                                }

                                                g.Children.Add(sumLbl, 1, 0);

                                                (fr.Content as Grid).Children.Add(g, 0, 1);
                                            }
                                            break;

                                        // Same layout for the least accessed course, resolved
                                        // through LeastAccessedProductId.
                                        case "Least accessed course":
                                            {
                                                (fr.Content as Grid).RowDefinitions.Add(new RowDefinition());
                                                FontLabel sumLbl = new FontLabel
                                                {
                                                    TextColor = Color.Black,
                                                    FontFamily = DataManager.Options.TextFamilyBold,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    HorizontalOptions = LayoutOptions.Start,
                                                    Text = currentSummary.LeastAccessed,
                                                    Margin = new Thickness(12, 0, 0, 0)
                                                };

                                                CachedImageExtended lcel = new CachedImageExtended
                                                {
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    DownsampleToViewSize = true,
                                                    HeightRequest = 50,
                                                    WidthRequest = 50,
                                                };

                                                Grid lg = new Grid
                                                {
                                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                                    ColumnDefinitions =
                                                    {
                                                        new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) },
                                                        new ColumnDefinition() { Width = new GridLength(1 , GridUnitType.Auto) },
                                                    }
                                                };

                                                lg.Children.Add(lcel);

                                                var ppu2 = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == currentSummary.LeastAccessedProductId);

                                                if (ppu2 != null)
                                                {
                                                    lcel.Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(ppu2.IconUrl);
                                                }

                                                lg.Children.Add(sumLbl, 1, 0);

                                                (fr.Content as Grid).Children.Add(lg, 0, 1);
                                            }
                                            break;
                                    }

                                    // Cards go into the strip in the order of titleLabels.
                                    sl_Summary.Children.Add(fr);
                                }
                            });

                            return false;
                        });
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Entry point for showing a user's descendants; 0 (the default) means the logged-in user.
        /// CalledFirstQuery becomes true only when the requested id equals the one already shown,
        /// for example current 42 and request 42, in which case the lookup callbacks won't start
        /// another page-0 query. A first call (current 0) or a different id leaves it false.
        /// </summary>
        internal void LoadDescLoggedInUserStats(int MultiUserId = 0)
        {
            CalledFirstQuery = i_CurrentMultiUserId > 0 && i_CurrentMultiUserId == MultiUserId;

            i_CurrentMultiUserId = MultiUserId;

            if (i_CurrentMultiUserId == 0)
            {
                i_CurrentMultiUserId = DataManager.MultiUser.MultiUserId;
            }

            LoadDescStats(i_CurrentMultiUserId);
        }

        /// <summary>
        /// Resets the body and starts loading for MultiUserId. It draws the header row only if none
        /// exists yet, shows the spinner and hides 'No Stats'. The hierarchy call fills l_Users,
        /// which MobileHierarchyStatsQueryCompleted later uses to name each record, and any empty
        /// lookup list is fetched before the stats query. Nothing is requested for an id of 0 or
        /// less.
        /// </summary>
        internal void LoadDescStats(int MultiUserId, bool ClearSearch = true)
        {
            i_CurrentMultiUserId = MultiUserId;
            sl_DescendantStats.Children.Clear();

            // The header is built once and kept across users and searches; later windows of icons
            // are added by scrolling.
            if (sl_HeaderStats.Children == null || sl_HeaderStats.Children.Count == 0)
            {
                DrawUserStack(null);
            }

            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;

            if (ClearSearch)
            {
                b_FirstLoadForUser = true;
                b_ClearingSearch = true;
                b_ClearingSearch = false;
            }

            // Paging state and both record lists are reset so page 0 starts clean.
            if (i_CurrentMultiUserId > 0)
            {
                i_CurrentPageIndex = 0;
                b_MoreDataToLoad = true;
                l_AllParentRawData.Clear();
                l_ParentRawData.Clear();
                b_QueryRunning = true;

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite",
                new List<Param>()
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("MultiUserId", i_CurrentMultiUserId),
                },
                 result =>
                 {
                     try
                     {
                         // Users returned here give the names, sites, divisions and positions for
                         // the stats records; with no users, nothing further is requested.
                         l_Users = DataManager.DataAccess.GetList<MultiUser>(result, true);

                         // Lookups load as a chain: sites, then divisions, then positions, each
                         // callback starting the next, and the positions callback starts the stats
                         // query. Entering at the first empty list means the lists after it are
                         // fetched again even if already loaded. A null list does not compare
                         // equal to 0 (lifted comparison), so it is treated as present and
                         // skipped.
                         if (l_Users.Count > 0)
                         {
                             // Map Sites to MultiUsers
                             if (DataManager.l_Sites?.Count == 0)
                             {
                                 CallSiteList();

                                 // Map Divisions to MultiUsers
                             }
                             else if (DataManager.l_Divisions?.Count == 0)
                             {
                                 CallDivisionList();

                                 // Map Positions to MultiUsers
                             }
                             else if (DataManager.l_Positions?.Count == 0)
                             {
                                 CallPositionList();

                             }
                             // Query for Stats
                             else if (!CalledFirstQuery)
                             {
                                 CombinedStatsProductsQuery();
                             }
                         }
                     }
                     catch
                     {
                     }
                 }
                );
            }
        }
       
        /// <summary>
        /// Loads the sites for the MultiId, then continues the chain with divisions; any failure
        /// ends the chain in the empty catch.
        /// </summary>
        void CallSiteList()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites",

                new List<Param>()
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                },
                result =>
                {
                    try
                    {
                        DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result);
                        CallDivisionList();
                    }
                    catch
                    {
                    }
                });
        }
        /// <summary>
        /// Loads the divisions for the MultiId, then continues the chain with positions.
        /// </summary>
        void CallDivisionList()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDivisions",

                new List<Param>()
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                },
                result =>
                {
                    try
                    {
                        DataManager.l_Divisions = DataManager.DataAccess.GetList<Division>(result);
                        CallPositionList();
                    }
                    catch
                    {
                    }
                });
        }

        /// <summary>
        /// Loads the active positions used at the MultiId, then starts the stats query unless
        /// CalledFirstQuery says one was already issued.
        /// </summary>
        void CallPositionList()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti",

                new List<Param>()
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("Active", true),
                },
                result =>
                {
                    try
                    {
                        DataManager.l_Positions = DataManager.DataAccess.GetList<Position>(result);

                        if(!CalledFirstQuery)
                        {
                            CombinedStatsProductsQuery();
                        }

                    }
                    catch
                    {
                    }
                });
        }

        /// <summary>
        /// Requests one page of descendant status rows for i_CurrentMultiUserId. The range is
        /// 1-based and inclusive: page n covers n × i_PageSize + 1 to (n + 1) × i_PageSize, so page
        /// 2 at 20 per page is 41 to 60. A page-0 request sets CalledFirstQuery.
        /// </summary>
        private void CombinedStatsProductsQuery()
        {
            CalledFirstQuery = i_CurrentPageIndex == 0;

            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId,
                "combinedconsolegetdescendantsdataquerypaged",
                new List<Param>() { 
                    new Param("MultiUserId", i_CurrentMultiUserId),
                    new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                    new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                },
                MobileHierarchyStatsQueryCompleted);
        }

        /// <summary>
        /// Same query with a Filter parameter, always asking for the fixed window RowFrom 0 to
        /// RowTo 25, whatever i_CurrentPageIndex or i_PageSize are. Results go through the same
        /// completion handler as paged loads.
        /// </summary>
        private void SearchCombinedStatsProductsQuery(string SearchTerm)
        {
            CalledFirstQuery = i_CurrentPageIndex == 0;

            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId,
                "combinedconsolegetdescendantsdataquerypaged",
                new List<Param>() {
                    new Param("MultiUserId", i_CurrentMultiUserId),
                    new Param("Filter", SearchTerm),
                    new Param("RowFrom", 0),
                    new Param("RowTo", 25)
                },
                MobileHierarchyStatsQueryCompleted);
        }

        /// <summary>
        /// Turns the response rows, one per person and product status, into
        /// ParentMIRIVOCombinedDescendants records, adds them to both record lists, updates the
        /// paging flags and draws the page. Exceptions, including parsing failures, go to
        /// GenericFaultHandling.
        /// </summary>
        private void MobileHierarchyStatsQueryCompleted(IAsyncResult result)
        {
            try
            {
                List<MIRIVOCombinedDescendantsQuery> result_list = DataManager.DataAccess.GetList<MIRIVOCombinedDescendantsQuery>(result);

                // A null result is treated as an empty page, which draws nothing and ends paging.
                if (result_list == null) { result_list = new List<MIRIVOCombinedDescendantsQuery>(); }

                // Rows are grouped per user, keeping the order in which each user first appears.
                var groupedByMuId = result_list.GroupBy(g => g.MultiUserId).ToList();

                var currAddingItems = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();
                var sortedList = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();
                var tmpSortList = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();

                // Both branches build the same list of (MultiUserId, rows) pairs in group order.
                // Whether a search is active only selects which buffer is used, and sortedList
                // ends as a copy of every group.
                for (int i = 0; i < groupedByMuId.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(e_Search.Text))
                    {
                        tmpSortList.Add(new KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>(groupedByMuId[i].Key, groupedByMuId[i].ToList()));
                        sortedList = tmpSortList.ToList();
                    }
                    else
                    {
                        currAddingItems.Add(new KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>(groupedByMuId[i].Key, groupedByMuId[i].ToList()));
                        sortedList = currAddingItems.ToList();
                    }
                }

                // Only the current response is kept here, so DrawDescStats draws just the new
                // page.
                l_ParentRawData.Clear();

                foreach (var hcdq in sortedList)
                {
                    // User details come from l_Users fetched by LoadDescStats. Site, position and
                    // division are resolved by id from DataManager's lookups, and a missing match
                    // gives a null field.
                    MultiUser mu = l_Users.FirstOrDefault(f => f.MultiUserId == hcdq.Value.First().MultiUserId);

                    Site_View site = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu?.SiteId);
                    Position position = DataManager.l_Positions.FirstOrDefault(f => f.PositionId == mu?.PositionId);
                    Division division = DataManager.l_Divisions.FirstOrDefault(f => f.DivisionId == mu?.DivisionId);

                    // Users whose first name is 'virtual' in any case are left out. If no user
                    // matches, mu is null, the comparison is null != 'virtual', and the record is
                    // still added with a blank name.
                    if (mu?.Firstname.ToLower() != "virtual")
                    {
                        // NoOfFailedCourses counts this user's rows whose CurrentStatus is '-2';
                        // l_MultiProducts points at the shared product list.
                        ParentMIRIVOCombinedDescendants parentdata = new ParentMIRIVOCombinedDescendants
                        {
                            l_ProductStatuses = result_list.Where(w => w.MultiUserId == hcdq.Value.First().MultiUserId).ToList(),
                            NameText = mu?.Firstname + " " + mu?.Surname,
                            Surname = mu?.Surname,
                            Position = position?.Description,
                            Site = site?.SiteName,
                            Division = division?.Description,
                            l_MultiProducts = DataManager.l_ProductsUsed,
                            MultiUserId = hcdq.Value.First().MultiUserId,
                            NoOfFailedCourses = result_list.Count(c => c.MultiUserId == hcdq.Value.First().MultiUserId && c.CurrentStatus == "-2")
                        };

                        // l_AllParentRawData grows across pages for the column loader, while
                        // l_ParentRawData holds only this page for drawing.
                        l_AllParentRawData.Add(parentdata);
                        l_ParentRawData.Add(parentdata);
                    }
                }

                // Paging continues only if this response held at least a full page of distinct
                // users. For example, 14 users with a page size of 20 stops further page requests.
                b_MoreDataToLoad = sortedList.Count >= i_PageSize;

                // Recorded once per load: whether the first response held exactly i_PageSize raw
                // rows.
                if (b_FirstLoadForUser)
                {
                    b_FirstLoadForUser = false;
                    b_MoreThanOnePageOfData = result_list.Count == i_PageSize;
                }

                DrawDescStats();
                b_QueryRunning = false;
                DescStatsDrawn = true;
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Draws the records of the latest page after the rows already present. On page 0 the
        /// current user's own row goes first so it sits at the top; on later pages that user's
        /// record is not drawn. Other records follow in surname order within this page only. The
        /// final main-thread step hides the spinner, re-enables search, and shows 'No Stats' when
        /// fewer than two rows exist, which means at most the user's own row.
        /// </summary>
        private void DrawDescStats(bool ScrollToTop = false)
        {
            if (i_CurrentPageIndex == 0)
            {
                var stackTest = l_ParentRawData.FirstOrDefault(f => f.MultiUserId == i_CurrentMultiUserId);

                if (stackTest != null) { DrawUserStack(stackTest); }
            }

            foreach (var stackTest in l_ParentRawData.Where(w => w.MultiUserId != i_CurrentMultiUserId).OrderBy(o => o.Surname))
            {
                DrawUserStack(stackTest);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                DescStatsDrawn = true;
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                e_Search.IsEnabled = true;
                lbl_NoStatsMsg.IsVisible = sl_DescendantStats.Children.Count < 2;
            });
        }

        /// <summary>
        /// Forwards to the navigation buttons when present. They are Children[0] only if the
        /// constructor added them; otherwise the summary scroller comes first and nothing happens.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if ((Content as Grid).Children[0] is StatsNavButtons)
            {
                ((Content as Grid).Children[0] as StatsNavButtons).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Uses the same Children[0] check and passes the label text, 'MY STATS' by default, to
        /// StatsNavButtons.ChangeMyStatsLabel.
        /// </summary>
        internal void ChangeMyStatsLabel(string Name = "MY STATS")
        {
            if ((Content as Grid).Children[0] is StatsNavButtons)
            {
                ((Content as Grid).Children[0] as StatsNavButtons).ChangeMyStatsLabel(Name);
            }
        }
    }
}

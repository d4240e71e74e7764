/*
 * Shows a person's descendants in a hierarchy as a list of status bars, one per user, above a
 * horizontal strip of summary cards. A timer waits until product data is loaded, then starts the
 * summary request and a chain of calls: hierarchy lookup, then the site and position lists if
 * empty, then a paged descendants query. Each response is grouped by user into view models. Those
 * become list items with proportional bar widths and corner radii, bound to the ListView on the
 * main thread. Reaching the last row asks for the next page, and the search box sends a filtered
 * query to the same completion handler. Shared fields such as the page index, current user,
 * CalledFirstQuery and the loading indicator's visibility coordinate these asynchronous callbacks.
 */
#region Includes
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
#endregion

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page class; built entirely in code in the constructor, with all network work driven by
    /// callbacks that update the fields below.
    /// </summary>
    public class StatsDescendantsV2 : MenuContainerPage
    {
        #region Attributes
        /// <summary>
        /// Source of options, session id, cached lookup lists (sites, positions, products used) and
        /// the data access layer used for every request on this page.
        /// </summary>
        DataManager DataManager;

        /// <summary>
        /// Page that opened this one; the navigation button strip is added only when this is a
        /// Stats page.
        /// </summary>
        object p_ParentPage;

        ActivityIndicator ai_Loading;

        /// <summary>
        /// User whose descendants are listed; zero until LoadDescLoggedInUserStats substitutes the
        /// logged-in user's id.
        /// </summary>
        int i_CurrentMultiUserId = 0;

        Label lbl_NoStatsMsg;

        /// <summary>
        /// Zero-based page of the descendants query; row ranges are computed from it and
        /// i_PageSize, and zero also means the list is rebuilt from scratch.
        /// </summary>
        int i_CurrentPageIndex = 0;

        /// <summary>
        /// Set only on the first response for a user, true when that response held exactly
        /// i_PageSize rows.
        /// </summary>
        bool b_MoreThanOnePageOfData = false;

        /// <summary>
        /// Gate for infinite scroll: ItemAppearing requests another page only while this is true.
        /// </summary>
        bool b_MoreDataToLoad = false;

        bool b_QueryRunning = false;

        bool b_ClearingSearch = false;

        StackLayout sl_Summary;

        List<Bravatec.Xamarin.Forms.MultiUser> l_Users;
        Grid g_Main;

        /// <summary>
        /// Accumulates every view model from every page for the current user; cleared only when a
        /// user's stats are reloaded.
        /// </summary>
        List<ParentMIRIVOCombinedDescendants> l_AllParentRawData = new List<ParentMIRIVOCombinedDescendants>();

        /// <summary>
        /// View models from the latest response only; cleared at the start of each completion, and
        /// DrawDescStats reads from this list.
        /// </summary>
        List<ParentMIRIVOCombinedDescendants> l_ParentRawData = new List<ParentMIRIVOCombinedDescendants>();

        /// <summary>
        /// Rows per page; page 0 asks for rows 1 to 50, page 1 for rows 51 to 100.
        /// </summary>
        int i_PageSize = 50;

        int i_Skip = 0;

        /// <summary>
        /// Marks the first response after a reload with ClearSearch, so b_MoreThanOnePageOfData is
        /// computed once per user.
        /// </summary>
        bool b_FirstLoadForUser = true;

        bool DrawingMoreProducts = false;

        string s_Mode = "";

        Grid g_Overlay;

        /// <summary>
        /// When true, the hierarchy and position callbacks skip starting the descendants query,
        /// because a first-page query is already running or done for this user.
        /// </summary>
        bool CalledFirstQuery;

        Entry e_Search;

        /// <summary>
        /// Set once a response has been drawn; other members of the program can read it.
        /// </summary>
        internal bool DescStatsDrawn = false;

        ListView lv_ListDescendants;

        /// <summary>
        /// Items bound to the ListView; replaced with a new list on page 0 and appended to on later
        /// pages.
        /// </summary>
        internal List<DescStatsListItem> l_ItemstoDraw;

        /// <summary>
        /// Last item of the bound source, recorded when a row appears; used to spot the end of the
        /// list and to keep scroll position after a redraw.
        /// </summary>
        DescStatsListItem nl_Last = null;

        /// <summary>
        /// First row of the summary response; starts as an empty instance so the cards can read it
        /// before any data arrives.
        /// </summary>
        MIRIVONextGenDescendantSummary currentSummary = new MIRIVONextGenDescendantSummary();

        /// <summary>
        /// Shows the tapped image's ClassId in an alert; tap_Search triggers a filtered query.
        /// </summary>
        TapGestureRecognizer tap_Course = new TapGestureRecognizer();
        TapGestureRecognizer tap_Search = new TapGestureRecognizer();

        ScrollView sv_SummaryScroller;

        /// <summary>
        /// Scroll offset recorded when the summary strip is shown or hidden.
        /// </summary>
        double previousScrollPosition = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the layout: row 0 nav buttons (only for a Stats parent with a MultiUser), row 1
        /// summary strip, row 2 search box with clear and search buttons, row 3 the list with the
        /// no-data label and spinner on top. It then starts a timer that loads data once products
        /// are available.
        /// </summary>
        public StatsDescendantsV2(DataManager dataManager, object ParentPage) : base(false)
        {
            this.DataManager = dataManager;
            this.p_ParentPage = ParentPage;
            this.DescStatsDrawn = false;

            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Padding = 0;
            this.Title = "Descendants Stats";
            if (this.DataManager.Options.ShowNavBarMenu)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImageSource = this.DataManager.Options.BackgroundImage;
            }


            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = this.DataManager.Options.PageBackground
            };
            // Rows 0 to 2 size to content and row 3, the list, takes the remaining height. Row 1
            // is later collapsed to zero height when the list scrolls.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Only this branch puts something in child slot 0 as StatsNavButtons;
            // ScrollNavButtonIntoView and ChangeMyStatsLabel check for it before casting.
            if ((this.p_ParentPage is Stats) && this.DataManager.MultiUser != null)
            {
                g_Main.Children.Add(new StatsNavButtons(this.DataManager, (Stats)this.p_ParentPage, StatsPage.DescStats));
            }

            sl_Summary = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
            // Horizontal scroller for the summary cards, fixed at 150 high to match the card
            // height.
            sv_SummaryScroller = new ScrollView { Content = sl_Summary, Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Always, HeightRequest = 150, Padding = new Thickness(0), Margin = new Thickness(20, 0, 20, 5) };
            g_Main.Children.Add(sv_SummaryScroller, 0, 1);

            Grid gr_Refresh = new Grid
            {
                Padding = 0,
                Margin = 0,
                Opacity = 0.8
            };

            // Disabled until the first draw completes; DrawDescStats enables it, and searches
            // disable it again while a query runs.
            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search (by name or position)", this.DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                FontSize = 15
            };
            // The search button's opacity is its enabled flag: 1 when there is text, 0.8 when
            // empty. The search tap handler checks it for exactly 1.
            e_Search.TextChanged += (sender, e) =>
            {
                gr_Refresh.Opacity = e.NewTextValue.Length > 0 ? 1 : 0.8;
            };

            // The search entry, the clear X and the search button share grid row 2. Margins and
            // End alignment place the two buttons over the right side of the entry.
            g_Main.Children.Add(new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(10, 0, 50, 0)
            }, 0, 2);

            Grid fr_SearchClear = new Grid
            {
                Padding = 0,
                HeightRequest = 25,
                WidthRequest = 25,
                IsClippedToBounds = true,
                Margin = new Thickness(0, 15, 65, 15),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new CachedImageExtended {Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.whiteOnGreyX.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 25, WidthRequest = 25, Margin = 0},
                    new BoxView {BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 25}
                }
            };
            g_Main.Children.Add(fr_SearchClear, 0, 2);

            // Clearing acts only when there is text. Setting the text to empty fires TextChanged,
            // which drops the search button back to 0.8. Resetting the page index to 0 makes the
            // unfiltered query rebuild the list from the start.
            fr_SearchClear.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    // Null-conditional comparison: null text gives null, which is not greater than
                    // 0, so nothing happens.
                    if (e_Search.Text?.Length > 0)
                    {
                        e_Search.IsEnabled = false;
                        e_Search.Text = "";
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        b_QueryRunning = true;
                        i_CurrentPageIndex = 0;
                        CombinedStatsProductsQuery();
                    }
                })
            });

            Frame fr_Search = new Frame
            {
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 15, 10, 15),
                Content = gr_Refresh
            };

            gr_Refresh.Children.Add(new CachedImageExtended {Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Search.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 5});
            gr_Refresh.Children.Add(new BoxView {BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30});
            g_Main.Children.Add(fr_Search, 0, 2);

            fr_Search.GestureRecognizers.Add(tap_Search);
            // Runs a search only when text is present (opacity 1). Setting the opacity back to 0.8
            // stops repeat taps from requerying until the text changes again. The press animation
            // runs after the request is sent, so it does not delay the query.
            tap_Search.Tapped += async (object sender, EventArgs e) =>
            {
                if (gr_Refresh.Opacity==1)
                {
                    e_Search.IsEnabled = false;
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_QueryRunning = true;
                    gr_Refresh.Opacity = 0.8;
                    // Search results start a new list in DrawDescStats, because a page index of 0
                    // means it builds a new item list.
                    i_CurrentPageIndex = 0;
                    SearchCombinedStatsProductsQuery(e_Search.Text);

                    await fr_Search.ScaleTo(0.8, 250);
                    await Task.Delay(200);
                    await fr_Search.ScaleTo(1, 250);
                }
            };

            // Recycling both elements and templates needs the template given as a type, which is
            // why ListViewDescStats is passed to DataTemplate by type.
            g_Main.Children.Add(lv_ListDescendants = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                RowHeight = 55,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(ListViewDescStats))
            }, 0, 3);
            lv_ListDescendants.ItemTapped += Lv_ListDescendants_ItemTapped;

            // Infinite scroll: when the last bound item appears, more data is expected and no load
            // is showing, the next page is requested. The spinner's visibility is the guard that
            // stops a second request while one is running.
            lv_ListDescendants.ItemAppearing += (object sender, ItemVisibilityEventArgs e2) =>
            {
                DescStatsListItem cur_item = e2.Item as DescStatsListItem;
                // Assumes ItemsSource is set; DrawDescStats assigns it before rows can appear.
                nl_Last = lv_ListDescendants.ItemsSource.Cast<DescStatsListItem>().Last();
                if ((cur_item == nl_Last) && b_MoreDataToLoad && (!ai_Loading.IsVisible))
                {
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    i_CurrentPageIndex++;
                    CombinedStatsProductsQuery();
                    GC.Collect();
                }
            };
            lv_ListDescendants.Scrolled += Lv_ListDescendants_Scrolled;

            // Overlay spans column 0 to 1 and rows 0 to 4, the whole page; it starts hidden and
            // transparent.
            g_Overlay = new Grid { IsVisible = false, BackgroundColor = Color.Black, Opacity = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            g_Overlay.Children.Add(new Label { Text = "Loading More Stats...", FontSize = 16, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center });
            g_Main.Children.Add(g_Overlay, 0, 1, 0, 4);



            // Shares row 3 with the list and the spinner; DrawDescStats shows it when no items
            // were built.
            g_Main.Children.Add(lbl_NoStatsMsg = new Label
            {
                Text = "No Stats",
                IsVisible = false,
                FontSize = 16,
                TextColor = this.DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 3);

            // Visible from the start, so the page shows loading until the first draw hides it.
            g_Main.Children.Add(ai_Loading = new ActivityIndicator
            {
                Color = this.DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 3);

            this.Content = g_Main;

            tap_Course.Tapped += (object sender, EventArgs e) => {
                CachedImageExtended c = (CachedImageExtended)sender;
                DisplayAlert("", c.ClassId, "OK");
            };

            // Polls every 500 ms; returning true keeps the timer going while
            // DataManager.l_ProductsUsed is empty, and returning false stops it after the summary
            // and stats loads have started. Both loads need product data: the summary cards look
            // up course icons in it.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
            {
                if (this.DataManager.l_ProductsUsed.Count == 0)
                {
                    return true;
                }
                CallDescendantsSummary();
                LoadDescLoggedInUserStats();
                return false;
            });
        }
        #endregion

        #region Events and Methods
        /// <summary>
        /// Near the top (ScrollY under 10) the summary row is restored to Auto height and faded in.
        /// Further down it fades out and the row collapses to 0 height, giving the list more room.
        /// The Opacity == 1 check runs the collapse once per fade-out rather than on every scroll
        /// event. On Android the handler unsubscribes itself after the first collapse, so there the
        /// strip stays hidden after that.
        /// </summary>
        void Lv_ListDescendants_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY < 10)
            {
                previousScrollPosition = e.ScrollY;

                sv_SummaryScroller.FadeTo(1, 500);

                g_Main.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
            }
            else if (sv_SummaryScroller.Opacity == 1)
            {
                previousScrollPosition = e.ScrollY;

                sv_SummaryScroller.FadeTo(0, 500);
                g_Main.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);

                if (Device.RuntimePlatform == Device.Android)
                {
                    lv_ListDescendants.Scrolled -= Lv_ListDescendants_Scrolled;
                }
            }
        }
        /// <summary>
        /// Clears the selection so the same row can be tapped again, then opens the individual
        /// stats page for the tapped user with that item's id, name and position.
        /// </summary>
        void Lv_ListDescendants_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            DescStatsListItem selectedItem = e.Item as DescStatsListItem;
            Navigation.PushAsync(new StatsIndividual(this.DataManager, this, selectedItem.MultiUserId, selectedItem.Name, selectedItem.Position, false));
        }
        /// <summary>
        /// Completion callback for a reset request. It reads the result and shows the notice on the
        /// main thread, because the callback may arrive on another thread. Any exception goes to
        /// GenericFaultHandling.
        /// </summary>
        void CourseResetCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.DataAccess.GetObject<StringResult>(result);
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
                });
            }
            catch (Exception fault)
            {
                this.DataManager.GenericFaultHandling(fault);
            }
        }

        /// <summary>
        /// Requests the summary for the logged-in user (not i_CurrentMultiUserId) and keeps only
        /// the first returned row. It then waits, polling every 500 ms, until products are loaded,
        /// because the course cards need product icons. Once products are loaded it builds five
        /// cards on the main thread and appends them to sl_Summary. Any exception in the callback
        /// is swallowed, so a failed summary leaves the strip empty.
        /// </summary>
        void CallDescendantsSummary()
        {
            this.DataManager.DataAccess.CallMIRIVO(this.DataManager.SessionId, "nextgendescendantstatssummary", new List<Param> { new Param("MultiUserId", ((MultiUser)this.DataManager.MultiUser).MultiUserId) }, (res) =>
            {
                try
                {
                    List<MIRIVONextGenDescendantSummary> l_SummaryData = this.DataManager.DataAccess.GetList<MIRIVONextGenDescendantSummary>(res, true);
                    if (l_SummaryData?.Count > 0) {
                        currentSummary = l_SummaryData[0];

                        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () => {
                            if (this.DataManager.l_ProductsUsed.Count == 0)
                            {
                                return true;
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                List<string> l_Names = new List<string>();
                                l_Names.Add("% descendants fully complete");
                                l_Names.Add("% not started any courses");
                                l_Names.Add("Total courses not started");
                                l_Names.Add("Most accessed course");
                                l_Names.Add("Least accessed course");

                                // Each card is a frame holding a grid: a fixed 35-high title row
                                // with a 1-pixel divider at its bottom edge. The switch below then
                                // adds a second row with the value.
                                foreach (string Name in l_Names)
                                {
                                    Frame fr_Summary = new Frame
                                    {
                                        HasShadow = false,
                                        HeightRequest = 150,
                                        WidthRequest = 250,
                                        Padding = 5,
                                        BackgroundColor = Color.White,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                        Content = new Grid
                                        {
                                            RowDefinitions = {
                                                new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute)}
                                            },
                                            Children = {
                                                new FontLabel { Text = Name, TextColor = Color.Black, FontFamily = this.DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(12, 0, 0, 0) },
                                                new BoxView { BackgroundColor = Color.LightGray, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 0), HeightRequest = 1}
                                            }
                                        }
                                    };

                                    switch (Name)
                                    {
                                        // The first three cards show one centred value from
                                        // currentSummary: the first two as percentages with a "%"
                                        // suffix, the third as a plain count.
                                        case "% descendants fully complete":
                                        case "% not started any courses":
                                        case "Total courses not started":

                                            ((Grid)fr_Summary.Content).RowDefinitions.Add(new RowDefinition { });

                                            FontLabel fl_PercentSummary = new FontLabel { TextColor = Color.Black, FontFamily = this.DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(12, 0, 0, 0) };
                                            switch(Name)
                                            {
                                                case "% descendants fully complete":
                                                    fl_PercentSummary.Text = currentSummary.PercentCompliant + "%";
                                                    break;
                                                case "% not started any courses":
                                                    fl_PercentSummary.Text = currentSummary.PercentNotStarted + "%";
                                                    break;
                                                case "Total courses not started":
                                                    fl_PercentSummary.Text = currentSummary.NotStarted.ToString();
                                                    break;
                                            }
                                            ((Grid)fr_Summary.Content).Children.Add(fl_PercentSummary, 0, 1);

                                            break;
                                        // The course cards show the course icon in a 70-wide
                                        // column and the course name beside it. The icon comes
                                        // from matching the summary's product id against
                                        // DataManager.l_ProductsUsed. When no product matches, the
                                        // image has no source and only the name shows.
                                        case "Most accessed course":
                                        case "Least accessed course":

                                            ((Grid)fr_Summary.Content).RowDefinitions.Add(new RowDefinition { });

                                            Grid gr_Course = new Grid
                                            {
                                                ColumnDefinitions = {
                                                    new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute)},
                                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                                                },
                                                VerticalOptions = LayoutOptions.FillAndExpand
                                            };

                                            FontLabel fl_ProdName = new FontLabel { TextColor = Color.Black, FontFamily = this.DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(12, 0, 0, 0) };
                                            CachedImageExtended ci_Prod = new CachedImageExtended
                                            {
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.Center,
                                                DownsampleToViewSize = true,
                                                HeightRequest = 50,
                                                WidthRequest = 50
                                            };
                                            gr_Course.Children.Add(ci_Prod);

                                            switch (Name)
                                            {
                                                case "Most accessed course":
                                                    fl_ProdName.Text = currentSummary.MostAccessed;
                                                    // l_ProductsUsed is cast to IEnumerable of
                                                    // ProductsUsed so FirstOrDefault can search it by
                                                    // ProductId.
                                                    Bravatec.Xamarin.Forms.ProductsUsed currentMostProduct = ((IEnumerable<Bravatec.Xamarin.Forms.ProductsUsed>)this.DataManager.l_ProductsUsed).FirstOrDefault(f => f.ProductId == currentSummary.MostAccessedProductId);
                                                    if (currentMostProduct != null)
                                                    {
                                                        string prodUrl = currentMostProduct.IconUrl;
                                                        ci_Prod.Source = HelperMethods.GetUrl(prodUrl);
                                                    }
                                                        
                                                    break;
                                                case "Least accessed course":
                                                    fl_ProdName.Text = currentSummary.LeastAccessed;
                                                    Bravatec.Xamarin.Forms.ProductsUsed currentLeastProduct = ((IEnumerable<Bravatec.Xamarin.Forms.ProductsUsed>)this.DataManager.l_ProductsUsed).FirstOrDefault(f => f.ProductId == currentSummary.LeastAccessedProductId);
                                                    if (currentLeastProduct != null)
                                                        ci_Prod.Source = HelperMethods.GetUrl(currentLeastProduct.IconUrl);
                                                    break;
                                            }

                                            gr_Course.Children.Add(fl_ProdName, 1, 0);

                                            ((Grid)fr_Summary.Content).Children.Add(gr_Course, 0, 1);

                                            break;
                                    }

                                    sl_Summary.Children.Add(fr_Summary);
                                }
                            });

                            return false;
                        });
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Entry point for loading a user's descendants; 0 (the default) means the logged-in user.
        /// CalledFirstQuery becomes true only when the same non-zero user is requested again.
        /// Example: the constructor calls with 0, so it is false and the id becomes the logged-in
        /// user's; a later call with that id sets it true, and the hierarchy callback then skips
        /// the descendants query.
        /// </summary>
        internal void LoadDescLoggedInUserStats(int MultiUserId = 0)
        {
            CalledFirstQuery = ((i_CurrentMultiUserId > 0) && (i_CurrentMultiUserId == MultiUserId));
            i_CurrentMultiUserId = MultiUserId;
            if (i_CurrentMultiUserId == 0)
            {
                i_CurrentMultiUserId = ((MultiUser)this.DataManager.MultiUser).MultiUserId;
            }
            LoadDescStats(i_CurrentMultiUserId);
        }

        /// <summary>
        /// Resets the list and state for a user, then fetches that user's hierarchy. Its callback
        /// runs the next step: the site list if empty, else the position list if empty, else the
        /// descendants query unless CalledFirstQuery is set. CallSiteList continues on to
        /// CallPositionList, which starts the query, so the lookup lists are filled before
        /// MobileHierarchyStatsQueryCompleted uses them. Ids of 0 or less stop after clearing the
        /// list. ClearSearch marks the next response as the first for this user.
        /// </summary>
        internal void LoadDescStats(int MultiUserId, bool ClearSearch = true)
        {
            i_CurrentMultiUserId = MultiUserId;
            lv_ListDescendants.ItemsSource = null;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;

            if (ClearSearch)
            {
                b_FirstLoadForUser = true;
                b_ClearingSearch = true;
                b_ClearingSearch = false;
            }

            // Starting from page 0 with both view-model lists cleared means the next draw builds a
            // new item list.
            if (i_CurrentMultiUserId > 0)
            {
                i_CurrentPageIndex = 0;
                b_MoreDataToLoad = true;

                l_AllParentRawData.Clear();
                l_ParentRawData.Clear();
                b_QueryRunning = true;

                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Param> { new Param("MultiId", ((MultiUser)this.DataManager.MultiUser).MultiId), new Param("MultiUserId", i_CurrentMultiUserId) }, (result) =>
                {
                    try
                    {
                        // l_Users maps each MultiUserId in the descendants response to a name,
                        // site and position; MobileHierarchyStatsQueryCompleted looks users up
                        // here.
                        l_Users = this.DataManager.DataAccess.GetList<global::Bravatec.Xamarin.Forms.MultiUser>(result, true);
                        if (l_Users.Count > 0)
                        {
                            // Null-conditional: a null l_Sites gives null, which does not equal 0,
                            // so a null list skips straight to the position check.
                            if (this.DataManager.l_Sites?.Count == 0)
                            {
                                CallSiteList();
                            }
                            else if (this.DataManager.l_Positions?.Count == 0)
                            {
                                CallPositionList();
                            }
                            else if (!CalledFirstQuery)
                            {
                                CombinedStatsProductsQuery();
                            }
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Loads the sites for the current MultiId into DataManager.l_Sites, then always continues
        /// to CallPositionList so the chain reaches the descendants query. A failure is swallowed
        /// and stops the chain.
        /// </summary>
        void CallSiteList()
        {
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", ((MultiUser)this.DataManager.MultiUser).MultiId) }, (result) =>
            {
                try
                {
                    this.DataManager.l_Sites = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Site_View>(result, true);
                    CallPositionList();
                }
                catch { }
            });

        }

        /// <summary>
        /// Loads active positions for the current MultiId into DataManager.l_Positions, then starts
        /// the descendants query unless a first-page query already ran for this user.
        /// </summary>
        void CallPositionList()
        {
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param> { new Param("MultiId", ((MultiUser)this.DataManager.MultiUser).MultiId), new Param("Active", true) }, (result) =>
            {
                try
                {
                    this.DataManager.l_Positions = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Position>(result, true);
                    if (!CalledFirstQuery)
                    {
                        CombinedStatsProductsQuery();
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Requests one page of the unfiltered descendants query. Rows are 1-based and inclusive:
        /// page index 2 with a page size of 50 gives RowFrom 101 and RowTo 150. CalledFirstQuery is
        /// set whenever page 0 is requested, so the lookup callbacks do not start a duplicate
        /// query.
        /// </summary>
        void CombinedStatsProductsQuery()
        {
            CalledFirstQuery = (i_CurrentPageIndex == 0);
            this.DataManager.DataAccess.CallMIRIVO(this.DataManager.SessionId, "combinedconsolegetdescendantsdataquerypaged", new List<Param> { new Param("MultiUserId", i_CurrentMultiUserId), new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1), new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize) }, MobileHierarchyStatsQueryCompleted);
        }

        /// <summary>
        /// Filtered query with a fixed range of 0 to 25 regardless of i_CurrentPageIndex. Its
        /// results go to the same completion handler as unfiltered pages.
        /// </summary>
        void SearchCombinedStatsProductsQuery(string SearchTerm)
        {
            CalledFirstQuery = (i_CurrentPageIndex == 0);
            this.DataManager.DataAccess.CallMIRIVO(this.DataManager.SessionId, "combinedconsolegetdescendantsdataquerypaged", new List<Param> { new Param("MultiUserId", i_CurrentMultiUserId), new Param("Filter", SearchTerm), new Param("RowFrom", 0), new Param("RowTo", 25) }, MobileHierarchyStatsQueryCompleted);
        }

        /// <summary>
        /// Handles both paged and search responses. It groups rows by MultiUserId and builds one
        /// view model per user from l_Users, l_Sites and l_Positions. Users whose first name is
        /// "virtual" (any case) are dropped. It then decides whether more pages remain and draws. A
        /// null response is treated as an empty list, and any exception goes to
        /// GenericFaultHandling.
        /// </summary>
        void MobileHierarchyStatsQueryCompleted(IAsyncResult result)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.MIRIVOCombinedDescendantsQuery> source = this.DataManager.DataAccess.GetList<global::Bravatec.Xamarin.Forms.MIRIVOCombinedDescendantsQuery>(result, true) ?? new List<MIRIVOCombinedDescendantsQuery>();
                List<IGrouping<int, MIRIVOCombinedDescendantsQuery>> l_SortedStats = source.GroupBy(g => g.MultiUserId).ToList();
                List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>> l_PageForDrawing = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();
                List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>> l_PageForDrawingFirstPage = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();
                List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>> l_PageForDrawingNonFirstPage = new List<KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>>();

                // Both branches build the same list of user groups; only the list it is collected
                // in differs. After the loop l_PageForDrawing holds every group in response order.
                for (int i = 0; i < l_SortedStats.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(e_Search.Text))
                    {
                        l_PageForDrawingNonFirstPage.Add(new KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>(l_SortedStats[i].Key, l_SortedStats[i].ToList()));
                        l_PageForDrawing = l_PageForDrawingNonFirstPage.ToList();
                    }
                    else
                    {
                        l_PageForDrawingFirstPage.Add(new KeyValuePair<int, List<MIRIVOCombinedDescendantsQuery>>(l_SortedStats[i].Key, l_SortedStats[i].ToList()));
                        l_PageForDrawing = l_PageForDrawingFirstPage.ToList();
                    }
                }

                // Fillin ParentStats
                l_ParentRawData.Clear();
                foreach (KeyValuePair<int, List<Bravatec.Xamarin.Forms.MIRIVOCombinedDescendantsQuery>> hcdq in l_PageForDrawing)
                {
                    // When a user is missing from l_Users, mu is null: the null-conditional
                    // comparison below then passes, and the item gets the name " " with no site or
                    // position.
                    Bravatec.Xamarin.Forms.MultiUser mu = l_Users.FirstOrDefault(f => (f.MultiUserId == (hcdq.Value.First()).MultiUserId));
                    Bravatec.Xamarin.Forms.Site_View currentSite = this.DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu?.SiteId);
                    Bravatec.Xamarin.Forms.Position currentPosition = this.DataManager.l_Positions.FirstOrDefault(f => f.PositionId == mu?.PositionId);
                    if (mu?.Firstname.ToLower() != "virtual")
                    {
                        ParentMIRIVOCombinedDescendants parentViewModel = new ParentMIRIVOCombinedDescendants
                        {
                            l_ProductStatuses = source.Where(w => w.MultiUserId == (hcdq.Value.First()).MultiUserId).ToList(),
                            NameText = mu?.Firstname + " " + mu?.Surname,
                            Surname = mu?.Surname,
                            Position = currentPosition?.Description,
                            Site = currentSite?.SiteName,
                            l_MultiProducts = this.DataManager.l_ProductsUsed,
                            MultiUserId = (hcdq.Value.First()).MultiUserId,
                            NoOfFailedCourses = source.Count(c => c.MultiUserId == (hcdq.Value.First()).MultiUserId && c.CurrentStatus == "-2")
                        };
                        l_AllParentRawData.Add(parentViewModel);
                        l_ParentRawData.Add(parentViewModel);
                    }
                }

                // Compares the number of distinct users in the response, not the row count,
                // against i_PageSize. Example: 50 rows covering 12 users gives 12 < 50, so no
                // further page is requested.
                b_MoreDataToLoad = (l_PageForDrawing.Count >= i_PageSize);

                if (b_FirstLoadForUser)
                {
                    b_FirstLoadForUser = false;
                    b_MoreThanOnePageOfData = (source.Count == i_PageSize);
                }

                // DrawDescStats reads l_ParentRawData and i_CurrentPageIndex, so the page index
                // must still match the request that produced this response.
                DrawDescStats();

                b_QueryRunning = false;
                this.DescStatsDrawn = true;
            }
            catch (Exception fault)
            {
                this.DataManager.GenericFaultHandling(fault);
            }
        }

        /// <summary>
        /// On page 0 it starts a new item list, headed by the current user if present in this
        /// response. It then appends other users from this response sorted by surname, skipping the
        /// current user, empty names, the position "Site" and ids already listed. Each item's bar
        /// is split into four proportional segments: "-2" failed, other statuses in progress, "-1"
        /// complete and "-3" not started. The list is then rebound on the main thread.
        /// </summary>
        void DrawDescStats(bool ScrollToTop = false)
        {

            if (i_CurrentPageIndex == 0)
            {
                l_ItemstoDraw = new List<DescStatsListItem>();

                ParentMIRIVOCombinedDescendants parentDesStats = l_ParentRawData.FirstOrDefault(f => f.MultiUserId == i_CurrentMultiUserId);
                if (parentDesStats != null)
                {
                    DescStatsListItem headerItem = new DescStatsListItem { NameText = parentDesStats.NameText, Position= parentDesStats.Position, Site = parentDesStats.Site, FontFamily = this.DataManager.Options.TextFamily, FontFamilyBold = this.DataManager.Options.TextFamilyBold, MultiUserId = parentDesStats.MultiUserId };



                    // Each share is the count divided by the total, rounded to two decimals, then
                    // scaled to 0 to 100 and used as a star width. Example: 1 of 3 rows gives
                    // 0.333, rounded to 0.33, so the width is 33*. A zero share gives an absolute
                    // 0 width so the segment takes no space.
                    double IPercent = (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-2")) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;


                    headerItem.FailedCourseWidth = IPercent > 0 ? new GridLength(IPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                    headerItem.ShowFailedCourses = IPercent > 0;

                    // Any status outside these three codes counts as in progress.
                    List<string> CalcStatuses = new List<string> { "-1", "-2", "-3" };
                    double NotStartedPercent = (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-3")) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;
                    double InProgressPercent = (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus))) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;

                    headerItem.ShowInProgressCourses = (InProgressPercent > 0);
                    headerItem.InProgressCourseWidth = InProgressPercent > 0 ? new GridLength(InProgressPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // CPercent is the failed share plus the in-progress share. When it reaches
                    // 100, the in-progress segment is the rightmost visible one, so its right
                    // corners are rounded. Example: 1 failed and 3 in progress of 4 gives 25 + 75
                    // = 100.
                    double CPercent = (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-2")) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;
                    CPercent += (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => !(CalcStatuses.Contains(c.CurrentStatus)))) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;

                    double CompletePercent = (Math.Round(Convert.ToDouble((parentDesStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-1")) / (Convert.ToDouble(parentDesStats.l_ProductStatuses.Count))), 2)) * 100;

                    headerItem.ShowCompleteCourses = (CompletePercent > 0);
                    headerItem.CompleteCourseWidth = CompletePercent > 0 ? new GridLength(CompletePercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // Corner radii follow the bar order failed, in progress, complete, not
                    // started. CornerRadius(3,0,3,0) rounds the left corners, (0,3,0,3) the right
                    // ones, and 3 alone all four. A segment gets left rounding when no segment is
                    // to its left, right rounding when none follows, and full rounding when it
                    // fills the bar.
                    headerItem.FailedCoursesCornerRadius = (IPercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);
                    headerItem.InProgressCoursesCornerRadius = headerItem.ShowFailedCourses ? (CPercent == 100) ? new CornerRadius(0, 3, 0, 3) : new CornerRadius(0, 0, 0, 0) : (CPercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);
                    // Complete is leftmost only when neither failed nor in-progress is shown.
                    // Otherwise it is square when a not-started segment follows it, or rounded on
                    // the right when it ends the bar.
                    headerItem.CompleteCoursesCornerRadius = ((!headerItem.ShowFailedCourses) && (!headerItem.ShowInProgressCourses)) ? (CompletePercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0) : NotStartedPercent > 0 ? new CornerRadius(0) : new CornerRadius(0, 3, 0, 3);
                    headerItem.NotStartedCourseWidth = NotStartedPercent > 0 ? new GridLength(NotStartedPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    l_ItemstoDraw.Add(headerItem);
                }
            }

            // The Any check skips users already listed, so a user returned on more than one page
            // appears once. Sorting by surname applies within this response only; later pages are
            // appended after earlier ones.
            foreach (ParentMIRIVOCombinedDescendants parentStats in l_ParentRawData.Where(w => (w.MultiUserId != i_CurrentMultiUserId) && (w.NameText != "") && (w.Position!="Site")).OrderBy(o => o.Surname))
            {
                if (!l_ItemstoDraw.Any(a => (a.MultiUserId == parentStats.MultiUserId)))
                {
                    DescStatsListItem newDescItem = new DescStatsListItem { NameText = parentStats.NameText, Position = parentStats.Position, Site = parentStats.Site, FontFamily = this.DataManager.Options.TextFamily, FontFamilyBold = this.DataManager.Options.TextFamilyBold, MultiUserId = parentStats.MultiUserId };
                    // A user with no status rows gets the same share calculation skipped; the else
                    // branch fills the bar with the not-started segment alone.
                    if (parentStats.l_ProductStatuses.Count > 0)
                    {
                        double IPercent = (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-2")) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;
                        newDescItem.FailedCourseWidth = IPercent > 0 ? new GridLength(IPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                        newDescItem.ShowFailedCourses = IPercent > 0;

                        List<string> CalcStatuses = new List<string> { "-1", "-2", "-3" };
                        double NotStartedPercent = (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-3")) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;
                        double InProgressPercent = (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus))) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;

                        newDescItem.ShowInProgressCourses = (InProgressPercent > 0);
                        newDescItem.InProgressCourseWidth = InProgressPercent > 0 ? new GridLength(InProgressPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                        double CPercent = (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-2")) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;
                        CPercent += (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => !(CalcStatuses.Contains(c.CurrentStatus)))) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;

                        double CompletePercent = (Math.Round(Convert.ToDouble((parentStats.l_ProductStatuses.Count(c => c.CurrentStatus == "-1")) / (Convert.ToDouble(parentStats.l_ProductStatuses.Count))), 2)) * 100;

                        newDescItem.ShowCompleteCourses = (CompletePercent > 0);
                        newDescItem.CompleteCourseWidth = CompletePercent > 0 ? new GridLength(CompletePercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                        newDescItem.FailedCoursesCornerRadius = (IPercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);
                        newDescItem.InProgressCoursesCornerRadius = newDescItem.ShowFailedCourses ? (CPercent == 100) ? new CornerRadius(0, 3, 0, 3) : new CornerRadius(0, 0, 0, 0) : (CPercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);
                        newDescItem.CompleteCoursesCornerRadius = ((!newDescItem.ShowFailedCourses) && (!newDescItem.ShowInProgressCourses)) ? (CompletePercent == 100) ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0) : NotStartedPercent > 0 ? new CornerRadius(0) : new CornerRadius(0, 3, 0, 3);
                        newDescItem.NotStartedCourseWidth = NotStartedPercent > 0 ? new GridLength(NotStartedPercent, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                    }
                    else
                    {
                        newDescItem.ShowCompleteCourses = false;
                        newDescItem.ShowFailedCourses = false;
                        newDescItem.ShowInProgressCourses = false;
                        newDescItem.NotStartedCourseWidth = new GridLength(1, GridUnitType.Star);
                    }
                    l_ItemstoDraw.Add(newDescItem);
                }
            }

            // l_ItemstoDraw is a plain List that may be the same instance as before and sends no
            // change notices. The source is therefore cleared before reassigning it, forcing the
            // ListView to rebind. Scrolling to nl_Last keeps the row that triggered the load in
            // view after more rows are added. The search entry is re-enabled and the spinner
            // hidden only here, after a draw.
            Device.BeginInvokeOnMainThread(() =>
            {
                lv_ListDescendants.ItemsSource = null;
                lv_ListDescendants.ItemsSource = l_ItemstoDraw;
                lv_ListDescendants.ScrollTo(nl_Last, ScrollToPosition.End, false);
                this.DescStatsDrawn = true;
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                e_Search.IsEnabled = true;

                lbl_NoStatsMsg.IsVisible = (l_ItemstoDraw.Count < 1);
            });
        }

        /// <summary>
        /// Child 0 of the root grid is the nav button strip only when the constructor added it;
        /// otherwise it is the summary scroller and nothing happens.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)this.Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)this.Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Forwards the label text to the nav button strip when it is present at child 0; the
        /// default text is "MY STATS".
        /// </summary>
        internal void ChangeMyStatsLabel(string Name="MY STATS")
        {
            if (((Grid)this.Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)this.Content).Children[0]).ChangeMyStatsLabel(Name);
            }
        }
        #endregion
    }
}

/*
 * Shows the signed-in user's courses as a searchable, filterable list and launches the course the
 * user picks. The constructor builds the layout. When the shared product-usage list is empty it
 * fetches that list first. GetValidCombinedProducts then clears the shared valid-product list and
 * starts a chain of service callbacks. These refill the list, may tag products with unlocking
 * groups, mark parent/child groupings and dependencies, and end by calling DrawCourses on the main
 * thread. DrawCourses orders the products and may drop pathway courses; LoopThroughAndDrawCourses
 * builds one row per product that passes the filter and search text. Tapping a row either opens
 * the grouped view or runs connection checks, an optional compatibility pop-up and an SSO request
 * before the course opens, guarded by _isNavigating.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The page body is a three-row grid. The search box and refresh button share the first (auto)
    /// row. The filter labels sit in the second (auto) row. The course list, the loading spinner
    /// and the "No Courses" label overlay each other in the third (star) row.
    /// </summary>
    public class Courses : MenuContainerPage
    {
        private Grid g_Body;
        private DataManager DataManager;
        private Entry e_Search;
        private StackLayout sl_CourseList;
        private StackLayout sl_OthersList;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoCourses;
        /// <summary>
        /// Set while a valid-product request is in flight so GetValidCombinedProducts ignores
        /// repeat calls from refresh taps or OnAppearing. Each completion callback clears it before
        /// it processes its results.
        /// </summary>
        private bool b_GettingValidProds = false;
        /// <summary>
        /// Ordered list that DrawCourses rebuilds on every draw; the field is reused and cleared
        /// rather than replaced.
        /// </summary>
        private List<ValidProduct> products;
        /// <summary>
        /// Captured before the SSO request so the asynchronous callback can title the CourseViewer
        /// with the course being launched.
        /// </summary>
        private string s_LaunchedCourseTitle = "";
        private StackLayout sl_FilterList;
        /// <summary>
        /// Blocks further row taps while a launch flow is running; each branch of the tap,
        /// connection, pop-up and launch handlers sets it back to false when it finishes.
        /// </summary>
        private bool _isNavigating;
        /// <summary>
        /// True until the first OnAppearing, so the first appearance does not request again what
        /// the constructor already started.
        /// </summary>
        private bool _intial = true;
        /// <summary>
        /// Holds the ClassId of the selected filter label; it starts equal to defaultFilter, the
        /// "MY &lt;TITLE&gt;" label that applies no category filter.
        /// </summary>
        private string currentFilter = "";
        private string defaultFilter = "";
        /// <summary>
        /// Turned on in the multi-user callback when the user's multi-level configuration has any
        /// entry with key id 90. It switches DrawCourses to per-group ordering and
        /// LoopThroughAndDrawCourses to group header rows.
        /// </summary>
        private bool ShowUnlockingCategories = false;
        /// <summary>
        /// Configuration rows from GetUnlockingRules; a row's ReferenceId is overwritten with its
        /// group's order number when a product in that group is found.
        /// </summary>
        private List<Generic_Configuration> l_UnlockingGroups = new List<Generic_Configuration>();
        /// <summary>
        /// Optional list of parent configuration ids from the constructor; when null, every
        /// unlocking group is kept.
        /// </summary>
        private List<int> l_OnlyShowGroupCourses;
        private TapGestureRecognizer tap_Refresh = new TapGestureRecognizer();
        /// <summary>
        /// Distinct categories of the products used, in first-seen order; only the ones that end up
        /// with a drawn row are offered in the filter bar.
        /// </summary>
        private List<string> categoryFilters = new List<string>();
        /// <summary>
        /// Filled by TrendingQueryCompleted whenever that request returns; until then the trending
        /// filter matches nothing.
        /// </summary>
        private List<MIRIVOTrendingCourses> l_TrendingCourses = new List<MIRIVOTrendingCourses>();
        /// <summary>
        /// Debounce state for the search box: the last text the timer saw, when it last changed,
        /// and whether a timer is already ticking.
        /// </summary>
        private string s_SearchTerm = "";
        private DateTime dt_SearchTime = DateTime.Now;
        private bool b_SearchTimerRunning = false;
        /// <summary>
        /// True when the default filter is selected. It chooses sl_CourseList over sl_OthersList,
        /// so the default list and the filtered list are drawn into separate layouts.
        /// </summary>
        private bool CoursesTab = true;
        /// <summary>
        /// Grouping links (parent to child) for catalogue products and custom courses; see
        /// CheckGroupedCoures.
        /// </summary>
        private List<GenericLink> l_GroupedCourses = new List<GenericLink>();
        /// <summary>
        /// Dependency links whose Object_Id is the Id of a grouping link; they fill a child's
        /// dependency id lists.
        /// </summary>
        private List<GenericLink> l_GroupedDependencies = new List<GenericLink>();
        /// <summary>
        /// Compatibility message links that CheckCompatibility searches before a launch.
        /// </summary>
        private List<GenericLink> l_CompatibleCourses = new List<GenericLink>();
        private ScrollView sv_CoursesScroller;
        private ScrollView sv_FilterScroller;
        /// <summary>
        /// ConfigIds, when given, limits which unlocking groups are shown. Construction starts the
        /// data load, so the page fills in later from callbacks rather than before the constructor
        /// returns.
        /// </summary>
        public Courses(DataManager dataManager, List<int> ConfigIds = null)
            : base(false)
        {
            DataManager = dataManager;
            l_OnlyShowGroupCourses = ConfigIds;
            // Uses the "Courses" entry of PageTitles when present; for example, a title of
            // "Training" gives the default filter label "MY TRAINING".
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Courses") ? DataManager.Options.PageTitles["Courses"] : "Courses";
            currentFilter = "MY " + Title.ToUpper();
            defaultFilter = currentFilter;

            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            // Zero padding and row spacing let the three rows butt together; the two auto rows
            // size to their content and the star row takes the rest.
            g_Body = new Grid() { Padding = 0, RowSpacing = 0 };
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Added without a row index, so the background box sits in row 0 behind the search box
            // and refresh button.
            g_Body.Children.Add(new BoxView { BackgroundColor = DataManager.Options.PageBackground });

            // Starts disabled; DrawCourses enables it, so searching is only possible once a first
            // list has been drawn.
            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                FontSize = 15
            };
            // Text changes only start a timer when none is running; SearchTimer does the actual
            // debouncing and redraw.
            e_Search.TextChanged += (sender, e) =>
            {
                if (!b_SearchTimerRunning)
                {
                    b_SearchTimerRunning = true;
                    Device.StartTimer(TimeSpan.FromSeconds(0.1), SearchTimer);
                }
            };
            // The 50-unit right margin leaves room for the 40-wide refresh button, which shares
            // row 0 and is aligned to the end.
            var serachHolder = new Frame { BackgroundColor = Color.Transparent, HasShadow = false, Padding = new Thickness(10, 0), Content = e_Search, HeightRequest = 60, Margin = new Thickness(0, 0, 50, 0) };
            g_Body.Children.Add(serachHolder);

            var fr_Refresh = new Frame { HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = dataManager.Options.Primary, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 15, 10, 15) };
            var refreshGrid = new Grid { Padding = 0, Margin = 0, Children = { new SvgCachedImage { Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.coursesrefresh.svg"), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, DownsampleHeight = 50, Margin = 5 }, new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 } } };
            fr_Refresh.Content = refreshGrid;
            g_Body.Children.Add(fr_Refresh);
            fr_Refresh.GestureRecognizers.Add(tap_Refresh);
            // Shows the spinner and asks for a fresh product list; the press animation runs on its
            // own and does not wait for the data. LoopThroughAndDrawCourses hides the spinner
            // again once a draw finishes.
            tap_Refresh.Tapped += async (sender, e) =>
            {
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
                GetValidCombinedProducts();
                await fr_Refresh.ScaleTo(0.8, 250);
                await Task.Delay(200);
                await fr_Refresh.ScaleTo(1, 250);
            };

            // Horizontal filter strip in row 1; DrawFilterBar adds tappable labels to it.
            sl_FilterList = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 15 };
            sv_FilterScroller = new ScrollView { Orientation = ScrollOrientation.Horizontal, Padding = new Thickness(15, 5, 10, 15), Content = sl_FilterList };
            g_Body.Children.Add(sv_FilterScroller, 0, 1);

            // Seeds the bar with the default filter and "TRENDING". DrawFilterBar skips names
            // already present, so later calls only add categories.
            DrawFilterBar(new List<string> { currentFilter, "TRENDING" });
            // Two separate lists: the default filter draws into sl_CourseList and any other filter
            // into sl_OthersList, and the scroller shows one of them at a time.
            sl_CourseList = new StackLayout { Padding = 0, Spacing = 5 };
            sl_OthersList = new StackLayout { Padding = 0, Spacing = 5 };
            sv_CoursesScroller = new ScrollView { Padding = 0, Content = sl_CourseList };
            g_Body.Children.Add(sv_CoursesScroller, 0, 2);
            // Visible and running from the start; filter taps are ignored while it runs.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DataManager.Options.ActivityIndicatorColor };
            g_Body.Children.Add(ai_Loading, 0, 2);
            lbl_NoCourses = new Label { Text = "No Courses", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 40, 0, 0) };
            g_Body.Children.Add(lbl_NoCourses, 0, 2);
            Content = g_Body;
            // With no cached usage list, the constructor requests one and returns;
            // GetProductsUsedCompleted then derives the categories and starts the valid-product
            // fetch.
            if (DataManager.l_ProductsUsed.Count == 0)
            {
                DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>() { new Param("Session", DataManager.SessionId) }, GetProductsUsedCompleted);
                return;
            }
            else
            {
                // GroupBy with First keeps each category once in first-seen order; for example,
                // categories A, B, A, C give A, B, C.
                categoryFilters = DataManager.l_ProductsUsed.GroupBy(g => g.Category).Select(s => s.First().Category).ToList();
            }
            GetValidCombinedProducts();
        }

        /// <summary>
        /// Runs every 0.1 s and keeps ticking while it returns true. For example, if "ab" is
        /// complete by the 0.3 s tick, the ticks from 0.4 s to 0.7 s see at most 0.4 s of quiet.
        /// The 0.8 s tick sees 0.5 s, so it redraws and stops the timer.
        /// </summary>
        private bool SearchTimer()
        {
            // Any change since the last tick restarts the quiet period.
            if (e_Search.Text != s_SearchTerm)
            {
                s_SearchTerm = e_Search.Text;
                dt_SearchTime = DateTime.Now;
                return true;
            }
            else if ((DateTime.Now - dt_SearchTime).TotalSeconds > 0.4)
            {
                // Logs the search with activity code 37, then redraws whichever list is active,
                // using the current filter.
                DataManager.RecordActivity(37, "Courses - Search Text Changed - " + e_Search.Text);
                DrawCourses(currentFilter, CoursesTab ? sl_CourseList : sl_OthersList);
                // Clearing the flag lets the next TextChanged start a new timer.
                b_SearchTimerRunning = false;
                return false;

            }
            else { return true; }

        }

        /// <summary>
        /// Later appearances, such as coming back from a course or the grouped page, fetch the
        /// valid products again so status and progress are fresh.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_intial)
            {
                _intial = false;
            }
            else
            {
                GetValidCombinedProducts();
            }
        }

        /// <summary>
        /// Callback for GetProductsUsed: it stores only active entries in the shared list, rebuilds
        /// the category list and then starts the valid-product fetch. Any exception goes to
        /// GenericFaultHandling and no fetch is started.
        /// </summary>
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result);
                DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active).ToList();
                categoryFilters = DataManager.l_ProductsUsed.GroupBy(g => g.Category).Select(s => s.First().Category).ToList();
                GetValidCombinedProducts();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Adds one tappable label per non-blank name that has no label yet. Labels are matched by
        /// ClassId, which holds the name as given, while the shown text is upper-cased. This method
        /// never removes labels.
        /// </summary>
        private void DrawFilterBar(List<string> filtersList)
        {
            foreach (var ss in filtersList.Where(w => !string.IsNullOrWhiteSpace(w)))
            {
                if (sl_FilterList.Children.FirstOrDefault(f => f is FontLabel && f.ClassId == ss) == null)
                {
                    // The default filter label starts in the Primary colour to show it as
                    // selected; all other labels use Secondary.
                    var fl_Filter = new FontLabel { Text = ss.ToUpper(), TextColor = ss == defaultFilter ? DataManager.Options.Primary : DataManager.Options.Secondary, FontFamily = DataManager.Options.TextFamilyLight, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, ClassId = ss };
                    fl_Filter.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                    {
                        // Taps are ignored while the spinner runs, because a fetch or draw is
                        // still filling the lists.
                        if (!ai_Loading.IsRunning)
                        {
                            // Resets every label in the strip to Secondary before highlighting the
                            // tapped one, so only one label looks selected.
                            foreach (var v in ((StackLayout)fl_Filter.Parent).Children.Where(w => w is FontLabel))
                            {
                                ((FontLabel)v).TextColor = DataManager.Options.Secondary;
                            }
                            fl_Filter.TextColor = DataManager.Options.Primary;
                            currentFilter = fl_Filter.ClassId;
                            CoursesTab = currentFilter == defaultFilter;
                            if (CoursesTab)
                            {
                                // The default list keeps its rows from earlier draws, so the empty
                                // label is hidden at once; the redraw below sets it again.
                                if (sl_CourseList.Children.Count > 0)
                                {
                                    lbl_NoCourses.IsVisible = false;
                                }
                                sv_CoursesScroller.Content = sl_CourseList;
                            }
                            else
                            {
                                sv_CoursesScroller.Content = sl_OthersList;
                            }

                            // Redraws the list for the newly selected filter.
                            DrawCourses(currentFilter, CoursesTab ? sl_CourseList : sl_OthersList);
                        }
                    })
                    });
                    sl_FilterList.Children.Add(fl_Filter);

                }
            }
        }

        /// <summary>
        /// Clears the shared list before requesting, so the callbacks append to an empty list.
        /// Multi-user sessions take priority over single-user ones. If neither user is set, nothing
        /// is requested.
        /// </summary>
        public void GetValidCombinedProducts()
        {
            if (!b_GettingValidProds)
            {
                b_GettingValidProds = true;
                DataManager.l_ValidProducts.Clear();
                if (DataManager.MultiUser != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidCombined", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUserValidProductsCombinedCompleted);
                }
                else if (DataManager.SingleUser != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserValidProducts", new List<Param>() { new Param("SingleId", DataManager.SingleUser.SingleId) }, GetSingleUserValidProductsCompleted);
                }
            }
        }

        /// <summary>
        /// Multi-user callback. It clears the in-flight flag, copies four fields of each returned
        /// product into new ValidProduct objects and swallows any error during the copy. It then
        /// starts the trending query without waiting for it, and continues to the unlocking rules
        /// or straight to the grouping links.
        /// </summary>
        private void GetMultiUserValidProductsCombinedCompleted(IAsyncResult result)
        {
            b_GettingValidProds = false;
            var valids = DataManager.DataAccess.GetList<ValidProduct>(result);
            try
            {
                foreach (ValidProduct vp in valids)
                {
                    DataManager.l_ValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CurrentStatus = vp.CurrentStatus, CustomCourseId = vp.CustomCourseId, PercentageComplete = vp.PercentageComplete });
                }
            }
            catch { }
            // Runs alongside the rest of the chain; l_TrendingCourses is replaced whenever this
            // returns, so the trending filter uses whatever has arrived by draw time.
            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "trendingcoursesanddocuments", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("DataSetNames", "TrendingCourses") }, TrendingQueryCompleted);
            // Any multi-level configuration entry with key id 90 turns on unlocking groups.
            ShowUnlockingCategories = DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 90) > 0;
            if (ShowUnlockingCategories == true)
            {
                GetUnlockingRules();
            }
            else
            {
                CheckGroupedCoures();
            }
        }

        /// <summary>
        /// On failure the previous trending list stays in place.
        /// </summary>
        void TrendingQueryCompleted(IAsyncResult result)
        {
            try
            {
                l_TrendingCourses = DataManager.DataAccess.GetList<MIRIVOTrendingCourses>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Requests the configuration rows with key id 92 and table id 17 whose parents are the
        /// user's key-90 entries. Each parent's Value is split on '-', taking the first part as the
        /// group order and the last as a comma list of ids. For example, "2-15,C7" gives order 2.
        /// Id 15 tags catalogue product 15, and "C7" fails the integer parse, so the "C" is
        /// stripped and custom course 7 is tagged.
        /// </summary>
        private void GetUnlockingRules()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>()
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Key_Id", 92),
                new Param("Generic_Configuration_Table_Id", 17),
                new Param("Parent_Id_List", "IdList", DataManager.MultiUser.GenericConfigMultiLevel.Where(w=> w.Generic_Configuration_Key_Id == 90).Select(s=> (object)s.Id).ToArray(), "Input")
            },res => {
                try
                {
                    l_UnlockingGroups = DataManager.DataAccess.GetList<Generic_Configuration>(res);
                    // When the page was opened with ConfigIds, only groups whose parent id is in
                    // that list are kept.
                    if (l_OnlyShowGroupCourses != null)
                    {
                        l_UnlockingGroups = l_UnlockingGroups.Where(w => l_OnlyShowGroupCourses.Contains(w.Parent_Id)).ToList();
                    }
                    // Whether groups are found, none are found or an exception is thrown,
                    // CheckGroupedCoures still runs so the page always moves on to drawing.
                    if (l_UnlockingGroups != null && l_UnlockingGroups.Count > 0)
                    {
                        foreach (var gc in l_UnlockingGroups)
                        {
                            Generic_Configuration gc_Grouping = DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Id == gc.Parent_Id);
                            if (gc_Grouping != null)
                            {
                                string[] parts = gc_Grouping.Value.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                if (parts.Length > 0)
                                {
                                    List<string> l_ProductIds = parts.Last().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                    if (l_ProductIds.Count > 0)
                                    {
                                        foreach (string s_P in l_ProductIds)
                                        {
                                            int i_Prod = 0;
                                            int.TryParse(s_P,out i_Prod);
                                            // A positive parse means a catalogue ProductId;
                                            // anything else is read as a custom course id after
                                            // removing "C".
                                            if( i_Prod > 0)
                                            {
                                                // Only products already in the shared valid list are
                                                // tagged; ids in the configuration that the user
                                                // does not have are skipped.
                                                var vP = DataManager.l_ValidProducts.FirstOrDefault(f => f.ProductId == i_Prod);
                                                if (vP != null)
                                                {
                                                    int i = 1;
                                                    int.TryParse(parts.First(), out i);
                                                    // The tagged product gets the group's order and the
                                                    // child row's Value as its group name, and the child
                                                    // row's ReferenceId takes the same order so
                                                    // DrawCourses can match products to groups.
                                                    vP.GroupUnlockingOrder = i;
                                                    vP.GroupUnlockingName = gc.Value;
                                                    gc.ReferenceId = i;
                                                }
                                            }
                                            else 
                                            {
                                                int i_CC = 0;
                                                int.TryParse(s_P.Replace("C", ""), out i_CC);
                                                var vP = DataManager.l_ValidProducts.FirstOrDefault(f => f.CustomCourseId == i_CC);
                                                if (vP != null)
                                                {
                                                    int i = 1;
                                                    int.TryParse(parts.First(), out i);
                                                    vP.GroupUnlockingOrder = i;
                                                    vP.GroupUnlockingName = gc.Value;
                                                    gc.ReferenceId = i;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        CheckGroupedCoures();
                    }
                    else
                    {
                        CheckGroupedCoures();
                    }
                }
                catch { CheckGroupedCoures(); }
            });
        }

        /// <summary>
        /// Four chained Get_Generic_Link requests, each started from the previous callback. They
        /// fetch compatibility links (key 1502), catalogue grouping links (key 1488, table 42),
        /// custom-course grouping links (key 1488, table 68) and, when any grouping exists,
        /// dependency links (key 1491). The id lists are read from l_ValidProducts when each
        /// request starts, so this must run after the valid list is filled.
        /// </summary>
        private void CheckGroupedCoures()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>()
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Key_Id", 1502),
                new Param("Object_Generic_Configuration_Table_Id", 42),
                new Param("Link_Generic_Configuration_Table_Id", 72)
            }, resCompatible => {
                // Kept for CheckCompatibility at launch time.
                l_CompatibleCourses = DataManager.DataAccess.GetList<GenericLink>(resCompatible);
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>()
                {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Key_Id", 1488),
                    new Param("Object_Generic_Configuration_Table_Id", 42),
                    new Param("Link_Generic_Configuration_Table_Id", 42),
                    new Param("Object_Id_List", "IdList", this.DataManager.l_ValidProducts.Select(s=> (object)s.ProductId).ToArray(), "Input")
                }, res_Links =>
                {
                    l_GroupedCourses = DataManager.DataAccess.GetList<GenericLink>(res_Links);
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>()
                    {
                        new Param("Id", null),
                        new Param("Generic_Configuration_Key_Id", 1488),
                        new Param("Object_Generic_Configuration_Table_Id", 68),
                        new Param("Link_Generic_Configuration_Table_Id", 68),
                        new Param("Object_Id_List", "IdList", this.DataManager.l_ValidProducts.Select(s=> (object)s.CustomCourseId).ToArray(), "Input")
                    }, res_CCLinks =>
                    {
                        // Custom-course links are appended to the catalogue links, so one list
                        // holds both kinds, told apart by their table ids.
                        l_GroupedCourses.AddRange(DataManager.DataAccess.GetList<GenericLink>(res_CCLinks));
                        if (l_GroupedCourses.Count > 0)
                        {
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>()
                            {
                                new Param("Id", null),
                                new Param("Generic_Configuration_Key_Id", 1491),
                                new Param("Object_Generic_Configuration_Table_Id", 85),
                                new Param("Object_Id_List", "IdList", l_GroupedCourses.Select(s=> (object)s.Id).ToArray(), "Input")
                            }, res_Dependencies => {
                                l_GroupedDependencies = DataManager.DataAccess.GetList<GenericLink>(res_Dependencies);
                                // For each grouping link, the object product becomes a parent. The
                                // linked child gets ParentCourseId, which hides it from the
                                // top-level list. For example, link Id 9 from product 10 to
                                // product 11, plus a dependency from 9 to product 12 (table 42),
                                // gives product 11 ParentCourseId 10 and DependencyCourseIds [12].
                                foreach (var gl in l_GroupedCourses)
                                {
                                    var vp = DataManager.l_ValidProducts.FirstOrDefault(f => f.ProductId == gl.Object_Id && gl.Object_Generic_Configuration_Table_Id == 42);
                                    if (vp != null)
                                    {
                                        vp.ParentCourse = true;
                                        var vp_Child = DataManager.l_ValidProducts.FirstOrDefault(f => f.ProductId == gl.Link_Id && gl.Link_Generic_Configuration_Table_Id == 42);
                                        if (vp_Child != null)
                                        {
                                            vp_Child.ParentCourseId = vp.ProductId;
                                            foreach (GenericLink gl_D in l_GroupedDependencies.Where(w => w.Object_Id == gl.Id))
                                            {
                                                // Dependencies on table 42 are catalogue products;
                                                // all others are recorded as custom course ids.
                                                if (gl_D.Link_Generic_Configuration_Table_Id == 42)
                                                {
                                                    vp_Child.DependencyCourseIds.Add(gl_D.Link_Id);
                                                }
                                                else
                                                {
                                                    vp_Child.DependencyCustomCourseIds.Add(gl_D.Link_Id);
                                                }
                                            }
                                        }
                                        // A link matched as a catalogue product is not checked
                                        // again as a custom course.
                                        continue;
                                    }
                                    if (vp == null)
                                    {
                                        // Custom-course path: the same marking as above, but
                                        // matched on CustomCourseId with table 68, and the child's
                                        // ParentCourseId is set to the parent's CustomCourseId.
                                        vp = DataManager.l_ValidProducts.FirstOrDefault(f => f.CustomCourseId == gl.Object_Id && gl.Object_Generic_Configuration_Table_Id == 68);
                                        if (vp != null)
                                        {
                                            vp.ParentCourse = true;
                                            var vp_Child = DataManager.l_ValidProducts.FirstOrDefault(f => f.CustomCourseId == gl.Link_Id && gl.Link_Generic_Configuration_Table_Id == 68);
                                            if (vp_Child != null)
                                            {
                                                vp_Child = DataManager.l_ValidProducts.FirstOrDefault(f => f.CustomCourseId == gl.Link_Id && gl.Link_Generic_Configuration_Table_Id == 68);
                                                if (vp_Child != null)
                                                {
                                                    vp_Child.ParentCourseId = vp.CustomCourseId;
                                                    foreach (GenericLink gl_D in l_GroupedDependencies.Where(w => w.Object_Id == gl.Id))
                                                    {
                                                        if (gl_D.Link_Generic_Configuration_Table_Id == 42)
                                                        {
                                                            vp_Child.DependencyCourseIds.Add(gl_D.Link_Id);
                                                        }
                                                        else
                                                        {
                                                            vp_Child.DependencyCustomCourseIds.Add(gl_D.Link_Id);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                // Drawing touches UI elements, so it is posted to the main thread
                                // from the service callback.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DrawCourses(currentFilter, CoursesTab ? sl_CourseList : sl_OthersList);
                                });
                            });
                        }
                        else
                        {
                            // No grouping links: skip the dependency request and draw straight
                            // away.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DrawCourses(currentFilter, CoursesTab ? sl_CourseList : sl_OthersList);
                            });
                        }
                    });
                });
            });
        }



        /// <summary>
        /// Adds each multi-user product not already present by ProductId as a catalogue entry
        /// (CustomCourseId 0), then requests the user's custom courses. Errors go to
        /// GenericFaultHandling.
        /// </summary>
        private void GetMultiUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                var vps = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result);
                foreach (MultiUsersValidUsers_Employees_View vp in vps)
                {
                    if (DataManager.l_ValidProducts.Where(t => vp.ProductId == t.ProductId).Count() == 0)
                    {
                        // Math.Round with zero digits and no mode rounds halves to even, so 62.5
                        // becomes 62 and 63.5 becomes 64 before the integer parse.
                        DataManager.l_ValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                    }
                }
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUsersValidCustomCoursesCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Adds each custom course not already present by CustomCourseId, with ProductId 0 and a
        /// missing percentage treated as 0, then moves on to the grouping links.
        /// </summary>
        private void GetMultiUsersValidCustomCoursesCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;
                var vps = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result);
                foreach (MultiUsersValidCustomCourses_View vp in vps)
                {
                    if (DataManager.l_ValidProducts.Where(t => vp.CustomCoursesId == t.CustomCourseId).Count() == 0)
                    {
                        DataManager.l_ValidProducts.Add(new ValidProduct { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                    }
                }
                CheckGroupedCoures();

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Single-user callback: it clears the flag and adds catalogue products not already
        /// present, without the custom-course, trending and unlocking steps of the multi-user path,
        /// then goes to the grouping links.
        /// </summary>
        private void GetSingleUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;
                var vps = DataManager.DataAccess.GetList<SingleUsersValidUsers_View>(result);
                foreach (SingleUsersValidUsers_View vp in vps)
                {
                    if (DataManager.l_ValidProducts.Where(t => vp.ProductId == t.ProductId).Count() == 0)
                    {
                        DataManager.l_ValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                    }
                }
                CheckGroupedCoures();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Enables search, empties the target list and hides it at opacity 0 until
        /// LoopThroughAndDrawCourses fades it in. Because products is cleared first, the rebuild
        /// below runs on every call.
        /// </summary>
        private void DrawCourses(string Filter, StackLayout sl_Current)
        {
            e_Search.IsEnabled = true;
            sl_Current.Children.Clear();
            sl_Current.Opacity = 0;
            if (products != null)
            {
                products.Clear();
            }
            if (products == null || products.Count == 0)
            {
                products = new List<ValidProduct>();
                // In unlocking mode the three ordering bands repeat per group in ReferenceId
                // order. Products whose GroupUnlockingOrder matches no group's ReferenceId are
                // left out.
                if (ShowUnlockingCategories && l_UnlockingGroups.Count > 0)
                {
                    foreach (var gc_Groups in l_UnlockingGroups.OrderBy(o => o.ReferenceId))
                    {
                        // Only top-level products (ParentCourseId 0) are listed. In-progress
                        // catalogue products come first, ordered by highest percentage, then Not
                        // Started, Fail and Complete in descending text order, then custom courses
                        // by status and percentage. For example, 80% in progress, Complete, 20% in
                        // progress and Not Started give 80%, 20%, Not Started, Complete.
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId == 0 && !new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.PercentageComplete));
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId == 0 && new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.CurrentStatus));
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId > 0).OrderByDescending(o => o.CurrentStatus).ThenByDescending(t => t.PercentageComplete));
                    }
                }
                else
                {
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.CustomCourseId == 0 && !new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.PercentageComplete));
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.CustomCourseId == 0 && new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.CurrentStatus));
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId == 0 && w.CustomCourseId > 0).OrderByDescending(o => o.CurrentStatus).ThenByDescending(t => t.PercentageComplete));
                }

                // When pathway courses are excluded, the pathway items are fetched once into the
                // shared list and reused on later draws.
                if (DataManager.Options.ExcludePathwayCourses)
                {
                    if (DataManager.l_PathwayItems.Count == 0)
                    {
                        // The callback may not run on the main thread; LoopThroughAndDrawCourses
                        // posts its own UI work there.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Item", new List<Param>() { new Param("Pathway_Id", DataManager.Options.PathwayId) }, res =>
                        {
                            DataManager.l_PathwayItems = DataManager.DataAccess.GetList<PathwayItem>(res);
                            GetPathwayCourses(products, Filter, sl_Current);
                        });
                    }
                    else
                    {
                        GetPathwayCourses(products, Filter, sl_Current);
                    }
                }
                else
                {
                    LoopThroughAndDrawCourses(products, Filter, sl_Current);
                }
            }
        }

        /// <summary>
        /// Keeps pathway items whose Action contains "elearning" in any case, one per Action_Data,
        /// and removes each product whose id text equals an Action_Data. Catalogue products are
        /// compared by ProductId and custom courses by CustomCourseId, so Action_Data "15" removes
        /// both product 15 and custom course 15.
        /// </summary>
        private void GetPathwayCourses(List<ValidProduct> l_products, string Filter, StackLayout sl_Current)
        {
            List<PathwayItem> l_eLearningCourses = DataManager.l_PathwayItems.Where(w => w.Action.ToLower().Contains("elearning")).ToList();
            l_eLearningCourses = l_eLearningCourses.GroupBy(g => g.Action_Data).Select(s => s.First()).ToList();
            // Removals go into a separate list so the list being looped over is not changed during
            // the foreach.
            var l_NewProds = products.ToList();
            foreach (ValidProduct vp in l_products)
            {
                if (l_eLearningCourses.Count(c => vp.CustomCourseId == 0 && c.Action_Data.ToString() == vp.ProductId.ToString()) > 0)
                {
                    l_NewProds.Remove(vp);
                    continue;
                }
                if (l_eLearningCourses.Count(c => vp.CustomCourseId > 0 && c.Action_Data.ToString() == vp.CustomCourseId.ToString()) > 0)
                {
                    l_NewProds.Remove(vp);
                    continue;
                }
            }
            LoopThroughAndDrawCourses(l_NewProds, Filter, sl_Current);
        }

        /// <summary>
        /// All row building runs in one main-thread post. CategoryGroup tracks the last group
        /// header drawn, starting at -1 so the first grouped product always gets a header.
        /// assignedCategories collects the categories of the rows actually drawn.
        /// </summary>
        private void LoopThroughAndDrawCourses(List<ValidProduct> l_products, string Filter, StackLayout sl_Current)
        {
            int CategoryGroup = -1;
            var assignedCategories = new List<string>();
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var vp in l_products)
                {
                    if (ShowUnlockingCategories)
                    {
                        if (vp.GroupUnlockingOrder.HasValue)
                        {
                            // A header row is inserted each time the group order changes, which
                            // works because DrawCourses already put products in group order.
                            // Clearing and hiding the filter strip means category filters are not
                            // offered in this mode.
                            if (CategoryGroup != vp.GroupUnlockingOrder.Value)
                            {
                                sl_FilterList.Children.Clear();
                                sv_FilterScroller.IsVisible = false;
                                CategoryGroup = vp.GroupUnlockingOrder.Value;
                                var gc_Group = l_UnlockingGroups.FirstOrDefault(f => f.ReferenceId == vp.GroupUnlockingOrder.Value);
                                Grid g_CategoryGroupHeader = new Grid { HeightRequest = 60, Padding = 0, ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = DataManager.Options.DarkerGrey };
                                g_CategoryGroupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                                g_CategoryGroupHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
                                var lbl_GroupHeader = new Label { Text = gc_Group != null ? gc_Group.Value : null, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0), TextColor = Color.White, FontSize = 14 };
                                g_CategoryGroupHeader.Children.Add(lbl_GroupHeader);
                                sl_Current.Children.Add(g_CategoryGroupHeader);
                            }
                        }
                    }
                    // The usage entry must match both ProductId and CustomCourseId; a product with
                    // no entry is never drawn, since the row needs its title and launch data.
                    var pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == vp.ProductId && f.CustomCourseId == vp.CustomCourseId);
                    // The default filter shows everything. "trending", in any case, keeps products
                    // found in the trending list: "Course" entries match on ProductId and all
                    // others on CustomCourseId. Any other filter compares the category without
                    // regard to case.
                    if (Filter != defaultFilter)
                    {
                        if (Filter.ToLower() == "trending")
                        {
                            if (pu == null || !l_TrendingCourses.Any(a => (a.CourseType == "Course" && a.ProductId == pu?.ProductId) || (a.CourseType != "Course" && a.ProductId == pu?.CustomCourseId)))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (pu == null || pu?.Category?.ToUpper() != Filter.ToUpper())
                            {
                                continue;
                            }
                        }
                    }

                    // Search is a case-insensitive substring match on the title; an empty or null
                    // search box matches every title because Contains("") is true.
                    if (pu != null && pu.Title.ToLower().Contains(e_Search.Text != null ? e_Search.Text.ToLower() : ""))
                    {
                        if (!string.IsNullOrWhiteSpace(pu.Category) && !assignedCategories.Contains(pu.Category))
                        {
                            assignedCategories.Add(pu.Category);
                        }
                        // Row layout: a 60-wide image, a star-width title and a 60-wide button
                        // column over a 59-high row, with a 1-high row below for the optional
                        // highlight line.
                        Grid g = new Grid { HeightRequest = 60, Padding = 0, ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = Color.White };
                        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                        // Custom courses use ImageUrl; catalogue products use IconUrl.
                        g.Children.Add(new CachedImageExtended
                        {
                            DownsampleToViewSize = true,
                            Source = HelperMethods.GetUrl(pu.CustomCourseId > 0 ? pu.ImageUrl : pu.IconUrl),
                            DownsampleWidth = 100,
                            DownsampleHeight = 10.2
                        });
                        g.Children.Add(new Label { Text = pu.Title, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14, TextColor = DataManager.Options.DarkText }, 1, 0);

                        // ClassId is "ProductId-CustomCourseId"; for example, custom course 7
                        // gives "0-7".
                        var g_Btn = new Grid { ClassId = vp.ProductId.ToString() + "-" + vp.CustomCourseId.ToString(), Padding = 0, ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = DataManager.Options.Primary };
                        g_Btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        string BtnImageResource = "resume0.svg";
                        // Pass, Complete and Fail get PNG icons on a grey background. Incomplete
                        // and Part Complete pick a resume icon by percentage: up to 35 gives
                        // resume25, 36 to 70 resume50 and above 70 resume75, so 50% shows
                        // resume50. Any other status keeps resume0 on the Primary background.
                        switch (vp.CurrentStatus)
                        {
                            case "Pass":
                            case "Complete":
                                BtnImageResource = "PassedCourseIcon.png";
                                g_Btn.BackgroundColor = Color.FromHex("#DFDFDF");
                                break;
                            case "Fail":
                                BtnImageResource = "FailedCourseIcon.png";
                                g_Btn.BackgroundColor = Color.FromHex("#DFDFDF");
                                break;
                            case "Incomplete":
                            case "Part Complete":
                                BtnImageResource = "resume25.svg";
                                if (vp.PercentageComplete > 5 && vp.PercentageComplete <= 35)
                                {
                                    BtnImageResource = "resume25.svg";
                                }
                                if (vp.PercentageComplete > 35 && vp.PercentageComplete <= 70)
                                {
                                    BtnImageResource = "resume50.svg";
                                }
                                if (vp.PercentageComplete > 70)
                                {
                                    BtnImageResource = "resume75.svg";
                                }
                                break;
                        }

                        // The grey background marks the PNG cases, which need a bitmap loader; all
                        // others use the SVG loader.
                        if (g_Btn.BackgroundColor == Color.FromHex("#DFDFDF"))
                        {
                            g_Btn.Children.Add(new CachedImageExtended
                            {
                                DownsampleWidth = 100,
                                DownsampleHeight = 10.2,
                                Margin = 15,
                                Aspect = Aspect.Fill,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + BtnImageResource),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            });
                        }
                        else
                        {
                            g_Btn.Children.Add(new SvgCachedImage
                            {
                                DownsampleWidth = 100,
                                DownsampleHeight = 10.2,
                                Margin = 15,
                                Aspect = Aspect.Fill,
                                Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + BtnImageResource),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            });
                        }
                        // The same recognizer is attached to the button and to the whole row, so a
                        // tap anywhere on the row starts the same flow.
                        TapGestureRecognizer t = new TapGestureRecognizer
                        {
                            Command = new Command((object x) =>
                            {
                                // Double taps are dropped until the current launch flow resets the
                                // flag.
                                if (_isNavigating)
                                {
                                    return;
                                }
                                _isNavigating = true;
                                g_Btn.Opacity = 0.5;
                                g_Btn.FadeTo(1);
                                g.Opacity = 0.5;
                                g.FadeTo(1);
                                if (vp.ParentCourse)
                                {
                                    // Parent courses open the grouped page. The flag is reset
                                    // straight after the push is started, without waiting for the
                                    // push to finish.
                                    Navigation.PushAsync(new CoursesGrouped(DataManager, vp));
                                    _isNavigating = false;
                                }
                                else
                                {
                                    // Live HTML5 courses launch in non-SCORM mode, courses with a
                                    // SCORM launch URL in SCORM mode, and all others show an
                                    // alert. The alert uses the usage entry's own disabled title
                                    // and reason when they are set, and default text otherwise.
                                    if (pu.HTML5Live == 1 && pu.Enabled)
                                    {
                                        CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, false);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(pu.ScormLaunchUrl))
                                    {
                                        CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, true);
                                    }
                                    else
                                    {
                                        DataManager.RecordActivity(34, "Courses - Attempted Launch ProductId:" + pu.ProductId.ToString());
                                        _isNavigating = false;
                                        DisplayAlert(string.IsNullOrWhiteSpace(pu.DisabledTitle) ? "This course is not yet available on this platform." : pu.DisabledTitle, string.IsNullOrWhiteSpace(pu.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : pu.DisabledReason, "OK");
                                    }
                                }
                            })
                        };
                        g_Btn.GestureRecognizers.Add(t);
                        t.NumberOfTapsRequired = 1;
                        g.Children.Add(g_Btn, 2, 0);
                        g.GestureRecognizers.Add(t);
                        // For one BrandingName value, a 1-high line spanning all three columns is
                        // drawn in the row's bottom strip.
                        if (DataManager.Options.BrandingName == "Loungers")
                        {
                            var bx_Highlight = new BoxView { BackgroundColor = DataManager.Options.MenuButtonText };
                            g.Children.Add(bx_Highlight, 0, 1);
                            Grid.SetColumnSpan(bx_Highlight, 3);
                        }
                        sl_Current.Children.Add(g);
                    }

                }

                // Posted as a further main-thread action, so the filter bar is updated after this
                // pass. The list keeps categoryFilters order but only the categories that got a
                // drawn row.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var acr = categoryFilters.Where(w => assignedCategories.Contains(w)).ToList();
                    DrawFilterBar(acr);
                });

                // Fades the list in; the "No Courses" label shows only when nothing was added, and
                // the spinner stops either way.
                sl_Current.FadeTo(1);
                lbl_NoCourses.IsVisible = sl_Current.Children.Count == 0;
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;


            });

        }

        /// <summary>
        /// Connection status comes from the ISettingsManager dependency service as text. With no
        /// connection the launch is refused. On cellular, multi-user configuration key id 1273 with
        /// Value "1" refuses the launch; otherwise the user is asked to continue. Any other status
        /// goes straight to the compatibility check.
        /// </summary>
        public void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                    _isNavigating = false;
                    return;
                });
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                if (DataManager.MultiUser != null && DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 1273 && c.Value == "1") > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Warning", "Courses can only be taken on a WiFi connection as they use a large amount of data", "OK");
                        _isNavigating = false;
                        return;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Only the Continue answer moves on; Cancel resets the flag so the rows
                        // can be tapped again.
                        if (await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel"))
                        {
                            CheckCompatibility(ProductId, CustomCourseId, Title, Scorm);
                        }
                        else
                        {
                            _isNavigating = false;
                            return;
                        }
                    });
                }
            }
            else
            {
                CheckCompatibility(ProductId, CustomCourseId, Title, Scorm);
            }
        }

        /// <summary>
        /// Looks up compatibility links for the catalogue product (table 42) or the custom course
        /// (table 86). Any match shows the message pop-up on the main thread before launching; no
        /// match launches straight away.
        /// </summary>
        private void CheckCompatibility(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            var l_Compatible = l_CompatibleCourses.Where(l => (l.Object_Generic_Configuration_Table_Id == 42 && l.Object_Id == ProductId) || (l.Object_Generic_Configuration_Table_Id == 86 && l.Object_Id == CustomCourseId)).ToList();
            if (l_Compatible != null && l_Compatible.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() => { BespokePopUp(ProductId, CustomCourseId, Title, Scorm, l_Compatible); });
            }
            else
            {
                LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
            }


        }

        /// <summary>
        /// Builds a full-page overlay with a scrolling message area and Continue and Cancel
        /// buttons. It lists each compatibility link's description, skipping entries that start
        /// with "ios" on Android and "android" on iOS.
        /// </summary>
        private void BespokePopUp(int ProductId, int CustomCourseId, string s_Title, bool Scorm, List<GenericLink> gc_Compatible)
        {
            Grid g_PopUp = new Grid
            {
                BackgroundColor = Color.Black,
                Padding = 5,
                Margin = new Thickness(0)
            };
            g_PopUp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_PopUp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_PopUp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            g_PopUp.Children.Add(new BoxView { BackgroundColor = Color.White, Margin = new Thickness(2), CornerRadius = new CornerRadius(15) }, 0, 1, 0, 3);
            ScrollView sv = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };
            StackLayout sl = new StackLayout();
            sv.Content = sl;
            g_PopUp.Children.Add(sv);
            foreach (GenericLink gc_Message in gc_Compatible)
            {
                if (
                      !(
                        gc_Message.Link_Description.ToLower().StartsWith("ios")
                        && Device.RuntimePlatform == Device.Android
                       )
                    )
                {
                    if (!(
                        gc_Message.Link_Description.ToLower().StartsWith("android")
                        && Device.RuntimePlatform == Device.iOS
                            ))
                    {
                        // The description is split on '|', and when there is more than one part
                        // the first part is dropped. For example, "ios|Rotate your device" shows
                        // "Rotate your device" on iOS. Only the first remaining part is shown, as
                        // an image when it starts with "https" and as text otherwise.
                        List<string> l_Parts = gc_Message.Link_Description.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (l_Parts.Count > 1)
                        {
                            l_Parts.RemoveAt(0);
                        }
                        if (l_Parts.Count > 0)
                        {
                            if (l_Parts[0].StartsWith("https"))
                            {
                                // Images are downsampled to the main page width minus 50 units.
                                sl.Children.Add(new CachedImageExtended { Source = new Uri(l_Parts[0]), DownsampleWidth = Application.Current.MainPage.Width - 50, Aspect = Aspect.AspectFit, DownsampleToViewSize = true, Margin = new Thickness(0, 15) });
                            }
                            else
                            {
                                sl.Children.Add(new Label { Text = l_Parts[0].ConvertUnicode(), FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, 30, 10, 0) });
                            }
                        }
                    }
                }
            }

            Button btn_ContinueWithCourse = new Button
            {
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                Text = "CONTINUE",
                CornerRadius = 5,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0),
                FontFamily = DataManager.Options.TextFamily
            };
            g_PopUp.Children.Add(btn_ContinueWithCourse, 0, 1);
            // Continue starts the launch, then removes the overlay and resets the flag.
            btn_ContinueWithCourse.Clicked += (sender, e2) =>
            {
                LaunchCourse(ProductId, CustomCourseId, s_Title, Scorm);
                g_Body.Children.Remove(g_PopUp);
                _isNavigating = false;
            };

            Button btn_Cancel = new Button
            {
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                Text = "CANCEL",
                CornerRadius = 5,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0, 25, 5),
                FontFamily = DataManager.Options.TextFamily
            };
            g_PopUp.Children.Add(btn_Cancel, 0, 2);
            // Cancel only removes the overlay and resets the flag, so nothing is launched.
            btn_Cancel.Clicked += (sender, e2) =>
            {
                g_Body.Children.Remove(g_PopUp);
                _isNavigating = false;
            };
            // Spans the single column and every body row so the overlay covers the whole page.
            g_Body.Children.Add(g_PopUp, 0, 1, 0, g_Body.RowDefinitions.Count);
        }

        /// <summary>
        /// Returning false lets the hardware back button do its default navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Builds an SSO key and asks the service for an SSO value, then opens the course with it.
        /// The default key is "id-single-multi", using the custom course id when above 0 and 0 for
        /// a missing user; for example, custom course 7 with multi-user 42 gives "7-0-42".
        /// </summary>
        public void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            DataManager.RecordActivity(34, "Courses - Launch ProductId:" + ProductId.ToString());
            DataManager.CurrentCourseId = CustomCourseId;

            string StringKey = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");
            // Non-SCORM launches replace the key with a tilde-separated form. It holds the id
            // (ProductId when above 0, else CustomCourseId), the single and multi user ids, an app
            // callback scheme built from ApplicationId and the lower-cased bundle identifier, and
            // "true". CurrentCourseId also switches to the ProductId when that is above 0.
            if (!Scorm)
            {
                if (ProductId > 0)
                {
                    DataManager.CurrentCourseId = ProductId;
                    StringKey = ProductId + "~" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~" + string.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower()) + "~true";
                }
                else
                {
                    StringKey = CustomCourseId + "~" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~" + string.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower()) + "~true";

                }
            }
            s_LaunchedCourseTitle = Title;
            // The Guid parameter is a readable label of the launch kind and platform; the callback
            // reads the returned string value as the SSO token.
            DataManager.DataAccess.GetData("SsoSet", new List<Param> {
            new Param("Session", DataManager.SessionId),
            new Param("Key", StringKey),
            new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "") + "Course inside app - " + Device.RuntimePlatform.ToString()) }, (result) =>
            {
                try
                {
                    string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CourseViewer cv = new CourseViewer(DataManager, s_LaunchedCourseTitle);
                        if (Scorm)
                        {
                            // SCORM courses open the framed launch page under the console root,
                            // with "/5console" removed, in the system browser.
                            Device.OpenUri(new Uri(DataManager.Options.ConsoleRootUrl.Replace("/5console", "") + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid));
                        }
                        else
                        {
                            // Non-SCORM courses pick the custom-course address for custom courses,
                            // and otherwise the test or live course address by
                            // Options.UseTestWebservice. The address goes to the viewer's web view
                            // and is opened with Device.OpenUri.
                            string s_CourseUrl = CustomCourseId > 0 ? "https://customcourse.learning.example/?sso=" + s_SsoGuid : Options.UseTestWebservice ? "https://coursedev.learning.example/?SSO=" + s_SsoGuid : "https://course.learning.example/?SSO=" + s_SsoGuid;
                            cv.wv_WebView.Source = s_CourseUrl;
                            Device.OpenUri(new Uri(s_CourseUrl));
                        }
                        _isNavigating = false;
                    });
                }
                catch (Exception ex)
                {
                    // A failed SSO call is reported and the flag is reset so the user can try
                    // again.
                    DataManager.GenericFaultHandling(ex);
                    _isNavigating = false;
                }
            });
        }
    }
}

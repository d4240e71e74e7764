/*
 * Shows a user's course certificates as a searchable list and opens or shares the one tapped. The
 * constructor builds a three-row grid (search box, optional filter tabs, content), fetches the
 * active products used if none are cached, and then loads pass dates for the logged-in single or
 * multi user. Both result paths fill l_ItemsToDraw and bind it to lv_List on the main thread. For
 * a multi user with descendants it also fetches descendants and their certificates in pages of
 * PageSize ids and sets CalledDescendants, which the descendants tab polls before showing its user
 * list. Tapping a certificate checks permission and online availability, gets a single sign-on
 * guid from the server, then either pushes ViewCertificate or opens a share intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using DataEnums = Bravatec.Xamarin.Forms.DataEnums;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// UI changes made from inside server callbacks are posted with Device.BeginInvokeOnMainThread,
    /// while state fields such as l_ItemsToDraw and CalledDescendants are written directly from
    /// those callbacks.
    /// </summary>
    public class StatsCertificates : MenuContainerPage
    {
        DataManager DataManager;
        int _isNavigating;

        Stats s_ParentPage;

        Label lbl_NoRecordsMsg;
        ListView lv_List, lv_DescendantsList;
        internal ActivityIndicator ai_Loading;

        /// <summary>
        /// Multi user id last passed to LoadCerts. The "my" tab reloads with it, and
        /// LoopThroughCertsAndDraw gives it to pass dates whose MultiUserId is zero. It stays 0
        /// until LoadCerts runs.
        /// </summary>
        int i_CurrentMultiUserId = 0;

        ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Resolved from DependencyService on the first read and cached in _overlayController. If
        /// the service returns null, each later read asks again, and callers check for null.
        /// </summary>
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        CustomEntry e_Search;
        /// <summary>
        /// Events for the current multi user, filled by the GetEvents call in LoadCerts before pass
        /// dates are drawn. LoopThroughCertsAndDraw looks up event course titles here.
        /// </summary>
        List<Events_View> l_EventsMulti = new List<Events_View>();
        /// <summary>
        /// Copy of DataManager.l_ProductsUsed, taken once the products are known. Both drawing
        /// paths match pass dates against it for titles and icons, so it must be filled before
        /// LoadCerts results arrive.
        /// </summary>
        List<ProductsUsed> TempProductsUsed = new List<ProductsUsed>();
        /// <summary>
        /// Id whose certificates are loaded first. In example mode it is a fixed id. Otherwise it
        /// is the multi user id, or the single id when there is no multi user.
        /// </summary>
        private int UseMuid;
        /// <summary>
        /// Example mode. The product cache is not replaced from the server, rows show the current
        /// date instead of the pass date, and an explanatory alert follows drawing.
        /// </summary>
        private bool TempCert;

        /// <summary>
        /// Holds the two filter tab labels. It is created only when the multi user has descendants,
        /// so OnFilterButtonClick can only be reached in that case.
        /// </summary>
        StackLayout sl_FilterStates;
        /// <summary>
        /// Main display holder grid.
        /// </summary>
        internal Grid g_Main;

        /// <summary>
        /// Certificates for all descendant ids, appended page by page in CallDescCerts. Once it has
        /// entries, LoadCerts filters it instead of calling the server, and a descendant tap draws
        /// from it.
        /// </summary>
        List<GetMultiUserPassDatesResult> l_DescendantsCertificates = new List<GetMultiUserPassDatesResult>();
        /// <summary>
        /// Descendant summaries returned by GetDescendants. They may hold several entries per
        /// MultiUserId, so readers group by that id.
        /// </summary>
        private List<MultiUserSummary> l_DescendantUsers = new List<MultiUserSummary>();
        /// <summary>
        /// Rows for the descendants list. There is one row per distinct descendant with at least
        /// one certificate, leaving out the logged-in user and virtual users.
        /// </summary>
        List<ListViewItemUser> descendantsUsersSource = new List<ListViewItemUser>();
        /// <summary>
        /// Set once the last page of descendant certificates has been merged. The descendants tab
        /// timer keeps polling until this is true.
        /// </summary>
        bool CalledDescendants = false;
        /// <summary>
        /// Status label shown in the content row while the descendants tab loads or has nothing to
        /// show. It is null when not created.
        /// </summary>
        FontLabel f_Label;

        /// <summary>
        /// Rows currently drawn in lv_List. The search box filters this list in memory instead of
        /// going back to the server.
        /// </summary>
        List<CertsListViewItem> l_ItemsToDraw = new List<CertsListViewItem>();
        /// <summary>
        /// Largest number of user ids sent in one Get_MultiUser_Certificates call.
        /// </summary>
        int PageSize = 100;
        /// <summary>
        /// Debounce flag for certificate taps, cleared by a timer one second after a tap.
        /// </summary>
        bool DownloadItemClicked;

        /// <summary>
        /// The constructor starts its server loads itself. lv_DescendantsList is created before the
        /// GetDescendants call whose callback binds it. lv_List, the no-records label and the
        /// spinner are created before the product and certificate loads that use them.
        /// </summary>
        public StatsCertificates(DataManager dataManager, Stats ParentPage, bool ExampleCert = false) : base(false)
        {
            this.DataManager = dataManager;
            this.s_ParentPage = ParentPage;

            BackgroundColor = this.DataManager.Options.PageBackground;
            Padding = 0;

            // Uses the configured "Certificates" page title when PageTitles has that key,
            // otherwise the literal. The "my" filter tab text is built from this title.
            Title = this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("Certificates") ? this.DataManager.Options.PageTitles["Certificates"] : "Certificates";
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
            if (this.DataManager.Options.BackgroundImage != null) { BackgroundImageSource = this.DataManager.Options.BackgroundImage; }

            UseMuid = ExampleCert ? 112457 : this.DataManager.MultiUser != null ? this.DataManager.MultiUser.MultiUserId : dataManager.SingleUser.SingleId;
            TempCert = ExampleCert;
            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            // The first two rows size to their content. The third takes the remaining height and
            // holds every content view (lists, status labels, spinner) stacked on top of each
            // other.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });// Nav bar row
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });// search row
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  // Main Content Row

            // Search stays disabled until one of the drawing paths enables it after binding rows.
            e_Search = new CustomEntry
            {
                Text = "",
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            e_Search.TextChanged += E_Search_TextChanged;

            var f_SearchWrapper = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0, 10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Added without a row or column, so the search box sits in row 0.
            this.g_Main.Children.Add(f_SearchWrapper);

            // Built for every user, but placed in the grid only when the descendants tab shows it.
            this.lv_DescendantsList = new ListView { RowHeight = 50, BackgroundColor = Color.Transparent, SeparatorVisibility = SeparatorVisibility.None };
            lv_DescendantsList.ItemTemplate = new DataTemplate(typeof(ListViewRowRecipients));
            lv_DescendantsList.ItemTapped += Lv_DescendantsList_ItemTapped;

            // Only multi users whose HasDescendants has a true value get the filter tabs and the
            // descendant certificate load.
            if (dataManager.MultiUser != null 
                && dataManager.MultiUser.HasDescendants.HasValue 
                && dataManager.MultiUser.HasDescendants.Value)
            {
                this.sl_FilterStates = new StackLayout
                {
                    Spacing = 8,
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(15, 0, 0, 10)
                };

                // The selected tab has Primary text and the other has Secondary. The "my" tab
                // starts selected, and OnFilterButtonClick swaps the colours.
                var myCertsLabel = new FontLabel
                {
                    Text = "MY " + this.Title.ToUpper(),
                    ClassId = "my certs",
                    TextColor = this.DataManager.Options.Primary,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 15,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamilyLight
                };
                TapGestureRecognizer myCertsTapped = new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Acts only when this tab shows the unselected colour, so tapping the
                        // active "my" tab does not reload anything.
                        if (myCertsLabel.TextColor == dataManager.Options.Secondary)
                        {
                            OnFilterButtonClick("my certs");
                        }
                    })
                };
                myCertsLabel.GestureRecognizers.Add(myCertsTapped);

                var teamCertsLabel = new FontLabel
                {
                    Text = "DESCENDANTS",
                    ClassId = "team",
                    TextColor = this.DataManager.Options.Secondary,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 15,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamilyLight
                };
                // The descendants tab has no such colour check, so each tap reruns its display
                // logic.
                TapGestureRecognizer teamCertsTapped = new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        OnFilterButtonClick("team");
                    })
                };
                teamCertsLabel.GestureRecognizers.Add(teamCertsTapped);

                this.sl_FilterStates.Children.Add(myCertsLabel);
                this.sl_FilterStates.Children.Add(teamCertsLabel);
                g_Main.Children.Add(this.sl_FilterStates, 0, 1);

                // Fetches the descendants of the logged-in multi user, then requests their
                // certificates through CallDescCerts.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetDescendants",
                    new List<Param>() {
                                new Param("MultiId", this.DataManager.MultiUser.MultiId),
                                new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId)
                    }, arDesc =>
                    {
                        l_DescendantUsers = this.DataManager.DataAccess.GetList<MultiUserSummary>(arDesc, true);

                        // Grouping by MultiUserId keeps one id per user, so duplicate summaries
                        // never send the same id twice.
                        var muids = l_DescendantUsers.GroupBy(t => t.MultiUserId).Select(s => (int)s.First().MultiUserId).ToArray();

                        //we need to split and page up results here
                        if (muids.Length > PageSize)
                        {
                            // With more ids than PageSize, paging starts at page 0 with Finshed
                            // false so further pages follow. Otherwise this single call is also
                            // the last one.
                            CallDescCerts(muids, 0, false);
                            return;
                        }
                        else
                        {
                            CallDescCerts(muids, 0, true);
                            return;
                        }
                    }
                );
            }

            // RecycleElement caching reuses row cells while scrolling instead of creating one per
            // item.
            this.lv_List = new ListView(ListViewCachingStrategy.RecycleElement) { RowHeight = 55, BackgroundColor = Color.Transparent, SeparatorVisibility = SeparatorVisibility.None };
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewCerts));
            lv_List.ItemTapped += ItemClicked;

            g_Main.Children.Add(lv_List, 0, 2);

            //No Results Label
            lbl_NoRecordsMsg = new Label { Text = "No Search results", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 50, 0, 0) };
            // The no-results label and the spinner share row 2 with the list and are drawn over
            // it.
            this.g_Main.Children.Add(lbl_NoRecordsMsg, 0, 2);
            // Activity Indicator
            this.ai_Loading = new ActivityIndicator { Color = this.DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Main.Children.Add(ai_Loading, 0, 2);

            #region Add Things to Views
            Content = g_Main;
            #endregion

            // Cached products go straight to loading the user's certificates. Without cached
            // products, GetProductsUsed is requested only when there is no parent page, and its
            // callback starts the certificate load.
            if (this.DataManager.l_ProductsUsed.Count == 0)
            {
                if (s_ParentPage == null)
                {
                    this.DataManager.DataAccess.GetData("GetProductsUsed",
                        new List<Param>()
                        {
                            new Param("Session", this.DataManager.SessionId)
                        },
                        GetProductsUsedCompleted);
                }
            }
            else
            {
                TempProductsUsed = this.DataManager.l_ProductsUsed.ToList();
                LoadLoggedInUserCerts();
            }
        }
        /// <summary>
        /// Requests certificates for one page of ids (Skip Index*PageSize, Take PageSize) and
        /// appends them to l_DescendantsCertificates. Pages are chained: each callback starts the
        /// next, so requests run one after another, never in parallel. The next call's flag is
        /// muids.Length &lt; PageSize * Index, using the index of the page just fetched. The call
        /// that receives true is the last; after merging its page it builds descendantsUsersSource,
        /// sets CalledDescendants and binds the descendants list.
        /// </summary>
        private void CallDescCerts(int[] muids, int Index, bool Finshed)
        {
            // The page of ids is sent as one list parameter named MultiUserId_Idlist.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUser_Certificates", new List<Param>() { new Param("MultiUserId_Idlist", "idlist", muids.Skip(Index * PageSize).Take(PageSize), "Input") }, ar =>
            {
                l_DescendantsCertificates.AddRange(this.DataManager.DataAccess.GetList<GetMultiUserPassDatesResult>(ar, true));

                if (Finshed)
                {
                    //we need to check which descendants users are in the result
                    descendantsUsersSource = new List<ListViewItemUser>();
                    // One summary per MultiUserId. A user becomes a row only if at least one
                    // merged certificate belongs to them.
                    foreach (var mu in l_DescendantUsers.GroupBy(t => t.MultiUserId).Select(w => w.FirstOrDefault()))
                    {
                        if (l_DescendantsCertificates.Count(c => c.MultiUserId == mu.MultiUserId) > 0)
                        {
                            // The logged-in user is excluded here. Their own certificates appear
                            // under the "my" tab.
                            if (mu.MultiUserId != this.DataManager.MultiUser.MultiUserId)
                            {
                                // Users with VirtualUser set to a non-zero value are left out. A
                                // null VirtualUser counts as not virtual.
                                if (!mu.VirtualUser.HasValue || mu.VirtualUser.Value == 0)
                                {
                                    var li = new ListViewItemUser { MultiUserId = mu.MultiUserId, MultiId = mu.MultiId, Title = mu.Title, Firstname = mu.Firstname, Surname = mu.Surname, TextColour = DataManager.Options.DarkText, VirtualUser = mu.VirtualUser, dm = DataManager };
                                    descendantsUsersSource.Add(li);
                                }
                            }
                        }
                    }

                    // Set before the ItemsSource change is posted. The tab timer reads
                    // descendantsUsersSource directly as soon as it sees this flag.
                    CalledDescendants = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.lv_DescendantsList.ItemsSource = this.descendantsUsersSource;
                    });
                    return;
                }
                //else groups of page results
                CallDescCerts(muids, Index + 1, muids.Length < PageSize * Index);
            });
        }
        /// <summary>
        /// Clears the selection so the same row can be tapped again. It acts only on
        /// MultiUserSummary items: it clears the search without firing the search handler, draws
        /// that user's cached certificates, and swaps the descendants list back for lv_List.
        /// </summary>
        private void Lv_DescendantsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            if (e.Item is MultiUserSummary)
            {
                MultiUserSummary mus = e.Item as MultiUserSummary;

                if (mus != null)
                {
                    // Detaching the handler around the reset stops the cleared text from being
                    // logged or used to filter a list.
                    e_Search.TextChanged -= E_Search_TextChanged;
                    e_Search.Text = "";
                    e_Search.TextChanged += E_Search_TextChanged;

                    LoopThroughCertsAndDraw(l_DescendantsCertificates.Where(w => w.MultiUserId == mus.MultiUserId).ToList());
                    SwitchToDefaultListView();
                }
            }
        }
        /// <summary>
        /// Filters whichever list is in the grid: lv_List by course name when it is present,
        /// otherwise the descendants list by user title. Matching lower-cases both sides and
        /// removes spaces, so "First Aid" matches the text "firsta" because "firstaid" contains
        /// "firsta". Empty or whitespace-only text restores the full list.
        /// </summary>
        private void E_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change is recorded as a UI activity together with the current text.
            this.DataManager.RecordActivity(DataEnums.Activities.UI_Action, $"Courses - Search Text Changed - {e_Search.Text}");
            lbl_NoRecordsMsg.IsVisible = false;

            if (this.g_Main.Children.Contains(lv_List))
            {
                lv_List.BeginRefresh();
                if (!String.IsNullOrWhiteSpace(e_Search.Text))
                {
                    // The match is computed twice. The materialised results only decide whether to
                    // show the no-results label, while the bound source is a deferred LINQ query.
                    var results = this.l_ItemsToDraw.Where(w => w.CourseNameText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", ""))).ToList();
                    lv_List.ItemsSource = this.l_ItemsToDraw.Where(w => w.CourseNameText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", "")));
                    if (results.Count == 0)
                    {
                        // no results
                        lbl_NoRecordsMsg.IsVisible = true;
                    }
                }
                else
                {
                    lv_List.ItemsSource = this.l_ItemsToDraw;
                }
                lv_List.EndRefresh();
            }
            else
            {
                // When no user title matches, the no-results label is shown over row 2 here too.
                if (!String.IsNullOrWhiteSpace(e_Search.Text))
                {
                    lv_DescendantsList.ItemsSource = this.descendantsUsersSource.Where(w => w.TitleText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", "")));
                    if (this.descendantsUsersSource.Where(w => w.TitleText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", ""))).ToList().Count == 0)
                    {
                        lbl_NoRecordsMsg.IsVisible = true;
                    }
                }
                else
                {
                    lv_DescendantsList.ItemsSource = this.descendantsUsersSource;
                }
            }
        }
        /// <summary>
        /// Removes the descendants list and any status label, then puts lv_List back in row 2.
        /// f_Label is reset to null so the descendants tab builds a fresh one next time.
        /// </summary>
        private void SwitchToDefaultListView()
        {
            g_Main.Children.Remove(lv_DescendantsList);
            if (f_Label != null && g_Main.Children.Contains(f_Label))
            {
                g_Main.Children.Remove(f_Label);
                f_Label = null;
            }
            g_Main.Children.Add(lv_List, 0, 2);
        }
        /// <summary>
        /// Handles a filter tab tap. It clears the search without firing the handler, recolours the
        /// tabs by ClassId, then either reloads the user's own certificates or shows the
        /// descendants list once it has loaded.
        /// </summary>
        private void OnFilterButtonClick(string filter)
        {
            e_Search.TextChanged -= E_Search_TextChanged;
            e_Search.Text = "";
            e_Search.TextChanged += E_Search_TextChanged;

            // The tab whose ClassId equals filter gets Primary text, and every other tab gets
            // Secondary. The "my" tab's tap check depends on these colours.
            foreach (View child in sl_FilterStates.Children)
            {
                if (child != null)
                {
                    if (child.ClassId == filter)
                    {
                        if (child is Label)
                        {
                            ((Label)child).TextColor = this.DataManager.Options.Primary;
                        }
                        child.BackgroundColor = Color.Transparent;
                    }
                    else
                    {
                        if (child is Label)
                        {
                            ((Label)child).TextColor = this.DataManager.Options.Secondary;
                        }
                        child.BackgroundColor = Color.Transparent;
                    }
                }
            }

            // A ClassId starting with "my" selects the user's own certificates. Any other value is
            // treated as the descendants tab.
            if (filter.StartsWith("my", StringComparison.Ordinal))
            {
                // Reloads with SingleId 0 and i_CurrentMultiUserId, so the multi user path runs. A
                // descendant's certificates are drawn without going through LoadCerts, so
                // i_CurrentMultiUserId still holds the logged-in user's id here.
                LoadCerts(0, i_CurrentMultiUserId);
                //remove the course list
                SwitchToDefaultListView();

            }
            else
            {
                lbl_NoRecordsMsg.IsVisible = false;
                //remove the course list
                g_Main.Children.Remove(lv_List);
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;

                // The status label is created once and reused while it exists;
                // SwitchToDefaultListView removes it again.
                if (f_Label == null)
                {
                    f_Label = new FontLabel
                    {
                        Text = "Retrieving Data. Please be patient...",
                        TextColor = this.DataManager.Options.Secondary,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 15,
                        Margin = new Thickness(5, 50, 5, 0),
                        FontFamily = DataManager.Options.TextFamilyLight
                    };
                    g_Main.Children.Add(f_Label, 0, 2);
                }

                // Polls every 500 ms. Returning true keeps the timer running while descendant
                // certificates are still being paged in; returning false stops it after the view
                // is updated.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    if (!CalledDescendants)
                    {
                        return true;
                    }

                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;

                    // If no descendant qualifies, the status label shows a message instead of an
                    // empty list.
                    if (descendantsUsersSource.Count == 0)
                    {
                        if (f_Label != null)
                        {
                            f_Label.Text = "No Descendant Certificates available";
                        }
                        else
                        {
                            f_Label = new FontLabel
                            {
                                Text = "No Descendant Certificates available",
                                TextColor = this.DataManager.Options.Secondary,
                                BackgroundColor = Color.Transparent,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.Start,
                                FontSize = 15,
                                Margin = new Thickness(5, 50, 5, 0),
                                FontFamily = DataManager.Options.TextFamilyLight
                            };
                            g_Main.Children.Add(f_Label, 0, 2);
                        }
                    }
                    else
                    {
                        if ((f_Label != null) && (g_Main.Children.Contains(f_Label)))
                        {
                            g_Main.Children.Remove(f_Label);
                        }

                        // Added only when missing, because repeated taps on the tab rerun this
                        // timer.
                        lv_DescendantsList.ItemsSource = descendantsUsersSource;
                        if (!g_Main.Children.Contains(lv_DescendantsList))
                            g_Main.Children.Add(lv_DescendantsList, 0, 2);
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// Switches to nav buttons at given window size
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Acts only when the first child of the content grid is a StatsNavButtons; otherwise
            // it does nothing.
            if (((Grid)Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// Sets each id to UseMuid when the matching user object exists. LoadCerts takes the single
        /// branch whenever SingleId is positive, so a session with both users loads single-user
        /// pass dates.
        /// </summary>
        internal void LoadLoggedInUserCerts()
        {
            int SingleId = 0;
            int MultiUserId = 0;

            if (this.DataManager.SingleUser != null)
            {
                SingleId = UseMuid;
            }
            if (this.DataManager.MultiUser != null)
            {
                MultiUserId = UseMuid;
            }

            LoadCerts(SingleId, MultiUserId);
        }

        #region Data Loading
        /// <summary>
        /// Callback for GetProductsUsed. Outside example mode it replaces DataManager's cache with
        /// the active products only. It then copies the cache to TempProductsUsed and starts the
        /// certificate load on the main thread, since LoadCerts touches controls. Exceptions go to
        /// GenericFaultHandling, and no certificates are loaded.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                if (!TempCert)
                {
                    this.DataManager.l_ProductsUsed = this.DataManager.DataAccess.GetList<ProductsUsed>(result, true);
                    this.DataManager.l_ProductsUsed = this.DataManager.l_ProductsUsed.Where(w => w.Active).ToList();
                }
                TempProductsUsed = this.DataManager.l_ProductsUsed.ToList();
                Device.BeginInvokeOnMainThread(LoadLoggedInUserCerts);
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Starts loading one user's certificates and shows the spinner. A positive SingleId takes
        /// precedence, then a positive MultiUserId. With neither, nothing is requested and the
        /// spinner stays up.
        /// </summary>
        internal void LoadCerts(int SingleId, int MultiUserId)
        {
            // Remembered for the "my" tab and for pass dates that carry no user id.
            i_CurrentMultiUserId = MultiUserId;

            //clear the views
            this.lv_List.ItemsSource = null;

            //show loading
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoRecordsMsg.IsVisible = false;

            //check if this dm is single or multi
            if (SingleId > 0)
            {
                //single
                this.DataManager.DataAccess.CallProcedure(
                    this.DataManager.SessionId,
                    "GetSingleUserPassDates",
                    new List<Param> {
                        new Param("SingleId", SingleId)
                    },
                    GetSingleUserPassDatesCompleted
                );
            }
            else if (MultiUserId > 0)
            {
                // Events are fetched first so that LoopThroughCertsAndDraw can title event
                // certificates from l_EventsMulti.
                this.DataManager.DataAccess.CallProcedure(
                    this.DataManager.SessionId,
                    "GetEvents",
                    new List<Param> {
                        new Param("MultiUserId", MultiUserId)
                    }, ar =>
                    {
                        l_EventsMulti = this.DataManager.DataAccess.GetList<Events_View>(ar, true);

                        // While no descendant certificates are cached, the user's own certificates
                        // are requested directly. Once any are cached, they are filtered from
                        // l_DescendantsCertificates by MultiUserId instead.
                        if (l_DescendantsCertificates.Count == 0)
                        {
                            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUser_Certificates", new List<Param>() { new Param("MultiUserId_Idlist", "idlist", new int[] { MultiUserId }, "Input") }, result =>
                            {
                                var GetMultiUserPassDatesResults = this.DataManager.DataAccess.GetList<GetMultiUserPassDatesResult>(result, true);

                                GetMultiUserPassDatesCompleted(GetMultiUserPassDatesResults);
                            });
                        }
                        else
                        {
                            GetMultiUserPassDatesCompleted(l_DescendantsCertificates.Where(t => t.MultiUserId == MultiUserId).ToList());
                        }
                    }
                );
            }
        }
        /// <summary>
        /// Builds one row per product in TempProductsUsed, ordered by title, that has a pass date
        /// with the same ProductId; the first match wins. Products without a pass, and pass dates
        /// for unknown products, are not shown.
        /// </summary>
        void GetSingleUserPassDatesCompleted(IAsyncResult result)
        {
            try
            {
                List<GetSingleUserPassDatesResult> l = this.DataManager.DataAccess.GetList<GetSingleUserPassDatesResult>(result, true);

                this.l_ItemsToDraw.Clear();

                foreach (var l__ProductsUsed in TempProductsUsed.OrderBy(o => o.Title))
                {
                    var course = l.FirstOrDefault(f => f.ProductId == l__ProductsUsed.ProductId);

                    if (course != null)
                    {
                        // The date text puts the month abbreviation and day on one line and the
                        // year on the next, using today's date in example mode. Custom courses
                        // (CustomCourseId > 0) take their icon from ImageUrl, others from IconUrl.
                        var newItem = new CertsListViewItem
                        {
                            TextColour = this.DataManager.Options.DarkText,
                            BackgroundColour = Color.White,
                            CourseNameText = !String.IsNullOrWhiteSpace(l__ProductsUsed.Title) ? l__ProductsUsed.Title : "Certificate",
                            DateText = !TempCert ? course.PassDate.ToString("MMM dd\nyyyy") : DateTime.Now.ToString("MMM dd\nyyyy"),
                            SingleId = course.SingleId,
                            MultiUserId = 0,
                            ProductId = course.ProductId,
                            CustomCourseId = 0,
                            PassDate = course.PassDate,
                            FakedPass = 0,
                            iconUrl = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(l__ProductsUsed.CustomCourseId > 0 ? l__ProductsUsed.ImageUrl : l__ProductsUsed.IconUrl),
                            objectPage = this,
                            DividerColour = DataManager.Options.PageBackground,
                        };

                        this.l_ItemsToDraw.Add(newItem);
                    }
                }

                // Binding, label and spinner changes are posted to the main thread. Search is
                // enabled only now that there are rows to filter.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lv_List.BeginRefresh();
                    lv_List.ItemsSource = l_ItemsToDraw;
                    lv_List.EndRefresh();

                    lbl_NoRecordsMsg.IsVisible = this.l_ItemsToDraw.Count == 0;

                    this.ai_Loading.IsRunning = false;
                    this.ai_Loading.IsVisible = false;
                    e_Search.IsEnabled = true;


                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        void GetMultiUserPassDatesCompleted(List<GetMultiUserPassDatesResult> l)
        {
            LoopThroughCertsAndDraw(l);
        }

        /// <summary>
        /// Replaces l_ItemsToDraw with one row per pass date, in input order, and binds it. The
        /// title and icon come from a product matched by ProductId, else by CustomCourseId, else
        /// from an event matched by EventCourseId. Unmatched rows show "Certificate" with an empty
        /// icon.
        /// </summary>
        private void LoopThroughCertsAndDraw(List<GetMultiUserPassDatesResult> l)
        {
            this.l_ItemsToDraw.Clear();

            //loop through each pass date
            foreach (var pd in l)
            {
                // A zero user id is replaced by the current multi user, so the certificate key
                // built in DownloadCertificate carries one. This writes back into the result
                // object passed in.
                if (pd.MultiUserId == 0)
                {
                    pd.MultiUserId = i_CurrentMultiUserId;
                }
                var courseTitle = "";
                ImageSource icon = "";
                var margin = 0;

                if (pd.ProductId != 0)
                {
                    var product = TempProductsUsed.FirstOrDefault(f => f.ProductId == pd.ProductId);
                    if (product != null)
                    {
                        courseTitle = product.Title;
                        icon = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(product.IconUrl);
                    }
                }
                else if (pd.CustomCourseId != 0)
                {
                    var product = TempProductsUsed.FirstOrDefault(f => f.CustomCourseId == pd.CustomCourseId);
                    if (product != null)
                    {
                        courseTitle = product.Title;
                        icon = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(product.ImageUrl);
                    }
                }
                else
                {
                    // With neither a product id nor a custom course id, the pass is treated as an
                    // event certificate.
                    var evnt = l_EventsMulti.FirstOrDefault(f => f.EventCourseId == pd.EventCourseId);
                    if (evnt != null)
                    {
                        courseTitle = evnt.CourseName;
                        icon = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_event.png");
                        // Event icons come from an embedded resource and get a margin of 10.
                        margin = 10;
                    }
                }

                var newItem = new CertsListViewItem
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    CourseNameText = !String.IsNullOrWhiteSpace(courseTitle) ? courseTitle : "Certificate",
                    DateText = !TempCert ? pd.PassDate.ToString("MMM dd\nyyyy") : DateTime.Now.ToString("MMM dd\nyyyy"),
                    SingleId = 0,
                    MultiUserId = pd.MultiUserId,
                    ProductId = pd.ProductId,
                    CustomCourseId = pd.CustomCourseId,
                    PassDate = pd.PassDate,
                    FakedPass = pd.FakedPass,
                    CertId = pd.CertId,
                    EventCourseId = pd.EventCourseId,
                    DividerColour = DataManager.Options.PageBackground,
                    iconUrl = icon,
                    objectPage = this,
                    IconMargin = margin
                };

                this.l_ItemsToDraw.Add(newItem);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                lv_List.BeginRefresh();
                lv_List.ItemsSource = l_ItemsToDraw;
                lv_List.EndRefresh();

                lbl_NoRecordsMsg.IsVisible = this.l_ItemsToDraw.Count == 0;

                this.ai_Loading.IsRunning = false;
                this.ai_Loading.IsVisible = false;
                e_Search.IsEnabled = true;

                // Example mode ends with an explanatory alert that includes the support number
                // from the options.
                if (TempCert)
                {
                    DisplayAlert("Example Certs", "When completing an e-learning course, you will be given a Certificate like one of these examples. You can share and/or download these certs for your greater needs. If you don't have a login and wish to gain access to the app, please contact support at " + DataManager.Options.LandingPageSupportNumber, "OK");
                }
            });
        }
        #endregion

        #region Grid Actions
        /// <summary>
        /// Pushes to the view cert page when item clicked.
        /// </summary>

        void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            // A tap made while the flag is set is ignored. Each tap, accepted or not, starts its
            // own one-second timer that clears the flag.
            var c = e.Item as CertsListViewItem;
            ((ListView)sender).SelectedItem = null;

            if (!DownloadItemClicked)
            {
                DownloadItemClicked = true;
                // Opens the certificate rather than sharing it.
                DownloadCertificate(c, false);
            }

            //prevent multi click
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
           {
               DownloadItemClicked = false;
               return false;
           });
        }
        /// <summary>
        /// Shared by opening and sharing (ShowShareIntent). Certificates are allowed unless the
        /// multi user has ManagerOnlyCerts set and no descendants; &amp;&amp; binds tighter than
        /// ||, so the last test is HasValue &amp;&amp; Value. A pass with FakedPass 1 only gets an
        /// alert. Otherwise the overlay is shown and a key is registered through SsoSet, and the
        /// returned guid goes to ManipulateSSO.
        /// </summary>
        internal async void DownloadCertificate(CertsListViewItem c, bool ShowShareIntent)
        {
            if (this.DataManager.MultiUser == null || !this.DataManager.MultiUser.ManagerOnlyCerts || this.DataManager.MultiUser.HasDescendants.HasValue && this.DataManager.MultiUser.HasDescendants.Value)
            {
                if (c.FakedPass == 1)
                {
                    await this.DisplayAlert("Certificate Unavailable", "This course was not completed on this platform.", "OK");
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowOverlay();
                    });

                    // Event certificates skip the online check. The key is "Event-" + user id +
                    // "-" + event course id, so user 42 and event course 9 give "Event-42-9".
                    if (c.EventCourseId > 0)
                    {
                        string k = "Event-" + c.MultiUserId + "-" + c.EventCourseId;
                        this.DataManager.DataAccess.GetData("SsoSet", new List<Param> { new Param("Session", DataManager.SessionId), new Param("Key", k), new Param("Guid", "MobileConsoleToCertificateHandler") }, eventRes =>
                        {
                            try
                            {
                                string s_SsoGuid = this.DataManager.DataAccess.GetObject<StringResult> (eventRes).Value;
                                ManipulateSSO(s_SsoGuid, ShowShareIntent);
                            }
                            catch (Exception ex)
                            {
                                DataManager.GenericFaultHandling(ex);
                            }
                        });
                    }
                    else
                    {
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "CheckCourseHasOnlineCertificate",
                                new List<Param>() {
                            new Param("ProductId", c.ProductId),
                            new Param("CustomCourseId", c.CustomCourseId)
                                }, result =>
                                {
                                    try
                                    {
                                        List<CheckCourseHasOnlineCertificateResult> resultList = this.DataManager.DataAccess.GetList<CheckCourseHasOnlineCertificateResult>(result, true);
                                        // Exactly one result row with HasOnlineCertificate equal
                                        // to 1 is required. Anything else, including no rows,
                                        // shows the unavailable alert.
                                        if (resultList.Count == 1 && resultList[0].HasOnlineCertificate == 1)
                                        {
                                            // SingleId 0, MultiUserId 42, ProductId 7 and
                                            // CustomCourseId 3 give "0-42-7-3". With
                                            // CustomCourseId 0 the key is "0-42-7".
                                            var key = c.SingleId + "-" + c.MultiUserId + "-" + c.ProductId;
                                            if (c.CustomCourseId > 0)
                                            {
                                                key += "-" + c.CustomCourseId;
                                            }
                                            DataManager.DataAccess.GetData("SsoSet", new List<Param> { new Param("Session", DataManager.SessionId), new Param("Key", key), new Param("Guid", "MobileConsoleToCertificateHandler") }, resSSo =>
                                            {
                                                try
                                                {
                                                    string s_SsoGuid = this.DataManager.DataAccess.GetObject<StringResult>(resSSo).Value;
                                                    ManipulateSSO(s_SsoGuid, ShowShareIntent);
                                                }
                                                catch (Exception ex)
                                                {
                                                    DataManager.GenericFaultHandling(ex);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // Hides the overlay shown before the check, then
                                            // reports that the course has no online certificate.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                HideOverlay();
                                                DisplayAlert("Certificate Unavailable", "Certificate not available online for this course.", "OK");
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        DataManager.GenericFaultHandling(ex);
                                    }
                                });
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Restriction", "Only Managers are allowed to save your certificate", "OK");
                });
            }
        }

        /// <summary>
        /// Finishes a download with the guid on the main thread. In share mode it opens the
        /// platform share intent with a certificate link carrying the guid and a share flag.
        /// Otherwise it hides the overlay and pushes ViewCertificate with the guid and the example
        /// flag.
        /// </summary>
        private void ManipulateSSO(string s_SsoGuid, bool ShowShareIntent)
        {
            if (ShowShareIntent)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IShareable>().OpenShareIntent("http://certificates.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid + "&Share=true");
                    HideOverlay();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HideOverlay();
                    Navigation.PushAsync(new ViewCertificate(DataManager, s_SsoGuid, TempCert));
                });
            }
        }

        /// <summary>
        /// Shows the overlay with "Downloading..." only if it is not already visible, so repeated
        /// calls do not reset it. Without a registered controller nothing is shown.
        /// </summary>
        internal void ShowOverlay()
        {
            if (OverlayController != null && !OverlayController.IsOverlayVisible())
            {
                OverlayController.ShowOverlay();
                OverlayController.ChangeOverlayText("Downloading...");
            }
        }
        /// <summary>
        /// Hides the overlay when a controller is registered; without one it does nothing.
        /// </summary>
        internal void HideOverlay()
        {
            if (OverlayController != null)
                OverlayController.HideOverlay();
        }
        #endregion
    }
}

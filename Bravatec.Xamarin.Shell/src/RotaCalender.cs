/*
 * Shows a four-week rota one week at a time. Each day has a header with the user's own shift, and
 * tapping the header expands a list of other staff working that day. The constructor sends a
 * "RotaInformationMine" request, and its callback sets the access flags. It then requests generic
 * configuration, and that reply starts the main chain: GetConfigCompleted, GetRotaData,
 * GetRotaDataCompleted, Draw, DrawWeeklyRota. For some users it also loads a site picker, whose
 * selection fetches the rota again for another site through the same completion callback. The
 * shared state is the fetched RotaData lists, i_Week, and b_CallingSites. b_CallingSites delays
 * hiding the loading indicator and showing the empty message until the site list has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The whole page is built in code. Every data request is asynchronous, and each one marshals
    /// its UI work back with Device.BeginInvokeOnMainThread.
    /// </summary>
    public class RotaCalender : MenuContainerPage
    {
        /// <summary>
        /// Supplies the session id, the current user, styling options and data access, plus the
        /// shared l_Sites list that the picker handlers search by name.
        /// </summary>
        DataManager DataManager;

        Grid g_Content;

        Grid g_Week;
        StackLayout g_Days;

        Label lbl_Week;

        /// <summary>
        /// Holds the latest rota result. GetRotaDataCompleted replaces it on every load, whether
        /// the initial load or a picker change.
        /// </summary>
        List<RotaData> l_RotaData = new List<RotaData>();
        /// <summary>
        /// Entries from l_RotaData whose MultiUserId differs from the current user's. These feed
        /// the expandable staff list under each day.
        /// </summary>
        List<RotaData> l_SiteRotaData = new List<RotaData>();
        List<RotaData> l_RotaDataUsers = new List<RotaData>();
        /// <summary>
        /// Entries from l_RotaData belonging to the current user. These drive the shift summary
        /// shown in each day header.
        /// </summary>
        List<RotaData> l_IndividualRotaData = new List<RotaData>();

        Dictionary<int, MultiUserInfo> rotaData = new Dictionary<int, MultiUserInfo>();

        /// <summary>
        /// First day of the week on display. The arrow handlers recompute it as dt_ShiftStart plus
        /// seven days per week after the first.
        /// </summary>
        DateTime dt_StartOfWeek;
        DateTime dt_ShiftStart;
        DateTime dt_ShiftEnd;

        /// <summary>
        /// One-based week index. The arrow handlers keep it between 1 and 4, and hide img_Next at
        /// week 2 when b_SyvinexUser is set.
        /// </summary>
        int i_Week = 1;

        ActivityIndicator ai_Loading;

        Color c_AlternatingRowColour;

        Picker p_SitePicker;
        /// <summary>
        /// Distinct shift location ids taken from the "RotaInformationMine" result. With
        /// doubleSiteShift, they limit which sites the picker lists.
        /// </summary>
        private List<int> l_LocationIds = new List<int>();

        Image img_Back;
        Image img_Next;

        Site_View sv_Choose;
        /// <summary>
        /// True while the GetSites request is pending. Draw and the empty-rota timer wait on it, so
        /// the loading indicator and the "no data" message are not shown early.
        /// </summary>
        bool b_CallingSites;
        private bool b_FullAccess;
        private bool b_SyvinexUser;
        private bool AddDivision;
        private bool SplitAMPM;
        private bool doubleSiteShift;

        public RotaCalender(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // All three flags come from the same MultiId comparison, so they are always either all
            // true or all false.
            b_SyvinexUser = DataManager.MultiUser.MultiId == 103781;
            AddDivision = DataManager.MultiUser.MultiId == 103781 ;
            SplitAMPM = DataManager.MultiUser.MultiId == 103781;

            BackgroundColor = DataManager.Options.PageBackground;

            // Uses a configured title for the "Rotas" key when one exists, otherwise the literal
            // "Rotas".
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Rotas") ? DataManager.Options.PageTitles["Rotas"] : "Rotas";

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The window covers 28 days, which matches the four weeks the arrows can step through.
            dt_ShiftStart = HelperMethods.GetStartDate(0);
            dt_ShiftEnd = dt_ShiftStart.AddDays(28);

            // Row 0 (auto) receives the site picker row from DisplayPicker. Row 1 (50 units) holds
            // the week navigation. Row 2 (auto) holds both the loading indicator and the day
            // scroller, which overlap.
            g_Content = new Grid() { Padding = new Thickness(5, 0)};

            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Each date is formatted to "yyyy-MM-dd" and parsed back, which sends a date at
            // midnight with no time part. This first request only checks which sites the user's
            // shifts fall on.
            DataManager.DataAccess.GetData("RotaInformationMine", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                new Param("Site_MultiId", DataManager.MultiUser.SiteId)
            }, ar =>
            {
                List<RotaData> divisionCheck = DataManager.DataAccess.GetList<RotaData>(ar);

                foreach(RotaData rd in divisionCheck)
                {
                    // Recomputed for each returned entry, so l_LocationIds ends up holding the
                    // locations of the last entry only.
                    this.l_LocationIds = rd.Shifts.GroupBy(c => c.Location_Object_Id)
                        .Select(s => s.First().Location_Object_Id).ToList();

                    // Sets doubleSiteShift when shifts fall on more than one location, or on one
                    // location that is not the user's SiteId. With SiteId 5: locations [5] leave
                    // it false, while [7] or [5,7] set it true. Nothing resets it afterwards.
                    if(this.l_LocationIds.Count > 1 || 
                    (this.l_LocationIds.Count == 1 && this.l_LocationIds[0] != dataManager.MultiUser.SiteId))
                    {
                        this.doubleSiteShift = true;
                    }
                }

                // A b_SyvinexUser whose PositionId is in this fixed list gets full access to the
                // staff lists.
                if (b_SyvinexUser && DataManager.MultiUser.PositionId.HasValue)
                {
                    if(new List<int>(){100, 91, 103, 130, 131, 1905, 67, 14641, 9095}.Contains(DataManager.MultiUser.PositionId.Value))
                    {
                        //Managers full rota access
                        b_FullAccess = true;
                    }
                }

                // The reply goes to GetConfigCompleted, which is the only place that starts the
                // first rota load. This request runs alongside the GetSites request below.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>
                {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", null),
                    new Param("Generic_Configuration_Key_Id", 678),
                    new Param("Parent_Id", null)
                }, GetConfigCompleted);

                // Users with two-site shifts, one of these positions, or one of these site ids get
                // full access and the site picker. b_CallingSites is raised so the loading state
                // stays up until the sites arrive.
                List<int> l_SpecialRoles = new List<int>(){128, 386, 1377, 1484, 7876, 8295, 8489, 9572, 12677, 13903, 14276, 1373, 8095, 1377, 2710};
                //These roles/sites get full access to rota plus the calling sites option
                if (doubleSiteShift
                    ||(DataManager.MultiUser.PositionId.HasValue && l_SpecialRoles.Contains(DataManager.MultiUser.PositionId.Value))
                    || (DataManager.MultiUser.SiteId.HasValue &&
                    new List<int> { 0, 89728, 106201 }.Contains(DataManager.MultiUser.SiteId.Value)))
                {
                    b_FullAccess = true;
                    b_CallingSites = true;

                    // When doubleSiteShift is set or the site id is 106201, null is sent in place
                    // of the user's id.
                    int? userID = DataManager.MultiUser.MultiUserId;
                    if(doubleSiteShift || (this.DataManager.MultiUser.SiteId.HasValue && this.DataManager.MultiUser.SiteId.Value == 106201))
                        userID = null;

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param>
                    {
                        new Param("MultiId", DataManager.MultiUser.MultiId),
                        new Param("MultiUserId", userID)
                    }, result =>
                    {
                        try
                        {
                            // Replaces the shared site list. Both picker handlers later map the
                            // selected name back to a Site_View through it.
                            DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Sites are added by name order after the "--My Rota--"
                                // placeholder. With doubleSiteShift, only sites in l_LocationIds
                                // or the user's own site are listed.
                                foreach (Site_View sv in DataManager.l_Sites.OrderBy(o => o.SiteName))
                                {
                                    if (doubleSiteShift) {
                                        if(!this.l_LocationIds.Contains(sv.SiteId.Value) && 
                                        dataManager.MultiUser.SiteId != sv.SiteId)
                                        {
                                            continue;
                                        }

                                        this.p_SitePicker.Items.Add(sv.SiteName);
                                    }
                                    else {
                                        this.p_SitePicker.Items.Add(sv.SiteName);
                                    }
                                }

                                // With doubleSiteShift, the placeholder at index 0 is removed and
                                // the user's own site becomes the selection. On platforms where
                                // SelectedIndexChanged is wired, this selection change runs
                                // p_SitePicker_SelectionChanged and reloads the rota for that
                                // site.
                                if(this.doubleSiteShift){
                                    Site_View sv = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == 
                                    DataManager.MultiUser.SiteId);

                                    if(sv != null){
                                        this.p_SitePicker.Items.RemoveAt(0);
                                        this.p_SitePicker.SelectedIndex = this.p_SitePicker.Items.IndexOf(sv.SiteName);
                                    }
                                }

                                // The picker stays disabled until its list is filled. The
                                // indicator is hidden here because Draw skipped hiding it while
                                // b_CallingSites was true.
                                p_SitePicker.IsEnabled = true;

                                // b_CallingSites is cleared only inside this check. If ai_Loading
                                // has not been created yet, the flag stays true, and the
                                // empty-rota timer keeps polling.
                                if (ai_Loading != null)
                                {
                                    this.ai_Loading.IsVisible = false;
                                    this.ai_Loading.IsRunning = false;
                                    b_CallingSites = false;
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            DataManager.GenericFaultHandling(ex);
                        }
                    });

                    // Queues creation of p_SitePicker on the main thread. The GetSites callback
                    // above adds items to that picker, so this queued work has to run before that
                    // callback does.
                    DisplayPicker();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The week navigation row has three columns: back arrow, week label, next
                    // arrow.
                    g_Week = new Grid { Padding = 5, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand };

                    g_Week.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                    g_Week.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g_Week.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                    lbl_Week = new FontLabel
                    {
                        Text = "Week 1",
                        FontFamily = DataManager.Options.TextFamily,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = DataManager.Options.LargeTextSize,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };

                    g_Week.Children.Add(lbl_Week, 1, 0);

                    // img_Back starts hidden because week 1 is the first week.
                    img_Back = new Image { IsVisible = false, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_left.png"), Aspect = Aspect.AspectFit, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };
                    img_Next = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_right.png"), Aspect = Aspect.AspectFit, HeightRequest = 30, VerticalOptions = LayoutOptions.Center };

                    // Added with no column index, so it lands in column 0.
                    g_Week.Children.Add(img_Back);

                    // For b_SyvinexUser, img_Next is left out of the grid here. GetConfigCompleted
                    // may add it later.
                    if (!this.b_SyvinexUser)
                    {
                        g_Week.Children.Add(img_Next, 2, 0);
                    }

                    g_Content.Children.Add(g_Week, 0, 1);

                    ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                    // The indicator sits in row 2 under the scroller until the rota is drawn.
                    g_Content.Children.Add(ai_Loading, 0, 2);

                    img_Back.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // The arrow hides itself once week 1 is reached and always shows the
                            // next arrow again. Going from week 3 to week 2 gives a start date of
                            // dt_ShiftStart plus 7 days.
                            i_Week--;

                            if (i_Week == 1)
                            {
                                img_Back.IsVisible = false;
                            }

                            await img_Back.ScaleTo(0.5, 100);
                            await img_Back.ScaleTo(1, 100);

                            lbl_Week.Text = "Week " + i_Week;

                            img_Next.IsVisible = true;

                            dt_StartOfWeek = dt_ShiftStart.AddDays((i_Week - 1) * 7);

                            DrawWeeklyRota(i_Week, dt_StartOfWeek);
                        })
                    });

                    img_Next.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // Reaching week 4 hides the next arrow, or week 2 for b_SyvinexUser.
                            // Going from week 3 to week 4 gives a start date of dt_ShiftStart plus
                            // 21 days.
                            i_Week++;

                            if (this.b_SyvinexUser && i_Week == 2)
                            {
                                img_Next.IsVisible = false;
                            }
                            else if (i_Week == 4)
                            {
                                img_Next.IsVisible = false;
                            }

                            await img_Next.ScaleTo(0.5, 100);
                            await img_Next.ScaleTo(1, 100);

                            img_Back.IsVisible = true;

                            lbl_Week.Text = "Week " + i_Week;
                            dt_StartOfWeek = dt_ShiftStart.AddDays((i_Week - 1) * 7);

                            DrawWeeklyRota(i_Week, dt_StartOfWeek);
                        })
                    });

                    AppraisalScroller scroller = new AppraisalScroller
                    {
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 2),
                        Orientation = ScrollOrientation.Vertical,
                    };

                    // g_Days receives, for each day, a header StackLayout followed by its hidden
                    // "Users" StackLayout. DrawWeeklyRota rebuilds it on every redraw.
                    g_Days = new StackLayout { BackgroundColor = Color.Transparent };

                    scroller.Content = g_Days;

                    g_Content.Children.Add(scroller, 0, 2);

                });
            });

            // Content is assigned right away, before any request returns. The callbacks fill
            // g_Content afterwards.
            Content = g_Content;
        }

        /// <summary>
        /// Builds the site choice row, which is added to row 0 of g_Content because no row index is
        /// given. The picker starts disabled with the "--My Rota--" placeholder selected. That
        /// placeholder matches no site, so choosing it requests Site_MultiId 0. On iOS the rota
        /// reloads when the picker loses focus; on other platforms it reloads on each selection
        /// change.
        /// </summary>
        private void DisplayPicker()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Grid g_Sites = new Grid { Padding = new Thickness(0, 2) };

                g_Sites.RowDefinitions.Add(new RowDefinition { Height = 40 });

                g_Sites.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
                g_Sites.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label lbl_Site = new FontLabel
                {
                    Text = "Choose Site:",
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = DataManager.Options.SmallTextSize,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = DataManager.Options.TextFamily
                };

                g_Sites.Children.Add(lbl_Site);

                p_SitePicker = new PickerExtended
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 40,
                    BackgroundColor = Color.White,
                    TextColor = DataManager.Options.DarkText
                };

                p_SitePicker.Items.Add("--My Rota--");
                p_SitePicker.SelectedIndex = 0;

                g_Sites.Children.Add(p_SitePicker, 1, 0);

                g_Content.Children.Add(g_Sites);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    p_SitePicker.Unfocused += P_SitePicker_Unfocused;
                }
                else
                {
                    p_SitePicker.SelectedIndexChanged += p_SitePicker_SelectionChanged;
                }
            });
        }

        /// <summary>
        /// Runs the filter loop on the main thread, then always calls GetRotaData, whether or not
        /// any configuration entry matched.
        /// </summary>
        public void GetConfigCompleted(IAsyncResult r)
        {
            List<Generic_Configuration> l_Config = DataManager.DataAccess.GetList<Generic_Configuration>(r);

            Device.BeginInvokeOnMainThread(() =>
            {
                // An entry counts only when its Parent_Id equals the user's MultiUserId or SiteId.
                // On Thursday through Sunday, by device local time, a matching entry puts img_Next
                // into the navigation row.
                foreach (Generic_Configuration gc in l_Config)
                {
                    //2 if its for this users site or the user group
                    if (DataManager.MultiUser.MultiUserId != gc.Parent_Id && DataManager.MultiUser.SiteId != gc.Parent_Id)
                        continue;

                    if (DateTime.Now.DayOfWeek == DayOfWeek.Thursday ||
                        DateTime.Now.DayOfWeek == DayOfWeek.Friday ||
                        DateTime.Now.DayOfWeek == DayOfWeek.Saturday ||
                        DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                    {
                        // The Contains check stops the same view being added twice when several
                        // entries match.
                        if (!g_Week.Children.Contains(img_Next))
                            g_Week.Children.Add(img_Next, 2, 0);
                    }
                }

                GetRotaData();
            });
        }

        /// <summary>
        /// Users with a site outside the special set get a request with dates normalised to
        /// midnight and the site id. Everyone else gets the typed Param form, with SiteId passed as
        /// it is, possibly null. Both requests go to GetRotaDataCompleted.
        /// </summary>
        public void GetRotaData()
        {
            if (DataManager.MultiUser.SiteId.HasValue && !new[] { 0, 89728, 106201 }.Contains(DataManager.MultiUser.SiteId.Value))
            {
                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                    new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                    new Param("Site_MultiId", DataManager.MultiUser.SiteId.Value)
                }, GetRotaDataCompleted);
            }
            else
            {
                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", "string", DataManager.SessionId, "Input"),
                    new Param("StartDate", dt_ShiftStart.Date),
                    new Param("EndDate", dt_ShiftEnd.Date),
                    new Param("Site_MultiId", "int", DataManager.MultiUser.SiteId, "Input")
                }, GetRotaDataCompleted);
            }
        }

        /// <summary>
        /// Shared completion for the initial load and both picker handlers. It parses the result on
        /// the callback thread and does everything else on the main thread. An exception goes to
        /// GenericFaultHandling.
        /// </summary>
        public void GetRotaDataCompleted(IAsyncResult result)
        {
            try
            {
                l_RotaData = DataManager.DataAccess.GetList<RotaData>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    //Only used to modify/group to am shifts for rota if settings
                    if (SplitAMPM)
                    {
                        // Marks a shift as AM when its start hour is before 12. A start at 11:59
                        // is AM and a start at 12:00 is PM. DrawStaffList filters on this flag.
                        foreach (RotaData rd in l_RotaData)
                        {
                            foreach (Shift s in rd.Shifts)
                            {
                                if(s.Start.Hour < 12)
                                {
                                    s.AM = true;
                                }
                                else
                                {
                                    s.AM = false;
                                }
                            }
                        }
                    }

                    l_RotaDataUsers = l_RotaData.ToList();

                    //Get own rota
                    l_IndividualRotaData = l_RotaData.Where(w => w.MultiUserId == DataManager.MultiUser.MultiUserId).ToList();
                    //Get site rota
                    l_SiteRotaData = l_RotaData.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId).ToList();

                    rotaData.Clear();

                    // Always redraws from week 1. The arrows' i_Week is reset to 1 only in the
                    // picker handlers.
                    Draw();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Re-enables the arrows that the picker handlers disabled and makes img_Next visible. The
        /// indicator is kept while the site list is still loading.
        /// </summary>
        private void Draw()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!b_CallingSites)
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                }

                img_Back.IsEnabled = true;
                img_Next.IsEnabled = true;
                img_Next.IsVisible = true;

                DrawWeeklyRota(1, dt_ShiftStart);
            }
            );
        }

        /// <summary>
        /// Maps the selected name to the first site with that name. It resets the view to week 1,
        /// clears the days and shows the indicator. The picker and arrows are disabled until
        /// DrawWeeklyRota enables the picker again. sv_Choose is kept, because DrawWeeklyRota reads
        /// it to decide whether to show the user's own shift times.
        /// </summary>
        private void p_SitePicker_SelectionChanged(object sender, EventArgs e)
        {
            string s_SelectedItem = p_SitePicker.Items[p_SitePicker.SelectedIndex];

            sv_Choose = DataManager.l_Sites.FirstOrDefault(f => f.SiteName == s_SelectedItem);

            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            img_Back.IsEnabled = false;
            img_Next.IsEnabled = false;
            img_Back.IsVisible = false;

            i_Week = 1;

            lbl_Week.Text = "Week 1";

            g_Days.Children.Clear();

            // When no site matches, as with the "--My Rota--" placeholder, Site_MultiId 0 is
            // requested.
            if (sv_Choose != null)
            {
                p_SitePicker.IsEnabled = false;

                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                    new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                    new Param("Site_MultiId", sv_Choose.SiteId)
                }, GetRotaDataCompleted);
            }
            else
            {
                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                    new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                    new Param("Site_MultiId", 0)
                }, GetRotaDataCompleted);
            }
        }

        /// <summary>
        /// The iOS counterpart of p_SitePicker_SelectionChanged, with the same steps. It runs each
        /// time the picker closes, so the rota is reloaded even when the selection has not changed.
        /// </summary>
        private void P_SitePicker_Unfocused(object sender, FocusEventArgs e)
        {
            string s_SelectedItem = p_SitePicker.Items[p_SitePicker.SelectedIndex];

            p_SitePicker.IsEnabled = false;

            sv_Choose = DataManager.l_Sites.FirstOrDefault(f => f.SiteName == s_SelectedItem);

            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            img_Back.IsEnabled = false;
            img_Next.IsEnabled = false;
            img_Back.IsVisible = false;

            i_Week = 1;

            lbl_Week.Text = "Week 1";

            g_Days.Children.Clear();

            if (sv_Choose != null)
            {
                p_SitePicker.IsEnabled = false;

                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                    new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                    new Param("Site_MultiId", sv_Choose.SiteId)
                }, GetRotaDataCompleted);
            }
            else
            {
                DataManager.DataAccess.GetData("RotaInformation", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("StartDate", DateTime.Parse(dt_ShiftStart.Date.ToString("yyyy-MM-dd"))),
                    new Param("EndDate", DateTime.Parse(dt_ShiftEnd.Date.ToString("yyyy-MM-dd"))),
                    new Param("Site_MultiId", 0)
                }, GetRotaDataCompleted);
            }
        }

        /// <summary>
        /// Draws seven consecutive days starting at dt_Mon. Each day gets a header and a hidden
        /// staff list. All headers share one tap recognizer, which opens one list at a time.
        /// </summary>
        private void DrawWeeklyRota(int i_Week, DateTime dt_Mon)
        {
            g_Days.Children.Clear();

            // One recognizer is shared by all seven headers. Its Tapped handler is attached after
            // the loop, and the handler uses the sender to find which day was tapped.
            TapGestureRecognizer tap = new TapGestureRecognizer();

            // With no rota data, the timer polls every 200 ms, returning true to keep polling
            // while the site list is loading. It then adds the message once and returns false to
            // stop.
            if (l_RotaData.Count == 0)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    if (this.b_CallingSites)
                        return true;

                    Grid g_Day = new Grid { Padding = 30 };

                    Label lbl_Day = new FontLabel
                    {
                        Text = "No Rota Data to display",
                        TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                        FontFamily = DataManager.Options.TextFamily,
                        FontSize = 16,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };

                    g_Day.Children.Add(lbl_Day);

                    g_Days.Children.Add(g_Day);

                    return false;
                });
            }
            else
            {
                // Set only when the first day has no shift of the user's. After that, every later
                // day without a shift reads "Not Scheduled" instead of "Off". If the first day has
                // a shift, later empty days read "Off".
                bool At_Work = false;

                for (int i = 0; i <= 6; i++)
                {
                    // The ClassId is the day's "ddd" abbreviation. The tap handler pairs each
                    // header with the staff list whose ClassId is that abbreviation plus "Users".
                    StackLayout sl_Day = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, HeightRequest = 50, ClassId = dt_Mon.ToString("ddd"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(0), BackgroundColor = Color.White };

                    Label lbl_Day = new FontLabel
                    {
                        Text = dt_Mon.ToString("ddd") + " " + dt_Mon.ToString("dd MMM"),
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamily,
                        FontSize = 16,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    List<Shift> l_Shifts = new List<Shift>();

                    Shift s = new Shift();

                    foreach (RotaData rd1 in l_IndividualRotaData)
                    {
                        // Days are matched by comparing "dd/MM/yyyy" strings, so any start time on
                        // the same calendar day counts.
                        List<Shift> l_Shifts2 = rd1.Shifts.Where(w => w.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")).ToList();

                        l_Shifts.AddRange(l_Shifts2);
                    }

                    s = l_Shifts.FirstOrDefault();

                    // When a site other than the user's is chosen and doubleSiteShift is not set,
                    // the header shows only the date, with no shift or off status.
                    if ((this.sv_Choose != null && this.DataManager.MultiUser.SiteId != sv_Choose.SiteId)
                    && (!this.doubleSiteShift))
                    {	
                    }
                    else if(s != null)
                    {
                        // Two or more shifts give " - 2 shifts". A single shift gives its times,
                        // such as " - 09:00 till 17:00".
                        if(l_Shifts.Count > 1)
                        {
                            lbl_Day.Text += " - " + l_Shifts.Count + " shifts";
                        }
                        else
                        {
                            lbl_Day.Text += " - " + s.Start.ToString("HH:mm") + " till " + s.End.ToString("HH:mm");
                        }
                    }
                    else
                    {
                        //Determine if working day or not scheduled
                        if (i == 0 && l_Shifts.Where(c => c.Start >= dt_Mon).Count() == 0)
                        {
                            lbl_Day.Text = lbl_Day.Text + " - Not Scheduled";
                            At_Work = true;
                        }
                        else if (i != 0 && At_Work)
                        {
                            lbl_Day.Text = lbl_Day.Text + " - Not Scheduled";
                        }
                        else
                        {
                            lbl_Day.Text = lbl_Day.Text + " - Off";
                        }
                    }

                    sl_Day.Children.Add(lbl_Day);

                    BoxView bv_RowUpper = new BoxView { BackgroundColor = DataManager.Options.DarkGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End };

                    sl_Day.Children.Add(bv_RowUpper);

                    g_Days.Children.Add(sl_Day);

                    List<int> l_Users = new List<int>();

                    // Starts hidden. The header tap toggles it.
                    StackLayout sl_Users = new StackLayout
                    {
                        ClassId = dt_Mon.ToString("ddd") + "Users",
                        Padding = 0,
                        IsVisible = false
                    };

                    // When the user has several shifts that day, each one is listed by start time
                    // under the header. The name, position and division come from the first own
                    // entry.
                    if (l_Shifts.Count > 1)
                    {
                        if (l_IndividualRotaData.Count > 0)
                        {
                            foreach (Shift s1 in l_Shifts.Where(w => w.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")).OrderBy(o => o.Start))
                            {
                                string text = l_IndividualRotaData[0].Firstname + " " + l_IndividualRotaData[0].Surname + " - " + s1.Start.ToString("HH:mm") + " till " + s1.End.ToString("HH:mm") + 
                                (l_IndividualRotaData[0].PositionId.HasValue? "\nPosition: " + l_IndividualRotaData[0].Position:"");

                                if(this.AddDivision)
                                    text += l_IndividualRotaData[0].DivisionId.HasValue? "\nDivision: " + l_IndividualRotaData[0].Division:"";

                                FontLabel lbl_SelfRota = new FontLabel
                                {
                                    Text = text,
                                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                                    FontSize = 15,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(25, 0, 0, 0),
                                    FontFamily = DataManager.Options.TextFamily
                                };

                                sl_Users.Children.Add(lbl_SelfRota);
                            }
                        }
                    }

                    // Counts the other staff's shifts on this day. A count of zero makes
                    // DrawStaffList show its "no staff" message.
                    int tm_Cnt = 0;

                    foreach (RotaData rd in l_SiteRotaData)
                    {
                        List<Shift> l_TotalShifts = rd.Shifts.ToList();
                        tm_Cnt += l_TotalShifts.Where(c => c.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")).Count();
                    }

                    //Get Required Users Order
                    foreach (RotaData rd in l_SiteRotaData)
                    {
                        //To avoid multiple entries being present on one user
                        if (this.AddDivision)
                        {
                            // With AddDivision, staff working that day are ordered by division
                            // text: "FOH" as 1, then "BOH" as 2. Order is set on the shared
                            // RotaData objects, so values from earlier days stay when nothing
                            // matches.
                            if (rd.Shifts.Where(c => c.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")).Count() > 0)
                            {
                                if(rd.Division?.Contains("FOH") == true)
                                    rd.Order = 1;
                                else if(rd.Division?.Contains("BOH") == true)
                                    rd.Order = 2;
                            }
                        }
                        //To avoid multiple entries being present on one user
                        else if (rd.Shifts.Where(c => c.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")).Count() > 0)
                        {
                            // Without AddDivision, position 67 sorts as -1 and position 100 as -2,
                            // so both come before others. Any other position sorts by its own id.
                            // Positions 5, 67 and 100 end up in the order 100, 67, 5.
                            if (rd.PositionId != null && rd.PositionId == 67){
                                rd.Order = -1;
                                continue;
                            }
                            if (rd.PositionId != null && rd.PositionId == 100){
                                rd.Order = -2;
                                continue;
                            }
                            if (rd.PositionId != null){
                                rd.Order = rd.PositionId.Value;
                            }
                        }
                    }

                    // With SplitAMPM and full access, the list is drawn twice under "AM" and "PM"
                    // headings, filtered by the AM flag set in GetRotaDataCompleted.
                    if (this.SplitAMPM && this.b_FullAccess)
                    {
                        sl_Users.Children.Add(new FontLabel
                        {
                            Text = "AM",
                            TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                            FontSize = 18,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 10),
                            FontFamily = DataManager.Options.TextFamily
                        });

                        foreach (RotaData rd in l_SiteRotaData)
                        {
                            // SecondaryOrder becomes the hour of the person's first AM shift that
                            // day, so people with the same Order are listed by start hour.
                            if (rd.Shifts.Where(c => c.Start.Date == dt_Mon.Date && c.AM).Count() > 0)
                            {
                                Shift s1 = rd.Shifts.First(f => f.Start.Date == dt_Mon.Date && f.AM);
                                rd.SecondaryOrder = s1.Start.Hour;
                            }
                        }

                        this.DrawStaffList(l_SiteRotaData, tm_Cnt, sl_Users, l_Users, dt_Mon, "AM");

                        sl_Users.Children.Add(new FontLabel
                        {
                            Text = "PM",
                            TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                            FontSize = 18,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 10),
                            FontFamily = DataManager.Options.TextFamily
                        });

                        foreach (RotaData rd in l_SiteRotaData)
                        {
                            // Same as above for PM shifts, overwriting the AM values before the PM
                            // list is drawn.
                            if (rd.Shifts.Where(c => c.Start.Date == dt_Mon.Date && !c.AM).Count() > 0)
                            {
                                Shift s1 = rd.Shifts.First(f => f.Start.Date == dt_Mon.Date && !f.AM);
                                rd.SecondaryOrder = s1.Start.Hour;
                            }
                        }

                        this.DrawStaffList(l_SiteRotaData, tm_Cnt, sl_Users, l_Users, dt_Mon, "PM");
                    }
                    else 
                    {
                        this.DrawStaffList(l_SiteRotaData, tm_Cnt, sl_Users, l_Users, dt_Mon);
                    }

                    BoxView bv_RowUpper3 = new BoxView { BackgroundColor = DataManager.Options.DarkGrey, HeightRequest = 1 };

                    sl_Users.Children.Add(bv_RowUpper3);

                    // The tap recognizer goes on the header only, not on the staff list.
                    sl_Day.GestureRecognizers.Add(tap);

                    g_Days.Children.Add(sl_Users);

                    // Moves to the next day. dt_Mon is a local copy, so the caller's date is not
                    // changed.
                    dt_Mon = dt_Mon.AddDays(1);
                }
            }

            // Enables the picker again after the redraw, undoing the disable done by the picker
            // handlers.
            if (p_SitePicker != null)
            {
                p_SitePicker.IsEnabled = true;
            }

            tap.Tapped += (sender, e) =>
            {
                StackLayout sl = (StackLayout)sender;

                // A b_SyvinexUser without full access can expand only headers whose text contains
                // "shift", which means the multi-shift " - N shifts" summary. A header reading " -
                // 09:00 till 17:00" does nothing when tapped.
                if (b_SyvinexUser && !b_FullAccess)
                {
                    FontLabel lbl = (FontLabel)sl.Children.FirstOrDefault(f => f is FontLabel);
                    if (lbl != null && !lbl.Text.ToLower().Contains("shift")){
                        return;
                    }
                }

                StackLayout sl_Rota = (StackLayout)sl.Parent;

                //Hide all previously opened shifts
                foreach (StackLayout at in sl_Rota.Children.Where(w => w.GetType().ToString().EndsWith("StackLayout")))
                {
                    // Hides every staff list except the tapped day's. Headers are skipped because
                    // their ClassId has no "Users" suffix.
                    if(at.ClassId.Contains("Users") && at.ClassId != sl.ClassId + "Users"){
                        at.IsVisible = false;
                    }
                }

                //Reveal selected shifts
                StackLayout sl1 = (StackLayout)sl_Rota.Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("StackLayout") && f.ClassId == sl.ClassId + "Users");
                if (sl1 != null)
                {
                    // Toggling lets a second tap on the same header close its list again.
                    sl1.IsVisible = !sl1.IsVisible;
                }
            };
        }

        /// <summary>
        /// Lists staff with a shift on dt_Mon, sorted by Order then SecondaryOrder, one label per
        /// shift. s_Filter "AM" or "PM" keeps only the matching half of the day. A b_SyvinexUser
        /// without full access gets no entries. i_SiteRotaCount is the whole day's count, so an
        /// empty AM or PM half shows no message.
        /// </summary>
        private void DrawStaffList(List<RotaData> l_SiteRotaData, int i_SiteRotaCount, StackLayout sl_Users, List<int> l_Users, DateTime dt_Mon, string s_Filter = "All")
        {
            if (i_SiteRotaCount > 0)
            {
                if (b_FullAccess || !b_SyvinexUser)
                {
                    // Remembers the previous entry's Order. With AddDivision, a divider is drawn
                    // whenever it changes, for example between Order 1 and Order 2. The initial 0
                    // means the first entry never gets a divider.
                    int? piLast = 0;

                    foreach (RotaData rd in l_SiteRotaData.OrderBy(o => o.Order).ThenBy(t => t.SecondaryOrder))
                    {
                        foreach (Shift shift in rd.Shifts.Where(w => w.Start.ToString("dd/MM/yyyy") == dt_Mon.ToString("dd/MM/yyyy")))
                        {
                            if (s_Filter == "All" || 
                            (s_Filter == "AM" && shift.AM) || 
                            (s_Filter == "PM" && !shift.AM))
                            {
                                l_Users.Add(rd.MultiUserId);

                                if(AddDivision && piLast != 0 && piLast != rd.Order)
                                {
                                    sl_Users.Children.Add(new BoxView { BackgroundColor = DataManager.Options.DarkGrey, HeightRequest = 1 });
                                }

                                piLast = rd.Order;

                                string text = rd.Firstname + " " + rd.Surname + " - " + shift.Start.ToString("HH:mm") +
                                        " till " + shift.End.ToString("HH:mm") +
                                        (rd.PositionId.HasValue? "\nPosition: " + rd.Position:"");

                                if(this.AddDivision)
                                    text += rd.DivisionId.HasValue? "\nDivision: " + rd.Division:"";

                                FontLabel lbl_Rota = new FontLabel
                                {
                                    Text = text,
                                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                                    FontSize = 15,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(25, 0, 0, 0),
                                    ClassId = shift.Start.ToString(),
                                    FontFamily = DataManager.Options.TextFamily
                                };

                                TapGestureRecognizer tap = new TapGestureRecognizer();
                                // Each label opens that person's profile after a confirmation.
                                // DisplayAlert returns true for its first button, which here is
                                // "No", so true cancels. A blank name is shown as "this person".
                                tap.Tapped += async (object sender, EventArgs e) =>
                                {
                                    string fullname = rd.Firstname + " " + rd.Surname;

                                    if (await DisplayAlert("Notice", "Are you sure you want to visit the profile of "
                                    + (string.IsNullOrWhiteSpace(fullname) ? "this person" : fullname) + "?", "No", "Yes"))
                                        return;

                                    await this.Navigation.PushAsync(new UserProfile(DataManager, rd.MultiUserId, false));
                                };
                                lbl_Rota.GestureRecognizers.Add(tap);

                                sl_Users.Children.Add(lbl_Rota);
                            }
                        }
                    }
                }
            }
            else
            {
                sl_Users.Children.Add(new FontLabel
                {
                    Text = "No Staff Rota to display on this day",
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
            }
        }
    }
}

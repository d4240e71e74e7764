/*
 * A Xamarin.Forms page that lets the signed-in user gift miles to another user. The constructor
 * builds the layout and fills the site picker, fetching the sites first if none are cached, and
 * then calls PopulateFields. PopulateFields chains remote procedure calls that fill the reason and
 * name pickers, load each reason's description and value, and finally show the pickers in place of
 * the loading indicator. Picking a reason writes the points to award into lbl_points and may set
 * PointsPerWeek, and picking a name records the receiver's user and site ids. Sending runs a chain
 * of callbacks, GetCurrentPeriod, GetPeriodCompleted, GetMonthlyPointAllocationCompleted and then
 * AssignPoints, which share the Period list and the text of lbl_points; every UI change made
 * inside a callback is posted with Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Most fields are filled by asynchronous callbacks, so values such as the description and
    /// value lists, Period and UserManagedMiles are only meaningful after the matching call has
    /// completed.
    /// </summary>
    public class PointsGift : MenuContainerPage
    {
        /// <summary>
        /// Set by the name picker from UserLink and read by AssignPoints as the Parent_Id of the
        /// user earner link.
        /// </summary>
        int i_SelectedUserID;
        /// <summary>
        /// Read by AssignPoints for the site earner link, which sends 0 when this is null.
        /// </summary>
        int? i_SelectedSiteID;
        /// <summary>
        /// Maps (MultiUserId, SiteId) to the display text "Firstname Surname". Lookups go by that
        /// text and take the first match. Entries are appended by PopulateFields and
        /// GetSiteMultiUsers but never removed, so earlier entries win when two users share a
        /// display name.
        /// </summary>
        List<KeyValuePair<KeyValuePair<int, int?>, string>> UserLink = new List<KeyValuePair<KeyValuePair<int, int?>, string>>();
        /// <summary>
        /// Site id to site name, added in the same order as the p_site items so a picked name can
        /// be mapped back to its id.
        /// </summary>
        List<KeyValuePair<int?, string>> SiteLink = new List<KeyValuePair<int?, string>>();

        DataManager dataManager;
        Options Options;

        /// <summary>
        /// Value entry of the selected reason, either a plain number such as "25" or a "count x
        /// points" pair such as "3x50".
        /// </summary>
        Generic_Configuration gc_Value;
        ActivityIndicator ai_Loader;
        PickerExtended p_reason, p_name, p_site;
        Grid g_info, g_main;
        Label lbl_review, lbl_points;
        Entry e_ReviewReason;

        /// <summary>
        /// Entries fetched for key ids 251 and 252, with the key-250 reason entries as parents, so
        /// each is matched to a reason through Parent_Id.
        /// </summary>
        List<Generic_Configuration> l_OnTheSpotDescriptions = new List<Generic_Configuration>();
        List<Generic_Configuration> l_OnTheSpotValues = new List<Generic_Configuration>();
        /// <summary>
        /// Filled by GetPeriodCompleted. AssignPoints reads Period[0].Id, which relies on the
        /// period lookup having returned at least one row.
        /// </summary>
        List<TimeFrame_Period> Period = new List<TimeFrame_Period>();
        List<GenericLink> l_ReasonsByPosition = new List<GenericLink>();
        List<MultiUser> l_PickSiteUsers = new List<MultiUser>();

        /// <summary>
        /// PointsPerWeek is the number left of the "x" in the reason value, or 0 when there is
        /// none, and enables the weekly check. i_MonthlyPts is the monthly cap read in the
        /// constructor.
        /// </summary>
        int PointsPerWeek, i_MonthlyPts;
        /// <summary>
        /// d_ScreenHeight is read from the main page when the field is initialised, so it relies on
        /// that page already having a measured height.
        /// </summary>
        double GridRowHeight, d_ScreenHeight = Application.Current.MainPage.Height, d_DeviceWidth, d_DeviceHeight;
        /// <summary>
        /// The two selection flags together gate the send button. UserManagedMiles picks the
        /// monthly-cap check instead of the per-reason weekly check in
        /// GetMonthlyPointAllocationCompleted.
        /// </summary>
        bool b_NameSelected, b_ReasonSelected, UserManagedMiles, b_Landscape;

        MultiUserSummary mu_AddToPicker; //Is configured to add a person to the picker before generate picker list
        Button btn_send;
        /// <summary>
        /// Builds the whole layout synchronously, then starts the loading chain. When
        /// mu_AutoComplete is given, its name is preselected in the name picker once loading
        /// finishes.
        /// </summary>
        public PointsGift(DataManager dm, Options options, MultiUserSummary mu_AutoComplete = null) : base(false)
        {
            Title = "Gift"; //Required to add the item onto the navbar
            dataManager = dm;

            this.Options = options;

            // Header row height for portrait, e.g. a 800-unit main page gives (800 - 120) / 2 =
            // 340. OnSizeAllocated swaps this for 50 in landscape.
            GridRowHeight = (d_ScreenHeight - 120) / 2;

            ai_Loader = new ActivityIndicator { IsRunning = true, IsVisible = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = dm.Options.ActivityIndicatorColor };

            mu_AddToPicker = mu_AutoComplete;

            BackgroundColor = Color.White;

            // Monthly cap taken from the config entry with key id 879. If no such entry exists,
            // FirstOrDefault returns null and reading Value throws, so the page cannot be built.
            i_MonthlyPts = System.Convert.ToInt32(dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 879).FirstOrDefault().Value);

            // Row 0 holds the header, the star row 1 holds the loader and later the pickers, and
            // row 2 holds the fixed 55-unit send button.
            g_main = new Grid();
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(GridRowHeight, GridUnitType.Absolute) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

            Grid g_header = new Grid();
            // A 20/60/20 split, so the points labels in the middle column sit centred over the
            // backing image.
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

            Image img_GiftBack = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"), Aspect = Aspect.AspectFit };
            lbl_points = new Label { Text = "--", TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = 35, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Label miles = new Label { Text = "Miles", TextColor = Color.White, FontSize = 24, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            StackLayout sl_AwardLabels = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { lbl_points, miles }
            };

            // The image is placed at the origin and then spanned over all three columns and rows,
            // so the labels at column 1, row 1 appear over its centre.
            g_header.Children.Add(img_GiftBack, 0, 0);
            g_header.Children.Add(sl_AwardLabels, 1, 1);

            Grid.SetColumnSpan(img_GiftBack, 3);
            Grid.SetRowSpan(img_GiftBack, 3);



            g_info = new Grid();
            g_info.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_info.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Hidden unless PopulateFields finds a user whose SiteId is 0 and who is not managing
            // miles, in which case a site must be chosen before any names load.
            p_site = new PickerExtended { Title = "Pick Site", BackgroundColor = Color.FromHex("EDEDED"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 45, WidthRequest = 200, IsVisible = false, PlaceholderTextColor = Color.DarkGray };
            // Changing site resets the name list, the reason, the points, the send button and both
            // selection flags, then reloads the names for that site through GetSiteMultiUsers.
            p_site.SelectedIndexChanged += (sender, e) =>
            {
                string SelectedSite = "";
                int? i_SiteId = new int?();
                SelectedSite = p_site.Items[p_site.SelectedIndex];

                // The site id is found by matching the picked name in SiteLink. With no match, the
                // default pair gives a null id.
                i_SiteId = SiteLink.Where(w => w.Value == SelectedSite).FirstOrDefault().Key;

                if (SelectedSite != null)
                {
                    p_name.Items.Clear();
                    // Clearing the reason makes its index -1, which P_Reason_SelectedIndexChanged
                    // ignores, so b_ReasonSelected is reset here instead.
                    p_reason.SelectedItem = null;
                    lbl_points.Text = "";
                    btn_send.IsEnabled = false;
                    b_NameSelected = false;
                    b_ReasonSelected = false;

                    GetSiteMultiUsers(i_SiteId);
                }
            };

            p_name = new PickerExtended { Title = "Pick User", BackgroundColor = Color.FromHex("EDEDED"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 45, WidthRequest = 200, PlaceholderTextColor = Color.DarkGray };
            // Records the picked user. Index -1, as after the list is cleared, leaves the earlier
            // ids unchanged.
            p_name.SelectedIndexChanged += (sender, e) =>
            {
                if (p_name.SelectedIndex > -1)
                {
                    b_NameSelected = true;
                    // The reason handler runs the same check, so the button is enabled whichever
                    // of the two pickers is set last.
                    if (b_ReasonSelected && b_NameSelected)
                    {
                        btn_send.IsEnabled = true;
                    }

                    string SelectedUser = "";
                    SelectedUser = p_name.Items[p_name.SelectedIndex];

                    // Both ids come from the first UserLink entry with the picked display text.
                    // With no match, the default pair yields user 0 and a null site.
                    i_SelectedUserID = UserLink.Where(w => w.Value == SelectedUser).FirstOrDefault().Key.Key;
                    i_SelectedSiteID = UserLink.Where(w => w.Value == SelectedUser).FirstOrDefault().Key.Value;
                }
            };

            // Disabled until descriptions and values are loaded at the end of PopulateFields, so a
            // reason is never picked before its points can be looked up.
            p_reason = new PickerExtended { Title = "Pick Reason", BackgroundColor = Color.FromHex("EDEDED"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, IsEnabled = false, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 45, WidthRequest = 200, PlaceholderTextColor = Color.DarkGray };
            p_reason.SelectedIndexChanged += P_Reason_SelectedIndexChanged;

            lbl_review = new Label { TextColor = Color.Black, FontSize = 25, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

            // Shown only for the "User to User Gift" reason, where its text replaces the
            // description both in the confirmation and in the stored Notes.
            e_ReviewReason = new Entry
            {
                TextColor = Color.Black,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                Placeholder = "Give a reason (max 30 char)",
                HeightRequest = 45,
                IsVisible = false,
                MaxLength = 30
            };

            StackLayout sl_dropdowns = new StackLayout
            {
                Spacing = 15,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 5),
                Children = { p_site, p_name, p_reason, lbl_review, e_ReviewReason }

            };

            g_info.Children.Add(sl_dropdowns);




            // A FontButton is held in the Button-typed field, and only Button members are used
            // afterwards.
            btn_send = new FontButton
            {
                FontFamily = options.PointsPageFontFamily,
                TextColor = Color.Black,
                BackgroundColor = Color.Yellow,
                Margin = 0,
                BorderWidth = 0,
                CornerRadius = 0,
                Text = "SEND GIFT",
                IsEnabled = false
            };

            // While the free-text reason is in use, sending depends only on a picked name and
            // non-blank text. This overrides the disabled state set when that reason was picked.
            e_ReviewReason.TextChanged += (sender, e) =>
            {
                btn_send.IsEnabled = b_NameSelected && !string.IsNullOrWhiteSpace(e_ReviewReason.Text);
            };

            btn_send.Clicked += Btn_Send_Clicked;

            // g_info is not added yet. PopulateFields adds it to row 1, the loader's row, after
            // hiding the loader.
            g_main.Children.Add(g_header, 0, 0);
            g_main.Children.Add(btn_send, 0, 2);
            g_main.Children.Add(ai_Loader, 0, 1);

            ScrollView ScrollPoints = new ScrollView { Padding = 0, Margin = 0, Content = g_main };

            Content = ScrollPoints;

            // Both branches fill p_site and SiteLink in the same order and only then call
            // PopulateFields, so the site list is always in place before reasons and names load.
            if (dataManager.l_Sites.Count == 0)
            {
                //If the site list is empty we assume that we didn't get the sites yet
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetSites", new List<Param>
                    {
                        new Param("MultiId", dataManager.MultiUser.MultiId)
                    },
                    (ar) =>
                    {
                        // The fetched sites are stored back on dataManager, so later pages built
                        // with the same DataManager take the cached branch.
                        dataManager.l_Sites = dataManager.DataAccess.GetList<Site_View>(ar, true);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (Site_View sv in dataManager.l_Sites)
                            {
                                p_site.Items.Add(sv.SiteName);
                                SiteLink.Add(new KeyValuePair<int?, string>(sv.SiteId, sv.SiteName));
                            }
                            PopulateFields();
                        });
                    });

            }
            else
            {
                foreach (Site_View sv in dataManager.l_Sites)
                {
                    p_site.Items.Add(sv.SiteName);
                    SiteLink.Add(new KeyValuePair<int?, string>(sv.SiteId, sv.SiteName));
                }
                PopulateFields();
            }
        }

        /// <summary>
        /// Runs three nested calls: linked reasons, then descriptions (key 251), then values (key
        /// 252). Picker filling is posted to the main thread between them, and the pickers are
        /// shown only in the innermost callback, once both lists are present.
        /// </summary>
        void PopulateFields() {
            //So what this block of code does, it first gets all the available rewards and then filters the list
            //with the ones that's specific to the position the user is in
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Object_Generic_Configuration_Table_Id", 43), //Get all the Reward Types
                            new Param("Generic_Configuration_Key_Id", 1096), // Position Key Id
                            new Param("Link_Generic_Configuration_Table_Id", 17)
                        },
                        (ar_Link) =>
                        {

                            l_ReasonsByPosition = dataManager.DataAccess.GetList<GenericLink>(ar_Link);

                            // The list is restricted to this user's position only when the user
                            // has a position and at least one link carries it. Otherwise the
                            // unfiltered list is kept and the user is treated as managing miles.
                            if (dataManager.MultiUser.PositionId.HasValue && l_ReasonsByPosition.Count(c => c.Object_Id == dataManager.MultiUser.PositionId.Value) > 0)
                            {
                                l_ReasonsByPosition = l_ReasonsByPosition.Where(w => w.Object_Id == dataManager.MultiUser.PositionId.Value).ToList();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Only key-250 entries whose Id appears as Link_Id in a
                                    // position link are offered, e.g. entries A, B and C with
                                    // links for A and C give the picker A and C.
                                    foreach (Generic_Configuration gc in dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250))
                                    {
                                        //Populating the Reward Type Picker...
                                        if (l_ReasonsByPosition.Count(c => c.Link_Id == gc.Id) > 0)
                                        {
                                            p_reason.Items.Add(gc.Value);
                                        }
                                    }
                                });
                            }
                            else
                            {
                                //Getting every reward... for managers and such...
                                UserManagedMiles = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    foreach (Generic_Configuration gc in dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250))
                                    {
                                        // With the unfiltered list, only entries linked to no
                                        // position at all are offered, e.g. with A, B and C where
                                        // only A is linked, the picker gets B and C.
                                        if (l_ReasonsByPosition.Count(c => c.Link_Id == gc.Id) == 0)
                                        {
                                            p_reason.Items.Add(gc.Value);
                                        }
                                    }
                                });
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A user with SiteId 0 who is not managing miles must pick a site
                                // first, so the name picker stays disabled until GetSiteMultiUsers
                                // fills it.
                                if (dataManager.MultiUser.SiteId.HasValue && dataManager.MultiUser.SiteId == 0 && !UserManagedMiles)
                                {

                                    p_site.IsVisible = true;
                                    p_name.IsEnabled = false;
                                }
                                else
                                {
                                    // Lists PointsHub.l_SiteUsers without the current user and
                                    // without anyone whose first name is "virtual" in any letter
                                    // case, sorted by first name. Each listed user's SiteId is
                                    // read with .Value, so each must have one.
                                    foreach (MultiUser mu in PointsHub.l_SiteUsers.Where(w => w.MultiUserId != dataManager.MultiUser.MultiUserId && w.Firstname.ToLower() != "virtual").OrderBy(o => o.Firstname))
                                    {
                                        p_name.Items.Add(mu.Firstname + " " + mu.Surname);
                                        UserLink.Add(new KeyValuePair<KeyValuePair<int, int?>, string>(new KeyValuePair<int, int?>(mu.MultiUserId, (int?)mu.SiteId.Value), mu.Firstname + " " + mu.Surname));
                                    }
                                }
                            });

                            //Calls to the DB to get the parameters for the couple rewards we get...
                            List<Generic_Configuration> l_OnTheSpot = dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250).ToList();
                            // The ids of all key-250 entries go as an id list, so one call returns
                            // the descriptions of every reason. The values call is nested in its
                            // callback so the reveal waits for both.
                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration",
                                new List<Param>
                                {
                                    new Param("Id", null),
                                    new Param("Generic_Configuration_Table_Id", 17),
                                    new Param("Generic_Configuration_Key_Id", 251),
                                    new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s=> (object)s.Id).ToArray(), "Input")
                                },
                            (ar) =>
                            {
                                l_OnTheSpotDescriptions = dataManager.DataAccess.GetList<Generic_Configuration>(ar);

                                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>
                                    {
                                        new Param("Id", null),
                                        new Param("Generic_Configuration_Table_Id", 17),
                                        new Param("Generic_Configuration_Key_Id", 252),
                                        new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s => (object)s.Id).ToArray(), "Input")
                                    },
                                (ar2) =>
                                {
                                    //Get the Rewards Value...

                                    l_OnTheSpotValues = dataManager.DataAccess.GetList<Generic_Configuration>(ar2);

                                    // Hides the loader and shows the pickers in its row, the last
                                    // step of loading.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        //Once I have all the descriptions of the On the Spot Method we can show the screen to the user...
                                        ai_Loader.IsVisible = false;
                                        ai_Loader.IsRunning = false;

                                        p_reason.IsEnabled = true;

                                        g_main.Children.Add(g_info, 0, 1);

                                        if (mu_AddToPicker != null)
                                        {
                                            // Selects the preset user by display text. IndexOf
                                            // gives -1 when the name is absent, for example when
                                            // names wait on a site choice, so nothing is selected.
                                            // A found index raises the name handler, which fills
                                            // the selected ids.
                                            p_name.SelectedIndex = p_name.Items.IndexOf(mu_AddToPicker.Firstname + " " + mu_AddToPicker.Surname);
                                        }
                                    });
                                });
                            });
                        });
        }

        /// <summary>
        /// Replaces the name list with the users of the given site, using the same exclusions and
        /// ordering as PopulateFields, and enables the name picker.
        /// </summary>
        void GetSiteMultiUsers(int? siteid)
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Multiusers",
                new List<Param>{
                    new Param("MultiUserId",null),
                    new Param("MultiId",dataManager.MultiUser.MultiId),
                    new Param("SiteId", siteid)
                },
                (ar) =>
                {
                    l_PickSiteUsers = dataManager.DataAccess.GetList<MultiUser>(ar);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        p_name.IsEnabled = true;
                        p_name.Items.Clear();

                        foreach (MultiUser mu in l_PickSiteUsers.Where(w => w.MultiUserId != dataManager.MultiUser.MultiUserId && w.Firstname.ToLower() != "virtual").OrderBy(o => o.Firstname))
                        {
                            p_name.Items.Add(mu.Firstname + " " + mu.Surname);
                            // UserLink is appended to but not cleared here, so users of earlier
                            // sites stay in it and the first entry with a given display text is
                            // the one used.
                            UserLink.Add(new KeyValuePair<KeyValuePair<int, int?>, string>(new KeyValuePair<int, int?>(mu.MultiUserId, (int?)mu.SiteId.Value), mu.Firstname + " " + mu.Surname));
                        }
                    });
                });
        }

        /// <summary>
        /// Builds the confirmation from the picked name, lbl_points and either the free text or the
        /// description, the same choice AssignPoints makes for Notes, and starts the send chain
        /// only on OK.
        /// </summary>
        async void Btn_Send_Clicked(object sender, EventArgs e)
        {
            string s_reason = lbl_review.Text;

            if (e_ReviewReason.IsVisible) { s_reason = e_ReviewReason.Text; }

            if (await DisplayAlert("Confirmation", "You are about to award " + p_name.SelectedItem + " with " + lbl_points.Text + " Miles for " + s_reason, "OK", "CANCEL"))
            {
                // The button is disabled for the whole chain, and most failure paths below turn it
                // back on.
                btn_send.IsEnabled = false;
                e_ReviewReason.IsEnabled = false;
                GetCurrentPeriod();
            }

        }

        /// <summary>
        /// Looks up the type-3 period containing the current local time. Its result goes to
        /// GetPeriodCompleted.
        /// </summary>
        void GetCurrentPeriod()
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Period", new List<Param>
            {
                new Param("Id", null),
                new Param("Parent_Id", dataManager.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", null),
                new Param("Type_Id", 3),
                new Param("Period_For_Date", "DateTime", DateTime.Now, "Input"),
            },
            GetPeriodCompleted);
        }
        /// <summary>
        /// Keeps the periods in the field for AssignPoints. With none found, nothing is sent, the
        /// user is told and the button is enabled again.
        /// </summary>
        void GetPeriodCompleted(IAsyncResult result)
        {
            Period = dataManager.DataAccess.GetList<TimeFrame_Period>(result);

            if (Period.Count > 0)
            {
                // Fetches the league points recorded under the first period with the current user
                // as Create_Id, and the per-user and per-reason limits are checked against them.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point", new List<Param>
                    {
                        new Param("Id", null),
                        new Param("MultiId", dataManager.MultiUser.MultiId),
                        new Param("Parent_Id", Period[0].Id),
                        new Param("Generic_Configuration_Table_Id", 47),
                        new Param("Create_Id", dataManager.MultiUser.MultiUserId)
                    }, GetMonthlyPointAllocationCompleted);
                }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_send.IsEnabled = true;
                    this.DisplayAlert("Oops!", "No assigning can be carried out at this time", "OK");
                });
            }
        }

        /// <summary>
        /// Users managing miles are held to the monthly cap over everything they gave this period.
        /// Others are limited only for reasons whose value had an "x" part, counted per week.
        /// </summary>
        void GetMonthlyPointAllocationCompleted(IAsyncResult r)
        {
            List<GenericLeaguePointTable> MonthlyPoints = dataManager.DataAccess.GetList<GenericLeaguePointTable>(r);
            if (UserManagedMiles)
            {

                if (MonthlyPoints.Count > 0)
                {
                    // Sum of this period's gifts, e.g. 300 already given plus 50 now against a cap
                    // of 320 gives 350 > 320, which is refused.
                    int i_AllocatedPoints = 0;
                    foreach (GenericLeaguePointTable l in MonthlyPoints)
                    {
                        i_AllocatedPoints += l.Value;
                    }

                    int pointstoAssign = 0;
                    int.TryParse(lbl_points.Text, out pointstoAssign);

                    if ((i_AllocatedPoints + pointstoAssign) > i_MonthlyPts)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_send.IsEnabled = true;
                            DisplayAlert("Warning", "Unfortunately, you have exceeded your allocation for this month", "OK");
                        });
                        return;
                    }
                }
                else
                {
                    // With nothing given yet, only the single gift is compared with the cap. A
                    // non-numeric points text parses to 0 and passes.
                    int pointstoAssign = 0;
                    int.TryParse(lbl_points.Text, out pointstoAssign);

                    if (i_MonthlyPts < pointstoAssign)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_send.IsEnabled = true;
                            DisplayAlert("Warning", "Unfortunately, the point alloction has been set too high for this gift", "OK");
                        });
                        return;
                    }
                }
            }
            else
            {
                // Runs only when the reason value had a count before "x" and earlier points exist.
                // Otherwise the gift goes straight to AssignPoints.
                if (PointsPerWeek > 0 && MonthlyPoints.Count > 0)
                {

                    //count of points assigned for this week
                    int points = 0;
                    // Steps back day by day to this week's Monday, e.g. Thursday gives -3 and
                    // Monday gives 0.
                    int i_GoBackDays = 0;

                    DayOfWeek day = DateTime.Now.DayOfWeek;

                    //User allocated points per week
                    while (day != DayOfWeek.Monday)
                    {
                        i_GoBackDays--;
                        day = DateTime.Now.AddDays(i_GoBackDays).DayOfWeek;

                    }

                    //Get the number of points that have been awarded in that timeframe
                    foreach (GenericLeaguePointTable p in MonthlyPoints.Where(w => w.Create_Date.Date >= DateTime.Now.Date.AddDays(i_GoBackDays)))
                    {
                        //Check if points have been assigned for that specific reward
                        if (lbl_review.Text == p.Notes || lbl_review.Text == p.Parent_Information)
                        { //Increase the counter with the points accumulated for this reward
                            points += p.Value;
                        }
                    }

                    int i_PointstoAssign = 0;
                    int.TryParse(lbl_points.Text, out i_PointstoAssign);

                    // The weekly limit is the count times the gift value, e.g. "3x50" allows 150,
                    // so with 100 already given a new 50 makes 150 and passes, while with 150
                    // given it makes 200 and is refused.
                    if ((points + i_PointstoAssign) > PointsPerWeek * i_PointstoAssign)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_send.IsEnabled = true;
                            DisplayAlert("Warning", "Unfortunately, you have exceeded your allocation for " + lbl_review.Text, "OK");
                        });
                        return;
                    }
                }
            }
            //If all prior verification passed then we try to call the SQL procedure...
            AssignPoints();
        }

        /// <summary>
        /// Creates one point record for the period and then two earner links to it, first the
        /// receiving user (table 2) and then their site (table 50). Each step starts inside the
        /// previous callback, and the page is popped after the success alert. If the create call
        /// does not return exactly one id, no links are made and no message is shown.
        /// </summary>
        void AssignPoints()
        {
            try
            {
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point", new List<Param>
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Value", lbl_points.Text),
                    new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                    new Param("Parent_Id", Period[0].Id),
                    new Param("Generic_Configuration_Table_Id", 47),
                    new Param("Id", 0),
                    new Param("Notes", ((e_ReviewReason.IsVisible)? e_ReviewReason.Text : lbl_review.Text))
                },
                (ar) =>
                {
                    List<IdObj> l_PointId = dataManager.DataAccess.GetList<IdObj>(ar);

                    if (l_PointId.Count == 1)
                    {
                        //Get the Point id we use to record the relationship between the User and the Point
                        int i_PointId = l_PointId[0].Id;

                        try
                        {
                            //Create the relationship between the User and the Point
                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner",
                                new List<Param>
                                {
                                    new Param("Point_Id", i_PointId),
                                    new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                    new Param("Parent_Id", i_SelectedUserID),
                                    new Param("Generic_Configuration_Table_Id", 2),
                                    new Param("Id", 0)
                                },
                                (aRes) =>
                                {
                                    // The returned id is not used. The site link is only started
                                    // once this call has completed.
                                    dataManager.DataAccess.GetList<IdObj>(aRes);

                                    try
                                    {
                                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner",
                                            new List<Param>
                                            {
                                                new Param("Point_Id", i_PointId),
                                                new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                                new Param("Parent_Id", (i_SelectedSiteID.HasValue? i_SelectedSiteID : 0)),
                                                new Param("Generic_Configuration_Table_Id", 50),
                                                new Param("Id", 0)
                                            },
                                            (arRes1) =>
                                            {
                                                dataManager.DataAccess.GetList<IdObj>(arRes1);

                                                //Created the reward for the selected user now...

                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await DisplayAlert("Success", "Your gift has been received", "OK");
                                                    // Returns to the previous page only after the
                                                    // success alert is dismissed.
                                                    await Navigation.PopAsync();
                                                });
                                            });

                                    }
                                    catch
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            btn_send.IsEnabled = true;
                                            this.DisplayAlert("Oops!", "No gifts today", "OK");
                                        });
                                    }

                                });

                        }
                        catch
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                btn_send.IsEnabled = true;
                                this.DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                            });
                        }
                    }
                });
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                });
            }

        }

        /// <summary>
        /// Maps the picked reason text to its key-250 entry, then to its description and value. It
        /// sets the points, PointsPerWeek, which reason field is shown and the send button state.
        /// </summary>
        private void P_Reason_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (p_reason.SelectedIndex > -1)
            {

                b_ReasonSelected = true;

                if (b_ReasonSelected && b_NameSelected)
                {
                    btn_send.IsEnabled = true;
                }

                string s_reason = p_reason.Items[p_reason.SelectedIndex];

                //Get the right description index - well basically link the reward with its description
                Generic_Configuration gc_Parent = dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 250 && f.Value == s_reason);

                if (gc_Parent == null) { return; }

                //Description of the reward
                Generic_Configuration gc_Description = l_OnTheSpotDescriptions.FirstOrDefault(f => f.Parent_Id == gc_Parent.Id);

                // A missing description leaves the previous reason's description in lbl_review.
                if (gc_Description != null) { lbl_review.Text = gc_Description.Value; }

                //Parameter of the given reward (Should contain a Value x Points)
                gc_Value = l_OnTheSpotValues.FirstOrDefault(f => f.Parent_Id == gc_Parent.Id);

                if (gc_Value != null)
                {

                    // The "x" is found in a lowercased copy, but since lowercasing keeps these
                    // positions, the substrings of the original text split at the same point.
                    if (gc_Value.Value.ToLower().Contains("x"))
                    {
                        // "3x50" gives PointsPerWeek 3 and points "50". A non-numeric left part
                        // makes TryParse store 0, which turns the weekly check off.
                        int.TryParse(gc_Value.Value.Substring(0, gc_Value.Value.ToLower().IndexOf("x")), out PointsPerWeek);
                        lbl_points.Text = gc_Value.Value.Substring(gc_Value.Value.ToLower().IndexOf("x") + 1);
                    }
                    else
                    {
                        // A plain value such as "25" awards 25 with no weekly limit.
                        PointsPerWeek = 0;
                        lbl_points.Text = gc_Value.Value;
                    }

                    lbl_review.IsVisible = (s_reason == "User to User Gift")? false : true;
                    e_ReviewReason.IsVisible = (s_reason == "User to User Gift") ? true : false;
                    // For "User to User Gift" the send button waits for text in e_ReviewReason
                    // through its TextChanged handler. For any other reason it follows
                    // b_NameSelected.
                    btn_send.IsEnabled = (s_reason == "User to User Gift") ? false : b_NameSelected;
                    
                }
            }
        }

        /// <summary>
        /// Runs on every size change, including rotation, and resizes only the header row. Portrait
        /// reuses the height computed once in the constructor, and landscape uses a fixed 50.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //HERE IS LANDSCAPE OR PORTRAIT DETECTION
            d_DeviceWidth = width;
            d_DeviceHeight = height;

            if (width < height) // Portrait
            {
                b_Landscape = false;
                g_main.RowDefinitions[0].Height = new GridLength(GridRowHeight, GridUnitType.Absolute);
            }
            else //Landscape
            {
                b_Landscape = true;
                g_main.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Absolute);
            }
        }

    }



}

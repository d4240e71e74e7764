/*
 * Runs a four-step recipient picker that narrows a user list by division, then site, then
 * position, and then lets the user pick people or all of them. The constructor builds the layout,
 * seeds state from the caller's recipients and filters, and starts an asynchronous restriction
 * lookup. Its callback starts a chain, GetDivisions to GetSites to GetPositions to GetUsers, that
 * fetches each base list once, caches it in a field and ends in DrawList. DrawList renders the
 * current step's rows, filtered by earlier choices, and Lv_List_ItemTapped toggles choices and
 * redraws. Next and Back move between steps through SwitchTab, and the last Next hands the picks
 * to the parent page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class CustomSelectionPicker : MenuContainerPage
    {
        #region Members
        /// <summary>
        /// Source of display options, translations, the session, data access and the current user's
        /// ids; almost every method below reads it.
        /// </summary>
        DataManager DataManager;
        ContentPage p_ParentPage;
        /// <summary>
        /// The steps of the picker. Btn_Next_Clicked runs them in the order Divisions, Sites,
        /// Positions, Users, which is not the order they are declared in here.
        /// </summary>
        enum Mode
        {
            Users, Positions, Sites, Divisions
        }
        /// <summary>
        /// Starts on Divisions, which matches lbl_DivisionsBtn being created in the Primary colour;
        /// SwitchTab relies on the two agreeing.
        /// </summary>
        Mode m_SelectedMode = Mode.Divisions;
        /// <summary>
        /// Individual picks made on the Users step, each stored as a Recipient with Type "User";
        /// the constructor swaps in the caller's own list.
        /// </summary>
        List<Recipient> l_SelectedRecipients = new List<Recipient>();
        /// <summary>
        /// The filter lists hold Recipient entries picked on the Divisions, Sites and Positions
        /// steps. DrawList uses them to narrow later steps, and ConfirmSelection passes them back
        /// to the parent.
        /// </summary>
        List<Recipient> l_FilteredDivisions = new List<Recipient>();
        List<Recipient> l_FilteredSites = new List<Recipient>();
        List<Recipient> l_FilteredPositions = new List<Recipient>();
        /// <summary>
        /// The users shown by the most recent DrawList in Users mode; the Users "Select All" tap
        /// adds exactly these, so it only covers users that pass the current filters.
        /// </summary>
        List<MultiUser> l_UsersToDraw = new List<MultiUser>();
        Label lbl_UsersBtn;
        Label lbl_PositionsBtn;
        Label lbl_SitesBtn;
        Label lbl_DivisionsBtn;
        Grid g_NavigationBtns;
        ScrollView sv_SelectedRecipientsScroller;
        StackLayout sl_SelectedRecipients;
        Button btn_Next;
        Button btn_Back;
        ListView lv_List;
        Label lbl_NoData;
        Label lbl_Recipeints;
        ActivityIndicator ai_Loading;
        // Base Lists
        List<MultiUser> l_Users;
        /// <summary>
        /// The base lists are cached after their first fetch. A null or empty list makes the
        /// matching Get method call the server again.
        /// </summary>
        List<Position> l_Positions;
        bool UserOnly;
        List<Division> l_Divisions;
        List<Site_View> l_Sites;
        List<ListViewItemUser> positionUsers;
        List<MultiUser> usersViaPosition;
        /// <summary>
        /// Second-level restriction link found by GetRestrictionLinkCompleted; when null, every Get
        /// method uses the procedure that returns the whole list for the current MultiId.
        /// </summary>
        GenericLink PostRestriction;
        /// <summary>
        /// The "Select All" state for each step. When a flag is set, that step counts as passing
        /// every item in DrawList, whatever its filter list holds.
        /// </summary>
        bool SelectAllDivisions = false;
        bool SelectAllSites = false;
        bool SelectAllPositions = false;
        bool SelectAllUsers = false;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page for a caller that later receives the result. Back and Confirm cast
        /// p_ParentPage to NewsCreateItem, and both lists passed in must be non-null because the
        /// constructor reads their Count and filters them.
        /// </summary>
        public CustomSelectionPicker(DataManager dataManager, ContentPage ParentPage, List<Recipient> l_ExistingRecipients, List<Recipient> l_ExistingFilters, bool usersOnly = false) : base(false)
        {
            // Set properties
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            Title = HelperMethods.GetTranslationText("Select Recipients", DataManager);
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }
            BackgroundColor = DataManager.Options.PageBackground;

            // Hide Back Buttons
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);

            // Hide nav bar if needed
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Starts the load chain. The restriction lookup ends by queuing GetDivisions on the
            // main thread, and that call cascades through every Get method to the first DrawList.
            GetPostRestriction();

            // Build UI
            Grid g_ThreeScreensWrapper = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Top Buttons
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            // Tabs
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Screens
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Rows 2 and 3 both take star height. lv_List and the spinner span both rows, while
            // lbl_NoData sits only in row 2.
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Bottom Buttons
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Rows 5 and 6 receive the recipient-count strip and the Back/Next grid; nothing is
            // placed in row 4.
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_ThreeScreensWrapper.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Mode buttons
            StackLayout sl_ModeButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(15, 0, 0, 0),
                Spacing = 10,
                HeightRequest = 45,
                BackgroundColor = Color.Transparent
            };

            // Users Button
            lbl_UsersBtn = new Label
            {
                Text = HelperMethods.GetTranslationText("PEOPLE", DataManager),
                ClassId = "Users",
                TextColor = DataManager.Options.Secondary,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            lbl_PositionsBtn = new Label
            {
                ClassId = "Positions",
                Text = HelperMethods.GetTranslationText("POSITIONS", DataManager),
                TextColor = DataManager.Options.Secondary,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            lbl_SitesBtn = new Label
            {
                ClassId = "Sites",
                Text = HelperMethods.GetTranslationText("SITES", DataManager),
                TextColor = DataManager.Options.Secondary,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Only this label starts in Primary. SwitchTab reads TextColor to tell which step is
            // current, so these starting colours must match m_SelectedMode.
            lbl_DivisionsBtn = new Label
            {
                Text = HelperMethods.GetTranslationText("DIVISIONS", DataManager),
                TextColor = DataManager.Options.Primary,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Labels are added in the same order as the steps the Next button walks through.
            sl_ModeButtons.Children.Add(lbl_DivisionsBtn);
            sl_ModeButtons.Children.Add(lbl_SitesBtn);
            sl_ModeButtons.Children.Add(lbl_PositionsBtn);
            sl_ModeButtons.Children.Add(lbl_UsersBtn);

            ScrollView sv_TabsWrapper = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = sl_ModeButtons
            };
            

            // Adding with no position puts the tab strip in column 0, row 0.
            g_ThreeScreensWrapper.Children.Add(sv_TabsWrapper);

            // ListView
            lv_List = new ListView
            {
                RowHeight = 50,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(ListViewRowRecipients))
            };
            // Every tap on any step is routed through this one handler, which tells the steps
            // apart by the item's type.
            lv_List.ItemTapped += Lv_List_ItemTapped;
            // The arguments are left, right, top and bottom, so the list covers column 0 and rows
            // 2 up to, but not including, 4.
            g_ThreeScreensWrapper.Children.Add(lv_List, 0, 1, 2, 4);

            // Loading Overlay
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Placed in the same cells as the list so it draws over it while a fetch is running.
            g_ThreeScreensWrapper.Children.Add(ai_Loading, 0, 1, 2, 4);

            lbl_NoData = new Label
            {
                Text = HelperMethods.GetTranslationText("No Results", DataManager),
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            // Column 0, row 2, aligned to the bottom of that row.
            g_ThreeScreensWrapper.Children.Add(lbl_NoData, 0, 2);

            sl_SelectedRecipients = new StackLayout
            {
                HeightRequest = 25,
                Padding = 2,
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };
            sv_SelectedRecipientsScroller = new ScrollView
            {
                IsVisible = true,
                HeightRequest = 30,
                Content = sl_SelectedRecipients,
                Padding = 0,
                Orientation = ScrollOrientation.Horizontal
            };

            // Holds the "N Recipients Selected" text. It is kept blank when nothing is selected,
            // and Back clears it whenever it empties the selection.
            lbl_Recipeints = new Label
            {
                Text = "",
                TextColor = dataManager.Options.DarkText,
                FontSize = dataManager.Options.LargeTextSize,
                FontFamily = DataManager.Options.TextFamily,
                Margin = new Thickness(5, 0, 0, 0)
            };

            sl_SelectedRecipients.Children.Add(lbl_Recipeints);

            g_ThreeScreensWrapper.Children.Add(sv_SelectedRecipientsScroller, 0, 5);


            // The caller's list instance is kept rather than copied, so Add, Remove and Clear here
            // also change the list the caller passed in.
            l_SelectedRecipients = l_ExistingRecipients;
            // Filters are split by their Type string. Entries with any other Type are not kept in
            // any of the three lists.
            l_FilteredDivisions = l_ExistingFilters.Where(t => t.Type == "Division").ToList();
            l_FilteredSites = l_ExistingFilters.Where(t => t.Type == "Site").ToList();
            l_FilteredPositions = l_ExistingFilters.Where(t => t.Type == "Position").ToList();


            g_NavigationBtns = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            g_NavigationBtns.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Two equal star columns give Back and Next half the width each.
            g_NavigationBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            g_NavigationBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            // Button
            btn_Next = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = HelperMethods.GetTranslationText("Next", DataManager),
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 20,
                CornerRadius = DataManager.Options.MainButtonBorders,
                Margin = new Thickness(5, 5, 2.5, 5)
            };

            btn_Back = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = HelperMethods.GetTranslationText("Back", DataManager),
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 20,
                CornerRadius = DataManager.Options.MainButtonBorders,
                Margin = new Thickness(5, 5, 2.5, 5)
            };

            btn_Next.Clicked += Btn_Next_Clicked;
            btn_Back.Clicked += Btn_Back_Clicked;

            // Next goes in column 1 and Back in column 0, so Back sits on the left.
            g_NavigationBtns.Children.Add(btn_Next, 1, 0);
            g_NavigationBtns.Children.Add(btn_Back, 0, 0);

            // A second, auto-height row; no child is placed in it.
            g_NavigationBtns.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_ThreeScreensWrapper.Children.Add(g_NavigationBtns, 0, 6);

            Content = g_ThreeScreensWrapper;

            // Enable/disable 'All' checkboxes
            SelectAllDivisions = l_SelectedRecipients.Count > 0 && l_FilteredDivisions.Count == 0;
            // A step starts as "Select All" when recipients already exist but no filter of that
            // type was saved. Example: 4 existing recipients, 1 division filter and 0 site or
            // position filters give SelectAllDivisions false and SelectAllSites and
            // SelectAllPositions true.
            SelectAllSites = l_SelectedRecipients.Count > 0 && l_FilteredSites.Count == 0;
            SelectAllPositions = l_SelectedRecipients.Count > 0 && l_FilteredPositions.Count == 0;
            // On the first step, Next needs either a picked division or Division "Select All".
            btn_Next.IsEnabled = l_FilteredDivisions.Count > 0 || SelectAllDivisions;

            // Show how many Recipients are already selected
            lbl_Recipeints.Text = l_SelectedRecipients.Count > 0 ? l_SelectedRecipients.Count + " " + HelperMethods.GetTranslationText("Recipients Selected", DataManager) : "";

        }
        #endregion

        #region Methods
        /// <summary>
        /// First of two Get_Generic_Link lookups. It uses the current MultiId as the object and
        /// leaves the link fields empty, and its result is handled by GetRestrictionLinkCompleted.
        /// </summary>
        void GetPostRestriction()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
            {
                new Param("Id", "Int", null, "Input"),
                new Param("Object_Id", "Int", DataManager.MultiUser.MultiId, "Input"),
                new Param("Object_Generic_Configuration_Table_Id", "Int", 1, "Input"),
                new Param("Generic_Configuration_Key_Id", "Int", 658, "Input"),
                new Param("Link_Id", "Int", null, "Input"),
                new Param("Link_Generic_Configuration_Table_Id", "Int", null, "Input"),
                new Param("Approval_Generic_Configuration_Key_Id", "Int", null, "Input")
            }, GetRestrictionLinkCompleted);
        }

        /// <summary>
        /// Picks one link that matches the current user, uses it for a second lookup, and stores
        /// the outcome in PostRestriction. Every branch ends by queuing GetDivisions on the main
        /// thread.
        /// </summary>
        void GetRestrictionLinkCompleted(IAsyncResult ar)
        {

            GenericLink RestrictionLink = null;

            List<GenericLink> l_Links = DataManager.DataAccess.GetList<GenericLink>(ar, true);
            if (l_Links.Count > 0)
            {
                // We now need to filter the found links down to one that we will be using
                foreach (GenericLink link in l_Links)
                {
                    // The first matching link wins. Each iteration writes RestrictionLink, null
                    // when the id does not match, so a later link can still match. A link whose
                    // table id has no case leaves it unchanged.
                    if (RestrictionLink != null) break;
                    switch (link.Link_Generic_Configuration_Table_Id)
                    {
                        case 1: // MultiID
                            RestrictionLink = link.Link_Id == DataManager.MultiUser.MultiId ? link : null;
                            break;

                        case 2: // MultiUserID
                            RestrictionLink = link.Link_Id == DataManager.MultiUser.MultiUserId ? link : null;
                            break;

                        case 50: // SiteID
                            RestrictionLink = link.Link_Id == DataManager.MultiUser.SiteId ? link : null;
                            break;

                        case 43: // PositionID
                            RestrictionLink = link.Link_Id == DataManager.MultiUser.PositionId ? link : null;
                            break;

                        case 86: // DivisionID
                            RestrictionLink = link.Link_Id == DataManager.MultiUser.DivisionId ? link : null;
                            break;
                    }
                }

                // Only look for another generic link if we have one to start with
                if (RestrictionLink != null)
                {
                    // Base yet another call off of the output of this one
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
                    {
                        new Param("Id", "Int", null, "Input"),
                        new Param("Object_Id", "Int", RestrictionLink.Id, "Input"),
                        new Param("Object_Generic_Configuration_Table_Id", "Int", 85, "Input"),
                        new Param("Generic_Configuration_Key_Id", "Int", 658, "Input"),
                        new Param("Link_Id", "Int", null, "Input"),
                        new Param("Link_Generic_Configuration_Table_Id", "Int", 72, "Input"),
                        new Param("Approval_Generic_Configuration_Key_Id", "Int", null, "Input")
                    }, delegate (IAsyncResult result)
                    {
                        List<GenericLink> l_PostLinks = DataManager.DataAccess.GetList<GenericLink>(result, true);
                        // Only the first returned link is kept; an empty result leaves
                        // PostRestriction null.
                        PostRestriction = l_PostLinks.Count > 0 ? l_PostLinks[0] : null;
                        // PostRestriction is set before GetDivisions is queued, so each Get method
                        // in the chain sees the final value.
                        Device.BeginInvokeOnMainThread(GetDivisions);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(GetDivisions);
                }
            }
            else
            {
                // No links at all means no restriction, and the chain starts with PostRestriction
                // still null.
                Device.BeginInvokeOnMainThread(GetDivisions);
            }
        }

        /// <summary>
        /// Moves to a step by recolouring the tab labels, recording the activity and starting that
        /// step's part of the load chain, which ends in DrawList.
        /// </summary>
        void SwitchTab(Mode TabToSwitchTo)
        {
            // Requests are dropped while the spinner runs, so a step cannot change while a fetch
            // is still in flight.
            if (!ai_Loading.IsRunning)
            {
                switch (TabToSwitchTo)
                {
                    case Mode.Users:
                        // When this label is already Primary this step is current, and nothing is
                        // reloaded or redrawn.
                        if (lbl_UsersBtn.TextColor != DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Users;
                            DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Users Tab");
                            lbl_UsersBtn.TextColor = DataManager.Options.Primary;
                            lbl_PositionsBtn.TextColor = DataManager.Options.Secondary;
                            lbl_SitesBtn.TextColor = DataManager.Options.Secondary;
                            lbl_DivisionsBtn.TextColor = DataManager.Options.Secondary;
                            // Last in the chain: GetUsers either fetches or goes straight to
                            // DrawList.
                            GetUsers();
                        }
                        break;

                    case Mode.Positions:
                        if (lbl_PositionsBtn.TextColor != DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Positions;
                            DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Positions Tab");
                            lbl_UsersBtn.TextColor = DataManager.Options.Secondary;
                            lbl_PositionsBtn.TextColor = DataManager.Options.Primary;
                            lbl_SitesBtn.TextColor = DataManager.Options.Secondary;
                            lbl_DivisionsBtn.TextColor = DataManager.Options.Secondary;
                            // GetPositions continues to GetUsers, so users are fetched if not yet
                            // cached before the Positions rows are drawn.
                            GetPositions();
                        }
                        break;

                    case Mode.Sites:
                        if (lbl_SitesBtn.TextColor != DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Sites;
                            DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Sites Tab");
                            lbl_UsersBtn.TextColor = DataManager.Options.Secondary;
                            lbl_PositionsBtn.TextColor = DataManager.Options.Secondary;
                            lbl_SitesBtn.TextColor = DataManager.Options.Primary;
                            lbl_DivisionsBtn.TextColor = DataManager.Options.Secondary;
                            // GetSites continues through GetPositions and GetUsers, so every list
                            // a Sites draw might read is loaded first.
                            GetSites();
                        }
                        break;

                    case Mode.Divisions:
                        if (lbl_DivisionsBtn.TextColor != DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Divisions;
                            DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Divisions Tab");
                            lbl_UsersBtn.TextColor = DataManager.Options.Secondary;
                            lbl_PositionsBtn.TextColor = DataManager.Options.Secondary;
                            lbl_SitesBtn.TextColor = DataManager.Options.Secondary;
                            lbl_DivisionsBtn.TextColor = DataManager.Options.Primary;
                            // Runs the full chain; with all lists cached it only redraws.
                            GetDivisions();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// First link of the load chain. It blanks the list and shows the spinner, loads divisions
        /// if they are not cached, then hands on to GetSites.
        /// </summary>
        void GetDivisions()
        {
            lv_List.ItemsSource = null;
            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            lbl_NoData.IsVisible = false;
            if (l_Divisions == null || l_Divisions.Count == 0)
            {
                if (PostRestriction == null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDivisions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, GetDivisionComplete);
                }
                else
                {
                    // The restriction's Link_Id picks the procedure: this value selects the
                    // descendants variant, which also takes MultiUserId; any other value gets the
                    // same full list as an unrestricted user.
                    if (PostRestriction.Link_Id == 13884)
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsDivisions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetDivisionComplete);
                    }
                    else
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDivisions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, GetDivisionComplete);
                    }
                }
            }
            else
            {
                // Divisions are cached, so the chain goes straight on.
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                GetSites();
            }

            // Completion for either division procedure. If GetList throws, the error goes to
            // GenericFaultHandling and the chain does not go on to GetSites.
            void GetDivisionComplete(IAsyncResult result)
            {
                try
                {
                    l_Divisions = DataManager.DataAccess.GetList<Division>(result, true);

                    // UI changes are posted to the main thread because this callback comes from
                    // the data call, not from the UI.
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        // Turn off Loading spinner
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;                    
                        GetSites();
                    });
                }
                catch (Exception ex)
                {
                    // Generic Error Handling for all GetXXXX procedures
                    DataManager.GenericFaultHandling(ex);
                }
            }
        }

        /// <summary>
        /// Second link of the chain. Unlike the other Get methods, it only blanks the list and
        /// shows the spinner when it has to fetch.
        /// </summary>
        void GetSites()
        {
            if (l_Sites == null || l_Sites.Count == 0)
            {
                lv_List.ItemsSource = null;
                ai_Loading.IsRunning = true;
                ai_Loading.IsVisible = true;
                lbl_NoData.IsVisible = false;
                // Sites always come from the full list for the MultiId; PostRestriction is not
                // consulted here.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, delegate (IAsyncResult result)
                {
                    try
                    {
                        l_Sites = DataManager.DataAccess.GetList<Site_View>(result, true);

                        Device.BeginInvokeOnMainThread(delegate
                        {
                            // Turn off Loading spinner
                            ai_Loading.IsRunning = false;
                            ai_Loading.IsVisible = false;                    
                            GetPositions();
                        });

                    }
                    catch (Exception ex)
                    {
                        // Generic Error Handling for all GetXXXX procedures
                        DataManager.GenericFaultHandling(ex);
                    }
                });
            }
            else
            {
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                GetPositions();
            }
        }

        /// <summary>
        /// Third link of the chain. It loads positions with the same restriction choice as
        /// GetDivisions and then calls GetUsers.
        /// </summary>
        void GetPositions()
        {
            lv_List.ItemsSource = null;
            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            lbl_NoData.IsVisible = false;
            if (l_Positions == null || l_Positions.Count == 0)
            {
                if (PostRestriction == null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("Active", true) }, GetPositionsComplete);
                }
                else
                {
                    // Same Link_Id test as in GetDivisions: the descendants procedure or the full
                    // list of active positions.
                    if (PostRestriction.Link_Id == 13884)
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsPositions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetPositionsComplete);
                    }
                    else
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("Active", true) }, GetPositionsComplete);
                    }
                }
            }
            else
            {
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                GetUsers();
            }

            // Completion for either position procedure; on an exception the chain stops after
            // GenericFaultHandling.
            void GetPositionsComplete(IAsyncResult result)
            {
                try
                {
                    l_Positions = DataManager.DataAccess.GetList<Position>(result, true);

                    // Exclude the internal position just in case
                    l_Positions = l_Positions.Where(t => t.PositionId != 346).ToList();

                    Device.BeginInvokeOnMainThread(delegate
                    {
                        // Turn off Loading spinner
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;                    
                        GetUsers();
                    });

                }
                catch (Exception ex)
                {
                    // Generic Error Handling for all GetXXXX procedures
                    DataManager.GenericFaultHandling(ex);
                }
            }
        }

        /// <summary>
        /// Last link of the chain. It loads users once and always finishes in DrawList, which draws
        /// whatever step m_SelectedMode names.
        /// </summary>
        void GetUsers()
        {
            // Generating User List, Also resets every time we re-draw the list.  Checker makes sure we don't re-check the SP
            lv_List.ItemsSource = null;
            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            lbl_NoData.IsVisible = false;
            if (l_Users == null || l_Users.Count == 0)
            {
                if (PostRestriction == null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("Active", 1) }, GetUsersComplete);
                }
                else
                {
                    // The restricted hierarchy path has its own completion, which removes
                    // duplicate users instead of virtual users.
                    if (PostRestriction.Link_Id == 13884)
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, delegate (IAsyncResult result)
                        {
                            try
                            {
                                l_Users = DataManager.DataAccess.GetList<MultiUser>(result, true);
                                // Keeps the first row for each MultiUserId. Example: rows for
                                // users 7, 7 and 9 become 7 and 9.
                                l_Users = l_Users.GroupBy(w => w.MultiUserId).Select(t => t.First()).ToList();

                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    // Turn off Loading spinner
                                    ai_Loading.IsRunning = false;
                                    ai_Loading.IsVisible = false;
                                    DrawList();
                                });

                            }
                            catch (Exception ex)
                            {
                                // Generic Error Handling for all GetXXXX procedures
                                DataManager.GenericFaultHandling(ex);
                            }
                        });
                    }
                    else
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("Active", 1) }, GetUsersComplete);
                    }
                }
            }
            else
            {
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                DrawList();
            }


            // Completion for the plain GetMultiUsers call, used with no restriction or with a
            // non-matching Link_Id.
            void GetUsersComplete(IAsyncResult result)
            {
                try
                {
                    l_Users = DataManager.DataAccess.GetList<MultiUser>(result, true);

                    // Exclude Virtual Users
                    l_Users = l_Users.Where(t => t.VirtualUser != 1).ToList();

                    Device.BeginInvokeOnMainThread(delegate
                    {
                        // Turn off Loading spinner
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                        DrawList();
                    });

                }
                catch (Exception ex)
                {
                    // Generic Error Handling for all GetXXXX procedures
                    DataManager.GenericFaultHandling(ex);
                }
            }

        }

        /// <summary> Handle selecting an item from the Divisions/Site/Position/Users list. </summary>
        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Each row type derives from exactly one model type, so only one branch matches a
            // tapped row. Every branch updates state, resets Next and redraws.
            if (e.Item is MultiUser)
            {
                MultiUser mus = e.Item as MultiUser;
                // The "Select All" row built by DrawList carries MultiUserId -1.
                if (mus.MultiUserId == -1)
                {
                    // Toggle this setting
                    SelectAllUsers = !SelectAllUsers;

                    // Clear all manually selected Users if necassary 
                    if (!SelectAllUsers)
                    {
                        // Turning Select All off empties the whole selection, including any
                        // non-User entries the caller passed in.
                        l_SelectedRecipients.Clear();
                    }
                    else
                    {
                        // Anything not already added, needs to be added
                        foreach (MultiUser mu in l_UsersToDraw)
                        {
                            // Only users from the last drawn list who are not already picked are
                            // added, so no user is added twice.
                            if (l_SelectedRecipients.Count(c => c.Type == "User" && c.Id == mu.MultiUserId) == 0)
                            {
                                AddRecipient(new Recipient { Id = mu.MultiUserId, Type = "User", Description = mu.Firstname + " " + mu.Surname });
                                DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Add User - " + mu.MultiUserId.ToString());
                            }
                        }
                    }

                }
                else
                {
                    // Chosen Person
                    if (l_SelectedRecipients.Count(c => c.Type == "User" && c.Id == mus.MultiUserId) == 0)
                    {
                        // Picking or unpicking one person cancels "Select All", but the people it
                        // added stay picked.
                        SelectAllUsers = false;
                        // Add them as an Recipient
                        AddRecipient(new Recipient { Id = mus.MultiUserId, Type = "User", Description = mus.Firstname + " " + mus.Surname });
                        DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Add User - " + mus.MultiUserId.ToString());
                    }
                    else
                    {
                        SelectAllUsers = false;
                        // Remove them as an Recipient
                        RemoveRecipient(new Recipient { Id = mus.MultiUserId, Type = "User" });
                        DataManager.RecordActivity((int)MultiAngleProcedures.ActionTypes.Browsing, "Recipient Picker - Remove User - " + mus.MultiUserId.ToString());
                    }
                }
                // Refreshes the count text shown under the list.
                lbl_Recipeints.Text = l_SelectedRecipients.Count > 0 ? l_SelectedRecipients.Count + " " + HelperMethods.GetTranslationText("Recipients Selected", DataManager) : "";

                sv_SelectedRecipientsScroller.IsVisible = l_SelectedRecipients.Count > 0;
                // Sets the final Next state after AddRecipient or RemoveRecipient, overriding
                // whatever those set.
                btn_Next.IsEnabled = l_SelectedRecipients.Count > 0 || SelectAllUsers;


                // A redraw is needed to recolour rows, because highlight colour is set per row
                // when DrawList builds it.
                DrawList();
            }
            else if (e.Item is Position)
            {
                Position pos = e.Item as Position;
                // The Positions "Select All" row carries PositionId -1.
                if (pos.PositionId == -1)
                {
                    // Toggle this setting
                    SelectAllPositions = !SelectAllPositions;

                    // Clear all manually selected Positions if necassary 
                    if (!SelectAllPositions)
                    {
                        // Turning Select All on keeps earlier picks. DrawList ignores them while
                        // the flag is set, but ConfirmSelection still passes them on.
                        l_FilteredPositions.Clear();
                    }
                }
                else
                {
                    SelectAllPositions = false;
                    Recipient RecipientInfo = new Recipient { Id = pos.PositionId, Type = "Position", Description = "Position: " + pos.Description };
                    // Toggle by Id and Type: a second tap on the same position removes the entry
                    // the first tap added.
                    Recipient IsSelected = l_FilteredPositions.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
                    if (IsSelected != null)
                    {
                        // remove the Recipient
                        l_FilteredPositions.Remove(IsSelected);
                    }
                    else
                    {
                        // add the Recipient
                        l_FilteredPositions.Add(RecipientInfo);
                    }
                }
                // Next stays enabled only while this step has a pick or Select All.
                btn_Next.IsEnabled = l_FilteredPositions.Count > 0 || SelectAllPositions;


                DrawList();
            }
            else if (e.Item is Site_View)
            {
                // Rows here are ListViewItemSite, which derives from Site_View.
                Site_View site = e.Item as Site_View;
                // the select all option has an id of -1, so check if that's the id we are dealing with
                if (site.SiteId == -1)
                {
                    // Toggle this setting
                    SelectAllSites = !SelectAllSites;

                    // Clear all manually selected Sites if necassary 
                    if (!SelectAllSites)
                    {
                        l_FilteredSites.Clear();
                    }
                }
                else
                {
                    SelectAllSites = false;
                    // The Select All row was handled above, so a value is read from SiteId here.
                    // The Head Office row has SiteId 0 and yields a Site filter with Id 0.
                    Recipient RecipientInfo = new Recipient { Id = site.SiteId.Value, Type = "Site", Description = "Site: " + site.SiteName };
                    Recipient IsSelected = l_FilteredSites.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
                    if (IsSelected != null)
                    {
                        // remove the Recipient
                        l_FilteredSites.Remove(IsSelected);
                    }
                    else
                    {
                        // add the Recipient
                        l_FilteredSites.Add(RecipientInfo);
                    }
                }
                // Same Next rule as the other filter steps, applied to sites.
                btn_Next.IsEnabled = l_FilteredSites.Count > 0 || SelectAllSites;


                DrawList();
            }
            else if (e.Item is Division)
            {
                Division div = e.Item as Division;
                // The Divisions "Select All" row carries DivisionId -1.
                if (div.DivisionId == -1)
                {
                    // Toggle this setting
                    SelectAllDivisions = !SelectAllDivisions;

                    // Clear all manually selected Divisions if necassary 
                    if (!SelectAllDivisions)
                    {
                        l_FilteredDivisions.Clear();
                    }
                }
                else
                {
                    SelectAllDivisions = false;
                    // Toggled like positions and sites, keyed on Id and the "Division" type.
                    Recipient RecipientInfo = new Recipient { Id = div.DivisionId, Type = "Division", Description = "Division: " + div.Description };
                    Recipient IsSelected = l_FilteredDivisions.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
                    if (IsSelected != null)
                    {
                        // remove the Recipient
                        l_FilteredDivisions.Remove(IsSelected);
                    }
                    else
                    {
                        // add the Recipient
                        l_FilteredDivisions.Add(RecipientInfo);
                    }
                }
                // Matches the initial rule set in the constructor for the first step.
                btn_Next.IsEnabled = l_FilteredDivisions.Count > 0 || SelectAllDivisions;


                DrawList();
            }
        }

        /// <summary>
        /// Rebuilds the row list for m_SelectedMode from the cached base lists and the filters of
        /// earlier steps. Each row's highlight colour marks what is picked, and a "Select All" row
        /// comes first.
        /// </summary>
        void DrawList()
        {
            // Filter the lists based on what's been selected
            List<Site_View> l_SitesToDraw = new List<Site_View>();
            List<MultiUser> l_SiteUsers = new List<MultiUser>();
            List<Position> l_PositionsToDraw = new List<Position>();
            // Reset on every draw so a Users "Select All" tap never uses users from an older
            // filter state.
            l_UsersToDraw = new List<MultiUser>();
            Color listCellColour = Color.White;

            switch (m_SelectedMode)
            {
                #region Users
                case Mode.Users:

                    // With all three upstream steps on "Select All", no filtering is needed and
                    // the cached list itself is shown.
                    if (SelectAllDivisions && SelectAllSites && SelectAllPositions)
                    {
                        l_UsersToDraw = l_Users;
                    }
                    else
                    {
                        // A user must pass all three tests, and a step with Select All passes
                        // anyone. Example: all divisions, site filter {5}, position filter {12}: a
                        // user at site 5 in position 12 is shown, one at site 5 in position 3 is
                        // not.
                        l_UsersToDraw = l_Users.Where(t =>
                            (SelectAllPositions ||
                            #region Check Positions
                                l_FilteredPositions.Any(w => w.Id == t.PositionId))
                            #endregion
                            &&
                            (SelectAllSites ||
                            #region Check Sites
                                l_FilteredSites.Any(w => w.Id == t.SiteId))
                            #endregion
                            &&
                            (SelectAllDivisions ||
                            #region Check Divisions
                                l_FilteredDivisions.Any(w => w.Id == t.DivisionId))
                        #endregion
                        ).ToList();
                    }

                    lbl_NoData.IsVisible = false;
                    List<ListViewItemUser> l_UsersList = new List<ListViewItemUser>();

                    // Check to see if 'Select All' should be ticked
                    listCellColour = SelectAllUsers ? DataManager.Options.HighlightBackground : Color.White;

                    // MultiUserId -1 marks this row for Lv_List_ItemTapped.
                    ListViewItemUser selectAll = new ListViewItemUser
                    {
                        MultiUserId = -1,
                        Firstname = HelperMethods.GetTranslationText("Select All", DataManager),
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = listCellColour
                    };

                    l_UsersList.Add(selectAll);
                    if (l_UsersToDraw == null || l_UsersToDraw.Count > 0)
                    {
                        // People are sorted by surname, then first name, after the Select All row.
                        foreach (MultiUser mus in l_UsersToDraw.OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                        {
                            listCellColour = Color.White;

                            // A person is highlighted when picked or when Select All is on.
                            if (l_SelectedRecipients.Count(c => c.Type == "User" && c.Id == mus.MultiUserId) > 0 || SelectAllUsers)
                            {
                                listCellColour = DataManager.Options.HighlightBackground;
                            }

                            // Nullable fields are mapped to defaults: a missing Title becomes
                            // empty, and missing PositionId or SiteId become 0.
                            ListViewItemUser item = new ListViewItemUser
                            {
                                MultiUserId = mus.MultiUserId,
                                MultiId = mus.MultiId,
                                Title = mus.Title ?? "",
                                Firstname = mus.Firstname,
                                Surname = mus.Surname,
                                PositionId = mus.PositionId ?? 0,
                                SiteId = mus.SiteId ?? 0,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = listCellColour
                            };
                            l_UsersList.Add(item);
                        }
                    }
                    // Rows whose Firstname is empty are left out of the list.
                    lv_List.ItemsSource = l_UsersList.Where(w => w.Firstname != "");
                    break;
                #endregion

                #region Positions
                case Mode.Positions:

                    // With divisions and sites both on Select All, every cached position is shown.
                    if (SelectAllDivisions && SelectAllSites)
                    {
                        l_PositionsToDraw = l_Positions;
                    }
                    else
                    {
                        if (SelectAllDivisions)
                        {
                            // Here only sites are narrowed (both flags set was handled above), so
                            // users must be at a picked site.
                            l_SiteUsers = l_Users.Where(t => l_FilteredSites.Any(w => w.Id == t.SiteId)).ToList();
                        }
                        else
                        {
                            // Users must be in a picked division and, unless Select All is set for
                            // sites, at a picked site.
                            l_SiteUsers = l_Users.Where(t => (SelectAllSites || l_FilteredSites.Any(w => w.Id == t.SiteId))
                                                    &&
                                                    l_FilteredDivisions.Any(w => w.Id == t.DivisionId)).ToList();
                        }

                        // A position is shown when at least one user left after filtering holds
                        // it. Example: picked division 3 with all sites shows only positions held
                        // by someone in division 3.
                        l_PositionsToDraw = l_Positions.Where(t => l_SiteUsers.Any(w => w.PositionId == t.PositionId)).Distinct().ToList();
                    }

                    lbl_NoData.IsVisible = false;
                    List<ListViewItemPosition> l_PositionList = new List<ListViewItemPosition>();

                    // Check to see if 'Select All' should be ticked
                    listCellColour = SelectAllPositions ? DataManager.Options.HighlightBackground : Color.White;

                    ListViewItemPosition posSelectAll = new ListViewItemPosition
                    {
                        PositionId = -1,
                        Description = HelperMethods.GetTranslationText("Select All", DataManager),
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = listCellColour
                    };

                    l_PositionList.Add(posSelectAll);
                    if (l_PositionsToDraw.Count > 0)
                    {
                        foreach (Position pos in l_PositionsToDraw.OrderBy(o => o.Description))
                        {
                            listCellColour = Color.White;

                            // A position is highlighted when it is among the selected recipients,
                            // in the position filter, or Select All is on.
                            if (l_SelectedRecipients.Count(c => c.Type == "Position" && c.Id == pos.PositionId) > 0 ||
                                l_FilteredPositions.Count(c => c.Type == "Position" && c.Id == pos.PositionId) > 0 ||
                                SelectAllPositions)
                            {
                                listCellColour = DataManager.Options.HighlightBackground;
                            }

                            ListViewItemPosition item = new ListViewItemPosition
                            {
                                PositionId = pos.PositionId,
                                Description = pos.Description,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = listCellColour
                            };
                            l_PositionList.Add(item);
                        }
                    }
                    lv_List.ItemsSource = l_PositionList;

                    break;
                #endregion

                #region Sites
                case Mode.Sites:
                    // Division "Select All" shows every cached site.
                    if (SelectAllDivisions)
                    {
                        l_SitesToDraw = l_Sites;
                    }
                    else
                    {
                        // Otherwise a site is shown only if some user in a picked division has
                        // that SiteId. Example: picked division 3 and users at sites 5 and 8 show
                        // only sites 5 and 8.
                        l_SiteUsers = l_Users.Where(t => l_FilteredDivisions.Any(w => w.Id == t.DivisionId)).ToList();
                        l_SitesToDraw = l_Sites.Where(t => l_SiteUsers.Any(w => w.SiteId == t.SiteId)).ToList();
                    }
                    lbl_NoData.IsVisible = false;
                    List<ListViewItemSite> l_SiteList = new List<ListViewItemSite>();

                    // Check to see if 'Select All' should be ticked
                    listCellColour = SelectAllSites ? DataManager.Options.HighlightBackground : Color.White;

                    // SiteId -1 marks the Select All row for Lv_List_ItemTapped.
                    ListViewItemSite siteSelectAll = new ListViewItemSite
                    {
                        MultiId = DataManager.MultiUser.MultiId,
                        SiteId = -1,
                        SiteName = HelperMethods.GetTranslationText("Select All", DataManager),
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = listCellColour
                    };
                    l_SiteList.Add(siteSelectAll);

                    // Check to see if Head Office should be ticked
                    listCellColour = Color.White;


                    // The Head Office row uses SiteId 0 and is highlighted by a Site entry with Id
                    // 0 or by Select All.
                    if (l_SelectedRecipients.Count(c => c.Type == "Site" && c.Id == 0) > 0 || l_FilteredSites.Count(c => c.Type == "Site" && c.Id == 0) > 0 || SelectAllSites)
                    {
                        listCellColour = DataManager.Options.HighlightBackground;
                    }
                    // Head Office is added on every draw, after Select All, whatever the division
                    // filter is.
                    ListViewItemSite item2 = new ListViewItemSite
                    {
                        MultiId = DataManager.MultiUser.MultiId,
                        SiteId = 0,
                        SiteName = HelperMethods.GetTranslationText("Head Office", DataManager),
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = listCellColour
                    };
                    l_SiteList.Add(item2);

                    if (l_SitesToDraw.Count > 0)
                    {
                        // Remaining sites are sorted by name.
                        foreach (Site_View site in l_SitesToDraw.OrderBy(o => o.SiteName))
                        {
                            listCellColour = Color.White;
                            if (l_SelectedRecipients.Count(c => c.Type == "Site" && c.Id == site.SiteId) > 0 ||
                                l_FilteredSites.Count(c => c.Type == "Site" && c.Id == site.SiteId) > 0 ||
                                SelectAllSites)
                            {
                                listCellColour = DataManager.Options.HighlightBackground;
                            }

                            ListViewItemSite item = new ListViewItemSite
                            {
                                MultiId = site.MultiId,
                                SiteId = site.SiteId,
                                SiteName = site.SiteName,
                                SiteMultiUserId = site.SiteMultiUserId,
                                ExternalReference = site.ExternalReference,
                                DivisionId = site.DivisionId,
                                Division = site.Division,
                                Region = site.Region,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = listCellColour
                            };
                            l_SiteList.Add(item);
                        }
                    }
                    lv_List.ItemsSource = l_SiteList;
                    break;
                #endregion

                #region Divisions
                // Divisions is the first step, so every cached division is shown with no upstream
                // filter.
                case Mode.Divisions:
                    lbl_NoData.IsVisible = false;
                    List<ListViewItemDivision> l_DivisionList = new List<ListViewItemDivision>();

                    // Check to see if 'Select All' should be ticked
                    listCellColour = SelectAllDivisions ? DataManager.Options.HighlightBackground : Color.White;

                    ListViewItemDivision divSelectAll = new ListViewItemDivision
                    {
                        DivisionId = -1,
                        Description = HelperMethods.GetTranslationText("Select All", DataManager),
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = listCellColour
                    };

                    l_DivisionList.Add(divSelectAll);
                    // Reads l_Divisions directly, so it must already be loaded by GetDivisions.
                    if (l_Divisions.Count > 0)
                    {
                        foreach (Division div in l_Divisions.OrderBy(o => o.Description))
                        {
                            listCellColour = Color.White;

                            // A division is highlighted when selected, filtered, or Select All is
                            // on.
                            if (l_SelectedRecipients.Count(c => c.Type == "Division" && c.Id == div.DivisionId) > 0 ||
                                l_FilteredDivisions.Count(c => c.Type == "Division" && c.Id == div.DivisionId) > 0 ||
                                SelectAllDivisions)
                            {
                                listCellColour = DataManager.Options.HighlightBackground;
                            }

                            ListViewItemDivision item = new ListViewItemDivision
                            {
                                DivisionId = div.DivisionId,
                                MultiId = div.MultiId,
                                Description = div.Description,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = listCellColour
                            };
                            l_DivisionList.Add(item);
                        }
                    }
                    lv_List.ItemsSource = l_DivisionList;
                    if (l_DivisionList.Count == 0)
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("No results", DataManager);
                        lbl_NoData.IsVisible = true;
                    }
                    else
                    {
                        lbl_NoData.IsVisible = false;
                    }
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Adds without a duplicate check; the Users branch checks before calling. It also enables
        /// Next and shows the count strip.
        /// </summary>
        void AddRecipient(Recipient RecipientInfo)
        {
            l_SelectedRecipients.Add(RecipientInfo);
            btn_Next.IsEnabled = true;
            sv_SelectedRecipientsScroller.IsVisible = true;
        }

        /// <summary>
        /// Removes the first entry matching both Id and Type. When nothing matches, the list is
        /// unchanged.
        /// </summary>
        void RemoveRecipient(Recipient RecipientInfo)
        {
            Recipient IsSelected = l_SelectedRecipients.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
            if (IsSelected != null)
            {
                // remove the Recipient
                l_SelectedRecipients.Remove(IsSelected);
            }

            // Next is disabled when the selection is empty, or while SelectAllUsers is set.
            if (l_SelectedRecipients.Count == 0 || SelectAllUsers)
                btn_Next.IsEnabled = false;
        }

        /// <summary>
        /// Moves one step forward and sets Next from the new step's own state. On the Users step it
        /// confirms instead.
        /// </summary>
        void Btn_Next_Clicked(object sender, EventArgs e)
        {
            switch (m_SelectedMode)
            {
                // Next is set right after SwitchTab, which only starts the load, so the new step's
                // rows may still be loading.
                case Mode.Divisions:
                    SwitchTab(Mode.Sites);
                    btn_Next.IsEnabled = l_FilteredSites.Count > 0 || SelectAllSites;
                    break;

                case Mode.Sites:
                    SwitchTab(Mode.Positions);
                    btn_Next.IsEnabled = l_FilteredPositions.Count > 0 || SelectAllPositions;
                    break;

                case Mode.Positions:
                    SwitchTab(Mode.Users);
                    btn_Next.IsEnabled = l_SelectedRecipients.Count > 0 || SelectAllUsers;
                    break;

                case Mode.Users:
                    ConfirmSelection();
                    break;
            }
        }

        /// <summary>
        /// Moves one step back and clears the choices made on that step and every later one. On the
        /// first step it leaves the page.
        /// </summary>
        void Btn_Back_Clicked(object sender, EventArgs e)
        {
            switch (m_SelectedMode)
            {
                case Mode.Divisions:
                    // Leaving with nothing selected also tells the parent to clear its recipients;
                    // otherwise the parent's list is left as it is.
                    if (l_SelectedRecipients.Count == 0)
                    {
                        ((NewsCreateItem)p_ParentPage).ClearRecipients();
                    }
                    Navigation.PopAsync();
                    break;

                case Mode.Sites:
                    SwitchTab(Mode.Divisions);
                    btn_Next.IsEnabled = l_FilteredDivisions.Count > 0 || SelectAllDivisions;
                    // Going back from Sites discards the site and position filters and every
                    // selected person, so later steps start over.
                    l_FilteredSites.Clear();
                    l_FilteredPositions.Clear();
                    l_SelectedRecipients.Clear();
                    lbl_Recipeints.Text = "";
                    break;

                case Mode.Positions:
                    SwitchTab(Mode.Sites);
                    btn_Next.IsEnabled = l_FilteredSites.Count > 0 || SelectAllSites;
                    // Going back from Positions keeps the site filters but drops the position
                    // filters and the selected people.
                    l_FilteredPositions.Clear();
                    l_SelectedRecipients.Clear();
                    lbl_Recipeints.Text = "";
                    break;

                case Mode.Users:
                    SwitchTab(Mode.Positions);
                    btn_Next.IsEnabled = l_FilteredPositions.Count > 0 || SelectAllPositions;
                    // Going back from Users keeps every filter but drops the selected people.
                    l_SelectedRecipients.Clear();
                    lbl_Recipeints.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Only a NewsCreateItem parent receives the result. For any other parent, Confirm neither
        /// passes anything back nor closes the page.
        /// </summary>
        void ConfirmSelection()
        {
            if (p_ParentPage is NewsCreateItem)
            {
                // Filters are joined as divisions, then sites, then positions, matching the Type
                // strings the constructor splits them by.
                List<Recipient> l_FilterRecipients = l_FilteredDivisions.Concat(l_FilteredSites).Concat(l_FilteredPositions).ToList();
                ((NewsCreateItem)p_ParentPage).AddRecipients(l_SelectedRecipients, l_FilterRecipients);
                Navigation.PopAsync();
            }
        }
        #endregion

        #region ListView Items
        /// <summary>
        /// The four row types each add the same set of display properties to one model. DrawList
        /// sets TextColour and BackgroundColour per row; the rest are derived from the model.
        /// </summary>
        public class ListViewItemUser : MultiUser
        {
            public string TitleText { get { return Firstname + " " + Surname; } }
            /// <summary>
            /// The string converts implicitly to a FormattedString with a single span.
            /// </summary>
            public FormattedString TitleTextFormatted { get { return Firstname + " " + Surname; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0); } }
        }

        public class ListViewItemPosition : Position
        {
            /// <summary>
            /// The position's Description is used as the row title.
            /// </summary>
            public string TitleText { get { return Description; } }
            public FormattedString TitleTextFormatted { get { return Description; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0); } }
        }

        public class ListViewItemSite : Site_View
        {
            /// <summary>
            /// The site's name is used as the row title; the Select All and Head Office rows set
            /// SiteName to translated text.
            /// </summary>
            public string TitleText { get { return SiteName; } }
            public FormattedString TitleTextFormatted { get { return SiteName; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0); } }
        }

        public class ListViewItemDivision : Division

        {
            /// <summary>
            /// Same pattern as the position rows, with the division's Description as the title.
            /// </summary>
            public string TitleText { get { return Description; } }
            public FormattedString TitleTextFormatted { get { return Description; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0); } }
        }
        #endregion
    }
}

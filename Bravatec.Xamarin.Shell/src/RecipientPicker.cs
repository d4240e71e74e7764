/*
 * Builds a page where the signed-in user picks recipients: users, positions, sites, divisions,
 * roles, or a single "my staff" entry. The constructor lays out tabs, a search box, a list and a
 * strip of removable chips. It then starts a chain of server calls for users, sites, divisions and
 * roles, where each callback starts the next and the last one redraws the list on the main thread.
 * SwitchTab sets m_SelectedMode and either redraws cached data or fetches the missing list;
 * DrawList turns that list, the search text and l_SelectedRecipients into rows coloured by
 * selection. Taps toggle recipients through AddRecipient and RemoveRecipient, which keep the
 * selection list and the chips in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using Bravatec.Xamarin.Forms.Menu;
using Position = Bravatec.Xamarin.Forms.Position;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The server callbacks write their results into these instance fields and pass any view
    /// changes through Device.BeginInvokeOnMainThread.
    /// </summary>
    public class RecipientPicker : MenuContainerPage
    {
        //views
        private DataManager DataManager;
        /// <summary>
        /// The runtime type of this page decides behaviour: a UserProfile or PointProfile turns
        /// user and position taps into navigation, and Confirm passes recipients back only to a
        /// MessagesCompose.
        /// </summary>
        private ContentPage p_ParentPage;

        /// <summary>
        /// Each tab header is a Grid whose first child is its label. SwitchTab reads that label's
        /// TextColor, Primary for the active tab and Secondary otherwise, to ignore taps on the tab
        /// already shown.
        /// </summary>
        private Grid g_UsersBtn;
        private Grid g_PositionsBtn;
        private Grid g_SitesBtn;
        private Grid g_DivisionsBtn;
        private Grid g_RolesBtn;
        private Grid g_MyStaffBtn;
        /// <summary>
        /// Search text feeds both SearchUsers and every branch of DrawList.
        /// </summary>
        private Entry e_Search;
        private ScrollView sv_SelectedRecipientsScroller;
        /// <summary>
        /// Holds one chip Grid per selected recipient; the scroller around it is shown only while
        /// at least one chip exists.
        /// </summary>
        private StackLayout sl_SelectedRecipients;
        private Button btn_Confirm;
        private Button btn_ClearSearch;

        /// <summary>
        /// The list shows whichever row objects DrawList or UpdateUsersList last assigned, so its
        /// item type changes with the active mode.
        /// </summary>
        private ListView lv_List;
        /// <summary>
        /// Shares row 2 with the list. Its text switches between the search prompt and "No results"
        /// depending on what DrawList finds.
        /// </summary>
        private Label lbl_NoData;
        /// <summary>
        /// Drives the switch in DrawList. It starts as Users to match the Users label, which the
        /// constructor draws in Primary.
        /// </summary>
        private Mode m_SelectedMode = Mode.Users;

        /// <summary>
        /// Its IsRunning flag also acts as the busy flag that SwitchTab checks. Tab fetches set it,
        /// and their callbacks clear it before redrawing.
        /// </summary>
        private ActivityIndicator ai_Loading;

        /// <summary>
        /// l_AllUsers holds every loaded user after FilterUsersAndGetSite has filtered them;
        /// l_Users is the subset shown on the Users tab. l_Users stays null until that load
        /// finishes.
        /// </summary>
        private List<MultiUserSummary> l_Users;
        private List<MultiUserSummary> l_AllUsers;
        /// <summary>
        /// Per-tab caches where null means "not loaded yet", which SwitchTab uses to decide whether
        /// to call the server. Sites are kept on DataManager.l_Sites instead of here.
        /// </summary>
        private List<Position> l_Positions;
        /// <summary>
        /// Copied from usersOnly. It relabels the first two tabs, keeps the extra tabs out of the
        /// strip, and makes the Positions tab load positions used at the MultiId instead of the
        /// user's descendants' positions.
        /// </summary>
        bool UserOnly;
        private List<Division> l_Divisions;
        private List<Roles> l_Roles;

        /// <summary>
        /// Filled when a position is tapped on a profile parent: usersViaPosition holds the raw
        /// GetMultiUsers result and positionUsers the non-virtual subset shown as rows.
        /// </summary>
        private List<ListViewItemUser> positionUsers;
        private List<MultiUser> usersViaPosition;

        /// <summary>
        /// The current selection, keyed by Type plus Id. Every entry added through AddRecipient has
        /// a chip whose ClassId is "Type-Id", and RemoveRecipient removes both together.
        /// </summary>
        private List<Recipient> l_SelectedRecipients = new List<Recipient>();
        /// <summary>
        /// ExistingRecipients preloads the selection, usersOnly narrows the tabs, and ph is only
        /// forwarded to PointProfile. The user query is sent before any view is built, and its
        /// callback chain ends by redrawing the list.
        /// </summary>
        public RecipientPicker(DataManager dataManager, ContentPage ParentPage, List<Recipient> ExistingRecipients, bool usersOnly = false, object ph = null) : base(false)
        {
            this.DataManager = dataManager;
            this.p_ParentPage = ParentPage;
            ph_Home = ph;
            UserOnly = usersOnly;
            // A null list is treated as an empty selection, so the foreach that adds existing
            // recipients needs no check.
            if(ExistingRecipients == null)
            {
                ExistingRecipients = new List<Recipient>();
            }

            //details
            Title = HelperMethods.GetTranslationText("Select Recipients", this.DataManager);
            // Page colour and the visibility of the navigation bar and back button all follow
            // DataManager.Options.
            BackgroundColor = this.DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            // DescendantsOnly is true when the user's multi-level generic configuration has key
            // 548 with any value other than "0". It adds the caller's MultiuserId to the user
            // query and makes GetUsersCompleted also fetch the users under the caller's parent.
            DescendantsOnly = dataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 548 && a.Value != "0");
            if (DescendantsOnly) {
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Param> { new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("MultiuserId", this.DataManager.MultiUser.MultiUserId) }, GetUsersCompleted);
            }
            else
            {
                // Without the flag only MultiId is sent. Both branches end in GetUsersCompleted.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Param> { new Param("MultiId", this.DataManager.MultiUser.MultiId) }, GetUsersCompleted);
            }


            //container
            Grid gridContainer = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Seven rows: 0 is the 35-unit tab strip, 1 the search box, 2 and 3 the list area
            // shared by list, spinner, no-data label and Clear Search, 4 a divider, 5 the chips,
            // and 6 Confirm.
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //qna types
            ScrollView svQnATypes = new ScrollView 
            {
                BackgroundColor = Color.White
            };

            // Lays the tab headers side by side inside svQnATypes, which occupies row 0.
            StackLayout sl_QnATypes = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15,5,5,5),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Padding = 0,
                Spacing = 8,
                BackgroundColor = Color.White
            };

            //Create Tabs
            g_UsersBtn = new Grid() 
            {
                ClassId = "Users",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Label { Text = HelperMethods.GetTranslationText(usersOnly?"By Users":"Users", this.DataManager), TextColor = this.DataManager.Options.Primary, FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };
            // Sites, Divisions and Roles start hidden. The three startup callbacks each reveal
            // their tab only when their list comes back non-empty.
            g_PositionsBtn = new Grid() 
            {
                ClassId = "Positions",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Label { Text = HelperMethods.GetTranslationText(usersOnly?"By Position":"Positions", this.DataManager), TextColor = this.DataManager.Options.Secondary,FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };
            g_SitesBtn = new Grid()
            {
                IsVisible=false,
                ClassId = "Sites",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Label { Text = HelperMethods.GetTranslationText("Sites",this.DataManager), TextColor = this.DataManager.Options.Secondary,FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };
            g_DivisionsBtn = new Grid() 
            {
                IsVisible = false,
                ClassId = "Divisions",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Label { Text = HelperMethods.GetTranslationText("Divisions",this.DataManager), TextColor = this.DataManager.Options.Secondary, FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };
            g_RolesBtn = new Grid() 
            {
                IsVisible=false,
                ClassId = "Roles",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Label { Text = HelperMethods.GetTranslationText("Roles",this.DataManager), TextColor = this.DataManager.Options.Secondary, FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };
            // The My Staff caption comes from Options.RecipientMyStaffLabel, passed through the
            // translation helper.
            g_MyStaffBtn = new Grid()
            {
                ClassId = "My Staff",
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new FontLabel { Text = HelperMethods.GetTranslationText(dataManager.Options.RecipientMyStaffLabel, dataManager), TextColor = this.DataManager.Options.Secondary, FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                }
            };

            //Add tab tap functions
            g_UsersBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.Users); }) });
            // Each header maps to one Mode. SwitchTab ignores a tap while the spinner runs or when
            // the tab is already active.
            g_PositionsBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.Positions); }) });
            g_SitesBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.Sites); }) });
            g_DivisionsBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.Divisions); }) });
            g_RolesBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.Roles); }) });
            g_MyStaffBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { SwitchTab(Mode.MyStaff); }) });

            //Add tabs to view
            sl_QnATypes.Children.Add(g_UsersBtn);
            // Outside users-only mode, the extra tabs are added only when HasDescendants is true;
            // a null value counts as false.
            if (!usersOnly)
            {
                if (DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value)
                {
                    sl_QnATypes.Children.Add(g_PositionsBtn);
                    sl_QnATypes.Children.Add(g_SitesBtn);
                    sl_QnATypes.Children.Add(g_DivisionsBtn);
                    sl_QnATypes.Children.Add(g_RolesBtn);
                    sl_QnATypes.Children.Add(g_MyStaffBtn);
                }
            }
            // Because && binds tighter than ||, Positions is added when the option is on and the
            // parent is a UserProfile, or whenever the parent is a PointProfile, whatever the
            // option says.
            if (dataManager.Options.EnableRecipientPositionTabUserProfile == true
                && (ParentPage != null && ParentPage.GetType() == typeof(UserProfile))
                || (ParentPage != null && ParentPage.GetType() == typeof(PointProfile)))
            {
                sl_QnATypes.Children.Add(g_PositionsBtn);
            }

            svQnATypes.Content = sl_QnATypes;
            gridContainer.Children.Add(svQnATypes);

            //search
            e_Search = new Entry
            {
                Text = "",
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            // Every change logs an activity record containing the text and then redraws. In Users
            // mode DrawList filters l_Users by FullName, so typing narrows the list without
            // calling SearchUsers.
            e_Search.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                DataManager.RecordActivity((int)Activity.App_Search, "Recipients - Search Text Changed - " + e_Search.Text);
                DrawList();
            };
            Frame fSearch = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0, 10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 0, 0),
            };
            // Children.Add(view, left, right, top, bottom) here places the search frame in column
            // 0, row 1.
            gridContainer.Children.Add(fSearch, 0, 1, 1, 2);

            //list
            lv_List = new ListView()
            {
                RowHeight = 50,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
            };
            // Every row renders through ListViewRowRecipients, whichever item type the current
            // mode supplies.
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRowRecipients));
            lv_List.ItemTapped += Lv_List_ItemTapped;
            // The list spans rows 2 and 3. The spinner added next occupies the same cells and sits
            // above the list because it is added later.
            gridContainer.Children.Add(lv_List, 0, 1, 2, 4);

            //loading icon
            ai_Loading = new ActivityIndicator()
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            gridContainer.Children.Add(ai_Loading, 0, 1, 2, 4);

            //No results
            lbl_NoData = new Label { Text = HelperMethods.GetTranslationText("Use the search bar above to find users", DataManager), FontSize = 14, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            // Shown from the start with the search prompt while users load; DrawList later
            // rewrites its text or hides it.
            gridContainer.Children.Add(lbl_NoData, 0, 2);

            //clear search
            btn_ClearSearch = new BackgroundButton
            {
                IsVisible = false,
                Text = HelperMethods.GetTranslationText("Clear Search", this.DataManager),
                BackgroundColor = DataManager.Options.PageBackground,
                TextColor = DataManager.Options.ButtonBackground,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            // Setting Text to "" fires TextChanged, which already redraws. In Users mode
            // SearchUsers then resets l_Users to the full list and draws again.
            btn_ClearSearch.Clicked += (object sender, EventArgs e) =>
            {
                btn_ClearSearch.IsVisible = false;
                e_Search.Text = "";
                if (m_SelectedMode == Mode.Users)
                {
                    SearchUsers();
                }
            };
            gridContainer.Children.Add(btn_ClearSearch, 0, 3);

            //selected users
            gridContainer.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = DataManager.Options.LightGrey }, 0, 4);

            sl_SelectedRecipients = new StackLayout
            {
                HeightRequest = 25,
                Padding = new Thickness(2),
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };
            // Horizontal scroller for the chips; it stays hidden until AddRecipient adds the first
            // chip.
            sv_SelectedRecipientsScroller = new ScrollView
            {
                IsVisible = false,
                HeightRequest = 30,
                Content = sl_SelectedRecipients,
                Padding = 0,
                Orientation = ScrollOrientation.Horizontal
            };
            gridContainer.Children.Add(sv_SelectedRecipientsScroller, 0, 5);

            //If existing recipients exist add them
            foreach (Recipient r in ExistingRecipients)
            {
                // AddRecipient writes to sl_SelectedRecipients and its scroller, so this loop must
                // run after both are created. Existing recipients are added without a duplicate
                // check.
                AddRecipient(r);
            }

            //confirm
            btn_Confirm = new BackgroundButton { FontFamily = this.DataManager.Options.TextFamily, Text = HelperMethods.GetTranslationText("Confirm", this.DataManager), BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = 20, BorderRadius = DataManager.Options.MainButtonBorders };
            // Confirm acts only when the parent is a MessagesCompose; see Btn_Confirm_Clicked.
            btn_Confirm.Clicked += Btn_Confirm_Clicked;
            gridContainer.Children.Add(new Frame { Padding = 8, Content = btn_Confirm, HasShadow = false }, 0, 6);

            Content = gridContainer;
        }

        /// <summary>
        /// Changes the active tab and does nothing while ai_Loading runs. If the tab's label is
        /// already Primary, the tab is current and nothing happens. Otherwise the case sets
        /// m_SelectedMode, logs the switch and recolours all six labels so exactly one is Primary.
        /// It then draws cached data or clears the list, shows the spinner and starts a fetch.
        /// </summary>
        private void SwitchTab(Mode TabToSwitchTo)
        {
            if (!ai_Loading.IsRunning)
            {
                switch (TabToSwitchTo)
                {
                    case Mode.Users:
                        //User Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_UsersBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Users;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Users Tab");

                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            // Users come from the startup load, so this only re-filters l_AllUsers
                            // by the current search text instead of calling the server.
                            SearchUsers();
                        }
                        break;
                    case Mode.Positions:
                        //Position Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_PositionsBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Positions;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Positions Tab");

                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            // l_Positions stays cached after its first load, so returning to this
                            // tab redraws without another call.
                            if (l_Positions != null)
                            {
                                DrawList();
                            }
                            else
                            {
                                // The list is emptied and the no-data controls are hidden so only
                                // the spinner shows in the list area. The running spinner also
                                // blocks further tab taps until the callback clears it.
                                lv_List.ItemsSource = null;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                lbl_NoData.IsVisible = false;
                                btn_ClearSearch.IsVisible = false;
                                // Users-only pages list the active positions used in the MultiId;
                                // otherwise the positions below the signed-in user are fetched.
                                // Both calls land in GetPositionsCompleted, which stops the
                                // spinner.
                                if (!UserOnly)
                                {
                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsPositions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetPositionsCompleted);
                                }
                                else
                                {
                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("Active", 1) }, GetPositionsCompleted);
                                }
                            }
                        }
                        break;

                    case Mode.Sites:
                        //Sites Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_SitesBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Sites;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Sites Tab");

                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            // Sites live on DataManager.l_Sites and are usually filled by the
                            // startup chain. An empty list counts as not loaded, so an empty
                            // result is fetched again each time this tab is entered.
                            if (DataManager.l_Sites.Count > 0)
                            {
                                DrawList();
                            }
                            else
                            {
                                lv_List.ItemsSource = null;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                lbl_NoData.IsVisible = false;
                                btn_ClearSearch.IsVisible = false;
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, result =>
                                {
                                    try
                                    {
                                        // The result replaces DataManager.l_Sites, so any other
                                        // code reading that list sees these sites too. The view
                                        // changes that follow are marshalled to the main thread.
                                        DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result, true);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ai_Loading.IsRunning = false;
                                            ai_Loading.IsVisible = false;
                                            DrawList();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the spinner keeps running and the redraw is
                                        // skipped, so tab taps stay blocked by the IsRunning
                                        // check.
                                        DataManager.GenericFaultHandling(ex);
                                    }
                                });
                            }
                        }
                        break;
                    case Mode.Divisions:
                        //Divisions Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_DivisionsBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Divisions;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Divisions Tab");

                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            // The startup chain normally fills l_Divisions, and a non-empty list
                            // is what makes this tab visible, so this fetch covers only the case
                            // where the list is still null.
                            if (l_Divisions != null)
                            {
                                DrawList();
                            }
                            else
                            {
                                lv_List.ItemsSource = null;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                lbl_NoData.IsVisible = false;
                                btn_ClearSearch.IsVisible = false;
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsDivisions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, result =>
                                {
                                    try
                                    {
                                        // Same pattern as Sites: store the list, then stop the
                                        // spinner and redraw on the main thread.
                                        l_Divisions = DataManager.DataAccess.GetList<Division>(result, true);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ai_Loading.IsRunning = false;
                                            ai_Loading.IsVisible = false;
                                            DrawList();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        DataManager.GenericFaultHandling(ex);
                                    }
                                });
                            }
                        }
                        break;
                    case Mode.Roles:
                        //Roles Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_RolesBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.Roles;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Roles Tab");

                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            // As with divisions, the startup chain usually fills l_Roles before
                            // this tab can be seen.
                            if (l_Roles != null)
                            {
                                DrawList();
                            }
                            else
                            {
                                lv_List.ItemsSource = null;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                lbl_NoData.IsVisible = false;
                                btn_ClearSearch.IsVisible = false;
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsRoles", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, result =>
                                {
                                    try
                                    {
                                        l_Roles = DataManager.DataAccess.GetList<Roles>(result, true);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ai_Loading.IsRunning = false;
                                            ai_Loading.IsVisible = false;
                                            DrawList();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        DataManager.GenericFaultHandling(ex);
                                    }
                                });
                            }
                        }
                        break;
                    case Mode.MyStaff:
                        //My Staff Button Clicked
                        // Just update UI if this context is same as last
                        if (((Label)g_MyStaffBtn.Children[0]).TextColor != this.DataManager.Options.Primary)
                        {
                            m_SelectedMode = Mode.MyStaff;
                            DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - My Staff Tab");
                            
                            ((Label)g_UsersBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_PositionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_SitesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_DivisionsBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_RolesBtn.Children[0]).TextColor = this.DataManager.Options.Secondary;
                            ((Label)g_MyStaffBtn.Children[0]).TextColor = this.DataManager.Options.Primary;
                            // My Staff has nothing to load; DrawList builds its single row
                            // directly.
                            DrawList();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches on the tapped item's runtime type. Clearing SelectedItem deselects the row,
        /// leaving DrawList's background colour as the only selection cue. Each recipient kind
        /// toggles: zero matches in l_SelectedRecipients means add, otherwise remove. The list is
        /// then redrawn so the row colour follows the selection.
        /// </summary>
        private void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            if(e.Item is MultiUserSummary)
            {
                MultiUserSummary mus= e.Item as MultiUserSummary;
                //Specific Case for UserProfile page and PointProfile page, behaviour different in this case with no recipient picking and just going to profile
                if (p_ParentPage is UserProfile)
                {
                    // PopAsync and PushAsync are not awaited, so the two navigations start one
                    // after the other without waiting.
                    Navigation.PopAsync();
                    Navigation.PushAsync(new UserProfile(this.DataManager, mus.MultiUserId));
                }
                else if (p_ParentPage is PointProfile)
                {
                    Navigation.PopAsync();
                    // PointProfile is given the options, ph_Home and the tapped summary object
                    // itself, not just its id.
                    Navigation.PushAsync(new PointProfile(this.DataManager, DataManager.Options, ph_Home, mus));
                }
                else
                {
                    // The Type and Id check guards AddRecipient, so a user appears in the
                    // selection at most once when added by tap. The chip reads "Firstname
                    // Surname".
                    if (l_SelectedRecipients.Count(c => c.Type == "User" && c.Id == mus.MultiUserId) == 0)
                    {
                        AddRecipient(new Recipient { Id = mus.MultiUserId, Type = "User", Description = mus.Firstname + " " + mus.Surname });
                        DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add User - " + mus.MultiUserId);
                    }
                    else
                    {
                        // RemoveRecipient matches on Id and Type only, so no Description is needed
                        // here.
                        RemoveRecipient(new Recipient { Id = mus.MultiUserId, Type = "User" });
                        DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove User - " + mus.MultiUserId);
                    }
                    DrawList();
                }
            }
            else if (e.Item is Position)
            {
                Position p = e.Item as Position;

                // On profile parents a tapped position is not selected. Its active users are
                // loaded instead, and GetUsersByPosition replaces the list contents with them.
                if (p_ParentPage is UserProfile || p_ParentPage is PointProfile)
                {
                    //lookup users atached to this position
                    DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetMultiUsers", new List<Param> { new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("Active", 1), new Param("PositionId", p.PositionId) }, GetUsersByPosition);
                }
                else
                {
                    if (l_SelectedRecipients.Count(c => c.Type == "Position" && c.Id == p.PositionId) == 0)
                    {
                        // Positions are stored with Type "Position" and a "Position: " prefix on
                        // the chip text.
                        AddRecipient(new Recipient { Id = p.PositionId, Type = "Position", Description = "Position: " + p.Description });
                        DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add Position - " + p.PositionId);
                    }
                    else
                    {
                        RemoveRecipient(new Recipient { Id = p.PositionId, Type = "Position" });
                        DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove Position - " + p.PositionId);
                    }
                    DrawList();
                }
            }
            else if(e.Item is Site_View)
            {
                Site_View s = e.Item as Site_View;

                if (l_SelectedRecipients.Count(c => c.Type == "Site" && c.Id == s.SiteId) == 0)
                {
                    // Sites are stored with Type "Site", the site id cast to int, and a "Site: "
                    // prefix on the chip text.
                    AddRecipient(new Recipient { Id = (int)s.SiteId, Type = "Site", Description = "Site: " + s.SiteName });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add Site - " + s.SiteId);
                }
                else
                {
                    RemoveRecipient(new Recipient { Id = (int)s.SiteId, Type = "Site" });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove Site - " + s.SiteId);
                }
                DrawList();
            }
            else if (e.Item is Division)
            {
                Division d = e.Item as Division;

                if (l_SelectedRecipients.Count(c => c.Type == "Division" && c.Id == d.DivisionId) == 0)
                {
                    // Divisions are stored with Type "Division"; roles below use Type "Role". Both
                    // use a prefix on the chip text.
                    AddRecipient(new Recipient { Id = d.DivisionId, Type = "Division", Description = "Division: " + d.Description });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add Division - " + d.DivisionId);
                }
                else
                {
                    RemoveRecipient(new Recipient { Id = d.DivisionId, Type = "Division" });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove Division - " + d.DivisionId);
                }
                DrawList();
            }
            else if (e.Item is Roles)
            {
                Roles r = e.Item as Roles;

                if (l_SelectedRecipients.Count(c => c.Type == "Role" && c.Id == r.RoleId) == 0)
                {
                    AddRecipient(new Recipient { Id = r.RoleId, Type = "Role", Description = "Role: " + r.Description });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add Role - " + r.RoleId);
                }
                else
                {
                    RemoveRecipient(new Recipient { Id = r.RoleId, Type = "Role" });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove Role - " + r.RoleId);
                }
                DrawList();
            }
            else if (e.Item is ListViewItemMyStaff)
            {
                // My Staff is one fixed recipient with Type "MyStaff" and Id 0, so the selection
                // holds at most one such entry through this path. Its chip text comes from
                // Options.RecipientMyStaffDescription.
                if (l_SelectedRecipients.Count(c => c.Type == "MyStaff" && c.Id == 0) == 0)
                {
                    AddRecipient(new Recipient { Id = 0, Type = "MyStaff", Description = DataManager.Options.RecipientMyStaffDescription });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Add All Staff");
                }
                else
                {
                    RemoveRecipient(new Recipient { Id = 0, Type = "MyStaff" });
                    DataManager.RecordActivity((int)Activity.App_Navigation, "Recipient Picker - Remove All Staff");
                }
                DrawList();
            }
        }

        
        /// <summary>
        /// Rebuilds l_Users from l_AllUsers by case-insensitive substring match on first name,
        /// surname, or "first surname". Blank or whitespace text keeps the whole list. For example
        /// "n sm" matches John Smith only through the combined form. The text is not trimmed here,
        /// unlike the term DrawList uses.
        /// </summary>
        private void SearchUsers()
        {
            // The list is cleared first because the Users branch of DrawList leaves ItemsSource
            // untouched when it shows the no-data label, which would otherwise keep stale rows.
            lv_List.ItemsSource = null;
            l_Users = !string.IsNullOrWhiteSpace(e_Search.Text) ? l_AllUsers.Where(t => t.Firstname.ToLower().Contains(e_Search.Text.ToLower()) || t.Surname.ToLower().Contains(e_Search.Text.ToLower()) || (t.Firstname.ToLower() + " " + t.Surname.ToLower()).Contains(e_Search.Text.ToLower())).ToList() : l_AllUsers;
            DrawList();
        }

        /// <summary>
        /// Callback for GetMultiUsers after a position tap on a profile parent. A failure goes to
        /// GenericFaultHandling and leaves the list unchanged.
        /// </summary>
        private void GetUsersByPosition(IAsyncResult result)
        {
            try
            {
                usersViaPosition = DataManager.DataAccess.GetList<MultiUser>(result,true);
                UpdateUsersList();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Turns usersViaPosition into rows sorted by surname, then first name. These rows carry no
        /// selection colour, and m_SelectedMode is not changed, so the next DrawList replaces them
        /// with the Positions view.
        /// </summary>
        private void UpdateUsersList()
        {
            positionUsers = new List<ListViewItemUser>();
            foreach (var item in usersViaPosition.OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
            {
                // A user is skipped only when VirtualUser has a non-zero value; a null value
                // counts as a real user.
                if (!item.VirtualUser.HasValue || item.VirtualUser.Value == 0)
                {
                    //Add to list
                    ListViewItemUser li = new ListViewItemUser
                    {
                        MultiUserId = item.MultiUserId,
                        MultiId = item.MultiId,
                        Title = item.Title,
                        Firstname = item.Firstname,
                        Surname = item.Surname,
                        TextColour = DataManager.Options.DarkText,
                        VirtualUser = item.VirtualUser
                    };
                    positionUsers.Add(li);
                }
            }

            // Only the ItemsSource assignment is marshalled to the main thread; the list is built
            // on the callback's thread.
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                lv_List.ItemsSource = positionUsers;
            }));
        }

        /// <summary>
        /// Callback for both position queries. It stores the list, drops the office levels named
        /// below, then stops the spinner and redraws on the main thread. A failure goes to
        /// GenericFaultHandling and leaves the spinner running.
        /// </summary>
        private void GetPositionsCompleted(IAsyncResult result)
        {
            try
            {
                l_Positions = DataManager.DataAccess.GetList<Position>(result,true);
                // Matches by exact Description text, so any difference in spelling or case keeps a
                // position in the list.
                List<Position> FilterOut = l_Positions.Where(p => p.Description == "Virtual Accounts" || p.Description == "Virtual Manager" || p.Description == "Virtual Deputy Manager" || p.Description == "Unknown" || p.Description == "Top of Hierarchy" || p.Description == "Account Manager").ToList();
                if (FilterOut != null) //filter office levels out of the list that aren't valid destinations for a message recipient (yet)
                {
                    // Looping over a ToList copy lets Remove change l_Positions during the loop.
                    // FilterOut holds the same objects, so Contains finds them.
                    foreach (Position op in l_Positions.ToList())
                    {
                        if (FilterOut.Contains(op))
                        {
                            l_Positions.Remove(op);
                        }
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    DrawList();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Rebuilds lv_List, the no-data label and Clear Search for m_SelectedMode. Each data mode
        /// filters its list by the lower-cased, trimmed search text, where an empty term matches
        /// everything. It sorts the matches and wraps each one in a row type whose BackgroundColour
        /// is Primary when a selection with the same Type and Id exists, and white otherwise. It
        /// touches views, so server callbacks call it through Device.BeginInvokeOnMainThread.
        /// </summary>
        private void DrawList()
        {
            switch (m_SelectedMode)
            {
                case Mode.Users:
                    // l_Users is null only until FilterUsersAndGetSite sets it, so this is the
                    // state shown while users are still loading.
                    if (l_Users == null) //no search
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("Use the search bar above to find users", this.DataManager);
                        lbl_NoData.IsVisible = true;
                        btn_ClearSearch.IsVisible = true;
                    }
                    else
                    {
                        // An empty l_Users, for example after SearchUsers matched nobody, shows
                        // "No results" with Clear Search. ItemsSource is left as it was.
                        if (l_Users.Count == 0) //no results
                        {
                            lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                            btn_ClearSearch.IsVisible = true;
                            lbl_NoData.IsVisible = true;
                        }
                        else
                        {
                            lbl_NoData.IsVisible = false;
                            btn_ClearSearch.IsVisible = false;
                            List<ListViewItemUser> UsersListItem = new List<ListViewItemUser>();

                            // For example "  Smi " becomes "smi" and matches any FullName
                            // containing it.
                            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

                            // SearchUsers has already narrowed l_Users, and this filter applies
                            // the live text again. That matters after keystrokes, which redraw
                            // without calling SearchUsers.
                            foreach (MultiUserSummary mus in l_Users.Where(w => w.FullName.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                            {
                                Color backgroundColor = Color.White;
                                // A row is highlighted when a "User" selection with the same
                                // MultiUserId exists.
                                if (l_SelectedRecipients.Count(c => c.Type == "User" && c.Id == mus.MultiUserId) > 0)
                                {
                                    backgroundColor = DataManager.Options.Primary;
                                }

                                //Add to list
                                ListViewItemUser li = new ListViewItemUser
                                {
                                    MultiUserId = mus.MultiUserId,
                                    MultiId = mus.MultiId,
                                    Title = mus.Title,
                                    Firstname = mus.Firstname,
                                    Surname = mus.Surname,
                                    PositionId = mus.PositionId,
                                    Position = mus.Position,
                                    SiteId = mus.SiteId,
                                    SiteName = mus.SiteName,
                                    TextColour = DataManager.Options.DarkText,
                                    BackgroundColour = backgroundColor,
                                    dm = DataManager
                                };
                                UsersListItem.Add(li);
                            }
                            // Rows with an empty Firstname are dropped as the last step, so they
                            // never show even when they matched the search.
                            lv_List.ItemsSource = UsersListItem.Where(w => w.Firstname != "");
                        }
                    }
                    break;
                case Mode.Positions:
                    // Positions may still be loading. The break leaves the list and labels as
                    // SwitchTab set them, with the spinner showing.
                    if (l_Positions == null) break; //still loading
                    if (l_Positions.Count == 0) //no results
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                        lv_List.ItemsSource = null;
                        lbl_NoData.IsVisible = true;
                        btn_ClearSearch.IsVisible = true;
                    }
                    else
                    {
                        lbl_NoData.IsVisible = false;
                        btn_ClearSearch.IsVisible = false;
                        List<ListViewItemPosition> PositionsListItem = new List<ListViewItemPosition>();

                            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

                        // Positions match on Description and are sorted by it.
                        foreach (Position p in l_Positions.Where(w => w.Description.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.Description))
                        {
                            Color backgroundColor = Color.White;
                            if (l_SelectedRecipients.Count(c => c.Type == "Position" && c.Id == p.PositionId) > 0)
                            {
                                backgroundColor = DataManager.Options.Primary;
                            }

                            //Add to list
                            ListViewItemPosition li = new ListViewItemPosition
                            {
                                PositionId = p.PositionId,
                                Description = p.Description,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = backgroundColor
                            };
                            PositionsListItem.Add(li);
                        }
                        lv_List.ItemsSource = PositionsListItem;
                        // Unlike the Users branch, this count is checked after filtering, so a
                        // search that matches no position also shows "No results" and Clear
                        // Search.
                        if (PositionsListItem.Count == 0) //no results
                        {
                            lbl_NoData.Text =HelperMethods.GetTranslationText( "No results", this.DataManager);
                            btn_ClearSearch.IsVisible = true;
                            lbl_NoData.IsVisible = true;
                        }
                        else
                        {
                            lbl_NoData.IsVisible = false;
                            btn_ClearSearch.IsVisible = false;
                        }
                    }
                    break;
                case Mode.Sites:
                    if (DataManager.l_Sites.Count == 0) //no results
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                        lv_List.ItemsSource = null;
                        lbl_NoData.IsVisible = true;
                        btn_ClearSearch.IsVisible = true;
                    }
                    else
                    {
                        lbl_NoData.IsVisible = false;
                        btn_ClearSearch.IsVisible = false;
                        List<ListViewItemSite> SitesListItem = new List<ListViewItemSite>();

                            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

                        // Sites match on SiteName. The row copies site fields, including division
                        // and region, for the row template.
                        foreach (Site_View s in DataManager.l_Sites.Where(w => w.SiteName.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.SiteName))
                        {
                            Color backgroundColor = Color.White;
                            if (l_SelectedRecipients.Count(c => c.Type == "Site" && c.Id == s.SiteId) > 0)
                            {
                                backgroundColor = DataManager.Options.Primary;
                            }

                            //Add to list
                            ListViewItemSite li = new ListViewItemSite
                            {
                                MultiId = s.MultiId,
                                SiteId = s.SiteId,
                                SiteName = s.SiteName,
                                SiteMultiUserId = s.SiteMultiUserId,
                                ExternalReference = s.ExternalReference,
                                DivisionId = s.DivisionId,
                                Division = s.Division,
                                Region = s.Region,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = backgroundColor
                            };
                            SitesListItem.Add(li);
                        }
                        lv_List.ItemsSource = SitesListItem;
                        // As with positions, a search that matches no site shows "No results" and
                        // the Clear Search button.
                        if (SitesListItem.Count == 0) //no results
                        {
                            lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);    
                            btn_ClearSearch.IsVisible = true;
                            lbl_NoData.IsVisible = true;
                        }
                        else
                        {
                            lbl_NoData.IsVisible = false;
                            btn_ClearSearch.IsVisible = false;
                        }
                    }
                    break;
                case Mode.Divisions:
                    if (l_Divisions.Count == 0) //no results
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                        lv_List.ItemsSource = null;
                        lbl_NoData.IsVisible = true;
                        btn_ClearSearch.IsVisible = true;
                    }
                    else
                    {
                        lbl_NoData.IsVisible = false;
                        btn_ClearSearch.IsVisible = false;
                        List<ListViewItemDivision> DivisionsListItem = new List<ListViewItemDivision>();

                            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

                        // Divisions follow the Positions pattern: match and sort on Description,
                        // and highlight on a "Division" selection.
                        foreach (Division d in l_Divisions.Where(w => w.Description.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.Description))
                        {
                            Color backgroundColor = Color.White;
                            if (l_SelectedRecipients.Count(c => c.Type == "Division" && c.Id == d.DivisionId) > 0)
                            {
                                backgroundColor = DataManager.Options.Primary;
                            }

                            //Add to list
                            ListViewItemDivision li = new ListViewItemDivision
                            {
                                DivisionId = d.DivisionId,
                                MultiId = d.MultiId,
                                Description = d.Description,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = backgroundColor
                            };
                            DivisionsListItem.Add(li);
                        }

                        lv_List.ItemsSource = DivisionsListItem;
                        if (DivisionsListItem.Count == 0) //no results
                        {
                            lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                            btn_ClearSearch.IsVisible = true;
                            lbl_NoData.IsVisible = true;
                        }
                        else
                        {
                            lbl_NoData.IsVisible = false;
                            btn_ClearSearch.IsVisible = false;
                        }
                    }
                    break;
                case Mode.Roles:
                    if (l_Roles.Count == 0) //no results
                    {
                        lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                        lv_List.ItemsSource = null;
                        lbl_NoData.IsVisible = true;
                        btn_ClearSearch.IsVisible = true;
                    }
                    else
                    {
                        lbl_NoData.IsVisible = false;
                        btn_ClearSearch.IsVisible = false;
                        List<ListViewItemRole> RolesListItem = new List<ListViewItemRole>();

                        string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";
                        // Roles follow the same pattern and also pass the role's Colour through to
                        // the row.
                        foreach (Roles r in l_Roles.Where(w => w.Description.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.Description))
                        {
                            Color backgroundColor = Color.White;
                            if (l_SelectedRecipients.Count(c => c.Type == "Role" && c.Id == r.RoleId) > 0)
                            {
                                backgroundColor = DataManager.Options.Primary;
                            }

                            //Add to list
                            ListViewItemRole li = new ListViewItemRole
                            {
                                RoleId = r.RoleId,
                                Description = r.Description,
                                MultiId = r.MultiId,
                                Colour = r.Colour,
                                TextColour = DataManager.Options.DarkText,
                                BackgroundColour = backgroundColor
                            };
                            RolesListItem.Add(li);
                        }

                        lv_List.ItemsSource = RolesListItem;
                        if (RolesListItem.Count == 0) //no results
                        {
                            lbl_NoData.Text = HelperMethods.GetTranslationText("No results", this.DataManager);
                            btn_ClearSearch.IsVisible = true;
                            lbl_NoData.IsVisible = true;
                        }
                        else
                        {
                            lbl_NoData.IsVisible = false;
                            btn_ClearSearch.IsVisible = false;
                        }
                    }
                    break;
                case Mode.MyStaff:
                    // My Staff always shows exactly one row and ignores the search text, so the
                    // no-data controls are hidden.
                    lbl_NoData.IsVisible = false;
                    btn_ClearSearch.IsVisible = false;
                    List<ListViewItemMyStaff> MyStaffListItem = new List<ListViewItemMyStaff>();

                    Color backgroundColour = Color.White;
                    // The row is highlighted when the "MyStaff" recipient with Id 0 is selected.
                    if (l_SelectedRecipients.Count(c => c.Type == "MyStaff" && c.Id == 0) > 0)
                    {
                        backgroundColour = DataManager.Options.Primary;
                    }

                    //Add to list
                    ListViewItemMyStaff lvi = new ListViewItemMyStaff
                    {
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = backgroundColour,
                        TitleMyStaff = HelperMethods.GetTranslationText(DataManager.Options.RecipientMyStaffLabel, DataManager).ToLower()
                    };
                    MyStaffListItem.Add(lvi);

                    lv_List.ItemsSource = MyStaffListItem;

                    break;
            }
        }

        /// <summary>
        /// Value taken from the constructor's ph argument and passed unchanged to PointProfile.
        /// </summary>
        private object ph_Home;

        /// <summary>
        /// Set in the constructor from configuration key 548 and read by GetUsersCompleted to
        /// decide on the second user query.
        /// </summary>
        private bool DescendantsOnly;

        /// <summary>
        /// Appends to l_SelectedRecipients without a duplicate check, so tap handlers check first.
        /// It then builds a chip: a two-column grid with the description on the left and a bold X
        /// in a 25-unit column on the right, over white backgrounds. Finally it shows the scroller,
        /// since at least one chip now exists.
        /// </summary>
        private void AddRecipient(Recipient RecipientInfo)
        {
            l_SelectedRecipients.Add(RecipientInfo);

            // The chip and its hit box both get ClassId "Type-Id", for example "Division-7".
            // RemoveRecipient and the X handler find the chip again by this ClassId.
            Grid spChip = new Grid { Padding = 0, ColumnSpacing = 0, ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString() };
            spChip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            spChip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });
            spChip.Children.Add(new BoxView { BackgroundColor = Color.White });
            spChip.Children.Add(new BoxView { BackgroundColor = Color.White }, 1, 0);
            spChip.Children.Add(new Frame
            {
                Content = new Label
                {
                    Text = RecipientInfo.Description,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.Secondary
                },
                Padding = new Thickness(3, 0),
                BackgroundColor = DataManager.Options.Transparent,
                HasShadow = false
            });
            // The X label and the transparent BoxView share column 1. The BoxView is added last,
            // so it lies on top and receives the tap.
            spChip.Children.Add(new Label { Text = "X", FontAttributes = FontAttributes.Bold, FontSize = 12, TextColor = DataManager.Options.Primary, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }, 1, 0);

            BoxView bv_RemoveBtnHit = new BoxView { ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString(), BackgroundColor = DataManager.Options.Transparent };
            spChip.Children.Add(bv_RemoveBtnHit, 1, 0);

            bv_RemoveBtnHit.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((sender) =>
                {
                    //get this tags detils as we don't have the object anymore
                    string sOther = bv_RemoveBtnHit.ClassId;
                    // Type is everything before the first "-" and id everything after it, so
                    // "Role-15" gives "Role" and 15. None of the Type strings this page creates
                    // contain "-".
                    string type = sOther.Substring(0, sOther.IndexOf("-"));
                    int id = int.Parse(sOther.Substring(type.Length + 1));

                    //remove from selected list
                    RemoveRecipient(new Recipient { Id = id, Type = type });
                    // Redraws so the list row for the removed recipient loses its highlight.
                    DrawList();
                })
            });

            // Chips appear left to right in the order recipients were added.
            sl_SelectedRecipients.Children.Add(spChip);

            sv_SelectedRecipientsScroller.IsVisible = true;
        }

        /// <summary>
        /// Removes the first selection with the same Id and Type, then the chip whose ClassId is
        /// "Type-Id". Either one may be missing without error. The scroller is hidden once no chips
        /// remain.
        /// </summary>
        private void RemoveRecipient(Recipient RecipientInfo)
        {
            //remove from selected list
            Recipient search = l_SelectedRecipients.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
            if (search != null)
            {
                l_SelectedRecipients.Remove(search);
            }

            //remove from visual list
            Grid searchGrid = sl_SelectedRecipients.Children.Cast<Grid>().FirstOrDefault(f => f.ClassId == RecipientInfo.Type + "-" + RecipientInfo.Id.ToString());
            if (searchGrid != null)
            {
                sl_SelectedRecipients.Children.Remove(searchGrid);
            }

            if (sl_SelectedRecipients.Children.Count == 0)
            {
                sv_SelectedRecipientsScroller.IsVisible = false;
            }
        }

        /// <summary>
        /// Does anything only when the parent is a MessagesCompose. The parent's recipients are
        /// cleared and refilled from l_SelectedRecipients in selection order before the emptiness
        /// check. So an empty pick still empties the parent's recipients, shows an alert and keeps
        /// the picker open. A non-empty pick pops the picker.
        /// </summary>
        private void Btn_Confirm_Clicked(object sender, EventArgs e)
        {
            if (p_ParentPage is MessagesCompose)
            {
                ((MessagesCompose)p_ParentPage).ClearRecipients(); //Remove any existing recipients
                //Add recipients
                foreach (Recipient r in l_SelectedRecipients)
                {
                    ((MessagesCompose)p_ParentPage).AddRecipient(r);
                }
                if (l_SelectedRecipients == null || !l_SelectedRecipients.Any())
                {
                    DisplayAlert(HelperMethods.GetTranslationText("Notice", this.DataManager), HelperMethods.GetTranslationText("No Recipients Picked", this.DataManager), "OK");
                } else
                {
                    // Not awaited; the handler returns as soon as the pop starts.
                    Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// First step of the startup chain. mums is the signed-in user's own row when it has a
        /// non-zero ParentId. With DescendantsOnly and such a row, a second query keyed by that
        /// parent id adds users who share that parent before the chain continues. Otherwise
        /// FilterUsersAndGetSite runs straight away. A failure in either step stops the chain
        /// there, so the final redraw never happens.
        /// </summary>
        private void GetUsersCompleted(IAsyncResult result)
        {
            try
            {
                l_AllUsers = DataManager.DataAccess.GetList<MultiUserSummary>(result, true);
                MultiUserSummary mums = l_AllUsers.FirstOrDefault(f => f.MultiUserId == DataManager.MultiUser.MultiUserId && f.ParentId != 0);
                if (DescendantsOnly && mums != null) //get also using a descendant node context
                {
                    DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Param> { new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("MultiuserId", mums.ParentId) }, resDescendants =>
                    {
                        try
                        {
                        List<MultiUserSummary> l_DescendantUsers = DataManager.DataAccess.GetList<MultiUserSummary>(resDescendants, true);
                        // Keeps only users whose ParentId equals the caller's parent: with
                        // ParentId 40, a row with 40 stays and one with 41 is dropped. The
                        // caller's own row is among them, and FilterUsersAndGetSite removes it
                        // along with any user now listed twice.
                        l_DescendantUsers = l_DescendantUsers.Where(w => w.ParentId == mums.ParentId).ToList();

                        //filter out duplicates
                        l_AllUsers.AddRange(l_DescendantUsers);
                        
                        FilterUsersAndGetSite();
                        }
                        catch (Exception ex)
                        {
                            DataManager.GenericFaultHandling(ex);
                        }
                    }); 
                }
                else
                {
                    FilterUsersAndGetSite();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Removes the signed-in user, rows with PositionId 346, and repeated MultiUserIds. It
        /// publishes the result and then requests the sites, continuing the chain in
        /// GetDescendantsSitesCompleted.
        /// </summary>
        private void FilterUsersAndGetSite()
        {
            l_AllUsers = l_AllUsers.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId).ToList();
            // For example, rows for ids 5, 5 and 9 become 5 and 9, keeping the position and site
            // of the first row for 5.
            l_AllUsers = l_AllUsers.Where(t => t.PositionId != 346).GroupBy(w => w.MultiUserId).Select(x => x.First()).ToList(); //this removes duplicates where the same user is present twice in an OH, but with two positions, this happens when someone has acquired a getting around the system account or similar
            // l_Users points at the same list as l_AllUsers until SearchUsers replaces it with a
            // filtered copy.
            l_Users = l_AllUsers;
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId) }, GetDescendantsSitesCompleted);
        }

        /// <summary>
        /// Second link of the chain. It stores sites on DataManager.l_Sites, reveals the Sites tab
        /// on the main thread if any came back, and requests divisions. The next request is sent
        /// without waiting for the tab update, since neither depends on the other.
        /// </summary>
        private void GetDescendantsSitesCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DataManager.l_Sites.Count > 0)
                    {
                        g_SitesBtn.IsVisible = true;
                    }
                });
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsDivisions", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetDescendantsDivisionsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Third link: fills l_Divisions, reveals the Divisions tab when the list is non-empty, and
        /// requests roles.
        /// </summary>
        private void GetDescendantsDivisionsCompleted(IAsyncResult result)
        {
            try
            {
                l_Divisions = DataManager.DataAccess.GetList<Division>(result, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (l_Divisions.Count > 0)
                    {
                        g_DivisionsBtn.IsVisible = true;
                    }
                });
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendantsRoles", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetDescendantsRolesCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Last link: fills l_Roles and reveals the Roles tab when the list is non-empty. It then
        /// stops the spinner and calls DrawList. That call is what first shows users on the Users
        /// tab, because l_Users has been set by this point.
        /// </summary>
        private void GetDescendantsRolesCompleted(IAsyncResult result)
        {
            try
            {
                l_Roles = DataManager.DataAccess.GetList<Roles>(result, true);
                Device.BeginInvokeOnMainThread(() => 
                {
                    if (l_Roles.Count > 0)
                    {
                        g_RolesBtn.IsVisible = true;
                    }
                });
                // Queued after the Roles tab update, so the tab's visibility is decided before the
                // list is drawn.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    DrawList();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// One value per tab. SwitchTab and DrawList switch on it, and the row type each mode puts
        /// in the list decides which branch of Lv_List_ItemTapped a tap takes.
        /// </summary>
        private enum Mode
        {
            Users,
            Positions,
            Sites,
            Divisions,
            Roles,
            MyStaff
        }
    }
}

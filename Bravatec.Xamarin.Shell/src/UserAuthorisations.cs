/*
 * Builds a page that lists a user's authorisation assignments, then fills it through a chain of
 * asynchronous stored-procedure calls. The constructor lays out three parts: a header, a spinner,
 * and a scrollable stack with a "No Authorisations" label, the last three sharing one grid cell.
 * It then fetches the exclusion configuration and the authorisations to exclude. When
 * DataManager.b_AuthResourcesCalled is false, it runs the full load chain from
 * GetAuthorisationGroupsCompleted through GetAuthorisationsResourceConfigByMultiIdCompleted,
 * caching each result on DataManager. Otherwise it refreshes only the evidence lists. Both paths
 * end on the main thread by adding a DrawUserAuthsList, and the checkbox handlers send
 * self-authorise or N/A changes and update the cached assignment in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for one authorisation group or for the user's whole list. The list is chosen by the
    /// group id passed to the constructor and drawn from lists cached on the shared DataManager.
    /// </summary>
    public class UserAuthorisations : MenuContainerPage
    {
        /// <summary>
        /// Shared state for the page. The load chain writes its results here: l_MultiAuthGroups,
        /// l_MultiAuths, l_UserAssigns, l_ResourceIdsViewed and l_MultiAuthResourceConfig. The
        /// toggle handlers read l_UserAssigns and change its entries in place.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Placed in the same grid cell as the list and hidden at first. This page only hands it to
        /// DrawUserAuthsList.
        /// </summary>
        private FontLabel lbl_NoAuthorisationsMsg;
        /// <summary>
        /// Column header over the self-authorise checkboxes, created at Opacity 0. It is only built
        /// for the non-"Root" header, so in every other case it stays null when passed to
        /// DrawUserAuthsList.
        /// </summary>
        private FontLabel lbl_Authorise;
        /// <summary>
        /// Column header over the N/A checkboxes. Like lbl_Authorise, it starts at Opacity 0 and is
        /// null unless the staff-name header was built.
        /// </summary>
        private FontLabel lbl_NA;
        /// <summary>
        /// Shows the user's first name and surname. It is null when the nav-button header is used
        /// or no MultiUser is set.
        /// </summary>
        private FontLabel lbl_Name;
        /// <summary>
        /// Spinner in the content row. Only the main-thread rendering steps hide it and stop it.
        /// </summary>
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Owning page. The load steps store the evidence-required configuration and the HIT
        /// criteria links on it.
        /// </summary>
        private AuthorisationsPage s_ParentPage;
        /// <summary>
        /// Holds the rendered DrawUserAuthsList. It is cleared before each render so a second load
        /// does not stack a second list.
        /// </summary>
        private StackLayout sl_Authorisations;
        /// <summary>
        /// Kept as a field so the second column of the dropdown grid can be reached after
        /// construction.
        /// </summary>
        private ColumnDefinition cd_ProfileBtnCol;

        //this is the list of Generic_Configuration ids that need to be excluded from the user's view
        private List<Generic_Configuration> l_ExcludeAuthGroups = new List<Generic_Configuration>();

        //this is the list of auth assigns that need to be excluded from the user's view
        private List<Authorisations> l_ExludeAuthAssigns = new List<Authorisations>();
        /// <summary>
        /// Zero means no group filter, so the list is built by removing excluded authorisations. A
        /// positive value limits the list to that group's authorisations.
        /// </summary>
        private int i_AuthGroupId = 0;
        /// <summary>
        /// When this is "Root", the header is the navigation buttons; any other value shows the
        /// staff-name row.
        /// </summary>
        private string s_ParentGroupId = "";

        /// <summary>
        /// base(false) is passed to MenuContainerPage. AuthGroupID defaults to 0, which selects the
        /// unfiltered list.
        /// </summary>
        public UserAuthorisations(DataManager dataManager, AuthorisationsPage ParentPage, string s_ParentGroup, string s_Name, int AuthGroupID = 0) : base(false)
        {
            this.Title = s_Name;

            this.DataManager = dataManager;
            s_ParentGroupId = s_ParentGroup;
            s_ParentPage = ParentPage;
            // Only positive ids are kept. For example, AuthGroupID -3 leaves i_AuthGroupId at 0,
            // so the page shows the exclusion-filtered list.
            if (AuthGroupID > 0)
            {
                i_AuthGroupId = AuthGroupID;
            }
            // The page and both inner grids take the same background option, so no seams show
            // between them.
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Padding = 0;

            // Both navigation-bar settings come from DataManager.Options and are applied before
            // the content is built.
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);

            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            Grid mainGrid = new Grid() { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = this.DataManager.Options.PageBackground, Padding = 0 };
            // Row 0 is sized to its content, for the header. It collapses to nothing when no
            // header is added.
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // Row 1 takes all remaining height. The spinner, the list and the empty-list label all
            // sit in it.
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The header is added only when a multi user is set. The data calls later read
            // MultiUser.MultiId and MultiUserId regardless of this check.
            if (DataManager.MultiUser != null)
            {
                // This is an exact, case-sensitive string comparison, so "root" takes the
                // staff-name branch.
                if (s_ParentGroupId == "Root")
                {
                    // Added without a row or column, so it lands in row 0, column 0 as
                    // Children[0]. ScrollNavButtonIntoView depends on that position.
                    mainGrid.Children.Add(new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.UserAuthorisations));
                }
                else
                {
                    // One-row header grid. Column 0 is star-sized, and columns 1 and 2 are fixed
                    // at 40 and 60 units to line up over the checkbox columns.
                    Grid gridStaff = new Grid();
                    gridStaff.HeightRequest = 20;
                    gridStaff.Padding = new Thickness(5, 10, 5, 10);
                    gridStaff.ColumnSpacing = 5;
                    gridStaff.HorizontalOptions = LayoutOptions.FillAndExpand;
                    gridStaff.VerticalOptions = LayoutOptions.Center;
                    gridStaff.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    gridStaff.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
                    gridStaff.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                    gridStaff.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                    // The name is built as Firstname + " " + Surname. If both are empty, the label
                    // shows a single space.
                    lbl_Name = new FontLabel()
                    {
                        Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                        FontSize = 14,
                        TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dataManager.Options.TextFamily
                    };

                    // The header labels start at Opacity 0 rather than IsVisible false, so they
                    // keep their space in the row while unseen.
                    lbl_NA = new FontLabel()
                    {
                        Text = "N/A",
                        Opacity = 0,
                        FontSize = 11,
                        TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dataManager.Options.TextFamily
                    };

                    lbl_Authorise = new FontLabel()
                    {
                        Text = "Authorise",
                        Opacity = 0,
                        FontSize = 11,
                        TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dataManager.Options.TextFamily
                    };

                    // The name spans all three columns so it centres across the full width. The
                    // N/A and Authorise labels then sit over columns 1 and 2 on the same row.
                    gridStaff.Children.Add(lbl_Name, 0, 0);
                    Grid.SetColumnSpan(lbl_Name, 3);
                    gridStaff.Children.Add(lbl_NA, 1, 0);
                    gridStaff.Children.Add(lbl_Authorise, 2, 0);

                    // Added without a row argument, so it occupies row 0 of mainGrid.
                    mainGrid.Children.Add(gridStaff);
                }
            }


            // Row 0 holds the scrolling list and takes the remaining height. Row 1 is auto-sized
            // and has nothing placed in it.
            Grid authGrid = new Grid() { RowSpacing = 0 };
            authGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            authGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Two-column grid with 7 units of padding and 10 between columns. At a width of 300,
            // 300 − 14 − 10 = 276 units are left, split 184/92 by the 2:1 star widths.
            Grid gridDropdowns = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = this.DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            gridDropdowns.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            this.cd_ProfileBtnCol = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
            // The second column is the one kept as cd_ProfileBtnCol.
            gridDropdowns.ColumnDefinitions.Add(cd_ProfileBtnCol);

            ///////////////////////////
            //Authorisations Layout
            ///////////////////////////
            {
                //Authorisation Groups holds all the authorisations that we need

                this.sl_Authorisations = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 3 };
                // The stack is wrapped in a scroll view so long lists scroll. The 1-unit top and
                // bottom padding keeps the first and last rows off the edges.
                ScrollView authScroll = new ScrollView()
                {
                    Content = sl_Authorisations,
                    Padding = new Thickness(0, 1)
                };

                authGrid.Children.Add(authScroll, 0, 0);

                // The spinner starts visible and running. It is added to row 1 before authGrid, so
                // the list grid is layered above it, and until rows are added the spinner shows
                // through.
                this.ai_Loading = new ActivityIndicator() { Color = this.DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                mainGrid.Children.Add(this.ai_Loading, 0, 1);
                mainGrid.Children.Add(authGrid, 0, 1);
                this.lbl_NoAuthorisationsMsg = new FontLabel()
                {
                    Text = "No Authorisations",
                    IsVisible = false,
                    FontSize = 16,
                    TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dataManager.Options.TextFamilyBold
                };
                // Added last, so it is the top layer in row 1. It starts hidden.
                mainGrid.Children.Add(this.lbl_NoAuthorisationsMsg, 0, 1);

                // Content is set before any data call, so the page shows the spinner straight
                // away.
                this.Content = mainGrid;
            }


            // First call of the load. It reads configuration rows using the fixed table id, key id
            // and Value "1" shown here. The Parent_Id of each returned row is treated as an
            // authorisation group to exclude.
            dataManager.DataAccess.CallProcedure(
                dataManager.SessionId,
                "Get_Generic_Configuration",
                new List<Param>() {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", 44),
                    new Param("Generic_Configuration_Key_Id", 946),
                    new Param("Parent_Id", null),
                    new Param("Value", "1")
                },
                (ar) =>
                {
                    // Any exception from reading these results, or from starting the next call, is
                    // caught here, and the load goes no further.
                    try
                    {
                        // Stored on the page rather than on DataManager, so each page instance
                        // fetches its own exclusion list.
                        this.l_ExcludeAuthGroups = dataManager.DataAccess.GetList<Generic_Configuration>(ar);
                        // A copy is made and emptied, so the AuthorisationId id list goes out with
                        // no ids. Only the group ids then filter Get_Authorisations.
                        List<Generic_Configuration> l_Cleared = this.l_ExcludeAuthGroups.ToList();
                        l_Cleared.Clear();
                        // Fetches the authorisations inside the excluded groups. For example,
                        // config rows with Parent_Id 7 and 9 send AuthorisationGroupId as the id
                        // list [7, 9].
                        this.DataManager.DataAccess.CallProcedure(
                            this.DataManager.SessionId,
                            "Get_Authorisations",
                            new List<Param>() {
                                new Param("AuthorisationId", "idlist", l_Cleared.Select(s => (object)s.Parent_Id).ToArray(), "Input"),
                                new Param("AuthorisationGroupId", "idlist", this.l_ExcludeAuthGroups.Select(s => (object)s.Parent_Id).ToArray(), "Input")
                            },
                            (res3) =>
                            {
                                // These authorisations are removed from the user's assignments
                                // later, in the unfiltered branch.
                                this.l_ExludeAuthAssigns = this.DataManager.DataAccess.GetList<Authorisations>(res3);
                                // The flag becomes true only at the end of the full chain. Once
                                // any page has finished it, later pages skip reloading groups,
                                // authorisations and assignments and reuse the lists cached on
                                // DataManager.
                                if (this.DataManager.b_AuthResourcesCalled == false)
                                {
                                    // Full chain. It starts with the user's authorisation groups,
                                    // with Expired set to true, and continues in
                                    // GetAuthorisationGroupsCompleted.
                                    this.DataManager.DataAccess.CallProcedure(
                                        this.DataManager.SessionId,
                                        "GetAuthorisationGroupsByMultiId",
                                        new List<Param>() {
                                    new Param("MultiId", this.DataManager.MultiUser.MultiId),
                                    new Param("Expired", true)
                                        },
                                        GetAuthorisationGroupsCompleted
                                   );
                                }
                                else
                                {
                                    // Short path. Only the evidence-required list and the HIT
                                    // criteria links are refreshed, because the cached lists are
                                    // already on DataManager.
                                    this.DataManager.DataAccess.CallProcedure(
                                        this.DataManager.SessionId,
                                        "Get_Evidence_Required_Auths",
                                        new List<Param>() {
                                    new Param("MultiId", dataManager.MultiUser.MultiId)
                                        },
                                        (res) =>
                                        {
                                            // Stored on the parent page so it is shared with the
                                            // other pages under the same AuthorisationsPage.
                                            this.s_ParentPage.l_ResourceNeedUpload = this.DataManager.DataAccess.GetList<Generic_Configuration>(res);

                                            this.DataManager.DataAccess.CallProcedure(
                                                this.DataManager.SessionId,
                                                "Get_HIT_Criteria_Links",
                                                new List<Param>()
                                                {
                                                    new Param("MultiUserId",dataManager.MultiUser.MultiUserId)
                                                },
                                                (res2) =>
                                                {
                                                    // The second evidence list is also kept on the
                                                    // parent page. After this, all data for rendering is
                                                    // ready.
                                                    this.s_ParentPage.l_AuthEvidence = this.DataManager.DataAccess.GetList<GenericLink>(res2);
                                                    // Declared outside the main-thread lambda. The
                                                    // unfiltered branch fills it inside that lambda.
                                                    List<AuthorisationsAssign_View> l_TempListExclude = new List<AuthorisationsAssign_View>();
                                                    // The layout is only changed on the main thread
                                                    // because the procedure callbacks may arrive on
                                                    // another thread.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        // Clearing first means a reload replaces the list
                                                        // instead of adding a second one.
                                                        sl_Authorisations.Children.Clear();
                                                        if (this.i_AuthGroupId > 0)
                                                        {
                                                            // Selects the cached groups whose id matches this
                                                            // page's group. Their ids become the
                                                            // AuthorisationGroupId list, while the
                                                            // AuthorisationId list is sent empty.
                                                            List<AuthorisationGroups> l_TempLook = this.DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == this.i_AuthGroupId).ToList();
                                                            List<AuthorisationGroups> l_Testing = new List<AuthorisationGroups>();
                                                            l_Testing.Clear();

                                                            // A further round trip fetches the authorisations in
                                                            // the selected group. The spinner is hidden as soon
                                                            // as this request is started, not when its rows
                                                            // arrive.
                                                            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Authorisations",
                                                                new List<Param>(){
                            new Param("AuthorisationId","idlist",l_Testing.Select(s=> (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),"Input"),
                            new Param("AuthorisationGroupId","idlist",l_TempLook.Select(s=> (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),"Input")
                            }, (result) =>
                                                             {
                                                                 // Failures in this callback are caught locally and
                                                                 // are not sent to GenericFaultHandling, so the list
                                                                 // stays empty.
                                                                 try
                                                                 {
                                                                     // Each authorisation is mapped to all of the user's
                                                                     // assignments for it. For example, if authorisations
                                                                     // 10 and 11 are returned and the user has two
                                                                     // assignments for 10 and none for 11, the result
                                                                     // holds two entries.
                                                                     List<Authorisations> l = this.DataManager.DataAccess.GetList<Authorisations>(result);
                                                                     List<AuthorisationsAssign_View> l_TempAssigns = new List<AuthorisationsAssign_View>();

                                                                     foreach (Authorisations aa in l)
                                                                     {
                                                                         l_TempAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.AuthorisationId == aa.AuthorisationId).ToList());
                                                                     }

                                                                     // The callback may run off the main thread, so
                                                                     // adding the view is posted back to it.
                                                                     Device.BeginInvokeOnMainThread(() =>
                                                                     {
                                                                         // The parent group id is passed for both group
                                                                         // parameters of DrawUserAuthsList. The dependency
                                                                         // list is always empty here.
                                                                         sl_Authorisations.Children.Add(
                                                                     new DrawUserAuthsList(
                                                                     this.DataManager,
                                                                     l_TempAssigns,
                                                                     this.s_ParentGroupId,
                                                                     this.s_ParentGroupId,
                                                                     this.sl_Authorisations,
                                                                     this.lbl_NoAuthorisationsMsg,
                                                                     this.lbl_Name,
                                                                     this.lbl_NA,
                                                                     this.lbl_Authorise,
                                                                     s_ParentPage,
                                                                     new List<Generic_Dependency>()
                                                                     ));
                                                                     });
                                                                 }
                                                                 catch (Exception ex)
                                                                 {
                                                             ex.ToString();
                                                                 }
                                                             });
                                                        }
                                                        else
                                                        {
                                                            // This is a copy, so removing entries leaves
                                                            // DataManager.l_UserAssigns untouched for the toggle
                                                            // handlers.
                                                            l_TempListExclude = this.DataManager.l_UserAssigns.ToList();
                                                            foreach (Authorisations aav_Rem in this.l_ExludeAuthAssigns)
                                                            {
                                                                // Only the first assignment that matches each
                                                                // excluded authorisation is removed. If the user
                                                                // holds two assignments for one excluded
                                                                // authorisation that appears once, one assignment
                                                                // stays.
                                                                AuthorisationsAssign_View aav_Rem2 = l_TempListExclude.FirstOrDefault(f => f.AuthorisationId == aav_Rem.AuthorisationId);
                                                                if (aav_Rem2 != null)
                                                                {
                                                                    l_TempListExclude.Remove(aav_Rem2);
                                                                }
                                                            }

                                                            // This uses the constructor's s_ParentGroup,
                                                            // captured by the lambda. It holds the same value as
                                                            // the s_ParentGroupId field.
                                                            this.sl_Authorisations.Children.Add(
                                                                    new DrawUserAuthsList(
                                                                    this.DataManager,
                                                                    l_TempListExclude,
                                                                    s_ParentGroup,
                                                                    this.s_ParentGroupId,
                                                                    this.sl_Authorisations,
                                                                    this.lbl_NoAuthorisationsMsg,
                                                                    this.lbl_Name,
                                                                    this.lbl_NA,
                                                                    this.lbl_Authorise,
                                                                    s_ParentPage,
                                                                    new List<Generic_Dependency>()
                                                                    ));
                                                        }
                                                        // In the unfiltered branch the list is already
                                                        // added, so hiding the spinner here follows the
                                                        // render.
                                                        this.ai_Loading.IsVisible = false;
                                                        ai_Loading.IsRunning = false;
                                                    });
                                                });
                                        });
                                }
                            });
                    }
                    catch (Exception ex_)
                    {
                    }
                });
        }

        /// <summary>
        /// Runs only when the nav-button header is the first child of the root grid, which happens
        /// only when the parent group is "Root". The device width is passed on unchanged.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)this.Content).Children[0] is AuthorisationsNavButtons)
            {
                ((AuthorisationsNavButtons)((Grid)this.Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// First step of the full chain. It replaces DataManager's cached group list, which the
        /// group-filtered branch later searches by AuthorisationGroupId.
        /// </summary>
        private void GetAuthorisationGroupsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);
                if (this.i_AuthGroupId != 0)
                {
                    List<AuthorisationGroups> l1 = DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == this.i_AuthGroupId).ToList();
                }

                // Chains to the user's authorisations. Each step only starts the next call once
                // its own results are stored.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsByMultiId",
                    new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                    },

                    this.GetAuthorisationsCompleted
                );
            }
            catch (System.Exception ex)
            {
                // A failure at any step goes to GenericFaultHandling and ends the chain. The flag
                // stays false and the spinner stays visible.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Second step. It caches every authorisation for the multi id, then requests the user's
        /// assignment views.
        /// </summary>
        private void GetAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);

                // Assignment views are keyed by MultiUserId, while the earlier calls used MultiId.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationAssignViews",
                    new List<Param>() {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                    },

                    GetUserAuthorisationsCompleted
                );
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Third step. It caches the assignment views that the render and both toggle handlers
        /// depend on.
        /// </summary>
        private void GetUserAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                // Replacing this list drops any in-place edits made by the toggle handlers before
                // this load.
                DataManager.l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);


                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserResourcesViewed",
                    new List<Param>() {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                    },

                    this.GetMultiUserResourcesViewedCompleted
                );
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Fourth step. It caches the resources the user has viewed, then asks for the
        /// authorisations' resource configuration.
        /// </summary>
        private void GetMultiUserResourcesViewedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsResourceConfigByMultiId",
                    new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                    },

                    this.GetAuthorisationsResourceConfigByMultiIdCompleted
                );
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Last step of the full chain. It caches the resource configuration, then runs the same
        /// evidence, links and render sequence as the constructor's short path.
        /// </summary>
        private void GetAuthorisationsResourceConfigByMultiIdCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result);

                DataManager.DataAccess.CallProcedure(
                    DataManager.SessionId,
                    "Get_Evidence_Required_Auths",
                    new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                    },
                    (res) =>
                    {
                        // Written to the parent page, as in the short path, so both paths leave it
                        // in the same state.
                        this.s_ParentPage.l_ResourceNeedUpload = this.DataManager.DataAccess.GetList<Generic_Configuration>(res);

                        this.DataManager.DataAccess.CallProcedure(
                            this.DataManager.SessionId,
                            "Get_HIT_Criteria_Links",
                            new List<Param>()
                            {
                                new Param("MultiUserId",DataManager.MultiUser.MultiUserId)
                            },
                            (res2) =>
                            {
                                this.s_ParentPage.l_AuthEvidence = this.DataManager.DataAccess.GetList<GenericLink>(res2);

                                // Set before the render is posted. From now on, any new page takes
                                // the short path and reuses the cached lists.
                                this.DataManager.b_AuthResourcesCalled = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    sl_Authorisations.Children.Clear();
                                    // Same group-filtered render as in the constructor. Here the
                                    // authorisations callback has no try/catch of its own.
                                    if (this.i_AuthGroupId > 0)
                                    {
                                        List<AuthorisationGroups> l_TempLook = this.DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == this.i_AuthGroupId).ToList();
                                        List<AuthorisationGroups> l_Testing = new List<AuthorisationGroups>();
                                        l_Testing.Clear();

                                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Authorisations",
                                            new List<Param>(){
                                        new Param("AuthorisationId","idlist",l_Testing.Select(s=> (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),"Input"),
                                        new Param("AuthorisationGroupId","idlist",l_TempLook.Select(s=> (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),"Input")
                                        }, (res3) =>
                                                     {
                                                         // Authorisations in the selected group are turned
                                                         // into the user's matching assignments. Empty
                                                         // results give an empty list to DrawUserAuthsList.
                                                         List<Authorisations> l = this.DataManager.DataAccess.GetList<Authorisations>(res3);
                                                         List<AuthorisationsAssign_View> l_TempAssigns = new List<AuthorisationsAssign_View>();

                                                         foreach (Authorisations aa in l)
                                                         {
                                                             l_TempAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.AuthorisationId == aa.AuthorisationId).ToList());
                                                         }

                                                         Device.BeginInvokeOnMainThread(() =>
                                                         {
                                                             sl_Authorisations.Children.Add(
                                                         new DrawUserAuthsList(
                                                         this.DataManager,
                                                         l_TempAssigns,
                                                         this.s_ParentGroupId,
                                                         this.s_ParentGroupId,
                                                         this.sl_Authorisations,
                                                         this.lbl_NoAuthorisationsMsg,
                                                         this.lbl_Name,
                                                         this.lbl_NA,
                                                         this.lbl_Authorise,
                                                         s_ParentPage,
                                                         new List<Generic_Dependency>()
                                                         ));
                                                         });
                                                     });
                                    }
                                    else
                                    {
                                        // Copy of the cached assignments, minus the first match
                                        // for each excluded authorisation, as in the constructor's
                                        // branch.
                                        List<AuthorisationsAssign_View> l_TempListExclude = this.DataManager.l_UserAssigns.ToList();
                                        foreach (Authorisations aav_Rem in this.l_ExludeAuthAssigns)
                                        {
                                            AuthorisationsAssign_View aav_Rem2 = l_TempListExclude.FirstOrDefault(f => f.AuthorisationId == aav_Rem.AuthorisationId);
                                            if (aav_Rem2 != null)
                                            {
                                                l_TempListExclude.Remove(aav_Rem2);
                                            }
                                        }

                                        this.sl_Authorisations.Children.Add(
                                                new DrawUserAuthsList(
                                                this.DataManager,
                                                l_TempListExclude,
                                                this.s_ParentGroupId,
                                                this.s_ParentGroupId,
                                                this.sl_Authorisations,
                                                this.lbl_NoAuthorisationsMsg,
                                                this.lbl_Name,
                                                this.lbl_NA,
                                                this.lbl_Authorise,
                                                s_ParentPage,
                                                new List<Generic_Dependency>()
                                                ));
                                    }
                                    // As in the constructor, the spinner is hidden here even when
                                    // the group branch has only started its request.
                                    this.ai_Loading.IsVisible = false;
                                    ai_Loading.IsRunning = false;
                                });
                            });
                    });
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// The checkbox ClassId holds the assignment id as text. Its N/A partner in the same Grid
        /// has the ClassId "NA" plus that id, for example "NA15" for "15".
        /// </summary>
        private void SelfAuthToggled(object sender, EventArgs e)
        {
            Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
            Grid parent = (Grid)sw.Parent;
            Bravatec.Xamarin.Forms.Controls.Checkbox ncb = (Bravatec.Xamarin.Forms.Controls.Checkbox)parent.Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox && f.ClassId == "NA" + sw.ClassId);
            if (ncb != null)
            {
                // Self-authorising and N/A exclude each other, so checking this box clears the
                // partner. Unchecking it leaves N/A alone.
                if (sw.IsChecked)
                {
                    ncb.IsChecked = false;
                }
            }
            // Stays null unless the assignment allows comments, so null is what the procedures
            // receive when comments are off.
            string comments = null;

            // Single needs exactly one assignment whose id text equals the ClassId, and throws if
            // there are none or several.
            AuthorisationsAssign_View aa_Toggled = DataManager.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId);
            // AllowComments values 2 and 3 read the comment text. Null or any other value skips
            // the editor lookup.
            if (aa_Toggled.AllowComments != null && new int[] { 2, 3 }.Contains(aa_Toggled.AllowComments.Value))
            {
                // Looks for a StackLayout sharing the checkbox's ClassId in the same Grid, then an
                // EditorAutoHeight with that ClassId inside it. If either is missing, the casts or
                // the member access throw.
                comments = ((EditorAutoHeight)((StackLayout)parent.Children.FirstOrDefault(f => f is StackLayout && f.ClassId == sw.ClassId)).Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == sw.ClassId)).Text;
            }

            // The checked state picks the procedure. Both send the same three parameters and share
            // SelfAuthorisationCompleted.
            if (sw.IsChecked)
            {
                this.DataManager.DataAccess.CallProcedure(
                    this.DataManager.SessionId,
                    "SelfAuthorisation",
                    new List<Param>() {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                    new Param("Comments", comments)
                    },
                    this.SelfAuthorisationCompleted
                );
            }
            else
            {
                this.DataManager.DataAccess.CallProcedure(
                this.DataManager.SessionId,
                "CancelSelfAuthorisation",
                new List<Param>() {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                    new Param("Comments", comments)
                    },
                this.SelfAuthorisationCompleted
            );
            }

            // The cache is updated straight after the request starts, without waiting for the
            // server. The entry found is the same one located by the earlier id match.
            AuthorisationsAssign_View a = this.DataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);
            if (a != null)
            {
                if (sw.IsChecked)
                {
                    // Uses the device's local time as the self-authorisation date.
                    a.SelfAuthDate = DateTime.Now;
                }
                else
                {
                    a.SelfAuthDate = null;
                }
                // The comment is overwritten either way, so unchecking with comments off clears
                // the cached text to null.
                a.EmployeeComments = comments;

                if (sw.IsChecked)
                {
                    // The local copy mirrors the cleared N/A checkbox.
                    a.NA = null;
                }
            }
        }

        /// <summary>
        /// The sender's ClassId is "NA" plus the assignment id. Substring(2) strips the prefix, so
        /// "NA15" finds the self-authorise checkbox "15" and assignment 15.
        /// </summary>
        private void NAToggled(object sender, EventArgs e)
        {
            Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
            // Single needs exactly one matching checkbox in the parent Grid, and throws if the
            // self-authorise box is absent or duplicated.
            Bravatec.Xamarin.Forms.Controls.Checkbox sw2 = (Bravatec.Xamarin.Forms.Controls.Checkbox)((Grid)sw.Parent).Children.Single(s => s is Bravatec.Xamarin.Forms.Controls.Checkbox && s.ClassId == sw.ClassId.Substring(2));
            if (sw.IsChecked)
            {
                // Marking N/A clears self-authorisation. Unmarking leaves the other checkbox as it
                // is.
                sw2.IsChecked = false;
            }
            AuthorisationsAssign_View aa_Toggled = this.DataManager.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId.Substring(2));

            // MarkAuthorisationAsNA and UnMarkAuthorisationAsNA both complete in
            // UnMarkAuthorisationCompleted.
            if (sw.IsChecked)
            {
                this.DataManager.DataAccess.CallProcedure(
                    this.DataManager.SessionId,
                    "MarkAuthorisationAsNA",
                    new List<Param>() {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)
                    },
                    this.UnMarkAuthorisationCompleted
                );
            }
            else
            {
                this.DataManager.DataAccess.CallProcedure(
                    this.DataManager.SessionId,
                    "UnMarkAuthorisationAsNA",
                    new List<Param>() {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)
                    },
                    this.UnMarkAuthorisationCompleted
                );
            }

            // The cached entry is changed in place right away, the same way SelfAuthToggled does
            // it.
            AuthorisationsAssign_View a = this.DataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);
            if (a != null)
            {
                // Checking N/A drops the local self-authorisation date. Unchecking leaves that
                // date as it is.
                if (sw.IsChecked)
                {
                    a.SelfAuthDate = null;
                }

                // NA becomes 1 when checked and 0 when unchecked. SelfAuthToggled sets it to null
                // on self-authorise, so all three values can occur.
                if (sw.IsChecked)
                {
                    a.NA = 1;
                }
                else
                {
                    a.NA = 0;
                }
            }
        }

        /// <summary>
        /// Reads the StringResult. Any exception while reading it goes to GenericFaultHandling.
        /// </summary>
        private void UpdateAuthorisationAssignEmployeeCommentsCompleted(IAsyncResult result)
        {
            try
            {
                var comments = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Completion for both SelfAuthorisation and CancelSelfAuthorisation. The cached assignment
        /// was already updated when the call started, so a failure here leaves that local change in
        /// place.
        /// </summary>
        private void SelfAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                var selfauth = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Completion for both MarkAuthorisationAsNA and UnMarkAuthorisationAsNA. As with
        /// self-authorisation, the local NA value was set before this runs.
        /// </summary>
        private void UnMarkAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                var am = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (System.Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}

/*
 * Shows a scrollable list of the current multi-user's authorisation assignments, on a page that
 * belongs to an AuthsV2Main parent. The constructor builds the layout and starts a chain of remote
 * procedure calls. Each completion callback stores its result list on the shared DataManager, or
 * on the parent page for evidence and links, and then issues the next call. The steps therefore
 * run in a fixed order: authorisations, assignments, viewed resources, resource config, evidence
 * required, criteria links. At the end, on the main thread, the list is rebuilt either for one
 * authorisation group or from all assignments less the excluded ones. Further callback methods
 * start related chains, and two of them join the main chain part way through.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Plugin.Calendars.Abstractions;

using Xamarin.Forms;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class AuthsV2User : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
        /// <summary>
        /// Shared data and service holder, set once in the constructor. Every call and every result
        /// list in this page goes through it.
        /// </summary>
        private DataManager DataManager { get; set; }

        /// <summary>
        /// Configuration rows filled by the callback inside GetExcludeAuths. Starts as an empty
        /// list, so it is never null before that call returns.
        /// </summary>
        private List<Generic_Configuration> l_ExcludeAuthGroups = new List<Generic_Configuration>();
        private FontLabel lbl_NoAuthorisationsMsg;
        private FontLabel lbl_Authorise;
        private FontLabel lbl_NA;
        private FontLabel lbl_Name;
        private ActivityIndicator ai_Loading;

        private AuthsV2Main s_ParentPage;
        private StackLayout sl_Authorisations;
        private ColumnDefinition cd_ProfileBtnCol;
        /// <summary>
        /// Id of the parent group. It is passed unchanged, in two argument positions, to each
        /// DrawUserAuthsV2List built here.
        /// </summary>
        private String s_ParentGroupId = "";
        /// <summary>
        /// Zero means no group filter. A positive value makes the final callback load only the
        /// authorisations of that group.
        /// </summary>
        private int i_AuthGroupId;
        /// <summary>
        /// For each Authorisations entry here, the full-list branch removes the first assignment
        /// with the same AuthorisationId. It starts empty, and while empty nothing is removed.
        /// </summary>
        private List<Authorisations> l_ExludeAuthAssigns = new List<Authorisations>();


        /// <summary>
        /// AuthGroupID defaults to 0. The page title comes from s_Name, and ParentPage receives the
        /// evidence and link lists fetched later.
        /// </summary>
        public AuthsV2User(DataManager dataManager, AuthsV2Main ParentPage, String s_ParentGroup, String s_Name, int AuthGroupID = 0)
            : base(false)
        {
            Title = s_Name;
            DataManager = dataManager;

            s_ParentGroupId = s_ParentGroup;
            s_ParentPage = ParentPage;

            // Only positive ids are kept. Zero or a negative value leaves i_AuthGroupId at 0,
            // which later selects the unfiltered branch.
            if (AuthGroupID > 0)
            {
                i_AuthGroupId = AuthGroupID;
            }
            #region ------Properties------

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            // Back button and navigation bar visibility follow the shared options, not this page.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            #endregion---------------------

            #region ------Main Grid------
            // Row 0 sizes to its content (the nav buttons, when present). Row 1 takes all
            // remaining height and holds the loader, the results and the empty message stacked on
            // each other.
            Grid GridBody = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                }
            };


            /* MULTI-LEVELED NAV BUTTONS RIGHT UNDER TOOLBAR */
            if (DataManager.MultiUser != null)
                GridBody.Children.Add(
                    new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.UserAuthorisations)

                    );

            // Only row 0 (star height) is used below, so the scroll view fills the grid. The Auto
            // row stays at zero height while empty.
            Grid authResultsGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition(){Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition(){ Height = new GridLength(1, GridUnitType.Auto)}
                }
            };

            // With Padding 7 and ColumnSpacing 10, a 300-wide grid leaves 276 for the columns. The
            // 2:1 star split then gives 184 and 92.
            Grid authHeaderGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = DataManager.Options.PageBackground, Padding = 7, RowSpacing = 0, ColumnSpacing = 10
            };

            authHeaderGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) }
                );

            // The second header column is kept in a field rather than a local, so it can be
            // reached after construction.
            cd_ProfileBtnCol =
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
            authHeaderGrid.ColumnDefinitions.Add(
                cd_ProfileBtnCol
                );



            // Container that the final callbacks clear and refill with one DrawUserAuthsV2List. It
            // is also passed into that list.
            sl_Authorisations = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            // Scrolling wraps the stack so a long list of assignments stays reachable. The 1-unit
            // vertical padding keeps the first and last rows off the edges.
            ScrollView sView = new ScrollView()
            {
                Content = sl_Authorisations,
                Padding = new Thickness(0, 1)
            };


            // Row 0, column 0 of the results grid is its star-height row.
            authResultsGrid.Children.Add(sView, 0, 0);

            // Visible and running from the start. It is hidden only at the end of the
            // resource-config callback.
            ai_Loading =
                                new ActivityIndicator
                                {
                                    Color = DataManager.Options.ActivityIndicatorColor,
                                    IsVisible = true,
                                    IsRunning = true,
                                    WidthRequest = 30,
                                    HeightRequest = 30,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center
                                };

            // The loader, the results grid and the empty message all sit in row 1, column 0 and
            // overlap. Children added later are drawn over earlier ones.
            GridBody
                    .Children
                    .Add(ai_Loading,
                        0,
                        1);

            GridBody
                    .Children
                    .Add(authResultsGrid,
                        0,
                        1);

            // Starts hidden. It is handed to DrawUserAuthsV2List, which receives the container and
            // the label together.
            lbl_NoAuthorisationsMsg = new FontLabel()
            {
                Text = "No Authorisations",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamilyBold
            };

            GridBody
                    .Children
                        .Add(
                            lbl_NoAuthorisationsMsg,
                            0,
                            1
                        );


            #endregion------------------------



            // Content must be the Grid, because ScrollNavButtonIntoView casts Content to Grid.
            Content = GridBody;


            // DataManager.MultiUser must be set here. Otherwise reading MultiId inside
            // GetMultiAuths throws, and since that method has no try block the exception leaves
            // the constructor.
            GetMultiAuths();


        }

        /// <summary>
        /// Forwards deviceWidth to the nav buttons so they can scroll themselves into view after a
        /// delay.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // The nav buttons are child 0 only when MultiUser was non-null at construction.
            // Otherwise child 0 is the loader, the type test fails and nothing happens.
            if (((Grid)Content).Children[0] is AuthorisationsNavButtons)
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
        }


        /// <summary>
        /// Completion of the group request made by GetMultiAuthGroups. It stores the groups and
        /// then joins the main chain by requesting authorisations, which GetAuthorisationsCompleted
        /// handles.
        /// </summary>
        private void GetAuthorisationGroupsCompleted(IAsyncResult result)
        {
            try
            {

                // The group list goes on the shared DataManager. The group branch of the final
                // callback reads it from there.
                this.DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);

                if (i_AuthGroupId != 0)
                {
                    var authGroups = DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == i_AuthGroupId).ToList();
                }

                DataManager
                    .DataAccess
                    .CallProcedure
                    (
                        DataManager.SessionId,
                        "GetAuthorisationsByMultiId",
                    new List<Param>{
                                        new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                                   },
                        GetAuthorisationsCompleted
                    );
            }
            catch (Exception ex)
            {
                // Any exception raised while reading the result or issuing the next call is passed
                // to the shared fault handler, so the chain stops at this step.
                DataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Second step of the main chain, reached from GetMultiAuths or
        /// GetAuthorisationGroupsCompleted. It stores all authorisations for the multi id, then
        /// asks for this user's assignment views.
        /// </summary>
        private void GetAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                // Replaces the shared list outright, so results from an earlier page instance are
                // overwritten rather than merged.
                this.DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);

                DataManager
                    .DataAccess
                    .CallProcedure
                    (
                        DataManager.SessionId,
                        "GetAuthorisationAssignViews",
                        new List<Param>{
                                        new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                   },
                        GetUserAuthorisationsCompleted
                    );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the user's assignment views. These are the rows shown in the list. It then
        /// requests the resources this user has viewed.
        /// </summary>
        private void GetUserAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                // Both final branches filter from this shared list, so it must be loaded before
                // the resource-config callback draws.
                this.DataManager.l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);

                DataManager
                    .DataAccess
                    .CallProcedure
                    (
                        DataManager.SessionId,
                        "GetMultiUserResourcesViewed",
                        new List<Param>{
                                            new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                       },
                        GetMultiUserResourcesViewedCompleted
                    );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the ids of viewed resources and moves on to the per-multi resource configuration.
        /// That last step is shared by the main chain and GetResourceConfig.
        /// </summary>
        private void GetMultiUserResourcesViewedCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result);

                DataManager
                    .DataAccess
                    .CallProcedure
                    (
                        DataManager.SessionId,
                        "GetAuthorisationsResourceConfigByMultiId",
                        new List<Param>{
                                        new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                                   },
                        GetAuthorisationsResourceConfigByMultiIdCompleted
                    );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Final step of both chains. It stores the resource config and fetches evidence required
        /// and then criteria links, each nested in the previous callback. Only then does it rebuild
        /// the list on the main thread.
        /// </summary>
        private void GetAuthorisationsResourceConfigByMultiIdCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result);

                // now get evidence required
                DataManager
                    .DataAccess
                    .CallProcedure
                    (
                        DataManager.SessionId,
                        "Get_Evidence_Required_Auths",
                    new List<Param>{
                                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                               },
                        res =>
                        {

                        // Evidence-required rows are kept on the parent page, not on DataManager.
                        s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res);

                        DataManager
                        .DataAccess
                        .CallProcedure
                        (
                        DataManager.SessionId,
                        "Get_HIT_Criteria_Links",
                        new List<Param>{
                                        new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                   },
                            res2 =>
                            {
                                // now get HIT Links
                                s_ParentPage.l_AuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2);

                            // Set only after every list in the chain has been loaded. It marks
                            // that state on the shared DataManager.
                            this.DataManager.b_AuthResourcesCalled = true;

                            // The callback may not run on the UI thread, so clearing and adding
                            // views is queued to the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ((StackLayout)sl_Authorisations).Children.Clear();
                                // Group branch: shows only assignments for authorisations in the
                                // chosen group, fetched with a further call.
                                if (i_AuthGroupId > 0)
                                {
                                    // Relies on DataManager.l_MultiAuthGroups already holding
                                    // groups. In this page only GetAuthorisationGroupsCompleted
                                    // fills it. With groups 5 and 7 and i_AuthGroupId 7, the list
                                    // holds one group.
                                    List<AuthorisationGroups> l_AuthGroupsLoaded = DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == i_AuthGroupId).ToList();

                                    // remove stays empty, so the AuthorisationId id list sent
                                    // below has no entries. Only the group id list carries values.
                                    List<AuthorisationGroups> remove = new List<AuthorisationGroups>();
                                    remove.Clear();

                                    DataManager
                                        .DataAccess
                                        .CallProcedure
                                            (
                                                DataManager.SessionId,
                                                "Get_Authorisations",
                                                    new List<Param>{
                                                                    new Param
                                                                        (
                                                                            "AuthorisationId",
                                                                            "idlist",
                                                                            remove.Select(s => (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),
                                                                            "Input"
                                                                        ),
                                                                    new Param
                                                                        (
                                                                            "AuthorisationGroupId",
                                                                            "idlist",
                                                                            l_AuthGroupsLoaded.Select(s => (object)s.GetAuthorisationGroupIdAsInt()).ToArray(),
                                                                            "Input"
                                                                        )
                                                                   },

                                                    res3 =>
                                                    {
                                                        // The authorisations of the selected group, as
                                                        // returned by Get_Authorisations.
                                                        List<Authorisations> l_Authorisations =
                                                            DataManager.DataAccess.GetList<Authorisations>(res3);

                                                        //start loading assigned auths
                                                        List<AuthorisationsAssign_View> l_TempAssigns = new List<AuthorisationsAssign_View>();

                                                        // Gathers every assignment whose AuthorisationId
                                                        // matches each returned authorisation. For example,
                                                        // authorisations 3 and 8 with assignments 3, 3 and 9
                                                        // give two rows. An authorisation returned twice
                                                        // would add its rows twice.
                                                        foreach (var aa in l_Authorisations)
                                                        {
                                                            l_TempAssigns
                                                                .AddRange(
                                                                    DataManager
                                                                        .l_UserAssigns
                                                                        .Where(w => w.AuthorisationId == (decimal)aa.AuthorisationId).ToList()
                                                                );
                                                        }

                                                        // Nested again onto the main thread, because this
                                                        // callback runs after the outer main-thread block
                                                        // has finished.
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            ((StackLayout)sl_Authorisations).Children
                                                                .Add(
                                                                    new DrawUserAuthsV2List(
                                                                        DataManager,
                                                                        l_TempAssigns,
                                                                        s_ParentGroupId,
                                                                        s_ParentGroupId,
                                                                        sl_Authorisations,
                                                                        lbl_NoAuthorisationsMsg,
                                                                        lbl_Name,
                                                                        lbl_NA,
                                                                        lbl_Authorise,
                                                                        s_ParentPage,
                                                                        new List<Generic_Dependency>()
                                                                        )
                                                                );
                                                        });
                                                    });
                            }
                            else
                            {
                                // ToList makes a separate list, so the removals below leave
                                // DataManager.l_UserAssigns unchanged.
                                List<AuthorisationsAssign_View> l_UserAssigns = this.DataManager.l_UserAssigns.ToList();
                                foreach (Authorisations aav_Rem in l_ExludeAuthAssigns)
                                {
                                    // Only the first match is removed for each excluded entry. Two
                                    // assignments with id 12 and one exclusion for 12 leave one
                                    // assignment with id 12.
                                    AuthorisationsAssign_View aav_Found = l_UserAssigns
                                        .FirstOrDefault(f => f.AuthorisationId == aav_Rem.AuthorisationId);

                                    if (aav_Found != null)
                                    {
                                        l_UserAssigns.Remove(aav_Found);
                                    }
                                }

                                ((StackLayout)sl_Authorisations).Children.Add(
                                        new DrawUserAuthsV2List(
                                            DataManager,
                                            l_UserAssigns,
                                            s_ParentGroupId,
                                            s_ParentGroupId,
                                            sl_Authorisations,
                                            lbl_NoAuthorisationsMsg,
                                            lbl_Name,
                                            lbl_NA,
                                            lbl_Authorise,
                                            s_ParentPage,
                                            new List<Generic_Dependency>()
                                                )
                                        );

                            }
                            // In the group branch this runs as soon as Get_Authorisations has been
                            // started, before its callback adds the list.
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                        });
                            }
                        );
                        }

                    );

            }
            catch (Exception ex)
            {
                // Catches failures from storing the config and starting the evidence call. The
                // fault goes to the shared handler.
                DataManager.GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Entry point used by the constructor. It skips the group request and starts the main
        /// chain at the authorisations step.
        /// </summary>
        private void GetMultiAuths()
        {
            DataManager
                .DataAccess
                .CallProcedure
                (
                    DataManager.SessionId,
                    "GetAuthorisationsByMultiId",
                new List<Param>{
                                new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                           },
                    GetAuthorisationsCompleted
                );

        }

        /// <summary>
        /// Alternative entry: stores authorisations from result, then requests the groups,
        /// including expired ones. GetAuthorisationGroupsCompleted then requests authorisations
        /// again and continues the main chain.
        /// </summary>
        private void GetMultiAuthGroups(IAsyncResult result)
        {
            this.DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);

            DataManager
                .DataAccess
                .CallProcedure
                (
                    DataManager.SessionId,
                    "GetAuthorisationGroupsByMultiId",
                new List<Param>{
                                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId),
                                    new Param("Expired", true)
                               },
                    GetAuthorisationGroupsCompleted
                );

        }

        /// <summary>
        /// Alternative entry. It loads the exclusion configuration rows filtered by table, key and
        /// value "1", then evidence required and criteria links, then continues through
        /// GetAuthsAssign. The result argument is not read.
        /// </summary>
        private void GetExcludeAuths(IAsyncResult result)
        {
            DataManager
                .DataAccess
                .CallProcedure
                (
                    DataManager.SessionId,
                    "Get_Generic_Configuration",
                new List<Param>{
                                    new Param("Id", null),
                                    new Param("Generic_Configuration_Table_Id", 44), // EXCLUDE AUTHORISATION GROUPS
                                    new Param("Generic_Configuration_Key_Id", 946),
                                    new Param("Parent_Id", null),
                                    new Param("Value", "1")
                               },
                    ar =>
                    {
                        // Replaces the exclusion list with the returned configuration rows.
                        l_ExcludeAuthGroups = DataManager.DataAccess.GetList<Generic_Configuration>(ar);


                        // now get evidence required
                        DataManager
                            .DataAccess
                            .CallProcedure
                            (
                                DataManager.SessionId,
                                "Get_Evidence_Required_Auths",
                            new List<Param>{
                                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                               },
                                res =>
                                {

                                    // Same parent-page fields that the final callback fills again
                                    // later in this chain.
                                    s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res);

                                    DataManager
                                    .DataAccess
                                    .CallProcedure
                                    (
                                    DataManager.SessionId,
                                    "Get_HIT_Criteria_Links",
                                    new List<Param>{
                                        new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                   },
                                        res2 =>
                                        {
                                            // now get HIT Links
                                            s_ParentPage.l_AuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2);

                                            // Assignments are requested only after evidence and
                                            // links are stored. Through the resource-config
                                            // callback, both of these are fetched again.
                                            GetAuthsAssign();
                                        }
                                    );

                                });
                    });
        }

        /// <summary>
        /// Starts the assignment request for this chain. Its result goes to GetResourcesViewed
        /// rather than to the main chain's callback.
        /// </summary>
        private void GetAuthsAssign()
        {
            try
            {
                DataManager
                    .DataAccess
                    .CallProcedure
                        (
                            DataManager.SessionId,
                            "GetAuthorisationAssignViews",
                        new List<Param>{
                                        new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                   },
                            GetResourcesViewed
                        );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Same work as GetUserAuthorisationsCompleted, but it hands off to GetResourceConfig.
        /// </summary>
        private void GetResourcesViewed(IAsyncResult result)
        {
            try
            {
                DataManager.l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);

                DataManager
                    .DataAccess
                    .CallProcedure
                        (
                            DataManager.SessionId,
                            "GetMultiUserResourcesViewed",
                        new List<Param>{
                                        new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                                   },
                            GetResourceConfig
                        );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores viewed resources and then requests the resource config. From here the chain ends
        /// in GetAuthorisationsResourceConfigByMultiIdCompleted, like the main chain.
        /// </summary>
        private void GetResourceConfig(IAsyncResult result)
        {
            try
            {
                DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result);

                DataManager
                    .DataAccess
                    .CallProcedure
                        (
                            DataManager.SessionId,
                            "GetAuthorisationsResourceConfigByMultiId",
                        new List<Param>{
                                        new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                                   },
                            GetAuthorisationsResourceConfigByMultiIdCompleted
                        );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Callback that stores the resource config and redraws the whole assignment list with no
        /// group filter or exclusions. It assumes l_UserAssigns is already loaded.
        /// </summary>
        private void LoadAuths(IAsyncResult result)
        {
            this.DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result);

            // UI changes go through the main thread because this runs as a call completion.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((StackLayout)sl_Authorisations).Children.Clear();

                ((StackLayout)sl_Authorisations).Children.Add(
                new DrawUserAuthsV2List(
                    DataManager,
                    DataManager.l_UserAssigns,
                    s_ParentGroupId,
                    s_ParentGroupId,
                    sl_Authorisations,
                    lbl_NoAuthorisationsMsg,
                    lbl_Name,
                    lbl_NA,
                    lbl_Authorise,
                    s_ParentPage,
                    new List<Generic_Dependency>()
                        )
                );
            });
        }
    }
}

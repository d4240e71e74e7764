/*
 * Builds a page that lists the current user's pathways and, when one is chosen, loads its groups,
 * folders, icons, items and categories before opening a category menu, a folder menu or a
 * carousel. The constructor lays out the page and requests the pathways; GetPathwayResult then
 * loads welcome-video configuration and either opens a lone pathway straight away or draws the
 * list on the main thread. A tap on a row is routed through Tap_Pathway_Tapped to GetPathwayData,
 * which chains procedure calls, each issued from the previous call's callback, so results arrive
 * in a fixed order. The loader's visibility acts as the busy flag, and the lists stored on
 * dataManager are what the next pages read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell {
    public class PathwayMenu : MenuContainerPage {
        /// <summary>
        /// Holds the session, options and current multi-user, and receives the pathway lists this
        /// page loads so that later pages can read them.
        /// </summary>
        DataManager dataManager;
        /// <summary>
        /// Stack of pathway rows inside the scroll view; disabled while a pathway loads so rows
        /// cannot be tapped again.
        /// </summary>
        StackLayout sl_Body;
        /// <summary>
        /// Only its visibility changes; while it is visible, Tap_Pathway_Tapped ignores taps, so
        /// one load runs at a time.
        /// </summary>
        ActivityIndicator ai_Loader;

        /// <summary>
        /// Replaced by the Get_Pathway result; both the drawn rows and the tap lookup by Id read
        /// from this list.
        /// </summary>
        List<GetPathwayResult> l_pathways = new List<GetPathwayResult>();
        /// <summary>
        /// Configuration rows from Get_Generic_Configuration; GetPathwayData passes on the last row
        /// whose Parent_Id equals the chosen pathway's Id.
        /// </summary>
        List<Generic_Configuration> l_WelcomeVideos = new List<Generic_Configuration>();
        List<GetPathwayResult> l_PathwaysToDraw = new List<GetPathwayResult>();

        /// <summary>
        /// Builds the layout, then starts the Get_Pathway request; rows are drawn later from its
        /// callback, so the page first shows only the header and an empty body.
        /// </summary>
        public PathwayMenu(DataManager dm) : base(false) {
            dataManager = dm;
            BackgroundColor = dm.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);

            // Created already running but hidden, so showing or hiding it is enough to signal
            // loading.
            ai_Loader = new ActivityIndicator() {
                HeightRequest = 25,
                WidthRequest = 25,
                IsRunning = true,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = dm.Options.ActivityIndicatorColor
            };

            // Single-column grid with no padding or spacing, so the background image and rows
            // reach the edges.
            Grid mainGrid = new Grid() {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
            };

            //ColDef
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            //RowDef
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) });
            // Row 0 has zero height, so the visible rows are an 80-unit header (row 1) and the
            // remaining space for the scroll body (row 2).
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            
            // Added after the row and column definitions so the span reads 1 column and 3 rows:
            // Add(view, 0, 1, 0, 3) covers the whole grid. Being added first, it sits behind the
            // header and body.
            if (dataManager.Options.PathwayBackgroundImage != null) {
                mainGrid.Children.Add((new CachedImageExtended {
                    Source = dataManager.Options.PathwayBackgroundImage,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.Fill,
                    DownsampleToViewSize = true
                }), 0, mainGrid.ColumnDefinitions.Count, 0, mainGrid.RowDefinitions.Count);
            }

            // Two equal star rows split the 80-unit header in half: welcome text in row 0, italic
            // sub-header in row 1.
            Grid headerGrid = new Grid {
                RowSpacing = 0
            };

            //Header RowDef
            headerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Added without a position, so it lands in row 0, column 0.
            headerGrid.Children.Add(new Label() {
                Text = dataManager.Options.CareerPathwayWelcome,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = dataManager.Options.PathwayBackNavColour,
                FontFamily = dataManager.Options.TextFamily
            });

            headerGrid.Children.Add(new Label() {
                Text = dataManager.Options.CareerPathwaySubHeader,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = dataManager.Options.PathwayBackNavColour,
                FontAttributes = FontAttributes.Italic,
            }, 0, 1);
            // Places the two-line header in the 80-unit row of the main grid.
            mainGrid.Children.Add(headerGrid, 0, 1);

            //ScrollView
            ScrollView sv_body = new ScrollView() { BackgroundColor = Color.Transparent };
            
            // Padding and spacing of 10 separate the pathway rows that DrawPathways appends here.
            sl_Body = new StackLayout() {
                Padding = 10,
                Spacing = 10,
            };
            sv_body.Content = sl_Body;
            // The scroll body fills row 2. The Get_Pathway request issued next passes Id 0 and the
            // user's MultiId, and its result is handled by GetPathwayResult.
            mainGrid.Children.Add(sv_body, 0, 2);

            //Get pathways
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway", new List<Param>() {
                new Param("Id", 0),
                new Param("MultiId", dataManager.MultiUser.MultiId),
            }, GetPathwayResult);

            // Shares row 2 with the scroll view but is added after it, so the spinner draws over
            // the list.
            mainGrid.Children.Add(ai_Loader, 0, 2);
            // Set last so the page shows the finished tree once.
            Content = mainGrid;
        }

        #region Pathway Method

        /// <summary>
        /// Callback for Get_Pathway. It stores the pathways, then requests configuration for the
        /// fixed table and key ids shown, and only inside that second callback decides whether to
        /// open a pathway directly or draw the list.
        /// </summary>
        private void GetPathwayResult(IAsyncResult result) {
            try {
                // Overwrites the empty initial list; later code counts and indexes this list.
                l_pathways = dataManager.DataAccess.GetList<GetPathwayResult>(result);

                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>() {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", 108),
                    new Param("Generic_Configuration_Key_Id", 660),
                }, resConfig => {
                    // Stored before the branch below, because GetPathwayData reads it in both of
                    // its navigation paths.
                    l_WelcomeVideos = dataManager.DataAccess.GetList<Generic_Configuration>(resConfig);

                    // A shortcut applies only when there is exactly one pathway and the user's
                    // multi-level configuration holds a row with key 509 whose value is "1". In
                    // that case the list is never drawn and that pathway opens at once. With two
                    // pathways, or with that value not "1", the list is drawn.
                    if (l_pathways.Count == 1 && dataManager.MultiUser.GenericConfigMultiLevel.Count(c=>c.Generic_Configuration_Key_Id == 509 && c.Value == "1") > 0) {
                        GetPathwayData(l_pathways[0]);
                    } else {
                        // Before drawing, links are fetched for the current MultiUserId with the
                        // fixed table and key ids shown.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param>() {
                            new Param("Id", null),
                            new Param("Object_Id", null),
                            new Param("Object_Generic_Configuration_Table_Id", 32),
                            new Param("Generic_Configuration_Key_Id", 458),
                            new Param("Link_Id", dataManager.MultiUser.MultiUserId),
                            new Param("Link_Generic_Configuration_Table_Id", 2)
                        }, res => {
                            // Kept on dataManager for other pages; nothing on this page reads it.
                            dataManager.l_CompletePathwayGroups = dataManager.DataAccess.GetList<GenericLink>(res);

                            // DrawPathways creates views, so it is marshalled to the main thread
                            // rather than run inside the data callback.
                            Device.BeginInvokeOnMainThread(() => {
                                DrawPathways();
                            });
                        });
                    }
                });
            } catch(Exception error) {
                // Failures while reading the pathway list or issuing the configuration request go
                // to the shared fault handler.
                dataManager.GenericFaultHandling(error);
            }
        }

        /// <summary>
        /// Appends one fixed-height row per pathway to sl_Body. The row layout is chosen by the
        /// PathwayMenuDisplay option, and each row gets a transparent overlay that carries the
        /// pathway Id for the tap handler.
        /// </summary>
        private void DrawPathways() {
            // One recognizer is shared by all rows; the handler identifies the row from the
            // sender. Subscribing after the loop still covers all rows, because each overlay holds
            // this same instance.
            TapGestureRecognizer tap_a = new TapGestureRecognizer();

            foreach (GetPathwayResult pathway in l_pathways) {
                // A height request of 75 gives each row the same height, whatever the length of
                // its description.
                Grid pathway_grid = new Grid() {
                    BackgroundColor = dataManager.Options.PathwayBackgroundColor,
                    Padding = new Thickness(10, 0),
                    HeightRequest = 75
                };

                // Only "IconText" and "TextIcon" add columns and content. With any other value the
                // row gets no columns, icon or label, just its background and the overlay.
                switch (dataManager.Options.PathwayMenuDisplay) {
                    case "IconText":
                        // A fixed 60-unit icon column, with the description wrapping in the star
                        // column beside it.
                        pathway_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 60 });
                        pathway_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        pathway_grid.Children.Add(new CachedImageExtended{
                            Source = dataManager.Options.PathwayMenuIcon,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Aspect = Aspect.AspectFit,
                            Margin = new Thickness(5, 15),
                            DownsampleToViewSize = true,
                            HeightRequest = 70,
                            WidthRequest = 60,
                    });

                        // Placed in column 1, row 0, to the right of the icon.
                        pathway_grid.Children.Add(new Label() {
                            Text = pathway.Description,
                            TextColor = dataManager.Options.DarkText,
                            FontSize = dataManager.Options.SecondaryTextSize,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.WordWrap,
                            FontFamily = dataManager.Options.TextFamily
                        }, 1, 0);
                        break;
                    // Two equal star columns put the text on the left half and the icon on the
                    // right half.
                    case "TextIcon":
                        pathway_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        pathway_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        pathway_grid.Children.Add(new Label() {
                            Text = pathway.Description,
                            TextColor = dataManager.Options.DarkText,
                            FontSize = dataManager.Options.SecondaryTextSize,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.WordWrap,
                            Margin = new Thickness(10, 0),
                            FontFamily = dataManager.Options.TextFamily
                        });

                        // Added to column 1; no size request is set here, so the icon is bounded
                        // by its half of the row, less the 5-unit margin.
                        pathway_grid.Children.Add(new CachedImageExtended {
                            Source = dataManager.Options.PathwayMenuIcon,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Aspect = Aspect.AspectFit,
                            Margin = new Thickness(5, 5),
                            DownsampleToViewSize = true,
                        }, 1, 0);
                        break;
                }    
                
                //Action
                BoxView bv = new BoxView {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    ClassId = pathway.Id.ToString(),
                };
                
                // Added last and spanning columns 0 to 2 of row 0, so it sits above the icon and
                // label and catches taps anywhere on them. Its ClassId holds the pathway Id as
                // text, which the tap handler parses back.
                pathway_grid.Children.Add(bv, 0, 2, 0, 1);
                // Attaching the shared recognizer here makes the overlay, not the label or image,
                // the sender the handler receives.
                bv.GestureRecognizers.Add(tap_a);

                // Rows appear in the order of l_pathways, as returned by Get_Pathway.
                sl_Body.Children.Add(pathway_grid);
            }
            
            // All overlays share tap_a, so this single subscription serves every row.
            tap_a.Tapped += Tap_Pathway_Tapped;
        }

        /// <summary>
        /// Starts loading the tapped pathway unless a load is already in progress, and fades the
        /// tapped row as feedback.
        /// </summary>
        private void Tap_Pathway_Tapped(object sender, EventArgs e) {
            // The loader's visibility is the busy flag; GetPathwayData's completion and catch
            // paths hide it again.
            if (!ai_Loader.IsVisible) {
                // The sender is always an overlay BoxView, because only those carry tap_a; its
                // parent is the row grid used for the fade.
                BoxView bv_Sender = (BoxView)sender;
                Grid g_Parent = (Grid)bv_Sender.Parent;

                // Shows the spinner and disables the list before any request starts, so a quick
                // second tap sees the busy flag.
                ai_Loader.IsVisible = true;
                sl_Body.IsEnabled = false;

                // ClassId was set from Id.ToString(), so int.Parse returns the same Id, for
                // example "42" back to 42.
                GetPathwayResult Pathway = l_pathways.FirstOrDefault(f => f.Id == int.Parse(bv_Sender.ClassId));

                if (Pathway != null) {
                    // Stored on dataManager so that the pages opened afterwards know which pathway
                    // is current.
                    dataManager.p_CurrentPathway = Pathway;
                    GetPathwayData(Pathway);

                    // The fade-out runs over 250 ms and the timer starts the fade-in 50 ms later.
                    // Returning false makes the timer fire only once, which gives a brief dip in
                    // the row's opacity.
                    g_Parent.FadeTo(0, 250);
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), () => {
                        g_Parent.FadeTo(1, 250);
                        return false;
                    });
                }
            }
        }

        /// <summary>
        /// Loads the chosen pathway in a fixed chain (groups, then folders, then icons), each
        /// request issued from the previous callback. On the main thread it then branches on the
        /// number of groups: one group loads items and categories and picks a destination, while
        /// any other count opens the folder menu.
        /// </summary>
        private void GetPathwayData(GetPathwayResult Pathway) {
            //Get Pathway Group
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway_Group", new List<Param>() {
                new Param("Pathway_Id", Pathway.Id),
                new Param("MultiUserId", dataManager.MultiUser.MultiUserId)
            }, res => {
                // Each callback has its own try block, because it runs when its result arrives
                // rather than inside this method's call. The catch restores the loader and list so
                // the page stays usable.
                try {
                    // Kept local and captured by every later closure, which index its first
                    // element when there is exactly one group.
                    List<PathwayGroup> l_PathwayGroups = dataManager.DataAccess.GetList<PathwayGroup>(res);
                    //Get Pathway Folders
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway_Folder", new List<Param>() {
                        new Param("Pathway_Id", Pathway.Id),
                    }, res2 => {
                        try {
                            // Stored on dataManager; the root-folder test below and the pages
                            // opened afterwards read it.
                            dataManager.l_PathwayFolders = dataManager.DataAccess.GetList<PathwayFolder>(res2);

                            //Icons
                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway_Icon", new List<Param>() {
                                new Param("Pathway_Id", Pathway.Id)
                            }, res3 => {
                                try {
                                    // Stored for later pages; nothing further in this method reads
                                    // the icons.
                                    dataManager.l_PathwayIcons = dataManager.DataAccess.GetList<PathwayIcon>(res3);

                                    // Navigation and view changes happen on the main thread.
                                    // l_ActionTypes starts empty and is filled only in the
                                    // single-group path, so the multi-group menu receives an empty
                                    // list.
                                    Device.BeginInvokeOnMainThread(() => {
                                        //Get all action names
                                        List<string> l_ActionTypes = new List<string>();

                                        //Get Pathway Items
                                        if (l_PathwayGroups.Count == 1) {
                                            // Items are requested only when the pathway has
                                            // exactly one group; everything below builds on that
                                            // first group.
                                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway_Item", new List<Param>() {
                                                new Param("Pathway_Id", Pathway.Id),
                                            }, res4 => {
                                                try {
                                                    // Clears the old list before assigning the new
                                                    // result, so no earlier pathway's items remain.
                                                    dataManager.l_PathwayItems.Clear();
                                                    dataManager.l_PathwayItems = dataManager.DataAccess.GetList<PathwayItem>(res4);

                                                    // AlternativeAction starts as a copy of Action, and
                                                    // five names are remapped. For example, "Label"
                                                    // becomes "Read Only" and "Custom Elearning" becomes
                                                    // "Elearning", while "Event" stays "Event".
                                                    foreach(PathwayItem item in dataManager.l_PathwayItems) {
                                                        item.AlternativeAction = item.Action;
                                                        switch (item.Action) {
                                                            case "Custom Elearning":
                                                                item.AlternativeAction = "Elearning";
                                                                break;
                                                            case "AuthorisationGroups":
                                                                item.AlternativeAction = "Authorisations";
                                                                break;
                                                            case "Resource Non Mandatory":
                                                                item.AlternativeAction = "Resource";
                                                                break;
                                                            case "Label":
                                                                item.AlternativeAction = "Read Only";
                                                                break;
                                                            case "NavigateNewWindowWithSSO":
                                                                item.AlternativeAction = "External Links";
                                                                break;
                                                        }
                                                    }
                                                    
                                                    // Distinct raw Action values, not AlternativeAction,
                                                    // in order of first appearance. Items with actions
                                                    // Resource, Event, Resource give [Resource, Event].
                                                    // The count of this list is the target the polling
                                                    // timer waits for.
                                                    l_ActionTypes = dataManager.l_PathwayItems.GroupBy(g => g.Action).Select(s => s.First().Action).ToList();
                                                    //Pathway Category
                                                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Pathway_Category", new List<Param>() {
                                                        new Param("Pathway_Id", Pathway.Id)
                                                    }, res5 => {
                                                        try {
                                                            // Categories are stored before the main-thread
                                                            // block, which may pass some of them to the category
                                                            // menu.
                                                            dataManager.l_PathwayCategories = dataManager.DataAccess.GetList<PathwayCategory>(res5);
                                                            Device.BeginInvokeOnMainThread(() => {
                                                                // Hides the spinner and re-enables the list before
                                                                // choosing where to go, so returning to this page
                                                                // leaves it usable.
                                                                ai_Loader.IsVisible = false;
                                                                sl_Body.IsEnabled = true;

                                                                //If only 1 root folder then skip folder menu and go straight to carousel
                                                                if (dataManager.l_PathwayFolders.Where(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id).Count() == 1) {
                                                                    PathwayFolder pf = dataManager.l_PathwayFolders.Where(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id).First();

                                                                    //If all items are categories then go to Category Menu instead of Pathway Folder.
                                                                    List<PathwayItem> folderItems = dataManager.l_PathwayItems.Where(w => w.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Parent_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Category_Id != null).ToList();
                                                                    if (folderItems.Count > 0) {
                                                                        // Distinct category ids; .Value cannot fail here
                                                                        // because the filter above excluded null
                                                                        // Category_Id.
                                                                        List<int> l_PCIds = folderItems.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                                                                        List<PathwayCategory> l_Categories = dataManager.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();
                                                                        // Pushes the category menu, wrapped in the shared
                                                                        // Menu, with only the categories used by the root
                                                                        // items, the lone folder and the group.
                                                                        Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayCategoryMenu(dataManager, l_Categories, pf, l_PathwayGroups[0]), dataManager));
                                                                    } else {
                                                                        // i_TypesCalled counts action types whose data has
                                                                        // finished loading. b_GettingProds stops a second
                                                                        // product load from being issued in this loop when
                                                                        // both elearning action names appear.
                                                                        bool b_GettingProds = false;
                                                                        int i_TypesCalled = 0;

                                                                        // Each action type adds to the counter once its data
                                                                        // has arrived, or at once if it needs none. The
                                                                        // timer below waits for the counter to reach the
                                                                        // number of types.
                                                                        foreach (string ActionType in l_ActionTypes) {
                                                                            switch (ActionType) {
                                                                                case "Resource":
                                                                                case "Resource Category":
                                                                                    // Resource types load the user's viewed resources;
                                                                                    // the counter rises only inside the callback.
                                                                                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUserResourcesViewed", new List<Param>() {
                                                                                        new Param("MultiUserId", dataManager.MultiUser.MultiUserId)
                                                                                    }, result1 => {
                                                                                        dataManager.l_ResourceIdsViewed = dataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result1);
                                                                                        i_TypesCalled++;
                                                                                    });
                                                                                    break;
                                                                                case "Elearning":
                                                                                case "Custom Elearning":
                                                                                    // Products load only if the list is null, or if it
                                                                                    // is empty and no load has started yet. If it
                                                                                    // already holds products, for example three, the
                                                                                    // type counts at once without a request.
                                                                                    if (dataManager.l_PathwayValidProducts == null || (dataManager.l_PathwayValidProducts.Count == 0 && !b_GettingProds)) {
                                                                                        b_GettingProds = true;

                                                                                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUserValidProducts", new List<Param>() {
                                                                                            new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                            new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true)
                                                                                        }, result2 => {
                                                                                            // Adds only products whose ProductId is not already
                                                                                            // listed, so products loaded earlier are not
                                                                                            // duplicated.
                                                                                            foreach (MultiUsersValidUsers_Employees_View vp in dataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2)) {
                                                                                                if (dataManager.l_PathwayValidProducts.Count(c=>c.ProductId == vp.ProductId) == 0) {
                                                                                                    // Rounded to a whole number, turned into text and
                                                                                                    // parsed back. 66.6 gives 67, and 62.5 gives 62,
                                                                                                    // because Math.Round rounds midpoints to even by
                                                                                                    // default.
                                                                                                    dataManager.l_PathwayValidProducts.Add(new ValidProduct() {
                                                                                                        ProductId = vp.ProductId,
                                                                                                        CustomCourseId = 0,
                                                                                                        CurrentStatus = vp.CurrentStatus,
                                                                                                        PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
                                                                                                    });
                                                                                                }
                                                                                            }

                                                                                            // Custom courses are requested only after products
                                                                                            // arrive, so the single increment below marks both
                                                                                            // loads as done.
                                                                                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param>() {
                                                                                                new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                            }, result3 => {
                                                                                                // Clears the guard once both loads have answered.
                                                                                                b_GettingProds = false;

                                                                                                foreach (MultiUsersValidCustomCourses_View vp in dataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result3)) {
                                                                                                    if (dataManager.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0) {
                                                                                                        // Custom courses are added with ProductId 0 and
                                                                                                        // deduplicated by CustomCourseId; a null percentage
                                                                                                        // counts as 0 before rounding.
                                                                                                        dataManager.l_PathwayValidProducts.Add(new ValidProduct() {
                                                                                                            ProductId = 0,
                                                                                                            CustomCourseId = vp.CustomCoursesId,
                                                                                                            CurrentStatus = vp.CurrentStatus,
                                                                                                            PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete ?? 0, 0).ToString())
                                                                                                        });
                                                                                                    }
                                                                                                }
                                                                                                
                                                                                                i_TypesCalled++;
                                                                                            });
                                                                                        });
                                                                                    } else {
                                                                                        i_TypesCalled++;
                                                                                    }
                                                                                    break;
                                                                                case "Event":
                                                                                    // Events need two results: the event configuration
                                                                                    // and the passed event course names, fetched one
                                                                                    // after the other.
                                                                                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetEventConfig", new List<Param>() {
                                                                                        new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                    }, result4 => {
                                                                                        dataManager.l_CurrentEventConfig = dataManager.DataAccess.GetList<EventConfig>(result4);

                                                                                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUserEventsPassed", new List<Param>() {
                                                                                            new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                        }, result5 => {
                                                                                            dataManager.l_EventCourseNamesPassed = dataManager.DataAccess.GetList<CreateEventCoursesNamesResult>(result5);

                                                                                            // Counted only after the second event request
                                                                                            // returns, so the carousel waits for both.
                                                                                            i_TypesCalled++;
                                                                                        });
                                                                                    });
                                                                                    break;
                                                                                case "Authorisations":
                                                                                    // Loads the user's authorisation assignments before
                                                                                    // the carousel opens.
                                                                                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetAuthorisationAssignViews", new List<Param>() {
                                                                                        new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                    }, result6 => {
                                                                                        dataManager.l_UserAssigns = dataManager.DataAccess.GetList<AuthorisationsAssign_View>(result6);

                                                                                        i_TypesCalled++;
                                                                                    });
                                                                                    break;
                                                                                // These types load nothing here and count at once,
                                                                                // as do any unlisted types through default.
                                                                                case "Appraisals":
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                                case "AuthorisationGroups":
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                                default:
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                            }
                                                                        }

                                                                        // Polls every half second and opens the carousel
                                                                        // once all action types are counted. Returning false
                                                                        // stops the timer, and true keeps it polling. With
                                                                        // three types and the last callback landing at 0.8
                                                                        // s, the 0.5 s check sees 2 of 3 and the 1.0 s check
                                                                        // sees 3 and navigates.
                                                                        Device.StartTimer(TimeSpan.FromSeconds(.5), () => {
                                                                            if (i_TypesCalled >= l_ActionTypes.Count) {
                                                                                Page returnPage = null;
                                                                                // Opens the carousel for the lone folder of the
                                                                                // single group, with the fixed trailing arguments
                                                                                // shown.
                                                                                returnPage = new PathwayCarousel(dataManager, pf, l_PathwayGroups[0], -1, false, "");
                                                                
                                                                                Application.Current.MainPage.Navigation.PushAsync(returnPage);
                                                                                return false;
                                                                            }

                                                                            return true;
                                                                        });
                                                                    }
                                                                                                                                            
                                                                } else {
                                                                    //Show Folder Menu
                                                                    List<PathwayFolder> l_PathwayFolder = dataManager.l_PathwayFolders.Where(f => f.Parent_Id == null).ToList();
                                                                    
                                                                    // Uses the last configuration row whose Parent_Id
                                                                    // equals the pathway Id, or null if there is none.
                                                                    // The folder menu built here gets the folders with
                                                                    // no parent as its roots.
                                                                    Generic_Configuration configuration = l_WelcomeVideos.LastOrDefault(l => l.Parent_Id == Pathway.Id);
                                                                    Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(dataManager, Pathway, l_PathwayFolder, l_PathwayGroups, l_ActionTypes, configuration), dataManager));

                                                                    // Records the click for the folder-menu path only;
                                                                    // the category and carousel paths record nothing
                                                                    // here.
                                                                    dataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
                                                                }
                                                            });
                                                        } catch {
                                                            // Any exception while storing categories or issuing
                                                            // that request leaves the page usable again.
                                                            Device.BeginInvokeOnMainThread(() => {
                                                                ai_Loader.IsVisible = false;
                                                                sl_Body.IsEnabled = true;
                                                            });
                                                        }
                                                    });
                                                } catch {
                                                    Device.BeginInvokeOnMainThread(() => {
                                                        ai_Loader.IsVisible = false;
                                                        sl_Body.IsEnabled = true;
                                                    });
                                                }
                                            });
                                        } else {
                                            //Go to pathway group menu
                                            List<PathwayFolder> l_RootFolders = dataManager.l_PathwayFolders.Where(f => f.Parent_Id == null).ToList();
                                            // Zero or several groups open the folder menu on the
                                            // root folders, that is folders with no Parent_Id.
                                            // l_ActionTypes is still empty here.
                                            Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(dataManager, Pathway, l_RootFolders, l_PathwayGroups, l_ActionTypes, l_WelcomeVideos.LastOrDefault(l => l.Parent_Id == Pathway.Id)), dataManager));
                                        }

                                        // Runs after either branch: it records the group click and
                                        // hides the loader. In the single-group branch this
                                        // happens once the item request has been issued.
                                        dataManager.RecordActivity(EventHub.ButtonClickId, "Pathway Button - Pathway Group");
                                        ai_Loader.IsVisible = false;
                                        sl_Body.IsEnabled = true;
                                    });
                                } catch {
                                    // Restores the list if storing the icons or scheduling the
                                    // main-thread work throws.
                                    Device.BeginInvokeOnMainThread(() => {
                                        ai_Loader.IsVisible = false;
                                        sl_Body.IsEnabled = true;
                                    });
                                }
                            });
                        } catch {
                            // Restores the list if reading folders or requesting icons throws.
                            Device.BeginInvokeOnMainThread(() => {
                                ai_Loader.IsVisible = false;
                                sl_Body.IsEnabled = true;
                            });
                        }
                    });
                } catch {
                    // Restores the list if reading groups or requesting folders throws.
                    Device.BeginInvokeOnMainThread(() => {
                        ai_Loader.IsVisible = false;
                        sl_Body.IsEnabled = true;
                    });
                }
            });
        }
        #endregion
    }
}

/*
 * Builds a menu page of pathway folder tiles, with a header, an optional welcome-video footer
 * button and a five-entry navigation footer. When the page appears it loads folder dependencies.
 * CreateTiles then starts the user-data loads for each action type and polls a shared counter
 * until they finish. It lays out one tile per accessible folder, each with a progress bar, and
 * hands the result to the menu for layout. Tapping a tile checks its dependencies, loads pathway
 * items and categories if they are missing, fetches user data per action type, and then pushes a
 * nested folder page, a category menu or a carousel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Fills in the grid, header, footer and Tiles properties it inherits from MenuData. The Menu
    /// passed to the appear handler later receives this instance as its MenuData and lays it out.
    /// </summary>
    public class PathwayGenericFolder : MenuData
    {
        /// <summary>
        /// Hides any base member of this name and returns the page the user sees. That is null when
        /// there is no main page or it has no navigation. It is the main page itself when the
        /// navigation stack is null or empty, and otherwise the last entry of the stack, which is
        /// its top.
        /// </summary>
        public static new Page CurrentPage
        {
            get
            {
                Page main = Application.Current.MainPage;
                if (main?.Navigation == null)
                {
                    return null;
                }

                if (main.Navigation.NavigationStack == null ||
                    main.Navigation.NavigationStack.Count == 0)
                {
                    return main;
                }

                return main.Navigation.NavigationStack.LastOrDefault();
            }
        }

        /// <summary>
        /// Shared DataManager whose cached lists are read and replaced both by this page and by the
        /// nested folder pages it creates. These include l_PathwayItems, l_PathwayFolders,
        /// l_PathwayValidProducts and the other user-data lists.
        /// </summary>
        public DataManager dm;
        /// <summary>
        /// Recorded by the appear handler. CreateTiles does nothing while it is null, and at the
        /// end of tile building it receives this page as its MenuData.
        /// </summary>
        Forms.Menu.Menu _currentMenu;
        /// <summary>
        /// The pathway whose Id is sent to the item, category and progression procedures; it is
        /// also handed on unchanged to nested folder pages.
        /// </summary>
        GetPathwayResult gpr_Current;
        // List used to hold all used types in the pathway tile items
        public List<string> l_ActionTypes = new List<string>();
        /// <summary>
        /// Groups the tiles can belong to. A folder whose Pathway_Group_Id matches none of them
        /// gets no tile.
        /// </summary>
        List<PathwayGroup> l_Groups = new List<PathwayGroup>();
        /// <summary>
        /// Dependencies returned by Get_Generic_Dependency for the root folders. The list is
        /// replaced on every appearance, before tiles are built.
        /// </summary>
        List<Generic_Dependency> l_Dependencies = new List<Generic_Dependency>();

        ActivityIndicator ai_Loader;
        Grid g_BackNav;
        /// <summary>
        /// Group of the folder last processed. The tile loop overwrites it, and so does a click.
        /// Category menus, carousels and nested pages receive whatever it holds at navigation time.
        /// </summary>
        PathwayGroup pg_ClickedGroup;
        /// <summary>
        /// Event configuration for the user, filled by the Event data load. It decides whether an
        /// event item applies to the user's site, position and division.
        /// </summary>
        List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();
        /// <summary>
        /// When true, child tiles get a taller progress row, a rounded percentage label over the
        /// bar and a fixed bar colour at 100%.
        /// </summary>
        bool AddPercentage = false;
        List<PathwayFolder> l_RootFolders = new List<PathwayFolder>();
        /// <summary>
        /// Becomes true once any child tile with a positive total is not exactly 100%. While it
        /// stays false and tiles exist, CreateTiles may open the end video for MultiId 692.
        /// </summary>
        bool b_PrilevioOutroVideoHidden = false;
        /// <summary>
        /// Set when no tiles are shown; it cancels a progression pop-up that is still waiting to be
        /// displayed.
        /// </summary>
        bool DontShowProgression = false;
        /// <summary>
        /// Starts as a plain instance so CreateTiles can disable it even when no welcome video was
        /// supplied. The constructor replaces it with the real button when a video exists.
        /// </summary>
        Button btn_WelcomeVideo = new Button();
        /// <summary>
        /// Static, so every GenerateFooter call on any instance replaces the grid this refers to.
        /// </summary>
        public static Grid footerGrid;

        /// <summary>
        /// Copies the three lists with ToList, so later changes on this page do not touch the
        /// caller's lists; a null list argument throws at this point. It then sets up the grid,
        /// header and footers. No tiles exist until the page appears and the dependency call
        /// returns.
        /// </summary>
        public PathwayGenericFolder(DataManager dataManager, GetPathwayResult pathway, List<PathwayFolder> l_Root_Folders, List<PathwayGroup> l_PathGroups, List<string> l_Actions, Generic_Configuration WelcomeVideo = null)
        {
            dm = dataManager;
            gpr_Current = pathway;
            l_Groups = l_PathGroups.ToList();
            l_ActionTypes = l_Actions.ToList();
            l_RootFolders = l_Root_Folders.ToList();
            
            Title = "";

            if (dm.MultiUser.MultiId == 692)
            {
                AddPercentage = true;
            }

            HasNavigationBar = true;
            // The loader is created hidden but already running, so showing it only needs
            // IsVisible.
            ai_Loader = new ActivityIndicator(); ai_Loader.HeightRequest = 25; ai_Loader.WidthRequest = 25; ai_Loader.IsRunning = true; ai_Loader.IsVisible = false; ai_Loader.HorizontalOptions = LayoutOptions.Center; ai_Loader.VerticalOptions = LayoutOptions.Center; ai_Loader.Color = dataManager.Options.ActivityIndicatorColor;

            // Page settings
            // Alter the background colour via options
            BackgroundColor = dm.Options.PathwayBackgroundColor;

            // Calculate row amount
            decimal decRows = Math.Round((decimal)l_RootFolders.Count / 2, 0, MidpointRounding.AwayFromZero);
            // Two equal star columns place tiles two per row.
            Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // decRows is half the folder count rounded away from zero. For example, 5 folders give
            // 2.5, which becomes 3 rows, and 4 folders give exactly 2.
            for (decimal i = 0; i < decRows; i++)
            {
                Rows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // Uses PathwayGroupTemplateHeight, the same option that sizes each tile's background
            // and icon in CreateTileContent.
            RowTemplate = new RowDefinition { Height = new GridLength(dataManager.Options.PathwayGroupTemplateHeight, GridUnitType.Absolute) };
            Margin = 0;
            Padding = 10;
            ColumnSpacing = 10;
            RowSpacing = 10;
            // The visible layout comes later, from the CreateMenuLayout call at the end of
            // CreateTiles, once tile data is ready.
            RenderOnCreation = false;

            // This is the background image for pathway pages, so if the pathway changes, the background changes too
            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                BackgroundImage = dataManager.Options.PathwayBackgroundImage;
            }
            //Header
            g_BackNav = new Grid();
            // Row 0 takes the remaining height for the icon and row 1 sizes to the title.
            // CreateTiles adds a third row for a message when no tiles are available.
            g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //set the header up here
            g_BackNav.Children.Add(new Image
            {
                Source = dataManager.Options.PathwayIcon,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(100, 15, 100, 0),
                HeightRequest = 60
            }, 0, 0);

            // Custom - Prilevio bodge - remove the prefix text that has been stored in productions
            g_BackNav.Children.Add(new Label
            {
                Text = pathway.Description.Replace("Prilevio - ", ""),
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = dataManager.Options.LargeTextSize + 4,
                TextColor = dataManager.Options.PathwayBackNavColour,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamily
            }, 0, 1);

            // The header row height comes from PathwayFolderHeaderRow. CreateTiles swaps HeaderRow
            // for a 300-high row when there are no tiles.
            HasHeader = true;
            HeaderRow = new RowDefinition { Height = dm.Options.PathwayFolderHeaderRow };
            FixedHeader = true;
            Header = g_BackNav;

            // Footer
            HasPageFooter = true;
            // The footer row sizes to its content. Each time the generator is invoked it runs
            // GenerateFooter again, rebuilding the bar and the static footerGrid.
            PageFooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
            PageFooterContentGenerator = () => GenerateFooter(dataManager);

            // With a welcome video, a fixed 55-high footer row holds a button that plays it.
            // Without one, HasFooter is false and btn_WelcomeVideo stays the default instance.
            if (WelcomeVideo != null)
            {
                HasFooter = true;
                FooterRow = new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) };
                FixedFooter = true;

                // The button colour falls back to Options.Primary when PathwayNavBarColor is null.
                btn_WelcomeVideo = new Button
                {
                    Text = "Watch Video",
                    BackgroundColor = dataManager.Options.PathwayNavBarColor ?? dataManager.Options.Primary,
                    TextColor = dataManager.Options.PathwayBackNavColour,
                    FontSize = 15,
                    HeightRequest = 55,
                    Margin = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // A click disables the button, plays the video using the pathway description and
                // WelcomeVideo.Value, and re-enables the button one second later. The timer
                // returns false, so it fires once, and repeated taps inside that second start
                // nothing.
                btn_WelcomeVideo.Clicked += (sender, e) =>
                {
                    btn_WelcomeVideo.IsEnabled = false;
                    dataManager.PlayVideo(pathway.Description, WelcomeVideo.Value, 0, 0);

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        btn_WelcomeVideo.IsEnabled = true;
                        return false;
                    });
                };
                Footer = btn_WelcomeVideo;
            }
            else
            {
                HasFooter = false;
            }

            // Events
            this.AppearEventHandlers.Add((sender, e) =>
            {
                // Runs on every appearance. It keeps the menu, resets the counter that CreateTiles
                // polls, and requests dependencies for every root folder before any tile is built.
                // With no root folders nothing is requested and CreateTiles is never reached.
                _currentMenu = e.Menu;
                i_TypesCalled = 0;
                if (l_RootFolders != null && l_RootFolders.Count > 0)
                {
                    // Builds one Object_Type_Id per root folder, in root-folder order, each with
                    // the folder id and Type_Id 87. The __type string is sent exactly as written.
                    Object_Type_Id[] l_ObjectTypes = new Object_Type_Id[l_RootFolders.Count];
                    for (int i = 0; i < l_RootFolders.Count; i++)
                    {
                        l_ObjectTypes[i] = new Object_Type_Id()
                        {
                            __type = "Object_Type_Id:#BravatecMobileDataAccess",
                            Object_Id = l_RootFolders[i].Id,
                            Type_Id = 87
                        };
                    }
                    // The Id parameter is sent as null. The callback parses the dependencies and
                    // only then builds tiles, so l_Dependencies is in place before any tile exists
                    // to be clicked.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Dependency", new List<Param>() { new Param("Id", "Int32", null, "Input"), new Param("Object_Type_Id_List", "Object_Type_Id_List", l_ObjectTypes, "Input") }, (res4) =>
                    {
                        // Any exception from parsing or tile building ends up in an alert showing
                        // the message and stack trace. The alert is marshalled onto the main
                        // thread.
                        try
                        {
                            l_Dependencies = dm.DataAccess.GetList<Generic_Dependency>(res4, true);
                            CreateTiles(l_RootFolders, l_Groups);
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert("Error whilst appearing", $"{ex.Message}\nst: {ex.StackTrace}", "Close"));
                        }
                    }
                    );
                }
            });
        }

        /// <summary>
        /// Builds the bottom navigation bar: five equal cells keyed Home, Courses, Bookshelf, Stats
        /// and Profile, each with an SVG icon and a title. The entry whose title equals
        /// Options.FooterFocus is highlighted. A single tap recogniser serves all cells and tells
        /// them apart by ClassId.
        /// </summary>
        Frame GenerateFooter(DataManager da_datamanager)
        {
            // Grey container whose 1-unit top padding shows as a line above the white holder. It
            // is used only on Android.
            Frame frm_Container = new Frame { BackgroundColor = Color.FromHex("9A9A9A"), Padding = new Thickness(0, 1, 0, 0) };

            // On Android the holder also gets a 1-unit top padding; on other platforms it has
            // none.
            Frame frm_LineHolder = new Frame { Margin = new Thickness(0, 1, 0, 0), Padding = Device.RuntimePlatform == "Android" ? new Thickness(0, 1, 0, 0) : new Thickness(0), BackgroundColor = Color.White };

            // Create the footer
            footerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(20, 0),
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                HeightRequest = Device.RuntimePlatform == "Android" ? 70 : 80
            };
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Each pair holds the fixed key, used to pick the page, and the displayed title. The
            // title comes from Options.PageTitles when that dictionary has the key and is the key
            // itself otherwise. For example, with no PageTitles the Stats entry is (Stats, Stats).
            List<KeyValuePair<string, string>> l_Pages = new List<KeyValuePair<string, string>>();
            l_Pages.Add(new KeyValuePair<string, string>("Home", da_datamanager.Options.PageTitles != null && da_datamanager.Options.PageTitles.Keys.Contains("Home") ? da_datamanager.Options.PageTitles["Home"] : "Home"));
            l_Pages.Add(new KeyValuePair<string, string>("Courses", da_datamanager.Options.PageTitles != null && da_datamanager.Options.PageTitles.Keys.Contains("Courses") ? da_datamanager.Options.PageTitles["Courses"] : "Courses"));
            l_Pages.Add(new KeyValuePair<string, string>("Bookshelf", da_datamanager.Options.PageTitles != null && da_datamanager.Options.PageTitles.Keys.Contains("Bookshelf") ? da_datamanager.Options.PageTitles["Bookshelf"] : "Bookshelf"));
            l_Pages.Add(new KeyValuePair<string, string>("Stats", da_datamanager.Options.PageTitles != null && da_datamanager.Options.PageTitles.Keys.Contains("Stats") ? da_datamanager.Options.PageTitles["Stats"] : "Stats"));
            l_Pages.Add(new KeyValuePair<string, string>("Profile", da_datamanager.Options.PageTitles != null && da_datamanager.Options.PageTitles.Keys.Contains("Profile") ? da_datamanager.Options.PageTitles["Profile"] : "Profile"));

            // One recogniser instance is added to all five cells. In Tapped, the sender is the
            // cell grid that was tapped.
            TapGestureRecognizer tgr_Gesture = new TapGestureRecognizer();

            for (int i = 0; i < 5; i++)
            {
                // ClassId keeps the key for the navigation switch. AutomationId keeps the
                // displayed title, which a tap stores in FooterFocus.
                Grid g = new Grid
                {
                    ClassId = l_Pages[i].Key,
                    AutomationId = l_Pages[i].Value,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 5),
                    VerticalOptions = Device.RuntimePlatform == "iOS" ? LayoutOptions.Start : LayoutOptions.Center
                };
                // Row 0 is a 30-high icon row and row 1 holds the title label.
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // SVG icon whose source RenderFooterIcons assigns below.
                FFImageLoading.Svg.Forms.SvgCachedImage img = new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    VerticalOptions = LayoutOptions.Fill,
                };

                // Bottom
                Label bottom = new FontLabel
                {
                    Text = l_Pages[i].Value,
                    TextColor = Color.Black,
                    FontFamily = da_datamanager.Options.TextFamilyLight,
                    FontSize = 8,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The focused entry is the one whose displayed title equals FooterFocus. It gets
                // the selected icon and PrimaryAppColour text, and the tap handler reads that
                // colour to recognise a tap on the page already shown.
                if (l_Pages[i].Value == da_datamanager.Options.FooterFocus)
                {
                    RenderFooterIcons(true, l_Pages[i].Value, img, da_datamanager.Options);
                    bottom.TextColor = da_datamanager.Options.PrimaryAppColour;
                }
                else
                {
                    RenderFooterIcons(false, l_Pages[i].Value, img, da_datamanager.Options);
                }
                g.Children.Add(img, 0, 0);
                g.Children.Add(bottom, 0, 1);

                // Cell i goes into column i of the single footer row.
                footerGrid.Children.Add(g, i, 0);
                g.GestureRecognizers.Add(tgr_Gesture);
            }

            // Local flag shared only by the cells of this footer. It blocks further taps from the
            // start of navigation until 250 ms after the new page has been pushed.
            bool b_StopSpam = false;
            tgr_Gesture.Tapped += async (sender, e) =>
            {
                // Clear if the user is current on the page
                Label lbl_Check = (Label)((Grid)sender).Children.FirstOrDefault(f => f is Label);
                // A cell whose label carries PrimaryAppColour is the current page, so the tap is
                // ignored.
                if (lbl_Check != null && lbl_Check.TextColor == da_datamanager.Options.PrimaryAppColour)
                {
                    return;
                }

                if (!b_StopSpam)
                {
                    b_StopSpam = true;
                    // Remove the front pages
                    Page main = Application.Current.MainPage;
                    // Walks the stack from the top down, removing every page above the nearest
                    // Menu and stopping when it meets one. iOS removes each page directly; other
                    // platforms pop them one at a time and await each pop.
                    foreach (Page p in main.Navigation.NavigationStack.Reverse())
                    {
                        if (p is Forms.Menu.Menu)
                        {
                            break;
                        }

                        if (Device.RuntimePlatform == "iOS")
                        {
                            main.Navigation.RemovePage(p);
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }

                    Grid g = (Grid)sender;
                    // Stores the displayed title, so the next footer built highlights this entry.
                    da_datamanager.Options.FooterFocus = g.AutomationId;

                    // Home has no case: returning to the Menu in the loop above is its whole
                    // navigation.
                    switch (g.ClassId)
                    {
                        case "Courses":
                            await Application.Current.MainPage.Navigation.PushAsync(new Courses(da_datamanager));
                            break;
                        case "Bookshelf":
                            await Application.Current.MainPage.Navigation.PushAsync(new Bookshelf(da_datamanager, 0));
                            break;
                        case "Stats":
                            await Application.Current.MainPage.Navigation.PushAsync(new Stats(da_datamanager));
                            break;
                        case "Profile":
                            await Application.Current.MainPage.Navigation.PushAsync(new UserProfile(da_datamanager, da_datamanager.MultiUser.MultiUserId));
                            break;
                    }
                    // Re-arms tapping 250 ms after navigation. Returning false makes the timer
                    // fire only once.
                    Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                    {
                        b_StopSpam = false;
                        return false;
                    });
                }
            };

            // Stack container for frames
            if (da_datamanager.MultiUser?.MultiUserId != 2090299)
            {
                // For MultiUserId 2090299 the grid is not attached, and an empty white holder is
                // returned. For any other user, including a null MultiUser, the grid is shown, and
                // on Android it is wrapped in the grey container to draw a top line.
                frm_LineHolder.Content = footerGrid;
                if (Device.RuntimePlatform == "Android")
                {
                    frm_Container.Content = frm_LineHolder;
                    return frm_Container;
                }
            }
            return frm_LineHolder;
        }

        /// <summary>
        /// Sets the SVG source from the selected or normal URL for the entry. The match ignores
        /// case but uses the displayed title GenerateFooter passes in, so a PageTitles value that
        /// is not one of these five words leaves the icon without a source.
        /// </summary>
        static void RenderFooterIcons(bool Selected, string Type, FFImageLoading.Svg.Forms.SvgCachedImage img, Options o_options)
        {
            switch (Type.ToLower())
            {
                case "home":
                    img.Source = Selected ? o_options.SvgFooterHomeSelectedUrl : o_options.SvgFooterHomeUrl;
                    break;
                case "courses":
                    img.Source = Selected ? o_options.SvgFooterCoursesSelectedUrl : o_options.SvgFooterCoursesUrl;
                    break;
                case "bookshelf":
                    img.Source = Selected ? o_options.SvgFooterBookshelfSelectedUrl : o_options.SvgFooterBookshelfUrl;
                    break;
                case "stats":
                    img.Source = Selected ? o_options.SvgFooterStatsSelectedUrl : o_options.SvgFooterStatsUrl;
                    break;
                case "profile":
                    img.Source = Selected ? o_options.SvgFooterProfileSelectedUrl : o_options.SvgFooterProfileUrl;
                    break;
            }
        }

        /// <summary>
        /// Starts the data loads for every action type, then polls every half second until all have
        /// reported back, so completion counts use fresh data. Next it builds the tiles, may
        /// request the progression record and pop-up, handles the case of no tiles, and may open
        /// the end video. Last, it hands this page to the menu for layout. It returns at once if
        /// the appear handler has recorded no menu.
        /// </summary>
        private void CreateTiles(List<PathwayFolder> l_Folders, List<PathwayGroup> l_Groups)
        {
            if (_currentMenu == null)
            {
                return;
            }
            // Each load raises i_TypesCalled once, either in its callback or immediately for types
            // with nothing to load. The poll waits for the count to equal l_ActionTypes.Count, so
            // any type added to the list needs a case there that raises the counter.
            GetDataActionTypes(l_ActionTypes);

            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                // Returning true keeps the timer running for another half second.
                if (i_TypesCalled != l_ActionTypes.Count)
                {
                    return true;
                }

                List<MenuTile> tiles = new List<MenuTile>();

                foreach (PathwayFolder pf in l_Folders)
                {
                    // The lookup result is written to the field pg_ClickedGroup, so after the loop
                    // it holds the last folder's group or null.
                    pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == pf.Pathway_Group_Id);
                    if (pg_ClickedGroup != null)
                    {
                        //only add the tiles that the users have access too
                        if (dm.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 546 && c.Value == "1") <= 0 || pg_ClickedGroup.Is_Member)
                        {
                            // The condition above adds a tile when the user's multi-level
                            // configuration has no entry with key id 546 and value "1", or when
                            // the user is a member of the group. With such an entry present,
                            // groups the user is not a member of get no tile.
                            tiles.Add(this.LayoutTile(this, pf, pg_ClickedGroup != null ? pg_ClickedGroup.Is_Member : false));
                        }
                    }
                }

                // Handles the user data and updates it in the DB
                if (!dm.b_ShowProgressPathwayStatus && PercentageTriggered)
                {
                    // Sent only while b_ShowProgressPathwayStatus is false and some child tile has
                    // produced a progress value. The callback sets that flag, so later tile builds
                    // skip the request. The percentage sent is i_FinalPercent, the running average
                    // over child tiles.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Progression", new List<Param>() {
                        new Param("Object_Id", gpr_Current.Id),
                        new Param("Generic_Configuration_Table_Id", 108),         // Pathway progression
                        new Param("Percentage_Complete", i_FinalPercent)
                    }, (result) =>
                    {
                        List<PathwayProgression> l_PathwayProg = dm.DataAccess.GetList<PathwayProgression>(result);
                        dm.b_ShowProgressPathwayStatus = true;

                        // If new changes exist, give the user a warning page to let them know what has been updated
                        if (l_PathwayProg.Count(c => c.Active) > 0)
                        {
                            // Only the last active progression record is shown.
                            PathwayProgression pp = l_PathwayProg.LastOrDefault(l => l.Active);

                            if (pp != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The icon is looked up only when the record has an Icon_Id;
                                    // otherwise the pop-up receives a null image address.
                                    PathwayIcon pi = dm.l_PathwayIcons.FirstOrDefault(f => pp.Icon_Id.HasValue && f.Id == pp.Icon_Id.Value);
                                    Page page = null;
                                    page = new CustomisedPopUp(dm, pp.Title, pp.Information, pi?.CDN_Address);
                                    // Checks every 0.25 s until the navigation stack holds more
                                    // than one page, then pushes the pop-up once. If
                                    // DontShowProgression becomes true first, the wait ends
                                    // without showing it.
                                    Device.StartTimer(TimeSpan.FromSeconds(0.25), () =>
                                    {
                                        if (DontShowProgression)
                                        {
                                            return false;
                                        }

                                        if (Application.Current.MainPage.Navigation?.NavigationStack != null && Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
                                        {
                                            Application.Current.MainPage.Navigation.PushAsync(page);
                                            return false;
                                        }

                                        return true;
                                    });
                                });
                            }
                        }
                    });
                }

                // Assigned before the empty check, so an empty tile list still reaches the menu.
                Tiles = tiles;

                // Hide the pathway items, if it is empty
                if (tiles.Count == 0)
                {
                    // With no tiles, the pending pop-up is cancelled and the header grows to 300
                    // high. The header also gains a third row with a support message that includes
                    // the configured phone number, and the welcome-video button is disabled.
                    DontShowProgression = true;
                    HeaderRow = new RowDefinition { Height = 300 };
                    g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                    g_BackNav.Children.Add(new Label
                    {
                        Text = $"No groups have been assigned to you. Please contact your manager/support if you feel this is incorrect. Tel: {dm.Options.LandingPageSupportNumber}",
                        Margin = new Thickness(20, 0),
                        FontSize = 16,
                        TextColor = dm.Options.PathwayBackNavColour,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dm.Options.TextFamily
                    }, 0, 2);
                    btn_WelcomeVideo.IsEnabled = false;
                }

                // Prilevio body, returns a video once they have completed all the pathway to watch
                if (dm.MultiUser.MultiId == 692 && !b_PrilevioOutroVideoHidden && tiles.Count > 0)
                {
                    // For MultiId 692, when no child tile has set the end-video flag, this chain
                    // first checks whether the fixed resource id 207389 has been viewed. If it has
                    // not, it loads that resource, asks for its storage URL in the resources
                    // container with file name ResourceId_FileName, and opens it through
                    // OpenBookshelfItem, which also marks it viewed.
                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                    {
                        int i_ResourceId = 207389;
                        dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res);
                        if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == i_ResourceId) == 0)
                        {
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetResourceById", new List<Param> { new Param("ResourceId", i_ResourceId) }, res2 =>
                            {
                                List<Resources> l = dm.DataAccess.GetList<Resources>(res2);
                                if (l != null && l.Count > 0)
                                {
                                    dm.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", dm.SessionId), new Param("ContainerName", "resources"), new Param("FileName", $"{l[0].ResourceId}_{l[0].FileName}") }, (ar) =>
                                    {
                                        string url = dm.DataAccess.GetObject<StringResult>(ar).Value;
                                        OpenBookshelfItem(int.Parse(l[0].ResourceId.ToString()), url, l[0].Description);
                                    });
                                }
                            });
                        }
                    });
                }

                // This page becomes the menu's data. SetupPage and CreateMenuLayout run after
                // Tiles has been assigned, so the layout uses the tiles built above.
                _currentMenu.MenuData = this;
                MenuContainerPage.SetupPage(_currentMenu, dm.Options, this, dm);
                _currentMenu.CreateMenuLayout();

                // Returning false stops the polling timer.
                return false;
            });
        }

        /// <summary>
        /// Starts one asynchronous load per listed action type and raises i_TypesCalled as each
        /// finishes. The results go into DataManager lists, or into l_CurrentEventConfig, which the
        /// tile progress calculation reads. A type listed twice starts its load twice, and each
        /// counts once.
        /// </summary>
        private void GetDataActionTypes(List<string> l_ActionTypes)
        {
            foreach (string ActionType in l_ActionTypes)
            {
                switch (ActionType)
                {
                    case "Resource":
                    case "Resource Category":
                    case "Resource Non Mandatory":
                        // The three resource variants share one load of the viewed-resource list.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res) =>
                        {
                            dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res);
                            i_TypesCalled++;
                        }
                        );
                        break;

                    case "Elearning":
                    case "Custom Elearning":
                        // For a non-null cache, the fetch starts only when the valid-product list
                        // is empty and no fetch from this page is running. If the cache is already
                        // filled, or a second Elearning type arrives while the fetch runs, that
                        // type counts as done at once.
                        if (dm.l_PathwayValidProducts == null || dm.l_PathwayValidProducts.Count == 0 && !b_GettingProds)
                        {
                            b_GettingProds = true;
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, (result2) =>
                            {
                                foreach (MultiUsersValidUsers_Employees_View vp in dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2))
                        {
                                    // Products and custom courses share one list. Products are
                                    // stored with CustomCourseId 0 and custom courses with
                                    // ProductId 0, and each is skipped if its id is already
                                    // present.
                                    if (dm.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                    {
                                        // Math.Round rounds halves to even here, so 66.5 becomes
                                        // 66 and 67.5 becomes 68. The rounded value's text is then
                                        // parsed back to an int.
                                        dm.l_PathwayValidProducts.Add(new ValidProduct() { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                                    }
                                }

                                // Custom courses need adding to this too
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (ar) =>
                                {
                                    b_GettingProds = false;
                                    foreach (MultiUsersValidCustomCourses_View vp in dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar))
                                    {
                                        if (dm.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                        {
                                            dm.l_PathwayValidProducts.Add(new ValidProduct() { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                                        }
                                    }
                                    // The counter rises only after the second call, so this type
                                    // counts as finished once both lists have been merged.
                                    i_TypesCalled++;
                                });
                            });
                        }
                        else
                        {
                            i_TypesCalled++;
                        }
                        break;
                    case "Event":
                        // Event needs two chained calls. The counter moves only after the list of
                        // passed events has arrived.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res) =>
                        {
                            l_CurrentEventConfig = dm.DataAccess.GetList<EventConfig>(res);

                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res2) =>
                                {
                                dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2);
                                    i_TypesCalled++;
                                });
                            });
                        break;
                    case "Authorisations":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews", new List<Param>() { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res3 =>
                            {
                            dm.l_UserAssigns = dm.DataAccess.GetList<AuthorisationsAssign_View>(res3);
                                i_TypesCalled++;
                            }
                        );
                        break;
                    case "Appraisals":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetAppraisalAssignView", new List<Param>() { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res3 =>
                        {
                            dm.l_UserAppraisalAssigns = dm.DataAccess.GetList<AppraisalAssignView>(res3);
                        i_TypesCalled++;
                        });
                        break;
                    case "AuthorisationGroups":
                    case "Label":
                    case "Navigate":
                    case "Navigate New Window":
                    case "NavigateNewWindowWithSSO":
                        // These types have no user data to load, so they count as finished
                        // immediately.
                        i_TypesCalled++;
                        break;
                    case "Generic Survey":
                        // SurveyId is sent as null, and the result replaces the user's cached
                        // survey statuses.
                        dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyStatus", new List<Param> { new Param("SurveyId", null), new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                        {
                            dm.l_CurrentSurveys = dm.DataAccess.GetList<SurveyList>(res);
                            i_TypesCalled++;
                        });
                        break;
                }
            };
        }

        /// <summary>
        /// Wraps a folder in a clickable MenuTile keyed by its description. The click handlers come
        /// from GenerateButtonClicks and the content from CreateTileContent.
        /// </summary>
        public MenuTile LayoutTile(PathwayGenericFolder layout, PathwayFolder tileName, bool IsMember)
        {
            Color color = Color.White;
            MenuTile mt = new MenuTile
            {
                IsButton = true,
                Token = tileName.Description,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = false,
                IsVisible = true
            };
            // IsMember affects only the content's opacity; clicks on the tile still go through the
            // dependency check and navigation.
            mt.Content = CreateTileContent(mt, tileName, color, tileName.Description, IsMember, dm.Options);
            return mt;
        }
        
        /// <summary>
        /// Makes sure pathway items and categories are in the DataManager before
        /// GetActionsAndNavigate runs. An empty item list triggers Get_Pathway_Item followed by
        /// Get_Pathway_Category. An empty category list triggers only the second call, and with
        /// both present it goes straight on. AddAlterntivateActions runs on every path before
        /// navigation.
        /// </summary>
        void GetPathwayItems(PathwayFolder tileName)
        {
            if (dm.l_PathwayItems.Count == 0)
            {
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Item", new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, (res3) =>
                {
                    // The old list is cleared and then replaced by the parsed result.
                    dm.l_PathwayItems.Clear();
                    dm.l_PathwayItems = dm.DataAccess.GetList<PathwayItem>(res3);

                    AddAlterntivateActions();

                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Category", new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, (res5) =>
            {
                        dm.l_PathwayCategories = dm.DataAccess.GetList<PathwayCategory>(res5);
                GetActionsAndNavigate(tileName);
            }
                    );
                });
                return;
            }

            AddAlterntivateActions();

            if (dm.l_PathwayCategories.Count == 0)
            {
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Category", new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, (res5) =>
                {
                    dm.l_PathwayCategories = dm.DataAccess.GetList<PathwayCategory>(res5);
                    GetActionsAndNavigate(tileName);
                }
                    );
                return;
            }
            GetActionsAndNavigate(tileName);
        }

        /// <summary>
        /// Returns a single handler that runs on the main thread. It does nothing while the current
        /// page is disabled, which is the case from the start of a tap's loading until
        /// GetActionsAndNavigate re-enables it, so taps cannot overlap.
        /// </summary>
        public List<EventHandler> GenerateButtonClicks(PathwayFolder tileName, PathwayGenericFolder layout)
        {
            return new List<EventHandler> {
                (sender, e) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CurrentPage.IsEnabled)
                        {
                    // This folder's dependencies are copied into a new list, so
                    // LoopThroughDependencies can remove entries without touching l_Dependencies.
                    List<Generic_Dependency> l_DependentOnFolders = l_Dependencies.Where(w => w.Object_Id == tileName.Id).ToList();

                            // Dependency checking runs whenever any loaded dependency, for any
                            // folder, has table id 87. A folder with no dependencies of its own
                            // then goes straight through the empty-list branch.
                            if (l_Dependencies.Count(c => c.Dependency_Generic_Configuration_Table_Id == 87) > 0)
                            {
                                LoopThroughDependencies(l_DependentOnFolders, tileName);
                            }
                            else
                            {
                                pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == tileName.Pathway_Group_Id);

                                // Records activity 34 with the folder name, then dims and disables
                                // the page until loading finishes.
                                dm.RecordActivity(34, "Menu Button - " + tileName.Description);

                            CurrentPage.IsEnabled = false;
                            CurrentPage.Opacity = 0.7;

                                GetPathwayItems(tileName);
                            }
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Checks the folder's dependencies in order, removing each one that
        /// CalculateDependencyFolders reports complete and recursing. At the first incomplete one
        /// it shows a Locked alert naming the required folder, or does nothing if that folder is
        /// not in dm.l_PathwayFolders, and stops there. When the list runs out it records the click
        /// and loads items, as an unrestricted tap does. Example: with dependencies on A (complete)
        /// and B (half done), A is removed and the alert names B.
        /// </summary>
        private void LoopThroughDependencies(List<Generic_Dependency> l_DependentOnFolders, PathwayFolder tileName)
        {
            if (l_DependentOnFolders.Count > 0)
            {
                // Dependency_Value is used as the id of the folder that must be complete, checked
                // within the tapped folder's group.
                if (CalculateDependencyFolders(l_DependentOnFolders[0].Dependency_Value, tileName.Pathway_Group_Id))
                {
                    l_DependentOnFolders.RemoveAt(0);
                    LoopThroughDependencies(l_DependentOnFolders, tileName);
                    return;
                }

                PathwayFolder pf_Locked = dm.l_PathwayFolders.FirstOrDefault(f => f.Id == l_DependentOnFolders[0].Dependency_Value);
                if (pf_Locked != null)
                {
                    Application.Current.MainPage.DisplayAlert("Locked", "This item is dependent on you completing the " + pf_Locked.Description + " item", "OK");
                }
            }
            else
            {
                pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == tileName.Pathway_Group_Id);

                dm.RecordActivity(34, "Menu Button - " + tileName.Description);

                CurrentPage.IsEnabled = false;
                CurrentPage.Opacity = 0.7;

            GetPathwayItems(tileName);
        }
        }

        /// <summary>
        /// Recomputes the distinct action types over all loaded items, then picks the destination
        /// on the main thread. A folder with child folders (other than ones described ".") opens a
        /// nested folder page at once. A leaf folder first reloads the user data each action type
        /// needs, then opens a category menu if any of its items has a category, and a carousel
        /// otherwise.
        /// </summary>
        private void GetActionsAndNavigate(PathwayFolder tileName)
        {
            // GroupBy followed by First keeps one entry per distinct Action, in first-seen order.
            // The result replaces the field and is passed to any nested folder page.
            l_ActionTypes = dm.l_PathwayItems.GroupBy(g => g.Action).Select(s => s.First().Action).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                if (dm.l_PathwayFolders.Count(c => c.Parent_Id == tileName.Id && c.Description != ".") == 0)
                {
                    // Items with categories decide between the category menu and the carousel
                    List<PathwayItem> l_CategoryItems = dm.l_PathwayItems.Where(w => w.Parent_Id == tileName.Id && w.Category_Id.HasValue).ToList();
                    // Local flag and counter, so this load does not share state with the
                    // i_TypesCalled counter that CreateTiles polls.
                    bool b_FetchingProds = false;
                    int i_ItemTypesCalled = 0;

                    // Load the user data each action type needs before navigating
                    foreach (string ActionType in l_ActionTypes)
                    {
                        // Each case mirrors GetDataActionTypes but raises the local counter
                        // instead.
                        switch (ActionType)
                        {
                            case "Resource":
                            case "Resource Category":
                            case "Resource Non Mandatory":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res) =>
                                {
                                    dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res);
                                    i_ItemTypesCalled++;
                                });
                                break;
                            case "Elearning":
                            case "Custom Elearning":
                                if (dm.l_PathwayValidProducts == null || dm.l_PathwayValidProducts.Count == 0 && !b_FetchingProds)
                                {
                                    b_FetchingProds = true;
                                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, (result2) =>
                                    {
                                        b_FetchingProds = false;
                                        foreach (MultiUsersValidUsers_Employees_View vp in dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2))
                                        {
                                            if (dm.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                            {
                                                dm.l_PathwayValidProducts.Add(new ValidProduct() { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                                            }
                                        }

                                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (ar) =>
                                        {
                                            b_FetchingProds = false;
                                            foreach (MultiUsersValidCustomCourses_View vp in dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar))
                                            {
                                                if (dm.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                                {
                                                    dm.l_PathwayValidProducts.Add(new ValidProduct() { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                                                }
                                            }
                                            i_ItemTypesCalled++;
                                        });
                                    });
                                }
                                else
                                {
                                    i_ItemTypesCalled++;
                                }
                                break;
                            case "Event":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res) =>
                                {
                                    l_CurrentEventConfig = dm.DataAccess.GetList<EventConfig>(res);

                                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, (res2) =>
                                    {
                                        dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2);
                                        i_ItemTypesCalled++;
                                    });
                                });
                                break;
                            case "Authorisations":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews", new List<Param>() { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res3 =>
                                {
                                    dm.l_UserAssigns = dm.DataAccess.GetList<AuthorisationsAssign_View>(res3);
                                    i_ItemTypesCalled++;
                                });
                                break;
                            case "Appraisals":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetAppraisalAssignView", new List<Param>() { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res3 =>
                                {
                                    dm.l_UserAppraisalAssigns = dm.DataAccess.GetList<AppraisalAssignView>(res3);
                                    i_ItemTypesCalled++;
                                });
                                break;
                            case "AuthorisationGroups":
                            case "Label":
                            case "Navigate":
                            case "Navigate New Window":
                            case "NavigateNewWindowWithSSO":
                                i_ItemTypesCalled++;
                                break;
                            case "Generic Survey":
                                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyStatus", new List<Param> { new Param("SurveyId", null), new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                {
                                    dm.l_CurrentSurveys = dm.DataAccess.GetList<SurveyList>(res);
                                    i_ItemTypesCalled++;
                                });
                                break;
                        }
                    }

                    // Polls every half second until each action type has reported back. The page
                    // is re-enabled before the next page is pushed.
                    Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                    {
                        if (i_ItemTypesCalled < l_ActionTypes.Count)
                        {
                            return true;
                        }

                        CurrentPage.IsEnabled = true;
                        CurrentPage.Opacity = 1;

                        // Check for categories
                        if (l_CategoryItems.Count > 0)
                        {
                            // The distinct category ids of this folder's items select the
                            // categories passed to the category menu. For example, items in
                            // categories 3, 3 and 5 give ids 3 and 5.
                            List<int> l_PCIds = l_CategoryItems.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                            List<PathwayCategory> l_Categories = dm.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();
                            Application.Current.MainPage.Navigation.PushAsync(new Forms.Menu.Menu(new PathwayCategoryMenu(dm, l_Categories, tileName, pg_ClickedGroup), dm));
                            return false;
                        }

                        Page carousel = null;
                        carousel = new PathwayCarousel(dm, tileName, pg_ClickedGroup, -1, false, "");
                        Application.Current.MainPage.Navigation.PushAsync(carousel);
                        return false;
                    });
                    return;
                }

                CurrentPage.IsEnabled = true;
                CurrentPage.Opacity = 1;

                // The nested page receives only the direct child folders and a one-entry group
                // list. It keeps the same pathway and the action types computed above.
                List<PathwayFolder> pathwayFolders = dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Description != ".").ToList();

                //always need to pass a list of groups even if its only one group
                Application.Current.MainPage.Navigation.PushAsync(new Forms.Menu.Menu(new PathwayGenericFolder(dm, gpr_Current, pathwayFolders, new List<PathwayGroup> { pg_ClickedGroup }, l_ActionTypes), dm));
                dm.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
            });
        }

        /// <summary>
        /// Builds one folder tile: a background, an icon overlay, the title and a status image.
        /// Folders that have a Parent_Id also get a progress bar computed from their items.
        /// Computing that bar also updates the running pathway average through
        /// WorkOutTotalPathwayPercentage and may set the end-video flag. Tiles for groups the user
        /// is not a member of are drawn at half opacity.
        /// </summary>
        public Frame CreateTileContent(MenuTile tile, PathwayFolder tileName, Color color, string id, bool IsMember, Options options)
                    {
            Grid layout = new Grid() { Margin = new Thickness(0), BackgroundColor = options.MainPathwayBGColor, RowSpacing = 2 };
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            if (tileName.Parent_Id.HasValue)
            {
                // The third row, 8 high or 20 with AddPercentage, exists only for child folders
                // and holds the progress bar.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength((AddPercentage ? 20 : 8), GridUnitType.Absolute) });
            }
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Pathway folder icon
            if (options.PathwayFolderIconBackground != null)
            {
                // Either a background image or a disabled transparent button, spanning rows 0 and
                // 1 (top 0 to bottom 2).
                layout.Children.Add(new CachedImage { Source = options.PathwayFolderIconBackground, HeightRequest = options.PathwayGroupTemplateHeight, WidthRequest = options.PathwayGroupTemplateHeight, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.Fill }, 0, 1,0,2);
            }
            else
            {
                layout.Children.Add(new Button
                {
                    FontFamily = options.TextFamily,
                    BackgroundColor = Color.Transparent,
                    ClassId = "colorView",
                    CornerRadius = 0,
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                }, 0, 1, 0, 2);
            }

            // Old default code in here to pull the icon from the CDN
            PathwayIcon pci = null;

            // When no fixed tile icon is configured, the icon comes from the folder's Icon_Id
            // looked up in dm.l_PathwayIcons. A missing folder or icon leaves the source null.
            if (options.PathwayGroupTileIcon == null)
            {
                PathwayFolder pf = dm.l_PathwayFolders.FirstOrDefault(f => f.Id == tileName.Id);
                pci = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf?.Icon_Id);
            }

            CachedImage cm_Overlay = new CachedImage { Source = options.PathwayGroupTileIcon ?? pci?.CDN_Address, HeightRequest = options.PathwayGroupTemplateHeight, WidthRequest = options.PathwayGroupTemplateHeight, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // Added with no position, so it sits in row 0, column 0.
            layout.Children.Add(cm_Overlay);

            if (!IsMember)
            {
                layout.Opacity = 0.5;
            }

            // The title has the branding name removed, is upper-cased and goes in row 1.
            layout.Children.Add(new Label { Text = tileName.Description.Replace(options.BrandingName, "").ToUpper(), Margin = new Thickness(2, 5, 2, 0), ClassId = id, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, TextColor = options.DarkText, FontSize = options.PrimaryTextSize, FontFamily = options.TextFamily, LineBreakMode = LineBreakMode.WordWrap }, 0, 1);

            // Right
            CachedImage img = new CachedImage { Source = "", HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 8, 8, 0), Aspect = Aspect.AspectFit };
            // Status image in the top-right corner. Its source stays empty until every counted
            // item is complete.
            layout.Children.Add(img);

            if (!IsMember)
            {
                layout.Opacity = 0.5;
            }

            // Get groups and check for folders with this tile as parent id
            if (tileName.Parent_Id != null)
            {
                // Check the amount of child tiles in this tile
                List<PathwayItem> l = dm.l_PathwayItems.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList();
                // Items are gathered from this folder within its group. If there are none, items
                // one level down, in its child folders, are used instead. totalTiles starts as the
                // number of items gathered.
                int totalTiles = l.Count;

                if (totalTiles == 0)
                {
                    // Get child folders
                    List<PathwayFolder> l_ChildFolders = dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList();
                    foreach (PathwayFolder pf in l_ChildFolders)
                    {
                        l.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList());
                    }
                    totalTiles = l.Count;
                }

                foreach (PathwayItem items in l)
                {
                    // check the item can actually be found before adding to the counter
                    switch (items.Action)
                    {
                        // Elearning items count towards the total only when the user has a
                        // matching product (CustomCourseId 0, ProductId equal to Action_Data) or
                        // custom course (ProductId 0, CustomCourseId equal to Action_Data).
                        case "Elearning":
                        case "Custom Elearning":
                            if (dm.l_PathwayValidProducts.Count(c => (c.CustomCourseId == 0 && c.ProductId.ToString() == items.Action_Data.ToString()) || (c.ProductId == 0 && c.CustomCourseId.ToString() == items.Action_Data)) == 0)
                            {
                                totalTiles--;
                            }
                            break;
                        case "Event":
                            // An event counts only when a config entry carries its course name id
                            // and site, position and division are each 0 or equal to the user's
                            // own value. A user with no site therefore matches only entries whose
                            // site is 0.
                            if (l_CurrentEventConfig.Count(c =>
                                c.EventCourseNameId.ToString() == items.Action_Data.ToString() && (c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value)) &&
                                    (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value)) &&
                                    (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) == 0)
                            {
                                totalTiles--;
                            }
                            break;
                        case "Label":
                        case "Resource Non Mandatory":
                        case "Resource Category":
                            // These types never count towards the total and never add to
                            // completion.
                            totalTiles--;
                            break;
                    }
                }

                // Work out the percentage complete
                double percentage_Complete = 0;
                // Completion tally: one per finished item, judged against the same cached user
                // data.
                foreach (PathwayItem items in l)
                {
                    switch (items.Action)
                    {
                        case "Resource":
                            if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                            {
                                percentage_Complete++;
                            }
                            break;
                        case "Elearning":
                        case "Custom Elearning":
                            // Matches on either id. A product counts as done with status Complete,
                            // and a custom course with Pass.
                            ValidProduct vp = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                            if (vp != null)
                            {
                                if (vp.CustomCourseId == 0 && vp.CurrentStatus == "Complete")
                                {
                                    percentage_Complete++;
                                }
                                else if (vp.CustomCourseId > 0 && vp.CurrentStatus == "Pass")
                                {
                                    percentage_Complete++;
                                }
                            }
                            break;
                        case "Authorisations":
                            if (dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate.HasValue && f.AuthorisedDate.HasValue) != null)
                            {
                                percentage_Complete++;
                            }
                            break;
                        case "AuthorisationGroups":
                            // An authorisation group counts as done when none of its assignments
                            // lacks either date. That includes a group with no assignments at all.
                            if (dm.l_UserAssigns.Where(f => f.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => !c.SelfAuthDate.HasValue || !c.AuthorisedDate.HasValue) == 0)
                            {
                                percentage_Complete++;
                            }
                            break;
                        case "Event":
                            // An event counts as done when it is in the passed list and still
                            // applies to the user under the same site, position and division rule
                            // used for the total.
                            if (dm.l_EventCourseNamesPassed.FirstOrDefault(f => f.EventCourseNamesId.ToString() == items.Action_Data) != null && l_CurrentEventConfig.Count(c => c.EventCourseNameId.ToString() == items.Action_Data.ToString() && (c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value)) && (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value)) && (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) > 0)
                            {
                                percentage_Complete++;
                            }
                            break;
                        case "Appraisals":
                            if (dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data) is AppraisalAssignView aav && aav.AppraisalStatus == "Complete")
                            {
                                percentage_Complete++;
                            }
                            break;
                        case "Generic Survey":
                            SurveyList sl = dm.l_CurrentSurveys.FirstOrDefault(f => f.SurveyId.ToString() == items.Action_Data);
                            if (sl != null && (sl.Status == "Complete" || sl.Status == "Submitted"))
                            {
                                percentage_Complete++;
                            }
                            break;
                    }
                }

                // work the percentage
                double dbl_Percentage = 0;
                if (totalTiles > 0)
                {
                    // Example: 2 done out of 3 counted gives 0.667, which becomes 66.67 after
                    // scaling.
                    dbl_Percentage = percentage_Complete / totalTiles;

                    if (dbl_Percentage > 0)
                        dbl_Percentage *= 100;

                    if (dbl_Percentage != 100)
                    {
                        // A child tile with a positive total that is not exactly 100% sets the
                        // flag that stops CreateTiles opening the end video. Tiles with a total of
                        // 0 leave it unchanged.
                        b_PrilevioOutroVideoHidden = true;
                    }
                }

                // Progress Grid
                i_LocalGroupCount += 1;

                // The count is raised first, so WorkOutTotalPathwayPercentage never divides by
                // zero. A tile with nothing countable contributes 0 to the average.
                WorkOutTotalPathwayPercentage(dbl_Percentage);

                const int i_ProgressHeight = 10;
                Grid g_ProgressGrid = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = i_ProgressHeight };

                // Background of the bar - Grey
                Grid g_BackgroundBar = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = options.LightGrey };

                // Two columns, the filled part and the remainder; their widths are set below.
                g_BackgroundBar.ColumnDefinitions.Add(new ColumnDefinition { });
                g_BackgroundBar.ColumnDefinitions.Add(new ColumnDefinition { });

                // The filled box uses a fixed colour when AddPercentage is on and the tile is at
                // 100%, and options.Primary otherwise.
                g_BackgroundBar.Children.Add(new BoxView { BackgroundColor = (AddPercentage && dbl_Percentage == 100) ? Color.FromHex("52EAC1") : options.Primary }); // percentage is what it says, the actual bar
                g_BackgroundBar.Children.Add(new BoxView { BackgroundColor = options.LightGrey }, 1 /* column */, 0); // The remaining grey bar

                // Add the item for the progress to the footer
                g_ProgressGrid.Children.Add(g_BackgroundBar);
                layout.Children.Add(g_ProgressGrid, 0 /* column */, 2 /* row */);

                // This is to stop the issue with widths going below 0
                if (percentage_Complete == 0 || totalTiles == 0)
                {
                    // With nothing done or nothing to count, the filled column is zero wide and
                    // the grey column takes the whole bar.
                    g_BackgroundBar.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                    g_BackgroundBar.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    // Star widths split the bar in proportion: 2 done of 3 gives 2* and 1*, so two
                    // thirds are filled.
                    g_BackgroundBar.ColumnDefinitions[0].Width = new GridLength(percentage_Complete, GridUnitType.Star);
                    if (totalTiles == percentage_Complete)
                    {
                        // When all items are done, the remainder collapses and the completion
                        // image appears; one branding name uses a fixed image instead.
                        g_BackgroundBar.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);

                        img.Source = dm.Options.PathwayCompleteImage;

                        if (new List<string> { "Calsavex" }.Contains(dm.Options.BrandingName))
                        {
                            img.Source = "https://cdn.learning.example/apps/shell/tick.png";
                        }
                    }
                    else
                    {
                        g_BackgroundBar.ColumnDefinitions[1].Width = new GridLength(totalTiles - percentage_Complete, GridUnitType.Star);
                    }
                }

                // Percentages
                if (AddPercentage)
                {
                    // The rounded percentage label is overlaid on the bar in row 2. Rounding is
                    // half-to-even, so 66.67 shows as 67 % and 12.5 as 12 %.
                    Grid g_Formatting = new Grid { Margin = new Thickness(0), Padding = 0 };
                    g_Formatting.Children.Add(new Label { Margin = new Thickness(0), Text = Math.Round(dbl_Percentage, 0) + " %", ClassId = id, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, TextColor = options.DarkText, FontSize = options.PrimaryTextSize + 1, FontFamily = options.TextFamily }); // percentage
                    layout.Children.Add(g_Formatting, 0 /* column */, 2 /* row */);
                }
            }

            // Single item Frame
            Frame frame = new Frame { Content = layout, HasShadow = dm.Options.PathwayGroupMenuTileShadow, Margin = 6, BackgroundColor = Color.FromHex("FAFAFA"), Padding = 0 };
            // The tile is wrapped in a frame whose shadow follows PathwayGroupMenuTileShadow.
            return frame;
        }

        /// <summary>
        /// i_TypesCalled counts finished loads for GetDataActionTypes and is reset on every
        /// appearance. b_GettingProds keeps that method from starting a second product fetch.
        /// </summary>
        int i_TypesCalled = 0;
        bool b_GettingProds = false;
        /// <summary>
        /// Running totals for the pathway average. Each child tile's CreateTileContent call feeds
        /// them, and CreateTiles reads i_FinalPercent and PercentageTriggered for the progression
        /// request.
        /// </summary>
        int i_LocalGroupCount = 0;
        int i_AddEachPercentage = 0;
        double i_FinalPercent = 0;
        bool PercentageTriggered = false;
        /// <summary>
        /// Adds a tile's percentage to an integer running sum, dropping the fraction, and
        /// recomputes the average by integer division over the tiles counted so far. Example: tiles
        /// at 66.67 and 100 give sums of 66 and then 166, so the average ends at 83. Callers raise
        /// i_LocalGroupCount before calling.
        /// </summary>
        public void WorkOutTotalPathwayPercentage(double _progress)
        {
            i_AddEachPercentage = (int)(i_AddEachPercentage + _progress);
            i_FinalPercent = i_AddEachPercentage / i_LocalGroupCount;
            // Tells CreateTiles that at least one progress value exists.
            PercentageTriggered = true;
        }

        /// <summary>
        /// On the main thread, pops each page above MenuInstance, or every page above the root when
        /// MenuInstance is not on the stack, then pushes the given page with animation. A null page
        /// is ignored.
        /// </summary>
        public void NavigatePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (page == null)
                {
                    return;
                }

                List<Page> pages = CurrentPage.Navigation.NavigationStack.ToList();
                if (pages.Count > 1)
                {
                    // The root entry is removed from the copy, so it is never popped.
                    pages.RemoveAt(0);
                    foreach (Page p in Enumerable.Reverse(pages))
                    {
                        if (MenuInstance != null && p == MenuInstance)
                        {
                            break; //do not pop this page off
                        }
                        p.Navigation.PopAsync(false); // no animation on purpose to stop lag
                    }
                }

                CurrentPage.Navigation.PushAsync(page, true);
            });
        }

        /// <summary>
        /// Sets AlternativeAction on every loaded item. A few actions map to another name, for
        /// example Custom Elearning to Elearning and Label to Read Only; all other actions keep
        /// their own name. It runs whenever items are about to be navigated to.
        /// </summary>
        void AddAlterntivateActions()
        {
            foreach (PathwayItem pi in dm.l_PathwayItems)
            {
                pi.AlternativeAction = pi.Action;

                switch (pi.Action)
                {
                    case "Custom Elearning":
                        pi.AlternativeAction = "Elearning";
                        break;
                    case "AuthorisationGroups":
                        pi.AlternativeAction = "Authorisations";
                        break;
                    case "Resource Non Mandatory":
                        pi.AlternativeAction = "Resource";
                        break;
                    case "Label":
                        pi.AlternativeAction = "Read Only";
                        break;
                    case "Generic Survey":
                        pi.AlternativeAction = "Survey";
                        break;
                    case "NavigateNewWindowWithSSO":
                        pi.AlternativeAction = "External Links";
                        break;
                }
            }
        }

        /// <summary>
        /// Decides whether a folder's items are complete within a group. It uses the same item
        /// gathering, total and completion rules as the tile progress bar, but draws nothing. It
        /// returns true at 100% or more, and also when nothing countable remains, for example a
        /// folder holding only labels or no loaded items. Example: two Elearning items with one
        /// done give 50%, so it returns false.
        /// </summary>
        bool CalculateDependencyFolders(int i_DependencyFolderId, int i_PathwayGroupId)
        {
            List<PathwayItem> l = dm.l_PathwayItems.Where(w => w.Parent_Id == i_DependencyFolderId && w.Pathway_Group_Id == i_PathwayGroupId).ToList();
            int totalTiles = l.Count;

            if (totalTiles == 0)
            {
                // Get child folders
                List<PathwayFolder> l_ChildFolders = dm.l_PathwayFolders.Where(w => w.Parent_Id == i_DependencyFolderId && w.Pathway_Group_Id == i_PathwayGroupId).ToList();
                foreach (PathwayFolder pf in l_ChildFolders)
                {
                    l.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == i_PathwayGroupId).ToList());
                }
                totalTiles = l.Count;
            }

            // Same total adjustment as in CreateTileContent.
            foreach (PathwayItem items in l)
            {
                // check the item can actually be found before adding to the counter
                switch (items.Action)
                {
                    case "Elearning":
                    case "Custom Elearning":
                        if (dm.l_PathwayValidProducts.Count(c => (c.CustomCourseId == 0 && c.ProductId.ToString() == items.Action_Data.ToString()) || (c.ProductId == 0 && c.CustomCourseId.ToString() == items.Action_Data)) == 0)
                        {
                            totalTiles--;
                        }
                        break;
                    case "Event":
                        if (l_CurrentEventConfig.Count(c =>
                            c.EventCourseNameId.ToString() == items.Action_Data.ToString() && (c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value)) &&
                                (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value)) &&
                                (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) == 0)
                        {
                            totalTiles--;
                        }
                        break;
                    case "Label":
                    case "Resource Non Mandatory":
                    case "Resource Category":
                        totalTiles--;
                        break;
                }
            }

            // Work out the percentage complete
            double percentage_Complete = 0;
            // Same completion tally as in CreateTileContent.
            foreach (PathwayItem items in l)
            {
                switch (items.Action)
                {
                    case "Resource":
                        if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                        {
                            percentage_Complete++;
                        }
                        break;
                    case "Elearning":
                    case "Custom Elearning":
                        ValidProduct vp = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                        if (vp != null)
                        {
                            if (vp.CustomCourseId == 0 && vp.CurrentStatus == "Complete")
                            {
                                percentage_Complete++;
                            }
                            else if (vp.CustomCourseId > 0 && vp.CurrentStatus == "Pass")
                            {
                                percentage_Complete++;
                            }
                        }
                        break;
                    case "Authorisations":
                        if (dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate.HasValue && f.AuthorisedDate.HasValue) != null)
                        {
                            percentage_Complete++;
                        }
                        break;
                    case "AuthorisationGroups":
                        if (dm.l_UserAssigns.Where(f => f.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => !c.SelfAuthDate.HasValue || !c.AuthorisedDate.HasValue) == 0)
                        {
                            percentage_Complete++;
                        }
                        break;
                    case "Event":
                        if (dm.l_EventCourseNamesPassed.FirstOrDefault(f => f.EventCourseNamesId.ToString() == items.Action_Data) != null && l_CurrentEventConfig.Count(c => c.EventCourseNameId.ToString() == items.Action_Data.ToString() && (c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value)) && (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value)) && (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) > 0)
                        {
                            percentage_Complete++;
                        }
                        break;
                    case "Appraisals":
                        AppraisalAssignView aav = dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data);
                        if (aav != null && aav.AppraisalStatus == "Complete")
                        {
                            percentage_Complete++;
                        }
                        break;
                    case "Generic Survey":
                        SurveyList sl = dm.l_CurrentSurveys.FirstOrDefault(f => f.SurveyId.ToString() == items.Action_Data);
                        if (sl != null && (sl.Status == "Complete" || sl.Status == "Submitted"))
                        {
                            percentage_Complete++;
                        }
                        break;
                }
            }

            // work the percentage
            double dbl_Percentage = 0;
            if (totalTiles > 0)
            {
                dbl_Percentage = percentage_Complete / totalTiles;

                if (dbl_Percentage > 0)
                    dbl_Percentage *= 100;

                // Worked case: 3 counted and 3 done gives 100, so the result is true.
                if (dbl_Percentage >= 100)
                {
                    // Completed
                    return true;
                }
                return false;
            }
            // A total of 0 counts as complete, so a dependency on a folder with nothing countable
            // never locks the dependent folder.
            return true; // Complete
        }

        /// <summary>
        /// Marks the resource viewed on the server through dm.MarkResourceViewedCompleted. It adds
        /// the id to the local viewed list if missing, so progress counts it without a reload. On
        /// iOS and Android it then opens a page with a web view on the given URL; on other
        /// platforms only the marking happens.
        /// </summary>
        private void OpenBookshelfItem(int ResourceId, string Url, string Description)
        {
            // Update the database that this resource has been viewed
            dm.DataAccess.CallProcedure(dm.SessionId, "MarkResourceViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("ResourceId", ResourceId) }, dm.MarkResourceViewedCompleted);

            if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == ResourceId) == 0)
            {
                dm.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult { ResourceId = ResourceId });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ContentPage cp = new ContentPage { Title = Description, BackgroundColor = dm.Options.PageBackground };
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    WebView wv = new WebView { BackgroundColor = dm.Options.PageBackground };
                    cp.Content = wv;
                    // The page is pushed first, and the web view source is set afterwards from the
                    // URL converted by HelperMethods.GetUrl.
                    CurrentPage.Navigation.PushAsync(cp);

                    wv.Source = (WebViewSource)Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
                }
            });
        }

    }
}

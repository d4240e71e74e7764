/*
 * Builds a two-column menu of tiles for the folders of one pathway group, either its top-level
 * folders or the children of a given folder, and handles tapping a tile. The constructor picks the
 * folders, sizes the grid and builds a fixed header, but tiles are built only when the menu's
 * appear handlers run. CreateTiles then starts the data-manager procedures that the configured
 * action types need, and a half-second timer polls a shared counter until every type has reported.
 * Once all have reported, each tile is built by LayoutTile and CreateTileContent. Inside a folder,
 * each tile gets a progress bar computed from the lists those procedures filled.
 * GenerateButtonClicks pushes a deeper folder menu, a category menu or a carousel, depending on
 * what sits under the tapped folder.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PathwayFolderMenu : MenuData
    {
        /// <summary>
        /// Gets the current page.
        /// </summary>
        /// <value>The current page.</value>
        public static Page CurrentPage
        {
            get
            {
                // Falls back in stages: null when there is no main page or it has no navigation,
                // the main page itself when its stack is empty, otherwise the page on top of the
                // stack.
                var mainPage = Application.Current.MainPage;
                if (mainPage == null || mainPage.Navigation == null)
                {
                    return null;
                }

                if (mainPage.Navigation.NavigationStack == null || mainPage.Navigation.NavigationStack.Count == 0)
                {
                    return mainPage;
                }

                return mainPage.Navigation.NavigationStack.LastOrDefault();
            }
        }

        /// <summary>
        /// The data manager.
        /// </summary>
        public DataManager dm;
        /// <summary>
        /// The current menu.
        /// </summary>
        private Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;

        /// <summary>
        /// The l pathway folders to draw.
        /// </summary>
        List<PathwayFolder> l_PathwayFoldersToDraw = new List<PathwayFolder>();
        /// <summary>
        /// The l action types.
        /// </summary>
        public List<string> l_ActionTypes = new List<string>();

        /// <summary>
        /// The pg current.
        /// </summary>
        private PathwayGroup pg_Current;
        /// <summary>
        /// The pf folder.
        /// </summary>
        private PathwayFolder pf_Folder;

        /// <summary>
        /// The l current event config.
        /// </summary>
        List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Bravatec.Xamarin.Shell.PathwayFolderMenu"/> class.
        /// </summary>
        /// <param name="dataManager">Data manager.</param>
        /// <param name="l_Actions">L_actions.</param>
        /// <param name="p_PathGroup">P_path group.</param>
        /// <param name="pf">Pf.</param>
        public PathwayFolderMenu(DataManager dataManager, List<string> l_Actions, PathwayGroup p_PathGroup, PathwayFolder pf)
        {
            // The data manager is shared by every tile handler and callback below, and its lists
            // (valid products, viewed resources, assignments, passed events) are filled by
            // CreateTiles and read by CreateTileContent.
            dm = dataManager;
            pf_Folder = pf;
            pg_Current = p_PathGroup;
            // ToList takes a separate list, so later changes to the caller's list do not change
            // which procedures this menu runs.
            l_ActionTypes = l_Actions.ToList();

            this.Title = "";
            this.HasNavigationBar = false;
            this.HasFooter = false;
            this.BackgroundColor = dm.Options.PathwayBackgroundColor;
            // A null folder means this menu shows the group's root level; otherwise it shows the
            // direct children of that folder, always limited to the same group.
            if (pf_Folder == null)
            {
                l_PathwayFoldersToDraw = dm.l_PathwayFolders.Where(w => !w.Parent_Id.HasValue && w.Pathway_Group_Id == p_PathGroup.Pathway_Group_Id).ToList();
            }
            else
            {
                l_PathwayFoldersToDraw = dm.l_PathwayFolders.Where(w => w.Parent_Id == pf_Folder.Id && w.Pathway_Group_Id == p_PathGroup.Pathway_Group_Id).ToList();
            }
            // Two tiles share a row, so the row count is half the folder count rounded up: 5
            // folders give 2.5, which rounds away from zero to 3 rows, and 4 folders give 2 rows.
            var rowcount = decimal.Round((decimal)l_PathwayFoldersToDraw.Count / 2, 0, MidpointRounding.AwayFromZero);
            this.Columns.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            this.Columns.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            // One equal-star row is added per pair of folders; RowTemplate below sets a fixed
            // height from the options for rows the menu may add beyond these.
            for (decimal i = 0; i < rowcount; i++)
            {
                this.Rows.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            this.RowTemplate = new RowDefinition() { Height = new GridLength(dataManager.Options.PathwayGroupTemplateHeight) };
            this.Margin = 0;
            this.Padding = 10;
            this.ColumnSpacing = 10;
            this.RowSpacing = 10;
            // Rendering is held back because the tiles do not exist yet; CreateTiles builds them
            // only after the async data has arrived.
            this.RenderOnCreation = false;
            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                this.BackgroundImage = dataManager.Options.PathwayBackgroundImage;
            }
            // The header grid is 150 high, matching HeaderRow below, and splits it 4:3 between the
            // back-navigation area and the group title.
            Grid headerGrid = new Grid()
            {
                HeightRequest = 150
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            // back arrow //
            var tapBackNav = new TapGestureRecognizer();
            // The arrow, the back label, the tap target and the pathway icon are added without a
            // position, so all four overlap in row 0 and are told apart only by their margins and
            // alignment.
            headerGrid.Children.Add(new Image()
            {
                Source = dataManager.Options.PathwayBackArrow,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = 10
            });
            // The back label shows the parent folder's description, or "Groups" at the root level
            // where the previous page is the group list.
            headerGrid.Children.Add(new Label()
            {
                Text = (pf != null) ? pf.Description : "Groups",
                Margin = new Thickness(30, 15, 0, 0),
                FontSize = dataManager.Options.SmallTextSize,
                TextColor = dataManager.Options.PathwayBackNavColour,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            });
            BoxView tapView;
            // The transparent 90 by 50 box sits over the arrow and label and carries the tap
            // recogniser, so the whole top-left corner acts as the back button rather than just
            // the small arrow image.
            headerGrid.Children.Add(tapView = new BoxView()
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                WidthRequest = 90,
                HorizontalOptions = LayoutOptions.Start
            });
            tapView.GestureRecognizers.Add(tapBackNav);
            headerGrid.Children.Add(new Image()
            {
                Source = dataManager.Options.PathwayIcon,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(100, 15, 100, 0),
                HeightRequest = 100
            });
            Label title = new Label()
            {
                Text = p_PathGroup.Description,
                Margin = new Thickness(15, 0),
                FontSize = dataManager.Options.LargeTextSize + 2,
                TextColor = dataManager.Options.PathwayBackNavColour,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = dataManager.Options.TextFamily
            };
            // The title goes in row 1, the lower 3-star part of the header.
            headerGrid.Children.Add(title, 0, 1);
            tapBackNav.Tapped += (sender, e) =>
            {
                // The back tap pops whatever page is on top of the main page's navigation stack.
                Application.Current.MainPage.Navigation.PopAsync();
            };
            this.HasHeader = true;
            this.HeaderRow = new RowDefinition { Height = 150 };
            this.FixedHeader = true;

            this.Header = headerGrid;

            // The menu reference arrives only through the appear event, so it is stored here for
            // CreateTiles, which returns at once while it is still null.
            AppearEventHandlers.Add((sender, e) =>
            {
                _currentMenu = e.Menu;
                CreateTiles(l_PathwayFoldersToDraw);
            });
        }

        /// <summary>
        /// Creates the tiles.
        /// </summary>
        /// <param name="l_Folders">L_folders.</param>
        private void CreateTiles(List<PathwayFolder> l_Folders)
        {
            // Without a menu there is nothing to lay the tiles into; this also keeps the method
            // from running before the appear event has supplied one.
            if (_currentMenu == null)
            {
                return;
            }

            //get Products
            var i_TypesCalled = 0;
            // The flag stops a second products fetch in the same pass: if both "Elearning" and
            // "Custom Elearning" are listed and the list starts empty, the first starts the fetch
            // and the second falls through to the else branch and counts at once.
            bool b_GettingProds = false;
            foreach (string s_Type in l_ActionTypes)
            {
                switch (s_Type)
                {
                    // Both resource types run the same procedure and overwrite the same
                    // viewed-resources list, so each still counts one toward the total.
                    case "Resource":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res => { dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res, true); i_TypesCalled++; });
                        break;
                    case "Resource Category":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res => { dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res, true); i_TypesCalled++; });
                        break;
                    case "Elearning":
                    case "Custom Elearning":
                        // The fetch runs only when the shared product list is null or empty. Once
                        // it has entries from an earlier visit, this type counts at once and the
                        // existing entries are reused.
                        if (dm.l_PathwayValidProducts == null || (dm.l_PathwayValidProducts.Count == 0 && !b_GettingProds))
                        {
                            b_GettingProds = true;
                            // Standard products are added first with a CustomCourseId of 0, and
                            // custom courses are fetched only inside this callback, so the type is
                            // counted only after both calls have returned.
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, res2 =>
                            {
                                foreach (var vp in dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(res2, true))
                                {
                                    // A product is added only if no entry has its ProductId yet,
                                    // so repeated rows from the procedure do not create duplicate
                                    // entries.
                                    if (dm.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                    {
                                        dm.l_PathwayValidProducts.Add(new ValidProduct()
                                        {
                                            ProductId = vp.ProductId,
                                            CustomCourseId = 0,
                                            CurrentStatus = vp.CurrentStatus,
                                            PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
                                        });
                                    }
                                }
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, ar =>
                                {
                                    b_GettingProds = false;
                                    foreach (var vp in dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar, true))
                                    {
                                        // Custom courses are stored with ProductId 0 and
                                        // deduplicated by CustomCourseId; a missing percentage
                                        // counts as 0.
                                        if (dm.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                        {
                                            dm.l_PathwayValidProducts.Add(new ValidProduct()
                                            {
                                                ProductId = 0,
                                                CustomCourseId = vp.CustomCoursesId,
                                                CurrentStatus = vp.CurrentStatus,
                                                PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0.0, 0).ToString())
                                            });
                                        }
                                    }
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
                        // Event data needs two chained calls: the event configuration, kept on
                        // this instance for the visibility checks in CreateTileContent, and then
                        // the passed course names; only the second callback counts the type.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                        {
                            l_CurrentEventConfig = dm.DataAccess.GetList<EventConfig>(res, true);
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res2 =>
                            {
                                dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2, true);
                                i_TypesCalled++;
                            });
                        });
                        break;
                    case "Authorisations":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res => { dm.l_UserAssigns = dm.DataAccess.GetList<AuthorisationsAssign_View>(res, true); i_TypesCalled++; });
                        break;
                    case "Appraisals":
                        // These types need no data fetched here, so each counts at once.
                        i_TypesCalled++;
                        break;
                    case "AuthorisationGroups":
                        i_TypesCalled++;
                        break;
                    case "Label":
                        i_TypesCalled++;
                        break;
                    // Unknown types also count at once, which keeps the timer from waiting forever
                    // on a type that started no call.
                    default:
                        i_TypesCalled++;
                        break;
                }
            }

            // Polls every half second; returning true keeps the timer running and returning false
            // stops it once the tiles are built. The counter is bumped inside data-access
            // callbacks, and the timer only reads it.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                if (i_TypesCalled >= l_ActionTypes.Count)
                {
                    var tiles = new List<MenuTile>();
                    // A folder of this group whose Parent_Id is 0 is preferred as the parent; if
                    // none exists the current folder is used. At the root, both are null, and
                    // comparing a null Parent_Id with a null Id is true, so the root folders pass
                    // the filter below.
                    var pf_Parent = dm.l_PathwayFolders.FirstOrDefault(w => w.Pathway_Group_Id == pg_Current?.Pathway_Group_Id && w.Parent_Id == 0);
                    if (pf_Parent == null)
                    {
                        pf_Parent = pf_Folder;
                    }
                    foreach (var pf in l_Folders.Where(w => w.Parent_Id == pf_Parent?.Id))
                    {
                        // A folder with no matching icon gets a null icon, which CreateTileContent
                        // turns into an image with no source.
                        var icon = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf?.Icon_Id);
                        tiles.Add(LayoutTile(this, pf, icon));
                    }
                    // The tiles are assigned before the menu's data is set and before the page is
                    // set up, then the layout is built, so CreateMenuLayout sees the finished tile
                    // list.
                    Tiles = tiles;
                    _currentMenu.MenuData = this;
                    MenuContainerPage.SetupPage(_currentMenu, dm.Options, this, dm);
                    _currentMenu.CreateMenuLayout();
                    return false;
                }
                return true;
            });
        }
        /// <summary>
        /// Layouts the tile.
        /// </summary>
        /// <returns>The tile.</returns>
        /// <param name="tileName">Tile name.</param>
        public MenuTile LayoutTile(PathwayFolderMenu layout, PathwayFolder tileName, PathwayIcon icon)
        {
            Color color = Color.White;
            // The tile is a button whose token is the folder description and whose only click
            // handler comes from GenerateButtonClicks.
            var gestureRecogniser = new MenuTile
            {
                IsButton = true,
                Token = tileName.Description,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = false,
                IsVisible = true
            };
            // Content is built after the tile object exists because CreateTileContent takes the
            // tile as a parameter.
            gestureRecogniser.Content = CreateTileContent(gestureRecogniser, tileName, color, tileName.Description, icon, dm.Options);
            return gestureRecogniser;
        }
        public List<EventHandler> GenerateButtonClicks(PathwayFolder tileName, PathwayFolderMenu layout)
        {
            return new List<EventHandler> {
                (sender, e) =>
                {
                    // Each tap is logged with the folder description before navigating.
                    dm.RecordActivity(34, "Menu Button - " + tileName.Description);
                    // Navigation runs on the main thread because it pushes pages and changes the
                    // current page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentPage.IsEnabled = true;
                        // The target page depends on what lies under the tapped folder: child
                        // folders open another folder menu for it, pathway items that have a
                        // category open a category menu, and anything else opens the carousel for
                        // the folder.
                        if (dm.l_PathwayFolders.Count(c => c.Parent_Id == tileName.Id) > 0)
                        {
                            Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayFolderMenu(dm, l_ActionTypes, pg_Current, tileName), dm));
                        }
                        else
                        {
                            var l_Items = dm.l_PathwayItems.Where(w => w.Pathway_Group_Id == tileName.Pathway_Group_Id && w.Parent_Id == tileName.Id && w.Category_Id != null).ToList();
                            if (l_Items.Count > 0)
                            {
                                // Grouping by category and taking the first of each group yields
                                // each category id once, so a folder with items in categories 3, 3
                                // and 5 gives the ids 3 and 5.
                                var l_PCIds = l_Items.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                                var l_Categories = dm.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();
                                Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayCategoryMenu(dm, l_Categories, tileName, pg_Current), dm));
                            }
                            else
                            {
                                Page pathwayPage = null;
                                pathwayPage = new PathwayCarousel(dm, tileName, pg_Current);
                                Application.Current.MainPage.Navigation.PushAsync(pathwayPage);
                            }
                        }
                    });
                }
            };
        }
        /// <summary>
        /// Creates the tile content.
        /// </summary>
        /// <returns>The tile content.</returns>
        /// <param name="color">Color.</param>
        /// <param name="id">The identifier.</param>
        public Frame CreateTileContent(MenuTile tile, PathwayFolder tileName, Color color, string id, PathwayIcon icon, Options options)
        {
            // The tile grid is 6:3 between icon and caption; a third, 8-unit fixed row is added
            // only inside a folder, where it holds the progress bar built below.
            var grid = new Grid
            {
                Margin = new Thickness(0),
                BackgroundColor = options.MainPathwayBGColor,
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            if (pf_Folder != null)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Absolute) });
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The disabled transparent button spans all three rows of the single column; it is not
            // clickable here, as taps go through the tile's ButtonClickEvents.
            var button = new Button
            {
                FontFamily = options.TextFamily,
                BackgroundColor = Color.Transparent,
                ClassId = "colorView",
                CornerRadius = 0,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            grid.Children.Add(button, 0, 1, 0, 3);
            // The icon is sized to 70% of the template row height, so a row height of 100 gives a
            // 70 by 70 image in row 0.
            var img = new FFImageLoading.Forms.CachedImage()
            {
                Source = (icon != null) ? icon.CDN_Address : null,
                HeightRequest = options.PathwayGroupTemplateHeight * 0.7,
                WidthRequest = options.PathwayGroupTemplateHeight * 0.7,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Aspect = Aspect.AspectFit
            };
            grid.Children.Add(img);
            // The caption goes in row 1 in upper case and wraps by word so that long folder names
            // stay inside the tile.
            grid.Children.Add(new Label
            {
                Text = tileName.Description.ToUpper(),
                Margin = new Thickness(2, 5, 2, 0),
                ClassId = id,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = options.DarkText,
                FontSize = options.PrimaryTextSize,
                FontFamily = options.TextFamily,
                LineBreakMode = LineBreakMode.WordWrap
            }, 0, 1);
            // The small top-right image in row 0 starts with an empty source and gets a tick only
            // when the progress check below finds every counted item passed.
            var image = new FFImageLoading.Forms.CachedImage()
            {
                Source = ""
            };
            image.HeightRequest = 35;
            image.WidthRequest = 35;
            image.HorizontalOptions = LayoutOptions.End;
            image.VerticalOptions = LayoutOptions.Start;
            image.Margin = new Thickness(0, 10, 10, 0);
            image.Aspect = Aspect.AspectFit;
            grid.Children.Add(image);
            // Tiles of a group the user is not a member of are dimmed to half opacity, but they
            // keep their click handlers.
            if (!pg_Current.Is_Member)
            {
                grid.Opacity = 0.5;
            }
            // Progress is worked out only inside a folder; root-level tiles get no bar.
            if (pf_Folder != null)
            {
                // Items directly under the tile folder are counted first; if there are none, the
                // items one level deeper, under its child folders, are gathered instead.
                var l_Items = dm.l_PathwayItems.Where(w => (w.Parent_Id == tileName.Id) && (w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id)).ToList();
                var totalCount = l_Items.Count;
                if (totalCount == 0)
                {
                    foreach (var pf in dm.l_PathwayFolders.Where(w => (w.Parent_Id == tileName.Id) && (w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id)).ToList())
                    {
                        l_Items.AddRange(dm.l_PathwayItems.Where(w => (w.Parent_Id == pf.Id) && (w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id)).ToList());
                    }
                    totalCount = l_Items.Count;
                }
                // The total drops for items the user cannot take: e-learning whose id is in none
                // of the valid products, and events with no matching configuration.
                foreach (var items in l_Items)
                {
                    switch (items.Action)
                    {
                        case "Elearning":
                        case "Custom Elearning":
                            if (dm.l_PathwayValidProducts.Count(c => c.ProductId.ToString() == items.Action_Data.ToString() || c.CustomCourseId.ToString() == items.Action_Data) == 0)
                            {
                                totalCount--;
                            }
                            break;
                        case "Event":
                            // A configuration matches when its course id equals the item's data
                            // and each of site, position and division is either 0, meaning any, or
                            // equal to the user's value. A config with site 0 and position 4
                            // matches any user whose position is 4.
                            var eventConfigMatch = l_CurrentEventConfig.Count(c => (c.EventCourseNameId.ToString() == items.Action_Data.ToString()) && ((c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId)) && (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId)) && (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId))));
                            if (eventConfigMatch == 0)
                            {
                                totalCount--;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // The pass count is a double because it feeds straight into the star width of the
                // filled column.
                var passCount = 0.0;
                foreach (var items in l_Items)
                {
                    switch (items.Action)
                    {
                        case "Resource":
                            if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                            {
                                passCount++;
                            }
                            break;
                        case "Elearning":
                        case "Custom Elearning":
                            // An item's data can hold either a product id or a custom-course id,
                            // so both are compared as text.
                            var validProduct = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                            if (validProduct == null)
                            {
                                // nothing
                            }
                            else
                            {
                                //element generated course
                                if (validProduct.CustomCourseId == 0 && validProduct.CurrentStatus == "Complete")
                                {
                                    passCount++;
                                }
                                //other
                                else if (validProduct.CustomCourseId > 0 && validProduct.CurrentStatus == "Pass")
                                {
                                    passCount++;
                                }
                            }
                            break;
                        case "Authorisations":
                            // An authorisation counts only when some assignment for it has both a
                            // self-authorised date and an authorised date.
                            if (dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate.HasValue && f.AuthorisedDate.HasValue) != null)
                            {
                                passCount++;
                            }
                            break;
                        case "AuthorisationGroups":
                            // A group counts as passed when none of its assignments is missing
                            // either date, which also holds when the group has no assignments at
                            // all.
                            if (dm.l_UserAssigns.Where(f => f.AuthorisationGroupId.ToString() == items.Action_Data).Count(c => c.SelfAuthDate == null || c.AuthorisedDate == null) == 0)
                            {
                                passCount++;
                            }
                            break;
                        case "Event":
                            // An event counts only if the user passed it and a configuration that
                            // matches the user exists, the same rule that kept it in the total.
                            if (dm.l_EventCourseNamesPassed.FirstOrDefault(f => f.EventCourseNamesId.ToString() == items.Action_Data) != null && l_CurrentEventConfig.Count(c => (c.EventCourseNameId.ToString() == items.Action_Data.ToString()) && ((c.SiteId == 0 || (dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId)) && (c.PositionId == 0 || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId)) && (c.DivisionId == 0 || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId)))) > 0)
                            {
                                passCount++;
                            }
                            break;
                        case "Resource Category":
                            break;
                        default:
                            break;
                    }
                }
                Grid totalgrid = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 10 };
                // The bar is two columns: a filled column in the primary colour and a grey
                // remainder, sized as stars in proportion to passed and remaining items.
                var dPGrid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = options.LightGrey
                };
                dPGrid.ColumnDefinitions.Add(new ColumnDefinition());
                dPGrid.ColumnDefinitions.Add(new ColumnDefinition());

                dPGrid.Children.Add(new BoxView { BackgroundColor = options.Primary });
                dPGrid.Children.Add(new BoxView { BackgroundColor = options.LightGrey }, 1, 0);

                totalgrid.Children.Add(dPGrid);
                grid.Children.Add(totalgrid, 0, 2);
                // With nothing passed or nothing to count, the filled column is collapsed and the
                // grey column takes the whole width.
                if (passCount == 0 || totalCount == 0)
                {
                    dPGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                    dPGrid.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    // With 4 counted items and 1 passed, the columns are 1 star and 3 stars, so a
                    // quarter of the bar is filled.
                    dPGrid.ColumnDefinitions[0].Width = new GridLength(passCount, GridUnitType.Star);
                    // When every counted item is passed, the grey column collapses to zero; only
                    // for the branding name checked here does the tick image get a source.
                    if (totalCount == passCount)
                    {
                        dPGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
                        if (dm.Options.BrandingName == "Novus")
                        {
                            image.Source = "https://cdn.example/apps/shell/tick.png";
                        }
                    }
                    else
                    {
                        dPGrid.ColumnDefinitions[1].Width = new GridLength(totalCount - passCount, GridUnitType.Star);
                    }
                }
            }
            
            // The grid is wrapped in a shadowed frame with a 6 margin, so neighbouring tiles are
            // spaced apart in addition to the menu's column and row spacing.
            var frame = new Frame
            {
                HasShadow = true,
                Margin = 6,
                BackgroundColor = Color.FromHex("FAFAFA"),
                Padding = 0,
                Content = grid
            };
            return frame;
        }

        /// <summary>
        /// Navigates the page.
        /// </summary>
        /// <param name="page">Page.</param>
        public void NavigatePage(Page page)
        {
            // The whole swap runs on the main thread and does nothing for a null page.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (page != null)
                {
                    // The stack is copied so pages can be popped while it is walked; the root at
                    // index 0 is removed from the copy so it is never popped.
                    var navigationStack = CurrentPage.Navigation.NavigationStack.ToList();
                    if (navigationStack.Count > 1)
                    {
                        navigationStack.RemoveAt(0);
                        // Walks from the top of the stack down, popping each page without
                        // animation until it reaches the menu instance page, which stays in place.
                        // With pages root, menu, A, B, it pops B and A, and then stops at the
                        // menu.
                        foreach (var entry in Enumerable.Reverse(navigationStack))
                        {
                            if (MenuInstance != null && entry == (Page)MenuInstance)
                                break;

                            entry.Navigation.PopAsync(false);
                        }
                    }
                    // The new page is pushed with animation on top of what remains.
                    CurrentPage.Navigation.PushAsync(page, true);
                }
            });
        }

    }
}

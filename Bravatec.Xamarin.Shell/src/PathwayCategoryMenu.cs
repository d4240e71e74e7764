/*
 * Builds a tile menu of pathway categories for one pathway folder and group, with a progress bar
 * on each tile. The constructor sets up the grid rows and a header holding the pathway icon and
 * the folder description, then registers an appear handler. Tiles are built only inside that
 * handler, because CreateTiles needs the Menu that arrives with the appear event. CreateTiles
 * orders the categories, gets one tile per category from LayoutTile, and hands itself to that Menu
 * to lay out; LayoutTile takes its click handler from GenerateButtonClicks and its content from
 * CreateTileContent. A tile click pushes a PathwayCarousel for the chosen category, and
 * NavigatePage pops pages above MenuInstance before pushing a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PathwayCategoryMenu
        : Bravatec.Xamarin.Forms.Menu.MenuData
    {
        /// <summary>
        /// Gets the top page of the main page's navigation stack, or the main page itself when that
        /// stack is null or empty. Returns null when there is no MainPage or it has no Navigation.
        /// </summary>
        public static global::Xamarin.Forms.Page CurrentPage
        {
            get
            {
                var pageToReturn = global::Xamarin.Forms.Application.Current.MainPage;

                if (pageToReturn is null || pageToReturn.Navigation is null)
                    return null;

                return pageToReturn.Navigation.NavigationStack != null && pageToReturn.Navigation.NavigationStack.Count > 0
                    ? pageToReturn.Navigation.NavigationStack.LastOrDefault()
                    : pageToReturn;
            }
        }
        public DataManager dm;
        /// <summary>
        /// Set by the appear handler. CreateTiles returns without doing anything while this is
        /// still null.
        /// </summary>
        Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;
        /// <summary>
        /// A new list, but it holds the caller's category objects, so the Order_Index values that
        /// CreateTiles writes onto them are seen outside this class.
        /// </summary>
        List<Bravatec.Xamarin.Forms.PathwayCategory> l_PathwayCategoriesToDraw = new List<Bravatec.Xamarin.Forms.PathwayCategory>();
        Bravatec.Xamarin.Forms.PathwayGroup pg_Current;
        Bravatec.Xamarin.Forms.PathwayFolder pf_Folder;
        /// <summary>
        /// Set when MultiId equals one fixed value. It makes the progress row 20 high instead of 8,
        /// adds a percentage label under each tile, and gives a full bar its own colour.
        /// </summary>
        bool AddPercentage = false;
        public PathwayCategoryMenu(DataManager dataManager, List<Bravatec.Xamarin.Forms.PathwayCategory> l_Cats, Bravatec.Xamarin.Forms.PathwayFolder pf, Bravatec.Xamarin.Forms.PathwayGroup p_PathGroup)
        {
            this.dm = dataManager;
            pf_Folder = pf;
            pg_Current = p_PathGroup;
            this.Title = "";
            this.HasNavigationBar = true;
            this.HasFooter = false;
            if (dm.MultiUser.MultiId == 692)
            {
                AddPercentage = true;
            }
            this.BackgroundColor = dm.Options.PathwayBackgroundColor;
            l_PathwayCategoriesToDraw = l_Cats.ToList();
            Columns.Add(new global::Xamarin.Forms.ColumnDefinition()
            {
                Width = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star)
            });
            // Adds one star-height row per category, so three categories give three equal rows.
            for (decimal i = 0; i < l_Cats.Count; i++)
            {
                Rows.Add(new global::Xamarin.Forms.RowDefinition()
                {
                    Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star)
                });
            }


            RowTemplate = new global::Xamarin.Forms.RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(75)
            };
            Margin = new global::Xamarin.Forms.Thickness(0);
            Padding = new global::Xamarin.Forms.Thickness(10);
            ColumnSpacing = 10;
            RowSpacing = 10;
            RenderOnCreation = false;
            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                BackgroundImage = dataManager.Options.PathwayBackgroundImage;
            }
            // Header grid: row 0 is 60 high and holds the pathway icon, and row 1 sizes itself to
            // the folder description label.
            Grid hg = new Grid();
            hg.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(60)
            });
            hg.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            hg.Children.Add(new Image
            {
                Source = dataManager.Options.PathwayIcon,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(100, 15, 100, 0),
                HeightRequest = 60
            });
            hg.Children.Add(new Label
            {
                Text = pf.Description,
                Margin = new Thickness(15, 0),
                FontSize = dataManager.Options.LargeTextSize + 2,
                TextColor = dataManager.Options.Primary,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            }, 0, 1);
            HasHeader = true;
            HeaderRow = new global::Xamarin.Forms.RowDefinition
            {
                Height = 100
            };
            FixedHeader = true;
            Header = hg;
            // Each time this handler runs, it stores the Menu from the event and rebuilds every
            // tile from scratch, which replaces Tiles.
            AppearEventHandlers.Add((sender, e) =>
            {
                _currentMenu = e.Menu;
                this.CreateTiles(l_PathwayCategoriesToDraw);
            });
        }

        /// <summary>
        /// Gives each category the lowest Order_Index among its items in this folder, sorts the
        /// categories by that, and builds the tiles. The Menu is then set up in a fixed order:
        /// Tiles, MenuData, SetupPage, and finally CreateMenuLayout.
        /// </summary>
        void CreateTiles(List<Bravatec.Xamarin.Forms.PathwayCategory> l_Cats)
        {
            if (_currentMenu == null)
                return;
            var l_IntCats = l_Cats.Select(s => s.Id).ToList();
            // Items are filtered to this folder and these categories and sorted by Order_Index
            // before grouping. Each group therefore keeps the item with the lowest index: a
            // category whose items have indexes 7 and 2 gets 2.
            var l_PathwayItemsFocus = dm.l_PathwayItems.Where(w => 
                w.Category_Id.HasValue 
                && w.Parent_Id == pf_Folder.Id
                && l_IntCats.Contains(w.Category_Id.Value))
            .OrderBy(o => o.Order_Index)
            .GroupBy(g => g.Category_Id)
            .Select(s => s.First())
            .ToList();
            // Categories that have no item in this folder keep the Order_Index they already had.
            foreach (var pg in l_PathwayCategoriesToDraw)
            {
                var item = l_PathwayItemsFocus.FirstOrDefault(f =>
                f.Category_Id == pg.Id);
                if (item != null)
                {
                    pg.Order_Index = item.Order_Index;
                }
            }

            var l_Tile = new List<Bravatec.Xamarin.Forms.Menu.MenuTile>();

            // Description breaks ties, so two categories that both end up at index 2 are shown in
            // alphabetical order.
            foreach (var p in l_PathwayCategoriesToDraw.OrderBy(o => o.Order_Index).ThenBy(t => t.Description))
            {

                // The icon comes from the folder's Icon_Id, so every tile gets the same icon, or
                // null when no icon matches.
                var pi = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf_Folder?.Icon_Id);
                l_Tile.Add(LayoutTile(this, p, pi));
            }

            this.Tiles = l_Tile;
            _currentMenu.MenuData = this;
            Bravatec.Xamarin.Forms.Menu.MenuContainerPage.SetupPage(_currentMenu, dm.Options, this, dm);
            _currentMenu.CreateMenuLayout();
        }
        

		/// <summary>
		/// Builds one button tile for a category. Its Token is the category description, and its
		/// click handler and content come from the two methods below.
		/// </summary>
		public Bravatec.Xamarin.Forms.Menu.MenuTile LayoutTile(PathwayCategoryMenu layout, Bravatec.Xamarin.Forms.PathwayCategory tileName, Bravatec.Xamarin.Forms.PathwayIcon icon)
        {
            Color color = Color.White;
            // The token is the description instead of the icon, as summary and perspective need to be different.
            var tile = new Bravatec.Xamarin.Forms.Menu.MenuTile
            {
                IsButton = true,
                Token = tileName.Description,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = false,
                IsVisible = true
            };
            
            // Initialise the tile
            tile.Content = CreateTileContent(tile, tileName, color, tileName.Description, icon, dm.Options);

            return tile;
        }

        /// <summary>
        /// Generates the button clicks. Designed to be shared for all menus in this application.
        /// </summary>
        /// <returns>The button clicks.</returns>
        /// <param name="tileName">Tile name.</param>
        /// <param name="layout">Layout.</param>
        public List<EventHandler> GenerateButtonClicks(Bravatec.Xamarin.Forms.PathwayCategory tileName, PathwayCategoryMenu layout)
        {
            // Returns a single handler. It records a menu-button activity named after the
            // category, then on the main thread enables the current page and pushes a
            // PathwayCarousel. The carousel gets the folder, the group, this category's Id, the
            // same MultiId test that sets AddPercentage, and an empty string.
            return new List<EventHandler>
            {
                (sender, e) =>
                {
                    // Handle layout for the various buttons
                    this.dm.RecordActivity((int) Bravatec.Xamarin.Forms.ActivityType.MenuButton, "Menu Button - " + tileName.Description);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentPage.IsEnabled = true;
                        global::Xamarin.Forms.Page p = null;
                        p = new PathwayCarousel(dm, pf_Folder, pg_Current, tileName.Id, dm.MultiUser.MultiId == 692, "");
                        global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(p);
                    });
                }
			};
        }
        /// <summary>
        /// Creates the tile content. 
        /// </summary>
        /// <returns>The tile content.</returns>
        /// <param name="tile">Tile.</param>
        /// <param name="tileName">Tile name.</param>
        /// <param name="color">Color.</param>
        /// <param name="id">Identifier.</param>
        public Frame CreateTileContent(Bravatec.Xamarin.Forms.Menu.MenuTile tile, Bravatec.Xamarin.Forms.PathwayCategory tileName, Color color, string id, Bravatec.Xamarin.Forms.PathwayIcon icon, Options options)
        {
            // Create the frame

            var gridContent = new Grid
            {
                Margin = new Thickness(0),
                BackgroundColor = options.MainPathwayBGColor,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Two rows and two columns: row 0 is a star row for the title, row 1 is the progress
            // row; column 0 is 50 wide for the icon, column 1 takes the rest.
            gridContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(AddPercentage ? (int)20 : 8) });
            gridContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
            gridContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Button coverBox = new Button()
            {
                FontFamily = options.TextFamily,
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                ClassId = "colorView",
                BorderRadius = 0,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The disabled, transparent button spans both columns of row 0.
            gridContent.Children.Add(coverBox, 0, 2, 0, 1);
            var iconImage = new FFImageLoading.Forms.CachedImage()
            {
                Source = icon?.CDN_Address,
                HeightRequest = 50,
                WidthRequest = 50,
                DownsampleToViewSize = true,
                DownsampleWidth = 50,
                DownsampleHeight = 50,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5,5,5,0),
                Aspect = Aspect.AspectFit,
            };
            // The icon spans both rows of column 0. Its source is null when no icon was found.
            gridContent.Children.Add(iconImage, 0, 1, 0, 2);

            // A 1-unit-wide BoxView at the right edge of the icon column, used as a divider.
            gridContent.Children.Add(new BoxView()
            {
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = dm.Options.DarkGrey
            }, 0, 1, 0, 2);

            // The upper-cased category description goes in column 1, row 0, and wraps by word.
            gridContent.Children.Add(new Label
            {
                Text = tileName.Description.ToUpper(),
                Margin = new Thickness(2, 5, 2, 0),
                ClassId = id,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = options.DarkText,
                FontSize = options.SecondaryTextSize,
                FontFamily = options.TextFamily,
                LineBreakMode = LineBreakMode.WordWrap
            }, 1, 0);
            

            // Tiles are drawn at half opacity when the user is not a member of the current group.
            if (!pg_Current.Is_Member)
            {
                gridContent.Opacity = 0.5;
            }

            // Add in the review bar.
            if (pf_Folder != null)
            {
                // Collects the category's items that sit directly in this folder and group.
                List<Bravatec.Xamarin.Forms.PathwayItem> pi = dm.l_PathwayItems.Where(w => w.Category_Id == tileName.Id && w.Pathway_Group_Id == pf_Folder.Pathway_Group_Id && w.Parent_Id == pf_Folder.Id).ToList();
                // If there are none, falls back to the items inside folders whose Parent_Id is
                // this category's Id within the same group.
                if (pi.Count == 0)
                {
                    List<Bravatec.Xamarin.Forms.PathwayFolder> pf_all = dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == pf_Folder.Pathway_Group_Id).ToList();
                    foreach (var pf in pf_all)
                        pi.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == pf_Folder.Pathway_Group_Id).ToList());
                }
                // The denominator starts as all collected items, minus e-learning items with no
                // valid product and minus Label, Resource Non Mandatory and Resource Category
                // items. A product matches when its ProductId equals Action_Data and its
                // CustomCourseId is 0, or when its CustomCourseId equals Action_Data and its
                // ProductId is 0.
                int count = pi.Count();
                foreach (var items in pi)
                {
                    switch (items.Action)
                    {
                        case "Elearning":
                        case "Custom Elearning":
                            if (dm.l_PathwayValidProducts.Count(c => c.ProductId.ToString() == items.Action_Data && c.CustomCourseId == 0 || c.CustomCourseId.ToString() == items.Action_Data && c.ProductId == 0) == 0)
                                count--;
                            break;
                        case "Label":
                        case "Resource Non Mandatory":
                        case "Resource Category":
                            count--;
                            break;
                    }
                }
                // Counts completed items by action type. Item types not listed here add nothing.
                double result = 0;
                foreach (var items in pi)
                {
                    switch (items.Action)
                    {
                        case "Resource":
                            if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                                result++;
                            break;
                        case "Elearning":
                        case "Custom Elearning":
                            // Unlike the count above, this lookup matches either id without
                            // checking that the other one is 0. It then needs Complete for a
                            // standard product (CustomCourseId 0) or Pass for a custom course.
                            var vp = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                            if (vp != null)
                            {
                                if (vp.CustomCourseId == 0 && vp.CurrentStatus == "Complete")
                                    result++;
                                else if (vp.CustomCourseId > 0 && vp.CurrentStatus == "Pass")
                                    result++;
                            }
                            break;
                        case "Authorisations":
                            // An authorisation counts only when a matching assignment has both a
                            // self-authorisation date and an authorised date.
                            var ua = dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate != null && f.AuthorisedDate != null);
                            if (ua != null)
                                result++;
                            break;
                        case "AuthorisationGroups":
                            // A group counts when none of its assignments lacks either date. That
                            // includes a group with no assignments at all, since count2 is then 0.
                            var count2 = dm.l_UserAssigns.Where(w => w.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => c.SelfAuthDate == null || c.AuthorisedDate == null);
                            if (count2 == 0)
                                result++;
                            break;
                        case "Appraisals":
                            var a = dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data);
                            if (a != null)
                            {
                                if (a.AppraisalStatus == "Complete")
                                    result++;
                            }
                            break;
                        case "Resource Category":
                            // Adds one for each viewed resource in the category, leaving out
                            // entries whose type is Category. Resource Category items were taken
                            // out of count above, yet each one can add several here.
                            var res = dm.l_ResourcesFromCategory.Where(w => w.ResourceCategoryId.ToString() == items.Action_Data && w.ResourceType != "Category");
                            foreach (var gmrv in res)
                            {
                                if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == gmrv.ResourceId) > 0)
                                    result++;
                            }
                            break;
                        case "Generic Survey":
                            var s = dm.l_CurrentSurveys.FirstOrDefault(f => f.SurveyId.ToString() == items.Action_Data);
                            if (s != null)
                            {
                                // A survey counts as done when its status is Complete or
                                // Submitted.
                                if (new string[2] { "Complete", "Submitted" }.Contains(s.Status)) result++;
                            }
                            break;
                    }
                }
                // Gives a percentage only when count is positive; for example result 3 and count 4
                // give 0.75, then 75. With count 0, per stays 0.
                double per = 0;
                if (count > 0)
                {
                    per = result / count;
                    if (per > 0)
                        per *= 100;
                }
                var row = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 10,
                };
                // A two-column bar: the left column is the filled part and the right column is
                // light grey.
                var grid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = options.LightGrey
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                // The filled part uses a fixed hex colour only when AddPercentage is set and per
                // is exactly 100. Otherwise it uses Primary.
                grid.Children.Add(new BoxView { BackgroundColor = AddPercentage && per == 100 ? global::Xamarin.Forms.Color.FromHex("52EAC1") : options.Primary });
                grid.Children.Add(new BoxView { BackgroundColor = options.LightGrey },1,0);
                row.Children.Add(grid);

                // The bar goes in column 1, row 1, below the title.
                gridContent.Children.Add(row,1,2,1,2);

                // The columns are star widths in proportion to done and not done. With result 3
                // and count 4 the widths are 3* and 1*, so three quarters of the bar is filled.
                // Nothing done, or no countable items, gives an empty bar, and result equal to
                // count gives a full bar.
                if (result == 0 || count == 0)
                {
                    grid.ColumnDefinitions[0].Width = new GridLength(0);
                    grid.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    grid.ColumnDefinitions[0].Width = new GridLength(result, GridUnitType.Star);
                    if (count == result)
                        grid.ColumnDefinitions[1].Width = new GridLength(0);
                    else
                        grid.ColumnDefinitions[1].Width = new GridLength(count - result, GridUnitType.Star);
                }

                if (AddPercentage)
                {
                    // The percentage is rounded to a whole number with halves going away from
                    // zero, so 66.5 shows as 67%. It shares column 1, row 1 with the bar.
                    gridContent.Children.Add(new Label
                    {
                        Text = Math.Round(per, 0, MidpointRounding.AwayFromZero) + "%",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = options.DarkText,
                        FontSize = options.PrimaryTextSize + 1,
                        FontFamily = options.TextFamily,
                        Margin = new Thickness(0)
                    }, 1, 2, 1, 2);
                }
            }
            // Put them together
            return new Frame
            {
                Margin = 6,
                BackgroundColor = global::Xamarin.Forms.Color.FromHex("FAFAFA"),
                Padding = 0,
                Content = gridContent,
                HasShadow = true
            };
        }

        /// <summary>
        /// On the main thread, returns if page is null. Otherwise it pops pages from the top of a
        /// copy of the current navigation stack until it reaches MenuInstance, then pushes page
        /// with animation.
        /// </summary>
        public void NavigatePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Go back up the stack until we hit the relevant menu
                if (page == null)
                    return;
                List<Bravatec.Xamarin.Forms.Menu.Menu> menus = new List<Bravatec.Xamarin.Forms.Menu.Menu>();
                var navigatedPages = CurrentPage.Navigation.NavigationStack.ToList();
                // With only one page on the stack nothing is popped, and page is pushed on top of
                // the root.
                if (navigatedPages.Count > 1)
                {
                    // Skip the first page of the navigation stack so it is never popped
                    navigatedPages.RemoveAt(0);
                    // For each page, check if it's the MenuInstance. If it's not, it's a different menu or a story, so remove.
                    foreach (var pg in Enumerable.Reverse(navigatedPages))
                    {
                        if (MenuInstance != null && pg == MenuInstance)
                            break;
                        // Each page is popped without animation and the pop is not awaited, so the
                        // push below is issued straight after the pops are started.
                        pg.Navigation.PopAsync(false);
                    }
                }
                CurrentPage.Navigation.PushAsync(page, true);
            });
        }
    }
}

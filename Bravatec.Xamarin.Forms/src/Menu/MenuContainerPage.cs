/*
 * Wraps a SlideOverKit menu page so that each page's view sits in a grid between optional header
 * and footer rows, and filters menu tiles and sidebar items by per-user configuration. The
 * constructor calls SetupPage, which takes MenuData from the supplied or shared DataManager,
 * prunes tiles through RemoveItem and TileVisibilityFilter, stores the survivors in TilesToRender,
 * builds the sidebar header and may attach a slide menu with a toolbar toggle. Setting Content
 * then calls Render, which rebuilds BaseContent on the main thread from the stored MenuData. Back
 * presses go to BackButtonHandler when one is set, otherwise to an optional confirmation notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuContainerPage : SlideOverKit.MenuContainerPage
    {
        /// <summary>
        /// Holds the caller's inner view; what is actually shown is the grid that Render builds
        /// around it.
        /// </summary>
        private View _content;
        /// <summary>
        /// Set only by SetupPage, and only when the page passed to it is of this type; while it is
        /// null, Render shows the inner view unwrapped.
        /// </summary>
        private MenuData _menuData;
        private Delegate<bool> _backButtonHandler;
        private Notice _notice;
     
        /// <summary>
        /// With skipSetup true, _menuData stays null, so Content is shown without header, footer or
        /// sidebar unless SetupPage is later called with this page.
        /// </summary>
        public MenuContainerPage(bool skipSetup = false)
        {
            if (skipSetup)
            {
                return;
            }
            SetupPage(this);
        }

        /// <summary>
        /// Disposes a disposable BindingContext only when the garbage collector finalizes the page,
        /// so the timing is not tied to navigation.
        /// </summary>
        ~MenuContainerPage()
        {
            if (BindingContext is IDisposable bindingContext)
            {
                bindingContext.Dispose();
                BindingContext = null;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }

        public new View Content
        {
            get => _content;
            set
            {
                // Every assignment schedules a rebuild of BaseContent, so a view set before
                // SetupPage has run is rendered without menu data.
                _content = value;
                Render(this, _menuData);
            }
        }

        /// <summary>
        /// Gives access to the base page's real Content; Render writes here, while the Content
        /// property returns only the inner view.
        /// </summary>
        public new View BaseContent
        {
            get => base.Content;
            set => base.Content = value;
        }

        /// <summary>
        /// When set, this handler alone decides what a back press does, and PreNavigationNotice is
        /// ignored.
        /// </summary>
        public Delegate<bool> BackButtonHandler
        {
            get => _backButtonHandler;
            set => _backButtonHandler = value;
        }

        public Notice PreNavigationNotice
        {
            get
            {
                // Creates an inactive default notice on first read, so the getter returns a notice
                // even after null was assigned.
                return _notice = _notice ?? new Notice()
                {
                    Title = "Notice",
                    Message = "Are you sure you want to leave this page?",
                    Active = false,
                    HasConfirmationButton = true,
                    ConfirmButtonText = "Confirm",
                    CancelButtonText = "Cancel"
                };
            }
            set { _notice = value; }
        }

        /// <summary>
        /// Returning true cancels the default back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BackButtonHandler == null)
            {
                if (PreNavigationNotice?.Active == true)
                {
                    // The dialog is awaited after this method has returned true, so the default
                    // pop is always blocked; the page is popped only if the confirm button is
                    // chosen.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert(
                                PreNavigationNotice.Title,
                                PreNavigationNotice.Message,
                                PreNavigationNotice.ConfirmButtonText,
                                PreNavigationNotice.CancelButtonText))
                        {
                            await Navigation.PopAsync();
                        }
                    });

                    return true;
                }

                // With no handler and an inactive notice, the base behavior applies.
                return base.OnBackButtonPressed();
            }

            return BackButtonHandler();
        }

        /// <summary>
        /// Null arguments fall back in order: dataManager to Menu.DataManager, options to
        /// dataManager.Options, menuData to options.MenuData. If no data manager is found, nothing
        /// is set up.
        /// </summary>
        public static void SetupPage(SlideOverKit.MenuContainerPage page, Options options = null,
            MenuData menuData = null, DataManager dataManager = null)
        {
            dataManager = dataManager ?? Menu.DataManager;

            if (dataManager == null)
            {
                return;
            }

            options = options ?? dataManager.Options;
            menuData = menuData ?? options.MenuData;

            if (menuData.HideNavigationTitles)
            {
                // A one-space title leaves the back button's text blank.
                NavigationPage.SetBackButtonTitle(page, " ");
            }

            // Works on copies, so the Tiles and Items lists in MenuData stay unchanged; the
            // filtered copies become TilesToRender and ItemsToRender.
            var menuTiles = new List<MenuTile>(menuData.Tiles);

            List<MenuSidebarItem> menuSidebarItems = null;

            var hasSidebar = menuData.SidebarData != null && menuData.SidebarData.Items != null;

            if (hasSidebar)
            {
                menuSidebarItems = new List<MenuSidebarItem>(menuData.SidebarData.Items);
            }
            
            // Iterates a snapshot because RemoveItem removes entries from menuTiles during the
            // loop.
            foreach (var tile in menuTiles.ToList())
            {
                // A tile whose key is not 430, 769 or 435 and which the user has set to "1" is
                // kept, and all later checks are skipped. For example, key 427 set to "1" stays,
                // while key 430 set to "1" continues to the coming-soon branch.
                if (tile.GenericConfigKey != null
                    && !(tile.GenericConfigKey == 430
                    || tile.GenericConfigKey == 769
                    || tile.GenericConfigKey == 435)
                    && dataManager.MultiUser?.HasGenericConfigKey((int) tile.GenericConfigKey, "1") == true)
                {
                       continue;
                }
                
                // Keys that receive coming-soon handling; of 430, 769 and 435, only 430 is in this
                // list.
                var applyCommingSoonLogic = new List<int>()
                {
                    427,
                    428,
                    429,
                    215,
                    430,
                    431,
                    432,
                    433,
                    434,
                    437,
                    438
                };

                // Reached for listed keys when a MultiUser exists, and for any tile whose
                // IsVisible is false.
                if ((tile.GenericConfigKey != null && dataManager.MultiUser != null && applyCommingSoonLogic.Contains((int)tile.GenericConfigKey)) || tile.IsVisible == false)
                {
                    //Determine if comming soon override is needed first
                    if (dataManager.MultiUser?.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == tile.GenericConfigKey && a.Value == "0") == true)
                    {
                        RemoveItem(ref menuTiles, ref menuSidebarItems, tile, dataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == tile.GenericConfigKey && a.Value == "0"));
                    }
                    else if (tile.IsVisible == false)
                    {
                        RemoveItem(ref menuTiles, ref menuSidebarItems, tile, false);
                    }
                }
                else
                {
                    // For an unlisted key not set to "1", a coming-soon value keeps the tile.
                    // Otherwise it is removed, and because IsVisible is true in this branch, force
                    // is true and the sidebar item is removed as well.
                    if (tile.GenericConfigKey != null && dataManager.MultiUser != null && !applyCommingSoonLogic.Contains((int)tile.GenericConfigKey) && dataManager.MultiUser?.HasGenericConfigKey((int)tile.GenericConfigKey, "1") == false)
                    {
                        if (dataManager.MultiUser.GenericConfigKeyComingSoon((int)tile.GenericConfigKey, "coming soon")){
                            continue;
                        }else
                        {
                            RemoveItem(ref menuTiles, ref menuSidebarItems, tile, tile.IsVisible);
                            continue;
                        }
                    }

                    // A position key not set to "1" removes the tile without force, so
                    // configOverride can keep it, and its sidebar item stays either way.
                    if (tile.PositionConfigKey != null && dataManager.MultiUser != null)
                    {
                        if (dataManager.MultiUser?.HasGenericConfigKeyPosition(tile.PositionConfigKey.Value, "1") == false)
                        {
                            RemoveItem(ref menuTiles, ref menuSidebarItems, tile, false);
                            continue;
                        }
                    }
                    
                    // Tiles that pass the key checks are still dropped if their visibility action
                    // returns false.
                    TileVisibilityFilter(tile, ref menuTiles, ref menuSidebarItems);
                }
            }

            // TilesToRender keeps the original tile order, minus the removed tiles.
            menuData.TilesToRender = menuTiles;

            // Without sidebar data the page still receives menuData for Render, but no sidebar
            // header or slide menu is built.
            if (menuData.SidebarData == null)
            {
                if (page is MenuContainerPage sidebarlessPage)
                {
                    sidebarlessPage._menuData = menuData;
                }

                return;
            }

            // When SidebarData exists but its Items is null, ItemsToRender is set to null.
            menuData.SidebarData.ItemsToRender = hasSidebar ? menuSidebarItems : null;

            menuData.SidebarData.HasHeader = true;

            // A fixed 45-unit header row, filled by a grid holding the header image.
            menuData.SidebarData.HeaderRow = new RowDefinition
            {
                Height = new GridLength(45, GridUnitType.Absolute)
            };

            var header = new Grid
            {
                BackgroundColor = options.SideMenuHeaderBackground,
                Margin = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            header.Children.Add(new CachedImage()
            {
                Source = options.CDNMenuContainerHeaderImage,//Use CDN until local embeded images are working correctly
                HeightRequest = options.CDNMenuImageHeight,
                WidthRequest = options.CDNMenuImageWidth,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(30, 0)
            });

            menuData.SidebarData.Header = header;

            if (page is MenuContainerPage menuPage)
            {
                menuPage._menuData = menuData;
            }

            // The header is always built once SidebarData exists, but the slide menu and its
            // toolbar toggle are added only when items exist and the sidebar is enabled.
            if (!hasSidebar || !menuData.SidebarData.Enabled)
            {
                return;
            }

            page.SlideMenu = new MenuSidebar(page);
            page.SlideMenu.BackgroundColor = Color.White;

            // The toolbar button toggles the slide menu between shown and hidden.
            page.ToolbarItems.Add(new ToolbarItem("", "attach.png", () =>
            {
                if (page.SlideMenu.IsShown)
                {
                    page.HideMenu();
                }
                else
                {
                    page.ShowMenu();
                }
            }, ToolbarItemOrder.Primary));
        }

        /// <summary>
        /// Removes a tile only when it has a non-null visibility action that returns false; a
        /// missing or null action keeps it. Removal passes IsVisible as force, so a visible tile
        /// also loses its sidebar item and ignores configOverride.
        /// </summary>
        private static void TileVisibilityFilter(MenuTile tile, ref List<MenuTile> menuTiles, ref List<MenuSidebarItem> menuSidebar)
        {
            if (tile.Actions == null || !tile.Actions.ContainsKey("visibility")
                || tile.Actions["visibility"] == null || tile.Actions["visibility"]())
            {
                return;
            }

            // Ignores tiles that are no longer in the list.
            if (!menuTiles.Contains(tile))
            {
                return;
            }

            RemoveItem(ref menuTiles, ref menuSidebar, tile, tile.IsVisible);
        }

        /// <summary>
        /// Without force, a configOverride action returning true keeps the tile. Otherwise the tile
        /// is removed, and the sidebar item with the same Token is removed only when force is true.
        /// For example, with force false and no override, the tile goes but its sidebar item stays.
        /// </summary>
        private static void RemoveItem(ref List<MenuTile> menuTiles, ref List<MenuSidebarItem> menuSidebar, MenuTile tile, bool force = false)
        {
            if (!force && tile.Actions != null && tile.Actions.ContainsKey("configOverride")
                && tile.Actions["configOverride"] != null && tile.Actions["configOverride"]())
            {
                return;
            }

            menuTiles.Remove(tile);

            if (menuSidebar == null)
            {
                return;
            }

            // Matches by Token and removes only the first match.
            var item = menuSidebar.FirstOrDefault(s => s.Token == tile.Token);

            if (item == null || !force)
            {
                return;
            }

            menuSidebar.Remove(item);
        }

        /// <summary>
        /// Builds a one-column grid with an optional header row, a star row for the inner view and
        /// an optional footer row; each child goes into the last row added. With both header and
        /// footer, rows are 0, 1 and 2 and the content sits in row 1. On the menu page itself,
        /// detected by matching MenuInstance's type, the header and footer appear only when their
        /// ShowOn flags are set.
        /// </summary>
        public static void Render(MenuContainerPage page, MenuData menuData)
        {
            // Dispatched to the main thread because it replaces the page's visible view tree.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (menuData == null)
                {
                    // With no menu data, the inner view becomes the page content unwrapped.
                    page.BaseContent = page.Content;
                    return;
                }

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowSpacing = 0.0,
                    ColumnSpacing = 0.0
                };

                if (menuData.HasPageHeader
                    && menuData.PageHeaderRow != null
                    && menuData.PageHeaderContentGenerator != null)
                {
                    if (menuData.ShowPageHeaderOnMenu || page.GetType() != menuData.MenuInstance.GetType())
                    {
                        grid.RowDefinitions.Add(menuData.PageHeaderRow);

                        // The generator is called on each Render, so every rebuild gets a new
                        // header view.
                        grid.Children.Add(menuData.PageHeaderContentGenerator(), 0, grid.RowDefinitions.Count() - 1);
                    }
                }

                // The star row takes whatever height the header and footer leave.
                grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});

                grid.Children.Add(page.Content, 0, grid.RowDefinitions.Count() - 1);

                if (menuData.HasPageFooter
                    && menuData.PageFooterRow != null
                    && menuData.PageFooterContentGenerator != null)
                {
                    if (menuData.ShowPageFooterOnMenu || page.GetType() != menuData.MenuInstance.GetType())
                    {
                        grid.RowDefinitions.Add(menuData.PageFooterRow);

                        // The generator is called on each Render, so every rebuild gets a new
                        // footer view.
                        grid.Children.Add(menuData.PageFooterContentGenerator(), 0, grid.RowDefinitions.Count() - 1);
                    }
                }

                page.BaseContent = grid;
            });
        }
    }
}

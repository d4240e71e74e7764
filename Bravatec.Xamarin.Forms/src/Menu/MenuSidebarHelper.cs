/*
 * Fills in the sidebar for the MenuSidebar constructor. It subscribes configured handlers, adds
 * header and footer rows to the outer grid, puts an optional view and the item list in the inner
 * container, and handles taps. The constructor calls CreateHeader, CreateSidebarItems and
 * CreateFooter in that order, and that order fixes the row indexes.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public partial class MenuSidebar
    {
        /// <summary>
        /// This must run before PreRender is raised, or configured handlers miss the event; a
        /// handler listed twice is subscribed twice.
        /// </summary>
        private void RegisterEventHandlers()
        {
            if (sidebarData == null)
                return;

            if(sidebarData.PreRenderEventHandlers != null)
            {
                foreach(EventHandler<SidebarEventArgs> handler in sidebarData.PreRenderEventHandlers)
                {
                    PreRender += handler;
                }
            }

            if(sidebarData.RenderCompleteEventHandlers != null)
            {
                foreach(EventHandler<SidebarEventArgs> handler in sidebarData.RenderCompleteEventHandlers)
                {
                    RenderComplete += handler;
                }
            }
        }

        /// <summary>
        /// Render header and resize grid if necassary.
        /// </summary>
        /// <param name="sidebar"></param>
        private void CreateHeader(Grid sidebar)
        {
            // All three conditions must hold; otherwise no row is added and the header is not
            // shown.
            if (!sidebarData.HasHeader || sidebarData.Header == null || sidebarData.HeaderRow == null)
                return;

            //add header row to container defination
            sidebar.RowDefinitions.Add(sidebarData.HeaderRow);
            // Count - 1 is the row just added, which is row 0 because this runs first.
            sidebar.Children.Add(sidebarData.Header, 0, sidebar.RowDefinitions.Count - 1);

            //use column defination length to know how much to expand
            if (sidebar.ColumnDefinitions.Count == 0)
                return;

            // With three column definitions the header spans all three; the constructor's grid has
            // none, so the method returns before reaching this line.
            Grid.SetColumnSpan(sidebarData.Header, sidebar.ColumnDefinitions.Count);
        }

        /// <summary>
        /// Render and render the sidebared items.
        /// </summary>
        private void CreateSidebarItems()
        {
            //add defination first
            menuNavigation.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The outer grid gets a star row that takes the space left by the header and footer;
            // the container's first row is Auto height.
            menuNavigationContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            if (sidebarData.View != null)
            {
                // With a view, the view takes Auto row 0 and a star row 1 is added for the list;
                // without one, the list sits in Auto row 0.
                menuNavigationContainer.Children.Add(sidebarData.View, 0, menuNavigationContainer.RowDefinitions.Count - 1);
                menuNavigationContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            menuListView = new ListView
            {
                ItemTemplate = sidebarData.SidebarTemplate ?? new DataTemplate(typeof(MenuNavigationListViewCell)),
                ItemsSource = sidebarData.ItemsToRender,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = sidebarData.RowHeight
            };

            menuListView.ItemTapped += HandleListViewItemTap;
            menuNavigationContainer.Children.Add(menuListView, 0, menuNavigationContainer.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Render footer and resize grid if necassary.
        /// </summary>
        /// <param name="sidebar"></param>
        private void CreateFooter(Grid sidebar)
        {
            if (!sidebarData.HasFooter || sidebarData.Footer == null || sidebarData.FooterRow == null)
                return;

            //add footer row to container defination
            sidebar.RowDefinitions.Add(sidebarData.FooterRow);
            sidebar.Children.Add(sidebarData.Footer, 0, sidebar.RowDefinitions.Count - 1);

            //use column defination length to know how much to expand
            if (sidebar.ColumnDefinitions.Count == 0)
                return;

            Grid.SetColumnSpan(sidebarData.Footer, sidebar.ColumnDefinitions.Count);
        }

        private void HandleListViewItemTap(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is MenuSidebarItem))
                return;

            MenuSidebarItem item = (MenuSidebarItem)e.Item;

            // Clearing the selection leaves no item highlighted and lets the same item be tapped
            // again.
            menuListView.SelectedItem = null;

            // Handlers run in list order with the ListView as sender and the tap args. One that
            // throws stops the rest, and the menu then stays open.
            foreach (EventHandler handler in item.ButtonClickEvents)
            {
                handler(sender, e);
            }

            menu.HideMenu();
        }

        /// <summary>
        /// The constructor raises both events directly, not through these overridable methods.
        /// </summary>
        protected virtual void OnPreRender(SidebarEventArgs args)
        {
            PreRender?.Invoke(this, args);
        }

        protected virtual void OnRender(SidebarEventArgs args)
        {
            RenderComplete?.Invoke(this, args);
        }
    }
}

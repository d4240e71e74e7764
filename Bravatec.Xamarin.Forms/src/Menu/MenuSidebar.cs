/*
 * Builds a right-to-left slide-out sidebar sized from the application's main page. The constructor
 * reads the sidebar settings from the shared menu data and hooks the configured handlers. It then
 * lays out a frame around a grid with an optional header row, a stretching row holding the item
 * list, and an optional footer row. PreRender is raised before the layout is built, and
 * RenderComplete after the frame becomes the content.
 */
using SlideOverKit;
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public partial class MenuSidebar : SlideMenuView
    {
        public event EventHandler<SidebarEventArgs> PreRender;
        public event EventHandler<SidebarEventArgs> RenderComplete;

        private ListView menuListView;
        private SlideOverKit.MenuContainerPage menu;
        private Grid menuNavigation;
        private Grid menuNavigationContainer;

        private MenuSidebarData sidebarData;

        /// <summary>
        /// Builds a new args object on every read, so PreRender and RenderComplete receive separate
        /// instances.
        /// </summary>
        private SidebarEventArgs SidebarEventArgs => new SidebarEventArgs
        {
            CurrentPage = menu,
            DataManager = Menu.DataManager,
            Options = Menu.DataManager.Options
        };

        public MenuSidebar(SlideOverKit.MenuContainerPage menu)
        {
            this.menu = menu;
            sidebarData = Menu.DataManager.Options.MenuData.SidebarData;

            // A missing or disabled configuration leaves an empty grid and returns before any
            // handler is registered, so neither event is raised.
            if(sidebarData == null || !sidebarData.Enabled)
            {
                Content = new Grid();
                return;
            }

            RegisterEventHandlers();

            MenuOrientations = MenuOrientation.RightToLeft;
            BackgroundColor = Color.White;
            BackgroundViewColor = Color.Transparent;
            // For example, a main page 460 wide gives a sidebar 400 wide.
            WidthRequest = Application.Current.MainPage.Width / 1.15d;

            // The cast throws InvalidCastException unless the main page is a NavigationPage.
            NavigationPage homePage = (NavigationPage)Application.Current.MainPage;

            if (sidebarData.AutoHeight)
            {
                // With AutoHeight on an 800-high page, this gives 800 on Android and 752
                // elsewhere.
                HeightRequest = Application.Current.MainPage.Height - (Device.RuntimePlatform == "Android" ? 0 : 48);
            }
            else
            {
                HeightRequest = Application.Current.MainPage.Height;
            }

            Frame frame = new Frame()
            {
                Padding = 0d,
                HasShadow = true,
                BackgroundColor = Color.White,
                CornerRadius = 0f
            };

            menuNavigation = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowSpacing = sidebarData.RowSpacing,
                ColumnSpacing = sidebarData.ColumnSpacing
            };

            menuNavigationContainer = new Grid
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(15, 0, 15, Device.RuntimePlatform == "iOS" ? 50 : 50)
            };

            PreRender?.Invoke(this, SidebarEventArgs);

            //big menu to render
            CreateHeader(menuNavigation);
            CreateSidebarItems();
            // Header, items and footer rows are added in that order. With a header the rows are 0,
            // 1 and 2, and the container is placed in row 1; without a header the items row is 0.
            CreateFooter(menuNavigation);

            //setup containers
            menuNavigation.Children.Add(menuNavigationContainer, 0, sidebarData.HasHeader ? 1 : 0);
            frame.Content = menuNavigation;
            Content = frame;

            RenderComplete?.Invoke(this, SidebarEventArgs);
        }
    }
}

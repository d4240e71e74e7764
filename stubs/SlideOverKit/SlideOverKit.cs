// Stand-in for the SlideOverKit package (not served on this machine's NuGet).
// A UI library: a page holds a slide-in menu view; showing and hiding only flip IsShown, nothing slides.
using System;
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        LeftToRight,
        RightToLeft
    }

    public enum MenuSlidePosition
    {
        Left,
        Top
    }

    public class SlideMenuOptions
    {
        public MenuSlidePosition SlidePosition { get; set; }
        public double SlideSize { get; set; }
        public bool FullCloseEnable { get; set; }
    }

    public class SlideMenuView : ContentView
    {
        public MenuOrientation MenuOrientations { get; set; }
        public Color BackgroundViewColor { get; set; }
        public bool IsShown { get; internal set; }
        public SlideMenuOptions MenuOptions { get; } = new SlideMenuOptions();

        public event EventHandler OnCloseSelected;

        // The host calls it when the user closes the menu (taps outside it or goes back).
        public void SelectClose()
        {
            OnCloseSelected?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MenuContainerPage : ContentPage
    {
        public SlideMenuView SlideMenu { get; set; }

        public void ShowMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = false;
        }
    }

    // One slide menu open at a time over the current page.
    public class SlideMenuService
    {
        public static SlideMenuService Menu { get; } = new SlideMenuService();

        public SlideMenuView Current { get; private set; }

        public void OpenSlideMenu(SlideMenuView menu)
        {
            CloseSlideMenu();
            menu.IsShown = true;
            Current = menu;
        }

        public void CloseSlideMenu()
        {
            if (Current == null)
                return;
            Current.IsShown = false;
            Current = null;
        }
    }
}

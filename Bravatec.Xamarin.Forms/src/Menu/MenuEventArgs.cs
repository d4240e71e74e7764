/*
 * Event payloads: MenuEventArgs carries a menu with its options and data manager, and
 * SidebarEventArgs carries the sidebar's page with the same options and data manager.
 */
using System;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuEventArgs : EventArgs
    {
        public MenuEventArgs()
        {

        }

        public Menu Menu { get; set; }

        public Options Options { get; set; }

        public DataManager DataManager { get; set; }
    }

    public class SidebarEventArgs : EventArgs
    {
        public SidebarEventArgs()
        {

        }
        public global::Xamarin.Forms.Page CurrentPage { get; set; }
        public Options Options { get; set; }
        public DataManager DataManager { get; set; }
    }
}

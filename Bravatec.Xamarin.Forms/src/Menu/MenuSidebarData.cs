/*
 * Extends the shared menu settings with sidebar-only options: an on/off switch, row height, item
 * template, automatic height, the item lists, and handler lists for the two render events. A new
 * instance is enabled, with 48-unit rows, the MenuNavigationListViewCell template and auto height
 * on. Its item and handler lists start as null.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuSidebarData : MenuBaseData
    {
        /// <summary>
        /// When false, MenuSidebar shows an empty grid and skips all rendering and both events.
        /// </summary>
        private bool _enabled = true;
        private int _rowHeight = 48;
        private string _icon;
        private bool _hasSparators;
        /// <summary>
        /// If this is set to null, the sidebar falls back to the same cell template.
        /// </summary>
        private DataTemplate _sidebarTemplate = new DataTemplate(typeof(MenuNavigationListViewCell));
        /// <summary>
        /// When true, the sidebar subtracts 48 units from the main page height on platforms other
        /// than Android.
        /// </summary>
        private bool _autoHeight = true;
        private List<MenuSidebarItem> _items;
        /// <summary>
        /// The list view binds this list, not Items, as its ItemsSource.
        /// </summary>
        private List<MenuSidebarItem> _itemsToRender;
        /// <summary>
        /// Each entry is subscribed to MenuSidebar.PreRender before rendering. A null list is
        /// skipped, and an entry listed twice fires twice.
        /// </summary>
        private List<EventHandler<SidebarEventArgs>> _preRenderEventHandlers;
        private List<EventHandler<SidebarEventArgs>> _renderCompleteEventHandlers;

        #region Properties
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public int RowHeight
        {
            get { return _rowHeight; }
            set { _rowHeight = value; }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        public bool HasSeparators
        {
            get { return _hasSparators; }
            set { _hasSparators = value; }
        }
        public DataTemplate SidebarTemplate
        {
            get { return _sidebarTemplate; }
            set { _sidebarTemplate = value; }
        }
        public bool AutoHeight
        {
            get { return _autoHeight; }
            set { _autoHeight = value; }

        }
        public List<MenuSidebarItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        public List<MenuSidebarItem> ItemsToRender
        {
            get { return _itemsToRender; }
            set { _itemsToRender = value; }
        }
        public List<EventHandler<SidebarEventArgs>> PreRenderEventHandlers
        {
            get { return _preRenderEventHandlers; }
            set { _preRenderEventHandlers = value; }
        }
        public List<EventHandler<SidebarEventArgs>> RenderCompleteEventHandlers
        {
            get { return _renderCompleteEventHandlers; }
            set { _renderCompleteEventHandlers = value; }
        }
        #endregion Properties

        public MenuSidebarData()
        {
        }
    }
}

/*
 * Holds the settings one menu is built from, such as grid layout, tiles, headers and footers,
 * colours, sidebar and navigation options, named actions and menu event handler lists. Nearly
 * every member is a field-backed property with no checks, so whatever a caller sets is kept as
 * given, null included. Two members do more than that. The appear handler list fills itself on
 * first read with a handler that can open a password change page. Setting the page footer
 * generator raises a property change notification.
 */
using Bravatec.Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuData : MenuBaseData
    {
        #region Private Properties

        private string _title = "Home";

        private bool _forceMainInstance;

        private ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();

        private RowDefinitionCollection _rows = new RowDefinitionCollection();

        /// <summary>
        /// Default row height is an absolute 120 units; RowTemplate returns this same object, so
        /// changing its Height changes the default itself rather than a copy.
        /// </summary>
        private RowDefinition _rowTemplate = new RowDefinition() { Height = new GridLength(120, GridUnitType.Absolute) };

        private Thickness _padding = 0;

        private bool _canScroll = true;

        private List<MenuTile> _tiles = new List<MenuTile>();

        private bool _hasTileHeader;

        /// <summary>
        /// The tile header and footer rows start null, unlike the page header and footer rows,
        /// which start at an absolute height of 0.
        /// </summary>
        private RowDefinition _tileHeaderRow;

        /// <summary>
        /// The placeholder is a transparent BoxView of zero height and width, so it takes no room
        /// until a caller replaces it.
        /// </summary>
        private View _tileHeader = new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 };

        private bool _hasTileFooter;

        private RowDefinition _tileFooterRow;

        private View _tileFooter = new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 };

        private List<MenuTile> _tilesToRender = new List<MenuTile>();

        private ImageSource _backgroundImage;

        /// <summary>
        /// Starts null, so there is no default palette.
        /// </summary>
        private Color[] _colorPalette;

        /// <summary>
        /// Each instance starts with its own two-entry list, so adding to one menu's identifiers
        /// leaves other menus unchanged.
        /// </summary>
        private List<string> _colorIdentifiers = new List<string>() { "colorView", "changed" };

        /// <summary>
        /// The pre-render and render-complete lists start null and, unlike AppearEventHandlers, are
        /// not filled on read, so callers must create them before adding handlers.
        /// </summary>
        private List<EventHandler<MenuEventArgs>> _preRenderEventHandlers;

        private List<EventHandler<MenuEventArgs>> _renderCompleteEventHandlers;

        private List<EventHandler<MenuEventArgs>> _appearEventHandlers;

        private MenuSidebarData _sidebarData = new MenuSidebarData();

        private bool _hasNavigationBar;

        private bool _hideNavigationTitles;

        /// <summary>
        /// Starts null, so a caller must create the dictionary before adding named actions.
        /// </summary>
        private Dictionary<string, Action> _actions;

        private bool _hasPageHeader;

        private RowDefinition _pageHeaderRow = new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) };

        /// <summary>
        /// The default lambda builds a new zero-sized transparent BoxView each time it runs.
        /// </summary>
        private Delegate<View> _pageHeaderContentGenerator = new Delegate<View>(() => new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 });

        private bool _showPageHeaderOnMenu;

        private bool _hasPageFooter;

        private RowDefinition _pageFooterRow = new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) };

        private Delegate<View> _pageFooterContentGenerator = new Delegate<View>(() => new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 });

        private bool _showPageFooterOnMenu;

        private bool _renderOnCreation = true;

        /// <summary>
        /// The default loading view is a white Grid with a running 36 by 36 black ActivityIndicator
        /// centred in it, built anew each time the lambda runs.
        /// </summary>
        private Delegate<View> _loadingViewGenerator = new Delegate<View>(() => new Grid() { BackgroundColor = Color.White, Children = { new ActivityIndicator() { HeightRequest = 36, WidthRequest = 36, Color = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, IsVisible = true, IsEnabled = true, IsRunning = true } } });

        private Menu _menuInstance;

        #endregion

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public bool ForceMainInstance
        {
            get => _forceMainInstance;
            set => _forceMainInstance = value;
        }

        public ColumnDefinitionCollection Columns
        {
            get => _columns;
            set => _columns = value;
        }

        public RowDefinitionCollection Rows
        {
            get => _rows;
            set => _rows = value;
        }

        public RowDefinition RowTemplate
        {
            get => _rowTemplate;
            set => _rowTemplate = value;
        }

        public Thickness Padding
        {
            get => _padding;
            set => _padding = value;
        }

        public bool CanScroll
        {
            get => _canScroll;
            set => _canScroll = value;
        }

        public List<MenuTile> Tiles
        {
            get => _tiles;
            set => _tiles = value;
        }

        public bool HasTileHeader
        {
            get => _hasTileHeader;
            set => _hasTileHeader = value;
        }

        public RowDefinition TileHeaderRow
        {
            get => _tileHeaderRow;
            set => _tileHeaderRow = value;
        }

        public View TileHeader
        {
            get => _tileHeader;
            set => _tileHeader = value;
        }

        public bool HasTileFooter
        {
            get => _hasTileFooter;
            set => _hasTileFooter = value;
        }

        public RowDefinition TileFooterRow
        {
            get => _tileFooterRow;
            set => _tileFooterRow = value;
        }

        public View TileFooter
        {
            get => _tileFooter;
            set => _tileFooter = value;
        }

        public List<MenuTile> TilesToRender
        {
            get => _tilesToRender;
            set => _tilesToRender = value;
        }

        public ImageSource BackgroundImage
        {
            get => _backgroundImage;
            set => _backgroundImage = value;
        }

        public Color[] ColorPalette
        {
            get => _colorPalette;
            set => _colorPalette = value;
        }

        public List<string> ColorIdentifiers
        {
            get => _colorIdentifiers;
            set => _colorIdentifiers = value;
        }

        public List<EventHandler<MenuEventArgs>> PreRenderEventHandlers
        {
            get => _preRenderEventHandlers;
            set => _preRenderEventHandlers = value;
        }

        public List<EventHandler<MenuEventArgs>> RenderCompleteEventHandlers
        {
            get => _renderCompleteEventHandlers;
            set => _renderCompleteEventHandlers = value;
        }

        public List<EventHandler<MenuEventArgs>> AppearEventHandlers
        {
            // Built lazily: a read with no list stored creates the default list and keeps it, so
            // later reads return that same list. Setting null makes the next read rebuild the
            // defaults.
            get => _appearEventHandlers ?? (_appearEventHandlers = DefaultAppearHandlers());
            set => _appearEventHandlers = value;
        }

        public MenuSidebarData SidebarData
        {
            get => _sidebarData;
            set => _sidebarData = value;
        }

        public bool HasNavigationBar
        {
            get => _hasNavigationBar;
            set => _hasNavigationBar = value;
        }

        public bool HideNavigationTitles
        {
            get => _hideNavigationTitles;
            set => _hideNavigationTitles = value;
        }

        /// <summary>
        /// Named app actions the menus can run, e.g. "launch" to start the app again after logging out
        /// </summary>
        public Dictionary<string, Action> Actions
        {
            get => _actions;
            set => _actions = value;
        }

        public bool HasPageHeader
        {
            get => _hasPageHeader;
            set => _hasPageHeader = value;
        }

        public RowDefinition PageHeaderRow
        {
            get => _pageHeaderRow;
            set => _pageHeaderRow = value;
        }

        public Delegate<View> PageHeaderContentGenerator
        {
            get => _pageHeaderContentGenerator;
            set => _pageHeaderContentGenerator = value;
        }

        public bool ShowPageHeaderOnMenu
        {
            get => _showPageHeaderOnMenu;
            set => _showPageHeaderOnMenu = value;
        }

        public bool HasPageFooter
        {
            get => _hasPageFooter;
            set => _hasPageFooter = value;
        }

        public RowDefinition PageFooterRow
        {
            get => _pageFooterRow;
            set => _pageFooterRow = value;
        }

        public Delegate<View> PageFooterContentGenerator
        {
            get => _pageFooterContentGenerator;
            set
            {
                _pageFooterContentGenerator = value;
                // This is the only setter in the class that calls OnPropertyChanged; assigning any
                // other property notifies nothing.
                OnPropertyChanged(nameof(PageFooterContentGenerator));
            }
        }

        public bool ShowPageFooterOnMenu
        {
            get => _showPageFooterOnMenu;
            set => _showPageFooterOnMenu = value;
        }

        public bool RenderOnCreation
        {
            get => _renderOnCreation;
            set => _renderOnCreation = value;
        }

        public Delegate<View> LoadingViewGenerator
        {
            get => _loadingViewGenerator;
            set => _loadingViewGenerator = value;
        }

        public Menu MenuInstance
        {
            get => _menuInstance;
            set => _menuInstance = value;
        }

        /// <summary>
        /// Returns a one-handler list; the handler reads the data manager carried by the event args
        /// and may open the password change page as a modal.
        /// </summary>
        private List<EventHandler<MenuEventArgs>> DefaultAppearHandlers()
        {
            return new List<EventHandler<MenuEventArgs>>()
            {
                // Check to see if password reset is required
                new EventHandler<MenuEventArgs>((sender, e) =>
                {
                    var dataManager = e.DataManager;
                    // A reset needs a multi-user record whose ResetPassword has a value, and
                    // either that value is 1 or the options force a reset. For example,
                    // ResetPassword 0 with ForcePasswordReset true opens the page, while a null
                    // ResetPassword opens nothing even when forced.
                    if (dataManager.MultiUser != null && dataManager.MultiUser.ResetPassword.HasValue && (dataManager.MultiUser.ResetPassword == 1 || dataManager.Options.ForcePasswordReset))
                    {
                        // The cast throws InvalidCastException if the event's Menu is not a Menu.
                        var menu = (Menu)e.Menu;
                        // Show reset password screen if required
                        if (!Application.Current.MainPage.Navigation.ModalStack.Any(p => p is ChangePasswordContainer))
                        {
                            // Skipped while a ChangePasswordContainer is already on the main
                            // page's modal stack, so repeated calls do not stack duplicate pages.
                            // The push is not awaited, so the handler returns before the page
                            // shows.
                            menu.Navigation.PushModalAsync(new ChangePasswordContainer(dataManager));
                        }
                    }
                })
            };
        }



        /// <summary>
        /// Default constructor
        /// </summary>
        public MenuData()
        {
            // Assigning through the property rather than the field calls OnPropertyChanged for
            // PageFooterContentGenerator during construction.
            PageFooterContentGenerator = new Delegate<View>(() => new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 });
        }
    }
}

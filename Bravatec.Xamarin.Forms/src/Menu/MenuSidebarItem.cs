/*
 * Holds the bindable data for one sidebar row: title, font, colors, icon, spacing, visibility, tap
 * handlers and notification bubble state. Each settable property stores its value and then calls
 * OnPropertyChanged with its own name. DividerColor and NotificationBackgroundColor have no
 * setter, so they keep their initial values. When a row is tapped, MenuSidebar clears the
 * selection, runs ButtonClickEvents and hides the menu.
 */
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuSidebarItem : NotifyChangedProperty
    {
        /// <summary>
        /// Each new instance gets a new GUID string, so two items differ unless one is given the
        /// other's token.
        /// </summary>
        private string _token = Guid.NewGuid().ToString();
        private string _title;
        private string _textFontFamily;
        /// <summary>
        /// The implicit conversion from a double gives a uniform 25 on all four sides.
        /// </summary>
        private Thickness _margin = 25d;
        private Color _backgroundColor = Color.Transparent;
        private Color _textColor = Color.White;
        private Color _dividerColor = Color.White;
        /// <summary>
        /// Absolute units make the divider row a fixed 2 high, whatever the cell size.
        /// </summary>
        private GridLength _dividerRow = new GridLength(2, GridUnitType.Absolute);
        private SvgImageSource _imgIcon;
        private int _rowSpacing;
        private int _fontSize = 13;
        private bool _isVisible = true;
        /// <summary>
        /// This starts as an empty list, so a new item can be tapped with no handlers attached.
        /// </summary>
        private List<EventHandler> _buttonClickEvents = new List<EventHandler>();

        //Note Numbers
        private bool _showNotification = true;
        private string _notificationCount = "";
        private Color _notificationBackgroundColor = Color.FromRgba(255, 0, 0, 0.7);

        //token so we can identify on recrating
        public string Token
        {
            get { return _token; }
            set
            {
                _token = value;
                OnPropertyChanged(nameof(Token));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string TextFontFamily
        {
            get { return _textFontFamily; }
            set
            {
                _textFontFamily = value;
                OnPropertyChanged(nameof(TextFontFamily));
            }
        }

        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged(nameof(Margin));
            }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public Color DividerColor
        {
            get { return _dividerColor; }
        }

        public GridLength DividerRow
        {
            get { return _dividerRow; }
            set
            {
                _dividerRow = value;
                OnPropertyChanged(nameof(DividerRow));
            }
        }
        
        public SvgImageSource ImgIcon
        {
            get { return _imgIcon; }
            set
            {
                _imgIcon = value;
                OnPropertyChanged(nameof(ImgIcon));
            }
        }

        public int RowSpacing
        {
            get { return _rowSpacing; }
            set
            {
                _rowSpacing = value;
                OnPropertyChanged(nameof(RowSpacing));
            }
        }


        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public List<EventHandler> ButtonClickEvents
        {
            get { return _buttonClickEvents; }
            set
            {
                _buttonClickEvents = value;
                // Replacing the list raises a change notification; adding to the current list does
                // not, but a tap reads whatever list is current.
                OnPropertyChanged(nameof(ButtonClickEvents));
            }
        }

        #region Notifications UI
        /// <summary>
        /// Defaults to true, independently of NotificationCount.
        /// </summary>
        public bool ShowNotification
        {
            get { return _showNotification; }
            set
            {
                _showNotification = value;
                OnPropertyChanged(nameof(ShowNotification));
            }
        }

        /// <summary>
        /// can set this via the count call back from the list view.
        /// </summary>
        public string NotificationCount
        {
            get { return _notificationCount; }
            set
            {
                _notificationCount = value;
                OnPropertyChanged(nameof(NotificationCount));
            }
        }

        private Action<List<NotificationBubble>> _updateSideBarNotification;
        /// <summary>
        /// Stores a callback that takes a list of NotificationBubble. Setting it raises a change
        /// notification, but this class only stores it.
        /// </summary>
        public Action<List<NotificationBubble>> UpdateSideBarNotification
        {
            get { return _updateSideBarNotification; }
            set
            {
                _updateSideBarNotification = value;
                OnPropertyChanged(nameof(UpdateSideBarNotification));
            }
        }

        public Color NotificationBackgroundColor
        {
            get { return _notificationBackgroundColor; }
        }
        #endregion
    }
}

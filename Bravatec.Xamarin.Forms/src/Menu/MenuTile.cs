/*
 * Carries one tile's layout, content, behaviour and notification settings as field-backed
 * properties. Only Height and Width check what they are given. The collections start empty, so
 * callers can add to them directly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuTile
    {
        #region Private Properties

        /// <summary>
        /// Each tile gets a new GUID string when created, so tokens differ between tiles unless a
        /// caller overwrites one.
        /// </summary>
        private string _token = Guid.NewGuid().ToString();

        /// <summary>
        /// Size defaults to 1 by 1.
        /// </summary>
        private int _height = 1;

        private int _width = 1;

        private View _content;

        private int _margin;

        private bool _canScroll = false;

        private bool _isButton = false;

        /// <summary>
        /// Exposed through GenericConfigKey and PositionConfigKey; both start null.
        /// </summary>
        private int? _genericConfigId;

        private int? _positionConfigId;

        private bool _isVisible = true;

        private bool _widerMargin = false;

        private bool _displayNotifications = false;

        private Action<List<NotificationBubble>> _updateNotification;

        private View _notificationView;

        /// <summary>
        /// Starts as an empty dictionary, and the click handler list below starts empty too, so
        /// items can be added without a null check. UpdateNotification and NotificationView start
        /// null.
        /// </summary>
        private Dictionary<String, BooleanDelegate> _actions = new Dictionary<string, BooleanDelegate>();

        private List<EventHandler> _buttonClickEvents = new List<EventHandler>();

        private bool _unavailableOffline;

        /// <summary>
        /// Starts null.
        /// </summary>
        private Color? _bespokeColor;

        #endregion

        #region Public Properties

        public string Token
        {
            get => _token;
            set => _token = value;
        }

        public View Content
        {
            get => _content;
            set => _content = value;
        }

        public int Height
        {
            get => _height;
            // Values below 1 become 1: setting 0 or -3 stores 1, while 4 is kept as 4.
            set => _height = (value < 1) ? 1 : value;
        }

        public int Width
        {
            get => _width;
            // Same floor of 1 as Height.
            set => _width = (value < 1) ? 1 : value;
        }

        public int Margin
        {
            get => _margin;
            set => _margin = value;
        }

        public bool CanScroll
        {
            get => _canScroll;
            set => _canScroll = value;
        }

        public bool IsButton
        {
            get => _isButton;
            set => _isButton = value;
        }

        public int? GenericConfigKey
        {
            get => _genericConfigId;
            set => _genericConfigId = value;
        }

        public int? PositionConfigKey
        {
            get => _positionConfigId;
            set => _positionConfigId = value;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => _isVisible = value;
        }

        public bool WiderMargin
        {
            get => _widerMargin;
            set => _widerMargin = value;
        }

        public bool DisplayNotifications
        {
            get => _displayNotifications;
            set => _displayNotifications = value;
        }

        public Action<List<NotificationBubble>> UpdateNotification
        {
            get => _updateNotification;
            set => _updateNotification = value;
        }

        public View NotificationView
        {
            get => _notificationView;
            set => _notificationView = value;
        }

        public Dictionary<string, BooleanDelegate> Actions
        {
            get => _actions;
            set => _actions = value;
        }

        public List<EventHandler> ButtonClickEvents
        {
            get => _buttonClickEvents;
            set => _buttonClickEvents = value;
        }

        public bool UnavailableOffline
        {
            get => _unavailableOffline;
            set => _unavailableOffline = value;
        }

        public Color? BespokeColor
        {
            get => _bespokeColor;
            set => _bespokeColor = value;
        }

        #endregion
    }

}

/*
 * Holds the layout settings shared by menu sections: background, margin, grid spacing, an optional
 * header and footer with their row definitions, and an optional extra view. The constructor sets a
 * default background and horizontal margin. It also gives the header and footer zero-size
 * transparent placeholders, so they start non-null. The sidebar still draws them only when the
 * matching Has flag is true and a row definition has been supplied.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    public class MenuBaseData : NotifyChangedProperty
    {
        private Color _backgroundColor;
        private Thickness _margin;
        private int _columnSpacing;
        private int _rowSpacing;

        private bool _hasHeader;
        private bool _fixedHeader;
        /// <summary>
        /// The sidebar adds this row definition object itself to its grid, so its Height decides
        /// how tall the header band is.
        /// </summary>
        private RowDefinition _headerRow;
        private View _header;

        private bool _hasFooter;
        private bool _fixedFooter;
        private RowDefinition _footerRow;
        private View _footer;

        /// <summary>
        /// When set, the sidebar places this view in an Auto-height row above the item list.
        /// </summary>
        private View _view = null;

        #region Properties
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }
        public Thickness Margin
        {
            get { return _margin; }
            set { _margin = value; }
        }
        public int ColumnSpacing
        {
            get { return _columnSpacing; }
            set { _columnSpacing = value; }
        }
        public int RowSpacing
        {
            get { return _rowSpacing; }
            set { _rowSpacing = value; }
        }
        public bool HasHeader
        {
            get { return _hasHeader; }
            set { _hasHeader = value; }
        }
        public bool FixedHeader
        {
            get { return _fixedHeader; }
            set { _fixedHeader = value; }
        }
        public RowDefinition HeaderRow
        {
            get { return _headerRow; }
            set { _headerRow = value; }
        }
        public View Header
        {
            get { return _header; }
            set { _header = value; }
        }
        public bool HasFooter
        {
            get { return _hasFooter; }
            set { _hasFooter = value; }
        }
        public bool FixedFooter
        {
            get { return _fixedFooter; }
            set { _fixedFooter = value; }
        }
        public RowDefinition FooterRow
        {
            get { return _footerRow; }
            set { _footerRow = value; }
        }
        public View Footer
        {
            get { return _footer; }
            set { _footer = value; }
        }

        public View View
        {
            get { return _view; }
            set { _view = value; }
        }
        #endregion Properties

        public MenuBaseData()
        {
            _backgroundColor = Color.FromHex("103D51");
            // The two-argument Thickness sets 15 on the left and right and 0 on the top and
            // bottom.
            _margin = new Thickness(15, 0);
            _header = new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 };
            _footer = new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 0, WidthRequest = 0 };
        }
    }
}

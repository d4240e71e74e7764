/*
 * Row model for a site entry that adds row colours to Site_View; both title properties just return
 * SiteName, so they change whenever it does.
 */
namespace Bravatec.Xamarin.Shell
{
    using Bravatec.Xamarin.Forms;
    using global::Xamarin.Forms;

    public class ListViewItemSiteWithAddress : Site_View
    {
        public string TitleText { get { return this.SiteName; }  }
        public string TitleTextFormatted { get { return this.SiteName; } }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public GridLength Spacing { get { return new GridLength(0); } }

        public Color DividerColour { get; set; }
    }
}

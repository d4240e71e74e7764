/*
 * Row model for an incident list entry: it extends Incidents with display texts and colours that
 * are set per row, and Spacing always yields a zero GridLength.
 */
namespace Bravatec.Xamarin.Shell
{
    using Bravatec.Xamarin.Forms;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Maps;

    public class ListViewItemIncident : Incidents
    {
        public string TitleText { get; set; }
        public string IncidentDateText { get; set; }
        public string ReportedText { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public GridLength Spacing { get { return new GridLength(0); } }

        public Color DividerColour { get; set; }
    }
}

/*
 * Extends the multi-user summary with display values for one list row: a title composed from name,
 * site and position, plus colours set by the caller and a fixed spacing.
 */
namespace Bravatec.Xamarin.Shell
{
    using global::Xamarin.Forms;
    /// <summary>
    /// Define user list properties for the screen configuration
    /// </summary>

    public class ListViewUser : Bravatec.Xamarin.Forms.MultiUserSummary
    {
        public string TitleText
        {
            get
            {
                // For example, first name A, surname B and site S give "A B (S)"; a null part
                // becomes empty text.
                string text = this.Firstname + " " + this.Surname + " (" + this.SiteName + ")";
                // A blank position adds nothing, so no stray dash appears.
                if (!string.IsNullOrWhiteSpace(this.Position))
                {
                    text = text + "-" + this.Position;
                }
                return text;
            }
        }
        public Color HighlightBGColour { get; set; }
        public Color TextColour { get; set; }
        public Color SubjectTextColour { get; set; }
        public Color BackgroundColour { get; set; }
        /// <summary>
        /// Always zero; a new value is built on each read.
        /// </summary>
        public GridLength Spacing { get { return new GridLength(0.0); } }
    }
}

/*
 * Wraps a training record for display in a list, adding colour, icon and layout settings plus
 * read-only text built from the record's fields. The header gives the start and end dates, and the
 * title is the record's description. The description text is chosen from the supplier and outcome,
 * and the full date gives a single year.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
namespace Bravatec.Xamarin.Shell
{
    public class TrainingRecordListViewItem : MIRIVOTrainingRecord
    {
        public DataManager dm { get; set; }

        // Main items
        public Color HeaderTextColour { get; set; }
        public Color TitleTextColour { get; set; }
        public Color DescriptionTextColour { get; set; }
        public ImageSource IconUrl { get; set; }
        public String HeaderText
        {
            get
            {
                // Both dates go through the same helper, which can yield null, and each missing
                // date is simply left out of the header.
                DateTime? StartDate = HelperMethods.GetMirivoDateTime(base.StartDate);
                DateTime? StopDate = HelperMethods.GetMirivoDateTime(base.EndDate);
                string s = "";
                if (StartDate.HasValue)
                {
                    s += StartDate.Value.ToString("dd MMMM yyyy");
                }
                if (StopDate.HasValue)
                {
                    // The end date is added only if there is no start date or it falls on a
                    // different calendar day. A one-day record shows one date, a range shows
                    // "start - end", and an end date alone shows without the separator.
                    if (!StartDate.HasValue || StartDate.Value.Date != StopDate.Value.Date)
                    {
                        if (s != "")
                        {
                            s += " - ";
                        }
                        s += StopDate.Value.ToString("dd MMMM yyyy");
                    }
                }
                return s;
            }
        }
        public View RightIcon { get; set; }
        public String TitleText { get { return base.Description; } }
        public String DescriptionText
        {
            get
            {
                // Matches the supplier string exactly, case included. Most cases put a category
                // before the outcome. Complaint, news, resource and role suppliers give fixed text
                // without the outcome, while the event case and any other supplier give the
                // outcome alone.
                switch(base.Supplier)
                {
                    case "*BRAVATEC e-Learning":
                        return "e-Learning, " + base.Outcome;
                    // The custom e-Learning supplier shares the plain e-Learning label.
                    case "*BRAVATEC e-Learning Custom":
                        return "e-Learning, " + base.Outcome;
                    case "*BRAVATEC e-Learning Complaint":
                        return "Complaint";
                    case "*BRAVATEC e-Learning Incident":
                        return "Incident, " + base.Outcome;
                    case "*BRAVATEC e-Learning Enforcement Liaison":
                        return "Enforcement Liaison, " + base.Outcome;
                    case "*BRAVATEC e-Learning Enquiry":
                        return "Enquiry, " + base.Outcome;
                    case "*BRAVATEC e-Learning News":
                        return "Read";
                    case "*BRAVATEC Appraisal":
                        return "Appraisal, " + base.Outcome;
                    case "*BRAVATEC e-Learning Resource":
                        return "Resource Viewed";
                    case "*BRAVATEC Role":
                        return "Roles";
                    case "*BRAVATEC Event":
                        return Outcome;
                    default:
                        return Outcome;
                }
            }
        }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
        public bool ShowDate { get; set; } = false;
        public string CurrentFilter { get; set; }
        // Tile Icon
        public Thickness IconPadding { get; set; } = new Thickness(3);
        public bool ShowDefault { get; set; } = true;

        public String FullDate
        {
            get
            {
                // Falls back to the current year when the start date is missing, so the value is
                // never empty. The helper is called twice, once to test and once to format.
                if(HelperMethods.GetMirivoDateTime(base.StartDate).HasValue)
                {
                    return HelperMethods.GetMirivoDateTime(base.StartDate).Value.ToString("yyyy");
                }
                return DateTime.Now.ToString("yyyy");
            }
        }
        
    }
}

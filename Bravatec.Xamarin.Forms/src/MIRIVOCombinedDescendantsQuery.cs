/*
 * Holds one product status row for a user, with the status and report status kept as strings.
 */
namespace Bravatec.Xamarin.Forms
{
    public class MIRIVOCombinedDescendantsQuery
    {
        public int MultiUserId { get; set; }
        public int MultiId { get; set; }
        public int RecordType { get; set; }
        public int ProductId { get; set; }
        public string CurrentStatus { get; set; }
        public string ReportStatus { get; set; }
        /// <summary>
        /// Maps the three negative codes to words, for example "-2" gives "Failed"; any other
        /// value, null included, falls to default and is returned unchanged.
        /// </summary>
        public string CurrentStatusCalc
        {
            get
            {
                switch (CurrentStatus)
                {
                    case "-1":
                        return "Passed";
                    case "-2":
                        return "Failed";
                    case "-3":
                        return "Not Started";
                    default:
                        return CurrentStatus;
                }
                
            }
        }
    }
}

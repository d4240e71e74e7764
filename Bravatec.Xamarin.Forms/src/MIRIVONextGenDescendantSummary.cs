namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by MIRIVONextGenStatsSummaryModel) should be stored 
    /// </summary>
    public class MIRIVONextGenDescendantSummary
    {
        /// <summary>
        /// Public fields, not properties. Counts are int and percentages decimal, with no checks on
        /// their ranges.
        /// </summary>
        public int TotalCourses;
        public int NoPassed;
        public int Failed;
        public int PartComplete;
        public int NotStarted;
        public int MostAccessedProductId;
        public int LeastAccessedProductId;
        public decimal PercentCompliant;
        public decimal PercentNotStarted;
        public string MostAccessed;
        public string LeastAccessed;
        public string LeastRecordType;
        public string MostRecordType;
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by MIRIVONextGenStatsSummaryModel) should be stored 
    /// </summary>
    public class MIRIVONextGenStatsSummary
    {
        public int NoPassed;
        public int Failed;
        public int PartComplete;
        public int NotStarted;
        public int ProductId;
        public double AverageCompletionTime;
        public string LastCourseAccessed;
        /// <summary>
        /// LastLogin and LastCourseAccessed are strings, not DateTime, so no date parsing happens
        /// in this type.
        /// </summary>
        public string LastLogin;
        public string RecordType;
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by HTMLConsoleStatsSummaryModel) should be stored 
    /// </summary>
    public class HTMLConsoleStatsSummary
    {
        /// <summary>
        /// These are plain properties with no logic, so any relation between the overall times and
        /// the Bravatec and Company splits is up to whoever fills them.
        /// </summary>
        public int MultiUserId { get; set; }
        public int ProductId { get; set; }
        public double CourseTime { get; set; }
        public double ExamTime { get; set; }
        public double BravatecCourseTime { get; set; }
        public double CompanyCourseTime { get; set; }
        public double BravatecExamTime { get; set; }
        public double CompanyExamTime { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by MIRIVOTrendingCourses) should be stored 
    /// </summary>
    public class MIRIVOTrendingCourses
    {
        public int ProductId { get; set; }
        /// <summary>
        /// UsageCount is a double rather than an integer count, so it can hold fractional values.
        /// </summary>
        public double UsageCount { get; set; }
        public string Description { get; set; }
        public string CourseType { get; set; }
    }
}

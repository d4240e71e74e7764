/*
 * Holds one product row as FindCourse reads it from the GetProducts procedure. ProductId,
 * CustomCourseId, Description, ImageUrl and IconUrl decide how each result row is drawn and which
 * tile it opens.
 */
namespace Bravatec.Xamarin.Shell
{
    public class AllProductsUsed
    {
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Colour { get; set; }
        public string IconUrl { get; set; }
        public string ImageUrl { get; set; }
        public int HTML5Live { get; set; }
        public int Active { get; set; }
        public string ScormLaunchUrl { get; set; }
        public string Category { get; set; }
    }
}

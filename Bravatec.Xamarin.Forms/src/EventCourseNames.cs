/*
 * Course-name record with display order, course type and external reference; RegisterInterest is a
 * plain bool, so it is false unless set.
 */
namespace Bravatec.Xamarin.Forms
{
    public class EventCourseNames
    {
        public int EventCourseNamesId; // EventCourseNamesId (Primary key)
        public int? MultiId; // MultiId
        public string Description; // Description
        public int? DisplayOrder; // DisplayOrder
        public string ExternalReference; // ExternalReference
        public string CourseType; // CourseType
        public string What_To_Expect; // What_To_Expect

        public bool RegisterInterest;
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Each scope id is nullable, and null is distinct from 0. Filters must test HasValue rather
    /// than compare against 0.
    /// </summary>
    public class EventConfig
    {
        public int EventConfigId; // EventConfigId (Primary key)
        public int MultiId; // MultiId
        public int EventCourseNameId; // EventCourseNameId
        public int? PositionId; // PositionId
        public int? DivisionId; // DivisionId
        public int? SiteId; // SiteId
        public int? MultiUserId; // MultiUserId
        public int? PrereqCourseNameId; // PrereqCourseNameId
        public int? CompletionOrder; // CompletionOrder
        public int? AlternativeCourseNameId; // AlternativeCourseNameId
        public string Description; // Description
        public string Region; // Region
    }
}

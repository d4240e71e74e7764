using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// EventDate always holds a value, DateTime.MinValue if never assigned. EventEndDate and
    /// FinishTime may be null.
    /// </summary>
    public class EventCourse
    {
        public int EventCourseId; // EventCourseId (Primary key)
        public System.DateTime EventDate; // EventDate
        public System.DateTime? EventEndDate; // EventEndDate
        public int EventTrainerId; // EventTrainerId
        /// <summary>
        /// The name here is EventVenueId, but EventVenues names its key EventVenuesId, so match on
        /// value, not name.
        /// </summary>
        public int EventVenueId; // EventVenueId
        public int EventCourseNamesId; // EventCourseNamesId
        public int MultiId; // MultiId
        public int? EventOrganiser; // EventOrganiser
        public int Active; // Active
        public int? InviteOnly; // InviteOnly
        public int? MinAttendees; // MinAttendees
        public int? MaxAttendees; // MaxAttendees
        /// <summary>
        /// A null cost differs from a cost of 0.
        /// </summary>
        public decimal? EventCost; // EventCost
        public string ExternalReference; // ExternalReference
        public int? Residential; // Residential
        public string Arrangements; // Arrangements
        public string Dress_Code; // Dress_Code
        public TimeSpan? FinishTime;
    }
}

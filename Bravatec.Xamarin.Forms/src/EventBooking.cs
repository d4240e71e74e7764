using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Attended, Passed, Failed and the other outcome columns are independent nullable ints.
    /// Nothing here keeps Passed and Failed exclusive, and null differs from 0.
    /// </summary>
    public class EventBooking
    {
        public int EventBookingId; // EventBookingId (Primary key)
        public int EventCourseId; // EventCourseId
        public int MultiUserId; // MultiUserId
        public int? Attended; // Attended
        public int? Passed; // Passed
        public int? Failed; // Failed
        public System.DateTime? BookingDate; // BookingDate
        public int? CreateId; // CreateId
        public System.DateTime? CreateDate; // CreateDate
        public int? AttendanceConfirmed; // AttendanceConfirmed
        public int? CertificateIssued; // CertificateIssued
        public System.DateTime? CancelledDate; // CancelledDate
        public string ExternalReference; // ExternalReference
        public string NotAttendingReason; // NotAttendingReason
        public string Firstname; // Firstname
        public System.DateTime? EventStartDate; // EventStartDate
        public string EventCourseName; // EventCourseName
    }
}

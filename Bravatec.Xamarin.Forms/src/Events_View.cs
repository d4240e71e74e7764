/*
 * Plain data row for one event course with its dates, booking counts, venue address, organiser,
 * trainer and agenda.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class Events_View
	{
		public int EventCourseId { get; set; }
		public int EventCourseNamesId { get; set; }
		public int MultiId { get; set; }
		public string CourseName { get; set; }
		public string CourseType { get; set; }
		public string ExternalReference { get; set; }
		/// <summary>
		/// StartDate is held as text alongside the nullable DateTime fields.
		/// </summary>
		public string StartDate { get; set; }
		public DateTime? EventDate { get; set; }
		public DateTime? EventEndDate { get; set; }
		/// <summary>
		/// EventCourseActive, InviteOnly and Cancelled are nullable ints rather than bools, so
		/// callers test their numbers.
		/// </summary>
		public int? EventCourseActive { get; set; }
		public int? InviteOnly { get; set; }
		public int? MaxAttendees { get; set; }
		public int? TotalBookings { get; set; }
		public int? Cancelled { get; set; }
		public int? VideoCallId { get; set; }
		public int? Attendees { get; set; }
		public string VenueName { get; set; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string Address3 { get; set; }
		public string Town { get; set; }
		public string County { get; set; }
		public string Postcode { get; set; }
		public string Organiser { get; set; }
		public string EventOrganiser { get; set; }
		public string Trainer { get; set; }
		public string Agenda { get; set; }
	}
}

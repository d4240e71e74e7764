/*
 * A row bound by the events lists. It holds event fields copied from the event data, the user's
 * confirmed or pending booking, colours, and commands for approve, decline and cancel. Flags
 * choose which row layout shows. The text properties at the end are read-only views of the event
 * fields for binding, and the class raises no change notifications, so later edits do not reach a
 * bound view.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// One row of the events lists: an event, its booking state for the user, or a date heading.
	/// </summary>
	public class EventsListItem
	{
		public int EventCourseId { get; set; }
		public int EventCourseNamesId { get; set; }
		public int MultiId { get; set; }
		public string CourseName { get; set; }
		public string CourseType { get; set; }
		public string ExternalReference { get; set; }
		public DateTime? EventDate { get; set; }
		public string VenueName { get; set; }
		public int? InviteOnly { get; set; }
		public int? MaxAttendees { get; set; }
		public int? TotalBookings { get; set; }
		public int? Cancelled { get; set; }
		public int? VideoCallId { get; set; }
		public EventBooking EventBookingDetail { get; set; }
		public EventPendingBooking EventBookingPendingDetail { get; set; }
		public bool BookingConfirmationNeeded { get; set; }
		public int PendingMultiUserId { get; set; }
		public string PendingName { get; set; }
		public bool ManagerApproved { get; set; }
		public bool ManagerDeclined { get; set; }
		public int TypeOfAction { get; set; }
		public string CurrentFilter { get; set; }
		public Color StateColor { get; set; }
		public Color TextColor { get; set; }
		public Color GridBackgroundColor { get; set; }
		/// <summary>
		/// The first column starts 65 units wide; ShowDefault starts true and ShowDate false.
		/// </summary>
		public GridLength firstWidthColumn { get; set; } = new GridLength(65);
		public bool ShowDate { get; set; } = false;
		public bool ShowDefault { get; set; } = true;
		public Command ApproveItem { get; set; }
		public Command DeclineItem { get; set; }
		public Command CancelItem { get; set; }

		public string TitleText
		{
			// TitleText and VenueText simply return CourseName and VenueName under the names the
			// bindings use.
			get { return CourseName; }
		}
		public string VenueText
		{
			get { return VenueName; }
		}
		public string FullDate
		{
			// Each date text is empty when EventDate is null; this one gives the day without a
			// leading zero, the full month name and a four-digit year, all in the current culture.
			get { return EventDate.HasValue ? EventDate.Value.ToString("d MMMM yyyy") : ""; }
		}
		public string FullDay
		{
			// dddd gives the full weekday name in the current culture, and HH:mm below gives
			// 24-hour time.
			get { return EventDate.HasValue ? EventDate.Value.ToString("dddd") : ""; }
		}
		public string TimeText
		{
			get { return EventDate.HasValue ? EventDate.Value.ToString("HH:mm") : ""; }
		}
		public string PendingDay
		{
			// The "/" in this format is the culture's date separator, so some cultures show dots
			// or dashes instead.
			get { return EventDate.HasValue ? EventDate.Value.ToString("dd/MM/yyyy") : ""; }
		}
	}
}

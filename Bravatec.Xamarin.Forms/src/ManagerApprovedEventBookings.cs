/*
 * Links one event booking and its course to a multi user, with the booking's full name.
 */
namespace Bravatec.Xamarin.Forms
{
	public class ManagerApprovedEventBookings
	{
		public int Id { get; set; }
		public int EventBookingId { get; set; }
		public int EventCourseId { get; set; }
		public int MultiUserId { get; set; }
		public string Booking_Full_Name { get; set; }
	}
}

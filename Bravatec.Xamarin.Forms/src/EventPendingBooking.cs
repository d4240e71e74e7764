/*
 * Plain data row for a booking awaiting approval: the ids and names of the employee and manager,
 * and nullable dates for creation, manager approval, and rejection by the manager or organiser.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class EventPendingBooking
	{
		public int Id { get; set; }
		public int BookingId { get; set; }
		public int EventCourseId { get; set; }
		public int MultiUserId { get; set; }
		public int ManagerMultiUserId { get; set; }
		public string EmployeeFirstname { get; set; }
		public string EmployeeSurname { get; set; }
		public string ManagerFirstname { get; set; }
		public string ManagerSurname { get; set; }
		public DateTime? CreateDate { get; set; }
		public DateTime? ManagerApprovedDate { get; set; }
		public DateTime? ManagerRejectedDate { get; set; }
		public DateTime? OrganiserRejectedDate { get; set; }
	}
}

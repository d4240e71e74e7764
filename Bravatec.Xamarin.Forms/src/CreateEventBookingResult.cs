/*
 * Carries only the EventBookingId the create call returns.
 */
namespace Bravatec.Xamarin.Forms
{
	public class CreateEventBookingResult
	{
		public int EventBookingId { get; set; }
	}
}

/*
 * Holds an integer return value and an id that may be null.
 */
namespace Bravatec.Xamarin.Shell
{
	public class MeetingCreation
	{
		public int ReturnValue { get; set; }
		public int? Id { get; set; }
	}
}

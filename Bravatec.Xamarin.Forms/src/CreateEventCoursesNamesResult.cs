/*
 * Carries only the EventCourseNamesId the create call returns.
 */
namespace Bravatec.Xamarin.Forms
{
	public class CreateEventCoursesNamesResult
	{
		public int EventCourseNamesId { get; set; }
	}
}

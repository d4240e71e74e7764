namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of "GetMultiUsersValidCustomCourses": a custom course a multi user may take and how far they got
	/// </summary>
	public class MultiUsersValidCustomCourses_View
	{
		public int CustomCoursesId { get; set; }
		public string CurrentStatus { get; set; }
		/// <summary>
		/// Nullable here, unlike the plain double in MultiUsersValidUsers_Employees_View.
		/// </summary>
		public double? PercentageComplete { get; set; }
	}
}

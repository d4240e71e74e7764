namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of "GetMultiUserValidProducts": a course a multi user may take and how far they got
	/// </summary>
	public class MultiUsersValidUsers_Employees_View
	{
		public int ProductId { get; set; }
		public int CustomCourseId { get; set; }
		public string CurrentStatus { get; set; }
		/// <summary>
		/// A plain double, so it cannot be null. The custom course view uses double? instead.
		/// </summary>
		public double PercentageComplete { get; set; }
	}
}

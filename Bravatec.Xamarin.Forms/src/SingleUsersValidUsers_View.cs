namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of "GetSingleUserValidProducts": a course a single user may take and how far they got
	/// </summary>
	public class SingleUsersValidUsers_View
	{
		public int ProductId { get; set; }
		public string CurrentStatus { get; set; }
		/// <summary>
		/// PercentageComplete reads 0 when unset.
		/// </summary>
		public double PercentageComplete { get; set; }
	}
}

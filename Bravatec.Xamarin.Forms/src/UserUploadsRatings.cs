namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// The user's star rating (1 to 5) of a social learning post (GetUserUploadsRating)
	/// </summary>
	public class UserUploadsRatings
	{
		/// <summary>
		/// Expected to be 1 to 5. Nothing in this class enforces that range.
		/// </summary>
		public int Rating { get; set; }
	}
}

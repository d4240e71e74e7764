namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// The user's like or dislike of a social learning post, 1 or 0 (GetUserUploadsLike)
	/// </summary>
	public class UserUploadsLikes
	{
		/// <summary>
		/// 1 when set and 0 otherwise. This is an int, not a bool.
		/// </summary>
		public int Like { get; set; }
		public int Dislike { get; set; }
	}
}

using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A live social learning post and whether the user has seen it (GetUserUploads)
	/// </summary>
	public class SocialWithReadFlag : UserUploads
	{
		public bool Viewed { get; set; }
		public DateTime? ReadDate { get; set; }

		/// <summary>
		/// This is a read-only alias of the inherited Title, so it follows Title.
		/// </summary>
		public string TitleToDisplay
		{
			get { return Title; }
		}
	}
}

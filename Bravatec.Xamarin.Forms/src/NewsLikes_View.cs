using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A like of a news item with the liker's name (GetNewsLikes, AddNewsLike)
	/// </summary>
	public class NewsLikes_View
	{
		/// <summary>
		/// No id of its own, so likes are told apart only by user and date.
		/// </summary>
		public int MultiUserId { get; set; }
		public string Liker { get; set; }
		public DateTime LikeDate { get; set; }
	}
}

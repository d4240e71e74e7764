using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A comment on a news item with the commenter's name (GetNewsComments)
	/// </summary>
	public class NewsComments_View
	{
		public int NewsCommentsId { get; set; }
		public int NewsId { get; set; }
		public int MultiUserId { get; set; }
		public string Comments { get; set; }
		/// <summary>
		/// CommentDate is not nullable, unlike Active, which is bool? here but int? on News_View.
		/// </summary>
		public DateTime CommentDate { get; set; }
		public string Commenter { get; set; }
		public bool? Active { get; set; }
	}
}

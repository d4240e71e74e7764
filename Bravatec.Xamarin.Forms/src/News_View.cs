using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A news item with its author, counts and thumbnail (base of NewsWithReadFlag)
	/// </summary>
	public class News_View : NotifyChangedProperty
	{
		/// <summary>
		/// These are protected so subclasses can set them directly. The setters below do not call
		/// OnPropertyChanged.
		/// </summary>
		protected string _newsContent;
		protected string _caption;

		public int NewsId { get; set; }
		public int MultiId { get; set; }
		public string NewsTitle { get; set; }
		public string NewsType { get; set; }

		/// <summary>
		/// Setting this raises no PropertyChanged event, so bound views keep showing the old text.
		/// </summary>
		public string NewsContent
		{
			get { return _newsContent; }
			set { _newsContent = value; }
		}

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; }
		}

		public string Author { get; set; }
		public DateTime CreateDate { get; set; }
		public int CreateId { get; set; }
		/// <summary>
		/// Active, GlobalNews, AllowComments and Priority are nullable ints, so readers must treat
		/// null apart from 0 and 1.
		/// </summary>
		public int? Active { get; set; }
		public int? GlobalNews { get; set; }
		public int? AllowComments { get; set; }
		public int? Priority { get; set; }
		public int Paged { get; set; }
		public DateTime? Live_Start_Date { get; set; }
		public DateTime? Live_End_Date { get; set; }
		/// <summary>
		/// The counts and HasLiked are nullable, so display code must handle null.
		/// </summary>
		public int? NoOfLikes { get; set; }
		public int? NoOfComments { get; set; }
		public int? HasLiked { get; set; }
		public string ThumbnailUrl { get; set; }
		public int? ThumbnailResourceId { get; set; }
		public string ThumbnailFileName { get; set; }
		public string ThumbnailContentURL { get; set; }
		/// <summary>
		/// Height of the thumbnail row, bound to a grid row height
		/// </summary>
		public double ThumbnailHeight { get; set; }
	}
}

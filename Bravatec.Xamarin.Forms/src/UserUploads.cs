/*
 * Data holder for a post. Its members are plain auto-properties, so setting one raises no
 * PropertyChanged; the base class only supplies the event and OnPropertyChanged.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A social learning post (GetPendingUserUploads)
	/// </summary>
	public class UserUploads : NotifyChangedProperty
	{
		public int Id { get; set; }
		public int MultiUserId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public string Tags { get; set; }
		public string FileType { get; set; }
		public string Author { get; set; }
		public string SiteName { get; set; }
		public DateTime? UploadStartDate { get; set; }
		public DateTime? UploadEndDate { get; set; }
		/// <summary>
		/// Nullable ints, so a row can leave them unset, which is distinct from 0.
		/// </summary>
		public int? Approved { get; set; }
		public int? Rejected { get; set; }
		public int? CheckedById { get; set; }
		public DateTime? CheckedDate { get; set; }
		public int? Comments { get; set; }
		public int? Likes { get; set; }
		public int? Dislikes { get; set; }
		/// <summary>
		/// Nullable, so null stays distinct from false for the user's reaction.
		/// </summary>
		public bool? Liked { get; set; }
		public bool? Disliked { get; set; }
	}
}

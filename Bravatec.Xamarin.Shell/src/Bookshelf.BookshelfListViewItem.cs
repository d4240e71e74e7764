// Left out of the build (see README): the first commit's second BookshelfListViewItem, from Bookshelf.cs; BookshelfListViewItem.cs holds the one built
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{

	/// <summary>
	/// A row model for the bookshelf list. The region properties hold resource columns; ShowIcon,
	/// TitleText and IconUrl are used for display. It raises no change notifications, so setting a
	/// property after binding does not refresh a bound view.
	/// </summary>
	public class BookshelfListViewItem
	{
		#region Stuff basically from Resources Table

		public int? Active { get; set; }
		public long AllTime { get; set; }
		public string AmendDate { get; set; }
		public Color BackgroundColour { get; set; }
		public int? Bookshelf { get; set; }
		public int? Builder { get; set; }
		public string Category { get; set; }
		public int? CategoryId { get; set; }
		public int? ClassId { get; set; }
		public long CustomCounter1 { get; set; }
		public long CustomCounter2 { get; set; }
		public long CustomCounter3 { get; set; }
		public long CustomCounter4 { get; set; }
		public string CustomText1 { get; set; }
		public string CustomText2 { get; set; }
		public string CustomText3 { get; set; }
		public string CustomText4 { get; set; }
		public string Description { get; set; }
		public int? DisplayOrder { get; set; }
		/// <summary>
		/// Download progress and size are kept as strings, so arithmetic on them needs parsing
		/// first.
		/// </summary>
		public string DownloadedPercentage { get; set; }
		public string DownloadedSize { get; set; }
		public string DownloadedTotal { get; set; }
		public string DownloadId { get; set; }
		public string DownloadStatus { get; set; }
		public string DownloadUrl { get; set; }
		public string EmbedUrl { get; set; }
		public string FileName { get; set; }
		public int? FileType { get; set; }
		public string FriendlyFileSize { get; set; }
		/// <summary>
		/// Image holds the raw bytes; it may be null when none has been set.
		/// </summary>
		public byte[] Image { get; set; }
		public int? IncludeApp { get; set; }
		public int? IncludeHomepage { get; set; }
		public int? IncludeLms { get; set; }
		public string InputFolder { get; set; }
		public bool IsMarkingTask { get; set; }
		public bool IsSending { get; set; }
		public bool IsSent { get; set; }
		public string IsTenant { get; set; }
		public DateTime? Last1Day { get; set; }
		public DateTime? Last30Days { get; set; }
		public DateTime? Last365Days { get; set; }
		public DateTime? Last7Days { get; set; }
		public string ModifiedFilename { get; set; }
		public int? MultiUserId { get; set; }
		public int? OrderNumber { get; set; }
		public int? PageGroups { get; set; }
		public int? Pages { get; set; }
		public DateTime? ReleaseDate { get; set; }
		public int? ResourceCategoryId { get; set; }
		/// <summary>
		/// ResourceId is a decimal, unlike the other ids, which are int?.
		/// </summary>
		public decimal ResourceId { get; set; }
		public string ResourceType { get; set; }
		public int? Slides { get; set; }
		public int? ThumbnailFrom { get; set; }
		public int? ThumbnailResourceId { get; set; }
		public string ThumbnailUrl { get; set; }
		public int? Tool { get; set; }
		public int? Topic { get; set; }
		/// <summary>
		/// The Topic properties are in text order, so Topic10 comes after Topic1.
		/// </summary>
		public int? Topic1 { get; set; }
		public int? Topic10 { get; set; }
		public int? Topic2 { get; set; }
		public int? Topic3 { get; set; }
		public int? Topic4 { get; set; }
		public int? Topic5 { get; set; }
		public int? Topic6 { get; set; }
		public int? Topic7 { get; set; }
		public int? Topic8 { get; set; }
		public int? Topic9 { get; set; }
		public DateTime? ViewedDate { get; set; }
		public string WorkingPath { get; set; }

		#endregion

		public bool ShowIcon { get; set; }

		/// <summary>
		/// Computed on every read. When Category is exactly "Category", the title is just
		/// Description; otherwise the resource type's description is added in brackets, so a
		/// Description of "Safety" with a type description of "Video" gives "Safety (Video)". The
		/// global:: path is needed because the Bookshelf property of this class would otherwise
		/// hide the Bookshelf type.
		/// </summary>
		public string TitleText { get { return Category == "Category" ? Description : Description + " (" + global::Bravatec.Xamarin.Shell.Bookshelf.GetResourceTypeDescription(ResourceType) + ")"; } }
		public string IconUrl { get; set; }
	}
}

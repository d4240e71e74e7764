/*
 * Holds one trending resource row: its id, type, file, optional thumbnail and active flag, with
 * counts for the last 1, 7, 30 and 365 days and all time.
 */
namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Row of the MIRIVO "trendingcoursesanddocuments" query, data set TrendingDocuments
	/// </summary>
	public class MIRIVOSearchBookshelfResult
	{
		/// <summary>
		/// Typed decimal, unlike the int ids elsewhere, so it needs converting before comparison
		/// with them.
		/// </summary>
		public decimal ResourceId { get; set; }
		public string Description { get; set; }
		public string ResourceType { get; set; }
		public string Filename { get; set; }
		public int? ThumbnailResourceId { get; set; }
		public int? Active { get; set; }
		public long Last1Day { get; set; }
		public long Last7Days { get; set; }
		public long Last30Days { get; set; }
		public long Last365Days { get; set; }
		public long AllTime { get; set; }
	}
}

/*
 * Carries one playlist entry: its resource and file, an optional thumbnail, title, user upload
 * fields and display position.
 */
namespace Bravatec.Xamarin.Forms
{
	public class GetPlaylistItemsResult
	{
		public int ResourceId { get; set; }
		public int? ThumbnailResourceId { get; set; }
		public string ResourceFileName { get; set; }
		public string ResourceType { get; set; }
		public string Title { get; set; }
		public int UserUploadId { get; set; }
		public string UserUploadFileType { get; set; }
		public int DisplayOrder { get; set; }
	}
}

/*
 * Plain data holder for a playlist; its nullable Parent_Id allows a playlist without a parent.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Playlist
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public int? Parent_Id { get; set; }
		public int? DisplayOrder { get; set; }
		public int? ThumbnailResourceId { get; set; }
	}
}

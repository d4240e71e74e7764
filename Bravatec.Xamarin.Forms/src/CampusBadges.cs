/*
 * Plain data row pairing a badge id with its description.
 */
namespace Bravatec.Xamarin.Forms
{
	public class CampusBadges
	{
		public int Id { get; set; }
		public string Description { get; set; }
	}
}

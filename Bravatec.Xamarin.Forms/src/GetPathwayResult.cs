/*
 * Holds one pathway row as an integer id with its description text.
 */
namespace Bravatec.Xamarin.Forms
{
	public class GetPathwayResult
	{
		public int Id { get; set; }
		public string Description { get; set; }
	}
}

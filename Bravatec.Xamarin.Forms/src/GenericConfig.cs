/*
 * Pairs an integer Key_Id with a text Flag value.
 */
namespace Bravatec.Xamarin.Forms
{
	public class GenericConfig
	{
		public int Key_Id { get; set; }
		public string Flag { get; set; }
	}
}

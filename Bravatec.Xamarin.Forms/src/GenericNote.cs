/*
 * Carries a single note string and nothing else.
 */
namespace Bravatec.Xamarin.Forms
{
	public class GenericNote
	{
		public string Note { get; set; }
	}
}

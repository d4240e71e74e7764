/*
 * Wraps one boolean Value and nothing else.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Generic_Bit
	{
		public bool Value { get; set; }
	}
}

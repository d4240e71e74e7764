/*
 * Declares a Label subtype that adds no members, giving a distinct view type.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	public class HtmlView : Label
	{
	}
}

/*
 * Subclasses WebView without adding any members or behaviour.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	public class ExtendedWebView : WebView
	{
	}
}

/*
 * Adds two plain flags to ContentPage; nothing here acts on them.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	public class CorePage : ContentPage
	{
		public bool ShowHint { get; set; }

		public bool EnableBackButtonOverride { get; set; }
	}
}

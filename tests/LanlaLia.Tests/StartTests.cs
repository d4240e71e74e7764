/*
 * Checks which page a fresh start shows: Landing with a Sign In button when nothing is saved, and
 * Login once a saved RememberMe setting is true.
 */
using System.IO;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class StartTests
	{
		[Fact]
		public void App_ShowsLanding_WithoutASavedAccount_AndLogin_WithOne()
		{
			using (var app = new AppHarness())
			{
				Assert.IsType<Landing>(app.Current);
				Assert.True(app.WaitForText("Button Sign In"));
				DependencyService.Get<ISettingsManager>().Save("RememberMe", "true");
				app.Restart();
				Assert.IsType<Login>(app.Current);
			}
		}
	}
}

/*
 * Checks signing in and out end to end through AppHarness. A good password reaches the menu with
 * no alerts, a wrong one leaves Landing showing, logging out empties the saved API token, and a
 * remembered account signs itself in after a restart, showing Login first.
 */
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class SignInTests
	{
		[Fact]
		public void SignIn_OnTheHostedPage_EndsOnTheMenu()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.Empty(app.Alerts);
			}
		}

		[Fact]
		public void SignIn_WithAWrongPassword_StaysOnTheSignInPage()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "wrong");
				// A wait on a condition that never holds simply pauses two seconds, giving a wrong
				// sign-in time to fail before the page is checked.
				app.WaitFor(() => false, 2);
				Assert.IsType<Landing>(app.Current);
				Assert.Contains("Account page", app.Screen);
			}
		}

		[Fact]
		public void LogOut_FromTheSidebar_EndsTheSessionAndShowsLanding()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Tap("Toolbar");
				app.Tap("Log Out");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
				Assert.Equal("", DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"));
			}
		}

		[Fact]
		public void StartingAgain_WithTheSavedAccount_SignsInAutomatically()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("manager", "manager1", rememberMe: true);
				Assert.True(app.WaitForMenu());
				app.Restart();
				// Right after the restart Login is current; only later does the automatic sign-in
				// reach the menu.
				Assert.IsType<Login>(app.Current);
				Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			}
		}
	}
}

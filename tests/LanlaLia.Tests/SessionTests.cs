/*
 * Drives the whole app through AppHarness to check how it reacts when the server ends a session,
 * when an API token's expiry passes, when a push notification arrives while the app sleeps, and
 * when the network drops and comes back. Each test signs in, waits for the menu and settles before
 * breaking something, so the failure meets a settled menu rather than pages still loading. It then
 * taps through and waits for Landing or the expected alert. Failure messages join the screen dump
 * and the alerts, so a wait that fails shows what the app was showing.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class SessionTests
	{
		[Fact]
		public void ASessionTheServerExpired_LeadsBackToSignIn()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Settle();
				// The sessions end only after sign-in, so the Profile tap makes the first server
				// call to be refused; the alert is matched loosely with Contains.
				app.ExpireSessions();
				app.Tap("Tap: Profile");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains(app.Alerts, a => a.Contains("session expired"));
			}
		}

		[Fact]
		public void AnAccountTokenTheServerExpired_AtCoffeeChats_IsToldAndLeadsBackToSignIn()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Settle();
				// Moving every token's expiry into the distant past through SQL makes the server
				// refuse the token while the session itself still runs, and the exact timed-out
				// alert below is what this case must raise.
				app.Scalar("UPDATE ApiTokens SET Expires = '2000-01-01T00:00:00'");
				app.Tap("Tap: Coffee Chats");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Session timed out: Your session has expired, please login again", app.Alerts);

				// and when it expires while the chats are open, at the next tab
				app.Alerts.Clear();
				// The alerts were cleared just above, so the Contains checks further down can only
				// pass on alerts raised by this second case.
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Settle();
				app.Tap("Tap: Coffee Chats");
				Assert.True(app.WaitFor(() => app.Current is CoffeeChat), app.Screen + string.Join("\n", app.Alerts));
				app.Settle();
				// The token expires only after the chats page has loaded and settled, so the
				// refusal comes from the ARCHIVED tab's fetch and not from opening the page.
				app.Scalar("UPDATE ApiTokens SET Expires = '2000-01-01T00:00:00'");
				app.Tap("Tap: ARCHIVED");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Session timed out: Your session has expired, please login again", app.Alerts);

				// and when the session has run out too under "remember me": the sign-in again meets the expired token
				app.Alerts.Clear();
				app.SignIn("learner", "learner1", rememberMe: true);
				Assert.True(app.WaitForMenu());
				app.Settle();
				// Both the session and the token run out here, and with remember me set the app
				// stops on the page showing Account page instead of going straight to the menu.
				app.ExpireSessions();
				app.Scalar("UPDATE ApiTokens SET Expires = '2000-01-01T00:00:00'");
				app.Tap("Tap: Messages");
				Assert.True(app.WaitForText("Account page"), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Session timed out: Your session has expired, please login again", app.Alerts);
				// Signs in again by giving the account page the name, password and remember-me
				// flag in one value; reaching the menu proves a fresh sign-in works after the
				// expired token.
				app.Tap("Account page", "learner learner1 true");
				Assert.True(app.WaitForMenu(), app.Screen + string.Join("\n", app.Alerts));
			}
		}

		[Fact]
		public void Resume_OpensThePageOfAPushNotificationTappedWhileAsleep()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Command("sleep");
				// The push for message 701 arrives between sleep and resume, so only the resume
				// can act on it.
				app.Command("push message 701");
				app.Command("resume");
				// App.OnResume finds the menu and opens the message itself: the host only resumes the app
				Assert.True(app.WaitFor(() => app.Current is MessagesView), app.Screen);
				// The timestamp text proves that message 701 itself is open, not just the messages
				// list.
				Assert.True(app.WaitForText("03 May 14:15"), app.Screen);
			}
		}

		[Fact]
		public void ALostConnection_Warns_AndAFoundOne_LeadsBackToSignIn()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				app.Settle();
				// Going offline must raise its warning without any tap.
				app.Command("offline");
				Assert.True(app.WaitFor(() => app.Alerts.Exists(a => a.StartsWith("Connection changed"))), string.Join("\n", app.Alerts));
				// the app asks the device: a page that needs the server is not opened
				app.Tap("Tap: Profile");
				Assert.True(app.WaitFor(() => app.Alerts.Exists(a => a.StartsWith("No internet connection available"))), string.Join("\n", app.Alerts));
				// The menu is still current after the refused tap, so Profile never opened.
				Assert.True(app.Current is Bravatec.Xamarin.Forms.Menu.Menu, app.Screen);
				app.Command("online");
				// Coming back online sends the app to Landing instead of resuming the menu, and it
				// raises its own alert.
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains(app.Alerts, a => a.StartsWith("Connection found"));
			}
		}
	}
}

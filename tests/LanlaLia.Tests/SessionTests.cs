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
				app.Scalar("UPDATE ApiTokens SET Expires = '2000-01-01T00:00:00'");
				app.Tap("Tap: Coffee Chats");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Session timed out: Your session has expired, please login again", app.Alerts);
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
				app.Command("push message 1");
				app.Command("resume");
				Assert.True(app.WaitFor(() => app.Current is MessagesPage), app.Screen);
			}
		}
	}
}

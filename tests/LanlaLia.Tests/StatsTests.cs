using System.Linq;
using Bravatec.Xamarin.Shell;
using Xunit;

namespace LanlaLia.Tests
{
	public class StatsTests
	{
		static void OpenStats(AppHarness app, string username, string password)
		{
			app.SignIn(username, password);
			Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			app.WaitFor(() => false, 2);
			app.Tap("Tap: Stats");
			Assert.True(app.WaitFor(() => app.Current is Stats), app.Screen + "\n" + string.Join("\n", app.Alerts));
		}

		[Fact]
		public void MyStats_ShowsMyCourseResults_AndACourseDetail()
		{
			using (var app = new AppHarness())
			{
				OpenStats(app, "learner", "learner1");
				Assert.True(app.WaitForText("Tap: Health and Safety"), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.Contains("Tap: Food Hygiene 100%", app.Screen);
				Assert.Contains("Tap: Fire Safety 30%", app.Screen);
				app.Tap("Tap: Health and Safety");
				Assert.True(app.WaitFor(() => app.Current is StatsIndividualDetail), app.Screen);
				Assert.True(app.WaitForText("Company Average"), app.Screen);
				Assert.Contains("55%", app.Screen);
				app.Tap("ANSWERS");
				Assert.True(app.WaitForText("Q3 - When may a fire door be wedged open?"), app.Screen);
				Assert.Contains("Record it in the accident book", app.Screen);
			}
		}
	}
}

using System.Linq;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void J49_MyProfile()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "User Profile");
				app.WaitFor(() => false, 5);
				Assert.Fail(app.Screen + string.Join("\n", app.Alerts));
			}
		}

		[Fact]
		public void J50_MyRota_ShowsMyShiftsOfTheWeek()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Rotas");
				var today = System.DateTime.Now.ToString("ddd dd MMM");
				var tomorrow = System.DateTime.Now.AddDays(1).ToString("ddd dd MMM");
				Assert.True(app.WaitForText(today + " - 09:00 till 13:00"), app.Screen);
				if (System.DateTime.Now.DayOfWeek != System.DayOfWeek.Sunday)
					Assert.Contains(tomorrow + " - 14:00 till 20:00", app.Screen);
				Assert.DoesNotContain("08:00 till 16:00", app.Screen);
			}
		}
	}
}

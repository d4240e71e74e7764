using System;
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xunit;
using Xunit.Abstractions;

namespace LanlaLia.Tests
{
	public class QuizMilesTests
	{
		readonly ITestOutputHelper output;

		public QuizMilesTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		static void OpenMiles(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen);
			app.Tap("Miles");
			Assert.True(app.WaitFor(() => app.Current is PointsHub), app.Screen);
		}

		[Fact]
		public void Explore()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				app.WaitFor(() => false, 3);
				output.WriteLine(app.Screen);
				output.WriteLine(string.Join("\n", app.Alerts));
			}
		}
	}
}

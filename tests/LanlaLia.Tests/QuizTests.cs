using System;
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xunit;
using Xunit.Abstractions;

namespace LanlaLia.Tests
{
	public class QuizTests
	{
		readonly ITestOutputHelper output;

		public QuizTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		static void OpenQuiz(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen);
			Assert.True(app.WaitForText("Quiz", 30), app.Screen);
			app.Tap("Quiz");
			Assert.True(app.WaitFor(() => app.Current is QuizHome), app.Screen);
			app.Settle();
		}

		[Fact]
		public void Explore()
		{
			using (var app = new AppHarness())
			{
				OpenQuiz(app, "learner", "learner1");
				output.WriteLine(app.Screen);
				Assert.True(app.WaitForText("Think you should be part of the team?"), app.Screen);
				app.Settle();
				app.Tap("PLAY NOW");
				Assert.True(app.WaitFor(() => app.Current is QuizChoices && app.Screen.Contains("Button PLAY")), app.Screen);
				app.Tap("Button PLAY");
				Assert.True(app.WaitFor(() => app.Current is QuizRoundIntro), app.Screen);
				app.Settle();
				output.WriteLine(app.Screen);
				app.Tap("Button START");
				Assert.True(app.WaitFor(() => app.Current is QuizIntroVideo), app.Screen + string.Join("\n", app.Alerts));
				output.WriteLine(app.Screen);
				app.Tap("Button NEXT");
				app.Tap("Button NEXT");
				Assert.True(app.WaitFor(() => app.Current is QuizSurveyQuestion && app.Screen.Contains("fridge")), app.Screen);
				output.WriteLine(app.Screen);
				app.Tap("Below 5C");
				Assert.True(app.WaitForText("hands"), app.Screen);
				app.Tap("5 seconds");
				Assert.True(app.WaitForText("raw meat"), app.Screen);
				app.Tap("Red");
				Assert.True(app.WaitFor(() => app.Current is Congratulations), app.Screen);
				app.Settle();
				output.WriteLine(app.Screen);
				output.WriteLine(string.Join("\n", app.Alerts));
			}
		}
	}
}

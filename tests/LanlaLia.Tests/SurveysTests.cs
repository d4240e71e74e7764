/*
 * Xunit tests that drive the survey screens through an AppHarness, checking the screen text,
 * alerts and rows in Generic_SurveyAssign and Generic_SurveyAnswer. OpenSurvey signs in as the
 * learner and opens a survey from the Surveys list. StartSection must be called while a section
 * intro is showing, and it returns once a question page is shown. Tests that start through
 * SignOffsTests.Start also get a db handle, used to check what assignment 601 stored.
 */
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class SurveysTests
	{
		/// <summary>
		/// The title must match the list item's text exactly, because the item is found and tapped
		/// as "Item " + title.
		/// </summary>
		static void OpenSurvey(AppHarness app, string title)
		{
			SignOffsTests.SignInToMenu(app, "learner", "learner1");
			app.Tap("Tap: Surveys");
			Assert.True(app.WaitForText("Item " + title), app.Screen);
			app.Tap("Item " + title);
		}

		/// <summary>
		/// Passing "Resume" instead of the default "Start" covers a section whose intro offers that
		/// button.
		/// </summary>
		static void StartSection(AppHarness app, string section, string button = "Start")
		{
			Assert.True(app.WaitFor(() => app.Current is SurveySectionIntro && app.Screen.Contains(section)), app.Screen);
			app.Tap("Button " + button);
			Assert.True(app.WaitFor(() => app.Current is SurveyQuestion), app.Screen);
		}

		[Fact]
		public void AssignedSurvey_AnsweredThroughItsSections_IsSubmitted()
		{
			using (var app = SignOffsTests.Start(out var db))
			{
				OpenSurvey(app, "Staff Satisfaction");
				Assert.True(app.WaitFor(() => app.Current is SurveyInfo && app.Screen.Contains("Button Start")), app.Screen);
				app.Tap("Button Start");
				StartSection(app, "About you");
				app.Tap("Editor", "Helping new starters");
				app.Tap("Button Next");
				// The second section's intro shows "Resume" rather than "Start".
				StartSection(app, "Your team", "Resume");
				// Takes the first BoxView tap target listed after the screen line containing
				// "Well".
				var line = app.Screen.Split('\n').SkipWhile(l => !l.Contains("Well")).Skip(1).First(l => l.Contains("Tap: BoxView"));
				// The text between the leading character and ']' is sent as a host command, so
				// "[7] Tap: BoxView" sends "7".
				LanlaLia.Host.Program.Command(line.Substring(1, line.IndexOf(']') - 1));
				Device.RunPending();
				app.Tap("Button Submit");
				Assert.True(app.WaitForText("Survey complete!"), app.Screen);
				// The status is waited for rather than asserted at once.
				Assert.True(app.WaitFor(() => (string)SignOffsTests.Query(db, "SELECT Status FROM Generic_SurveyAssign WHERE SurveyAssignId = 601") == "Submitted"));
				Assert.Equal("Helping new starters", SignOffsTests.Query(db, "SELECT Answer FROM Generic_SurveyAnswer WHERE SurveyAssignId = 601 AND SurveyQuestionId = 5111"));
				Assert.Equal("Well", SignOffsTests.Query(db, "SELECT Answer FROM Generic_SurveyAnswer WHERE SurveyAssignId = 601 AND SurveyQuestionId = 5121"));
			}
		}

		[Fact]
		public void SurveysList_TheServerFailsTheirStatus_IsTold()
		{
			using (var app = new AppHarness())
			{
				SignOffsTests.SignInToMenu(app, "learner", "learner1");
				// Renaming the table makes the status query fail, so opening Surveys should raise
				// the data error alert.
				app.Scalar("ALTER TABLE Generic_SurveyAssign RENAME TO Generic_SurveyAssign_Gone");
				app.Tap("Tap: Surveys");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("error whilst getting your data"))), app.Screen);
			}
		}

		[Fact]
		public void RequiredAnswer_LeftEmpty_IsRefused()
		{
			using (var app = SignOffsTests.Start(out var db))
			{
				OpenSurvey(app, "Staff Satisfaction");
				Assert.True(app.WaitFor(() => app.Current is SurveyInfo && app.Screen.Contains("Button Start")), app.Screen);
				app.Tap("Button Start");
				StartSection(app, "About you");
				// the question's button stays disabled while the required answer is empty
				app.Tap("Button Submit");
				// After settling, the app must still be on the question page, with no answer saved
				// and the status unchanged.
				SignOffsTests.Settle(app);
				Assert.IsType<SurveyQuestion>(app.Current);
				Assert.Equal(0L, SignOffsTests.Query(db, "SELECT count(*) FROM Generic_SurveyAnswer WHERE SurveyAssignId = 601"));
				Assert.Equal("Not Started", SignOffsTests.Query(db, "SELECT Status FROM Generic_SurveyAssign WHERE SurveyAssignId = 601"));
			}
		}

		[Fact]
		public void SubmittedSurvey_OpensItsSummaryWithTheAnswers()
		{
			using (var app = new AppHarness())
			{
				OpenSurvey(app, "Kitchen Feedback");
				// A survey that was already submitted opens its summary page, not its info page.
				Assert.True(app.WaitFor(() => app.Current is SurveySummary), app.Screen);
				Assert.True(app.WaitForText("Ans: Much more space to work in"), app.Screen);
				Assert.Contains("What do you think of the new kitchen?", app.Screen);
			}
		}
	}
}

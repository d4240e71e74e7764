/*
 * Drives the Stats pages through AppHarness: a learner's own course results and one course's
 * detail, a manager's team list with its search, resetting a failed course, and the timeline.
 * OpenStats signs in, pauses for the menu and opens Stats, and OpenTeamMember builds on it through
 * the DESCENDANTS tab, so team tests always run as the manager. Assertions match lines of the
 * screen dump, such as a course name followed by its score.
 */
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
			// A wait on a condition that never holds pauses two seconds, letting the menu finish
			// loading before the Stats tile is tapped.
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
				// the company's average of 30 and 35 minutes, 32.5, shows as 32 minutes and 30 seconds
				Assert.Contains("32.30", app.Screen);
				app.Tap("ANSWERS");
				Assert.True(app.WaitForText("Q3 - When may a fire door be wedged open?"), app.Screen);
				Assert.Contains("Record it in the accident book", app.Screen);
			}
		}

		static void OpenTeamMember(AppHarness app, string name, string search = null)
		{
			OpenStats(app, "manager", "manager1");
			Assert.True(app.WaitForText("DESCENDANTS"), app.Screen);
			app.Tap("DESCENDANTS");
			Assert.True(app.WaitForText(name), app.Screen + "\n" + string.Join("\n", app.Alerts));
			if (search != null)
			{
				// the search button is the frame beside the entry
				app.Tap("Entry Search (by name or position)", search);
				app.Tap("Tap: Frame");
				// The list counts as filtered once Mark Manager's row is gone, and the person
				// searched for must still be listed.
				Assert.True(app.WaitFor(() => !app.Screen.Contains("Item Mark Manager")), app.Screen);
				Assert.Contains(name, app.Screen);
			}
			app.Tap(name);
			// The title check makes sure the opened results belong to the person who was tapped.
			Assert.True(app.WaitFor(() => app.Current is StatsIndividual && app.Current.Title == name), app.Screen);
		}

		[Fact]
		public void TeamStats_ForAManager_ListTheTeamAndOpenOnePersonsResults()
		{
			using (var app = new AppHarness())
			{
				OpenTeamMember(app, "Sophie Staff", "Team Member");
				// Reset after a course name marks a row that can be reset, and Food Hygiene is
				// absent from this person's results.
				Assert.True(app.WaitForText("Tap: Fire Safety Reset"), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.Contains("Tap: Health and Safety 100%", app.Screen);
				Assert.DoesNotContain("Food Hygiene", app.Screen);
			}
		}

		[Fact]
		public void ResetCourse_OfAFailedAttempt_StartsTheCourseAfresh()
		{
			using (var app = new AppHarness())
			{
				OpenTeamMember(app, "Lucy Learner");
				Assert.True(app.WaitForText("Tap: Health and Safety Reset"), app.Screen);
				app.Tap("Tap: Health and Safety");
				Assert.True(app.WaitForText("Reset Course"), app.Screen);
				app.Tap("Reset Course");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), app.Screen + "\n" + string.Join("\n", app.Alerts));
				// back to the team list and into Lucy's results again: the failed attempt is gone
				LanlaLia.Host.Program.Command("back");
				LanlaLia.Host.Program.Command("back");
				Assert.True(app.WaitFor(() => app.Current is Stats), app.Screen);
				app.Tap("Lucy Learner");
				Assert.True(app.WaitForText("Tap: Food Hygiene 100%"), app.Screen);
				// Health and Safety vanishing entirely shows that the reset removed the attempt
				// rather than changing its score.
				Assert.DoesNotContain("Health and Safety", app.Screen);
			}
		}

		[Fact]
		public void Timeline_ShowsMyCoursesNewsAndExternalTraining()
		{
			using (var app = new AppHarness())
			using (var http = new System.Net.Http.HttpClient())
			{
				OpenStats(app, "learner", "learner1");
				Assert.True(app.WaitForText("TIMELINE"), app.Screen);
				app.Tap("TIMELINE");
				Assert.True(app.WaitForText("First Aid at Work"), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.Contains("Health and Safety e-Learning, Fail", app.Screen);
				Assert.Contains("Welcome to the new learning app Read", app.Screen);
				Assert.DoesNotContain("Barista Basics", app.Screen);

				// a resource viewed, the news read and the external training's evidence open from it (one tap in eight seconds)
				int opened = Xamarin.Forms.Device.OpenedUris.Count;
				app.Tap("Item Fire Safety Checklist Resource Viewed");
				Assert.True(app.WaitFor(() => Xamarin.Forms.Device.OpenedUris.Count > opened), app.Screen + "\n" + string.Join("\n", app.Alerts));
				// The opened link is fetched and must serve a page naming the resource.
				Assert.Contains("Fire Safety Checklist", http.GetStringAsync(Xamarin.Forms.Device.OpenedUris.Last()).Result);
				// The eight-second pause keeps the next tap clear of the time in which the
				// timeline ignores another tap.
				app.WaitFor(() => false, 8);
				app.Tap("Item Welcome to the new learning app Read");
				// The news opens as an in-app HTML page, read through Screens.Html, not as a
				// device URI.
				Assert.True(app.WaitFor(() => Screens.Html(app.Current).Contains("Everything you need for your training")), app.Screen + "\n" + string.Join("\n", app.Alerts));
				LanlaLia.Host.Program.Command("back");
				// Another eight-second pause is needed before the evidence tap, for the same
				// reason.
				app.WaitFor(() => false, 8);
				opened = Xamarin.Forms.Device.OpenedUris.Count;
				app.Tap("Item First Aid at Work");
				Assert.True(app.WaitFor(() => Xamarin.Forms.Device.OpenedUris.Count > opened), app.Screen + "\n" + string.Join("\n", app.Alerts));
				// The external training's evidence must open as a device URI whose page names the
				// training.
				Assert.Contains("First Aid at Work", http.GetStringAsync(Xamarin.Forms.Device.OpenedUris.Last()).Result);
			}
		}
	}
}

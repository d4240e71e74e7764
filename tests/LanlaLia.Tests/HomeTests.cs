/*
 * End-to-end tests that drive the signed-in app through an AppHarness. Each test taps elements by
 * the text they render, waits for text or a page type to appear, and checks the result on screen
 * or in the database through Scalar. They cover the menu tiles and their badges, the activity feed
 * and where its rows lead, the terms page shown before the menu, password reset, help, account, a
 * pop-up survey and the social media strip. Links handed to the platform launcher are detected by
 * comparing the launcher's opened list before and after a tap. Each harness is disposed by the
 * using block that owns it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Shell;
using Xunit;

namespace LanlaLia.Tests
{
	public class HomeTests
	{
		/// <summary>
		/// Signs in and fails the test at once if the menu never appears, putting the screen and
		/// every alert in the failure message. The caller owns the returned harness and must
		/// dispose it.
		/// </summary>
		static AppHarness SignedIn(string username, string password)
		{
			var app = new AppHarness();
			app.SignIn(username, password);
			Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			return app;
		}

		[Fact]
		public void Home_ShowsWidgetsAndBubbles_AndRecordsEachTap()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				// The && short-circuits, so the wait for the Profile tile only starts once Manage
				// account has appeared.
				Assert.True(app.WaitForText("Tap: Manage account") && app.WaitForText("Tap: Profile"), app.Screen);
				// A tile's line carries its badge count after the label, so one unread message
				// renders as "Messages 1".
				Assert.Contains("Tap: Messages 1", app.Screen);
				Assert.Contains("Summer rota published", app.Screen);

				app.Tap("Tap: Stats");
				// Home shown again counts its bubbles again: each badge is shown once, on its tile and in the sidebar
				Assert.True(app.WaitFor(() => app.Current is Stats), app.Screen);
				app.Command("back");
				Assert.True(app.WaitForMenu(), app.Screen);
				// Settle lets the redrawn menu finish before its text is compared.
				app.Settle();
				// A newline is appended to the screen so the match needs the line to end right
				// after the count: "Tap: Messages 1\n" matches, but "Tap: Messages 12" does not.
				Assert.Contains("Tap: Messages 1\n", app.Screen + "\n");
				app.Tap("Toolbar");
				// The same line-end rule applies to the sidebar entry, which must also show a
				// count of exactly 1.
				Assert.Contains("Item Messages 1\n", app.Screen + "\n");
				// the activity page marks what it shows seen: back on the menu, the bubble is gone
				app.Tap("Tap: Activity");
				// Both conditions are polled together: the feed item must be on screen and no
				// unseen feed rows may remain. The cast to long assumes Scalar returns count(*)
				// boxed as a long.
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item New post") && (long)app.Scalar("SELECT count(*) FROM ActivityCentre_Feed WHERE User_Id = 200001 AND Seen = 0") == 0), app.Screen);
				// Back is sent through the host program's static command entry point rather than
				// through the harness.
				LanlaLia.Host.Program.Command("back");
				// With Multiline, $ matches at each line end, so "Messages" may be followed only
				// by whitespace: the badge number must be gone.
				Assert.True(app.WaitFor(() => app.Current is Bravatec.Xamarin.Forms.Menu.Menu && Regex.IsMatch(app.Screen, @"Tap: Messages\s*$", RegexOptions.Multiline)), app.Screen);
				app.Tap("Item Help");
				// Two matching rows are expected in total across both descriptions: the Stats tile
				// tap from earlier in this test and this Help tap.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Activity_Log WHERE User_Id = 200001 AND Description IN ('Menu Button - Stats', 'Menu Button - Help')") == 2));
			}
		}

		[Fact]
		public void ActivityFeed_TappingARow_AcknowledgesItAndOpensTheLinkedNews()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				Assert.True(app.WaitForText("Tap: Profile"), app.Screen);
				app.Tap("Tap: Activity");
				Assert.True(app.WaitForText("Item News posted"), app.Screen);
				app.Tap("Item News posted");
				Assert.True(app.WaitForText("Button Show News Feed"), app.Screen);
				Assert.Contains("Summer rota published", app.Screen);
				// The LIKE pattern finds the feed row whose Action JSON holds "Type_Id":19. The
				// quotes are escaped for C#, not for SQL.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT Acknowledged FROM ActivityCentre_Feed WHERE Action LIKE '%\"Type_Id\":19%'") == 1));
			}
		}

		[Fact]
		public void ActivityFeed_ARowLinkingAResource_OpensIt()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				// Scalar also runs non-query statements. This inserts an unseen, unacknowledged
				// feed row whose Action JSON links Id 9001 with Type_Id 15, so the feed has a
				// resource row to tap.
				app.Scalar("INSERT INTO ActivityCentre_Feed (User_Id, User_Type_Id, UTC_Create_Date, Path, Text, Detail, Action, Seen, Acknowledged, Area) " +
					"VALUES (200001, 2, '2024-05-06T08:30:00', 'https://icons.example/activity/news.svg', 'Resource added', 'Allergen Guide', '{\"Id\":9001,\"Type_Id\":15}', 0, 0, 'Library')");
				Assert.True(app.WaitForText("Tap: Profile"), app.Screen);
				// Launcher.Opened is accessed statically and keeps growing across tests, so the
				// count is taken before the tap and the wait looks for a new entry.
				int opened = Xamarin.Essentials.Launcher.Opened.Count;
				app.Tap("Tap: Activity");
				Assert.True(app.WaitForText("Item Resource added"), app.Screen);
				app.Tap("Item Resource added");
				Assert.True(app.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Count > opened), app.Screen);
				// The opened link joins the resource Id and the row's Detail: 9001 + "_" +
				// "Allergen Guide" + ".pdf", with the space escaped as %20 and a query string
				// after the "?".
				Assert.Contains("/blob/resources/9001_Allergen%20Guide.pdf?", Xamarin.Essentials.Launcher.Opened.Last().AbsoluteUri);
			}
		}

		[Fact]
		public void ActivityFeed_ARowWithoutALink_ShowsItsDetailAndBack()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				Assert.True(app.WaitForText("Tap: Profile"), app.Screen);
				app.Tap("Tap: Activity");
				Assert.True(app.WaitForText("Item Course assigned"), app.Screen);
				app.Tap("Item Course assigned");
				Assert.True(app.WaitForText("Food Hygiene Level 2 has been assigned to you"), app.Screen);
				app.Tap("Button Back");
				// Back returns to the feed list, shown by another feed row reappearing.
				Assert.True(app.WaitForText("Item News posted"), app.Screen);
			}
		}

		[Fact]
		public void Terms_NotYetAgreed_ContinueAgreesAndOpensTheMenu()
		{
			// The harness is built directly rather than through SignedIn, because this account
			// stops on Welcome instead of reaching the menu.
			using (var app = new AppHarness())
			{
				app.SignIn("staff2", "staff2pw");
				Assert.True(app.WaitFor(() => app.Current is Welcome), app.Screen);
				// the terms ask to read the staff handbook first
				int opened = Xamarin.Essentials.Launcher.Opened.Count;
				app.Tap("Tap: Read Me");
				Assert.True(app.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Count > opened), app.Screen + string.Join("\n", app.Alerts));
				// The opened link is fetched over HTTP, blocking on Result, and its body must
				// contain the handbook's title.
				Assert.Contains("Staff Handbook", new System.Net.Http.HttpClient().GetStringAsync(Xamarin.Essentials.Launcher.Opened.Last().AbsoluteUri).Result);
				app.Tap("Button Continue");
				Assert.True(app.WaitForMenu(), app.Screen);
				// Continue must write exactly one agreement row for this account.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Terms_Agreed WHERE MultiUserId = 200004") == 1));
			}
		}

		[Fact]
		public void Terms_Cancel_LogsOutWithoutAgreeing()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("staff2", "staff2pw");
				Assert.True(app.WaitFor(() => app.Current is Welcome), app.Screen);
				app.Tap("Button Cancel");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
				// The expected value is written 0L: Scalar returns an object, and a boxed int 0
				// would not equal a boxed long 0.
				Assert.Equal(0L, app.Scalar("SELECT count(*) FROM Terms_Agreed WHERE MultiUserId = 200004"));
			}
		}

		[Fact]
		public void PasswordReset_OnTheAccountPage_ThenTheNewPasswordSignsIn()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("reset", "reset1");
				Assert.True(app.WaitForText("Change Password"), app.Screen);
				Assert.True(app.WaitForText("Account page"), app.Screen);
				// The second argument is the input given with the tap: the new password written
				// twice, separated by a space.
				app.Tap("Account page", "newpass9 newpass9");
				Assert.True(app.WaitForMenu(), app.Screen);
				app.Tap("Toolbar");
				app.Tap("Log Out");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
				// Signing in again with the new password proves the change reached the server, not
				// just the screen.
				app.SignIn("reset", "newpass9");
				Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			}
		}

		[Fact]
		public void Help_FromTheSidebar_ShowsTheSupportContact()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				app.Tap("Toolbar");
				app.Tap("Item Help");
				Assert.True(app.WaitForText("About LanlaLia"), app.Screen);
				app.Tap("Tap: CONTACT");
				Assert.True(app.WaitForText("01632 960123"), app.Screen);
				Assert.Contains("support@lanlalia.example", app.Screen);
			}
		}

		[Fact]
		public void Account_FromTheSidebar_HostsTheSecurityPageWithTheToken()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				app.Tap("Toolbar");
				app.Tap("Item Account");
				Assert.True(app.WaitFor(() => app.Current is AccountsSecurity), app.Screen);
				// The page text includes the address it hosts, which must carry a Token query
				// parameter.
				Assert.Contains("/Security?Token=", app.Screen);
			}
		}

		[Fact]
		public void PopUpSurvey_OnTheHomeScreen_IsAnsweredAndSubmitted()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("popup", "popup1");
				// This wait is given a longer limit of 30, since the survey only opens after
				// sign-in has finished.
				Assert.True(app.WaitFor(() => app.Current is SplashSurvey, 30), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.True(app.WaitForText("a quick question"), app.Screen);
				Assert.Contains("Pulse Check", app.Screen);
				app.Tap("Button Start");
				// each choice is its label with a tappable box over it
				Assert.True(app.WaitForText("Tap: BoxView"), app.Screen);
				// Screen lines start with an element index in brackets. The search begins at the
				// line whose trimmed text is "Fine", then takes the first BoxView tap at or after
				// it, which is that choice's box.
				var lines = app.Screen.Split('\n').ToList();
				var box = lines.Skip(lines.FindIndex(l => l.Trim() == "Fine")).First(l => l.Contains("Tap: BoxView"));
				// Command takes the bare index: from "[7] Tap: BoxView" the regex group yields
				// "7", which taps that element.
				app.Command(Regex.Match(box, @"^\[(\d+)\]").Groups[1].Value);
				Assert.True(app.WaitForText("Thank You, Paula"), app.Screen);
				// Status is read as a string and must become Submitted once the answer is sent.
				Assert.True(app.WaitFor(() => (string)app.Scalar("SELECT Status FROM Generic_SurveyAssign WHERE SurveyAssignId = 670") == "Submitted"));
				Assert.Equal("Fine", app.Scalar("SELECT Answer FROM Generic_SurveyAnswer WHERE SurveyAssignId = 670"));
				app.Tap("Button Close");
				Assert.True(app.WaitForMenu(), app.Screen);
			}
		}

		[Fact]
		public void SocialMedia_Facebook_OpensTheOrganisationsPage()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				// the strip shows Facebook, Twitter and Instagram (the organisation has no LinkedIn page), Facebook first
				Assert.True(app.WaitForText("Tap: Frame"), app.Screen);
				int opened = Xamarin.Essentials.Launcher.Opened.Count;
				app.Tap("Tap: Frame");
				Assert.True(app.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Count > opened), app.Screen);
				// The full URI is compared through ToString, so the address must match exactly.
				Assert.Equal("https://www.facebook.com/LanlaLiaExample", Xamarin.Essentials.Launcher.Opened.Last().ToString());
			}
		}
	}
}

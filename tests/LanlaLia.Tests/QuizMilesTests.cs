/*
 * Drives the Miles screens through AppHarness to check balances, the profile and user search,
 * gifting, activity, leaderboards, FAQs and T&Cs, prize redemption, achievements and an admin
 * change to a gift's value. Each test signs in, reaches the PointsHub through OpenMiles, then taps
 * elements by their screen text and waits for the page type or text it expects. It also checks
 * alert text and, for achievements, a sum read straight from the database. Every failing assertion
 * carries the current screen, and often the alerts too, as its message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Shell;
using Xunit;
using Xunit.Abstractions;

namespace LanlaLia.Tests
{
	/// <summary>
	/// Each Fact builds its own AppHarness in a using block, so every test starts from the seeded
	/// data and disposes the app when it ends.
	/// </summary>
	public class QuizMilesTests
	{
		readonly ITestOutputHelper output;

		/// <summary>
		/// xUnit passes in the output helper for each test instance.
		/// </summary>
		public QuizMilesTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		/// <summary>
		/// Signs in, waits for the menu and then for its "Miles" entry (up to the 30 passed), and
		/// opens the hub. Later steps assume the current page is PointsHub.
		/// </summary>
		static void OpenMiles(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen);
			Assert.True(app.WaitForText("Miles", 30), app.Screen);
			app.Tap("Miles");
			Assert.True(app.WaitFor(() => app.Current is PointsHub), app.Screen);
			// the hub answers taps once it has the site's users
			app.Settle();
		}

		/// <summary>
		/// Polls the screen for the balance. The leading \s keeps a number from matching the tail
		/// of a longer one: for 5, "105 miles" fails because the 5 follows "0", not whitespace.
		/// </summary>
		static bool ShowsMiles(AppHarness app, int miles) => app.WaitFor(() => Regex.IsMatch(app.Screen, @"\s" + miles + @"\s+miles"));

		[Fact]
		public void MilesHub_ShowsTheBalanceFromThePointsEarned_AndTheProfile()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				// 100 from the manager and 5 from Sam in the seed
				Assert.True(ShowsMiles(app, 105), app.Screen);
				// Opens the signed-in user's own profile, which shows their name and site.
				app.Tap("Tap: Grid");
				Assert.True(app.WaitFor(() => app.Current is PointProfile && app.Screen.Contains("Lucy Learner")), app.Screen);
				Assert.Contains("Riverside", app.Screen);

				// looking a colleague up among the organisation's people
				Assert.True(app.WaitForText("Button SEARCH USERS"), app.Screen);
				app.Tap("Button SEARCH USERS");
				Assert.True(app.WaitFor(() => app.Current is RecipientPicker && app.Screen.Contains("Item Mark Manager")), app.Screen + string.Join("\n", app.Alerts));
				// A Tap with a second argument types that text into the entry.
				app.Tap("Entry Search", "sam");
				// Waits for the search to filter the list before checking that only the matching
				// colleague remains.
				Assert.True(app.WaitFor(() => !app.Screen.Contains("Item Mark Manager")), app.Screen);
				Assert.Contains("Item Sam Staff", app.Screen);
				app.Tap("Item Sam Staff");
				Assert.True(app.WaitFor(() => app.Current is PointProfile && app.Screen.Contains("Sam Staff")), app.Screen + string.Join("\n", app.Alerts));
			}
		}

		[Fact]
		public void GiftingMiles_MovesThemFromTheGiverToTheColleague()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				Assert.True(ShowsMiles(app, 105), app.Screen);
				app.Tap("Button SEND GIFT");
				Assert.True(app.WaitForText("User to User Gift"), app.Screen);
				app.Tap("Picker Pick User", "Sam Staff");
				app.Tap("Picker Pick Reason", "User to User Gift");
				app.Tap("Entry Give a reason", "Thanks for the help");
				app.Tap("Button SEND GIFT");
				// Both the confirmation and the success alert end up in app.Alerts. The
				// confirmation names the colleague, the amount and the reason that was typed.
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.Contains("Confirmation: You are about to award Sam Staff with 5 Miles for Thanks for the help", app.Alerts);
				app.Tap("Tap: Home");
				// The hub is reopened from the menu so the balance is read again: 105 minus the 5
				// gifted gives 100.
				OpenMilesFromMenu(app);
				Assert.True(ShowsMiles(app, 100), app.Screen);

				// Logs out through the toolbar and waits for the landing page before the next user
				// signs in.
				app.Tap("Toolbar");
				app.Tap("Log Out");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
				// Sam had 60 from the manager and gave 5 to the learner
				OpenMiles(app, "staff1", "staff1pw");
				// Sam's balance after the seed moves described above is 60.
				Assert.True(ShowsMiles(app, 60), app.Screen);

				// the manager has given 160 of his 200 this month, and may still send a colleague a gift from their profile
				Screens.LogOut(app);
				OpenMiles(app, "manager", "manager1");
				app.Tap("Tap: Grid");
				Assert.True(app.WaitForText("Button SEARCH USERS"), app.Screen);
				app.Tap("Button SEARCH USERS");
				Assert.True(app.WaitFor(() => app.Current is RecipientPicker && app.Screen.Contains("Item Tom Trainer")), app.Screen);
				app.Tap("Item Tom Trainer");
				// A colleague's profile opened by the manager shows the monthly allowance still
				// left to gift, and its Send Gift button leads to the gift page.
				Assert.True(app.WaitFor(() => app.Current is PointProfile && app.Screen.Contains("miles remaining to gift this month")), app.Screen);
				app.Tap("Button Send Gift");
				Assert.True(app.WaitFor(() => app.Current is PointsGift), app.Screen + "\n" + string.Join("\n", app.Alerts));
			}
		}

		/// <summary>
		/// Same as OpenMiles without signing in, for when the session is already open and the app
		/// is back at the menu.
		/// </summary>
		static void OpenMilesFromMenu(AppHarness app)
		{
			Assert.True(app.WaitForMenu(), app.Screen);
			Assert.True(app.WaitForText("Miles", 30), app.Screen);
			app.Tap("Miles");
			Assert.True(app.WaitFor(() => app.Current is PointsHub), app.Screen);
			// the hub answers taps once it has the site's users
			app.Settle();
		}

		[Fact]
		public void MilesActivityAndLeaderboard_ListThePointsGivenAndTheTotals()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				app.Tap("Tap: ACTIVITY");
				// Activity rows show the giver's name, the reason and the amount.
				Assert.True(app.WaitFor(() => app.Current is PointActivity && app.Screen.Contains("Item Sam Staff Great customer service 60")), app.Screen);
				Assert.Contains("Item Lucy Learner Thanks for the cover 5", app.Screen);
				app.Command("back");
				app.Tap("Tap: LEADERBOARDS");
				// The leaderboard ranks by total, so the learner's 105 sits above Sam's 60, each
				// row with the site.
				Assert.True(app.WaitFor(() => app.Current is PointLeaders && app.Screen.Contains("Item 1 Lucy Learner Riverside 105")), app.Screen);
				Assert.Contains("Item 2 Sam Staff Riverside 60", app.Screen);
			}
		}

		[Fact]
		public void MilesFaqsAndTerms_OpenFromTheHub()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				app.Tap("Button FAQS");
				Assert.True(app.WaitFor(() => app.Current is PointsFAQ && app.Screen.Contains("What are Miles?")), app.Screen);
				app.Command("back");
				app.Tap("Button T&Cs");
				// Back from the FAQs returns to the hub before the T&Cs button is tapped.
				Assert.True(app.WaitFor(() => app.Current is PointsTCs && app.Screen.Contains("All prizes can only be claimed once")), app.Screen);
			}
		}

		[Fact]
		public void RedeemingAPrize_NeedsTheManagersPin_AndTakesItsMiles()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				Assert.True(ShowsMiles(app, 105), app.Screen);
				app.Tap("Tap: PRIZES");
				// Prizes are listed by cost, and tapping "50 miles" opens that prize.
				Assert.True(app.WaitForText("50 miles"), app.Screen + "\n" + string.Join("\n", app.Alerts));
				app.Tap("50 miles");
				Assert.True(app.WaitFor(() => app.Current is PointPrizes && app.Screen.Contains("Free coffee")), app.Screen);
				app.Tap("Entry Enter PIN", "1111");
				app.Tap("Button REDEEM");
				// A wrong PIN gives an error alert and redeems nothing. The same entry is then
				// retyped with the accepted PIN.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Oops!: Incorrect Code")), string.Join("\n", app.Alerts));
				app.Tap("Entry Enter PIN", "4321");
				app.Tap("Button REDEEM");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Prize has been redeemed")), app.Screen + "\n" + string.Join("\n", app.Alerts));
				app.Tap("Tap: Home");
				OpenMilesFromMenu(app);
				// 105 minus the 50-mile prize leaves 55.
				Assert.True(ShowsMiles(app, 55), app.Screen);

				// a prize is redeemed once
				app.Tap("Tap: PRIZES");
				Assert.True(app.WaitForText("50 miles"), app.Screen);
				app.Tap("50 miles");
				// A prize already claimed raises an alert instead of opening, so the app stays on
				// PointPrizeMenu.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Redeemed!: You have already claimed this prize")), app.Screen + "\n" + string.Join("\n", app.Alerts));
				Assert.IsType<PointPrizeMenu>(app.Current);
			}
		}

		[Fact]
		public void Achievements_UnlockWhatTheUserHasDone_Once()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "learner", "learner1");
				app.Tap("PASSPORT");
				// the learner has earned 105 Miles: Century unlocks, the others stay locked
				Assert.True(app.WaitFor(() => app.Current is Achievements && app.Screen.Contains("Quiz Rookie")), app.Screen);
				// The unlock is announced as an alert naming the achievement and its condition.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Unlocked!: Century - Earn 100 Miles")), string.Join("\n", app.Alerts));
				app.Tap("Century");
				Assert.True(app.WaitFor(() => app.Current is AchievementIndividual && app.Screen.Contains("Unlocked")), app.Screen);
				app.Command("back");
				app.Tap("First Gift");
				Assert.True(app.WaitFor(() => app.Current is AchievementIndividual && app.Screen.Contains("Locked")), app.Screen);
				// its 20 points are the learner's, and it is told once
				Assert.Equal(125L, app.Scalar("SELECT sum(p.Value) FROM Generic_League_Point p JOIN Generic_League_Point_Earner e ON e.Point_Id = p.Id WHERE e.Generic_Configuration_Table_Id = 2 AND e.Parent_Id = 200001"));
				app.Command("back");
				app.Command("back");
				Assert.True(app.WaitFor(() => app.Current is PointsHub), app.Screen);
				// The hub has to settle again after two backs before PASSPORT answers a tap.
				app.Settle();
				app.Tap("PASSPORT");
				Assert.True(app.WaitFor(() => app.Current is Achievements && app.Screen.Contains("Quiz Rookie")), app.Screen);
				app.Settle();
				// Alerts collect over the whole session, so a single "Unlocked!" after the second
				// visit shows the unlock was not announced again.
				Assert.Single(app.Alerts, a => a.StartsWith("Unlocked!"));
			}
		}

		[Fact]
		public void AdminSetsAGiftsMiles_AndGiftsThenGiveTheNewValue()
		{
			using (var app = new AppHarness())
			{
				OpenMiles(app, "admin", "admin1");
				// the cog beside the balance
				app.Command("3");
				Assert.True(app.WaitFor(() => app.Current is PointManager && app.Screen.Contains("User to User Gift")), app.Screen);
				// The entry is labelled with the gift's current value of 5, and 7 is typed over
				// it.
				app.Tap("Entry : 5", "7");
				app.Tap("Button SAVE");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Miles have been updated successfully")), app.Screen + string.Join("\n", app.Alerts));
				Assert.True(app.WaitFor(() => app.Current is PointsHub), app.Screen);
				// the learner's colleague gifts now give 7
				app.Tap("Tap: Home");
				Assert.True(app.WaitForMenu(), app.Screen);
				app.Tap("Toolbar");
				app.Tap("Log Out");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
				OpenMiles(app, "learner", "learner1");
				app.Tap("Button SEND GIFT");
				Assert.True(app.WaitForText("User to User Gift"), app.Screen);
				app.Tap("Picker Pick User", "Sam Staff");
				app.Tap("Picker Pick Reason", "User to User Gift");
				app.Tap("Entry Give a reason", "Thanks for the help");
				app.Tap("Button SEND GIFT");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Confirmation"))), app.Screen + "\n" + string.Join("\n", app.Alerts));
				// After the admin's change, the learner's gift confirmation offers 7 Miles instead
				// of 5.
				Assert.Contains("Confirmation: You are about to award Sam Staff with 7 Miles for Thanks for the help", app.Alerts);
			}
		}
	}
}

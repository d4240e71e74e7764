/*
 * Covers incident reporting opened from the Stats tile: a learner adds an incident at their own
 * site, and a manager edits one reached through the sites list. The form is split over tabs;
 * FillTab gives any field still empty on a tab a value, so the whole form is filled when saved.
 * Results are read from the database that SignOffsTests.Start hands back.
 */
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class IncidentsTests
	{
		static void OpenIncidents(AppHarness app, string user, string password)
		{
			SignOffsTests.SignInToMenu(app, user, password);
			app.Tap("Tap: Stats");
			Assert.True(app.WaitForText("Button Incidents"), app.Screen);
			app.Tap("Button Incidents");
		}

		/// <summary>
		/// Fills what a tab of the form leaves empty: entries, editors and the pickers still on "-- Please Select --" (their first choice)
		/// </summary>
		static void FillTab(AppHarness app, string tab)
		{
			// The tab is opened and its queued work run before the screen is read, so the lines
			// scanned are that tab's.
			app.Tap("Button " + tab);
			Device.RunPending();
			foreach (var line in app.Screen.Split('\n').Where(l => l.StartsWith("[")).ToList())
			{
				// From "[12] Picker : -- Please Select --" the number is 12, the text between the
				// opening bracket and the first ].
				var number = line.Substring(1, line.IndexOf(']') - 1);
				// Pickers on the placeholder get 2, empty entries 30 and empty editors Details; a
				// line that already shows a value matches none of these tests and is skipped.
				if (line.Contains("Picker : -- Please Select --"))
					LanlaLia.Host.Program.Command(number + " 2");
				else if (line.TrimEnd().EndsWith("Entry :"))
					LanlaLia.Host.Program.Command(number + " 30");
				else if (line.Contains("Editor Type here...: ") && line.TrimEnd().EndsWith(":"))
					LanlaLia.Host.Program.Command(number + " Details");
				// Pending work runs after each line so the next command acts on the updated app.
				Device.RunPending();
			}
		}

		[Fact]
		public void ReportAnIncident_AtMyOwnSite_IsSaved()
		{
			using (var app = SignOffsTests.Start(out var db))
			{
				OpenIncidents(app, "learner", "learner1");
				Assert.True(app.WaitFor(() => app.Current is IncidentsList && app.Screen.Contains("Button Add Incident")), app.Screen);
				app.Tap("Button Add Incident");
				Assert.True(app.WaitFor(() => app.Current is IncidentAddEdit && app.Screen.Contains("Type of Incident")), app.Screen);
				app.Tap("Picker", "Property Damage");
				app.Tap("Button Description");
				Assert.True(app.WaitForText("Incident type:"), app.Screen);
				app.Tap("Tap: PickerExtended", "2");
				// The location entry is found by its current text, Dance Floor, and replaced with
				// Kitchen.
				app.Tap("Dance Floor", "Kitchen");
				app.Tap("Editor", "Freezer door handle broke off");
				FillTab(app, "Injured Party");
				FillTab(app, "Injuries");
				FillTab(app, "Witnesses");
				app.Tap("Button Save Changes");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), string.Join("\n", app.Alerts) + "\n" + app.Screen);
				// The row is found by the user id and the incident type picked above.
				Assert.Equal("Kitchen", SignOffsTests.Query(db, "SELECT IncidentLocation FROM Incidents WHERE MultiUserId = 200001 AND TypeOfIncident = 'Property Damage'"));
				Assert.Equal("Freezer door handle broke off", SignOffsTests.Query(db, "SELECT IncidentDescription FROM Incidents WHERE MultiUserId = 200001"));
			}
		}

		[Fact]
		public void SiteIncident_OpenedFromMySites_IsUpdated()
		{
			using (var app = SignOffsTests.Start(out var db))
			{
				OpenIncidents(app, "manager", "manager1");
				Assert.True(app.WaitFor(() => app.Current is IncidentsSites && app.Screen.Contains("Item ")), app.Screen);
				// the site list draws its rows with the recipients' row, which shows no text: Head Office, Hilltop, Riverside
				var line = app.Screen.Split('\n').Where(l => l.Contains("] ") && l.Contains("Item ")).ElementAt(2);
				// The row has no text Tap could match, so its number is sent straight to
				// Program.Command.
				LanlaLia.Host.Program.Command(line.Substring(1, line.IndexOf(']') - 1));
				Assert.True(app.WaitFor(() => app.Current is IncidentsList && app.Current.Title == "Riverside"), app.Screen);
				Assert.True(app.WaitForText("No incidents"), app.Screen);
				SignOffsTests.Settle(app, 2);
				app.Tap("Tap: ALL");
				Assert.True(app.WaitForText("Burst/Overflow"), app.Screen);
				app.Tap("Item Burst/Overflow");
				Assert.True(app.WaitFor(() => app.Current is IncidentAddEdit && app.Screen.Contains("Button Save Changes")), app.Screen);
				app.Tap("Button Description");
				Assert.True(app.WaitForText("Dishwasher overflowed"), app.Screen);
				app.Tap("Dishwasher overflowed", "Dishwasher overflowed; the drain is cleared");
				FillTab(app, "Injured Party");
				FillTab(app, "Injuries");
				FillTab(app, "Witnesses");
				app.Tap("Button Save Changes");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), string.Join("\n", app.Alerts) + "\n" + app.Screen);
				Assert.Equal("Dishwasher overflowed; the drain is cleared", SignOffsTests.Query(db, "SELECT IncidentDescription FROM Incidents WHERE IncidentId = 4001"));
				// AmendId must now hold 200002, the value the test expects after the manager
				// saves.
				Assert.Equal(200002L, SignOffsTests.Query(db, "SELECT AmendId FROM Incidents WHERE IncidentId = 4001"));
			}
		}
	}
}

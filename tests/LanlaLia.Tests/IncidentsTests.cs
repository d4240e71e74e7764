using System.Linq;
using Bravatec.Xamarin.Shell;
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
				app.Tap("Dance Floor", "Kitchen");
				app.Tap("Editor", "Freezer door handle broke off");
				app.Tap("Button Save Changes");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), string.Join("\n", app.Alerts) + "\n" + app.Screen);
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
				Assert.True(app.WaitFor(() => app.Current is IncidentsSites && app.Screen.Contains("Riverside")), app.Screen);
				app.Tap("Riverside");
				Assert.True(app.WaitFor(() => app.Current is IncidentsList), app.Screen);
				app.Tap("Tap: ALL");
				Assert.True(app.WaitForText("Accident"), app.Screen);
				app.Tap("Accident");
				Assert.True(app.WaitFor(() => app.Current is IncidentAddEdit && app.Screen.Contains("Button Save Changes")), app.Screen);
				app.Tap("Button Description");
				Assert.True(app.WaitForText("Slipped on a wet floor"), app.Screen);
				app.Tap("Slipped on a wet floor", "Slipped on a wet floor near the dishwasher; mat now in place");
				app.Tap("Button Save Changes");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), string.Join("\n", app.Alerts) + "\n" + app.Screen);
				Assert.Equal("Slipped on a wet floor near the dishwasher; mat now in place", SignOffsTests.Query(db, "SELECT IncidentDescription FROM Incidents WHERE IncidentId = 4001"));
				Assert.Equal(200002L, SignOffsTests.Query(db, "SELECT AmendId FROM Incidents WHERE IncidentId = 4001"));
			}
		}
	}
}

/*
 * Runs the app signed out on Landing: a news item, the newsletter sign-up, the course search, and
 * registration followed by sign-in. Each test waits for a text and calls Settle before its first
 * tap.
 */
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xunit;

namespace LanlaLia.Tests
{
	public class GuestTests
	{
		[Fact]
		public void Guest_OpensAnIndustryNewsItem_AndAResource()
		{
			using (var app = new AppHarness())
			{
				Assert.True(app.WaitForText("Fire safety week"));
				app.Settle();
				app.Tap("Fire safety week");
				Assert.True(app.WaitFor(() => app.Current.Title == "Fire safety week"), app.Screen);
				Assert.Contains("Go To Article", app.Screen);
			}
		}

		[Fact]
		public void Newsletter_SignsUpOnce_ThenSaysAlreadySignedUp()
		{
			using (var app = new AppHarness())
			{
				Assert.True(app.WaitForText("Button Sign Up"));
				app.Settle();
				app.Tap("Entry Your email address", "new.reader@example.com");
				app.Tap("Button Sign Up");
				// Each Sign Up raises one alert, so counts of 1 then 2 separate the first answer
				// from the second.
				Assert.True(app.WaitFor(() => app.Alerts.Count == 1), app.Screen);
				app.Tap("Button Sign Up");
				Assert.True(app.WaitFor(() => app.Alerts.Count == 2), app.Screen);
				Assert.DoesNotContain("already", app.Alerts[0]);
				Assert.Contains("already signed up", app.Alerts[1]);
			}
		}

		[Fact]
		public void FindACourse_SearchesTheCatalogue_AndOpensATile()
		{
			using (var app = new AppHarness())
			{
				Assert.True(app.WaitForText("Button Search"));
				app.Settle();
				app.Tap("Entry Search...", "food");
				app.Tap("Button Search");
				Assert.True(app.WaitForText("Food Hygiene Level 2"), app.Screen);
				app.Tap("Food Hygiene Level 2");
				Assert.True(app.WaitFor(() => app.Current is ProductTile), app.Screen);
				Assert.Contains("Safe handling", app.Screen);
			}
		}
	
		[Fact]
		public void Register_CreatesAnAccount_ThatCanThenSignIn()
		{
			using (var app = new AppHarness())
			{
				Assert.True(app.WaitForText("Register as a new user"));
				app.Settle();
				// Features and back Home: the server's answer still offers it
				app.Tap("Tap: Features");
				// Waiting for the text to vanish confirms Features has replaced Home before going
				// back.
				Assert.True(app.WaitFor(() => !app.Screen.Contains("Register as a new user")), app.Screen);
				app.Settle();
				app.Tap("Tap: Home");
				Assert.True(app.WaitForText("Register as a new user"), app.Screen);
				app.AcceptAlerts = false; // not an employee
				app.Tap("Register as a new user");
				// The first alert is the employee question, answered false; alerts are accepted
				// again for the Success message.
				Assert.True(app.WaitFor(() => app.Current is RegistrationPage && app.Alerts.Count == 1), app.Screen);
				app.AcceptAlerts = true;
				// The form's fields are addressed by element number, not by text.
				app.Command("1 Ada");
				app.Command("2 Lovelace");
				app.Command("3 ada@example.com");
				app.Command("4 1990-12-10");
				app.Tap("Button Register");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success!"))), string.Join("\n", app.Alerts));
				Assert.True(app.WaitFor(() => app.Current is Landing));

				// The password is the birth date 1990-12-10 written day, month, year: 10121990.
				app.SignIn("ada@example.com", "10121990");
				Assert.True(app.WaitForMenu(), app.Screen + string.Join("\n", app.Alerts));
			}
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class SignOffsTests
	{
		/// <summary>
		/// The server stand-in with its database in a known file, so that a test can read what the app stored
		/// </summary>
		internal static AppHarness Start(out string db)
		{
			// a fresh file per test keeps tests from seeing each other's rows; the N format gives
			// the GUID as 32 hex digits with no dashes
			db = Path.Combine(Path.GetTempPath(), "lanlalia-db-" + Guid.NewGuid().ToString("N") + ".db");
			return new AppHarness(null, "--db", db);
		}

		internal static object Query(string db, string sql)
		{
			// with pooling off, the file is not held open between queries
			using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db, Pooling = false }.ToString()))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					var value = command.ExecuteScalar();
					// a SQL NULL comes back as null, so callers can cast to string or long? and
					// use Assert.Null
					return value is DBNull ? null : value;
				}
			}
		}

		/// <summary>
		/// Signs in and lets the menu settle
		/// </summary>
		internal static void SignInToMenu(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			// three more seconds let the menu finish loading before the first tap
			Settle(app, 3);
		}

		internal static void Settle(AppHarness app, int seconds = 1)
		{
			// each pass waits out one full second because the condition never holds; zero or fewer
			// seconds waits not at all
			for (int i = 0; i < seconds; i++)
				app.WaitFor(() => false, 1);
		}

		static void OpenMyGroup(AppHarness app, string group)
		{
			app.Tap("Tap: Authorisations");
			Assert.True(app.WaitForText("Tap: " + group), app.Screen);
			app.Tap("Tap: " + group);
			Assert.True(app.WaitFor(() => app.Current is UserAuthorisations && app.Current.Title == group), app.Screen);
			Assert.True(app.WaitForText("Allergen guide read"), app.Screen);
		}

		/// <summary>
		/// Taps the n-th thing of a kind listed after the line holding the text
		/// </summary>
		static void TapAfter(AppHarness app, string text, string what, int n = 1)
		{
			var lines = app.Screen.Split('\n').ToList();
			// FindIndex gives -1 when no line holds the text, which the assertion catches; the
			// search starts on the line after it, and First throws when fewer than n matches
			// follow
			var start = lines.FindIndex(l => l.Contains(text));
			Assert.True(start >= 0, app.Screen);
			var line = lines.Skip(start + 1).Where(l => l.Contains("Tap: " + what)).Skip(n - 1).First();
			// a line starts with its element's number in brackets, as in "[12] Tap: Checkbox"; the
			// number alone is sent as a command, and RunPending runs the queued work before
			// returning
			LanlaLia.Host.Program.Command(line.Substring(1, line.IndexOf(']') - 1));
			Device.RunPending();
		}

		[Fact]
		public void MySignOffs_SelfSignOffNotApplicableAndEvidencePhoto_AreStored()
		{
			using (var app = Start(out var db))
			{
				var photo = Path.Combine(app.DataFolder, "hands.jpg");
				Directory.CreateDirectory(app.DataFolder);
				// 50000 varied bytes, so the stored copy can be compared byte for byte
				File.WriteAllBytes(photo, Enumerable.Range(0, 50000).Select(i => (byte)(i * 7)).ToArray());
				Plugin.Media.CrossMedia.ChooseFile = _ => photo;
				// Upload Evidence is chosen where offered, then Gallery; any other sheet is
				// cancelled
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
					Task.FromResult(buttons.Contains("Upload Evidence") ? "Upload Evidence" : buttons.Contains("Gallery") ? "Gallery" : cancel);
				SignInToMenu(app, "learner", "learner1");
				OpenMyGroup(app, "Kitchen Induction");

				// Fire exits shown: its comments icon opens the comment, saved once something is typed
				TapAfter(app, "Kitchen Induction", "CachedImageExtended");
				Assert.True(app.WaitForText("Button Save (disabled)"), app.Screen);
				app.Tap("Editor", "Shown on day one");
				app.Tap("Button Save");
				// the learner's comment goes to EmployeeComments; a manager's goes to Comments
				Assert.True(app.WaitFor(() => (string)Query(db, "SELECT EmployeeComments FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8001") == "Shown on day one"), app.Screen);

				// then sign-off, then not applicable
				TapAfter(app, "Kitchen Induction", "Checkbox", 1);
				Assert.True(app.WaitFor(() => Query(db, "SELECT SelfAuthDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8001") is string), app.Screen);
				TapAfter(app, "Kitchen Induction", "Checkbox", 2);
				Assert.True(app.WaitFor(() => (long?)Query(db, "SELECT NA FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8001") == 1), app.Screen);
				// marking not applicable clears the sign-off date set just before
				Assert.Null(Query(db, "SELECT SelfAuthDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8001"));

				// Hand washing demonstrated: an evidence photo from the gallery
				TapAfter(app, "Fire exits shown", "Image");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Success"))), string.Join("\n", app.Alerts));
				// the blob is reached through the item's link and is named by the document id, an
				// underscore and the file name
				var stored = (byte[])Query(db, "SELECT b.Content FROM Generic_Link l JOIN Documents d ON d.DocumentId = l.Link_Id " +
					"JOIN Blobs b ON b.Container = 'documents' AND b.File_Name = d.DocumentId || '_' || d.FileName WHERE l.Object_Id = 8002");
				Assert.Equal(File.ReadAllBytes(photo), stored);
				// the nested group opens with its own item
				app.Tap("Tap: Opening Checks");
				Assert.True(app.WaitForText("Fridge temperatures logged"), app.Screen);
				// these handlers are static, so they are reset for the tests that follow
				Plugin.Media.CrossMedia.ChooseFile = null;
				Page.ActionSheetHandler = null;
			}
		}

		[Fact]
		public void MySignOffs_ALinkedResourceNotViewed_RefusesTheSignOff()
		{
			using (var app = Start(out var db))
			{
				SignInToMenu(app, "learner", "learner1");
				OpenMyGroup(app, "Kitchen Induction");
				TapAfter(app, "Hand washing demonstrated", "Checkbox");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("View Resources"))), string.Join("\n", app.Alerts));
				// a second's wait gives any wrongly accepted sign-off time to reach the database
				// before the row is checked
				Settle(app);
				Assert.Null(Query(db, "SELECT SelfAuthDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8003"));
			}
		}

		/// <summary>
		/// As the manager, from the menu to a staff member's group of sign-offs, until the item shows
		/// </summary>
		static void OpenStaffGroup(AppHarness app, string person, string group, string item)
		{
			app.Tap("Tap: Authorisations");
			Assert.True(app.WaitForText("MY AUTHORISATIONS"), app.Screen);
			Assert.DoesNotContain(person, app.Screen);

			// the staff page is the carousel's second: a manager who is no sign-off admin has no tab to it and swipes
			app.Command("swipe left");
			Assert.True(app.WaitForText(person), app.Screen);
			Assert.Single(app.Screen.Split('\n'), l => l.Contains("Tap: Home"));
			app.Tap(person);
			Assert.True(app.WaitForText(group), app.Screen);
			app.Tap(group);
			Assert.True(app.WaitForText(item), app.Screen);
		}

		[Fact]
		public void StaffSignOffs_SingleGroupAndCancel_AreStored()
		{
			using (var app = Start(out var db))
			{
				SignInToMenu(app, "manager", "manager1");
				OpenStaffGroup(app, "Sam Staff", "Kitchen Induction", "Authorise Group Opening Checks");

				// one item signed off, then taken back
				TapAfter(app, "Fire exits shown", "Checkbox");
				Assert.True(app.WaitFor(() => (long?)Query(db, "SELECT AuthorisedById FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8011") == 200002), app.Screen);
				// a second tap on the same checkbox takes the sign-off back and leaves the column
				// null
				TapAfter(app, "Fire exits shown", "Checkbox");
				Assert.True(app.WaitFor(() => Query(db, "SELECT AuthorisedById FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8011") == null), app.Screen);

				// the nested group's item takes the manager's comment
				app.Tap("Tap: Authorise Group Opening Checks");
				Assert.True(app.WaitForText("Fridge temperatures logged"), app.Screen);
				TapAfter(app, "Fridge temperatures logged", "CachedImageExtended");
				Assert.True(app.WaitForText("Button Save (disabled)"), app.Screen);
				app.Tap("Editor", "Logged at seven");
				app.Tap("Button Save");
				Assert.True(app.WaitFor(() => (string)Query(db, "SELECT Comments FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8014") == "Logged at seven"), app.Screen);
				app.Command("back");
				Assert.True(app.WaitForText("Authorise Group Opening Checks"), app.Screen);

				// the nested group at once
				TapAfter(app, "Authorise Group Opening Checks", "Checkbox");
				Assert.True(app.WaitFor(() => Query(db, "SELECT AuthorisedDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8014") is string), app.Screen);
				// signing off the nested group dates its own row only
				Assert.Null(Query(db, "SELECT AuthorisedDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8013"));

				// opened again from the menu, the comment says who made it
				app.Tap("Tap: Home");
				Assert.True(app.WaitForMenu(), app.Screen);
				OpenStaffGroup(app, "Sam Staff", "Kitchen Induction", "Authorise Group Opening Checks");
				app.Tap("Tap: Authorise Group Opening Checks");
				Assert.True(app.WaitForText("Fridge temperatures logged"), app.Screen);
				TapAfter(app, "Fridge temperatures logged", "CachedImageExtended");
				Assert.True(app.WaitForText("Mark Manager: Logged at seven"), app.Screen);

				// an item that takes both comments: the manager's, once signed off, says who made it too
				app.Command("back");
				Assert.True(app.WaitForText("Authorise Group Opening Checks"), app.Screen);
				// the footer takes no second tap within a quarter of a second of the last, as a user reading the page would not
				Settle(app);
				app.Tap("Tap: Home");
				Assert.True(app.WaitForMenu(), app.Screen);
				OpenStaffGroup(app, "Sophie Staff", "Front of House", "Tap: Authorised by Sophie Greeting customers");
				TapAfter(app, "Greeting customers", "CachedImageExtended");
				Assert.True(app.WaitForText("Button Save (disabled)"), app.Screen);
				app.Tap("Editor", "Handled the rush well");
				app.Tap("Button Save");
				Assert.True(app.WaitFor(() => (string)Query(db, "SELECT Comments FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8021") == "Handled the rush well"), app.Screen);
				TapAfter(app, "Greeting customers", "Checkbox");
				Assert.True(app.WaitFor(() => Query(db, "SELECT AuthorisedDate FROM Authorisation_Assigns WHERE AuthorisationAssignId = 8021") is string), app.Screen);
				Settle(app);
				app.Tap("Tap: Home");
				Assert.True(app.WaitForMenu(), app.Screen);
				OpenStaffGroup(app, "Sophie Staff", "Front of House", "Tap: Authorised by Sophie Greeting customers");
				TapAfter(app, "Greeting customers", "CachedImageExtended");
				Assert.True(app.WaitForText("Mark Manager: Handled the rush well"), app.Screen);
			}
		}
	}
}

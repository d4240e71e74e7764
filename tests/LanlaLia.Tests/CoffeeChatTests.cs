/*
 * Exercises the coffee-chat screens as the learner: opening a chat, attaching a gallery file,
 * archiving, reactivating and accepting, and requesting a chat whose time clashes with a booked
 * one. Each step is confirmed on the rendered screen or by reading the server database through
 * Scalar, and the uploaded bytes are fetched back over HTTP. The static media and action sheet
 * hooks set here are cleared in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using LanlaLia.Host;
using Xunit;

namespace LanlaLia.Tests
{
	public class CoffeeChatTests
	{
		[Fact]
		public void OpenACoffeeChat_AndAttachAFile()
		{
			using (var app = new AppHarness())
			{
				// The file name holds a space, which the blob URL later escapes as %20;
				// CreateDirectory does nothing if the folder already exists.
				var notes = Path.Combine(app.DataFolder, "career notes.jpg");
				Directory.CreateDirectory(app.DataFolder);
				// 30000 generated bytes give the byte-for-byte comparison after upload real
				// content to check.
				File.WriteAllBytes(notes, Enumerable.Range(0, 30000).Select(i => (byte)(i * 7)).ToArray());
				// Whatever the app asks the media picker for, it receives this path.
				Plugin.Media.CrossMedia.ChooseFile = _ => notes;
				try
				{
					Screens.OpenTile(app, "learner", "learner1", "Coffee Chats");
					Assert.True(app.WaitFor(() => app.Current is CoffeeChat && app.Screen.Contains("Mark Manager")), app.Screen);
					app.Tap("Mark Manager");
					Assert.True(app.WaitFor(() => app.Current is CoffeeChatDetail && app.Screen.Contains("Career development")), app.Screen);
					Assert.Contains("Waiting", app.Screen);
					Assert.Matches(@"Location:\s+Riverside café\s+Notes:\s+Your next steps", app.Screen);
					Assert.True(app.WaitForText("Button Attachments (0)"), app.Screen);
					app.Tap("Button Attachments");
					Assert.True(app.WaitForText("Button New Attachment"), app.Screen);
					Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
						Task.FromResult(buttons.Contains("Gallery") ? "Gallery" : cancel);
					app.Tap("Button New Attachment");
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Documents WHERE DocumentType = 'CoffeeChat' AND ItemId = 501") == 1), app.Screen);
					// Program.Command is called directly, unlike app.Command, so no pending work
					// is run here; the WaitForText that follows waits for the result.
					Program.Command("back");
					Assert.True(app.WaitForText("Button Attachments (1)"), app.Screen);
					var url = (string)app.Scalar("SELECT d.DocumentId || '_' || d.FileName FROM Documents d WHERE d.DocumentType = 'CoffeeChat'");
					using (var http = new System.Net.Http.HttpClient())
						Assert.Equal(File.ReadAllBytes(notes), http.GetByteArrayAsync(app.ServerUrl + "/blob/documents/" + url.Replace(" ", "%20")).Result);

					// the chat that ended last week is archived, then reactivated from the archive
					Program.Command("back");
					Assert.True(app.WaitFor(() => app.Current is CoffeeChat && app.Screen.Contains("Item Training Completed")), app.Screen);
					// Several rows carry the same Archive action, so Screens.TapNth is used
					// instead of Tap, which always takes the first match.
					Screens.TapNth(app, "Action Archive", 1);
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Coffee_Chat_Archived WHERE CoffeeChatId = 502 AND MultiUserId = 200001") == 1),
						app.Screen + string.Join("\n", app.Alerts));
					app.Tap("Tap: ARCHIVED");
					Assert.True(app.WaitForText("Action Reactivate"), app.Screen);
					app.Tap("Action Reactivate");
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Coffee_Chat_Archived") == 0), app.Screen + string.Join("\n", app.Alerts));
					// accepted from the chats asked of me, it is no longer waiting in ALL either
					app.Tap("Tap: MY COFFEE CHATS");
					// Settle waits two seconds so the tab's list is drawn before Accept is tapped.
					app.Settle();
					app.Tap("Action Accept");
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT Accepted FROM Coffee_Chat_Recipients WHERE CoffeeChatId = 501") == 1), app.Screen);
					app.Settle();
					app.Tap("Tap: ALL");
					Assert.True(app.WaitFor(() => app.Screen.Contains("Item Career development Accepted")), app.Screen);

					// archived from MY COFFEE CHATS, last week's chat leaves that tab's list too
					app.Tap("Tap: MY COFFEE CHATS");
					Assert.True(app.WaitFor(() => app.Screen.Contains("Item Training Completed")), app.Screen);
					app.Settle();
					Screens.TapNth(app, "Action Archive", 1);
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Coffee_Chat_Archived WHERE CoffeeChatId = 502 AND MultiUserId = 200001") == 1),
						app.Screen + string.Join("\n", app.Alerts));
					app.Settle();
					// Settle first lets the tab redraw, so the missing row reflects the archive
					// rather than a stale screen.
					Assert.DoesNotContain("Item Training Completed", app.Screen);
				}
				finally
				{
					Plugin.Media.CrossMedia.ChooseFile = null;
					Page.ActionSheetHandler = null;
				}
			}
		}
			[Fact]
		public void RequestACoffeeChat_AtABookedTime_IsSentOnlyWhenConfirmed()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Coffee Chats");
				Assert.True(app.WaitFor(() => app.Current is CoffeeChat && app.Screen.Contains("Mark Manager")), app.Screen);
				app.Tap("Tap: Grid");
				Assert.True(app.WaitFor(() => app.Current is Bravatec.Xamarin.Shell.Pages.CoffeeChatCreate), app.Screen);
				app.Tap("Tap: Recipient:");
				app.Tap("Entry Search...", "Mark");
				Assert.True(app.WaitForText("Item Mark Manager"), app.Screen);
				app.Tap("Item Mark Manager");
				// as on a phone: a row's tap opens its date, time or topic dialog, or shows its entry; 10:15 on the day the manager's chat with the learner starts at 10:00
				app.Tap("Tap: Date:");
				// The Date element shows today's date until changed; the typed value is three days
				// ahead, in yyyy-MM-dd.
				app.Tap("Date " + DateTime.Today.ToString("yyyy-MM-dd"), DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"));
				app.Tap("Tap: Proposed Start Time:");
				app.Tap("Time 00:00:00", "10:15");
				app.Tap("Tap: Proposed End Time:");
				app.Tap("Time 00:00:00", "10:45");
				app.Tap("Tap: Topic:");
				Assert.True(app.WaitForText("Training"), app.Screen);
				app.Tap("Picker :", "Training");
				app.Tap("Tap: Location:");
				app.Tap("Entry :", "Canteen");
				app.Tap("Editor", "About the allergen course");

				// "Change Date/Time" sends nothing
				app.Tap("Button Send Request");
				// While AcceptAlerts is true the harness answers the Conflict Found alert with
				// true, and the zero count below shows that choice sends nothing.
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Conflict Found"))), app.Screen + string.Join("\n", app.Alerts));
				app.Settle();
				Assert.Equal(0L, app.Scalar("SELECT count(*) FROM Coffee_Chats WHERE RequesterId = 200001"));

				// "Send Anyway" books it, and the manager is asked
				app.AcceptAlerts = false;
				// With AcceptAlerts false the same alert is answered false and the request is
				// sent; two Conflict Found alerts in all show the second attempt was checked too.
				app.Tap("Button Send Request");
				Assert.True(app.WaitFor(() => app.Current is CoffeeChat), app.Screen + string.Join("\n", app.Alerts));
				Assert.Equal(2, app.Alerts.Count(a => a.StartsWith("Conflict Found")));
				// LIKE '%T10:15:00' matches the stored start time on whatever date was picked, so
				// the query does not depend on today's date.
				Assert.Equal(200002L, app.Scalar("SELECT r.MultiUserId FROM Coffee_Chats c JOIN Coffee_Chat_Recipients r ON r.CoffeeChatId = c.Id " +
					"WHERE c.RequesterId = 200001 AND c.TopicId = 2 AND c.Location = 'Canteen' AND c.StartTime LIKE '%T10:15:00'"));
			}
		}
	}
}

/*
 * End-to-end tests that drive the app through AppHarness and check the results. The harness
 * renders each screen as text lines, some of them prefixed with a bracketed number that a command
 * can select, and it records every alert shown. The Screens helpers sign in and open a menu tile,
 * pick the n-th numbered line holding a text, walk a page's logical tree, read the HTML shown in
 * web views, and sign out back to the landing page. The other test classes reuse these helpers.
 * Each message test checks its result twice: once on the next screen, and again after reopening
 * the screen or signing in as the other party, so only what the server stored can pass.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	/// <summary>
	/// Steps the communication jobs share: a menu tile, the n-th of several same-named elements, the HTML a web view shows
	/// </summary>
	static class Screens
	{
		/// <summary>
		/// Asserts rather than returning a result, so a test stops at the step that failed. Waiting
		/// for the tile's tap line first keeps the tap from being sent before the menu has drawn
		/// it.
		/// </summary>
		public static void OpenTile(AppHarness app, string user, string password, string tile)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu());
			Assert.True(app.WaitForText("Tap: " + tile));
			app.Tap("Tap: " + tile);
		}

		public static void TapNth(AppHarness app, string text, int n)
		{
			// n counts from zero among the numbered lines that contain the text, so n = 2 selects
			// the third match, and ElementAt throws when there are fewer matches. The number
			// captured from the bracket prefix is sent as a command, and pending device work is
			// then run so the tap's effects show before the caller's next check.
			var line = app.Screen.Split('\n').Where(l => Regex.IsMatch(l, @"^\[\d+\]") && l.Contains(text)).ElementAt(n);
			Program.Command(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
			Device.RunPending();
		}

		/// <summary>
		/// Walks depth-first and lazily over LogicalChildren, yielding each parent before its
		/// children. Callers filter the result with OfType to reach what the text screen does not
		/// expose, such as a web view's source or a gesture recognizer.
		/// </summary>
		public static IEnumerable<Element> Tree(Element element)
		{
			yield return element;
			foreach (var child in element.LogicalChildren)
				foreach (var e in Tree(child))
					yield return e;
		}

		/// <summary>
		/// Joins the markup of every WebView that shows an HtmlWebViewSource. A view with another
		/// source contributes null, which string.Join writes as an empty line, so a Contains check
		/// still works across several views.
		/// </summary>
		public static string Html(Page page) =>
			string.Join("\n", Tree(page).OfType<WebView>().Select(w => (w.Source as HtmlWebViewSource)?.Html));

		public static void LogOut(AppHarness app)
		{
			// Backs out one page at a time until the menu is current, because the toolbar holding
			// Log Out is reached from there.
			while (!(app.Current is Bravatec.Xamarin.Forms.Menu.Menu))
			{
				Program.Command("back");
				Device.RunPending();
			}
			app.Tap("Toolbar");
			app.Tap("Log Out");
			Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen);
		}
	}

	public class MessagesTests
	{
		[Fact]
		public void ReadAMessage_ThenDeleteIt_LeavesTheInbox()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Messages");
				Assert.True(app.WaitForText("New allergen training"), app.Screen);
				app.Tap("New allergen training");
				// The message body is HTML inside a web view rather than text on the screen dump,
				// so it is read through Screens.Html.
				Assert.True(app.WaitFor(() => Screens.Html(app.Current).Contains("Everyone must complete the allergen course")), app.Screen);
				// On the opened message, the third "Tap: Frame" line is the one whose tap produces
				// the deleted notice; the test relies on this order of frames.
				Screens.TapNth(app, "Tap: Frame", 2);
				// The test needs both the return to the list and the notice; the next assert
				// checks that the subject is gone from the redrawn list.
				Assert.True(app.WaitFor(() => app.Current is MessagesPage && app.Alerts.Contains("Notice: 1 message(s) deleted")), app.Screen);
				Assert.DoesNotContain("New allergen training", app.Screen);

				// the server kept it: the inbox opened again shows only the other message
				Program.Command("back");
				Assert.True(app.WaitForMenu());
				app.Tap("Tap: Messages");
				Assert.True(app.WaitForText("Team meeting on Friday"), app.Screen);
				Assert.DoesNotContain("New allergen training", app.Screen);

				// the other deleted from the list itself: to the sent box and back, the inbox drawn again does not bring it back
				app.Settle();
				app.Tap("Action Delete");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Notice: Team meeting on Friday message has been deleted")), app.Screen);
				app.Tap("Tap: SENT");
				Assert.True(app.WaitForText("No messages"), app.Screen);
				app.Tap("Tap: INBOX");
				app.Settle();
				Assert.DoesNotContain("Team meeting on Friday", app.Screen);
			}
		}

		[Fact]
		public void SendANewMessage_TheRecipientFindsItInTheirInbox()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Messages");
				Assert.True(app.WaitForText("Button Create New"));
				app.Tap("Button Create New");
				Assert.True(app.WaitForText("Entry To..."));
				app.Tap("Entry To...", "Sam");
				// WaitFor with a condition that never holds returns only after its timeout of 2,
				// so it acts as a fixed pause between the two queries typed into the entry.
				app.WaitFor(() => false, 2);
				app.Tap("Entry To...", "Sam St");
				// The suggestion line holds the recipient with the site in brackets; tapping it
				// fills the To field.
				Assert.True(app.WaitForText("Sam Staff - (Riverside)"), app.Screen);
				app.Tap("Sam Staff - (Riverside)");
				app.Tap("Entry Subject", "Cover on Saturday");
				app.Tap("Editor Your message", "Can you cover my shift?");
				// refused with no connection; once it is back (the offer to sign in again ignored), Send sends it
				app.Command("offline");
				app.Tap("Button Send");
				// Both alerts must appear: the refusal raised by Send and the connection-change
				// notice raised by the offline command.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Oops: You must have an internet connection to Send messages") && app.Alerts.Any(a => a.StartsWith("Connection changed"))), app.Screen);
				// Turning AcceptAlerts off stops the harness from accepting alerts while the
				// connection returns; it is turned back on before Send so the later prompts are
				// accepted.
				app.AcceptAlerts = false;
				app.Command("online");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Connection found"))), app.Screen);
				app.AcceptAlerts = true;
				app.Tap("Button Send");
				// Returning to the list is the sign that Send worked; the alerts are added to the
				// failure message to show why if it did not.
				Assert.True(app.WaitFor(() => app.Current is MessagesPage), app.Screen + string.Join("\n", app.Alerts));
				Screens.LogOut(app);

				Screens.OpenTile(app, "staff1", "staff1pw", "Messages");
				Assert.True(app.WaitForText("Cover on Saturday"), app.Screen);
				app.Tap("Cover on Saturday");
				Assert.True(app.WaitFor(() => Screens.Html(app.Current).Contains("Can you cover my shift?")), app.Screen);
				Assert.Contains("Lucy Learner", app.Screen);

				// Sam forwards it to his manager, picked among everyone of the organisation; the manager, who never had it, reads it under Sam's note
				var forward = Screens.Tree(app.Current).OfType<Frame>().First(f => f.ClassId == "Forward");
				forward.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(forward);
				// The compose page is ready once a "Tap: Frame" line is drawn; tapping that frame
				// opens the recipient picker.
				Assert.True(app.WaitFor(() => app.Current is MessagesCompose && app.Screen.Contains("Tap: Frame")), app.Screen);
				app.Tap("Tap: Frame");
				Assert.True(app.WaitFor(() => app.Current is RecipientPicker && app.Screen.Contains("Item Mark Manager")), app.Screen + string.Join("\n", app.Alerts));
				app.Tap("Entry Search", "mark");
				app.Tap("Item Mark Manager");
				app.Tap("Button Confirm");
				Assert.True(app.WaitFor(() => app.Current is MessagesCompose), app.Screen);
				app.Tap("Editor Your message", "Can anyone cover for Lucy?");
				app.Tap("Button Send");
				// Alerts accumulate for the whole harness across sign-outs, so the count is two:
				// one from the learner's first send and one from this forward.
				Assert.True(app.WaitFor(() => app.Alerts.Count(a => a == "Success: Message sent") == 2), app.Screen + string.Join("\n", app.Alerts));
				Screens.LogOut(app);

				Screens.OpenTile(app, "manager", "manager1", "Messages");
				Assert.True(app.WaitForText("FW: Cover on Saturday"), app.Screen);
				app.Tap("FW: Cover on Saturday");
				Assert.True(app.WaitFor(() => Screens.Html(app.Current).Contains("Can anyone cover for Lucy?")), app.Screen);
				// The forwarded body holds the original sender's name in a Reply_From div,
				// followed by the original text as a paragraph, exactly in this form.
				Assert.Contains("<div class=\"Reply_From\">Lucy Learner</div><p>Can you cover my shift?</p>", Screens.Html(app.Current));
			}
		}
			[Fact]
		public void AMessageWithAnAttachment_TheRecipientOpensTheFile()
		{
			using (var app = new AppHarness())
			{
				var photo = Path.Combine(app.DataFolder, "shift plan.png");
				Directory.CreateDirectory(app.DataFolder);
				// The picked file holds 70000 generated bytes, so the byte-for-byte comparison at
				// the end checks that the upload and the download keep every byte.
				File.WriteAllBytes(photo, Enumerable.Range(0, 70000).Select(i => (byte)(i * 13 + i / 256)).ToArray());
				// ChooseFile is a static hook, so every file-picker request in the process now
				// returns this path; the finally block clears it.
				Plugin.Media.CrossMedia.ChooseFile = _ => photo;
				try
				{
					Screens.OpenTile(app, "learner", "learner1", "Messages");
					Assert.True(app.WaitForText("Button Create New"));
					app.Tap("Button Create New");
					Assert.True(app.WaitForText("Entry To..."));
					app.Tap("Entry To...", "Sam St");
					Assert.True(app.WaitForText("Sam Staff - (Riverside)"), app.Screen);
					app.Tap("Sam Staff - (Riverside)");
					app.Tap("Entry Subject", "Next week's plan");
					app.Tap("Editor Your message", "The plan is attached.");
					// The handler answers with Photos or Gallery, whichever the sheet offers, and
					// otherwise cancels. It is in place only around the attachment tap.
					Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
						Task.FromResult(buttons.Contains("Photos") ? "Photos" : buttons.Contains("Gallery") ? "Gallery" : cancel);
					app.Tap("Button Attachments");
					// A CachedImage with a StreamImageSource is the local preview that appears
					// once the file is attached.
					Assert.True(app.WaitFor(() => Screens.Tree(app.Current).OfType<FFImageLoading.Forms.CachedImage>().Any(i => i.Source is StreamImageSource)), app.Screen);
					Page.ActionSheetHandler = null;
					app.Tap("Button Send");
					Assert.True(app.WaitFor(() => app.Current is MessagesPage), app.Screen + string.Join("\n", app.Alerts));
					Assert.Contains("Success: Message sent", app.Alerts);
					Screens.LogOut(app);

					Screens.OpenTile(app, "staff1", "staff1pw", "Messages");
					Assert.True(app.WaitForText("Next week's plan"), app.Screen);
					app.Tap("Next week's plan");
					// On the recipient's side the attachment is a CachedImage with a
					// UriImageSource, meaning it is loaded from the server.
					Assert.True(app.WaitFor(() => Screens.Tree(app.Current).OfType<FFImageLoading.Forms.CachedImage>()
						.Any(i => i.Source is UriImageSource)), app.Screen);
					var attachment = Screens.Tree(app.Current).OfType<FFImageLoading.Forms.CachedImage>().First(i => i.Source is UriImageSource);
					// The count is recorded before the tap so the wait can detect the new entry;
					// the newest URI is the one that gets downloaded.
					int opened = Device.OpenedUris.Count;
					attachment.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(attachment);
					Assert.True(app.WaitFor(() => Device.OpenedUris.Count > opened), app.Screen);
					// Downloading that URI and comparing it with the file on disk shows that the
					// server returned the attachment unchanged.
					using (var http = new System.Net.Http.HttpClient())
						Assert.Equal(File.ReadAllBytes(photo), http.GetByteArrayAsync(Device.OpenedUris.Last()).Result);
				}
				finally
				{
					// Runs even when an assert throws, so the static hooks set above do not carry
					// over into later tests.
					Plugin.Media.CrossMedia.ChooseFile = null;
					Page.ActionSheetHandler = null;
				}
			}
		}
	}
}

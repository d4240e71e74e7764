/*
 * Drives the Stats, Certificates and Documents screens through AppHarness. The tests cover
 * training records with evidence photos, a manager adding a record for a colleague, certificate
 * viewing and sharing, refusal for a course with no online certificate, and personal documents
 * picked from Downloads. Files are written under app.DataFolder and handed to the app by setting
 * static hooks: CrossMedia.ChooseFile for the file picker and Page.ActionSheetHandler for action
 * sheets. The tests reset these hooks afterwards so later tests do not inherit them. Results are
 * checked three ways: on screen and in alerts, in the database through Scalar, and as bytes
 * fetched over HTTP from the address the app opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class RecordsTests
	{
		/// <summary>
		/// Screen and alerts together, used as the failure message of most assertions.
		/// </summary>
		static string Shown(AppHarness app) => app.Screen + "\n" + string.Join("\n", app.Alerts);

		static void SignInToMenu(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), Shown(app));
			// The condition never holds, so this only pauses for the 2 given after the menu
			// appears, and the result is discarded.
			app.WaitFor(() => false, 2);
		}

		/// <summary>
		/// Taps (or types into) the first numbered element shown after the line holding the given text
		/// </summary>
		static void After(AppHarness app, string text, string typed = null, string what = "")
		{
			// Finds the first line containing the text, then the first numbered line after it that
			// also contains what. An empty what matches any numbered line. With a typed value the
			// command is the number, a space and the text, e.g. "7 Pass". First throws if no such
			// line follows.
			var lines = app.Screen.Split('\n').ToList();
			var start = lines.FindIndex(l => l.Contains(text));
			Assert.True(start >= 0, "No \"" + text + "\" on the screen:\n" + app.Screen);
			var line = lines.Skip(start + 1).First(l => Regex.IsMatch(l, @"^\[\d+\]") && l.Contains(what));
			app.Command(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value + (typed == null ? "" : " " + typed));
		}


		/// <summary>
		/// Blobs are matched by DocumentId, an underscore and FileName in the 'documents'
		/// container, e.g. 12 and payslip.pdf give 12_payslip.pdf. The caller's condition is
		/// appended as raw SQL.
		/// </summary>
		static byte[] Stored(AppHarness app, string documentsWhere) =>
			(byte[])app.Scalar("SELECT b.Content FROM Documents d JOIN Blobs b ON b.Container = 'documents' AND b.File_Name = d.DocumentId || '_' || d.FileName WHERE " + documentsWhere);

		/// <summary>
		/// Taps a file's row and gives what the address the app opened serves
		/// </summary>
		static byte[] Opened(AppHarness app, string row)
		{
			// Counts the opened addresses before the tap so a newly opened one can be told apart.
			// The last one is then fetched, blocking on Result.
			int opened = Device.OpenedUris.Count;
			app.Tap(row);
			Assert.True(app.WaitFor(() => Device.OpenedUris.Count > opened), Shown(app));
			using (var http = new HttpClient())
				return http.GetByteArrayAsync(Device.OpenedUris.Last()).Result;
		}

		[Fact]
		public void TrainingRecord_AddedWithEvidence_OpensAgainWithIt_AndOneIsArchived()
		{
			using (var app = new AppHarness())
			{
				Directory.CreateDirectory(app.DataFolder);
				var photo = Path.Combine(app.DataFolder, "certificate.jpg");
				// 60000 bytes of a fixed pattern, with each i times 13 cut to a byte, so the
				// stored blob can be compared byte for byte.
				File.WriteAllBytes(photo, Enumerable.Range(0, 60000).Select(i => (byte)(i * 13)).ToArray());
				Plugin.Media.CrossMedia.ChooseFile = _ => photo;
				// Answers any action sheet offering "Gallery" with that choice and cancels every
				// other sheet.
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => Task.FromResult(buttons.Contains("Gallery") ? "Gallery" : cancel);
				try
				{
					SignInToMenu(app, "learner", "learner1");
					app.Tap("Tap: Stats");
					Assert.True(app.WaitForText("TIMELINE"), Shown(app));
					app.Tap("TIMELINE");
					Assert.True(app.WaitForText("Item First Aid at Work"), Shown(app));
					app.Tap("Button Add Training Record");
					Assert.True(app.WaitFor(() => app.Current is TrainingRecordHistory && app.Screen.Contains("Item First Aid at Work")), Shown(app));
					Assert.DoesNotContain("Barista Basics", app.Screen);

					// a new record: the outcome picked from the values already in use, dates, an evidence photo
					app.Tap("Button Add new");
					Assert.True(app.WaitFor(() => app.Current is TrainingRecordAddEdit && app.Screen.Contains("Outcome")), Shown(app));
					After(app, "Description (e.g.", "Food Safety Level 3");
					// the values in use come in while the page opens: typing again once they are in shows them
					Assert.True(app.WaitFor(() => { After(app, "Outcome (e.g.", "P"); After(app, "Outcome (e.g.", "Pass"); return app.WaitForText("Item Passed", 2); }), Shown(app));
					app.Tap("Item Passed");
					// Dates 9 and 7 days before today, in the yyyy-MM-dd form the entries take.
					After(app, "Start Date", DateTime.Today.AddDays(-9).ToString("yyyy-MM-dd"));
					After(app, "End Date", DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"));
					After(app, "Department (e.g.", "Maintenance");
					app.Tap("Tap: DOCUMENTS");
					app.Tap("Button Attach Document");
					Assert.True(app.WaitForText("Tap: CachedImageExtended"), Shown(app));
					app.Tap("Button Save");
					// Saving uploads the photo, so this wait is allowed up to 60.
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Record saved successfully"), 60), Shown(app));
					// the dates were picked, so no warning that both are today's
					Assert.DoesNotContain(app.Alerts, a => a.Contains("set to today's date"));
					var id = app.Scalar("SELECT TrainingRecordId FROM TrainingRecords WHERE MultiUserId = 200001 AND Description = 'Food Safety Level 3' AND Outcome = 'Passed' AND Department = 'Maintenance' AND Active = 1");
					Assert.NotNull(id);
					Assert.Equal(File.ReadAllBytes(photo), Stored(app, "d.DocumentType = 'TrainingRecord' AND d.ItemId = " + id));

					// opened again, it shows its outcome and evidence, and saved again keeps its outcome
					Assert.True(app.WaitFor(() => app.Current is TrainingRecordHistory && app.Screen.Contains("Item Food Safety Level 3")), Shown(app));
					app.Tap("Item Food Safety Level 3");
					Assert.True(app.WaitFor(() => app.Current is TrainingRecordAddEdit && app.Screen.Contains("Tap: DOCUMENTS")), Shown(app));
					app.Tap("Tap: DOCUMENTS");
					Assert.True(app.WaitForText("certificate.jpg"), Shown(app));
					app.Tap("Button Save");
					// Alerts accumulate, so the second save is recognised by a count of two
					// identical success alerts.
					Assert.True(app.WaitFor(() => app.Alerts.Count(a => a == "Success: Record saved successfully") == 2, 60), Shown(app));
					Assert.Equal("Passed", app.Scalar("SELECT Outcome FROM TrainingRecords WHERE TrainingRecordId = " + id));

					// the older record archived
					Assert.True(app.WaitFor(() => app.Current is TrainingRecordHistory), Shown(app));
					// Taps the first "Action Archive" element below that record's row.
					After(app, "Item First Aid at Work", null, "Action Archive");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Removed: Training Record has been removed")), Shown(app));
					// Archiving sets Active to 0, and the row stays in the table.
					Assert.Equal(0L, app.Scalar("SELECT Active FROM TrainingRecords WHERE TrainingRecordId = 9901"));
					Assert.True(app.WaitFor(() => !app.Screen.Contains("First Aid at Work")), Shown(app));
				}
				finally
				{
					// Static hooks are cleared even when an assertion fails.
					Plugin.Media.CrossMedia.ChooseFile = null;
					Page.ActionSheetHandler = null;
				}
			}
		}

		[Fact]
		public void TrainingRecord_OfAColleague_IsAddedUnderTheirFirstName()
		{
			using (var app = new AppHarness())
			{
				SignInToMenu(app, "manager", "manager1");
				app.Tap("Tap: Stats");
				Assert.True(app.WaitForText("EMPLOYEES"), Shown(app));
				app.Tap("EMPLOYEES");
				Assert.True(app.WaitForText("Sam Staff"), Shown(app));
				// the manager's own timeline, loading since Stats opened, is in before Sam's is asked for
				app.Settle();
				After(app, "Sam Staff");
				Assert.True(app.WaitForText("SAM STAFF"), Shown(app));
				app.Tap("TIMELINE");
				Assert.True(app.WaitForText("Item Food Hygiene e-Learning"), Shown(app));
				app.Tap("Button Add Training Record");
				Assert.True(app.WaitFor(() => app.Current is TrainingRecordHistory), Shown(app));
				// The page title is built from the colleague's first name in capitals and must
				// match exactly, including both spaces.
				Assert.Equal("SAM's  Training Record", app.Current.Title);
				app.Tap("Button Add new");
				Assert.True(app.WaitFor(() => app.Current is TrainingRecordAddEdit && app.Screen.Contains("Outcome")), Shown(app));
				After(app, "Description (e.g.", "Allergen Awareness");
				After(app, "Outcome (e.g.", "Passed");
				var photo = Path.Combine(app.DataFolder, "allergen.jpg");
				// A different size and pattern from the other test, 40000 bytes with i times 11,
				// so the bytes fetched later must be this file's.
				File.WriteAllBytes(photo, Enumerable.Range(0, 40000).Select(i => (byte)(i * 11)).ToArray());
				Plugin.Media.CrossMedia.ChooseFile = _ => photo;
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => Task.FromResult(buttons.Contains("Gallery") ? "Gallery" : cancel);
				app.Tap("Tap: DOCUMENTS");
				app.Tap("Button Attach Document");
				Assert.True(app.WaitForText("Tap: CachedImageExtended"), Shown(app));
				// The hooks are cleared once the attachment is shown, before saving.
				Plugin.Media.CrossMedia.ChooseFile = null;
				Page.ActionSheetHandler = null;
				app.Tap("Button Save");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Record saved successfully"), 60), Shown(app));
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM TrainingRecords WHERE MultiUserId = 200003 AND Description = 'Allergen Awareness' AND Active = 1"));
				// the manager opens it from Sam's timeline, Sam picked again
				app.Command("back");
				app.Tap("EMPLOYEES");
				After(app, "Sam Staff");
				app.Tap("TIMELINE");
				Assert.True(app.WaitForText("Item Allergen Awareness"), Shown(app));
				Assert.Equal(File.ReadAllBytes(photo), Opened(app, "Item Allergen Awareness"));
				// After the file opens, the app is back on Stats.
				Assert.True(app.WaitFor(() => app.Current is Stats), Shown(app));

				// Sam opens the evidence his manager attached from his own timeline
				Screens.LogOut(app);
				SignInToMenu(app, "staff1", "staff1pw");
				app.Tap("Tap: Stats");
				Assert.True(app.WaitForText("TIMELINE"), Shown(app));
				app.Tap("TIMELINE");
				Assert.True(app.WaitForText("Item Allergen Awareness"), Shown(app));
				Assert.Equal(File.ReadAllBytes(photo), Opened(app, "Item Allergen Awareness"));
			}
		}

		[Fact]
		public void Certificates_ACoursePassed_IsViewedAndShared()
		{
			using (var app = new AppHarness())
			{
				SignInToMenu(app, "learner", "learner1");
				app.Tap("Tap: Certificates");
				Assert.True(app.WaitFor(() => app.Current is StatsCertificates && app.Screen.Contains("Item Food Hygiene")), Shown(app));
				Assert.DoesNotContain("Health and Safety", app.Screen);
				// the web view here answers at once; the app then offers the browser, which is declined
				app.AcceptAlerts = false;
				app.Tap("Item Food Hygiene");
				Assert.True(app.WaitFor(() => app.Current is ViewCertificate && app.Screen.Contains("Button Share")), Shown(app));
				// the portal's certificate handler, answered by the server stand-in
				Assert.Contains("Certificate page: Certificate This is to certify that Lucy Learner has passed Food Hygiene on 10 April 2024", app.Screen);
				// Share is caught by redirecting Console.Out for the tap only. The original writer
				// is restored in finally.
				var console = Console.Out;
				var shared = new StringWriter();
				Console.SetOut(shared);
				try
				{
					app.Tap("Button Share");
				}
				finally
				{
					Console.SetOut(console);
				}
				// Pulls the 36-character session GUID from the shared certificate address. Group 1
				// is empty when nothing matched, which the next assertion catches.
				var guid = Regex.Match(shared.ToString(), @"\(shared: http://www\.learning-portal\.example/xconsole/Certificate\.ashx\?SessionId=([0-9a-f-]{36})&Share=true\)").Groups[1].Value;
				Assert.True(guid != "", shared.ToString());
				// The shared link's session is backed by an SSO row whose key is checked.
				Assert.Equal("0-200001-3001", app.Scalar("SELECT Key FROM SSO WHERE Session_Guid = '" + guid + "'"));
				// Fetching the shared address from the server must return the certificate naming
				// the learner and the course.
				using (var http = new HttpClient())
					Assert.Contains("<h2>Lucy Learner</h2><p>has passed</p><h2>Food Hygiene</h2>",
						http.GetStringAsync(app.ServerUrl + "/xconsole/Certificate.ashx?SessionId=" + guid + "&Share=true").Result);
			}
		}

		[Fact]
		public void Certificates_OfAStaffMembersCourseWithoutOnlineCertificate_AreRefused()
		{
			using (var app = new AppHarness())
			{
				SignInToMenu(app, "manager", "manager1");
				app.Tap("Tap: Certificates");
				Assert.True(app.WaitFor(() => app.Current is StatsCertificates && app.Screen.Contains("DESCENDANTS")), Shown(app));
				app.Tap("DESCENDANTS");
				Assert.True(app.WaitForText("Sophie"), Shown(app));
				app.Tap("Sophie");
				Assert.True(app.WaitForText("Item Health and Safety"), Shown(app));
				app.Tap("Item Health and Safety");
				// A course with no online certificate raises this alert, and the app stays on the
				// certificates list.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Certificate Unavailable: Certificate not available online for this course.")), Shown(app));
				Assert.IsType<StatsCertificates>(app.Current);
			}
		}

		[Fact]
		public void PersonalDocuments_AFileFromDownloads_IsKeptAndViewedBack()
		{
			using (var app = new AppHarness())
			{
				// Downloads is laid out under DataFolder the way a device's storage path looks, so
				// the file picker finds payslip.pdf there.
				var downloads = Path.Combine(app.DataFolder, "device", "storage", "emulated", "0", "Download");
				Directory.CreateDirectory(downloads);
				var file = Path.Combine(downloads, "payslip.pdf");
				File.WriteAllBytes(file, Enumerable.Range(0, 50000).Select(i => (byte)(i * 7)).ToArray());
				// Picks "Files" on the first sheet and the file's name on the listing sheet, and
				// cancels any other sheet.
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
					Task.FromResult(buttons.Contains("Files") ? "Files" : buttons.Contains("payslip.pdf") ? "payslip.pdf" : cancel);
				try
				{
					SignInToMenu(app, "learner", "learner1");
					app.Tap("Tap: Stats");
					Assert.True(app.WaitForText("Button Documents"), Shown(app));
					app.Tap("Button Documents");
					Assert.True(app.WaitFor(() => app.Current is DocumentsList && app.Screen.Contains("Tap: food-hygiene-certificate.pdf")), Shown(app));
					// The seeded PDF is decoded as UTF-8 only to look for its title text.
					Assert.Contains("Food Hygiene Level 2", Encoding.UTF8.GetString(Opened(app, "Tap: food-hygiene-certificate.pdf")));
					Assert.True(app.WaitFor(() => app.Current is DocumentsList), Shown(app));
					app.Tap("Button Add Document");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Attached"), 60), Shown(app));
					Assert.Equal(File.ReadAllBytes(file), Stored(app, "d.MultiUserId = 200001 AND d.DocumentType = 'Attachment' AND d.FileName = 'payslip.pdf'"));
					Assert.True(app.WaitForText("Tap: payslip.pdf"), Shown(app));

					// The document is opened back through the same address path, and the bytes
					// served must equal the file that was attached.
					Assert.Equal(File.ReadAllBytes(file), Opened(app, "Tap: payslip.pdf"));
				}
				finally
				{
					Page.ActionSheetHandler = null;
				}
			}
		}
	}
}

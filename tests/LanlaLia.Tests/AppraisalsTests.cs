/*
 * Runs the appraisal screens end to end through AppHarness: each test signs in, taps labelled
 * controls, waits for screen text, a page type or an alert, and then checks the stored rows with
 * SQL through Scalar. OpenAppraisal is the shared route into one appraisal and hands the harness
 * back for the test to dispose. Where the app would show a file picker or an action sheet, a test
 * sets the static hooks on CrossFilePicker and Page first and clears them in finally, since those
 * hooks are shared by every test that runs later. The rows checked are those of appraisal
 * assignments 801, 802 and 804.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class AppraisalsTests
	{
		/// <summary>
		/// Signs in, opens the Appraisals tile and the appraisal of the given list entry (the learner's own, or a member of staff
		/// and then their appraisal), and waits until its answers are in (the button given is shown then)
		/// </summary>
		static AppHarness OpenAppraisal(string user, string password, string button, string staff = null)
		{
			// A fresh harness for each call; the caller owns it and disposes it through using.
			var app = new AppHarness();
			SignOffsTests.SignInToMenu(app, user, password);
			app.Tap("Tap: Appraisals");
			if (staff != null)
			{
				Assert.True(app.WaitForText(staff), app.Screen);
				// Sam Staff's entry in the staff list carries a leading "1 ", so the tap text
				// includes it; any other name is tapped exactly as given.
				app.Tap("Tap: " + (staff == "Sam Staff" ? "1 " : "") + staff);
				Assert.True(app.WaitFor(() => app.Current is StaffAppraisals), app.Screen);
			}
			Assert.True(app.WaitForText("Item Annual Review 2024"), app.Screen);
			app.Tap("Item Annual Review 2024");
			// Both the page type and the expected button are awaited, because the page can be
			// current before its answers have loaded.
			Assert.True(app.WaitFor(() => app.Current is AppraisalsContent && app.Screen.Contains("Button " + button)), app.Screen);
			return app;
		}

		[Fact]
		public void EmployeeAnswersAddsAnObjectiveAndADocumentAndSubmits()
		{
			// A GUID in the name keeps runs from colliding on the same temp file, and the finally
			// block deletes it.
			var file = Path.Combine(Path.GetTempPath(), "appraisal-" + Guid.NewGuid().ToString("N") + ".pdf");
			File.WriteAllText(file, "%PDF-1.4 evidence");
			// The file picker hook returns this path, so Add Document uploads the file without any
			// dialog.
			Plugin.FilePicker.CrossFilePicker.ChooseFile = () => file;
			try
			{
				using (var app = OpenAppraisal("learner", "learner1", "Submit to Manager"))
				{
					// Every action sheet raised from here on is answered with "Files".
					Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => Task.FromResult("Files");
					app.Tap("Button Next Section");
					Assert.True(app.WaitForText("What went well this year?"), app.Screen);
					app.Tap("Tap: Description");
					Assert.True(app.WaitFor(() => app.Current is GenericPopUp && Screens.Html(app.Current).Contains("Think of your main achievements.")), app.Screen);
					app.Command("back");
					Assert.True(app.WaitFor(() => app.Current is AppraisalsContent), app.Screen);
					app.Tap("Editor", "Opened the terrace");
					app.Tap("Button Save");
					// Alerts are recorded as "title: message", so the whole string is matched.
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Saved: Answers saved")), string.Join("\n", app.Alerts));
					// The answer must have reached the database for assignment 801 and user
					// 200001, not only the screen.
					Assert.Equal("Opened the terrace", app.Scalar("SELECT AnswerValue FROM Appraisal_Answers WHERE AppraisalAssignId = 801 AND MultiUserId = 200001"));

					app.Tap("Tap: Objectives");
					Assert.True(app.WaitForText("Button Add Objective"), app.Screen);
					app.Tap("Button Add Objective");
					Assert.True(app.WaitFor(() => app.Current is AppraisalObjectiveNew), app.Screen);
					app.Tap("Editor", "Serve 100 covers a night");
					app.Tap("Button Save Objective");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Objective Created")), string.Join("\n", app.Alerts));
					app.Command("back");
					Assert.True(app.WaitForText("Serve 100 covers a night"), app.Screen);

					app.WaitFor(() => false, 2); // a section is not changed within a second of the last change
					app.Tap("Tap: Documents");
					Assert.True(app.WaitForText("Button Add Document"), app.Screen);
					app.Tap("Button Add Document");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Upload Complete")), string.Join("\n", app.Alerts));
					Assert.True(app.WaitForText("Tap: " + Path.GetFileName(file)), app.Screen);
					// A stored blob is named as the document id, an underscore and the file name,
					// and exactly one such blob must exist for this appraisal.
					Assert.Equal(1L, app.Scalar("SELECT count(*) FROM Blobs b JOIN Documents d ON b.Container = 'documents' AND b.File_Name = d.DocumentId || '_' || d.FileName WHERE d.DocumentType = 'Appraisal' AND d.ItemId = 801"));

					app.Tap("Button Submit to Manager");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Submitted: Appraisal submitted")), string.Join("\n", app.Alerts));
					// Submitting moves the assignment's status to "Awaiting Manager".
					Assert.Equal("Awaiting Manager", app.Scalar("SELECT AppraisalStatus FROM Appraisal_Assigns WHERE AppraisalAssignId = 801"));
				}
			}
			finally
			{
				// The static hooks are cleared even when an assertion fails, since any later test
				// would otherwise inherit them.
				Plugin.FilePicker.CrossFilePicker.ChooseFile = null;
				Page.ActionSheetHandler = null;
				File.Delete(file);
			}
		}

		[Fact]
		public void ManagerAgreesTheMeetingThenCompletes()
		{
			using (var app = OpenAppraisal("manager", "manager1", "Agree & Meet", "Sam Staff"))
			{
				app.Tap("Button Agree & Meet");
				Assert.True(app.WaitFor(() => app.Current is AgreeMeeting), app.Screen);
				app.Tap("Entry Meeting place", "Riverside office");
				app.Tap("Button Agree Meeting");
				// Only the alert title is matched; the rest of the message is not checked.
				Assert.True(app.WaitFor(() => app.Alerts.Exists(a => a.StartsWith("Meeting Agreed:"))), string.Join("\n", app.Alerts) + app.Screen);
				Assert.Equal("Riverside office", app.Scalar("SELECT MeetingLocation FROM Appraisal_Assigns WHERE AppraisalAssignId = 802"));

				// The appraisal is opened again from the tile, so the Complete button is read from
				// the appraisal as loaded after the meeting was agreed.
				app.Tap("Tap: Appraisals");
				Assert.True(app.WaitForText("Sam Staff"), app.Screen);
				app.Tap("Tap: 1 Sam Staff");
				Assert.True(app.WaitForText("Item Annual Review 2024"), app.Screen);
				app.Tap("Item Annual Review 2024");
				Assert.True(app.WaitFor(() => app.Current is AppraisalsContent && app.Screen.Contains("Button Complete")), app.Screen);
				app.Tap("Button Complete");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Submitted: Appraisal submitted")), string.Join("\n", app.Alerts));
				Assert.Equal("Complete", app.Scalar("SELECT AppraisalStatus FROM Appraisal_Assigns WHERE AppraisalAssignId = 802"));
			}
		}

		[Fact]
		public void Opening_TheServerFailsItsSections_IsTold()
		{
			using (var app = new AppHarness())
			{
				SignOffsTests.SignInToMenu(app, "learner", "learner1");
				app.Tap("Tap: Appraisals");
				Assert.True(app.WaitForText("Item Annual Review 2024"), app.Screen);
				// Renaming the table makes reading the sections fail when the item is tapped next,
				// and an error alert is expected in place of the appraisal.
				app.Scalar("ALTER TABLE Appraisal_Sections RENAME TO Appraisal_Sections_Gone");
				app.Tap("Item Annual Review 2024");
				Assert.True(app.WaitFor(() => app.Alerts.Exists(a => a.Contains("error whilst getting your data"))), app.Screen);
			}
		}

		/// <summary>
		/// An appraisal whose employee picks the manager: the nearest one above is offered, and it goes to them
		/// </summary>
		[Fact]
		public void WithoutAManager_GoesToTheManagerPicked()
		{
			using (var app = new AppHarness())
			{
				SignOffsTests.SignInToMenu(app, "learner", "learner1");
				app.Tap("Tap: Appraisals");
				Assert.True(app.WaitForText("Item Probation Review"), app.Screen);
				app.Tap("Item Probation Review");
				Assert.True(app.WaitFor(() => app.Current is AppraisalsContent && app.Screen.Contains("Button Select Manager")), app.Screen);
				string offered = null;
				// The handler records the offered buttons and answers with the first one, or with
				// cancel when none are offered: a single "Mark Manager" button gives offered =
				// "Mark Manager" and picks it.
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => Task.FromResult((offered = string.Join(", ", buttons)) == "" ? cancel : buttons[0]);
				try
				{
					app.Tap("Button Select Manager");
					Assert.True(app.WaitFor(() => app.Alerts.Contains("Submitted: Appraisal submitted")), string.Join("\n", app.Alerts));
				}
				finally
				{
					// Cleared in finally so that no later test inherits the handler.
					Page.ActionSheetHandler = null;
				}
				Assert.Equal("Mark Manager", offered);
				// The assignment must now hold the picked manager's id.
				Assert.Equal(200002L, app.Scalar("SELECT ManagerMultiUserId FROM Appraisal_Assigns WHERE AppraisalAssignId = 804"));
			}
		}

		/// <summary>
		/// A mandatory question left empty stops the submission, and nothing is sent
		/// </summary>
		[Fact]
		public void MandatoryQuestionUnansweredIsNotSubmitted()
		{
			using (var app = OpenAppraisal("learner", "learner1", "Submit to Manager"))
			{
				// The mandatory question is left unanswered before submitting.
				app.Tap("Button Submit to Manager");
				Assert.True(app.WaitFor(() => app.Alerts.Exists(a => a.StartsWith("Incomplete:") && a.Contains("What went well this year?"))), string.Join("\n", app.Alerts));
				// The status stays "Awaiting Employee", which shows the submission never went
				// through.
				Assert.Equal("Awaiting Employee", app.Scalar("SELECT AppraisalStatus FROM Appraisal_Assigns WHERE AppraisalAssignId = 801"));
			}
		}
	}
}

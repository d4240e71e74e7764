/*
 * Tests for social learning: reading, liking and commenting on posts, sharing text or photo posts,
 * reviewing pending posts, and removing a user's own post. PickPhoto prepares a picked image file
 * and the answers to the picker, and PostItem fills in and submits the post form. Results are
 * checked on screen and in the database through Scalar, and some tests insert or delete
 * configuration rows before sign-in to change how the organisation behaves.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class SocialTests
	{
		/// <summary>
		/// A photo the gallery stand-in hands back: JPEG start bytes (or the given ones) and a body longer than one upload chunk
		/// </summary>
		internal static byte[] PickPhoto(AppHarness app, string name, params byte[] start)
		{
			// The file is written into the harness's data folder, which is created first in case
			// it does not exist yet.
			var photo = Path.Combine(app.DataFolder, name);
			Directory.CreateDirectory(app.DataFolder);
			// The body is 50000 bytes where byte i is (i * 7) cast to byte, so it wraps at 256: i
			// = 40 gives 280, stored as 24. Passing start bytes replaces the three default JPEG
			// bytes.
			var bytes = (start.Length > 0 ? start : new byte[] { 0xFF, 0xD8, 0xFF }).Concat(Enumerable.Range(0, 50000).Select(i => (byte)(i * 7))).ToArray();
			File.WriteAllBytes(photo, bytes);
			// ChooseFile and ActionSheetHandler are static, so they stay in force until another
			// test replaces or clears them.
			Plugin.Media.CrossMedia.ChooseFile = _ => photo;
			// The sheet answers Gallery whenever that option is offered, and otherwise picks its
			// cancel choice.
			Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
				Task.FromResult(buttons.Contains("Gallery") ? "Gallery" : cancel);
			// The bytes are returned so callers can compare them with what the server stores.
			return bytes;
		}

		static void PostItem(AppHarness app, string title, string description)
		{
			app.Tap("Button Post Item");
			Assert.True(app.WaitFor(() => app.Current is SocialLearningPost && app.Screen.Contains("Food Safety}")), app.Screen);
			app.Tap("Entry Title", title);
			app.Tap("Picker Category", "Food Safety");
			// A null description turns this into a photo post: no text is entered and an image is
			// selected instead.
			if (description != null)
				app.Tap("Editor", description);
			else
			{
				app.Tap("Button Select Image");
				Assert.True(app.WaitForText("Image Selected"), app.Screen);
			}
			// TapNth taps the element labelled Post Item at index 0, the first one on the form.
			Screens.TapNth(app, "Button Post Item", 0);
		}

		[Fact]
		public void ReadAPost_LikeIt_AndComment()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Social Learning");
				Assert.True(app.WaitForText("Item Greeting guests"), app.Screen);
				Assert.Contains("Item Labelling the fridge", app.Screen);
				// A post still waiting for review must not show in a learner's list.
				Assert.DoesNotContain("Closing checklist", app.Screen);
				// other people's posts are not the learner's to remove
				Assert.DoesNotContain("Action Remove", app.Screen);
				app.Tap("Item Greeting guests");
				Assert.True(app.WaitFor(() => app.Current is SocialLearningView && app.Screen.Contains("1 like")), app.Screen);
				app.Tap("Button Like");
				Assert.True(app.WaitFor(() => app.Screen.Contains("Button Liked") && app.Screen.Contains("2 likes")), app.Screen);
				// the comment box is the last editor (the post's description shows in the first)
				var box = app.Screen.Split('\n').Last(l => l.Contains("Editor : "));
				// Command takes the element index followed by text, which types the text into that
				// editor.
				app.Command(System.Text.RegularExpressions.Regex.Match(box, @"^\[(\d+)\]").Groups[1].Value + " Works every time");
				app.Tap("Button Submit Comment");
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM User_Upload_Comments WHERE UserUploadId = 11702 AND Comment = 'Works every time' AND Create_Id = 200001") == 1));
				// the comment shows under the post at once, and the box is empty for the next one
				Assert.True(app.WaitFor(() => app.Screen.Split('\n').Any(l => l.Trim() == "Works every time")), app.Screen);
				// After submitting, the box's line ends at "Editor : ", meaning the box is empty.
				Assert.EndsWith("Editor : ", app.Screen.Split('\n').Last(l => l.Contains("Editor : ")));
				// the learner edits it (its options are the last tap), then adds another: that one is new and the edited one stays
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => Task.FromResult("Edit Comment");
				// The last BoxView tap is the newest comment's options. The sheet handler set
				// above answers Edit Comment.
				app.Command(System.Text.RegularExpressions.Regex.Match(app.Screen.Split('\n').Last(l => l.Contains("Tap: BoxView")), @"^\[(\d+)\]").Groups[1].Value);
				app.Command(System.Text.RegularExpressions.Regex.Match(box, @"^\[(\d+)\]").Groups[1].Value + " Works every time, truly");
				app.Tap("Button Submit Comment");
				Assert.True(app.WaitFor(() => app.Screen.Split('\n').Any(l => l.Trim() == "Works every time, truly")), app.Screen);
				app.Command(System.Text.RegularExpressions.Regex.Match(box, @"^\[(\d+)\]").Groups[1].Value + " Smiles too");
				app.Tap("Button Submit Comment");
				// Two rows by this author are expected: the edited comment and the new one, not
				// three.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM User_Upload_Comments WHERE UserUploadId = 11702 AND Create_Id = 200001") == 2), app.Screen);
				// The edit replaced the text of the first comment rather than adding a row with
				// the new text.
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM User_Upload_Comments WHERE UserUploadId = 11702 AND Comment = 'Works every time, truly'"));

				// the server kept the like and the comment: the post opened again shows them
				Program.Command("back");
				Assert.True(app.WaitFor(() => app.Current is SocialLearning && app.Screen.Contains("Item Greeting guests")), app.Screen);
				// the list takes no taps while it loads its next page
				Assert.True(app.WaitFor(() => { if (app.Current is SocialLearning && app.Screen.Contains("Item Greeting guests")) app.Tap("Item Greeting guests"); return app.Current is SocialLearningView; }), app.Screen);
				// The reopened post must show the like and the comment saved earlier.
				Assert.True(app.WaitFor(() => app.Screen.Contains("Button Liked") && app.Screen.Contains("Works every time")), app.Screen);
				Assert.Contains("2 likes", app.Screen);
			}
		}

		[Fact]
		public void LiveList_OfAnOrganisationWithoutCategories_ShowsThePosts()
		{
			using (var app = new AppHarness())
			{
				// The configuration rows with this key are deleted before sign-in, so the list
				// loads without them.
				app.Scalar("DELETE FROM Generic_Configuration WHERE Generic_Configuration_Key_Id = 662");
				Screens.OpenTile(app, "learner", "learner1", "Social Learning");
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item Greeting guests") && app.Screen.Contains("Item Labelling the fridge")), app.Screen);
			}
		}

		[Fact]
		public void ShareAPhotoPost_ItIsStoredAndWaitsForReview()
		{
			using (var app = new AppHarness())
			{
				var photo = PickPhoto(app, "fridge.jpg");
				Screens.OpenTile(app, "learner", "learner1", "Social Learning");
				Assert.True(app.WaitForText("Item Greeting guests"), app.Screen);
				PostItem(app, "Fridge temperatures", null);
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Upload Complete: Your post has been submitted for approval.")), app.Screen + string.Join("\n", app.Alerts));
				// The pending photo post is found by title, author, category, a jpg file type and
				// Approved = 0. The cast assumes the id comes back as a long.
				var id = (long)app.Scalar("SELECT Id FROM User_Uploads WHERE Title = 'Fridge temperatures' AND MultiUserId = 200001 AND Category = 'Food Safety' AND FileType = 'jpg' AND Approved = 0");
				// The blob is named after the post id plus ".jpg" and must hold the exact picked
				// bytes.
				Assert.Equal(photo, (byte[])app.Scalar("SELECT Content FROM Blobs WHERE Container = 'social' AND File_Name = '" + id + ".jpg'"));
				Assert.True(app.WaitFor(() => app.Current is SocialLearning), app.Screen);
				// The post is pending, so it must not appear in the live list after posting.
				Assert.DoesNotContain("Fridge temperatures", app.Screen);

				// a PNG from the gallery has no EXIF orientation to read: it is posted as it is
				var png = PickPhoto(app, "chart.png", 0x89, (byte)'P', (byte)'N', (byte)'G');
				PostItem(app, "Fridge chart", null);
				// The first upload's alert is still in the list, so the wait looks for two
				// identical alerts.
				Assert.True(app.WaitFor(() => app.Alerts.Count(a => a == "Upload Complete: Your post has been submitted for approval.") == 2), app.Screen + string.Join("\n", app.Alerts));
				id = (long)app.Scalar("SELECT Id FROM User_Uploads WHERE Title = 'Fridge chart' AND FileType = 'png' AND Approved = 0");
				Assert.Equal(png, (byte[])app.Scalar("SELECT Content FROM Blobs WHERE Container = 'social' AND File_Name = '" + id + ".png'"));
				// Clears the static picker answer so later tests do not reuse this file.
				Plugin.Media.CrossMedia.ChooseFile = null;
			}
		}

		[Fact]
		public void AReviewerApprovesAPendingPost_ItGoesLive()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "admin", "admin1", "Social Learning");
				Assert.True(app.WaitForText("Tap: PENDING"), app.Screen);
				app.Tap("Tap: PENDING");
				Assert.True(app.WaitForText("Item Closing checklist"), app.Screen);
				app.Tap("Item Closing checklist");
				Assert.True(app.WaitFor(() => app.Current is SocialLearningView && app.Screen.Contains("Button Approve")), app.Screen);
				app.Tap("Button Approve");
				Assert.True(app.WaitFor(() => app.Current is SocialLearning), app.Screen);
				Assert.Contains("Approve Post: Are you sure you want to approve this post?", app.Alerts);
				// The post must be approved, not rejected, with CheckedById set to the expected
				// id.
				Assert.Equal(200006L, app.Scalar("SELECT CheckedById FROM User_Uploads WHERE Id = 11703 AND Approved = 1 AND Rejected = 0"));
				// The approved post must now appear in the live list alongside the existing ones.
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item Closing checklist") && app.Screen.Contains("Item Greeting guests")), app.Screen);
			}
		}

		[Fact]
		public void Review_OnlyAReviewerSeesPendingPosts_ARejectedPostNeverGoesLive()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Social Learning");
				Assert.True(app.WaitForText("Item Greeting guests"), app.Screen);
				// Settle lets the list finish loading before the absence check, so it cannot pass
				// simply because the list has not loaded yet.
				app.Settle();
				Assert.DoesNotContain("PENDING", app.Screen);
				Screens.LogOut(app);

				Screens.OpenTile(app, "admin", "admin1", "Social Learning");
				Assert.True(app.WaitForText("Tap: PENDING"), app.Screen);
				app.Tap("Tap: PENDING");
				Assert.True(app.WaitForText("Item Closing checklist"), app.Screen);
				app.Tap("Action Reject");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Rejected: Post has been rejected.")), string.Join("\n", app.Alerts));
				// Rejecting sets Rejected to 1 and leaves Approved at 0.
				Assert.Equal(1L, app.Scalar("SELECT Rejected FROM User_Uploads WHERE Id = 11703 AND Approved = 0"));

				// neither live nor pending any more
				Program.Command("back");
				Assert.True(app.WaitForMenu());
				app.Tap("Tap: Social Learning");
				Assert.True(app.WaitForText("Item Greeting guests"), app.Screen);
				app.Settle();
				Assert.DoesNotContain("Closing checklist", app.Screen);
				Assert.DoesNotContain("PENDING", app.Screen);
			}
		}

		[Fact]
		public void Share_WhereTheOrganisationPublishesDirectly_APostGoesLiveAtOnce()
		{
			using (var app = new AppHarness())
			{
				// A configuration row is inserted before sign-in so this organisation publishes
				// posts directly.
				app.Scalar("INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Create_Date, Amend_Date) " +
					"VALUES (109897, 1, 222, '1', '2024-01-01T00:00:00', '2024-01-01T00:00:00')");
				Screens.OpenTile(app, "learner", "learner1", "Social Learning");
				Assert.True(app.WaitForText("Item Greeting guests"), app.Screen);
				PostItem(app, "Hot holding", "Keep it above 63 degrees");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Upload Complete: Your post has been submitted.")), app.Screen + string.Join("\n", app.Alerts));
				Assert.True(app.WaitFor(() => app.Current is SocialLearning && app.Screen.Contains("Item Hot holding")), app.Screen);
				// A post with only a description is stored with FileType 'text' and is approved at
				// once.
				Assert.Equal(1L, app.Scalar("SELECT Approved FROM User_Uploads WHERE Title = 'Hot holding' AND FileType = 'text'"));

				// the author removes their own post
				var lines = app.Screen.Split('\n').ToList();
				// The Remove action must be on the line right after the author's post, and the
				// next check finds it only once in the list.
				Assert.Contains("Action Remove", lines[lines.FindIndex(l => l.Contains("Item Hot holding")) + 1]);
				Assert.Single(lines, l => l.Contains("Action Remove"));
				app.Tap("Action Remove");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Notice: Post has been removed successfully!")), string.Join("\n", app.Alerts));
				// Removing archives the post's row.
				Assert.Equal(1L, app.Scalar("SELECT Archived FROM User_Uploads WHERE Title = 'Hot holding'"));
			}
		}
	}
}

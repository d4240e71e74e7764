/*
 * Tests for the learning area: courses in the browser or in-app viewer, the bookshelf and its
 * search, videos and playlists, how-to video uploads by an administrator, and career pathways.
 * Each test signs in through SignedIn and opens a menu tile through OpenTile. Links to the browser
 * are detected through Device.OpenedUris and files through Launcher.Opened, both by comparing
 * counts before and after a tap. Brand options are switched on mid-test by casting the menu's data
 * manager options, and static handlers such as the action sheet answer are replaced for the rest
 * of the run.
 */
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class LearningTests
	{
		/// <summary>
		/// Internal so other test classes in the assembly can reuse it. It fails straight away,
		/// with the screen and alerts, if the menu does not appear.
		/// </summary>
		internal static AppHarness SignedIn(string user, string password)
		{
			var app = new AppHarness();
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			return app;
		}

		internal static void OpenTile(AppHarness app, string tile)
		{
			// The wait polls until the tile's tap target is rendered.
			Assert.True(app.WaitForText("Tap: " + tile), app.Screen);
			// The predicate never holds, so this simply waits out the limit of 1 as a pause before
			// tapping.
			app.WaitFor(() => false, 1);
			app.Tap("Tap: " + tile);
		}

		static void Back(AppHarness app)
		{
			// Runs pending device work right after the back command so the previous page is in
			// place before the next wait begins.
			LanlaLia.Host.Program.Command("back");
			Device.RunPending();
		}

		[Fact]
		public void Courses_LaunchACourseInTheBrowser_AndAGroupedOneInTheViewer_WhichRefreshesCoursesOnClose()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenTile(app, "Courses");
				Assert.True(app.WaitFor(() => app.Current is Courses && app.Screen.Contains("Tap: Allergen Awareness")), app.Screen + string.Join("\n", app.Alerts));
				Assert.DoesNotContain("House Rules", app.Screen);

				int opened = Device.OpenedUris.Count;
				app.Tap("Tap: Allergen Awareness");
				Assert.True(app.WaitFor(() => Device.OpenedUris.Count > opened), app.Screen);
				// The SSO value must be 36 characters of lowercase hex digits and hyphens, the
				// layout of a GUID.
				Assert.Matches("^https://course.learning.example/\\?SSO=[0-9a-f-]{36}$", Device.OpenedUris.Last().ToString());

				// A grouped course opens a list page instead of launching anything.
				app.Tap("Tap: Kitchen Induction");
				Assert.True(app.WaitFor(() => app.Current is CoursesGrouped && app.Screen.Contains("House Rules")), app.Screen);
				app.Tap("House Rules");
				Assert.True(app.WaitFor(() => app.Current is CourseViewer), app.Screen);
				// The viewer's web view must hold a URL source, so the cast fails the test if it
				// holds anything else.
				var source = (UrlWebViewSource)((CourseViewer)app.Current).wv_WebView.Source;
				Assert.StartsWith("https://customcourse.learning.example/?sso=", source.Url);

				// Two backs leave the viewer and then the grouped list. The wait then checks that
				// the course list is current again.
				Back(app);
				Back(app);
				Assert.True(app.WaitFor(() => app.Current is Courses && app.Screen.Contains("Tap: Allergen Awareness")), app.Screen);
			}
		}
	
		[Fact]
		public void Bookshelf_BrowseSearchAndOpen()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenTile(app, "Bookshelf");
				Assert.True(app.WaitFor(() => app.Current is Bookshelf && app.Screen.Contains("Tap: Industry Resources")), app.Screen + string.Join("\n", app.Alerts));
				app.Tap("Tap: Industry Resources");
				Assert.True(app.WaitForText("Tap: Food Standards Guidance"), app.Screen);
				int opened = Xamarin.Essentials.Launcher.Opened.Count;
				app.Tap("Tap: Allergen Guide");
				Assert.True(app.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Count > opened), app.Screen);
				var pdf = Xamarin.Essentials.Launcher.Opened.Last().AbsoluteUri;
				Assert.Contains("/blob/resources/9001_Allergen%20Guide.pdf?", pdf);
				// The downloaded body must begin with %PDF, the start of a PDF file.
				Assert.StartsWith("%PDF", new System.Net.Http.HttpClient().GetStringAsync(pdf).Result);

				app.Tap("Entry Search", "fire");
				// The search narrows the list to a single item, shown by its "1 items" count
				// label.
				Assert.True(app.WaitFor(() => app.Screen.Contains("1 items")), app.Screen);
				Assert.Contains("Tap: Fire Safety Checklist", app.Screen);
				Assert.DoesNotContain("Tap: Allergen Guide", app.Screen);
			}
		}

		[Fact]
		public void Videos_Watch()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenTile(app, "Videos");
				Assert.True(app.WaitFor(() => app.Current is Videos && app.Screen.Contains("Tap: Knife Skills")), app.Screen + string.Join("\n", app.Alerts));
				app.Tap("Tap: Knife Skills");
				Assert.True(app.WaitFor(() => app.Current is VideoPlayer), app.Screen);
				var player = (VideoPlayer)app.Current;
				var video = (UrlWebViewSource)((WebView)player.Content).Source;
				Assert.Contains("/blob/resources/9201_Knife%20Skills.mp4?", video.Url);
				Back(app);
				Assert.True(app.WaitFor(() => app.Current is Videos), app.Screen);
				// The player page must drop its content when left, so its web view is released.
				Assert.Null(player.Content);

				app.Tap("Tap: Playlists");
				Assert.True(app.WaitForText("Kitchen Basics"), app.Screen);
				app.Tap("Kitchen Basics");
				Assert.True(app.WaitFor(() => app.Current is VideosPlaylistItems && app.Screen.Contains("Hand Washing")), app.Screen);

				// A brand that offers downloads: the video is saved on the phone
				((Bravatec.Xamarin.Shell.Options)Bravatec.Xamarin.Forms.Menu.Menu.DataManager.Options).ShowDownloadButton = true;
				// This handler answers every action sheet with Download for the rest of the run,
				// not just the next one.
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) => System.Threading.Tasks.Task.FromResult("Download");
				app.Tap("Tap: Hand Washing");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("successfully been saved"))), app.Screen + string.Join("\n", app.Alerts));
				var saved = System.IO.Directory.GetFiles(app.DataFolder, "HandWashing.mp4", System.IO.SearchOption.AllDirectories);
				Assert.Single(saved);
				// The saved file must be exactly 32 bytes long.
				Assert.Equal(32, new System.IO.FileInfo(saved[0]).Length);
			}
		}
	
		[Fact]
		public void HowToVideo_AnAdminUploadsAVideoFromThePhone_TheServerStoresTheFile()
		{
			// A GUID in "N" format keeps the temp file name unique. Its 100000 bytes come from a
			// Random seeded with 8, so they are the same on every run. The finally block deletes
			// the file whatever the outcome.
			var video = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "i8-plating-" + System.Guid.NewGuid().ToString("N") + ".mp4");
			var bytes = new byte[100000];
			new System.Random(8).NextBytes(bytes);
			System.IO.File.WriteAllBytes(video, bytes);
			try
			{
				using (var app = SignedIn("admin", "admin1"))
				{
					// A brand that lets its administrators upload how-to videos
					((Bravatec.Xamarin.Shell.Options)Bravatec.Xamarin.Forms.Menu.Menu.DataManager.Options).VideoAdminUploader = true;
					OpenTile(app, "Videos");
					Assert.True(app.WaitFor(() => app.Current is Videos && app.Screen.Contains("Upload Video")), app.Screen + string.Join("\n", app.Alerts));
					// The upload steps are shared by a valid upload and an empty one. Each run
					// starts from the Videos page.
					void Upload(string title)
					{
						app.Tap("Upload Video");
						Assert.True(app.WaitFor(() => app.Current is HowToVideoUpload), app.Screen);
						app.Tap("Entry Title", title);

						// The phone's video picker asks which file to hand back
						typeof(LanlaLia.Host.Program).GetField("input", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
							.SetValue(null, new System.IO.StringReader(video + "\n"));
						app.Tap("Select Video");
						Assert.True(app.WaitForText("Button Upload"), app.Screen);
						app.Tap("Button Upload");
					}
					Upload("Plating Up");
					Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Upload Complete"))), app.Screen + string.Join("\n", app.Alerts));

					// Ended IS NOT NULL picks only an upload that has finished.
					var file = (string)app.Scalar("SELECT File_Name FROM HowTo_Uploads WHERE Title = 'Plating Up' AND Ended IS NOT NULL");
					// The stored name must be digits followed by .mp4, never the title.
					Assert.Matches("^\\d+\\.mp4$", file);
					// The file fetched from the server's howto blob route must match the uploaded
					// bytes exactly.
					Assert.Equal(bytes, new System.Net.Http.HttpClient().GetByteArrayAsync(app.ServerUrl + "/blob/howto/" + file).Result);

					// an empty video has no part for the server to store: the upload is told as failed
					System.IO.File.WriteAllBytes(video, new byte[0]);
					// The first upload must have returned to Videos before Upload taps its button
					// again.
					Assert.True(app.WaitFor(() => app.Current is Videos), app.Screen);
					Upload("Empty");
					Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.StartsWith("Upload Failed")) && app.Current is Videos), app.Screen + string.Join("\n", app.Alerts));
				}
			}
			finally
			{
				System.IO.File.Delete(video);
			}
		}

		[Fact]
		public void CareerPathway_FromTheMenu_ListsTheOrganisationsPathways()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenTile(app, "Career Pathway");
				Assert.True(app.WaitFor(() => app.Current is PathwayMenu && app.Screen.Contains("Kitchen Team Pathway")), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Front of House Pathway", app.Screen);
			}
		}
	}
}

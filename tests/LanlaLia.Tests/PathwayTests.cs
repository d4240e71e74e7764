/*
 * Tests the career pathway screens: areas that stay locked until the area they depend on is done,
 * items that open a document, a video or another page, and the congratulation for a finished
 * phase. SignedIn and OpenTile come from LearningTests through the static using. Progress is
 * checked two ways: through the screens after a resource is opened, and through rows read with
 * app.Scalar or seeded before sign-in so a test starts from a stored state. TapAt and Back are
 * small local steps, and OpenKitchenTeam takes a test from the menu into one folder and past its
 * popup.
 */
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;
using static LanlaLia.Tests.LearningTests;

namespace LanlaLia.Tests
{
	public class PathwayTests
	{
		/// <summary>
		/// Taps the first numbered element at or after the line showing the text (a tile's tappable box follows its label)
		/// </summary>
		static void TapAt(AppHarness app, string text)
		{
			// For example, if a label line "Kitchen Team Pathway" is followed by "[7] Tap: Frame",
			// the method sends 7. Skip(at) keeps the label's own line, so a label that is itself
			// numbered is tapped directly. First throws if no numbered line follows.
			var lines = app.Screen.Split('\n').ToList();
			int at = lines.FindIndex(l => l.Contains(text));
			Assert.True(at >= 0, "No \"" + text + "\" on the screen:\n" + app.Screen);
			var line = lines.Skip(at).First(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\[\d+\]"));
			// Sent through app.Command and, unlike Back, without running pending device work
			// afterwards.
			app.Command(System.Text.RegularExpressions.Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
		}

		static void Back(AppHarness app)
		{
			LanlaLia.Host.Program.Command("back");
			Device.RunPending();
		}

		/// <summary>
		/// From the menu into the Kitchen Team folder of the Kitchen Team Pathway, past its welcome message
		/// </summary>
		static void OpenKitchenTeam(AppHarness app)
		{
			OpenTile(app, "Career Pathway");
			Assert.True(app.WaitFor(() => app.Current is PathwayMenu && app.Screen.Contains("Kitchen Team Pathway")), app.Screen + string.Join("\n", app.Alerts));
			TapAt(app, "Kitchen Team Pathway");
			// HEAD CHEF is awaited as the sign that the pathway's folders are drawn before KITCHEN
			// TEAM is tapped.
			Assert.True(app.WaitForText("Tap: HEAD CHEF"), app.Screen + string.Join("\n", app.Alerts));
			app.Tap("Tap: KITCHEN TEAM");
			// Entering the folder raises a popup page, and OK must be tapped to reach the folder's
			// areas.
			Assert.True(app.WaitFor(() => app.Current is CustomisedPopUp), app.Screen + string.Join("\n", app.Alerts));
			Assert.Contains("Welcome to the Kitchen Team Pathway", app.Screen);
			app.Tap("Button OK");
			Assert.True(app.WaitForText("Tap: KNIFE SKILLS"), app.Screen);
		}

		[Fact]
		public void CareerPathway_ReadTheItemsOfAnArea_CongratulatesOnThePhaseAndStoresIt()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				// A brand that congratulates on a finished phase (LanlaLia's settings leave it off)
				((Bravatec.Xamarin.Shell.Options)Bravatec.Xamarin.Forms.Menu.Menu.DataManager.Options).ShowCongratsPathway = true;
				OpenKitchenTeam(app);
				app.Tap("Tap: FOOD SAFETY");
				Assert.True(app.WaitFor(() => app.Current is PathwayCarousel && app.Screen.Contains("Read the Allergen Guide")), app.Screen);
				// only the folder's own item, not those of Knife Skills or the Head Chef's Menu Planning
				Assert.DoesNotContain("Watch Knife Skills", app.Screen);
				Assert.DoesNotContain("Watch Hand Washing", app.Screen);

				// Opening the guide hands a URI to the device; the count taken first lets the wait
				// spot that new entry.
				int opened = Device.OpenedUris.Count;
				app.Tap("Tap: Read the Allergen Guide");
				Assert.True(app.WaitFor(() => Device.OpenedUris.Count > opened), app.Screen + string.Join("\n", app.Alerts));
				// The downloaded content starts with the %PDF signature, so the served file is a
				// PDF.
				Assert.StartsWith("%PDF", new System.Net.Http.HttpClient().GetStringAsync(Device.OpenedUris.Last()).Result);
				// The view must be stored exactly once for this user and resource.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Resource_Views WHERE MultiUserId = 200001 AND ResourceId = 9001") == 1));
				// There is no congratulation yet; it comes only when the area is opened again
				// after its items have been read.
				Assert.DoesNotContain(app.Alerts, a => a.StartsWith("Congratulations"));

				Back(app);
				Assert.True(app.WaitForText("Tap: FOOD SAFETY"), app.Screen);
				app.Tap("Tap: FOOD SAFETY");
				Assert.True(app.WaitFor(() => app.Current is Congratulations), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("completing the Kitchen Team phase of the Kitchen Team Pathway pathway!", app.Screen);
				// The finished phase is stored as a Generic_Link row; the wait allows for the
				// write to finish after the page appears.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Generic_Link WHERE Generic_Configuration_Key_Id = 458 AND Object_Id = 411 AND Link_Id = 200001") == 1));
			}
		}

		[Fact]
		public void CareerPathway_AnAreaStaysLockedUntilTheAreaItDependsOnIsDone()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenKitchenTeam(app);
				app.Tap("Tap: KNIFE SKILLS");
				// The dependent area raises a Locked alert that names the area it waits on, and it
				// does not open.
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Locked: This item is dependent on you completing the Food Safety item")), string.Join("\n", app.Alerts));
				Assert.IsNotType<PathwayCarousel>(app.Current);

				app.Tap("Tap: FOOD SAFETY");
				Assert.True(app.WaitForText("Tap: Read the Allergen Guide"), app.Screen);
				int opened = Device.OpenedUris.Count;
				app.Tap("Tap: Read the Allergen Guide");
				Assert.True(app.WaitFor(() => Device.OpenedUris.Count > opened), app.Screen + string.Join("\n", app.Alerts));
				Back(app);
				Assert.True(app.WaitForText("Tap: KNIFE SKILLS"), app.Screen);
				app.Tap("Tap: KNIFE SKILLS");
				Assert.True(app.WaitFor(() => app.Current is PathwayCarousel && app.Screen.Contains("Watch Knife Skills")), app.Screen + string.Join("\n", app.Alerts));
				// Assert.Single shows that the second tap raised no further Locked alert, since
				// the first one is still in the list.
				Assert.Single(app.Alerts, a => a.StartsWith("Locked"));

				// the video plays from the address the storage gave, as it gave it
				app.Tap("Tap: Watch Knife Skills");
				// The video page takes the area's name as its title and shows a web view.
				Assert.True(app.WaitFor(() => app.Current.Title == "Knife Skills" && app.Screen.Contains("Web page")), app.Screen);
				var video = (UrlWebViewSource)Screens.Tree(app.Current).OfType<WebView>().First().Source;
				// The video fetched from the web view's Url, exactly as given, must be 32 bytes
				// long.
				Assert.Equal(32, new System.Net.Http.HttpClient().GetByteArrayAsync(video.Url).Result.Length);
			}
		}

		[Fact]
		public void CareerPathway_APhaseAlreadyStoredAsDone_IsNotCongratulatedAgain_AndTheMessageFollowsProgress()
		{
			using (var app = new AppHarness())
			{
				// Yesterday the learner read the Food Safety guide and finished the Kitchen Team phase; the workshop was passed earlier
				app.Scalar("INSERT INTO Resource_Views (MultiUserId, ResourceId, Viewed_Date) VALUES (200001, 9001, '2026-01-01T09:00:00');" +
					"UPDATE EventBookings SET Passed = 1 WHERE EventBookingId = 504;" +
					"INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Create_Date) " +
					"VALUES (411, 32, 200001, 2, 458, '2026-01-01T09:00:00')");
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu(), app.Screen);
				((Bravatec.Xamarin.Shell.Options)Bravatec.Xamarin.Forms.Menu.Menu.DataManager.Options).ShowCongratsPathway = true;

				OpenTile(app, "Career Pathway");
				Assert.True(app.WaitFor(() => app.Current is PathwayMenu && app.Screen.Contains("Kitchen Team Pathway")), app.Screen);
				TapAt(app, "Kitchen Team Pathway");
				Assert.True(app.WaitForText("Tap: HEAD CHEF"), app.Screen);
				app.Tap("Tap: KITCHEN TEAM");
				Assert.True(app.WaitFor(() => app.Current is CustomisedPopUp), app.Screen);
				// With progress already made, the popup shows a progress message instead of the
				// welcome.
				Assert.Contains("Halfway there", app.Screen);
				app.Tap("Button OK");
				Assert.True(app.WaitForText("Tap: FOOD SAFETY"), app.Screen);
				app.Tap("Tap: FOOD SAFETY");
				Assert.True(app.WaitFor(() => app.Current is PathwayCarousel && app.Screen.Contains("Read the Allergen Guide")), app.Screen);
				// WaitFor returning false after its timeout of 4 means no congratulation page
				// appeared for the phase that was already stored.
				Assert.False(app.WaitFor(() => app.Current is Congratulations, 4), app.Screen);

				// the areas' other items: the workshop, with dates to come, opens the events; the review is the learner's own
				Back(app);
				app.Tap("Tap: WORKSHOPS");
				Assert.True(app.WaitFor(() => app.Current is PathwayCarousel && app.Screen.Contains("Tap: Attend the Food Safety Workshop")), app.Screen);
				app.Tap("Tap: Attend the Food Safety Workshop");
				Assert.True(app.WaitFor(() => app.Current is Events), app.Screen + string.Join("\n", app.Alerts));
				// Two backs: from Events to the carousel, then from the carousel to the folder's
				// areas.
				Back(app);
				Back(app);
				app.Tap("Tap: REVIEWS");
				// The review item shows both its year and its status.
				Assert.True(app.WaitForText("Tap: Annual Review 2024 - Awaiting Employee"), app.Screen + string.Join("\n", app.Alerts));
			}
		}

		[Fact]
		public void CareerPathway_APathwayOfCategories_OpensACategorysItems()
		{
			using (var app = SignedIn("learner", "learner1"))
			{
				OpenTile(app, "Career Pathway");
				Assert.True(app.WaitFor(() => app.Current is PathwayMenu && app.Screen.Contains("Front of House Pathway")), app.Screen + string.Join("\n", app.Alerts));
				TapAt(app, "Front of House Pathway");
				Assert.True(app.WaitForText("HEALTH AND SAFETY"), app.Screen + string.Join("\n", app.Alerts));
				// TapAt is used because the category label is followed by its tappable box rather
				// than being tapped by name.
				TapAt(app, "HEALTH AND SAFETY");
				Assert.True(app.WaitFor(() => app.Current is PathwayCarousel && app.Screen.Contains("Fire Safety Checklist")), app.Screen + string.Join("\n", app.Alerts));
				Assert.DoesNotContain("Food Standards Guidance", app.Screen);
			}
		}
	}
}

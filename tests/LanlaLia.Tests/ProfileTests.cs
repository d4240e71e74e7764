/*
 * Tests for a user's profile and rotas: showing a badge, editing the bio and keeping it on the
 * server, opening a colleague's profile, the user's own and team rotas, and uploading a profile
 * photo. Sign-in and opening a tile go through Screens.OpenTile with credentials and a tile name.
 * The photo test reuses SocialTests.PickPhoto to prepare the picked file.
 */
using System.Linq;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void MyProfile_ShowsMyBadge_AndKeepsTheBioIWrite()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "User Profile");
				Assert.True(app.WaitFor(() => app.Screen.Contains("Tap: Food Safety Star") && app.Screen.Contains("Lucy Learner")), app.Screen);
				// Tapping the SvgCachedImage on the profile opens the bio editor.
				app.Tap("Tap: SvgCachedImage");
				Assert.True(app.WaitFor(() => app.Current is UserProfileEditBio), app.Screen);
				app.Tap("Editor", "I love baking bread");
				app.Tap("Button Save");
				Assert.True(app.WaitFor(() => app.Current is UserProfile && app.Screen.Contains("I love baking bread")), app.Screen + string.Join("\n", app.Alerts));

				// the bio came from the server when the profile opens again
				Program.Command("back");
				// Leaving and reopening the profile makes it load again, so the bio seen next has
				// come back from the server.
				Assert.True(app.WaitForMenu());
				app.Tap("Tap: User Profile");
				Assert.True(app.WaitFor(() => app.Current is UserProfile && app.Screen.Contains("I love baking bread")), app.Screen);

				// a change the server refuses (the session expired) is not told as saved
				app.Tap("Tap: SvgCachedImage");
				Assert.True(app.WaitFor(() => app.Current is UserProfileEditBio), app.Screen);
				app.Tap("Editor", "I love baking cakes");
				// Sessions are expired after typing but before saving, so the save request itself
				// is the one refused.
				app.ExpireSessions();
				app.Tap("Button Save");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains(app.Alerts, a => a.Contains("session expired"));
				// Exactly one success alert is allowed: the earlier save's. The refused save must
				// add none.
				Assert.Single(app.Alerts, a => a.Contains("Saved bio successfully"));
			}
		}

		[Fact]
		public void AColleaguesProfile_FromTheNewsLikes()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "User Profile");
				Assert.True(app.WaitForText("Tap: Food Safety Star"), app.Screen);
				Program.Command("back");
				Assert.True(app.WaitForMenu());
				var dm = (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
				// A profile page for another user id is pushed straight onto the navigation stack
				// with the shared data manager, bypassing any tap.
				app.Current.Navigation.PushAsync(new UserProfile(dm, 200002));
				Assert.True(app.WaitFor(() => app.Screen.Contains("Mark Manager") && app.Screen.Contains("Bio")), app.Screen);
				// The badge belongs to the signed-in user and must not show on this colleague's
				// profile.
				Assert.DoesNotContain("Food Safety Star", app.Screen);
			}
		}

		[Fact]
		public void MyRota_ShowsMyShiftsOfTheWeek()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Rotas");
				// Dates are formatted as "ddd dd MMM" in the current culture, matching the rota's
				// line text.
				var today = System.DateTime.Now.ToString("ddd dd MMM");
				var tomorrow = System.DateTime.Now.AddDays(1).ToString("ddd dd MMM");
				Assert.True(app.WaitForText(today + " - 09:00 till 13:00"), app.Screen);
				// On a Sunday the next day's shift is not checked, since tomorrow falls in the
				// next week.
				if (System.DateTime.Now.DayOfWeek != System.DayOfWeek.Sunday)
					Assert.Contains(tomorrow + " - 14:00 till 20:00", app.Screen);
				// The 08:00 till 16:00 shift is another person's: it appears in the team rota but
				// must not appear in the user's own.
				Assert.DoesNotContain("08:00 till 16:00", app.Screen);
			}
		}

		[Fact]
		public void MyProfilePhoto_IsUploaded_AndServedBack()
		{
			using (var app = new AppHarness())
			{
				var photo = SocialTests.PickPhoto(app, "me.jpg");
				Screens.OpenTile(app, "learner", "learner1", "User Profile");
				Assert.True(app.WaitForText("Lucy Learner"), app.Screen);
				app.Tap("Tap: ImageCircle");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Notice: Profile picture has been updated successfully!")), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains("Change Profile Picture?: Do you wish to change your profile picture?", app.Alerts);
				// ChooseFile is static, so it is reset to null and later tests do not pick up this
				// photo.
				Plugin.Media.CrossMedia.ChooseFile = null;

				// the profile opened again shows the new photo, fetched from where the server serves it
				Program.Command("back");
				Assert.True(app.WaitForMenu());
				app.Tap("Tap: User Profile");
				System.Uri shown = null;
				// The lambda assigns the found Uri to shown while it polls. The `as` cast gives
				// null for any source that is not a UriImageSource, so the wait continues until a
				// Uri is set.
				Assert.True(app.WaitFor(() => (shown = (Screens.Tree(app.Current).OfType<Bravatec.Xamarin.Forms.ImageCircle>().First().Source as UriImageSource)?.Uri) != null), app.Screen);
				using (var http = new System.Net.Http.HttpClient())
					Assert.Equal(photo, http.GetByteArrayAsync(shown).Result);
				// The upload status must be stored as a configuration value for this user.
				Assert.Equal("Upload Complete", app.Scalar("SELECT Value FROM Generic_Configuration WHERE Parent_Id = 200001 AND Generic_Configuration_Table_Id = 2 AND Generic_Configuration_Key_Id = 167"));
			}
		}

		[Fact]
		public void MyTeamsRota_ShowsWhoElseWorksThatDay_AndOpensTheirProfile()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "Rotas");
				var today = System.DateTime.Now.ToString("ddd dd MMM");
				Assert.True(app.WaitForText("Tap: " + today + " - 09:00 till 13:00"), app.Screen);
				app.Tap("Tap: " + today);
				Assert.True(app.WaitForText("Tap: Sam Staff - 08:00 till 16:00"), app.Screen);
				Assert.DoesNotContain("Mark Manager", app.Screen);
				app.AcceptAlerts = false;
				app.Tap("Tap: Sam Staff");
				Assert.True(app.WaitFor(() => app.Current is UserProfile && app.Screen.Contains("Sam Staff")), app.Screen);
			}
		}
	}
}

using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	/// <summary>
	/// The events jobs from the menu's "Events" and "Trainer" tiles. The seed's events are a few days ahead
	/// (Food Safety Workshop +3, Fire Marshal Training +4, First Aid Refresher +5), one Food Safety Workshop 10 days back
	/// </summary>
	public class EventsTests
	{
		static AppHarness SignInAndOpen(string user, string password, string tile)
		{
			var app = new AppHarness();
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen + "\n" + string.Join("\n", app.Alerts));
			Assert.True(app.WaitForText("Tap: " + tile), app.Screen);
			app.Tap("Tap: " + tile);
			return app;
		}

		/// <summary>
		/// The events list shows the current month; the month bar's forward arrow (its second tappable grid) shows the next
		/// </summary>
		static void ShowEventsList(AppHarness app, string eventName)
		{
			Assert.True(app.WaitFor(() => app.Current is Events), app.Screen);
			if (!app.WaitForText(eventName, 10))
			{
				var line = app.Screen.Split('\n').Where(l => Regex.IsMatch(l, @"^\[\d+\]\s*Tap: Grid")).Skip(1).First();
				app.Command(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
				Assert.True(app.WaitForText(eventName), app.Screen);
			}
		}

		/// <summary>
		/// Taps the last list item with the text: the coming one where a past event has the same name
		/// </summary>
		static void OpenEvent(AppHarness app, string eventName)
		{
			ShowEventsList(app, eventName);
			var line = app.Screen.Split('\n').Last(l => Regex.IsMatch(l, @"^\[\d+\]\s*Item ") && l.Contains(eventName));
			app.Command(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
			Assert.True(app.WaitFor(() => app.Current is EventDetails), app.Screen);
			Assert.True(app.WaitForText("Button Documents"), app.Screen);
		}

		[Fact]
		public void Browse_OpensAnEventsDetailsWithItsVenue()
		{
			using (var app = SignInAndOpen("learner", "learner1", "Events"))
			{
				OpenEvent(app, "First Aid Refresher");
				Assert.Contains("Hilltop Hall", app.Screen);
				Assert.Contains("Attendees: 1 / 8", app.Screen);
				Assert.Contains("Practise CPR and the recovery position.", app.Screen);
				Assert.DoesNotContain("Map Unavailable", app.Screen);
			}
		}

		[Fact]
		public void RequestAPlace_WithTheLineManager_ShowsTheRequestSubmitted()
		{
			using (var app = SignInAndOpen("learner", "learner1", "Events"))
			{
				OpenEvent(app, "Food Safety Workshop");
				app.Tap("Button Request a place");
				Assert.True(app.WaitFor(() => app.Current is GenericPopUp), app.Screen);
				Assert.True(app.WaitForText("Entry Search Manager"), app.Screen);
				// a team member's request goes to a site manager above them: the form offers the one it finds
				Assert.True(app.WaitForText("Line Manager: Mark Manager"), app.Screen);
				app.Tap("Entry Search Manager", "Mark");
				Assert.True(app.WaitForText("Item Mr Mark Manager"), app.Screen);
				app.Tap("Item Mr Mark Manager");
				Assert.True(app.WaitForText("Line Manager: Mark Manager"), app.Screen);
				app.Tap("Editor", "Vegetarian lunch please");
				app.Tap("Button Submit");
				OpenEvent(app, "Food Safety Workshop");
				Assert.True(app.WaitForText("Request Submitted"), app.Screen);
				Assert.DoesNotContain("Button Request a place", app.Screen);
				// the manager is told, with the note, in his Messages
				Screens.LogOut(app);
				Screens.OpenTile(app, "manager", "manager1", "Messages");
				Assert.True(app.WaitForText("Food Safety Workshop (ID:401)"), app.Screen);
				app.Tap("Food Safety Workshop (ID:401)");
				Assert.True(app.WaitFor(() => Screens.Html(app.Current).Contains("additional needs: Vegetarian lunch please")), app.Screen);
			}
		}

		[Fact]
		public void RequestAPlace_WhenRequestsGoToTheLineManagers_OffersThoseOfTheSite()
		{
			// key 317 of the organisation, in the test's own database: every place is requested from a line manager (role 260)
			using (var app = new AppHarness())
			{
				app.Scalar("UPDATE Generic_Configuration SET Value = 'Pending System Only' WHERE Parent_Id = 109897 AND Generic_Configuration_Table_Id = 1 AND Generic_Configuration_Key_Id = 317");
				Screens.OpenTile(app, "trainer", "trainer1", "Events");
				OpenEvent(app, "First Aid Refresher");
				app.Tap("Button Request a place");
				Assert.True(app.WaitFor(() => app.Current is GenericPopUp && app.Screen.Contains("Picker : -- Please Select -- {-- Please Select -- | Mark Manager}")), app.Screen);
				app.Tap("Picker :", "Mark Manager");
				app.Tap("Button Submit");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Request sent: Your request has gone to your line manager")), app.Screen + string.Join("\n", app.Alerts));
				Assert.Equal(200002L, app.Scalar("SELECT ManagerMultiUserId FROM EventBookingPending WHERE EventCourseId = 402 AND MultiUserId = 200005"));
			}
		}

		[Fact]
		public void ConfirmAttendance_OnABookedEvent_LeavesOnlyTheCancel()
		{
			using (var app = SignInAndOpen("learner", "learner1", "Events"))
			{
				OpenEvent(app, "First Aid Refresher");
				app.Tap("Button Confirm Attendance");
				// "Return to menu" opens the events list again
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("confirmed a booking for Event 'First Aid Refresher'"))), app.Screen);
				OpenEvent(app, "First Aid Refresher");
				Assert.Contains("Button Cancel Attendance", app.Screen);
				Assert.DoesNotContain("Button Confirm Attendance", app.Screen);
			}
		}

		[Fact]
		public void ConfirmAttendance_TheServerRefuses_IsNotToldAsConfirmed()
		{
			using (var app = SignInAndOpen("learner", "learner1", "Events"))
			{
				OpenEvent(app, "First Aid Refresher");
				app.ExpireSessions();
				app.Tap("Button Confirm Attendance");
				Assert.True(app.WaitFor(() => app.Current is Landing), app.Screen + string.Join("\n", app.Alerts));
				Assert.Contains(app.Alerts, a => a.Contains("session expired"));
				Assert.DoesNotContain(app.Alerts, a => a.Contains("confirmed a booking"));
			}
		}

		[Fact]
		public void CancelAttendance_WithAReason_FreesThePlace()
		{
			using (var app = SignInAndOpen("learner", "learner1", "Events"))
			{
				OpenEvent(app, "Fire Marshal Training");
				Assert.Contains("Attendees: 2 / 6", app.Screen);
				app.Tap("Button Cancel Attendance");
				Assert.True(app.WaitFor(() => app.Current is EventCancel), app.Screen);
				app.Tap("Editor", "Rota clash");
				app.Tap("Button Submit Reason");
				Assert.True(app.WaitForMenu(), app.Screen);
				Assert.Contains(app.Alerts, a => a.Contains("successfully submitted a reason"));
				app.Tap("Tap: Events");
				OpenEvent(app, "Fire Marshal Training");
				Assert.Contains("Attendees: 1 / 6", app.Screen);
				Assert.DoesNotContain("Button Cancel Attendance", app.Screen);
			}
		}

		[Fact]
		public void ApproveARequest_FromTheRequestsTab_BooksTheStaffMember()
		{
			using (var app = SignInAndOpen("manager", "manager1", "Events"))
			{
				ShowEventsList(app, "Food Safety Workshop");
				app.Tap("Tap: REQUESTS");
				Assert.True(app.WaitForText("Item Sam Staff Food Safety Workshop"), app.Screen);
				app.Tap("Action Approve");
				Assert.True(app.WaitForText("Action Cancel"), app.Screen);
				Assert.DoesNotContain("Action Approve", app.Screen);

				// opened again, the approved request is listed once
				Assert.True(app.WaitFor(() => app.Scalar("SELECT ManagerApprovedDate FROM EventBookingPending WHERE Id = 601") != null));
				OpenRequestsAgain(app);
				Assert.True(app.WaitForText("Item Sam Staff Food Safety Workshop"), app.Screen);
				Assert.Single(app.Screen.Split('\n'), l => l.Contains("Item Sam Staff Food Safety Workshop"));
				Assert.Contains("Action Cancel", app.Screen);
			}
		}

		[Fact]
		public void DeclineARequest_FromTheRequestsTab_TakesItOffTheList()
		{
			using (var app = SignInAndOpen("manager", "manager1", "Events"))
			{
				ShowEventsList(app, "Food Safety Workshop");
				app.Tap("Tap: REQUESTS");
				Assert.True(app.WaitForText("Item Sam Staff Food Safety Workshop"), app.Screen);
				app.Tap("Action Decline");
				Assert.True(app.WaitFor(() => !app.Screen.Contains("Action Approve")), app.Screen);
				Assert.DoesNotContain("Action Cancel", app.Screen);

				// opened again, the declined request is not listed
				Assert.True(app.WaitFor(() => app.Scalar("SELECT ManagerRejectedDate FROM EventBookingPending WHERE Id = 601") != null));
				OpenRequestsAgain(app);
				Assert.True(app.WaitForText("No Event to be Approved"), app.Screen);
			}
		}

		/// <summary>
		/// Back to the menu and into the events' REQUESTS tab again, as read from the server
		/// </summary>
		static void OpenRequestsAgain(AppHarness app)
		{
			LanlaLia.Host.Program.Command("back");
			Assert.True(app.WaitForMenu(), app.Screen);
			app.Tap("Tap: Events");
			ShowEventsList(app, "Food Safety Workshop");
			app.Tap("Tap: REQUESTS");
		}

		[Fact]
		public void Trainer_TakesThePastSessionsOutcome()
		{
			using (var app = SignInAndOpen("trainer", "trainer1", "Trainer"))
			{
				Assert.True(app.WaitFor(() => app.Current is EventTrainerDates), app.Screen);
				Assert.True(app.WaitForText("Fire Marshal Training"), app.Screen);
				// the past session is the first; a coming one shows its attendees only
				app.Tap("Item 10:00 Food Safety Workshop");
				Assert.True(app.WaitFor(() => app.Current is EventRegister), app.Screen);
				Assert.True(app.WaitForText("Tap: Checkbox"), app.Screen);
				// Lucy Learner attended, Sam Staff is not marked yet: Attended and Not Attended of each, then Lucy's Pass and Fail
				var boxes = app.Screen.Split('\n').Where(l => l.Contains("Tap: Checkbox")).ToList();
				Assert.Contains("Checkbox on", boxes[0]);
				Assert.Contains("Checkbox off", boxes[3]);
				Assert.Contains("Checkbox off", boxes[4]);
				// Sam did not come: the reason is one of the organisation's
				app.Command(Regex.Match(boxes[3], @"^\[(\d+)\]").Groups[1].Value);
				Assert.True(app.WaitForText("Picker Please give a Reason"), app.Screen);
				Assert.True(app.WaitFor(() => app.Scalar("SELECT Attended FROM EventBookings WHERE EventBookingId = 505") is long attended && attended == 0), app.Screen);
				app.Tap("Picker Please give a Reason", "Rota clash");
				Assert.True(app.WaitFor(() => (app.Scalar("SELECT NotAttendingReason FROM EventBookings WHERE EventBookingId = 505") as string) == "Rota clash"), app.Screen);
				boxes = app.Screen.Split('\n').Where(l => l.Contains("Tap: Checkbox")).ToList();
				app.Command(Regex.Match(boxes[4], @"^\[(\d+)\]").Groups[1].Value);
				// the register opened again reads the bookings back: only once the server has stored the tick
				Assert.True(app.WaitFor(() => app.Scalar("SELECT Passed FROM EventBookings WHERE EventBookingId = 504") is long passed && passed == 1), app.Screen);
				app.Command("back");
				app.Tap("Item 10:00 Food Safety Workshop");
				Assert.True(app.WaitFor(() => app.Screen.Split('\n').Where(l => l.Contains("Tap: Checkbox")).ElementAtOrDefault(4)?.Contains("Checkbox on") == true), app.Screen);
			}
		}

		[Fact]
		public void NewVideoMeeting_WithAnInvitee_ShowsInTheEventsList()
		{
			using (var app = SignInAndOpen("admin", "admin1", "Events"))
			{
				Assert.True(app.WaitForText("Button New Video Meeting"), app.Screen);
				app.Tap("Button New Video Meeting");
				Assert.True(app.WaitFor(() => app.Current is VideoMeeting), app.Screen);
				var day = System.DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
				app.Tap("Entry Video Title", "Menu review");
				app.Command("3 " + day);
				app.Command("4 10:00");
				app.Command("5 " + day);
				app.Command("6 10:30");
				app.Tap("Entry Start typing", "Lucy");
				Assert.True(app.WaitForText("Item Lucy Learner"), app.Screen);
				app.Tap("Item Lucy Learner");
				app.Tap("Button Send Invite");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("Your call has been created successfully"))), app.Screen);
				ShowEventsList(app, "Menu review");
				app.Tap("Item 10:00 Menu review");
				Assert.True(app.WaitFor(() => app.Current is VideoMeeting), app.Screen);
				Assert.True(app.WaitForText("Lucy Learner"), app.Screen);
				Assert.Contains("Button Edit Invitees", app.Screen);
			}
		}

		/// <summary>
		/// As a manager, with the seed's key 317 of the organisation: managers may book their staff.
		/// Picks the staff member on "Book My Staff" and lets the form fill in from their earlier requests
		/// </summary>
		static void BookMyStaff(AppHarness app, string eventName, string search, string staffItem)
		{
			OpenEvent(app, eventName);
			// the list may be drawn before the page has read key 317; a user who opened the event that soon goes back and opens it again
			if (!app.WaitForText("Button Book My Staff", 5))
			{
				app.Command("back");
				OpenEvent(app, eventName);
			}
			Assert.True(app.WaitForText("Button Book My Staff"), app.Screen);
			app.Tap("Button Book My Staff");
			Assert.True(app.WaitFor(() => app.Current is GenericPopUp), app.Screen);
			Assert.True(app.WaitForText("Entry Search Staff"), app.Screen);
			app.Tap("Entry Search Staff", search);
			Assert.True(app.WaitForText(staffItem), app.Screen);
			app.Tap(staffItem);
			Assert.True(app.WaitForText("Staff Member: " + search), app.Screen);
			app.Settle();
		}

		[Fact]
		public void BookMyStaff_WhenTheOrganisationAllowsIt_BooksTheChosenStaffMember()
		{
			using (var app = SignInAndOpen("manager", "manager1", "Events"))
			{
				BookMyStaff(app, "First Aid Refresher", "Sam", "Item Mr Sam Staff");
				// Sam's additional needs, from his earlier request, come with his booking; the manager writes them his own way
				Assert.Contains("Editor : Left-handed: needs a left-handed knife", app.Screen);
				app.Tap("Editor", "Left-handed: bring his own knife");
				app.Tap("Button Submit");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("This booking has been made"))), app.Screen);
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM EventBookings WHERE EventCourseId = 402 AND MultiUserId = 200003"));
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Generic_Notes n JOIN EventBookings b ON b.EventBookingId = n.Parent_Id " +
					"WHERE n.Table_Id = 25 AND b.EventCourseId = 402 AND n.Amend_Id = 200003 AND n.Note = 'Left-handed: bring his own knife'") == 1));
				// his next booking starts from the latest of his notes
				BookMyStaff(app, "Fire Marshal Training", "Sam", "Item Mr Sam Staff");
				Assert.Contains("Editor : Left-handed: bring his own knife", app.Screen);
				// Sam is told in his Messages
				Screens.LogOut(app);
				Screens.OpenTile(app, "staff1", "staff1pw", "Messages");
				Assert.True(app.WaitForText("Event Booking - First Aid Refresher"), app.Screen);
			}
		}

		[Fact]
		public void BookMyStaff_AStaffMemberAlreadyBooked_IsNotBookedAgain()
		{
			// Sophie Staff is already on the Fire Marshal Training
			using (var app = SignInAndOpen("manager", "manager1", "Events"))
			{
				BookMyStaff(app, "Fire Marshal Training", "Sophie", "Item Ms Sophie Staff");
				Assert.DoesNotContain("Left-handed", app.Screen);
				app.Tap("Button Submit");
				Assert.True(app.WaitFor(() => app.Alerts.Any(a => a.Contains("already been booked"))), app.Screen);
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM EventBookings WHERE EventCourseId = 403 AND MultiUserId = 200004"));
			}
		}

		[Fact]
		public void VideoMeeting_UnderWay_IsJoinedInTheEmbeddedRoom()
		{
			using (var app = SignInAndOpen("trainer", "trainer1", "Events"))
			{
				ShowEventsList(app, "Daily huddle");
				app.Tap("Daily huddle");
				Assert.True(app.WaitFor(() => app.Current is VideoMeeting), app.Screen);
				Assert.True(app.WaitForText("Button Join"), app.Screen);
				app.Tap("Button Join");
				Assert.True(app.WaitFor(() => app.Current.Title == "Whereby"), app.Screen);
				var room = (HtmlWebViewSource)((WebView)((ContentPage)app.Current).Content).Source;
				Assert.Contains("src=\"https://whereby.example/daily-huddle?embed&iframeSource=cpllearning&displayName=Tom%20Trainer", room.Html);
			}
		}
	}
}

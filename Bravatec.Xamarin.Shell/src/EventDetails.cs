/*
 * Builds and runs a scrollable page that shows one event's details. The page has a map row filled
 * from a geocoded postcode, a details column with date, venue, organiser, attendance,
 * expectations, agenda, calendar and document buttons, and a bottom row of booking actions. The
 * constructor reads the Events_View passed in, lays out a three-row grid, starts the generic-link
 * lookup and the postcode geocode, and last calls PrepareEventDetails. That method reads the
 * current user's booking and pending-booking lists on the parent page to decide which buttons or
 * status note appear. Server work goes through DataManager.DataAccess with callbacks, and UI
 * changes made inside those callbacks are marshalled with Device.BeginInvokeOnMainThread.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Plugin.Calendars.Abstractions;
using Plugin.Calendars;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Location = Xamarin.Essentials.Location;
using Position = Xamarin.Forms.Maps.Position;

namespace Bravatec.Xamarin.Shell
{
    public class EventDetails : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        #region Variables

        /// <summary>
        /// Shared app context: the options used for styling and feature flags, the session id, the
        /// signed-in MultiUser and the DataAccess object behind every server call on this page.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Content of grid row 1: heading and value labels for date, location, organiser,
        /// attendance, expectations and agenda, followed by the calendar and documents buttons.
        /// </summary>
        private StackLayout sl_EventDetails;

        /// <summary>
        /// Content of grid row 2: the confirm, cancel, book and optional book-my-staff buttons,
        /// plus f_note when PrepareEventDetails shows a status message instead of an action.
        /// </summary>
        private StackLayout sl_ActionButtons;

        /// <summary>
        /// Root grid with three rows. Row 0 is the map area, fixed at 280 until the geocode answers
        /// and Auto after that. Row 1 stretches for the details, and row 2 sizes to the action
        /// buttons.
        /// </summary>
        private Grid g_Body;

        private Label lbl_Header_Date;
        private Label lbl_Header_Time;
        private Label lbl_Date;
        private Label lbl_Time;
        private Label lbl_note;

        /// <summary>
        /// Set when the page is opened from Events. PrepareEventDetails and the booking handler
        /// read its booking lists and its three pending-multi flags. Null when the page is opened
        /// from a PathwayAction.
        /// </summary>
        public Events p_parentpage;

        /// <summary>
        /// Used in place of p_parentpage when the constructor receives a PathwayAction; only its
        /// l_CurrentEventBooking list is read here.
        /// </summary>
        private PathwayAction p_AlternativeParent;

        /// <summary>
        /// The event being shown. Labels, button rules and server calls on the page are all keyed
        /// on its fields, chiefly EventCourseId.
        /// </summary>
        internal Events_View ev;

        private EventCourseNames ecn;

        private Map m_Map;

        private Button btn_BookEvent;

        private Button btn_BookStaff;

        /// <summary>
        /// Geocoded position of ev.Postcode, filled by the GeocodePostcode callback and read by
        /// SetUpMap and by the pin's directions handler.
        /// </summary>
        private Location l_location;

        /// <summary>
        /// Spinner in grid row 0 until the map or a 'Map Unavailable' label takes its place.
        /// </summary>
        ActivityIndicator ai_Loading;

        private Button btn_ConfirmEvent;

        private Button btn_CancelEvent;

        private Button btn_Documents;
        private Button btn_AddToCalendar;

        /// <summary>
        /// Frame around lbl_note, appended to sl_ActionButtons when a booking state is shown as
        /// text rather than as a button.
        /// </summary>
        private Frame f_note;

        Map m_Map_Directions;

        public bool b_Reload;

        private CachedImage eventImage;

        /// <summary>
        /// Filled by GetManagersRolesCompleted with the returned users whose SiteId matches the
        /// current user's SiteId.
        /// </summary>
        internal List<MultiUser> l_SiteManagers = new List<MultiUser>();

        /// <summary>
        /// Users from the same lookup whose SiteId is 0.
        /// </summary>
        internal List<MultiUser> l_HOManagers = new List<MultiUser>();

        /// <summary>
        /// Generic links fetched for one specific MultiId. A link whose Object_Id is this event and
        /// whose Link_Id is the current user marks a request as already sent.
        /// </summary>
        private List<GenericLink> l_RequestLinks = new List<GenericLink>();

        private Grid eventGrid;
        /// <summary>
        /// Spinner meant for eventGrid. The documents callback removes it before giving eventImage
        /// either a URL or the embedded placeholder.
        /// </summary>
        private ActivityIndicator ai_EventImage = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        /// <summary>
        /// Singular page label such as 'Event', used to build the details title and the '...
        /// Booked' note.
        /// </summary>
        string s_Title = "";

        string s_TitleDetails = "";

        /// <summary>
        /// True only when the event's date is before today's date, so events earlier today do not
        /// count. Checked before most action buttons are made visible.
        /// </summary>
        bool PastEvent;

        #endregion

        #region Constructors

        /// <summary>
        /// mainparentpage must be an Events or a PathwayAction page, because any other type fails
        /// the cast in the else branch. parentpage supplies all the event data.
        /// </summary>
        public EventDetails(DataManager dataManager, object mainparentpage, Events_View parentpage) : base(false)
        {
            this.DataManager = dataManager;

            // Set the page the events view was called from
            if (mainparentpage is Events)
            {
                p_parentpage = (Events)mainparentpage;
            }
            else
            {
                p_AlternativeParent = (PathwayAction)mainparentpage;
            }

            ev = parentpage;

            if (DataManager.Options.BackgroundImage != null) BackgroundImageSource = DataManager.Options.BackgroundImage;

            // Uses the configured 'Events' page title prefixed by the course name when one is
            // configured, and otherwise the plain word 'Events'.
            s_Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Events") ? ev.CourseName + ": " + dataManager.Options.PageTitles["Events"] : "Events";
            // Drops the trailing 's' to make a singular label. With no configured title, 'Events'
            // becomes 'Event', so s_TitleDetails is 'Event Details' and a course named First Aid
            // gets the title 'First Aid: Event Details'. Titles that do not end in 'Events' are
            // left as they are.
            if (s_Title.EndsWith("Events"))
            {
                s_Title = s_Title.Substring(0, s_Title.Length - 1);
            }



            s_TitleDetails = s_Title + " Details";

            // Set Navigation Page title to
            Title = ev.CourseName + ": " + s_TitleDetails;

            // Both back-button and navigation-bar visibility come from app options rather than
            // from the platform default.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Compares dates only, so an event dated today stays current even after its start
            // time. PrepareEventDetails instead compares the full date and time.
            PastEvent = ev.EventDate.HasValue && DateTime.Now.Date > ev.EventDate.Value;

            g_Body = new Grid() { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, BackgroundColor = DataManager.Options.PageBackground };

            // Add the relative frame rows
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(280, GridUnitType.Absolute) });

            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Text is filled later by PrepareEventDetails. The label and its frame only appear if
            // that method adds f_note to the button row.
            lbl_note = new Label { Text = "", TextColor = Color.Black, FontSize = 18, FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            f_note = new Frame { Padding = 20, HasShadow = false, Content = lbl_note, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent };

            sl_EventDetails = new StackLayout { Padding = new Thickness(20, 20, 20, 20) };

            sl_EventDetails.Children.Add(new FontLabel
            {
                Text = "Date:",
                FontFamily = dataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            });

            // Date
            lbl_Date = new FontLabel
            {
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontSize = 16,
                FontFamily = dataManager.Options.TextFamily,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            if (ev.EventDate.HasValue)
            {
                // Builds the weekday, day number, abbreviated month and year; start-time and end
                // parts are appended below.
                lbl_Date.Text = ev.EventDate.Value.DayOfWeek + ", " + ev.EventDate.Value.Day + " " + ev.EventDate.Value.ToString("MMM yyyy");

                var show24hr = dataManager.Options.EventsShowDate24hr;
                // A start of exactly midnight is treated as 'no time given', so only non-midnight
                // starts get ' at ...'. With EventsShowDate24hr a 2:30 pm start reads 'at 14:30',
                // and otherwise 'at 02:30 PM'.
                if (ev.EventDate.Value.TimeOfDay.Ticks > 0)
                {
                    lbl_Date.Text += " at " + (show24hr ? ev.EventDate.Value.ToString("HH:mm") : ev.EventDate.Value.ToString("hh:mm tt"));
                }

                // The Ticks > 0 check skips an end date left at DateTime.MinValue.
                if (ev.EventEndDate.HasValue && ev.EventEndDate.Value.Ticks > 0)
                {
                    // Multi-day events show the end weekday and date. Same-day events only append
                    // the end time, so a day event reads '... at 09:00 till 17:00' in 24-hour
                    // mode.
                    if (ev.EventEndDate.Value.Date != ev.EventDate.Value.Date)
                    {
                        lbl_Date.Text += " till " + ev.EventEndDate.Value.DayOfWeek + ", " + ev.EventEndDate.Value.Day + " " + ev.EventEndDate.Value.ToString("MMM yyyy");
                        if (ev.EventEndDate.Value.Date == ev.EventDate.Value.Date)
                        {
                            lbl_Date.Text += " at " + (show24hr ? ev.EventEndDate.Value.ToString("HH:mm") : ev.EventEndDate.Value.ToString("hh:mm tt"));
                        }
                    }
                    else
                    {
                        lbl_Date.Text += " till " + (show24hr ? ev.EventEndDate.Value.ToString("HH:mm") : ev.EventEndDate.Value.ToString("hh:mm tt"));
                    }
                }
            }
            else
            {
                // Undated events get an explanatory note instead. PrepareEventDetails turns the
                // book button into 'Register Interest' for the same case.
                lbl_Date.Text = "This event does not have a confirmed date. If you would like to attend or be notified when a date has been added, please click the ‘Register Interest’ button below.";
            }

            sl_EventDetails.Children.Add(lbl_Date);

            // Location
            sl_EventDetails.Children.Add(new FontLabel
            {
                Margin = new Thickness(0, 15, 0, 0),
                Text = "Location:",
                FontFamily = dataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            });

            // Each address part gets its own label only when it has non-whitespace text, so blank
            // parts leave no empty line.
            if (!string.IsNullOrWhiteSpace(ev.VenueName))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.VenueName,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.Address1))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.Address1,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.Address2))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.Address2,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.Address3))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.Address3,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.Town))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.Town,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.County))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.County,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            if (!string.IsNullOrWhiteSpace(ev.Postcode))
            {
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = ev.Postcode,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            //Organiser
            if (ev.EventOrganiser != null)
            {
                // The heading is the configured EventLabelText followed by ' Organiser:', shown
                // together with ev.Organiser.
                sl_EventDetails.Children.Add(new FontLabel
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    Text = DataManager.Options.EventLabelText + " Organiser:",
                    FontFamily = dataManager.Options.TextFamilyLight,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });

                sl_EventDetails.Children.Add(new FontLabel
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Text = ev.Organiser,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            // Attendance shows net bookings against the cap: total minus cancelled, where no
            // cancellation count is treated as 0. It needs both the cap and the total. With 12
            // booked, 2 cancelled and a cap of 10, net is 10, which reaches the cap, so the label
            // reads 'Attendees: Fully booked'. With 9 booked and 1 cancelled it reads 'Attendees:
            // 8 / 10'.
            if (ev.MaxAttendees != null && ev.TotalBookings != null)
            {
                var temp = ev.TotalBookings.Value - (ev.Cancelled.HasValue ? ev.Cancelled.Value : 0);
                string att = string.Format("Attendees: {0} / {1}", temp, ev.MaxAttendees.Value);

                if (temp >= ev.MaxAttendees.Value)
                {
                    att = "Attendees: Fully booked";
                }

                sl_EventDetails.Children.Add(new FontLabel
                {
                    Text = att,
                    FontFamily = dataManager.Options.TextFamily,
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                });
            }

            //Event Information
            var c = p_parentpage?.l_CourseNames.FirstOrDefault(t => t.EventCourseNamesId == ev.EventCourseNamesId);
            // The course-name record c comes from the parent Events page only. When the page is
            // opened from a PathwayAction, c is null and the 'What to expect' section is never
            // added.
            var expect = new FontLabel()
            {
                Text = "What to expect:",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontFamily = dataManager.Options.TextFamilyLight,
                FontSize = 16,
                Margin = new Thickness(0, 15, 0, 0)
            };
            var expvalue = new FontLabel()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontFamily = dataManager.Options.TextFamily,
                FontSize = 16
            };

            // The heading and its text are added together, and only when there is content.
            // ConvertUnicode is applied to the stored text before display.
            if (c != null && !string.IsNullOrWhiteSpace(c.What_To_Expect))
            {
                expvalue.Text = StringExtentions.ConvertUnicode(c.What_To_Expect);
                sl_EventDetails.Children.Add(expect);
                sl_EventDetails.Children.Add(expvalue);
            }

            var exp = new FontLabel()
            {
                Text = "Agenda:",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontFamily = dataManager.Options.TextFamilyLight,
                FontSize = 16,
                Margin = new Thickness(0, 15, 0, 0)
            };
            var expv = new FontLabel()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                FontFamily = dataManager.Options.TextFamily,
                FontSize = 16
            };
            // The agenda follows the same rule, using ev.Agenda directly.
            if (!string.IsNullOrWhiteSpace(ev.Agenda))
            {
                expv.Text = StringExtentions.ConvertUnicode(ev.Agenda);
                sl_EventDetails.Children.Add(exp);
                sl_EventDetails.Children.Add(expv);
            }

            btn_AddToCalendar = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Add To Calendar",
                BackgroundColor = DataManager.Options.PrimaryAppColour,
                TextColor = DataManager.Options.ButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders,
            };
            // Calendar export first checks the calendar permission and requests it once if
            // missing. If it is still refused, the user is told, the app settings page is opened
            // and nothing is added.
            btn_AddToCalendar.Clicked += async (sender, e) =>
            {
                try
                {
                    var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);
                    if (permissionStatus != PermissionStatus.Granted)
                    {
                        await CrossPermissions.Current.RequestPermissionsAsync(Permission.Calendar);
                        permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);
                        if (permissionStatus != PermissionStatus.Granted)
                        {
                            await DisplayAlert("Permission required", "Before we can add events to your calendar, you'll first need to grant us the calendar permission from your settings menu.", "OK");
                            CrossPermissions.Current.OpenAppSettings();
                            return;
                        }
                    }

                    // Only calendars that allow editing are offered. Each is labelled 'AccountName
                    // - Name', the same form later used to match the user's choice back to a
                    // calendar.
                    var calendars = await CrossCalendars.Current.GetCalendarsAsync();
                    var writableCalendarNames = calendars.Where(calendar => calendar.CanEditEvents)
                                                    .Select(calendar => $"{calendar.AccountName} - {calendar.Name}");

                    if (!writableCalendarNames.Any())
                    {
                        await DisplayAlert("No Writable Calendar Found", "Unfortunately, we couldn't find any writable calendars on this device.", "OK");
                        return;
                    }

                    // Joins the non-blank address parts after the first with ', '. Address1 always
                    // starts the string, even when blank. With Address1 'A', Address2 empty and
                    // Town 'T', the result is 'A, T'.
                    var adrs = new[] { ev.Address1, ev.Address2, ev.Address3, ev.Town, ev.County, ev.Postcode };
                    var address = adrs.Aggregate((arg1, arg2) => arg1 + (!string.IsNullOrWhiteSpace(arg2) ? ", " + arg2 : ""));

                    // Bundles everything the main-thread lambda needs. Start falls back to the
                    // current time when the event has no date. End falls back to one hour after
                    // the start, then to the current time, so an undated event is saved with start
                    // and end at about the same moment.
                    var newCalendar = new
                    {
                        calendars,
                        calendarNames = writableCalendarNames,
                        calendarEvent = new CalendarEvent
                        {
                            Name = ev.CourseName,
                            Start = ev.EventDate ?? DateTime.Now,
                            End = ev.EventEndDate ?? ev.EventDate?.AddHours(1) ?? DateTime.Now,
                            Location = address,
                            Description = ev.Agenda
                        }
                    };

                    // The action sheet and alerts run later on the main thread, after the outer
                    // try has already finished. Failures there are therefore caught by the inner
                    // handler, not the outer one.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                        // Choosing Cancel returns the cancel text, which matches no calendar
                        // label, so selectedCalendar stays null and nothing is saved. If two
                        // calendars share a label, the last one in the list wins.
                        var selectedCalendarName = await DisplayActionSheet("Select Calendar", "Cancel", null, newCalendar.calendarNames.ToArray());
                        Plugin.Calendars.Abstractions.Calendar selectedCalendar = null;
                        if (selectedCalendarName != null)
                        {
                            foreach (var calendar in newCalendar.calendars)
                            {
                                if (selectedCalendarName.Equals($"{calendar.AccountName} - {calendar.Name}"))
                                    selectedCalendar = calendar;
                            }
                        }

                        if (selectedCalendar != null)
                        {
                            await CrossCalendars.Current.AddOrUpdateEventAsync(selectedCalendar, newCalendar.calendarEvent);
                            await DisplayAlert("Event Created", "The Event has been added to your calender", "OK");
                        }
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Something went wrong", "An error occurred when adding the event to your calendar, sorry for the inconvinence", "OK");
                        }
                    });
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Something went wrong", "An error occurred when adding the event to your calendar, sorry for the inconvinence", "OK");
                }
            };


            sl_EventDetails.Children.Add(btn_AddToCalendar);

            btn_Documents = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Documents",
                BackgroundColor = DataManager.Options.PrimaryAppColour,
                TextColor = DataManager.Options.ButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
            // Opens the documents list for this event on top of this page.
            btn_Documents.Clicked += (sender, e) => {
                Navigation.PushAsync(new DocumentsList(dataManager, ev, 1));
            };
            sl_EventDetails.Children.Add(btn_Documents);
            // The details column goes into row 1 of the grid.
            g_Body.Children.Add(sl_EventDetails, 0, 1);

            sl_ActionButtons = new StackLayout { BackgroundColor = DataManager.Options.BehindMenuButtonBackground, Padding = new Thickness(5, 5, 5, 5) };


            // Book Event Button
            btn_BookEvent = new BackgroundButton
            {
                IsEnabled = dataManager.Options.SampleAppView ? false : true,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders,
                IsVisible = false,
                Text = "Book " + dataManager.Options.EventLabelText
            };
            // The book, confirm and cancel buttons all start hidden, and disabled in sample-app
            // view, until PrepareEventDetails or the generic-link callback decides what to show.
            // The book handler is shared with btn_BookStaff and tells the two apart by the clicked
            // button's Text.
            btn_BookEvent.Clicked += btn_BookEvent_Clicked;

            btn_ConfirmEvent = new BackgroundButton
            {
                IsEnabled = dataManager.Options.SampleAppView ? false : true,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Confirm Attendance",
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders,
                IsVisible = false
            };
            btn_ConfirmEvent.Clicked += btn_ConfirmEvent_Clicked;

            btn_CancelEvent = new BackgroundButton
            {
                IsEnabled = dataManager.Options.SampleAppView ? false : true,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Cancel",
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders,
                IsVisible = false
            };
            btn_CancelEvent.Clicked += btn_CancelEvent_Clicked;

            sl_ActionButtons.Children.Add(btn_ConfirmEvent);
            sl_ActionButtons.Children.Add(btn_CancelEvent);

            sl_ActionButtons.Children.Add(btn_BookEvent);

            g_Body.Children.Add(sl_ActionButtons, 0, 2);

            // Loading Indicator
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The spinner holds row 0 until the map or a 'Map Unavailable' label replaces it.
            g_Body.Children.Add(ai_Loading, 0, 0);

            // Book my staff button
            if (p_parentpage != null && p_parentpage.b_PendingMultiBookingFormBookStaff == true)
            {
                // Book My Staff is only created when the parent Events page has
                // b_PendingMultiBookingFormBookStaff set. Everywhere else btn_BookStaff stays
                // null, and AddBookMyStaffButton then does nothing.
                btn_BookStaff = new BackgroundButton
                {
                    IsEnabled = dataManager.Options.SampleAppView ? false : true,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    Text = "Book My Staff",
                    BackgroundColor = DataManager.Options.MainButtonBackground,
                    TextColor = DataManager.Options.MainButtonText,
                    CornerRadius = DataManager.Options.MainButtonBorders,
                    IsVisible = false
                };
                sl_ActionButtons.Children.Add(btn_BookStaff);
                btn_BookStaff.Clicked += btn_BookEvent_Clicked;
            }

            // Scroll View Wrap
            var sv_Wrap = new ScrollView()
            {
                Content = g_Body
            };
            // Wrapping the grid in a ScrollView lets long agenda or expectation text scroll.
            Content = sv_Wrap;

            // The book button starts disabled. PrepareEventDetails, called at the end of the
            // constructor, may re-enable it, and for the MultiId checked next, the generic-link
            // callback sets its final state when it returns.
            btn_BookEvent.IsEnabled = false;

            // Applies only to this one MultiId. It loads the generic links for the event using the
            // configuration ids shown. When they arrive, the book button is shown for current
            // events that are not invite-only, and it is marked 'Request Sent' if the current user
            // already has a link.
            if (dataManager.MultiUser.MultiId == 15990)
            {
                DataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param>
                    {
                        new Param("Id",null),
                        new Param("Object_Id", ev.EventCourseId),
                        new Param("Object_Generic_Configuration_Table_Id", 20),
                        new Param("Generic_Configuration_Key_Id", 421)
                    }, res => {
                        l_RequestLinks = DataManager.DataAccess.GetList<GenericLink>(res, true, null);
                        Device.BeginInvokeOnMainThread(() => {
                            if (!PastEvent)
                            {
                                if (ev.InviteOnly != 1)
                                    btn_BookEvent.IsVisible = true;
                            }
                            // A link matching both this event and the current user means a request
                            // already exists. Otherwise the enabled state simply follows
                            // SampleAppView.
                            if (l_RequestLinks.Count(link => link.Object_Id == ev.EventCourseId && link.Link_Id == dataManager.MultiUser.MultiUserId) > 0)
                            {
                                btn_BookEvent.IsEnabled = false;
                                btn_BookEvent.Text = "Request Sent";
                            }
                            else
                                btn_BookEvent.IsEnabled = !dataManager.Options.SampleAppView;
                        });
                    });
            }

            // Load map data
            if (!string.IsNullOrWhiteSpace(ev.Postcode))
            {
                // Geocodes the postcode on the server. The result decides whether row 0 ends up
                // showing a map or 'Map Unavailable'.
                DataManager.DataAccess.GetData("GeocodePostcode", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Postcode", ev.Postcode)
                },
                result =>
                {
                    try
                    {
                        l_location = DataManager.DataAccess.GetObject<Location>(result);
                        if (l_location != null)
                        {
                            // An all-zero location counts as no result, so the map is built only
                            // if at least one of latitude, longitude or altitude is non-zero.
                            if (l_location.Latitude != 0 || l_location.Longitude != 0 || l_location.Altitude != 0)
                            {
                                Device.BeginInvokeOnMainThread(SetUpMap);
                            }
                        }

                        // If the maps has not been loaded then remove the progress wheel
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Once the geocode has answered, row 0 shrinks from its fixed 280 to
                            // Auto, so it only takes the map's 250 height request or the label's
                            // height. This lambda is posted after any SetUpMap call, and the check
                            // below adds the fallback label only while there is no map with a pin.
                            g_Body.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                            // Check if the map control has been set if so then hide the loading wheel
                            if (m_Map == null || m_Map.Pins.Count == 0)
                            {
                                g_Body.Children.Add(new Label
                                {
                                    Text = "Map Unavailable",
                                    Margin = new Thickness(0, 0, 0, 10),
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center
                                });

                                g_Body.Children.Remove(ai_Loading);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Parsing or scheduling errors go to the app's generic fault handler.
                        dataManager.GenericFaultHandling(ex);
                    }
                });
            }
            else
            {
                // Without a postcode there is nothing to geocode, so the fallback label replaces
                // the spinner straight away.
                Device.BeginInvokeOnMainThread(() =>
                {
                    g_Body.Children.Add(new Label { Text = "Map Unavailable", Margin = new Thickness(0, 0, 0, 10), TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
                    g_Body.Children.Remove(ai_Loading);
                });
            }

            // Must run after every button and the note frame exist, because it only toggles their
            // visibility, text and enabled state.
            PrepareEventDetails(ev.EventCourseId);
        }

        #endregion

        #region "Private Routines"

        /// <summary>
        /// Chooses the action area's state by checking, in order: no event date, an event whose
        /// start has already passed, an existing booking, a pending booking, and otherwise whether
        /// the event can be booked or requested. It also starts the document lookup whose callback
        /// sets the event image. Each branch either shows and relabels some of the pre-built
        /// buttons or puts a note in f_note, and most visibility changes are skipped when PastEvent
        /// is true.
        /// </summary>
        private void PrepareEventDetails(int EventCourseId)
        {
            // Get the booking details for the event
            EventBooking booking = p_parentpage != null ? p_parentpage.l_CurrentEventBooking.FirstOrDefault(f => f.EventCourseId == EventCourseId) : p_AlternativeParent.l_CurrentEventBooking.FirstOrDefault(f => f.EventCourseId == EventCourseId);

            // The booking above is the first for this EventCourseId on whichever parent is set.
            // Pending bookings exist only on the Events parent, so pendingbooking is null when the
            // page was opened from a PathwayAction.
            EventPendingBooking pendingbooking = p_parentpage?.l_CurrentPendingBookings.FirstOrDefault(f => f.EventCourseId == EventCourseId);

            // Get all documents assigned to this event
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments", new List<Param>
            {
                new Param("MultiUserId", -1),
                new Param("DocumentType", "EventCourse"),
                new Param("ItemId", EventCourseId)
            }, GetDocumentsCompleted);

            // Undated events offer 'Register Interest' regardless of any booking.
            if (!ev.EventDate.HasValue)
            {
                btn_BookEvent.Text = "Register Interest";
                btn_BookEvent.IsVisible = true;
                btn_BookEvent.IsEnabled = true;
            }
            else if (ev.EventDate < DateTime.Now)
            {
                //Event Over, don't show any buttons
            }
            else if (booking != null)
            {
                // Confirmed attendance with a booking date. Users with the config value checked
                // here can cancel; everyone else just sees the '... Booked' note built from
                // s_Title.
                if (booking.AttendanceConfirmed == 1 && booking.BookingDate != null)
                {
                    if (DataManager.MultiUser.GenericConfigMultiLevel != null
                        && DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 198 && c.Value == "1") > 0) //Trainer bookings, allow cancelling
                    {
                        btn_ConfirmEvent.IsVisible = false;
                        if (!PastEvent)
                        {
                            btn_CancelEvent.IsVisible = true;
                        }
                        btn_CancelEvent.Text = "Cancel Attendance";
                        btn_ConfirmEvent.IsEnabled = true;
                    }
                    else
                    {
                        lbl_note.Text = s_Title + " Booked";
                        sl_ActionButtons.Children.Add(f_note);
                    }
                }
                else if (booking.AttendanceConfirmed == 0)
                {
                    // AttendanceConfirmed of 0 marks a declined booking. A CancelledDate decides
                    // between 'Not Attending' and 'Unable to Attend'.
                    lbl_note.Text = booking.CancelledDate != null ? "Not Attending" : "Unable to Attend";
                    sl_ActionButtons.Children.Add(f_note);
                }
                else
                {
                    // Continue Code for non Attendence Confirmed bookings that are not 0
                    if ((ev.InviteOnly == 1) || (p_parentpage == null) ||
                        (p_parentpage != null && p_parentpage.b_PendingMulti == false && p_parentpage.b_PendingMultiBookingForm == false && p_parentpage.b_PendingMultiBookingFormBookStaff == false))
                    {
                        // Reached for invite-only events, when there is no Events parent, or when
                        // none of the parent's three pending flags is set.
                        if (DataManager.MultiUser.GenericConfigMultiLevel != null
                        && DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 198 && c.Value == "1") > 0) //Trainer bookings, allow cancelling
                        {
                            // Without the second config value and with no pending flags set, only
                            // cancel is offered. Otherwise the user may confirm or report being
                            // unable to attend. The relabel to 'Unable to Attend' makes
                            // btn_CancelEvent_Clicked pass reason type 2.
                            if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 10 && c.Value == "1") == 0
                                && (p_parentpage == null || (p_parentpage.b_PendingMulti == false && p_parentpage.b_PendingMultiBookingForm == false && p_parentpage.b_PendingMultiBookingFormBookStaff == false)))
                            {
                                if (!PastEvent)
                                {
                                    btn_CancelEvent.IsVisible = true;
                                }
                                btn_ConfirmEvent.IsVisible = false;
                            }
                            else
                            {
                                if (!PastEvent)
                                {
                                    btn_CancelEvent.Text = "Unable to Attend";
                                    btn_CancelEvent.IsVisible = true;
                                }
                                if (!PastEvent)
                                {
                                    btn_ConfirmEvent.IsVisible = true;
                                }
                            }
                        }
                        else if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 10 && c.Value == "1") == 0)
                        {
                            // Without the cancelling config value, the outcome depends on the
                            // second value: when it is absent a '... Booked' note is shown, and
                            // when present confirm and 'Unable to Attend' are offered.
                            lbl_note.Text = DataManager.Options.EventLabelText + " Booked";
                            sl_ActionButtons.Children.Add(f_note);
                        }
                        else
                        {
                            if (!PastEvent)
                            {
                                btn_ConfirmEvent.IsVisible = true;
                                btn_CancelEvent.Text = "Unable to Attend";
                                btn_CancelEvent.IsVisible = true;
                            }
                        }
                    }
                    else if (booking.CancelledDate != null)
                    {
                        // With a pending flag set and a cancelled booking, only the note is shown.
                        lbl_note.Text = "Not Attending";
                        sl_ActionButtons.Children.Add(f_note);
                    }
                    else
                    {
                        // Invite-only events reached through a pending flow can still be
                        // confirmed; every other case is shown as a submitted request.
                        if (ev.InviteOnly == 1 && p_parentpage != null && (p_parentpage.b_PendingMulti == true || p_parentpage.b_PendingMultiBookingForm == true || p_parentpage.b_PendingMultiBookingFormBookStaff == true))
                        {
                            btn_ConfirmEvent.IsEnabled = true;
                            if (!PastEvent)
                            {
                                btn_ConfirmEvent.IsVisible = true;
                            }
                        }
                        else
                        {
                            lbl_note.Text = "Request Submitted";
                            sl_ActionButtons.Children.Add(f_note);
                        }
                    }
                }
                // Every booking branch ends by offering Book My Staff where AddBookMyStaffButton
                // allows it.
                AddBookMyStaffButton();
            }
            else if (pendingbooking != null)
            {
                // A pending booking offers no action apart from Book My Staff.
                lbl_note.Text = "Request Submitted";
                sl_ActionButtons.Children.Add(f_note);
                AddBookMyStaffButton();
            }
            else
            {
                // No booking or request yet. Invite-only events show a note. A single 'Book
                // direct' config entry with no pending flags offers direct booking. Every other
                // case offers 'Request a place'.
                if (ev.InviteOnly == 1)
                {
                    lbl_note.Text = "Invite Only";
                    sl_ActionButtons.Children.Add(f_note);
                }
                else if (DataManager.MultiUser.GenericConfigMultiLevel != null && DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 144 && c.Value == "Book direct") == 1
                    && (p_parentpage == null || (p_parentpage.b_PendingMulti == false && p_parentpage.b_PendingMultiBookingForm == false && p_parentpage.b_PendingMultiBookingFormBookStaff == false)))
                {
                    if (!PastEvent)
                    {
                        btn_BookEvent.IsVisible = true;
                    }
                    btn_BookEvent.Text = "Book " + DataManager.Options.EventLabelText;
                    btn_BookEvent.IsEnabled = true;
                }
                else
                {
                    btn_BookEvent.IsEnabled = !DataManager.Options.SampleAppView;
                    if (!PastEvent)
                    {
                        btn_BookEvent.IsVisible = true;
                    }
                    btn_BookEvent.Text = "Request a place";
                    btn_BookEvent.IsEnabled = true;
                    AddBookMyStaffButton();
                }
            }
        }

        /// <summary>
        /// Shows Book My Staff only for events that are not invite-only, where a null InviteOnly
        /// counts as not, and only if the button was created. Creating it requires the Events
        /// parent's book-staff flag, so the p_parentpage == null case never finds a button. The
        /// button stays hidden for past events and is disabled in sample-app view.
        /// </summary>
        private void AddBookMyStaffButton()
        {
            if (ev.InviteOnly == null || ev.InviteOnly.Value == 0)
            {
                if (p_parentpage == null || p_parentpage.b_PendingMultiBookingFormBookStaff == true)
                {
                    if (btn_BookStaff != null)
                    {
                        if (!PastEvent)
                        {
                            btn_BookStaff.IsVisible = true;
                        }
                        btn_BookStaff.Text = "Book My Staff";
                        btn_BookStaff.IsEnabled = !DataManager.Options.SampleAppView;
                    }
                }
            }
        }

        /// <summary>
        /// Must run on the main thread after l_location is set. Builds a map centred on the
        /// location with a 100 m radius, with scrolling on iOS and Android and zooming only on
        /// Android. It adds the map to row 0 in place of the spinner and drops a pin labelled with
        /// the course name that offers directions when tapped.
        /// </summary>
        private void SetUpMap()
        {
            m_Map = new Map(
           MapSpan.FromCenterAndRadius(
            new Position(l_location.Latitude, l_location.Longitude), Distance.FromMeters(100)))
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MapType = DataManager.Options.EventsMapType,
                HasScrollEnabled = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android,
                HasZoomEnabled = Device.RuntimePlatform == Device.Android,
                HeightRequest = 250
            };
            // Errors from adding the map or removing the spinner are swallowed, so the pin is
            // still added.
            try
            {
                g_Body.Children.Add(m_Map);
                g_Body.Children.Remove(ai_Loading);
            }
            catch { }

            var position = new Position(l_location.Latitude, l_location.Longitude);
            var pin = new Pin
            {
                Position = position,
                Label = ev.CourseName,
            };

            // Directions are offered only on iOS and Android; other platforms get a notice.
            pin.Clicked += async (sender, e) =>
                {
                    if (Device.RuntimePlatform != Device.iOS && Device.RuntimePlatform != Device.Android)
                    {
                        await DisplayAlert("Notice", "Directions are currently not supported on your platform.", "Close");
                        return;
                    }

                    // The accept button is 'No' and the cancel button is 'Yes', so DisplayAlert
                    // returns false when the user chooses Yes.
                    var result = await DisplayAlert("Directions", "Would you like directions to the " + ev.CourseName + " " + DataManager.Options.EventLabelText + " ?", "No", "Yes");
                    if (result == false)
                    {
                        // Invariant culture keeps '.' as the decimal separator. A latitude of 53.8
                        // therefore stays '53.8' rather than '53,8' under cultures that use a
                        // comma, which would break the 'lat,lon' pair in the URL.
                        string lat = l_location.Latitude.ToString(CultureInfo.InvariantCulture);
                        string lon = l_location.Longitude.ToString(CultureInfo.InvariantCulture);

                        // Opens Apple Maps on iOS and Google Maps on Android with the location as
                        // the destination. The null case repeats the platform guard above.
                        string t = Device.RuntimePlatform == Device.iOS ? "https://maps.apple.com/?daddr=" : Device.RuntimePlatform == Device.Android ? "https://maps.google.com/?daddr=" : null;
                        if (string.IsNullOrWhiteSpace(t))
                        {
                            await DisplayAlert("Notice", "Directions are currently not supported on your platform.", "Close");
                            return;
                        }
                        Device.OpenUri(new Uri(t + lat + "," + lon));
                    }
                };

            m_Map.Pins.Add(pin);
        }

        #endregion

        #region "Service Callbacks"

        /// <summary>
        /// Callback for the GetDocuments request made in PrepareEventDetails. Picks the last
        /// document with a DefaultDocument value, or failing that the last document, and requests a
        /// storage URL for the file named 'DocumentId_FileName', so document 42 with file 'a.jpg'
        /// becomes '42_a.jpg'. The image becomes that URL when a non-blank value returns and the
        /// embedded placeholder otherwise. With no documents the image is left unchanged.
        /// </summary>
        private void GetDocumentsCompleted(IAsyncResult result)
        {
            try
            {
                List<Documents> lstDocuments = DataManager.DataAccess.GetList<Documents>(result, true, null);
                if (lstDocuments != null && lstDocuments.Count > 0)
                {
                    Documents document = lstDocuments.LastOrDefault(d => d != null && d.DefaultDocument != null) != null
                        ? lstDocuments.LastOrDefault(d => d != null && d.DefaultDocument != null)
                        : lstDocuments.LastOrDefault();

                    if (document != null)
                    {
                        DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                        {
                            new Param("Session", DataManager.SessionId),
                            new Param("ContainerName", "documents"),
                            new Param("FileName", document.DocumentId + "_" + document.FileName)
                        },
                        ar =>
                        {
                            StringResult sr = DataManager.DataAccess.GetObject<StringResult>(ar);
                            if (sr != null && !string.IsNullOrWhiteSpace(sr.Value))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // When the image view has not been set, the callback leaves
                                    // the page as it is.
                                    if (eventImage == null) return;
                                    eventGrid.Children.Remove(ai_EventImage);
                                    eventImage.Source = ImageSource.FromUri(new Uri(sr.Value));
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (eventImage == null) return;
                                    eventGrid.Children.Remove(ai_EventImage);
                                    eventImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.event_placeholder_image.jpg");
                                });
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (eventImage == null) return;
                            eventGrid.Children.Remove(ai_EventImage);
                            eventImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.event_placeholder_image.jpg");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { });
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the list or requesting the URL goes to the generic
                // fault handler.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Shared by the Book and Book My Staff buttons. With no Events parent, or with no pending
        /// flag set, it books directly, reports the event as full, stores a request link, or opens
        /// GenericPopUp in mode 2 for Book My Staff and mode 1 otherwise. With a pending flag set,
        /// it checks capacity, warns about clashing bookings, then either loads managers or opens
        /// GenericPopUp in mode 2 or 0 with its last argument true.
        /// </summary>
        private async void btn_BookEvent_Clicked(object sender, EventArgs e)
        {
            Button btn_Sender = (Button)sender;
            if (p_parentpage == null || (p_parentpage != null && p_parentpage.b_PendingMulti == false && p_parentpage.b_PendingMultiBookingForm == false && p_parentpage.b_PendingMultiBookingFormBookStaff == false))
            {
                // Direct booking needs exactly one 'Book direct' config entry and room left. With
                // no cap any count passes. With 9 booked, 1 cancelled and a cap of 8, net 8 is not
                // below 8, so the full branch runs instead. A null TotalBookings makes the lifted
                // comparison false, so a capped event is then treated as full.
                if (DataManager.MultiUser.GenericConfigMultiLevel != null && DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 144 && c.Value == "Book direct") == 1
                    && (!ev.MaxAttendees.HasValue || ev.TotalBookings - (ev.Cancelled.HasValue ? ev.Cancelled.Value : 0) < ev.MaxAttendees.Value))
                {
                    // The user can book directly onto the event if the training provider is applicable
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "BookOnToEvent", new List<Param>
                    {
                        new Param("EventCourseId", ev.EventCourseId),
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("EventBookingId", 0)
                    }, ConfirmEventAttendanceCompleted);
                }
                else if (ev.MaxAttendees != null && !((ev.TotalBookings - (ev.Cancelled.HasValue ? ev.Cancelled.Value : 0)) < ev.MaxAttendees.Value)) // No room
                {
                    await DisplayAlert(DataManager.Options.EventLabelText + " Full", "The " + DataManager.Options.EventLabelText + " you are trying to book onto is full, try a different date", "Cancel");
                }
                else
                {
                    // For this one MultiId, a booking request is stored as a generic link from the
                    // event to the current user, the same kind of link the constructor's lookup
                    // checks for. The button is disabled at once so a second request is not sent.
                    if (DataManager.MultiUser.MultiId == 15990)
                    {
                        btn_BookEvent.IsEnabled = false;
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Link",
                        new List<Param>
                        {
                            new Param("Object_Id","int", ev.EventCourseId,"Input"),
                            new Param("Object_Generic_Configuration_Table_Id","int", 20,"Input"),
                            new Param("Generic_Configuration_Key_Id","int",421,"Input"),
                            new Param("Link_Id","int", DataManager.MultiUser.MultiUserId,"Input"),
                            new Param("Link_Generic_Configuration_Table_Id","int",2,"Input"),
                            new Param("Amend_Id","int", DataManager.MultiUser.MultiUserId,"Input"),
                            new Param("Id", null)
                        }, ar =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Success", "The Organiser of this event will be notified shortly of your request", "OK");
                                // The stack is copied with ToList before removing pages, because
                                // RemovePage changes the live NavigationStack. Every event-related
                                // page except the one on top is removed, then a fresh Events page
                                // is pushed.
                                var pages = global::Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ToList();
                                foreach (var page in pages)
                                {
                                    if (page is Events || page is EventDetails || page is EventRegister || page is DocumentsList || page is EventCancel || page is EventTrainerDates || page is GenericPopUp)
                                    {
                                        if (page != pages.Last())
                                        {
                                            global::Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePage(page);
                                        }
                                    }
                                }
                                await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Events(DataManager));
                            });
                        });
                    }
                    else
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_BookEvent.IsEnabled = !DataManager.Options.SampleAppView;
                            // The sender's label picks GenericPopUp's mode: 2 for Book My Staff
                            // and 1 otherwise.
                            if (btn_Sender.Text == "Book My Staff")
                            {
                                Navigation.PushAsync(new GenericPopUp(DataManager, this, ev.CourseName, "", 2));
                            }
                            else
                            {
                                Navigation.PushAsync(new GenericPopUp(DataManager, this, ev.CourseName, "", 1));
                            }
                        });
                }
            }
            else if (p_parentpage != null && p_parentpage.b_PendingMulti == true || p_parentpage.b_PendingMultiBookingForm == true || p_parentpage.b_PendingMultiBookingFormBookStaff == true)
            {
                // Same capacity rule as above, applied to the pending-flag flows.
                if (ev.MaxAttendees != null && !((ev.TotalBookings - (ev.Cancelled.HasValue ? ev.Cancelled.Value : 0)) < ev.MaxAttendees.Value)) // No room
                {
                    await DisplayAlert(DataManager.Options.EventLabelText + " Full", "The " + DataManager.Options.EventLabelText + " you are trying to book onto is full, try a different date", "Cancel");
                }
                else
                {
                    // Check for existing bookings unless it is BookMyStaff which doesnt require this check.
                    if (btn_Sender.Text.ToLower() != "book my staff")
                    {
                        // The book button is disabled while the clash warnings are shown.
                        btn_BookEvent.IsEnabled = false;
                        // Warns once for each matching non-cancelled booking: one with a different
                        // EventCourseId but the same course name, provided l_AllEvents holds an
                        // event with this event's EventCourseNamesId and that booking starts
                        // within the next year. Choosing Cancel ends the booking attempt.
                        foreach (var i in p_parentpage.l_CurrentEventBooking.Where(w => w.CancelledDate == null))
                        {
                            // Check if the course name is the same
                            // We cant just compare the date's as the booking item does not come with a Date, it comes with an Event Start Date!!
                            if (ev.EventCourseId != i.EventCourseId && i.EventCourseName == ev.CourseName && p_parentpage.l_AllEvents.Any(a => a.EventCourseNamesId == ev.EventCourseNamesId && i.EventStartDate > DateTime.Now && i.EventStartDate < DateTime.Now.AddYears(1)))
                            {
                                if (!await DisplayAlert("Alert", "Please be aware that you are already booked onto this " + DataManager.Options.EventLabelText + " within the next 12 months", "Continue", "Cancel"))
                                {
                                    return;
                                }
                            }
                        }
                        // A second warning covers any booking, cancelled or not, whose start date
                        // falls on the same day as this event.
                        if (p_parentpage.l_CurrentEventBooking.Any(a => a.EventStartDate.HasValue && ev.EventDate.HasValue && a.EventStartDate.Value.Date == ev.EventDate.Value.Date))
                        {
                            string EventWord = DataManager.Options.EventLabelText;
                            // Pluralises the event label for the message unless it already ends in
                            // 's'.
                            if (!EventWord.EndsWith("s")) EventWord += "s";
                            if (!await DisplayAlert("Warning", "You are already booked onto another event on the same day. Please ensure you can attend both " + EventWord + " before continuing to book", "Continue", "Cancel"))
                            {
                                return;
                            }
                        }
                    }

                    // Send the email send enquiry form here, or trigger the display of the component to allow user to immediately send an email
                    if (p_parentpage.b_PendingMulti == true)
                    {
                        // With b_PendingMulti set, users for the current MultiId and the role id
                        // passed here are loaded first, and GetManagersRolesCompleted then opens
                        // the popup.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersByRoleId", new List<Param>
                        {
                            new Param("MultiId", DataManager.MultiUser.MultiId),
                            new Param("RoleId", "260"),
                            new Param("Active", 1)
                        }, GetManagersRolesCompleted);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_BookEvent.IsEnabled = !DataManager.Options.SampleAppView;
                            // The other pending flows open the popup straight away, in mode 2 for
                            // Book My Staff and 0 otherwise.
                            Navigation.PushAsync(new GenericPopUp(DataManager, this, ev.CourseName, "", btn_Sender.Text.ToLower() == "book my staff" ? 2 : 0, true));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Splits the returned users into those at the current user's site, only when the user has
        /// a SiteId, and those with SiteId 0, and keeps both lists on the page. It then opens
        /// GenericPopUp in mode 0 with this page passed in. An empty result leaves both lists with
        /// their previous contents.
        /// </summary>
        private void GetManagersRolesCompleted(IAsyncResult result)
        {
            List<MultiUser> l_Managers = DataManager.DataAccess.GetList<MultiUser>(result, true, null);
            if (l_Managers.Count > 0)
            {

                if (DataManager.MultiUser.SiteId != null)
                {
                    l_SiteManagers = l_Managers.Where(w => w.SiteId == DataManager.MultiUser.SiteId.Value).ToList();
                }
                l_HOManagers = l_Managers.Where(w => w.SiteId == 0).ToList();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                btn_BookEvent.IsEnabled = !DataManager.Options.SampleAppView;
                Navigation.PushAsync(new GenericPopUp(DataManager, this, ev.CourseName, "", 0, true));
            });
        }

        /// <summary>
        /// The button is disabled until the server answers, so the confirmation is not sent twice.
        /// </summary>
        private void btn_ConfirmEvent_Clicked(object sender, EventArgs e)
        {
            btn_ConfirmEvent.IsEnabled = false;
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ConfirmEventAttendance", new List<Param>
            {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("EventCourseId", ev.EventCourseId)
            }, ConfirmEventAttendanceCompleted);
        }

        /// <summary>
        /// Shared by attendance confirmation and direct booking. The parsed result is not read; the
        /// call lets a failed response throw into the catch, which re-enables the button. On
        /// success the user is thanked, the event-related pages are cleared from the stack in the
        /// same way as in the booking handler, and a fresh Events page is pushed.
        /// </summary>
        private void ConfirmEventAttendanceCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<StringResult>(result);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(DataManager.Options.EventLabelText + "s", "Thank you, you've now confirmed a booking for " + DataManager.Options.EventLabelText + " '" + ev.CourseName + "'!", "Return to menu");
                    var pages = global::Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ToList();
                    foreach (var page in pages)
                    {
                        if (page is Events || page is EventDetails || page is EventRegister || page is DocumentsList || page is EventCancel || page is EventTrainerDates || page is GenericPopUp)
                        {
                            if (page != pages.Last())
                            {
                                global::Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePage(page);
                            }
                        }
                    }
                    await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Events(DataManager));
                    btn_ConfirmEvent.IsEnabled = true;
                }); // Confirm Attendance
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_ConfirmEvent.IsEnabled = true;
                });
            }

        }

        /// <summary>
        /// The text set by PrepareEventDetails picks the reason type: 'Unable to Attend' gives 2,
        /// while 'Cancel' or 'Cancel Attendance' give 1.
        /// </summary>
        private void btn_CancelEvent_Clicked(object sender, EventArgs e)
        {
            int reasonType = 1;
            if (btn_CancelEvent.Text.StartsWith("Unable"))
                reasonType = 2;
            Navigation.PushAsync(new EventCancel(DataManager, ev, reasonType));
        }

        #endregion
    }
}

/*
 * Builds a page for creating, editing, viewing, cancelling and joining one video meeting, choosing
 * the form in the constructor from whether a call was passed in, who created it, its start time
 * and its cancelled flag. Editable pages get a title entry, start and end pickers, an attendee
 * search and discard/invite buttons; other pages get read-only details. Loading runs GetAllUsers
 * only when dm.l_AllMuIds is empty, then GetInvitees for an existing call, which fills attendee
 * rows through AddRecipient and then removes the loading spinner. The shared l_Attendees list
 * backs the rows and is sent as the user list to the server procedures. UI work from data-access
 * callbacks is posted with Device.BeginInvokeOnMainThread.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Controllers;
using Microsoft.AppCenter.Crashes;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using CalendarEvent = Plugin.Calendars.Abstractions.CalendarEvent;

namespace Bravatec.Xamarin.Shell
{
    public class VideoMeeting : MenuContainerPage
    {
        /// <summary>
        /// Shared data manager that supplies options, session id, the current user, the data-access
        /// layer and the cached user lists (l_AllMuIds, l_AllUsers) that this page reads and, in
        /// GetAllUsers, refills.
        /// </summary>
        private DataManager dm;
        /// <summary>
        /// Current attendees in display order. AddRecipient and RemoveRecipient keep it in step
        /// with the rows in sl_Recipients, and the invite and cancel handlers turn it into the
        /// User_List parameter. Ids are unique because AddRecipient refuses repeats.
        /// </summary>
        private readonly List<Recipient> l_Attendees = new List<Recipient>();
        private List<MultiUser> allMuids = new List<MultiUser>();
        /// <summary>
        /// Latest autocomplete results keyed by user id, rebuilt on each search response and handed
        /// to the picker as its item source; key -1 marks the 'No match found' entry.
        /// </summary>
        private Dictionary<int, string> recipientDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Editable is true for a new call, or for an uncancelled call the current user created
        /// that starts more than ten minutes from now. NewCall is true when no existing call was
        /// passed in.
        /// </summary>
        bool Editable, NewCall;
        /// <summary>
        /// Set by StartTimePicker_PropertyChanged when a picked time had to be moved onto a
        /// quarter-hour, so the notice alert is shown once and the flag is then cleared.
        /// </summary>
        bool b_TimePickedIntervalChanged;

        Grid g_Body;
        StackLayout sl_Details, sl_Recipients;
        ScrollView sv_RecipientsScroller;
        BoxView bv_KeyboardPlaceholder;
        CustomEntry e_VideoCallName;
        DatePickerExtended dp_VideoStartTime, dp_VideoEndTime;
        TimePickerExtended tp_VideoStartTime, tp_VideoEndTime;
        TimePicker tp_VideoStartTimeIOS, tp_VideoEndTimeIOS;
        AutoCompletePickerAmended acp_Picker;

        /// <summary>
        /// btn_Invite is read by other handlers and stays null on the read-only form, which is why
        /// AddRecipient and RemoveRecipient check it before use.
        /// </summary>
        BackgroundButton btn_Invite, btn_AddToCalendar, btn_Join;
        ActivityIndicator ai_Recipient;
        FontLabel lbl_CantFind;

        /// <summary>
        /// Most recent search text longer than two characters; GetValidRecipients compares its
        /// query against it before calling the server.
        /// </summary>
        string s_RecipientSearch;

        /// <summary>
        /// Caller's event store: this page adds or patches Events_View entries and sets
        /// VideoCallChange after a successful create, edit or cancel.
        /// </summary>
        Events ev_Events;
        INativeBrowserService service;
        /// <summary>
        /// The call being viewed or edited, or null for a new call. Handlers update its title,
        /// dates, cancelled flag and External_Url in place, so the caller's copy reflects the
        /// changes.
        /// </summary>
        VideoCall ex_VideoCall;

        /// <summary>
        /// Builds the whole page synchronously and starts the asynchronous loads last, after
        /// Content is set, so their callbacks find g_Body and its loading spinner already in place.
        /// </summary>
        public VideoMeeting(DataManager dataManager, VideoCall existingVideoCall, Events ev) : base(false)
        {
            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

            dm = dataManager;
            // Small spinner for autocomplete searches. It is created here so ChangeActivityLoader
            // can always toggle it, but only the editable form places it in the grid.
            ai_Recipient = new ActivityIndicator { Color = Color.Gray, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsRunning = false, IsVisible = false };

            ev_Events = ev;

            ex_VideoCall = existingVideoCall;
            // Example: a call the current user created that starts in 8 minutes fails the
            // ten-minute test, so Editable is false and the read-only form is built. With no
            // existing call, Editable is true.
            Editable = existingVideoCall != null ? existingVideoCall.Created_By_Id == dataManager.MultiUser.MultiUserId && existingVideoCall.Start_Date > DateTime.Now.AddMinutes(10) && !ex_VideoCall.Cancelled : true;

            NewCall = ex_VideoCall == null;
            // Defaults to 'New call'; an existing call replaces it below with 'Cancelled' for a
            // cancelled call or with the call's own title.
            Title = "New call";

            if (!NewCall)
            {
                if (ex_VideoCall.Cancelled)
                {
                    Title = "Cancelled";
                }
                else
                {
                    Title = ex_VideoCall.Title;
                }
            }

            var scrollView = new ScrollView
            {
                BackgroundColor = Color.White
            };

            g_Body = new Grid { Padding = 0, RowSpacing = 0, BackgroundColor = Color.White };

            // NewCall implies Editable, so this branch is taken exactly when Editable is true.
            if (NewCall || Editable)
            {
                FormForCreationAndEditing();
            }
            else
            {
                ReadOnlyForm();
            }


            scrollView.Content = g_Body;

            Content = scrollView;

            // Attendee names are resolved from dm.l_AllMuIds, so an empty cache is filled first
            // and GetAllUsers then continues into the same next step. A new call has no invitees,
            // so only the loading spinner is removed.
            if (dm.l_AllMuIds.Count == 0)
            {
                GetAllUsers();
            }
            else
            {
                if (!NewCall)
                {
                    GetInvitees();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(
                        () =>
                    {
                        RemoveIndicator();
                    });
                }
            }
        }

        /// <summary>
        /// Six rows: title (65), start date and time (55), end date and time (55), attendee search
        /// (80), recipient list (star, takes the rest) and buttons (50). Several controls share
        /// cells, so the order of the Children.Add calls decides what is drawn on top.
        /// </summary>
        void FormForCreationAndEditing()
        {
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65, GridUnitType.Absolute) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            #region Title

            // Column 0 (50 wide) holds the icon frame and column 1 the title entry.
            var titleInputGrid = new Grid
            {
                HeightRequest = 60,
                Padding = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            titleInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var icon_title = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_edit.png"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 5
            };

            var fr_activityName_Icon = new Frame
            {
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                HorizontalOptions = LayoutOptions.Start,
                CornerRadius = 5,
                WidthRequest = 50,
                IsClippedToBounds = true,
                HeightRequest = 60,

                Content = icon_title,
                HasShadow = false,
                Margin = new Thickness(5, 5, 2, 5),
            };

            titleInputGrid.Children.Add(fr_activityName_Icon);

            // Pre-filled with the existing title or an empty string, and capped at 40 characters.
            // Any text change enables the invite button through SendInviteButtonEnabled.
            e_VideoCallName = new CustomEntry
            {
                BackgroundColor = NewCall ? Color.White : Color.FromHex("FAFAFA"),
                TextColor = dm.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = dm.Options.PlaceholderTextColour,
                Placeholder = HelperMethods.GetTranslationText("Video Title", dm),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Create(0),
                FontSize = 16,
                Margin = new Thickness(5, 0, 5, 0),
                MaxLength = 40,
                Text = ex_VideoCall?.Title != null ? ex_VideoCall?.Title : ""
            };
            e_VideoCallName.TextChanged += SendInviteButtonEnabled;

            titleInputGrid.Children.Add(e_VideoCallName, 1, 0);

            if (!NewCall)
            {
                // For an existing call, a transparent BoxView added after the entry in the same
                // cell lies on top of it and receives the taps, so the title cannot be focused for
                // editing.
                titleInputGrid.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 1, 0);
            }

            g_Body.Children.Add(titleInputGrid, 0, 0);

            // Separator with no row given, so it lands in row 0; VerticalOptions End keeps it
            // along the bottom of the title row.
            g_Body.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("EDEDED"), HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 5, 5, 0), VerticalOptions = LayoutOptions.End });

            #endregion Title

            #region Date

            // Three columns: 50 for the icon, star for the date picker and 110 for the time
            // picker. The end-date grid below uses the same widths so the two rows line up.
            var dateGrid = new Grid
            {
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute) });

            var icon_Date = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_event.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 10
            };

            var fr_Date_Icon = new Frame
            {
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                HorizontalOptions = LayoutOptions.Start,
                CornerRadius = 5,
                HeightRequest = 60,
                Content = icon_Date,
                HasShadow = false,
                Margin = new Thickness(5, 5, 2, 5),
            };

            dateGrid.Children.Add(fr_Date_Icon, 0, 0);

            // Defaults to the existing call's start date or today, and is limited to today through
            // two years ahead. On iOS the dark theme picks a grey background and white text; other
            // platforms get a light grey background.
            dp_VideoStartTime = new DatePickerExtended
            {
                BackgroundColor = Device.RuntimePlatform == "iOS" ? global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"),
                TextColor = Device.RuntimePlatform == "iOS" && global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.White : Color.Black,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 15,
                Margin = new Thickness(0, 0),
                Date = ex_VideoCall?.Start_Date != null ? ex_VideoCall.Start_Date.Date : DateTime.Now.Date,
                Format = "dd/MM/yyyy",
                MaximumDate = DateTime.Now.Date.AddYears(2),
                MinimumDate = DateTime.Now.Date,
            };
            dp_VideoStartTime.DateSelected += SendInviteButtonEnabled;

            // The frames around the date and time pickers are enabled only for a new call, so an
            // existing call's dates cannot be changed from this page even when it is Editable.
            var fr_Date = new Frame
            {
                IsEnabled = NewCall,
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                CornerRadius = 5,
                Content = dp_VideoStartTime,
                HasShadow = false,
                Margin = new Thickness(5, 5, 2, 5),
            };

            dateGrid.Children.Add(fr_Date, 1, 0);

            // Defaults to the existing call's start time or the current time of day; for a new
            // call it is rounded below.
            tp_VideoStartTime = new TimePickerExtended
            {
                HeightRequest = 40,
                BackgroundColor = Device.RuntimePlatform == "iOS" ? global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"),
                TextColor = Color.Black,
                PlaceholderTextColor = Color.Black,
                Margin = new Thickness(0, 0),
                FontSize = 15,
                Time = ex_VideoCall?.Start_Date != null ? ex_VideoCall.Start_Date.TimeOfDay : DateTime.Now.TimeOfDay
            };
            // Focusing the time picker counts as a change and enables the invite button.
            tp_VideoStartTime.Focused += SendInviteButtonEnabled;

            var fr_TimeStart = new Frame
            {
                IsEnabled = NewCall,
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                CornerRadius = 5,
                Content = tp_VideoStartTime,
                HasShadow = false,
                Margin = new Thickness(2, 5, 5, 5),
            };

            dateGrid.Children.Add(fr_TimeStart, 2, 0);

            g_Body.Children.Add(dateGrid, 0, 1);

            var endDateGrid = new Grid
            {
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            endDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            endDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            endDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute) });

            endDateGrid.Children.Add(new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_arrow.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 10
            });

            dp_VideoEndTime = new DatePickerExtended
            {
                BackgroundColor = Device.RuntimePlatform == "iOS" ? global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"),
                TextColor = Device.RuntimePlatform == "iOS" && global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.White : Color.Black,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 15,
                Margin = new Thickness(0, 0),
                Date = ex_VideoCall?.End_Date != null ? ex_VideoCall.End_Date.Date : DateTime.Now.Date,
                Format = "dd/MM/yyyy",
                MaximumDate = DateTime.Now.Date.AddYears(2),
                MinimumDate = DateTime.Now.Date,
            };
            dp_VideoEndTime.DateSelected += SendInviteButtonEnabled;

            fr_Date = new Frame
            {
                IsEnabled = NewCall,
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                CornerRadius = 5,
                Content = dp_VideoEndTime,
                HasShadow = false,
                Margin = new Thickness(5, 5, 2, 5),
            };

            endDateGrid.Children.Add(fr_Date, 1, 0);

            tp_VideoEndTime = new TimePickerExtended
            {
                HeightRequest = 40,
                BackgroundColor = Device.RuntimePlatform == "iOS" ? global::Xamarin.Essentials.AppInfo.RequestedTheme == global::Xamarin.Essentials.AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"),
                TextColor = dm.Options.DarkText,
                Margin = new Thickness(0, 0),
                FontSize = 15,
                Time = ex_VideoCall?.End_Date != null ? ex_VideoCall.End_Date.TimeOfDay : DateTime.Now.TimeOfDay
            };
            tp_VideoEndTime.Focused += SendInviteButtonEnabled;

            // For a new call, rounds the default start up to the next quarter-hour, moves the end
            // by the same minutes, then adds 15 minutes to the end. Example: at 10:07 the start
            // becomes 10:15 and the end 10:30.
            if (ex_VideoCall == null)
            {
                var sensibleTimes = new List<int> { 0, 15, 30, 45 };

                // 1425 minutes is 23:45, the last quarter-hour of the day. Later start times are
                // clamped there so rounding up cannot cross midnight, and the end is clamped with
                // it.
                if (tp_VideoStartTime.Time > TimeSpan.FromMinutes(1425))
                {
                    tp_VideoStartTime.Time = TimeSpan.FromMinutes(1425);
                    tp_VideoEndTime.Time = TimeSpan.FromMinutes(1425);
                }

                // Steps one minute at a time until the minute is 0, 15, 30 or 45, at most 14
                // steps. Start and end began equal, so they stay equal here.
                while (!sensibleTimes.Contains(tp_VideoStartTime.Time.Minutes))
                {
                    tp_VideoStartTime.Time += TimeSpan.FromMinutes(1);
                    tp_VideoEndTime.Time += TimeSpan.FromMinutes(1);
                }

                // Adds 15 minutes only when the end is before 23:45, so the end stays on the same
                // day; from 23:45 the end remains equal to the start.
                if (tp_VideoEndTime.Time < TimeSpan.FromMinutes(1425))
                {
                    tp_VideoEndTime.Time += TimeSpan.FromMinutes(15);
                }
            }

            var fr_TimeEnd = new Frame
            {
                IsEnabled = NewCall,
                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                CornerRadius = 5,
                Content = tp_VideoEndTime,
                HasShadow = false,
                Margin = new Thickness(2, 5, 5, 5),
            };

            endDateGrid.Children.Add(fr_TimeEnd, 2, 0);

            g_Body.Children.Add(endDateGrid, 0, 2);

            #endregion Date

            // Separator placed in row 2, along the bottom of the end-date row.
            g_Body.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("EDEDED"), HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 5, 5, 0), VerticalOptions = LayoutOptions.End }, 0, 2);

            #region Add Attendees

            // Role icon in row 3. The picker added later has a left margin of 60, so it starts to
            // the right of this 40-wide frame.
            var fr_Icon = new Frame
            {

                BackgroundColor = Color.FromHex("EDEDED"),
                Padding = 1,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 40,
                IsClippedToBounds = true,
                HeightRequest = 30,
                CornerRadius = 5,
                HasShadow = false,
                Margin = new Thickness(5, 10, 2, 30),

                Content = new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_role.png"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Margin = new Thickness(5, 5),
                    DownsampleHeight = 30
                }
            };
            g_Body.Children.Add(fr_Icon, 0, 3);

            lbl_CantFind = new FontLabel { Text = "Can't find recipient?", TextColor = Color.DarkGray, FontFamily = dm.Options.TextFamilyBold, FontSize = 14, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, Margin = new Thickness(60, 0, 5, 5) };
            g_Body.Children.Add(lbl_CantFind, 0, 3);
            // Tapping the label opens SearchList with the ids already in l_Attendees and a
            // reference to this page, as a second route besides the inline autocomplete.
            lbl_CantFind.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command((sender) =>
            {
                Navigation.PushAsync(new SearchList(dm, l_Attendees.Select(s => s.Id).ToList(), null, this));
            }) });

            g_Body.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("EDEDED"), HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 5, 5, 0), VerticalOptions = LayoutOptions.End }, 0, 3);

            //Just used for when I need the keyboard to appear
            bv_KeyboardPlaceholder = new BoxView { IsVisible = false, ClassId = "KeyboardPlaceholder", HeightRequest = 400, BackgroundColor = Color.Transparent };
            // Shares row 4 with the recipient scroller. Acp_Picker_Focused shows this 400-high
            // transparent box while the picker's entry has focus and hides it again on unfocus.
            g_Body.Children.Add(bv_KeyboardPlaceholder, 0, 4);

            // Holds one Grid per attendee, created by AddRecipient; RemoveRecipient finds rows by
            // their ClassId.
            sl_Recipients = new StackLayout
            {
                IsVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 2),
                Spacing = 2
            };

            sv_RecipientsScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
                Margin = new Thickness(10, 5, 10, 10),
                Content = sl_Recipients
            };

            g_Body.Children.Add(sv_RecipientsScroller, 0, 4);
            // Loading spinner for the user and invitee fetch. RemoveIndicator deletes the first
            // ActivityIndicator in g_Body, which is this one because it is added before
            // ai_Recipient.
            g_Body.Children.Add(new ActivityIndicator { Color = Color.Gray, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsVisible = true, IsRunning = true }, 0, 4);

            // IsEnabled follows Editable, which is always true here because this form is only
            // built when Editable holds.
            acp_Picker = new AutoCompletePickerAmended(dm.Options, true, null, "Start typing... (find first name or surname)")
            {
                IsEnabled = Editable,
                IsVisible = true,
                BackgroundColor = Color.White,
                Margin = new Thickness(60, 10, 5, 5),
                VerticalOptions = LayoutOptions.Start
            };

            // Spans column 0 and rows 3 and 4 (the bottom bound 5 is exclusive), so suggestions
            // opened from the search row can drop down over the recipient list.
            g_Body.Children.Add(acp_Picker, 0, 1, 3, 5);

            // Text changes drive the search, a picked suggestion becomes an attendee, and both
            // focus events go to one handler that reads the focus flag.
            acp_Picker.TextChanged += Acp_Picker_TextChanged;
            acp_Picker.ItemSelected += Acp_Picker_ItemSelected;
            acp_Picker.IsEntryFocused += Acp_Picker_Focused;
            acp_Picker.IsEntryUnFocused += Acp_Picker_Focused;

            // ai_Recipient joins the search row after the loading spinner; RemoveIndicator relies
            // on that order.
            g_Body.Children.Add(ai_Recipient, 0, 3);

            #endregion Add Attendees

            // Two equal columns: discard or cancel on the left, invite or edit on the right.
            var g_Buttons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 5),
            };

            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var btn_Discard = new BackgroundButton { Text = HelperMethods.GetTranslationText("Discard", dm), BackgroundColor = dm.Options.LightGrey, TextColor = dm.Options.DarkText, FontSize = 15, CornerRadius = 5 };

            // On an existing call the left button cancels the meeting on the server instead of
            // only leaving the page.
            if (!NewCall)
            {
                btn_Discard.Text = HelperMethods.GetTranslationText("Cancel Call", dm);
                if (ex_VideoCall.Cancelled)
                {
                    btn_Discard.IsEnabled = false;
                }
            }

            g_Buttons.Children.Add(btn_Discard);
            btn_Discard.Clicked += async (sender, e) =>
            {
                // DisplayAlert returns true for the 'Continue' button. The title reuses the button
                // text, e.g. 'Cancel Call Video Meeting?'.
                if(await DisplayAlert($"{btn_Discard.Text} Video Meeting?", "Are you sure?", "Continue", "Cancel"))
                {
                    // A new call has nothing saved yet, so discarding only pops the page.
                    if (NewCall)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // Disabled while the request runs so the cancellation cannot be sent
                        // twice; it is re-enabled only on failure.
                        btn_Discard.IsEnabled = false;

                        Object_Type_Id[] loginNameIdStructures = new Object_Type_Id[l_Attendees.Count];

                        for (int i = 0; i < l_Attendees.Count; i++)
                        {
                            loginNameIdStructures[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_Attendees[i].Id, Type_Id = 2 };
                        }
                        // Cancels by storing a generic value against the call through
                        // Create_Generic_Bit with fixed table and key identifiers and the current
                        // user as amender; Id is sent as null.
                        dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Bit", new List<Param>
                        {
                            new Param {Name = "Parent_Id", Value = ex_VideoCall.Id},
                            new Param {Name = "Generic_Configuration_Table_Id", Value = 17},
                            new Param {Name = "Generic_Configuration_Key_Id", Value = 1477},
                            new Param {Name = "Value", Value = 1},
                            new Param {Name = "Amend_Id", Value = dm.MultiUser.MultiUserId},
                            new Param {Name = "Id", Value = null}
                        }, resBit =>
                        {
                            List<IdObj> rBitList = dm.DataAccess.GetList<IdObj>(resBit);
                            // Success means the first returned row has a positive Id. An empty
                            // list, or an Id of 0 or less, takes the error branch.
                            if (rBitList.Count > 0 && rBitList[0].Id > 0)
                            {
                                // On success the matching cached event and ex_VideoCall are marked
                                // cancelled in memory, so the caller's lists show the change after
                                // the pop without a reload. VideoCallChange tells the Events
                                // object that something changed.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    ev_Events.VideoCallChange = true;

                                    var calObj = ev_Events.l_AllEvents.FirstOrDefault(f => f.VideoCallId == ex_VideoCall.Id);

                                    if (calObj != null)
                                    {
                                        calObj.Cancelled = 1;
                                    }
                                    ex_VideoCall.Cancelled = true;
                                    ex_VideoCall.Cancelled_Date = DateTime.Now;

                                    await DisplayAlert("Cancelled", "Your meeting has been cancelled successfully", "OK");
                                    await Navigation.PopAsync();
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlert("Oops!", "Something went wrong", "OK");
                                    btn_Discard.IsEnabled = true;

                                });
                            }
                        });
                    }
                }
            };

            // Starts disabled; SendInviteButtonEnabled, AddRecipient and RemoveRecipient enable it
            // once the user changes something.
            btn_Invite = new BackgroundButton { Text = HelperMethods.GetTranslationText("Send Invite", dm), BackgroundColor = dm.Options.Primary, TextColor = Color.White, FontSize = 15, CornerRadius = 5, IsEnabled = false };

            if (!NewCall)
            {
                btn_Invite.Text = HelperMethods.GetTranslationText("Edit Invitees", dm);
            }

            g_Buttons.Children.Add(btn_Invite, 1, 0);
            btn_Invite.Clicked += async (sender, e) =>
            {
                // Checks run in order and each stops at the first failure with an alert: title
                // present, end date not before start date, start not in the past when it is today,
                // end after start on the same day, and at least one attendee.
                if (string.IsNullOrWhiteSpace(e_VideoCallName.Text))
                {
                    await DisplayAlert("Title", "No title given", "OK");
                    return;
                }

                // Joins the picked date and time and drops seconds and milliseconds. Example: a
                // time of 10:15:42 gives 10:15:00 on the picked date.
                DateTime start = dp_VideoStartTime.Date.Add(tp_VideoStartTime.Time).AddSeconds(-tp_VideoStartTime.Time.Seconds).AddMilliseconds(-tp_VideoStartTime.Time.Milliseconds);
                DateTime end = dp_VideoEndTime.Date.Add(tp_VideoEndTime.Time).AddSeconds(-tp_VideoEndTime.Time.Seconds).AddMilliseconds(-tp_VideoEndTime.Time.Milliseconds);

                // Only whole dates are compared here. An end earlier in the day on the same date
                // is caught by the same-day check below.
                if(start.Date > end.Date)
                {
                    await DisplayAlert("Dates", "End date must be set after the Start date", "OK");
                    return;
                }

                // The past-time check runs only when the start is today. Minutes are compared with
                // fractions: start 10:20 against now 10:20:30 gives 620 < 620.5 and is refused.
                if (start.Date == DateTime.Now.Date)
                {
                    if (start.TimeOfDay.TotalMinutes < DateTime.Now.TimeOfDay.TotalMinutes)
                    {
                        await DisplayAlert("Start Time", "Start time must be set in the future", "OK");
                        return;
                    }
                }
                // Equal start and end on the same day are refused by the >= test, so a 10:15 to
                // 10:15 call fails.
                if(start.Date == end.Date)
                {
                    if(start.TimeOfDay.TotalMinutes >= end.TimeOfDay.TotalMinutes)
                    {
                        await DisplayAlert("Time", "End time must be set after the Start time", "OK");
                        return;
                    }
                }

                if (l_Attendees.Count == 0)
                {
                    await DisplayAlert("No attendees", "No attendees at present", "OK");
                    return;
                }

                // Disabled before the request so repeated taps send one request; the null-response
                // path below turns it back on.
                btn_Invite.IsEnabled = false;

                // One Object_Type_Id per attendee, with the attendee's id as Object_Id and a fixed
                // Type_Id, sent as the User_List table parameter.
                Object_Type_Id[] loginNameIdStructures = new Object_Type_Id[l_Attendees.Count];

                for (int i = 0; i < l_Attendees.Count; i++)
                {
                    loginNameIdStructures[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_Attendees[i].Id, Type_Id = 2};
                }

                // Id stays null for a new call and carries the existing call's id for an edit. The
                // procedure takes it as InputOutput, and the success handler uses Id.HasValue to
                // tell the two outcomes apart.
                int? Id = null;
                if (!NewCall)
                {
                    btn_Invite.Text = "Editing Call";
                    Id = ex_VideoCall.Id;
                }
                else
                {
                    btn_Invite.Text = "Creating Call";
                }

                // Create_Meeting both creates and updates. The response is read as a
                // MeetingCreation whose ReturnValue is 0 or more on success and -1, -2 or -3 for
                // the limits reported below.
                dm.DataAccess.CallProcedure(dm.SessionId, "Create_Meeting", new List<Param>
                {
                    new Param {Name = "Title", Value = e_VideoCallName.Text},
                    new Param {Name = "Start_Date", Type = "datetime", Value = start, Direction = "Input"},
                    new Param {Name = "End_Date", Type = "datetime", Value = end, Direction = "Input"},
                    new Param {Name = "User_List", Type = "big_object_type_id_list", Value = loginNameIdStructures, Direction="Input"},
                    new Param {Name = "Amend_Id", Value = dm.MultiUser.MultiUserId},
                    new Param {Name = "ReturnValue", Type = "int", Value = "null", Direction="ReturnValue"},
                    new Param {Name = "Id", Type="BigInt", Value =Id, Direction="InputOutput"},
                },
                res =>
                {
                    var idReturn = dm.DataAccess.GetObject<MeetingCreation>(res);

                    if (idReturn != null && idReturn.ReturnValue > -1)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Edit path: after the success alert, patches the cached event entry
                            // and ex_VideoCall in place with the new title and dates, so the
                            // calling screens show the edit, then pops the page.
                            if (Id.HasValue)
                            {
                                await DisplayAlert("Success", "Your call has been updated successfully", "OK");

                                ev_Events.VideoCallChange = true;
                                var objectExists = ev_Events.l_AllEvents.FirstOrDefault(f => f.VideoCallId == ex_VideoCall.Id);
                                if (objectExists != null)
                                {
                                    objectExists.CourseName = e_VideoCallName.Text;
                                    objectExists.EventDate = start;
                                    // StartDate is kept as a dd/MM/yy string next to the DateTime
                                    // EventDate, so both must be updated together.
                                    objectExists.StartDate = start.ToString("dd/MM/yy");
                                    objectExists.EventEndDate = end;
                                }

                                ex_VideoCall.Start_Date = start;
                                ex_VideoCall.End_Date = end;
                                ex_VideoCall.Title = e_VideoCallName.Text;

                                await Navigation.PopAsync();

                            }
                            else
                            {
                                // Create path: the new call's id is not read from the
                                // Create_Meeting response; Get_Meeting is called for the current
                                // user and the id is taken from that list instead.
                                await DisplayAlert("Success", "Your call has been created successfully", "OK");

                                ev_Events.VideoCallChange = true;

                                // A one-element list holding only the current user, so the loop
                                // below builds exactly one Object_Type_Id.
                                List<MultiUserExtended> allMUsers = new List<MultiUserExtended>();
                                allMUsers.Add(dm.MultiUser);

                                Object_Type_Id[] currentUserStructures = new Object_Type_Id[allMUsers.Count];

                                for (int i = 0; i < allMUsers.Count; i++)
                                {
                                    currentUserStructures[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = dm.MultiUser.MultiUserId, Type_Id = 2 };
                                }

                                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Meeting", new List<Param>
                                        {
                                            new Param {Name = "User_List", Type = "Big_Object_Type_Id_List", Value = currentUserStructures, Direction="Input"},
                                        }, res_Updated =>
                                {
                                    // Replaces the cached list of the user's video calls with the
                                    // fresh server list.
                                    ev_Events.l_VideoCalls = dm.DataAccess.GetList<VideoCall>(res_Updated);

                                    // OrderBy on a bool puts false before true and keeps the
                                    // original order within each group, so LastOrDefault returns
                                    // the last call in server order that the current user created,
                                    // or the last call overall when they created none.
                                    var videoCall = ev_Events.l_VideoCalls.OrderBy(o => o.Created_By_Id == dm.MultiUser.MultiUserId).LastOrDefault();

                                    if (videoCall != null)
                                    {
                                        // Adds an entry to the events list so the new call shows
                                        // without a refetch. Its fields mirror the values the edit
                                        // path patches, plus fixed venue and type labels.
                                        ev_Events.l_AllEvents.Add(new Events_View
                                        {
                                            Cancelled = 0,
                                            CourseName = e_VideoCallName.Text,
                                            EventDate = start,
                                            StartDate = start.ToString("dd/MM/yy"),
                                            EventEndDate = end,
                                            VenueName = "Video Call",
                                            CourseType = "Video Call",
                                            EventCourseActive = 1,
                                            VideoCallId = videoCall.Id,
                                            Organiser = videoCall.Created_By,
                                            EventCourseId = -2
                                        });
                                    }

                                    // The pop is posted to the main thread because this runs
                                    // inside the Get_Meeting callback.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Navigation.PopAsync();
                                    });
                                });

                            }
                        });
                    }
                    else
                    {
                        // A non-null response with -1, -2 or -3 shows the alert for that limit. A
                        // null response shows a generic error and re-enables both buttons.
                        if (idReturn != null)
                        {
                            switch (idReturn.ReturnValue)
                            {
                                case -1:
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert("Oops!", "Too many attendees have been supplied", "OK");
                                    });
                                    break;

                                case -2:
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert("Oops!", "Your company has reached their limit for creating calls this month", "OK");
                                    });
                                    break;

                                case -3:
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert("Oops!", "You have reached your limit for creating calls this month", "OK");
                                    });
                                    break;
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Oops!", "Something went wrong. Please try again", "OK");
                                btn_Invite.IsEnabled = true;
                                btn_Discard.IsEnabled = true;
                            });
                        }
                    }
                });
            };

            g_Body.Children.Add(g_Buttons, 0, 5);

            // On Android both time pickers are snapped to quarter-hours as they change. The
            // handler is attached after the defaults are set, so the initial rounding above does
            // not trigger the notice.
            if (Device.RuntimePlatform == "Android" && tp_VideoStartTime != null)
            {
                tp_VideoStartTime.PropertyChanged += StartTimePicker_PropertyChanged;
                tp_VideoEndTime.PropertyChanged += StartTimePicker_PropertyChanged;
            }
        }

        /// <summary>
        /// Shows the keyboard placeholder while the picker's entry has focus (b_Focus true) and
        /// hides it otherwise; both the focus and the unfocus event land here.
        /// </summary>
        private void Acp_Picker_Focused(object sender, AutoCompleteFocusEventArgs e)
        {
            if (e.b_Focus)
            {
                bv_KeyboardPlaceholder.IsVisible = true;
            }
            else
            {
                bv_KeyboardPlaceholder.IsVisible = false;
            }
        }

        /// <summary>
        /// Three rows: details (auto height), the 'Attendees' caption (auto) and the scrolling
        /// attendee list, which takes the rest. Used when the call is not Editable because someone
        /// else created it, it starts within ten minutes or has started, or it is cancelled.
        /// </summary>
        void ReadOnlyForm()
        {
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // sl_Details is only created here, and AddJoinAndCalendarInvite adds its buttons to
            // it, so the join and calendar buttons appear only on this form.
            sl_Details = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15, 15),
                Spacing = 10
            };

            sl_Details.Children.Add(
                            new FontLabel
                            {
                                Text = ex_VideoCall.Title,
                                TextColor = dm.Options.Secondary,
                                FontFamily = dm.Options.TextFamilyBold,
                                FontSize = 22,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 0, 0, 15)
                            });

            sl_Details.Children.Add(
                            new FontLabel
                            {
                                Text = "Start",
                                TextColor = Color.LightGray,
                                FontFamily = dm.Options.TextFamily,
                                FontSize = 16,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            });

            // Start and end are shown with day, short month name, year and 24-hour time.
            sl_Details.Children.Add(
                            new FontLabel
                            {
                                Text = ex_VideoCall.Start_Date.ToString("dd MMM yyyy, HH:mm"),
                                TextColor = dm.Options.Secondary,
                                FontFamily = dm.Options.TextFamilyBold,
                                FontSize = 16,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 0, 0, 15)
                            });

            sl_Details.Children.Add(
                            new FontLabel
                            {
                                Text = "End",
                                TextColor = Color.LightGray,
                                FontFamily = dm.Options.TextFamily,
                                FontSize = 16,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            });

            sl_Details.Children.Add(
                            new FontLabel
                            {
                                Text = ex_VideoCall.End_Date.ToString("dd MMM yyyy, HH:mm"),
                                TextColor = dm.Options.Secondary,
                                FontFamily = dm.Options.TextFamilyBold,
                                FontSize = 16,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 0, 0, 15)
                            });

            // The details stack goes to row 0, the caption to row 1 and the attendee list to row
            // 2.
            g_Body.Children.Add(sl_Details);

            g_Body.Children.Add(
                            new FontLabel
                            {
                                Margin = new Thickness(15, 10),
                                Text = "Attendees",
                                TextColor = Color.LightGray,
                                FontFamily = dm.Options.TextFamily,
                                FontSize = 16,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            }, 0, 1);

            sl_Recipients = new StackLayout
            {
                BackgroundColor = Color.White,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 2),
                Spacing = 2
            };

            sv_RecipientsScroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
                Margin = new Thickness(10, 5, 10, 10),
                Content = sl_Recipients
            };

            g_Body.Children.Add(sv_RecipientsScroller, 0, 2);
            // Loading spinner over the attendee list until GetInvitees finishes. RemoveIndicator
            // removes it, and this form has no other ActivityIndicator in g_Body.
            g_Body.Children.Add(new ActivityIndicator { Color = Color.Gray, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsVisible = true, IsRunning = true }, 0, 2);
        }

        /// <summary>
        /// Reads l_Attendees, so it must run after the attendee rows are added. GetInvitees posts
        /// this call after its AddRecipient posts, so the list is filled first.
        /// </summary>
        void AddJoinAndCalendarInvite()
        {
            var gr_Buttons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 5),
                ColumnSpacing = 10,
            };

            // The base column (3 star) holds the calendar button. A 1-star join column is inserted
            // before it when joining is possible, giving a 1:3 split.
            gr_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // IsInCall: the user created or attends the call, it starts within ten minutes or has
            // started, has not ended, and is not cancelled. Example: start 10:00, now 9:52, and
            // 10:00 < 10:02, so Join shows. CanBeScheduled needs the same membership and a future
            // start, so both hold from ten minutes before the start until the start.
            bool IsInCall = ex_VideoCall != null && (ex_VideoCall.Created_By_Id == dm.MultiUser.MultiUserId || l_Attendees.Any(a => a.Id == dm.MultiUser.MultiUserId)) && ex_VideoCall.Start_Date < DateTime.Now.AddMinutes(10) && ex_VideoCall.End_Date > DateTime.Now && !ex_VideoCall.Cancelled;
            bool CanBeScheduled = ex_VideoCall != null && (ex_VideoCall.Created_By_Id == dm.MultiUser.MultiUserId || l_Attendees.Any(a => a.Id == dm.MultiUser.MultiUserId)) && ex_VideoCall.Start_Date > DateTime.Now && !ex_VideoCall.Cancelled;

            if (IsInCall)
            {
                gr_Buttons.ColumnDefinitions.Insert(0, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                btn_Join = new BackgroundButton { FontFamily = dm.Options.TextFamily, FontSize = 16, FontAttributes = FontAttributes.Bold, Text = "Join", BackgroundColor = dm.Options.Primary, TextColor = Color.White, CornerRadius = 5 };
                gr_Buttons.Children.Add(btn_Join);
                btn_Join.Clicked += async (object sender, EventArgs e) =>
                {
                    // Disabled to absorb double taps, then re-enabled after 500 ms whether or not
                    // the URL fetch below has returned.
                    btn_Join.IsEnabled = false;

                    // First and last name joined with an encoded space, because the name is placed
                    // into a URL query string.
                    string displayName = dm.MultiUser.Firstname + "%20" + dm.MultiUser.Surname;

                    // Without a stored External_Url, Get_Meeting is asked for this call by id
                    // (Id_List) and the current user. The first result's URL is stored on
                    // ex_VideoCall so later taps skip the fetch, and if nothing comes back nothing
                    // opens.
                    if (ex_VideoCall.External_Url == null)
                    {
                        List<MultiUserExtended> allMUsers = new List<MultiUserExtended>();
                        allMUsers.Add(dm.MultiUser);

                        Object_Type_Id[] loginNameIdStructures = new Object_Type_Id[allMUsers.Count];

                        for (int i = 0; i < allMUsers.Count; i++)
                        {
                            loginNameIdStructures[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = dm.MultiUser.MultiUserId, Type_Id = 2 };
                        }

                        var callIds = new List<int>();
                        callIds.Add(ex_VideoCall.Id);

                        dm.DataAccess.CallProcedure(dm.SessionId, "Get_Meeting", new List<Param>
                        {
                            new Param {Name = "Id_List", Type = "idlist", Value = callIds.Select(s => (object)s).ToArray(), Direction="Input"},
                            new Param {Name = "User_List", Type = "Big_Object_Type_Id_List", Value = loginNameIdStructures, Direction="Input"},
                        }, res_Updated =>
                        {
                            var videoCalls = dm.DataAccess.GetList<VideoCall>(res_Updated);

                            if(videoCalls.Count > 0) {
                                ex_VideoCall.External_Url = videoCalls[0].External_Url;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    OpenWhereby(displayName);
                                });
                            }

                        });
                    }
                    else
                    {
                        OpenWhereby(displayName);
                    }

                    await Task.Delay(500);

                    btn_Join.IsEnabled = true;
                };

            }

            // Calendar button with an icon in a 40-wide column, placed in the last column of
            // gr_Buttons, which is the 3-star column whether or not a join column was inserted.
            if (CanBeScheduled)
            {
                var fr_addToCalendar = new Frame
                {
                    BackgroundColor = Color.FromHex("EDEDED"),
                    HorizontalOptions = LayoutOptions.Start,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Margin = new Thickness(0),
                    Padding = 4
                };

                var gr_LayoutCalendar = new Grid
                {
                    BackgroundColor = Color.FromHex("EDEDED"),
                };

                gr_LayoutCalendar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                gr_LayoutCalendar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                fr_addToCalendar.Content = gr_LayoutCalendar;

                gr_LayoutCalendar.Children.Add(new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_role.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Margin = 5
                });

                btn_AddToCalendar = new BackgroundButton { FontFamily = dm.Options.TextFamily, FontSize = 16, FontAttributes = FontAttributes.Bold, Text = "Add To Calendar", BackgroundColor = Color.FromHex("EDEDED"), TextColor = dm.Options.Secondary, CornerRadius = 0 };
                gr_LayoutCalendar.Children.Add(btn_AddToCalendar, 1, 0);

                gr_Buttons.Children.Add(gr_LayoutCalendar, gr_Buttons.ColumnDefinitions.Count - 1, 0);

                btn_AddToCalendar.Clicked += async (object sender, EventArgs e) =>
                {
                    try
                    {
                        string alertNames = new[] { "Video Call" }
                                                                .Aggregate((arg1, arg2) => arg1 + (!string.IsNullOrWhiteSpace(arg2) ? ", " + arg2 : ""));

                        // Checks the calendar permission, requests it once if missing, then checks
                        // again. A second refusal shows an explanation and opens the app settings
                        // instead of continuing.
                        if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar) != PermissionStatus.Granted)
                        {
                            await CrossPermissions.Current.RequestPermissionsAsync(Permission.Calendar);
                            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar) != PermissionStatus.Granted)
                            {
                                await DisplayAlert("Permission required", "Before we can add events to your calendar, you'll first need to grant us the calendar permission from your settings menu.", "OK");

                                CrossPermissions.Current.OpenAppSettings();
                                return;
                            }
                        }

                        var calendars = await CrossCalendars.Current.GetCalendarsAsync();
                        // Only calendars that allow editing events are offered. Each is labelled
                        // 'AccountName - Name', and the same label is used to find the chosen
                        // calendar again.
                        var calendarNames = calendars
                            .Where(calendar => calendar.CanEditEvents)
                            .Select(calendar => $"{calendar.AccountName} - {calendar.Name}");
                        if (!calendarNames.Any())
                        {
                            await DisplayAlert("No Writable Calendar Found", "Unfortunately, we couldn't find any writable calendars on this device.", "OK");
                            return;
                        }
                        // The event is built from the call's title and dates, with a fixed
                        // location and an empty description.
                        var calendarEvent = new CalendarEvent
                        {
                            Name = ex_VideoCall.Title,
                            Start = ex_VideoCall.Start_Date,
                            End = ex_VideoCall.End_Date,

                            Location = "Video Call",
                            Description = ""
                        };

                        // The action sheet and the add run in a posted lambda with their own
                        // try/catch, because an exception thrown there happens after this handler
                        // has returned and would not reach the outer catch.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                          try
                          {
                            var calendarNameChoice = await DisplayActionSheet("Select Calendar", "Cancel", null, calendarNames.ToArray());

                            Plugin.Calendars.Abstractions.Calendar foundCalendar = null;
                            // A null choice, or the Cancel text, matches no label and adds
                            // nothing. If two calendars share a label, the loop keeps the last
                            // match.
                            if (calendarNameChoice != null)
                            {
                                foreach (var calendar in calendars)
                                {
                                    if (calendarNameChoice.Equals($"{calendar.AccountName} - {calendar.Name}"))
                                    {
                                        foundCalendar = calendar;
                                    }
                                }

                                if (foundCalendar != null)
                                {
                                    await CrossCalendars.Current.AddOrUpdateEventAsync(foundCalendar, calendarEvent);
                                    await DisplayAlert("Meeting Created", "The meeting has been added to your calender", "OK");
                                }
                            }
                          }
                          catch (Exception)
                          {
                            await DisplayAlert("Something went wrong", "An error occurred when adding the meeting to your calendar, sorry for the inconvinence", "OK");
                          }
                        });
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Something went wrong", "An error occurred when adding the meeting to your calendar, sorry for the inconvinence", "OK");
                    }
                };
            }

            if ((IsInCall || CanBeScheduled) && sl_Details != null)
            {
                sl_Details.Children.Add(gr_Buttons);
            }
        }

        /// <summary>
        /// Reads ex_VideoCall.External_Url, which both callers set first. On Android, camera and
        /// microphone permissions are ensured and the meeting loads in an embedded page; on other
        /// platforms the URL is handed to the system.
        /// </summary>
        private async void OpenWhereby(string displayName)
        {
            if (Device.RuntimePlatform == "Android")
            {
                // Item1 is tested as the all-granted flag and Item2 is passed on as the refused
                // permissions.
                var EnsurePermissons = await MediaController.EnsurePermissions(Permission.Camera, Permission.Microphone);
                if (!EnsurePermissons.Item1)
                {
                    AlertNonGrantedPermissions(EnsurePermissons.Item2);
                }
                else
                {
                    var videoCallWebView = new VideoCallWebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

                    // Wraps the meeting URL in an iframe with embed and display-name query
                    // parameters and with camera, microphone, fullscreen and speaker allowed, so
                    // the call runs inside the app's web view.
                    var sBody = "<div><iframe style=\"width:99%;height:100%;margin:0px;border:none;padding:0px;\" src=\"" + ex_VideoCall.External_Url + "?embed&iframeSource=cpllearning&displayName=" + displayName + "&skipMediaPermissionPrompt\" allow=\"camera;microphone;fullscreen;speaker;\" /></div >";

                    videoCallWebView.Source = new HtmlWebViewSource
                    {
                        Html = @"<html><head><style type=""text/css"">html, body { background: tranparent; }</style></head><body>" + sBody + "</body></html>"
                    };

                    await Navigation.PushAsync(new ContentPage { Title = "Whereby", Content = videoCallWebView });
                }
            }
            else
            {
                // On other platforms, an OS major version above 12 opens the URL directly; older
                // versions warn first and open it only if OK is chosen.
                if (CrossDeviceInfo.Current.VersionNumber.Major > 12)
                {
                    Device.OpenUri(new Uri(ex_VideoCall.External_Url));
                }
                else
                {
                    if(await DisplayAlert("Warning", "Video Calls work in Safari on iOS 13 or above. You may have to download the whereby app to access your calls otherwise", "OK", "Cancel"))
                    {
                        Device.OpenUri(new Uri(ex_VideoCall.External_Url));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated list of translated permission names and asks whether to open
        /// settings. Example: [Camera, Microphone] gives 'Camera,Microphone' before translation.
        /// </summary>
        private async void AlertNonGrantedPermissions(Permission[] nonGrantedPermissions)
        {
            string permission = "";

            for (int i = 0; i < nonGrantedPermissions.Count(); i++)
            {
                permission += HelperMethods.GetTranslationText(nonGrantedPermissions[i].ToString(), dm);
                if (i != nonGrantedPermissions.Count() - 1)
                {
                    permission += ",";
                }
            }

            var message = "";

            if (Device.RuntimePlatform == "iOS")
            {
                message += HelperMethods.GetTranslationText("Enable us to access your camera and microphone", dm) + ".\n\n";
            }

            message += "NB. " + HelperMethods.GetTranslationText("Could not Join as the following permissions are not granted", dm) + ":";

            // Button order matters: 'Cancel' is the accept button and 'Yes' the cancel button, so
            // a true result means the user declined and the method returns, while false goes on to
            // open the settings.
            var alertChoice = await Application.Current.MainPage.DisplayAlert
                (HelperMethods.GetTranslationText("Notice", dm), message + " " + permission + "\n\n" + HelperMethods.GetTranslationText("Would you like to open your settings to grant these permissions now", dm), HelperMethods.GetTranslationText("Cancel", dm), HelperMethods.GetTranslationText("Yes", dm));

            if (alertChoice)
                return;

            // Any exception from opening settings is shown in an alert instead of escaping this
            // async void method.
            try
            { //Open App Settings
                CrossPermissions.Current.OpenAppSettings();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Notice", "Failed to open settings: " + ex.Message, "Close");
            }
        }

        /// <summary>
        /// Runs on any property change of either Android time picker and snaps its Time to a
        /// quarter-hour by clamping to 23:45 and then rounding up minute by minute. Example: 10:07
        /// becomes 10:15, and 23:52 becomes 23:45.
        /// </summary>
        private void StartTimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TimePickerExtended tp = (TimePickerExtended)sender;

            var sensibleTimes = new List<int> { 0, 15, 30, 45 };

            TimeSpan newSpan = tp.Time;

            if (!sensibleTimes.Contains(newSpan.Minutes))
            {
                // Records that the user's pick was off-interval so the notice is shown. It is set
                // before Time is written back.
                b_TimePickedIntervalChanged = true;
            }

            if (newSpan > TimeSpan.FromMinutes(1425))
            {
                newSpan = TimeSpan.FromMinutes(1425);
            }

            while (!sensibleTimes.Contains(newSpan.Minutes))
            {
                newSpan += TimeSpan.FromMinutes(1);
            }

            // Writing a new Time raises PropertyChanged and re-enters this handler. That pass
            // finds an on-interval time and changes nothing, and whichever pass first sees the
            // flag shows the notice and clears it, so the notice appears once.
            tp.Time = newSpan;

            if (b_TimePickedIntervalChanged)
            {
                DisplayAlert("Time Change", "Chats set at 15 minute intervals", "OK");

                b_TimePickedIntervalChanged = false;
            }
        }

        /// <summary>
        /// Shared by the title, date and time events; enables the invite button only when the call
        /// is Editable. btn_Invite exists whenever Editable is true, since both come from the
        /// editable form.
        /// </summary>
        private void SendInviteButtonEnabled(object sender, EventArgs e)
        {
            if (Editable)
            {
                btn_Invite.IsEnabled = true;
            }
        }

        /// <summary>
        /// Picking a suggestion adds it as an attendee through RecipientChanged, using the item's
        /// id and display text.
        /// </summary>
        private void Acp_Picker_ItemSelected(object sender, AutoCompleteItemSelectedEventArgs e)
        {
            RecipientChanged(e.Id, e.Text);
        }

        private void Acp_Picker_TextChanged(object sender, AutoCompleteTextChangedEventArgs e)
        {
            // Searches from three characters up, and shorter text clears the suggestion list.
            // Example: 'jo' clears, 'joh' searches.
            if (e.NewTextValue.Length > 2)
            {
                s_RecipientSearch = e.NewTextValue;
                GetValidRecipients(e.NewTextValue);
            }
            else
            {
                acp_Picker.ItemSource = null;
            }
        }

        private void RecipientChanged(int id, string text)
        {
            // Picked suggestions are added with AllowRecipient false, so picking yourself is
            // refused and a successful add enables the invite button.
            var user = new Recipient { Id = id, Description = text, Type = "User" };
            AddRecipient(user, false);

            // The handler is detached while the text is cleared, so the clear does not run the
            // search handler.
            acp_Picker.TextChanged -= Acp_Picker_TextChanged;
            acp_Picker.Text = "";
            acp_Picker.TextChanged += Acp_Picker_TextChanged;
        }

        /// <summary>
        /// Loads the active users of the current user's multi into the shared cache dm.l_AllMuIds,
        /// then continues as the constructor's cached path does: invitees for an existing call, or
        /// only spinner removal for a new one.
        /// </summary>
        private void GetAllUsers()
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsers", new List<Param>
                    {
                        new Param {Name = "MultiId", Value = dm.MultiUser.MultiId },
                        new Param {Name = "Active", Value = 1 }
                    }, ar =>
                    {
                        dm.l_AllMuIds = dm.DataAccess.GetList<MultiUser>(ar);
                        if (!NewCall)
                        {
                            GetInvitees();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RemoveIndicator();
                            });
                        }
            });
        }

        private void GetInvitees()
        {
            // Reads the links stored for this call under fixed table and key identifiers; each
            // GenericLink's Link_Id is an invited user's id.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link", new List<Param>
                {
                    new Param {Name = "Object_Id", Value = ex_VideoCall.Id },
                    new Param {Name = "Object_Generic_Configuration_Table_Id", Value = 17 },
                    new Param {Name = "Generic_Configuration_Key_Id", Value = 1475 },
                    new Param {Name = "Link_Generic_Configuration_Table_Id", Value = 2 }
                }, ar_Link =>
                {
                    var glList = dm.DataAccess.GetList<GenericLink>(ar_Link);

                    if (glList.Count > 0)
                    {
                        // The creator is listed first with a '(Meeting creator)' suffix unless the
                        // creator is the current user. The creator and each link are added only
                        // when found in dm.l_AllMuIds, so users missing from the cache are
                        // skipped.
                        if (ex_VideoCall.Created_By_Id != dm.MultiUser.MultiUserId)
                        {
                            var Creator = dm.l_AllMuIds.FirstOrDefault(a => a.MultiUserId == ex_VideoCall.Created_By_Id);
                            if (Creator != null)
                            {
                                // Loaded attendees pass AllowRecipient true, so the current user
                                // can appear in the list and loading does not enable the invite
                                // button.
                                AddRecipient(new Recipient
                                {
                                    Id = ex_VideoCall.Created_By_Id,
                                    Type = "User",
                                    Description = Creator.Firstname + " " + Creator.Surname + " (Meeting creator)"
                                }, true);
                            }
                        }

                        foreach (var gl in glList)
                        {
                            var da = dm.l_AllMuIds.FirstOrDefault(a => a.MultiUserId == gl.Link_Id);
                            if (da != null)
                            {
                                AddRecipient(new Recipient
                                {
                                    Id = gl.Link_Id,
                                    Type = "User",
                                    Description = da.Firstname + " " + da.Surname
                                }, true);
                            }
                        }
                        // Spinner removal and the join and calendar buttons are posted after the
                        // AddRecipient posts above. With no links, only the spinner is removed and
                        // no join or calendar buttons are shown.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RemoveIndicator();
                            AddJoinAndCalendarInvite();

                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RemoveIndicator();

                        });
                    }
                });
        }

        /// <summary>
        /// Removes the first ActivityIndicator among g_Body's children, which is the loading
        /// spinner. In the editable form, a second call would remove ai_Recipient, which comes
        /// after it.
        /// </summary>
        private void RemoveIndicator()
        {
            if (g_Body.Children.Any(a => (a is ActivityIndicator)))
            {
                var da = g_Body.Children.FirstOrDefault(f => (f is ActivityIndicator));
                var index = g_Body.Children.IndexOf(da);
                g_Body.Children.RemoveAt(index);
            }
        }

        /// <summary>
        /// Turns on the search spinner, requests the first page of up to six matches, and on the
        /// main thread rebuilds recipientDictionary and assigns it as the picker's items.
        /// </summary>
        private void GetValidRecipients(string query)
        {
            if (query == s_RecipientSearch)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ChangeActivityLoader(true);
                });

                dm.DataAccess.CallProcedure(dm.SessionId, "Auto_Complete_Multiusers", new List<Param>
                {
                    new Param {Name = "Multiuserid", Value = dm.MultiUser.MultiUserId},
                    new Param {Name = "Search_Term", Value = query},
                    new Param {Name = "CurrentPage", Value = 1 },
                    new Param {Name = "PageSize", Value = 6 }
                }, res =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var listRecipient = dm.DataAccess.GetList<MultiUserSummary>(res);

                        ChangeActivityLoader(false);
                        // A new dictionary is built for each response, so suggestions from the
                        // previous query are dropped. Dictionary.Add would throw if a response
                        // held the same MultiUserId twice.
                        recipientDictionary = new Dictionary<int, string>();

                        foreach (var recipient in listRecipient)
                        {
                            // Entry text is 'First Last', with ' - (SiteName)' appended when a
                            // site is present.
                            recipientDictionary.Add(recipient.MultiUserId, recipient.Firstname + " " + recipient.Surname + (!string.IsNullOrWhiteSpace(recipient.SiteName) ? " - (" + recipient.SiteName + ")" : ""));
                        }

                        //if no recipients exist add 'no match found'
                        if (listRecipient.Count == 0 && !ai_Recipient.IsRunning)
                        {
                            // ChangeActivityLoader(false) has already run, so the IsRunning test
                            // is false here and an empty response always gets the placeholder
                            // under key -1.
                            recipientDictionary.Add(-1, "No match found");
                        }

                        acp_Picker.ItemSource = recipientDictionary;
                    });
                });
            }
        }

        /// <summary>
        /// Shows and spins, or hides and stops, the small search spinner together.
        /// </summary>
        private void ChangeActivityLoader(bool On)
        {
            ai_Recipient.IsRunning = On;
            ai_Recipient.IsVisible = On;
        }

        internal void AddRecipient(Recipient RecipientInfo, bool AllowRecipient)
        {
            // Posted to the main thread, so the add happens later and callers on any thread may
            // use it. Refuses the current user unless AllowRecipient is true, and refuses any id
            // already in l_Attendees, with an alert in both cases.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (RecipientInfo.Id == dm.MultiUser.MultiUserId && !AllowRecipient)
                {
                    DisplayAlert(HelperMethods.GetTranslationText("Notice", dm), HelperMethods.GetTranslationText("You are already part of this chat", dm), HelperMethods.GetTranslationText("Close", dm));
                    return;
                }

                if (l_Attendees.Any(c => c.Id == RecipientInfo.Id))
                {
                    DisplayAlert(HelperMethods.GetTranslationText("Notice", dm), HelperMethods.GetTranslationText("This recipient is already in the list", dm), HelperMethods.GetTranslationText("Close", dm));
                    return;
                }

                l_Attendees.Add(RecipientInfo);

                // This local g_Body hides the page's grid and is the row for this attendee. Its
                // ClassId 'Type-Id' (e.g. 'User-42') is how RemoveRecipient finds it.
                var g_Body = new Grid
                {
                    Padding = 0,
                    ColumnSpacing = 0,
                    ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id,
                    HeightRequest = 50
                };

                g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });
                g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                g_Body.Children.Add(new BoxView { BackgroundColor = Color.White }, 0, 3, 0, 1);

                // Initials come from the first letters of the first two words: 'Ann Lee (Meeting
                // creator)' gives 'AL', and a single word 'Ann' gives 'A'. The description needs
                // at least one non-space character because strSplit[0] is read unconditionally.
                string[] strSplit = RecipientInfo.Description.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                var str = strSplit[0].Substring(0, 1);
                if (strSplit.Length > 1)
                {
                    str += strSplit[1].Substring(0, 1);
                }

                g_Body.Children.Add(new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 44,
                    WidthRequest = 44,
                    CornerRadius = 22,
                    BorderColor = Color.White,
                    BorderWidth = 0,
                    BackgroundColor = Color.FromHex("C9005C"),
                    TextColor = Color.White,
                    FontSize = 11,
                    Margin = new Thickness(5, 0, 5, 5),
                    Text = str
                });

                var sl_NameAndOrg = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 2
                };

                g_Body.Children.Add(sl_NameAndOrg, 1, 0);

                sl_NameAndOrg.Children.Add(
                    new Label
                    {
                        Text = RecipientInfo.Description,
                        FontSize = Device.RuntimePlatform == "iOS" ? 14 : 13,
                        TextColor = dm.Options.DarkText,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(3, 0),
                        BackgroundColor = dm.Options.Transparent,
                        Margin = new Thickness(5, 0, 5, -20),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation
                    });

                // The site comes from dm.l_AllUsers, a different cache from l_AllMuIds. When the
                // user is not there or has no site, 'No site' is shown.
                var muSummary = dm.l_AllUsers.FirstOrDefault(f => f.MultiUserId == RecipientInfo.Id);
                sl_NameAndOrg.Children.Add(
                    new Label
                    {
                        Text = !string.IsNullOrWhiteSpace(muSummary?.SiteName) ? muSummary?.SiteName : "No site",
                        FontSize = Device.RuntimePlatform == "iOS" ? 14 : 13,
                        TextColor = Color.LightGray,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(3, 0),
                        BackgroundColor = dm.Options.Transparent,
                        Margin = new Thickness(5, 20, 5, 0)
                    });

                // Removal control only on editable pages: an 'X' label with a transparent BoxView
                // over it that takes the tap.
                if (Editable)
                {
                    g_Body.Children.Add(
                        new Label
                        {
                            Text = "X",
                            FontAttributes = FontAttributes.Bold,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 12,
                            TextColor = dm.Options.DarkText
                        }, 2, 0);

                    var bv_RemoveBtnHit = new BoxView
                    {
                        ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id,
                        BackgroundColor = dm.Options.Transparent
                    };

                    g_Body.Children.Add(bv_RemoveBtnHit, 2, 0);
                    bv_RemoveBtnHit.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command((sender) =>
                    {
                        // Recovers type and id from the ClassId by splitting at the first hyphen:
                        // 'User-42' gives 'User' and 42.
                        var bv = bv_RemoveBtnHit;
                        var iClassId = bv.ClassId;
                        var type = iClassId.Substring(0, iClassId.IndexOf("-", StringComparison.Ordinal));
                        var id = int.Parse(iClassId.Substring(type.Length + 1));

                        // An existing call must keep one attendee, so removing the last one is
                        // refused. A new call may go down to zero, which the invite handler then
                        // refuses.
                        if(!NewCall && l_Attendees.Count == 1)
                        {
                            DisplayAlert("Warning", "You must have at least one attendee", "OK");
                            return;
                        }

                        RemoveRecipient(new Recipient { Id = id, Type = type });
                    })
                });
                }

                sl_Recipients.Children.Add(g_Body);

                sv_RecipientsScroller.IsVisible = true;

                // btn_Invite is null on the read-only form. Only adds made by the user
                // (AllowRecipient false) on editable pages enable it; rows loaded from the server
                // leave it unchanged.
                if (btn_Invite != null)
                {
                    if (!btn_Invite.IsEnabled && Editable && !AllowRecipient)
                    {
                        btn_Invite.IsEnabled = true;
                    }
                }
            });
        }

        internal void RemoveRecipient(Recipient RecipientInfo)
        {
            // Removes the attendee matching both Id and Type from l_Attendees and its row from
            // sl_Recipients; either one may be missing without error.
            Device.BeginInvokeOnMainThread(() =>
            {
                var description = l_Attendees.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
                if (description != null)
                {
                    l_Attendees.Remove(description);
                }

                // Cast<Grid> needs every child of sl_Recipients to be a Grid, which holds while
                // only AddRecipient adds to it.
                var item = sl_Recipients.Children.Cast<Grid>().FirstOrDefault(f => f.ClassId == RecipientInfo.Type + "-" + RecipientInfo.Id);
                if (item != null)
                {
                    sl_Recipients.Children.Remove(item);
                }

                // Hides the scroller once the last row is gone but never shows a hidden one;
                // AddRecipient is what makes it visible.
                sv_RecipientsScroller.IsVisible = sv_RecipientsScroller.IsVisible && sl_Recipients.Children.Count != 0;

                if (btn_Invite != null)
                {
                    // Any removal on an editable page counts as a change and enables the invite
                    // button.
                    if (Editable)
                    {
                        btn_Invite.IsEnabled = true;
                    }
                }
            });
        }
    }
}

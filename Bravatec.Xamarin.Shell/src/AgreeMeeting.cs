/*
 * Shows a form for agreeing the date, time and location of a meeting with the employee on an
 * appraisal assignment, then sends that assignment back through a stored procedure call with a new
 * status and the meeting details. The constructor builds the layout and wires the button, whose
 * Clicked handler starts an asynchronous call that completes in AmendMeetingTime. The chosen time,
 * loader and button are kept in fields so that callback can read the time and clear the busy
 * state. On success the user sees the time and place, and navigation returns to the root page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AgreeMeeting : ContentPage
    {
        DatePickerExtended dp_Date;
        Bravatec.Xamarin.Forms.TimePickerExtended tmp_Time;
        Entry e_Location;
        DataManager data;
        /// <summary>
        /// Set by the click handler before the call is made and read by AmendMeetingTime for the
        /// confirmation text; the button stays disabled while the call is pending, so a second
        /// click cannot overwrite it in between.
        /// </summary>
        DateTime dt_Meet;
        ActivityIndicator ai_Loader;
        Button btn_Agree;

        public AgreeMeeting(DataManager dm, AppraisalAssignView aav)
        {
            data = dm;


            ai_Loader = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = false,
                IsVisible = false,
                Color = dm.Options.ActivityIndicatorColor
            };

            // Row 0 takes the remaining height for the scrolling form, and row 1 is a fixed 50
            // units for the button.
            var grid = new Grid { BackgroundColor = dm.Options.PageBackground };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });


            // The date picker starts from today, so past days cannot be picked, and it shows the
            // day first; the time picker starts at the current time of day.
            ScrollView sv1 = new ScrollView
            {
                Content = new StackLayout
                {
                    Children   =
                    {
                        new Label
                        {
                            // Plain concatenation, so a null Employee just leaves the title ending
                            // in "with ".
                            Text = "Agree Meeting with "+aav.Employee,
                            FontSize = 26,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = dm.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = dm.Options.TextFamily,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Margin = new Thickness(10,10)
                        },
                        new Label
                        {
                            Text = "Date:",
                            FontSize = 20,
                            TextColor = dm.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = dm.Options.TextFamily,
                            Margin = new Thickness (10,20,0,0)
                        },
                        (dp_Date = new DatePickerExtended {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 45,
                            MinimumDate = DateTime.Now.Date,
                            Format = "dd/MM/yyyy",
                            Margin = new Thickness(10, 0)
                        }),
                        new Label
                        {
                            Text = "Time:",
                            FontSize = 20,
                            TextColor = dm.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = dm.Options.TextFamily,
                            Margin = new Thickness (10,20,0,0)
                        },
                        (tmp_Time = new Bravatec.Xamarin.Forms.TimePickerExtended
                        {
                            Time = DateTime.Now.TimeOfDay,
                            BackgroundColor = dm.Options.InputBackgroundColor,
                            TextColor = dm.Options.InputTextColor,
                            PlaceholderTextColor = dm.Options.InputPlaceholderColor,
                            HeightRequest = 45,
                            Margin = new Thickness(10, 0)
                        }),
                        new Label
                        {
                            Text = "Location:",
                            FontSize = 20,
                            TextColor = dm.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = dm.Options.TextFamily,
                            Margin = new Thickness (10,20,0,0)
                        },
                        (e_Location = new Entry {
                            Placeholder = "Meeting place",
                            BackgroundColor = Color.FromHex ("f2f2f2"),
                            TextColor = Color.FromRgb (64, 64, 64),
                            PlaceholderColor = Color.FromRgb (125, 125, 125),
                            Margin = new Thickness (10, 0),
                            HeightRequest = 45
                        })
                    }
                }
            };
            grid.Children.Add(sv1);
            // Added after the scroll view in the same cell (row 0, column 0), so the loader is
            // drawn on top of the form when shown.
            grid.Children.Add(ai_Loader);


            var btn = new Button
            {
                BackgroundColor = dm.Options.ButtonBackground,
                TextColor = Color.White,
                Text = "Agree Meeting",
                CornerRadius = 0,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Placed in column 0, row 1, under the form.
            grid.Children.Add(btn, 0, 1);
            btn_Agree = btn;

            btn.Clicked += async (sender, e) =>
            {
                // Joins the picked day as year-month-day with the TimeSpan's default text, so a
                // time of 14:30 gives the day followed by "14:30:00"; any fractional seconds from
                // the initial current time are carried along.
                var date = this.dp_Date.Date.ToString("yyyy-MM-dd") + " " + this.tmp_Time.Time.ToString();
                // Parsed before the location check, so dt_Meet is updated even when validation
                // then stops the submit.
                dt_Meet = DateTime.Parse(date);
                // A location of only spaces counts as empty.
                if (string.IsNullOrWhiteSpace(e_Location.Text))
                {
                    await DisplayAlert("Location", "Please fill in all fields", "OK");
                    return;
                }
                // The two-button alert returns true only when "Yes" is chosen; Cancel leaves the
                // page unchanged.
                if (await DisplayAlert("Agree Meeting", "Are you sure?", "Yes", "Cancel"))
                {
                    // The loader is shown and the button disabled before the call so the request
                    // cannot be sent twice while it is pending.
                    ai_Loader.IsRunning = true;
                    ai_Loader.IsVisible = true;
                    btn.IsEnabled = false;
                    // The assignment's existing ids and assign date are passed back unchanged
                    // alongside the new status, meeting time and location, and Amend_Id records
                    // the signed-in user; MeetingDate is sent with an explicit datetime type.
                    // AmendMeetingTime is passed as the completion callback.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Create_AppraisalAssign", new List<Param>()
                    {
                        new Param("AppraisalId", aav.AppraisalId),
                        new Param("EmployeeMultiUserId", aav.EmployeeMultiUserId),
                        new Param("ManagerMultiUserId", aav.ManagerMultiUserId),
                        new Param("AssignDate", aav.AssignDate),
                        new Param("AppraisalStatus", "Awaiting Manager Final Comments"),
                        new Param("MeetingDate", "datetime", dt_Meet, "Input"),
                        new Param("MeetingLocation", e_Location.Text),
                        new Param("Amend_Id", dm.MultiUser.MultiUserId),
                        new Param("AppraisalAssignId", aav.AppraisalAssignId),
                    }, AmendMeetingTime);
                }
            };

            Content = grid;
        }

        /// <summary>
        /// UI changes go through Device.BeginInvokeOnMainThread because this callback is not
        /// assumed to run on the UI thread.
        /// </summary>
        void AmendMeetingTime(IAsyncResult res)
        {
            try
            {
                // Retrieving the result is what raises any failure from the call, sending control
                // to the catch block.
                var str = data.DataAccess.GetObject<StringResult>(res);
            }
            catch (Exception ex)
            {
                // Restores the loader and button so the user can retry after a failure.
                Device.BeginInvokeOnMainThread(() => {
                    ai_Loader.IsRunning = false;
                    ai_Loader.IsVisible = false;
                    btn_Agree.IsEnabled = true;
                });
                // The reset is only queued at this point, so the fault handler may run before the
                // UI update happens.
                data.GenericFaultHandling(ex);
                return;
            }
            // On success the loader is not hidden and the button stays disabled, since the page is
            // left once the alert is closed.
            Device.BeginInvokeOnMainThread(async () => {
                // The short format drops the year: a meeting on 5 March at 14:30 shows as "05/03
                // 14:30".
                await DisplayAlert("Meeting Agreed", "Set for "+dt_Meet.ToString("dd/MM HH:mm")+" at "+e_Location.Text, "OK");
                await Navigation.PopToRootAsync();
            });
        }
    }
}

/*
 * Lists the dated, uncancelled sessions run by the signed-in trainer and opens a session's
 * register when it is tapped. The constructor lays the list, an empty message and a spinner over
 * one grid cell and starts GetTrainer. GetTrainer chains two stored-procedure calls: the first
 * finds the trainer record, and the second loads the events, keeps that trainer's events in
 * l_TrainerEvents and queues DrawDates on the main thread. DrawDates flattens the sorted events
 * into date header rows followed by session rows. Lv_Dates_ItemTapped maps a session row back to
 * its Events_View.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The dated sessions the signed-in trainer runs (the "Trainer" menu key): the events whose Trainer is this user's
    /// EventTrainer; a session opens its EventRegister (attendance and outcomes)
    /// </summary>
    public class EventTrainerDates : MenuContainerPage
    {
        readonly DataManager DataManager;
        ListView lv_Dates;
        Label lbl_NoDates;
        ActivityIndicator ai_Loading;
        /// <summary>
        /// Starts empty, so DrawDates can run and show the empty message when no trainer is found.
        /// </summary>
        List<Events_View> l_TrainerEvents = new List<Events_View>();

        public EventTrainerDates(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // A "Trainer" entry in PageTitles overrides the default title.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Trainer") ? DataManager.Options.PageTitles["Trainer"] : "Trainer";
            BackgroundColor = DataManager.Options.PageBackground;

            // All three children share the grid's single cell and overlap; their visibility
            // decides which one is seen.
            var g_Body = new Grid { Padding = 0, RowSpacing = 0 };

            lv_Dates = new ListView { BackgroundColor = Color.Transparent, RowHeight = 46, SeparatorVisibility = SeparatorVisibility.None, ItemTemplate = new DataTemplate(typeof(ListViewEvents)) };
            lv_Dates.ItemTapped += Lv_Dates_ItemTapped;
            g_Body.Children.Add(lv_Dates);

            lbl_NoDates = new Label { Text = "No Training Dates", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkGrey, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 125, 0, 0) };
            g_Body.Children.Add(lbl_NoDates);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DataManager.Options.ActivityIndicatorColor };
            g_Body.Children.Add(ai_Loading);

            Content = g_Body;

            // Loading starts once per page instance, in the constructor, not each time the page
            // appears.
            GetTrainer();
        }

        void GetTrainer()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_EventTrainer", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
            }, ar =>
            {
                try
                {
                    var l_EventTrainer = DataManager.DataAccess.GetList<EventTrainer>(ar, true);
                    // Prefers the record matching the user's EventTrainerId and otherwise takes
                    // the first one returned; it is null only when the list is empty.
                    var trainer = l_EventTrainer.FirstOrDefault(f => f.EventTrainerId == DataManager.MultiUser.EventTrainerId) ?? l_EventTrainer.FirstOrDefault();

                    // With no trainer, drawing the empty list hides the spinner and shows "No
                    // Training Dates".
                    if (trainer == null)
                    {
                        Device.BeginInvokeOnMainThread(DrawDates);
                        return;
                    }

                    // This call is nested in the first callback so it runs only once the trainer
                    // is known.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents", new List<Param>
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                    }, ar2 =>
                    {
                        try
                        {
                            // Events are matched on the trainer's Name text, not on an id. Undated
                            // events are dropped, which DrawDates relies on when it reads
                            // EventDate.Value, and so are events with Cancelled equal to 1. The
                            // rest are sorted by date, then by course name.
                            l_TrainerEvents = DataManager.DataAccess.GetList<Events_View>(ar2, true)
                                .Where(w => w.Trainer == trainer.Name && w.EventDate.HasValue && w.Cancelled != 1)
                                .OrderBy(o => o.EventDate).ThenBy(t => t.CourseName).ToList();

                            Device.BeginInvokeOnMainThread(DrawDates);
                        }
                        catch (Exception ex)
                        {
                            // After an exception DrawDates is not reached, so the spinner stays
                            // visible.
                            DataManager.GenericFaultHandling(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        void DrawDates()
        {
            var l_Items = new List<EventsListItem>();
            // Holds the day of the last header row. Because the list is sorted, a new header is
            // added only when the day changes. For example, two Monday sessions and one Tuesday
            // session give: Monday header, two rows, Tuesday header, one row.
            DateTime? dt_Day = null;

            foreach (var ev in l_TrainerEvents)
            {
                if (dt_Day != ev.EventDate.Value.Date)
                {
                    // Header rows set no EventCourseId, so the tap handler's 0 check skips them.
                    l_Items.Add(new EventsListItem { EventDate = ev.EventDate, ShowDate = true, ShowDefault = false, GridBackgroundColor = Color.Transparent, TextColor = DataManager.Options.DarkGrey });
                    dt_Day = ev.EventDate.Value.Date;
                }

                // The venue and the town go on two lines of one text.
                l_Items.Add(new EventsListItem
                {
                    EventCourseId = ev.EventCourseId,
                    EventCourseNamesId = ev.EventCourseNamesId,
                    MultiId = ev.MultiId,
                    CourseName = ev.CourseName.ConvertUnicode(),
                    CourseType = ev.CourseType,
                    EventDate = ev.EventDate,
                    VenueName = ev.VenueName + "\n" + ev.Town,
                    TotalBookings = ev.TotalBookings,
                    MaxAttendees = ev.MaxAttendees,
                    StateColor = DataManager.Options.Primary,
                    TextColor = DataManager.Options.DarkGrey,
                    GridBackgroundColor = Color.White
                });
            }

            lv_Dates.ItemsSource = l_Items;

            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            // The empty message depends on the number of events, not on the number of rows
            // including headers.
            lbl_NoDates.IsVisible = l_TrainerEvents.Count == 0;
        }

        void Lv_Dates_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            // Clearing the selection first lets the same row be tapped again.
            var li = e.Item as EventsListItem;

            if (li == null || li.EventCourseId == 0)
                return;

            // Takes the first event with this EventCourseId to pass its full data to
            // EventRegister.
            var ev = l_TrainerEvents.FirstOrDefault(f => f.EventCourseId == li.EventCourseId);

            if (ev != null)
            {
                DataManager.RecordActivity(EventHub.ButtonClickId, "Trainer - Open Register - EventCourseId:" + ev.EventCourseId);
                Navigation.PushAsync(new EventRegister(DataManager, ev));
            }
        }
    }
}

/*
 * Shows an events page with three tabs: events in a chosen month, events with no date for
 * registering interest, and booking requests to approve or decline. The constructor builds the
 * layout and starts a chain of asynchronous stored-procedure calls. The chain checks video meeting
 * permission, reads the pending-approval settings, then loads bookings, pending and
 * manager-approved bookings, pages of events and video meetings, and draws the list on the main
 * thread at the end. DrawEvents and DrawPendingApprovals read the lists this chain fills, and the
 * filter overlay writes the filter fields they apply. Approve and decline change those lists,
 * redraw, and queue the changed request in l_PendingsToSave for the save callbacks.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Picker = Xamarin.Forms.Picker;
using ImageCircle.Forms.Plugin.Abstractions;
using Bravatec.Xamarin.Forms.Controls;
using System.IO;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds its tab state in label colours: the active tab's label has the Primary colour and the
    /// others have Secondary, and handlers compare those colours to decide what to draw.
    /// </summary>
    public class Events : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
        /// <summary>
        /// Supplies the theme options, session id, current multi user and data access that every
        /// call and draw on this page uses.
        /// </summary>
        DataManager DataManager;
          CustomEntry e_Search;
        private Frame f_SearchBorder;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoEvents;

        private Label lbl_Past;
        private Label lbl_Future;
        private Label lbl_MyEvents;
        private Label lbl_Requests;
        private Label lbl_RegisterInterest;
        private Label lbl_MonthBar;
        private ListView lv_List;
        private ListView lv_ApprovalList;
        private StackLayout sl_EventList;
        private Grid g_PastBtn;
        private Grid g_FutureBtn;
        private Grid g_Body;
        /// <summary>
        /// Holds only the empty-state message for the Requests tab; it is cleared on each pending
        /// redraw and when moving to another tab.
        /// </summary>
        private StackLayout sl_PendingApprovals = new StackLayout() { Padding = 5, Spacing = 0 };

        private BackgroundButton btn_ApplyFilters;

        private List<Documents> l_EventCourseNamesDocs = new List<Documents>();
        /// <summary>
        /// Replaced with the Get_Meeting result; a tapped video meeting row is matched back to its
        /// entry here by Id.
        /// </summary>
        internal List<VideoCall> l_VideoCalls = new List<VideoCall>();
        internal List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();
        /// <summary>
        /// Bookings of the current user for any course; each drawn item takes the first booking
        /// whose EventCourseId matches.
        /// </summary>
        internal List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();
        /// <summary>
        /// Rebuilt on every DrawEvents and set as the list's ItemsSource; besides events it holds
        /// date header rows and one blank row at the end.
        /// </summary>
        internal List<EventsListItem> l_ItemstoDraw;
        internal List<EventsListItem> l_ItemstoDrawPending;

        /// <summary>
        /// All requests returned for the user, plus entries built from manager-approved bookings;
        /// DeclineBooking removes entries from it.
        /// </summary>
        private List<EventPendingBooking> l_AllPendingBookings = new List<EventPendingBooking>();
        /// <summary>
        /// Requests this user submitted (MultiUserId matches); they decide whether a request row
        /// counts as the user's own.
        /// </summary>
        internal List<EventPendingBooking> l_CurrentPendingBookings = new List<EventPendingBooking>();
        /// <summary>
        /// Requests where this user is the manager; approve and decline look up the request to
        /// change here.
        /// </summary>
        internal List<EventPendingBooking> l_ManagerPendingBookings = new List<EventPendingBooking>();
        /// <summary>
        /// Set from the text of configuration key 317 in GetPendingEventsCompleted; b_PendingMulti
        /// changes the AttendanceConfirmed value sent when an approved booking is created.
        /// </summary>
        internal bool b_PendingMulti, b_PendingMultiBookingForm, b_PendingMultiBookingFormBookStaff, b_PendingMultiAscendantSelect;
        /// <summary>
        /// Grows with every page of GetEvents and then with one row per video meeting, which uses
        /// EventCourseId -2 as its marker.
        /// </summary>
        internal List<Events_View> l_AllEvents = new List<Events_View>();
        internal List<EventCourseNames> l_CourseNames = new List<EventCourseNames>();

        /// <summary>
        /// When true as the page appears, the events tab is redrawn and the flag is cleared.
        /// </summary>
        internal bool VideoCallChange = false;
        StackLayout sl_Options = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 15, Spacing = 15 };
        /// <summary>
        /// Both start null and stay null unless configuration key 852 is present; they are sent as
        /// the GetEvents date range.
        /// </summary>
        DateTime? dt_Start, dt_End = null;
        Grid g_CalendarBody;
        /// <summary>
        /// Only its year and month matter; the arrows move it one month at a time and DrawEvents
        /// keeps events in that month.
        /// </summary>
        DateTime dt_CalanedarMonth = DateTime.Now;
        TapGestureRecognizer tap_Month = new TapGestureRecognizer();
        TapGestureRecognizer tap_MoreOptions = new TapGestureRecognizer();
        /// <summary>
        /// True on the Events tab (dated, by month) and false on Register Interest (undated events
        /// only).
        /// </summary>
        bool ShowEventsWithDate = true;
        /// <summary>
        /// Each is null for "All"; otherwise FilterEventType and FilterRequest hold picker text and
        /// FilterVenue holds "Venue" or "Venue, Town".
        /// </summary>
        string FilterEventType, FilterVenue, FilterRequest;
        /// <summary>
        /// Null means every status is shown; otherwise only items whose CurrentFilter label is in
        /// the list are drawn.
        /// </summary>
        List<string> FilterStates = null;
        Grid g_MonthBar = new Grid();

        Grid g_Banner;
        /// <summary>
        /// Static, so once the hint banner is dismissed it stays hidden for every later instance of
        /// the page in the same process.
        /// </summary>
        public static bool HideHint;

        /// <summary>
        /// A page that comes back with exactly this many rows makes GetAllMultiEventsCompleted ask
        /// for the next page.
        /// </summary>
        int i_PageSize = 1000;
        int i_CurrentPage = 1;
        TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
        /// <summary>
        /// Items from every draw are added here and these lists are not cleared, so the filter
        /// screen's status checkboxes cover every status drawn so far.
        /// </summary>
        List<EventsListItem> l_GlobalItemstoDraw = new List<EventsListItem>();
        List<EventsListItem> l_GlobalPendingItemstoDraw = new List<EventsListItem>();
        /// <summary>
        /// Queue of requests being saved: approve and decline append, the callbacks read index 0,
        /// and HideLoaderAndReDraw removes index 0 when a save finishes.
        /// </summary>
        List<EventPendingBooking> l_PendingsToSave = new List<EventPendingBooking>();
        /// <summary>
        /// Guard against a second tap opening a second details page while the first is being
        /// pushed.
        /// </summary>
        bool RegisterClicked;

        protected override void OnAppearing()
        {
            // Redraws the events list if a video meeting has changed since the page was left
            base.OnAppearing();

            if (VideoCallChange)
            {
                VideoCallChange = false;

                // SwitchTab does nothing for the tab whose label is already Primary, so the label
                // is set to Secondary first to force the redraw.
                lbl_MyEvents.TextColor = DataManager.Options.Secondary;
                SwitchTab(Tab.Events);
            }
        }
        /// <summary>
        /// Placeholder instance; it is replaced and placed on the page only if the permission check
        /// in the constructor succeeds.
        /// </summary>
        Button btn_CreateVideoCall = new Button();
		/// <summary>
		/// Builds the whole layout first and starts the data chain last; the activity indicator
		/// keeps running and search stays disabled until the chain's first DrawEvents.
		/// </summary>
		public Events(DataManager dataManager) : base(false)
		{
            DataManager = dataManager;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);

            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The title falls back to "Events" when no custom title is configured; it is reused
            // for the tab label and the "No ..." empty message.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Events") ? DataManager.Options.PageTitles["Events"] : "Events";
            BackgroundColor = dataManager.Options.PageBackground;
            // Row 0 holds search and filter icon, row 1 the tab strip, and row 2 (star) the
            // content, where several views overlap.
            g_Body = new Grid() { Padding = 0, RowSpacing = 0 };
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Disabled until DrawEvents runs, so typing cannot trigger a draw before the event
            // lists are loaded.
            e_Search = new CustomEntry()
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Each keystroke redraws the tab that is showing, with the search text as a filter.
            e_Search.TextChanged += E_Search_TextChanged;
            e_Search.Keyboard = Keyboard.Create(KeyboardFlags.None);

            // The 50-unit right margin leaves room for the filter icon, which sits in the same row
            // aligned to the end.
            f_SearchBorder = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 50, 0),
            };

            g_Body.Children.Add(f_SearchBorder);

            // Added to row 0 as well and aligned right, so it overlays the space the search frame
            // leaves free.
            Frame fr_FilterIcon = new Frame() { HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = dataManager.Options.Primary, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 15, 10, 15) };

            Grid g_filter = new Grid() { Margin = 0, Padding = 0 };
            g_filter.Children.Add(new CachedImageExtended() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptions.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 10 });
            g_filter.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });
            fr_FilterIcon.Content = g_filter;

            g_Body.Children.Add(fr_FilterIcon);
            fr_FilterIcon.GestureRecognizers.Add(tap_MoreOptions);
            tap_MoreOptions.Tapped += (sender, e) =>
            {
                // Opens the filter overlay in request mode when the Requests label has the Primary
                // colour, otherwise in event mode.
                FilterScreen(lbl_Requests.TextColor == DataManager.Options.Primary);
            };
            // Lets the tab labels scroll sideways when they do not fit across the screen.
            ScrollView scv = new ScrollView() { Orientation = ScrollOrientation.Horizontal };

            scv.Content = sl_Options;

            g_Body.Children.Add(scv, 0, 1);
            #region Location List Controls
            // Starts in the Primary colour, so the Events tab is active when the page opens and
            // the first draw comes from the data chain, not from SwitchTab.
            lbl_MyEvents = new FontLabel() { Text = Title.ToUpper(), TextColor = DataManager.Options.Primary, FontFamily = DataManager.Options.TextFamilyLight, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lbl_MyEvents.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Tab taps are ignored while the indicator runs, which covers initial loading
                    // and approve or decline saves in progress.
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Tab.Events);
                    }
                })
            });
            sl_Options.Children.Add(lbl_MyEvents);

            lbl_RegisterInterest = new FontLabel() { Text = "REGISTER INTEREST", TextColor = DataManager.Options.Secondary, FontFamily = DataManager.Options.TextFamilyLight, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lbl_RegisterInterest.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Tab.RegisterInterest);
                    }
                })
            });
            sl_Options.Children.Add(lbl_RegisterInterest);

            lbl_Requests = new FontLabel()
            { Text = "REQUESTS", TextColor = DataManager.Options.Secondary, FontSize = 15, FontFamily = DataManager.Options.TextFamilyLight, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lbl_Requests.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Tab.Requests);
                    }
                })
            });
            sl_Options.Children.Add(lbl_Requests);
            #endregion

            // The requests empty-state area and the calendar body share row 2 and overlap; which
            // one shows content depends on the tab.
            g_Body.Children.Add(new ScrollView() { Padding = 0, Margin = 0, Content = sl_PendingApprovals }, 0, 2);

            // Rows: 65 for the month bar, star for the lists, 65 for the optional video meeting
            // button; row 0 is set to zero height away from the Events tab.
            g_CalendarBody = new Grid() { Padding = 0, RowSpacing = 0, BackgroundColor = Color.Transparent };
            g_Body.Children.Add(g_CalendarBody, 0, 2);
            g_CalendarBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(65) });
            g_CalendarBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_CalendarBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(65) });

            g_MonthBar = new Grid() { BackgroundColor = Color.White, HeightRequest = 50, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            // Columns hold back arrow, month name and forward arrow; the fixed 80-unit side
            // columns keep the name centred.
            g_MonthBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });
            g_MonthBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_MonthBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80) });

            // ClassId tells Tap_Month_Tapped which way to move: "FWD" goes forward, anything else
            // goes back.
            Grid g_back = new Grid { ClassId = "Back", HeightRequest = 30, IsClippedToBounds = true };
            g_back.Children.Add(new CachedImageExtended() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_left.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, Aspect = Aspect.AspectFit, HeightRequest = 30, Margin = 10 });
            g_back.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });
            g_MonthBar.Children.Add(g_back);
            // The same recognizer serves both arrows; the handler tells them apart through the
            // sender grid.
            g_back.GestureRecognizers.Add(tap_Month);

            lbl_MonthBar = new FontLabel() { Text = DateTime.Now.ToString("MMMM yyyy"), HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 18, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            g_MonthBar.Children.Add(lbl_MonthBar, 1, 0);

            Grid g_fwd = new Grid { ClassId = "FWD", HeightRequest = 35 };
            g_fwd.Children.Add(new CachedImageExtended() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_right.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, Aspect = Aspect.AspectFit, HeightRequest = 30, Margin = 10 });
            g_fwd.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });
            g_MonthBar.Children.Add(g_fwd, 2, 0);
            g_CalendarBody.Children.Add(g_MonthBar);
            g_fwd.GestureRecognizers.Add(tap_Month);

            // Events list with rows recycled; date headers, events and the end row share one
            // template and row height.
            lv_List = new ListView(ListViewCachingStrategy.RecycleElement) { BackgroundColor = Color.Transparent, RowHeight = 46 };

            lv_List.SeparatorVisibility = SeparatorVisibility.None;
            // Both lists sit in the same cell of the calendar body; visibility switches with the
            // tab.
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewEvents));

            lv_List.ItemTapped += Lv_List_ItemTapped;

            g_CalendarBody.Children.Add(lv_List, 0, 1);

            lv_ApprovalList = new ListView() { BackgroundColor = Color.Transparent, RowHeight = 46, SeparatorVisibility = SeparatorVisibility.None, IsVisible = false };
            // This template is replaced on the next statement by a selector that chooses per item
            // from TypeOfAction.
            lv_ApprovalList.ItemTemplate = new DataTemplate(typeof(ListViewEventsApproval));

            lv_ApprovalList.ItemTemplate = new EventsDataTemplateSelector()
            {
                DefaultTemplate = new DataTemplate(typeof(ListViewEventsApproval)),
                AddContextTemplate = new DataTemplate(typeof(ListViewEventsNonApproval)),
                CancelApprovalTemplate = new DataTemplate(typeof(ListViewEventsCancelApproval))
            };

            g_CalendarBody.Children.Add(lv_ApprovalList, 0, 1);

            // Placed in body row 2 and raised above its siblings so it shows over the empty list.
            lbl_NoEvents = new Label() { Text = "No " + Title, IsVisible = false, FontSize = 16, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 125, 0, 0) };
            g_Body.Children.Add(lbl_NoEvents, 0, 2);
            g_Body.RaiseChild(lbl_NoEvents);

            //Ai_Loading
            ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 125, 0, 0), Color = dataManager.Options.ActivityIndicatorColor };
            g_Body.Children.Add(ai_Loading, 0, 2);

            // This local recognizer, not the field with the same name, is the one that closes the
            // banner.
            TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();

            // Starts hidden and shifted up by its own height (50); ShowBannerHint makes it visible
            // and slides it down to 0.
            g_Banner = new Grid() { IsVisible = false, Margin = 0, Padding = 0, BackgroundColor = dataManager.Options.Primary, HeightRequest = 50, TranslationY = -50, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            g_Banner.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_Banner.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
            // The hint text differs by platform because the row action is a long press on Android
            // and a left swipe elsewhere.
            g_Banner.Children.Add(new Label() { Text = Device.RuntimePlatform == "Android" ? "To action a Request, hold down on the desired row" : "To action a Request, swipe left on the desired row", TextColor = dataManager.Options.TextOnPrimary, FontSize = 14, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 5, 10, 0) });
            g_Banner.Children.Add(new CachedImageExtended() { HorizontalOptions = LayoutOptions.Center, VerticalOptions= LayoutOptions.Center, Margin=new Thickness(8,5), Source = dataManager.Options.QuizBannerCross }, 1, 0);
            g_Body.Children.Add(g_Banner);
            g_Banner.GestureRecognizers.Add(tap_CloseScreen);
            tap_CloseScreen.Tapped += (sender, e) =>
            {
                // Slides the banner back out of view and records the dismissal in the static
                // HideHint so the hint is not shown again.
                g_Banner.TranslateTo(0, -50, 500, Easing.CubicIn);
                HideHint = true;
            };

            //Check for video call permission
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link",
                new List<Param>() {
                    new Param("Object_Id", DataManager.MultiUser.MultiId),
                    new Param("Object_Generic_Configuration_Table_Id", 1),
                    new Param("Generic_Configuration_Key_Id", 582),
                    new Param("Link_Generic_Configuration_Table_Id", 72)},
                new AsyncCallback(res =>
                {
                    // The button is added only when the link lookup returns rows and the user's
                    // Admin value is 1; in either case the chain goes on to the configuration
                    // request below.
                    if (DataManager.DataAccess.GetList<GenericLink>(res).Count > 0 && DataManager.MultiUser.Admin.HasValue && DataManager.MultiUser.Admin.Value == 1)
                    {
                        // The callback may run off the UI thread, so the button is created and
                        // added on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_CreateVideoCall
                              = new Button()
                              {
                                  BackgroundColor = dataManager.Options.Primary,
                                  Text = "New Video Meeting",
                                  TextColor = Color.White,
                                  HeightRequest = 45,
                                  VerticalOptions = LayoutOptions.End,
                                  HorizontalOptions = LayoutOptions.FillAndExpand,
                                  Margin = new Thickness(10, 0, 10, 8)
                              };
                            // Goes in the calendar body's bottom row, the fixed 65-unit row kept
                            // free for it.
                            g_CalendarBody.Children.Add(btn_CreateVideoCall, 0, 2);
                            btn_CreateVideoCall.Clicked += Btn_CreateVideoCall_Clicked;
                        });
                    }

                    // Next step of the chain: reads configuration key 317 for this multi id,
                    // handled by GetPendingEventsCompleted.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>() { new Param("Parent_Id", DataManager.MultiUser.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 317) }, new AsyncCallback(GetPendingEventsCompleted));
                }));

            tap_Month.Tapped += Tap_Month_Tapped;
            Content = g_Body;
        }

        /// <summary>
        /// Disables the button while the meeting page is pushed and for 1.5 seconds after, so
        /// repeated taps do not open several pages.
        /// </summary>
        async void Btn_CreateVideoCall_Clicked(object sender, EventArgs e)
        {
            btn_CreateVideoCall.IsEnabled = false;
            // A null meeting is passed for a new meeting, along with this page.
            await Navigation.PushAsync(new VideoMeeting(DataManager, null, this));
            await Task.Delay(1500);
            btn_CreateVideoCall.IsEnabled = true;
        }

        /// <summary>
        /// Pulses the tapped arrow's image, then moves the shown month one step and redraws the
        /// dated list.
        /// </summary>
        async void Tap_Month_Tapped(object sender, EventArgs e)
        {

            Grid g_Sender = (Grid)sender;

            // Both arrow grids contain a CachedImageExtended, so First finds the image to animate.
            var ci_Child = (CachedImageExtended)g_Sender.Children.First(f => f is CachedImageExtended);

            await ci_Child.ScaleTo(0.8, 250);
            await Task.Delay(200);
            await ci_Child.ScaleTo(1, 250);

            if (g_Sender.ClassId == "FWD")
            {
                // AddMonths clamps the day to the target month's length, which is harmless here
                // because only year and month are read.
                dt_CalanedarMonth = dt_CalanedarMonth.AddMonths(1);

            }
            else
            {
                dt_CalanedarMonth = dt_CalanedarMonth.AddMonths(-1);
            }

            lbl_MonthBar.Text = dt_CalanedarMonth.ToString("MMMM yyyy"); ;

            // Arrows are visible only on the Events tab, so the redraw is in dated mode.
            ShowEventsWithDate = true;
            DrawEvents(ShowEventsWithDate);
        }
        /// <summary>
        /// Reads configuration key 317 in lower case: exactly "pending system only" sets
        /// b_PendingMulti; other text containing "pending system" turns on each flag whose phrase
        /// it contains. For example "pending system booking form" sets only
        /// b_PendingMultiBookingForm. It then requests the user's bookings.
        /// </summary>
        void GetPendingEventsCompleted(IAsyncResult result)
        {

            var configs = DataManager.DataAccess.GetList<Generic_Configuration>(result);

            if (configs.Count(c => c.Generic_Configuration_Key_Id == 317) > 0)
            {
                string eventConfigSettings = configs.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 317).Value.ToLower();

                // The exact match is checked first, so "pending system only" never sets the other
                // three flags.
                if (eventConfigSettings == "pending system only")
                {
                    b_PendingMulti = true;
                }
                else if (eventConfigSettings.Contains("pending system"))
                {
                    if (eventConfigSettings.Contains("booking form"))
                    {
                        b_PendingMultiBookingForm = true;
                    }

                    if (eventConfigSettings.Contains("book staff button"))
                    {
                        // The book-staff flag also needs HasDescendants to be true; a null value
                        // counts as false.
                        if (DataManager.MultiUser.HasDescendants.HasValue)
                        {
                            if (DataManager.MultiUser.HasDescendants.Value)
                            {
                                b_PendingMultiBookingFormBookStaff = true;
                            }
                        }
                    }

                    if (eventConfigSettings.Contains("ascendant only manager select"))
                    {
                        b_PendingMultiAscendantSelect = true;
                    }
                }
            }
            // Next step: the current user's bookings with details, stored by
            // GetEventBookingCompleted.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("IncludeDetails", 1) }, new AsyncCallback(GetEventBookingCompleted));

        }

        /// <summary>
        /// Routes by active tab: on the events tabs it records an activity with the search text and
        /// redraws events, and on Requests it redraws requests by employee name.
        /// </summary>
        void E_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (lbl_Requests.TextColor != DataManager.Options.Primary)
            {
                DataManager.RecordActivity(37, "Events - Search Text Changed - " + e_Search.Text);
                DrawEvents(ShowEventsWithDate);
            }
            else
            {
                DrawPendingApprovals();
            }

        }
        /// <summary>
        /// Keeps the bookings and asks for pending requests; an exception goes to
        /// GenericFaultHandling and the chain stops here.
        /// </summary>
        void GetEventBookingCompleted(IAsyncResult result)
        {
            try
            {
                l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookingPending", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, new AsyncCallback(GetPendingEventBookingsCompleted));
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                return;
            }
        }
        /// <summary>
        /// Splits the requests into those this user submitted and those this user manages, then
        /// loads manager-approved bookings before paging events.
        /// </summary>
        void GetPendingEventBookingsCompleted(IAsyncResult result)
        {
            try
            {
                l_AllPendingBookings = DataManager.DataAccess.GetList<EventPendingBooking>(result);
                l_CurrentPendingBookings = l_AllPendingBookings.Where(w => w.MultiUserId == DataManager.MultiUser.MultiUserId).ToList();
                l_ManagerPendingBookings = l_AllPendingBookings.Where(w => w.ManagerMultiUserId == DataManager.MultiUser.MultiUserId).ToList();

                // Asks for bookings this user approved as manager, with IncludeDescendants 0 and
                // Active_Event 1.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_ManagerApprovedEventBookings", new List<Param>() { new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId), new Param("IncludeDescendants", 0), new Param("Active_Event", 1) }, new AsyncCallback(resManager =>
                {

                    var managerApprovedBookings = DataManager.DataAccess.GetList<ManagerApprovedEventBookings>(resManager);
                    foreach (var item in managerApprovedBookings)
                    {
                        // Each approved booking becomes a request with an approved date and its
                        // BookingId, so a later decline cancels the booking itself. The full name
                        // goes in the first name field and the surname is left empty.
                        var epb = new EventPendingBooking()
                        {
                            EventCourseId = item.EventCourseId,
                            MultiUserId = item.MultiUserId,
                            ManagerApprovedDate = DateTime.Now,
                            ManagerRejectedDate = null,
                            ManagerMultiUserId = DataManager.MultiUser.MultiUserId,
                            EmployeeFirstname = item.Booking_Full_Name,
                            EmployeeSurname = "",
                            Id = item.Id,
                            BookingId = item.EventBookingId
                        };

                        // Added to the all and manager lists but not to the current user's list,
                        // so these rows count as team requests.
                        l_AllPendingBookings.Add(epb);
                        l_ManagerPendingBookings.Add(epb);
                    }

                    // When several levels define key 852, LastOrDefault takes the last entry in
                    // the list.
                    var entireDateConfigItem = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(la => la.Generic_Configuration_Key_Id == 852);

                    if (entireDateConfigItem != null)
                    {
                        // The range starts at today's midnight and ends that many days later. For
                        // example a value of "30" gives today to today plus 30 days; "0" or
                        // non-numeric text sets only dt_Start and leaves dt_End null.
                        dt_Start = DateTime.Now.Date;
                        int i_Days = 0;
                        int.TryParse(entireDateConfigItem.Value, out i_Days);
                        if (i_Days > 0)
                        {
                            dt_End = ((DateTime)dt_Start).AddDays(i_Days);
                        }
                    }

                    // Paging starts on the main thread from page 1.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        i_CurrentPage = 1;
                        LoopThroughGetEventsPaged();
                    });

                }));

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                return;
            }

        }

        /// <summary>
        /// Adds the page and asks for another while pages come back full. With 2300 events the
        /// pages hold 1000, 1000 and 300, and the short page ends paging; exactly 1000 events takes
        /// one more call that returns none. It then requests the user's video meetings.
        /// </summary>
        void GetAllMultiEventsCompleted(IAsyncResult result)
        {
            var events_Extended = DataManager.DataAccess.GetList<Events_View>(result);

            l_AllEvents.AddRange(events_Extended);

            // Incremented before the next request because LoopThroughGetEventsPaged reads
            // i_CurrentPage when it builds its parameters.
            i_CurrentPage += 1;

            if (events_Extended.Count == i_PageSize)
            {
                LoopThroughGetEventsPaged();
            }
            else
            {


                // The list holds only the current user, so the object list sent to Get_Meeting has
                // a single entry.
                List<MultiUserExtended> l_miltiUserExtended = new List<MultiUserExtended>();
                l_miltiUserExtended.Add(DataManager.MultiUser);



                Object_Type_Id[] objectList = new Object_Type_Id[l_miltiUserExtended.Count];
                for (int i = 0; i < l_miltiUserExtended.Count; i++)
                {
                    // The __type value uses the "Name:#Namespace" type hint of WCF JSON
                    // serialisation, naming the parameter's data contract type.
                    objectList[i] = new Object_Type_Id() { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = DataManager.MultiUser.MultiUserId, Type_Id = 2 };
                }


                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Meeting", new List<Param>() {
                                                                    new Param("User_List","Big_Object_Type_Id_List", objectList,"Input")
                }, new AsyncCallback(GetVideoCallsCompleted));
            }
        }

        /// <summary>
        /// Adds each video meeting to l_AllEvents as a pseudo event: EventCourseId -2, venue and
        /// type "Video Call", and the Cancelled flag as 1 or 0. This is the end of the loading
        /// chain, and its DrawEvents stops the indicator and enables search.
        /// </summary>
        void GetVideoCallsCompleted(IAsyncResult result)
        {
            l_VideoCalls = DataManager.DataAccess.GetList<VideoCall>(result);
            // Merge into event list
            foreach (var vc in l_VideoCalls)
            {
                l_AllEvents.Add(new Events_View()
                {
                    Cancelled = vc.Cancelled ? 1 : 0,
                    CourseName = vc.Title,
                    EventDate = vc.Start_Date,
                    StartDate = vc.Start_Date.ToString("dd/MM/yy"),
                    EventEndDate = vc.End_Date,
                    VenueName = "Video Call",
                    CourseType = "Video Call",
                    EventCourseActive = 1,
                    VideoCallId = vc.Id,
                    Organiser = vc.Created_By,
                    EventCourseId = -2
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                DrawEvents(ShowEventsWithDate);
            });

        }
        /// <summary>
        /// For each page it first reloads the course names, then asks GetEvents for the current
        /// page and size within the date range; GetAllMultiEventsCompleted handles the result.
        /// </summary>
        void LoopThroughGetEventsPaged()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_EventCourseNames",
                new List<Param>() {
                                        new Param("MultiId", DataManager.MultiUser.MultiId)
                    ,new Param("Active",1)
                    ,new Param("Additional_Information",0)}, new AsyncCallback(
                delegate (IAsyncResult result)
                {
                    // Replaced on every page, so it holds the list from the most recent call.
                    l_CourseNames = DataManager.DataAccess.GetList<EventCourseNames>(result);

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents",
                        new List<Param>() {new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                        , new Param("CurrentPage", i_CurrentPage),new Param("PageSize", i_PageSize),new Param("EventDate_Start", "datetime", dt_Start,"Input")
                        ,new Param("EventDate_End", "datetime", dt_End,"Input")
                        }, new AsyncCallback(GetAllMultiEventsCompleted));
                }));
        }



        /// <summary>
        /// Builds a filter overlay over the whole body: event type and venue pickers in event mode,
        /// or a request-type picker in request mode, followed by status checkboxes. Picker and
        /// checkbox changes update the filter fields at once; closing or Apply Filters removes the
        /// overlay and redraws with them.
        /// </summary>
        void FilterScreen(bool Pending = false)
        {
            // On iOS the picker background follows the device theme; other platforms use a fixed
            // light grey.
            var theme = AppInfo.RequestedTheme;
            Frame fr_FilterScreen = new Frame() { Padding = new Thickness(5, 0), Margin = 5, BackgroundColor = Color.White, BorderColor = Color.LightGray };
            Grid g_FilterBody = new Grid() { Margin = new Thickness(10, 5) };

            // Rows: 55 for the heading and close icon, auto for the pickers, star for the
            // scrolling statuses, and 60 for the apply button.
            g_FilterBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(55) });
            g_FilterBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_FilterBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_FilterBody.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            fr_FilterScreen.Content = g_FilterBody;

            FontLabel lbl_heading = new FontLabel() { Text = "Filters", TextColor = DataManager.Options.DarkText, FontSize = 20, FontFamily = DataManager.Options.TextFamilyBold, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start };
            g_FilterBody.Children.Add(lbl_heading);


            Frame fr_CloseIcon = new Frame() { HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = Color.LightGray, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 10, 10, 10) };

            Grid g_cross = new Grid();
            fr_CloseIcon.Content = g_cross;
            g_cross.Children.Add(new CachedImageExtended() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png", null), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 5 });
            g_cross.Children.Add(new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent });


            // Shares row 0 with the heading, aligned to the end.
            g_FilterBody.Children.Add(fr_CloseIcon);
            TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
            fr_CloseIcon.GestureRecognizers.Add(tap_CloseScreen);
            tap_CloseScreen.Tapped += (sender, e) =>
            {
                CloseFilterScreen(fr_FilterScreen, Pending);
            };

            StackLayout sl_Filters = new StackLayout() { Spacing = 5 };

            if (!Pending)
            {
                sl_Filters.Children.Add(new FontLabel() { Text = "Event Type", TextColor = DataManager.Options.DarkText, FontSize = 15, FontFamily = DataManager.Options.TextFamily, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(5, 5) });

                PickerExtended p_EventType = new PickerExtended { BackgroundColor = Device.RuntimePlatform == "iOS" ? theme == AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"), TextColor = DataManager.Options.AlternativeColorTextDarkBG, PlaceholderTextColor = DataManager.Options.AlternativeColorTextDarkBG, Title = "All", HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = DataManager.Options.TextFamily, HeightRequest = 45 };
                sl_Filters.Children.Add(p_EventType);
                // Lists each course name once, in name order; grouping keeps the first event of
                // each name, and null or empty names are skipped when the items are added.
                var list = (from o in l_AllEvents.OrderBy(o => o.CourseName)
                            group o by o.CourseName into g
                            select g.FirstOrDefault().CourseName).ToList();
                // "All" is index 0, which the selection handlers turn into a null filter.
                p_EventType.Items.Add("All");

                foreach (var t in list.Where(w => w != null && w.Length > 0))
                {
                    p_EventType.Items.Add(t);
                }
                // Restores an earlier choice if that text is still offered, otherwise clears the
                // filter, for example when the course no longer appears in the loaded events.
                if (FilterEventType != null)
                {
                    if (p_EventType.Items.Contains(FilterEventType))
                    {
                        p_EventType.SelectedIndex = p_EventType.Items.IndexOf(FilterEventType);
                    }
                    else
                    {
                        FilterEventType = null;
                    }
                }
                // Attached after the earlier choice is restored, so the restoring selection does
                // not run the handler.
                p_EventType.SelectedIndexChanged += P_EventType_SelectedIndexChanged;


                sl_Filters.Children.Add(new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HeightRequest = 1, BackgroundColor = Color.FromHex("F0F0F0"), Margin = new Thickness(0, 5) });


                sl_Filters.Children.Add(new FontLabel() { Text = "Venue", TextColor = DataManager.Options.DarkText, FontSize = 15, FontFamily = DataManager.Options.TextFamily, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(5, 5) });

                PickerExtended p_Venue = new PickerExtended { BackgroundColor = Device.RuntimePlatform == "iOS" ? theme == AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"), TextColor = DataManager.Options.DarkText, PlaceholderTextColor = DataManager.Options.DarkText, Title = "All", HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = DataManager.Options.TextFamily, HeightRequest = 45 };
                sl_Filters.Children.Add(p_Venue);

                // Lists each venue name once; the first event with that name supplies the town
                // shown after a comma.
                var list2 = (from o in l_AllEvents
                             group o by o.VenueName into g
                             select g.FirstOrDefault()).ToList();
                p_Venue.Items.Add("All");
                foreach (var t in list2.Where(w => w != null && w.VenueName.Length > 0))
                {
                    if (string.IsNullOrWhiteSpace(t.Town))
                    {
                        p_Venue.Items.Add(t.VenueName);
                    }
                    else
                    {
                        // DrawEvents cuts this text at the first comma to compare venue names, so
                        // the town part is only for display.
                        p_Venue.Items.Add(t.VenueName + ", " + t.Town);
                    }
                }

                if (FilterVenue != null)
                {
                    if (p_Venue.Items.Contains(FilterVenue))
                    {
                        p_Venue.SelectedIndex = p_Venue.Items.IndexOf(FilterVenue);
                    }
                    else
                    {
                        FilterVenue = null;
                    }
                }
                p_Venue.SelectedIndexChanged += P_Venue_SelectedIndexChanged;

            }
            else
            {
                // Request mode has a fixed list: All, My Requests and Team Requests.
                sl_Filters.Children.Add(new FontLabel() { Text = DataManager.Options.EventLabelText + " Requests", TextColor = DataManager.Options.DarkText, FontSize = 15, FontFamily = DataManager.Options.TextFamily, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(5, 5) });

                PickerExtended p_RequestType = new PickerExtended { BackgroundColor = Device.RuntimePlatform == "iOS" ? theme == AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"), TextColor = DataManager.Options.DarkText, PlaceholderTextColor = DataManager.Options.DarkText, Title = "All", HorizontalOptions = LayoutOptions.FillAndExpand, FontFamily = DataManager.Options.TextFamily, HeightRequest = 45 };
                sl_Filters.Children.Add(p_RequestType);
                p_RequestType.Items.Add("All");
                p_RequestType.Items.Add("My Requests");
                p_RequestType.Items.Add("Team Requests");

                if (FilterRequest != null)
                {
                    if (p_RequestType.Items.Contains(FilterRequest))
                    {
                        p_RequestType.SelectedIndex = p_RequestType.Items.IndexOf(FilterRequest);
                    }
                    else
                    {
                        FilterRequest = null;
                    }
                }
                else
                {
                    // With no request filter, "All" is selected before the handler is attached, so
                    // no change event follows.
                    p_RequestType.SelectedIndex = 0;
                }
                p_RequestType.SelectedIndexChanged += P_RequestType_SelectedIndexChanged;

            }


            sl_Filters.Children.Add(new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HeightRequest = 1, BackgroundColor = Color.FromHex("F0F0F0"), Margin = new Thickness(0, 10) });

            g_FilterBody.Children.Add(sl_Filters, 0, 1);

            StackLayout sl_Statuses = new StackLayout();

            // Statuses come from the global lists, so the checkboxes include statuses from earlier
            // draws as well as the current one.
            List<EventsListItem> l_Statuses = null;

            if (Pending)
            {
                // Grouping by CurrentFilter keeps one item per status, which supplies the label
                // and the swatch colour.
                l_Statuses = (from t in l_GlobalPendingItemstoDraw
                              group t by t.CurrentFilter into s
                              select s.First()).ToList();
            }
            else
            {

                l_Statuses = (from t in l_GlobalItemstoDraw
                              group t by t.CurrentFilter into s
                              select s.First()).ToList();
            }

            // ClassId "All" is how sw_AllState_IsChecked finds this row among the status rows.
            Grid g_Header = new Grid() { ClassId = "All" };
            g_Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(75) });
            g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });

            g_Header.Children.Add(new FontLabel() { Text = "All", TextColor = DataManager.Options.DarkText, FontSize = 14, FontFamily = DataManager.Options.TextFamilyLight, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(20, 0, 0, 0) });

            // The All box starts checked only when no status filter is set.
            Checkbox sw_All = new Checkbox() { ClassId = "All", IsChecked = FilterStates == null, VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0) };
            g_Header.Children.Add(sw_All, 1, 0);

            sl_Statuses.Children.Add(g_Header);

            sw_All.OnCheckChanged += sw_AllState_IsChecked;

            foreach (var hr in l_Statuses.Where(w => !string.IsNullOrWhiteSpace(w.CurrentFilter)).OrderBy(o => o.CurrentFilter))
            {
                Grid g_status = new Grid() { ClassId = hr.CurrentFilter };
                g_status.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g_status.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(75) });

                StackLayout sl_status = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 10 };

                sl_status.Children.Add(new FontLabel() { Text = hr.CurrentFilter, TextColor = DataManager.Options.DarkText, FontSize = 14, FontFamily = DataManager.Options.TextFamilyLight, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(20, 0, 0, 0) });
                // A 12-unit button is used as a colour swatch for the status.
                sl_status.Children.Add(new Button() { BackgroundColor = hr.StateColor, HeightRequest = 12, WidthRequest = 12, VerticalOptions = LayoutOptions.Center, HorizontalOptions=LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0) });

                g_status.Children.Add(sl_status);

                // A status box starts checked when there is no filter or its label is in
                // FilterStates.
                Checkbox sw = new Checkbox() { ClassId = hr.CurrentFilter, IsChecked = FilterStates == null || (FilterStates != null && FilterStates.Contains(hr.CurrentFilter)), VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0) };
                g_status.Children.Add(sw, 1, 0);
                sw.OnCheckChanged += sw_AllState_IsChecked;
                sl_Statuses.Children.Add(g_status);
            }

            ScrollView scv = new ScrollView();
            scv.Content = sl_Statuses;
            g_FilterBody.Children.Add(scv, 0, 2);


            btn_ApplyFilters = new BackgroundButton() { FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.LargeTextSize, BackgroundColor = DataManager.Options.Primary, TextColor = DataManager.Options.MainButtonText, CornerRadius = DataManager.Options.MainButtonBorders, HeightRequest = 40, VerticalOptions = LayoutOptions.Center, Margin = 5, Text = "Apply Filters", HorizontalOptions = LayoutOptions.FillAndExpand };

            g_FilterBody.Children.Add(btn_ApplyFilters, 0, 3);

            btn_ApplyFilters.Clicked += (sender, e2) =>
            {
                CloseFilterScreen(fr_FilterScreen, Pending);
            };


            // Spans column 0 and every body row (0 up to the row count) so it covers the search,
            // tab strip and content.
            if (!g_Body.Children.Contains(fr_FilterScreen))
            {
                g_Body.Children.Add(fr_FilterScreen, 0, 1, 0, g_Body.RowDefinitions.Count);
            }
        }

        /// <summary>
        /// Index 0 ("All") clears the request filter; any other choice stores the picker text,
        /// which DrawPendingApprovals compares by exact text.
        /// </summary>
        void P_RequestType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var p_sender = (PickerExtended)sender;

            if (p_sender.SelectedIndex > 0)
            {
                FilterRequest = p_sender.SelectedItem.ToString();

            }
            else
            {
                FilterRequest = null;
            }

        }

        #region Filter Screen Methods
        /// <summary>
        /// Fades the overlay over 250 ms and removes it when a one-shot timer fires (returning
        /// false stops it). The redraw does not wait for the fade.
        /// </summary>
        void CloseFilterScreen(Frame fr_FilterScreen, bool DrawPending)
        {
            // Opacity is reset to 1 after removal so the frame is not left transparent.
            fr_FilterScreen.FadeTo(0, 250);
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {

                fr_FilterScreen.IsVisible = false;
                fr_FilterScreen.Opacity = 1;
                g_Body.Children.Remove(fr_FilterScreen);
                return false;
            });

            if (DrawPending)
            {
                DrawPendingApprovals();
            }
            else
            {
                DrawEvents(ShowEventsWithDate);
            }
        }
        /// <summary>
        /// Index 0 clears the type filter; other choices store the course name, which DrawEvents
        /// compares exactly.
        /// </summary>
        void P_EventType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var p_sender = (PickerExtended)sender;

            if (p_sender.SelectedIndex > 0)
            {
                FilterEventType = p_sender.SelectedItem.ToString();

            }
            else
            {
                FilterEventType = null;
            }
        }

        /// <summary>
        /// Stores the venue label as shown, possibly "Venue, Town"; index 0 clears it.
        /// </summary>
        void P_Venue_SelectedIndexChanged(object sender, EventArgs e)
        {
            var p_sender = (PickerExtended)sender;

            if (p_sender.SelectedIndex > 0)
            {
                FilterVenue = p_sender.SelectedItem.ToString();
            }
            else
            {
                FilterVenue = null;
            }
        }

        /// <summary>
        /// Keeps FilterStates in step with the checkboxes. Checking All checks every row and clears
        /// the filter. Unchecking a row unchecks All and removes that status, and an empty list
        /// becomes null again. Example: A, B and C all shown (null); unchecking B gives [A, C],
        /// then A gives [C], then C empties the list and shows everything again.
        /// </summary>
        void sw_AllState_IsChecked(object sender, EventArgs e)
        {
            Checkbox sw_Sender = (Checkbox)sender;

            // A checkbox's parent is its row grid, and the grid's parent is the stack holding all
            // status rows.
            Grid g_Parent = (Grid)sw_Sender.Parent;
            StackLayout sl_Super = (StackLayout)g_Parent.Parent;
            if (sw_Sender.ClassId == "All")
            {
                //Select
                if (sw_Sender.IsChecked)
                {
                    // Walks every row grid except the All row and checks its box.
                    foreach (var rows in sl_Super.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId))
                    {
                        Checkbox sw = (Checkbox)((Grid)rows).Children.FirstOrDefault(f => f is Checkbox);
                        if (sw != null)
                        {
                            sw.IsChecked = true;
                        }
                    }

                    // Set after the loop, so whatever the row handlers did while being checked, no
                    // status filter remains.
                    FilterStates = null;
                }
            }
            else
            {

                if (!sw_Sender.IsChecked)
                {
                    // Unchecking the All box here is harmless if it runs this handler again,
                    // because the All branch acts only when checked.
                    foreach (var rows in sl_Super.Children.Where(w => w is Grid && w.ClassId == "All"))
                    {
                        Checkbox sw = (Checkbox)((Grid)rows).Children.FirstOrDefault(f => f is Checkbox);
                        if (sw != null)
                        {
                            sw.IsChecked = false;
                        }
                    }
                    // Null meant "all shown", so the new list is built from every other row still
                    // checked, leaving out the one just unchecked.
                    if (FilterStates == null)
                    {




                        foreach (Grid rows in sl_Super.Children.Where(w => w is Grid && w.ClassId != "All" && w.ClassId != sw_Sender.ClassId))
                        {
                            Checkbox sw = (Checkbox)rows.Children.FirstOrDefault(f => f is Checkbox);
                            // Set the filters to equal every status apart from what has been de-selected.
                            if (sw != null && sw.IsChecked)
                            {

                                if (FilterStates == null)
                                {
                                    FilterStates = new List<string>() { sw.ClassId };
                                }
                                else
                                {
                                    FilterStates.Add(sw.ClassId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An existing list just loses the unchecked status.
                        FilterStates.Remove(sw_Sender.ClassId);

                        if (FilterStates.Count == 0)
                        {
                            FilterStates = null;

                        }
                    }
                }
                else
                {
                    // Select the current filter state
                    if (FilterStates == null)
                    {
                        FilterStates = new List<string>() { sw_Sender.ClassId };
                    }
                    else
                    {
                        FilterStates.Add(sw_Sender.ClassId);

                    }
                }
            }
        }
        #endregion
        #region EventsDraw
        /// <summary>
        /// Builds the events list. Dated mode keeps events in the shown month and undated mode
        /// keeps events with no date. Venue, type and case-insensitive name search filters follow,
        /// sorted by date then name. Each event gets a status colour and label, dated mode adds a
        /// header row whenever the date changes, and a blank row closes the list. It then scrolls
        /// to today when the current month is shown and shows the empty message when nothing real
        /// remains.
        /// </summary>
        void DrawEvents(bool EventsWithDates)
        {
            // The first call here ends the initial load: the indicator stops and search becomes
            // usable.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            e_Search.IsEnabled = true;
            lbl_NoEvents.IsVisible = false;
            string s_Search = "";
            if (e_Search.Text != null)
            {
                s_Search = e_Search.Text;
            }


            List<Events_View> EventList = null;
            List<Events_View> allResults = null;
            if (EventsWithDates)
            {
                allResults = l_AllEvents.Where(w => (w.EventDate.HasValue)).ToList();
                // Compares year and month of each event with the shown month, so time of day and
                // day of month do not matter.
                allResults = allResults.Where(w => w.EventDate.Value.Year == dt_CalanedarMonth.Year && w.EventDate.Value.Month == dt_CalanedarMonth.Month).ToList();
            }
            else
            {
                allResults = l_AllEvents.Where(w => !(w.EventDate.HasValue)).ToList();
            }

            EventList = allResults.ToList();

            if (FilterVenue != null)
            {
                if (FilterVenue.Contains(", "))
                {
                    // For a label such as "Hall, Town" only "Hall" is compared with VenueName.
                    EventList = EventList.Where(w => w.VenueName == FilterVenue.Substring(0, FilterVenue.IndexOf(",", StringComparison.CurrentCultureIgnoreCase))).ToList();
                }
                else
                {
                    EventList = EventList.Where(w => w.VenueName == FilterVenue).ToList();

                }
            }

            if (FilterEventType != null)
            {
                EventList = EventList.Where(w => (w.CourseName) == (FilterEventType)).ToList();

            }
            l_ItemstoDraw = new List<EventsListItem>();


            Events_View EventDate = null;

            // The search matches the raw course name in lower case; ConvertUnicode is applied only
            // to the displayed copy.
            foreach (var ecn in EventList.Where(w => w.CourseName.ToLower().Contains(s_Search.ToLower()))
                    .OrderBy(o => o.EventDate).ThenBy(t => t.CourseName))
            {

                var li = new EventsListItem()
                {
                    EventCourseId = ecn.EventCourseId,
                    InviteOnly = ecn.InviteOnly,
                    CourseType = ecn.CourseType.ConvertUnicode(),
                    EventDate = ecn.EventDate,
                    CourseName = ecn.CourseName.ConvertUnicode(),
                    EventCourseNamesId = ecn.EventCourseNamesId,
                    ExternalReference = ecn.ExternalReference,
                    MultiId = ecn.MultiId,
                    TotalBookings = ecn.TotalBookings,
                    Cancelled = ecn.Cancelled,
                    VenueName = (ecn.VenueName + "\n" + ecn.Town),
                    MaxAttendees = ecn.MaxAttendees,
                    EventBookingDetail = l_CurrentEventBooking.Count(a => a.EventCourseId == ecn.EventCourseId) > 0 ? l_CurrentEventBooking.FirstOrDefault(a => a.EventCourseId == ecn.EventCourseId) : null,
                    EventBookingPendingDetail = l_CurrentPendingBookings.Count(a => a.EventCourseId == ecn.EventCourseId) > 0 ? l_CurrentPendingBookings.FirstOrDefault(a => a.EventCourseId == ecn.EventCourseId) : null,
                    BookingConfirmationNeeded = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 10 && a.Value == "1"),
                    VideoCallId = ecn.VideoCallId
                };
                


                // Key is the swatch colour and Value the status label; the label is what the
                // status filter and its checkboxes match on.
                li.StateColor = (SetColorStateAndStatus(li).Key);
                li.CurrentFilter = SetColorStateAndStatus(li).Value;
                // A zero-width first column removes the date column in undated mode.
                if (ShowEventsWithDate == false)
                {
                    // Hides the date column. 
                    li.firstWidthColumn = new GridLength(0);
                }

                // Added before the status filter, so the filter screen still offers statuses whose
                // rows are hidden.
                l_GlobalItemstoDraw.Add(li);
                if (FilterStates == null || FilterStates.Contains(li.CurrentFilter))
                {
                    if (EventsWithDates)
                    {
                        // A header is added before the first event and whenever an event's date
                        // differs from the last event added. For example two events on one day and
                        // one on the next give header, event, event, header, event.
                        if (EventDate == null || EventDate.EventDate.Value.Date != ecn.EventDate.Value.Date)
                        {

                            EventsListItem eli = new EventsListItem()
                            {
                                EventDate = ecn.EventDate,
                                ShowDate = true,
                                ShowDefault = false,
                                GridBackgroundColor = Color.Transparent,
                                TextColor = DataManager.Options.DarkGrey
                            };

                            l_ItemstoDraw.Add(eli);
                        }
                    }
                    l_ItemstoDraw.Add(li);
                    EventDate = ecn;
                }
            }

            // The closing row has no date and EventCourseId 0, so taps on it are ignored and it
            // does not count as an event.
            EventsListItem el_BlockEnd = new EventsListItem() { EventDate = null, ShowDate = true, ShowDefault = false, GridBackgroundColor = Color.Transparent, TextColor = DataManager.Options.DarkGrey };
            l_ItemstoDraw.Add(el_BlockEnd);
            lv_List.ItemsSource = l_ItemstoDraw;

            if (EventsWithDates)
            {

                // Scrolling happens only when the shown month is the current month.
                if (dt_CalanedarMonth.Year == DateTime.Now.Year && dt_CalanedarMonth.Month == DateTime.Now.Month)
                {
                    // This compares the whole value with today's midnight, so it matches only
                    // items whose time part is zero; otherwise the first item after today is used.
                    var scrollto = l_ItemstoDraw.FirstOrDefault(f => f.EventDate != null && f.EventDate == DateTime.Now.Date);

                    if (scrollto == null)
                    {
                        scrollto = l_ItemstoDraw.FirstOrDefault(f => f.EventDate != null && f.EventDate.Value.Date > DateTime.Now.Date);
                    }

                    if (scrollto != null)
                    {

                        lv_List.ScrollTo(scrollto, ScrollToPosition.Center, true);
                    }
                }
            }

            // Headers and the closing row have no course or meeting id, so the empty message shows
            // when only they are left.
            if (l_ItemstoDraw.Where(t => t.EventCourseId > 0 || t.VideoCallId > 0).Count() == 0)
            {
                lbl_NoEvents.IsVisible = true;

            }

        }

        /// <summary>
        /// Works out a row's status. Later checks override earlier ones in this order: Available by
        /// default, Invite Only, Event Full, a pending request's state (only when there is no
        /// booking), the booking's state, and video meeting last. A -2 row is therefore always
        /// labelled as a video meeting.
        /// </summary>
        KeyValuePair<Color, string> SetColorStateAndStatus(EventsListItem e_li)
        {
            string hex = DataManager.Options.DefaultAvailableEventHex;
            string action = "Available";

            if (e_li.InviteOnly == 1)
            {
                hex = "#FFDC4E";
                action = "Invite Only";
            }

            // Full only when bookings equal the maximum, and cancellations count back as free
            // places. With 20 places, 20 bookings and 2 cancelled, 2 are free and the row stays
            // Available; with 0 cancelled it becomes Event Full.
            if (e_li.TotalBookings != null && e_li.MaxAttendees != null)
                if (e_li.MaxAttendees - e_li.TotalBookings == 0)
                {
                    int available = (int)e_li.MaxAttendees - (int)e_li.TotalBookings;
                    if (e_li.Cancelled != null)
                    {
                        available = available + (int)e_li.Cancelled;

                    }
                    if (available == 0)
                    {
                        hex = "#CCCCCC";
                        action = "Event Full";

                    }

                }

            if (e_li.EventBookingPendingDetail != null)
            {

                // A pending request decides the status only when no booking exists; a rejection by
                // either manager or organiser shows as Event Rejected, otherwise Pending Approval.
                if (e_li.EventBookingPendingDetail != null && e_li.EventBookingDetail == null)
                {


                    if (e_li.EventBookingPendingDetail.ManagerRejectedDate != null)
                    {
                        hex = "#748088";
                        action = "Event Rejected";
                    }
                    else if (e_li.EventBookingPendingDetail.OrganiserRejectedDate != null)
                    {
                        hex = "#748088";
                        action = "Event Rejected";
                    }
                    else
                    {
                        hex = "#F9C9A4";
                        action = "Pending Approval";
                    }
                }
            }

            if (e_li.EventBookingDetail != null)
            {
                // When attendance must be confirmed (configuration key 10 set to "1"): null shows
                // Action Required, 1 Event Booked and 0 Event Cancelled, and any other value keeps
                // the earlier status. Without that setting a booking always shows as booked.
                if (e_li.BookingConfirmationNeeded)
                {
                    if (e_li.EventBookingDetail.AttendanceConfirmed == null)
                    {
                        hex = "#C0504D";
                        action = "Action Required";
                    }
                    if (e_li.EventBookingDetail.AttendanceConfirmed != null)
                    {
                        if (e_li.EventBookingDetail.AttendanceConfirmed == 1)
                        {
                            hex = "#A6DDC9";
                            action = "Event Booked";

                        }
                        else if (e_li.EventBookingDetail.AttendanceConfirmed == 0)
                        {
                            hex = "#FFB7C8";
                            action = "Event Cancelled";
                        }
                    }
                }
                else
                {
                    hex = "#A6DDC9";
                    action = "Event Booked";

                }
            }

            if (e_li.EventCourseId == -2)
            {
                // A cancelled video meeting carries Cancelled 1 from GetVideoCallsCompleted.
                if (e_li.Cancelled != null == true && e_li.Cancelled == 1)
                {
                    hex = "#FFB7C8";
                    action = "Video Call Cancelled";
                }
                else
                {
                    hex = "#00A98F";
                    action = "Video Call";
                }
            }

            return new KeyValuePair<Color, string>(Color.FromHex(hex), action);

        }
        #endregion

        /// <summary>
        /// Works out a request row's status: Approved if the manager approved it, Declined if
        /// rejected, otherwise Pending Approval for team requests (TypeOfAction 1) and Outstanding
        /// Requests for the user's own (TypeOfAction 0).
        /// </summary>
        KeyValuePair<Color, string> SetPendingColorStateAndStatus(EventsListItem e_li)
        {
            string hex = "#f9c9a4";
            string action = "Pending Approval";

            if (e_li.ManagerApproved)
            {
                hex = "#a6ddc9";
                action = "Approved";
            }
            else if (e_li.ManagerDeclined)
            {
                hex = "#ff0000";
                action = "Declined";
            }
            else
            {
                if (e_li.TypeOfAction != 1)
                {
                    hex = "#cccccc";
                    action = "Outstanding Requests";
                }
            }
            return new KeyValuePair<Color, string>(Color.FromHex(hex), action);

        }
        #region Pending Events

        /// <summary>
        /// Builds the requests list. It takes all, team or own requests according to FilterRequest
        /// and searches employee first and last names. Each request is matched to its event, which
        /// must be dated today or later or undated. Each row gets a TypeOfAction, which the
        /// template selector uses, plus approve, decline and cancel commands.
        /// </summary>
        void DrawPendingApprovals()
        {
            string s_Search = "";
            if (e_Search.Text != null)
            {
                s_Search = e_Search.Text;
            }
            // Only the empty message lives in this stack, so clearing it removes an earlier "No
            // ... to be Approved" label.
            sl_PendingApprovals.Children.Clear();

            List<EventsListItem> L_EventList = new List<EventsListItem>();

            // A copy, so the loop does not run over the live list that approve and decline change.
            var l_PendingandApprovedBookings = l_AllPendingBookings.ToList();

            if (FilterRequest != null)
            {
                if (FilterRequest == "Team Requests")
                {
                    l_PendingandApprovedBookings = l_ManagerPendingBookings.ToList();
                }
                else if (FilterRequest == "My Requests")
                {
                    l_PendingandApprovedBookings = l_CurrentPendingBookings.ToList();
                }
            }


            foreach (var epb in l_PendingandApprovedBookings.Where(w => w.EmployeeFirstname.ToLower().Contains(s_Search.ToLower()) || w.EmployeeSurname.ToLower().Contains(s_Search.ToLower())))
            {
                // EventDate.Date later than yesterday means today or later; requests for past
                // events get no row.
                var ev = l_AllEvents.FirstOrDefault(f => f.EventCourseId == epb.EventCourseId && (f.EventDate.HasValue ? f.EventDate.Value.Date > DateTime.Now.AddDays(-1).Date : true));
                if (ev != null)
                {
                    var li = new EventsListItem()
                    {
                        EventCourseId = ev.EventCourseId,
                        InviteOnly = ev.InviteOnly,
                        CourseType = ev.CourseType.ConvertUnicode(),
                        EventDate = ev.EventDate,
                        CourseName = ev.CourseName.ConvertUnicode(),
                        EventCourseNamesId = ev.EventCourseNamesId,
                        ExternalReference = ev.ExternalReference,
                        MultiId = ev.MultiId,
                        TotalBookings = ev.TotalBookings,
                        Cancelled = ev.Cancelled,
                        VenueName = (ev.VenueName + "\n" + ev.Town),
                        MaxAttendees = ev.MaxAttendees,
                        EventBookingDetail = l_CurrentEventBooking.Count(a => a.EventCourseId == ev.EventCourseId) > 0 ? l_CurrentEventBooking.FirstOrDefault(a => a.EventCourseId == ev.EventCourseId) : null,
                        EventBookingPendingDetail = l_CurrentPendingBookings.Count(a => a.EventCourseId == ev.EventCourseId) > 0 ? l_CurrentPendingBookings.FirstOrDefault(a => a.EventCourseId == ev.EventCourseId) : null,
                        BookingConfirmationNeeded = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 10 && a.Value == "1"),
                        // Important that the multiUserId link to epb, not the bookingDetail.
                        PendingMultiUserId = epb.MultiUserId,
                        ManagerApproved = epb.ManagerApprovedDate != null,
                        ManagerDeclined = epb.ManagerRejectedDate != null
                    };


                    // A request not in the user's own list is a team request: already approved
                    // ones get TypeOfAction 2 (cancel template), others 1 (approve template). The
                    // user's own keep 0.
                    if (l_CurrentPendingBookings.Count(c => c.Id == epb.Id) == 0)
                    {
                        if (epb.ManagerApprovedDate != null)
                        {
                            li.TypeOfAction = 2;
                        }
                        else
                        {
                            li.TypeOfAction = 1;
                        }
                    }

                    li.PendingName = epb.EmployeeFirstname + " " + epb.EmployeeSurname;


                    // The user's own requests also say which manager they were sent to.
                    if (l_CurrentPendingBookings.Count(c => c.Id == epb.Id) != 0)
                    {
                        li.PendingName = li.PendingName + "\nSubmitted to " + epb.ManagerFirstname + " " + epb.ManagerSurname;
                    }
                    li.StateColor = (SetPendingColorStateAndStatus(li).Key);
                    li.CurrentFilter = SetPendingColorStateAndStatus(li).Value;
                    // Each command captures its own row item; cancelling an approval takes the
                    // same path as declining.
                    li.ApproveItem = new Command(() => ApproveBooking(li));
                    li.DeclineItem = new Command(() => DeclineBooking(li));
                    li.CancelItem = new Command(() => DeclineBooking(li));


                    // The status filter hides rows, but every built row still goes into the global
                    // list the filter screen reads.
                    if (FilterStates == null || FilterStates.Contains(li.CurrentFilter))
                    {
                        L_EventList.Add(li);
                    }
                    l_GlobalPendingItemstoDraw.Add(li);
                }
            }

            // The source is cleared before the new list is assigned so the list view drops its old
            // rows.
            lv_ApprovalList.ItemsSource = null;
            lv_ApprovalList.ItemsSource = L_EventList;

            if (L_EventList.Count == 0)
            {
                sl_PendingApprovals.Children.Add(new Label() { Text = "No " + DataManager.Options.EventLabelText + " to be Approved", TextColor = DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 50, 5, 0) });
            }
        }

        /// <summary>
        /// Approves a team request: shows the indicator, stops with a warning if the event has no
        /// free place, raises the local attendee count, marks the request approved, queues it,
        /// redraws and saves it. SubmitPendingEventCompleted then creates the booking.
        /// </summary>
        void ApproveBooking(EventsListItem eli)
        {
            g_Body.RaiseChild(ai_Loading);
            ai_Loading.IsRunning = true;
            ai_Loading.IsRunning = true;
            lv_ApprovalList.IsEnabled = false;

            var ev_EventApproval = l_AllEvents.FirstOrDefault(f => f.EventCourseId == eli.EventCourseId);
            // Id > 0 skips entries added after an approval in this session, which are created
            // without an Id.
            var epb = l_ManagerPendingBookings.FirstOrDefault(f => f.Id > 0 && f.EventCourseId == ev_EventApproval.EventCourseId && f.MultiUserId == eli.PendingMultiUserId);
            if (ev_EventApproval != null)
            {
                // With 10 places and 10 attendees the difference is 0 and approval stops; a null
                // Attendees makes the difference null, so the check passes.
                if (ev_EventApproval.MaxAttendees != null && (ev_EventApproval.MaxAttendees - ev_EventApproval.Attendees) < 1)
                {
                    DisplayAlert("Warning", ev_EventApproval.CourseName + " is now fully booked on this date", "OK");
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    lv_ApprovalList.IsEnabled = true;

                    return;
                }

                // The local count goes up so a second approval in the same session sees one place
                // fewer.
                if (ev_EventApproval.Attendees != null)
                {
                    ev_EventApproval.Attendees = ev_EventApproval.Attendees + 1;

                }
                else
                {
                    ev_EventApproval.Attendees = 1;
                }
            }

            if (epb != null)
            {
                epb.ManagerApprovedDate = DateTime.Now;
                epb.ManagerRejectedDate = null;
                // Queued before the save so SubmitPendingEventCompleted can read it as item 0.
                l_PendingsToSave.Add(epb);

                // Redrawn before the save so the row shows Approved at once.
                DrawPendingApprovals();
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateEventBookingPending",
                    new List<Param>() {new Param("Id", epb.Id)
                    ,new Param("MultiUserId", epb.MultiUserId),
                   new Param("EventCourseId", epb.EventCourseId),new Param("ManagerMultiUserId",  DataManager.MultiUser.MultiUserId)
                    ,new Param("ManagerApprovedDate","datetime",epb.ManagerApprovedDate,"Input")
                    ,new Param("ManagerRejectedDate","datetime",epb.ManagerRejectedDate,"Input")}
                                                      , new AsyncCallback(SubmitPendingEventCompleted));

            }
        }

        /// <summary>
        /// Declines a request or cancels an approval. It takes the last matching manager entry,
        /// marks it rejected, removes every entry for that course and user from both lists so the
        /// row goes away, and queues it. A booking that already exists is cancelled; otherwise the
        /// rejected request is saved.
        /// </summary>
        void DeclineBooking(EventsListItem eli)
        {
            g_Body.RaiseChild(ai_Loading);
            ai_Loading.IsRunning = true;
            ai_Loading.IsRunning = true;
            lv_ApprovalList.IsEnabled = false;

            // LastOrDefault picks the newest matching entry, which after an approval in this
            // session is the one that carries the new BookingId.
            var epb = l_ManagerPendingBookings.LastOrDefault(f => f.EventCourseId == eli.EventCourseId && f.MultiUserId == eli.PendingMultiUserId);

            if (epb != null)
            {
                epb.ManagerRejectedDate = DateTime.Now;
                epb.ManagerApprovedDate = null;

                l_ManagerPendingBookings.RemoveAll(r => r.EventCourseId == eli.EventCourseId && r.MultiUserId == eli.PendingMultiUserId);
                l_AllPendingBookings.RemoveAll(r => r.EventCourseId == eli.EventCourseId && r.MultiUserId == eli.PendingMultiUserId);

                l_PendingsToSave.Add(epb);

                // A non-zero BookingId comes from manager-approved bookings loaded at start or
                // from an approval made in this session.
                if (epb.BookingId != 0)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Cancel_ManagerApprovedEventBookings",
                       new List<Param>() { new Param("ManagerMultiUSerId", epb.ManagerMultiUserId), new Param("EventBookingID", epb.BookingId) }, new AsyncCallback(resCancel =>
                       {
                           var updated = DataManager.DataAccess.GetObject<StringResult>(resCancel);
                           HideLoaderAndReDraw();
                       }));
                }
                else
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateEventBookingPending",
                  new List<Param>() {new Param("Id", epb.Id)
                    ,new Param("MultiUserId", epb.MultiUserId),
                   new Param("EventCourseId", epb.EventCourseId),new Param("ManagerMultiUserId",  DataManager.MultiUser.MultiUserId)
                    ,new Param("ManagerApprovedDate","datetime",epb.ManagerApprovedDate,"Input")
                    ,new Param("ManagerRejectedDate","datetime",epb.ManagerRejectedDate,"Input") }, new AsyncCallback(resCancelled =>
                    {
                        var updatecancelled = DataManager.DataAccess.GetObject<StringResult>(resCancelled);
                        HideLoaderAndReDraw();
                    }));
                }

            }

            // Runs whether or not a matching request was found.
            DrawPendingApprovals();
        }

        /// <summary>
        /// On the main thread it hides the indicator, takes the finished save off the queue and
        /// re-enables the list; it does not redraw.
        /// </summary>
        void HideLoaderAndReDraw()
        {
            Device.BeginInvokeOnMainThread(() =>
           {
               ai_Loading.IsVisible = false;
               ai_Loading.IsRunning = false;
               l_PendingsToSave.RemoveAt(0);

               lv_ApprovalList.IsEnabled = true;
           });
        }
        /// <summary>
        /// Handles the approval save. An empty result just finishes. For an approval it creates a
        /// booking (AttendanceConfirmed 1 when b_PendingMulti is set, otherwise null), records it
        /// in the manager list, messages the organiser and emails them when an address is on file.
        /// For a rejection it sets an existing booking's AttendanceConfirmed to 0. Each branch ends
        /// in HideLoaderAndReDraw.
        /// </summary>
        void SubmitPendingEventCompleted(IAsyncResult result)
        {


            var updated = DataManager.DataAccess.GetList<IdObj>(result);


            if (updated != null && updated.Count > 0)
            {

                if (l_PendingsToSave[0].ManagerApprovedDate != null)
                {
                    int? attendanceConfirmed = null;

                    if (b_PendingMulti == true)
                    {
                        attendanceConfirmed = 1;
                    }


                    // EventBookingId 0 asks Create_EventBooking for a new booking for the queued
                    // course and user.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking",
                                    new System.Collections.Generic.List<Param>() {
                                        new Param("EventBookingId",  0),
                                        new Param("EventCourseId",  l_PendingsToSave[0].EventCourseId),
                                        new Param("MultiUserId",  l_PendingsToSave[0].MultiUserId),
                                        new Param("BookingDate","datetime",  DateTime.Now,"Input"),
                                        new Param("CreateId",  DataManager.MultiUser.MultiUserId),
                                        new Param("CreateDate","datetime",  DateTime.Now,"Input"),
                                        new Param("AttendanceConfirmed",  attendanceConfirmed),
                                        new Param("ExternalReference",  null),
                                        new Param("NotAttendingReason",null)
                                    }, new AsyncCallback(
                                     res =>
                                     {

                                         var b_Booked = DataManager.DataAccess.GetList<CreateEventBookingResult>(res);



                                         // The new entry has no Id, so ApproveBooking skips it,
                                         // but DeclineBooking matches it by course and user and
                                         // then cancels the booking through its BookingId.
                                         l_ManagerPendingBookings.Add(new EventPendingBooking() { BookingId = b_Booked[0].EventBookingId, EventCourseId = l_PendingsToSave[0].EventCourseId, ManagerMultiUserId = DataManager.MultiUser.MultiUserId, MultiUserId = l_PendingsToSave[0].MultiUserId, ManagerApprovedDate = DateTime.Now, ManagerRejectedDate = null, CreateDate = DateTime.Now });

                                         var ev = l_AllEvents.FirstOrDefault(f => f.EventCourseId == l_PendingsToSave[0].EventCourseId);


                                         // The subject reads as the course name followed by "(ID:"
                                         // and the course id.
                                         string s_Subject = ev.CourseName.ConvertUnicode() + " (ID:" + ev.EventCourseId + ")";
                                         // The body names manager, employee, course, venue, date
                                         // (or "date tbc" when undated) and organiser.
                                         string s_body = l_PendingsToSave[0].ManagerFirstname + " " + l_PendingsToSave[0].ManagerSurname + " has approved " + l_PendingsToSave[0].EmployeeFirstname + " " + l_PendingsToSave[0].EmployeeSurname + " to go on the following " + DataManager.Options.EventLabelText + "...\n\n" + ev.CourseName.ConvertUnicode() + " (EventId: " + ev.EventCourseId + ")\nat " + ev.VenueName + "\non " + (ev.EventDate != null ? ((DateTime)ev.EventDate).ToString("d MMMM yyyy") : "date tbc") + "\nwith " + ev.Organiser;

                                         //Send message
                                         if (ev.EventOrganiser != null)
                                         {
                                             DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SendMessage", new List<Param>() { new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId), new Param("ToMultiUserId", ev.EventOrganiser), new Param("Title", s_Subject), new Param("Body", s_body), new Param("MessageLink", "") }, new AsyncCallback(
                                                     ar2 =>
                                                     {
                                                         DataManager.DataAccess.GetObject<StringResult>(ar2);

                                                         //Send email to organiser
                                                         DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser", new List<Param>() { new Param("MultiUserId", ev.EventOrganiser) }, new AsyncCallback(
                                                          ar3 =>
                                                          {
                                                              var mu_organiser = DataManager.DataAccess.GetList<MultiUser>(ar3);

                                                              // Email is sent only when exactly one user comes
                                                              // back with a non-blank address.
                                                              if (mu_organiser.Count == 1)
                                                              {
                                                                  Xamarin.Forms.MultiUser mu = mu_organiser[0];
                                                                  if (mu != null && !string.IsNullOrWhiteSpace(mu.Email))
                                                                  {
                                                                      DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Send_Mail", new List<Param>() { new Param("Profile_Id", 1), new Param("To_Addresses", mu.Email), new Param("Subject", s_Subject), new Param("Body", s_body), new Param("Create_Id", DataManager.MultiUser.MultiUserId), new Param("Is_Body_Html", false) }, new AsyncCallback(
                                                                          ar =>
                                                                          {

                                                                              var IsSent = DataManager.DataAccess.GetObject<StringResult>(ar);
                                                                              HideLoaderAndReDraw();

                                                                          }));
                                                                  }
                                                                  else
                                                                  {
                                                                      HideLoaderAndReDraw();
                                                                  }
                                                              }
                                                              else
                                                              {
                                                                  HideLoaderAndReDraw();
                                                              }

                                                          }));
                                                     }));
                                         }
                                         else
                                         {
                                             HideLoaderAndReDraw();
                                         }
                                     }));
                }
                else
                {

                    // Rejection path: finds an existing booking for this course and user to
                    // change.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param>() { new Param("EventCourseId", l_PendingsToSave[0].EventCourseId), new Param("MultiUserId", l_PendingsToSave[0].MultiUserId) }, new AsyncCallback(res =>
                    {
                        var peBooking = DataManager.DataAccess.GetList<EventBooking>(res);

                        if (peBooking.Count > 0)
                        {
                            //Amend Booking to not attending
                            int? attendanceConfirmed = null;
                            // A rejection sets AttendanceConfirmed to 0; passing the existing
                            // EventBookingId makes the call change that booking rather than add
                            // one.
                            if (l_PendingsToSave[0].ManagerRejectedDate != null)
                            {
                                attendanceConfirmed = 0;

                            }
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>() {
                                                                new Param("EventBookingId",  peBooking[0].EventBookingId),
                                                                new Param("EventCourseId",  l_PendingsToSave[0].EventCourseId),
                                                                new Param("MultiUserId", l_PendingsToSave[0].MultiUserId),
                                                                new Param("BookingDate","datetime", DateTime.Now,"Input"),
                                                                new Param("CreateId", DataManager.MultiUser.MultiUserId),
                                                                new Param("CreateDate","datetime",  DateTime.Now,"Input"),
                                                                new Param("AttendanceConfirmed", attendanceConfirmed),
                                                                new Param("ExternalReference", null),
                                                                new Param("NotAttendingReason", null)
                            }, new AsyncCallback(
                             resAmend =>
                             {
                                 var ammended = DataManager.DataAccess.GetList<CreateEventBookingResult>(resAmend);

                                 HideLoaderAndReDraw();
                             }));

                        }
                        else
                        {
                            HideLoaderAndReDraw();
                        }
                    }));
                }
            }
            else
            {
                // A save with no result still finishes, so the queue and indicator are reset.
                HideLoaderAndReDraw();
            }
        }

        //Handles tap of events item
        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // The tapped item is taken before the guard; header and closing rows have
            // EventCourseId 0 and are ignored.
            var ev = e.Item as EventsListItem;
            if (RegisterClicked) return;

            RegisterClicked = true;

            if (ev.EventCourseId == 0)
            {
                RegisterClicked = false;
                return;
            }

            // Video meeting rows open the meeting page for the entry with the same Id; the guard
            // is released at once.
            if (ev.EventCourseId == -2)
            {
                // Video Meeting
                var vc_VideoMeeting = l_VideoCalls.FirstOrDefault(f => f.Id == ev.VideoCallId);

                if (vc_VideoMeeting != null)
                {
                    Navigation.PushAsync(new VideoMeeting(DataManager, vc_VideoMeeting, this));

                }
                RegisterClicked = false;
                return;
            }

            // First takes the first loaded event with this course id.
            var sel = l_AllEvents.First(f => f.EventCourseId == ev.EventCourseId);

            Navigation.PushAsync(new EventDetails(DataManager, this, sel));

            // The guard is released after 500 ms so a fast second tap during the push is ignored.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                RegisterClicked = false;
                return false;
            });
        }
        #endregion
        #region Switching Tabs
        /// <summary>
        /// The three tabs SwitchTab can show.
        /// </summary>
        private enum Tab
        {
            Events,
            RegisterInterest,
            Requests
        }
        /// <summary>
        /// Clears the search with its handler detached, so clearing causes no draw, and drops the
        /// status filter. Each case acts only if its label is not already Primary, so tapping the
        /// active tab does nothing. Type, venue and request filters stay set.
        /// </summary>
        void SwitchTab(Tab TabToSwitchTo)
        {

            e_Search.TextChanged-=E_Search_TextChanged;
            e_Search.Text = "";
            e_Search.TextChanged+=E_Search_TextChanged;
            FilterStates = null;
            switch (TabToSwitchTo)
            {
                case Tab.Events:
                    if (lbl_MyEvents.TextColor != DataManager.Options.Primary)
                    {
                        ShowEventsWithDate = true;
                        lbl_MyEvents.TextColor = DataManager.Options.Primary;
                        lbl_Requests.TextColor = DataManager.Options.Secondary;
                        lbl_RegisterInterest.TextColor = DataManager.Options.Secondary;
                        lv_List.IsVisible = true;
                        lv_ApprovalList.IsVisible = false;
                        sl_PendingApprovals.Children.Clear();
                        lbl_NoEvents.IsVisible = false;
                        // The month bar row is 65 units only on the Events tab; the other tabs set
                        // it to 0.
                        g_CalendarBody.RowDefinitions[0].Height = new GridLength(65);

                        g_MonthBar.IsVisible = true;
                        DrawEvents(true);

                        // Moving away from Requests slides the hint banner back out of view.
                        g_Banner.TranslateTo(0, -50, 500, Easing.CubicIn);

                    }

                    break;
                case Tab.Requests:
                    if (lbl_Requests.TextColor != DataManager.Options.Primary)
                    {
                        lbl_Requests.TextColor = DataManager.Options.Primary;
                        lbl_MyEvents.TextColor = DataManager.Options.Secondary;
                        lbl_RegisterInterest.TextColor = DataManager.Options.Secondary;
                        lv_List.IsVisible = false;
                        lv_ApprovalList.IsVisible = true;
                        lbl_NoEvents.IsVisible = false;
                        g_CalendarBody.RowDefinitions[0].Height = new GridLength(0);

                        g_MonthBar.IsVisible = false;
                        DrawPendingApprovals();

                        // The hint shows each time Requests opens until the banner is tapped.
                        if (HideHint == false)
                        {
                            ShowBannerHint();
                        }

                    }

                    break;
                case Tab.RegisterInterest:
                    if (lbl_RegisterInterest.TextColor != DataManager.Options.Primary)
                    {
                        ShowEventsWithDate = false;
                        lbl_RegisterInterest.TextColor = DataManager.Options.Primary;
                        lbl_MyEvents.TextColor = DataManager.Options.Secondary;
                        lbl_Requests.TextColor = DataManager.Options.Secondary;
                        sl_PendingApprovals.Children.Clear();
                        lv_List.IsVisible = true;
                        lv_ApprovalList.IsVisible = false;
                        lbl_NoEvents.IsVisible = false;
                        g_CalendarBody.RowDefinitions[0].Height = new GridLength(0);

                        g_MonthBar.IsVisible = false;
                        DrawEvents(false);
                        g_Banner.TranslateTo(0, -50, 500, Easing.CubicIn);
                    }

                    break;
            }
        }

        /// <summary>
        /// Makes the banner visible and slides it down on the main thread; any exception from
        /// scheduling this is ignored.
        /// </summary>
        void ShowBannerHint()
        {
            try
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    g_Banner.IsVisible = true;
                    g_Banner.TranslateTo(0, 0, 500, Easing.CubicOut);
                });
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Chooses a request row template from TypeOfAction: 0 (own request) uses
        /// AddContextTemplate, 2 (approved team request) uses CancelApprovalTemplate, and 1 or any
        /// other value uses DefaultTemplate.
        /// </summary>
        public class EventsDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate DefaultTemplate { get; set; }
            public DataTemplate AddContextTemplate { get; set; }
            public DataTemplate CancelApprovalTemplate { get; set; }

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                // Items in the requests list are EventsListItem objects, so the cast holds for
                // rows built by DrawPendingApprovals.
                var dto = (EventsListItem)item;

                if (dto.TypeOfAction == 0) return AddContextTemplate;
                if (dto.TypeOfAction == 2) return CancelApprovalTemplate;

                return DefaultTemplate;
            }
        }
    }
}

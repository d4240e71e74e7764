/*
 * Shows an event's register and outcome for the people booked on it, and saves each change to the
 * booking back through stored procedures. Loading is a chain of asynchronous calls: GetBookings,
 * GetNotAttendingReasons, GetMultiUserNames, GetMultiUserSites and GetAdditionalNeeds. Each
 * callback fills a shared list and starts the next call, and the last one calls DrawPage for both
 * panels on the main thread. The page has two collapsible panels, and EnableDisableCollapsible
 * animates their grid rows. Ticking a checkbox or picking a reason changes the in-memory booking,
 * saves it with Create_EventBooking, and then writes a matching training record. When the event is
 * today, a search box can add and book extra attendees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Device = Xamarin.Forms.Device;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page whose content starts as a loading spinner and is replaced by two collapsible panels,
    /// Register and Outcome, once DrawPage first runs.
    /// </summary>
    public class EventRegister : MenuContainerPage
    {
        #region Members
        DataManager DataManager;
        Events_View eventsview;
        /// <summary>
        /// Bookings for the event. This is the source list for both panels, the checkbox handlers
        /// mutate it in place, and it grows when an extra attendee is booked.
        /// </summary>
        List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();
        /// <summary>
        /// Notes from both Get_Generic_Notes calls, merged and sorted newest first, so that
        /// FirstOrDefault in DrawPage finds the most recently amended matching note.
        /// </summary>
        List<GenericNotes> l_AdditionalNeeds = new List<GenericNotes>();
        /// <summary>
        /// Users behind the bookings, with Site filled in by GetMultiUserSites. DrawPage uses it
        /// for names and site lines.
        /// </summary>
        List<MultiUserExtended> l_BookingNames = new List<MultiUserExtended>();
        List<Site_View> l_AttendeeSiteNames = new List<Site_View>();
        List<Generic_Configuration> l_NotAttendingReasonsConfig = new List<Generic_Configuration>();
        /// <summary>
        /// Reason texts ordered by their value. They are copied into every not-attending picker, so
        /// their order here is the order the picker shows.
        /// </summary>
        List<string> l_NotAttendingReasons = new List<string>();
        /// <summary>
        /// ai_Loading covers the body until the first DrawPage, and ai_Recipient overlays the
        /// search picker while a search is running.
        /// </summary>
        ActivityIndicator ai_Loading, ai_Recipient;
        /// <summary>
        /// g_Body holds both panel headers and contents. g_Register and g_Outcome are the tappable
        /// headers.
        /// </summary>
        Grid g_Body, g_Register, g_Outcome;
        Image i_RegisterArrow, i_OutcomeArrow;
        Label lbl_Register, lbl_Outcome;
        /// <summary>
        /// Created once and refilled by DrawPage, so the scroll views that wrap them stay in place
        /// across redraws.
        /// </summary>
        StackLayout sl_RegisterNames = new StackLayout(), sl_OutcomeNames = new StackLayout();
        Tab t_CurrentTab;
        /// <summary>
        /// b_OutcomeTab and b_ReadOnly come from the event date in the constructor. b_DefaultReg
        /// starts true and is not reassigned here, so both header labels take the first branch of
        /// their colour choice. b_IsAnimating blocks panel toggles while an animation is running.
        /// </summary>
        bool b_OutcomeTab, b_ReadOnly, b_DefaultReg = true, outcomeExpanded, registerExpanded = true, b_IsAnimating;
        AutoCompletePicker acp_RecipientPicker;
        ScrollView sv_Register;
        /// <summary>
        /// SelectedRecipient stops pending search timers from refreshing the picker once a person
        /// has been chosen.
        /// </summary>
        bool SelectedRecipient, AttendeesScrollMovedUp;
        /// <summary>
        /// The latest search text longer than two characters. GetValidRecipients compares against
        /// it to drop searches for older text.
        /// </summary>
        string s_SearchTerm = "";

        /// <summary>
        /// Tab values for the two panels. t_CurrentTab holds one of them.
        /// </summary>
        enum Tab
        {
            Register = 0,
            Outcome = 1
        }
        #endregion

        #region Pagecode
        /// <summary>
        /// Builds the static layout, shows the spinner and starts the load chain. The panels are
        /// added later by DrawPage, once data arrives.
        /// </summary>
        public EventRegister(DataManager dataManager, Events_View ev) : base(false)
        {
            DataManager = dataManager;
            eventsview = ev;
            ai_Recipient = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                IsRunning = false
            };
            // If the event date is before today, b_OutcomeTab is true. If it is after today,
            // b_ReadOnly is true and the checkboxes and pickers are left out. For an event today,
            // or one with no date, both flags are false.
            b_OutcomeTab = eventsview.EventDate.HasValue && eventsview.EventDate.Value.Date < DateTime.Now.Date;
            b_ReadOnly = eventsview.EventDate.HasValue && eventsview.EventDate.Value.Date > DateTime.Now.Date;

            if (b_OutcomeTab)
                t_CurrentTab = Tab.Register;

            // The title is the course name plus the event's day and month, or the name and a
            // trailing space when there is no date.
            Title = ev.CourseName + " " + (ev.EventDate.HasValue ? ev.EventDate.Value.ToString("dd/MM") : "");

            if (DataManager.Options.BackgroundImage != null)
                BackgroundColor = Color.White;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The page background is set from the options here after the optional white colour
            // above, so this value is the one that takes effect.
            BackgroundColor = DataManager.Options.PageBackground;

            // The rows are: 0 register header, 1 divider, 2 register list, 3 outcome header, 4
            // divider, 5 outcome list, 6 filler. Star heights are relative, so the register list
            // (8) starts open and dwarfs each 0.98 header. The outcome list and filler start at 0.
            g_Body = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.98, GridUnitType.Star)
            });
            // Together with row 4, this thin star row holds the one-unit dark divider under each
            // header.
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.02, GridUnitType.Star)
            });
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(8, GridUnitType.Star)
            });
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.98, GridUnitType.Star)
            });
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.02, GridUnitType.Star)
            });
            // Starts collapsed at 0. AnimateOpen/AnimateClose change this to 8 when the outcome
            // panel is shown.
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0, GridUnitType.Star)
            });
            // The filler row takes the space only when both panels are closed, so the two headers
            // stay at the top rather than spreading out.
            g_Body.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0, GridUnitType.Star)
            });
            g_Register = new Grid();
            g_Register.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(9, GridUnitType.Star)
            });
            g_Register.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            g_Register.BackgroundColor = Color.White;
            lbl_Register = new Label
            {
                Text = b_ReadOnly ? "Attendees" : "Register",
                TextColor = dataManager.Options.ShowUnTabbedCarousel ? b_DefaultReg ? dataManager.Options.UnTabbedCarouselTextColor : dataManager.Options.UnTabbedCarouselSelectedTextColor : b_DefaultReg ? DataManager.Options.Secondary : DataManager.Options.Primary,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            // Tapping the register header opens it with outcome closed, or collapses it into the
            // state where neither panel is open.
            g_Register.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                    execute: () =>
                    {
                        if (registerExpanded)
                        {
                            EnableDisableCollapsible(false, false);
                        }
                        else
                        {
                            EnableDisableCollapsible(true, false);
                        }

                    })
            });
            // A -90 rotation marks the panel as expanded and 0 as collapsed.
            // EnableDisableCollapsible keeps both arrows in step with the open panel.
            i_RegisterArrow = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BackArrow.png", null),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Rotation = -90
            };
            g_Register.Children.Add(lbl_Register, 0, 0);
            g_Register.Children.Add(i_RegisterArrow, 1, 0);
            g_Outcome = new Grid();
            g_Outcome.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(9, GridUnitType.Star)
            });
            g_Outcome.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            g_Outcome.BackgroundColor = Color.White;
            lbl_Outcome = new Label
            {
                Text = "Outcome",
                TextColor = dataManager.Options.ShowUnTabbedCarousel ? b_DefaultReg ? dataManager.Options.UnTabbedCarouselTextColor : dataManager.Options.UnTabbedCarouselSelectedTextColor : b_DefaultReg ? DataManager.Options.Secondary : DataManager.Options.Primary,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            // Opening the outcome panel is refused while any booking still has Attended null.
            // Otherwise it opens, and after 300 ms, past the 250 ms animation, the outcome list is
            // redrawn so it reflects attendance ticked since the last draw.
            g_Outcome.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                    execute: () =>
                    {
                        if (outcomeExpanded)
                        {
                            EnableDisableCollapsible(false, false);
                        }
                        else
                        {
                            // Even one unmarked booking blocks the panel. For example, with three
                            // bookings where one has Attended null, the alert shows and nothing
                            // moves.
                            if (l_CurrentEventBooking.Any(c => c.Attended == null))
                            {
                                DisplayAlert("Mark Attendance", "You must record the attendance for all staff before marking their outcome", "OK");
                            }
                            else
                            {
                                EnableDisableCollapsible(false, true);

                                Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                                {
                                    // Redrawing matters because the Outcome panel lists only
                                    // bookings with Attended == 1, and ticks made on the Register
                                    // panel do not rebuild it.
                                    DrawPage("Outcome");
                                    // Returning false makes the timer fire only once.
                                    return false;
                                });
                            }
                        }
                    })
            });
            i_OutcomeArrow = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BackArrow.png", null),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            g_Outcome.Children.Add(lbl_Outcome, 0, 0);
            g_Outcome.Children.Add(i_OutcomeArrow, 1, 0);
            sv_Register = new ScrollView
            {
                Content = sl_RegisterNames
            };
            // Added to g_Body with no row, so it sits in row 0. DrawPage removes it.
            ai_Loading = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Body.Children.Add(ai_Loading);
            Content = g_Body;
            // Starts the asynchronous load. Everything after this happens in service callbacks.
            GetBookings();
        }

        /// <summary>
        /// Grows a collapsed row from 0 to 8 star units over 250 ms in 16 ms steps. A row that is
        /// already open is left alone, so calling this twice does not restart the animation.
        /// </summary>
        private void AnimateOpen(RowDefinition row)
        {
            if (row.Height.Value > 0)
                return;

            new Animation(
                (d) =>
                {
                    row.Height = new GridLength(d, GridUnitType.Star);
                },
                start: row.Height.Value,
                end: 8
            ).Commit(this, "OpenRow", 16, 250);
        }

        /// <summary>
        /// Shrinks an open row to 0 over 250 ms. A row that is already at 0 is skipped.
        /// </summary>
        private void AnimateClose(RowDefinition row)
        {

            if (row.Height.Value == 0)
                return;

            new Animation(
                (d) =>
                {
                    row.Height = new GridLength(d, GridUnitType.Star);
                },
                start: row.Height.Value,
                end: 0
            ).Commit(this, "CloseRow", 16, 250);
        }

        /// <summary>
        /// Moves the body into one of three states: register open, outcome open, or neither. The
        /// neither state is chosen when both arguments are false. Taps made during the 250 ms
        /// animation window are ignored through b_IsAnimating.
        /// </summary>
        private void EnableDisableCollapsible(bool openRegister, bool openOutcome)
        {
            if (b_IsAnimating)
                return;

            b_IsAnimating = true;

            // show register
            if (openRegister)
            {
                // Rows 2 and 5 are the two lists and row 6 is the filler. Exactly one of the three
                // is opened in each branch.
                AnimateOpen(g_Body.RowDefinitions[2]);
                AnimateClose(g_Body.RowDefinitions[5]);
                AnimateClose(g_Body.RowDefinitions[6]);

                registerExpanded = true;
                outcomeExpanded = false;

                // The arrows turn over the same 250 ms as the rows, so the header icon matches the
                // panel's final state.
                i_RegisterArrow.RotateTo(-90, 250, null);
                i_OutcomeArrow.RotateTo(0, 250, null);
            }

            // show outcome
            else if (openOutcome)
            {
                AnimateClose(g_Body.RowDefinitions[2]);
                AnimateOpen(g_Body.RowDefinitions[5]);
                AnimateClose(g_Body.RowDefinitions[6]);

                registerExpanded = false;
                outcomeExpanded = true;

                i_RegisterArrow.RotateTo(0, 250, null);
                i_OutcomeArrow.RotateTo(-90, 250, null);
            }

            // show none
            else
            {
                AnimateClose(g_Body.RowDefinitions[2]);
                AnimateClose(g_Body.RowDefinitions[5]);
                AnimateOpen(g_Body.RowDefinitions[6]);

                registerExpanded = false;
                outcomeExpanded = false;

                i_RegisterArrow.RotateTo(0, 250, null);
                i_OutcomeArrow.RotateTo(0, 250, null);
            }

            // The assignment evaluates to false. That both clears the guard and tells the timer
            // not to repeat, so taps are accepted again 250 ms after this call.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 250), () =>
            {
                return b_IsAnimating = false;
            });
        }

        /// <summary>
        /// First step of the load chain. It asks for every booking on this event course, and
        /// GetBookingsCompleted carries on.
        /// </summary>
        private void GetBookings()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param> {
                new Param("EventCourseId",eventsview.EventCourseId)
                },CompletedEvent: GetBookingsCompleted);
        }

        /// <summary>
        /// Runs on the service callback thread. With no bookings it skips the rest of the chain and
        /// draws both panels straight away, which shows the no-attendees message. Otherwise it goes
        /// on to the reason lookup.
        /// </summary>
        private void GetBookingsCompleted(IAsyncResult result)
        {
            try
            {
                l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(result);
                if (l_CurrentEventBooking.Count == 0)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        #region Remove ActivityIndicator
                        // Both panel stacks are cleared before the first draw, although DrawPage
                        // also clears the one it rebuilds.
                        sl_RegisterNames.Children.Clear();
                        sl_OutcomeNames.Children.Clear();

                        DrawPage("Register");
                        DrawPage("Outcome");
                        #endregion
                    });
                else
                    GetNotAttendingReasons();
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Loads the configured not-attending reasons from the fixed table/key ids passed here,
        /// then moves on to the user names.
        /// </summary>
        private void GetNotAttendingReasons()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>
                {
                    new Param("Parent_Id",0),
                    new Param("Table_Id",107),
                    new Param("Key_Id",768)
                },
                CompletedEvent: (ar) =>
                {
                    l_NotAttendingReasonsConfig = DataManager.DataAccess.GetList<Generic_Configuration>(ar);

                    // The reasons are appended to the existing list, sorted by their text, so the
                    // pickers list them alphabetically.
                    foreach (var reason in l_NotAttendingReasonsConfig.OrderBy(o => o.Value))
                        l_NotAttendingReasons.Add(reason.Value);


                    GetMultiUserNames();
                });
        }

        /// <summary>
        /// Fetches active users for the current multi id, limited to the user ids on the bookings.
        /// The result replaces l_BookingNames before the site lookup runs.
        /// </summary>
        private void GetMultiUserNames()
        {
            try
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param>
                    {
                        new Param("MultiId",DataManager.MultiUser.MultiId),
                        new Param("Active",1),
                        new Param("MultiUserIds","idlist",l_CurrentEventBooking.Select(s=>(object)s.MultiUserId).ToArray(),"Input")
                    },
                    CompletedEvent: (ar) =>
                    {
                        l_BookingNames = DataManager.DataAccess.GetList<MultiUserExtended>(ar);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            #region Get Site Names for attendees
                            GetMultiUserSites();
                            #endregion
                        });
                    });
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Looks up sites for the booked users, with a page size of 100, and copies each matching
        /// site's Description onto the user's Site. Users with no SiteId, or whose SiteId is not
        /// among the returned sites, keep their existing Site value.
        /// </summary>
        private void GetMultiUserSites()
        {
            try
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Site", new List<Param>
                    {
                        new Param("SiteId ",null),
                        new Param("MultiId",DataManager.MultiUser.MultiId),
                        new Param("Search_Term",null),
                        new Param("CurrentPage",1),
                        new Param("PageSize",100),
                        new Param("MultiUserIdList","idlist",l_BookingNames.Select(s=>(object)s.MultiUserId).ToArray(),"Input") },
                    CompletedEvent: (ar) =>
                    {
                        l_AttendeeSiteNames = DataManager.DataAccess.GetList<Site_View>(ar);

                        foreach (var mue in l_BookingNames)
                        {
                            if (mue.SiteId != null)
                            {
                                // The match is by SiteId against the returned page of sites. The
                                // first site with that id wins.
                                var ss = l_AttendeeSiteNames.FirstOrDefault(f => f.SiteId == mue.SiteId);
                                if (ss != null)
                                    mue.Site = ss.Description;
                            }
                        }

                        GetAdditionalNeeds();
                    });
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Fetches notes for every booked user from two configuration tables (117 and 25). The
        /// second call is nested in the first one's callback so that both results exist before they
        /// are merged and the panels are drawn.
        /// </summary>
        private void GetAdditionalNeeds()
        {
            // Each booking becomes one Object_Type_Id with the user's id and type 2. The __type
            // string is sent as-is with each element.
            var ids = l_CurrentEventBooking.Select(booking => new Object_Type_Id
            {
                __type = "Object_Type_Id:#BravatecMobileDataAccess",
                Object_Id = booking.MultiUserId,
                Type_Id = 2
            }).ToArray();

            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                "Get_Generic_Notes",
                new List<Param>
                {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", 117),
                    new Param("Parent_Object_User_Id_List", "Object_Type_Id_List", ids, "Input")
                }, (ar) =>
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                        "Get_Generic_Notes",
                        new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Generic_Configuration_Table_Id", 25),
                            new Param("Parent_Object_User_Id_List", "Object_Type_Id_List", ids, "Input")
                        }, (ar1) =>
                        {
                            // The result from table 117 is added first, then table 25, and the
                            // sort below sets the final order.
                            l_AdditionalNeeds.AddRange(DataManager.DataAccess.GetList<GenericNotes>(ar));
                            l_AdditionalNeeds.AddRange(DataManager.DataAccess.GetList<GenericNotes>(ar1));

                            // Sorts newest first by Amend_Date. For example, notes amended on day
                            // 5 and day 9 end up with the day 9 note first, so DrawPage shows the
                            // more recent one.
                            l_AdditionalNeeds.Sort((x, y) =>
                            {
                                if (x.Amend_Date > y.Amend_Date)
                                    return -1;
                                if (x.Amend_Date < y.Amend_Date)
                                    return 1;
                                return 0;
                            });

                            // Drawing builds views, so the local function is posted to the main
                            // thread rather than run on the callback thread.
                            void results()
                            {
                                DrawPage("Register");
                                DrawPage("Outcome");
                            }
                            Device.BeginInvokeOnMainThread(results);
                        });
                });
        }

        /// <summary>
        /// Rebuilds one panel ("Register" or "Outcome") from l_CurrentEventBooking. It is called
        /// after loading, after an outcome open and after each new booking. The first call also
        /// places the headers, dividers and both scroll views into g_Body.
        /// </summary>
        private void DrawPage(string Term)
        {
            bool isReg = Term == "Register";

            if (Term == "Register")
                sl_RegisterNames.Children.Clear();

            if (Term == "Outcome")
                sl_OutcomeNames.Children.Clear();

            // Column 0 holds names, sites and notes. The two auto columns hold the tick and cross
            // checkboxes under their header labels in row 0.
            var sl_Table = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 10,
                Margin = new Thickness(10, 10, 10, 0)
            };
            sl_Table.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            sl_Table.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });
            sl_Table.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });
            sl_Table.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });


            // Column headers appear only when the page is editable. A read-only page shows names
            // alone.
            if (!b_ReadOnly)
            {
                sl_Table.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 12,
                    Text = isReg ? "Attended" : "Pass"
                }, 1, 0);

                sl_Table.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = isReg ? "Not\rAttended" : "Fail"
                }, 2, 0);
            }

            // The Register panel lists every booking. The Outcome panel lists only those marked
            // Attended == 1, so unmarked or absent people are left out.
            List<EventBooking> l_AttendingTable = l_CurrentEventBooking.ToList();
            if (!isReg)
                l_AttendingTable = l_AttendingTable.Where(w => w.Attended.HasValue && w.Attended == 1).ToList();

            // Copies first names from the loaded users onto the bookings. A booking whose user is
            // not in l_BookingNames keeps its own Firstname, such as one added through the search,
            // which holds the picker's display text.
            foreach (EventBooking eb in l_AttendingTable)
            {
                MultiUser multiUser = l_BookingNames.FirstOrDefault(f => f.MultiUserId == eb.MultiUserId);

                if (multiUser != null)
                {
                    eb.Firstname = multiUser.Firstname;
                }
            }

            if (Term == "Register")
            {
                // The extra-attendee search appears only for an event dated today, when the
                // current user's configuration contains key 1372, and when the event is not
                // invite-only (InviteOnly is missing or not 1).
                if (eventsview.EventDate.HasValue && eventsview.EventDate.Value.Date == DateTime.Now.Date && DataManager.MultiUser.GenericConfigMultiLevel.Where(t => t.Generic_Configuration_Key_Id == 1372).Count() > 0)
                {
                    if (!eventsview.InviteOnly.HasValue || eventsview.InviteOnly.Value != 1) // NOT Invite Only Event
                    {
                        Grid gl_Recipient = new Grid
                        {
                            RowSpacing = 5,
                            Margin = new Thickness(10, 0, 10, 0)
                        };
                        gl_Recipient.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });
                        gl_Recipient.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });
                        gl_Recipient.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });
                        gl_Recipient.Children.Add(new Label
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamily,
                            FontSize = 16,
                            Text = "Add extra attendees",
                            Margin = new Thickness(0, 5)
                        }, 0, 0);

                        // A new picker is created on every Register redraw, and its events are
                        // wired to that new instance. The old one goes away with the cleared
                        // stack.
                        acp_RecipientPicker = new AutoCompletePicker { IsVisible = true, BackgroundColor = Color.White };
                        acp_RecipientPicker.TextChanged += Acp_RecipientPicker_TextChanged;
                        acp_RecipientPicker.ItemSelected += Acp_RecipientPicker_ItemSelected;

                        gl_Recipient.Children.Add(acp_RecipientPicker, 0, 1);
                        // The spinner shares the picker's cell, so it shows over the picker while
                        // a search runs.
                        gl_Recipient.Children.Add(ai_Recipient, 0, 1);

                        sl_RegisterNames.Children.Add(gl_Recipient);
                    }
                }
            }

            // Rows are ordered by first name. Bookings whose Firstname is still null after the
            // copy above get no row at all.
            foreach (EventBooking eb in l_AttendingTable.OrderBy(o => o.Firstname))
            {
                if (eb.Firstname != null)
                {
                    string neededSite = null;
                    string neededName = null;
                    MultiUserExtended multiUser = l_BookingNames.FirstOrDefault(f => f.MultiUserId == eb.MultiUserId);

                    // When no loaded user matches, the display text from the search picker is
                    // split back apart. "Name - (Site)" gives the name "Name" and the site "Site",
                    // with the trailing ")" removed. Text without " - (" is shown whole, with no
                    // site line.
                    if (multiUser == null)
                    {
                        if (eb.Firstname.Contains(" - ("))
                        {
                            var arr = eb.Firstname.Split(new[] { " - (" }, StringSplitOptions.None);
                            neededName = arr[0];
                            neededSite = arr[1].Substring(0, arr[1].Length - 1);
                        }
                    }
                    // Takes the newest note whose Parent_Id is this booking's id, or a table 117
                    // note whose Amend_Id equals the user's id.
                    GenericNotes g = l_AdditionalNeeds.FirstOrDefault(need => need.Parent_Id == eb.EventBookingId || (need.Amend_Id == eb.MultiUserId && need.Table_Id == 117));

                    // Each person gets a name row and a site row, plus a third row for additional
                    // needs when a note was found. Labels are placed in the last row added.
                    sl_Table.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    });

                    sl_Table.Children.Add(new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamily,
                        FontSize = 16,
                        Text = multiUser != null ? multiUser.Firstname + " " + multiUser.Surname : neededName != null ? neededName : eb.Firstname,
                        Margin = new Thickness(0, 5, 0, 0)
                    }, 0, sl_Table.RowDefinitions.Count - 1);

                    sl_Table.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    });

                    sl_Table.Children.Add(new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamily,
                        FontAttributes = FontAttributes.Italic,
                        FontSize = 12,
                        Text = multiUser != null ? Environment.NewLine + Environment.NewLine + multiUser.Site : neededSite != null ? Environment.NewLine + Environment.NewLine + neededSite : ""
                    }, 0, sl_Table.RowDefinitions.Count - 1);

                    if (g != null)
                    {
                        sl_Table.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });

                        sl_Table.Children.Add(new Label
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamily,
                            FontSize = 12,
                            Text = "Additional Needs: " + g.Note.ConvertUnicode().Trim()
                        }, 0, sl_Table.RowDefinitions.Count - 1);
                    }

                    // Gives the last label in this person's block (the site or needs line) a
                    // bottom gap before the next row.
                    if (sl_Table.Children.Count >= 1)
                    {
                        sl_Table.Children[sl_Table.Children.Count - 1].Margin = new Thickness(0, 0, 0, 10);
                    }

                    if (!b_ReadOnly)
                    {
                        // The ClassId encodes the action and booking id, such as "Attended-42" or
                        // "Pass-42". cb_IsChecked splits it on '-' to get both parts. "Not
                        // Attended-42" contains no other hyphen, so it also splits into two parts.
                        Checkbox cb_Ticked = new Checkbox
                        {
                            ClassId = isReg ? "Attended-" + eb.EventBookingId.ToString() : "Pass-" + eb.EventBookingId.ToString(),
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 32,
                            HeightRequest = 32,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 0)
                        }; cb_Ticked.OnCheckChanged += cb_IsChecked;
                        // The right/bottom bounds are exclusive, so the box sits in row Count-2
                        // only. Without a note that is the name row. With a note, three rows were
                        // added, so it is the site row.
                        sl_Table.Children.Add(cb_Ticked, 1, 2, sl_Table.RowDefinitions.Count - 2, sl_Table.RowDefinitions.Count - 1);

                        Checkbox cb_NotTicked = new Checkbox
                        {
                            ClassId = isReg ? "Not Attended-" + eb.EventBookingId.ToString() : "Fail-" + eb.EventBookingId.ToString(),
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 32,
                            HeightRequest = 32,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 0)
                        };
                        sl_Table.Children.Add(cb_NotTicked, 2, 3, sl_Table.RowDefinitions.Count - 2, sl_Table.RowDefinitions.Count - 1);
                        cb_NotTicked.OnCheckChanged += cb_IsChecked;

                        // The initial ticks come from the stored booking. On Register, Attended 1
                        // ticks the first box and 0 the second. On Outcome, Passed 1 or Failed 1
                        // does the same. A null value leaves both boxes clear.
                        if (isReg)
                        {
                            if (eb.Attended.HasValue && eb.Attended.Value == 1)
                                cb_Ticked.IsChecked = true;
                            else if (eb.Attended.HasValue && eb.Attended.Value == 0)
                                cb_NotTicked.IsChecked = true;
                        }
                        else
                        {
                            if (eb.Passed.HasValue && eb.Passed.Value == 1)
                                cb_Ticked.IsChecked = true;
                            else if (eb.Failed.HasValue && eb.Failed.Value == 1)
                                cb_NotTicked.IsChecked = true;
                        }

                        // Every editable row also gets a picker row spanning all three columns,
                        // even on the Outcome panel. cb_IsChecked looks this picker up with First,
                        // which would throw if it were missing.
                        sl_Table.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });

                        PickerExtended pe_NotAttending = new PickerExtended
                        {
                            ClassId = eb.EventBookingId.ToString(),
                            IsVisible = false,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = DataManager.Options.DarkText,
                            Margin = new Thickness(0, 0, 0, 10),
                            HeightRequest = 40,
                            Title = "Please give a Reason",
                            PlaceholderTextColor = DataManager.Options.DarkText,
                            FontSize = 11
                        };

                        // The picker is shown only on the Register panel for someone marked not
                        // attended. Its title shows the saved reason, if there is one.
                        if (eb.Attended.HasValue && eb.Attended.Value == 0 && isReg)
                        {
                            pe_NotAttending.IsVisible = true;
                            pe_NotAttending.Title = eb.NotAttendingReason ?? "Please give a Reason";
                        }

                        // The picker's ClassId is the bare booking id. cb_IsChecked matches on
                        // this to find it.
                        sl_Table.Children.Add(pe_NotAttending, 0, 3, sl_Table.RowDefinitions.Count - 1, sl_Table.RowDefinitions.Count);

                        foreach (string reason in l_NotAttendingReasons)
                            pe_NotAttending.Items.Add(reason);

                        // Choosing a reason stores it on the booking, stamps CancelledDate with
                        // the current time and saves the booking. An index of -1, meaning nothing
                        // selected, is ignored.
                        pe_NotAttending.SelectedIndexChanged += (sender, e) =>
                        {
                            var pe_Reasons = (PickerExtended)sender;
                            if (pe_NotAttending.SelectedIndex != -1)
                            {
                                var reason = pe_NotAttending.Items[pe_NotAttending.SelectedIndex].ToString();
                                EventBooking eventBooking = l_CurrentEventBooking.FirstOrDefault(f => f.EventBookingId.ToString() == ((Element)pe_Reasons).ClassId);
                                eventBooking.NotAttendingReason = reason;
                                eventBooking.CancelledDate = DateTime.Now;
                                UpdateEventBooking(eventBooking);
                            }
                        };
                    }

                    // A one-unit grey line spans the three columns at the bottom of this person's
                    // last row, to separate people.
                    sl_Table.Children.Add(new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        BackgroundColor = DataManager.Options.LightGrey
                    }, 0, 3, sl_Table.RowDefinitions.Count - 1, sl_Table.RowDefinitions.Count);
                }
            }
            if (Term == "Register")
                sl_RegisterNames.Children.Add(sl_Table);
            else if (Term == "Outcome")
                sl_OutcomeNames.Children.Add(sl_Table);

            // When the panel's list is empty, a message is shown under the table. On Outcome this
            // also covers the case where nobody is marked attended.
            if (l_AttendingTable.Count == 0)
            {
                Label lbl_NoData = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 16,
                    Text = "No Confirmed Attendees",
                    Margin = new Thickness(0, 40, 0, 0)
                };
                if (Term == "Register")
                    sl_RegisterNames.Children.Add(lbl_NoData);
                else if (Term == "Outcome")
                    sl_OutcomeNames.Children.Add(lbl_NoData);
            }

            // Only the first call finds the layout missing. Later redraws return here, because
            // g_Register is already in the body.
            g_Body.Children.Remove(ai_Loading);

            if (g_Body.Children.Contains(g_Register))
                return;

            // Children go into the rows defined in the constructor: headers in rows 0 and 3,
            // dividers in 1 and 4, lists in 2 and 5.
            g_Body.Children.Add(g_Register, 0, 0);
            g_Body.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.DarkGray }, 0, 1);
            g_Body.Children.Add(sv_Register, 0, 2);
            g_Body.Children.Add(g_Outcome, 0, 3);
            g_Body.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.DarkGray }, 0, 4);
            g_Body.Children.Add(new ScrollView
            {
                Content = sl_OutcomeNames,
            }, 0, 5);
        }

        /// <summary>
        /// Setting the flag first makes any search timer still pending skip its request.
        /// RecipientSelected then asks for confirmation.
        /// </summary>
        private void Acp_RecipientPicker_ItemSelected(object sender, AutoCompleteItemSelectedEventArgs e)
        {
            SelectedRecipient = true;
            RecipientSelected(e.Id, e.Text);
        }

        /// <summary>
        /// Searches start from three characters. For example, "Jo" only hides the spinner, while
        /// "Joh" records the term and schedules a search.
        /// </summary>
        private void Acp_RecipientPicker_TextChanged(object sender, AutoCompleteTextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 2)
            {
                s_SearchTerm = e.NewTextValue;
                GetValidRecipients(e.NewTextValue);
            }
            else
            {
                RemoveActivityLoader();
            }
        }

        private void RemoveActivityLoader()
        {
            ai_Recipient.IsRunning = false;
            ai_Recipient.IsVisible = false;
        }

        /// <summary>
        /// Debounces the search by 200 ms. If typing "abc" is followed by "abcd" before then, the
        /// "abc" timer sees a newer term and clears the picker items, and only "abcd" is searched.
        /// A selection made in the meantime also stops the request.
        /// </summary>
        private void GetValidRecipients(string query)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (query == s_SearchTerm && !SelectedRecipient)
                {
                    ai_Recipient.IsRunning = true;
                    ai_Recipient.IsVisible = true;

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Search_MultiUsers_Summary", new List<Param>
                            {
                                new Param("SearchTerm",query),
                                new Param("ActiveOnly",1),
                                new Param("MultiId",DataManager.MultiUser.MultiId),
                                new Param("CurrentPage",1),
                                new Param("PageSize",10),
                                new Param("ExcludeVirtualUsers",1)
                            },
                        CompletedEvent: (res) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Results are parsed on the main thread, because the picker's
                                // items are set in the same block.
                                var users = DataManager.DataAccess.GetList<MultiUserSummary>(res);

                                RemoveActivityLoader();

                                // Up to 10 entries, keyed by user id. The display text "First
                                // Surname - (Site)" is the format DrawPage later splits for people
                                // booked this way.
                                Dictionary<int, string> dict_Pickerdata = new Dictionary<int, string>();
                                foreach (MultiUserSummary mu in users.Take(10))
                                    dict_Pickerdata.Add(mu.MultiUserId, mu.Firstname + " " + mu.Surname + (!string.IsNullOrWhiteSpace(mu.SiteName) ? " - (" + mu.SiteName + ")" : ""));
                                // RemoveActivityLoader has already stopped the spinner, so an
                                // empty result always gets the "No match found" entry with the key
                                // -1.
                                if (users.Count == 0 && !ai_Recipient.IsRunning)
                                {
                                    dict_Pickerdata.Add(-1, "No match found");
                                }
                                acp_RecipientPicker.ItemSource = dict_Pickerdata;
                            });
                        });
                }
                else
                {
                    acp_RecipientPicker.ItemSource = null;
                }
                // Returning false keeps each debounce timer to a single run.
                return false;
            });
        }

        /// <summary>
        /// Confirms and books the chosen person. When the current user's configuration contains key
        /// 1371 and the event has a MaxAttendees value, it first refuses once the booking count
        /// reaches that value. For example, with a limit of 12, a 13th booking is blocked at 12
        /// existing bookings.
        /// </summary>
        private void RecipientSelected(int id, string text)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (DataManager.MultiUser.GenericConfigMultiLevel.Where(t => t.Generic_Configuration_Key_Id == 1371).Count() > 0
                    && eventsview.MaxAttendees.HasValue && l_CurrentEventBooking.Count() >= eventsview.MaxAttendees.Value)
                {
                    await DisplayAlert("Max Limit Reached", "There are no more spaces to book on this course", "Back");
                    SelectedRecipient = false;
                    return;
                }

                // Asks for confirmation, using the picker's display text in the prompt.
                var bookRecipient = await DisplayAlert("Book Now?", "Are you sure you want to add " + text + " to this course?", "Yes", "No");

                if (bookRecipient)
                {
                    SelectedRecipient = false;

                    // A person who already has a booking on this event is not booked again. The
                    // check uses the in-memory list.
                    if (!l_CurrentEventBooking.Where(t => t.MultiUserId == id).Any())
                    {
                        var bookDate = DateTime.Now;
                        // The id 0 and the null attendance fields make up a new booking. The same
                        // timestamp is used as both booking and create date.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>
                            {
                                new Param("EventBookingId",0),
                                new Param("EventCourseId",eventsview.EventCourseId),
                                new Param("MultiUserId",id),
                                new Param("BookingDate","datetime",bookDate,"Input"),
                                new Param("Attended",null),
                                new Param("Passed",null),
                                new Param("Failed",null),
                                new Param("CreateId",DataManager.MultiUser.MultiUserId),
                                new Param("CreateDate","datetime",bookDate,"Input"),
                                new Param("AttendanceConfirmed",null),
                                new Param("ExternalReference",null),
                                new Param("NotAttendingReason",null),
                                new Param("CertificateIssued",null),
                                new Param("CancelledDate","datetime",null,"Input")
                            },
                        CompletedEvent: (res) =>
                        {
                            #region Insert Active
                            var Result = DataManager.DataAccess.GetList<CreateEventBookingResult>(res);
                            // On success, the local list gains the booking with the id the service
                            // returned, and Firstname set to the picker text. Both panels are then
                            // redrawn so the new person gets a row and checkboxes.
                            if (Result.Count > 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    l_CurrentEventBooking.Add(new EventBooking()
                                    {
                                        EventBookingId = Result[0].EventBookingId,
                                        EventCourseId = eventsview.EventCourseId,
                                        MultiUserId = id,
                                        BookingDate = bookDate,
                                        CreateDate = bookDate,
                                        CreateId = DataManager.MultiUser.MultiUserId,
                                        Firstname = text
                                    });
                                    DrawPage("Register");
                                    DrawPage("Outcome");
                                });
                            }
                            #endregion
                        });
                    }
                    else
                    {
                        await DisplayAlert("Double Booked", "This user has already been booked onto this course", "Back");
                    }
                }
                else
                {
                    // When the user declines, the handler is detached while the picker is cleared,
                    // so the clear cannot start a new search or change the spinner. It is
                    // reattached afterwards.
                    acp_RecipientPicker.TextChanged -= Acp_RecipientPicker_TextChanged;
                    acp_RecipientPicker.Clear();
                    SelectedRecipient = false;
                    acp_RecipientPicker.TextChanged += Acp_RecipientPicker_TextChanged;
                }
            });
        }

        #endregion
        #region Others
        /// <summary>
        /// Handles every attendance and outcome checkbox. The booking id and action come from the
        /// ClassId, and the partner checkbox and reason picker are found in the same grid by that
        /// id. The change is applied to the in-memory booking, which is then saved.
        /// </summary>
        private void cb_IsChecked(object sender, EventArgs e)
        {
            Checkbox cb_Sender = (Checkbox)sender;
            // For example, "Attended-42" splits into "Attended" and "42". The id is compared as
            // text with each booking's id.
            string[] s_Names = cb_Sender.ClassId.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            EventBooking eventBooking = l_CurrentEventBooking.FirstOrDefault(f => f.EventBookingId.ToString() == s_Names[1]);

            if (eventBooking != null)
            {
                Grid parent = (Grid)cb_Sender.Parent;

                // The partner is the other checkbox in the same grid whose ClassId ends with the
                // same "-id".
                Checkbox other = (Checkbox)parent.Children.First(f => f is Checkbox && f.ClassId.EndsWith("-" + s_Names[1]) && f.ClassId != cb_Sender.ClassId);
                PickerExtended pe_NotAttending = (PickerExtended)parent.Children.First(f => f is PickerExtended && f.ClassId == s_Names[1]);

                // Each box toggles. Tapping a box that already has the stored value clears the
                // value back to null. Tapping the other box sets the new value and unticks the
                // partner, so at most one box in a pair reflects the stored state.
                switch (s_Names[0])
                {
                    case "Attended":
                        if (eventBooking.Attended.HasValue && eventBooking.Attended.Value == 1)
                        {
                            eventBooking.Attended = null;
                            cb_Sender.IsChecked = false;
                        }
                        else
                        {
                            // Marking attended clears any cancellation date and reason, and hides
                            // and resets the reason picker.
                            eventBooking.Attended = 1;
                            eventBooking.CancelledDate = null;
                            eventBooking.NotAttendingReason = null;
                            cb_Sender.IsChecked = true;
                            other.IsChecked = false;
                            pe_NotAttending.IsVisible = false;
                            pe_NotAttending.SelectedItem = null;
                        }
                        break;
                    case "Not Attended":
                        if (eventBooking.Attended.HasValue && eventBooking.Attended.Value == 0)
                        {
                            eventBooking.Attended = null;
                            cb_Sender.IsChecked = false;
                            pe_NotAttending.IsVisible = false;
                            pe_NotAttending.SelectedItem = null;
                        }
                        else
                        {
                            // Marking not attended shows the reason picker but saves without a
                            // reason until one is picked.
                            eventBooking.Attended = 0;
                            cb_Sender.IsChecked = true;
                            other.IsChecked = false;
                            pe_NotAttending.IsVisible = true;
                        }
                        break;
                    case "Pass":
                        if (eventBooking.Passed.HasValue && eventBooking.Passed.Value == 1)
                        {
                            eventBooking.Passed = null;
                            cb_Sender.IsChecked = false;
                        }
                        else
                        {
                            // Pass and Fail set each other to 0. Clearing one sets only that field
                            // to null and leaves the other as it was, so clearing Pass after a
                            // Pass leaves Failed at 0.
                            eventBooking.Passed = 1;
                            eventBooking.Failed = 0;
                            cb_Sender.IsChecked = true;
                            other.IsChecked = false;
                        }
                        break;
                    case "Fail":
                        if (eventBooking.Failed.HasValue && eventBooking.Failed.Value == 1)
                        {
                            eventBooking.Failed = null;
                            cb_Sender.IsChecked = false;
                        }
                        else
                        {
                            eventBooking.Failed = 1;
                            eventBooking.Passed = 0;
                            cb_Sender.IsChecked = true;
                            other.IsChecked = false;
                        }
                        break;
                }


                UpdateEventBooking(eventBooking);
            }
        }

        /// <summary>
        /// Saves every field of an existing booking through the same procedure used to create one,
        /// now with its real id. After the call completes, it goes on to write the training record,
        /// whatever the result contains.
        /// </summary>
        private void UpdateEventBooking(EventBooking eb_Update)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>
                    {
                        new Param("EventBookingId", eb_Update.EventBookingId),
                        new Param("EventCourseId",eb_Update.EventCourseId),
                        new Param("MultiUserId",eb_Update.MultiUserId),
                        new Param("BookingDate","datetime",eb_Update.BookingDate,"Input"),
                        new Param("Attended",eb_Update.Attended),
                        new Param("Passed",eb_Update.Passed),
                        new Param("Failed",eb_Update.Failed),
                        new Param("CreateId",eb_Update.CreateId),
                        new Param("CreateDate","datetime",eb_Update.CreateDate,"Input"),
                        new Param("AttendanceConfirmed",eb_Update.AttendanceConfirmed),
                        new Param("ExternalReference",eb_Update.ExternalReference),
                        new Param("NotAttendingReason",eb_Update.Attended.HasValue && eb_Update.Attended.Value == 0 ? eb_Update.NotAttendingReason : null),
                        new Param("CertificateIssued",eb_Update.CertificateIssued),
                        new Param("CancelledDate","datetime",eb_Update.CancelledDate,"Input")
                    },
                    CompletedEvent: (ar) =>
                    {
                        var Result = DataManager.DataAccess.GetList<CreateEventBookingResult>(ar);

                        InsertTrainingRecord(eb_Update);
                    });
        }

        /// <summary>
        /// Runs after every booking save, including attendance-only changes. It looks for the
        /// user's training record whose description is the course name and whose supplier is
        /// "*Event", then writes a record for this course.
        /// </summary>
        private void InsertTrainingRecord(EventBooking eventBooking)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_TrainingRecord", new List<Param>{
                new Param("TrainingRecordId", null),
                new Param("MultiUserId",eventBooking.MultiUserId)},
                CompletedEvent: ar2 =>
                {
                    try
                    {
                        // The first record matching both description and supplier is the one
                        // reused. If there is none, originalId stays null and a new record is
                        // requested.
                        var training = DataManager.DataAccess.GetList<TrainingRecord>(ar2).FirstOrDefault(f => f.Description == eventsview.CourseName && f.Supplier == "*Event");
                        int? originalId = null;
                        if (training != null)
                        {
                            originalId = int.Parse(training.TrainingRecordId.ToString());
                        }

                        // When an earlier record exists, its id, creator and creation date are
                        // passed back. Otherwise the current user and time are used. The amend
                        // fields always carry the current user and time.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_TrainingRecord", new List<Param>{
                            new Param("MultiUserId",eventBooking.MultiUserId),
                            new Param("Description",eventsview.CourseName),
                            new Param("StartDate",eventsview.EventDate.HasValue ? eventsview.EventDate: DateTime.Now),
                            new Param("EndDate",eventsview.EventEndDate.HasValue ? eventsview.EventEndDate : eventsview.EventDate.HasValue ? eventsview.EventDate : DateTime.Now),
                            new Param("Outcome","Pass"),
                            new Param("Supplier", "*Event"),
                            new Param("Location", eventsview.VenueName),
                            new Param("Active",eventBooking.Passed.HasValue && eventBooking.Passed.Value == 1 ? 1 : 0),
                            new Param("CreateId",training != null ? training.CreateId : DataManager.MultiUser.MultiUserId),
                            new Param("CreateDate","datetime",training != null ? training.CreateDate.Value : DateTime.Now,"Input"),
                            new Param("AmendId","int",DataManager.MultiUser.MultiUserId,"Input"),
                            new Param("AmendDate","datetime",DateTime.Now,"Input"),
                            new Param("TrainingRecordId",originalId)}, CompletedEvent: ar =>
                            {
                                var result = DataManager.DataAccess.GetObject<StringResult>(ar);
                            });
                    }
                    catch (Exception exc)
                    {
                        exc.ToString();
                    }
                });
        }
        #endregion
    }
}

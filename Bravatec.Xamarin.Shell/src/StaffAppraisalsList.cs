/*
 * Shows the signed-in user a list of staff members whose appraisal assignments they can see, with
 * one row per employee and a filter overlay for current or archived items and for appraisal
 * status. The constructor builds the layout. It then either requests the assignments through a
 * stored procedure, handled in GetAppraisalsCompleted, or reuses the list cached on the parent
 * page. Both paths end in ProcessAssigns, which groups the assignments by employee and calls
 * DrawStaffAppraisals. The filter choices live in ArchiveState, FilterStates and UncheckAll: the
 * overlay's checkbox handlers change them and CloseFilterScreen applies them by redrawing. Tapping
 * a row opens a StaffAppraisals page that receives the same filter state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Lists one tappable row per staff member. The rows are thrown away and rebuilt by
    /// DrawStaffAppraisals each time the initial load finishes or the filters are applied.
    /// </summary>
    public class StaffAppraisalsList : MenuContainerPage
    {
        /// <summary>
        /// Supplies the styling options, the session id, the signed-in MultiUser and the data
        /// access used for the fetch. It is read by nearly every method here.
        /// </summary>
        readonly DataManager DataManager;

        readonly Label lbl_NoStaffAppraisalsMsg;

        /// <summary>
        /// Holds the l_Assigns cache shared with the parent page. This page reads the cache and,
        /// after a fetch, writes it back, so a later instance can skip the stored procedure call.
        /// </summary>
        readonly AppraisalsPage s_ParentPage;

        //Lists
        readonly List<ParentAppraisalAssigns> l_AllStaffNameAssigns = new List<ParentAppraisalAssigns>();
        /// <summary>
        /// Set in ProcessAssigns to the parent's cached list, or to an empty list when the cache is
        /// null.
        /// </summary>
        List<AppraisalAssignView> l_Assigns;

        /// <summary>
        /// Groups the assignments of one employee. AllAssigns keeps every assignment found for that
        /// employee. DrawAllAssigns is recomputed from AllAssigns on every draw, using the
        /// current/archived switch and the status filter, and it is also what a tapped row passes
        /// on.
        /// </summary>
        class ParentAppraisalAssigns
        {
            public int MultiUserId { get; set; }

            public string Name { get; set; }

            public List<AppraisalAssignView> AllAssigns { get; set; }

            public List<AppraisalAssignView> DrawAllAssigns { get; set; }
        }

        /// <summary>
        /// The assignments in which the signed-in user is not the employee. Besides feeding the
        /// grouping, it supplies the status choices offered in the filter overlay.
        /// </summary>
        List<AppraisalAssignView> l_StaffAssigns;
        List<AppraisalAssignView> l_StaffNames;

        //Stacklayouts
        readonly StackLayout sl_Appraisals;

        //Activity Indicators
        readonly ActivityIndicator ai_Loading;

        /// <summary>
        /// Label in the header frame that sums up the active filter. It starts as "Filters" and,
        /// after the overlay closes, shows the chosen statuses joined by commas, "All" or "None".
        /// </summary>
        FontLabel fl_Filter;
        BackgroundButton btn_ApplyFilters;

        /// <summary>
        /// A single recognizer instance that is attached to the close button of each overlay
        /// FilterScreen builds.
        /// </summary>
        readonly TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
        /// <summary>
        /// Recreated each time the overlay opens. Cb_Current_CheckedChanged keeps this box and
        /// cb_Current opposite to each other, so they act as a pair of radio buttons.
        /// </summary>
        Checkbox cb_Archived;
        Checkbox cb_Current;

        /// <summary>
        /// The status names chosen in the overlay. Null means no status filter. cb_StateChanged
        /// sets it back to null instead of leaving it empty, and DrawStaffAppraisals treats null
        /// and empty the same way.
        /// </summary>
        List<string> FilterStates;

        /// <summary>
        /// True when the archive view is chosen. It sets the initial state of the Current and
        /// Archive boxes when the overlay reopens and is passed on to StaffAppraisals.
        /// </summary>
        bool ArchiveState;

        /// <summary>
        /// The root grid. Row 0 holds the filter header, row 1 the optional nav buttons, and row 2
        /// the list, the loader and the empty message. The filter overlay is added on top and spans
        /// all rows.
        /// </summary>
        Grid g_Main;

        /// <summary>
        /// Set once the All box or any status box is changed away from the "all" state. It decides
        /// whether cb_All starts checked and whether the header reads "All" or "None" when
        /// FilterStates is null.
        /// </summary>
        bool UncheckAll;

        /// <summary>
        /// Builds the whole page synchronously and then starts loading. Rows appear only after
        /// ProcessAssigns runs, and until then the activity indicator is shown.
        /// </summary>
        public StaffAppraisalsList(DataManager dataManager, AppraisalsPage ParentPage) : base(false)
        {
            //Set Global Properties
            DataManager = dataManager;
            // Must be set before the nav buttons are created and before the cache check further
            // down, because both read it.
            s_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            // Whether the back button and the navigation bar appear is decided by the shared
            // options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            // Fixed 80-unit header, then an Auto row that takes zero height when no nav buttons
            // are added, then a star row that takes the remaining space.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //Build Filter Section
            Grid g_Filter = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(30,GridUnitType.Absolute)},
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                }
            };

            CachedImageExtended i_Settings = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptionsBlack.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 0
            };
            // The settings icon goes in the fixed 30-unit column 0, and the summary label goes in
            // the star column 1.
            g_Filter.Children.Add(i_Settings, 0, 0);

            fl_Filter = new FontLabel
            {
                Text = "Filters",
                TextColor = DataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyLight,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            g_Filter.Children.Add(fl_Filter, 1, 0);

            // Moves the icon below the label in z-order, so the label is drawn on top where the
            // two overlap.
            g_Filter.LowerChild(i_Settings);
            Frame f_Filter = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 0),
                Content = g_Filter,
                HeightRequest = 70,
                HasShadow = false,
                Margin = new Thickness(10)
            };
            // Added without row or column, so the header lands in row 0, column 0 of the root
            // grid.
            g_Main.Children.Add(f_Filter);
            // Tapping anywhere on the header frame opens the filter overlay. The icon has its own
            // recognizer that calls the same method.
            f_Filter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((x) =>
                {
                    FilterScreen();
                })
            });
            i_Settings.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((x) =>
                {
                    FilterScreen();
                })
            });

            // Navigation buttons are added only when a MultiUser is signed in. Otherwise row 1 is
            // left empty and collapses because of its Auto height.
            if (DataManager.MultiUser != null)
            {
                g_Main.Children.Add(new AppraisalsNavButtons(DataManager, s_ParentPage, AppraisalsPage.AppraisalsPages.StaffAppraisals), 0, 1);
            }

            Grid g_Loading = new Grid
            {
                RowSpacing = 0
            };
            // The Auto row 0 stays empty, so the scroll view in row 1 fills the list area.
            g_Loading.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Loading.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Scroll = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width=new GridLength(2,GridUnitType.Star)},
                }
            };

            sl_Appraisals = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            // Scrolls the vertical stack that DrawStaffAppraisals fills with one grid per staff
            // member.
            ScrollView sc_appraisals = new ScrollView
            {
                Content = sl_Appraisals,
                Padding = new Thickness(0, 1)
            };
            g_Loading.Children.Add(sc_appraisals, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The loader, the list container and the empty message all share row 2 and are layered
            // in the order they are added, so the message is drawn on top. The loader stays
            // visible until DrawStaffAppraisals hides it.
            g_Main.Children.Add(ai_Loading, 0, 2);

            g_Main.Children.Add(g_Loading, 0, 2);

            lbl_NoStaffAppraisalsMsg = new Label
            {
                Text = "No Staff Appraisals",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Main.Children.Add(lbl_NoStaffAppraisalsMsg, 0, 2);

            // One specific MultiId gets different wording for the empty message. The
            // null-conditional means no user simply keeps the default text.
            if (DataManager.MultiUser?.MultiId == 93227)
            {
                lbl_NoStaffAppraisalsMsg.Text = "No Staff Data";
            }

            Content = g_Main;


            // Fetches only when the parent has no cached list and a user is signed in. In every
            // other case the cache is used as it is. For example, with no user and no cache,
            // ProcessAssigns sees an empty list and the page shows the empty message.
            if (s_ParentPage.l_Assigns == null && DataManager.MultiUser != null)
            {
                // The procedure is called with fixed arguments and returns through
                // GetAppraisalsCompleted as an IAsyncResult. The page stays on the loader until
                // that callback finishes.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignViewByAppraisalId", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalId",389),
                    new Param("Exclude", 1),
                    new Param("HtmlIntro",true)
                },
                GetAppraisalsCompleted);
            }
            else
            {
                ProcessAssigns();
            }
        }

        /// <summary>
        /// Groups the staff assignments by EmployeeMultiUserId into l_AllStaffNameAssigns and then
        /// draws them. For example, assignments for employees A, B, A in that order give two
        /// entries: A with two assignments and B with one. Entries keep the order of first
        /// appearance, but the draw sorts them by name anyway.
        /// </summary>
        private void ProcessAssigns()
        {
            l_Assigns = s_ParentPage.l_Assigns ?? new List<AppraisalAssignView>();

            // Drops the assignments in which the signed-in user is the employee. When MultiUser is
            // null the comparison is against null, so nothing is dropped.
            l_StaffAssigns = l_Assigns.Where(w => w.EmployeeMultiUserId != DataManager.MultiUser?.MultiUserId).ToList();

            foreach (AppraisalAssignView aavDistinct in l_StaffAssigns)
            {
                // Looks up the existing group with a linear search for each assignment, so the
                // cost grows with assignments times distinct employees.
                ParentAppraisalAssigns ap = l_AllStaffNameAssigns.LastOrDefault(l => l.MultiUserId == aavDistinct.EmployeeMultiUserId);

                if (ap != null)
                {
                    ap.AllAssigns.Add(aavDistinct);
                }
                else
                {
                    // A new group takes its display name from the first assignment seen for that
                    // employee.
                    l_AllStaffNameAssigns.Add(new ParentAppraisalAssigns
                    {
                        MultiUserId = aavDistinct.EmployeeMultiUserId,
                        Name = aavDistinct.Employee,
                        AllAssigns = new List<AppraisalAssignView> { aavDistinct }
                    });
                }
            }
            // The first draw always shows current, non-archived assignments, which matches
            // ArchiveState's initial value of false.
            DrawStaffAppraisals(l_AllStaffNameAssigns, true);
        }

        /// <summary>
        /// Forwards the device width to the nav buttons only if the root grid's first child is an
        /// AppraisalsNavButtons. Otherwise it does nothing.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is AppraisalsNavButtons buttons)
                buttons.DelayedScrollIntoView(deviceWidth);
        }

        /// <summary>
        /// Runs when the stored procedure completes. It parses the result, narrows the list, caches
        /// it on the parent page and then groups and draws it.
        /// </summary>
        void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
                // Storing the result on the parent page lets later instances of this page reuse it
                // without calling the procedure again.
                s_ParentPage.l_Assigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result, true);

                if (s_ParentPage.l_Assigns != null)
                {
                    // Removes the assignments whose AppraisalTerm is exactly "Mojo" before
                    // anything is grouped or offered as a status.
                    s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(ap => ap.AppraisalTerm != "Mojo").ToList();
                }
                // For one specific MultiId, a fixed set of AppraisalIds is left out as well.
                // MultiUser is non-null here, because the fetch only starts when a user is
                // present.
                if (DataManager.MultiUser.MultiId == 103781)
                {
                    s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(t =>
                    !new[] { 1369, 1370, 1371, 1519, 1388 }.Contains(t.AppraisalId)).ToList();
                }

                ProcessAssigns();
            }
            catch (Exception Fault)
            {
                // Any exception from parsing, narrowing or grouping goes to the shared fault
                // handler instead of leaving the callback.
                DataManager.GenericFaultHandling(Fault);
            }
        }

        /// <summary>
        /// Builds a new filter overlay on the main thread each time it is called. The overlay has a
        /// title and close row, the Current/Archive choice, one checkbox per status, and an Apply
        /// button. Its initial state comes from ArchiveState, UncheckAll and FilterStates.
        /// </summary>
        void FilterScreen()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Frame fr_FilterScreen = new Frame
                {
                    Padding = new Thickness(5, 0),
                    Margin = 5,
                    BackgroundColor = Color.White
                };
                var s_Main = new ScrollView();
                // This local g_Main hides the field with the same name, and the method body uses
                // it throughout. The final step refers to this.g_Main to reach the page's root
                // grid.
                var g_Main = new Grid
                {
                    Margin = 10
                };
                g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });

                fr_FilterScreen.Content = s_Main;
                s_Main.Content = g_Main;

                g_Main.Children.Add(new FontLabel
                {
                    Text = "Filters",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 20,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                });

                Frame f_Close = new Frame
                {
                    HeightRequest = 40,
                    WidthRequest = 40,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 10, 10, 10)
                };
                Grid g_Close = new Grid();

                g_Close.Children.Add(new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    Margin = 10
                });
                g_Close.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                });
                f_Close.Content = g_Close;
                g_Main.Children.Add(f_Close);
                // Closing through the cross and through Apply both go to CloseFilterScreen, so
                // both apply the current selections and redraw.
                f_Close.GestureRecognizers.Add(tap_CloseScreen);
                tap_CloseScreen.Tapped += (sender, e) =>
                {
                    CloseFilterScreen(fr_FilterScreen);
                };

                StackLayout sl_Filter = new StackLayout { Spacing = 10 };

                sl_Filter.Children.Add(new FontLabel
                {
                    Text = "View",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 15,
                    FontFamily = DataManager.Options.TextFamily,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5, 10)
                });

                StackLayout sl_Current = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
                // The Current box starts as the opposite of ArchiveState, so reopening the overlay
                // shows the view that was last chosen.
                cb_Current = new Checkbox { ClassId = "Current", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 30, WidthRequest = 30, IsChecked = !ArchiveState };

                cb_Current.OnCheckChanged += Cb_Current_CheckedChanged;
                sl_Current.Children.Add(cb_Current);
                sl_Current.Children.Add(new FontLabel
                {
                    Text = "Current",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(20, 0, 0, 0)
                });

                sl_Filter.Children.Add(sl_Current);

                StackLayout sl_Archived = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
                cb_Archived = new Checkbox { ClassId = "Archived", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 30, WidthRequest = 30, IsChecked = ArchiveState };

                // Both view boxes share one handler, which tells them apart by ClassId.
                cb_Archived.OnCheckChanged += Cb_Current_CheckedChanged;
                sl_Archived.Children.Add(cb_Archived);
                sl_Archived.Children.Add(new FontLabel
                {
                    Text = "Archive",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(20, 0, 0, 0)
                });

                sl_Filter.Children.Add(sl_Archived);

                sl_Filter.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromHex("F0F0F0"),
                    Margin = new Thickness(0,10)
                });

                g_Main.Children.Add(sl_Filter, 0, 1);

                // Collects the distinct statuses across all staff assignments, current and
                // archived alike, and sorts them with the default string comparer. For example,
                // "Complete", "Awaiting Both", "Complete" gives "Awaiting Both", "Complete". If
                // the overlay opens before loading finishes, the list is empty and only "All" is
                // offered.
                List<string> l_FilterStates = (l_StaffAssigns ?? new List<AppraisalAssignView>()).GroupBy(g => g.AppraisalStatus).Select(s => s.FirstOrDefault().AppraisalStatus).ToList();
                l_FilterStates.Sort();

                StackLayout sl_Checboxes = new StackLayout();
                sl_Checboxes.Children.Add(new FontLabel
                {
                    Text = "Status",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 15,
                    FontFamily = DataManager.Options.TextFamily,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5, 10)
                });

                // The "All" ClassId on the row grid is how cb_StateChanged finds the All checkbox
                // among the status rows. Each status row uses its status name as its ClassId.
                Grid g_All = new Grid { ClassId = "All" };
                g_All.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                g_All.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // All starts checked unless UncheckAll has been set by an earlier change.
                Checkbox cb_All = new Checkbox
                {
                    ClassId = "All",
                    IsChecked = !UncheckAll,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                g_All.Children.Add(cb_All);
                g_All.Children.Add(new FontLabel
                {
                    Text = "All",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(20, 0, 0, 0)
                }, 1, 0);

                sl_Checboxes.Children.Add(g_All);

                cb_All.OnCheckChanged += cb_StateChanged;

                foreach (string c in l_FilterStates)
                {
                    Grid g = new Grid { ClassId = c };
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    g.Children.Add(new FontLabel
                    {
                        Text = c,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                        FontFamily = DataManager.Options.TextFamilyLight,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(20, 0, 0, 0)
                    }, 1, 0);

                    // Chooses how each status box starts. With All unchecked and no saved
                    // statuses, it starts unchecked. With All unchecked and saved statuses, it is
                    // checked only if it is in FilterStates. With All checked, it starts
                    // unchecked, because it is set to the opposite of All.
                    if (!cb_All.IsChecked && FilterStates == null)
                    {
                        var cb = new Checkbox { IsChecked = false, ClassId = c, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0) };
                        g.Children.Add(cb);
                        cb.OnCheckChanged += cb_StateChanged;
                        sl_Checboxes.Children.Add(g);
                    }
                    else if (!cb_All.IsChecked && FilterStates != null)
                    {
                        var cb = new Checkbox { IsChecked = FilterStates != null && FilterStates.Contains(c), ClassId = c, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0) };
                        g.Children.Add(cb);
                        cb.OnCheckChanged += cb_StateChanged;
                        sl_Checboxes.Children.Add(g);
                    }
                    else
                    {
                        var cb = new Checkbox { IsChecked = !cb_All.IsChecked, ClassId = c, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0) };
                        g.Children.Add(cb);
                        cb.OnCheckChanged += cb_StateChanged;
                        sl_Checboxes.Children.Add(g);
                    }
                }

                g_Main.Children.Add(sl_Checboxes, 0, 2);

                btn_ApplyFilters = new BackgroundButton
                {
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    Text = "Apply Filters",
                    BackgroundColor = DataManager.Options.Primary,
                    TextColor = DataManager.Options.MainButtonText,
                    CornerRadius = DataManager.Options.MainButtonBorders,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 5,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                g_Main.Children.Add(btn_ApplyFilters, 0, 3);
                btn_ApplyFilters.Clicked += (sender, e2) =>
                {
                    CloseFilterScreen(fr_FilterScreen);
                };
                
                // Places the overlay over the root grid, spanning column 0 and every row, so it
                // covers the header, the nav buttons and the list.
                if(!this.g_Main.Children.Contains(fr_FilterScreen))
                    this.g_Main.Children.Add(fr_FilterScreen, 0, 1, 0, this.g_Main.RowDefinitions.Count);
            });
        }

        /// <summary>
        /// Handles the All box and every status box. It relies on the tree checkbox, then row Grid,
        /// then StackLayout, and uses ClassId to tell the rows apart. It updates FilterStates and
        /// UncheckAll but does not redraw; that happens on close.
        /// </summary>
        void cb_StateChanged(object sender, EventArgs e)
        {
            Checkbox cb_Sender = (Checkbox)sender;
            Grid g_Parent = (Grid)cb_Sender.Parent;
            StackLayout parentStack = (StackLayout)g_Parent.Parent;

            // The sibling row grids, excluding the row of the box that changed.
            List<View> children = parentStack.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId).ToList();

            // Checking All unchecks every status box and then clears the filter. FilterStates and
            // UncheckAll are assigned after the loop, so those values are the ones left in place
            // at the end.
            if (cb_Sender.ClassId == "All")
            {
                if (cb_Sender.IsChecked)
                {
                    foreach (View view in children)
                    {
                        Grid gw = (Grid)view;
                        Checkbox cb = (Checkbox)gw.Children.FirstOrDefault(f => f is Checkbox);
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }

                    FilterStates = null;
                    UncheckAll = false;
                }
                else
                {
                    // Unchecking All leaves the status boxes as they are and sets UncheckAll, so
                    // the header reads "None" if no statuses are saved.
                    cb_Sender.IsChecked = false;
                    UncheckAll = true;
                }
            }
            else
            {
                // A status box was unchecked. All is unchecked first. If no statuses were saved,
                // FilterStates is rebuilt from the other boxes that are still checked. For
                // example, with B and C checked and FilterStates null, unchecking A gives B, C.
                // Otherwise the status is removed, and a list that becomes empty turns back into
                // null.
                if (!cb_Sender.IsChecked)
                {
                    List<View> allGrids = parentStack.Children.Where(w => w is Grid && w.ClassId == "All").ToList();

                    UncheckAll = true;
                    foreach (View view in allGrids)
                    {
                        Grid gw = (Grid)view;
                        Checkbox cb = (Checkbox)gw.Children.FirstOrDefault(f => f is Checkbox);
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }

                    if (FilterStates == null)
                    {
                        children = parentStack.Children.Where(w => w is Grid && w.ClassId != "All" && w.ClassId != cb_Sender.ClassId).ToList();

                        foreach (View v in children)
                        {
                            Grid gv = (Grid)v;
                            Checkbox cb = (Checkbox)gv.Children.FirstOrDefault(f => f is Checkbox);
                            if (cb != null)
                            {
                                if (cb.IsChecked)
                                {
                                    if (FilterStates == null)
                                    {
                                        FilterStates = new List<string> { cb.ClassId };
                                    }
                                    else
                                    {
                                        FilterStates.Add(cb.ClassId);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        FilterStates.Remove(cb_Sender.ClassId);

                        if (FilterStates.Count == 0)
                        {
                            FilterStates = null;
                        }
                    }
                }
                else
                {
                    // A status box was checked. All is unchecked, and the status is added to
                    // FilterStates, which is created if it was null.
                    UncheckAll = true;
                    List<View> allGrids = parentStack.Children.Where(w => w is Grid && w.ClassId == "All").ToList();
                    foreach (View view in allGrids)
                    {
                        Grid gw = (Grid)view;
                        Checkbox cb = (Checkbox)gw.Children.FirstOrDefault(f => f is Checkbox);
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                    if (FilterStates == null)
                    {
                        FilterStates = new List<string> { cb_Sender.ClassId };
                    }
                    else
                    {
                        FilterStates.Add(cb_Sender.ClassId);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Current and Archived opposite to each other and records the result in
        /// ArchiveState. The handlers are detached while the other box is set, so that change does
        /// not re-enter this method, and they are attached again at the end.
        /// </summary>
        void Cb_Current_CheckedChanged(object sender, EventArgs e)
        {
            Checkbox cb_Sender = (Checkbox)sender;
            cb_Current.OnCheckChanged -= Cb_Current_CheckedChanged;
            cb_Archived.OnCheckChanged -= Cb_Current_CheckedChanged;

            if (cb_Sender.ClassId == cb_Current.ClassId)
            {
                cb_Archived.IsChecked = !cb_Current.IsChecked;
            }
            else
            {
                cb_Current.IsChecked = !cb_Archived.IsChecked;
            }

            ArchiveState = cb_Archived.IsChecked;

            cb_Current.OnCheckChanged += Cb_Current_CheckedChanged;
            cb_Archived.OnCheckChanged += Cb_Current_CheckedChanged;
        }

        /// <summary>
        /// Hides the overlay and updates the header summary, then redraws with the chosen view and
        /// statuses. It reads cb_Current, which exists because this method is only reached from an
        /// overlay that has already been built.
        /// </summary>
        void CloseFilterScreen(Frame fr_FilterScreen)
        {
            // Fades the overlay out over 250 ms. A one-shot timer of the same length then hides it
            // and restores full opacity; returning false stops the timer after one run.
            fr_FilterScreen.FadeTo(0, 250);
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                fr_FilterScreen.IsVisible = false;
                fr_FilterScreen.Opacity = 1;
                return false;
            });

            // Joins the statuses with ", " and trims the two trailing characters. For example,
            // "Complete" and "Open" become "Complete, " followed by "Open, ", which is trimmed to
            // "Complete, Open".
            if (FilterStates != null && FilterStates.Count > 0)
            {
                fl_Filter.Text = "";

                foreach (string c in FilterStates)
                {
                    fl_Filter.Text += c + ", ";
                }

                fl_Filter.Text = fl_Filter.Text.Substring(0, fl_Filter.Text.Length - 2);
            }
            else
            {
                // With no status filter, the header reads "All" unless boxes were unchecked, in
                // which case it reads "None".
                if (!UncheckAll)
                {
                    fl_Filter.Text = "All";
                }
                else
                {
                    if (UncheckAll)
                    {
                        fl_Filter.Text = "None";
                    }
                }

            }

            // Redraws every group, using cb_Current to choose between current and archived
            // assignments.
            DrawStaffAppraisals(l_AllStaffNameAssigns, cb_Current.IsChecked);
        }

        /// <summary>
        /// Rebuilds the list on the main thread. It recomputes each group's DrawAllAssigns, first
        /// by ArchivedDate (null means current) and then by FilterStates. It then adds one row per
        /// group that still has items, ordered by name.
        /// </summary>
        void DrawStaffAppraisals(List<ParentAppraisalAssigns> l_Staff_Names, bool ActiveAppraisals)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                sl_Appraisals.Children.Clear();
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;

                if (ActiveAppraisals)
                {
                    foreach (ParentAppraisalAssigns aav in l_Staff_Names)
                    {
                        aav.DrawAllAssigns = aav.AllAssigns.Where(w => w.ArchivedDate == null).ToList();
                    }
                }
                else
                {
                    foreach (ParentAppraisalAssigns aav in l_Staff_Names)
                    {
                        aav.DrawAllAssigns = aav.AllAssigns.Where(r => r.ArchivedDate != null).ToList();
                    }
                }

                // The status filter narrows the result of the view filter, so both conditions
                // apply together.
                if (FilterStates != null && FilterStates.Count > 0)
                {
                    foreach (ParentAppraisalAssigns aav in l_Staff_Names)
                    {
                        aav.DrawAllAssigns = aav.DrawAllAssigns.Where(r => FilterStates.Contains(r.AppraisalStatus)).ToList();
                    }
                }

                // The empty message depends on the number of groups before filtering. Groups whose
                // DrawAllAssigns ends up empty are skipped below and get no row.
                if (l_Staff_Names.Count > 0)
                {
                    lbl_NoStaffAppraisalsMsg.IsVisible = false;
                    // The list is made transparent while rows are added and faded in once they are
                    // all in place.
                    sl_Appraisals.Opacity = 0;

                    foreach (ParentAppraisalAssigns aav in l_Staff_Names.Where(w => w.DrawAllAssigns.Count > 0)
                        .OrderBy(o => o.Name))
                    {
                        Grid g_App = new Grid
                        {
                            BackgroundColor = Color.White,
                            HeightRequest = 55,
                            Padding = 0,
                            ColumnSpacing = 1,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width=20 },
                                new ColumnDefinition { Width=new GridLength(2,GridUnitType.Star)},
                                new ColumnDefinition { Width=new GridLength(1,GridUnitType.Auto)}
                            }
                        };

                        // Counts the drawn assignments that are waiting on the signed-in user.
                        // These are statuses containing "Line Manager" where the user is the line
                        // manager, statuses containing "Manager" but not "Line Manager" where the
                        // user is the manager, and the exact status "Awaiting Both". For example,
                        // "Awaiting Line Manager" with the user as line manager plus one "Awaiting
                        // Both" gives 2.
                        int achievable = aav.DrawAllAssigns.Count(c =>
                        (c.EmployeeMultiUserId == aav.MultiUserId &&
                          ((c.AppraisalStatus.Contains("Line Manager") &&
                            c.LineManagerMultiUserId == DataManager.MultiUser.MultiUserId) ||
                           (c.AppraisalStatus.Contains("Manager") && !c.AppraisalStatus.Contains("Line Manager") &&
                                c.ManagerMultiUserId == DataManager.MultiUser.MultiUserId) ||
                           c.AppraisalStatus == "Awaiting Both"))
                           );

                        // Only a non-zero count gets a badge: a coloured strip with the number on
                        // it, both placed in the 20-unit column 0.
                        if (achievable > 0)
                        {
                            g_App.Children.Add(new BoxView
                            {
                                WidthRequest = 18,
                                HeightRequest = 55,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                BackgroundColor = DataManager.Options.Primary
                            });
                            g_App.Children.Add(new Label
                            {
                                Text = achievable.ToString(),
                                TextColor = Color.White,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                FontSize = 11
                            });
                        }
                        Label lab = new Label
                        {
                            Text = aav.Name,
                            Margin = new Thickness(5, 0, 0, 0),
                            TextColor = DataManager.Options.DarkText,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 11
                        };
                        // The name spans columns 1 and 2, so it is not squeezed by the Auto
                        // column.
                        g_App.Children.Add(lab, 1, 3, 0, 1);

                        sl_Appraisals.Children.Add(g_App);

                        g_App.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command((x) =>
                            {
                                g_App.Opacity = .5;
                                g_App.FadeTo(1, 250);

                                // The lambda captures this group, so the tap opens the first
                                // assignment of its DrawAllAssigns as it is at tap time.
                                // ArchiveState and the same FilterStates list are passed along to
                                // the next page.
                                Navigation.PushAsync(new StaffAppraisals(DataManager, aav.DrawAllAssigns.First(), s_ParentPage, ArchiveState, FilterStates));
                            })
                        });
                    }

                    sl_Appraisals.FadeTo(1, 250);
                }
                else
                {
                    lbl_NoStaffAppraisalsMsg.IsVisible = true;
                }
            });
        }
    }
}

/*
 * Shows the signed-in user's own appraisal assignments as a list page, with a filter overlay that
 * chooses current or archived items and narrows them by appraisal status. The constructor builds
 * the layout and starts a stored-procedure call. Its callback chain then runs in order:
 * GetAppraisalsCompleted, GetGenericLinkForSiteAssign and GetGenericLinkForSiteAssignCompleted.
 * Together they load the assignments, narrow them to the user's own, fetch link descriptions and
 * draw the current view. DrawUserAppraisals is the only place that sets the list's items; it
 * rebuilds the rows from l_UserAssigns using the shared filter state held in FilterStates,
 * UncheckAll and the Current checkbox. Each row exposes a command that archives or restores its
 * assignment on the server, patches the matching entry in l_UserAssigns and redraws, and tapping a
 * row opens the appraisal content page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using ExifLib;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page that owns the list and filter state; the loaded assignments are also stored on the
    /// parent AppraisalsPage, which the filter tap handlers read.
    /// </summary>
    public class UserAppraisals : MenuContainerPage
    {
        /// <summary>
        /// List row model built by DrawUserAppraisals: it copies the fields of one
        /// AppraisalAssignView and adds display strings, colours and a back reference to the owning
        /// page, so the archive command can update that page's list and redraw it.
        /// </summary>
        public class AppraisalListViewItem : AppraisalAssignView
        {
            /// <summary>
            /// Owning page; ExecuteArchiveItem reads and rewrites its l_UserAssigns and calls its
            /// DrawUserAppraisals, so it must be set before the command runs.
            /// </summary>
            public UserAppraisals userAppraisals { get; set; }
            public Color GridBackgroundColour { get; set; }
            public bool OrangeHintOn { get; set; }
            public Color DarkTextColour { get; set; }
            public string TitleText { get; set; }
            public string AssignDateText { get; set; }
            /// <summary>
            /// String form of AppraisalAssignId, sent as the id parameter of the archive procedure.
            /// </summary>
            public string AppraisalAssignClassId { get; set; }
            /// <summary>
            /// 1 when the assignment already has an ArchivedById, so the command restores it; 0
            /// when the command archives it.
            /// </summary>
            public int Restore { get; set; }
            /// <summary>
            /// Caption that matches Restore: "Restore" for 1, "Archive" for 0.
            /// </summary>
            public string ArchiveRestore { get; set; }
            public DataManager dm_DataManager { get; set; }
            private bool _navigating;
            /// <summary>
            /// Read by the archive command's can-execute test.
            /// </summary>
            public bool Navigating { get { return _navigating; } set { _navigating = value; } }
            public Color GreyTextColour { get; set; }
            public Color GreyDividerColour { get; set; }
            public string ManagerText { get; set; }
            public string StatusText { get; set; }
            public string SecondaryFont { get; set; }
            Command _archiveItem;
            /// <summary>
            /// Created on first read and then reused; its can-execute test returns false while
            /// Navigating is true.
            /// </summary>
            public Command ArchiveItem { get { return _archiveItem ?? (_archiveItem = new Command(ExecuteArchiveItem, () => !Navigating)); } }
            /// <summary>
            /// Archives or restores this row's assignment; the procedure call is asynchronous and
            /// the local update happens in its callback.
            /// </summary>
            void ExecuteArchiveItem()
            {
                // Sends the assignment id, the session user's MultiUserId as the archiving user,
                // and Restore to tell the procedure which direction to go.
                dm_DataManager.DataAccess.CallProcedure(dm_DataManager.SessionId, "ArchiveAppraisalAssign"
                , new List<Param>()
                {
                        new Param("AppraisalAssignId", "int", AppraisalAssignClassId, "Input"),
                        new Param("ArchivedById",((Bravatec.Xamarin.Forms.MultiUser)dm_DataManager.MultiUser).MultiUserId),
                        new Param("Restore",Restore)
                }
                , new AsyncCallback(result =>
                {
                    try
                    {
                        // The returned list is not kept; this line only consumes the procedure
                        // result before the local update starts.
                        dm_DataManager.DataAccess.GetList<IdObj>(result, true, null);
                        // Changing the list and showing the alert are UI work, so they are posted
                        // to the main thread from the network callback.
                        Device.BeginInvokeOnMainThread(new Action(() =>
                        {
                            // Finds the page's own entry by id; First throws when nothing matches,
                            // and this action runs later on the main thread, outside the try block
                            // that surrounds the post.
                            var assign = userAppraisals.l_UserAssigns.First(f => f.AppraisalAssignId == AppraisalAssignId);
                            // The entry is removed and re-added after its archive fields change,
                            // so it moves to the end of l_UserAssigns; the order on screen is set
                            // by DrawUserAppraisals, not by list position.
                            userAppraisals.l_UserAssigns.Remove(assign);
                            if (Restore == 1)
                            {
                                // Clearing ArchivedDate puts the entry back into the current view,
                                // because DrawUserAppraisals splits items on
                                // ArchivedDate.HasValue.
                                assign.ArchivedDate = null;
                                assign.ArchivedById = null;
                            }
                            else
                            {
                                // Local archive stamp, so the entry leaves the current view
                                // without reloading from the server; the time comes from the
                                // device clock.
                                assign.ArchivedDate = DateTime.Now;
                                assign.ArchivedById = ((Bravatec.Xamarin.Forms.MultiUser)dm_DataManager.MultiUser).MultiUserId;
                            }
                            userAppraisals.l_UserAssigns.Add(assign);
                            // The alert title follows the direction, and its body is the row's
                            // displayed title, including any link suffix.
                            Application.Current.MainPage.DisplayAlert((Restore == 1 ? "Restored" : "Archived"), TitleText, "OK");
                            // After a restore the archived view is redrawn (ActiveAppraisals
                            // false), so the restored row drops out of it; after an archive the
                            // current view is redrawn and the row drops out of that one.
                            if (Restore == 1)
                            {
                                userAppraisals.DrawUserAppraisals(userAppraisals.l_UserAssigns, false);
                            }
                            else
                            {
                                userAppraisals.DrawUserAppraisals(userAppraisals.l_UserAssigns, true);
                            }
                        }));
                    }
                    catch
                    {
                    }
                })
                );
            }
        }

        private DataManager DataManager;
        private Label lbl_NoAppraisalsMsg;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Parent page whose l_Assigns holds the loaded assignments; it stays null until the first
        /// callback runs.
        /// </summary>
        private AppraisalsPage s_ParentPage;
        private ColumnDefinition cd_ProfileBtnCol;
        /// <summary>
        /// Every assignment loaded for the session after the exclusion filters in
        /// GetAppraisalsCompleted; the same list instance is stored on the parent page.
        /// </summary>
        private List<AppraisalAssignView> l_Assigns;
        /// <summary>
        /// Only the assignments whose employee is the signed-in user; this is the source for every
        /// redraw and for the lookups on tap and on archive.
        /// </summary>
        private List<AppraisalAssignView> l_UserAssigns;
        /// <summary>
        /// Link rows matched to assignments by Object_Id; DrawUserAppraisals dereferences it, so it
        /// must be loaded before the first draw.
        /// </summary>
        private List<GenericLink> l_SiteLink;
        private ListView lv_UserAppraisals;
        private Grid g_Main;
        private FontLabel fl_Filter;
        private BackgroundButton btn_ApplyFilters;
        private Checkbox cb_Archived;
        private Checkbox cb_Current;
        /// <summary>
        /// Statuses chosen in the filter; null means no status filter, and a non-empty list limits
        /// the drawn rows to those statuses.
        /// </summary>
        private List<string> FilterStates;
        /// <summary>
        /// True when the archived view was last chosen; it only seeds the two view checkboxes the
        /// next time the filter opens, because the redraw reads cb_Current directly.
        /// </summary>
        private bool ArchiveState;
        /// <summary>
        /// Set when the user unchecks status boxes; while FilterStates is null it makes the filter
        /// label "None", and DrawUserAppraisals then shows the empty message.
        /// </summary>
        private bool UncheckAll;
        /// <summary>
        /// A single recognizer instance, attached to the close button of every overlay that
        /// FilterScreen builds.
        /// </summary>
        private TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
        private List<AppraisalAssign> l_Temp = new List<AppraisalAssign>();
        /// <summary>
        /// Rows currently bound to the list view; it is cleared and rebuilt on each redraw.
        /// </summary>
        private List<AppraisalListViewItem> l_ItemsToDraw = new List<AppraisalListViewItem>();

        /// <summary>
        /// Builds the whole layout synchronously, then starts the asynchronous load whose callbacks
        /// fill the list and draw it; until then the activity indicator shows in the list cell.
        /// </summary>
        public UserAppraisals(DataManager dataManager, AppraisalsPage ParentPage) : base(false)
        {
            this.DataManager = dataManager;
            // Back button and navigation bar visibility follow the app options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            s_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            #region Layout
            g_Main = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            #region Grid Columns and Rows
            // Row 0 is the fixed 80-unit filter bar, row 1 is a star row holding the nav buttons,
            // and row 2 is the auto-height list cell. Row 3 has zero height but is still counted
            // when the filter overlay spans all rows.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
            #endregion

            Grid g_Filter = new Grid();
            g_Filter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            g_Filter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var filterIcon = new CachedImageExtended()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptionsBlack.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 0
            };
            g_Filter.Children.Add(filterIcon, 0, 0);

            fl_Filter = new FontLabel()
            {
                Text = "Filters",
                TextColor = DataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyLight,
                FontSize = 15,
                Margin = new Thickness(15,0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            g_Filter.Children.Add(fl_Filter, 1, 0);
            // Sends the icon to the back of the filter grid's z-order.
            g_Filter.LowerChild(filterIcon);

            var fr_Filter = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 0),
                Content = g_Filter,
                HeightRequest = 70,
                Margin = new Thickness(10),
            };

            // Added without coordinates, so the filter frame sits in row 0, column 0, and is the
            // main grid's first child.
            g_Main.Children.Add(fr_Filter);
            // s_ParentPage.l_Assigns stays null until GetAppraisalsCompleted stores the result, so
            // null means the load is still running; an empty list means the load finished with
            // nothing to filter.
            fr_Filter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(o => {
                    if (s_ParentPage.l_Assigns != null && s_ParentPage.l_Assigns.Count > 0)
                    {
                        FilterScreen();
                    }
                    else if (s_ParentPage.l_Assigns != null && s_ParentPage.l_Assigns.Count == 0)
                    {
                        DisplayAlert("No Appraisals", "No Appraisals to filter", "OK");
                    }
                    else
                    {
                        DisplayAlert("Please wait", "Retrieving Data", "OK");
                    }
                })
            });

            // The icon gets its own copy of the same handler, so tapping either the icon or the
            // frame behaves the same.
            filterIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(o => {
                    if (s_ParentPage.l_Assigns != null && s_ParentPage.l_Assigns.Count > 0)
                    {
                        FilterScreen();
                    }
                    else if (s_ParentPage.l_Assigns != null && s_ParentPage.l_Assigns.Count == 0)
                    {
                        DisplayAlert("No Appraisals", "No Appraisals to filter", "OK");
                    }
                    else
                    {
                        DisplayAlert("Please wait", "Retrieving Data", "OK");
                    }
                })
            });

#region Menu Buttons
            // Add AppraisalsNavButtons
            if (this.DataManager.MultiUser != null)
            {
                // Nav buttons go into row 1 only when a user is set on the data manager.
                g_Main.Children.Add(new AppraisalsNavButtons(DataManager, this.s_ParentPage, AppraisalsPage.AppraisalsPages.UserAppraisals), 0, 1);
            }
#endregion
#region User Assigns
            Grid g_UserAssignContainer = new Grid()
            {
                RowSpacing = 0,
            };
            g_UserAssignContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_UserAssignContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Grid g_InputRow = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            g_InputRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            cd_ProfileBtnCol = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            g_InputRow.ColumnDefinitions.Add(cd_ProfileBtnCol);
#endregion
#region User Assigns
            lv_UserAppraisals = new ListView()
            {
                RowHeight = 60,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
            };
            // The list goes into the container's auto-height second row; the star first row stays
            // empty.
            g_UserAssignContainer.Children.Add(lv_UserAppraisals, 0, 1);
            // Rows use the ListViewAppraisals template, and the items bound to it are
            // AppraisalListViewItem objects.
            lv_UserAppraisals.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewAppraisals));
            lv_UserAppraisals.ItemTapped += Lv_UserAppraisals_ItemTapped;
#endregion

            g_Main.Children.Add(g_UserAssignContainer, 0, 2);

            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The spinner and the empty message share row 2 with the list and lie on top of it;
            // DrawUserAppraisals hides the spinner when it finishes.
            g_Main.Children.Add(ai_Loading, 0, 2);

            lbl_NoAppraisalsMsg = new Label
            {
                Text = "No Appraisals",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            g_Main.Children.Add(lbl_NoAppraisalsMsg, 0, 2);

            // For one specific MultiId the empty-state text reads "No Data" instead.
            if ((DataManager.MultiUser as Bravatec.Xamarin.Forms.MultiUser).MultiId == 93227)
            {
                lbl_NoAppraisalsMsg.Text = "No Data";
            }

            Content = g_Main;
#endregion

            // Get all assigns for this employee
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignViewByAppraisalId"
                , new List<Param>()
                {
                        new Param("MultiUserId",(DataManager.MultiUser as Bravatec.Xamarin.Forms.MultiUser).MultiUserId),
                        // exclude 389
                        new Param("AppraisalId", 389),
                        new Param("Exclude", 1),
                        new Param("HtmlIntro", true),
                }
                , new AsyncCallback(GetAppraisalsCompleted)
                );
        }

        /// <summary>
        /// Calls the base OnAppearing only when the data manager's refresh flag is true; otherwise
        /// the base behaviour is skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            if(DataManager.b_RefreshAppraisalAssignList == true)
            {
                base.OnAppearing();
            }
        }

        /// <summary>
        /// Builds a new filter overlay on every call, seeded from ArchiveState, FilterStates and
        /// UncheckAll, and lays it over every row of the main grid. Its checkboxes write back into
        /// that shared state through their handlers. Closing it with the cross or the Apply button
        /// goes through CloseFilterScreen, which updates the label and redraws.
        /// </summary>
        void FilterScreen()
        {
            try
            {
                // Filter Screen
                var fr_FilterScreen = new Frame()
                {
                    Padding = new Thickness(5, 0),
                    Margin = 5,
                    BackgroundColor = Color.White,
                };

                var sv_FilterContents = new ScrollView();

                var g_FilterContents = new Grid()
                {
                    Margin = 10
                };
                // Overlay rows: header with close button, view choice, status list, Apply button.
                g_FilterContents.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                g_FilterContents.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_FilterContents.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_FilterContents.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });

                fr_FilterScreen.Content = sv_FilterContents;
                sv_FilterContents.Content = g_FilterContents;

                g_FilterContents.Children.Add(new FontLabel()
                {
                    Text = "Filters",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 20,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                });

                var fr_CloseScreen = new Frame()
                {
                    HeightRequest = 40,
                    WidthRequest = 40,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 10, 10, 10)
                };

                var g_CloseBtn = new Grid();
                g_CloseBtn.Children.Add(new CachedImageExtended()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    Margin = 10
                });

                g_CloseBtn.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                });

                fr_CloseScreen.Content = g_CloseBtn;
                g_FilterContents.Children.Add(fr_CloseScreen);

                fr_CloseScreen.GestureRecognizers.Add(tap_CloseScreen);

                // Closing from the cross also redraws the list with the filters chosen so far.
                tap_CloseScreen.Tapped += (sender, e) => {
                    CloseFilterScreen(fr_FilterScreen);
                };

                var stk_View = new StackLayout()
                {
                    Spacing = 10
                };

                stk_View.Children.Add(new FontLabel()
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

                var stk_Current = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };

                // Current and Archived are kept opposite by Cb_Current_CheckedChanged;
                // ArchiveState starts false, so the first opening shows Current checked.
                cb_Current = new Checkbox
                {
                    ClassId = "Current",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    IsChecked = !ArchiveState
                };
                cb_Current.OnCheckChanged += Cb_Current_CheckedChanged;
                stk_Current.Children.Add(
                    cb_Current
                );
                stk_Current.Children.Add(new FontLabel()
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
                stk_View.Children.Add(stk_Current);

                var stk_Archived = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };

                cb_Archived = new Checkbox
                {
                    ClassId = "Archived",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    IsChecked = ArchiveState
                };
                cb_Archived.OnCheckChanged += Cb_Current_CheckedChanged;
                stk_Archived.Children.Add(
                     cb_Archived
                );
                stk_Archived.Children.Add(new FontLabel()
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
                stk_View.Children.Add(stk_Archived);

                stk_View.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromHex("F0F0F0"),
                    Margin = new Thickness(0, 10)
                });

                g_FilterContents.Children.Add(stk_View, 0, 1);

                // Builds the distinct statuses present in the user's assignments, sorted with the
                // default string comparer. When l_UserAssigns is null this list is null, Sort
                // throws, and the catch at the end returns without showing the overlay.
                var AppraisalStatusList = l_UserAssigns?.GroupBy(g => g.AppraisalStatus).Select(s => s.FirstOrDefault().AppraisalStatus).ToList();
                AppraisalStatusList.Sort();

                var stk_Status = new StackLayout();
                stk_Status.Children.Add(new FontLabel()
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

                // Each status row is a grid whose ClassId names its status; cb_StateChanged finds
                // rows by that ClassId, so the All row must keep ClassId "All".
                var g_AllStatus = new Grid()
                {
                    ClassId = "All"
                };
                g_AllStatus.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(50, GridUnitType.Absolute)
                });
                g_AllStatus.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                // Checked only in the unfiltered state, where no status is chosen and the user has
                // not cleared everything.
                var cb_All = new Checkbox
                {
                    ClassId = "All",
                    IsChecked = (FilterStates == null && !UncheckAll),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                g_AllStatus.Children.Add(cb_All);

                g_AllStatus.Children.Add(new FontLabel()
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

                stk_Status.Children.Add(g_AllStatus);
                // The handler is attached after the initial IsChecked has been set.
                cb_All.OnCheckChanged += cb_StateChanged;

                foreach (var s in AppraisalStatusList)
                {
                    var g_Status = new Grid()
                    {
                        ClassId = s
                    };
                    g_Status.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(50, GridUnitType.Absolute)
                    });
                    g_Status.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    g_Status.Children.Add(new FontLabel()
                    {
                        Text = s,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                        FontFamily = DataManager.Options.TextFamilyLight,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(20, 0, 0, 0)
                    }, 1, 0);

                    // Three seedings: with All unchecked and no saved list every status box starts
                    // unchecked, and with a saved list exactly its statuses are checked. With All
                    // checked every status box starts unchecked, since !cb_All.IsChecked is false.
                    if (!cb_All.IsChecked && FilterStates == null)
                    {
                        var cb_Status = new Checkbox
                        {
                            IsChecked = false,
                            ClassId = s,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };
                        g_Status.Children.Add(cb_Status);
                        cb_Status.OnCheckChanged += cb_StateChanged;
                        stk_Status.Children.Add(g_Status);
                    }
                    else if(!cb_All.IsChecked && FilterStates != null)
                    {
                        var cb_Status = new Checkbox
                        {
                            IsChecked = (FilterStates != null && FilterStates.Contains(s)),
                            ClassId = s,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };
                        g_Status.Children.Add(cb_Status);
                        cb_Status.OnCheckChanged += cb_StateChanged;
                        stk_Status.Children.Add(g_Status);
                    }
                    else
                    {
                        var cb_Status = new Checkbox
                        {
                            IsChecked = !cb_All.IsChecked,
                            ClassId = s,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };
                        g_Status.Children.Add(cb_Status);
                        cb_Status.OnCheckChanged += cb_StateChanged;
                        stk_Status.Children.Add(g_Status);
                    }
                }
                g_FilterContents.Children.Add(stk_Status, 0, 2);

                btn_ApplyFilters = new BackgroundButton()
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
                g_FilterContents.Children.Add(btn_ApplyFilters, 0, 3);

                // Apply only closes the overlay; the checkbox handlers have already updated the
                // filter state as each box changed.
                btn_ApplyFilters.Clicked += (sender, e2) => {
                    CloseFilterScreen(fr_FilterScreen);
                };

                if (!g_Main.Children.Contains(fr_FilterScreen))
                {
                    // Spans column 0 and rows 0 through RowDefinitions.Count (4), so the overlay
                    // covers the whole page.
                    g_Main.Children.Add(fr_FilterScreen, 0, 1, 0, g_Main.RowDefinitions.Count);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Keeps the All box and the individual status boxes consistent and records the selection
        /// in FilterStates and UncheckAll. It relies on the layout FilterScreen builds: each
        /// checkbox's parent is its row grid, and that grid's parent is the status StackLayout.
        /// </summary>
        private void cb_StateChanged(object sender, EventArgs e)
        {
            var cb_Sender = (Checkbox)sender;
            Grid g_Parent = (Grid)cb_Sender.Parent;
            StackLayout stk_Parent = (StackLayout)g_Parent.Parent;
            if (cb_Sender.ClassId == "All")
            {
                // Checking All clears every other status box and drops the status filter, so all
                // statuses are shown.
                if (cb_Sender.IsChecked)
                {
                    foreach (Grid g in stk_Parent.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId))
                    {
                        Checkbox cb = (Checkbox)g.Children.FirstOrDefault(f => f is Checkbox);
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
                    // Unchecking All leaves nothing selected until a status is picked; UncheckAll
                    // then makes the label "None".
                    cb_Sender.IsChecked = false;
                    UncheckAll = true;
                }
            }
            else
            {
                // Unchecking a single status also clears the All box.
                if (!cb_Sender.IsChecked)
                {
                    UncheckAll = true;
                    foreach (Grid g in stk_Parent.Children.Where(w => w is Grid && w.ClassId == "All"))
                    {
                        Checkbox cb = (Checkbox)g.Children.FirstOrDefault(f => f is Checkbox);
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                    // With no saved list yet, the selection is rebuilt from the boxes that are
                    // still checked, skipping the sender. If none are checked, FilterStates stays
                    // null and UncheckAll produces "None".
                    if (FilterStates == null)
                    {
                        foreach (Grid gT in stk_Parent.Children.Where(w => w is Grid g && g.ClassId != "All" && g.ClassId != cb_Sender.ClassId))
                        {
                            var cb = (Checkbox)gT.Children.FirstOrDefault(f => f is Checkbox);
                            if(cb != null && cb.IsChecked == true) 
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
                    else
                    {
                        // Example: with FilterStates [A, B], unchecking B leaves [A]; unchecking A
                        // then empties the list, which is reset to null, and with UncheckAll true
                        // the label reads "None".
                        FilterStates.Remove(cb_Sender.ClassId);
                        if (FilterStates.Count == 0)
                        {
                            FilterStates = null;
                        }         
                    }
                }
                else
                {
                    // Checking a status clears All and appends that status to the selection,
                    // starting a new list when there was none.
                    UncheckAll = true;
                    foreach (Grid g in stk_Parent.Children.Where(w => w is Grid && w.ClassId == "All"))
                    {
                        Checkbox cb = (Checkbox)g.Children.FirstOrDefault(f => f is Checkbox);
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
        /// Keeps Current and Archived opposite: whichever box changed, the other is set to its
        /// inverse, and ArchiveState records the result. Both handlers are detached during the
        /// change so that any OnCheckChanged raised by setting the partner box does not re-enter
        /// this method.
        /// </summary>
        private void Cb_Current_CheckedChanged(object sender, EventArgs e)
        {
            var cb_Sender = (Checkbox)sender;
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
        /// Fades the overlay out over 250 ms and hides it after that interval, restoring its
        /// opacity. It then writes the filter label and redraws the list.
        /// </summary>
        void CloseFilterScreen(Frame fr_FilterScreen)
        {
            fr_FilterScreen.FadeTo(0, 250);

            // Returning false makes the timer callback run only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () => {
                fr_FilterScreen.IsVisible = false;
                fr_FilterScreen.Opacity = 1;
                return false;
            });

            // Example: FilterStates [A, B] builds "A, B, ", and the Substring then drops the
            // trailing comma and space, giving "A, B".
            if (FilterStates != null && FilterStates.Count > 0)
            {
                fl_Filter.Text = "";
                foreach (var f in FilterStates)
                {
                    fl_Filter.Text = fl_Filter.Text + f + ", ";
                }
                fl_Filter.Text = fl_Filter.Text.Substring(0, fl_Filter.Text.Length - 2);
            }
            else if (!UncheckAll)
            {
                // With no status list and nothing cleared, the view is unfiltered.
                fl_Filter.Text = "All";
            }
            else if (UncheckAll)
            {
                // DrawUserAppraisals also checks for "None" and then shows the empty message,
                // whatever the list holds.
                fl_Filter.Text = "None";
            }

            // With Current checked the non-archived items are drawn; with it unchecked the
            // archived ones are drawn.
            DrawUserAppraisals(l_UserAssigns, cb_Current.IsChecked);
        }

        #region Nav Buttons
        /// <summary>
        /// Forwards the device width to the nav buttons only when the main grid's first child is
        /// the AppraisalsNavButtons control.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is AppraisalsNavButtons)
            {
                ((AppraisalsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
#endregion
#region User Appraisal Functionality
        /// <summary>
        /// First callback of the load chain: it stores the assignments on the parent page, applies
        /// the exclusion filters, narrows them to the user's own and starts the link lookup. Any
        /// exception goes to the data manager's fault handler, and the chain stops there without
        /// drawing, so the spinner keeps running.
        /// </summary>
        private void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
                s_ParentPage.l_Assigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result);
                // For one specific MultiId a fixed set of AppraisalIds is also removed.
                if (((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiId == 103781)
                {
                    s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(t => !new int[] { 1369, 1370, 1371, 1519, 1388 }.Contains(t.AppraisalId)).ToList();
                }
                if (s_ParentPage.l_Assigns != null)
                {
                    // Assignments whose AppraisalTerm is "Mojo" are dropped for every user.
                    s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(ap => ap.AppraisalTerm != "Mojo").ToList();
                }
                // From here on, l_Assigns and the parent's l_Assigns refer to the same list
                // instance.
                l_Assigns = s_ParentPage.l_Assigns;
                // NOTE HAVE ADDED A CHECK FOR THE IF THE EMPLOYEEMULTIID IS THE SAME AS THE CURRENT USER TO PREVENT LINEMANAGERS SEEING THEIR APPRAISAL TO UNDER THEIR MANAGERS.
                l_UserAssigns = l_Assigns.Where(w => w.EmployeeMultiUserId == ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId).ToList();
                // Get Site links to display under appraisals
                GetGenericLinkForSiteAssign();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Second step: asks for link rows for every loaded assignment id, not only the user's own,
        /// passing the ids as idlist parameters; the result arrives in
        /// GetGenericLinkForSiteAssignCompleted.
        /// </summary>
        void GetGenericLinkForSiteAssign()
        {
            try
            {
                // Retrieve Generic Link for SiteAssigns retrieved
                DataManager.DataAccess.CallProcedure(DataManager.SessionId
                    , "Get_Generic_Link"
                    , new List<Param>()
                    {
                        new Param("Object_Generic_configuration_Table_Id",31),
                        new Param("Generic_Configuration_key_Id", 730),
                        new Param("Object_Id_List","idlist",l_Assigns.Select(s => (object)s.AppraisalAssignId).ToArray(),"Input"),
                        new Param("Link_Id_List","idlist",l_Temp.Select(s => (object)s.AppraisalAssignId).ToArray(),"Input")
                    }
                    , new AsyncCallback(GetGenericLinkForSiteAssignCompleted)
                    );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Last step of the load: keeps the links and draws the current, non-archived view. It runs
        /// on the callback thread, and DrawUserAppraisals posts its own work to the main thread.
        /// </summary>
        void GetGenericLinkForSiteAssignCompleted(IAsyncResult result)
        {
            l_SiteLink = DataManager.DataAccess.GetList<GenericLink>(result,true,null);
            DrawUserAppraisals(l_UserAssigns, true);
        }

        /// <summary>
        /// Rebuilds the list from AppraisalsList in three steps: it keeps archived or non-archived
        /// items according to ActiveAppraisals, applies FilterStates, then builds one row per item.
        /// It runs on the main thread and reads fl_Filter and l_SiteLink, so both must exist before
        /// any call.
        /// </summary>
        private void DrawUserAppraisals(List<AppraisalAssignView> AppraisalsList, bool ActiveAppraisals)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                // The source is detached first, so the view drops the old rows before
                // l_ItemsToDraw is cleared and refilled.
                lv_UserAppraisals.ItemsSource = null;
                l_ItemsToDraw.Clear();

                if (ActiveAppraisals)
                {
                    // Reassigning the parameter leaves the caller's list, such as l_UserAssigns,
                    // untouched.
                    AppraisalsList = AppraisalsList.Where(w => !w.ArchivedDate.HasValue).ToList();
                }
                else
                {
                    AppraisalsList = AppraisalsList.Where(w => w.ArchivedDate.HasValue).ToList();
                }

                if (FilterStates != null && FilterStates.Count > 0)
                {
                    AppraisalsList = AppraisalsList.Where(w => FilterStates.Contains(w.AppraisalStatus)).ToList();
                }

                // A null or empty result, or a "None" label, shows the empty message instead; the
                // previous rows have already been detached.
                if (AppraisalsList?.Count > 0 && fl_Filter.Text != "None")
                {
                    lbl_NoAppraisalsMsg.IsVisible = false;
                    // Rows are built newest AssignDate first; the stable sort by TitleText further
                    // down keeps that order among equal titles, so rows with the same title appear
                    // newest first.
                    foreach (var aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
                    {
                        AppraisalListViewItem alvi = new AppraisalListViewItem()
                        {
                            userAppraisals = this,
                            AppraisalId = aav.AppraisalId,
                            AppraisalAssignId = aav.AppraisalAssignId,
                            AppraisalStatus = aav.AppraisalStatus,
                            Employee = aav.Employee,
                            EmployeeMultiUserId = aav.EmployeeMultiUserId,
                            Manager = aav.Manager,
                            ManagerMultiUserId = aav.ManagerMultiUserId,
                            CompleteDate = aav.CompleteDate,
                            LineManComments = aav.LineManComments,
                            LineManager = aav.LineManager,
                            LineManagerMultiUserId = aav.LineManagerMultiUserId,
                            AssignDate = aav.AssignDate,
                            AppraisalTerm = aav.AppraisalTerm,
                            AppraisalEnded = aav.AppraisalEnded,
                            Title = aav.Title,
                            MultiId = aav.MultiId,
                            MeetingDate = aav.MeetingDate,
                            MeetingLocation = aav.MeetingLocation,
                            ManagerPositionId = aav.ManagerPositionId,
                            EmployeeMultiId = aav.EmployeeMultiId,
                            EmployeeSiteId = aav.EmployeeSiteId,
                            EmployeeDivisionId = aav.EmployeeDivisionId,
                            EmployeePositionId = aav.EmployeePositionId,
                            Introduction = aav.Introduction,
                            IntroVideoUrl = aav.IntroVideoUrl,
                            OrangeHintOn = (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both"),
                            DarkTextColour = DataManager.Options.DarkText,
                            GridBackgroundColour = Color.White,
                            AppraisalAssignClassId = aav.AppraisalAssignId.ToString(),
                            dm_DataManager = DataManager,
                            Restore = aav.ArchivedById.HasValue ? 1 : 0,
                            ArchiveRestore = aav.ArchivedById.HasValue ? "Restore" : "Archive",
                            GreyTextColour = DataManager.Options.DarkGrey,
                            StatusText = aav.AppraisalStatus,
                            AssignDateText = aav.AssignDate.HasValue ? aav.AssignDate.Value.ToString("dd/MM/yyyy"):"",
                            ManagerText = "Manager:" + aav.Manager,
                            SecondaryFont = DataManager.Options.TextFamilyLight,
                            GreyDividerColour = DataManager.Options.PageBackground
                        };

                        var g = new GenericLink();
                        // Picks the first link whose Object_Id equals this assignment's id; the
                        // result is null when the assignment has no link.
                        g = l_SiteLink.FirstOrDefault(f => f.Object_Id == aav.AppraisalAssignId);

                        // Example: Title "Annual Review" with a link whose Link_Description is
                        // "North" becomes "Annual Review - North"; without a link the title is
                        // used as it is.
                        if (aav.CompleteDate != null)
                        {
                            if (g != null)
                            {
                                alvi.TitleText = aav.Title + " - " + g.Link_Description;
                            }
                            else
                            {
                                alvi.TitleText = aav.Title;
                            }
                        }
                        else
                        {
                            if (g != null)
                            {
                                alvi.TitleText = aav.Title + " - " + g.Link_Description;
                            }
                            else
                            {
                                alvi.TitleText = aav.Title;
                            }
                        }

                        alvi.AssignDateText = aav.AssignDate.HasValue ? aav.AssignDate.Value.ToString("dd/MM/yyyy") : "";
                        
                        l_ItemsToDraw.Add(alvi);
                    }

                    // The final order is alphabetical by displayed title, link suffix included.
                    l_ItemsToDraw = l_ItemsToDraw.OrderBy(x => x.TitleText).ToList();
                    lv_UserAppraisals.ItemsSource = l_ItemsToDraw;
                }
                else
                {
                    lbl_NoAppraisalsMsg.IsVisible = true;
                }

                // The spinner is hidden after every draw, so it only shows during the first load.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            }));
        }

        /// <summary>
        /// Opens the tapped appraisal, except the one with AppraisalId 389, which shows an alert
        /// instead. The selection is cleared so the same row can be tapped again.
        /// </summary>
        private void Lv_UserAppraisals_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;

            AppraisalListViewItem alvi       = e.Item as AppraisalListViewItem;
            // Looks up the original AppraisalAssignView by id, so the content page gets the loaded
            // object rather than the row copy.
            AppraisalAssignView assignToOpen = l_UserAssigns.First(f => f.AppraisalAssignId == alvi.AppraisalAssignId);

            if (assignToOpen.AppraisalId == 389)
            {
                DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                return;
            }
            // Pushes the content page with the employee's MultiUserId and the role string
            // "Employee".
            Navigation.PushAsync(new AppraisalsContent(DataManager, assignToOpen.EmployeeMultiUserId, "Employee", assignToOpen));
        }
        #endregion
    }
}

/*
 * Shows one employee's appraisal assignments in a list, either the active ones or the archived
 * ones, optionally narrowed to a set of status strings. The constructor builds the layout and
 * takes the employee's rows from the parent page's assignment list. It then starts two chained
 * asynchronous procedure calls: a permission lookup whose callback requests site links for those
 * assignments, and a site-link call whose completion draws the list. DrawAppraisals rebuilds the
 * rows; it runs again when the page reappears with the data manager's refresh flag set, and after
 * a row's archive or restore command finishes. Tapping a row opens the appraisal content page with
 * a role derived from the current user's ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds the employee's assignment rows in l_StaffAssigns, which is both the source for each
    /// redraw and the list that row commands edit in place after archiving or restoring.
    /// </summary>
    public class StaffAppraisals : MenuContainerPage
    {
        /// <summary>
        /// Site links returned by Get_Generic_Link; null until that call completes, and
        /// DrawAppraisals only looks links up once it is set.
        /// </summary>
        List<Bravatec.Xamarin.Forms.GenericLink> l_SiteLink;

        private DataManager DataManager;

        internal List<Bravatec.Xamarin.Forms.AppraisalAssignView> l_Assigns;

        internal List<Bravatec.Xamarin.Forms.AppraisalAssignView> l_StaffAssigns;

        internal List<Bravatec.Xamarin.Forms.AppraisalAssignView> l_StaffNames;

        AppraisalsPage s_ParentPage;

        Bravatec.Xamarin.Forms.AppraisalAssignView clickedMuid;

        Color c_AlternatingRowColour;

        ActivityIndicator ai_Loading;

        int i_muId;

        /// <summary>
        /// Set true when the permission lookup returns exactly one configuration row.
        /// </summary>
        bool b_GenericConfigAdminUser;

        protected override void OnAppearing()
        {
            // Redraws only when the data manager's refresh flag is set, rebuilding rows from
            // l_StaffAssigns while ActiveState keeps the same active or archived view.
            if (DataManager.b_RefreshAppraisalAssignList)
            {
                base.OnAppearing();
                // Retrigger bind
                DrawAppraisals(l_StaffAssigns, ActiveState);
            }
        }

        ListView lv_StaffAppraisals;

        Grid g_Main;

        /// <summary>
        /// Builds the layout synchronously, then issues the permission lookup; the list is first
        /// filled by that callback chain, so until then only the spinner shows. ArchiveState true
        /// selects archived rows and false active ones; a null or empty Filters list means no
        /// status filtering.
        /// </summary>
        public StaffAppraisals(DataManager dataManager, Bravatec.Xamarin.Forms.AppraisalAssignView aav_Assign, AppraisalsPage ParentPage, bool ArchiveState, List<string> Filters)
            : base(false)
        {
            s_ParentPage = ParentPage;
            // 
            // DataManager Helper
            // 
            DataManager = dataManager;
            c_AlternatingRowColour = Color.White;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            Title = aav_Assign.Employee;
            ActiveState = !(ArchiveState);
            FilterStates = Filters;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            #region // Add Layout

            // MAIN GRID structure
            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                BackgroundColor = DataManager.Options.PageBackground
            };

            // Three rows: an auto-sized top row with nothing placed in it here, a star row that
            // takes the remaining height for the list, and a zero-height bottom row.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });

            lv_StaffAppraisals = new ListView()
            {
                RowHeight = 60,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Each row is rendered by ListViewAppraisals with an AppraisalListViewItem as its
            // binding context, so the template binds to the properties and command filled in by
            // DrawAppraisals.
            lv_StaffAppraisals.ItemTemplate = new DataTemplate(typeof(ListViewAppraisals));
            lv_StaffAppraisals.ItemTapped += Lv_StaffAppraisals_ItemTapped;

            g_Main.Children.Add(lv_StaffAppraisals, 0, 1);


            // Activity indicator 
            ai_Loading = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // The spinner shares the list's cell and overlays it until DrawAppraisals hides it.
            g_Main.Children.Add(ai_Loading, 0, 1);

            Content = g_Main;

            #endregion

            // Keeps only assignments whose employee id matches the selected assignment's; this
            // filtered copy, not the parent's list, is what the page edits and redraws.
            l_StaffAssigns = ParentPage.l_Assigns.Where(w => w.EmployeeMultiUserId == aav_Assign.EmployeeMultiUserId).ToList();

            // The callback runs when the call completes and hands off to the site-link call, so
            // drawing waits for that second call's completion.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                new List<Param>
                {
                        new Param("Parent_Id", ((MultiUser)DataManager.MultiUser).MultiUserId),
                        new Param("Table_Id", 2), //Table id is 2, which is Tbl_Option
                        new Param("Key_Id", 213) //Key Id 213 is used to denote that a staff member has permission to check it there own appraisals
                },
                ar =>
                {
                    try
                    {
                        // Exactly one returned row counts as permission; zero or several rows
                        // leave the flag false.
                        if (DataManager.DataAccess.GetList<Generic_Configuration>(ar, true, null).Count == 1)
                            b_GenericConfigAdminUser = true;

                        GetGenericLinkForSiteAssign();
                    }
                    catch (Exception ex)
                    {
                        DataManager.GenericFaultHandling(ex);
                        // On failure the list is still drawn, without site links, so the spinner
                        // is hidden and the rows appear.
                        DrawAppraisals(l_StaffAssigns, ActiveState);
                    }
                }
            );
        }

        List<string> FilterStates = new List<string>();
        List<AppraisalAssign> l_Temp = new List<AppraisalAssign>();
        /// <summary>
        /// Sends the ids of each assignment in l_StaffAssigns as the object id list and l_Temp's
        /// ids as the link id list; GetGenericLinkForSiteAssignCompleted handles the result. If
        /// building or sending the request throws, the fault handler runs and no redraw follows
        /// from here.
        /// </summary>
        private void GetGenericLinkForSiteAssign()
        {
            try
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link",
               new List<Param>
               {
                    new Param("Object_Generic_configuration_Table_Id", 31), // Appraisal assign
                    new Param("Generic_Configuration_key_Id", 730), // Site selection
                    new Param("Object_Id_List", "idlist", l_StaffAssigns.Select(s => (object)s.AppraisalAssignId).ToArray(), "Input"),  // Staff Appraisal Assign ids
                    new Param("Link_Id_List", "idlist", l_Temp.Select(s => (object)s.AppraisalAssignId).ToArray(), "Input")
               },
               GetGenericLinkForSiteAssignCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetGenericLinkForSiteAssignCompleted(IAsyncResult result)
        {
            // Replaces any earlier links; DrawAppraisals matches them to rows by Object_Id equal
            // to the assignment id.
            l_SiteLink = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GenericLink>(result, true);

            // Posted to the main thread before the redraw, which also posts its own work there.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Re-draw
                DrawAppraisals(l_StaffAssigns, ActiveState);
            });
        }

        List<AppraisalListViewItem> l_ItemsToDraw = new List<AppraisalListViewItem>();

        /// <summary>
        /// Fill the list view with past or present appraisals
        /// </summary>
        private void DrawAppraisals(List<Bravatec.Xamarin.Forms.AppraisalAssignView> AppraisalsList, bool ActiveAppraisals)
        {
            // The whole rebuild is posted to the main thread, so data-access callbacks can call
            // this directly. Filtering reassigns the parameter to new lists, leaving the caller's
            // list untouched.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reset valye
                lv_StaffAppraisals.ItemsSource = null;
                // ItemsSource is set to null before this shared list is cleared and refilled and
                // is assigned again at the end, so the view rebinds to the new contents.
                l_ItemsToDraw.Clear();

                // Active means no archived date and archived means one is set; with three
                // assignments of which one has an archived date, the active view shows two rows
                // and the archived view one.
                if (ActiveAppraisals)
                {
                    AppraisalsList = AppraisalsList.Where(w => !w.ArchivedDate.HasValue).ToList();
                }
                else
                {
                    AppraisalsList = AppraisalsList.Where(w => w.ArchivedDate.HasValue).ToList();
                }

                // A null or empty filter list keeps every status; otherwise a row's status must
                // equal one of the strings exactly.
                if (FilterStates != null && FilterStates.Count > 0)
                {
                    AppraisalsList = AppraisalsList.Where(w => FilterStates.Contains(w.AppraisalStatus)).ToList();
                }

                // When nothing survives filtering, ItemsSource stays null and the list shows
                // empty, but the spinner is still hidden below.
                if (AppraisalsList?.Count > 0)
                {
                    c_AlternatingRowColour = Color.White;
                    // Newest assignment first; rows without an assign date come after all dated
                    // ones, because a null compares lower than any date.
                    foreach (var aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
                    {
                        // Restore is 1 for a row that already has an archiver, so its command
                        // restores it, and 0 otherwise, so its command archives it; ArchiveRestore
                        // carries the matching label. The page and data manager references let the
                        // row's command call back into this page.
                        var alvi = new AppraisalListViewItem
                        {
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
                            DarkTextColour = DataManager.Options.DarkText,
                            GridBackgroundColour = Color.White,
                            AppraisalAssignClassId = aav.AppraisalAssignId.ToString(),
                            dm_DataManager = DataManager,
                            staffAppraisals = this,
                            Restore = aav.ArchivedById.HasValue ? 1 : 0,             // If not ArchiveById (not archived), send 0 to blank it in DB or a 1 to set the flag in DB
                            ArchiveRestore = aav.ArchivedById.HasValue ? "Restore" : "Archive",
                            GreyTextColour = DataManager.Options.DarkGrey,
                            StatusText = aav.AppraisalStatus,
                            AssignDateText = aav.AssignDate.HasValue ? aav.AssignDate.Value.ToString("dd/MM/yyyy") : "",
                            ManagerText = "Manager:" + aav.Manager,
                            SecondaryFont = DataManager.Options.TextFamilyLight,
                            GreyDividerColour = DataManager.Options.PageBackground
                        };

                        var fl = new Grid
                        {
                            BackgroundColor = Color.White,
                            HeightRequest = 50,
                            Padding = new Thickness(0),
                            ColumnSpacing = 3
                        };

                        fl.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(30, GridUnitType.Absolute)
                        });
                        fl.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(2, GridUnitType.Star)
                        });
                        fl.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Auto)
                        });

                        // Draw Status
                        alvi.OrangeHintOn = aav.AppraisalStatus.Contains("Line Manager") && aav.LineManagerMultiUserId == ((MultiUser)DataManager.MultiUser).MultiUserId;
                        // The hint is on when the status contains Line Manager and the current
                        // user is the line manager; failing that, when the status contains Manager
                        // but not Line Manager and the user is the manager. Because && binds
                        // tighter than ||, a status of exactly Awaiting Both turns it on for any
                        // user.
                        if (!alvi.OrangeHintOn)
                            alvi.OrangeHintOn = aav.AppraisalStatus.Contains("Manager") && !(aav.AppraisalStatus.Contains("Line Manager")) && aav.ManagerMultiUserId == ((MultiUser)DataManager.MultiUser).MultiUserId || aav.AppraisalStatus == "Awaiting Both";


                        // Once site links are loaded, gl becomes the first link whose Object_Id
                        // equals this assignment id, or null if none matches.
                        var gl = new GenericLink();

                        if (l_SiteLink != null)
                        {
                            gl = l_SiteLink.FirstOrDefault(f => f.Object_Id == aav.AppraisalAssignId);
                        }

                        // A matched link's description is appended after " - ", so a title Annual
                        // Review with link description North becomes Annual Review - North; with
                        // no match the title stands alone.
                        if (aav.CompleteDate.HasValue)
                        {
                            if (gl != null)
                            {
                                alvi.TitleText = aav.Title + " - " + gl.Link_Description;
                            }
                            else
                            {
                                alvi.TitleText = aav.Title;
                            }

                        }
                        else
                        {
                            if (gl != null)
                            {
                                alvi.TitleText = aav.Title + " - " + gl.Link_Description;
                            }
                            else
                            {
                                alvi.TitleText = aav.Title;
                            }

                        }
                        if (aav.AssignDate.HasValue)
                            alvi.AssignDateText = aav.AssignDate.Value.ToString("dd/MM/yyyy");

                        l_ItemsToDraw.Add(alvi);
                    }
                    lv_StaffAppraisals.ItemsSource = l_ItemsToDraw;
                }
                // Always re-hide after drawing any results
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Ignores taps with no item, clears the selection so the same row can be tapped again,
        /// then finds the assignment in l_StaffAssigns by its assign id.
        /// </summary>
        private void Lv_StaffAppraisals_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // ListView clear selections
            ((ListView)sender).SelectedItem = null;

            var item = e.Item as AppraisalListViewItem;

            var appraisal = l_StaffAssigns.First(f => f.AppraisalAssignId == item.AppraisalAssignId);
            // An assignment whose appraisal has this id gets an alert and does not open.
            if (appraisal.AppraisalId == 389)
            {
                DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                return;
            }

            // The role defaults to Admin. The manager check runs first, so a user who is both
            // manager and line manager is sent as Manager; the line-manager match also requires
            // that id to be present.
            string UserType = "Admin";
            // Get correct assign id
            if (appraisal.ManagerMultiUserId == ((MultiUser)DataManager.MultiUser).MultiUserId)
            {
                UserType = "Manager";
            }
            else if
            (appraisal.LineManagerMultiUserId.HasValue && appraisal.LineManagerMultiUserId == ((MultiUser)DataManager.MultiUser).MultiUserId)
            {
                UserType = "LineManager";
            }

            // PushAsync is not awaited, so the handler returns while the page is being pushed.
            Navigation.PushAsync(new AppraisalsContent(DataManager, i_muId, UserType, appraisal));
        }

        /// <summary>
        /// True shows unarchived rows and false archived ones; set from the constructor's
        /// ArchiveState and reused by OnAppearing and the permission callback.
        /// </summary>
        bool ActiveState = false;

        /// <summary>
        /// Returning false leaves the back button to its default handling instead of consuming it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            return false;
        }


        /// <summary>
        /// Row model that extends the assignment view with display text, colours and a command,
        /// keeping the page and data manager so ArchiveItem can update the page's list and redraw
        /// it.
        /// </summary>
        public class AppraisalListViewItem : AppraisalAssignView
        {
            public StaffAppraisals staffAppraisals { get; set; }

            public Color GridBackgroundColour { get; set; }

            public Color DarkTextColour { get; set; }

            public string TitleText { get; set; }

            public string AssignDateText { get; set; }

            public string AppraisalAssignClassId { get; set; }

            public int Restore { get; set; }

            public string ArchiveRestore { get; set; }

            public DataManager dm_DataManager { get; set; }

            /// <summary>
            /// Backs Navigating, which gates whether ArchiveItem can execute.
            /// </summary>
            bool _navigating = false;

            public bool Navigating
            {
                get { return _navigating; }
                set { _navigating = value; }
            }

            public Color GreyTextColour { get; set; }
            public bool OrangeHintOn { get; set; }
            public string ManagerText { get; set; }
            public string StatusText { get; set; }
            public string SecondaryFont { get; set; }
            public Color GreyDividerColour { get; set; }

            #region ArchiveItem


            Command _archiveItem;

            /// <summary>
            /// Created on first read and cached, so each later read returns the same instance; it
            /// can execute only while Navigating is false.
            /// </summary>
            public Command ArchiveItem
            {
                get
                {
                    return _archiveItem ??
                           (_archiveItem = new Command(ExecuteArchiveItem, () => { return !Navigating; }));
                }
            }

            /// <summary>
            /// Sends the assignment id as its string form with an int type, the current user as
            /// archiver, and the Restore flag. On completion the local copy is updated to match
            /// instead of being reloaded.
            /// </summary>
            void ExecuteArchiveItem()
            {
                dm_DataManager.DataAccess.CallProcedure(dm_DataManager.SessionId, "ArchiveAppraisalAssign",
                   new List<Param>
                   {
                        new Param("AppraisalAssignId", "int", AppraisalAssignClassId, "Input"),
                        new Param("ArchivedById", ((MultiUser)dm_DataManager.MultiUser).MultiUserId),
                        new Param("Restore", Restore)
                   },
                   result =>
                   {
                       try
                       {
                           // Reading the result surfaces a failed call as an exception, and the
                           // empty catch then skips the local update, alert and redraw.
                           dm_DataManager.DataAccess.GetList<IdObj>(result, true);
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               // The assignment is taken out and appended again after its archive
                               // fields change; its position does not matter because
                               // DrawAppraisals sorts by assign date.
                               var aav = staffAppraisals.l_StaffAssigns.First(f => f.AppraisalAssignId == AppraisalAssignId);
                               staffAppraisals.l_StaffAssigns.Remove(aav);

                               // Restore 1 clears both archive fields; 0 stamps the local time and
                               // the current user as archiver.
                               if (Restore == 1)
                               {
                                   aav.ArchivedDate = null;
                                   aav.ArchivedById = null;
                               }
                               else
                               {
                                   aav.ArchivedDate = DateTime.Now;
                                   aav.ArchivedById = ((MultiUser)dm_DataManager.MultiUser).MultiUserId;
                               }

                               staffAppraisals.l_StaffAssigns.Add(aav);
                               Application.Current.MainPage.DisplayAlert(Restore == 1 ? "Restored" : "Archived", TitleText, "OK");
                               // Redraws the view the row came from, so the row drops out of it: a
                               // restored row leaves the archived view (false) and an archived row
                               // leaves the active view (true), whatever ActiveState holds.
                               if (Restore == 1)
                               {
                                   staffAppraisals.DrawAppraisals(staffAppraisals.l_StaffAssigns, false);
                               }
                               else
                               {
                                   staffAppraisals.DrawAppraisals(staffAppraisals.l_StaffAssigns, true);
                               }
                           });
                       }
                       catch
                       {

                       }
                   });
            }
            #endregion
        }
    }
}

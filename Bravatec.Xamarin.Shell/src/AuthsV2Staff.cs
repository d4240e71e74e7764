/*
 * Shows one staff member's authorisations as a drill-down tree of authorisation groups and lets a
 * manager authorise them singly or by group and edit comments. The constructor fetches evidence
 * links for the staff member into the parent page. It then filters the shared
 * DataManager.l_DescendantAssigns to that person and hands them to DrawStaffAuthorisations, which
 * builds one row per group or authorisation under the current parent group. Tapping a group row
 * pushes another AuthsV2Staff for that group, so each tree level is a new page reading the same
 * cached lists. Checkbox and Save handlers call server procedures and write their changes into
 * l_DescendantAssigns, so pages drawn later see them, and ai_Loading doubles as a busy flag that
 * blocks navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Pages are stacked one per tree level. s_ParentGroupId is "Root" for the top level, where
    /// rows are top-level groups, and a group id string below it, where rows are child groups plus
    /// that group's own authorisations.
    /// </summary>
    public class AuthsV2Staff : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        // objects
        DataManager DataManager;

        // layout
        StackLayoutExtended sl_Authorisations;
        /// <summary>
        /// Parent page that owns the evidence list l_StaffAuthEvidence and the l_ResourceNeedUpload
        /// list read when drawing rows; the constructor overwrites its evidence list for this staff
        /// member.
        /// </summary>
        AuthsV2Main s_ParentPage;
        Color c_AlternatingRowColour;
        /// <summary>
        /// Shown while data loads and during a group authorise call; the row tap handler also
        /// checks its IsVisible state to ignore taps while busy.
        /// </summary>
        ActivityIndicator ai_Loading;
        FontLabel lbl_Authorise, lbl_Name;
        bool b_ShowHeader;
        /// <summary>
        /// Last text typed into any comment editor, written by ManagerCommentsChanged.
        /// </summary>
        string s_Text;
        Editor ed_TextChanged;
        /// <summary>
        /// Row whose more-options menu was opened most recently.
        /// </summary>
        AuthorisationsAssign_View aav_Picked;
        /// <summary>
        /// Set for each group row while drawing: true when that row got an Authorise Group
        /// checkbox, which then suppresses its remaining-count label later in the same loop
        /// iteration.
        /// </summary>
        bool AuthoriseGroupText;
        protected override void OnAppearing()
        {
            // The base appearing logic runs only while the DataManager refresh flag is set;
            // otherwise appearing again does nothing here.
            if (DataManager.b_RefreshAppraisalAssignList)
                base.OnAppearing();
        }
        /// <summary>
        /// Either "Root" or a group id as text; the filters compare it with
        /// ParentGroupId.ToString() and AuthorisationGroupId.ToString(), so it must be the plain
        /// integer text.
        /// </summary>
        string s_ParentGroupId = "";
        public AuthsV2Staff(DataManager dataManager, AuthorisationsAssign_View auth_Assign, AuthsV2Main ParentPage, string s_ParentGroup, int AuthGroupID = 0) : base(false)
        {

            s_ParentPage = ParentPage;
            DataManager = dataManager;
            s_ParentGroupId = s_ParentGroup;
            s_ParentGroupId = s_ParentGroup;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            // Root pages are titled with the staff member's name, group pages with the
            // AuthorisationDescription of the row passed in.
            Title = s_ParentGroup == "Root" ? auth_Assign.Firstname + " " + auth_Assign.Surname : auth_Assign.AuthorisationDescription;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Main = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
            g_Main.Padding = 0;
            g_Main.BackgroundColor = DataManager.Options.PageBackground;
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Nav buttons are added without a row, so they land in row 0, and only when a user is
            // logged in; ScrollNavButtonIntoView relies on them being child 0 of this grid.
            if (DataManager.MultiUser != null)
                g_Main.Children.Add(new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations));

            Grid g = new Grid() { RowSpacing = 0 };
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            sl_Authorisations = new StackLayoutExtended() { Orientation = StackOrientation.Vertical, Spacing = 3 };
            AppraisalScroller aps_Authorisations = new AppraisalScroller()
            {
                Content = sl_Authorisations,
                Padding = new Thickness(0, 1)
            };
            g.Children.Add(aps_Authorisations, 0, 2);
            // Starts visible and running; DrawStaffAuthorisations hides it once the rows are
            // built. It shares its grid cell with the list grid g.
            ai_Loading = new ActivityIndicator() { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Main.Children.Add(ai_Loading, 0, 1);

            g_Main.Children.Add(g, 0, 1);
            Content = g_Main;

            // Rows decide whether to show the more-options icon from l_StaffAuthEvidence, so
            // drawing starts only from this callback, after the evidence links have been stored.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param>() { new Param("MultiUserId", auth_Assign.MultiUserId) }, (res2 =>
            {
                s_ParentPage.l_StaffAuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2);
                // The filter and the draw are posted to the main thread from the data callback.
                Device.BeginInvokeOnMainThread(() =>
                {

                    List<AuthorisationsAssign_View> l_StaffAssigns = new List<AuthorisationsAssign_View>();
                    // Only this staff member's assignments, across all groups, are passed; the
                    // drawing method narrows them to the current level.
                    l_StaffAssigns = DataManager.l_DescendantAssigns.Where(w => (w.MultiUserId == auth_Assign.MultiUserId)).ToList();


                    DrawStaffAuthorisations(l_StaffAssigns, s_ParentGroupId);
                });
            }));
        }

        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Child 0 is the nav bar only when DataManager.MultiUser was non-null at construction;
            // otherwise it is the activity indicator, the as-cast yields null, and nothing
            // happens.
            if ((((Grid)Content).Children[0] as AuthorisationsNavButtons) != null)
            {
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// Builds the rows for one tree level. It first assembles l_Processed: real assignments
        /// plus synthetic group rows with AuthorisationAssignId 0 for groups to drill into. Each
        /// row then gets a grid whose columns depend on the row kind, and the grid is added to
        /// sl_Authorisations. A row is drawn as a group row when s_Parent is "Root" or its
        /// AuthorisationId is 0; otherwise it is an authorisation row with a checkbox.
        /// </summary>
        private void DrawStaffAuthorisations(List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                // Rows for this level, filled by the branches below and sorted before drawing.
                List<AuthorisationsAssign_View> l_Processed = new List<AuthorisationsAssign_View>();

                // Clearing first makes a redraw replace the earlier rows rather than append to
                // them.
                this.sl_Authorisations.Children.Clear();
                // The list starts transparent and fades in at the end, once all rows are added.
                this.sl_Authorisations.Opacity = 0;

                // Ensure the group tree is drawn first so that the category doesn't get added first
                if (s_Parent == "Root")
                {
                    // Root level: one row per top-level group that holds any of this person's
                    // assignments.
                    foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
                    {
                        // The assignment sits directly in a top-level group, so the first such
                        // assignment is itself used as that group's row.
                        if (DataManager.l_MultiAuthGroups.Count(c => { return c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId == 0; }) == 1)
                        {
                            if (l_Processed.Count(c => { return c.AuthorisationGroupId == av.AuthorisationGroupId; }) == 0)
                                l_Processed.Add(av);
                        }
                        else
                        {
                            // Deeper group: walk the ParentGroupId links up to the top-level
                            // group, whose ParentGroupId is 0. Example: an assignment in group 9,
                            // whose parent is 7, whose parent is 5 with parent 0, gives root group
                            // 5.
                            AuthorisationGroups ag_Root = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId);

                            if (ag_Root != null)
                            {
                                // Single requires each parent id to exist exactly once in
                                // l_MultiAuthGroups.
                                while (ag_Root.ParentGroupId != 0)
                                    ag_Root = DataManager.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == ag_Root.ParentGroupId);

                                // A synthetic row stands for the root group and is added once per
                                // root; its AuthorisationAssignId of 0 marks it as not a real
                                // assignment.
                                if (l_Processed.Count(w => w.AuthorisationGroupId == ag_Root.AuthorisationGroupId) == 0)
                                    l_Processed.Add(new AuthorisationsAssign_View() { AuthorisationAssignId = 0, AuthorisationGroupId = int.Parse(ag_Root.AuthorisationGroupId.ToString()), AuthorisationGroup = ag_Root.Description, MultiUserId = av.MultiUserId, Firstname = av.Firstname, Surname = av.Surname });

                            }
                        }
                    }
                }
                else
                {
                    // Group level: first add a row for every direct child group that holds
                    // assignments of this person or has child groups of its own.
                    foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId.ToString() == s_ParentGroupId))
                    {
                        if (l_Processed.Count(w => w.AuthorisationGroupId == ag.AuthorisationGroupId) == 0)
                        {
                            if (l_AuthorisationsList.Count(w => w.AuthorisationGroupId == ag.AuthorisationGroupId) > 0
                                || DataManager.l_MultiAuthGroups.Count(w => w.ParentGroupId == ag.AuthorisationGroupId) > 0)
                            {
                                // Staff details come from the first list entry, so this branch
                                // needs l_AuthorisationsList to hold at least one entry.
                                l_Processed.Add(new AuthorisationsAssign_View()
                                {
                                    AuthorisationAssignId = 0,
                                    AuthorisationGroupId = Convert.ToInt32(ag.AuthorisationGroupId),
                                    AuthorisationGroup = ag.Description,
                                    GroupDisplayOrder = ag.DisplayOrder,
                                    MultiUserId = l_AuthorisationsList[0].MultiUserId,
                                    Firstname = l_AuthorisationsList[0].Firstname,
                                    Surname = l_AuthorisationsList[0].Surname
                                });
                            }
                        }
                    }

                    // Then go through this person's assignments: ones in the current group become
                    // authorisation rows, and ones in a direct child group make sure that group's
                    // row exists.
                    foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
                    {
                        if (av.AuthorisationGroupId.ToString() == s_ParentGroupId)
                        {
                            l_Processed.Add(av);
                        }
                        else if (DataManager.l_MultiAuthGroups.Count(c => { return c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId.ToString() == s_ParentGroupId; }) == 1)
                        {
                            // Fetched only for its DisplayOrder; Single matches the Count == 1
                            // test just above.
                            AuthorisationGroups ag = DataManager.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == av.AuthorisationGroupId && s.ParentGroupId.ToString() == s_ParentGroupId);

                            // The child-group loop has usually added this row already; the Count
                            // check keeps one row per group.
                            if (l_Processed.Count(c => { return c.AuthorisationGroupId == av.AuthorisationGroupId; }) == 0)
                                l_Processed.Add(new AuthorisationsAssign_View() { AuthorisationAssignId = 0, AuthorisationGroupId = Convert.ToInt32(av.AuthorisationGroupId), AuthorisationGroup = av.AuthorisationGroup, GroupDisplayOrder = ag.DisplayOrder, MultiUserId = av.MultiUserId, Firstname = av.Firstname, Surname = av.Surname });



                        }
                    }



                }
                // Moves entries with AllowComments 99 to the end. The ordering below is a stable
                // sort, so this only breaks ties: among rows with equal GroupDisplayOrder and
                // group name, the 99 entries are drawn last.
                foreach (AuthorisationsAssign_View li in l_Processed.Where(li => li.AllowComments == 99).ToList())
                {
                    l_Processed.Remove(li);
                    l_Processed.Insert(l_Processed.Count, li);
                }

                // Higher GroupDisplayOrder first, then alphabetical by group name.
                foreach (AuthorisationsAssign_View aav in l_Processed.OrderByDescending(o => o.GroupDisplayOrder).ThenBy(t => t.AuthorisationGroup))
                {
                    Grid g_App = new Grid();

                    g_App.BackgroundColor = Color.White;
                    g_App.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                    g_App.ColumnSpacing = 6;

                    // ClassId tells the row kinds apart: "AG" plus the group id for group rows,
                    // the assignment id for authorisation rows. Both start with a 10-wide spacer
                    // column; the star column 1 holds the text stack added at the end.
                    if (s_Parent == "Root" || aav.AuthorisationId == 0)
                    {
                        g_App.ClassId = "AG" + aav.AuthorisationGroupId.ToString();
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute) });
                    }
                    else
                    {
                        b_ShowHeader = true;
                        g_App.ClassId = aav.AuthorisationAssignId.ToString();
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute) });
                    }


                    g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                    // The more-options icon appears only on authorisation rows whose authorisation
                    // is in the parent page's upload list and which have evidence from this staff
                    // member for this assignment. It takes column 2 and shifts the later columns
                    // right.
                    if (s_Parent != "Root" && s_ParentPage.l_ResourceNeedUpload.Count(c => c.Parent_Id == aav.AuthorisationId) > 0 &&  s_ParentPage.l_StaffAuthEvidence.Count(c => { return c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId; }) > 0)
                    {
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute) });

                        Image im_More = new Image() { HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"), WidthRequest = 25 };
                        g_App.Children.Add(im_More, 2, 0);
                        // Options are worked out at tap time, so the menu reflects the lists as
                        // they are then; with no options nothing is shown.
                        im_More.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(new Action<object>((x) => {
                            List<string> l_Options = new List<string>();

                            // Open Resource is offered only if resource configuration exists for
                            // this authorisation.
                            if (DataManager.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == aav.AuthorisationId) > 0)
                            {
                                l_Options.Add("Open Resource");
                            }
                            // Show Evidence is offered if this staff member has evidence recorded
                            // against this assignment.
                            if (s_ParentPage.l_StaffAuthEvidence.Count(c => { return c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId; }) > 0)
                            {
                                l_Options.Add("Show Evidence");
                            }

                            aav_Picked = aav;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (l_Options.Count > 0)
                                {
                                    // Cancel or a dismissed sheet returns a value matching neither
                                    // case, so nothing happens.
                                    string s_Action = await Application.Current.MainPage.DisplayActionSheet("Select Action", "Cancel", null, l_Options.ToArray());

                                    switch (s_Action)
                                    {
                                        case "Open Resource":
                                            // Resources for the authorisation are opened without
                                            // an evidence list (null, false).
                                            await Navigation.PushAsync(new AuthorisationsResources(DataManager, aav, null, false));
                                            break;
                                        case "Show Evidence":
                                            // Evidence is filtered by assignment id only and
                                            // passed with true so it is shown as evidence.
                                            await Navigation.PushAsync(new AuthorisationsResources(DataManager, aav, s_ParentPage.l_StaffAuthEvidence.Where(w=>w.Object_Id == aav.AuthorisationAssignId).ToList(), true));
                                            break;
                                    }
                                }
                            });
                        })) });

                    }

                    // Non-null only when the row's group is marked Expired == 1; used below to
                    // disable checkboxes for expired groups.
                    AuthorisationGroups authorisationGroup_Authorisations = null;
                    if (DataManager?.l_MultiAuthGroups != null)
                    {
                        authorisationGroup_Authorisations = DataManager.l_MultiAuthGroups.FirstOrDefault(f => (f.AuthorisationGroupId == aav.AuthorisationGroupId && f.Expired == 1));
                    }

                    // Authorisation row: status text and a checkbox go in the last two columns.
                    if (s_Parent != "Root" && aav.AuthorisationId != 0)
                    {
                        FontLabel fl_TextType = new FontLabel() { FontSize = 11, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = DataManager.Options.DarkText, FontFamily = DataManager.Options.TextFamilyLight };
                        Checkbox cb_Authorisation = new Checkbox() { ClassId = aav.AuthorisationAssignId.ToString(), VerticalOptions = LayoutOptions.Center, WidthRequest = 35 };

                        // Self-authorisation takes precedence over N/A in the status text.
                        if (aav.SelfAuthDate != null)
                        {
                            fl_TextType.Text = "Authorised by " + aav.Firstname;

                        }
                        else if (aav.NA != null && aav.NA == 1)
                        {
                            fl_TextType.Text = "N/A";
                        }
                        // Expired groups lock the box; an authorised row is locked as well, just
                        // below.
                        if (authorisationGroup_Authorisations != null)

                        {
                            cb_Authorisation.IsEnabled = false;
                        }
                        // Already authorised rows are ticked and locked, so a manager can only
                        // untick a box ticked since this page was drawn.
                        if (aav.AuthorisedDate != null)
                        {
                            cb_Authorisation.IsChecked = true;
                            cb_Authorisation.IsEnabled = false;
                        }

                        // The handler is attached after the initial IsChecked is set, so setting
                        // up the row cannot reach ManagerAuthToggled.
                        cb_Authorisation.OnCheckChanged += ManagerAuthToggled;
                        // Comment modes other than 99 get an extra 40-wide column for the comment
                        // icon. Example without the more icon: the columns are 10, star, 40, 70,
                        // 40, so the icon is in 2, the text in 3 and the checkbox in 4; with the
                        // more icon, everything after column 1 shifts by one.
                        if (aav.AllowComments != null && aav.AllowComments != 99)
                        {
                            g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
                            g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
                            g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });

                            CachedImageExtended img = new CachedImageExtended()
                            {
                                ClassId = aav.AuthorisationAssignId.ToString(),
                                HorizontalOptions = LayoutOptions.Center,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.AuthComment.png"),
                                WidthRequest = 30,
                                HeightRequest = 30
                            };
                            // Count - 3 is the comment-icon column in either layout.
                            g_App.Children.Add(img, g_App.ColumnDefinitions.Count - 3, 0);
                            img.GestureRecognizers.Add(new TapGestureRecognizer()
                            {
                                Command = new Command(new Action<object>((x) => {
                                 
                                    // Toggles every child of the row's text stack that has no
                                    // AutomationId. The title and authorised-by labels carry
                                    // "ShowAll" and stay visible, while the hidden comment labels,
                                    // editor and Save button flip. The stack is looked up at tap
                                    // time because it is added to the grid after this handler is
                                    // built.
                                    foreach (View v in ((StackLayout)g_App.Children.FirstOrDefault(f => (f is StackLayout))).Children)
                                    {
                                        if (v.AutomationId == null)
                                        {
                                            v.IsVisible = !v.IsVisible;
                                        }
                                    }
                                }))
                            });
                        }
                        else
                        {
                            g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
                            g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
                        }
                        // The last two columns are always text then checkbox, whatever columns
                        // come before them.
                        g_App.Children.Add(fl_TextType, g_App.ColumnDefinitions.Count - 2, 0);
                        g_App.Children.Add(cb_Authorisation, g_App.ColumnDefinitions.Count - 1, 0);
                    }
                    else
                    {
                        // Group row: reserves the same 70 and 40 columns, so an Authorise Group
                        // option sits where authorisation rows keep their checkbox.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });

                        // Reset for each group row; the remaining-count block of this same
                        // iteration reads it.
                        AuthoriseGroupText = false;
                        // Authorise Group appears only when config key 143 is "1" for the user,
                        // the row is a synthetic group row, and the person has assignments
                        // directly in that group, not only in its sub-groups.
                        if(DataManager.MultiUser.GenericConfigMultiLevel.Count(c=>c.Generic_Configuration_Key_Id == 143 && c.Value == "1") > 0 && aav.AuthorisationAssignId == 0 && l_AuthorisationsList.Count(c => c.AuthorisationGroupId == aav.AuthorisationGroupId) > 0)
                        {
                           
                            AuthoriseGroupText = true;
                            FontLabel fl_TextType = new FontLabel() { FontSize = 11, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = DataManager.Options.DarkText, Text = "Authorise Group", FontFamily = DataManager.Options.TextFamily };
                            // ClassId holds the group id, which the handler parses back.
                            Checkbox cb_Authorisation = new Checkbox() { ClassId = aav.AuthorisationGroupId.ToString(), VerticalOptions = LayoutOptions.Center, WidthRequest = 40 };

                            if (authorisationGroup_Authorisations != null)
                            {
                                cb_Authorisation.IsEnabled = false;
                            }

                            g_App.Children.Add(fl_TextType, g_App.ColumnDefinitions.Count - 2, 0);
                            g_App.Children.Add(cb_Authorisation, g_App.ColumnDefinitions.Count - 1, 0);

                            // Ticked when every direct assignment in the group is authorised.
                            // Example: with 3 assignments, all 3 with an AuthorisedDate, 3 == 3
                            // and the box is ticked; 2 of 3 leaves it clear.
                            if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == aav.AuthorisationGroupId) == l_AuthorisationsList.Count(c => c.AuthorisationGroupId == aav.AuthorisationGroupId && c.AuthorisedDate != null))
                                cb_Authorisation.IsChecked = true;

                            // Attached after the initial state is set, as for the single
                            // checkboxes.
                            cb_Authorisation.OnCheckChanged += new EventHandler((sender, e) =>
                            {
                                Checkbox c = (Checkbox)sender;
                                int i_GroupId = 0;
                                // i_GroupId stays 0 if ClassId is not an integer.
                                int.TryParse(c.ClassId, out i_GroupId);

                                // Only the assignments passed to this drawing are affected, that
                                // is, this staff member's direct assignments in the group.
                                List<AuthorisationsAssign_View> l_GroupAssigns = l_AuthorisationsList.Where(w => w.AuthorisationGroupId == i_GroupId).ToList();

                                List<int> l_GroupAssignsInt = l_GroupAssigns.Select(s => s.AuthorisationAssignId).ToList();

                                // Unticking sends the same call with Unauthorise set to true.
                                bool b_Unauthorise = false;
                                if (!c.IsChecked)
                                    b_Unauthorise = true;

                                // Showing the spinner also blocks row navigation until the
                                // callback's finally block hides it.
                                ai_Loading.IsVisible = true;
                                ai_Loading.IsRunning = true;
                                // All direct assignment ids of the group go in one call as an id
                                // list, together with the manager's id.
                                DataManager.DataAccess.CallProcedure(
                                    DataManager.SessionId,
                                    "ManagerAuthorisation_Multiple",
                                    new List<Param>() {
                                new Param("AuthorisationAssignIds", "idlist", l_GroupAssigns.Select(s=>(object)s.AuthorisationAssignId).ToArray(), "Input"),
                                new Param("ManagerMultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                                new Param("Unauthorise", b_Unauthorise) },
                                new AsyncCallback((ar) =>
                                {

                                    // The cache changes only after the call returns without error;
                                    // if GetObject throws, nothing is changed locally.
                                    try
                                    {
                                    StringResult sr_Result = DataManager.DataAccess.GetObject<StringResult>(ar);

                                    // Mirrors the change into the shared l_DescendantAssigns so
                                    // pages drawn later show the new state; rows already on screen
                                    // are not rebuilt.
                                    foreach (AuthorisationsAssign_View aavs in l_GroupAssigns)
                                    {
                                        if (!b_Unauthorise)
                                        {
                                            // The authorised date is taken from the device clock.
                                            DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedDate = DateTime.Now;
                                            DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedById = ((MultiUser)DataManager.MultiUser).MultiUserId;
                                        }
                                        else
                                        {
                                            DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedDate = null;
                                            DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedById = null;
                                        }
                                    }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures go to the shared fault handler.
                                        DataManager.GenericFaultHandling(ex);
                                    }
                                    finally
                                    {
                                    // Runs on success or failure, so the spinner is hidden and
                                    // navigation is enabled again either way.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ai_Loading.IsVisible = false;
                                        ai_Loading.IsRunning = false;
                                    });
                                    }
                                }));


                            });
                        }
                    }


                    int i_Remaining = 0;
                    // Remaining counts use any matching group, expired or not, so the lookup is
                    // redone without the Expired filter.
                    authorisationGroup_Authorisations = DataManager.l_MultiAuthGroups.FirstOrDefault(f => (f.AuthorisationGroupId == aav.AuthorisationGroupId));

                    if (s_Parent == "Root" || aav.AuthorisationId == 0)
                    {
                        if (authorisationGroup_Authorisations != null)
                        {
                            // Remaining is the number of unauthorised assignments directly in this
                            // group plus, through a breadth-first walk using l_Pending, those in
                            // every descendant group. Example: 2 pending in group 5, 1 in its
                            // child 7 and 0 in grandchild 9 give "3 remaining".
                            i_Remaining = l_AuthorisationsList.Count(l => l.AuthorisationGroupId == aav.AuthorisationGroupId && l.AuthorisedDate == null);

                            List<AuthorisationGroups> l_Pending = new List<AuthorisationGroups>() { authorisationGroup_Authorisations };
                            while (l_Pending.Count != 0)
                            {
                                AuthorisationGroups ag_Current = l_Pending[0];
                                l_Pending.RemoveAt(0);
                                // Each child group is counted and queued, so its own children are
                                // visited next.
                                foreach (AuthorisationGroups ag_Nest in DataManager.l_MultiAuthGroups.Where(c => c.ParentGroupId == ag_Current.AuthorisationGroupId).ToList())
                                {
                                    i_Remaining += l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.AuthorisedDate == null);
                                    l_Pending.Add(ag_Nest);
                                }

                            }
                            
                            if (authorisationGroup_Authorisations != null)
                            {
                                // Skipped when this row shows the Authorise Group checkbox, which
                                // would share that space.
                                if (!AuthoriseGroupText)
                                {
                                    // Spans from column 1 to the last column and is right-aligned.
                                    g_App.Children.Add(new FontLabel()
                                    {
                                        HorizontalOptions = LayoutOptions.End,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        Text = i_Remaining + " remaining",
                                        Margin = new Thickness(0, 0, 5, 0),
                                        FontFamily = DataManager.Options.TextFamilyLight,
                                        FontSize = 11
                                    }, 1, g_App.ColumnDefinitions.Count, 0, 1);
                                }
                            }
                        }
                    }

                    // Vertical text stack for column 1; its children are what the comment icon
                    // toggles.
                    StackLayoutExtended sl_App = new StackLayoutExtended();
                    sl_App.Padding = new Thickness(0, 15);
                    sl_App.Orientation = StackOrientation.Vertical;

                    if (s_Parent != "Root" && aav.AuthorisationId != 0)
                    {
                        // Rows with an authoriser but no date get a tighter padding of 10 instead
                        // of 15.
                        if (aav.AuthorisedById != null && aav.AuthorisedDate == null)
                        {
                            sl_App.Padding = new Thickness(0, 10);
                        }
                    }


                    // AutomationId "ShowAll" keeps this title out of the comment-icon toggle.
                    FontLabel fl_Auth = new FontLabel() { AutomationId = "ShowAll", FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None, FontFamily = DataManager.Options.TextFamilyBold };
                    if (s_Parent == "Root" || aav.AuthorisationId == 0)
                    {
                        // Group rows show the group name, authorisation rows the description; both
                        // pass through ConvertUnicode.
                        fl_Auth.Text = StringExtentions.ConvertUnicode(aav.AuthorisationGroup);
                    }
                    else
                    {
                        fl_Auth.Text = StringExtentions.ConvertUnicode(aav.AuthorisationDescription);
                    }
                    
                    sl_App.Children.Add(fl_Auth);

                    if (s_Parent != "Root" && aav.AuthorisationId != 0)
                    {
                        // ss builds the employee's line, a name prefix plus EmployeeComments, and
                        // sg builds the commentor's line with its date. Mode 1 uses sg only, 2
                        // uses ss only and 3 uses both.
                        if (aav.AllowComments != null)
                        {
                            string ss = aav.Firstname + " " + aav.Surname + ": ";
                            string sg = "";
                            switch (aav.AllowComments)
                            {
                                case 1:
                                    if (!string.IsNullOrWhiteSpace(aav.Comments))
                                    {
                                        sg = aav.Commentor + ": " + StringExtentions.ConvertUnicode(aav.Comments);
                                    }
                                    if (aav.CommentDate != null)
                                    {
                                        // Dates are formatted day/month/year.
                                        sg += " - " + aav.CommentDate.Value.ToString("dd/MM/yyyy");
                                    }
                                    break;
                                case 2:
                                    if (!string.IsNullOrWhiteSpace(aav.EmployeeComments))
                                    {
                                        ss += StringExtentions.ConvertUnicode(aav.EmployeeComments);
                                    }
                                    break;
                                case 3:
                                    if (!string.IsNullOrWhiteSpace(aav.EmployeeComments))
                                    {
                                        ss += StringExtentions.ConvertUnicode(aav.EmployeeComments);
                                    }
                                    sg = aav.Commentor + StringExtentions.ConvertUnicode(aav.Comments);
                                    if (aav.CommentDate != null)
                                    {
                                        sg += " - " + aav.CommentDate.Value.ToString("dd/MM/yyyy");
                                    }
                                    break;
                                case 99:
                                    bool b_IsAll = true;
                                    foreach (AuthorisationsAssign_View aav_Check in l_Processed.Where(w => w.AuthorisationGroupId == aav.AuthorisationGroupId && w != aav))
                                    {
                                        if (aav_Check.AuthorisedById == null || (aav_Check.AuthorisedById != null && aav_Check.AuthorisedById.Value == 0))
                                        {
                                            b_IsAll = false;
                                        }
                                    }

                                    break;
                            }

                            // Authorised rows get read-only labels, hidden until the comment icon
                            // is tapped.
                            if (aav.AuthorisedDate != null)
                            {
                                // Modes 2 and 3 show the employee line; modes 1 and 3 show the
                                // commentor line.
                                if (new int[] { 2, 3 }.Contains(aav.AllowComments.Value))
                                {
                                    FontLabel fl_Comments = new FontLabel() { IsVisible = false, Text = "Comments: " + StringExtentions.ConvertUnicode(ss), FontSize = 12, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamilyLight };
                                    sl_App.Children.Add(fl_Comments);
                                }
                                if (new int[] { 1, 3 }.Contains(aav.AllowComments.Value))
                                {
                                    FontLabel fl_Comments = new FontLabel() { IsVisible = false, Text = StringExtentions.ConvertUnicode(sg), FontSize = 12, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamilyLight };
                                    sl_App.Children.Add(fl_Comments);
                                }
                            }
                            else
                            {
                                // Not yet authorised: the comment parts are added only when the
                                // viewer is not this staff member, so staff never comment on their
                                // own rows here.
                                if (new int[] { 2, 3 }.Contains(aav.AllowComments.Value) && aav.MultiUserId != ((MultiUser)DataManager.MultiUser).MultiUserId)
                                {
                                    // The ClassId "Emp" plus the assignment id keeps this label
                                    // from matching the editor and button lookups, which use the
                                    // bare assignment id.
                                    FontLabel fl_Comments = new FontLabel() { IsVisible = false, IsEnabled = false, ClassId = "Emp" + aav.AuthorisationAssignId.ToString(), Text = StringExtentions.ConvertUnicode(ss), FontSize = 13, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, FontFamily = DataManager.Options.TextFamilyLight };
                                    sl_App.Children.Add(fl_Comments);
                                }
                                if (new int[] { 1, 3 }.Contains(aav.AllowComments.Value) && aav.MultiUserId != ((MultiUser)DataManager.MultiUser).MultiUserId)
                                {
                                    // The editor, Save button and checkbox share the assignment id
                                    // as ClassId, and the handlers find each other through it
                                    // within the same stack or grid.
                                    EditorAutoHeight ed_Comments = new EditorAutoHeight()
                                    {
                                        IsVisible = false,
                                        ClassId = aav.AuthorisationAssignId.ToString(),
                                        Text = StringExtentions.ConvertUnicode(aav.Comments),
                                        FontSize = 13,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        BackgroundColor = Color.FromHex("F4F4F4")
                                    };
                                    sl_App.Children.Add(ed_Comments);
                                    // Any edit enables the matching Save button through
                                    // ManagerCommentsChanged.
                                    ed_Comments.TextChanged += ManagerCommentsChanged;

                                    // Starts hidden and disabled; the first edit enables it, and
                                    // saving disables it again.
                                    Button btn_Save = new Button()
                                    {
                                        IsVisible = false, 
                                        IsEnabled = false,
                                        Text = "Save",
                                        ClassId = aav.AuthorisationAssignId.ToString(),
                                        FontSize = DataManager.Options.PrimaryTextSize,
                                        HeightRequest = 40,
                                        FontFamily = DataManager.Options.TextFamily,
                                        BackgroundColor = DataManager.Options.ButtonBackground,
                                        TextColor = DataManager.Options.ButtonText,
                                        FontAttributes = FontAttributes.Bold,
                                        CornerRadius = 0,
                                        HorizontalOptions = LayoutOptions.FillAndExpand
                                    };
                                    sl_App.Children.Add(btn_Save);
                                    btn_Save.Clicked += new EventHandler((sender, e) =>
                                    {
                                        Button btn = (Button)sender;

                                        // The button and the editor are siblings in the same text
                                        // stack.
                                        StackLayoutExtended sl_Temp = (StackLayoutExtended)btn.Parent;

                                        // Single needs exactly one cached assignment with this id.
                                        AuthorisationsAssign_View aa_Text = DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == btn.ClassId);
                                        EditorAutoHeight ed_Comment = (EditorAutoHeight)sl_Temp.Children.FirstOrDefault(f => (f is EditorAutoHeight) && f.ClassId == btn.ClassId);
                                        // Stays disabled until the editor changes again, which
                                        // stops repeat sends of the same text.
                                        btn.IsEnabled = false;
                                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAuthorisationAssignComment",
                                            new List<Param>() { new Param("AuthorisationAssignId", aa_Text.AuthorisationAssignId), new Param("Comment", ed_Comment.Text) },
                                            new AsyncCallback(UpdateAuthorisationAssignComment));

                                        // The cached Comments is updated straight away rather than
                                        // in the callback, so it holds the new text even if the
                                        // server call later fails.
                                        AuthorisationsAssign_View authorisationsAssign_View = DataManager.l_DescendantAssigns.FirstOrDefault(f=>f.AuthorisationAssignId == aa_Text.AuthorisationAssignId);
                                        if (authorisationsAssign_View != null)
                                            authorisationsAssign_View.Comments = ed_Comment.Text;
                                    });

                                }
                            }
                        }
                    }

                    // Authorised-by line for authorisation rows that have an authoriser; the date
                    // part is empty when AuthorisedDate is null.
                    if (aav.AuthorisedById != null && s_Parent != "Root" && aav.AuthorisationId != 0)
                    {
                        FontLabel fl_Authorised = new FontLabel() { AutomationId = "ShowAll",
                            Text = "Authorised by " + aav.AuthoriserFirstname + " " + aav.AuthoriserSurname + " - " + aav.AuthorisedDate?.ToString("dd/MM/yyyy"),
                            FontSize = 12, TextColor = DataManager.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Start,
                            LineBreakMode = LineBreakMode.WordWrap,
                            FontFamily = DataManager.Options.TextFamilyLight };
                        sl_App.Children.Add(fl_Authorised);
                    }
                    // The text stack goes in the star column 1.
                    g_App.Children.Add(sl_App, 1, 0);

                    sl_Authorisations.Children.Add(g_App);
                    // Tapping any row flashes it; only group rows navigate, and only when the
                    // spinner is hidden.
                    g_App.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(new Action<object>((x) =>
                        {
                            // Do nothing if screen is loading previous - stops double clicking
                            g_App.Opacity = 0.5;
                            g_App.FadeTo(1, 250);
                            if (!ai_Loading.IsVisible)
                            {
                                if (s_Parent == "Root" || aav.AuthorisationId == 0)

                                {
                                    // Drills down by pushing a new page with the group id as its
                                    // parent; that page fetches the evidence again and draws the
                                    // group's children.
                                    Navigation.PushAsync(new AuthsV2Staff(DataManager, aav, s_ParentPage, aav.AuthorisationGroupId.ToString()));
                                }
                            }
                        })
                        )
                    });
                }
                // All rows are in place: fade the list in and clear the busy state that gates
                // navigation.
                sl_Authorisations.FadeTo(1, 250);
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Handles a single authorisation checkbox. It finds the cached assignment by the
        /// checkbox's ClassId and calls ManagerAuthorisation when ticked or
        /// CancelManagerAuthorisation when unticked. It then updates the cached assignment at once,
        /// without waiting for the result.
        /// </summary>
        void ManagerAuthToggled(object sender, EventArgs e)
        {
            Checkbox sw = (Checkbox)sender;
            Grid g_App = (Grid)sw.Parent;
            // Single requires exactly one cached assignment whose id text equals ClassId.
            AuthorisationsAssign_View aa_Toggled = DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId);
            if (aa_Toggled.AllowComments != null && new int[] { 1, 3 }.Contains(aa_Toggled.AllowComments.Value))
            {
                string s_Comment = ((EditorAutoHeight)((StackLayoutExtended)g_App.Children.FirstOrDefault(f => (f is StackLayoutExtended))).Children.FirstOrDefault(f => (f is EditorAutoHeight) && f.ClassId == sw.ClassId))?.Text;
            }

            // Both procedures take the assignment id and the manager's id and report through
            // ManagerAuthorisationCompleted.
            if (sw.IsChecked)
            {
                DataManager.DataAccess.CallProcedure(
                    DataManager.SessionId,
                    "ManagerAuthorisation",
                    new List<Param>() {
                  new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                  new Param("ManagerMultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId) },
                    new AsyncCallback(ManagerAuthorisationCompleted));
            }
            else
            {
                DataManager.DataAccess.CallProcedure(
                    DataManager.SessionId,
                    "CancelManagerAuthorisation",
                    new List<Param>() {
                  new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                  new Param("ManagerMultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId) },
                    new AsyncCallback(ManagerAuthorisationCompleted));
            }

            // The local update happens right after sending. If the call fails, the cache keeps the
            // new state and the error only reaches GenericFaultHandling in the completion
            // callback.
            AuthorisationsAssign_View authorisationsAssign_View = DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);
            if (authorisationsAssign_View != null)
            {
                if (sw.IsChecked)
                {
                    // The authoriser name fields are filled from the logged-in user, so a later
                    // redraw can show "Authorised by" without a reload.
                    authorisationsAssign_View.AuthorisedDate = DateTime.Now;
                    authorisationsAssign_View.AuthorisedById = ((MultiUser)DataManager.MultiUser).MultiUserId;
                    authorisationsAssign_View.AuthoriserFirstname = ((MultiUser)DataManager.MultiUser).Firstname;
                    authorisationsAssign_View.AuthoriserSurname = ((MultiUser)DataManager.MultiUser).Surname;
                }
                else
                {
                    authorisationsAssign_View.AuthorisedDate = null;
                    authorisationsAssign_View.AuthorisedById = null;
                    authorisationsAssign_View.AuthoriserFirstname = null;
                    authorisationsAssign_View.AuthoriserSurname = null;
                }
            }
        }

        /// <summary>
        /// Completion for the single authorise and cancel calls: GetObject raises any server error,
        /// which is passed to GenericFaultHandling.
        /// </summary>
        void ManagerAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr_Result = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Runs on every change in a comment editor; it finds the Save button with the same ClassId
        /// in the same stack and enables it.
        /// </summary>
        void ManagerCommentsChanged(object sender, TextChangedEventArgs e)
        {
            Editor ed_Sender = (Editor)sender;
            StackLayoutExtended sl_Temp = (StackLayoutExtended)ed_Sender.Parent;
            s_Text = ed_Sender.Text;
            ((Button)sl_Temp.Children.FirstOrDefault(f => (f is Button) && f.ClassId == ed_Sender.ClassId)).IsEnabled = true;
        }

        /// <summary>
        /// Completion for comment saves, with errors passed to GenericFaultHandling; the Save
        /// button stays disabled until the editor changes again.
        /// </summary>
        void UpdateAuthorisationAssignComment(IAsyncResult result)
        {
            try
            {
                StringResult sr_Result = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}

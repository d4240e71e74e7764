/*
 * Builds a Xamarin.Forms page that lists one staff member's authorisation assignments as a
 * drill-down tree of authorisation groups, and lets the current user authorise them. The
 * constructor lays out a header, a scrolling list and a loading spinner. It then fetches evidence
 * links into the parent AuthorisationsPage, filters DataManager.l_DescendantAssigns to the chosen
 * user and hands that list to DrawStaffAuthorisations. That method renders one row per group (at
 * "Root" or for child groups) or per assignment (inside a group), and tapping a group row pushes a
 * new instance of this page with that group id as the parent. The checkbox, comment and save
 * handlers send stored-procedure calls through DataManager.DataAccess and patch the cached records
 * in l_DescendantAssigns, so pages drawn later show the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using System.Runtime.CompilerServices;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Every row is rebuilt from scratch on each DrawStaffAuthorisations call. Event handlers find
    /// their data again through ClassId strings on the controls and the shared lists on
    /// DataManager, not through per-row fields.
    /// </summary>
    public class StaffAuthorisations : MenuContainerPage
    {
        /// <summary>
        /// Shared app state: colour and font options, session id, the data-access layer and the
        /// cached lists (l_DescendantAssigns, l_MultiAuthGroups, MultiUser) that the handlers in
        /// this class both read and modify.
        /// </summary>
        DataManager DataManager;
        /// <summary>
        /// Vertical list that receives one Grid per row; DrawStaffAuthorisations clears and refills
        /// it.
        /// </summary>
        StackLayoutExtended sl_Authorisations;
        /// <summary>
        /// Owning AuthorisationsPage. Its l_StaffAuthEvidence is overwritten by the constructor's
        /// callback, and it and l_ResourceNeedUpload are read when deciding whether a row gets the
        /// more icon.
        /// </summary>
        AuthorisationsPage s_ParentPage;
        Color c_AlternatingRowColour;
        /// <summary>
        /// Spinner laid over the list cell. While it is visible, row taps do not navigate, so it
        /// also serves as a busy flag during group authorisation calls.
        /// </summary>
        ActivityIndicator ai_Loading;
        /// <summary>
        /// Header caption created fully transparent. It is made opaque only after drawing, once an
        /// assignment-level row exists. It is null when the header was not built.
        /// </summary>
        FontLabel lbl_Authorise;
        FontLabel lbl_Name;
        /// <summary>
        /// Set true by DrawStaffAuthorisations when it draws any assignment-level row. Nothing in
        /// this class sets it back to false.
        /// </summary>
        bool b_ShowHeader;
        /// <summary>
        /// Latest text typed into any manager comment editor, written by ManagerCommentsChanged.
        /// </summary>
        string s_Text;
        Editor ed_TextChanged;
        /// <summary>
        /// Row whose more icon was tapped most recently.
        /// </summary>
        AuthorisationsAssign_View aav_Picked;
        /// <summary>
        /// Per-row flag. It is true when the group row being drawn got an Authorise Group checkbox,
        /// and in that case the "remaining" count label is left off that row.
        /// </summary>
        bool AuthoriseGroupText;
        /// <summary>
        /// Holds "Root" for the top-level view, or the AuthorisationGroupId (as text) whose
        /// contents this page lists. Group filters compare it with ParentGroupId.ToString().
        /// </summary>
        string s_ParentGroupId = "";
        protected override void OnAppearing()
        {
            // Base appearance handling runs only when DataManager flags that the assign list needs
            // refreshing; otherwise appearing does nothing extra here.
            if (DataManager.b_RefreshAppraisalAssignList)
            {
                base.OnAppearing();
            }
        }

        /// <summary>
        /// s_ParentGroup is "Root" or a group id as text. auth_Assign supplies the staff member
        /// (MultiUserId and names), and below root it also supplies the page title. Drawing is
        /// deferred until the evidence call returns.
        /// </summary>
        public StaffAuthorisations(DataManager dataManager, AuthorisationsAssign_View auth_Assign, AuthorisationsPage ParentPage, string s_ParentGroup, int AuthGroupID = 0): base(false)
        {
            s_ParentPage = ParentPage;
            DataManager = dataManager;
            s_ParentGroupId = s_ParentGroup;
            s_ParentGroupId = s_ParentGroup;
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Padding = 0;
            // At root the title is the person's name. Inside a group it is
            // auth_Assign.AuthorisationDescription, taken from the row that was tapped to reach
            // this page.
            this.Title = s_ParentGroup == "Root" ? auth_Assign.Firstname + " " + auth_Assign.Surname : auth_Assign.AuthorisationDescription;

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // Row 0 (auto height) holds the optional header. Row 1 (star) holds both the spinner
            // and the content grid in the same cell, so the spinner sits over the list area.
            Grid g_Main = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            g_Main.Padding = 0;
            g_Main.BackgroundColor = this.DataManager.Options.PageBackground;
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            // The name header appears only below root, where the title shows the group rather than
            // the person. When no header is built, lbl_Name and lbl_Authorise stay null.
            if (this.DataManager.MultiUser != null && s_ParentGroup != "Root")
            {
                Grid g_Header = new Grid
                {
                    HeightRequest = 20,
                    Padding = new Thickness(0, 10, 0, 10),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };

                g_Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The name spans both columns and stays centred across the width. The fixed
                // 52-unit second column holds the Authorise caption at the right edge.
                g_Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52, GridUnitType.Absolute) });
                lbl_Name = new FontLabel()
                { Text = auth_Assign.Firstname + " " + auth_Assign.Surname, FontSize = 14, TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamily };
                lbl_Authorise = new FontLabel()
                { Text = "Authorise", Opacity = 0, FontSize = 11, TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamily};

                g_Header.Children.Add(lbl_Name);
                Grid.SetColumnSpan(lbl_Name, 2);
                g_Header.Children.Add(lbl_Authorise, 1, 0);

                g_Main.Children.Add(g_Header);
            }

            // Inner grid whose only child is the scroller that holds sl_Authorisations.
            Grid g_Content = new Grid { RowSpacing = 0 };

            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


            sl_Authorisations = new Bravatec.Xamarin.Forms.StackLayoutExtended
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            AppraisalScroller ap_Scroller = new AppraisalScroller
            {
                Content = sl_Authorisations,
                Padding = new Thickness(0, 1)
            };

            g_Content.Children.Add(ap_Scroller, 0, 2);

            // Starts visible and running, so the spinner shows from construction until
            // DrawStaffAuthorisations finishes its first pass.
            ai_Loading = new ActivityIndicator()
            {
                Color = this.DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Both children go into row 1. The spinner is added first, so the content grid is
            // layered above it. The list is at opacity 0 until its rows fade in, which keeps the
            // spinner visible meanwhile.
            g_Main.Children.Add(ai_Loading, 0, 1);
            g_Main.Children.Add(g_Content, 0, 1);

            this.Content = g_Main;

            // Evidence links for this staff member are fetched first, and the list is drawn only
            // inside the callback. This means l_StaffAuthEvidence is already filled when each row
            // checks it for the more icon.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param>
            {
                new Param("MultiUserId", auth_Assign.MultiUserId )
            }, res2 =>
            {
                // Stored on the parent page, so every drill-down page opened for this user reads
                // and replaces the same list.
                s_ParentPage.l_StaffAuthEvidence = this.DataManager.DataAccess.GetList<GenericLink>(res2);

                // The callback is handed to the main thread before any filtering and drawing,
                // because both touch views.
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<AuthorisationsAssign_View> l_AuthorisationsList = new List<AuthorisationsAssign_View>();

                    // Keeps only this staff member's assignments from the shared cache. Choosing
                    // which level of groups to show happens in DrawStaffAuthorisations.
                    l_AuthorisationsList = this.DataManager.l_DescendantAssigns.Where(w => w.MultiUserId == auth_Assign.MultiUserId).ToList();


                    DrawStaffAuthorisations(l_AuthorisationsList, s_ParentGroupId);
                });
            });
        }

        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Acts only when the first child of the page's root grid is an
            // AuthorisationsNavButtons, and then forwards the width to its delayed scroll.
            // Otherwise the call does nothing.
            if (((Grid)Content).Children[0] is AuthorisationsNavButtons)
            {
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// Rebuilds sl_Authorisations for the level named by s_Parent from l_AuthorisationsList,
        /// which holds all of one user's assignments. It first builds l_AllAssigns, a mix of real
        /// assignments and synthetic group rows with AuthorisationAssignId 0. It then sorts that
        /// list, renders one Grid per entry, and finally hides the spinner and shows the header
        /// caption if needed.
        /// </summary>
        void DrawStaffAuthorisations(List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent)
        {
            //Rejigs l_AuthorisationsList and works out which Groups have no Assigns that I can view/Authorise/Whatever


            Device.BeginInvokeOnMainThread(() =>
            {
                List<AuthorisationsAssign_View> l_AllAssigns = new List<AuthorisationsAssign_View>();


                // Clearing first stops a redraw from appending to old rows. The list is hidden
                // here and faded back in once every row is built.
                sl_Authorisations.Children.Clear();
                sl_Authorisations.Opacity = 0;

                if (s_Parent == "Root")
                {
                    // At root each assignment is reduced to its top-level group, so the page shows
                    // one row per top-level group that holds any of this user's assignments.
                    foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
                    {
                        //Check if group has no parent..? check if if there are any other auths of this grouptype

                        if (DataManager.l_MultiAuthGroups.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId == 0) == 1)
                        {
                            // The group is top-level, matching exactly one group with
                            // ParentGroupId 0. The first assignment seen for the group becomes the
                            // row itself, and later assignments in the same group are skipped.
                            if (l_AllAssigns.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
                            {
                                l_AllAssigns.Add(av);
                            }
                        }
                        else
                        {
                            // Otherwise the code climbs parent links up to the top-level group.
                            // Example: for an assignment in group 9, where 9's parent is 7 and 7's
                            // parent is 5 with parent 0, the walk ends at group 5. Single needs
                            // each ParentGroupId to match exactly one group, and the loop ends
                            // only when the chain reaches 0.
                            AuthorisationGroups ag_Root = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId);
                            // An assignment whose group is missing from l_MultiAuthGroups adds no
                            // row.
                            if (ag_Root != null)
                            {
                                while (ag_Root.ParentGroupId != 0)
                                {
                                    ag_Root = DataManager.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == ag_Root.ParentGroupId);
                                }

                                // Only one synthetic row is added per top-level group, however
                                // many nested assignments lead to it.
                                if (l_AllAssigns.Count(c => c.AuthorisationGroupId == ag_Root.AuthorisationGroupId) == 0)
                                {

                                    // In this synthetic row, AuthorisationAssignId 0 marks a group
                                    // rather than an assignment. The user fields carry the
                                    // MultiUserId that the drill-down page needs when the row is
                                    // tapped.
                                    l_AllAssigns.Add(new AuthorisationsAssign_View()
                                    {
                                        AuthorisationAssignId = 0,
                                        AuthorisationGroupId = int.Parse(ag_Root.AuthorisationGroupId.ToString()),
                                        AuthorisationGroup = ag_Root.Description,
                                        MultiUserId = av.MultiUserId,
                                        Firstname = av.Firstname,
                                        Surname = av.Surname
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Adds groups that I do not have authorisations for. eg I want to see if all the AuthGroups are done within the parent
                    foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId.ToString() == s_ParentGroupId))
                    {
                        // First pass below root: one synthetic row for each direct child group of
                        // s_ParentGroupId. A row is added only when the user has assignments
                        // directly in that child, or the child has subgroups of its own. An empty
                        // leaf group gets no row.
                        if (l_AllAssigns.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) == 0)
                        {
                            //Only add a dummy if there is a nest Otherwise they wont be able to see it

                            if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) > 0 || DataManager.l_MultiAuthGroups.Count(c => c.ParentGroupId == ag.AuthorisationGroupId) > 0)
                            {
                                // User details come from the first entry of l_AuthorisationsList,
                                // because every entry belongs to the same MultiUserId.
                                l_AllAssigns.Add(new AuthorisationsAssign_View()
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


                    // Second pass. Assignments that sit directly in the current group become
                    // individual rows. Assignments in a direct child group add that child's row
                    // unless the first pass already did. Assignments deeper down are reached only
                    // by tapping through the child rows.
                    foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
                    {
                        //This is doing what I did above. Find null groups, but only in the current group
                        if (av.AuthorisationGroupId.ToString() == s_ParentGroupId)
                        {
                            // Real assignment row. It is drawn with its checkbox, comment controls
                            // and authorised-by text.
                            l_AllAssigns.Add(av);
                        }
                        else if (DataManager.l_MultiAuthGroups.Count(c =>
                                     c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId.ToString() ==
                                     s_ParentGroupId) == 1)
                        {
                            // Reached only after the Count == 1 check above, so Single finds
                            // exactly that child group. Its DisplayOrder is used for sorting the
                            // synthetic row.
                            AuthorisationGroups ag_Parent = DataManager.l_MultiAuthGroups.Single(s =>
                                s.AuthorisationGroupId == av.AuthorisationGroupId && s.ParentGroupId.ToString() ==
                                s_ParentGroupId);

                            // Deduplicates by group id, so a child group with several assignments,
                            // or one already added by the first pass, appears once.
                            if (l_AllAssigns.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
                            {
                                l_AllAssigns.Add(new AuthorisationsAssign_View()
                                {
                                    AuthorisationAssignId = 0,
                                    AuthorisationGroupId = Convert.ToInt32(av.AuthorisationGroupId),
                                    AuthorisationGroup = av.AuthorisationGroup,
                                    GroupDisplayOrder = ag_Parent.DisplayOrder,
                                    MultiUserId = av.MultiUserId,
                                    Firstname = av.Firstname,
                                    Surname = av.Surname
                                });
                            }
                        }
                    }
                }



                // Entries with AllowComments 99 are moved to the end. The sort below is stable,
                // because OrderByDescending and ThenBy keep input order on ties. So this move only
                // decides their place among entries that share both GroupDisplayOrder and
                // AuthorisationGroup.
                foreach (AuthorisationsAssign_View aav in l_AllAssigns.ToList().Where(w => w.AllowComments == 99).ToList())
                {


                    l_AllAssigns.Remove(aav);
                    l_AllAssigns.Insert(l_AllAssigns.Count, aav);
                }

                // Rows with a higher GroupDisplayOrder come first, then rows are ordered
                // alphabetically by group name. In each Grid, column 0 is a 10-unit gutter and
                // column 1 (star) holds the text stack, followed by an optional icon column and
                // the action columns.
                foreach (AuthorisationsAssign_View av in l_AllAssigns.OrderByDescending(o => o.GroupDisplayOrder).ThenBy(t => t.AuthorisationGroup))
                {
                    Grid g_App = new Grid();
                    g_App.BackgroundColor = Color.White;
                    g_App.ColumnSpacing = 6;
                    g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    // A row is a group row when at root or when AuthorisationId is 0, and its
                    // ClassId is "AG" plus the group id. Otherwise it is an assignment row whose
                    // ClassId is the assignment id, and drawing it sets b_ShowHeader.
                    if (s_Parent == "Root" || av.AuthorisationId == 0)
                    {
                        g_App.ClassId = "AG" + av.AuthorisationGroupId;
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
                    }
                    else
                    {
                        b_ShowHeader = true;
                        g_App.ClassId = av.AuthorisationAssignId.ToString();
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
                    }
                    g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    // The more icon is added only to non-root rows that have resources awaiting
                    // upload for their AuthorisationId and at least one evidence link created by
                    // the assignee for this assignment.
                    if (s_Parent != "Root" && s_ParentPage.l_ResourceNeedUpload.Count(c => c.Parent_Id == av.AuthorisationId) > 0 &&
                        s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == av.MultiUserId && c.Object_Id == av.AuthorisationAssignId) > 0
                        )
                    {
                        // When this column exists it is column 2, and it pushes every later action
                        // column one place to the right.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });

                        Image img_More = new Image
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
                            WidthRequest = 25
                        };

                        g_App.Children.Add(img_More, 2, 0); ;

                        // On tap the sheet offers Open Resource when resource config exists for
                        // the authorisation, and Show Evidence when matching evidence links exist.
                        // With neither option, nothing is shown.
                        img_More.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                                        {
                                            List<string> l_Options = new List<string>();

                                            if (DataManager.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == av.AuthorisationId) > 0)
                                            {
                                                l_Options.Add("Open Resource");
                                            }

                                            if (s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == av.MultiUserId && c.Object_Id == av.AuthorisationAssignId) > 0)
                                            {
                                                l_Options.Add("Show Evidence");
                                            }

                                            // Remembers the tapped row in aav_Picked before the
                                            // sheet opens.
                                            aav_Picked = av;

                                            Device.BeginInvokeOnMainThread(async () =>
                                                  {
                                                      if (l_Options.Count > 0)
                                                      {
                                                          // DisplayActionSheet returns the label of the
                                                          // pressed button. Only the two option labels lead
                                                          // anywhere, and any other result, such as Cancel,
                                                          // leaves the page as it is.
                                                          string result = await global::Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(
                                                              "Select Action", "Cancel", null, l_Options.ToArray());



                                                          switch (result)
                                                          {
                                                              case "Open Resource":
                                                                  // Opens the resources page for this assignment with
                                                                  // no evidence list.
                                                                  await Navigation.PushAsync(new AuthorisationsResources(DataManager, av, null));
                                                                  break;


                                                              // Passes only the evidence links whose Object_Id is
                                                              // this assignment, along with the true flag.
                                                              case "Show Evidence":
                                                                  //Find the Generic Links                                    
                                                                  await Navigation.PushAsync(new AuthorisationsResources(DataManager, av, s_ParentPage.l_StaffAuthEvidence.Where(w => w.Object_Id == av.AuthorisationAssignId).ToList(), true));
                                                                  break;
                                                          }
                                                      }

                                                  });
                                        }) });
                    }
                    //Add header
                    AuthorisationGroups ag = null;

                    // Here ag is set only when the row's group is marked Expired == 1. A non-null
                    // value disables the checkboxes created below.
                    if (DataManager?.l_MultiAuthGroups != null)
                    {
                        ag = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId && f.Expired == 1);
                    }

                    // Assignment row: a status label and an approval checkbox, plus a comment icon
                    // when comments are allowed.
                    if (s_Parent != "Root" && av.AuthorisationId != 0)
                    {
                        //Add channel to sign off

                        FontLabel fl_AuthorisedBy = new FontLabel()
                        {
                            FontSize = 11,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamilyLight
                        };

                        // The label reads "Authorised by" plus the assignee's first name when
                        // SelfAuthDate is set, and "N/A" when NA is 1. Otherwise it stays empty.
                        if (av.SelfAuthDate.HasValue)
                        {
                            fl_AuthorisedBy.Text = "Authorised by " + av.Firstname;
                        }
                        else if (av.NA.HasValue && av.NA == 1)
                        {
                            fl_AuthorisedBy.Text = "N/A";
                        }


                        // The ClassId carries the assignment id so ManagerAuthToggled can find the
                        // cached record again.
                        Checkbox cb_ManagerApprove = new Checkbox
                        {
                            ClassId = av.AuthorisationAssignId.ToString(),
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 35
                        };

                        if (ag != null)
                        {
                            cb_ManagerApprove.IsEnabled = false;
                        }

                        // Authorised rows start ticked and locked. IsChecked is set before the
                        // handler is attached, so drawing the row sends no server call.
                        if (av.AuthorisedDate.HasValue)
                        {
                            cb_ManagerApprove.IsChecked = true;
                            cb_ManagerApprove.IsEnabled = false;
                        }

                        cb_ManagerApprove.OnCheckChanged += ManagerAuthToggled;

                        // Rows that allow comments (AllowComments set and not 99) use three action
                        // columns, others use two. Example with the more icon: columns 10, *, 25,
                        // 40, 70, 40 put the comment icon at 3, the label at 4 and the checkbox at
                        // 5. Without the icon the same controls sit at 2, 3 and 4.
                        if (av.AllowComments.HasValue && av.AllowComments.Value != 99)
                        {
                            g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }); //comment
                            g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) }); //Auth
                            g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }); //Box



                            CachedImageExtended ce_Comment = new CachedImageExtended
                            {
                                ClassId = av.AuthorisationAssignId.ToString(),
                                HorizontalOptions = LayoutOptions.Center,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.AuthComment.png"),
                                WidthRequest = 30,
                                HeightRequest = 30,
                            };

                            // Count - 3 is the first of the three action columns, whether or not
                            // the more icon column exists.
                            g_App.Children.Add(ce_Comment, g_App.ColumnDefinitions.Count - 3, 0);

                            ce_Comment.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(x =>
                                                    {
                                                        // Flips the visibility of every child in the row's
                                                        // text stack that has no AutomationId. The name and
                                                        // authorised-by labels carry AutomationId "ShowAll",
                                                        // so they stay put while comment labels, the editor
                                                        // and the Save button toggle. The stack is added to
                                                        // the row further down, before any tap can occur.
                                                        foreach (View v in ((StackLayout)g_App.Children.FirstOrDefault(f => f is StackLayout)).Children)
                                                        {
                                                            if (v.AutomationId == null)
                                                            {
                                                                v.IsVisible = !v.IsVisible;
                                                            }
                                                        }
                                                    })
                            });

                        }
                        else
                        {
                            g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) }); //nocomment
                            g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }); //nobox
                        }

                        // The status label and checkbox always take the last two columns.
                        g_App.Children.Add(fl_AuthorisedBy, g_App.ColumnDefinitions.Count - 2, 0);
                        g_App.Children.Add(cb_ManagerApprove, g_App.ColumnDefinitions.Count - 1, 0);

                    }
                    else
                    {
                        // Group rows always get two action columns, used either by the Authorise
                        // Group controls or spanned by the remaining-count label.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });


                        AuthoriseGroupText = false;

                        // Group authorising is switched on by a multi-level config entry with key
                        // 143 and value "1". Only synthetic rows whose group directly holds some
                        // of the user's assignments get the checkbox.
                        if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 143 && c.Value == "1") > 0)
                        {
                            if (av.AuthorisationAssignId == 0 && l_AuthorisationsList.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) > 0)
                            {
                                AuthoriseGroupText = true;
                                FontLabel fl_Authorise = new FontLabel()
                                {
                                    FontSize = 11,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    TextColor = DataManager.Options.DarkText,
                                    Text = "Authorise Group",
                                    FontFamily = DataManager.Options.TextFamily

                                };

                                // Its ClassId holds the group id, which the handler parses back.
                                Checkbox cb_GroupAuthorised = new Checkbox
                                {
                                    ClassId = av.AuthorisationGroupId.ToString(),
                                    VerticalOptions = LayoutOptions.Center,
                                    WidthRequest = 40
                                };

                                if (ag != null)
                                {
                                    cb_GroupAuthorised.IsEnabled = false;
                                }

                                g_App.Children.Add(fl_Authorise, g_App.ColumnDefinitions.Count - 2, 0);
                                g_App.Children.Add(cb_GroupAuthorised, g_App.ColumnDefinitions.Count - 1, 0);


                                //Check if all group assigns authorised, tick if theyre are
                                if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) ==
                                    l_AuthorisationsList.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.AuthorisedDate.HasValue))
                                {
                                    // The checkbox starts ticked when every direct assignment in
                                    // the group is authorised. It is set before the handler is
                                    // attached, so it sends nothing.
                                    cb_GroupAuthorised.IsChecked = true;
                                }


                                cb_GroupAuthorised.OnCheckChanged += (sender, e) =>
                                {

                                    Checkbox cb_Sender = (Checkbox)sender;
                                    int i_GroupId = 0;
                                    // Recovers the group id from ClassId. If the text cannot be
                                    // parsed, the id stays 0.
                                    int.TryParse(cb_Sender.ClassId, out i_GroupId);

                                    //Get all Assignments in this group
                                    List<AuthorisationsAssign_View> l_GroupAssigns = l_AuthorisationsList.Where(w => w.AuthorisationGroupId == i_GroupId).ToList();

                                    List<int> l_GroupAssignIds = l_GroupAssigns.Select(s => s.AuthorisationAssignId).ToList();

                                    bool b_Unauthorise = false;

                                    // Unticking removes authorisation from every direct assignment
                                    // in the group. Ticking authorises all of them, including ones
                                    // already authorised.
                                    if (!cb_Sender.IsChecked)
                                    {
                                        b_Unauthorise = true;
                                    }

                                    // Showing the spinner also blocks row navigation until the
                                    // callback hides it again.
                                    ai_Loading.IsVisible = true;
                                    ai_Loading.IsRunning = true;

                                    // Every direct assignment id of the group is sent as a single
                                    // idlist parameter, together with the current user's id and
                                    // the unauthorise flag.
                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ManagerAuthorisation_Multiple", new List<Param>
                                                                {
                                                                    new Param("AuthorisationAssignIds", "idlist", l_GroupAssigns.Select(s => (object) s.AuthorisationAssignId).ToArray(), "Input" ),
                                                                    new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId),
                                                                    new Param("Unauthorise", b_Unauthorise),
                                        }, ar =>
                                        {
                                            try
                                            {
                                            // The result is read inside try. If reading it throws,
                                            // the cache is not patched, but the spinner is still
                                            // hidden afterwards.
                                            StringResult sr = DataManager.DataAccess.GetObject<StringResult>(ar);

                                            // Mirrors the server change in the shared cache so the
                                            // next page drawn for this user reflects it. Rows
                                            // already on screen are not redrawn.
                                            foreach (AuthorisationsAssign_View aavs in l_GroupAssigns)
                                            {
                                                if (!b_Unauthorise)
                                                {
                                                    DataManager.l_DescendantAssigns.FirstOrDefault(f =>
                                                        f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedDate = DateTime.Now;

                                                    DataManager.l_DescendantAssigns.FirstOrDefault(f =>
                                                        f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedById = DataManager.MultiUser.MultiUserId;

                                                }
                                                else
                                                {
                                                    DataManager.l_DescendantAssigns.FirstOrDefault(f =>
                                                       f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedDate = null;

                                                    DataManager.l_DescendantAssigns.FirstOrDefault(f =>
                                                       f.AuthorisationAssignId == aavs.AuthorisationAssignId).AuthorisedById = null;
                                                }
                                            }

                                            }
                                            catch (Exception r)
                                            {
                                                DataManager.GenericFaultHandling(r);
                                            }

                                            // Runs after the try/catch on both success and
                                            // failure. It is marshalled to the main thread because
                                            // it changes views.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ai_Loading.IsVisible = false;
                                                ai_Loading.IsRunning = false;
                                            });

                                        });

                                };

                            }
                        }


                        //Show how many left in top right of group
                        int iLeft = 0;

                        // ag is reused, this time without the Expired filter, to count what is
                        // left.
                        ag = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId);

                        if (s_Parent == "Root" || av.AuthorisationId == 0)
                        {
                            if (ag != null)
                            {
                                // Counts unauthorised assignments in the group itself and then,
                                // breadth-first, in every descendant group. Example: group 5 has 2
                                // unauthorised, its child 7 has 1 and grandchild 9 has 3, giving
                                // "6 remaining". The loop ends only if the parent links contain no
                                // cycle.
                                iLeft = l_AuthorisationsList.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.AuthorisedDate == null);

                                List<AuthorisationGroups> l_PendingGroups = new List<AuthorisationGroups> { ag };
                                while (l_PendingGroups.Count != 0)
                                {
                                    ag = l_PendingGroups[0];
                                    l_PendingGroups.RemoveAt(0);
                                    foreach (AuthorisationGroups ag_Nest in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId == ag.AuthorisationGroupId).ToList())
                                    {
                                        //Queue every group down so all nested branches are counted

                                        if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.AuthorisedDate == null) > 0)
                                        {
                                            //Add what is left in this group
                                            iLeft = iLeft + l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.AuthorisedDate == null);
                                        }

                                        // Every child is queued even when nothing is left in it,
                                        // so deeper branches are still counted.
                                        l_PendingGroups.Add(ag_Nest);

                                    }
                                }

                                // Only rows without the Authorise Group controls get the count,
                                // because those controls occupy the same columns.
                                if (!AuthoriseGroupText)
                                {
                                    // Spans from column 1 up to the last column (the right edge
                                    // argument is exclusive), and is aligned to the end so it sits
                                    // at the row's right.
                                    g_App.Children.Add(
                                        new FontLabel()
                                        {
                                            HorizontalOptions = LayoutOptions.End,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            Text = iLeft + " remaining",
                                            Margin = new Thickness(0, 0, 5, 0),
                                            FontFamily = DataManager.Options.TextFamilyLight,
                                            FontSize = 11
                                        }, 1, g_App.ColumnDefinitions.Count, 0, 1);
                                }

                            }
                        }
                    }

                    //Ok, add what we need;

                    StackLayout sl = new StackLayoutExtended();
                    // Padding is 15 by default. It shrinks to 10 for assignment rows that have
                    // AuthorisedById but no AuthorisedDate.
                    sl.Padding = new Thickness(0, 15);
                    sl.Orientation = StackOrientation.Vertical;

                    if (s_Parent != "Root" && av.AuthorisationId != 0)
                    {
                        if (av.AuthorisedById.HasValue && !av.AuthorisedDate.HasValue)
                        {
                            sl.Padding = new Thickness(0, 10);
                        }
                    }


                    // AutomationId "ShowAll" keeps this label out of the comment icon's visibility
                    // toggle.
                    FontLabel lbl_Name = new FontLabel()
                    {
                        AutomationId = "ShowAll",
                        FontSize = 14,
                        TextColor = DataManager.Options.DarkText,
                        HorizontalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.WordWrap,
                        FontAttributes = FontAttributes.None,
                        FontFamily = DataManager.Options.TextFamilyBold

                    };

                    // Group and synthetic rows show the group name, while assignment rows show the
                    // assignment's description.
                    if (s_Parent == "Root" || av.AuthorisationId == 0)
                    {
                        //Name is group name

                        lbl_Name.Text = av.AuthorisationGroup.ConvertUnicode();
                    }
                    else
                    {
                        //Name is module name

                        lbl_Name.Text = av.AuthorisationDescription.ConvertUnicode();
                    }
                    sl.Children.Add(lbl_Name);

                    if (s_Parent != "Root" && av.AuthorisationId != 0)
                    {
                        if (av.AllowComments != null)
                        {
                            // s_Comments starts with the assignee's name and gains their employee
                            // comment; s_EmpComments holds the commentor's line.
                            string s_Comments = av.Firstname + " " + av.Surname + ": ";
                            string s_EmpComments = "";

                            switch (av.AllowComments)
                            {
                                // Option 1 builds the commentor's line, "Commentor: text -
                                // dd/MM/yyyy". Option 2 appends the assignee's own comments after
                                // their name, and option 3 builds both. The / in the date pattern
                                // becomes the current culture's date separator.
                                case 1:

                                    if (!string.IsNullOrWhiteSpace(av.Comments))
                                    {
                                        s_EmpComments = av.Commentor + ": " + av.Comments.ConvertUnicode();
                                    }

                                    if (av.CommentDate.HasValue)
                                    {
                                        s_EmpComments += " - " + av.CommentDate.Value.ToString("dd/MM/yyyy");
                                    }
                                    break;

                                case 2:

                                    if (!string.IsNullOrWhiteSpace(av.EmployeeComments))
                                    {
                                        s_Comments += av.EmployeeComments.ConvertUnicode();
                                    }
                                    break;

                                case 3:

                                    if (!string.IsNullOrWhiteSpace(av.EmployeeComments))
                                    {
                                        s_Comments += av.EmployeeComments.ConvertUnicode();
                                    }
                                    s_EmpComments = av.Commentor + ": " + av.Comments.ConvertUnicode();

                                    if (av.CommentDate.HasValue)
                                    {
                                        s_EmpComments += " - " + av.CommentDate.Value.ToString("dd/MM/yyyy");
                                    }
                                    break;
                                // Value 99 produces no comment text. Neither option set below
                                // contains 99, so no comment controls are added for it.
                                case 99:

                                    bool b_AllDone = true;
                                    //Check if there is still comments to be authorised;
                                    foreach (AuthorisationsAssign_View aav2 in l_AllAssigns.Where(w => w.AuthorisationGroupId == av.AuthorisationGroupId && w != av))
                                    {
                                        if (!aav2.AuthorisedById.HasValue || aav2.AuthorisedById.HasValue && aav2.AuthorisedById.Value == 0)
                                        {
                                            b_AllDone = false;
                                        }
                                    }

                                    break;
                            }


                            // Once authorised, comments are shown only as read-only labels, hidden
                            // until the comment icon is tapped.
                            if (av.AuthorisedDate != null)
                            {
                                if (new[] { 2, 3 }.Contains(av.AllowComments.Value))
                                {
                                    FontLabel fl_Comment = new FontLabel()
                                    {
                                        IsVisible = false,
                                        Text = "Comments: " + s_Comments.ConvertUnicode(),
                                        FontSize = 12,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.Start,
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        FontFamily = DataManager.Options.TextFamilyLight
                                    };

                                    sl.Children.Add(fl_Comment);
                                }

                                if (new[] { 1, 3 }.Contains(av.AllowComments.Value))
                                {
                                    FontLabel fl_Comment = new FontLabel()
                                    {
                                        IsVisible = false,
                                        Text = s_EmpComments.ConvertUnicode(),
                                        FontSize = 12,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.Start,
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        FontFamily = DataManager.Options.TextFamilyLight
                                    };

                                    sl.Children.Add(fl_Comment);
                                }

                            }
                            else
                            {

                                // Before authorisation, and only when the viewer is not the
                                // assignee, the assignee's comment appears as a read-only label.
                                // Option 1 or 3 also adds an editable comment with a Save button.
                                if (new[] { 2, 3 }.Contains(av.AllowComments.Value) && av.MultiUserId != DataManager.MultiUser.MultiUserId)
                                {
                                    FontLabel fl_Comment = new FontLabel()
                                    {
                                        IsVisible = false,
                                        IsEnabled = false,
                                        ClassId = "Emp" + av.AuthorisationAssignId,
                                        Text = s_Comments.ConvertUnicode(),
                                        FontSize = 13,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        FontFamily = DataManager.Options.TextFamilyLight
                                    };

                                    sl.Children.Add(fl_Comment);
                                }


                                if (new[] { 1, 3 }.Contains(av.AllowComments.Value) && av.MultiUserId != DataManager.MultiUser.MultiUserId)
                                {
                                    // The editor shares its ClassId (the assignment id) with the
                                    // Save button, so each can be found from the other within the
                                    // same stack.
                                    EditorAutoHeight ed_Comments = new EditorAutoHeight()
                                    {
                                        IsVisible = false,
                                        ClassId = av.AuthorisationAssignId.ToString(),
                                        Text = av.Comments.ConvertUnicode(),
                                        FontSize = 13,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        BackgroundColor = Color.FromHex("F4F4F4")
                                    };

                                    sl.Children.Add(ed_Comments);

                                    // Any edit enables the Save button that matches this editor.
                                    ed_Comments.TextChanged += ManagerCommentsChanged;

                                    // Starts disabled and stays disabled until
                                    // ManagerCommentsChanged enables it.
                                    Button btn_Save = new Button
                                    {
                                        IsVisible = false,
                                        IsEnabled = false,
                                        Text = "Save",
                                        ClassId = av.AuthorisationAssignId.ToString(),
                                        FontSize = DataManager.Options.PrimaryTextSize,
                                        HeightRequest = 40,
                                        FontFamily = DataManager.Options.TextFamily,
                                        BackgroundColor = DataManager.Options.ButtonBackground,
                                        TextColor = DataManager.Options.ButtonText,
                                        FontAttributes = FontAttributes.Bold,
                                        CornerRadius = 0,
                                        HorizontalOptions = LayoutOptions.FillAndExpand
                                    };

                                    sl.Children.Add(btn_Save);

                                    btn_Save.Clicked += (sender, e) =>
                                    {
                                        Button btn = (Button)sender;

                                        StackLayoutExtended sl_Parent = (StackLayoutExtended)btn.Parent;
                                        // Finds the cached assignment and this stack's editor
                                        // through the button's ClassId. Single requires exactly
                                        // one cached record with that id.
                                        AuthorisationsAssign_View aa_Text = DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == btn.ClassId);

                                        EditorAutoHeight ed_Text = (EditorAutoHeight)sl_Parent.Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == btn.ClassId);

                                        // Stays disabled until the next edit re-enables it, so one
                                        // click sends one update.
                                        btn.IsEnabled = false;
                                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAuthorisationAssignComment", new List<Param>
                                            {
                                                new Param("AuthorisationAssignId", aa_Text.AuthorisationAssignId),
                                                new Param("Comment", ed_Text.Text ),
                                            }, UpdateAuthorisationAssignComment);

                                        // The cache is updated straight away, without waiting for
                                        // UpdateAuthorisationAssignComment to read the server
                                        // reply.
                                        AuthorisationsAssign_View aav = DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Text.AuthorisationAssignId);

                                        if (aav != null)
                                        {
                                            aav.Comments = ed_Text.Text;
                                        }
                                    };
                                }
                            }
                        }

                        // Shows the authoriser's name whenever AuthorisedById is set, with the
                        // date appended only if AuthorisedDate is also present.
                        if (av.AuthorisedById.HasValue && s_Parent != "Root" && av.AuthorisationId != 0)
                        {
                            FontLabel fl_Authorised = new FontLabel()
                            {
                                AutomationId = "ShowAll",
                                Text = "Authorised by " + av.AuthoriserFirstname + " " + av.AuthoriserSurname + (av.AuthorisedDate.HasValue ? " - " + av.AuthorisedDate.Value.ToString("dd/MM/yyyy") : ""),
                                FontSize = 12,
                                TextColor = DataManager.Options.DarkText,
                                HorizontalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.WordWrap,
                                FontFamily = DataManager.Options.TextFamilyLight
                            };

                            sl.Children.Add(fl_Authorised);

                        }
                    }




                    // The text stack goes in column 1, the star column between the gutter and any
                    // action columns.
                    g_App.Children.Add(sl, 1, 0);

                    sl_Authorisations.Children.Add(g_App);

                    // A tap dims the row and fades it back as feedback. Navigation happens only
                    // for group rows, and only while the spinner is hidden.
                    g_App.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(x =>
                        {
                            g_App.Opacity = 0.5;
                            g_App.FadeTo(1, 250);
                            if (!ai_Loading.IsVisible)
                            {
                                if (s_Parent == "Root" || av.AuthorisationId == 0)
                                {
                                    // Drills down by pushing this same page with the row's group
                                    // id as the new parent. Its constructor fetches evidence and
                                    // filters assignments again.
                                    Navigation.PushAsync(new StaffAuthorisations(DataManager, av, s_ParentPage, av.AuthorisationGroupId.ToString(), 0));
                                }
                            }
                        })
                    });
                }

                sl_Authorisations.FadeTo(1, 250);
                // Reveals the header caption when an assignment row was drawn; the name label
                // keeps its two-column span.
                if (b_ShowHeader)
                {
                    lbl_Authorise.Opacity = 1;
                    Grid.SetColumnSpan(lbl_Name, 2);
                }


                // Ends the loading state after the first draw, which also allows row taps to
                // navigate.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;


            });
        }

        /// <summary>
        /// Handles an assignment checkbox. It finds the cached record through the checkbox's
        /// ClassId and calls ManagerAuthorisation or CancelManagerAuthorisation with the current
        /// user's id. It then patches the cached record at once rather than waiting for
        /// ManagerAuthorisationCompleted.
        /// </summary>
        private void ManagerAuthToggled(object sender, EventArgs e)
        {
            Checkbox sw = (Checkbox)sender;

            // The checkbox's parent is the row Grid built in DrawStaffAuthorisations.
            Grid g_Main = (Grid)sw.Parent;

            // Single requires exactly one cached assignment whose id text equals the checkbox's
            // ClassId.
            AuthorisationsAssign_View aa_Toggled = this.DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId);

            if (aa_Toggled.AllowComments.HasValue && new[] { 1, 3 }.Contains(aa_Toggled.AllowComments.Value))
            {
                //Has an Employee comment box to go with
                string s_Comments = ((EditorAutoHeight)((StackLayoutExtended)g_Main.Children.FirstOrDefault(f => f is StackLayoutExtended))
                    .Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == sw.ClassId))?.Text;
            }


            // The checkbox state after the change chooses between authorise and cancel.
            if (sw.IsChecked)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ManagerAuthorisation", new List<Param>
                {
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId ),
                    new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId)
                }, ManagerAuthorisationCompleted);
            }
            else
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CancelManagerAuthorisation", new List<Param>
                {
                    new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                    new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId)
                }, ManagerAuthorisationCompleted);
            }


            // Copies the current user as authoriser into the cache when ticked and clears the four
            // fields when unticked, so later drawings show the new state.
            AuthorisationsAssign_View aad = DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

            if (aad != null)
            {
                if (sw.IsChecked)
                {
                    aad.AuthorisedDate = DateTime.Now;
                    aad.AuthorisedById = DataManager.MultiUser.MultiUserId;
                    aad.AuthoriserFirstname = DataManager.MultiUser.Firstname;
                    aad.AuthoriserSurname = DataManager.MultiUser.Surname;
                }
                else
                {
                    aad.AuthorisedDate = null;
                    aad.AuthorisedById = null;
                    aad.AuthoriserFirstname = null;
                    aad.AuthoriserSurname = null;
                }
            }

        }



        /// <summary>
        /// Callback for both authorise and cancel calls. It reads the result, and any exception
        /// raised while reading goes to GenericFaultHandling. The cached record already patched by
        /// ManagerAuthToggled is left as it is.
        /// </summary>
        private void ManagerAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception r)
            {
                DataManager.GenericFaultHandling(r);
            }
        }


        /// <summary>
        /// Stores the editor's latest text in s_Text. It then enables the Save button in the same
        /// stack whose ClassId matches the editor's, which is the button for the same assignment.
        /// </summary>
        private void ManagerCommentsChanged(object sender, TextChangedEventArgs e)
        {
            Editor ed_Sender = (Editor)sender;

            StackLayoutExtended sl = (StackLayoutExtended)ed_Sender.Parent;

            s_Text = ed_Sender.Text;

            Button btn_Save = (Button)sl.Children.FirstOrDefault(f => f is Button && f.ClassId == ed_Sender.ClassId);
            btn_Save.IsEnabled = true; ;
        }


        /// <summary>
        /// Callback for the comment save. It reads the result, and any exception goes to
        /// GenericFaultHandling. The cached comment already set by the Save handler is not rolled
        /// back.
        /// </summary>
        private void UpdateAuthorisationAssignComment(IAsyncResult result)
        {
            try
            {
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception r)
            {
                DataManager.GenericFaultHandling(r);
            }
        }
    }
}

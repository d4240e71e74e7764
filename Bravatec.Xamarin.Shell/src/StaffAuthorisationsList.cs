/*
 * Shows the logged-in multi-user's staff descendants as a list with one tappable row per person,
 * and a tap opens that person's authorisations. The constructor builds the layout and then starts
 * a chain of asynchronous procedure calls. First the descendant assigns are fetched, then the
 * excluded-group configuration. Only after both return are the rows filtered, reduced to one per
 * staff member and drawn on the main thread. Fetched lists are stored on the shared DataManager,
 * and without a multi-user the page shows its empty message and makes no calls.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

/*
 * This page displays staff authorisations
 * within the graphical menu system
 */

namespace Bravatec.Xamarin.Shell
{
    public class StaffAuthorisationsList : MenuContainerPage
    {
        DataManager DataManager;
        FontLabel lbl_NoStaffAuthorisationsMsg;
        /// <summary>
        /// Parent page handed to the navigation buttons and to every StaffAuthorisations page
        /// pushed from a row tap.
        /// </summary>
        AuthorisationsPage s_ParentPage;

        StackLayout sl_Authorisations;
        ActivityIndicator ai_Loading;

        /// <summary>
        /// Holds one assign per staff member, filled in GetExcludedGroupsCompleted and passed to
        /// DrawStaffAuthorisations.
        /// </summary>
        internal List<AuthorisationsAssign_View> l_StaffDescendants = new List<AuthorisationsAssign_View>();

        public StaffAuthorisationsList(DataManager dataManager, AuthorisationsPage ParentPage) : base(false)
        {
            DataManager = dataManager;
            s_ParentPage = ParentPage;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            Grid g = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };

            // Row 0 sizes to the navigation buttons, and row 1 takes the rest of the height for
            // the list, spinner and empty message.
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            if (DataManager.MultiUser != null)
            {
                // Added without a row index, so it lands in row 0; because it is added only here,
                // it is Children[0] only when a multi-user exists.
                g.Children.Add(new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations));
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid auths = new Grid
            {
                RowSpacing = 0
            };

            auths.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            auths.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid grd_Headers = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };

            grd_Headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            sl_Authorisations = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };

            ScrollView sv_Members = new ScrollView
            {
                Padding = new Thickness(0, 1),
                Content = sl_Authorisations
            };

            auths.Children.Add(sv_Members, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The spinner, the scrolling list and the empty message all occupy row 1 on top of
            // each other, and their IsVisible flags decide which one shows.
            g.Children.Add(ai_Loading, 0, 1);
            g.Children.Add(auths, 0, 1);

            lbl_NoStaffAuthorisationsMsg = new FontLabel
            {
                Text = "No Staff Authorisations",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = DataManager.Options.TextFamilyBold
            };

            g.Children.Add(lbl_NoStaffAuthorisationsMsg, 0, 1);

            Content = g;

            // load staff
            if (DataManager.MultiUser == null)
            {
                // No descendant data can be requested without a multi-user, so the spinner stops
                // at once and the empty message is shown.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                lbl_NoStaffAuthorisationsMsg.IsVisible = true;
                return;
            }

            // Depth 4 is used when no entry for key 303 exists; LastOrDefault means the last
            // matching entry wins when there are several.
            int MaxAuthDepth = 4;
            var MaxAuthConfig = dataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 303);

            if (MaxAuthConfig != null)
            {
                int.TryParse(MaxAuthConfig.Value, out MaxAuthDepth);
            }

            // Passes MaxAuthDepth as the Levels argument; the reply goes to
            // GetDescendantsAuthorisationsCompleted, which starts the rest of the list chain.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Direct_Descendant_Authorisation_Assigns", new List<Param>{
                                                                    new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                                                                    new Param("Levels",MaxAuthDepth)
                                                                }, GetDescendantsAuthorisationsCompleted);

            // Groups and authorisations are fetched only while DataManager.l_MultiAuths is empty,
            // so once a non-empty list is cached, later instances skip this chain.
            if (DataManager.l_MultiAuths.Count == 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId", new List<Param>
                {
                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId),
                    new Param("Expired",true)
                }, GetAuthorisationGroupsCompleted);
            }
        }

        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // When there is no multi-user the first child is the activity indicator, not the nav
            // buttons, so the type check avoids a bad cast.
            if (((Grid)Content).Children[0] is AuthorisationsNavButtons)
            {
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        void GetAuthorisationGroupsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);

                // Authorisations are requested only after the groups are stored, so
                // l_MultiAuthGroups is set before l_MultiAuths.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsByMultiId", new List<Param>
                {
                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                }, GetAuthorisationsCompleted);
            }
            catch (Exception ex)
            {
                // On failure the chain stops and no authorisations request is made.
                DataManager.GenericFaultHandling(ex);
            }
        }

        void GetAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        void GetDescendantsAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_DescendantAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);
                // The exclusion lookup starts only after l_DescendantAssigns is stored, because
                // GetExcludedGroupsCompleted works from that list.
                CheckForExcludedGroups();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        void CheckForExcludedGroups()
        {
            // Each configuration row returned has its Parent_Id treated as an authorisation group
            // id whose assigns are dropped from the list.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>{
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 44),
                new Param("Generic_Configuration_Key_Id", 946),
                new Param("Parent_Id",null),
                new Param("Value","1")
            }, GetExcludedGroupsCompleted);
        }

        void DrawStaffAuthorisations(List<AuthorisationsAssign_View> l_StaffNames)
        {
            // Reached from a data-access callback, so every view change is posted to the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                sl_Authorisations.Children.Clear();
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;

                if (l_StaffNames.Count > 0)
                {
                    lbl_NoStaffAuthorisationsMsg.IsVisible = false;
                    // The list stays invisible while rows are added and fades in over 250 ms once
                    // all are built.
                    sl_Authorisations.Opacity = 0;

                    // Rows are sorted by surname only; OrderBy is stable, so people with the same
                    // surname keep their incoming order.
                    foreach (AuthorisationsAssign_View aav in l_StaffNames.OrderBy(o => o.Surname))
                    {
                        Grid g_App = new Grid
                        {
                            BackgroundColor = Color.White,
                            HeightRequest = 50,
                            Padding = 0,
                            ColumnSpacing = 3
                        };

                        // A fixed 10-unit spacer column, a star column for the name and an auto
                        // column for the remaining count.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                        // Counted over the full DataManager.l_DescendantAssigns for this person,
                        // not over the filtered l_Assigns; for example, three assigns for user 12
                        // give "3 remaining".
                        int Remaining = (DataManager.l_DescendantAssigns.Count(c => c.MultiUserId == aav.MultiUserId));

                        g_App.Children.Add(new FontLabel
                        {
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Text = Remaining + " remaining",
                            FontFamily = DataManager.Options.TextFamilyLight,
                            FontSize = 11,
                            Margin = new Thickness(0, 0, 10, 0),
                        }, 2, 0);

                        FontLabel Description = new FontLabel
                        {
                            TextColor = DataManager.Options.DarkText,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 13,
                            FontFamily = DataManager.Options.TextFamilyBold
                        };

                        Description.Text = aav.Firstname + " " + aav.Surname;

                        g_App.Children.Add(Description, 1, 2, 0, 1);

                        sl_Authorisations.Children.Add(g_App);

                        g_App.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                            {
                                // Dims the row to half opacity and fades it back over 250 ms as
                                // tap feedback while the detail page is pushed.
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250);
                                Navigation.PushAsync(new StaffAuthorisations(DataManager, aav, s_ParentPage,"Root",0));
                            }
                            )
                        });
                    }

                    sl_Authorisations.FadeTo(1, 250);
                }
                else
                {
                    lbl_NoStaffAuthorisationsMsg.IsVisible = true;
                }
            });
        }

        void GetExcludedGroupsCompleted(IAsyncResult ar)
        {
            try
            {
                List<Generic_Configuration> gc = DataManager.DataAccess.GetList<Generic_Configuration>(ar);

                // Works on a copy so that removing excluded rows leaves the shared DataManager
                // list unchanged.
                List<AuthorisationsAssign_View> l_Assigns = DataManager.l_DescendantAssigns.ToList();

                foreach (Generic_Configuration gcsub in gc)
                {
                    // ToList takes a snapshot of the matches first, because removing from
                    // l_Assigns while enumerating the Where query over it would throw.
                    foreach (AuthorisationsAssign_View w in l_Assigns.Where(w => w.AuthorisationGroupId == gcsub.Parent_Id).ToList())
                    {
                        l_Assigns.Remove(w);
                    }
                }

                // Keeps the first assign seen per MultiUserId in descending AuthDisplayOrder, so
                // if user 7 has assigns with orders 2 and 5, the order-5 assign is kept.
                foreach (AuthorisationsAssign_View aa_Names in l_Assigns.OrderByDescending(o => o.AuthDisplayOrder))
                {
                    if (l_StaffDescendants.Count(c => c.MultiUserId == aa_Names.MultiUserId) == 0)
                    {
                        l_StaffDescendants.Add(aa_Names);
                    }
                }

                DrawStaffAuthorisations(l_StaffDescendants);
            }
            catch (Exception ex)
            {
                // On failure the spinner is stopped on the main thread, but the empty message is
                // not shown and no rows are drawn.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                });
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}

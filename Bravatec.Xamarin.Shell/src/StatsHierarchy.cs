/*
 * Builds a page where the logged-in user browses the people below them in a hierarchy one level at
 * a time, and can jump to any listed person's stats on the parent Stats page. The constructor lays
 * out a grid holding optional nav buttons, a hidden back bar, a scrolling list of rows and a
 * loading spinner. It then either draws the logged-in user alone or asks straight away for that
 * user's direct descendants. Each drill-down goes through GetDescendants, which pushes the level
 * being left onto l_Trail, shows the spinner and calls the "GetDirectDescendants" procedure; its
 * callback fills the list on the main thread. GoBack pops l_Trail and redraws that level, or calls
 * DrawRoot when the popped id is 0. The stats buttons load the chosen id into the parent page's
 * sub-pages and then switch to one of them.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class StatsHierarchy : MenuContainerPage
    {
        private DataManager DataManager = null;
        /// <summary>
        /// Parent page whose sub-pages (p_IndStats, p_TrainRec, p_DescStats or p_DescStatsV2) are
        /// loaded and switched to when a stats button or a leaf row is tapped.
        /// </summary>
        private Stats s_ParentPage = null;

        private Grid g_Back = null;
        private Label lbl_BackName = null;
        private StackLayout sl_Users = null;
        /// <summary>
        /// Id whose descendants are listed now; 0 means the root view from DrawRoot, and GoBack
        /// relies on that 0 to know when to return to the root.
        /// </summary>
        private int i_CurrentMultiUserId = 0;
        private ActivityIndicator ai_Loading = null;
        /// <summary>
        /// Breadcrumb stack: each entry holds the id and back-bar text of the level that was left.
        /// Example: at the root (id 0), tapping id 5 "Ann" pushes (0, old text), and tapping id 9
        /// "Bob" then pushes (5, "Ann"). Back pops (5, "Ann") and redraws Ann's level; back again
        /// pops (0, ...) and draws the root.
        /// </summary>
        private List<KeyValuePair<int, string>> l_Trail = new List<KeyValuePair<int, string>>();

        public StatsHierarchy(DataManager dataManager, Stats ParentPage) : base(false)
        {
            DataManager = dataManager;
            s_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            //SET THE NVAIGATION OPTIONS
            if (DataManager.Options.ShowNavBarMenu) {
                NavigationPage.SetHasBackButton(this, false);
            }

            #region ***SET UP CONTENT

            //Set up main container
            Grid g_Container = new Grid()
            {
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            //Set up default background image
            if (DataManager.Options.MenuBackgroundImage != null)
            {
                //No padding for the default background image
                g_Container.Children.Add(new Image()
                {
                    Source = DataManager.Options.MenuBackgroundImage,
                    Aspect = Aspect.AspectFill
                }, 0, 1, 0, 3);
            }

            // Row 0 holds the nav buttons, row 1 the back bar, and row 2 (sized to content) the
            // user list and the spinner on top of it.
            g_Container.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            g_Container.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            g_Container.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            if (DataManager.MultiUser != null) {
                // Added without a position, so it goes to row 0, column 0; ScrollNavButtonIntoView
                // and the stats handlers find it later by type.
                g_Container.Children.Add(new StatsNavButtons(DataManager, s_ParentPage, StatsPage.Employees));
            }

            // Back bar: shown only while a descendant level is listed, with the name of the person
            // whose reports are on screen.
            g_Back = new Grid()
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                ColumnSpacing = 3,
                HeightRequest = 50,
                Padding = new Thickness(5, 0),
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 10)
            };
            g_Back.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            g_Back.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            // The "next" arrow rotated 180 degrees so it reads as a back arrow.
            g_Back.Children.Add(new Image()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HierarchyNext.png"),
                Rotation = 180,
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center
            });
          
            lbl_BackName = new Label()
            {
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = DataManager.Options.DarkText,
                FontFamily = dataManager.Options.TextFamily,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            g_Back.Children.Add(lbl_BackName, 1, 0);

            //Clicking on the back arrow 
            g_Back.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // The short dim-and-fade gives tap feedback before the previous level loads.
                    g_Back.Opacity = 0.5;
                    g_Back.FadeTo(1, 250);
                    DataManager.RecordActivity(Forms.DataEnums.Activities.UI_Action, "Stats - Hierarchy - Back Up A Level");
                    GoBack();
                })
            });

            g_Container.Children.Add(g_Back, 0, 1);

            sl_Users = new StackLayout() {Orientation = StackOrientation.Vertical, Spacing = 1, Padding = new Thickness(0, 1) };
            g_Container.Children.Add(new ScrollView()
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Content = sl_Users,
                Padding = 0
            }, 0, 2);

            ai_Loading = new ActivityIndicator()
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Container.Children.Add(ai_Loading, 0, 2);

            #endregion

            //DRAW THE HIERARCHY

            //There is a direct decendants and the tree path from login is either sub, direct or parent
            Content = g_Container;
            // A user flagged with descendants opens straight on their direct reports, pushing (0,
            // null) onto the trail so Back returns to the single-row root view.
            if (DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value)
            {
                GetDescendants(DataManager.MultiUser.MultiUserId, DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname);
            }
            else
            {
                //Draw the root
                DrawRoot();
            }
        }

        /// <summary>
        /// Passes the device width on to the nav buttons' delayed scroll; does nothing when no nav
        /// buttons were added in the constructor.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Content is always the container grid set in the constructor, so the cast holds.
            StatsNavButtons navButtons = ((Grid)Content).Children.OfType<StatsNavButtons>().FirstOrDefault();
            if (navButtons != null)
            {
                navButtons.DelayedScrollIntoView(deviceWidth); 
            }
        }

        /// <summary>
        /// Resets to the top level: clears the list, hides the back bar and the spinner, and shows
        /// one row for the logged-in user, fading the list in from transparent.
        /// </summary>
        private void DrawRoot()
        {
            i_CurrentMultiUserId = 0;
            sl_Users.Children.Clear();

            g_Back.IsVisible = false;
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            sl_Users.Opacity = 0;
            // The logged-in user's descendant flag picks whether the row drills down or opens
            // stats, and whether the extra descendant buttons appear.
            AddUserToStack(DataManager.MultiUser.MultiUserId, DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname, DataManager.MultiUser.Position, DataManager.MultiUser.HasDescendants.Value, DataManager.MultiUser.HasDescendants.Value);
            sl_Users.FadeTo(1, 250);
        }

        /// <summary>
        /// Shows one person's direct reports. GoingBack is true only from GoBack, which has already
        /// popped the trail entry, so nothing is pushed again. The list is cleared and the spinner
        /// shown now; the rows are filled later by GetDirectDescendantsCompleted.
        /// </summary>
        private void GetDescendants(int MultiUserId, string Name, bool GoingBack = false)
        {
            //SET THE NEW ROOT PARENT AND USER
            if (!GoingBack)
            {
                // Saves the level being left, meaning the current id and the current back-bar
                // text, so GoBack can restore both.
                l_Trail.Add(new KeyValuePair<int, string>(i_CurrentMultiUserId, lbl_BackName.Text));
            }

            i_CurrentMultiUserId = MultiUserId;

            //REDRAW THE HIERARCHY
            sl_Users.Children.Clear();
            // The selected id is also stored on the back bar's ClassId; the back tap itself reads
            // the trail, not this value.
            g_Back.ClassId = MultiUserId.ToString();
            lbl_BackName.Text = Name.Trim();
            g_Back.IsVisible = true;
            ai_Loading.IsVisible = true;
            // While the spinner is visible, the Back bar and the row hit areas ignore taps, so a
            // level cannot change until its data arrives.
            ai_Loading.IsRunning = true;

            //GET THE DATA
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDirectDescendants",
                new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("MultiUserId", i_CurrentMultiUserId)
                },
                new AsyncCallback(GetDirectDescendantsCompleted));
        }

        /// <summary>
        /// Ignored while a load is running. Otherwise it pops the newest trail entry and redraws
        /// that level without pushing it again. The back bar is only visible above a level that was
        /// reached by a push, so the trail is never empty here.
        /// </summary>
        private void GoBack()
        {
            if (!ai_Loading.IsVisible)
            {
                //SET THE NEW ROOT PARENT AND USER
                int i_MultiUserId = l_Trail.Last().Key;
                string s_LastName = l_Trail.Last().Value;

                l_Trail.RemoveAt(l_Trail.Count - 1);

                // An id of 0 is the entry saved when leaving the root view, so the root is redrawn
                // rather than asking for descendants of id 0.
                if (i_MultiUserId == 0)
                {
                    //Back at the top level, show the logged in user
                    DrawRoot();
                }
                else
                {
                    GetDescendants(i_MultiUserId, s_LastName, true);
                }
            }
        }

        /// <summary>
        /// Callback for the descendants request. It may run off the UI thread, so all work on
        /// controls is moved onto the main thread.
        /// </summary>
        private void GetDirectDescendantsCompleted(IAsyncResult result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    //results
                    if (ai_Loading != null)
                    {
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                    }

                    // A null list leaves the view empty with the spinner hidden and the back bar
                    // still shown.
                    List<Base_MultiUsersHierarchyInfoLiteExtended> l_Users = DataManager.DataAccess.GetList<Base_MultiUsersHierarchyInfoLiteExtended>(result);
                    if (l_Users != null && sl_Users != null)
                    {
                        // True when any returned user has children (HasChildren == 1); passed to
                        // every row as IncludeDescStatsColumn.
                        bool HasDescendants = l_Users.Count(c => c.HasChildren == 1) > 0;
                        sl_Users.Opacity = 0;
                        // Rows are sorted by surname only, and null entries in the result are
                        // skipped.
                        foreach (Base_MultiUsersHierarchyInfoLiteExtended user in l_Users.OrderBy(o => o.Surname))
                        {
                            if (user != null)
                            {
                                AddUserToStack(user.MultiUserId, user.Firstname + " " + user.Surname, user.Position, user.HasChildren == 1, HasDescendants);
                            }
                        }
                        sl_Users.FadeTo(1, 250);
                    }
                }
                catch (Exception e)
                {
                    // Any exception while building the rows, including one from GetList, goes to
                    // the shared fault handler instead of escaping the UI thread.
                    DataManager.GenericFaultHandling(e);
                }
            });
        }

        /// <summary>
        /// Builds one list row: the name on the left with a transparent hit area over it, and on
        /// the right a personal-stats button. When HasDescendants is true it also adds a
        /// descendant-stats button and a drill-down arrow. A null or false HasDescendants is
        /// treated as no descendants.
        /// </summary>
        private void AddUserToStack(int MultiUserId, string Name, string Position, bool? HasDescendants, bool IncludeDescStatsColumn)
        {
            //Background grid control, to contain the users name, stats button and arrow to decendants
            Grid g_Outer = new Grid()
            {
                Padding = new Thickness(10, 0),
                Margin = new Thickness(0, 0),
                RowSpacing = 0,
                ColumnSpacing = 10,
                HeightRequest = 50,
                BackgroundColor = Color.White,
            };

            g_Outer.RowDefinitions.Add(new RowDefinition());

            g_Outer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            g_Outer.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
      
            // Shared width and height for every icon in the row.
            double d_ButtonSize = 25;
            Label lbl_Name = new Label()
            {
                Text = Name.Trim(),

                TextColor = DataManager.Options.DarkText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            g_Outer.Children.Add(lbl_Name);

            //Use this BoxView to capture the tap gesture for the decendants drill down
            BoxView bv_HitArea = new BoxView()
            {
                ClassId = MultiUserId + "-" + Name, //We need the name for the back crumb function
                BackgroundColor = DataManager.Options.Transparent
            };
            // Tapping the name drills into a person who has reports, or opens their personal stats
            // when they have none; taps are ignored while a load is running.
            bv_HitArea.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((x) =>
                {
                    if (!ai_Loading.IsVisible)
                    {
                        if (HasDescendants.HasValue && HasDescendants.Value)
                        {
                            // The id is the text before the first '-' and the name is everything
                            // after it. Example: "42-Ann Smith-Jones" gives id 42 and name "Ann
                            // Smith-Jones", so hyphens in names stay intact.
                            int i_SelectedUserId = int.Parse(bv_HitArea.ClassId.Substring(0, bv_HitArea.ClassId.IndexOf("-", StringComparison.Ordinal)));
                            string s_SelectedName = bv_HitArea.ClassId.Substring(bv_HitArea.ClassId.IndexOf("-", StringComparison.Ordinal) + 1);

                            DataManager.RecordActivity(Forms.DataEnums.Activities.UI_Action, "Stats - Hierarchy - Selected MultiUserId:" + i_SelectedUserId);
                            GetDescendants(i_SelectedUserId, s_SelectedName);
                        }
                        else
                        {
                            int i_SelectedUserId = int.Parse(bv_HitArea.ClassId.Substring(0, bv_HitArea.ClassId.IndexOf("-", StringComparison.Ordinal)));
                            GoToEmployeesStats(i_SelectedUserId, Name, Position);
                        }
                    }
                })
            });
            // Spans column 0 and row 0 only, so the hit area covers the name but not the buttons
            // in column 1.
            g_Outer.Children.Add(bv_HitArea, 0, 1, 0, 1);

            //Stack to hold the personal stats button, so we can add the decendants stats button if there are decends
            StackLayout sl_Holder = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            g_Outer.Children.Add(sl_Holder, 1, 0);

            Image img_IndividualRec = new Image()
            {
                ClassId = MultiUserId.ToString(),
                WidthRequest = d_ButtonSize,
                HeightRequest = d_ButtonSize,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HierarchyStats.png"),
                Aspect = Aspect.AspectFit,
            };
            // The personal-stats button always opens the individual stats view for this row's id.
            img_IndividualRec.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((x) =>
                {
                    img_IndividualRec.Opacity = 0.5;
                    img_IndividualRec.FadeTo(1, 250);
                    int i_SelectedUserId = int.Parse(img_IndividualRec.ClassId);
                    GoToEmployeesStats(i_SelectedUserId, Name, Position);
                })
            });
            sl_Holder.Children.Add(img_IndividualRec);

            //Only show descs stats button if we have hierarcy info
            if (HasDescendants.HasValue && HasDescendants.Value)
            {
                // Descendant-stats button: loads the selected id into every stats sub-page and
                // then opens the descendant stats view.
                Image img_DescStats = new Image()
                {
                    ClassId = MultiUserId.ToString(),
                    WidthRequest = d_ButtonSize,
                    HeightRequest = d_ButtonSize,
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HierarchyLevel.png"),
                    Aspect = Aspect.AspectFit
                };

                img_DescStats.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command((x) =>
                    {
                        img_DescStats.Opacity = 0.5;
                        img_DescStats.FadeTo(1, 250);
                        int i_SelectedUserId = int.Parse(img_DescStats.ClassId);

                        if (i_SelectedUserId == DataManager.MultiUser.MultiUserId)
                        {
                            // Name is the captured parameter shared by all of this row's tap
                            // handlers, so once it is set to "MY STATS", later taps on this row
                            // also pass "MY STATS".
                            Name = "MY STATS";
                        }

                        // Only one descendant-stats page variant is expected; when p_DescStats is
                        // null, the V2 page is used instead.
                        if (s_ParentPage.p_DescStats != null)
                        {
                            s_ParentPage.p_DescStats.LoadDescLoggedInUserStats(i_SelectedUserId);
                            s_ParentPage.p_DescStats.ChangeMyStatsLabel(Name);
                        }
                        else
                        {
                            s_ParentPage.p_DescStatsV2.LoadDescLoggedInUserStats(i_SelectedUserId);
                            s_ParentPage.p_DescStatsV2.ChangeMyStatsLabel(Name);
                        }
                        // The leading 0 is passed to LoadStats as given here and in
                        // GoToEmployeesStats.
                        s_ParentPage.p_IndStats.LoadStats(0, i_SelectedUserId, Name, Position);
                        s_ParentPage.p_IndStats.ChangeMyStatsLabel(Name);
                        s_ParentPage.p_TrainRec.LoadTrainingRecord(i_SelectedUserId, Name, Position);
                        s_ParentPage.p_TrainRec.ChangeMyStatsLabel(Name);

                        DataManager.RecordActivity(Forms.DataEnums.Activities.UI_Action, "Stats - Hierarchy - Descendant Stats Button for MultiUserId:" + i_SelectedUserId);
                        s_ParentPage.SwitchPage(StatsPage.DescStats);

                        // The nav buttons need the same label as the sub-pages so the selected
                        // person's name shows in every place.
                        StatsNavButtons navButtons = ((Grid)Content).Children.OfType<StatsNavButtons>().FirstOrDefault();
                        if (navButtons != null)
                        {
                            navButtons.ChangeMyStatsLabel(Name);
                        }
                    })
                });
                sl_Holder.Children.Add(img_DescStats);

                //Arrow in hierachry
                Image img_NextStats = new Image()
                {
                    ClassId = MultiUserId.ToString() + "-" + Name, //We need this info to redo the breadcrumbs
                    WidthRequest = d_ButtonSize,
                    HeightRequest = d_ButtonSize,
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HierarchyNext.png"),
                    Aspect = Aspect.AspectFit
                };
                // The arrow is not blocked while loading, unlike the name hit area and the back
                // bar.
                img_NextStats.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command((x) =>
                    {
                        img_NextStats.Opacity = 0.5;
                        img_NextStats.FadeTo(1, 250);
                        // Same id-name split as the hit area: id before the first '-', name after
                        // it.
                        int i_SelectedUserId = int.Parse(img_NextStats.ClassId.Substring(0, img_NextStats.ClassId.IndexOf("-", StringComparison.Ordinal)));
                        string s_SelectedName = img_NextStats.ClassId.Substring(img_NextStats.ClassId.IndexOf("-", StringComparison.Ordinal) + 1);

                        DataManager.RecordActivity(Forms.DataEnums.Activities.UI_Action, "Stats - Hierarchy - Descendant Stats Button for MultiUserId:" + i_SelectedUserId);
                        GetDescendants(i_SelectedUserId, s_SelectedName);
                    })
                });
                sl_Holder.Children.Add(img_NextStats);
            }

            //Add it to the master list
            sl_Users.Children.Add(g_Outer);
        }

        /// <summary>
        /// Opens one person's personal stats. The logged-in user is labelled "MY STATS" instead of
        /// by name. Individual stats, training record and whichever descendant-stats page exists
        /// are all loaded for the id, then the parent switches to the MyStats page and the
        /// nav-button label is updated.
        /// </summary>
        private void GoToEmployeesStats(int i_MultiUserId, string Name, string Position)
        {
            if (i_MultiUserId == DataManager.MultiUser.MultiUserId)
            {
                Name = "MY STATS";
            }

            //Switch page
            s_ParentPage.p_IndStats.LoadStats(0, i_MultiUserId, Name, Position);
            s_ParentPage.p_IndStats.ChangeMyStatsLabel(Name);
            s_ParentPage.p_TrainRec.LoadTrainingRecord(i_MultiUserId, Name, Position);
            s_ParentPage.p_TrainRec.ChangeMyStatsLabel(Name);
            // Here the label is changed before loading, the reverse of the order used by the
            // descendant-stats button.
            if (s_ParentPage.p_DescStats != null)
            {
                s_ParentPage.p_DescStats.ChangeMyStatsLabel(Name);
                s_ParentPage.p_DescStats.LoadDescLoggedInUserStats(i_MultiUserId);
            }
            else
            {
                s_ParentPage.p_DescStatsV2.ChangeMyStatsLabel(Name);
                s_ParentPage.p_DescStatsV2.LoadDescLoggedInUserStats(i_MultiUserId);
            }

            DataManager.RecordActivity(Forms.DataEnums.Activities.UI_Action, "Stats - Hierarchy - Training Record Button for MultiUserId:" + i_MultiUserId);

            // Switching happens after every sub-page has been given the new id, so the page shown
            // first already has the selected person's data requested.
            s_ParentPage.SwitchPage(StatsPage.MyStats);

            StatsNavButtons navButtons = ((Grid)Content).Children.OfType<StatsNavButtons>().FirstOrDefault();
            if (navButtons != null)
            {
                navButtons.ChangeMyStatsLabel(Name);
            }
        }
    }
}

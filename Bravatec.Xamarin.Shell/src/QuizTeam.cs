/*
 * Lets the current user choose members for a quiz team from the active users at their site, and
 * saves the choice as links between the team and each user. The constructor builds a three-row
 * grid (search bar, staff list, confirm button) and starts a chain of service callbacks: team
 * leaders, then site users minus other leaders, then their league points, then every existing team
 * link. After that chain the list is drawn and profile pictures are fetched. Search only
 * re-filters the in-memory l_TeamStaff. Confirm deletes links for members who are no longer
 * checked, creates links one at a time for newly checked users, records every change in the
 * parent's l_UpdateListVew, and then pops the page.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.ObjectModel;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class QuizTeam : MenuContainerPage
    {
        private DataManager dm;
        private Grid mainGrid;
        private List<PointsTotal> l_UserPoints = new List<PointsTotal>();
        private ActivityIndicator ai_Loader;
        private ListView lv_Staff = new ListView();
        /// <summary>
        /// One entry per listed user, built by DrawListView; each entry's TeamMember flag is what
        /// search, the member limit and confirm all read.
        /// </summary>
        private List<TeamMembers> l_TeamStaff = new List<TeamMembers>();
        private Generic_Configuration g_Team;
        /// <summary>
        /// Queue of users to link on confirm; CreateGenericLink consumes it from the front, one
        /// service call at a time.
        /// </summary>
        private List<TeamMembers> l_TempList = new List<TeamMembers>();
        private QuizTeamDetails parent;
        /// <summary>
        /// Every key-1026 link from table 17 to table 2, whichever team it belongs to; a user found
        /// here but not in your team shows as a member of another team.
        /// </summary>
        private List<GenericLink> l_AllPartOfATeam = new List<GenericLink>();
        private Entry e_Search;
        private List<GenericLeaguePointTable> l_PointsTallys = new List<GenericLeaguePointTable>();
        private Label lbl_NoResults;
        private List<MultiUserSummary> l_Summary = new List<MultiUserSummary>();
        private Button btn_Confirm;
        private Button btn_Clear;
        /// <summary>
        /// Loaded first; the Create_Id of each entry removes that user from the selectable list.
        /// </summary>
        private List<Generic_Configuration> l_TeamLeaders = new List<Generic_Configuration>();
        private List<TeamMembers> l_FilterMembers = new List<TeamMembers>();
        /// <summary>
        /// Read once, when the page is constructed; below 325 units wide, name fonts drop by one
        /// point.
        /// </summary>
        private bool smallScreen = ((Page)Application.Current.MainPage).Width < 325;

        public QuizTeam(DataManager dataManager, Generic_Configuration g_UserGroup, QuizTeamDetails p_QTD) : base(false)
        {
            dm = dataManager;
            ai_Loader = new ActivityIndicator() { Color = dm.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            parent = p_QTD;
            Title = "Choose Team";
            g_Team = g_UserGroup;
            // The navigation bar is shown only on iOS.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == "iOS");
            BackgroundColor = dm.Options.QuizPrimaryBGColor;
            mainGrid = new Grid
            {
                BackgroundColor = dataManager.Options.PageBackground,
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            // Rows are a 60-unit search bar, the list taking the remaining height, and a 60-unit
            // confirm bar.
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            var gridSearch = new Grid() { Padding = 0, Margin = 0 };

            //Search
            e_Search = new Entry() { PlaceholderColor = dm.Options.BookshelfSearchPlaceholderTextColour, Placeholder = "Search", BackgroundColor = Color.White, TextColor = dm.Options.BookshelfSearchTextColour, VerticalOptions = LayoutOptions.Start, Keyboard = Keyboard.Create(KeyboardFlags.None), FontSize = 16, HeightRequest = 45, Margin = new Thickness(5, 5, 50, 5), IsEnabled = false };
            e_Search.TextChanged += SearchFieldTextChanged;
            gridSearch.Children.Add(e_Search);

            btn_Clear = new Button()
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Text = "X",
                TextColor = dataManager.Options.DarkGrey,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                BorderColor = dataManager.Options.DarkGrey,
                BorderWidth = 1,
                Margin = new Thickness(0, 0, 5, 5)
            };
            btn_Clear.Clicked += ClearSearchFieldClicked;
            gridSearch.Children.Add(btn_Clear);
            mainGrid.Children.Add(gridSearch);

            // The list, the no-results label and the loader all share row 1; the loader is added
            // last, so it draws on top.
            mainGrid.Children.Add(lv_Staff, 0, 1);
            lv_Staff.SeparatorVisibility = SeparatorVisibility.None;
            lv_Staff.RowHeight = 60;
            lv_Staff.ItemTemplate = new DataTemplate(typeof(ListViewTeamMembers));
            // Clearing the selection at once stops rows staying highlighted; membership is toggled
            // through the row template, not by selecting the row.
            lv_Staff.ItemSelected += (sender, e) => {
                ((ListView)sender).SelectedItem = null;
            };

            lbl_NoResults = new Label() { TextColor = Color.FromHex("343434"), Text = "No Results", FontSize = 22, HeightRequest = 40, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            mainGrid.Children.Add(lbl_NoResults, 0, 1);
            mainGrid.Children.Add(ai_Loader, 0, 1);

            // Starts disabled; the button is handed to every TeamMembers entry as
            // ConfirmSelection.
            btn_Confirm = new Button { BackgroundColor = dm.Options.QuizSecondaryColor, TextColor = dataManager.Options.QuizButtonText, Text = "CONFIRM SELECTION", CornerRadius = 5, HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 10, 25, 0), IsEnabled = false };
            mainGrid.Children.Add(btn_Confirm, 0, 2);
            btn_Confirm.Clicked += ConfirmSelectionClicked;

            Content = mainGrid;
            // Starts the load chain; the loader spins and search stays disabled until DrawListView
            // finishes.
            GetTeamLeaders();
        }

        private void SearchFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            lv_Staff.ItemsSource = null;
            FilterListView(e_Search.Text);
            // The clear button turns darker while there is text to clear.
            Color c = string.IsNullOrEmpty(e_Search.Text) ? dm.Options.DarkGrey : dm.Options.DarkerGrey;
            btn_Clear.TextColor = c;
            btn_Clear.BorderColor = c;
        }

        private void ClearSearchFieldClicked(object sender, EventArgs e)
        {
            // Setting Text raises TextChanged when the value changes, so SearchFieldTextChanged
            // also runs and filters.
            e_Search.Text = "";
            lv_Staff.ItemsSource = null;
            FilterListView(e_Search.Text);
            btn_Clear.TextColor = dm.Options.DarkGrey;
            btn_Clear.BorderColor = dm.Options.DarkGrey;
        }

        /// <summary>
        /// For each existing link in QuizHome.l_YourTeamMembers with no checked l_TeamStaff entry
        /// for its Link_Id, deletes the link by its Id. Users left out of the list, such as the
        /// "Virtual" ones, have no entry at all and are deleted too. The calls are not awaited, and
        /// each parent entry is added only when its own deletion callback runs.
        /// </summary>
        private void RemoveUncheckedUsers()
        {
            foreach (var gl in QuizHome.l_YourTeamMembers)
            {
                if (!l_TeamStaff.Any(c => c.MultiUserId == gl.Link_Id && c.TeamMember))
                {
                    List<Param> l_P = new List<Param>() { new Param("Id", gl.Id) };
                    dm.DataAccess.CallProcedure(dm.SessionId, "Delete_Generic_Link", l_P, (res) =>
                    {
                        // The result is parsed but not inspected; the parent is told of the
                        // removal regardless.
                        dm.DataAccess.GetObject<StringResult>(res);
                        parent.l_UpdateListVew.Add(new GenericLink() { Object_Id = gl.Object_Id, Id = gl.Id, Object_Generic_Configuration_Table_Id = gl.Object_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id = gl.Generic_Configuration_Key_Id, Link_Id = gl.Link_Id, Link_Generic_Configuration_Table_Id = gl.Link_Generic_Configuration_Table_Id });
                    });
                }
            }
        }

        private void ConfirmSelectionClicked(object sender, EventArgs e)
        {
            btn_Confirm.IsEnabled = false;
            ai_Loader.IsVisible = true;

            RemoveUncheckedUsers();

            var l_SelectedTeam = l_TeamStaff.Where(w => w.TeamMember).ToList();

            l_TempList.AddRange(l_SelectedTeam.Where(w => !QuizHome.l_YourTeamMembers.Any(c => c.Link_Id == w.MultiUserId)));
            // Creation is sequential; CreateGenericLink shows the success alert itself once the
            // queue is empty.
            if (l_TempList.Any())
            {
                CreateGenericLink(l_TempList.First());
            }
            else
            {
                // With nothing new to link, success is shown at once, without waiting for the
                // delete callbacks above.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ai_Loader.IsVisible = false;
                    await DisplayAlert("Success", "Your team has been updated", "OK");
                    await Navigation.PopAsync();
                });
            }
        }

        /// <summary>
        /// Fetches the key-1026 configurations under the current user's MultiId; their creators are
        /// treated as leaders and filtered out in GetMultiUsersAtSite.
        /// </summary>
        private void GetTeamLeaders()
        {
            var l_Params = new List<Param>() {
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 1),
                new Param("Generic_Configuration_Key_Id", 1026),
                new Param("Parent_Id", ((MultiUser)dm.MultiUser).MultiId)
            };

            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", l_Params, (res) =>
            {
                l_TeamLeaders = dm.DataAccess.GetList<Generic_Configuration>(res, true);
                GetMultiUsersAtSite();
            });
        }

        /// <summary>
        /// Builds one Object_Type_Id per remaining site user, in l_Summary order, so one call
        /// returns the league points for every listed user.
        /// </summary>
        private void GetPointsForMultiUsersAtSite()
        {
            Object_Type_Id[] l_Oti = new Object_Type_Id[l_Summary.Count];

            for (int i = 0; i < l_Summary.Count; i++)
            {
                l_Oti[i] = new Object_Type_Id() { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_Summary[i].MultiUserId, Type_Id = 2 };
            }

            var l_Params = new List<Param>()
            {
                new Param("Id", null),
                new Param("MultiId",((MultiUser)dm.MultiUser).MultiId),
                new Param("Parent_Id", null),
                new Param("Generic_Configuration_Table_Id", null),
                new Param ("Earner","Object_Type_Id_List",l_Oti,"Input")
            };

            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point", l_Params, (resPoints) =>
            {
                // The points are stored and the chain moves on; they are totalled per user in
                // DrawListView.
                l_PointsTallys = dm.DataAccess.GetList<GenericLeaguePointTable>(resPoints, true);
                GetAllTeamLinks();
            });
        }

        /// <summary>
        /// Loads the active users for the current MultiId and site, then continues to the points
        /// request.
        /// </summary>
        private void GetMultiUsersAtSite()
        {
            var l_Params = new List<Param>() {
                new Param("MultiId", ((MultiUser)dm.MultiUser).MultiId),
                new Param("SiteId", ((MultiUser)dm.MultiUser).SiteId),
                new Param("Active", 1),
            };

            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersSummary", l_Params, (res) =>
            {
                l_Summary = dm.DataAccess.GetList<MultiUserSummary>(res, true);
                List<int> CreateIds = l_TeamLeaders.Select(s => { return s.Create_Id; }).ToList();
                // Drops every user who created a leader configuration, except the current user.
                // Example: leaders created by users 5 and 9, current user 9: user 5 is removed and
                // 9 stays.
                l_Summary = l_Summary.Where(w => !CreateIds.Contains(w.MultiUserId) || ((MultiUser)dm.MultiUser).MultiUserId == w.MultiUserId).ToList();
                // An empty result ends the chain here, so the loader keeps spinning and search
                // stays disabled.
                if (!l_Summary.Any())
                { return; }
                GetPointsForMultiUsersAtSite();
            });
        }

        /// <summary>
        /// Runs on the service callback thread, filling l_TeamStaff there and touching UI controls
        /// only inside BeginInvokeOnMainThread.
        /// </summary>
        private void DrawListView()
        {
            // Users named "Virtual" or with PositionId 346 are never listed; the rest are sorted
            // by first name.
            foreach (var mus in l_Summary.Where(w => w.Firstname != "Virtual" && w.PositionId != 346).OrderBy(o => o.Firstname))
            {
                // A user's points are the sum of Value over every tally whose Create_Id is that
                // user, or 0 when there are none.
                var l_PointData = l_PointsTallys.Where(f => f.Create_Id == mus.MultiUserId).ToList();
                int i_Points = 0;
                if (l_PointData != null)
                {
                    i_Points = l_PointData.Sum(g => g.Value);
                }
                string fullName = mus.Firstname + " " + mus.Surname;

                // A user linked to some team but not to yours shows "Member of another team" and
                // gets StaffListEnabled false, so they cannot be toggled. Your current members
                // start checked.
                l_TeamStaff.Add(new TeamMembers()
                {
                    MultiUserId = mus.MultiUserId,
                    UserPosition = !QuizHome.l_YourTeamMembers.Any(c => c.Link_Id == mus.MultiUserId) && l_AllPartOfATeam.Any(c => c.Link_Id == mus.MultiUserId) ? "Member of another team" : (string.IsNullOrWhiteSpace(mus.Position) ? "No Position" : mus.Position),
                    ProfilePic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                    FullName = fullName,
                    UserPoints = i_Points.ToString(),
                    TeamMember = QuizHome.l_YourTeamMembers.Any(c => c.Link_Id == mus.MultiUserId),
                    StaffList = true,
                    StaffListEnabled = QuizHome.l_YourTeamMembers.Any(c => c.Link_Id == mus.MultiUserId) || !l_AllPartOfATeam.Any(c => c.Link_Id == mus.MultiUserId),
                    SwitchTeamMemberFunc = HandleTeamMemberSwitch,
                    ConfirmSelection = btn_Confirm,
                    NameSize = fullName.Length > 20 ? (smallScreen ? 12 : 14) : (smallScreen ? 13 : 15),
                    TitleFont = dm.Options.QuizFontFamilyBold,
                    NormalFont = dm.Options.QuizFontFamily
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lv_Staff.ItemsSource = new ObservableCollection<TeamMembers>(l_TeamStaff).ToList();
                ai_Loader.IsVisible = false;
                e_Search.IsEnabled = true;
            });
        }

        /// <summary>
        /// Supplied to every row as SwitchTeamMemberFunc; returns true while six or fewer entries
        /// are checked.
        /// </summary>
        public bool HandleTeamMemberSwitch()
        {
            return l_TeamStaff.Count(c => c.TeamMember) <= 6 ? true : false;
        }

        /// <summary>
        /// Case-insensitive substring match on FullName. Because every name contains the empty
        /// string, an empty term lists everyone and shows the no-results label only when
        /// l_TeamStaff itself is empty.
        /// </summary>
        private void FilterListView(string SearchTerm = "")
        {
            // The filter copies l_TeamStaff, so the same TeamMembers objects are shown; checked
            // state survives a search.
            l_FilterMembers = l_TeamStaff.ToList();

            lv_Staff.ItemsSource = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_NoResults.IsVisible = !l_FilterMembers.Any(c => c.FullName.ToLower().Contains(SearchTerm.ToLower()));
                if (SearchTerm.Length > 0)
                {
                    lv_Staff.ItemsSource = new ObservableCollection<TeamMembers>(l_FilterMembers.Where(w => w.FullName.ToLower().Contains(SearchTerm.ToLower()))).ToList();
                }
                else
                {
                    lv_Staff.ItemsSource = new ObservableCollection<TeamMembers>(l_FilterMembers).ToList();
                }
            });
        }

        /// <summary>
        /// Requests the key-167 configurations whose Parent_Id is one of the listed user ids. It
        /// must run after DrawListView has filled l_TeamStaff.
        /// </summary>
        private void GetProfilePictures()
        {
            var l_Params = new List<Param>()
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 2),
                new Param("Generic_Configuration_Key_Id", 167),
                new Param("Parent_Id_List","idlist",l_TeamStaff.Select(s=> { return (object)s.MultiUserId; }).ToArray(),"Input")
            };

            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", l_Params, (ar2) =>
            {
                var l_ProfileIds = dm.DataAccess.GetList<Generic_Configuration>(ar2, true);
                // Keeps one configuration per user: the last one returned for each Parent_Id wins.
                l_ProfileIds = l_ProfileIds.GroupBy(g => { return g.Parent_Id; }).Select(s => { return s.Last(); }).ToList();
                Device.BeginInvokeOnMainThread(() => { GetAllProfilePics(l_ProfileIds); });
            });
        }

        /// <summary>
        /// Loads every team link of key 1026, whatever the team, so DrawListView can tell members
        /// of other teams apart.
        /// </summary>
        private void GetAllTeamLinks()
        {
            var l_Params = new List<Param>()
            {
                new Param("Id", null),
                new Param("Object_Id", null),
                new Param("Object_Generic_Configuration_Table_Id", 17),
                new Param("Generic_Configuration_Key_Id", 1026),
                new Param("Link_Generic_Configuration_Table_Id", 2)
            };

            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link", l_Params, (results) =>
            {
                l_AllPartOfATeam = dm.DataAccess.GetList<GenericLink>(results, true);
                // The list is drawn first with placeholder pictures; GetProfilePictures needs the
                // finished l_TeamStaff.
                DrawListView();
                GetProfilePictures();
            });
        }

        /// <summary>
        /// Links the head of l_TempList to this team, then calls itself for the next entry only
        /// from the success callback, so links are created strictly one after another. On an empty
        /// or null result it alerts and stops, leaving the loader visible and the rest of the queue
        /// in l_TempList.
        /// </summary>
        private void CreateGenericLink(TeamMembers tm)
        {
            var l_Params = new List<Param>()
           {
               new Param("Object_Id",g_Team.Id),
               new Param("Object_Generic_Configuration_Table_Id",17),
               new Param("Generic_Configuration_Key_Id",1026),
               new Param("Link_Id",tm.MultiUserId),
               new Param("Link_Generic_Configuration_Table_Id",2),
               new Param("Amend_Id",((MultiUser)dm.MultiUser).MultiUserId),
               new Param("Id",null)
           };

            dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Link", l_Params, (ar) =>
            {
                List<IdObj> l_IdObj = dm.DataAccess.GetList<IdObj>(ar, true);
                if (l_IdObj == null || !l_IdObj.Any())
                {
                    Device.BeginInvokeOnMainThread(() => { DisplayAlert("Oops", "Something went wrong. Please try again", "OK"); });
                    return;
                }
                // The new link Id comes from the service result, so the parent gets the same
                // record that was stored.
                parent.l_UpdateListVew.Add(new GenericLink() { Object_Id = g_Team.Id, Id = l_IdObj.First().Id, Object_Generic_Configuration_Table_Id = 17, Generic_Configuration_Key_Id = 1026, Link_Id = tm.MultiUserId, Link_Generic_Configuration_Table_Id = 2 });
                // Removes the entry just linked, which is the one First() passed in.
                l_TempList.RemoveAt(0);
                if (l_TempList.Count > 0)
                {
                    CreateGenericLink(l_TempList.First());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ai_Loader.IsVisible = false;
                        await DisplayAlert("Success", "Your team has been updated", "OK");
                        await Navigation.PopAsync();
                    });
                }
            });
        }

        /// <summary>
        /// Storage keys have the form "&lt;configuration Id&gt;.jpg". Example: key "812.jpg"
        /// becomes "812", which matches the configuration with Id 812; its Parent_Id finds the
        /// staff entry, whose ProfilePic is set to the returned value. Keys with no match are
        /// skipped, and any exception is swallowed, so those users keep the placeholder image.
        /// </summary>
        private void AssignProfilePics(IAsyncResult resDoc, List<Generic_Configuration> l_ProfileIds)
        {
            try
            {
                foreach (KeyValueDatabaseObject kvdo in dm.DataAccess.GetList<KeyValueDatabaseObject>(resDoc, true))
                {
                    Generic_Configuration gc_ProfileUser = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg", ""));
                    if (gc_ProfileUser == null) { continue; }
                    var tm = l_TeamStaff.FirstOrDefault(f => f.MultiUserId == gc_ProfileUser.Parent_Id);
                    if (tm == null) { continue; }
                    tm.ProfilePic = kvdo.Value;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Asks for storage URLs in the "userprofilepics" container, one file per configuration,
        /// each named by its configuration Id plus ".jpg"; with no configurations no request is
        /// made.
        /// </summary>
        private void GetAllProfilePics(List<Generic_Configuration> l_ProfileIds)
        {
            if (!l_ProfileIds.Any()) { return; }
            List<string> l_UserImages = new List<string>();
            foreach (Generic_Configuration profileConfig in l_ProfileIds)
            {
                l_UserImages.Add(profileConfig.Id + ".jpg");
            }
            dm.DataAccess.GetData("GetAzureStorageUrls", new List<Param>() { new Param("Session", dm.SessionId), new Param("ContainerName", "userprofilepics"), new Param("FileNames", l_UserImages.ToArray()) }, (resDoc) =>
            {
                AssignProfilePics(resDoc, l_ProfileIds);
            });
        }
    }
}

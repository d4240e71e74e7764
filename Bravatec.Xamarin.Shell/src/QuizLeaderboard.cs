/*
 * Builds a quiz leaderboard page that switches between individual, team and, unless configured
 * off, site rankings, all shown in one shared ListView. Most loads follow the same path: clear
 * l_Charts and show the loader, call a stored procedure whose callback sorts the point rows and
 * turns them into TeamMembers with tie-aware ranks, then post SetListView to the main thread and
 * request profile pictures for the rows just drawn. The b_DataReturned flag makes category taps do
 * nothing while a load is in flight. Choosing Team, or Individual when surveys exist, adds two
 * picker rows to the category grid, and those rows must be removed before another category is
 * shown. currentQuizAndRound carries a preselected quiz and round title; the pickers apply it by
 * timer and then reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Every asynchronous procedure callback below reads and overwrites the same instance fields.
    /// Each response replaces its list outright rather than merging into it.
    /// </summary>
    public class QuizLeaderboard : MenuContainerPage
    {
        /// <summary>
        /// When pulling the title, displaying the details this will capture the pull elements;
        /// </summary>
        public string QuizAndRoundString { get; private set; } = "Quiz performance";

        /// <summary>
        /// Source of options, session id, current MultiUser and the DataAccess used for every
        /// procedure call. Its l_Sites list is shared with other pages and filled here when it is
        /// empty.
        /// </summary>
        private DataManager dm;
        /// <summary>
        /// The one list shared by all three categories. SetListView binds it to l_Charts once a
        /// load completes, and the draw paths set it to null while loading.
        /// </summary>
        private ListView lv_Leaders = new ListView();
        private ActivityIndicator ai_Loader;
        private Grid g_Types;
        /// <summary>
        /// Category tiles. Their ClassId strings "Individual", "Team" and "Site" are exactly what
        /// SwitchLeaderboard switches on and stores in LeaderboardType.
        /// </summary>
        private Grid g_Team, g_Individual, g_Site;
        private Grid g_Body;
        /// <summary>
        /// ShowTeamOptions and ShowIndividualOptions create these anew each time their rows are
        /// shown, and the switching code places only one set in the grid at a time.
        /// </summary>
        private PickerExtended cp_Tournament, cp_Rounds, cp_IndividualTournament, cp_IndividualRounds;
        /// <summary>
        /// Each wrapper holds one picker and sits inside a Frame. The Hide methods remove the Frame
        /// by going through the wrapper's Parent.
        /// </summary>
        private CustomPickerRenderer cpr_Tournament, cpr_Rounds, cpr_IndividualTournament, cpr_IndividualRounds;
        /// <summary>
        /// The team survey picked in cp_Tournament. Round changes redraw against it without looking
        /// the survey up again.
        /// </summary>
        private SurveyDescriptions sd_Current;
        /// <summary>
        /// The individual survey picked in cp_IndividualTournament; it supplies the survey id for
        /// the section request.
        /// </summary>
        public SurveyDescriptions sd_CurrentIndividual;
        /// <summary>
        /// Individual totals from the constructor's first request, sorted by Total_Points in
        /// descending order. Choosing Individual or "All Points" ranks this list again without
        /// fetching.
        /// </summary>
        private List<PointsTotal> l_UserPoints = new List<PointsTotal>();
        /// <summary>
        /// Team totals from DrawTeamLeaderboard. DrawGlobalTeamList writes AvgPoints into these
        /// rows.
        /// </summary>
        private List<PointsTotal> l_TeamPoints = new List<PointsTotal>();
        /// <summary>
        /// Site totals. Once non-empty, GetSiteData reuses them and skips the request.
        /// </summary>
        private List<PointsTotal> l_SitePoints = new List<PointsTotal>();
        /// <summary>
        /// Per-section team totals for the chosen tournament or round. CalculateRoundScores gives
        /// each row an average, which DrawFilteredTeamList then ranks.
        /// </summary>
        private List<PointsTotal> l_TeamBreakdown = new List<PointsTotal>();
        /// <summary>
        /// Per-section individual totals, joined against l_TempMuIdList to get display names.
        /// </summary>
        private List<PointsTotal> l_IndividualBreakdown = new List<PointsTotal>();
        /// <summary>
        /// The rows currently bound to the list. The draw methods append to it, so callers clear it
        /// first. The picture loaders later set ProfilePic on its items, matched by MultiUserId.
        /// </summary>
        private List<TeamMembers> l_Charts = new List<TeamMembers>();
        /// <summary>
        /// Maps a cp_Tournament index to its survey. Keys start at 1 because index 0 is the "All
        /// Tournaments" entry.
        /// </summary>
        private List<KeyValuePair<int, SurveyDescriptions>> l_TournamentNames = new List<KeyValuePair<int, SurveyDescriptions>>();
        /// <summary>
        /// Maps a cp_Rounds index to its section. Index 0 ("All Rounds") has no entry, so looking
        /// it up yields the default pair with Key 0.
        /// </summary>
        private List<KeyValuePair<int, SurveySectionList>> l_RoundNames = new List<KeyValuePair<int, SurveySectionList>>();
        /// <summary>
        /// Same index-to-survey scheme as l_TournamentNames, but for the individual picker, whose
        /// index 0 is "All Points".
        /// </summary>
        private List<KeyValuePair<int, SurveyDescriptions>> l_IndividualTournamentNames = new List<KeyValuePair<int, SurveyDescriptions>>();
        /// <summary>
        /// Same index-to-section scheme as l_RoundNames, filled in section Order so keys line up
        /// with picker positions.
        /// </summary>
        private List<KeyValuePair<int, SurveySectionList>> l_IndividualRoundNames = new List<KeyValuePair<int, SurveySectionList>>();

        /// <summary>
        /// One recognizer shared by all three tiles; the handler tells them apart by the sender's
        /// ClassId.
        /// </summary>
        private TapGestureRecognizer tap_LeaderTypes = new TapGestureRecognizer();

        private List<SurveyDescriptions> l_AllTeamSurveys = new List<SurveyDescriptions>();
        private List<SurveyDescriptions> l_AllIndividualSurveys = new List<SurveyDescriptions>();
        private List<SurveyDescriptions> l_AllSurveys = new List<SurveyDescriptions>();
        private List<Generic_Configuration> l_AllTeams = new List<Generic_Configuration>();
        private List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        private List<SurveySectionList> l_IndividualSurveySections = new List<SurveySectionList>();
        private List<GenericLeaguePointTable> l_PointsTallys = new List<GenericLeaguePointTable>();
        /// <summary>
        /// Team participation rows. Each row with Link_Id equal to a team and Object_Id equal to a
        /// section counts as one appearance, and these counts divide team totals into averages.
        /// </summary>
        private List<GenericLink> l_AlHistoricStarts = new List<GenericLink>();
        /// <summary>
        /// Multi records for the sites, empty until GetAllSiteDetails completes. SwitchLeaderboard
        /// checks whether it is empty to decide if the leader and site requests must run first.
        /// </summary>
        private List<Multi> l_AllSiteDetails = new List<Multi>();
        /// <summary>
        /// Users whose ids match the teams' Create_Id values. Each team is placed at its creator's
        /// site when drawn.
        /// </summary>
        private List<MultiUser> l_TeamSiteLeaderInfo = new List<MultiUser>();

        /// <summary>
        /// Computed once, from the main page width at construction. Below 325 the name fonts drop
        /// by two points (12/13 instead of 14/15).
        /// </summary>
        private bool smallScreen = Application.Current.MainPage.Width < 325;
        private readonly BoxView bv_Rec;
        /// <summary>
        /// False while a load is running and set true only by SetListView. While it is false,
        /// SwitchLeaderboard ignores taps.
        /// </summary>
        private bool b_DataReturned;
        /// <summary>
        /// Set from the tapped individual row just before UserProfile is pushed.
        /// </summary>
        public string UserRank = "0";
        public string UserPoints = "0";
        /// <summary>
        /// When true, the grid gets two tile columns instead of three, and every picker or border
        /// span shrinks from 3 to 2.
        /// </summary>
        private readonly bool HideSiteLeaderboard;

        private bool ShowIndividualFilter;
        /// <summary>
        /// Starts as "Individual" to match the initially highlighted tile. The constructor changes
        /// it to "Team" when the default quiz and round flags the team category.
        /// </summary>
        private string LeaderboardType = "Individual";

        /// <summary>
        /// Key true means the team category is preselected; Value.Key is a quiz title and
        /// Value.Value a round title. Both are matched against picker item text with IndexOf, so
        /// only exact titles select anything.
        /// </summary>
        public KeyValuePair<bool, KeyValuePair<string, string>> currentQuizAndRound;

        private readonly Label EmptyListLabel;
        /// <summary>
        /// True only when the default carries both a quiz title and a round title. In that case the
        /// constructor skips drawing the overall individual list.
        /// </summary>
        private bool ActiveRound = false;
        /// <summary>
        /// Name and site lookup built from the overall individual totals. DrawIndividualLeaderboard
        /// joins section results against it, so a user missing from the overall totals does not
        /// appear in any round view.
        /// </summary>
        private List<MultiUserSummary> l_TempMuIdList = new List<MultiUserSummary>();

        /// <param name="dataManager">Incoming data connection object</param>
        /// <param name="l_ASurveys">Completed Team surveys.</param>
        /// <param name="l_Teams">All the teams associated with those surveys</param>
        /// <param name="l_AllHistoric">A list of each survey they were in the team for</param>
        /// <param name="l_IndivSurveys">Completed Individual Surveys</param>
        public QuizLeaderboard(DataManager dataManager, List<SurveyDescriptions> l_ASurveys, List<Generic_Configuration> l_Teams, List<GenericLink> l_AllHistoric, List<SurveyDescriptions> l_IndivSurveys, KeyValuePair<bool, KeyValuePair<string, string>> defaultQuizRound)
            : base(false)
        {
            dm = dataManager;

            // Hidden at first; SetListView shows it whenever a load ends with no rows.
            EmptyListLabel = new Label
            {
                Text = "Nothing found here",
                IsVisible = false,
                Margin = new Thickness(10, 0),
                FontFamily = dm.Options.QuizFontFamilyBold,
                TextColor = dm.Options.LandingPageLoginTextColor
            };

            // Visible and running from the start, because the first data request is issued below.
            // SetListView hides it.
            ai_Loader = new ActivityIndicator
            {
                Color = dm.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            currentQuizAndRound = defaultQuizRound;

            // Sets ActiveRound only when both titles are non-blank. For example, ("Quiz A", "Round
            // 1") sets it, while ("Quiz A", "") leaves it false.
            if (!String.IsNullOrWhiteSpace(defaultQuizRound.Value.Key))
            {
                if (!String.IsNullOrWhiteSpace(defaultQuizRound.Value.Value))
                {
                    ActiveRound = true;
                }
            }

            // ToList gives the page its own list objects, so later adds or removes on the caller's
            // lists do not change these. The items themselves are shared.
            l_AllTeams = l_Teams.ToList();

            // Uses a configured "Leaderboard" page title when the PageTitles dictionary has one;
            // otherwise uses the literal text.
            Title = dm.Options.PageTitles != null && dm.Options.PageTitles.Keys.Contains("Leaderboard") ? dm.Options.PageTitles["Leaderboard"] : "Leaderboard";
            // True when any multi-level configuration entry with key id 1085 has the value "1".
            HideSiteLeaderboard = dm.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 1085 && c.Value == "1");

            l_AlHistoricStarts = l_AllHistoric.ToList();
            BackgroundColor = dm.Options.PageBackground;
            l_AllTeamSurveys = l_ASurveys.ToList();
            l_AllIndividualSurveys = l_IndivSurveys.ToList();
            // Holds the individual surveys followed by the team surveys. ShowIndividualFilter is
            // therefore true when either list is non-empty.
            l_AllSurveys = l_IndivSurveys.ToList();
            l_AllSurveys.AddRange(l_AllTeamSurveys.ToList());

            ShowIndividualFilter = l_AllSurveys != null && l_AllSurveys.Count > 0;
            // The navigation bar is shown only on iOS; back button visibility comes from the
            // options.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasBackButton(this, dm.Options.ShowNavbarButtons);

            g_Body = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                Margin = new Thickness(0),

            };
            // Row 0 holds the category grid and row 1 the list area. The list, empty label and
            // loader all go into row 1.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //Category Selections
            g_Types = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(10, 5, 10, 5),
                RowSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = dataManager.Options.QuizPrimaryBGColor
            };

            // Row 0 holds the tiles. ShowTeamOptions and ShowIndividualOptions append two more
            // rows, and the Hide methods remove the last two.
            g_Types.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Types.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            g_Types.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            // The third column exists only when the site category is enabled. Every later span
            // uses 2 or 3 to match.
            if (!HideSiteLeaderboard) g_Types.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // The individual tile starts with the highlight colour because Individual is the
            // default category.
            g_Individual = new Grid
            {
                ClassId = "Individual",
                Margin = 0, Padding = 0,
                BackgroundColor = dataManager.Options.QuizSecondaryColor,
                HeightRequest = 55
            };
            g_Individual.Children.Add(new Image
            {
                Source = dm.Options.QuizLBIndividual,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                Margin = new Thickness(0, 0, 0, 0),
            });
            g_Individual.GestureRecognizers.Add(tap_LeaderTypes);

            g_Team = new Grid
            {
                ClassId = "Team",
                Margin = 0, Padding = 0,
                BackgroundColor = Color.White
            };
            g_Team.Children.Add(new Image
            {
                Source = dm.Options.QuizLBTeam,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 26,
                Margin = new Thickness(0, 0, 0, 0),
            });
            g_Team.GestureRecognizers.Add(tap_LeaderTypes);

            g_Site = new Grid
            {
                ClassId = "Site",
                Margin = 0, Padding = 0,
                BackgroundColor = Color.White
            };
            g_Site.Children.Add(new Image
            {
                Source = dm.Options.QuizLBSite,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                Margin = new Thickness(0, 0, 0, 0),
            });
            g_Site.GestureRecognizers.Add(tap_LeaderTypes);

            // Subscribed once here; the three tiles share it.
            tap_LeaderTypes.Tapped += SwitchLeaderboard;

            g_Types.Children.Add(g_Individual);
            g_Types.Children.Add(g_Team, 1, 0);
            if(!HideSiteLeaderboard)g_Types.Children.Add(g_Site, 2, 0);

            // A disabled, transparent button spanning all of row 0. Only its border is visible,
            // framing the tiles.
            g_Types.Children.Add(new Button
            {
                IsEnabled = false,
                BackgroundColor = Color.Transparent,
                BorderWidth = 1,
                CornerRadius = 0,
                BorderColor = dm.Options.QuizSecondaryColor,
            }, 0, HideSiteLeaderboard ? 2 : 3, 0, 1);

            // A one-pixel divider at the right edge of column 0; the next one does the same for
            // column 1.
            g_Types.Children.Add(new BoxView
            {
                         WidthRequest = 1,
                         VerticalOptions = LayoutOptions.FillAndExpand,
                         BackgroundColor = dm.Options.QuizSecondaryColor,
                         HorizontalOptions = LayoutOptions.End
            });
            g_Types.Children.Add(new BoxView
            {
                WidthRequest = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = dm.Options.QuizSecondaryColor,
                HorizontalOptions = LayoutOptions.End
            }, 1, 0);

            //end category selections

            //body Content
            g_Body.Children.Add(g_Types);

            // The list, empty label and loader overlap in the same cell. SetListView decides which
            // one can be seen by setting visibility.
            g_Body.Children.Add(lv_Leaders, 0, 1);
            g_Body.Children.Add(EmptyListLabel, 0, 1);

            lv_Leaders.SeparatorVisibility = SeparatorVisibility.None;
            lv_Leaders.RowHeight = 60;
            // Each TeamMembers item in l_Charts is rendered through ListViewTeamMembers.
            lv_Leaders.ItemTemplate = new DataTemplate(typeof(ListViewTeamMembers));
            lv_Leaders.ItemSelected += LeaderboardUserSelected;
            lv_Leaders.HasUnevenRows = true;
            lv_Leaders.BackgroundColor = BackgroundColor;
            g_Body.Children.Add(ai_Loader, 0, 1);

            // First request: individual totals for every parent, which the callback uses to pick
            // the default category. Passing null for Parent_Id asks for all rows.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param> {
                new Param("MultiId", dataManager.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", 2),
                new Param("Parent_Id", null), //null will return All
                new Param("Year", null),
                new Param("Exclude_Negative_Points", null),
                new Param("Additional_Information", true)
            }, (ar) =>
            {
                // The ranking loops rely on this descending order to spot ties by comparing each
                // row with the previous one.
                l_UserPoints = dataManager.DataAccess.GetList<PointsTotal>(ar).OrderByDescending(o => o.Total_Points).ToList();

                //New requirement whereby users can see $Individual by Default only if the surveys have been set up.
                //if none are set up then show the behaviour that was expected in some default options.
                //Unless if the defaultQuizRound.Key isTrue in whichcase we will show the Team Leaderboard
                if (!currentQuizAndRound.Key)
                {
                    //if we have individual options show them
                    if (ShowIndividualFilter)
                    {
                        // The options UI is posted to the main thread. When ActiveRound is set,
                        // the call below only builds l_TempMuIdList, and drawing waits for the
                        // preselected tournament that the picker timer applies.
                        ShowIndividualOptions();
                    }
                    //now show the list of individuals for that filter
                    DrawIndividualLeaderboardAllQuizes(!ActiveRound);
                }
                else
                {
                    //Do the same as though team had been selected
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //Show team as active.
                        g_Team.BackgroundColor = dm.Options.QuizSecondaryColor;
                        g_Individual.BackgroundColor = Color.White;
                        g_Site.BackgroundColor = Color.White;
                        LeaderboardType = "Team";
                        // No draw is called on this path. ShowTeamOptions' 200 ms timer selects
                        // the preselected tournament, and that picker handler fetches and draws,
                        // so b_DataReturned stays false until then.
                        ShowTeamOptions();
                    });
                }
            });

            // Content is assigned while the request above may still be pending; the loader covers
            // the list area in the meantime.
            Content = g_Body;
        }


        private void LeaderboardUserSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Team and site rows do not open profiles, so their selection is cleared at once.
            if (LeaderboardType != "Individual")
            {
                ((ListView)sender).SelectedItem = null;
                return;
            }

            TeamMembers t;
            // Clearing the selection raises this event again with a null item, and that call skips
            // navigation here.
            if ((t = e.SelectedItem as TeamMembers) != null)
            {
                UserRank = t.RankingOrder;
                UserPoints = t.UserPoints;

                // The quiz part comes from the individual tournament picker, falling back to the
                // default text when no picker or selection exists.
                QuizAndRoundString = cp_IndividualTournament?.SelectedItem?.ToString() ?? "Quiz performance";
                // Index 0 is "All Rounds", so the round is appended only for a specific round. For
                // example, "Quiz A" with "Round 2" becomes "Quiz A - Round 2". A null picker makes
                // the comparison false.
                if (cp_IndividualRounds?.SelectedIndex > 0) QuizAndRoundString = $"{QuizAndRoundString} - {cp_IndividualRounds.SelectedItem}";

                Navigation.PushAsync(new UserProfile(dm, t.MultiUserId, (object)false));
            }
            // The delay lets the tap highlight show before the row is deselected, so the same row
            // can be tapped again later.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                ((ListView)sender).SelectedItem = null;
                return false;
            });
        }

        //Switch between the leaderboard categories
        private void SwitchLeaderboard(object sender, EventArgs e)
        {
            var grid = (Grid)sender;
            // Ignores taps until the previous load has reached SetListView.
            if (!b_DataReturned) return;

            // Clears rows and the binding, shows the loader, and blocks further taps until this
            // load ends.
            l_Charts.Clear();
            lv_Leaders.ItemsSource = null;
            ai_Loader.IsVisible = true;
            b_DataReturned = false;

            // Must run before LeaderboardType is reassigned, because it removes the option rows
            // belonging to the category being left. Individual rows exist only when
            // ShowIndividualFilter is true, so the check matches how they were added.
            if (LeaderboardType == "Team") HideTeamOptions();
            if (LeaderboardType == "Individual" && ShowIndividualFilter) HideIndividualOptions();
            LeaderboardType = grid.ClassId;
            // Clears every highlight; the case below highlights the chosen tile.
            g_Team.BackgroundColor = g_Individual.BackgroundColor = g_Site.BackgroundColor = Color.White;

            switch (grid.ClassId)
            {
                case "Individual":
                    g_Individual.BackgroundColor = dm.Options.QuizSecondaryColor;
                    // Redraws from the cached l_UserPoints without fetching.
                    if(ShowIndividualFilter) ShowIndividualOptions();
                    DrawIndividualLeaderboardAllQuizes();
                    break;
                case "Team":
                    g_Team.BackgroundColor = dm.Options.QuizSecondaryColor;
                    ShowTeamOptions();
                    // On the first team visit, GetTeamSiteInfo fetches the team creators and
                    // sites, and that chain ends in DrawTeamLeaderboard(null, null). Later visits
                    // skip straight to the draw.
                    if (!l_AllSiteDetails.Any()) GetTeamSiteInfo();
                    else DrawTeamLeaderboard(null, null);
                    break;
                case "Site":
                    g_Site.BackgroundColor = dm.Options.QuizSecondaryColor;
                    // The same chain as for Team, ending in DrawSiteLeaderboard because "Site" is
                    // passed along.
                    if (!l_AllSiteDetails.Any()) GetTeamSiteInfo("Site");
                    else DrawSiteLeaderboard();
                    break;
            }
        }

        /// <summary>
        /// Must run on the main thread; every caller posts it with BeginInvokeOnMainThread.
        /// </summary>
        private void SetListView()
        {
            var foundSome = l_Charts.Any();
            // Reassigns the same list instance. Because the draw paths set ItemsSource to null
            // first, rebinding makes the list show l_Charts as it stands now.
            lv_Leaders.ItemsSource = l_Charts;
            lv_Leaders.IsVisible = foundSome;
            EmptyListLabel.IsVisible = !foundSome;
            ai_Loader.IsVisible = false;
            // Marks the load finished so category taps work again.
            b_DataReturned = true;
        }


        #region INDIVIDUAL DATA

        /// <summary>
        /// Show the user profiles by total points acheived across all Quizes
        /// </summary>
        private void DrawIndividualLeaderboardAllQuizes(bool DrawList = true)
        {
            // Overall totals carry no quiz or round, so the title text returns to the default.
            QuizAndRoundString = "Quiz performance";
            int i_UserTotal = 0;
            //to handle instances where their point values are the same meaning that they are on the same rank.
            int i_Rank, DrawRank;
            // Competition ranking: i_Rank counts rows and DrawRank goes down by one for each
            // consecutive tie. For totals 50, 50, 40 the ranks are 1, then 2-1=1, then 3+0=3. With
            // three 50s: 1, 1, 1.
            i_Rank = DrawRank = i_UserTotal;
            l_TempMuIdList.Clear();
            foreach (var points in l_UserPoints)
            {

                // Compares with the previous row's total; the list is sorted in descending order,
                // so equal totals are next to each other.
                if (points.Total_Points == i_UserTotal)
                {
                    DrawRank--;
                }
                else
                {
                    DrawRank = 0;
                }

                // When DrawList is false, no rows are added. i_Rank still counts only inside the
                // initializer, but the lookup below is built either way.
                if(DrawList) l_Charts.Add(new TeamMembers
                {
                    MultiUserId = points.Parent_Id,
                    UserPosition = points.Site_Name ?? "No Site",
                    ProfilePic = points.ProfilePic ?? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                    FullName = points.FullName,
                    UserPoints = points.Total_Points.ToString(),
                    TeamMember = true,
                    StaffList = false,
                    ShowRank = true,
                    RankWidth = 48,
                    RankingOrder = ((++i_Rank) + DrawRank).ToString(),
                    NameSize = points.FullName.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                    TitleFont = dm.Options.QuizFontFamilyBold,
                    NormalFont = dm.Options.QuizFontFamily
                });

                 // Firstname and Surname both hold the full name. DrawIndividualLeaderboard shows
                 // Firstname as the display name.
                 l_TempMuIdList.Add(new MultiUserSummary {
                    MultiUserId = points.Parent_Id,
                    MultiId = dm.MultiUser.MultiId,
                    Firstname = points.FullName,
                    Surname = points.FullName,
                    SiteName = points.Site_Name ?? "No Site"
                    });

                // Remembers this total so the next row can detect a tie.
                i_UserTotal = points.Total_Points;
            }

            // Without DrawList, the binding and loader are left alone. CallProfilePictures then
            // gets an empty id list.
            if (DrawList) Device.BeginInvokeOnMainThread(SetListView);
            // Table id 2 sends the picture results to the individual branch of
            // CallProfilePictures.
            CallProfilePictures(2);
        }

        /// <summary>
        /// Show an indivual's surveys by points - Filter based on other options
        /// </summary>
        /// <param name="surveySections"></param>
        private void DrawIndividualLeaderboard(List<SurveySectionList> surveySections)
        {
            // These counters are captured by the callback below and used with the same tie scheme
            // as DrawIndividualLeaderboardAllQuizes.
            int i_UserTotal = 0;
            int i_Rank = 0;
            int DrawRank = 0;
            // One Object_Type_Id per section, all with Type_Id 118. __type holds the type name
            // string sent with each element.
            var sids = new Object_Type_Id[surveySections.Count];
            for (var i = 0; i < surveySections.Count; i++)
            {
                sids[i] = new Object_Type_Id
                {
                    __type = "Object_Type_Id:#BravatecMobileDataAccess",
                    Object_Id = surveySections[i].Id,
                    Type_Id = 118
                };
            }

            // The Point_Parent list limits the totals to the given sections. One section gives a
            // round view; all sections give a whole tournament.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", 2),
                new Param("Parent_Id", null), //null will return All
                new Param("Point_Parent", "Object_Type_Id_List", sids, "Input")
            }, (ar) =>
            {
                // Sorted descending so ties sit next to each other for the ranking loop.
                l_IndividualBreakdown = dm.DataAccess.GetList<PointsTotal>(ar);
                l_IndividualBreakdown = l_IndividualBreakdown.OrderByDescending(o => o.Total_Points).ToList();

                // Rows are appended on the main thread, so the list is never changed while bound
                // on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var points in l_IndividualBreakdown)
                    {

                        if (points.Total_Points == i_UserTotal)
                        {
                            DrawRank--;
                        }
                        else
                        {
                            DrawRank = 0;
                        }
                        // Names and sites come from the overall-totals lookup, because these
                        // section rows are joined by Parent_Id.
                        var user = l_TempMuIdList.FirstOrDefault(f => f.MultiUserId == points.Parent_Id);

                        //remember the next one onwards so we can show any ties. 33-33
                        i_UserTotal = points.Total_Points;

                        // Rows whose user is not in l_TempMuIdList are skipped. Their rank numbers
                        // are not consumed because ++i_Rank runs only inside the initializer.
                        if (user != null) l_Charts.Add(new TeamMembers
                        {
                            MultiUserId = points.Parent_Id,
                            UserPosition = user.SiteName,
                            ProfilePic = points.ProfilePic ?? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                            FullName = user.Firstname,
                            UserPoints = points.Total_Points.ToString(),
                            TeamMember = true,
                            StaffList = false,
                            ShowRank = true,
                            RankWidth = 48,
                            RankingOrder = ((++i_Rank) + DrawRank).ToString(),
                            NameSize = user.Firstname.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                            TitleFont = dm.Options.QuizFontFamilyBold,
                            NormalFont = dm.Options.QuizFontFamily
                        });
                    }

                    // A nested post: already on the main thread, it queues SetListView to run
                    // after this block.
                    Device.BeginInvokeOnMainThread(SetListView);
                    CallProfilePictures(2);
                });
            });
        }

        #endregion

        #region TEAM INDIVIDUAL LEADERBOARDS
        /// <summary>
        /// Load the site details, then draw the site or team leaderboard
        /// </summary>
        /// <param name="s_Type"></param>
        private void GetAllSiteDetails(string s_Type = "")
        {
            // First step of the site chain: load the site list into the shared dm.l_Sites.
            dm.DataAccess.CallProcedure(dm.SessionId, "GetSites", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId)
            }, (ar) =>
            {
                dm.l_Sites = dm.DataAccess.GetList<Site_View>(ar);

                // Second step: fetch the Multi record for every site id just loaded.
                dm.DataAccess.CallProcedure(dm.SessionId, "GetMultis", new List<Param> {
                    new Param("MultiIds", "idlist", dm.l_Sites.Select(s => (object)s.SiteId).ToArray(), "Input")
                 }, (ar2) =>
                 {
                     l_AllSiteDetails = dm.DataAccess.GetList<Multi>(ar2);
                     // s_Type is "Site" only when the chain started from the Site tile; any other
                     // value draws the team list.
                     if (s_Type == "Site")
                         DrawSiteLeaderboard();
                     else
                         DrawTeamLeaderboard(null, null); //currently does not filter based on surveys
                 });
            });
        }

        //Draw the Team Leaderboard with survey sections
        private void DrawTeamLeaderboard(SurveyDescriptions survey, List<SurveySectionList> sections)
        {
            // Team totals from table 17 with Year -1, for all parents. The survey and sections are
            // passed on to CalculateRoundScores.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", 17),
                new Param("Parent_Id", null), //null will return All
                new Param("Year",-1)
            }, (ar) =>
            {
                l_TeamPoints = dm.DataAccess.GetList<PointsTotal>(ar);
                l_TeamPoints = l_TeamPoints.OrderByDescending(o => o.Total_Points).ToList();
                CalculateRoundScores(survey, sections);
            });
            // Set here as well, so redraws started by the pickers also block category taps until
            // SetListView runs.
            b_DataReturned = false;
        }

        /// <summary>
        /// Calculate the average scores based on the round/sections for the team
        /// </summary>
        /// <param name="survey"></param>
        /// <param name="sections"></param>
        private void CalculateRoundScores(SurveyDescriptions survey, List<SurveySectionList> sections)
        {
            
            //Show a generic list of the teams
            if (survey == null)
            {
                // With no survey, teams are ranked on their overall averages.
                DrawGlobalTeamList();
                return;
            }

            //Then use the genericlink tables and filter by object_id for the section Id
            var sids = new Object_Type_Id[sections.Count];
            // Builds one Object_Type_Id (Type_Id 118) for each chosen section, so the request
            // returns points earned in those sections only.
            for (var i = 0; i < sections.Count; i++)
            {
                sids[i] = new Object_Type_Id
                {
                    __type = "Object_Type_Id:#BravatecMobileDataAccess",
                    Object_Id = sections[i].Id,
                    Type_Id = 118
                };
            }
            // Per-section team totals from table 17, filtered by the section list.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", 17),
                new Param("Parent_Id", null), //null will return All
                new Param("Point_Parent", "Object_Type_Id_List", sids, "Input")
            }, (ar) =>
            {
                l_TeamBreakdown = dm.DataAccess.GetList<PointsTotal>(ar);
                l_TeamBreakdown = l_TeamBreakdown.OrderByDescending(o => o.Total_Points).ToList();

                foreach (var pt in l_TeamBreakdown)
                {
                    // One section means a single round, so appearances are counted against that
                    // section id only.
                    if (sections.Count == 1)
                    {
                        //Find out how many times they were in that section - They may or may not have been in the
                        //team suring the survey to give them points so we need to throw away the ones they were not.
                        var TotalValue = l_AlHistoricStarts
                            .Count(c => c.Link_Id == pt.Parent_Id && c.Object_Id == sections[0].Id);
                        // Average equals points divided by appearances. For example, 90 points
                        // over 4 appearances gives 22.5. With no recorded appearance, the total is
                        // used as is.
                        if (TotalValue > 0)
                        {
                            //Divide the total points by the number of instances they competed
                            pt.AvgPoints = (double)pt.Total_Points / TotalValue;
                        }
                        else
                        {
                            pt.AvgPoints = pt.Total_Points / 1d;
                        }
                    }
                    else
                    {
                        // Several sections: any appearance in any of them counts. For example,
                        // appearances in 3 of the sections with 60 points gives 20.
                        var l_SectionIds = sections.Select(s => s.Id).ToList();
                        if (l_AlHistoricStarts.Any(c => c.Link_Id == pt.Parent_Id && l_SectionIds.Contains(c.Object_Id)))
                            pt.AvgPoints =
                                (double)pt.Total_Points / l_AlHistoricStarts.Count(c => c.Link_Id == pt.Parent_Id && l_SectionIds.Contains(c.Object_Id));
                        else
                            pt.AvgPoints = pt.Total_Points;
                    }

                    // Rounds to two decimals, with halves rounded away from zero. For example, 10
                    // points over 3 appearances gives 3.33.
                    pt.AvgPoints = Math.Round(pt.AvgPoints, 2, MidpointRounding.AwayFromZero);
                }
                DrawFilteredTeamList();
            });
        }

        //For when we do not filter teams based on survey.
        private void DrawGlobalTeamList()
        {
            // iPos counts drawn teams, OffSet tracks ties, and s_Data holds the previous average
            // for comparison.
            var iPos = 0;
            int OffSet = 0;
            var s_Data = 0d;
            foreach (var pt in l_TeamPoints)
            {
                // The average uses every appearance the team has across all surveys. For example,
                // 45 points over 3 appearances gives 15. A team with no appearances keeps its
                // total.
                if (l_AlHistoricStarts.Any(c => c.Link_Id == pt.Parent_Id))
                {
                    pt.AvgPoints = Convert.ToDouble((double)pt.Total_Points / l_AlHistoricStarts.Count(c => c.Link_Id == pt.Parent_Id));
                }
                else
                {
                    pt.AvgPoints = pt.Total_Points / 1d;
                }

                pt.AvgPoints = Math.Round(pt.AvgPoints, 2, MidpointRounding.AwayFromZero);
            }
            // Ranked by average, not total, so a team with fewer appearances can rank above one
            // with more points.
            foreach (var pt in l_TeamPoints.OrderByDescending(o => o.AvgPoints))
            {
                // Rows whose team is not in l_AllTeams are skipped and consume no rank.
                var team = l_AllTeams.FirstOrDefault(f => f.Id == pt.Parent_Id);
                if (team != null)
                {
                    // The team is placed at the site of its creator: Create_Id leads to the
                    // creator's user record, whose SiteId leads to dm.l_Sites.
                    var mus = l_TeamSiteLeaderInfo.FirstOrDefault(f => f.MultiUserId == team.Create_Id);
                    Site_View site = null;
                    if (mus != null && mus.SiteId != null)
                        site = dm.l_Sites.FirstOrDefault(f => f.SiteId == mus?.SiteId);
                    // Used when the creator, the creator's SiteId or the site cannot be found.
                    pt.Site_Name = site?.SiteName ?? "head Office";
                    // Same tie scheme as the individual lists. For averages 20, 20, 15 the ranks
                    // are 1, 1, 3.
                    if (pt.AvgPoints == s_Data)
                    {
                        OffSet--;
                    }
                    else
                    {
                        OffSet = 0;
                    }

                    l_Charts.Add(new TeamMembers
                    {
                        MultiUserId = pt.Parent_Id,
                        UserPosition = pt.Site_Name,
                        ProfilePic = pt.ProfilePic ?? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                        FullName = team.Value,
                        UserPoints = pt.AvgPoints.ToString(),
                        TeamMember = true,
                        StaffList = false,
                        ShowRank = true,
                        RankWidth = 48,
                        RankingOrder = ((++iPos) + OffSet).ToString(),
                        NameSize = team.Value.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                        TitleFont = dm.Options.QuizFontFamilyBold,
                        NormalFont = dm.Options.QuizFontFamily
                    });

                    // Remembers this average so the next team can detect a tie.
                    s_Data = pt.AvgPoints;
                }
            }
            Device.BeginInvokeOnMainThread(SetListView);
            // Table id 17 sends the picture results to the team branch.
            CallProfilePictures(17);
        }

        //Order the team list based upon the filtered selections by survey sections.
        private void DrawFilteredTeamList()
        {
            var i_Rank = 0;
            var i_UserTotal = 0;

            // The list is stored in ascending order and iterated in descending order. The Count
            // checks below scan the whole list for teams with equal averages.
            l_TeamBreakdown = l_TeamBreakdown.OrderBy(o => o.AvgPoints).ToList();
            foreach (var pt in l_TeamBreakdown.OrderByDescending(o => o.AvgPoints))
            {
                var team = l_AllTeams.FirstOrDefault(f => f.Id == pt.Parent_Id);
                if (team != null)
                {
                    // Looks for a site whose SiteId equals the team's Parent_Id, otherwise "Head
                    // Office".
                    var site = dm.l_Sites.FirstOrDefault(f => f.SiteId == pt.Parent_Id);
                    if (site != null)
                    {
                        pt.Site_Name = site.SiteName;
                    }
                    else
                    {
                        pt.Site_Name = "Head Office";
                    }

                    // i_UserTotal is not updated inside the loop, so every row with non-zero
                    // Total_Points takes this branch and raises i_Rank by one before recording it.
                    if (pt.Total_Points != i_UserTotal)
                    {
                        i_Rank++;
                        // RankOrder gets "=" when another row shares this average. For example,
                        // two teams at 12.5 record "1=" and "2=", while the list shows 1 and 2
                        // from i_Rank.
                        if (l_TeamBreakdown.Count(c => c.AvgPoints == pt.AvgPoints) > 1)
                        {
                            pt.RankOrder = i_Rank + "=";
                        }
                        else
                        {
                            pt.RankOrder = i_Rank.ToString();
                        }
                    }
                    else
                    {
                        if (l_TeamBreakdown.Count(c => c.AvgPoints == pt.AvgPoints) > 1)
                        {
                            pt.RankOrder = i_Rank + "=";
                        }
                        else
                        {
                            pt.RankOrder = i_Rank.ToString();
                        }
                        i_Rank++;
                    }

                    // RankingOrder uses i_Rank; the "=" form stays on the PointsTotal's RankOrder.
                    l_Charts.Add(new TeamMembers
                    {
                        MultiUserId = pt.Parent_Id,
                        UserPosition = pt.Site_Name,
                        ProfilePic = pt.ProfilePic ?? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                        FullName = team.Value,
                        UserPoints = pt.AvgPoints.ToString(),
                        TeamMember = true,
                        StaffList = false,
                        ShowRank = true,
                        RankWidth = 48,
                        RankingOrder = i_Rank.ToString(),
                        NameSize = team.Value.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                        TitleFont = dm.Options.QuizFontFamilyBold,
                        NormalFont = dm.Options.QuizFontFamily
                    });
                }

            }
            Device.BeginInvokeOnMainThread(SetListView);
            CallProfilePictures(17);
        }

        //Leaderboard by site locations
        private void DrawSiteLeaderboard()
        {

            // Uses the shared site list when it is already loaded.
            if (dm.l_Sites.Count > 0)
            {
                GetSiteData();
                return;
            }

            //when these are not configured yet. Try and get them
            dm.DataAccess.CallProcedure(dm.SessionId, "GetSites", new List<Param>
            {
                new Param("MultiId", dm.MultiUser.MultiId)
            }, (ar) =>
            {
                 // Fills the shared site list first, so GetSiteData has it.
                 dm.l_Sites = dm.DataAccess.GetList<Site_View>(ar);

                GetSiteData();
            });
        }

        private void GetSiteData()
        {
            // Site totals are fetched once per page; later visits redraw from this cache.
            if (l_SitePoints.Count > 0)
            {
                DrawSiteList();
                return;
            }

            //when no sites have points associated then call the totals
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", 50),
                new Param("Parent_Id", null), //null will return All
                new Param("Year", -1)
            }, (ar) =>
            {
                // Site totals from table 50, sorted descending for the tie check in DrawSiteList.
                l_SitePoints = dm.DataAccess.GetList<PointsTotal>(ar);
                l_SitePoints = l_SitePoints.OrderByDescending(o => o.Total_Points).ToList();
                DrawSiteList();
            });

            return;
        }

        private void GetTeamSiteInfo(string s_Type = "")
        {
            // Fetches the active users whose ids match each team's Create_Id, for placing teams at
            // their creator's site.
            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsers", new List<Param> {
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Active", 1),
                new Param("MultiUserIds", "idlist", l_AllTeams.Select(s => (object)s.Create_Id).ToArray(), "Input")
            }, (ar) =>
            {
                l_TeamSiteLeaderInfo = dm.DataAccess.GetList<MultiUser>(ar);
                // Goes on to the site chain, passing s_Type through so it ends in the right draw
                // method.
                GetAllSiteDetails(s_Type);
            });

            return;
        }

        private void DrawSiteList()
        {

            var i_Rank = 0;
            var i_UserTotal = 0;
            int OffSet = 0;
            foreach (var pt in l_SitePoints)
            {
                // Matches by MultiId: the site's Multi record supplies the company name as the row
                // title and Address1 as the subtitle.
                var site = l_AllSiteDetails.FirstOrDefault(f => f.MultiId == pt.Parent_Id);
                pt.Firstname = site?.CompanyName ?? "Head Office";
                pt.Site_Name = site?.Address1 ?? "--";
                // i_Rank is raised before the tie offset is applied. For totals 80, 80, 60 the
                // ranks are 1, 2-1=1, 3.
                i_Rank++;
                if (pt.Total_Points == i_UserTotal)
                {
                    OffSet--;
                }
                else
                {
                    OffSet = 0;
                }
                // Site rows have no own picture, so the list template receives null.
                l_Charts.Add(new TeamMembers
                {
                    MultiUserId = pt.Parent_Id,
                    UserPosition = pt.Site_Name,
                    ProfilePic = null,
                    FullName = pt.Firstname,
                    UserPoints = pt.Total_Points.ToString(),
                    TeamMember = true,
                    StaffList = false,
                    ShowRank = true,
                    RankWidth = 48,
                    RankingOrder = (i_Rank + OffSet).ToString(),
                    NameSize = pt.Firstname.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                    TitleFont = dm.Options.QuizFontFamilyBold,
                    NormalFont = dm.Options.QuizFontFamily
                });

                i_UserTotal = pt.Total_Points;
            }

            Device.BeginInvokeOnMainThread(SetListView);
            // Table id 2 is used here too, so any picture lookup for these ids goes through the
            // individual branch.
            CallProfilePictures(2);
        }

        private void CallProfilePictures(int TableId)
        {
            // Asks for configuration rows with key id 167 under the given table for every id drawn
            // in l_Charts. l_Charts is read now, after rows were appended synchronously.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", new List<Param>{
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", TableId),
                new Param("Generic_Configuration_Key_Id", 167),
                new Param("Parent_Id_List", "idlist", l_Charts.Select(s => (object)s.MultiUserId).ToArray(), "Input")
            }, (ar2) =>
            {
                var l_ProfileIds = dm.DataAccess.GetList<Generic_Configuration>(ar2);
                // Keeps only finished uploads, then one row per owner: the last returned. For
                // example, three completed rows for owner 7 reduce to the final one.
                l_ProfileIds = l_ProfileIds.Where(w => w.Value == "Upload Completed").GroupBy(g => g.Parent_Id).Select(s => s.Last()).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Table 17 goes to the team picture loader; any other id goes to the
                    // individual loader.
                    if (TableId == 17)
                        GetAllTeamPics(l_ProfileIds);
                    else
                        GetAllIndividualProfilePics(l_ProfileIds);
                });
            });
        }
        #endregion


        #region SELECTION OPTIONS
        //Create the controls for the selections of options to choose from.
        private void ShowTeamOptions()
        {
            // These two rows hold the tournament and round pickers. HideTeamOptions later removes
            // them from the end of the row list.
            g_Types.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_Types.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

            cp_Tournament = new PickerExtended
            {
                HeightRequest = 45,
                BackgroundColor = Color.Transparent,
                TextColor = dm.Options.QuizButtonText,
                Title = "--All Tournaments--",
                PlaceholderTextColor = dm.Options.QuizPrimaryColor,
                Margin = new Thickness(0, 0),
                VerticalOptions = LayoutOptions.Center
            };

            // The wrapper shows a label and keeps the picker hidden; tapping the label opens the
            // picker.
            cpr_Tournament = new CustomPickerRenderer(cp_Tournament);

            Frame frame_Tournament = new Frame
            {
                BackgroundColor = dm.Options.QuizButtonBG,
                CornerRadius = 5,
                Content = cpr_Tournament
            };
            // Row 1, spanning all tile columns.
            g_Types.Children.Add(frame_Tournament, 0, HideSiteLeaderboard ? 2 : 3, 1, 2);

            // Disabled until the sections for a chosen tournament arrive.
            cp_Rounds = new PickerExtended
            {
                IsEnabled = false,
                HeightRequest = 45,
                BackgroundColor = Color.Transparent,
                TextColor = dm.Options.QuizButtonText,
                Title = "--Select Round--",
                PlaceholderTextColor = dm.Options.QuizPrimaryColor,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };

            // Picker positions start at 1 for surveys, after the "All Tournaments" entry added at
            // index 0.
            int rCount = 1;
            cp_Tournament.Items.Add("All Tournaments");

            // Newest first by LiveStartDate. The same ordering fills both the picker and
            // l_TournamentNames, so each index maps to the right survey.
            foreach (var a in l_AllTeamSurveys.OrderByDescending(o => o.LiveStartDate))
            {
                l_TournamentNames.Add(new KeyValuePair<int, SurveyDescriptions>(rCount, a));
                cp_Tournament.Items.Add(a.Title);
                rCount++;
            }

            cp_Tournament.SelectedIndexChanged += (sender, e) =>
            {
                // Rounds stay disabled until the new tournament's sections are loaded.
                cp_Rounds.IsEnabled = false;
                // Records the chosen quiz as a team selection. The previous round title is kept
                // only if the earlier state was a team selection of this same quiz; otherwise it
                // becomes "".
                currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(true, new KeyValuePair<string, string>(cp_Tournament.SelectedItem.ToString(), currentQuizAndRound.Key && currentQuizAndRound.Value.Key == cp_Tournament.SelectedItem.ToString() ? currentQuizAndRound.Value.Value : ""));

                // "All Tournaments" redraws the overall team ranking from l_TeamPoints without a
                // request, and leaves only "All Rounds" in the disabled round picker.
                if (cp_Tournament.SelectedIndex == 0)
                {
                    l_Charts.Clear();
                    lv_Leaders.ItemsSource = null;
                    cp_Rounds.Items.Clear();
                    cp_Rounds.Items.Add("All Rounds");
                    DrawGlobalTeamList();
                    return;
                }

                // Looks up the survey by picker index; index 0 has already been handled above.
                var kvp = l_TournamentNames.FirstOrDefault(f => f.Key == cp_Tournament.SelectedIndex);
                sd_Current = l_AllTeamSurveys.FirstOrDefault(f => f.Id == kvp.Value.Id);

                // Loads the tournament's sections, which become the round choices and the filter
                // for team points.
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveySection", new List<Param>
                {
                    new Param("Id", null),
                    new Param("SurveyId", sd_Current.Id)
                }, (ar) =>
                {
                    l_SurveySections = dm.DataAccess.GetList<SurveySectionList>(ar);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var r_Act = 1;
                        // The handler is detached while the items are cleared, so clearing does
                        // not start a draw with stale sections. Removing before adding keeps
                        // exactly one subscription.
                        cp_Rounds.SelectedIndexChanged -= Cp_Rounds_SelectedIndexChanged;
                        cp_Rounds.Items.Clear();
                        l_RoundNames.Clear();
                        cp_Rounds.Items.Add("All Rounds");
                        cp_Rounds.SelectedIndexChanged += Cp_Rounds_SelectedIndexChanged;

                        // Sections are added in the order returned, matching the keys in
                        // l_RoundNames one to one.
                        foreach (var a in l_SurveySections)
                        {
                            l_RoundNames.Add(new KeyValuePair<int, SurveySectionList>(r_Act, a));
                            cp_Rounds.Items.Add(a.Title);
                            r_Act++;
                        }

                        cp_Rounds.IsEnabled = true;
                        l_Charts.Clear();
                        lv_Leaders.ItemsSource = null;
                        ai_Loader.IsVisible = true;

                        // Restores a preselected round. Setting SelectedIndex fires
                        // Cp_Rounds_SelectedIndexChanged, which draws that round. A title not in
                        // the list gives IndexOf -1.
                        if (currentQuizAndRound.Key)
                        {
                            if (currentQuizAndRound.Value.Value != null)
                            {
                                cp_Rounds.SelectedIndex = cp_Rounds.Items.IndexOf(currentQuizAndRound.Value.Value);
                            }
                        }

                        // With no round selected, every section of the tournament is drawn.
                        if (cp_Rounds.SelectedIndex == -1)
                            DrawTeamLeaderboard(sd_Current, l_SurveySections);
                        //Now if we opt back to team we want to bring the leaderboard back to default
                        currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(false, new KeyValuePair<string, string>(null, null));
                    });
                });
            };

            // A team preselection picks its tournament after 200 ms, and that picker handler takes
            // over the loading.
            if (currentQuizAndRound.Key)
            {
                if (currentQuizAndRound.Value.Key != null)
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                    {
                        cp_Tournament.SelectedIndex = cp_Tournament.Items.IndexOf(currentQuizAndRound.Value.Key);
                        return false;
                    });
                }
            }

            cpr_Rounds = new CustomPickerRenderer(cp_Rounds);

            Frame frame_Rounds = new Frame
            {
                BackgroundColor = dm.Options.QuizButtonBG,
                CornerRadius = 5,
                Content = cpr_Rounds
            };
            // Row 2, directly under the tournament picker.
            g_Types.Children.Add(frame_Rounds, 0, HideSiteLeaderboard ? 2 : 3, 2, 3);
        }

        private void Cp_Rounds_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cp_Rounds.SelectedItem != null)
            {
                // Keeps the quiz title and records the round title, so the selection can be
                // restored later.
                currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(true, new KeyValuePair<string, string>(currentQuizAndRound.Value.Key, cp_Rounds.SelectedItem.ToString()));
            }
            else
            {
                currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(false, new KeyValuePair<string, string>(null, null));
            }

            // Index 0 ("All Rounds") or -1 has no map entry, so FirstOrDefault returns the default
            // pair with Key 0, which selects the all-sections branch.
            var kvp = l_RoundNames.FirstOrDefault(f => f.Key == cp_Rounds.SelectedIndex);
            if (kvp.Key != 0)
            {
                // A one-element list, so CalculateRoundScores takes its single-section branch and
                // averages over that round's appearances only.
                var kvp_Sec = l_SurveySections.Where(f => f.Id == kvp.Value?.Id).ToList();

                if (kvp_Sec != null)
                {
                    l_Charts.Clear();
                    lv_Leaders.ItemsSource = null;
                    ai_Loader.IsVisible = true;
                    DrawTeamLeaderboard(sd_Current, kvp_Sec);
                }
            }
            else
            { //All Sections
                l_Charts.Clear();
                lv_Leaders.ItemsSource = null;
                ai_Loader.IsVisible = true;
                DrawTeamLeaderboard(sd_Current, l_SurveySections);
            }
        }

        //Team Options
        private void HideTeamOptions()
        {
            // Removes the two rows ShowTeamOptions appended. This relies on them still being the
            // last row definitions.
            g_Types.RowDefinitions.RemoveAt(g_Types.RowDefinitions.Count - 1);
            g_Types.RowDefinitions.RemoveAt(g_Types.RowDefinitions.Count - 1);

            // Removes the Frame that holds each wrapper, falling back to the wrapper itself when
            // its Parent is not a View.
            g_Types.Children.Remove(cpr_Tournament.Parent as View ?? cpr_Tournament);
            g_Types.Children.Remove(cpr_Rounds.Parent as View ?? cpr_Rounds);
        }

        // Individual Options
        private void HideIndividualOptions()
        {
            // Removes the two rows ShowIndividualOptions appended, which must still be the last
            // rows.
            g_Types.RowDefinitions.RemoveAt(g_Types.RowDefinitions.Count - 1);
            g_Types.RowDefinitions.RemoveAt(g_Types.RowDefinitions.Count - 1);

            // Removes each Frame holding a picker wrapper, so the grid no longer shows the
            // individual pickers.
            g_Types.Children.Remove(cpr_IndividualTournament.Parent as View ?? cpr_IndividualTournament);
            g_Types.Children.Remove(cpr_IndividualRounds.Parent as View ?? cpr_IndividualRounds);
        }

        //Create the controls for the selections of options to choose from.
        private void ShowIndividualOptions()
        {
            try
            {
                // Posted to the main thread because the constructor calls this from a data
                // callback.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Rows 1 and 2 for the individual pickers, removed later by
                    // HideIndividualOptions.
                    g_Types.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                    g_Types.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

                    cp_IndividualTournament = new PickerExtended
                    {
                        HeightRequest = 45,
                        BackgroundColor = Color.Transparent,
                        TextColor = dm.Options.QuizButtonText,
                        Title = "--All Points--",
                        PlaceholderTextColor = dm.Options.QuizPrimaryColor,
                        Margin = new Thickness(0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };

                    cpr_IndividualTournament = new CustomPickerRenderer(cp_IndividualTournament);

                    Frame frame_Tournament = new Frame
                    {
                        BackgroundColor = dm.Options.QuizButtonBG,
                        CornerRadius = 5,
                        Content = cpr_IndividualTournament
                    };
                    g_Types.Children.Add(frame_Tournament, 0, HideSiteLeaderboard ? 2 : 3, 1, 2);

                    cp_IndividualRounds = new PickerExtended
                    {
                        IsEnabled = false,
                        HeightRequest = 45,
                        BackgroundColor = Color.Transparent,
                        TextColor = dm.Options.QuizButtonText,
                        Title = "--Select Round--",
                        PlaceholderTextColor = dm.Options.QuizPrimaryColor,
                        Margin = new Thickness(0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };

                    int rCount = 1;
                    // Index 0 means overall points, which
                    // Cp_IndividualTournament_SelectedIndexChanged answers from cached totals.
                    cp_IndividualTournament.Items.Add("All Points");

                    // Newest first; the picker and l_IndividualTournamentNames share this order so
                    // each index maps to its survey.
                    foreach (var a in l_AllIndividualSurveys.OrderByDescending(o => o.LiveStartDate))
                    {
                        l_IndividualTournamentNames.Add(new KeyValuePair<int, SurveyDescriptions>(rCount, a));
                        cp_IndividualTournament.Items.Add(a.Title);
                        rCount++;
                    }


                    cp_IndividualTournament.SelectedIndexChanged += Cp_IndividualTournament_SelectedIndexChanged;
                    // Applies an individual preselection (Key false) after 200 ms by selecting the
                    // quiz title, which starts the section load.
                    if (!currentQuizAndRound.Key)
                    {
                        if (currentQuizAndRound.Value.Key != null)
                        {
                            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                            {
                                cp_IndividualTournament.SelectedIndex = cp_IndividualTournament.Items.IndexOf(currentQuizAndRound.Value.Key);
                                return false;
                            });
                        }
                    };

                    cpr_IndividualRounds = new CustomPickerRenderer(cp_IndividualRounds);

                    Frame frame_Rounds = new Frame
                    {
                        BackgroundColor = dm.Options.QuizButtonBG,
                        CornerRadius = 5,
                        Content = cpr_IndividualRounds
                    };
                    // Row 2 spans all tile columns, under the tournament picker.
                    g_Types.Children.Add(frame_Rounds, 0, HideSiteLeaderboard ? 2 : 3, 2, 3);
                });
            }
            catch (Exception exx)
            {
                exx.ToString();
            }

        }

        private void Cp_IndividualTournament_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rounds stay disabled until sections arrive or while "All Points" is shown.
            cp_IndividualRounds.IsEnabled = false;

            // "All Points": the round handler is detached first, so clearing the selection and
            // items does not trigger a round draw; the overall list is then rebuilt from
            // l_UserPoints.
            if (cp_IndividualTournament.SelectedIndex == 0)
            {
                cp_IndividualRounds.SelectedIndexChanged -= Cp_IndividualRounds_SelectedIndexChanged;
                cp_IndividualRounds.SelectedItem = null;
                l_Charts.Clear();
                lv_Leaders.ItemsSource = null;
                cp_IndividualRounds.Items.Clear();
                DrawIndividualLeaderboardAllQuizes();
                return;
            }

            // Looks up the survey by picker index; index 0 has already been handled above.
            var kvp = l_IndividualTournamentNames.FirstOrDefault(f => f.Key == cp_IndividualTournament.SelectedIndex);
            sd_CurrentIndividual = l_AllIndividualSurveys.FirstOrDefault(f => f.Id == kvp.Value.Id);

            //Grab the sections for that quiz so we can then load the round data into the dropdown.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveySection", new List<Param>
            {
                new Param("Id", null),
                new Param("SurveyId", sd_CurrentIndividual.Id)
            }, (ar) =>
            {
                // The sections become the round choices and the filter passed to
                // DrawIndividualLeaderboard.
                l_IndividualSurveySections = dm.DataAccess.GetList<SurveySectionList>(ar);

                Device.BeginInvokeOnMainThread(() =>
                {
                    var r_Act = 1;
                    // The handler is detached for Clear and then reattached, so exactly one
                    // subscription exists when items are added.
                    cp_IndividualRounds.SelectedIndexChanged -= Cp_IndividualRounds_SelectedIndexChanged;
                    cp_IndividualRounds.Items.Clear();
                    cp_IndividualRounds.SelectedIndexChanged += Cp_IndividualRounds_SelectedIndexChanged;
                    cp_IndividualRounds.Items.Add("All Rounds");
                    l_IndividualRoundNames.Clear();

                    // Sorted by Order so the picker position and the map key agree, for example
                    // position 2 holding the second section by Order.
                    foreach (var a in l_IndividualSurveySections.OrderBy(o => o.Order))
                    {
                        l_IndividualRoundNames.Add(new KeyValuePair<int, SurveySectionList>(r_Act, a));
                        cp_IndividualRounds.Items.Add(a.Title);
                        r_Act++;
                    }

                    // Once enabled, selecting index 0 fires the round handler with "All Rounds",
                    // which draws every section of this quiz.
                    cp_IndividualRounds.IsEnabled = true;

                    //Select All Rounds by default
                    cp_IndividualRounds.SelectedIndex = 0;
                    l_Charts.Clear();
                    lv_Leaders.ItemsSource = null;
                    ai_Loader.IsVisible = true;
                    // The preselection has been used, so it is cleared to keep later visits from
                    // applying it again.
                    currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(false, new KeyValuePair<string, string>(null, null));
                });
            });
        }

        private void Cp_IndividualRounds_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "All Rounds" has no map entry, so the default pair with Key 0 sends the code to the
            // all-sections draw.
            var kvp = l_IndividualRoundNames.FirstOrDefault(f => f.Key == cp_IndividualRounds.SelectedIndex);
            if (kvp.Key == 0)
            {
                l_Charts.Clear();
                lv_Leaders.ItemsSource = null;
                ai_Loader.IsVisible = true;
                DrawIndividualLeaderboard(l_IndividualSurveySections);
            }
            else
            {
                // A one-element list, restricting the point request to the chosen round.
                var kvp_Sec = l_IndividualSurveySections.Where(f => f.Id == kvp.Value?.Id).ToList();

                if (kvp_Sec != null)
                {
                    l_Charts.Clear();
                    lv_Leaders.ItemsSource = null;
                    ai_Loader.IsVisible = true;
                    DrawIndividualLeaderboard(kvp_Sec);
                }
            }
        }
        #endregion



        #region  PROFILE PICTURES
        /// <summary>
        /// Grab all of the individual profile pictures and attach them to the
        /// individual leaderboard list.
        /// </summary>
        /// <param name="l_ProfileIds"></param>
        void GetAllIndividualProfilePics(List<Generic_Configuration> l_ProfileIds)
        {
            // No completed uploads means no request, and the rows keep their placeholder images.
            if (l_ProfileIds.Count > 0)
            {
                // File names are built from each configuration row's Id. For example, Id 512
                // becomes "512.jpg-thumbnail100x100".
                var listOfFiles = new List<string>();
                foreach (var gc in l_ProfileIds)
                    listOfFiles.Add(String.Format("{0}.jpg-thumbnail100x100", gc.Id));

                // Requests storage URLs for the thumbnails in the "userprofilepics" container. The
                // response pairs each file name with a value.
                dm.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
                {
                    new Param("Session", dm.SessionId),
                    new Param("ContainerName", "userprofilepics"),
                    new Param("FileNames", listOfFiles.ToArray())
                }, (resDoc) =>
                {
                    try
                    {
                        foreach (var kvdo in dm.DataAccess.GetList<KeyValueDatabaseObject>(resDoc)) //remember in the store procedure set the Parent_Id to the MultiUserId
                        {
                            // Strips the thumbnail suffix to recover the configuration Id, for
                            // example "512.jpg-thumbnail100x100" back to "512", then finds the row
                            // that owns it.
                            var gc_ProfileUser = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg-thumbnail100x100", ""));
                            if (gc_ProfileUser != null)
                            {
                                // The configuration row's Parent_Id is the owner's id, matched
                                // against MultiUserId on the drawn rows.
                                var tMem = l_Charts.FirstOrDefault(f => f.MultiUserId == gc_ProfileUser.Parent_Id);
                                // The response value is cast to ImageSource and replaces the
                                // placeholder on the already bound row.
                                if (tMem != null) tMem.ProfilePic = (ImageSource)kvdo.Value;
                            }
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Grab all of the team profile pictures and attach them to the
        /// team leaderboard list.
        /// </summary>
        /// <param name="l_ProfileIds"></param>
        void GetAllTeamPics(List<Generic_Configuration> l_ProfileIds)
        {
            // Same flow as the individual loader, applied to team rows drawn from table 17.
            if (l_ProfileIds.Count > 0)
            {
                var listOfFiles = new List<string>();
                foreach (var gc in l_ProfileIds)
                    listOfFiles.Add(String.Format("{0}.jpg-thumbnail100x100", gc.Id));

                dm.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
                {
                    new Param("Session", dm.SessionId),
                    new Param("ContainerName", "userprofilepics"),
                    new Param("FileNames", listOfFiles.ToArray())
                }, (resDoc) =>
                {
                    try
                    {
                        foreach (var kvdo in dm.DataAccess.GetList<KeyValueDatabaseObject>(resDoc)) //remember in the store procedure set the Parent_Id to the MultiUserId
                        {
                            // Recovers the configuration Id from the returned file name to find
                            // which team the picture belongs to.
                            var gc_ProfileTeam = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg-thumbnail100x100", ""));
                            if (gc_ProfileTeam != null)
                            {
                                // Sets the picture on the team row whose MultiUserId equals the
                                // configuration's Parent_Id. Teams without a match keep their
                                // placeholder.
                                var tMem = l_Charts.FirstOrDefault(f => f.MultiUserId == gc_ProfileTeam.Parent_Id);
                                if (tMem != null) tMem.ProfilePic = (ImageSource)kvdo.Value;
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                        exx.ToString();
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// A StackLayout that shows the selected text in a Label and holds the real picker hidden,
        /// with zero height, underneath it.
        /// </summary>
        private class CustomPickerRenderer : StackLayout
        {

            public PickerExtended Picker { get; set; }

            Label Label;
            BoxView FooterLine;

            public CustomPickerRenderer(PickerExtended picker)
            {
                Picker = picker;
                // Shows the current selection, or the picker's Title when nothing is selected.
                var s_Title = Picker.SelectedItem?.ToString() ?? Picker.Title;
                Spacing = 0;
                Label = new Label
                {
                    Text = s_Title,
                    TextColor = Picker.TextColor,
                    BackgroundColor = Picker.BackgroundColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                FooterLine = new BoxView { BackgroundColor = Color.DarkGray, HeightRequest = 1, WidthRequest = this.Width * .8 };

                Children.Add(Label);
                Children.Add(Picker);
                // Hidden and zero height, so only the label takes up space; the picker is opened
                // through Focus.
                Picker.IsVisible = false;
                Picker.HeightRequest = 0;

                var tap = new TapGestureRecognizer();
                // Tapping the label calls HandleTapped, which focuses the hidden picker to open
                // its choices.
                tap.Command = new Command(HandleTapped);
                Label.GestureRecognizers.Add(tap);

                // Keeps the label text in step with every selection change, including selections
                // made in code by the timers and handlers above.
                Picker.SelectedIndexChanged += SelectedIndexChanged;
                this.SizeChanged += HandleSizeChanged;

                Margin = new Thickness(10, 0);
            }

            private void HandleTapped(object obj)
            {
                Picker.Focus();
            }

            private void SelectedIndexChanged(object sender, EventArgs e)
            {
                Redraw();
            }

            void Redraw()
            {
                // Falls back to Title when the selection is cleared, for example after the round
                // items are emptied.
                Label.Text = Picker.SelectedItem?.ToString() ?? Picker.Title;
            }

            private void HandleSizeChanged(object sender, EventArgs e)
            {
                FooterLine.WidthRequest = this.Width * .8;
            }
        }
    }
}

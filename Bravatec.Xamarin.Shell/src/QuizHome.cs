/*
 * Builds the quiz home page and fills it in through a chain of asynchronous data calls. The
 * constructor lays out the background, logo, help icon, a details grid, a disabled Leaderboard
 * button and a hidden team-leader banner, then requests all surveys. GetAllSurveysCompleted splits
 * the surveys into team and individual lists and draws the individual column, plus a team column
 * when team surveys exist. It then asks for quiz team groups, so GetUserGroupCompleted can decide
 * whether the user leads or belongs to a team, load that team's members and picture, and end in
 * CallHistoricLinks and GetTeamRankingPoints. The Leaderboard button is enabled only after both
 * CalledTeamSurveys and CalledTeamAssigns are set, and callbacks post every view change through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bravatec.Xamarin.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Quiz landing page built on MenuContainerPage with base(false). Most of its state is written
    /// by data-access callbacks, so many fields stay null or at defaults until the matching request
    /// returns.
    /// </summary>
    public class QuizHome : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Source of options, session id, the MultiUser and DataAccess for every request this page
        /// makes.
        /// </summary>
        DataManager         dm;
        /// <summary>
        /// Created in GetAllSurveysCompleted, not in the constructor, so OnAppearing and
        /// OnSizeAllocated must check them for null. TeamProfilePicture exists only when team
        /// surveys exist.
        /// </summary>
        Bravatec.Xamarin.Forms.ImageCircle profilePicture, TeamProfilePicture;
        /// <summary>
        /// Holds the individual column (0) and, when team surveys exist, the team column (1). It
        /// has four rows: 60, 60, 3* and 3*.
        /// </summary>
        Grid                g_ParentDetails;
        Label               lbl_IndividualTime, lbl_TeamName, lbl_TeamTime, lbl_TeamQuiz, lbl_IndividualRank, lbl_TeamRank;
        /// <summary>
        /// Shared by both profile pictures. The handler reads the tapped view's ClassId and acts
        /// only for "individual".
        /// </summary>
        TapGestureRecognizer tap_PP = new TapGestureRecognizer();
        /// <summary>
        /// Opens QuizTeamDetails. It is attached to the team name and team picture only after the
        /// team picture lookup in GetTeamProfilePictureCompleted finishes.
        /// </summary>
        TapGestureRecognizer tap_EditTeam = new TapGestureRecognizer();
        /// <summary>
        /// Replaced by a configured grid in the constructor. ShowBannerHint and the banner tap
        /// slide it in and out.
        /// </summary>
        Grid g_Banner = new Grid();

        /// <summary>
        /// l_AllSurveys keeps display types 21 and 22, active or not. l_TeamSurveys holds only
        /// active type 21 and l_IndividualSurveys only active type 22.
        /// </summary>
        List<SurveyDescriptions> l_TeamSurveys, l_IndividualSurveys, l_AllSurveys;
        /// <summary>
        /// Set when any loaded quiz team group was created by this user. Passed to QuizTeamDetails
        /// on tap.
        /// </summary>
        bool b_TeamLeader;
        Grid g_TeamDetails, g_QuizTeamDetails;
        BoxView bv_TeamDivider;
        /// <summary>
        /// Half the main page width minus 10, later capped at ProfileTopHeight. For example, a 400
        /// wide page gives 190, capped to 120; a 220 wide page gives 100. These initializers read
        /// Application.Current.MainPage at construction, so it must already be set.
        /// </summary>
        double imageSize = (Application.Current.MainPage.Width / 2) - 10;
        double screenHeight = Application.Current.MainPage.Height;
        double screenWidth = Application.Current.MainPage.Width;
        public SurveyDescriptions s_NextQuiz;
        /// <summary>
        /// ShowPlayButtonOrAlternative reads their Title into currentQuizAndRound. QuizRoundIntro
        /// receives currentIndividualRound.
        /// </summary>
        public SurveySectionList currentIndividualRound, currentTeamRound;

        /// <summary>
        /// Upper bound for imageSize, so pictures are at most 120 units.
        /// </summary>
        static int ProfileTopHeight = 120;
        /// <summary>
        /// After GetUserGroupCompleted, holds the groups whose Parent_Id is not -1. Their ids feed
        /// CallHistoricLinks, and the list is passed to QuizLeaderboard.
        /// </summary>
        List<Generic_Configuration> l_AllQuizTeamGroups = new List<Generic_Configuration>();
        /// <summary>
        /// Starts as an empty instance so OnAppearing can set Value before any team is found. It is
        /// later replaced by the user's team from LastOrDefault, which can be null.
        /// </summary>
        Generic_Configuration gc_YourTeam = new Generic_Configuration();
        string s_TeamName = "";
        /// <summary>
        /// OnAppearing applies any of these that are non-empty whenever the page appears. This page
        /// also stores the loaded team picture URL in parentPageTeamURL and passes it to
        /// QuizChoices.
        /// </summary>
        public string parentPageTeamName = "", parentPageTeamURL = "", parentPageIndividualURL = "";
        /// <summary>
        /// Hold "--" until GetRankingPoints finds this user's row, then hold the total points and
        /// rank as text.
        /// </summary>
        public string IndividualPoints = "--", IndividualRank = "--";

        /// <summary>
        /// The team or individual survey that is live at load time, meaning its LiveStartDate is
        /// before now and its LiveEndDate after now. Null when none is live.
        /// </summary>
        SurveyDescriptions s_CurrentTeamQuiz, s_CurrentIndividualQuiz;

        /// <summary>
        /// The survey assignment whose answers GetQuestionsAndAnswers loaded for each side.
        /// </summary>
        Generic_SurveyAssign current_TeamSurveyAssign, current_IndividualSurveyAssign;

        /// <summary>
        /// Questions of the current section, sorted by QuestionOrder, and the user's answers for
        /// the current assignment. resumeQuestion is the first of those questions without an
        /// answer.
        /// </summary>
        List<SurveyAnswers> l_CurrentAnswers = new List<SurveyAnswers>();
        List<SurveyQuestionList> l_CurrentQuestions = new List<SurveyQuestionList>();
        SurveyQuestionList resumeQuestion;
        Grid g_Body;
        /// <summary>
        /// Placeholder instance, replaced in GetAllSurveysCompleted. Every Clicked subscription in
        /// this class is made on the replacement.
        /// </summary>
        Button btn_PlayGames = new Button();
        /// <summary>
        /// Static, so one list is shared by every QuizHome instance and overwritten by each
        /// GetTeamMembers call.
        /// </summary>
        public static List<GenericLink> l_YourTeamMembers = new List<GenericLink>();
        /// <summary>
        /// Set when the user is neither a group creator nor linked to a loaded group. Passed to
        /// QuizChoices.
        /// </summary>
        bool b_NonTeamMember = false;
        /// <summary>
        /// Team rank computed in GetTeamRankingPoints, shown after "#" in lbl_TeamRank.
        /// </summary>
        int i_YourTeamRank = 0;
        bool TeamRankingCalled = false;
        /// <summary>
        /// True when the main page is under 325 wide or under 570 high. It lowers button heights
        /// and team name font sizes.
        /// </summary>
        bool smallScreen;
        /// <summary>
        /// Links returned by CallHistoricLinks. GetTeamRankingPoints counts them per team to
        /// average team points, and they are passed to QuizLeaderboard.
        /// </summary>
        List<GenericLink> l_AllStartAssigns = new List<GenericLink>();
        /// <summary>
        /// Disabled at creation. EnableLeaderboardButton enables it and hides
        /// ai_LeaderboardLoading, which shares its grid cell.
        /// </summary>
        Button btn_Leaderboard;
        ActivityIndicator ai_LeaderboardLoading;
        //a bool to tell us which quiz and round is currently live
        //the key contains the quiz title, the round title is the value. if the bool is false it is the individual quiz
        KeyValuePair<bool, KeyValuePair<string, string>> currentQuizAndRound;
        /// <summary>
        /// Id returned by GetUserProfilePicId. It stays 0 when no row comes back, and then no
        /// picture URL is requested.
        /// </summary>
        int ProfilePictureId { get; set; }
        /// <summary>
        /// IndividualRoundsCount is passed to QuizRoundIntro.
        /// </summary>
        int IndividualRoundsCount, TeamRoundsCount;
        /// <summary>
        /// Column index where the team side is placed. GetAllSurveysCompleted sets it to 1, so the
        /// team views go beside the individual column 0.
        /// </summary>
        int i_IndividualColumn;
        /// <summary>
        /// True when there are no active team or individual surveys. The Play button then reads "NO
        /// ACTIVE QUIZZES" and is disabled, and the group lookup is skipped.
        /// </summary>
        bool b_NoAssign;
        bool ShowProfilePictureOnly;
        /// <summary>
        /// Static, so once the banner is dismissed it stays hidden for every later QuizHome in the
        /// same process.
        /// </summary>
        public static bool HideTeamLeaderHint = false;
        bool _calledTeamSurveys = false;
        /// <summary>
        /// Its setter calls EnableLeaderboardButton, so whichever of the two flags is set second
        /// turns the button on.
        /// </summary>
        private bool CalledTeamSurveys {
            get { return _calledTeamSurveys; }
            set { _calledTeamSurveys = value; EnableLeaderboardButton(); }
        }
        bool _calledTeamAssigns = false;
        /// <summary>
        /// Set in CallHistoricLinks, or directly when the team link lookup is skipped. Like
        /// CalledTeamSurveys, its setter triggers the enable check.
        /// </summary>
        private bool CalledTeamAssigns {
            get { return _calledTeamAssigns; }
            set { _calledTeamAssigns = value; EnableLeaderboardButton(); }
        }
        /// <summary>
        /// Requires both flags. It posts to the main thread because the setters run inside
        /// data-access callbacks.
        /// </summary>
        private void EnableLeaderboardButton() {
            if (CalledTeamAssigns && CalledTeamSurveys) {
                Device.BeginInvokeOnMainThread(() => {
                    btn_Leaderboard.IsEnabled = true;
                    ai_LeaderboardLoading.IsRunning = false;
                    ai_LeaderboardLoading.IsVisible = false;
                });
            }
        }
        /// <summary>
        /// Reapplies the public parentPage values on every appearance, so names or URLs stored in
        /// them while the page was covered become visible. Empty strings leave the current views
        /// unchanged.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // lbl_TeamName exists only after the team side is drawn. gc_YourTeam.Value is kept in
            // step so QuizTeamDetails and QuizChoices get the new name.
            if (lbl_TeamName != null && parentPageTeamName != "")
            { lbl_TeamName.Text = parentPageTeamName; gc_YourTeam.Value = parentPageTeamName; }

            if (TeamProfilePicture != null && parentPageTeamURL != "")
            { TeamProfilePicture.Source = parentPageTeamURL; }

            if (profilePicture != null && parentPageIndividualURL != "")
            { profilePicture.Source = parentPageIndividualURL; }

        }

        /// <summary>
        /// Builds the static layout and starts the load chain with Get_Generic_Survey. All
        /// data-dependent views are added later by callbacks.
        /// </summary>
        public QuizHome(DataManager dataManager) : base(false)
        {
            dm = dataManager;
            // For example, a 320 wide screen is small. A 360 by 560 screen is also small because
            // of its height.
            smallScreen = screenWidth < 325;
            if(!smallScreen)
                smallScreen = screenHeight < 570;
            // Caps the picture size at 120, as in the imageSize example.
            imageSize = imageSize > ProfileTopHeight ? ProfileTopHeight : imageSize;
            // Uses the "Quiz" entry of PageTitles when that dictionary exists and has the key,
            // otherwise the literal "Quiz".
            Title = dm.Options.PageTitles != null && dm.Options.PageTitles.Keys.Contains("Quiz") ? dm.Options.PageTitles["Quiz"] : "Quiz";
            BackgroundColor = dm.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, dm.Options.ShowNavbarButtons);
            // The navigation bar is shown only on iOS.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);

            // Three body rows in a 2:5:1 ratio. With 700 units of height and no spacing or
            // padding, that gives 175 for the logo, 437.5 for the details and 87.5 for the
            // Leaderboard button.
            g_Body = new Grid { Padding = 0, RowSpacing = 0, Margin = 0 };
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Image img_BackGround = new Image { Source = dataManager.Options.QuizBG, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0, Aspect = Aspect.Fill };
            // Column 0 to 1 and rows 0 to 3, so the background fills every body row. Added first,
            // so it draws beneath the rest.
            g_Body.Children.Add(img_BackGround, 0, 1, 0, 3);

            Image img_Logo = new Image { Source = dataManager.Options.QuizLogo, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = 0 };
            // Added without coordinates, so it lands in row 0, column 0, the same cell the help
            // icon and banner use.
            g_Body.Children.Add(img_Logo);

            Image img_Help = new Image { Source = dataManager.Options.QuizHelpIcon, HorizontalOptions= LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = 5, HeightRequest = 50, Aspect = Aspect.AspectFit };
            g_Body.Children.Add(img_Help);

            TapGestureRecognizer tap_Help = new TapGestureRecognizer();
            img_Help.GestureRecognizers.Add(tap_Help);
            // Each tap pushes a new QuizGuidelines page.
            tap_Help.Tapped += (sender, e) => {
                Navigation.PushAsync(new QuizGuidelines(dm));
            };

            // HeightRequest is the screen height minus 190, so on a 700 high screen it requests
            // 510.
            g_ParentDetails = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = screenHeight - 190
            };
            // Placed in column 0, row 1, the 5* row.
            g_Body.Children.Add(g_ParentDetails, 0, 1);

            // Only the individual picture, with ClassId "individual", opens UserProfile. Taps on
            // the team picture, with ClassId "team", do nothing in this handler.
            tap_PP.Tapped += (sender, e) =>
            {
                string s = ((Bravatec.Xamarin.Forms.ImageCircle)sender).ClassId;
                if (s == "individual")
                {
                    Navigation.PushAsync(new UserProfile(dataManager, ((MultiUser)dataManager.MultiUser).MultiUserId, false));
                }
            };

            // Created disabled because the leaderboard needs both the survey lists and the
            // start-assign links.
            btn_Leaderboard = new Button() {
                BackgroundColor = dm.Options.QuizSecondaryColor, TextColor = dataManager.Options.QuizButtonText, Text = "LEADERBOARD", CornerRadius = 5,
                HeightRequest = (smallScreen)? 50 : 60, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0), FontFamily = dm.Options.QuizFontFamily, IsEnabled = false
            };

            ai_LeaderboardLoading = new ActivityIndicator {
                Color = dm.Options.ActivityIndicatorColor, IsRunning = true,HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center };
            // The button and the activity indicator share row 2, so the spinner sits over the
            // disabled button until EnableLeaderboardButton hides it.
            g_Body.Children.Add(btn_Leaderboard, 0, 2);
            g_Body.Children.Add(ai_LeaderboardLoading, 0, 2);

            // Disables the button while the push is awaited, which blocks a second tap from
            // pushing another leaderboard. It is re-enabled once PushAsync completes.
            btn_Leaderboard.Clicked += async (sender, e) => {
                if (CalledTeamSurveys && CalledTeamAssigns)
                {
                    btn_Leaderboard.IsEnabled = false;
                    // Hands over the current lists and currentQuizAndRound as they stand at tap
                    // time.
                    await Navigation.PushAsync(new QuizLeaderboard(dm, l_TeamSurveys, l_AllQuizTeamGroups, l_AllStartAssigns, l_IndividualSurveys, currentQuizAndRound));
                    btn_Leaderboard.IsEnabled = true;
                }
            };

            TapGestureRecognizer tap_Banner = new TapGestureRecognizer();

            // Starts invisible and shifted up by its own height of 50, so ShowBannerHint can slide
            // it down to 0.
            g_Banner = new Grid {
                IsVisible = false, Margin = 0, Padding = 0,BackgroundColor = dm.Options.QuizSecondaryColor,
                HeightRequest = 50, TranslationY = -50, HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            g_Banner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Fixed 30-unit column for the close cross, with the text in the star column.
            g_Banner.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            g_Banner.Children.Add(new Label {
                Text = "You are a Team Leader! To amend your team, tap on the team icon", TextColor= dm.Options.NavBarText, FontSize = 14, 
                HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center,  Margin= new Thickness(10,5,10,0) });

            g_Banner.Children.Add(new CachedImageExtended
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 5),
                Source = dm.Options.QuizBannerCross
            }, 1, 0);

            // Added without coordinates into row 0, column 0, so it overlays the top of the logo
            // area.
            g_Body.Children.Add(g_Banner);

            g_Banner.GestureRecognizers.Add(tap_Banner);

            // A tap anywhere on the banner slides it back to -50 and sets the static flag.
            // IsVisible stays true, and the banner is simply moved out of view.
            tap_Banner.Tapped += (sender, e) => {
                g_Banner.TranslateTo(0, -50, 500, Easing.CubicIn);
                HideTeamLeaderHint = true;
            };

            // The page shows this layout at once. Data-driven parts are added as callbacks return.
            Content = g_Body;

            // First request of the chain. With Id and DisplayType null, it asks for the surveys of
            // the user's MultiId, and the result goes to GetAllSurveysCompleted.
            dataManager.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Survey",
                new List<Param> {
                    new Param("Id", null), new Param("MultiId", ((MultiUser)dataManager.MultiUser).MultiId), new Param("DisplayType", null)
                },
                GetAllSurveysCompleted);
            

            // Reads gc_YourTeam and b_TeamLeader at tap time, so it uses whatever
            // GetUserGroupCompleted has stored by then.
            tap_EditTeam.Tapped += (sender, e) =>
            {
                Navigation.PushAsync(new QuizTeamDetails(dm, gc_YourTeam, this, b_TeamLeader));
            };

        }

       

        /// <summary>
        /// Splits the surveys, draws the individual column and, when team surveys exist, the team
        /// column. It then starts either the team group lookup or, when nothing is active, the
        /// historic link lookup.
        /// </summary>
        private void GetAllSurveysCompleted(IAsyncResult result)
        {
            try
            {
                l_AllSurveys = dm.DataAccess.GetList<SurveyDescriptions>(result, true);
                // Keeps only display types 21 and 22, including inactive ones. This unfiltered set
                // is what QuizChoices receives.
                l_AllSurveys = l_AllSurveys.Where(w => w.Display_Type.HasValue && new int[] { 21, 22 }.Contains(w.Display_Type.Value)).ToList();

                l_TeamSurveys = l_AllSurveys.Where(w => w.Active && w.Display_Type == 21).ToList(); //Team Surveys
                l_IndividualSurveys = l_AllSurveys.Where(w => w.Active && w.Display_Type == 22).ToList(); //Individual Surveys

                // First of the two leaderboard flags. If the start-assign links arrived first,
                // this enables the button.
                CalledTeamSurveys = true;

                // For example, 0 team and 0 individual active surveys set b_NoAssign. 2 team and 0
                // individual surveys do not set b_NoAssign, but they do set
                // ShowProfilePictureOnly.
                b_NoAssign = l_IndividualSurveys.Count == 0 && l_TeamSurveys.Count == 0;
                ShowProfilePictureOnly = l_IndividualSurveys.Count == 0;
                i_IndividualColumn = 1;

                // Runs on the main thread because it creates views. It also starts the profile
                // picture request, so that request begins only after profilePicture exists.
                Device.BeginInvokeOnMainThread(() =>
                {
                   
                    g_ParentDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    // Rows 0 and 1 (60 each) hold the picture, row 2 the name and rank, and row 3
                    // the Play button.
                    g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                    g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                    g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                    g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

                    // Translucent white panel over rows 1 to 3 of column 0. It is added first, so
                    // the picture and labels draw above it.
                    g_ParentDetails.Children.Add(new BoxView { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0, Opacity=dm.Options.QuizOpacity }, 0, 1, 1, 4);

                    // Shows an embedded placeholder image until GetUserProfilePicIdCompleted
                    // supplies a URL.
                    profilePicture = new Bravatec.Xamarin.Forms.ImageCircle { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill, ClassId = "individual", BorderColor = Color.White, BorderWidth = 4, WidthRequest = imageSize, HeightRequest = imageSize, DownsampleToViewSize = true };
                    g_ParentDetails.Children.Add(profilePicture, 0, 1, 0, 2);
                    profilePicture.GestureRecognizers.Add(tap_PP);

                    Grid g_IndividualDetails = new Grid();
                    g_IndividualDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    // A star row for the first name and a 30-unit row for the rank label.
                    g_IndividualDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });

                    Label lbl_Firstname = new Label { Text = ((MultiUser)dm.MultiUser).Firstname, TextColor = dm.Options.QuizPrimaryColor, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = 25, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10, 0, 0), FontFamily=dm.Options.QuizFontFamilyBold };
                    g_IndividualDetails.Children.Add(lbl_Firstname);
                    // Starts as "#--". GetRankingPoints replaces the dashes with the rank number.
                    lbl_IndividualRank = new Label { Text = "#--", TextColor = dm.Options.DarkGrey, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = 20, Margin = new Thickness(0,0,0,5), FontFamily=dm.Options.QuizFontFamily };
                    g_IndividualDetails.Children.Add(lbl_IndividualRank, 0, 1);
                    g_ParentDetails.Children.Add(g_IndividualDetails, 0, 2);

                    Grid g_QuizIndividualDetails = new Grid { RowSpacing = 0 };
                    g_QuizIndividualDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    // Text and IsEnabled both depend on b_NoAssign. Clicked gets its handler
                    // later, depending on which branch finds the team state.
                    btn_PlayGames = new Button {
                        BackgroundColor = dm.Options.QuizButtonBG, TextColor = dm.Options.QuizButtonText, BorderColor = dm.Options.QuizPrimaryColor, BorderWidth = 0, Text = (b_NoAssign) ? "NO ACTIVE QUIZZES" : "PLAY NOW", FontAttributes = FontAttributes.Bold, CornerRadius = 5,
                        HeightRequest = (smallScreen) ? 50 : 60, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(25, 0), IsVisible = true, IsEnabled = !b_NoAssign, FontFamily = dm.Options.QuizFontFamily
                    };
                    g_QuizIndividualDetails.Children.Add(btn_PlayGames);
                    // Without team surveys, the button stays in column 0 and its handler is
                    // attached now. With team surveys, it spans columns 0 and 1 of row 3, and the
                    // handler is attached only once the team lookup reaches a result.
                    if (l_TeamSurveys.Count == 0)
                    {
                        g_ParentDetails.Children.Add(g_QuizIndividualDetails, 0, 3);
                        btn_PlayGames.Clicked += Btn_PlayGames_Clicked;
                    }
                    else
                        g_ParentDetails.Children.Add(g_QuizIndividualDetails, 0, 2, 3, 4);

                    // Takes the first individual survey live now. Both date comparisons are
                    // strict, so a survey starting or ending exactly now does not match.
                    s_CurrentIndividualQuiz = l_IndividualSurveys.FirstOrDefault(f => f.LiveStartDate < DateTime.Now && f.LiveEndDate > DateTime.Now);

                    // Looks up the user's profile picture id. Its callback also starts the
                    // individual ranking request.
                    dm.DataAccess.CallProcedure(dm.SessionId, "GetUserProfilePicId", new List<Param> {
                        new Param("MultiUserId",((MultiUser)dm.MultiUser).MultiUserId) },
                        GetUserProfilePicIdCompleted);
                });

                // Posted as a second main-thread action after the individual one. The
                // RowDefinitions check adds the same four rows if none exist yet when it runs.
                if (l_TeamSurveys.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() => //draw the team side
                    {
                        // Adds column 1 for the team side, which makes the Play button span both
                        // columns.
                        g_ParentDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        if (g_ParentDetails.RowDefinitions.Count == 0)
                        {
                            g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                            g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                            g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                            g_ParentDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                        }

                        BoxView teamDivider = new BoxView { BackgroundColor = Color.White, Margin = 0, Opacity = dm.Options.QuizOpacity };

                        // Translucent panel for column 1, rows 1 to 3. LowerChild sends it to the
                        // back so the team picture and labels draw over it.
                        g_ParentDetails.Children.Add(teamDivider, i_IndividualColumn, 1 + i_IndividualColumn, 1, 4);
                        g_ParentDetails.LowerChild(teamDivider);

                        // Placeholder from options until GetTeamProfilePictureCompleted sets a
                        // real URL.
                        TeamProfilePicture = new Bravatec.Xamarin.Forms.ImageCircle { Source = dm.Options.QuizTeamPlaceholder, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill, ClassId = "team", BorderColor = Color.White, BorderWidth = 4, WidthRequest = imageSize, HeightRequest = imageSize, DownsampleToViewSize = true };
                        g_ParentDetails.Children.Add(TeamProfilePicture, i_IndividualColumn, 1 + i_IndividualColumn, 0, 2);

                        // Uses the shared tap_PP, but its handler ignores the "team" ClassId. Team
                        // editing comes from tap_EditTeam, added later.
                        TeamProfilePicture.GestureRecognizers.Add(tap_PP);

                        g_TeamDetails = new Grid { RowSpacing = 0 };
                        g_TeamDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        g_TeamDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });

                        // Empty until the team lookup fills in the team name or the "not part of a
                        // team" prompt.
                        lbl_TeamName = new Label { Text = "", TextColor = dm.Options.QuizPrimaryColor, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, FontSize = 25, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 0, 0, 0), FontFamily = dm.Options.QuizFontFamilyBold };
                        g_TeamDetails.Children.Add(lbl_TeamName);
                        lbl_TeamRank = new Label { Text = "#--", TextColor = dm.Options.DarkGrey, HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = 20, Margin = new Thickness(0, 0, 0, 0), FontFamily = dm.Options.QuizFontFamily };
                        g_TeamDetails.Children.Add(lbl_TeamRank, 0, 1);
                        g_ParentDetails.Children.Add(g_TeamDetails, i_IndividualColumn, 2);

                        // Unlike the individual side, this takes the last matching live team
                        // survey.
                        s_CurrentTeamQuiz = l_TeamSurveys.Where(f => f.LiveStartDate < DateTime.Now && f.LiveEndDate > DateTime.Now).LastOrDefault();
                        if(s_CurrentTeamQuiz != null)
                        {
                            //only update the quiz if it is null 
                            if(currentQuizAndRound.Value.Key == null)
                                currentQuizAndRound =  new KeyValuePair<bool, KeyValuePair<string, string>>(true, new KeyValuePair<string, string>(s_CurrentTeamQuiz.Title, null));
                        }

                    });
                }
                // Group lookup runs only when some survey is active. Otherwise CallHistoricLinks
                // runs at once with the still-empty group list.
                if (!b_NoAssign)
                {
                    // The Parent_Id list holds the user's MultiId and -1. GetUserGroupCompleted
                    // splits the returned rows on Parent_Id -1.
                    var _s = new List<IdObj>();
                    _s.Add(new IdObj { Id = ((MultiUser)dm.MultiUser).MultiId });
                    _s.Add(new IdObj { Id = -1 });
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration",
                       new List<Param> {
                            new Param("Id", null),
                            new Param("Generic_Configuration_Table_Id", 1),            // Team User Groups - Generic Configuration Id
                            new Param("Generic_Configuration_Key_Id", 1026),      // Group Type (Quiz)
                            new Param("Parent_Id", null),
                            new Param("Parent_Id_List","idlist", _s.Select(s => (object)s.Id).ToArray(), "Input")
                       },
                       GetUserGroupCompleted
                       );

                }
                else
                {
                    CallHistoricLinks();
                }

            }
            catch (Exception ex)
            {
                // Any exception here is dropped. The page then stays as far as it was drawn, and
                // CalledTeamSurveys stays unset if the failure came before it.
                ex.ToString();
            }

            
        }
        

        /// <summary>
        /// Disables the tapped button, pushes QuizChoices, then re-enables the button after 1.5
        /// seconds. The timer callback returns false, so it runs once.
        /// </summary>
        private void Btn_PlayGames_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            // Passes the current team quiz, team picture URL, non-member flag and team group as
            // they stand at click time.
            Navigation.PushAsync(new QuizChoices(dm, l_AllSurveys, s_CurrentTeamQuiz, parentPageTeamURL, b_NonTeamMember, gc_YourTeam));
            Device.StartTimer(TimeSpan.FromMilliseconds(1500), (Func<bool>)(() => {
                btn.IsEnabled = true;
                return false;
            }));
        }

        /// <summary>
        /// Decides the user's team state. A group creator is a leader; otherwise a link row can
        /// make the user a member; with neither, the user is a non-member. Each ending starts the
        /// historic links lookup, except when team surveys or the -1 row are missing, where only
        /// CalledTeamAssigns is set.
        /// </summary>
        private void GetUserGroupCompleted(IAsyncResult result)
        {
            try
            {
                l_AllQuizTeamGroups = dm.DataAccess.GetList<Generic_Configuration>(result, true);
                // Rows with Parent_Id -1 go to _T, and the first of them is the object whose links
                // are fetched. All other rows become the team group list.
                var _T = l_AllQuizTeamGroups.ToList().Where(w => w.Parent_Id == -1).ToList();
                l_AllQuizTeamGroups = l_AllQuizTeamGroups.ToList().Where(w => w.Parent_Id != -1).ToList();

                // Without a -1 row or without team surveys, no team work is done. The
                // leaderboard's second flag is set directly, and l_AllStartAssigns stays empty.
                if (_T != null && _T.Count > 0 && l_TeamSurveys.Count > 0)
                {
                    // Fetches the links of _T[0] with object table 17, key 1026 and link table 2.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link",
                        new List<Param> {
                            new Param("Id", null), new Param("Object_Id", _T[0].Id), new Param("Object_Generic_Configuration_Table_Id",17), new Param("Generic_Configuration_Key_Id",1026), new Param("Link_Generic_Configuration_Table_Id",2),
                        },
                        (IAsyncResult res) =>
                        {
                            var links = dm.DataAccess.GetList<GenericLink>(res, true);

                            // The user is a leader when any loaded group has Create_Id equal to
                            // their MultiUserId.
                            if (l_AllQuizTeamGroups.Where(c => c.Create_Id == ((MultiUser)dm.MultiUser).MultiUserId).Count() > 0)
                            {
                                b_TeamLeader = true;

                                var linkObj = links.FirstOrDefault(f => f.Link_Id == ((MultiUser)dm.MultiUser).MultiUserId);
                                // The banner is shown only if it has not been dismissed on any
                                // QuizHome in this process.
                                if(!HideTeamLeaderHint)
                                {
                                    ShowBannerHint();
                                }

                                // LastOrDefault picks the last group created by this user when
                                // there are several.
                                gc_YourTeam = l_AllQuizTeamGroups.LastOrDefault(f => f.Create_Id == ((MultiUser)dm.MultiUser).MultiUserId);
                                if (gc_YourTeam != null)
                                {
                                    s_TeamName = gc_YourTeam?.Value;
                                    

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The team label exists only if the team side was drawn,
                                        // so the null check covers the case where it is not there
                                        // yet.
                                        if (lbl_TeamName != null)
                                        {
                                            lbl_TeamName.Text = s_TeamName;
                                            if (!smallScreen)
                                            {
                                                // The second assignment overwrites the first, so the
                                                // size ends as 20 for names over 24 characters and
                                                // 22 otherwise. For example, a 5-character name gets
                                                // 28 and then 22.
                                                lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 10) ? 22 : 28;
                                                lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 24) ? 20 : 22;
                                            }
                                            else
                                            {
                                                // Same pattern on small screens: 18 for names over
                                                // 24 characters, otherwise 20.
                                                lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 10) ? 20 : 26;
                                                lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 24) ? 18 : 20;
                                            }

                                        }
                                    });
                                    // Three independent requests: members into the static list,
                                    // the team picture, and the start-assign links that lead to
                                    // team ranking.
                                    GetTeamMembers(gc_YourTeam.Id);
                                    CallTeamProfile(gc_YourTeam.Id);
                                    CallHistoricLinks();
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (g_TeamDetails != null)
                                            g_TeamDetails.IsVisible = false;

                                        if (g_QuizTeamDetails != null)
                                            g_QuizTeamDetails.IsVisible = false;

                                        if (bv_TeamDivider != null)
                                            bv_TeamDivider.IsVisible = false;

                                        // The CREATE TEAM button covers column 1, rows 1 to 3, and
                                        // opens QuizTeamDetails with no team and leader set to
                                        // true.
                                        var btn_CreateTeam = new Button { Text = "CREATE TEAM", HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 0), FontSize = 18, TextColor = dm.Options.QuizPrimaryColor, BackgroundColor = Color.White, CornerRadius = 5, BorderWidth = 1, BorderColor = dm.Options.QuizPrimaryColor, FontFamily = dm.Options.QuizFontFamily };
                                        g_ParentDetails.Children.Add(btn_CreateTeam, i_IndividualColumn, 1 + i_IndividualColumn, 1, 4);
                                        btn_CreateTeam.Clicked += (sender, e) =>
                                        {
                                            Navigation.PushAsync(new QuizTeamDetails(dm,  null, this, true));
                                        };
                                    });
                                    // Marks team ranking as handled for a user without a team, and
                                    // the links lookup still runs so the leaderboard can be
                                    // enabled.
                                    TeamRankingCalled = true;
                                    CallHistoricLinks();  //for team members who are not in a team yet
                                }

                            }
                            else
                            {
                                //Are they part of a team?
                                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link",
                                    new List<Param> {
                                        new Param("Id", null), new Param("Object_Id", null), new Param("Object_Generic_Configuration_Table_Id",17), new Param("Generic_Configuration_Key_Id",1026), new Param("Link_Generic_Configuration_Table_Id",2), new Param("Link_Id",((MultiUser)dm.MultiUser).MultiUserId),
                                    },
                                    (IAsyncResult res2) =>
                                    {

                                        // Links whose Link_Id is this user, under object table 17
                                        // and key 1026.
                                        var l_PartOfATeam = dm.DataAccess.GetList<GenericLink>(res2, true);

                                        if (l_PartOfATeam.Count > 0)
                                        {
                                            // Uses only the first link, matching its Object_Id
                                            // against the loaded group ids. LastOrDefault returns
                                            // the last group with that id.
                                            gc_YourTeam = l_AllQuizTeamGroups.LastOrDefault(l => l.Id == l_PartOfATeam[0].Object_Id);

                                            if (gc_YourTeam != null)
                                            {
                                                s_TeamName = gc_YourTeam?.Value;
                                                // Unlike the leader branch, no smallScreen split is
                                                // made here. The size ends at 20 for names over 24
                                                // characters, otherwise 22.
                                                Device.BeginInvokeOnMainThread(() => {
                                                    lbl_TeamName.Text = s_TeamName;
                                                    lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 10) ? 22 : 28;
                                                    lbl_TeamName.FontSize = (lbl_TeamName?.Text.Length > 24) ? 20 : 22;
                                                });
                                                // Same follow-up requests as for a leader.
                                                GetTeamMembers(gc_YourTeam.Id);
                                                CallTeamProfile(gc_YourTeam.Id);
                                                CallHistoricLinks();
                                            }
                                            else
                                            {
                                                // The linked object is not among the loaded groups,
                                                // so the user is treated as a non-member.
                                                b_NonTeamMember = true;

                                                NotPartOfATeam();
                                                
                                                TeamRankingCalled = true;
                                                CallHistoricLinks();

                                                // No team picture lookup runs for a non-member, so
                                                // the Play handler is attached here instead.
                                                btn_PlayGames.Clicked += Btn_PlayGames_Clicked;
                                            }
                                        }
                                        else
                                        {
                                            // No link rows at all: the same non-member handling as
                                            // above.
                                            b_NonTeamMember = true;
                                            
                                            NotPartOfATeam();
                                            TeamRankingCalled = true;
                                            CallHistoricLinks();

                                            btn_PlayGames.Clicked += Btn_PlayGames_Clicked;
                                        }
                                    });
                            }
                        });
                }
                else
                {
                    CalledTeamAssigns = true;
                }
            }
            catch { } 
            
        }

        /// <summary>
        /// Replaces the static l_YourTeamMembers with the team's link rows, using object table 17,
        /// key 1026 and link table 2, when the request returns.
        /// </summary>
        private void GetTeamMembers(int TeamId)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link",
                        new List<Param> {
                            new Param("Id", null), new Param("Object_Id", TeamId), new Param("Object_Generic_Configuration_Table_Id",17), new Param("Generic_Configuration_Key_Id",1026), new Param("Link_Generic_Configuration_Table_Id",2),
                        },
                        (IAsyncResult results) =>
                        {
                            l_YourTeamMembers = dm.DataAccess.GetList<GenericLink>(results, true);
                        });
        }

        /// <summary>
        /// Hides the team rank, shows a prompt in place of the team name and stretches the label
        /// over both rows. It returns early if the team side has not been drawn.
        /// </summary>
        private void NotPartOfATeam()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (lbl_TeamRank == null)
                    return;
                lbl_TeamRank.IsVisible = false;
                lbl_TeamName.Text = "Think you should be part of the team?";
                lbl_TeamName.FontSize = 18;
                // Small screens get 17 in place of 18.
                if (smallScreen)
                    lbl_TeamName.FontSize = 17;

                // The label spans the name row and the now-hidden rank row.
                Grid.SetRowSpan(lbl_TeamName, 2);
            });
        }

        /// <summary>
        /// Reads the profile picture id and, if it is positive, requests a storage URL for
        /// "&lt;id&gt;.jpg". It then always requests individual ranking points.
        /// </summary>
        private void GetUserProfilePicIdCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_data = dm.DataAccess.GetList<IdObj>(result, true);
                // With no rows, ProfilePictureId keeps its previous value, 0 on a new page, so the
                // URL request below is skipped.
                if (l_data.Count > 0)
                    ProfilePictureId = l_data[0].Id;
                if (ProfilePictureId > 0)
                {
                    // Asks GetAzureStorageUrl for a file in the "userprofilepics" container. For
                    // example, id 42 asks for "42.jpg".
                    dm.DataAccess.GetData("GetAzureStorageUrl",
                        new List<Param>() {
                            new Param("Session", dm.SessionId),
                            new Param("ContainerName", "userprofilepics"),
                            new Param("FileName", ProfilePictureId + ".jpg")
                        },
                        (ar) => {
                            StringResult sr = dm.DataAccess.GetObject<StringResult>(ar);
                            // An empty or missing URL leaves the placeholder image in place.
                            if (sr == null || string.IsNullOrWhiteSpace(sr.Value))
                                return;
                            Device.BeginInvokeOnMainThread(() => {
                                profilePicture.Source = ImageSource.FromUri(new Uri(sr.Value));
                            });
                        }
                        );
                }
                // Called whether or not a picture exists, so individual ranking always follows
                // this callback unless an exception is thrown first.
                GetRankingPoints();
            }
            catch (Exception ex)
            {
                // Failures here go to the data manager's handler, not a silent catch.
                dm.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Requests configuration rows of table 17, key 167, with the team id as parent.
        /// GetTeamProfilePictureCompleted uses the last row as the picture record.
        /// </summary>
        private void CallTeamProfile(int i_Parent)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration",
            new List<Param> {
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 17),
                new Param("Generic_Configuration_Key_Id", 167),      // Group Type (Picture)
                new Param("Parent_Id",i_Parent)
            },
            GetTeamProfilePictureCompleted);
        }

        private void GetTeamProfilePictureCompleted(IAsyncResult result)
        {
            // Takes the last returned row. Null means no picture record, and the else branch
            // handles that.
            var TeamProfilePic = dm.DataAccess.GetList<Generic_Configuration>(result, true).LastOrDefault();
            if (TeamProfilePic != null)
            {
                // The file name is the configuration row's Id plus ".jpg", in the same container
                // as user pictures.
                dm.DataAccess.GetData("GetAzureStorageUrl",
                     new List<Param>() {
                            new Param("Session", dm.SessionId),
                            new Param("ContainerName", "userprofilepics"),
                            new Param("FileName", TeamProfilePic.Id + ".jpg")
                     },
                     (ar) => {
                         StringResult sr = dm.DataAccess.GetObject<StringResult>(ar);
                         Device.BeginInvokeOnMainThread(() => {
                             // The edit-team taps and the Play handler are attached before the URL
                             // check, so they work even when no usable URL comes back.
                             lbl_TeamName.GestureRecognizers.Add(tap_EditTeam);
                             TeamProfilePicture.GestureRecognizers.Add(tap_EditTeam);
                             btn_PlayGames.Clicked += Btn_PlayGames_Clicked;
                             if (sr == null || string.IsNullOrWhiteSpace(sr.Value))
                                 return;
                             TeamProfilePicture.Source = ImageSource.FromUri(new Uri(sr.Value));
                             // Kept so QuizChoices and OnAppearing reuse the loaded team picture
                             // URL.
                             parentPageTeamURL = sr.Value;
                         });
                     }
                     );
            }
            else
            {
                // Without a picture record, the same handlers are still attached so the team can
                // be edited and Play works.
                Device.BeginInvokeOnMainThread(() => {
                    lbl_TeamName.GestureRecognizers.Add(tap_EditTeam);
                    TeamProfilePicture.GestureRecognizers.Add(tap_EditTeam);
                    btn_PlayGames.Clicked += Btn_PlayGames_Clicked;
                });
            }
        }

        /// <summary>
        /// Loads the user's active assignments for a survey. The last one leads to
        /// GetQuestionsAndAnswers for the given section. With none, team non-members see the prompt
        /// and everyone else gets the Play state.
        /// </summary>
        private void GetLatestSurveyAssignsBySurveyIdAndShowPlay(bool b_Team, int SurveyId, SurveySectionList ss_SurveySection)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyAssign",
                 new List<Param>
                {
                    new Param("Id", null),
                      new Param("SurveyId", SurveyId),
                      new Param("Multiuserid", ((MultiUser)dm.MultiUser).MultiUserId),
                    new Param("Active",1)
                },
                 (IAsyncResult res) =>
                 {
                     var genSurAssign = dm.DataAccess.GetList<Generic_SurveyAssign>(res, true);
                     if (genSurAssign.Count > 0)
                     {
                         // LastOrDefault takes the last assignment in the returned order as the
                         // latest.
                         var l_SSLatestAssign = genSurAssign.LastOrDefault();

                         GetQuestionsAndAnswers(b_Team, l_SSLatestAssign, ss_SurveySection);
                     }
                     else //no survey assign yet
                     {

                         if (b_Team && b_NonTeamMember)
                         {
                             NotPartOfATeam();
                         }
                         else
                         {
                             ShowPlayButtonOrAlternative(b_Team, true);
                         }
                     }
                 });
        }

        /// <summary>
        /// Loads the section's questions, sorted by QuestionOrder, then the answers for the
        /// assignment. The nested calls make sure questions are ready before answers are compared.
        /// It then decides whether the round is finished or can be resumed.
        /// </summary>
        private void GetQuestionsAndAnswers(bool b_Team, Generic_SurveyAssign generic_SurveyAssign,  SurveySectionList ss_SurveySection)
        {
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyQuestion",
                    new List<Param>
                    {
                            new Param("SectionId", ss_SurveySection.Id)
                    },
                 (IAsyncResult result) =>
                 {
                     l_CurrentQuestions = dm.DataAccess.GetList<SurveyQuestionList>(result, true);
                     l_CurrentQuestions = l_CurrentQuestions.OrderBy(o => o.QuestionOrder).ToList();
                     dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyAnswer",
                        new List<Param>
                        {
                            new Param("SurveyAssignId", generic_SurveyAssign.Id)
                        },
                        (IAsyncResult result2) =>
                        {
                            l_CurrentAnswers = dm.DataAccess.GetList<SurveyAnswers>(result2, true);
                            // Stores the assignment on the matching side so QuizRoundIntro gets
                            // the right one.
                            if (b_Team)
                                current_TeamSurveyAssign = generic_SurveyAssign;
                            else
                                current_IndividualSurveyAssign = generic_SurveyAssign;

                            if (ss_SurveySection != null)
                            {
                                // Only sections with both live dates are checked for progress. Any
                                // other section ends at the final call with Play hidden.
                                if (ss_SurveySection.LiveStartDate != null)
                                {
                                    if (ss_SurveySection.LiveEndDate != null)
                                    {
                                        List<int> i_QuestionIds = l_CurrentQuestions.Select(s => s.Id).ToList();
                                        // Counts only answers to questions of this section. For
                                        // example, 5 questions with 5 matching answers means the
                                        // round has been played; 5 questions with 3 matching
                                        // answers leads to the resume search.
                                        if (l_CurrentQuestions.Count <= l_CurrentAnswers.Count(c => i_QuestionIds.Contains(c.SurveyQuestionId)))
                                        {
                                            ShowPlayButtonOrAlternative(b_Team, false);
                                            return;
                                        }
                                        else
                                        {
                                            // Finds the first question in QuestionOrder with no
                                            // answer, which is where the round resumes.
                                            foreach (SurveyQuestionList sq in l_CurrentQuestions)
                                            {
                                                if (l_CurrentAnswers.Count(c => c.SurveyQuestionId == sq.Id) <= 0)
                                                {
                                                    resumeQuestion = sq;
                                                    break;
                                                }
                                            }
                                        }

                                        // Shows Play when there is a question to resume.
                                        ShowPlayButtonOrAlternative(b_Team, resumeQuestion != null);
                                        return;
                                    }
                                }
                            }
                            ShowPlayButtonOrAlternative(b_Team, false);
                        });
                 });
        }

        /// <summary>
        /// Records the live quiz and round for the chosen side in currentQuizAndRound, overwriting
        /// the value set while drawing. It then either shows Play or a "Current round has been
        /// played" message.
        /// </summary>
        private void ShowPlayButtonOrAlternative(bool Team, bool ShowPlayButton)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Team)
                {
                    // true marks the team quiz. The inner pair is quiz title and round title.
                    currentQuizAndRound =  new KeyValuePair<bool, KeyValuePair<string, string>>(true, new KeyValuePair<string, string>(s_CurrentTeamQuiz.Title, 
                        currentTeamRound.Title));
                    if (ShowPlayButton)
                    {
                        lbl_TeamTime.IsVisible = false;
                    }
                    else
                        lbl_TeamTime.Text = "Current round has been played";
                }
                else
                {
                    // false marks the individual quiz.
                    currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(false, new KeyValuePair<string, string>(s_CurrentIndividualQuiz.Title,
                        currentIndividualRound.Title));
                    if (ShowPlayButton)
                    {
                        lbl_IndividualTime.IsVisible = false;
                        btn_PlayGames.IsVisible = true;

                        // Adds a handler that opens QuizRoundIntro with the individual quiz,
                        // round, assignment, resume question and round count.
                        btn_PlayGames.Clicked += (sender, e) =>
                        {
                            Navigation.PushAsync(new QuizRoundIntro(dm, s_CurrentIndividualQuiz, currentIndividualRound, current_IndividualSurveyAssign, null, resumeQuestion, IndividualRoundsCount));
                        };
                    }
                    else
                        lbl_IndividualTime.Text = "Current round has been played";
                }
            });
        }

        /// <summary>
        /// Requests individual point totals (table 2). The user's rank uses competition ranking, so
        /// tied users share the position of the first of their scores. For example, totals 50, 80,
        /// 80 and the user's 50 sort to 80, 80, 50, 50, and the user is ranked 3.
        /// </summary>
        private void GetRankingPoints()
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table",
                 new List<Param>
                 {
                                new Param("MultiId", ((MultiUser)dm.MultiUser).MultiId),
                                new Param("Generic_Configuration_Table_Id", 2), //Group Type
                                new Param("Parent_Id", null),
                                new Param("Additional_Information", true)

                 },
                 (IAsyncResult ar) =>
                 {
                     var l_pointTable = dm.DataAccess.GetList<PointsTotal>(ar, true);

                     // Groups on the original order and keeps the first row for each distinct
                     // total, which is the row whose position is used as the rank for that score.
                     var DistinctPointScore = l_pointTable.GroupBy(g => g.Total_Points).Select(s => s.First()).ToList();
                     // OrderByDescending is stable, so among equal totals the first original row
                     // stays first. That is the same row DistinctPointScore kept.
                     l_pointTable = l_pointTable.OrderByDescending(o => o.Total_Points).ToList();

                     // The user's row is the one whose Parent_Id equals their MultiUserId.
                     PointsTotal personalPoints = l_pointTable.FirstOrDefault(f => f.Parent_Id == (((MultiUser)dm.MultiUser).MultiUserId));

                     PointsTotal t = DistinctPointScore.FirstOrDefault(w => w.Total_Points == personalPoints?.Total_Points);

                     if (personalPoints != null && t != null)
                     {
                         // Position of the first row with the user's score, plus one.
                         int i_Rank = l_pointTable.IndexOf(t) + 1;

                         Device.BeginInvokeOnMainThread(() =>
                         {
                             if (lbl_IndividualRank != null)
                             {
                                 // "#--" becomes "#" and then "#3" for the example above.
                                 lbl_IndividualRank.Text = lbl_IndividualRank.Text.Replace("--", "");
                                 lbl_IndividualRank.Text += i_Rank.ToString();
                                 // Stored as text in the public fields.
                                 IndividualPoints = personalPoints.Total_Points.ToString();
                                 IndividualRank = i_Rank.ToString();
                             }
                         });
                     }
                 });
        }

        /// <summary>
        /// Fetches links under link table 17 and key 1060 for all loaded group ids. It stores them,
        /// sets the second leaderboard flag, then computes team ranking. When no groups were
        /// loaded, the id list is empty.
        /// </summary>
        private void CallHistoricLinks()
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link",
            new List<Param> {
                            new Param("Link_Generic_Configuration_Table_Id",17),
                            new Param("Generic_Configuration_Key_Id", 1060),
                            new Param("Link_Id_List","idlist", l_AllQuizTeamGroups.Select(s => (object)s.Id).ToArray(), "Input")      // Team Id's
            },
            (IAsyncResult linkRes) =>
            {
                l_AllStartAssigns = dm.DataAccess.GetList<GenericLink>(linkRes, true);
                // May enable the leaderboard if the surveys flag is already set.
                CalledTeamAssigns = true;
                GetTeamRankingPoints();

            });
        }

        /// <summary>
        /// Requests team point totals (table 17) and averages each team's total over its number of
        /// start-assign links. It ranks teams by that average with the same shared-rank rule as
        /// individual ranking and shows the user's team rank.
        /// </summary>
        void GetTeamRankingPoints()
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point_Table",
                new List<Param>
                {
                    new Param("MultiId", ((MultiUser)dm.MultiUser).MultiId),
                    new Param("Generic_Configuration_Table_Id", 17), //Group Type
                    new Param("Parent_Id", null),
                    new Param("Additional_Information", true)
                },
                (IAsyncResult ar) =>
                {

                    try
                    {
                        var l_pointTable = dm.DataAccess.GetList<PointsTotal>(ar, true);

                        foreach (var tot in l_pointTable)
                        {
                            int i_Count = l_AllStartAssigns.Count(c => c.Link_Id == tot.Parent_Id);
                            if (i_Count > 0)
                            {
                                // Divides in decimal and rounds to 2 places away from zero. For
                                // example, 250 points over 3 links gives 83.33, and 10 over 4
                                // gives 2.5. A team with no links gets 0.
                                double i_Avg = (double)Math.Round((decimal)tot.Total_Points / (decimal)i_Count, 2, MidpointRounding.AwayFromZero);
                                tot.AvgPoints = i_Avg;
                            }
                            else
                            {
                                tot.AvgPoints = 0;
                            }
                        }
                        // Sorted before grouping here, so each distinct average keeps its first
                        // row in the sorted order. Tied teams share that row's position.
                        l_pointTable = l_pointTable.OrderByDescending(o => o.AvgPoints).ToList();

                        var DistinctPointScore = l_pointTable.GroupBy(g => g.AvgPoints).Select(s => s.First()).ToList();

                        // Reads gc_YourTeam.Id. If gc_YourTeam is null, the exception goes to the
                        // catch below, which still sets TeamRankingCalled.
                        PointsTotal teamPoints = l_pointTable.FirstOrDefault(f => f.Parent_Id == (gc_YourTeam.Id));

                        PointsTotal t = DistinctPointScore.FirstOrDefault(w => w.AvgPoints == teamPoints?.AvgPoints);

                        if (teamPoints != null && t != null)
                        {
                            // For example, averages 90, 80, 80 with the user's team second at 80
                            // give rank 2 for both teams at 80.
                            i_YourTeamRank = l_pointTable.IndexOf(t) + 1;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (lbl_TeamRank != null)
                                {
                                    // "#--" becomes "#2".
                                    lbl_TeamRank.Text = lbl_TeamRank.Text.Replace("--", "");
                                    lbl_TeamRank.Text += i_YourTeamRank.ToString();
                                }
                            });
                        }

                        TeamRankingCalled = true;
                    }
                    catch(Exception e)
                    {
                        e.ToString();
                        TeamRankingCalled = true;
                    }
                });

        }

        /// <summary>
        /// Makes the banner visible and slides it from -50 to 0 over 500 ms.
        /// </summary>
        void ShowBannerHint() {
            try {
                Device.BeginInvokeOnMainThread(() => {
                    g_Banner.IsVisible = true;
                    g_Banner.TranslateTo(0, 0, 500, Easing.CubicOut);
                });
            }
            catch { }
        }
        
        /// <summary>
        /// Portrait restores the logo row and full picture sizes. Landscape, including a square
        /// size, shrinks the logo row to 1 unit, the pictures to 1 by 1 and the top two detail rows
        /// to 5 units, leaving the details and buttons.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            try
            {
                // Equal width and height take the landscape branch.
                if(width < height)
                {
                    // Restores the 2* logo row set in the constructor.
                    g_Body.RowDefinitions[0].Height = new GridLength(2, GridUnitType.Star);

                    

                    // The detail rows and both pictures are adjusted only once the team picture
                    // exists. The profilePicture resize is nested inside this check.
                    if (TeamProfilePicture != null)
                    {
                        TeamProfilePicture.WidthRequest = imageSize;
                        TeamProfilePicture.HeightRequest = imageSize;

                        

                        g_ParentDetails.RowDefinitions[0].Height = new GridLength(60, GridUnitType.Absolute);
                        g_ParentDetails.RowDefinitions[1].Height = new GridLength(60, GridUnitType.Absolute);

                        if(profilePicture != null)
                        {
                            profilePicture.WidthRequest = imageSize;
                            profilePicture.HeightRequest = imageSize;
                        }

                    }
                }
                else
                {

                    
                    // The logo row drops to a fixed 1 unit in landscape.
                    g_Body.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Absolute);
                    if (TeamProfilePicture != null)
                    {
                        TeamProfilePicture.WidthRequest = 1;
                        TeamProfilePicture.HeightRequest = 1;

                        

                        g_ParentDetails.RowDefinitions[0].Height = new GridLength(5, GridUnitType.Absolute);
                        g_ParentDetails.RowDefinitions[1].Height = new GridLength(5, GridUnitType.Absolute);

                        if (profilePicture != null)
                        {
                            profilePicture.WidthRequest = 1;
                            profilePicture.HeightRequest = 1;
                        }
                    }
                }
                
                
            }
            catch (Exception ex)
            {
                // Exceptions during resizing are dropped, so a failed layout change leaves the
                // previous sizes.
                ex.ToString();
            }
        }
        
    }
}

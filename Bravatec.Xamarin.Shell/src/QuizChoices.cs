/*
 * Builds a scrollable page that lists the user's active quizzes. A team card sits on top, and when
 * individual quizzes exist a second card holds one row per individual quiz, whose lock, play
 * button and status label all start hidden. After the layout is built, the constructor starts a
 * chain of asynchronous stored-procedure calls: played-round links first, then the team quiz's
 * rounds and timing text, then, only when there are individual quizzes, group allocations,
 * sections, and each quiz's assignments and answers. Individual quizzes are handled one at a time
 * through a shared queue, and each finished quiz updates its row and then starts the next. Rows
 * and their controls are found again by a ClassId set to the quiz Id, and the play buttons push a
 * QuizRoundIntro page with the chosen round, assignment and resume question.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell {
    using ImageCircle = Bravatec.Xamarin.Forms.ImageCircle;
    /// <summary>
    /// Every server call here reports back through a callback, so the fields below carry state from
    /// one callback to the next. Controls are created once in the constructor and are later only
    /// shown, hidden or retitled.
    /// </summary>
    public class QuizChoices : ContentPage {
        /// <summary>
        /// Copy of the quizzes passed in, narrowed in the constructor to those with Active set. The
        /// quiz split, the group lookup and the individual queue all read it.
        /// </summary>
        private List<SurveyDescriptions> activeQuizzes = new List<SurveyDescriptions>();
        /// <summary>
        /// Ids of the quizzes the user may play, filled in CallUserGroups and checked before a row
        /// shows anything but the lock. An id can be added twice, which Contains does not mind.
        /// </summary>
        private List<int> ActiveSurveyIds = new List<int>();

        private DataManager dm;
        private StackLayout sl_Individual;
        private Label lbl_TeamTime = new Label();
        private SurveyDescriptions TeamQuiz;
        private Label lbl_TeamQuiz;
        private Label lbl_TeamQuizRound;
        /// <summary>
        /// Set to true, with the team quiz and round titles, each time the team card's play state
        /// is written.
        /// </summary>
        private KeyValuePair<bool, KeyValuePair<string, string>> currentQuizAndRound;
        /// <summary>
        /// When true and the user has no team assignment, the team card gets neither a play button
        /// nor a status message.
        /// </summary>
        private bool b_NonTeamMember;
        private Button btn_PlayTeamQuiz;
        /// <summary>
        /// Active quizzes with Display_Type Individual_Quiz; later lookups by survey id for rows
        /// read this list.
        /// </summary>
        private List<SurveyDescriptions> individualQuizzes = new List<SurveyDescriptions>();
        /// <summary>
        /// Active quizzes with Display_Type Team_Quiz, used for next-quiz timing and for team
        /// lookups by survey id.
        /// </summary>
        private List<SurveyDescriptions> teamActiveQuizzes = new List<SurveyDescriptions>();
        /// <summary>
        /// Team assignment found by GetQuestionsAndAnswers and handed to QuizRoundIntro when team
        /// play is pressed.
        /// </summary>
        private Generic_SurveyAssign current_TeamSurveyAssign;
        private List<SurveyQuestionList> l_CurrentTeamQuestions = new List<SurveyQuestionList>();
        private List<SurveyAnswers> l_CurrentTeamAnswers = new List<SurveyAnswers>();
        /// <summary>
        /// First team question with no answer, passed to QuizRoundIntro so play resumes there. It
        /// stays null when every question was answered.
        /// </summary>
        private SurveyQuestionList resumeTeamQuestion;
        /// <summary>
        /// Answers gathered for every individual quiz processed so far; reads filter them by
        /// question id.
        /// </summary>
        private List<SurveyAnswers> l_CurrentAnswers = new List<SurveyAnswers>();
        /// <summary>
        /// Questions gathered for every individual quiz processed so far; reads filter them by
        /// SectionId.
        /// </summary>
        private List<SurveyQuestionList> l_CurrentQuestions = new List<SurveyQuestionList>();
        /// <summary>
        /// Assignments appended by each Get_Generic_SurveyAssign call, so the latest one for a
        /// survey is picked with LastOrDefault.
        /// </summary>
        private List<Generic_SurveyAssign> l_SurveyAssigns = new List<Generic_SurveyAssign>();
        /// <summary>
        /// Sections of every playable individual quiz, loaded in one call in CallUserGroups and
        /// filtered per quiz afterwards.
        /// </summary>
        private List<SurveySectionList> l_IndividualSurveySections = new List<SurveySectionList>();
        /// <summary>
        /// First unanswered question of the individual round being processed, passed to that row's
        /// play handler.
        /// </summary>
        private SurveyQuestionList resumeQuestion;
        /// <summary>
        /// Half the main page width less 10, so a 360-wide page gives 170. Width and height are
        /// read once, when this page is constructed.
        /// </summary>
        private double imageSize = (((global::Xamarin.Forms.VisualElement)global::Xamarin.Forms.Application.Current.MainPage).Width / 2) - 10;
        private double screenHeight = ((global::Xamarin.Forms.VisualElement)global::Xamarin.Forms.Application.Current.MainPage).Height;
        private double screenWidth = ((global::Xamarin.Forms.VisualElement)global::Xamarin.Forms.Application.Current.MainPage).Width;
        private Generic_Configuration gc_YourTeam;
        private Grid g = new Grid();
        /// <summary>
        /// Links for rounds already played, loaded by two queries in
        /// GetGenericLinksForPlayedRounds. Entries with Link_Generic_Configuration_Table_Id 2 are
        /// matched for individual rows, and those with 17 for the team card.
        /// </summary>
        private List<GenericLink> l_PlayedLinks = new List<GenericLink>();
        public SurveySectionList currentIndividualRound;
        private Frame fr_Team = new Frame();
        private bool smallScreen;
        /// <summary>
        /// Spinner added over row 0 only when there are individual quizzes. It is removed two
        /// seconds after their sections load.
        /// </summary>
        private ActivityIndicator ai_Activity;
        /// <summary>
        /// Queue of individual quizzes worked through one at a time. The head is the quiz in
        /// progress and is removed once its row has been settled.
        /// </summary>
        private List<SurveyDescriptions> tempIndividualSurveys = new List<SurveyDescriptions>();
        /// <summary>
        /// Count of all the team quiz's sections, taken before ended rounds are filtered out, and
        /// passed to QuizRoundIntro.
        /// </summary>
        private int TeamRoundsCount;
        public SurveySectionList currentTeamRound;

        /// <summary>
        /// Builds every control up front and starts the server chain as its last step. TeamAzureUrl
        /// chooses the team picture, while NonTeamMember and yourTeam decide whether team play can
        /// be offered.
        /// </summary>
        public QuizChoices(DataManager data, List<SurveyDescriptions> l_activeQuizzes, SurveyDescriptions sd_TeamQuiz, string TeamAzureUrl, bool NonTeamMember, Generic_Configuration yourTeam) {
            dm = data;
            activeQuizzes = l_activeQuizzes.ToList();
            TeamQuiz = sd_TeamQuiz;
            gc_YourTeam = yourTeam;

            // A 320-wide screen is small by width, and 375 by 560 is small through its height,
            // while 375 by 667 is not small, so smaller fonts and columns are used only in the
            // first two cases.
            smallScreen = screenWidth < 325;
            if(!smallScreen){
                smallScreen = screenHeight < 570;
            }

            // The spinner runs from creation and is placed in the grid only together with the
            // individual card.
            ai_Activity = new ActivityIndicator {
                Color = data.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                IsRunning = true
            };

            b_NonTeamMember = NonTeamMember;

            ScrollView sv = new ScrollView();
            // Row 0 holds the team card and row 1 the individual card; both rows are Auto, so each
            // takes its content's height.
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //Individual
            activeQuizzes = activeQuizzes.Where(w => w.Active == true).ToList();
            individualQuizzes = activeQuizzes.Where(w => w.Display_Type == (int)Display_Type.Individual_Quiz).ToList();
            teamActiveQuizzes = activeQuizzes.Where(w => w.Display_Type == (int)Display_Type.Team_Quiz).ToList();
            // True exactly when individualQuizzes is non-empty. It also decides, at the end of the
            // team step, whether CallUserGroups runs.
            bool hasIndividualQuizzes = activeQuizzes.Count(c => c.Display_Type == (int)Display_Type.Individual_Quiz) > 0;
            if (hasIndividualQuizzes) {

                Frame f = new Frame() {
                    Padding = new Thickness(15, 5, 5, 10),
                    BackgroundColor = dm.Options.QuizPrimaryBGColor,
                    CornerRadius = 5,
                    HasShadow = false,
                    Margin = 10
                };

                // Holds the "Individual" heading followed by one row grid per quiz, and is
                // searched by ClassId later on.
                sl_Individual = new StackLayout();

                f.Content = sl_Individual;
                g.Children.Add(f, 0, 1);
                // Added with no row or column, so it sits in row 0 over the team card until it is
                // removed.
                g.Children.Add(ai_Activity);


                sl_Individual.Children.Add(new Label {
                    Text = "Individual",
                    TextColor = dm.Options.QuizPrimaryColor,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 28,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 5, 0, 0),
                    FontFamily = dm.Options.QuizFontFamilyBold
                });

                // Rows are added in reverse list order. Later code finds them by ClassId, not by
                // position, so this order affects only the display.
                foreach(SurveyDescriptions item in activeQuizzes.Where(w => w.Display_Type == (int)Display_Type.Individual_Quiz).Reverse()) {


                    // The row grid carries the quiz Id as ClassId and is found again by that
                    // ClassId together with a type name ending in Grid.
                    Grid individualItem = new Grid {
                        ClassId = item.Id.ToString(),
                        ColumnSpacing = 0,
                        HeightRequest = 100,
                        RowSpacing = 0
                    };

                    // Column 0 stretches for the text, and column 1 is fixed at 80 or 100 for the
                    // lock, button or status.
                    individualItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    individualItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((smallScreen ? 80 : 100), GridUnitType.Absolute) });
                    // The two rows split the row height 2:1 between the title and the round text.
                    individualItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                    individualItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    //Quiz title
                    individualItem.Children.Add(new Label {
                        Text = item.Title,
                        TextColor = dm.Options.QuizPrimaryColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        BackgroundColor = Color.Transparent,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = (smallScreen ? 16 : 18),
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(0, 5, 0, 0),
                        FontFamily = dm.Options.QuizFontFamilyBold
                    }); //0,0

                    //Quiz round
                    individualItem.Children.Add(new Label {
                        Text = "",
                        TextColor = dm.Options.QuizPrimaryColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        FontSize = (smallScreen ? 12 : 15),
                        Margin = new Thickness(0, 0, 0, 0),
                        FontFamily = dm.Options.QuizFontFamily,
                        ClassId = item.Id.ToString(),
                        LineBreakMode = LineBreakMode.TailTruncation,
                    }, 0, 1); //0,1


                    #region locked Image (PENDING, PASSED, LOCKED)
                    // The lock, play button and status label all span column 1 over both rows,
                    // overlapping, and each carries the quiz Id as ClassId. With the round label,
                    // these four children share that ClassId. The round label is the first Label
                    // among them and the status label the last, which is how later code tells them
                    // apart; the title label has no ClassId.
                    individualItem.Children.Add(new Image {
                        Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.lock.png"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Aspect = global::Xamarin.Forms.Aspect.AspectFit,
                        ClassId = item.Id.ToString(),
                        WidthRequest = 25,
                        HeightRequest = 34,
                        IsVisible = false
                    }, 1, 2, 0, 2);

                    // Hidden PLAY button; its Clicked handler is attached only in
                    // ShowPlayButtonOrAlternative, once a round is playable.
                    individualItem.Children.Add(new global::Xamarin.Forms.Button {
                        ClassId = item.Id.ToString(),
                        BackgroundColor = dm.Options.QuizButtonBG,
                        TextColor = dm.Options.ButtonText,
                        Text = "PLAY",
                        CornerRadius = 5,
                        HeightRequest = 40,
                        WidthRequest = 80,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5, 0),
                        FontFamily = dm.Options.QuizFontFamily,
                        IsVisible = false
                    }, 1, 2, 0, 2);

                    // Hidden status label; its text is replaced with PENDING, PLAYED or PASSED
                    // before it is shown.
                    individualItem.Children.Add(new Label {
                        ClassId = item.Id.ToString(),
                        TextColor = dm.Options.QuizPrimaryColor,
                        FontSize = 15,
                        Text = "PASSED",
                        HeightRequest = 40,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5, 0),
                        FontFamily = dm.Options.QuizFontFamily,
                        IsVisible = false
                    }, 1, 2, 0, 2);
                    #endregion

                    //Line bottom
                    individualItem.Children.Add(new BoxView {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.LightGray,
                        VerticalOptions = LayoutOptions.End
                    }, 0, 2, 1, 2);

                    // Each row goes under the heading in the individual card.
                    sl_Individual.Children.Add(individualItem);
                }
            }
            //Team
            fr_Team = new Frame {
                IsVisible = false,
                HasShadow = false,
                HeightRequest = 155,
                Padding = new Thickness(15, 5, 5, 10),
                CornerRadius = 5,
                BackgroundColor = dm.Options.QuizSecondaryBGColor,
                Margin = new Thickness(8, 5)
            };

            // The team card is placed in row 0 and stays hidden until GetTextForTeamQuiz has
            // something to show.
            g.Children.Add(fr_Team, 0, 0);


            #region Status
            var firstGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            fr_Team.Content = firstGrid;

            firstGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            firstGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((smallScreen ? 90 : 100), GridUnitType.Absolute) });
            // The rows split 4:3 with a fixed 45 below, and both the text stack and the picture
            // span all three rows.
            firstGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            firstGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            firstGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });

            var textStack = new StackLayout {
                Spacing = 2
            };

            // The text stack fills column 0 across every row, leaving column 1 for the team
            // picture.
            firstGrid.Children.Add(textStack, 0, 1, 0, 3);

            textStack.Children.Add(new Label {
                Text = "Team",
                TextColor = dm.Options.ButtonText,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 28,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0, 0, 4),
                FontFamily = dm.Options.QuizFontFamilyBold
            });

            // Shows the team quiz title, or "Next Quiz TBA" when no team quiz was given.
            lbl_TeamQuiz = new Label {
                Text = TeamQuiz == null ? "Next Quiz TBA" : TeamQuiz.Title,
                TextColor = dm.Options.ButtonText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = (smallScreen ? 16 : 18),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0),
                FontFamily = dm.Options.QuizFontFamilyBold
            };
            // The stack order is heading, quiz title, round title, play button and time text; only
            // one of the last two is shown at a time.
            textStack.Children.Add(lbl_TeamQuiz);

            lbl_TeamQuizRound = new Label {
                Text = "",
                TextColor = dm.Options.ButtonText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = (smallScreen ? 13 : 15),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0),
                FontFamily = dm.Options.QuizFontFamilyBold
            };
            textStack.Children.Add(lbl_TeamQuizRound);

            // The picture comes from TeamAzureUrl through ImageSource's implicit string
            // conversion, or from the embedded placeholder when the URL is null, empty or
            // whitespace.
            firstGrid.Children.Add(new ImageCircle {
                Source = !string.IsNullOrWhiteSpace(TeamAzureUrl) ? (ImageSource)TeamAzureUrl : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = global::Xamarin.Forms.Aspect.AspectFill,
                ClassId = "team",
                BorderColor = Color.White,
                BorderWidth = 4,
                WidthRequest = (smallScreen ? 80 : 90),
                HeightRequest = (smallScreen ? 80 : 90),
                DownsampleToViewSize = true
            }, 1, 2, 0, 3);

            #endregion

            btn_PlayTeamQuiz = new global::Xamarin.Forms.Button {
                // ClassId is null when there is no team quiz.
                ClassId = TeamQuiz == null ? null : TeamQuiz.Id.ToString(),
                BackgroundColor = dm.Options.QuizButtonBG,
                TextColor = dm.Options.ButtonText,
                Text = "PLAY",
                CornerRadius = 5,
                HeightRequest = 40,
                WidthRequest = 75,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.QuizFontFamily,
                IsVisible = false,
            };
            textStack.Children.Add(btn_PlayTeamQuiz);
            // The handler reads the team fields at tap time, so it sees whatever the later
            // callbacks have stored.
            btn_PlayTeamQuiz.Clicked += Btn_PlayTeamQuiz_Clicked;

            // Starts hidden and is shown with timing or status text by the team step.
            lbl_TeamTime = new Label {
                Text = "Return Shortly",
                TextColor = dm.Options.ButtonText,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                Margin = new Thickness(5, 0),
                FontFamily = dm.Options.QuizFontFamily,
                IsVisible = false,
            };
            textStack.Children.Add(lbl_TeamTime);

            // The grid is wrapped in the ScrollView so that long lists of individual rows can
            // scroll.
            sv.Content = g;
            Content = sv;

            // The server chain starts only after Content is set, so every control the callbacks
            // touch already exists.
            GetGenericLinksForPlayedRounds(hasIndividualQuizzes);
        }

        /// <summary>
        /// Pushes the team intro only when a team configuration was given; otherwise a tap does
        /// nothing. The button is disabled for 500 ms so a double tap cannot push two pages, and
        /// the timer returns false so it fires once.
        /// </summary>
        private void Btn_PlayTeamQuiz_Clicked(object sender, EventArgs e) {
            Button btn = (Button)sender;
            if (gc_YourTeam != null) {
                btn.IsEnabled = false;
                this.Navigation.PushAsync(new QuizRoundIntro(dm, TeamQuiz, currentTeamRound, current_TeamSurveyAssign, gc_YourTeam, resumeTeamQuestion, TeamRoundsCount));
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () => {
                    btn.IsEnabled = true;
                    return false;
                });
            }
        }

        /// <summary>
        /// Loads played-round links in two sequential calls, and only after both continues to
        /// GetTextForTeamQuiz. IndivdualQuiz is passed through to decide whether the individual
        /// chain starts.
        /// </summary>
        private void GetGenericLinksForPlayedRounds(bool IndivdualQuiz) {
            // The first call asks for links with link table 2 and Link_Id set to the user.
            dm.DataAccess.CallProcedure(dm.SessionId,
                "Get_Generic_Link",
                new List<Param> {
                new Param("Object_Generic_Configuration_Table_Id", 118),
                new Param("Generic_Configuration_Key_Id", 1060),
                new Param("Link_Generic_Configuration_Table_Id", 2),
                new Param("Link_Id", dm.MultiUser.MultiUserId),
                }, ar => {
                    // The first result replaces the list; the second is appended to it.
                    l_PlayedLinks = dm.DataAccess.GetList<GenericLink>(ar, true);
                    // The second call asks for links with link table 17 and Create_Id set to the
                    // user.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link",
                        new List<Param> {
                            new Param("Object_Generic_Configuration_Table_Id", 118),
                            new Param("Generic_Configuration_Key_Id", 1060),
                            new Param("Link_Generic_Configuration_Table_Id", 17),
                            new Param("Create_Id", dm.MultiUser.MultiUserId),
                        }, ar_Team => {
                            l_PlayedLinks.AddRange(dm.DataAccess.GetList<GenericLink>(ar_Team, true));
                            GetTextForTeamQuiz(IndivdualQuiz);
                        });
                });

        }

        /// <summary>
        /// Works out which individual quizzes are playable and loads their sections, using three
        /// calls in sequence: links from every active quiz to groups, the user's active memberships
        /// in those groups, and then the sections of the playable quizzes.
        /// </summary>
        private void CallUserGroups() {
            dm.DataAccess.CallProcedure(dm.SessionId,
               "Get_Generic_Link",
               new List<Param> {
                new Param("Object_Id_List", "idlist", activeQuizzes.Select(s => (object)s.Id).ToArray(), "Input"),
                new Param("Object_Generic_Configuration_Table_Id", 75),
                new Param("Generic_Configuration_Key_Id", 1342),
                new Param("Link_Generic_Configuration_Table_Id", 17),
               }, ar => {
                   List<GenericLink> l_Links = dm.DataAccess.GetList<GenericLink>(ar, true);
                   // Link_Id values are the group ids and Object_Id values the quiz ids. For
                   // active quizzes 5, 6 and 7 with links 6→40 and 7→41, the groups are [40, 41]
                   // and the allocated quizzes are [6, 7].
                   List<int> l_ActiveUserGroupOtherThanTeam = l_Links.Select(s => s.Link_Id).ToList();
                   List<int> l_AllocationSurveys = l_Links.Select(s => s.Object_Id).ToList();
                   // Quizzes with no group link are open to everyone, so in the example
                   // ActiveSurveyIds starts as [5].
                   ActiveSurveyIds = activeQuizzes.Where(w => !l_AllocationSurveys.Contains(w.Id)).Select(s => s.Id).ToList();

                   List<int> l_UserGroupIds = new List<int> {
                        dm.MultiUser.MultiUserId
                    };

                   // Asks which of the linked groups the user is an active member of.
                   dm.DataAccess.CallProcedure(dm.SessionId,
                   "Get_User_Group",
                       new List<Param> {
                        new Param("User_Id", "idlist", l_UserGroupIds.Select(s => (object)s).ToArray(), "Input"),
                        new Param("Group_Id", "idlist", l_ActiveUserGroupOtherThanTeam.Select(s => (object)s).ToArray(), "Input"),
                        new Param("Active", true),
                       }, res => {
                           List<UserGroups> l_UsergGroups = dm.DataAccess.GetList<UserGroups>(res, true);
                           // Membership in group 41 adds quiz 7, giving [5, 7], while quiz 6 later
                           // shows the lock. A quiz linked to several of the user's groups is
                           // added once per group.
                           foreach (UserGroups ug in l_UsergGroups) {
                               foreach (var item in l_Links.Where(w => w.Link_Id == ug.User_Group_Id).ToList()) {
                                   ActiveSurveyIds.Add(item.Object_Id);
                               }
                           }

                           // A single call fetches the sections of every playable quiz, and
                           // CallRoundOrShowLock filters them per quiz.
                           dm.DataAccess.CallProcedure(dm.SessionId,
                              "Get_Generic_SurveySection_Multiple",
                              new List<Param> {
                                                            new Param("SurveyIds", "idlist", ActiveSurveyIds.Select(s => (object)s).ToArray(), "Input"),
                              }, sectionResult => {

                                  // Any exception while reading or using the sections is caught
                                  // here, and nothing further runs for the individual rows.
                                  try {
                                      l_IndividualSurveySections = dm.DataAccess.GetList<SurveySectionList>(sectionResult, true);

                                      // UI work runs on the main thread. The queue is filled from
                                      // all active individual quizzes, locked ones included,
                                      // because CallRoundOrShowLock handles both cases.
                                      Device.BeginInvokeOnMainThread(() => {
                                          tempIndividualSurveys = activeQuizzes.Where(w => w.Display_Type == (int)Display_Type.Individual_Quiz).ToList();
                                          if (tempIndividualSurveys.Count > 0) {
                                              // Only the head is started here; each finished quiz
                                              // starts the next one.
                                              CallRoundOrShowLock(tempIndividualSurveys.First());
                                          }

                                          // The spinner is removed two seconds later by a one-shot
                                          // timer.
                                          Device.StartTimer(TimeSpan.FromSeconds(2), () => {
                                              g.Children.Remove(ai_Activity);
                                              return false;
                                          });

                                      });
                                  }
                                  catch {

                                  }
                              });
                       });
               });
        }

        /// <summary>
        /// For a playable quiz, picks its current round and hands off to the assignment lookup,
        /// whose path ends in ShowPlayButtonOrAlternative advancing the queue. For a locked quiz,
        /// it shows the lock and the text "Locked", advances the queue itself and recurses on the
        /// new head.
        /// </summary>
        private void CallRoundOrShowLock(SurveyDescriptions sd) {
            View constructor_Grid = sl_Individual.Children.FirstOrDefault(w => w.ClassId == sd.Id.ToString() && w.GetType().ToString().EndsWith("Grid", StringComparison.Ordinal));
            if (constructor_Grid != null) {
                var grid = (Grid)constructor_Grid;
                if (ActiveSurveyIds.Contains(sd.Id)) {
                    // The && binds before ?:, so this keeps this quiz's sections whose LiveEndDate
                    // is set and later than now; sections of other quizzes fall to false.
                    List<SurveySectionList> l_IndividualSurveyRounds = l_IndividualSurveySections.Where(w => w.SurveyId == sd.Id
                       && w.LiveEndDate != null ? w.LiveEndDate > System.DateTime.Now : false).ToList();
                    // Takes the earliest start among rounds not yet ended. With rounds A (1st to
                    // 10th) and B (11th to 20th), the 5th picks A and the 12th picks B; after the
                    // 20th the result is null.
                    currentIndividualRound = l_IndividualSurveyRounds.OrderBy(o => o.LiveStartDate.Value).FirstOrDefault();
                    GetLatestSurveyAssignsBySurveyIdAndShowPlay(false, sd.Id, currentIndividualRound);
                } else {
                    // The lock is the only Image with the quiz's ClassId, and the first Label with
                    // that ClassId is the round label, which gets "Locked".
                    grid.Children.FirstOrDefault(w => w.ClassId == sd.Id.ToString() && w.GetType().ToString().EndsWith("Image", StringComparison.Ordinal)).IsVisible = true;
                    ((Label)grid.Children.FirstOrDefault(w => w.ClassId == sd.Id.ToString() && w.GetType().ToString().EndsWith("Label", StringComparison.Ordinal))).Text = "Locked";
                    // The quiz passed in is always the queue head, so removing index 0 removes
                    // this quiz.
                    tempIndividualSurveys.RemoveAt(0);
                    if (tempIndividualSurveys.Count > 0) {
                        CallRoundOrShowLock(tempIndividualSurveys.First());
                    }
                }
            }
        }

        /// <summary>
        /// With a team quiz, loads its sections, picks the current round, and either starts the
        /// assignment lookup or writes when the round starts. Without one, shows when the next team
        /// quiz starts. In both cases the individual chain follows when IndivdualQuiz is true,
        /// without waiting for the team UI updates.
        /// </summary>
        private void GetTextForTeamQuiz(bool IndivdualQuiz) {
            if (TeamQuiz != null) {
                dm.DataAccess.CallProcedure(dm.SessionId,
                "Get_Generic_SurveySection",
                new List<Param> {
                        new Param("Id", null),
                        new Param("SurveyId", TeamQuiz.Id),
                }, ar => {
                    // Id is sent as null, so all sections of the team quiz are requested.
                    List<SurveySectionList> l_IndividualSurveyRounds = dm.DataAccess.GetList<SurveySectionList>(ar, true);
                    // All sections are counted before the filter below drops the ended ones.
                    TeamRoundsCount = l_IndividualSurveyRounds.Count;
                    l_IndividualSurveyRounds = l_IndividualSurveyRounds.Where(w => w.LiveEndDate != null ? w.LiveEndDate > System.DateTime.Now : false).ToList();
                    // Uses the same rule as for individual rounds: the earliest start among rounds
                    // that end after now.
                    currentTeamRound = l_IndividualSurveyRounds.OrderBy(o => o.LiveStartDate.Value).FirstOrDefault();
                    if(currentTeamRound != null) {
                        // The updates wait one second on a one-shot timer and then run on the main
                        // thread.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                            Device.BeginInvokeOnMainThread(() => {
                                fr_Team.IsVisible = true;
                                lbl_TeamQuizRound.Text = currentTeamRound.Title;
                                // The round is live when both dates are set and now lies strictly
                                // between them.
                                if (currentTeamRound.LiveStartDate != null
                                    && currentTeamRound.LiveStartDate < DateTime.Now
                                    && currentTeamRound.LiveEndDate != null
                                    && currentTeamRound.LiveEndDate > DateTime.Now) {
                                    // Only a live round goes on to the assignment and answer check
                                    // that can show the play button.
                                    GetLatestSurveyAssignsBySurveyIdAndShowPlay(true, TeamQuiz.Id, currentTeamRound);
                                } else if (currentTeamRound.LiveStartDate != null) {
                                    Device.BeginInvokeOnMainThread(() => {
                                        // Traced example: a start at 15:30 ten days ahead gives
                                        // "HH" 15, reduced to 3, then "Starts " plus the weekday.
                                        // Being more than 7 but not 30 days ahead adds the day
                                        // number and ReturnAbbreviation's result, then " at 3"
                                        // and, because the minutes are not 00, ".30 PM" from the
                                        // invariant culture. A start at 09:00 today gives "Starts
                                        // Today at 9am". More than 30 days ahead also adds the
                                        // month from ShortenDayMonthText.
                                        int i_Dateformat = int.Parse(currentTeamRound.LiveStartDate.Value.ToString("HH"));
                                        if (i_Dateformat > 12) {
                                            i_Dateformat -= 12;
                                        }
                                        lbl_TeamTime.Text = "Starts " + (currentTeamRound.LiveStartDate.Value.DayOfYear == DateTime.Now.DayOfYear ? "Today" : currentTeamRound.LiveStartDate.Value.DayOfWeek.ToString());
                                        lbl_TeamTime.Text += currentTeamRound.LiveStartDate.Value.Date > DateTime.Now.Date.AddDays(7) ?
                                            currentTeamRound.LiveStartDate.Value.Date > DateTime.Now.Date.AddDays(30) ?
                                            " " + currentTeamRound.LiveStartDate.Value.Day.ToString() + HelperMethods.ReturnAbbreviation(currentTeamRound.LiveStartDate.Value.Day.ToString()) + " " + HelperMethods.ShortenDayMonthText(currentTeamRound.LiveStartDate.Value.ToString("MMM")) :
                                            " " + currentTeamRound.LiveStartDate.Value.Day.ToString() + HelperMethods.ReturnAbbreviation(currentTeamRound.LiveStartDate.Value.Day.ToString()) : "";
                                        lbl_TeamTime.Text += " at " + i_Dateformat;
                                        lbl_TeamTime.Text += currentTeamRound.LiveStartDate.Value.ToString("mm") == "00" ? currentTeamRound.LiveStartDate.Value.ToString("tt", CultureInfo.InvariantCulture).ToLower() : currentTeamRound.LiveStartDate.Value.ToString(".mm tt", CultureInfo.InvariantCulture);
                                        lbl_TeamTime.IsVisible = true;
                                });
                            }
                        });
                            return false;
                        });
                    } else {
                        // No team round ends after now.
                        Device.BeginInvokeOnMainThread(() => {
                            lbl_TeamTime.IsVisible = true;
                            lbl_TeamQuizRound.Text = "Next Round Pending";
                            lbl_TeamTime.Text = "Return Shortly";
                        });
                    }
                    // The individual chain starts here without waiting for the team card's timer.
                    if (IndivdualQuiz) {
                        CallUserGroups();
                    }
                });
            } else {
                // The next team quiz is the active team quiz with the earliest LiveStartDate after
                // now.
                SurveyDescriptions s_NextQuiz = teamActiveQuizzes.Where(w => w.LiveStartDate > System.DateTime.Now).OrderBy(o => o.LiveStartDate).FirstOrDefault();
                if (s_NextQuiz != null) {
                    // The hour and date text follow the same steps as the round start time above.
                    int i_Dateformat = int.Parse(s_NextQuiz.LiveStartDate.ToString("HH"));
                    if (i_Dateformat > 12) {
                        i_Dateformat -= 12;
                    }
                    Device.BeginInvokeOnMainThread(() => {
                        fr_Team.IsVisible = true;
                        lbl_TeamTime.Text = "Starts " + (s_NextQuiz.LiveStartDate.DayOfYear == DateTime.Now.DayOfYear ? "Today" : s_NextQuiz.LiveStartDate.DayOfWeek.ToString());
                        lbl_TeamTime.Text += s_NextQuiz.LiveStartDate.Date > System.DateTime.Now.Date.AddDays(7) ?
                            s_NextQuiz.LiveStartDate.Date > System.DateTime.Now.Date.AddDays(30) ?
                            " " + s_NextQuiz.LiveStartDate.Day.ToString() + HelperMethods.ReturnAbbreviation(s_NextQuiz.LiveStartDate.Day.ToString()) + " " + HelperMethods.ShortenDayMonthText(s_NextQuiz.LiveStartDate.ToString("MMM")) :
                            " " + s_NextQuiz.LiveStartDate.Day.ToString() + HelperMethods.ReturnAbbreviation(s_NextQuiz.LiveStartDate.Day.ToString()) : "";
                        lbl_TeamTime.Text += " at " + i_Dateformat;
                        lbl_TeamTime.Text += s_NextQuiz.LiveStartDate.ToString("mm") == "00" ? s_NextQuiz.LiveStartDate.ToString("tt", CultureInfo.InvariantCulture).ToLower() : s_NextQuiz.LiveStartDate.ToString(".mm tt", CultureInfo.InvariantCulture);
                        lbl_TeamTime.IsVisible = true;
                    });
                } else {
                    // There is neither a team quiz nor a future team quiz.
                    Device.BeginInvokeOnMainThread(() => {
                        fr_Team.IsVisible = true;
                        lbl_TeamQuiz.FontSize = (lbl_TeamQuiz?.Text.Length > 10 ? 22 : 28);
                        lbl_TeamQuiz.FontSize = (lbl_TeamQuiz?.Text.Length > 24 ? 18 : 22);
                        lbl_TeamQuiz.Text = "Next Quiz Pending";
                        lbl_TeamTime.Text = "Return Shortly";
                        lbl_TeamTime.IsVisible = true;
                    });
                }
                if (IndivdualQuiz) {
                    CallUserGroups();
                }
            }
        }

        /// <summary>
        /// Loads the user's active assignments for the survey into the shared list. When one exists
        /// for this survey, the latest goes on to its questions and answers. When none exists, a
        /// non-team member gets nothing on the team card, and anyone else gets play only when both
        /// the quiz window and the round window are open.
        /// </summary>
        private void GetLatestSurveyAssignsBySurveyIdAndShowPlay(bool b_Team, int SurveyId, SurveySectionList ss_SurveySection) {
            dm.DataAccess.CallProcedure(dm.SessionId,
                "Get_Generic_SurveyAssign",
                new List<Param> {
                        new Param("Id", null),
                        new Param("SurveyId", SurveyId),
                        new Param("Multiuserid", dm.MultiUser.MultiUserId),
                        new Param("Active", 1),
                }, res => {
                    // The list also holds earlier quizzes' assignments, so the checks below filter
                    // by SurveyId.
                    l_SurveyAssigns.AddRange(dm.DataAccess.GetList<Generic_SurveyAssign>(res, true));
                    if (l_SurveyAssigns.Count(c => c.SurveyId == SurveyId) > 0) {
                        Generic_SurveyAssign generic_SurveyAssign = l_SurveyAssigns.Where(w => w.SurveyId == SurveyId).LastOrDefault();
                        GetQuestionsAndAnswers(generic_SurveyAssign, ss_SurveySection, b_Team);
                    } else {
                        // This skips only the team case for users flagged as non-team members.
                        if (!b_Team || !b_NonTeamMember) {
                            SurveyDescriptions sd = null;
                            if (!b_Team) {
                                // Quiz description by id, taken from the individual or team list
                                // to match b_Team.
                                sd = individualQuizzes.LastOrDefault(l => l.Id == SurveyId);
                            } else {
                                sd = teamActiveQuizzes.LastOrDefault(l => l.Id == SurveyId);
                            }
                            // Both bounds are strict, so at exactly the start time the quiz is not
                            // yet playable.
                            bool ShowPlayButton = sd.LiveStartDate < DateTime.Now && sd.LiveEndDate > DateTime.Now;

                            if (ShowPlayButton) {
                                ShowPlayButton = ss_SurveySection != null
                                && ss_SurveySection.LiveStartDate != null
                                && ss_SurveySection.LiveStartDate < DateTime.Now
                                && ss_SurveySection.LiveEndDate != null
                                && ss_SurveySection.LiveEndDate > DateTime.Now;
                            }

                            // With no current round, the section of this survey that ended latest
                            // is used so the row can report played or passed. ShowPlayButton is
                            // already false here, because its round check needed a section.
                            if (ss_SurveySection == null) {
                                try {
                                    ss_SurveySection = l_IndividualSurveySections.Where(w => w.SurveyId == sd?.Id
                                                && w.LiveEndDate != null ? w.LiveEndDate < DateTime.Now : false).OrderBy(o => o.LiveEndDate.Value).LastOrDefault();
                                }
                                catch {

                                }
                            }

                            // Without an assignment there is no resume question, so none is
                            // passed.
                            ShowPlayButtonOrAlternative(b_Team, ShowPlayButton, sd, ss_SurveySection);
                        }
                    }
                });
        }

        /// <summary>
        /// Compares a round's questions with the assignment's answers to choose between the played
        /// state and resuming. The team path replaces the team lists, while the individual path
        /// appends to shared lists and filters them by section.
        /// </summary>
        private void GetQuestionsAndAnswers(Generic_SurveyAssign generic_SurveyAssign, SurveySectionList ss_SurveySection, bool TeamQuiz) {
            if (TeamQuiz) {
                //Get all questions for team
                dm.DataAccess.CallProcedure(dm.SessionId,
                    "Get_Generic_SurveyQuestion",
                    new List<Param> {
                     new Param("SectionId", ss_SurveySection.Id),
                    }, result => {
                        // The team questions are sorted by QuestionOrder, so the resume search
                        // below finds the earliest unanswered one.
                        l_CurrentTeamQuestions = dm.DataAccess.GetList<SurveyQuestionList>(result, true);
                        l_CurrentTeamQuestions = l_CurrentTeamQuestions.OrderBy(o => o.QuestionOrder).ToList();

                        //Get the answers in this specific round
                        dm.DataAccess.CallProcedure(dm.SessionId,
                            "Get_Generic_SurveyAnswer",
                            new List<Param> {
                                 new Param("SurveyAssignId", generic_SurveyAssign.Id),
                        }, result2 => {
                            l_CurrentTeamAnswers = dm.DataAccess.GetList<SurveyAnswers>(result2, true);
                            // Stored so the team play button hands this assignment to
                            // QuizRoundIntro.
                            current_TeamSurveyAssign = generic_SurveyAssign;
                            if (ss_SurveySection != null) {
                                if (ss_SurveySection.LiveStartDate != null
                                        && ss_SurveySection.LiveEndDate != null) {
                                    // Answers are counted as rows whose question belongs to this
                                    // round, so two answers to one question count twice.
                                    List<int> i_QuestionIds = l_CurrentTeamQuestions.Select(s => s.Id).ToList();
                                    if (l_CurrentTeamQuestions.Count <= l_CurrentTeamAnswers.Count(c => i_QuestionIds.Contains(c.SurveyQuestionId))) {
                                        ShowPlayButtonOrAlternative(true, false, null, ss_SurveySection);
                                    } else {
                                        // With 5 questions and answers to q1 through q3, the count
                                        // 3 is below 5, so this loop stops at q4, the first
                                        // question in QuestionOrder with no answer.
                                        foreach (SurveyQuestionList sq in l_CurrentTeamQuestions) {
                                            if (l_CurrentTeamAnswers.Count(c => c.SurveyQuestionId == sq.Id) <= 0) {
                                            //Resume from here
                                            resumeTeamQuestion = sq;
                                                break;
                                            }
                                        }
                                        // The play button shows only when an unanswered question
                                        // was found.
                                        ShowPlayButtonOrAlternative(true, resumeTeamQuestion != null ? true : false, null, ss_SurveySection);
                                    }
                                } else {
                                    ShowPlayButtonOrAlternative(true, false, null, ss_SurveySection);
                                }
                            } else {
                                ShowPlayButtonOrAlternative(true, false, null);
                            }

                        });
                    });
            } else {
                if (ss_SurveySection != null) {
                    //Get all questions for this round
                    dm.DataAccess.CallProcedure(dm.SessionId,
                        "Get_Generic_SurveyQuestion",
                        new List<Param> {
                            new Param("SectionId", ss_SurveySection.Id),
                        }, result => {
                            // Questions accumulate across quizzes, and the list is re-sorted as a
                            // whole.
                            l_CurrentQuestions.AddRange(dm.DataAccess.GetList<SurveyQuestionList>(result, true));
                            l_CurrentQuestions = l_CurrentQuestions.OrderBy(o => o.QuestionOrder).ToList();
                            //Get the answers in this specific round
                            dm.DataAccess.CallProcedure(dm.SessionId,
                                "Get_Generic_SurveyAnswer",
                                new List<Param> {
                                     new Param("SurveyAssignId", generic_SurveyAssign.Id),
                            }, result2 => {
                                l_CurrentAnswers.AddRange(dm.DataAccess.GetList<SurveyAnswers>(result2, true));
                                // Quiz description for this assignment, used to find its row.
                                SurveyDescriptions sd = individualQuizzes.LastOrDefault(l => l.Id == generic_SurveyAssign.SurveyId);

                                if (ss_SurveySection != null) {
                                    if (ss_SurveySection.LiveStartDate != null
                                        && ss_SurveySection.LiveEndDate != null) {
                                        // A round that has not started yet is passed on as not
                                        // playable, so its start time is written.
                                        if (ss_SurveySection.LiveStartDate < DateTime.Now) {
                                            // Only this round's questions count: with 4 questions
                                            // and 4 answers for them, the round is reported as
                                            // played.
                                            List<int> i_QuestionIds = l_CurrentQuestions.Where(w => w.SectionId == ss_SurveySection.Id).Select(s => s.Id).ToList();
                                            if (l_CurrentQuestions.Count(c => c.SectionId == ss_SurveySection.Id) <= l_CurrentAnswers.Count(c => i_QuestionIds.Contains(c.SurveyQuestionId))) {
                                                ShowPlayButtonOrAlternative(false, false, sd, ss_SurveySection);
                                            } else {
                                                foreach (SurveyQuestionList sq in l_CurrentQuestions.Where(w => w.SectionId == ss_SurveySection.Id)) {
                                                    if (l_CurrentAnswers.Count(c => c.SurveyQuestionId == sq.Id) <= 0) {
                                                    //Resume from here
                                                    resumeQuestion = sq;
                                                        break;
                                                    }
                                                }
                                                // The resume question goes to the row's play
                                                // handler.
                                                ShowPlayButtonOrAlternative(false, resumeQuestion != null ? true : false, sd, ss_SurveySection, resumeQuestion);
                                            }
                                        } else {
                                            ShowPlayButtonOrAlternative(false, false, sd, ss_SurveySection);
                                        }
                                    } else {
                                        ShowPlayButtonOrAlternative(false, false, sd, ss_SurveySection);
                                    }
                                } else {
                                    ShowPlayButtonOrAlternative(false, false, sd, ss_SurveySection);
                                }
                            });
                        });
                } else {
                    // With no current round, the section of this quiz that ended latest is
                    // reported, as played or passed.
                    SurveyDescriptions sd_CurrentInd = individualQuizzes.LastOrDefault(l => l.Id == generic_SurveyAssign.SurveyId);
                    SurveySectionList currentRound = null;
                    try {
                        currentRound = l_IndividualSurveySections.Where(w => w.SurveyId == sd_CurrentInd?.Id
                                && w.LiveEndDate != null ? w.LiveEndDate < System.DateTime.Now : false).OrderBy(o => o.LiveEndDate.Value).LastOrDefault();
                    }
                    catch {

                    }
                    ShowPlayButtonOrAlternative(false, false, sd_CurrentInd, currentRound);
                }
            }
        }

        /// <summary>
        /// Runs all its UI work on the main thread. For the team it shows the play button or a
        /// played or passed message; for an individual quiz it sets the row's controls and then
        /// advances the queue. sq_ResumeQuestion is used only by the individual play handler.
        /// </summary>
        private void ShowPlayButtonOrAlternative(bool Team, bool ShowPlayButton, SurveyDescriptions s_CurrentIndividualQuiz, SurveySectionList ss_currentRound = null, SurveyQuestionList sq_ResumeQuestion = null) {
            Device.BeginInvokeOnMainThread(() => {
                if (Team) {
                    // The titles come from the TeamQuiz and currentTeamRound fields, not from
                    // ss_currentRound.
                    currentQuizAndRound = new KeyValuePair<bool, KeyValuePair<string, string>>(true, new KeyValuePair<string, string>(TeamQuiz.Title, currentTeamRound.Title));
                    if (ShowPlayButton) {
                        btn_PlayTeamQuiz.IsVisible = true;
                        lbl_TeamTime.IsVisible = false;
                    } else {
                        if (ss_currentRound != null) {
                            // The round counts as played when a table-17 link for it has Amend_Id
                            // equal to the user, and as passed otherwise; with no round, it is
                            // reported as played.
                            if (l_PlayedLinks.Count(c => c.Link_Generic_Configuration_Table_Id == 17 && c.Object_Id == ss_currentRound.Id && c.Amend_Id == dm.MultiUser.MultiUserId) > 0) {
                                lbl_TeamTime.Text = "Current round has been played";
                            } else {
                                lbl_TeamTime.Text = "Current round has passed";
                            }
                        } else {
                            lbl_TeamTime.Text = "Current round has been played";
                        }
                        btn_PlayTeamQuiz.IsVisible = false;
                        lbl_TeamTime.IsVisible = true;
                    }
                } else {
                    // Finds the quiz's row grid by ClassId and a type name ending in Grid.
                    View constructor_Grid = sl_Individual.Children.FirstOrDefault(w => w.ClassId == s_CurrentIndividualQuiz.Id.ToString() && w.GetType().ToString().EndsWith("Grid", StringComparison.Ordinal));
                    if (constructor_Grid != null) {
                        var grid = (Grid)constructor_Grid;

                        if (ActiveSurveyIds.Contains(s_CurrentIndividualQuiz.Id)) {
                            try {
                                // The round label is the first Label with the quiz's ClassId and
                                // the status label the last; the untagged title label is not
                                // matched.
                                global::Xamarin.Forms.Label lbl_PlayIndividual = (global::Xamarin.Forms.Label)grid.Children.FirstOrDefault(w => w.ClassId == s_CurrentIndividualQuiz.Id.ToString() && w.GetType().ToString().EndsWith("Label", StringComparison.Ordinal));
                                global::Xamarin.Forms.Button btn_PlayIndividual = (global::Xamarin.Forms.Button)grid.Children.FirstOrDefault(w => w.ClassId == s_CurrentIndividualQuiz.Id.ToString() && w.GetType().ToString().EndsWith("Button", StringComparison.Ordinal));
                                global::Xamarin.Forms.Label lblStatus = (global::Xamarin.Forms.Label)grid.Children.LastOrDefault(w => w.ClassId == s_CurrentIndividualQuiz.Id.ToString() && w.GetType().ToString().EndsWith("Label", StringComparison.Ordinal));
                                if (ShowPlayButton) {
                                    // With play allowed but no round, the status shows PENDING and
                                    // the round text shows "Next round pending".
                                    if (ss_currentRound == null) {
                                        //wait for next round
                                        lblStatus.IsVisible = true;
                                        lblStatus.Text = "PENDING";
                                        lbl_PlayIndividual.Text = "Next round pending";
                                    } else {
                                        // The button replaces the hidden status slot, and the
                                        // round title is shown under the quiz title.
                                        btn_PlayIndividual.IsVisible = true;
                                        lbl_PlayIndividual.Text = ss_currentRound?.Title;
                                        // The handler reads at tap time the number of sections for
                                        // this quiz and its latest assignment from the shared
                                        // list. It passes no team configuration, disables the
                                        // button and re-enables it after 500 ms so a double tap
                                        // cannot push twice.
                                        btn_PlayIndividual.Clicked += (sender, e) => {
                                            global::Xamarin.Forms.Button btn = (global::Xamarin.Forms.Button)sender;
                                            btn.IsEnabled = false;
                                            int i_RoundCount = l_IndividualSurveySections.Count(c => c.SurveyId == s_CurrentIndividualQuiz.Id);
                                            Generic_SurveyAssign generic_SurveyAssign = l_SurveyAssigns.LastOrDefault(l => l.SurveyId == s_CurrentIndividualQuiz.Id);
                                            Navigation.PushAsync(new QuizRoundIntro(dm, s_CurrentIndividualQuiz, ss_currentRound, generic_SurveyAssign, null, sq_ResumeQuestion, i_RoundCount));
                                            Device.StartTimer(TimeSpan.FromMilliseconds(500), () => {
                                                btn.IsEnabled = true;
                                                return false;
                                            });
                                        };
                                    }
                                } else {
                                    //locked/played/pending/passed
                                    lblStatus.IsVisible = true;
                                    // A round starting later than now shows PENDING with its start
                                    // time, in the same format as the team card.
                                    if (ss_currentRound != null
                                                    && ss_currentRound.LiveStartDate != null
                                                    && ss_currentRound.LiveStartDate > DateTime.Now) {
                                        lblStatus.Text = "PENDING";
                                        // Hours 13 to 23 drop by 12, so 18:00 shows as "at 6pm".
                                        int i_Dateformat = int.Parse(ss_currentRound.LiveStartDate.Value.ToString("HH"));
                                        if (i_Dateformat > 12) {
                                            i_Dateformat -= 12;
                                        }
                                        Device.BeginInvokeOnMainThread(() => {
                                            lbl_PlayIndividual.Text = "Starts " + (ss_currentRound.LiveStartDate.Value.DayOfYear == DateTime.Now.DayOfYear ? "Today" : ss_currentRound.LiveStartDate.Value.DayOfWeek.ToString());
                                            lbl_PlayIndividual.Text += ss_currentRound.LiveStartDate.Value.Date > System.DateTime.Now.Date.AddDays(7) ?
                                                ss_currentRound.LiveStartDate.Value.Date > System.DateTime.Now.Date.AddDays(30) ?
                                                " " + ss_currentRound.LiveStartDate.Value.Day.ToString() + HelperMethods.ReturnAbbreviation(ss_currentRound.LiveStartDate.Value.Day.ToString()) + " " + HelperMethods.ShortenDayMonthText(ss_currentRound.LiveStartDate.Value.ToString("MMM")) :
                                                " " + ss_currentRound.LiveStartDate.Value.Day.ToString() + HelperMethods.ReturnAbbreviation(ss_currentRound.LiveStartDate.Value.Day.ToString())
                                                : "";
                                            lbl_PlayIndividual.Text += " at " + i_Dateformat;
                                            lbl_PlayIndividual.Text += ss_currentRound.LiveStartDate.Value.ToString("mm") == "00" ? ss_currentRound.LiveStartDate.Value.ToString("tt", CultureInfo.InvariantCulture).ToLower() : ss_currentRound.LiveStartDate.Value.ToString(".mm tt", CultureInfo.InvariantCulture);
                                        });
                                    } else {
                                        if (ss_currentRound != null) {
                                            // The table-2 links were queried with Link_Id set to
                                            // the user, so matching the round id is enough here.
                                            if (l_PlayedLinks.Count(c => c.Link_Generic_Configuration_Table_Id == 2 && c.Object_Id == ss_currentRound.Id) > 0) {
                                                //has played
                                                lbl_PlayIndividual.Text = "Current round has been played";
                                                lblStatus.Text = "PLAYED";
                                            } else {
                                                //has not played
                                                lbl_PlayIndividual.Text = "Current round has passed";
                                                lblStatus.Text = "PASSED";
                                            }
                                        } else {
                                            //has played
                                            lbl_PlayIndividual.Text = "Current round has been played";
                                            lblStatus.Text = "PLAYED";
                                        }
                                    }
                                }
                            } catch (Exception ex) {
                                // Cast or lookup failures are written to the debug output; the
                                // queue still advances below because this catch sits inside the
                                // branch.
                                Debug.WriteLine(ex.ToString());
                            }
                        } else {
                            //Locked
                            grid.Children.FirstOrDefault(w => w.ClassId == s_CurrentIndividualQuiz.Id.ToString() && w.GetType().ToString().EndsWith("Image", StringComparison.Ordinal)).IsVisible = true;
                        }
                    }
                }
                // For individual quizzes the head is removed and the next head is started; team
                // calls leave the queue untouched.
                if (!Team && tempIndividualSurveys.Count > 0) {
                    tempIndividualSurveys.RemoveAt(0);
                }
                // The next quiz starts only after this row's updates have been queued on the main
                // thread, so rows settle one after another.
                if (!Team && tempIndividualSurveys.Count > 0) {
                    CallRoundOrShowLock(tempIndividualSurveys.First());
                }
            });
        }
    }
}

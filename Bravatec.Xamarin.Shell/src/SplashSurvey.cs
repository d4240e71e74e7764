/*
 * Runs a survey as a series of full-page screens: an intro, one screen per question, and a
 * thank-you screen. The constructor builds the intro and chains three stored-procedure calls that
 * load the active sections, the active questions and any saved answers for this assignment. When
 * the last call returns, it sets the intro text on the main thread, enables Start and puts the
 * first question into current_SQA. AnimateNextQuestion removes the visible grid and draws whatever
 * current_SQA points to, and WorkOutNextQuestion moves that shared cursor forward or back by
 * section and question order. Answers pass from tap handlers or the Next button through
 * SubmittedAnswer into SubmitAnswer, which saves them, copies them into l_SurveyAnswers and
 * advances; when no question is left it shows the thank-you screen and submits the assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Plugin.Calendars.Abstractions;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace Bravatec.Xamarin.Shell
{

    public class SplashSurvey : ContentPage
    {
        /// <summary>
        /// Cache for the loading overlay service, filled on first read of OverlayController.
        /// </summary>
        private ILoadingOverlayControl _overlayController;

        public ILoadingOverlayControl OverlayController
        {
            // Looks the service up through DependencyService only while the cache is null, then
            // reuses the stored instance.
            get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); }
        }

        private DataManager dm;
        /// <summary>
        /// The survey being answered; its SurveyId scopes the section and question loads, and its
        /// SurveyAssignId scopes the answer load, every insert and the final submit.
        /// </summary>
        private SurveyList currentSurvey;

        /// <summary>
        /// Replaced by the constructor's load callbacks with only the Active rows, so until loading
        /// finishes these lists are empty.
        /// </summary>
        List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        List<SurveyQuestionList> l_SurveyQuestions = new List<SurveyQuestionList>();
        /// <summary>
        /// The shared cursor for the section, question and saved answer on screen;
        /// WorkOutNextQuestion mutates this same instance and returns it, and every draw and submit
        /// reads it.
        /// </summary>
        SectionQuestionAnswer current_SQA = new SectionQuestionAnswer();
        List<SurveyAnswers> l_SurveyAnswers = new List<SurveyAnswers>();

        Label lbl_BeforeYouStart;
        /// <summary>
        /// Read once when the page is built and used as the slide distance in AnimateNextQuestion;
        /// the NPS branch declares its own local d_Width that hides this field inside that block.
        /// </summary>
        double d_Width = (global::Xamarin.Forms.Application.Current.MainPage.Width);

        /// <summary>
        /// Rounded slider value, written by the slider's ValueChanged handler and turned into the
        /// answer text when Next is pressed on a scale question.
        /// </summary>
        double d_SliderValue;
        string s_Answer;

        /// <summary>
        /// Slider bounds parsed from the question parameters, with 1 and 10 used when parsing
        /// fails.
        /// </summary>
        int i_Slider_Min;
        int i_Slider_Max;
        /// <summary>
        /// Selection limit for the multi-choice question on screen: the number after "Max:" when
        /// given, otherwise the option count.
        /// </summary>
        int i_MCQ_NumberOfAnswersAllowed;
        /// <summary>
        /// Options currently highlighted; recounted from the saved answer on each draw and changed
        /// by each toggle in Tap_MultiChoice_Tapped.
        /// </summary>
        int i_MCQ_NumberOfAnswersSelected;

        bool b_Answered;
        /// <summary>
        /// True when the options began with a "Max" entry; then Next needs at least one selection,
        /// otherwise any toggle enables it.
        /// </summary>
        bool b_NumberedSelection;

        int i_DisplayedQuestionNumber;

        /// <summary>
        /// One recognizer shared by every choice overlay on every question; its handler is
        /// subscribed once in the constructor, so each tap runs Tap_MultiChoice_Tapped once.
        /// </summary>
        TapGestureRecognizer tap_MultiChoice = new TapGestureRecognizer();

        double screenWidth = global::Xamarin.Forms.Application.Current.MainPage.Width;

        Grid g_BG = new Grid();

        /// <summary>
        /// Replaced in DrawIntroGrid, so the constructor's load callback and the DrawIntro path
        /// enable whichever instance is currently shown.
        /// </summary>
        BackgroundButton btn_Start = new BackgroundButton();
        ActivityIndicator ai_Loading = new ActivityIndicator();

        /// <summary>
        /// Replaced on every question draw; AllowSubmit and the Next handler always act on the
        /// latest instance.
        /// </summary>
        BackgroundButton btn_Next = new BackgroundButton();

        /// <summary>
        /// Text of the last tapped NPS label, such as "7", copied into SubmittedAnswer when Next is
        /// pressed.
        /// </summary>
        string NPSValue = "";
        string SingleSelectedAnswer = "";

        SurveySectionList s_ssl;

        /// <summary>
        /// Staging value for the answer text; each path sets it immediately before calling
        /// SubmitAnswer, which reads it both for the insert and for the local copy.
        /// </summary>
        string SubmittedAnswer = "";

        /// <summary>
        /// Texts of the selected options for the current choice question; recreated on each draw,
        /// preloaded from the saved answer and joined with ";" when Next is pressed.
        /// </summary>
        public List<string> l_MCQ_Answers = new List<string>();

        /// <summary>
        /// Returning true swallows the hardware back button, so the page is left only through the
        /// close cross, "Not right now" or the thank-you Close button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Builds the background grid and intro screen, then starts the asynchronous loads; Start
        /// stays disabled until all three loads finish.
        /// </summary>
        public SplashSurvey(DataManager data, SurveyList c_CurrentSurvey)
        {
            dm = data;

            BackgroundColor = dm.Options.PageBackground;

            currentSurvey = c_CurrentSurvey;

            // Rows: two auto rows and one star row; each content screen (intro, question or
            // thank-you) is placed in column 0 spanning rows 1 and 2.
            g_BG = new Grid();

            g_BG.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_BG.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_BG.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });






            // The decorative images are optional; the first spans rows 0 and 1 at the top right
            // and the second sits in row 2 at the bottom left, each half the screen width.
            if (dm.Options.ShowSplashSurveyImages)
            {

                g_BG.Children.Add(
                    new SvgCachedImage
                    {
                        Source = "https://cdn.example/genericforumicons/EngagementSurveyTopRightBG.svg",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        WidthRequest = (screenWidth / 2)
                    }
                    , 0, 1, 0, 2);

                g_BG.Children.Add(
                    new SvgCachedImage
                    {
                        Source = "https://cdn.example/genericforumicons/EngagementSurveyBottomLeftBG.svg",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.End,
                        WidthRequest = (screenWidth / 2),
                        Margin = new Thickness(0, 0, 0, 60)
                    }
                    , 0, 2);

            }

            var img_Close = new CachedImageExtended
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = 20,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png")
            };

            // A fixed 60 by 60 grid in row 0 holds the 40 by 40 cross, giving a larger corner for
            // the tap target.
            var g_Close = new Grid
            {
                WidthRequest = 60,
                HeightRequest = 60,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Children = { img_Close }
            };

            g_BG.Children.Add(g_Close);

            // Closing pops to the root page without saving whatever is on screen; answers already
            // submitted stay saved.
            img_Close.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x => { this.Navigation.PopToRootAsync(); })
            });


            // Must run before the load below, because its callback writes to lbl_BeforeYouStart
            // and btn_Start, which DrawIntroGrid creates.
            DrawIntroGrid();

            Content = g_BG;




            // Subscribed once here so that every overlay that shares this recognizer reaches the
            // same handler.
            tap_MultiChoice.Tapped += Tap_MultiChoice_Tapped;

            //Get all the questions and sections
            dm.DataAccess.CallProcedure(dm.SessionId,
                "Get_Generic_SurveySection", new List<Param> {
                new Param("Id", null),
                new Param("SurveyId", currentSurvey.SurveyId) }, ar_Section =>
                    {
                    // Inactive sections are dropped so they never appear in ordering or
                    // navigation.
                    l_SurveySections = dm.DataAccess.GetList<SurveySectionList>(ar_Section, true);
                    l_SurveySections = l_SurveySections.Where(w => w.Active).ToList();
                     // Each call starts only inside the previous call's callback, so sections,
                     // then questions, then answers are loaded strictly in that order.
                     dm.DataAccess.CallProcedure(dm.SessionId,
                     "Get_Generic_SurveyQuestion", new List<Param> {
                new Param("Id ", null),
                new Param("SurveyId", currentSurvey.SurveyId),
                new Param("SectionId", null) }, ar_Question =>

                {
                    // Questions are loaded for the whole survey, with no section filter, and only
                    // the Active ones are kept.
                    l_SurveyQuestions = dm.DataAccess.GetList<SurveyQuestionList>(ar_Question, true);
                    l_SurveyQuestions = l_SurveyQuestions.Where(w => w.Active).ToList();

                    // Saved answers for this assignment let revisited or resumed questions show
                    // their previous choice.
                    dm.DataAccess.CallProcedure(dm.SessionId,
                        "Get_Generic_SurveyAnswer", new List<Param> {
                         new Param("SurveyAssignId", currentSurvey.SurveyAssignId)}, result2 =>

                    {
                        l_SurveyAnswers = dm.DataAccess.GetList<SurveyAnswers>(result2, true);
                        l_SurveyAnswers = l_SurveyAnswers.Where(w => w.Active).ToList();


                        // The intro label and buttons are changed through BeginInvokeOnMainThread
                        // so these UI updates run on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            // The wording follows the question count: 1 and 2 get their own text,
                            // while 0, a null list and anything above 2 fall to the default.
                            switch (l_SurveyQuestions?.Count)
                            {
                                case 1:
                                    lbl_BeforeYouStart.Text = "Before you start, we just have a quick question to ask you.";
                                    break;
                                case 2:
                                    lbl_BeforeYouStart.Text = "Before you start, we just have a couple of questions.";
                                    break;
                                default:
                                    lbl_BeforeYouStart.Text = "Before you start, we just have a few questions.";
                                    break;
                            }

                            // Enabling Start only here keeps the user from starting before the
                            // questions and current_SQA are ready.
                            btn_Start.IsEnabled = true;
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;

                            // Sets the cursor so that Start draws the first question.
                            getFirstQuestion();
                        });

                    }
                        );


                }

                    );


                    }
            );


        }

        /// <summary>
        /// Points current_SQA at the section with the lowest Order and the question with the lowest
        /// QuestionOrder across all loaded questions, whatever that question's SectionId, together
        /// with its saved answer if there is one. If there are no sections or no questions the
        /// cursor is left unchanged.
        /// </summary>
        void getFirstQuestion()
        {
            SurveySectionList ssl = l_SurveySections.ToList().OrderBy(o => o.Order).FirstOrDefault();

            if (ssl != null)
            {
                //get the first question
                SurveyQuestionList sql = l_SurveyQuestions.ToList().OrderBy(o => o.QuestionOrder).FirstOrDefault();

                if (sql != null)
                {

                    // Null when the question has no saved answer; the draw code then shows nothing
                    // preselected.
                    SurveyAnswers sa = l_SurveyAnswers.FirstOrDefault(f => f.SurveyQuestionId == sql.Id);

                    current_SQA.currentSection = ssl;
                    current_SQA.currentQuestion = sql;
                    current_SQA.currentAnswer = sa;

                }

            }


        }

        /// <summary>
        /// Builds the intro screen: a scrolling greeting, count text, title and description in a
        /// star row, and the "Not right now" and Start buttons in an auto row below, all placed
        /// into g_BG.
        /// </summary>
        void DrawIntroGrid()
        {
            Grid g_Intro = new Grid { BackgroundColor = Color.Transparent };
            g_Intro.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Intro.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            ScrollView sv_Intro = new ScrollView();
            StackLayout sl_Intro = new StackLayout();
            sv_Intro.Content = sl_Intro;
            g_Intro.Children.Add(sv_Intro);

            sl_Intro.Children.Add(new Label
            {
                Text = "Hello, " + dm.MultiUser.Firstname,
                FontSize = 32,
                TextColor = dm.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamilyBold,
                Margin = new Thickness(10, 30)
            });

            // Starts empty; the constructor's load callback fills it in once the question count is
            // known.
            lbl_BeforeYouStart = new Label
            {
                Text = "",
                FontSize = 24,
                TextColor = dm.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamily,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 10, 20, 50)
            };

            sl_Intro.Children.Add(lbl_BeforeYouStart);

            sl_Intro.Children.Add(new Label
            {
                Text = currentSurvey.Title.ConvertUnicode(),
                FontSize = 24,
                TextColor = dm.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamily,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 10)
            });

            // The description is shown only when it differs from the title after ConvertUnicode,
            // so identical text is not repeated.
            if (currentSurvey.Title.ConvertUnicode() != currentSurvey.Description.ConvertUnicode())
            {
                sl_Intro.Children.Add(new Label
                {
                    Text = currentSurvey.Description.ConvertUnicode(),
                    FontSize = 24,
                    TextColor = dm.Options.AlternativeTextOnDarkBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(20, 10)
                });


            }


            Grid g_Buttons = new Grid();
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            g_Intro.Children.Add(g_Buttons, 0, 1);
            var btn_NoThanks = new BackgroundButton
            {
                FontFamily = dm.Options.TextFamily,
                FontSize = 15,
                Text = "Not right now",
                BackgroundColor = dm.Options.LightGrey,
                TextColor = dm.Options.AlternativeTextOnDarkBackground,
                CornerRadius = dm.Options.MainButtonBorders,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Margin = new Thickness(5, 0, 5, 20) //left, top, right, bottom
            };

            // Leaves the survey without saving anything.
            btn_NoThanks.Clicked += async (sender, e) =>
            {
                await Navigation.PopToRootAsync();
            };

            g_Buttons.Children.Add(btn_NoThanks);

            // Created disabled; the load callback or the DrawIntro path enables it.
            btn_Start = new BackgroundButton
            {
                FontFamily = dm.Options.TextFamily,
                FontSize = 15,
                Text = "Start",
                BackgroundColor = dm.Options.Primary,
                TextColor = Color.White,
                CornerRadius = dm.Options.MainButtonBorders,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Margin = new Thickness(5, 0, 5, 20), //left, top, right, bottom
                IsEnabled = false
            };


            // Uses the default arguments (slide right, no intro, no completion), so the intro
            // slides away and the question in current_SQA is drawn.
            btn_Start.Clicked += async (sender, e) =>
            {
                AnimateNextQuestion(dm, g_Intro);
            };

            g_Buttons.Children.Add(btn_Start, 1, 0);



            // Replaced here so that the load callback stops this instance.
            ai_Loading = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Color = dm.Options.ActivityIndicatorColor
            };



            // Arguments are child, column, column span, row and row span, so the intro fills rows
            // 1 and 2.
            g_BG.Children.Add(g_Intro, 0, 1, 1, 3); //Child, Col, ColSpan, Row, RowSpan

        }


        /// <summary>
        /// Removes VisibleGrid and draws the next screen on the main thread. DrawIntro is checked
        /// first, then DrawCompletion, and otherwise the question in current_SQA is drawn, so
        /// current_SQA must hold a question for that last path. SwipeRight picks the direction of
        /// both slides.
        /// </summary>
        void AnimateNextQuestion(DataManager dm, Grid VisibleGrid, Boolean SwipeRight = true, Boolean DrawIntro = false, Boolean DrawCompletion = false)
        {

            Device.BeginInvokeOnMainThread(() =>
            {

                // With a width of 400, SwipeRight gives x = -400: the old grid animates toward
                // -400, and the new grid starts at -400 and animates to 0 in 250 ms; going back
                // uses +400 instead.
                double x = SwipeRight ? -d_Width : d_Width;

                VisibleGrid.TranslateTo(x, 0, 500, Easing.CubicOut);

                Task.Delay(500);

                // Removing the old grid leaves g_BG with one content grid, which SubmitAnswer
                // depends on when it looks up the last grid whose ClassId is "Content".
                g_BG.Children.Remove(VisibleGrid);



                // Going back past the first question redraws the intro; Start is enabled at once
                // because the data is already loaded, and the cursor is reset to the first
                // question.
                if (DrawIntro)
                {
                    DrawIntroGrid();
                    btn_Start.IsEnabled = true;
                    getFirstQuestion();
                    return;
                }


                // The thank-you screen takes the place of a question once WorkOutNextQuestion
                // finds nothing further.
                if (DrawCompletion)
                {
                    //Draw thank you screen
                    var g_Content = new Grid { TranslationX = x, ClassId = "Content" };
                    g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                    ScrollView sv_Completion = new ScrollView();
                    StackLayout sl_Completion = new StackLayout();
                    sv_Completion.Content = sl_Completion;
                    g_Content.Children.Add(sv_Completion);

                    sl_Completion.Children.Add(new Label
                    {
                        Text = "Thank You, " + dm.MultiUser.Firstname,
                        FontSize = 32,
                        TextColor = dm.Options.AlternativeTextOnDarkBackground,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dm.Options.TextFamilyBold,
                        Margin = new Thickness(10, 30)
                    });

                    sl_Completion.Children.Add(new CachedImageExtended
                    {
                        Source = "https://cdn.example/genericforumicons/EngagementSurveyThankYouLoop.gif",
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        WidthRequest = 200,
                        HeightRequest = 200,
                        Margin = new Thickness(0, 50, 0, 0)
                    });

                    var btn_Close = new BackgroundButton
                    {
                        FontFamily = dm.Options.TextFamily,
                        FontSize = 15,
                        Text = "Close",
                        BackgroundColor = dm.Options.Primary,
                        TextColor = Color.White,
                        CornerRadius = dm.Options.MainButtonBorders,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 50,
                        Margin = new Thickness(15, 40, 15, 20), //left, top, right, bottom
                        IsEnabled = true
                    };

                    sl_Completion.Children.Add(btn_Close);

                    // The button disables itself before popping so that repeated taps do nothing.
                    btn_Close.Clicked += (sender, e2) =>
                    {
                        btn_Close.IsEnabled = false;
                        this.Navigation.PopToRootAsync();
                    };

                    // Added in the same rows as the question screens and slid in from x to 0.
                    g_BG.Children.Add(g_Content, 0, 1, 1, 3);
                    g_Content.TranslateTo(0, 0, 250, Easing.CubicOut);
                    return;
                }



                //Not intro, not completion - draw question.
                //Show next question

                var g_Next = new Grid { TranslationX = x, ClassId = "Content" };
                g_Next.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_Next.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                ScrollView sv_Content = new ScrollView();
                StackLayout sl_Content = new StackLayout();
                sv_Content.Content = sl_Content;
                g_Next.Children.Add(sv_Content);

                sl_Content.Children.Add(new Label
                {
                    Text = "Hello, " + dm.MultiUser.Firstname,
                    FontSize = 28,
                    TextColor = dm.Options.AlternativeTextOnDarkBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    Margin = new Thickness(10, 30)
                });

                sl_Content.Children.Add(new Label
                {
                    Text = current_SQA.currentQuestion.QuestionDescription,
                    FontSize = 22,
                    TextColor = dm.Options.AlternativeTextOnDarkBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 10, 10, 50)
                });

                sl_Content.Children.Add(new Label
                {
                    Text = current_SQA.currentQuestion.Information,
                    FontSize = 18,
                    TextColor = dm.Options.AlternativeTextOnDarkBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 10
                });

                List<string> l_QuestionOptions = new List<string>();

                // Options are separated by ";" and empty pieces are dropped, so
                // "Max:2;Red;Green;Blue;" gives four entries with "Max:2" first. Only types 3 and
                // 8 read that first entry as a setting.
                l_QuestionOptions = current_SQA.currentQuestion.QuestionParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // A fresh list on each draw keeps selections from one question out of the next.
                l_MCQ_Answers = new List<string>();

                // Types 2 and 3 draw one tappable row per option; type 8 draws a slider and type
                // 30 draws ten NPS icons.
                if (current_SQA.currentQuestion.QuestionTypeId == 2 || current_SQA.currentQuestion.QuestionTypeId == 3) //Single or multi choice
                {
                    //If they are revisiting a previous answer, get the text and store it for when the drawn question matches it.
                    string s_PreviousAnswer = current_SQA.currentAnswer?.Answer;
                    // Multi-choice answers are saved with a trailing ";", so "Red;Blue;" preloads
                    // Red and Blue with no empty entry.
                    List<string> l_PreviousAnswers = current_SQA.currentAnswer?.Answer?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    if (l_PreviousAnswers != null)
                    {
                        foreach (string s in l_PreviousAnswers)
                        {
                            l_MCQ_Answers.Add(s);
                        }
                    }


                    if (current_SQA.currentQuestion.QuestionTypeId == 3) //Multi Choice
                    {
                        // A first entry containing "Max" sets the limit from the text after the
                        // last ":", so "Max:2" allows 2; that entry is then removed so it is not
                        // drawn as an option.
                        if (l_QuestionOptions[0].Contains("Max"))
                        {
                            i_MCQ_NumberOfAnswersAllowed = Int32.Parse(l_QuestionOptions[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                            l_QuestionOptions.Remove(l_QuestionOptions[0]);
                            b_NumberedSelection = true;
                        }
                        else
                        {
                            // Without a Max entry, every option may be selected, e.g. 3 options
                            // allow 3.
                            i_MCQ_NumberOfAnswersAllowed = l_QuestionOptions.Count;
                            b_NumberedSelection = false;
                        }

                    }

                    // Reset here and recounted below from the preselected options, so the Next
                    // check after the loop sees only this question's selections.
                    i_MCQ_NumberOfAnswersSelected = 0;



                    foreach (string s_sel in l_QuestionOptions)
                    {
                        // ClassId carries the question type ("2" or "3") so Tap_MultiChoice_Tapped
                        // can tell single choice from multi choice from the tapped row alone.
                        Grid g_MCQ_Item = new Grid { BackgroundColor = dm.Options.SurveyButtonBackground, RowSpacing = 0, ColumnSpacing = 0, Padding = 2, Margin = new Thickness(10, 5), ClassId = current_SQA.currentQuestion.QuestionTypeId.ToString() };


                        // For single choice an option starts highlighted only when the whole saved
                        // answer equals its raw text.
                        Label lbl_MCQ_Answer = new Label
                        {
                            FontFamily = dm.Options.TextFamily,
                            FontSize = dm.Options.LargeTextSize,
                            TextColor = (s_PreviousAnswer != null && s_PreviousAnswer == s_sel ? Color.White : dm.Options.SurveyButtonBackground),
                            BackgroundColor = (s_PreviousAnswer != null && s_PreviousAnswer == s_sel ? dm.Options.SurveyButtonBackground : Color.White),
                            Text = s_sel.ConvertUnicode(),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                        };




                        // For multi choice each option found in the preloaded list is highlighted
                        // and counted toward the selection limit.
                        if (current_SQA.currentQuestion?.QuestionTypeId == 3 && l_MCQ_Answers != null && l_MCQ_Answers.Contains(s_sel))
                        {
                            lbl_MCQ_Answer.TextColor = Color.White;
                            lbl_MCQ_Answer.BackgroundColor = dm.Options.SurveyButtonBackground;
                            i_MCQ_NumberOfAnswersSelected++;
                        }


                        g_MCQ_Item.Children.Add(lbl_MCQ_Answer);



                        // A transparent BoxView added after the label covers it and receives the
                        // tap; the handler climbs from it to the row grid and then to the content
                        // stack.
                        BoxView bv = new BoxView { BackgroundColor = Color.Transparent };

                        g_MCQ_Item.Children.Add(bv);

                        bv.GestureRecognizers.Add(tap_MultiChoice);

                        sl_Content.Children.Add(g_MCQ_Item);

                        // Text after "~" is never shown, so "Yes~5" displays "Yes"; the tap
                        // handler stores the label text, so "Yes" is what gets saved and later
                        // compared.
                        if (s_sel.Contains("~"))
                        {

                            if (current_SQA.currentQuestion?.QuestionTypeId == 3)
                            {
                                // For multi choice the highlight is recomputed against the
                                // shortened text, without ConvertUnicode.
                                lbl_MCQ_Answer.Text = s_sel.Substring(0, s_sel.IndexOf("~", StringComparison.Ordinal));
                                lbl_MCQ_Answer.TextColor = (l_MCQ_Answers != null && l_MCQ_Answers.Contains(lbl_MCQ_Answer.Text) ? Color.White : dm.Options.SurveyButtonBackground);
                                lbl_MCQ_Answer.BackgroundColor = (l_MCQ_Answers != null && l_MCQ_Answers.Contains(lbl_MCQ_Answer.Text) ? dm.Options.SurveyButtonBackground : Color.White);
                            }
                            else
                            {
                                // For single choice the shortened text is run through
                                // ConvertUnicode before being compared with the saved answer.
                                lbl_MCQ_Answer.Text = s_sel.Substring(0, s_sel.IndexOf("~", StringComparison.Ordinal)).ConvertUnicode();
                                lbl_MCQ_Answer.TextColor = (s_PreviousAnswer != null && s_PreviousAnswer == lbl_MCQ_Answer.Text ? Color.White : dm.Options.SurveyButtonBackground);
                                lbl_MCQ_Answer.BackgroundColor = (s_PreviousAnswer != null && s_PreviousAnswer == lbl_MCQ_Answer.Text ? dm.Options.SurveyButtonBackground : Color.White);
                            }
                        }



                    }
                }

                else if (current_SQA.currentQuestion.QuestionTypeId == 8) //Scale
                {
                    StackLayout sl_scale = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 20,
                    };
                    Label lbl_scale = new Label
                    {
                        Text = "Slide to select value",
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = dm.Options.SecondaryTextSize,
                        TextColor = dm.Options.AlternativeTextOnDarkBackground
                    };

                    Slider s_scale = new Slider
                    {
                        Value = 0,
                        MaximumTrackColor = Color.Gray,
                        MinimumTrackColor = Color.Black,
                        Margin = new Thickness(20, 0)
                    };

                    // The handler rounds to a whole number, shows it and enables Next; Math.Round
                    // rounds halves to even, so 6.5 becomes 6 and 7.5 becomes 8.
                    s_scale.ValueChanged += (sender, e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            d_SliderValue = Math.Round(s_scale.Value);
                            lbl_scale.Text = d_SliderValue.ToString();
                            AllowSubmit(true);

                        });
                    };

                    sl_scale.Children.Add(lbl_scale);
                    sl_scale.Children.Add(s_scale);

                    // Parameters are read as "Min:1;Max:10", taking the text after the last ":" in
                    // the first two entries; a missing entry or non-number falls back to the 1 to
                    // 10 range.
                    try
                    {
                        i_Slider_Min = Int32.Parse(l_QuestionOptions[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        i_Slider_Max = Int32.Parse(l_QuestionOptions[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                    }
                    catch
                    {
                        i_Slider_Min = 1;
                        i_Slider_Max = 10;
                    }

                    // Maximum is set before Minimum, and a minimum not below the maximum is reset
                    // to 1, so Min 10 and Max 5 become the range 1 to 5.
                    s_scale.Maximum = i_Slider_Max;

                    if (i_Slider_Min >= i_Slider_Max)
                    {
                        i_Slider_Min = 1;
                    }
                    s_scale.Minimum = i_Slider_Min;


                    sl_Content.Children.Add(sl_scale);
                    // A saved answer is put back on the slider; text that does not parse gives 0,
                    // which the slider clamps to its Minimum.
                    if (current_SQA.currentAnswer is SurveyAnswers)
                    {
                        double.TryParse(current_SQA.currentAnswer.Answer, out double dAvg);
                        s_scale.Value = dAvg;
                    }
                }

                else if (current_SQA.currentQuestion.QuestionTypeId == 30) //NPS
                {
                    // Scores 1 to 5 go in this row and 6 to 10 in the next; both rows have ClassId
                    // "NPS" so a tap handler can find every icon across the two rows.
                    StackLayout First5 = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 20,
                        BackgroundColor = dm.Options.PageBackground,
                        Spacing = 5,
                        ClassId = "NPS",
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    // Shares the screen width among five icons, capped at 60: a width of 360 gives
                    // 66, so 60 is used, and a width of 280 gives 50.
                    double d_Width = (Application.Current.MainPage.Width - 30) / 5;
                    double d_LargestIconWidth = d_Width < 60 ? d_Width : 60;

                    for (int i = 1; i <= 5; i++)
                    {
                        // Each icon grid is white when unselected and transparent when selected;
                        // the label in row 1 carries the score text that becomes the answer.
                        Grid g_NPSIcon = new Grid { BackgroundColor = Color.White, ClassId = i.ToString(), Padding = 5 };
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        CachedImageExtended img = new CachedImageExtended
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = d_LargestIconWidth,
                            WidthRequest = d_LargestIconWidth,
                            Source = $"https://cdn.example/genericforumicons/Survey_NPS{i}.png"
                        };

                        g_NPSIcon.Children.Add(img);

                        Label lbl_Overlay = new Label
                        {
                            Text = i.ToString(),
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 20,
                            TextColor = dm.Options.AlternativeTextOnDarkBackground
                        };

                        g_NPSIcon.Children.Add(lbl_Overlay, 0, 1);

                        // The transparent BoxView spans both rows so that a tap on the image or on
                        // the number selects the icon.
                        BoxView bv_LargeTap = new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                        g_NPSIcon.Children.Add(bv_LargeTap, 0, 1, 0, 2);

                        First5.Children.Add(g_NPSIcon);

                        // The command captures this iteration's g_NPSIcon. It clears every other
                        // icon in both rows, marks this one, stores its number in NPSValue and
                        // enables Next.
                        TapGestureRecognizer tap_nps = new TapGestureRecognizer
                        {
                            Command = new Command(obj =>
                            {

                                foreach (View lo in sl_Content.Children.Where(w => w.ClassId == "NPS"))
                                {
                                    foreach (Grid g in ((StackLayout)lo).Children.Where(w => w is Grid))
                                    {
                                        if (g != g_NPSIcon)
                                        {
                                            g.BackgroundColor = Color.White;
                                            ((Label)g.Children.First(f => f is Label)).FontAttributes = FontAttributes.None;
                                        }
                                        else
                                        {
                                            g.BackgroundColor = Color.Transparent;
                                            Label lbl = (Label)g.Children.First(f => f is Label);
                                            lbl.FontAttributes = FontAttributes.Bold;
                                            NPSValue = lbl.Text;
                                            AllowSubmit(true);
                                        }
                                    }
                                }
                            })
                        };

                        bv_LargeTap.GestureRecognizers.Add(tap_nps);

                        //Check if there's a previous Answer & mark that icon out             
                        if (current_SQA.currentAnswer is SurveyAnswers)
                        {
                            lbl_Overlay.FontAttributes = (current_SQA.currentAnswer.Answer == lbl_Overlay.Text ? FontAttributes.Bold : FontAttributes.None);
                            g_NPSIcon.BackgroundColor = (current_SQA.currentAnswer.Answer == lbl_Overlay.Text ? Color.Transparent : Color.White);

                        }
                    }

                    sl_Content.Children.Add(First5);

                    // Second row, built exactly like the first for scores 6 to 10.
                    StackLayout Second5 = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 20,
                        BackgroundColor = dm.Options.PageBackground,
                        Spacing = 5,
                        ClassId = "NPS",
                        HorizontalOptions = LayoutOptions.Center
                    };

                    for (int i = 6; i <= 10; i++)
                    {
                        Grid g_NPSIcon = new Grid { BackgroundColor = Color.White, ClassId = i.ToString(), Padding = 5 };
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        CachedImageExtended img = new CachedImageExtended
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = d_LargestIconWidth,
                            WidthRequest = d_LargestIconWidth,
                            Source = $"https://cdn.example/genericforumicons/Survey_NPS{i}.png"
                        };

                        g_NPSIcon.Children.Add(img);

                        Label lbl_Overlay = new Label
                        {
                            Text = i.ToString(),
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 20,
                            TextColor = dm.Options.AlternativeTextOnDarkBackground
                        };

                        g_NPSIcon.Children.Add(lbl_Overlay, 0, 1);

                        BoxView bv_LargeTap = new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                        g_NPSIcon.Children.Add(bv_LargeTap, 0, 1, 0, 2);


                        Second5.Children.Add(g_NPSIcon);

                        // Same handler as the first row; it walks both "NPS" rows, so selecting
                        // here also clears any icon in the first row.
                        TapGestureRecognizer tap_nps = new TapGestureRecognizer
                        {
                            Command = new Command(obj =>
                            {

                                foreach (View lo in sl_Content.Children.Where(w => w.ClassId == "NPS"))
                                {
                                    foreach (Grid g in ((StackLayout)lo).Children.Where(w => w is Grid))
                                    {
                                        if (g != g_NPSIcon)
                                        {
                                            g.BackgroundColor = Color.White;
                                            ((Label)g.Children.First(f => f is Label)).FontAttributes = FontAttributes.None;
                                        }
                                        else
                                        {
                                            g.BackgroundColor = Color.Transparent;

                                            Label lbl = (Label)g.Children.First(f => f is Label);

                                            lbl.FontAttributes = FontAttributes.Bold;

                                            NPSValue = lbl.Text;
                                            AllowSubmit(true);

                                        }
                                    }
                                }
                            })
                        };

                        bv_LargeTap.GestureRecognizers.Add(tap_nps);

                        //Check if there's a previous Answer & mark that icon out             
                        if (current_SQA.currentAnswer is SurveyAnswers)
                        {
                            lbl_Overlay.FontAttributes = (current_SQA.currentAnswer.Answer == lbl_Overlay.Text ? FontAttributes.Bold : FontAttributes.None);
                            g_NPSIcon.BackgroundColor = (current_SQA.currentAnswer.Answer == lbl_Overlay.Text ? Color.Transparent : Color.White);

                        }

                    }

                    sl_Content.Children.Add(Second5);
                }

                // Added in the same rows as the intro, then slid in from x to 0.
                g_BG.Children.Add(g_Next, 0, 1, 1, 3);

                //Animate the grid in
                g_Next.TranslateTo(0, 0, 250, Easing.CubicOut);


                //Buttons


                Grid g_Buttons = new Grid();
                // Starts with one column so that Back fills the width; a second column is added
                // only when Next is shown.
                g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                g_Next.Children.Add(g_Buttons, 0, 1);

                BackgroundButton btn_Back = new BackgroundButton
                {
                    FontFamily = dm.Options.TextFamily,
                    FontSize = 15,
                    Text = "Back",
                    BackgroundColor = dm.Options.LightGrey,
                    TextColor = dm.Options.AlternativeTextOnDarkBackground,
                    CornerRadius = dm.Options.MainButtonBorders,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 50,
                    Margin = new Thickness(5, 0, 5, 20) //left, top, right, bottom
                 };

                g_Buttons.Children.Add(btn_Back);

                // Created disabled and enabled later through AllowSubmit, by the slider, an NPS
                // tap or a choice toggle, or by the check below for a revisited multi-choice
                // question.
                btn_Next = new BackgroundButton
                {
                    FontFamily = dm.Options.TextFamily,
                    FontSize = 15,
                    Text = "Next",
                    BackgroundColor = dm.Options.Primary,
                    TextColor = Color.White,
                    CornerRadius = dm.Options.MainButtonBorders,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 50,
                    Margin = new Thickness(5, 0, 5, 20), //left, top, right, bottom
                    IsEnabled = false
                };


                //Enable next button when a revisited question already has the maximum number of answers selected

                if (current_SQA.currentQuestion.QuestionTypeId == 3 && i_MCQ_NumberOfAnswersAllowed > 0 && i_MCQ_NumberOfAnswersSelected > 0 && i_MCQ_NumberOfAnswersAllowed == i_MCQ_NumberOfAnswersSelected) { btn_Next.IsEnabled = true; }



                // Back disables both buttons against repeated taps, moves the cursor back without
                // saving what is on screen, and draws the earlier question with a leftward slide,
                // or the intro when there is no earlier question.
                btn_Back.Clicked += (sender2, e2) =>
                {

                    btn_Back.IsEnabled = false;
                    if (btn_Next != null) { btn_Next.IsEnabled = false; }
                    //Only going back here.

                    current_SQA = WorkOutNextQuestion(true);


                    if (current_SQA.currentQuestion is SurveyQuestionList)
                    {
                        AnimateNextQuestion(dm, g_Next, false, false, false);
                    }
                    else
                    {
                        AnimateNextQuestion(dm, g_Next, false, true);//Intro only.
                    }
                };




                // Single-choice questions get no Next button because tapping an option submits it
                // at once.
                if (current_SQA.currentQuestion?.QuestionTypeId != 2)
                {

                    g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    g_Buttons.Children.Add(btn_Next, 1, 0);


                    // Next turns the on-screen input into SubmittedAnswer according to the
                    // question type and hands it to SubmitAnswer, disabling itself first so that
                    // one press sends one insert.
                    btn_Next.Clicked += (sender2, e2) =>
                    {
                        //move to next

                        btn_Next.IsEnabled = false;


                        switch (current_SQA.currentQuestion?.QuestionTypeId)
                        {



                            // Selected options are joined with a trailing ";", so Red and Blue
                            // give "Red;Blue;", the format the preload code splits again.
                            case 3:
                                //Multi choices
                                SubmittedAnswer = "";
                                foreach (string answer in l_MCQ_Answers)
                                {
                                    SubmittedAnswer += answer + ";";
                                }
                                break;

                            //Slider
                            case 8:
                                // The rounded slider value, e.g. 7.
                                SubmittedAnswer = d_SliderValue.ToString();
                                break;

                            // The text of the tapped NPS label, from "1" to "10".
                            case 30: //NPS
                                SubmittedAnswer = NPSValue;
                                break;

                        }




                        // Saves and advances; for any other type SubmittedAnswer keeps whatever it
                        // last held.
                        SubmitAnswer();

                    };
                }
            }
          );
        }

        /// <summary>
        /// Moves current_SQA to the next question, or the previous one when GoBack is true, and
        /// returns the same instance. Going forward it scans sections in rising Order from the
        /// current one and takes the first question in each whose QuestionOrder is above the
        /// current one. QuestionOrder is compared across sections, so with section 1 holding
        /// questions 1 and 2 and section 2 holding 3 and 4, leaving question 2 finds nothing in
        /// section 1 and lands on 3. A question in a later section is found only if its
        /// QuestionOrder is above the current one.
        /// </summary>
        SectionQuestionAnswer WorkOutNextQuestion(bool GoBack = false)
        {
            if (!GoBack)
            {
                foreach (SurveySectionList ssl in l_SurveySections
                        .Where(w => w.Order >= current_SQA.currentSection.Order)
                                      .OrderBy(o => o.Order))
                {

                    SurveyQuestionList sql = l_SurveyQuestions
                        .OrderBy(o => o.QuestionOrder)
                        .FirstOrDefault(f => f.SectionId == ssl.Id && f.QuestionOrder > current_SQA.currentQuestion.QuestionOrder);

                    if (sql != null)
                    {

                        // The saved answer for the new question is looked up too, so a resumed
                        // question redraws with its previous choice.
                        current_SQA.currentSection = ssl;
                        current_SQA.currentQuestion = sql;
                        SurveyAnswers sa = l_SurveyAnswers.FirstOrDefault(f => f.SurveyQuestionId == current_SQA.currentQuestion.Id);
                        current_SQA.currentAnswer = sa;

                        return current_SQA;
                    }

                }

                // When nothing follows, all three parts are cleared; SubmitAnswer treats a null
                // question as the end of the survey.
                current_SQA.currentSection = null;
                current_SQA.currentQuestion = null;
                current_SQA.currentAnswer = null;
                return current_SQA;

            }

            // Going back scans sections from the current one down in descending Order and takes
            // the highest QuestionOrder below the current one; with nothing found the cursor is
            // cleared, and the Back handler then shows the intro.
            foreach (SurveySectionList ssl in l_SurveySections
                  .Where(w => w.Order <= current_SQA.currentSection.Order)
                                .OrderByDescending(o => o.Order))
            {

                SurveyQuestionList sql = l_SurveyQuestions
                    .OrderBy(o => o.QuestionOrder)
                    .LastOrDefault(f => f.SectionId == ssl.Id && f.QuestionOrder < current_SQA.currentQuestion.QuestionOrder);

                if (sql != null)
                {

                    current_SQA.currentSection = ssl;
                    current_SQA.currentQuestion = sql;
                    SurveyAnswers sa = l_SurveyAnswers.FirstOrDefault(f => f.SurveyQuestionId == current_SQA.currentQuestion.Id);
                    current_SQA.currentAnswer = sa;

                    return current_SQA;
                }

            }

            current_SQA.currentSection = null;
            current_SQA.currentQuestion = null;
            current_SQA.currentAnswer = null;
            return current_SQA;

        }

        /// <summary>
        /// Handles a tap on a choice row. For single choice it highlights the tapped option and
        /// submits it right away. For multi choice it toggles the option within the selection limit
        /// and updates Next.
        /// </summary>
        private void Tap_MultiChoice_Tapped(object sender, EventArgs e)
        {
            // The tree is BoxView, then its row Grid, then the question's StackLayout, as built in
            // AnimateNextQuestion.
            Grid g_MCQ_Parent = (Grid)((BoxView)sender).Parent;
            StackLayout sl_MCQ = (StackLayout)g_MCQ_Parent.Parent;
            Label lbl_MCQ = (Label)g_MCQ_Parent.Children.First(f => f is Label);

            // The ClassId set when the row was drawn says which kind of question this is.
            if (g_MCQ_Parent.ClassId != "3") //  Multichoice?
            {
                // All rows are cleared first so that only the tapped option stays highlighted.
                ResetMCQ(sl_MCQ);
                lbl_MCQ.BackgroundColor = dm.Options.SurveyButtonBackground;
                lbl_MCQ.TextColor = Color.White;
                // The label text is saved, so an option drawn as "Yes" from "Yes~5" is submitted
                // as "Yes".
                SubmittedAnswer = lbl_MCQ.Text.ToString();
                SubmitAnswer();
            }
            else
            {
                //Multichoice. If selected, unselect. If not selected, Select.
                if (lbl_MCQ.BackgroundColor != Color.White)
                {
                    // A row whose background is not white counts as selected; tapping it deselects
                    // it and removes its text from l_MCQ_Answers.
                    lbl_MCQ.BackgroundColor = Color.White;
                    lbl_MCQ.TextColor = dm.Options.SurveyButtonBackground;
                    i_MCQ_NumberOfAnswersSelected--;
                    l_MCQ_Answers.Remove(lbl_MCQ.Text.ToString());
                }
                else if (i_MCQ_NumberOfAnswersAllowed > i_MCQ_NumberOfAnswersSelected)
                {
                    //Check that less answers have been selected than the maximum.
                    lbl_MCQ.BackgroundColor = dm.Options.SurveyButtonBackground;
                    lbl_MCQ.TextColor = Color.White;
                    i_MCQ_NumberOfAnswersSelected++;
                    l_MCQ_Answers.Add(lbl_MCQ.Text.ToString());
                }
                // With a Max entry, Next needs at least one selection; without one, any toggle
                // enables Next, even one that leaves nothing selected.
                if (b_NumberedSelection)
                {
                    //Check that at least one option is selected.
                    if (i_MCQ_NumberOfAnswersSelected > 0)
                    {
                        AllowSubmit(true);
                    }
                    else
                    {
                        AllowSubmit(false);
                    }
                }
                else
                {
                    //Allow them to go to next.
                    AllowSubmit(true);
                }
            }
        }


        /// <summary>
        /// Returns every option row in the stack to the unselected colours; children that are not
        /// grids are skipped, and so are grids without a label.
        /// </summary>
        private void ResetMCQ(StackLayout sl_MCQ)
        {
            foreach (Grid g_MCQ in sl_MCQ.Children.Where(w => w is Grid)) //Loop through MCQ answers
            {
                Label lbl_MCQ = (Label)g_MCQ.Children.FirstOrDefault(f => f is Label); //Find the answer
                if (lbl_MCQ != null)
                {
                    lbl_MCQ.BackgroundColor = Color.White;
                    lbl_MCQ.TextColor = dm.Options.SurveyButtonBackground;
                }
            }
        }

        private void AllowSubmit(Boolean Enabled)
        {
            // Acts on the latest btn_Next; on single-choice screens that button is created but
            // never added to the layout.
            btn_Next.IsEnabled = Enabled;
        }

        //store the q+a in lists and run the checks for the next q
        private void SubmitAnswer()
        {
            // Inserts the answer for the current question as Active, using the current user as the
            // amender; everything after that happens in the callback.
            dm.DataAccess.CallProcedure(dm.SessionId,
                "Insert_Generic_SurveyAnswer", new List<Param> {
                     new Param("SurveyAssignId", currentSurvey.SurveyAssignId),
                     new Param("SurveyQuestionId", current_SQA.currentQuestion.Id),
                     new Param("Answer", SubmittedAnswer),
                     new Param("Active", 1),
                     new Param("AmendId",  dm.MultiUser.MultiUserId  ) }, ar =>

                {
                    List<IdObj> ids = dm.DataAccess.GetList<IdObj>(ar, true);
                    // An empty id list leaves the screen unchanged with Next still disabled, so
                    // the user can only go back or close.
                    if (ids.Count > 0)
                    {
                        //Insert successful. Build this into the 'database'.
                        if (l_SurveyAnswers == null || l_SurveyAnswers.Count(c => c.SurveyQuestionId == current_SQA.currentQuestion.Id && c.SurveyAssignId == currentSurvey.SurveyAssignId) == 0)
                        {
                            l_SurveyAnswers.Add(
                                     new SurveyAnswers
                                     {
                                         SurveyAssignId = currentSurvey.SurveyAssignId,
                                         SurveyQuestionId = current_SQA.currentQuestion.Id,
                                         CreateId = dm.MultiUser.MultiUserId,
                                         CreateDate = DateTime.Now,
                                         Answer = SubmittedAnswer,
                                         AmendId = dm.MultiUser.MultiUserId,
                                         AmendDate = DateTime.Now,
                                         Id = ids[0].Id

                                     });
                        }
                        else
                        {
                            // With duplicate records for the question, the last one is the one
                            // updated.
                            SurveyAnswers sa = l_SurveyAnswers.LastOrDefault(l => l.SurveyQuestionId == current_SQA.currentQuestion.Id && l.SurveyAssignId == currentSurvey.SurveyAssignId);
                            if (sa != null)
                            {
                                sa.Answer = SubmittedAnswer;
                            }

                        }



                        //Build the next question
                        current_SQA = WorkOutNextQuestion();

                        //Animate the next question
                        if (current_SQA.currentQuestion == null)
                        {
                            //Assume they have completed it, unless WorkOutNextQuestion Returns something
                            Grid g_ContentCompletion = (Grid)g_BG.Children.LastOrDefault(f => f is Grid && f.ClassId == "Content"); ;
                            // Slides to the thank-you screen, then marks the whole assignment as
                            // submitted.
                            AnimateNextQuestion(dm, g_ContentCompletion, true, false, true);

                            dm.DataAccess.CallProcedure(dm.SessionId,
                            "Submit_Generic_SurveyAssign", new List<Param> {
                                     new Param("SurveyAssignId", currentSurvey.SurveyAssignId),
                                     new Param("Submit_Id", dm.MultiUser.MultiUserId )
                                   }, SubmitAssignComplete);

                        }
                        else
                        {
                            // Finds the answered screen the same way and draws the next question
                            // with the default rightward slide.
                            Grid g_ContentNext = (Grid)g_BG.Children.LastOrDefault(f => f is Grid && f.ClassId == "Content"); ;
                            AnimateNextQuestion(dm, g_ContentNext);
                        }
                    }
                });
        }

        /// <summary>
        /// Reads the final submit result and discards it; any exception is caught, so a failed
        /// submit leaves the thank-you screen in place.
        /// </summary>
        void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {
                StringResult status = dm.DataAccess.GetObject<StringResult>(result);
            }
            catch { }
        }



    }
}

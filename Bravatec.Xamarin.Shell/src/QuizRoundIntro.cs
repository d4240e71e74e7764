/*
 * Builds and runs the screen shown before a quiz round. It lays out four rows: a scrolling round
 * description, a live countdown to the round's LiveEndDate, a tournament prize panel and a Start
 * button. The constructor builds everything and shows a ROUND CLOSED state if no time remains. It
 * then starts a one-second timer that refreshes each countdown digit through CalcTimer until the
 * round ends. Finally it calls GetRoundVideo, which reads the prize note and chains a link lookup
 * to GetRoundProductMedia; that callback fills the two video URLs and enables Start. Start asks
 * the user to confirm, makes sure a survey assignment exists by looking one up or inserting one,
 * and pushes QuizIntroVideo with both URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// All page state is built once in the constructor. After that, the timer, the server callbacks
    /// and the resize handler all change the same label, grid and button fields. The timer relies
    /// on the countdown columns and buttons being in the order the constructor created them.
    /// </summary>
    public class QuizRoundIntro : ContentPage
    {
        DataManager dataManager;

        Options Options;
        Grid g_main;
        /// <summary>
        /// May be null. The description text, the round number (then 1) and the media lookup id
        /// then fall back to survey values. With no end date the countdown span stays at zero.
        /// </summary>
        SurveySectionList ss_CurrentRound;

        /// <summary>
        /// lbl_1stColumn (DAY) is created only when the countdown starts with at least one whole
        /// day. lbl_2ndColumn and lbl_3rdColumn are the HOUR and MIN captions under the digit
        /// pairs.
        /// </summary>
        Label lbl_RoundCloses, lbl_1stColumn, lbl_2ndColumn, lbl_3rdColumn;

        Label lbl_TournamentPrizeTitle, lbl_TournamentPrize;

        /// <summary>
        /// True only when the constructor saw at least one whole day and added the three extra
        /// columns. The timer clears it when Days reaches 0, so those columns are removed exactly
        /// once.
        /// </summary>
        bool b_MoreThanADay = false;

        /// <summary>
        /// Both URLs stay empty until GetRoundProductMedia fills them. OnAppearing treats a
        /// non-empty s_FirstURL as the sign that media is ready and Start may be enabled.
        /// </summary>
        string s_FirstURL = "";
        string s_SecondURL = "";

        /// <summary>
        /// Spins over the countdown row until the media URLs are ready.
        /// </summary>
        ActivityIndicator ai_Loader;

        Button btn_Start;
        /// <summary>
        /// Its Id keys the prize-note lookup, and also the link lookup when there is no round.
        /// </summary>
        SurveyDescriptions sd_CurrentSurvey;

        //Resume
        SurveyQuestionList resumeQuestion;

        //Responsive
        Double screenWidth = global::Xamarin.Forms.Application.Current.MainPage.Width;
        /// <summary>
        /// True when the main page width, read from Application.Current.MainPage when the field
        /// initialisers run, is under 325. The main page therefore has to exist before this page is
        /// built. The flag shrinks the top row and the prize fonts.
        /// </summary>
        bool smallScreen;

        Label lbl_SurveyDesc;
        ScrollView descriptionScroller, scrollVoucher;
        Grid descriptionGrid, descriptionScrollIndicators;
        Grid g_Voucher, voucherGrid, voucherScrollIndicators;
        Grid g_TimeRemaining, g_TimeHint;
        /// <summary>
        /// Shared by the constructor and the timer. The constructor's value fixes how many
        /// countdown columns exist. The timer overwrites it every second with LiveEndDate minus
        /// DateTime.Now.
        /// </summary>
        TimeSpan dt_TimeRemaining;
        /// <summary>
        /// Holds the last digit string returned by CalcTimer, between the call and setting the
        /// button text.
        /// </summary>
        string i_TimeCounter;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // s_FirstURL is set only by GetRoundProductMedia. If the page appears before that
            // callback has run, Start stays disabled here and the callback enables it instead.
            if (btn_Start != null && s_FirstURL != "")
                btn_Start.IsEnabled = true; // OnAppearing allows users to repeat Quizzes without resetting bg videos
        }

        /// <summary>
        /// currentAssign may be null, meaning no assignment is known yet. The Start handler
        /// captures this parameter and assigns it, so after one successful lookup or insert, later
        /// taps on this page go straight to QuizIntroVideo. i_RoundsCount only feeds the "Round N
        /// out of M" text.
        /// </summary>
        public QuizRoundIntro(DataManager dm, SurveyDescriptions currentSurvey, SurveySectionList ss_CurrentRounds,  Generic_SurveyAssign currentAssign, Generic_Configuration gc_YourTeam, SurveyQuestionList sq_resumeQuestion, int i_RoundsCount)
        {
            dataManager = dm;

            this.Options = dm.Options;

            // It is added over row 1 near the end of the constructor and runs from the start; only
            // GetRoundProductMedia hides it.
            ai_Loader = new ActivityIndicator { Color = dm.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            smallScreen = screenWidth < 325; //Setting width to 325 to catch (old) iPhones SE and 5S

            sd_CurrentSurvey = currentSurvey;
            ss_CurrentRound = ss_CurrentRounds;

            //Resume
            resumeQuestion = sq_resumeQuestion;

            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == "iOS");
            BackgroundColor = dm.Options.QuizPrimaryBGColor;

            Title = ss_CurrentRound?.Title;

            // Row 0 is the description, row 1 the countdown, row 2 the prize and row 3 the Start
            // button. OnSizeAllocated replaces these weights whenever it runs, so the small-screen
            // weight of 2 for row 0 lasts only until then; portrait sets 3.
            g_main = new Grid { Padding = 0, BackgroundColor = dm.Options.QuizPrimaryBGColor, RowSpacing = 0 };
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(smallScreen ? 2 : 3, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });

            Image img_QuizBG = new Image { Source = dataManager.Options.QuizBG, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Margin = 0, Aspect = Aspect.Fill };
            // Spans column 0 and rows 0 to 3, since the right and bottom indexes are exclusive, so
            // the background sits behind every section. It is added first so later children draw
            // over it.
            g_main.Children.Add(img_QuizBG, 0, 1, 0, 4);




            //Episode Description
            descriptionScroller = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };

            // Column 1, a tenth of the width, holds the arrow indicators. The scroller spans both
            // columns, so the arrows overlay its right edge.
            descriptionGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }
                }
            };

            lbl_SurveyDesc = new Label
            {
                Text = "",
                FontSize = 24,
                TextColor = dm.Options.QuizPrimaryText,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0),
                FontFamily = dataManager.Options.QuizFontFamilyBold,
            };




            // Two equal rows hold an up arrow pinned to the top and a down arrow pinned to the
            // bottom. DescriptionScrollCheck adds this grid only when the text is taller than the
            // scroller.
            descriptionScrollIndicators = new Grid { };
            descriptionScrollIndicators.RowDefinitions.Add(new RowDefinition() { });
            descriptionScrollIndicators.RowDefinitions.Add(new RowDefinition() { });

            descriptionScrollIndicators.Children.Add(new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.small-white-up-arrow.png"), VerticalOptions = LayoutOptions.Start, Margin = 4 }, 0, 0);
            descriptionScrollIndicators.Children.Add(new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.small-white-down-arrow.png"), VerticalOptions = LayoutOptions.End, Margin = 4 }, 0, 1);




            // With no round this is the survey Description, or its Title when Description is null;
            // otherwise it is the round's Description.
            lbl_SurveyDesc.Text = ss_CurrentRound == null ? currentSurvey.Description ?? currentSurvey.Title : ss_CurrentRound.Description;
            lbl_SurveyDesc.Text += "\n\n";

            // A round with Order 2 in a five-round survey gives "Round 2 out of 5" below a blank
            // line. With no round it reads "Round 1 out of" the count.
            lbl_SurveyDesc.Text += "Round " + (ss_CurrentRound != null ? ss_CurrentRound.Order : 1) + " out of " + i_RoundsCount;

            descriptionScroller.Content = lbl_SurveyDesc;
            descriptionGrid.Children.Add(descriptionScroller, 0, 0);
            Grid.SetColumnSpan(descriptionScroller, 2);

            // Added without a position, so it lands in row 0, column 0. The grey BoxView after it
            // also defaults to row 0 and sits at its bottom edge.
            g_main.Children.Add(descriptionGrid);

            //Checking to see if the descriptionScroller / content has been initialised properly.. ie, this waits for the content to load
            descriptionScroller.PropertyChanged += (sender, e) =>
            {
                // Heights are unknown until layout, so the fit check reruns whenever the
                // scroller's or the label's height changes. Whichever settles last triggers the
                // final check.
                if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
                {
                    DescriptionScrollCheck();
                }
            };

            lbl_SurveyDesc.PropertyChanged += (sender, e) => {
                if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
                {
                    DescriptionScrollCheck();
                }
            };

            // Light Grey Line
            g_main.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = dm.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End });
            //End of Episode Description



            //Round closes in / Time Remaining Grid
            Grid g_RoundClosesInEverythingVira = new Grid { BackgroundColor = Color.White, Opacity = dm.Options.QuizOpacity, VerticalOptions = LayoutOptions.FillAndExpand, Padding = 0, Margin = 0, RowSpacing = 0, ColumnSpacing = 0 };
            // The 4-star top row holds the caption at its bottom, the auto-height middle row holds
            // the digit boxes, and the 3-star bottom row holds the unit captions.
            g_RoundClosesInEverythingVira.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            g_RoundClosesInEverythingVira.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_RoundClosesInEverythingVira.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            // Spans rows 0 to 2 as the white background behind the caption and the digits.
            g_RoundClosesInEverythingVira.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White }, 0, 1, 0, 3);



            //Round is closed in text
            lbl_RoundCloses = new Label { Text = "ROUND CLOSES IN", FontSize = 22, TextColor = dm.Options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(0, 20, 0, 10), FontFamily = dataManager.Options.QuizFontFamily, };
            // No position is given, so the caption goes in row 0, aligned to its bottom just above
            // the digits. The closed state stretches it over two rows.
            g_RoundClosesInEverythingVira.Children.Add(lbl_RoundCloses);

            // Width of the colon columns, wider on Android; digit columns are fixed at 35.
            int width = Device.RuntimePlatform == Device.Android ? 30 : 25;
            // The five columns are digit, digit, colon, digit, digit. When days remain, three
            // appended columns turn this into a days:hours:minutes layout.
            g_TimeRemaining = new Grid
            {
                IsEnabled = false,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 4,
                RowSpacing = 0,

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(width, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                }
            };

            // If we have a round, we should use that end date.
           dt_TimeRemaining = new TimeSpan();
            if (ss_CurrentRound != null)
            {
                if (ss_CurrentRound.LiveEndDate.HasValue)
                {
                    // An end date in the past gives a negative span. The closed checks treat a
                    // span whose days, hours, minutes and seconds are all zero or negative as
                    // closed.
                    dt_TimeRemaining = ss_CurrentRound.LiveEndDate.Value - DateTime.Now;

                    // Only when at least one whole day remains: a colon and two digit columns are
                    // appended so days, hours and minutes all fit, and b_MoreThanADay records that
                    // they exist.
                    if (dt_TimeRemaining.Days > 0)
                    {
                        b_MoreThanADay = true;
                        g_TimeRemaining.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Absolute) });
                        g_TimeRemaining.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });
                        g_TimeRemaining.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });
                    }
                }
            }


            //Hint Grid
            g_TimeHint = new Grid
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(width, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) },
                }
            };

            // Column shift for the HOUR and MIN captions. With 0 they sit under columns 0-1 and
            // 3-4; with 3 they move under 3-4 and 6-7, leaving 0-1 for DAY.
            int offset = 0;

            if (dt_TimeRemaining.Days > 0)
            {
                offset = 3;
                g_TimeHint.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Absolute) });
                g_TimeHint.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });
                g_TimeHint.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });

                // Starts hidden like the other captions; the timer sets its visibility from the
                // first tick. It spans columns 0 and 1.
                lbl_1stColumn = new Label { Text = "DAY", FontSize = 14, TextColor = dm.Options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), IsVisible = false, FontFamily = dataManager.Options.QuizFontFamily };
                g_TimeHint.Children.Add(lbl_1stColumn, 0, 2, 0, 1);
            }
            lbl_2ndColumn = new Label { Text = "HOUR", FontSize = 14, TextColor = dm.Options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), IsVisible = false, FontFamily = dataManager.Options.QuizFontFamily };
            g_TimeHint.Children.Add(lbl_2ndColumn, 0 + offset, 2 + offset, 0, 1);

            lbl_3rdColumn = new Label { Text = "MIN", FontSize = 14, TextColor = dm.Options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), IsVisible = false, FontFamily = dataManager.Options.QuizFontFamily };
            g_TimeHint.Children.Add(lbl_3rdColumn, 3 + offset, 5 + offset, 0, 1);

            // Places one Button per column in row 0. i_VisualCount counts positions since the last
            // colon, and (i_VisualCount + 1) / 3 becomes 1 on every third column. Columns 0 and 1
            // give 0 (digits), column 2 gives 1 (colon, counter reset), columns 3 and 4 are
            // digits, 5 is a colon and 6 and 7 are digits.
            int i_RowCount = 0;
            int i_VisualCount = 0;
            i_TimeCounter = "0";
            foreach (ColumnDefinition cd in g_TimeRemaining.ColumnDefinitions)
            {
                int i = 0;
                int.TryParse((((i_VisualCount + 1) / 3)).ToString(), out i);
                i_VisualCount += 1;

                // Parse string to get it to the form: " 03  71  86 " - This makes sure the timer is the same, rather than shrinking or expanding
                i_TimeCounter = CalcTimer(i_RowCount, dt_TimeRemaining);

                // Colon columns get a transparent, borderless ":" button. The timer skips any
                // button whose text is ":", so these never change.
                if (i > 0)
                {
                    i_VisualCount = 0;
                    g_TimeRemaining.Children.Add(new Button { Text = ":", VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.Transparent, BorderWidth = 0, TextColor = dm.Options.QuizPrimaryColor, FontSize = 24, FontAttributes = FontAttributes.Bold, FontFamily = dataManager.Options.QuizFontFamilyBold }, i_RowCount, 0);
                }
                else
                {
                    // Each digit box is a Button showing the one character CalcTimer returns. The
                    // column index doubles as CalcTimer's digit position.
                    g_TimeRemaining.Children.Add(new Button { Text = i_TimeCounter, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("FBFBFB"), BorderColor = dm.Options.LightGrey, BorderWidth = 1, CornerRadius = 5, TextColor = dm.Options.QuizPrimaryColor, FontSize = 24, FontAttributes = FontAttributes.Bold, FontFamily = dataManager.Options.QuizFontFamilyBold }, i_RowCount, 0);
                }

                i_RowCount += 1;
            }

            // The countdown goes in panel row 1 and the captions in row 2; the whole panel then
            // goes into row 1 of the page.
            g_RoundClosesInEverythingVira.Children.Add(g_TimeRemaining, 0, 1);
            g_RoundClosesInEverythingVira.Children.Add(g_TimeHint, 0, 2);
            g_main.Children.Add(g_RoundClosesInEverythingVira, 0, 1);

            //End of Round closes in / Time Remaining Grid


            //Boxview - Transparent
            g_main.Children.Add(new BoxView { BackgroundColor = dm.Options.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 0, 1);

            //Line
            g_main.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = dm.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 1);




            //Tournament Prize
            voucherGrid = new Grid { };
            // VoucherDescriptionScrollCheck compares this scroller's height with g_Voucher's
            // height. It then either sets the bar to default visibility or overlays the black
            // arrows.
            scrollVoucher = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };


            // Aligned to the end edge, so the arrows sit at the side of the prize panel.
            voucherScrollIndicators = new Grid { HorizontalOptions = LayoutOptions.End, Margin = 4 };
            voucherScrollIndicators.RowDefinitions.Add(new RowDefinition() { });
            voucherScrollIndicators.RowDefinitions.Add(new RowDefinition() { });

            voucherScrollIndicators.Children.Add(new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.small-black-up-arrow.png"), VerticalOptions = LayoutOptions.Start, Margin = 4 }, 0, 0);
            voucherScrollIndicators.Children.Add(new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.small-black-down-arrow.png"), VerticalOptions = LayoutOptions.End, Margin = 4 }, 0, 1);
            
            // FillAndExpand ensures that no matter how much content sits within voucher.Children, the content will be displayed within the space available, rather than at the bottom of the content
            g_Voucher = new Grid { BackgroundColor = Color.White, RowSpacing = 10, VerticalOptions = LayoutOptions.FillAndExpand, Opacity = dm.Options.QuizOpacity };
            // An auto-height row for the title and a star row for the prize text.
            g_Voucher.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Voucher.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Calcuate when to show the arrows based on the content height vs the screen height (voucherText.Height vs grid.Height)
            //Checking to see if the scrollVoucher / content has been initialised properly.. ie, this waits for the content to load
            scrollVoucher.PropertyChanged += (sender, e) =>
            {
                // g_Voucher's height is the content height and scrollVoucher's is the visible
                // height, so a change to either reruns the fit check.
                if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
                {
                    VoucherDescriptionScrollCheck();
                }
            };

            g_Voucher.PropertyChanged += (sender, e) => {
                if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
                {
                    VoucherDescriptionScrollCheck();
                }
            };



            // Placeholder title. GetRoundVideo replaces both prize texts when the note splits into
            // at least two parts.
            lbl_TournamentPrizeTitle = new Label { Text = "TOURNAMENT PRIZE", FontSize = smallScreen ? 20 : 22, TextColor = dm.Options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 20, 0, 0), FontFamily = dataManager.Options.QuizFontFamily };
            g_Voucher.Children.Add(lbl_TournamentPrizeTitle);

            // Starts at 28, or 25 on small screens. GetRoundVideo may shrink it for long prize
            // text.
            lbl_TournamentPrize = new Label { Text = "voucher code", FontSize = smallScreen ? 25 : 28, TextColor = dm.Options.QuizPrimaryColor, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start, FontFamily = dataManager.Options.QuizFontFamilyBold };
            g_Voucher.Children.Add(lbl_TournamentPrize, 0, 1);

            scrollVoucher.Content = g_Voucher;
            voucherGrid.Children.Add(scrollVoucher, 0, 0);

            g_main.Children.Add(voucherGrid, 0, 2);

            //Light Grey Line
            g_main.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = dm.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 2);



            //Start Button
            btn_Start = new Button { IsEnabled = false, BackgroundColor = dm.Options.QuizSecondaryColor, TextColor = dataManager.Options.QuizButtonText, Text = "START", CornerRadius = 5, HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 0, 25, 0), FontFamily = dataManager.Options.QuizFontFamily, }; // Start button should be disabled by default, only show when the videos have preloaded / cached
            g_main.Children.Add(btn_Start, 0, 3);



            //ActivityIndicator
            g_main.Children.Add(ai_Loader, 0, 1);
            
            // Disables, confirms, then resolves an assignment and navigates. Cancelling, or an
            // insert that returns no id, re-enables the button. Successful navigation leaves it
            // disabled until OnAppearing runs on return.
            btn_Start.Clicked += async (sender, e) =>
            {
                // Disabled first, so a second tap during the dialog or the server calls cannot
                // start a second flow.
                btn_Start.IsEnabled = false;

                bool b = await DisplayAlert("Play Now?", "NB. You will need a consistently good internet connection", "Play", "Cancel");
                if (b)
                {
                    //Check if the User has started this Campaign yet
                    if (currentAssign == null)
                    {
                        // Looks up active assignments for this survey and the current user.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_SurveyAssign", new List<Param> { new Param("Id"), new Param("SurveyId", currentSurvey.Id), new Param("MultiUserId", dataManager.MultiUser.MultiUserId), new Param("Active", true) }, (IAsyncResult res2) =>
                        {
                            List<Generic_SurveyAssign> l_LatestAssigns = dataManager.DataAccess.GetList<Generic_SurveyAssign>(res2, true, null);

                            // None found: insert one, then navigate with the new id. If the insert
                            // returns no id, the button is re-enabled and an error shown.
                            if (l_LatestAssigns.Count == 0)
                            {
                                //No Assign, we need to supplement this User!

                                //Start logging which Campaign this User has started
                                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Insert_Generic_SurveyAssign", new List<Param> { new Param("SurveyId", currentSurvey.Id), new Param("MultiUserId", dataManager.MultiUser.MultiUserId), new Param("Active", true), new Param("CreateId", dataManager.MultiUser.MultiUserId) }, (IAsyncResult res) =>
                                {
                                    // The insert result is read as a list of IdObj whose first
                                    // entry carries the new assignment id.
                                    List<IdObj> l_AssignId = dataManager.DataAccess.GetList<IdObj>(res, true, null);

                                    if (l_AssignId.Count > 0)
                                    {
                                        // Switches to the main thread before updating
                                        // currentAssign and navigating, because this runs inside a
                                        // server callback.
                                        Device.BeginInvokeOnMainThread(() => {
                                            // Only Id comes from the server; the other fields are
                                            // filled locally from the current user and the current
                                            // time.
                                            currentAssign = new Generic_SurveyAssign
                                            {
                                                Id = l_AssignId[0].Id,
                                                Active = true,
                                                AmendId = dataManager.MultiUser.MultiUserId,
                                                AmendDate = DateTime.Now,
                                                CreateId = dataManager.MultiUser.MultiUserId,
                                                CreateDate = DateTime.Now,
                                                MultiUserId = dataManager.MultiUser.MultiUserId,
                                                Firstname = dataManager.MultiUser.Firstname,
                                                Surname = dataManager.MultiUser.Surname

                                            };
                                            
                                            // QuizIntroVideo receives both media URLs, the round
                                            // (possibly null), the resolved assignment, the team
                                            // configuration, the device OS version from the
                                            // DeviceInfo plugin and the resume question.
                                            Navigation.PushAsync(new QuizIntroVideo(dataManager, s_FirstURL, s_SecondURL, currentSurvey, ss_CurrentRound, currentAssign, gc_YourTeam, Plugin.DeviceInfo.CrossDeviceInfo.Current.Version, resumeQuestion));
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() => {
                                            btn_Start.IsEnabled = true;
                                            DisplayAlert("Oops!", "Error. Please try again", "OK");
                                        }
                                        );
                                    }
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    // An existing assignment was found. The first entry's Id is
                                    // reused, while the other fields are rebuilt locally from the
                                    // current user and the current time rather than read from the
                                    // record.
                                    currentAssign = new Generic_SurveyAssign
                                    {
                                        Id = l_LatestAssigns[0].Id,
                                        Active = true,
                                        AmendId = dataManager.MultiUser.MultiUserId,
                                        AmendDate = DateTime.Now,
                                        CreateId = dataManager.MultiUser.MultiUserId,
                                        CreateDate = DateTime.Now,
                                        MultiUserId = dataManager.MultiUser.MultiUserId,
                                        Firstname = dataManager.MultiUser.Firstname,
                                        Surname = dataManager.MultiUser.Surname

                                    }; 

                                    Navigation.PushAsync(new QuizIntroVideo(dataManager, s_FirstURL, s_SecondURL, currentSurvey, ss_CurrentRound, currentAssign, gc_YourTeam, Plugin.DeviceInfo.CrossDeviceInfo.Current.Version, resumeQuestion));
                                });
                            }

                        });
                    }
                    else
                    {
                        // Assignment already known: both server calls are skipped.
                        Device.BeginInvokeOnMainThread(() => {
                            Navigation.PushAsync(new QuizIntroVideo(dataManager, s_FirstURL, s_SecondURL, currentSurvey, ss_CurrentRound, currentAssign, gc_YourTeam, Plugin.DeviceInfo.CrossDeviceInfo.Current.Version, resumeQuestion));
                        });
                    }
                }
                else
                {
                    // Cancelled: re-enable the button so the user can tap again.
                    btn_Start.IsEnabled = true;
                }
            };

            // Checks for a closed round now, because the timer's first tick is a second away. With
            // no round or no LiveEndDate the span is still zero, so the page opens closed. A span
            // of 0.4 seconds also has all four components at 0 and counts as closed.
            if (dt_TimeRemaining.Days <= 0 && dt_TimeRemaining.Hours <= 0 && dt_TimeRemaining.Minutes <= 0 && dt_TimeRemaining.Seconds <= 0)
            {
                btn_Start.IsEnabled = false;
                // Removes every countdown column and box, then lets the caption span rows 0 and 1
                // so "ROUND CLOSED" fills the space the digits used.
                g_TimeRemaining.ColumnDefinitions.Clear();
                g_TimeRemaining.Children.Clear();
                lbl_RoundCloses.Text = "ROUND CLOSED";
                lbl_RoundCloses.FontSize = 28;
                Grid.SetRowSpan(lbl_RoundCloses, 2);
            }


            //Closing off Round Closes in / Time Remaining method
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Runs on the main thread once a second; returning true keeps the timer going and
                // false stops it. i_TimeCount indexes the buttons in child order, which is the
                // column order they were added in.
                int i_TimeCount = 0;
                if (ss_CurrentRound != null)
                {
                    if (ss_CurrentRound.LiveEndDate.HasValue)
                    {
                        // Recomputed from the clock on each tick rather than decremented, so a
                        // delayed tick still shows the correct time.
                        dt_TimeRemaining = ss_CurrentRound.LiveEndDate.Value - DateTime.Now;

                        //Check if the timer has expired
                        if (dt_TimeRemaining.Days <= 0 && dt_TimeRemaining.Hours <= 0 && dt_TimeRemaining.Minutes <= 0 && dt_TimeRemaining.Seconds <= 0)
                        {
                            btn_Start.IsEnabled = false;
                            g_TimeRemaining.ColumnDefinitions.Clear();
                            g_TimeRemaining.Children.Clear();
                            lbl_RoundCloses.Text = "ROUND CLOSED";
                            lbl_RoundCloses.FontSize = 28;
                            Grid.SetRowSpan(lbl_RoundCloses, 2);

                            // Stops the repeating timer once the closed state is shown.
                            return false;
                        }


                        // With days left, all three captions show. Under an hour the digits show
                        // minutes and seconds, so HOUR and MIN are hidden. Otherwise HOUR and MIN
                        // show and DAY is hidden.
                        if (dt_TimeRemaining.Days > 0)
                        {
                            lbl_1stColumn.IsVisible = true;
                            lbl_2ndColumn.IsVisible = true;
                            lbl_3rdColumn.IsVisible = true;
                            
                        }
                        else
                        {
                            if (dt_TimeRemaining.Hours < 1)
                            {
                                // lbl_1stColumn exists only when the countdown began with at least
                                // a day, hence the null check.
                                if (lbl_1stColumn != null)
                                {
                                    lbl_1stColumn.IsVisible = false;
                                }

                                lbl_2ndColumn.IsVisible = false;
                                lbl_3rdColumn.IsVisible = false;
                            }
                            else
                            {
                                if (lbl_1stColumn != null)
                                {
                                    lbl_1stColumn.IsVisible = false;
                                }

                                lbl_2ndColumn.IsVisible = true;
                                lbl_3rdColumn.IsVisible = true;
                            }
                        }

                        // Handles the day-to-hours change once. It drops the three appended
                        // columns from both grids and moves HOUR and MIN back to columns 0-1 and
                        // 3-4. It also hides every button after the fifth (the second colon and
                        // the minute pair), whose columns are gone.
                        if (b_MoreThanADay && dt_TimeRemaining.Days == 0)
                        {
                            b_MoreThanADay = false;

                            //Removing Days
                            g_TimeRemaining.ColumnDefinitions.RemoveAt(g_TimeRemaining.ColumnDefinitions.Count - 1);
                            g_TimeRemaining.ColumnDefinitions.RemoveAt(g_TimeRemaining.ColumnDefinitions.Count - 1);
                            g_TimeRemaining.ColumnDefinitions.RemoveAt(g_TimeRemaining.ColumnDefinitions.Count - 1);
                            g_TimeHint.ColumnDefinitions.RemoveAt(g_TimeHint.ColumnDefinitions.Count - 1);
                            g_TimeHint.ColumnDefinitions.RemoveAt(g_TimeHint.ColumnDefinitions.Count - 1);
                            g_TimeHint.ColumnDefinitions.RemoveAt(g_TimeHint.ColumnDefinitions.Count - 1);
                            g_TimeHint.Children.Add(lbl_2ndColumn, 0, 2, 0, 1);
                            g_TimeHint.Children.Add(lbl_3rdColumn, 3, 5, 0, 1);

                            int i = 0;
                            // Selects children whose type name ends in "Button"; in this grid
                            // every child is a Button.
                            foreach (Button v in g_TimeRemaining.Children.Where(w => w.GetType().ToString().EndsWith("Button")))
                            {
                                i += 1;
                                if (i > 5)
                                {
                                    v.IsVisible = false;
                                }
                            }
                        }

                        // Refreshes each digit box from the new span. i_TimeCount still counts
                        // colons, so each button's index equals its original column. After the day
                        // columns are removed, the hidden minute boxes keep being updated but stay
                        // invisible.
                        foreach (Button v in g_TimeRemaining.Children.Where(w => w.GetType().ToString().EndsWith("Button")))
                        {
                            // We don't want to replace the : text with columns and such.
                            if (v.Text != ":")
                            {
                                i_TimeCounter = CalcTimer(i_TimeCount, dt_TimeRemaining);
                                v.Text = i_TimeCounter;
                            }

                            i_TimeCount += 1;
                        }

                    }
                }


                // Also reached when there is no round or no end date, so the timer then keeps
                // ticking without changing anything.
                return true;
            });




            // Content is assigned before the lookups start, so the layout and the loader show
            // while they run.
            Content = g_main;

            GetRoundVideo();
        }

        /// <summary>
        /// Returns the single character for digit position i_Column. Positions 0 and 1 are the tens
        /// and units of the first pair, 3 and 4 of the second pair, and 6 and 7 of the minutes
        /// pair; other positions fall to "0". The pairs are days/hours/minutes, else hours/minutes,
        /// else minutes/seconds, depending on what remains. For example, 2 d 5 h 43 min gives 0 2 :
        /// 0 5 : 4 3, and 45 min 9 s gives 4 5 : 0 9.
        /// </summary>
        private string CalcTimer(int i_Column, TimeSpan dt_TimeRemaining)
        {
            switch (i_Column)
            {
                // Tens place: a one-digit value gives "0", otherwise the first character of the
                // number. Days is tested before Hours, so hours appear here only when less than a
                // day remains.
                case 0:
                        if (dt_TimeRemaining.Days > 0)
                        {
                            if (dt_TimeRemaining.Days.ToString().Length == 1)
                            {
                                return "0";
                            }
                            else
                            {
                                return dt_TimeRemaining.Days.ToString().Substring(0, 1);
                            }
                        }
                        else
                        {
                            if (dt_TimeRemaining.Hours > 0)
                            {
                                if (dt_TimeRemaining.Hours.ToString().Length == 1)
                                {
                                    return "0";
                                }
                                else
                                {
                                    return dt_TimeRemaining.Hours.ToString().Substring(0, 1);
                                }
                            }
                            else
                            {
                                if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                                {
                                    return "0";
                                }
                                else
                                {
                                    return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                                }
                            }
                        }

                // Units place: the lone digit of a one-digit value, otherwise everything after its
                // first character; 12 hours gives "2".
                case 1:
                    if (dt_TimeRemaining.Days > 0)
                    {
                        if (dt_TimeRemaining.Days.ToString().Length == 1)
                        {
                            return dt_TimeRemaining.Days.ToString().Substring(0, 1);
                        }
                        else
                        {
                            return dt_TimeRemaining.Days.ToString().Substring(1);
                        }
                    }
                    else
                    {
                        if (dt_TimeRemaining.Hours > 0)
                        {
                            if (dt_TimeRemaining.Hours.ToString().Length == 1)
                            {
                                return dt_TimeRemaining.Hours.ToString().Substring(0, 1);
                            }
                            else
                            {
                                return dt_TimeRemaining.Hours.ToString().Substring(1);
                            }
                        }
                        else
                        {
                            if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                            {
                                return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                            }
                            else
                            {
                                return dt_TimeRemaining.Minutes.ToString().Substring(1);
                            }
                        }
                    }

                    // Second pair: hours when days remain, minutes when only hours remain, seconds
                    // when under an hour. For 0 h 45 min 9 s the seconds branch runs, and since 9
                    // has one digit it returns "0".
                    case 3:
                        if (dt_TimeRemaining.Days > 0)
                        {
                            if (dt_TimeRemaining.Hours.ToString().Length == 1)
                            {
                                return "0";
                            }
                            else
                            {
                                return dt_TimeRemaining.Hours.ToString().Substring(0, 1);
                            }
                        }
                        else
                        {
                            if (dt_TimeRemaining.Hours > 0)
                            {
                                if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                                {
                                    return "0";
                                }
                                else
                                {
                                    return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                                }
                            }
                            else
                            {
                                if (dt_TimeRemaining.Seconds.ToString().Length == 1)
                                {
                                    return "0";
                                }
                                else
                                {
                                    return dt_TimeRemaining.Seconds.ToString().Substring(0, 1);
                                }
                            }
                        }

                    // Units of the second pair, chosen the same way; 9 seconds gives "9" and 5
                    // hours gives "5".
                    case 4:
                        if (dt_TimeRemaining.Days > 0)
                        {
                            if (dt_TimeRemaining.Hours.ToString().Length == 1)
                            {
                                return dt_TimeRemaining.Hours.ToString().Substring(0, 1);
                            }
                            else
                            {
                                return dt_TimeRemaining.Hours.ToString().Substring(1);
                            }
                        }
                        else
                        {
                            if (dt_TimeRemaining.Hours > 0)
                            {
                                if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                                {
                                    return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                                }
                                else
                                {
                                    return dt_TimeRemaining.Minutes.ToString().Substring(1);
                                }
                            }
                            else
                            {
                                if (dt_TimeRemaining.Seconds.ToString().Length == 1)
                                {
                                    return dt_TimeRemaining.Seconds.ToString().Substring(0, 1);
                                }
                                else
                                {
                                    return dt_TimeRemaining.Seconds.ToString().Substring(1);
                                }
                            }
                        }

                    // Positions 6 and 7 exist only while days remain, so both read Minutes. 43
                    // minutes gives "4" here and "3" in case 7.
                    case 6:
                        if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                        {
                            return "0";
                        }
                        else
                        {
                            return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                        }
                    case 7:
                        if (dt_TimeRemaining.Minutes.ToString().Length == 1)
                        {
                            return dt_TimeRemaining.Minutes.ToString().Substring(0, 1);
                        }
                        else
                        {
                            return dt_TimeRemaining.Minutes.ToString().Substring(1);
                        }

                // The colon positions 2 and 5 reach this case; callers never put its result on a
                // ":" button.
                default:
                    return "0";
            }
        }

        /// <summary>
        /// First server step: reads the survey's prize note and updates the prize panel. Inside the
        /// same callback it then starts the media link lookup, whose result goes to
        /// GetRoundProductMedia. The link lookup therefore starts only after the notes result has
        /// been handled, whether or not a prize note was found.
        /// </summary>
        private void GetRoundVideo()
        {
            //GetGeneric_Notes - For VAST / Real Prize
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Notes", new List<Param> { new Param("Id"), new Param("Generic_Configuration_Table_Id", 75), new Param("Parent_Id", sd_CurrentSurvey.Id) }, (IAsyncResult res) =>
            {
                List<GenericNotes> vList = dataManager.DataAccess.GetList<GenericNotes>(res, true, null);

                // An absent or empty note list leaves the placeholder texts and moves straight on
                // to the link lookup.
                if (vList != null && vList.Count > 0)
                {
                    string s_VirtualAward = vList[0].Note;
                    if (!string.IsNullOrWhiteSpace(s_VirtualAward))
                    {
                        // The note holds the title and the prize separated by ";". Fewer than two
                        // parts keeps the placeholders, and any parts after the second are
                        // ignored.
                        string[] sa_Prizes = s_VirtualAward.Split(new string[] { ";" }, StringSplitOptions.None);

                        if (sa_Prizes.ToList().Count > 1)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                lbl_TournamentPrizeTitle.Text = sa_Prizes[0];
                                lbl_TournamentPrize.Text = sa_Prizes[1];

                                //Manipulate the title by predicting the amount of chars enter xThreshold, reduce by y
                                //xThreshold / yreduce MEANS we currently just fit the title in
                                Double xThreshold = 35;
                                // The character count treated as fitting at the starting size: 35,
                                // or 25 on small screens.
                                if (smallScreen)
                                {
                                    xThreshold = 25;
                                }

                                Double yreduce = 0;
                                if (lbl_TournamentPrize.Text.Length > xThreshold)
                                {
                                    // Reduces the size by 3 points per rounded multiple of the
                                    // threshold. At 28 pt, 80 characters gives 80 / 35 = 2.29,
                                    // rounded to 2, a reduction of 6, so 22 pt. 150 characters
                                    // gives 4.29, rounded to 4, a reduction of 12, which falls to
                                    // the 10 pt branch. On a small screen 40 characters gives 1.6,
                                    // rounded to 2, so 25 - 6 = 19 pt.
                                    yreduce = Math.Round(lbl_TournamentPrize.Text.Length / xThreshold);

                                    //Ratio wise -> for every 1 (overextend) we need to decrement by 3
                                    yreduce = yreduce * 3;
                                }
                                if (lbl_TournamentPrize.Text.Length > xThreshold)
                                {
                                    //The string is too large, we need to reduce the size it
                                    //We don't want super small, so we add some parameters
                                    if (yreduce < 12)
                                    {
                                        lbl_TournamentPrize.FontSize = lbl_TournamentPrize.FontSize - yreduce;
                                    }
                                    else
                                    {
                                        // A reduction of 12 points or more is replaced by a fixed
                                        // size of 10.
                                        lbl_TournamentPrize.FontSize = 10;
                                    }
                                }
                                
                            });
                        }
                    }
                }


                //GetGeneric_Link - For Round / Episode Media
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param> { new Param("Object_Id", ss_CurrentRound != null ? ss_CurrentRound.Id : sd_CurrentSurvey.Id), new Param("Object_Generic_Configuration_Table_Id", 118) /* Survey Section */, new Param("Generic_Configuration_Key_Id", 1082), new Param("Link_Generic_Configuration_Table_Id", 122) /* Survey Media */ }, GetRoundProductMedia);
            });
        }

        /// <summary>
        /// Callback of the link lookup. It picks the media id for the second URL and the configured
        /// id for the first. Then, on the main thread, it hides the loader and enables Start; until
        /// this runs, Start cannot be tapped.
        /// </summary>
        private void GetRoundProductMedia(IAsyncResult res)
        {
            try
            {
                List<GenericLink> vList = dataManager.DataAccess.GetList<GenericLink>(res, true, null);

                if (vList != null && vList.Count > 0)
                {
                    // When several links come back, the last one's Link_Id is used.
                    int videoId = vList.Last().Link_Id;

                    s_SecondURL = "https://media.example/AzureMedia.ashx?id=" + videoId + "&ams=direct";
                }
                else
                {
                    // With no links a fixed fallback media id is used, so Start can still be
                    // enabled.
                    s_SecondURL = "https://media.example/AzureMedia.ashx?id=92829&ams=direct"; //Backup default
                }

                // The first URL comes from the first entry in the user's multi-level configuration
                // with key id 1132, using its Value as the media id. A fixed fallback id is used
                // when no such entry exists.
                Generic_Configuration vGenConfig = dataManager.MultiUser.GenericConfigMultiLevel.Where(f => f.Generic_Configuration_Key_Id == 1132).FirstOrDefault();
                if (vGenConfig != null)
                {
                    s_FirstURL = "https://media.example/AzureMedia.ashx?id=" + vGenConfig.Value + "&ams=direct";
                }else
                {
                    s_FirstURL = "https://media.example/AzureMedia.ashx?id=91899&ams=direct"; //Backup default
                }

                

                // The UI changes are posted to the main thread because this runs as a server
                // callback.
                Device.BeginInvokeOnMainThread(() => {
                    ai_Loader.IsVisible = false;

                    btn_Start.IsEnabled = true;
                });
            }catch
            {
                // An exception while reading the result or building the URLs ends the method here.
                // The main-thread step never runs, so this method neither hides the loader nor
                // enables Start.
                return;
            }
        }

        /// <summary>
        /// Re-weights the page rows by orientation. Portrait (width &lt; height) uses 3:3:2 stars
        /// with an 80-unit button row. Landscape shrinks the description row to 1 star and the
        /// button row to 50, and tightens the caption margins.
        /// </summary>
        protected override void OnSizeAllocated(Double width, Double height)
        {
            base.OnSizeAllocated(width, height);

            // Exceptions from the row and margin updates are caught and discarded.
            try { 
            if(width < height)
            {
                g_main.RowDefinitions[0].Height = new GridLength(3, GridUnitType.Star);
                g_main.RowDefinitions[1].Height = new GridLength(3, GridUnitType.Star);
                g_main.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
                g_main.RowDefinitions[3].Height = new GridLength(80, GridUnitType.Absolute);
                lbl_RoundCloses.Margin = new Thickness(0, 20, 0, 10);
            }
            else
            {
                g_main.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                g_main.RowDefinitions[1].Height = new GridLength(3, GridUnitType.Star);
                g_main.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
                g_main.RowDefinitions[3].Height = new GridLength(50, GridUnitType.Absolute);
                lbl_RoundCloses.Margin = new Thickness(0, 10, 0, 5);
            }
            }
            catch(Exception error)
            {
                error.ToString();
            }
        }

        /// <summary>
        /// If the scroller is at least as tall as the label, all the text fits and the scroll bar
        /// returns to default visibility. Otherwise the white arrows are added in column 1 and
        /// moved behind the scroller. It runs on every height change of either element, so it can
        /// run several times per layout.
        /// </summary>
        void DescriptionScrollCheck()
        {
            if (descriptionScroller.Height >= lbl_SurveyDesc.Height)
            {
                descriptionScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Default;
            }
            else
            {
                descriptionGrid.Children.Add(descriptionScrollIndicators, 1, 0);
                descriptionGrid.LowerChild(descriptionScrollIndicators);
            }
        }

        /// <summary>
        /// Same check for the prize panel, but the black arrows go in the scroller's own cell and
        /// are raised above it.
        /// </summary>
        void VoucherDescriptionScrollCheck()
        {
            if (scrollVoucher.Height >= g_Voucher.Height)
            {
                scrollVoucher.VerticalScrollBarVisibility = ScrollBarVisibility.Default;
            }
            else
            {
                voucherGrid.Children.Add(voucherScrollIndicators, 0, 0);
                voucherGrid.RaiseChild(voucherScrollIndicators);
            }
        }
    }
}

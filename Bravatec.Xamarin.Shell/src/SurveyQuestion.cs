/*
 * Builds and runs one page of a survey that shows a single question. The constructor lays out a
 * banner, the section title, the question text and an answer control chosen from the question's
 * type id, and fills that control from any answer already stored. Taps, text edits, slider moves
 * and the two-choice buttons update this page's selection fields and switch the submit button on
 * or off through AllowSubmit and CancelSubmit. Btn_Submit_Clicked turns the control's state into
 * one answer string, picks the next question from the dependency rules and display order held on
 * the shared SurveyInfo parent, and opens the next page or the completion page. It then calls
 * SubmitAnswer, which stores the answer through a remote procedure and updates the answer lists
 * that every page of the same survey run shares.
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
    /// Moving to another question builds a new instance instead of reloading this one, so all
    /// selection state held here lasts for one question only.
    /// </summary>
    public class SurveyQuestion : MenuContainerPage
    {
        DataManager DataManager;
        /// <summary>
        /// Shared by every page of one survey run. Btn_Back_Clicked and Btn_Submit_Clicked both
        /// change its i_questionnumber, which acts as the position pointer between pages.
        /// </summary>
        SurveyInfo ss_parent;
        /// <summary>
        /// The question shown here. The constructor may overwrite its QuestionTypeId when the type
        /// is 19, and every later switch reads the overwritten value.
        /// </summary>
        SurveyQuestionList sq;


        Button btn_Answer1;
        Button btn_Answer2;

        Button btn_Rating1;
        Button btn_Rating2;
        Button btn_Rating3;
        Button btn_Rating4;
        Button btn_Rating5;

        Editor e_freetype;
        Entry e_NumberFreeType;

        Surveys surveys;
        SurveyList sl_survey;

        Grid progressGrid;
        StackLayout sl_MCQ;

        Button btn_Next;
        Button btn_Back;
        Button btn_Submit;
        Button btn_SaveQuit;

        DatePickerExtended dp_datePicker;
        Slider s_scale;
        PickerExtended p_DropDown;

        /// <summary>
        /// Set to true only for question type 3. The tap handler reads it at tap time, so options
        /// toggle independently instead of replacing one another.
        /// </summary>
        bool b_MultiSelect;
        /// <summary>
        /// The slider position rounded to a whole number by the ValueChanged handler. Types 8 and 9
        /// submit this value, and it stays 0 until that handler runs.
        /// </summary>
        double d_SliderValue;
        /// <summary>
        /// The raw QuestionParameters string. It is split on ';' into the option list, or for type
        /// 19 it holds the lookup descriptor.
        /// </summary>
        string s_Answer;
        /// <summary>
        /// Lower bound for the slider, parsed from the options of types 8 and 9.
        /// </summary>
        int i_Slider_Min;
        /// <summary>
        /// Upper bound for the slider, parsed from the options of types 8 and 9.
        /// </summary>
        int i_Slider_Max;
        /// <summary>
        /// The most options a type 3 question may have selected. It comes from a leading "Max:n"
        /// option or else from the number of options.
        /// </summary>
        int i_MCQ_NumberOfAnswersAllowed;
        /// <summary>
        /// Kept in step with l_MCQ_Answers: each select adds one and each deselect removes one.
        /// </summary>
        int i_MCQ_NumberOfAnswersSelected;
        bool b_Answered;
        /// <summary>
        /// When true, a type 3 question can be submitted only with exactly
        /// i_MCQ_NumberOfAnswersAllowed selections. When false, any count above zero is enough.
        /// </summary>
        bool b_NumberedSelection;
        int i_DropDownSelectedAnswer;

        /// <summary>
        /// True when the first of the two choice buttons is selected. It defaults to false, so an
        /// untouched two-choice question submits the second wording.
        /// </summary>
        bool b_TrueYes;
        /// <summary>
        /// The displayed text of the chosen option for types 2, 4 and 12. It starts empty and is
        /// filled from a stored answer or from a tap.
        /// </summary>
        string SingleSelectedAnswer = "";
        /// <summary>
        /// Built by Btn_Submit_Clicked. The dependency matching and the storage callback in
        /// SubmitAnswer both read it afterwards.
        /// </summary>
        string SubmittedAnswer = "";
        int i_DisplayedQuestionNumber;

        SurveySectionList s_ssl;

        /// <summary>
        /// The option texts selected for type 3, in the order they were picked. They are joined
        /// with ';' on submit.
        /// </summary>
        public List<string> l_MCQ_Answers = new List<string>();
        /// <summary>
        /// Dependency rules in which another question depends on this one. Each rule holds the
        /// answer that triggers it, the alternative answers and the question to jump to.
        /// </summary>
        private List<SkippedAnswers> l_SkippedAnswers = new List<SkippedAnswers>();

        /// <summary>
        /// Maps a type 9 slider value to the descriptor text shown in place of the number.
        /// </summary>
        private List<KeyValuePair<int, string>> kvp_RatingDescriptions = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// Compared with the next question's section to decide whether a section intro page comes
        /// first.
        /// </summary>
        private int CurrentSectionId;

        /// <summary>
        /// One recognizer is attached to every option overlay. The handler works out which option
        /// was tapped from the sender's parent grid.
        /// </summary>
        private TapGestureRecognizer tap_MutliChoice = new TapGestureRecognizer();

        /// <summary>
        /// Stored answers passed from page to page. SubmitAnswer adds to this list or edits it in
        /// place, so later pages see the latest answers.
        /// </summary>
        private List<SurveyAnswers> l_ExistingAnswers = new List<SurveyAnswers>();

        HtmlView hv_QuestionText;
        Label lbl_QuestionText;
        /// <summary>
        /// Estimated height of the HTML question view. The entry and editor focus handlers restore
        /// it after they collapse the view.
        /// </summary>
        double i_HTMLHeight = 35;
        /// <summary>
        /// True when the description or the information starts with an html tag. It decides whether
        /// the answer controls go inside the scroll view or straight into the grid.
        /// </summary>
        bool ShowHTMLView;

        /// <summary>
        /// Holds the tapped score for type 30 as text. It stays empty until an icon is tapped.
        /// </summary>
        string NPSValue = "";

        /// <summary>
        /// Stands in as the create, amend and submit id whenever DataManager.MultiUser is null.
        /// </summary>
        int i_GuestUser = 1145975;

        /// <summary>
        /// Fields are assigned first because the event handlers, AllowSubmit and the answer switch
        /// below all read them. QuestionParameters must not be null, since it is split without a
        /// check. The layout size comes from Application.Current.MainPage, which must already be
        /// measured.
        /// </summary>
        public SurveyQuestion(DataManager dataManager, SurveyInfo parent, SurveyQuestionList question, Surveys s_survey, SurveyList sl, SurveySectionList ssl, List<SurveyAnswers> l_Ex_Answers) : base(false)
        {
            this.DataManager = dataManager;
            ss_parent = parent;
            sq = question;
            surveys = s_survey;
            sl_survey = sl;
            s_ssl = ssl;
            l_ExistingAnswers = l_Ex_Answers;

            CurrentSectionId = sq.SectionId;

            // The foreach loops in the switch below name their locals s_Answer too. Those locals
            // hide this field inside their loops.
            s_Answer = sq.QuestionParameters;

            i_DisplayedQuestionNumber = parent.i_questionnumber; // DisplayOrder


            // The navigation bar is shown only on iOS, and there without its back button.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == "iOS");
            NavigationPage.SetHasBackButton(this, false);

            if (this.DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = this.DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, false);
            Title = "";

            // Master grid to store all child grid's
            var masterGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, BackgroundColor = Color.White, Margin = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength (125, GridUnitType.Absolute) }, // Survey Banner
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }, // Survey Title
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }, // Question description
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }, // Question type
                    new RowDefinition { Height = new GridLength (40, GridUnitType.Absolute) }, // Mutli and back buttons
                    new RowDefinition { Height = new GridLength (5, GridUnitType.Absolute) }, // Gap for alert
                    new RowDefinition { Height = new GridLength (40, GridUnitType.Absolute) } // Save and close
                }
            };

            var bannerGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(125, GridUnitType.Absolute) } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) } },
                Padding = new Thickness(0, 0),
                Margin = new Thickness(0, 0),
                Children = {
                    new FFImageLoading.Forms.CachedImage { HeightRequest = 125, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, DownsampleToViewSize = true, Source = dataManager.Options.SurveyBanner },
                    new FontLabel { Text = HelperMethods.StripHtmlFromString(sl.Title), FontSize = 22, FontFamily = dataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, TextColor = dataManager.Options.SurveyBannerPrimaryText, Margin = new Thickness(0,0,0,0), HorizontalTextAlignment = TextAlignment.Center }
                }
            };

            masterGrid.Children.Add(bannerGrid);
            var SectionTitle = new FontLabel { Text = ssl.Title, TextColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 22 };

            var SectionTitleGrid = new Frame { Content = SectionTitle, Padding = new Thickness(10, 10, 10, 5), HasShadow = false, BackgroundColor = Color.Transparent };

            masterGrid.Children.Add(SectionTitleGrid, 0, 1);

            // Height estimate: 35 plus 20 for every 40 characters of text, with 30 extra
            // characters counted when Information is present. Example: a 100-character description
            // and 50-character information give 180 characters, 180/40 = 4.5 lines, and 35 + 90 =
            // 125. That height is then capped at half the screen less 100.
            i_HTMLHeight = 35;

            double i_HTMLCharLength = 0;
            double i_HTMLLineLength = 40;

            if (sq.QuestionDescription != null)
            {
                i_HTMLCharLength = sq.QuestionDescription.ConvertUnicode().Length;
            }

            if (sq.Information != null)
            {
                i_HTMLCharLength = i_HTMLCharLength + 30;
                i_HTMLCharLength = i_HTMLCharLength + sq.Information.ConvertUnicode().Length;
            }

            // The division is done on doubles, so part lines count. For 60 characters the result
            // is 35 + 1.5 * 20 = 65.
            i_HTMLHeight = i_HTMLHeight + ((i_HTMLCharLength / i_HTMLLineLength) * 20);

            var i_ScreenHeight = Application.Current.MainPage.Height;

            // Example: an 800-high page caps the height at 300, so 125 stays as it is; a 400-high
            // page caps it at 100.
            if (i_HTMLHeight > ((i_ScreenHeight / 2) - 100))
            {
                i_HTMLHeight = ((i_ScreenHeight / 2) - 100);
            }

            ShowHTMLView = false;
            // && binds tighter than ||, so either field starting with "<html>" in any letter case
            // selects the HTML view.
            if (sq.QuestionDescription != null && sq.QuestionDescription.ToLower().StartsWith("<html>", StringComparison.Ordinal) || sq.Information != null && sq.Information.ToLower().StartsWith("<html>", StringComparison.Ordinal))
            {
                ShowHTMLView = true;
                // The description and information go into separate divs with a line break between
                // them. Only the description passes through ConvertUnicode here.
                hv_QuestionText = new HtmlView() { Text = "<div>" + sq.QuestionDescription.ConvertUnicode() + "</div>" + "<br />" + "<div>" + sq.Information + "</div>", HeightRequest = i_HTMLHeight, Margin = new Thickness(0, 0, 0, 10) };
                masterGrid.Children.Add(hv_QuestionText, 0, 2);
            }
            else
            {

                // Plain path: two labels stacked, with the description in the regular font and the
                // instructions smaller in the light font.
                var lbl_Description = new Label { Text = sq.QuestionDescription.ConvertUnicode(), TextColor = this.DataManager.Options.DarkText, FontSize = 16 };
                lbl_Description.Margin = new Thickness(10, 5);
                lbl_Description.FontFamily = dataManager.Options.TextFamily;
                var lbl_Instruction = new Label { Text = sq.Information.ConvertUnicode(), TextColor = this.DataManager.Options.DarkText, FontSize = 14 };
                lbl_Instruction.Margin = new Thickness(10, 5);
                lbl_Instruction.FontFamily = dataManager.Options.TextFamilyLight;

                var stackLblText = new StackLayout
                {
                    Children = {
                    lbl_Description,
                    lbl_Instruction
                }
                };

                masterGrid.Children.Add(stackLblText, 0, 2);
            }

            // Holds the option lists. When the HTML view is shown it also holds the other answer
            // controls, so they share row 3 under the scrollable text.
            var sc_Question = new ScrollView();




            sl_MCQ = new StackLayout { Orientation = StackOrientation.Vertical };

            // Both buttons start white. Their background colour doubles as the selection state,
            // and TrueYes_Clicked and FalseNo_Clicked test it.
            btn_Answer1 = new Button { HeightRequest = 45, FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, CornerRadius = 0, BorderWidth = 2, BorderColor = this.DataManager.Options.SurveyButtonBackground };
            btn_Answer2 = new Button { HeightRequest = 45, FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, CornerRadius = 0, BorderWidth = 2, BorderColor = this.DataManager.Options.SurveyButtonBackground };

            btn_Answer1.Clicked += TrueYes_Clicked;
            btn_Answer2.Clicked += FalseNo_Clicked;

            var TrueFalseGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0, 0, 0, 10),
                Margin = new Thickness(10, 0),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }

                },
                Children = {
                    { btn_Answer1, 0, 0 },
                    { btn_Answer2, 1, 0 },

                }
            };

            // The hint is real Text and not a placeholder. The Focused handler clears it, and
            // Btn_Submit_Clicked removes it from the answer.
            e_freetype = new Editor { TextColor = this.DataManager.Options.DarkText, BackgroundColor = this.DataManager.Options.iOSEditorBackground, Keyboard = Keyboard.Default, Text = "Type here...", Margin = new Thickness(10, 0) };

            // While the editor has focus the HTML view shrinks to zero height. Unfocused restores
            // it to i_HTMLHeight.
            e_freetype.Focused += (sender, e) =>
            {
                if (hv_QuestionText != null)
                {
                    hv_QuestionText.HeightRequest = 0;
                }

                if (e_freetype.Text == "Type here...")
                {
                    e_freetype.Text = "";
                }
            };

            e_freetype.Unfocused += (sender, e) =>
            {
                if (hv_QuestionText != null)
                {
                    hv_QuestionText.HeightRequest = i_HTMLHeight;
                }
            };

            // Any edit, including deleting all the text, enables submit. The rest of the handler
            // enforces a character limit when QuestionParameters contains "Max".
            e_freetype.TextChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(AllowSubmit);

                //now i need to check for the max entry
                if (!string.IsNullOrWhiteSpace(sq.QuestionParameters) && sq.QuestionParameters.Contains("Max"))
                {
                    // Example: "Max:200;" splits into "Max" and "200;". Dropping the last
                    // character leaves "200", which parses to a limit of 200.
                    var s_Parms = sq.QuestionParameters.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    if (s_Parms.Count > 1)
                    {
                        if (s_Parms[1].Length > 1)
                        {
                            int i_QParam = 0;
                            // If the trimmed text does not parse, i_QParam stays 0 and the ';'
                            // branch below tries again.
                            int.TryParse(s_Parms[1].Substring(0, s_Parms[1].Length - 1), out i_QParam);

                            if (i_QParam > 0)
                            {
                                if (e_freetype.Text.Length > i_QParam)
                                {
                                    // Setting Text raises TextChanged again. On that pass the
                                    // length equals the limit, so the alert is not shown a second
                                    // time.
                                    e_freetype.Text = e_freetype.Text.Substring(0, i_QParam);

                                    this.DisplayAlert("Warning!", "You have hit the max character length", "OK");
                                }
                            }
                            else
                            {
                                if (s_Parms[1].Contains(";"))
                                {
                                    // Example: "Max:200;x" leaves "200;" after trimming, which
                                    // does not parse. Splitting on ';' gives "200" and the limit
                                    // becomes 200.
                                    var s_Opts = s_Parms[1].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                                    int i_Opts = 0;

                                    int.TryParse(s_Opts[0], out i_Opts);

                                    if (i_Opts > 0)
                                    {
                                        if (e_freetype.Text.Length > i_Opts)
                                        {
                                            e_freetype.Text = e_freetype.Text.Substring(0, i_Opts);

                                            this.DisplayAlert("Warning!", "You have hit the max character length", "OK");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // The numeric entry uses a real Placeholder, so it has no hint text to clear on focus.
            e_NumberFreeType = new Entry { TextColor = this.DataManager.Options.DarkText, BackgroundColor = this.DataManager.Options.iOSEditorBackground, Keyboard = Keyboard.Numeric, HeightRequest = 40, VerticalOptions = LayoutOptions.Start, Placeholder = "Type here...", PlaceholderColor = this.DataManager.Options.DarkText, Margin = new Thickness(10, 0) };

            e_NumberFreeType.Focused += (sender, e) =>
            {
                if (hv_QuestionText != null)
                {
                    hv_QuestionText.HeightRequest = 0;
                }
            };

            e_NumberFreeType.Unfocused += (sender, e) =>
            {
                if (hv_QuestionText != null)
                {
                    hv_QuestionText.HeightRequest = i_HTMLHeight;
                }
            };

            e_NumberFreeType.TextChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(AllowSubmit);
            };

            var stackSlider = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, Padding = 20 };

            var lbl_scale = new Label { Text = "Slide to select value", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = this.DataManager.Options.SecondaryTextSize, TextColor = this.DataManager.Options.DarkText };
            s_scale = new Slider { Value = 0, MaximumTrackColor = Color.Gray, MinimumTrackColor = Color.Black };

            // The update is queued on the main thread. It rounds the value, writes the label and
            // enables submit. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            s_scale.ValueChanged += (object sender, ValueChangedEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    d_SliderValue = Math.Round(s_scale.Value);

                    if (sq.QuestionTypeId == 9)
                    {
                        // If no descriptor has that key, FirstOrDefault returns a default pair
                        // with a null Value and the label falls back to the number.
                        var v = kvp_RatingDescriptions.FirstOrDefault(f => f.Key == d_SliderValue);

                        if (v.Value != null)
                        {
                            lbl_scale.Text = v.Value;
                        }
                        else
                        {
                            lbl_scale.Text = d_SliderValue.ToString();
                        }
                    }
                    else
                    {
                        lbl_scale.Text = d_SliderValue.ToString();
                    }

                    AllowSubmit();
                });
            };

            stackSlider.Children.Add(lbl_scale);
            stackSlider.Children.Add(s_scale);

            // On Android the picker gets the survey button colour. Any change of selection enables
            // submit.
            p_DropDown = new PickerExtended { HeightRequest = 40, Title = "Select", Margin = new Thickness(10, 0) };

            if (Device.RuntimePlatform == "Android")
            {
                p_DropDown.BackgroundColor = DataManager.Options.SurveyButtonBackground;
            }

            var pickerDropDown = new StackLayout();
            var l_DropDown = new List<string>();

            p_DropDown.SelectedIndexChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AllowSubmit();
                });
            };

            // Five equal columns, one per rating button 1 to 5. A second row and a sixth column
            // are added to the grid further down.
            var NPS_3Grid = new Grid
            {
                Padding = 20,
                ColumnSpacing = 5,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = {
                            new RowDefinition { Height = new GridLength (50, GridUnitType.Absolute) }
                }
            };

            btn_Rating1 = new Button { Text = "1", BorderWidth = 2, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, BorderColor = this.DataManager.Options.SurveyButtonBackground };
            btn_Rating2 = new Button { Text = "2", BorderWidth = 2, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, BorderColor = this.DataManager.Options.SurveyButtonBackground };
            btn_Rating3 = new Button { Text = "3", BorderWidth = 2, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, BorderColor = this.DataManager.Options.SurveyButtonBackground };
            btn_Rating4 = new Button { Text = "4", BorderWidth = 2, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, BorderColor = this.DataManager.Options.SurveyButtonBackground };
            btn_Rating5 = new Button { Text = "5", BorderWidth = 2, BackgroundColor = Color.White, TextColor = this.DataManager.Options.SurveyButtonBackground, BorderColor = this.DataManager.Options.SurveyButtonBackground };

            // All five buttons share one handler, which highlights whichever button was pressed.
            btn_Rating1.Clicked += Rating_Clicked;
            btn_Rating2.Clicked += Rating_Clicked;
            btn_Rating3.Clicked += Rating_Clicked;
            btn_Rating4.Clicked += Rating_Clicked;
            btn_Rating5.Clicked += Rating_Clicked;

            NPS_3Grid.Children.Add(btn_Rating1, 0, 0);
            NPS_3Grid.Children.Add(btn_Rating2, 1, 0);
            NPS_3Grid.Children.Add(btn_Rating3, 2, 0);
            NPS_3Grid.Children.Add(btn_Rating4, 3, 0);
            NPS_3Grid.Children.Add(btn_Rating5, 4, 0);

            var NPS_ChooseDate = new Grid { Padding = 10, VerticalOptions = LayoutOptions.Start };

            NPS_3Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            NPS_3Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The picker shows the month name, day and year without a comma. Btn_Submit_Clicked
            // stores the date with a comma after the day.
            dp_datePicker = new DatePickerExtended { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Format = "MMMM dd yyyy" };

            if (Device.RuntimePlatform == "Android")
            {
                dp_datePicker.BackgroundColor = DataManager.Options.ButtonBackground;
            }

            NPS_ChooseDate.Children.Add(dp_datePicker, 0, 0);
            dp_datePicker.DateSelected += (s, e) =>
            {
            };

            btn_Submit = new Button { CornerRadius = 0, BorderWidth = 2, FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.SecondaryTextSize, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, HeightRequest = 45, BorderColor = Color.Transparent };

            // A Mandatory value of "False" gives a "Next" button that starts enabled. Any other
            // value gives "Submit", disabled until AllowSubmit runs. Btn_Submit_Clicked and
            // OnBackButtonPressed both depend on this text.
            btn_Submit.Text = sq.Mandatory == "False" ? "Next" : "Submit";
            btn_Submit.Clicked += Btn_Submit_Clicked;

            if (btn_Submit.Text != "Next")
            {
                btn_Submit.IsEnabled = false;
            }

            var BackSubmitGrid = new Grid
            {
                Margin = new Thickness(10, 5),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Back sits left of Submit in row 4 of the master grid.
            btn_Back = new Button
            {
                CornerRadius = 0,
                BorderWidth = 2,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.SecondaryTextSize,
                Text = "Back",
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                HeightRequest = 45,
                BorderColor = Color.Transparent,
            };

            btn_Back.Clicked += Btn_Back_Clicked;

            BackSubmitGrid.Children.Add(btn_Back, 0, 0);
            BackSubmitGrid.Children.Add(btn_Submit, 1, 0);
            masterGrid.Children.Add(BackSubmitGrid, 0, 4);


            // When the HTML view is shown the scroll view takes row 3 here, and several cases
            // below then put their control inside it instead of in the grid.
            if (sq.QuestionTypeId != 1 || sq.QuestionTypeId != 4 || sq.QuestionTypeId != 6)
            {
                if (ShowHTMLView)
                {
                    masterGrid.Children.Add(sc_Question, 0, 3);
                } 
            }


            var l_Answer = new List<string>();
            this.SubmittedAnswer = "";

            btn_SaveQuit = new Button { CornerRadius = 0, BorderWidth = 2, FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.SecondaryTextSize, Text = "Save and Quit", BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, HeightRequest = 45, BorderColor = Color.Transparent, Margin = new Thickness(10, 0) };
            masterGrid.Children.Add(btn_SaveQuit, 0, 6);

            // Save and Quit asks for confirmation, then reuses Btn_Submit_Clicked with this button
            // as sender. Its text makes is_SaveAndQuit true, so the handler pops to root instead
            // of opening the next page.
            btn_SaveQuit.Clicked += async (sender, e) =>
            {
                var save_ans = await this.DisplayAlert("Save and Quit", "This will save your progress and quit to the main menu, click ok to proceed or cancel to stay on the survey", "OK", "CANCEL");

                if (save_ans)
                {
                    Btn_Submit_Clicked(btn_SaveQuit, null);

                    // On WPF and UWP the main page is also replaced with a new NavigationPage
                    // wrapping Menu.Instance.
                    if (Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.UWP)
                    {
                        Application.Current.MainPage = new NavigationPage(Bravatec.Xamarin.Forms.Menu.Menu.Instance);
                    }
                }
            };

            // Set while a type 19 lookup call is outstanding. Each callback sets it back to false.
            bool b_ParamsCalling = false;

            if (sq.QuestionTypeId != 19)
            {
                // Example: "Red;Green;Blue;" gives three options. Empty pieces are dropped, so a
                // trailing ';' adds nothing.
                l_Answer = s_Answer.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            else
            {
                // Type 19 holds the real type and a lookup name. For example "4:GetSites" splits
                // into "4" and "GetSites", the question becomes type 4, and the sites are fetched.
                // The first piece must parse as an int.
                var l_Params = s_Answer.Split(new char[] { ':', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                var s_Param = l_Params.Last();
                sq.QuestionTypeId = Convert.ToInt32(l_Params.First());

                b_ParamsCalling = true;

                switch (s_Param)
                {
                    // The callback stores the sites on DataManager.l_Sites and refills l_Answer
                    // with their names in name order. The cast needs DataManager.MultiUser to be
                    // set.
                    case "GetSites":
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param> {
                            new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)
                        }, ar =>
                        {
                            DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(ar, true);

                            l_Answer.Clear();

                            foreach (Site_View s in DataManager.l_Sites.OrderBy(o => o.SiteName))
                            {
                                l_Answer.Add(s.SiteName);
                            }

                            b_ParamsCalling = false;
                        });
                        break;
                    case "GetMultiUsers":
                        // Lists the active users for the current user's MultiId and SiteId. Each
                        // option reads "first name, space, surname", sorted by first name.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param> {
                            new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId),
                            new Param("Active", 1),
                            new Param("SiteId", ((MultiUser)DataManager.MultiUser).SiteId)
                        }, ar =>
                        {
                            var list = DataManager.DataAccess.GetList<MultiUser>(ar, true);

                            l_Answer.Clear();

                            foreach (MultiUser multi in list.OrderBy(o => o.Firstname))
                            {
                                l_Answer.Add(multi.Firstname + " " + multi.Surname);
                            }

                            b_ParamsCalling = false;
                        });
                        break;
                    case "GetPositionsUsedAtMulti":
                        // Lists the active positions for the current MultiId. Each option is a
                        // position description, sorted by description.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param> {
                            new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId),
                            new Param("Active", 1)
                        }, ar =>
                        {
                            var list = DataManager.DataAccess.GetList<Position>(ar, true);

                            l_Answer.Clear();

                            foreach (Position p in list.OrderBy(o => o.Description))
                            {
                                l_Answer.Add(p.Description);
                            }

                            b_ParamsCalling = false;
                        });
                        break;
                }
            }

            // Skip rules are built for every type except 12. Each question to draw whose
            // Dependancy_Id equals this question's id becomes one rule.
            l_SkippedAnswers.Clear();

            if (sq.QuestionTypeId != 12)
            {
                foreach (SurveyQuestionList i_skip in parent.l_SurveyQuestionToDraw)
                {
                    if (i_skip.Dependancy_Id.HasValue)
                    {
                        if (i_skip.Dependancy_Id == sq.Id)
                        {
                            // AlternativeDependancies is copied with ToList, so later matching can
                            // test the submitted answer against every accepted value.
                            l_SkippedAnswers.Add(new SkippedAnswers { QuestionId = (int)i_skip.Dependancy_Id, ChosenAnswer = i_skip.Dependancy_Value, SkippedQuestionId = i_skip.Id, OtherAnswers = i_skip.AlternativeDependancies.ToList() });
                        }
                    }
                }
            }

            SurveyAnswers sa = null;
            if (l_ExistingAnswers != null)
            {
                // If several stored answers match the assignment and question, the last one in the
                // list is used to fill the control.
                sa = l_ExistingAnswers.LastOrDefault(l => l.SurveyAssignId == sl_survey.SurveyAssignId && l.SurveyQuestionId == sq.Id);
            }

            switch (sq.QuestionTypeId)
            {
                // Types 1 and 11 use the multi-line editor. A stored answer replaces the hint
                // text.
                case 1:
                case 11:
                    masterGrid.Children.Add(e_freetype, 0, 3);

                    if (sa != null)
                    {
                        e_freetype.Text = sa.Answer;
                    }
                    break;
                case 4:
                case 2:
                case 12:
                    // Single choice: a stored answer enables submit and becomes the current
                    // selection. Without one, submit starts disabled.
                    string sa_ans = sa != null ? sa.Answer : null;

                    if (sa_ans != null)
                    {
                        AllowSubmit();
                        SingleSelectedAnswer = sa_ans;
                    }
                    else
                    {
                        CancelSubmit();
                    }

                    foreach (string s_Answer in l_Answer)
                    {
                        // Creates a grid with a boarder, this acts as the standard styling for all the answer buttons
                        var btn_MultiBorderWrapper = new Grid
                        {
                            BackgroundColor = this.DataManager.Options.SurveyButtonBackground,
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            Padding = 2,
                            Margin = new Thickness(10, 0),
                        };

                        // This text replaces the normal answer buttons so that i can gain more control over the colours and paddings etc
                        var s_AnswerText = new Label
                        {
                            TextColor = sa_ans != null && sa_ans == s_Answer ? Color.White : this.DataManager.Options.SurveyButtonBackground,
                            BackgroundColor = sa_ans != null && sa_ans == s_Answer ? this.DataManager.Options.SurveyButtonBackground : Color.White,
                            FontFamily = this.DataManager.Options.TextFamily,
                            FontSize = this.DataManager.Options.LargeTextSize,
                            Text = s_Answer.ConvertUnicode(),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                        };

                        // Used to invoke the multi button answer type
                        var s_AnswerWrap = new BoxView
                        {
                            BackgroundColor = Color.Transparent,
                            GestureRecognizers =
                            {
                                tap_MutliChoice
                            }
                        };

                        // The label goes in first and the transparent BoxView second, so the
                        // BoxView sits on top and takes the taps. The grid's 2-unit padding in the
                        // button colour shows as a border.
                        btn_MultiBorderWrapper.Children.Add(s_AnswerText);
                        btn_MultiBorderWrapper.Children.Add(s_AnswerWrap);

                        sl_MCQ.Children.Add(btn_MultiBorderWrapper);

                        // Some questions are weighted where they will have a 0-1 or something
                        if (s_Answer.Contains("~"))
                        {
                            if (sq.QuestionTypeId == 12)
                            {
                                s_AnswerText.Text = s_Answer.Substring(s_Answer.IndexOf("~", StringComparison.Ordinal) + 1);
                            }
                            else
                            {
                                s_AnswerText.Text = s_Answer.Substring(0, s_Answer.IndexOf("~", StringComparison.Ordinal)).ConvertUnicode();
                            }

                            // The highlight is worked out again against the trimmed text. A stored
                            // answer must therefore equal the displayed text, which is also what a
                            // tap stores.
                            s_AnswerText.TextColor = (sa_ans != null && sa_ans == s_AnswerText.Text) ? Color.White : this.DataManager.Options.SurveyButtonBackground;
                            s_AnswerText.BackgroundColor = (sa_ans != null && sa_ans == s_AnswerText.Text) ? this.DataManager.Options.SurveyButtonBackground : Color.White;
                        }
                    }

                    // Only one case runs, so the handler is subscribed to the shared recognizer
                    // once per page.
                    tap_MutliChoice.Tapped += Tap_MutliChoice_Tapped;

                    sc_Question.Content = sl_MCQ;

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(sc_Question, 0, 3);
                    }
                    break;
                case 3:
                    List<string> l_SA = null;

                    if (sa != null)
                    {
                        var s_Answer = sa.Answer;

                        if (s_Answer != null)
                        {
                            // A stored multi answer is ';' separated, matching how case 3 is
                            // joined on submit. For example "A;B;" gives A and B.
                            l_SA = s_Answer.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        }
                    }

                    // With a stored answer, submit starts enabled only when it holds at least two
                    // entries. One entry or none starts it disabled.
                    if (l_SA != null && l_SA.Count > 1)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }

                    if (l_SA != null)
                    {
                        foreach (string s in l_SA)
                        {
                            l_MCQ_Answers.Add(s);
                        }
                    }

                    // The count starts from the restored selections, so the cap and the numbered
                    // check include them.
                    i_MCQ_NumberOfAnswersSelected = l_MCQ_Answers.Count;

                    if (l_Answer[0].Contains("Max"))
                    {
                        // Example: options "Max:2;A;B;C" set the cap to 2 and remove the first
                        // option. Exactly two picks are then needed before submit is enabled.
                        i_MCQ_NumberOfAnswersAllowed = int.Parse(l_Answer[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        l_Answer.Remove(l_Answer[0]);
                        b_NumberedSelection = true;
                    }
                    else
                    {
                        // Without a Max option the cap is the number of options, so every option
                        // can be picked.
                        i_MCQ_NumberOfAnswersAllowed = l_Answer.Count();
                        b_NumberedSelection = false;
                    }

                    foreach (string s_Answer in l_Answer)
                    {
                        // Creates a grid with a boarder, this acts as the standard styling for all the answer buttons
                        var btn_MultiBorderWrapper = new Grid
                        {
                            BackgroundColor = this.DataManager.Options.SurveyButtonBackground,
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            Padding = 2,
                            Margin = new Thickness(10, 0),
                        };

                        // This text replaces the normal answer buttons so that i can gain more control over the colours and paddings etc
                        var s_AnswerText = new Label
                        {
                            TextColor = l_SA != null && l_SA.Contains(s_Answer) ? Color.White : this.DataManager.Options.SurveyButtonBackground,
                            BackgroundColor = l_SA != null && l_SA.Contains(s_Answer) ? this.DataManager.Options.SurveyButtonBackground : Color.White,
                            FontFamily = this.DataManager.Options.TextFamily,
                            FontSize = this.DataManager.Options.LargeTextSize,
                            Text = s_Answer,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                        };

                        // Used to invoke the multi button answer type
                        var s_AnswerWrap = new BoxView
                        {
                            BackgroundColor = Color.Transparent,
                            GestureRecognizers =
                            {
                                tap_MutliChoice
                            }
                        };

                        btn_MultiBorderWrapper.Children.Add(s_AnswerText);
                        btn_MultiBorderWrapper.Children.Add(s_AnswerWrap);

                        sl_MCQ.Children.Add(btn_MultiBorderWrapper);

                        // Some questions are weighted where they will have a 0-1 or something
                        if (s_Answer.Contains("~"))
                        {
                            // As for single choice, the weight after '~' is hidden and the
                            // highlight is checked against the trimmed text.
                            s_AnswerText.Text = s_Answer.Substring(0, s_Answer.IndexOf("~", StringComparison.Ordinal));
                            s_AnswerText.TextColor = (l_SA != null && l_SA.Contains(s_AnswerText.Text)) ? Color.White : this.DataManager.Options.SurveyButtonBackground;
                            s_AnswerText.BackgroundColor = (l_SA != null && l_SA.Contains(s_AnswerText.Text)) ? this.DataManager.Options.SurveyButtonBackground : Color.White;
                        }
                    }

                    tap_MutliChoice.Tapped += Tap_MutliChoice_Tapped;

                    sc_Question.Content = sl_MCQ;

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(sc_Question, 0, 3);
                    }

                    // Set after the buttons are built. The tap handler only reads it when a tap
                    // happens, so the order here does not matter.
                    b_MultiSelect = true;
                    break;
                case 5:
                    // Each of the first two options is reduced to the text after its last ':' and
                    // before any '~'. Example: "1:Yes~1" becomes "Yes".
                    btn_Answer1.Text = l_Answer[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                    if (btn_Answer1.Text.Contains("~"))
                    {
                        btn_Answer1.Text = btn_Answer1.Text.Substring(0, btn_Answer1.Text.IndexOf("~", StringComparison.Ordinal));
                    }

                    btn_Answer2.Text = l_Answer[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                    if (btn_Answer2.Text.Contains("~"))
                    {
                        btn_Answer2.Text = btn_Answer2.Text.Substring(0, btn_Answer2.Text.IndexOf("~", StringComparison.Ordinal));
                    }

                    // A stored answer equal to the first button's text selects it and sets
                    // b_TrueYes. Any other stored value selects the second button. Either way
                    // submit reads "Next" and is enabled.
                    if (sa != null)
                    {
                        if (sa.Answer == btn_Answer1.Text)
                        {
                            this.b_TrueYes = true;
                            this.btn_Answer1.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                            this.btn_Answer1.TextColor = Color.White;
                        }
                        else
                        {
                            this.btn_Answer2.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                            this.btn_Answer2.TextColor = Color.White;
                        }

                        btn_Submit.Text = "Next";
                        btn_Submit.IsEnabled = true;
                    }

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(TrueFalseGrid, 0, 3);
                    }
                    else
                    {
                        sc_Question.Content = TrueFalseGrid;
                    }
                    break;
                // Type 6 uses the numeric entry. A stored answer is put back as its text.
                case 6:
                    masterGrid.Children.Add(e_NumberFreeType, 0, 3);

                    if (sa != null)
                    {
                        e_NumberFreeType.Text = sa.Answer;
                    }
                    break;
                // A date always has a value, so submit is enabled at once.
                case 7:
                    AllowSubmit();

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(NPS_ChooseDate, 0, 3);
                    }
                    else
                    {
                        sc_Question.Content = NPS_ChooseDate;
                    }

                    if (sa != null)
                    {
                        DateTime dt_Date = DateTime.Now;
                        // TryParse overwrites dt_Date even when it fails, leaving
                        // DateTime.MinValue instead of the current time.
                        DateTime.TryParse(sa.Answer, out dt_Date);

                        dp_datePicker.Date = dt_Date;
                    }

                    break;
                case 8:
                    try
                    {
                        // Example: "Min:0;Max:10" gives a range of 0 to 10. Any parse failure or
                        // missing option falls back to 1 to 10.
                        i_Slider_Min = int.Parse(l_Answer[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        i_Slider_Max = int.Parse(l_Answer[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                    }
                    catch
                    {
                        i_Slider_Min = 1;
                        i_Slider_Max = 10;
                    }

                    // Maximum is set before Minimum because Slider rejects a Minimum above its
                    // current Maximum, which defaults to 1.
                    s_scale.Maximum = i_Slider_Max;

                    // A minimum not below the maximum is reset to 1. Example: Min 10 with Max 5
                    // becomes 1 to 5.
                    if (i_Slider_Min >= i_Slider_Max)
                    {
                        i_Slider_Min = 1;
                    }

                    s_scale.Minimum = i_Slider_Min;

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(stackSlider, 0, 3);
                    }
                    else
                    {
                        sc_Question.Content = stackSlider;
                    }

                    if (sa != null)
                    {
                        double d_sa_ans = 0;
                        double.TryParse(sa.Answer, out d_sa_ans);
                        s_scale.Value = d_sa_ans;
                    }

                    break;
                case 9:
                    // Type 9 reverses the order: the first option is the maximum and the second
                    // the minimum. Example: "Max:5;Min:1" gives a range of 1 to 5.
                    i_Slider_Min = int.Parse(l_Answer[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                    i_Slider_Max = int.Parse(l_Answer[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());

                    // A maximum of 0 becomes 1, and a minimum not below the maximum becomes 0.
                    s_scale.Maximum = i_Slider_Max != 0 ? i_Slider_Max : 1;
                    s_scale.Minimum = i_Slider_Min < i_Slider_Max ? i_Slider_Min : 0;

                    if (!ShowHTMLView)
                    {
                        masterGrid.Children.Add(stackSlider, 0, 3);
                    }
                    else
                    {
                        sc_Question.Content = stackSlider;
                    }

                    // Every option after the first two whose first character parses above zero
                    // becomes a descriptor. Example: "1:Poor" maps 1 to "Poor". Only one character
                    // is read, so "10:Excellent" maps to key 1.
                    foreach (string s_Option in l_Answer)
                    {
                        if (s_Option != l_Answer[0] && s_Option != l_Answer[1])
                        {
                            int i_Val = 0;
                            int.TryParse(s_Option.Substring(0, 1), out i_Val);

                            if (i_Val > 0)
                            {
                                string s_desc = s_Option.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();

                                kvp_RatingDescriptions.Add(new KeyValuePair<int, string>(i_Val, s_desc));
                            }
                        }
                    }

                    // The stored answer is parsed as an int. A non-integer stored value leaves the
                    // slider at 0.
                    if (sa != null)
                    {
                        int i_sa_ans = 0;
                        int.TryParse(sa.Answer, out i_sa_ans);

                        s_scale.Value = i_sa_ans;
                    }

                    break;


                // Type 30 shows scores 1 to 10 as icons in two rows of five inside sl_Content, and
                // submits the tapped score.
                case 30:
                    var sl_Content = new StackLayout();

                    var sl_NPS = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Padding = 20, BackgroundColor = Color.White, Spacing = 5, ClassId = "NPS", HorizontalOptions = LayoutOptions.Center };

                    // Icon size is a fifth of the page width less 30, capped at 60. Example: width
                    // 360 gives 66, which is capped to 60; width 300 gives 54.
                    double d_NPSWidth = (Application.Current.MainPage.Width - 30) / 5;

                    double d_NPS_IconSize = d_NPSWidth < 60 ? d_NPSWidth : 60;

                    for (int i_NPSCounter = 1; i_NPSCounter <= 5; i_NPSCounter++)
                    {
                        // Each icon is a two-row grid with the image above and the number below.
                        // ClassId holds the score.
                        var g_NPSIcon = new Grid { BackgroundColor = Color.White, ClassId = i_NPSCounter.ToString(), Padding = 5 };

                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


                        var l_NPSIcon = new CachedImageExtended { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = d_NPS_IconSize, WidthRequest = d_NPS_IconSize };
                        l_NPSIcon.Source = $"https://assets.example/genericforumicons/Survey_NPS{i_NPSCounter}.png";

                        g_NPSIcon.Children.Add(l_NPSIcon);

                        var l_NPSNum = new Label { Text = i_NPSCounter.ToString(), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 20, TextColor = this.DataManager.Options.DarkText };

                        g_NPSIcon.Children.Add(l_NPSNum, 0, 1);

                        sl_NPS.Children.Add(g_NPSIcon);

                        // g_NPSIcon is declared inside the loop, so each command captures its own
                        // grid. A tap walks every "NPS" row in sl_Content, whitens and unbolds
                        // every other grid, and highlights the tapped one. It stores that grid's
                        // number in NPSValue and enables "Next".
                        TapGestureRecognizer NPSTap = new TapGestureRecognizer { Command = new Command(x =>
                        {
                            foreach (var v in sl_Content.Children.Where(w => w.ClassId == "NPS"))
                            {
                                foreach(var o in ((StackLayout)v).Children.Where(w => w is Grid))
                                {
                                    if (o != g_NPSIcon)
                                    {
                                        ((Grid)o).BackgroundColor = Color.White;
                                        ((Label)((Grid)o).Children.First(f => f is Label)).FontAttributes = FontAttributes.None;
                                    }
                                    else
                                    {
                                        ((Grid)o).BackgroundColor = DataManager.Options.PageBackground;

                                        var lbl_NPS = (Label)((Grid)o).Children.First(f => f is Label);
                                        lbl_NPS.FontAttributes = FontAttributes.Bold;

                                        NPSValue = lbl_NPS.Text;

                                        this.btn_Submit.Text = "Next";
                                        this.btn_Submit.IsEnabled = true;
                                    }
                                }
                            }
                        }) };


                        // Only the image carries the recognizer, so tapping the number label does
                        // not select the score.
                        l_NPSIcon.GestureRecognizers.Add(NPSTap);

                        // A stored answer only sets the highlight and bold text. NPSValue stays
                        // empty until an icon is tapped.
                        if (sa != null && sa.Answer != null)
                        {
                            l_NPSNum.FontAttributes = sa.Answer == l_NPSNum.Text ? FontAttributes.Bold : FontAttributes.None;
                            g_NPSIcon.BackgroundColor = sa.Answer == l_NPSNum.Text ? this.DataManager.Options.PageBackground : Color.White;
                        }
                    }

                    sl_Content.Children.Add(sl_NPS);



                    var sl_NPS2 = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Padding = 20, BackgroundColor = Color.White, Spacing = 5, ClassId = "NPS", HorizontalOptions = LayoutOptions.Center };

                    // The second row repeats the first for scores 6 to 10. Its handler walks both
                    // rows, so a tap here also clears a selection in the first row.
                    for (int i_NPSCounter = 6; i_NPSCounter <= 10; i_NPSCounter++)
                    {
                        var g_NPSIcon = new Grid { BackgroundColor = Color.White, ClassId = i_NPSCounter.ToString(), Padding = 5 };

                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        g_NPSIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


                        var l_NPSIcon = new CachedImageExtended { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = d_NPS_IconSize, WidthRequest = d_NPS_IconSize };
                        l_NPSIcon.Source = $"https://assets.example/genericforumicons/Survey_NPS{i_NPSCounter}.png";

                        g_NPSIcon.Children.Add(l_NPSIcon);

                        var l_NPSNum = new Label { Text = i_NPSCounter.ToString(), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 20, TextColor = this.DataManager.Options.DarkText };

                        g_NPSIcon.Children.Add(l_NPSNum, 0, 1);

                        sl_NPS2.Children.Add(g_NPSIcon);

                        TapGestureRecognizer NPSTap = new TapGestureRecognizer { Command = new Command(x =>
                           {
                               foreach (var v in sl_Content.Children.Where(w => w.ClassId == "NPS"))
                               {
                                   foreach (var o in ((StackLayout)v).Children.Where(w => w is Grid))
                                   {
                                       if (o != g_NPSIcon)
                                       {
                                           ((Grid)o).BackgroundColor = Color.White;
                                           ((Label)((Grid)o).Children.First(f => f is Label)).FontAttributes = FontAttributes.None;
                                       }
                                       else
                                       {
                                           ((Grid)o).BackgroundColor = DataManager.Options.PageBackground;

                                           var lbl_NPS = (Label)((Grid)o).Children.First(f => f is Label);
                                           lbl_NPS.FontAttributes = FontAttributes.Bold;

                                           NPSValue = lbl_NPS.Text;

                                           this.btn_Submit.Text = "Next";
                                           this.btn_Submit.IsEnabled = true;
                                       }
                                   }
                               }
                           }) };


                        l_NPSIcon.GestureRecognizers.Add(NPSTap);

                        if (sa != null && sa.Answer != null)
                        {
                            l_NPSNum.FontAttributes = sa.Answer == l_NPSNum.Text ? FontAttributes.Bold : FontAttributes.None;
                            g_NPSIcon.BackgroundColor = sa.Answer == l_NPSNum.Text ? this.DataManager.Options.PageBackground : Color.White;
                        }
                    }

                    // Both rows go into the scroll view in row 3, whether or not the HTML view is
                    // shown.
                    sl_Content.Children.Add(sl_NPS2);
                    sc_Question.Content = sl_Content;
                    masterGrid.Children.Add(sc_Question, 0, 3);
                    break;
                // Type 21 adds no answer control.
                case 21:
                    break;
                // Any type not listed falls back to the free-text editor.
                default:
                    masterGrid.Children.Add(e_freetype, 0, 3);
                    break;
            }

            Content = masterGrid;
        }

        void Btn_Back_Clicked(object sender, EventArgs e)
        {
            // The shared pointer is stepped back before the pop, so the parent's position matches
            // the page that becomes visible.
            ss_parent.i_questionnumber--;

            Navigation.PopAsync();
        }

        /// <summary>
        /// Runs for the submit button and, through Save and Quit, for that button too. The sender
        /// must be a Button. The handler builds SubmittedAnswer, records the questions it unlocks,
        /// then either jumps by a skip rule, moves to the next answerable question by display
        /// order, or finishes the survey. SubmitAnswer is called after navigation starts, and its
        /// call to the server is not awaited.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            var b = (Button)sender;

            // The sender's text is the only way Save and Quit is told apart from a normal submit.
            bool is_SaveAndQuit = b.Text == "Save and Quit";

            if (btn_Submit.Text == "Submit" || btn_Submit.Text == "Next")
            {
                switch (sq.QuestionTypeId)
                {
                    case 1: //FREETEXT
                    case 11:
                        // Every copy of the hint text is removed, so an untouched editor gives an
                        // empty answer.
                        SubmittedAnswer = e_freetype.Text != null ? e_freetype.Text.Replace("Type here...", "") : "";
                        break;
                    case 4:
                    case 2:
                    case 12: //MCQ
                        SubmittedAnswer = SingleSelectedAnswer != null ? SingleSelectedAnswer : "";
                        break;
                    case 3: //MCQ MULTIPLE
                        SubmittedAnswer = "";
                        // Example: selections A and B give "A;B;". The trailing ';' matches the
                        // split used when case 3 fills in a stored answer.
                        foreach (string s in l_MCQ_Answers)
                        {
                            SubmittedAnswer += s + ";";
                        }
                        break;
                    case 5: //TRUE FALSE
                        // If the first button reads "yes" in any case, the stored answer is "Yes"
                        // or "No". Otherwise it is "True" or "False", whatever the button labels
                        // say. Example: labels "Agree" and "Disagree" with the first chosen give
                        // "True".
                        if (btn_Answer1.Text.ToLower() == "yes")
                        {
                            this.SubmittedAnswer = this.SubmittedAnswer = !this.b_TrueYes ? "No" : "Yes";
                        }
                        else
                        {
                            this.SubmittedAnswer = this.SubmittedAnswer = !this.b_TrueYes ? "False" : "True";
                        }
                        break;
                    case 6: //NUMBER
                        SubmittedAnswer = e_NumberFreeType.Text != null ? e_NumberFreeType.Text.Replace("Type here...", "") : "";
                        break;
                    case 7: //CHOOSE DATE
                        // Stored as month name, two-digit day, a comma and four-digit year, in the
                        // current culture.
                        this.SubmittedAnswer = dp_datePicker.Date.ToString("MMMM dd, yyyy");
                        break;
                    case 8: //SLIDER
                        this.SubmittedAnswer = $"{d_SliderValue}";
                        break;
                    case 9: //SLIDER DESCRIPTORS
                        this.SubmittedAnswer = $"{d_SliderValue}";
                        break;
                    case 30:
                        SubmittedAnswer = NPSValue;
                        break;
                    default:
                        SubmittedAnswer = e_freetype.Text != null ? e_freetype.Text.Replace("Type here...", "") : "";
                        break;
                }

                // Save and Quit with an empty answer or "0", such as an untouched slider, returns
                // to the root without storing anything.
                if (is_SaveAndQuit)
                {
                    if (new string[] { "0", "" }.Contains(SubmittedAnswer))
                    {
                        Navigation.PopToRootAsync();
                        return;
                    }
                }

                // A mandatory question, marked by "1", with an empty answer also returns to the
                // root without storing or moving on.
                if (sq.Mandatory == "1" && SubmittedAnswer == "")
                {
                    Navigation.PopToRootAsync();
                    return;
                }
            }

            // Questions that depend on this one and whose trigger matches the answer, directly or
            // through an alternative, become answerable. Submitting again adds them again. The
            // lookups below use First and the first higher display order, so duplicates do not
            // change which question is chosen.
            var l_aq = ss_parent.l_SurveyQuestionToDraw.Where(w => w.Dependancy_Id.HasValue && w.Dependancy_Id.Value == sq.Id
                && (w.Dependancy_Value == this.SubmittedAnswer || w.AlternativeDependancies.Contains(this.SubmittedAnswer))).ToList();
            ss_parent.l_AnswerableQuestions.AddRange(l_aq);

            // The parent's pointer is compared with the number of questions to decide whether any
            // question can still follow.
            if (ss_parent.l_SurveyQuestionToDraw.Count > ss_parent.i_questionnumber) //This is the question number not the display order
            {
                if (l_SkippedAnswers.Count > 0)
                {
                    int i_Val = 0;

                    // Skip rules use the same match as the lookup above, so a matching rule's
                    // target was just added to l_AnswerableQuestions and First finds it.
                    var Skipped = l_SkippedAnswers.FirstOrDefault(f => f.QuestionId == sq.Id && (f.ChosenAnswer == SubmittedAnswer || f.OtherAnswers.Contains(this.SubmittedAnswer)));

                    if(Skipped != null)
                    {
                        i_Val = Skipped.SkippedQuestionId;

                        var sq_SkipNext = ss_parent.l_AnswerableQuestions.First(f => f.Id == i_Val);
                        SurveySectionList ssl = ss_parent.l_SurveySectionsToDraw.Single(s => s.Id == sq_SkipNext.SectionId);

                        // The pointer jumps to the target's display order, so the ordinal search
                        // on the next page starts after it.
                        ss_parent.i_questionnumber = (int)sq_SkipNext.DisplayOrder;

                        // A section with a description shows its intro page first when the target
                        // is in a different section. With Save and Quit the page pops to the root
                        // instead.
                        if (ssl != null && !string.IsNullOrWhiteSpace(ssl.Description) && sq_SkipNext.SectionId != CurrentSectionId)
                        {
                            if (!is_SaveAndQuit)
                            {
                                Navigation.PushAsync(new SurveySectionIntro(this.DataManager, surveys, sl_survey, ssl, sq_SkipNext, ss_parent, false));
                            }
                            else
                            {
                                Navigation.PopToRootAsync();
                            }
                        }
                        else
                        {
                            if (sender != null)
                            {
                                if (!is_SaveAndQuit)
                                {
                                    // The new question page is pushed, then ClearNavigationStack
                                    // removes an older page from the menu's stack.
                                    Navigation.PushAsync(new SurveyQuestion(this.DataManager, ss_parent, sq_SkipNext, surveys, sl_survey, ssl, l_ExistingAnswers));
                                    ClearNavigationStack();
                                }
                                else
                                {
                                    Navigation.PopToRootAsync();
                                }
                            }
                        }

                        SubmitAnswer(false);
                        return;
                    }
                }

                // Next question by order. Example: pointer 3 with answerable display orders 1, 2,
                // 4 and 7 picks 4 and sets the pointer to 4. A question never added to
                // l_AnswerableQuestions is never reached this way.
                var l_Next = ss_parent.l_AnswerableQuestions.OrderBy(o => o.DisplayOrder).ToList();

                foreach (SurveyQuestionList sq2 in l_Next)
                {
                    if (sq2.DisplayOrder > ss_parent.i_questionnumber)
                    {
                        var ssl = ss_parent.l_SurveySectionsToDraw.Single(s => s.Id == sq2.SectionId);

                        ss_parent.i_questionnumber = (int)sq2.DisplayOrder;

                        // The same section intro rule as the skip path: a different section that
                        // has a description gets its intro page first.
                        if (ssl != null && !string.IsNullOrWhiteSpace(ssl.Description) && sq2.SectionId != CurrentSectionId)
                        {
                            if (!is_SaveAndQuit)
                            {
                                Navigation.PushAsync(new SurveySectionIntro(this.DataManager, surveys, sl_survey, ssl, sq2, ss_parent, false));
                            }
                            else
                            {
                                Navigation.PopToRootAsync();
                            }
                        }
                        else
                        {
                            if (sender != null)
                            {
                                if (!is_SaveAndQuit)
                                {
                                    Navigation.PushAsync(new SurveyQuestion(this.DataManager, ss_parent, sq2, surveys, sl_survey, ssl, l_ExistingAnswers));
                                }
                                else
                                {
                                    Navigation.PopToRootAsync();
                                }
                            }
                        }

                        SubmitAnswer(false);
                        return;
                    }
                }
                              

                    // No answerable question lies ahead. The answer is stored with Completed set,
                    // which also submits the assignment. Then the completion page opens and the
                    // stack is trimmed.
                    ss_parent.i_questionnumber++;
                    SubmitAnswer(true);

                    if (sender != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // With Save and Quit on the last question, an alert says the survey is
                            // complete before the completion page opens.
                            if (is_SaveAndQuit)
                            {
                                await this.DisplayAlert("Complete", "You have completed this survey", "OK");
                            }

                            await Navigation.PushAsync(new SurveyComplete(this.DataManager, sl_survey.SurveyId));

                            ClearNavigationStack();
                        });
                    }
            }
            else
            {
                // Reached only when the submit button reads neither "Submit" nor "Next".
                // SubmittedAnswer keeps its earlier value, and the survey finishes the same way as
                // above.
                ss_parent.i_questionnumber++;
                SubmitAnswer(true);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (is_SaveAndQuit)
                    {
                        await this.DisplayAlert("Complete", "You have completed this survey", "OK");
                    }

                    await Navigation.PushAsync(new SurveyComplete(this.DataManager, sl_survey.SurveyId));

                    ClearNavigationStack();
                });
            }
        }

        /// <summary>
        /// Stores SubmittedAnswer through Insert_Generic_SurveyAnswer, using the guest id when no
        /// user is set. The callback changes local state only when at least one id row comes back.
        /// It then adds or updates the matching entry in l_ExistingAnswers and appends a record to
        /// the parent's l_SurveyAnswers. When Completed is true it also calls
        /// Submit_Generic_SurveyAssign.
        /// </summary>
        void SubmitAnswer(bool Completed)
        {
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Insert_Generic_SurveyAnswer", new List<Param> {
                                new Param("SurveyAssignId", sl_survey.SurveyAssignId),
                                new Param("SurveyQuestionId", sq.Id),
                                new Param("Answer", SubmittedAnswer),
                                new Param("Active", 1),
                                new Param("AmendId", DataManager.MultiUser != null ? ((MultiUser)DataManager.MultiUser).MultiUserId : i_GuestUser)
                            }, new AsyncCallback(ar =>
                            {
                                var result = this.DataManager.DataAccess.GetList<IdObj>(ar, true);

                                if (result.Count > 0)
                                {
                                    var i_UserId = DataManager.MultiUser != null ? ((MultiUser)DataManager.MultiUser).MultiUserId : i_GuestUser;

                                    // With a null list, ?.Add does nothing. Otherwise a new entry
                                    // carrying the returned id is added when none matches this
                                    // question and assignment.
                                    if (l_ExistingAnswers == null || l_ExistingAnswers.Count(c => c.SurveyQuestionId == sq.Id && c.SurveyAssignId == sl_survey.SurveyAssignId) == 0)
                                    {
                                        l_ExistingAnswers?.Add(new SurveyAnswers
                                        {
                                            SurveyAssignId = sl_survey.SurveyAssignId,
                                            SurveyQuestionId = sq.Id,
                                            CreateId = i_UserId,
                                            CreateDate = DateTime.Now,
                                            Answer = SubmittedAnswer,
                                            AmendId = i_UserId,
                                            AmendDate = DateTime.Now,
                                            Id = result[0].Id
                                        });
                                    }
                                    else
                                    {
                                        // An existing entry is edited in place, the last match
                                        // when there are several, so later pages that share the
                                        // list see the new answer.
                                        var sa = l_ExistingAnswers.LastOrDefault(l => l.SurveyQuestionId == sq.Id && l.SurveyAssignId == sl_survey.SurveyAssignId);

                                        if (sa != null)
                                        {
                                            sa.Answer = SubmittedAnswer;
                                        }
                                    }

                                    if (Completed)
                                    {
                                        // The assignment is submitted only after the final
                                        // answer's insert has returned an id. SubmitAssignComplete
                                        // finishes that call.
                                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Submit_Generic_SurveyAssign", new List<Param> {
                                            new Param("SurveyAssignId", sl_survey.SurveyAssignId),
                                            new Param("Submit_Id", DataManager.MultiUser != null ? ((MultiUser)DataManager.MultiUser).MultiUserId : i_GuestUser)
                                        }, async o => { SubmitAssignComplete(o); });
                                    }

                                    // One record is added per successful insert, so submitting the
                                    // same question twice leaves two records here.
                                    ss_parent.l_SurveyAnswers.Add(new SurveyAnswers
                                    {
                                        SurveyAssignId = sl_survey.SurveyAssignId,
                                        SurveyQuestionId = sq.Id,
                                        Answer = SubmittedAnswer,
                                        Id = result[0].Id
                                    });
                                }
                            }));
        }

        /// <summary>
        /// Removes one page from Menu.Instance's stack: the one at index min(count - 1, 2), and
        /// only when it is not the Menu itself. Example: a stack of 5 removes index 2; a stack of 2
        /// removes index 1. An empty stack gives index -1, and the exception goes to
        /// GenericFaultHandling.
        /// </summary>
        void ClearNavigationStack()
        {
            try
            {
                if (Bravatec.Xamarin.Forms.Menu.Menu.Instance != null)
                {
                    int i_Num = Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.NavigationStack.Count - 1;

                    Page p = Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.NavigationStack[i_Num < 2 ? i_Num : 2];

                    if (p != null && !(p is Bravatec.Xamarin.Forms.Menu.Menu))
                    {
                        Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.RemovePage(p);

                        p = null;
                        //Force Garbage Collection to clean up any lingering references.
                        GC.Collect();
                    }
                }
            }
            catch (System.Exception e)
            {
                this.DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Reads the submit call's result only to finish the call. The returned object is
        /// discarded, and any exception goes to the generic fault handler.
        /// </summary>
        void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {
                this.DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (System.Exception e)
            {
                this.DataManager.GenericFaultHandling(e);
            }
        }

        void AllowSubmit()
        {
            // The label reads "Submit" when this question's display order equals the number of
            // questions to draw. Example: 12 questions and display order 12 give "Submit". Either
            // way the button is enabled.
            if (ss_parent.l_SurveyQuestionToDraw.Count == sq.DisplayOrder)
            {
                btn_Submit.Text = "Submit";
            }
            else
            {
                btn_Submit.Text = "Next";
            }

            btn_Submit.IsEnabled = true;
        }

        /// <summary>
        /// Resets the label to "Next" while disabling the button. OnBackButtonPressed treats "Next"
        /// as allowing the hardware back button.
        /// </summary>
        void CancelSubmit()
        {
            btn_Submit.Text = "Next";
            btn_Submit.IsEnabled = false;
        }

        /// <summary>
        /// Every child of sl_MCQ is a bordered option grid. Its label is set back to the unselected
        /// white-on-colour look, which is the state the tap handler reads.
        /// </summary>
        void ResetMCQ()
        {
            foreach (var o in sl_MCQ.Children)
            {
                Label l = (Label)((Grid)o).Children.FirstOrDefault(f => f is Label);

                if (l != null)
                {
                    l.BackgroundColor = Color.White;
                    l.TextColor = this.DataManager.Options.SurveyButtonBackground;
                }
            }
        }

        /// <summary>
        /// Same selection rules as Tap_MutliChoice_Tapped, but the sender is a Button and its own
        /// colours hold the selection state.
        /// </summary>
        void btn_MultiAnswerClicked(object sender, System.EventArgs e)
        {
            var b = sender as Button;
            if (!b_MultiSelect)
            {
                ResetMCQ();
                b.BackgroundColor = this.DataManager.Options.SurveyButtonBackground;
                b.TextColor = Color.White;

                AllowSubmit();

                SingleSelectedAnswer = b.Text.ToString();
            }
            else
            {
                if (b.BackgroundColor != Color.White)
                {
                    b.BackgroundColor = Color.White;
                    b.TextColor = this.DataManager.Options.SurveyButtonBackground;
                    i_MCQ_NumberOfAnswersSelected--;
                    l_MCQ_Answers.Remove(b.Text.ToString());
                }
                else
                {
                    if (i_MCQ_NumberOfAnswersAllowed > i_MCQ_NumberOfAnswersSelected)
                    {
                        b.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                        b.TextColor = Color.White;
                        i_MCQ_NumberOfAnswersSelected++;
                        l_MCQ_Answers.Add(b.Text.ToString());
                    }
                }

                if (b_NumberedSelection)
                {
                    if (i_MCQ_NumberOfAnswersSelected == i_MCQ_NumberOfAnswersAllowed)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
                else
                {
                    if (i_MCQ_NumberOfAnswersSelected > 0)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
            }
        }

        void Tap_MutliChoice_Tapped(object sender, EventArgs e)
        {
            // The sender is the transparent overlay. Its parent grid holds the option label, whose
            // colour and text carry the selection.
            var b = (Label)((sender as BoxView).Parent as Grid).Children.First(f => f is Label);

            if (!b_MultiSelect)
            {
                // Single choice: every option is cleared, the tapped one is highlighted and its
                // displayed text becomes the answer.
                ResetMCQ();
                b.BackgroundColor = this.DataManager.Options.SurveyButtonBackground;
                b.TextColor = Color.White;

                AllowSubmit();

                SingleSelectedAnswer = b.Text.ToString();
            }
            else
            {
                // Multi choice: a non-white label means selected, so a tap deselects it. A white
                // label is selected only while under the cap. Example: with a cap of 2 and two
                // picks, a third tap changes nothing.
                if (b.BackgroundColor != Color.White)
                {
                    b.BackgroundColor = Color.White;
                    b.TextColor = this.DataManager.Options.SurveyButtonBackground;
                    i_MCQ_NumberOfAnswersSelected--;
                    l_MCQ_Answers.Remove(b.Text.ToString());
                }
                else
                {
                    if (i_MCQ_NumberOfAnswersAllowed > i_MCQ_NumberOfAnswersSelected)
                    {
                        b.BackgroundColor = this.DataManager.Options.SurveyButtonBackground;
                        b.TextColor = Color.White;
                        i_MCQ_NumberOfAnswersSelected++;
                        l_MCQ_Answers.Add(b.Text.ToString());
                    }
                }

                // A numbered selection needs exactly the cap. Example: cap 3 with 2 picked
                // disables submit, and a third pick enables it.
                if (b_NumberedSelection)
                {
                    if (i_MCQ_NumberOfAnswersSelected == i_MCQ_NumberOfAnswersAllowed)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
                else
                {
                    if (i_MCQ_NumberOfAnswersSelected > 0)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press and shows the notice, which happens
        /// whenever the submit button does not read "Next". Returning false lets the default pop
        /// happen, without the pointer decrement that Btn_Back_Clicked makes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (btn_Submit.Text != "Next")
            {
                this.DisplayAlert("Notice", "Please save and quit to return to the main menu", "Close");

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Always enables submit. It selects the first button only if it is still white and whitens
        /// the second if it was selected. Tapping an already selected button does not clear it.
        /// </summary>
        void TrueYes_Clicked(object sender, System.EventArgs e)
        {
            AllowSubmit();

            if (this.btn_Answer1.BackgroundColor == Color.White)
            {
                this.b_TrueYes = true;
                this.btn_Answer1.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                this.btn_Answer1.TextColor = Color.White;

                if (this.btn_Answer2.BackgroundColor == this.DataManager.Options.SurveyButtonBackground)
                {
                    this.btn_Answer2.BackgroundColor = Color.White;
                    this.btn_Answer2.TextColor = this.DataManager.Options.SurveyButtonBackground;
                }
            }
        }

        /// <summary>
        /// Mirror of TrueYes_Clicked: selects the second button, clears b_TrueYes and whitens the
        /// first if it was selected.
        /// </summary>
        void FalseNo_Clicked(object sender, System.EventArgs e)
        {
            AllowSubmit();

            if (this.btn_Answer2.BackgroundColor == Color.White)
            {
                this.b_TrueYes = false;
                this.btn_Answer2.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                this.btn_Answer2.TextColor = Color.White;

                if (this.btn_Answer1.BackgroundColor == DataManager.Options.SurveyButtonBackground)
                {
                    this.btn_Answer1.BackgroundColor = Color.White;
                    this.btn_Answer1.TextColor = this.DataManager.Options.SurveyButtonBackground;
                }
            }
        }

        /// <summary>
        /// Restores all five rating buttons to white with coloured text.
        /// </summary>
        void ResetRating()
        {
            btn_Rating1.BackgroundColor = Color.White;
            btn_Rating1.TextColor = this.DataManager.Options.SurveyButtonBackground;

            btn_Rating2.BackgroundColor = Color.White;
            btn_Rating2.TextColor = this.DataManager.Options.SurveyButtonBackground;

            btn_Rating3.BackgroundColor = Color.White;
            btn_Rating3.TextColor = this.DataManager.Options.SurveyButtonBackground;

            btn_Rating4.BackgroundColor = Color.White;
            btn_Rating4.TextColor = this.DataManager.Options.SurveyButtonBackground;

            btn_Rating5.BackgroundColor = Color.White;
            btn_Rating5.TextColor = this.DataManager.Options.SurveyButtonBackground;
        }

        /// <summary>
        /// Enables submit, clears every rating, then highlights only the pressed button. The chosen
        /// number exists only as that button's colour.
        /// </summary>
        void Rating_Clicked(object sender, System.EventArgs e)
        {
            AllowSubmit();

            ResetRating();

            (sender as Button).BackgroundColor = DataManager.Options.SurveyButtonBackground;
            (sender as Button).TextColor = Color.White;
        }
    }
}

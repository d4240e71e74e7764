/*
 * Builds a survey page that loads survey sections and questions through stored procedure calls,
 * draws one input control per question, and sends the answers back before marking the survey
 * assignment as submitted. The constructor shows a spinner and, if the platform settings service
 * reports a connection, chains two asynchronous calls: sections first, then questions. The
 * questions callback numbers the questions by section order and question order, then draws the
 * page on the main thread. Each answer control stores its question Id in ClassId, and the submit
 * handler finds answers by that value. Answers are posted one per call, each insert's callback
 * starting the next, and a final submit call shows a thank-you alert and returns to the root page.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using System.Linq;
using ExifLib;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for one assigned survey. Its controls are built in code after the data arrives, and the
    /// submit handler reads the answers back from the container's children.
    /// </summary>
    public class FeedbackSurvey : ContentPage
    {
        /// <summary>
        /// Data manager supplying the session, the procedure calls and the theme colours, fonts and
        /// sizes used by every control.
        /// </summary>
        DataManager dm;
        ISettingsManager settingsManager;
        /// <summary>
        /// The answer button fields are overwritten for each true/false question drawn and again by
        /// the click handlers, so they only refer to the last pair touched.
        /// </summary>
        Button btn_Answer1, btn_Answer2, btn_Submit;
        Grid g_Parent;
        /// <summary>
        /// Questions returned by the server. After the questions callback runs, DisplayOrder holds
        /// their running number across sections.
        /// </summary>
        List<SurveyQuestionList> l_SurveyQuestionToDraw = new List<SurveyQuestionList>();
        /// <summary>
        /// Sections returned by the first call. They must be loaded before the questions callback
        /// runs, because that callback orders questions by section.
        /// </summary>
        List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        StackLayout sl_Container = new StackLayout();
        /// <summary>
        /// Set to true or false by the click handlers whenever a choice button is selected.
        /// </summary>
        bool b_TrueYes;
        ActivityIndicator ai_Loader;
        SurveyList surveyList;
        /// <summary>
        /// Passed as Submit_Id when the survey assignment is submitted.
        /// </summary>
        int i_GuestUser = 1145975;
        /// <summary>
        /// Builds a grid with a star row for the scrolling questions and a fixed row for the submit
        /// button, shows the spinner, then starts loading. The questions request is made inside the
        /// sections callback, so both lists are filled before anything is drawn.
        /// </summary>
        public FeedbackSurvey(DataManager dataManager, SurveyList sl)
        {
            this.Title = "Feedback Survey";
            this.surveyList = sl;
            // The spinner sits in the question container until DrawFeedbackPage removes it and
            // adds the questions.
            this.ai_Loader = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            this.BackgroundColor = Color.White;
            this.dm = dataManager;
            ScrollView sv = new ScrollView();
            this.sl_Container = new StackLayout
            {
                Padding = 5,
                Spacing = 5
            };
            sv.Content = this.sl_Container;

            this.g_Parent = new Grid();
            this.g_Parent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Row 1 stays empty until DrawFeedbackPage places the submit button there.
            this.g_Parent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });//btn_Submit
            this.sl_Container.Children.Add(this.ai_Loader);

            this.settingsManager = global::Xamarin.Forms.DependencyService.Get<ISettingsManager>();//platform
            // A missing settings service counts as no connection, as does the exact status string
            // "no connection". Either way the alert is shown and no data is requested.
            if (this.settingsManager != null && this.settingsManager.InternetConnectionStatus() != "no connection")
            {
                // The second call is nested in the first callback so that l_SurveySections is set
                // before GetSurveyQuestionCompleted reads it.
                this.dm.DataAccess.CallProcedure(
                      dm.SessionId,
                      "Get_Generic_SurveySection",
                      new List<Param> { new Param("Id", null), new Param("SurveyId", 3633) },
                      (asynResult) =>
                      {
                          this.l_SurveySections = dm.DataAccess.GetList<SurveySectionList>(asynResult);

                          dm.DataAccess.CallProcedure(
                              dm.SessionId,
                              "Get_Generic_SurveyQuestion",
                              new List<Param> { new Param("Id ", null), new Param("SurveyId", 3633), new Param("SectionId", null) },
                              GetSurveyQuestionCompleted);
                      });
            }
            else
            {
                // The alert is not awaited, so the page is still built below it, showing only the
                // spinner.
                this.DisplayAlert("Warning!", "No internet connection was detected. You cannot proceed", "OK");
            }
           
            // Added without a row index, so the scroll view goes into row 0, the star-sized row.
            this.g_Parent.Children.Add(sv);
            this.Content = this.g_Parent;
        }
        /// <summary>
        /// Callback for the questions request. It numbers the questions, then draws the page on the
        /// main thread, since the callback may run on another thread.
        /// </summary>
        void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            this.l_SurveyQuestionToDraw = dm.DataAccess.GetList<SurveyQuestionList>(result);

            // Numbering runs across sections. For example, if section A (Order 1) has questions
            // with QuestionOrder 2 and 1 and section B (Order 2) has one question, A's questions
            // get 2 and 1 in that order and B's question gets 3.
            int current = 1;
            foreach (var ss in this.l_SurveySections.OrderBy(o => o.Order))
            {
                // A question whose SectionId matches no loaded section keeps its DisplayOrder
                // unchanged but is still drawn by DrawFeedbackPage.
                foreach (var p in this.l_SurveyQuestionToDraw.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder))
                {
                    p.DisplayOrder = current;
                    current++;
                }
            }
          

            Device.BeginInvokeOnMainThread(() =>
            {
                this.DrawFeedbackPage();
            });
        }
        /// <summary>
        /// Removes the spinner and, for each question in DisplayOrder, adds a label, one control
        /// chosen by QuestionTypeId, and a separator line. It then puts the submit button in the
        /// grid's second row. Only answer controls get a ClassId, which is what the submit handler
        /// filters on.
        /// </summary>
        void DrawFeedbackPage()
        {
            this.sl_Container.Children.Remove(this.ai_Loader);
            foreach (var p in this.l_SurveyQuestionToDraw.OrderBy(o => o.DisplayOrder))
            {
                this.sl_Container.Children.Add(new Label
                {
                    TextColor = this.dm.Options.DarkText,
                    Text = p.QuestionDescription,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 10, 0, 5)
                });
                switch (p.QuestionTypeId)
                {
                    case 1://Freetext
                        // Only the exact parameter string "Max:500;" gives a 150-high multi-line
                        // Editor. Any other free-text question gets a single-line Entry.
                        if (p.QuestionParameters == "Max:500;")
                        {
                            this.sl_Container.Children.Add(new Editor
                            {
                                ClassId = p.Id.ToString(),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 150,
                                TextColor = this.dm.Options.DarkText,
                                FontFamily = this.dm.Options.TextFamily,
                                FontSize = 16,
                                Margin = new Thickness(5),
                                BackgroundColor = this.dm.Options.iOSEditorBackground,
                                Keyboard = Keyboard.Default
                            });
                        }
                        else
                        {
                            this.sl_Container.Children.Add(new Entry
                            {
                                ClassId = p.Id.ToString(),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 40,
                                TextColor = this.dm.Options.DarkText,
                                FontFamily = this.dm.Options.TextFamily,
                                FontSize = 16,
                                BackgroundColor = this.dm.Options.iOSEditorBackground,
                                Margin = new Thickness(5)
                            });
                        }
                        break;

                    case 5://True/false
                        // Both choice buttons start white with coloured text and border. A
                        // selected button is filled with SurveyButtonBackground, and the submit
                        // handler reads that colour as the chosen answer.
                        this.btn_Answer1 = new Button
                        {
                            HeightRequest = Device.RuntimePlatform == Device.iOS ? 40 : 50,
                            FontFamily = this.dm.Options.TextFamily,
                            FontSize = this.dm.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = this.dm.Options.SurveyButtonBackground,
                            CornerRadius = 0,
                            BorderWidth = 2,
                            BorderColor = this.dm.Options.SurveyButtonBackground,
                            ClassId = p.Id.ToString()
                        };
                        this.btn_Answer2 = new Button
                        {
                            HeightRequest = Device.RuntimePlatform == Device.iOS ? 40 : 46,
                            FontFamily = this.dm.Options.TextFamily,
                            FontSize = this.dm.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = this.dm.Options.SurveyButtonBackground,
                            CornerRadius = 0,
                            BorderWidth = 2,
                            BorderColor = this.dm.Options.SurveyButtonBackground,
                            ClassId = p.Id.ToString()
                        };
                        // The handlers find the partner button through the sender's parent grid,
                        // so they work for whichever pair was clicked, not only the last one
                        // drawn.
                        this.btn_Answer1.Clicked += TrueYes_Clicked;
                        this.btn_Answer2.Clicked += FalseNo_Clicked;
                        var gButtons = new Grid
                        {
                            VerticalOptions = LayoutOptions.End,
                            Padding = new Thickness(0, 0, 0, 10),
                            ColumnDefinitions = {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            }
                        };
                        // The click handlers depend on this order: the first choice is child 0 of
                        // the grid and the second is child 1.
                        gButtons.Children.Add(this.btn_Answer1, 0, 0);
                        gButtons.Children.Add(this.btn_Answer2, 1, 0);

                        // QuestionParameters must split into at least two ';' entries. Each label
                        // is the text after the last ':', cut at the first '~'. For example,
                        // "A:Yes~1;B:No~0" gives "Yes" and "No".
                        List<string> l_Params = p.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        this.btn_Answer1.Text = l_Params[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                        if (this.btn_Answer1.Text.Contains("~"))
                        {
                            this.btn_Answer1.Text = this.btn_Answer1.Text.Substring(0, this.btn_Answer1.Text.IndexOf("~"));
                        }
                        this.btn_Answer2.Text = l_Params[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                        if (this.btn_Answer2.Text.Contains("~"))
                        {
                            this.btn_Answer2.Text = this.btn_Answer2.Text.Substring(0, this.btn_Answer2.Text.IndexOf("~"));
                        }

                        this.sl_Container.Children.Add(gButtons);
                        break;

                    case 7://DateTime
                        this.sl_Container.Children.Add(new DatePickerExtended
                        {
                            ClassId = p.Id.ToString(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Format = "dd MMMM yyyy",
                            HeightRequest = 40
                        });
                        break;
                    case 8://Slider
                        // Captured by the ValueChanged closure and used only to format the label
                        // text.
                        var d_SliderValue = (double)0;
                        var lbl_scale = new Label { Text = "Slide to select value", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = this.dm.Options.SecondaryTextSize, TextColor = this.dm.Options.DarkText, Margin = new Thickness(0, 20) };
                        var s_scale = new Slider
                        {
                            ClassId = p.Id.ToString(),
                            Value = 0,
                            Margin = new Thickness(10, 5),
                            MinimumTrackColor = this.dm.Options.Primary,
                            MaximumTrackColor = Color.LightGray
                        };
                        // The label shows the value rounded to a whole number. The submit handler
                        // reads the Slider's own Value, which is not rounded.
                        s_scale.ValueChanged += (object sender, ValueChangedEventArgs e) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                d_SliderValue = Math.Round(s_scale.Value);
                                lbl_scale.Text = d_SliderValue.ToString();
                            });
                        };
                        // Parameters are read as "key:value" pairs, e.g. "Min:1;Max:10;". The
                        // second value becomes the slider maximum (10 here), while the minimum is
                        // always set to 0.
                        var l_Params2 = p.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        int i_Min = int.Parse(l_Params2[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        int i_Max = 5;
                        i_Max = int.Parse(l_Params2[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        // Minimum is set before Maximum, and the slider starts at 0 with the hint
                        // label until it is moved.
                        s_scale.Minimum = 0;
                        s_scale.Maximum = i_Max;

                        this.sl_Container.Children.Add(s_scale);
                        this.sl_Container.Children.Add(lbl_scale);
                        break;
                    case 18://Time
                        this.sl_Container.Children.Add(new TimePicker
                        {
                            ClassId = p.Id.ToString(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Format = "HH : mm",
                            HeightRequest = 40
                        });
                        break;

                    // Any other question type gets a plain single-line Entry without the themed
                    // background.
                    default://Text Input
                        this.sl_Container.Children.Add(new Entry
                        {
                            ClassId = p.Id.ToString(),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 40,
                            TextColor = this.dm.Options.DarkText,
                            FontFamily = this.dm.Options.TextFamily,
                            FontSize = 16
                        });
                        break;
                }

                // Thin separator after each question. It has no ClassId, so the submit handler
                // skips it.
                this.sl_Container.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = this.dm.Options.LightGrey,
                    Margin = new Thickness(0, 10)
                });
            }
            // Created only once the questions are drawn, so the page cannot be submitted before
            // the data has loaded.
            this.btn_Submit = new Button
            {
                CornerRadius = 0,
                BorderWidth = 2,
                FontFamily = this.dm.Options.TextFamily,
                BackgroundColor = this.dm.Options.MainButtonBackground,
                TextColor = this.dm.Options.MainButtonText,
                FontSize = this.dm.Options.SecondaryTextSize,
                Text = "Submit",
                HeightRequest = 45,
                BorderColor = Color.Transparent
            };
            this.g_Parent.Children.Add(this.btn_Submit, 0, 1);
            this.btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        /// <summary>
        /// The button is disabled at once to block repeated taps, and it is re-enabled only when
        /// validation fails. Children are flattened one level, so the choice buttons inside each
        /// grid are visited. Only views with a ClassId are kept, which leaves out labels,
        /// separators and the grids themselves.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            this.btn_Submit.IsEnabled = false;
            List<SurveyAnswers> answers = new List<SurveyAnswers>();

            foreach (var p in this.sl_Container.Children.SelectMany(c => c is Grid ? (IEnumerable<View>)((Grid)c).Children : new View[] { c }).Where(w => w.ClassId != null))
            {
                if (p is Entry)
                {
                    // Every Entry and Editor must have text. The first empty one stops collection,
                    // shows a notice and discards the answers gathered so far.
                    if ((p as Entry).Text == null || (p as Entry).Text == "")
                    {
                        this.DisplayAlert("Notice", "Fill in all the fields", "OK");
                        this.btn_Submit.IsEnabled = true;
                        return;
                    }
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as Entry).Text,
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
                if (p is Editor)
                {
                    if ((p as Editor).Text == null || (p as Editor).Text == "")
                    {
                        this.DisplayAlert("Notice", "Fill in all the fields", "OK");
                        this.btn_Submit.IsEnabled = true;
                        return;
                    }
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as Editor).Text,
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
                // Date and time pickers always give an answer. The date is sent as "dd-MM-yy", and
                // the time uses the TimeSpan default form, e.g. "14:05:00".
                if (p is DatePickerExtended)
                {
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as DatePickerExtended).Date.ToString("dd-MM-yy"),
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
                if (p is TimePicker)
                {
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as TimePicker).Time.ToString(),
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
                // Only the filled (selected) button of a pair becomes an answer. A pair with
                // neither button selected adds nothing and does not block submission.
                if (p is Button && ((Button)p).BackgroundColor == this.dm.Options.SurveyButtonBackground)
                {
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as Button).Text,
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
                // Sliders always give an answer, 0 if never moved, as the unrounded Value.
                if (p is Slider)
                {
                    answers.Add(new SurveyAnswers
                    {
                        SurveyAssignId = this.surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(p.ClassId),
                        Answer = (p as Slider).Value.ToString(),
                        AmendId = 1145975,
                        CreateId = 1145975,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now
                    });
                }
            }

            // Locks the inputs while answers are sent, since the handler does not turn them back
            // on.
            this.sl_Container.IsEnabled = false;
            AddSurveyAnswers(answers);
        }
        /// <summary>
        /// Sends answers one at a time, always the first in the list. Each successful insert
        /// removes that answer and calls this method again, and when the list is empty the survey
        /// is submitted. For example, three answers give three inserts and then one submit. The
        /// caller's list is consumed as it goes.
        /// </summary>
        void AddSurveyAnswers(List<SurveyAnswers> Answers)
        {
            if (Answers.Count > 0)
            {
                this.dm.DataAccess.CallProcedure(
                    dm.SessionId,
                    "Insert_Generic_SurveyAnswer",
                    new List<Param>{new Param("SurveyAssignId", Answers[0].SurveyAssignId),
                        new Param("SurveyQuestionId",Answers[0].SurveyQuestionId),
                        new Param("Answer",Answers[0].Answer),
                        new Param("Active",1),
                        new Param("AmendId",Answers[0].AmendId)},
                    (asynResult) =>
                    {
                        var l_Inserted = this.dm.DataAccess.GetList<IdObj>(asynResult);

                        // The next step happens only when the insert returns at least one row. If
                        // it returns none, no further call is made from here.
                        if (l_Inserted.Count > 0)
                        {
                            Answers.RemoveAt(0);
                            if (Answers.Count == 0)
                            {
                                this.dm.DataAccess.CallProcedure(
                                    dm.SessionId,
                                    "Submit_Generic_SurveyAssign",
                                    new List<Param> { 
                                        new Param("SurveyAssignId",this.surveyList.SurveyAssignId), 
                                        new Param("Submit_Id",i_GuestUser)},
                                    this.SubmitAssignComplete);
                            }
                            else
                            {
                                AddSurveyAnswers(Answers);
                            }
                        }
                    });
            }
            else
            {
                // With no answers collected, the assignment is submitted straight away.
                this.dm.DataAccess.CallProcedure(dm.SessionId, "Submit_Generic_SurveyAssign", new List<Param> { new Param("SurveyAssignId", this.surveyList.SurveyAssignId), new Param("Submit_Id", i_GuestUser) }, this.SubmitAssignComplete);
            }
        }
        /// <summary>
        /// Callback for the submit call. On the main thread it shows the thank-you alert, then
        /// returns to the root page after the alert is dismissed.
        /// </summary>
        void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {
                // The result is read but not checked. If reading it throws, the empty catch
                // swallows the exception, no alert appears and the page stays open with the button
                // disabled.
                var o_SubmitResult = this.dm.DataAccess.GetObject<StringResult>(result);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Thank you", "Your comments will be fed back to the company", "OK");
                    await Navigation.PopToRootAsync();
                });
            }
            catch
            {
            }
        }
        /// <summary>
        /// Selects the first choice of the clicked pair. It acts only if that button is still
        /// white, so tapping a selected button again changes nothing and there is no way to clear a
        /// choice.
        /// </summary>
        void TrueYes_Clicked(object sender, EventArgs e)
        {
            this.btn_Answer1 = (Button)sender;
            // Points both fields at the clicked pair, taking the partner as child 1 of the same
            // grid.
            this.btn_Answer2 = (Button)((Grid)this.btn_Answer1.Parent).Children[1];
            if (this.btn_Answer1.BackgroundColor == Color.White)
            {
                this.b_TrueYes = true;
                this.btn_Answer1.BackgroundColor = this.dm.Options.SurveyButtonBackground;
                this.btn_Answer1.TextColor = Color.White;

                // Keeps one selection per pair: filling this button clears the partner if it was
                // filled.
                if (this.btn_Answer2.BackgroundColor == this.dm.Options.SurveyButtonBackground)
                {
                    this.btn_Answer2.BackgroundColor = Color.White;
                    this.btn_Answer2.TextColor = this.dm.Options.SurveyButtonBackground;
                }
            }

        }
       /// <summary>
       /// Mirror of TrueYes_Clicked for the second choice, taking the partner as child 0 of the
       /// grid and clearing it if it was filled.
       /// </summary>
       void FalseNo_Clicked(object sender, EventArgs e)
        {
            this.btn_Answer2 = (Button)sender;
            this.btn_Answer1 = (Button)((Grid)this.btn_Answer2.Parent).Children[0];
            if (this.btn_Answer2.BackgroundColor == Color.White)
            {
                this.b_TrueYes = false;
                this.btn_Answer2.BackgroundColor = this.dm.Options.SurveyButtonBackground;
                this.btn_Answer2.TextColor = Color.White;

                if (this.btn_Answer1.BackgroundColor == this.dm.Options.SurveyButtonBackground)
                {
                    this.btn_Answer1.BackgroundColor = Color.White;
                    this.btn_Answer1.TextColor = this.dm.Options.SurveyButtonBackground;
                }
            }
        }
    }
}

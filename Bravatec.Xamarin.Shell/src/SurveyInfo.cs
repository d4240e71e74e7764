/*
 * Shows one survey's banner, title, amend date and an HTML description, then lets the user start,
 * resume, review or close it. Data arrives through a chain of asynchronous procedure calls
 * (sections, then questions, then saved answers), and each callback starts the next one. The last
 * callback hands off to DrawSurveyInfo on the main thread, which builds the section items, picks
 * the button text and works out which questions are answerable. The action button then pushes
 * either a question page or a section intro page, passing this page so those pages can read its
 * public and internal lists. The questions and sections shown on those pages depend on the fields
 * filled by that chain, so the button stays hidden until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static Bravatec.Xamarin.Shell.Surveys;
using FFImageLoading.Forms;
using Xamarin.Essentials;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Built with base(false) and laid out in code. When no parent Surveys is passed, the survey
	/// descriptions are fetched separately and the description text is replaced when they arrive.
	/// </summary>
	public class SurveyInfo : MenuContainerPage
	{
		ListView lv_List;
		DataManager DataManager;
		ActivityIndicator ai_Loading;
		/// <summary>
		/// May be null on entry; GetPathwaySurveyCompleted then replaces it with a new Surveys
		/// holding only the fetched descriptions.
		/// </summary>
		Surveys s_parent;
        SurveyList surveylist;

        /// <summary>
        /// DisplayOrder of the question to open next. StartSurveyFromFirstQuestion sets it to 1 and
        /// the resume scan in Btn_Start_Clicked sets it to a later value.
        /// </summary>
        public int i_questionnumber = 0;

        Button btn_Start;
        /// <summary>
        /// Set only when Display_Type is 20 and the button reads "Edit Survey". It sends both the
        /// click handler and NextUnansweredQuestion to the very first question and section.
        /// </summary>
        bool b_ReviewSurvey;

        /// <summary>
        /// Link_Description of the parent's first event info entry, which the constructor appends
        /// below the survey description.
        /// </summary>
        string s_EventInfo;
        string DescriptionText;
        HtmlView htmlView;

        /// <summary>
        /// Blocks repeated taps on the action button while a page push is under way; OnDisappearing
        /// clears it.
        /// </summary>
        bool isNavigating = false;

        Button surveyAction;
        ISettingsManager settingsManager;

        public SurveyInfo(DataManager dataManager, Surveys parent, SurveyList sl) : base(false)
		{
            this.s_parent = parent;
            // The null-conditional chain yields null when there is no parent, no event list, an
            // empty list or no description.
            this.s_EventInfo = s_parent?.l_EventInfo?.FirstOrDefault()?.Link_Description?.ToString();
			this.surveylist = sl;
            DataManager = dataManager;

			BackgroundColor = Color.White;
			Title = "";

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			if (DataManager.Options.BackgroundImage != null)
				BackgroundImageSource = DataManager.Options.BackgroundImage;

            // With no parent the descriptions come from Get_Generic_Surveys for the current
            // multi-user. GetPathwaySurveyCompleted builds s_parent from the result and then
            // refreshes the description on the main thread.
            if (s_parent == null)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Surveys", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetPathwaySurveyCompleted);
            }

            #region .. Content Layout ..

            var MainGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				}
			};

			var mainContent = new ScrollView
			{
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.Transparent,
            };

			// Headings
			var HeadingSection = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(125, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(52, GridUnitType.Absolute) },
                },
				ColumnDefinitions =
				{
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
				},
				Padding = new Thickness(0,0),
				Margin = new Thickness(0,0),
				IsClippedToBounds = true
			};

            #region .. IMAGE ..

            // The banner, the title label and the date label all sit in row 0, the 125-unit band,
            // and overlap one another. The margins on the labels move them apart vertically.
            HeadingSection.Children.Add(new CachedImage
            {
                HeightRequest = 125,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                Source = dataManager.Options.SurveyBanner
            }, 0, 0);
            #endregion

            #region .. TITLE TEXT ..
            // The title is stripped of HTML twice: once for the text and once for the size test.
            // For example, a 30-character stripped title gets size 18, and a 20-character one gets
            // 22.
            HeadingSection.Children.Add(new FontLabel()
            {
                Text = HelperMethods.StripHtmlFromString(surveylist.Title),
                FontSize = HelperMethods.StripHtmlFromString(surveylist.Title).Length > 25 ? 18 : 22,
                FontFamily = dataManager.Options.TextFamilyBold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = dataManager.Options.SurveyBannerPrimaryText,
                Margin = new Thickness(0, -20, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 0);

            // There is no space after the colon, so a CreateDate of 5 March gives "Last Amend
            // Date:05/03/yyyy" with the year filled in.
            HeadingSection.Children.Add(new FontLabel()
            {
                Text = "Last Amend Date:" + sl.CreateDate.ToString("dd/MM/yyyy"),
                FontSize = 14,
                FontFamily = dataManager.Options.TextFamilyBold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = dataManager.Options.SurveyBannerSecondaryText,
                Margin = new Thickness(0, 30, 0, 0)
            }, 0, 0);
            #endregion

            #region .. LOADING ..
            // This spinner has no field reference, so DrawSurveyInfo cannot stop it. The htmlView,
            // added later to the same row with a white background, is drawn over it.
            HeadingSection.Children.Add(new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true,
                Color = dataManager.Options.ActivityIndicatorColor
            }, 0,1);
            #endregion

            // Description
            htmlView = new HtmlView
            {
                TextColor = Color.Black,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = 18,
                BackgroundColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
                
                HeightRequest = Application.Current.MainPage.Height * 0.55,
                Margin = new Thickness(20, 5),
                VerticalOptions = LayoutOptions.Start
            };

			MainGrid.Children.Add(HeadingSection);
            mainContent.Content = null;

            // Transparent cover across all three rows. It is added after the banner, labels and
            // first spinner, so it sits above them, while ai_Loading, htmlView and the button are
            // added later and stay on top of it.
            var coverSection = new BoxView
            {
                BackgroundColor = Color.Transparent,
                Opacity = 0.5
            };

            Grid.SetRowSpan(coverSection, 3);

            HeadingSection.Children.Add(coverSection);

            // With a parent, the description is chosen from the parent's list by the survey's Id,
            // and "Feedback Survey" is used when no entry matches. It is shown at once, without
            // waiting for any call.
            if (s_parent != null)
            {
                var SelectedDescription = parent?.l_SurveyDescriptons?.FirstOrDefault(f => f.Id == surveylist.SurveyId);
                DescriptionText = SelectedDescription != null ? SelectedDescription.Description.ConvertUnicode() : "Feedback Survey";

                if (s_parent.l_EventInfo != null && s_parent.l_EventInfo.Count != 0)
                {
                    DescriptionText += "\n\n" + s_EventInfo.ConvertUnicode();
                }

                UpdateHtmlView();
            }

            // Hidden until DrawSurveyInfo runs. It keeps the text "Start" unless saved answers
            // exist, and that text is the state Btn_Start_Clicked switches on.
            surveyAction = new Button
            {
                CornerRadius = 5,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                Margin = new Thickness(20, 2, 20, 5),
                IsVisible = false,
                TextColor = Color.White,
                BackgroundColor = dataManager.Options.Primary,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 15,
                HeightRequest = 40,
                Text = "Start"
            };

            surveyAction.Clicked += Btn_Start_Clicked;

            #region .. ACTIVITY / RESULTS ..

            // Spans rows 1 and 2, covering the description and button area until DrawSurveyInfo
            // hides it.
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

            HeadingSection.Children.Add(ai_Loading, 0, 1);
            Grid.SetRowSpan(ai_Loading, 2);

			#endregion

			#region .. SURVEY DESCRIPTION ..

            HeadingSection.Children.Add(htmlView, 0, 1);
            #endregion

			Content = MainGrid;
            // Row 2 is the fixed 52-unit band at the bottom of the heading grid.
            HeadingSection.Children.Add(surveyAction, 0, 2);

			MainGrid.RaiseChild(HeadingSection);

            #endregion

            settingsManager = DependencyService.Get<ISettingsManager>();

            // The load chain starts only when the settings service is registered and does not
            // report "no connection". Otherwise the warning shows, the spinner keeps running and
            // the button never appears.
            if (settingsManager != null && settingsManager.InternetConnectionStatus() != "no connection")
            {
                // First link of the chain: sections for this survey. The return skips the
                // no-connection warning below.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveySection", new List<Param>() { new Param("Id", null), new Param("SurveyId", surveylist.SurveyId) }, GetSurveySectionCompleted);
                return;
            }

            DisplayAlert("Warning!", "No internet connection was detected. You cannot proceed", "OK");
        }


        /// <summary>
        /// Rebuilds the whole HTML text each time from DescriptionText plus a "Sections" heading
        /// and numbered entries. SurveySections is empty until DrawSurveyInfo fills it, so the
        /// earlier calls show only the description. Two sections titled A and B become "1. A" and
        /// "2. B", each followed by its description.
        /// </summary>
        void UpdateHtmlView()
        {
            htmlView.Text = DescriptionText;

            int sN = 0; // Section Number

            if (SurveySections.Any())
            {
                htmlView.Text += "\n\n" + "<h1>" + "Sections" + "</h1>";
            }

            foreach (var item in SurveySections)
            {
                htmlView.Text += "\n\n" + string.Format("<h2>" + "{0}. {1}" + "</h2>" + "\n" +
                    "<div>" + "{2}", ++sN, item.Title, item.Description.ConvertUnicode());
            }
        }


		/// <summary>
		/// Runs on the callback's thread, so the view update is handed to SetUpSurveyTitle, which
		/// marshals it to the main thread. The new DescriptionText does not include the event info
		/// text.
		/// </summary>
		void GetPathwaySurveyCompleted(IAsyncResult result)
		{
			s_parent = new Surveys(DataManager, false);
			s_parent.l_SurveyDescriptons = DataManager.DataAccess.GetList<SurveyDescriptions>(result);
			SetUpSurveyTitle();
		}


		void SetUpSurveyTitle()
		{
			Device.BeginInvokeOnMainThread(() =>
						{
							var SelectedSurvey = s_parent?.l_SurveyDescriptons?.FirstOrDefault(f => f.Id == surveylist.SurveyId);
							DescriptionText = SelectedSurvey != null ? SelectedSurvey.Description.ConvertUnicode() : "Feedback Survey";
                            UpdateHtmlView();
                        });

		}

        /// <summary>
        /// Ordered copy of l_SurveySections, used only to list the sections in the description.
        /// </summary>
        List<SurveySectionList> SurveySections = new List<SurveySectionList>();
        /// <summary>
        /// Filled by DrawSurveyInfo with the questions whose dependency is absent or already met by
        /// a saved answer.
        /// </summary>
        internal List<SurveyQuestionList> l_AnswerableQuestions = new List<SurveyQuestionList>();

        /// <summary>
        /// The raw section list from Get_Generic_SurveySection. It is also used to filter questions
        /// to known sections.
        /// </summary>
        internal List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();

        /// <summary>
        /// Branches on the button text set by DrawSurveyInfo. The end date is checked first, then
        /// "Survey Complete" pops back, "Resume"/"Resume Survey" asks where to continue, and every
        /// other case starts from the first question.
        /// </summary>
        async void Btn_Start_Clicked(object sender, EventArgs e)
        {
            if (isNavigating) { return; }
            isNavigating = true;

            if (surveylist.Display_Type == 20)
			{
                if (surveyAction?.Text == "Edit Survey")
				{
                    b_ReviewSurvey = true;
				}
			}

			// Checked before any navigation, so an expired survey cannot be started, resumed or
			// reviewed.
			if (surveylist.LiveEndDate < DateTime.Now)
			{
				await DisplayAlert("Oops!", "The End Date has passed to be able to complete this survey", "OK");
				return;
			}


            if (surveyAction?.Text == "Survey Complete")
            {
                await Navigation.PopAsync();
                return;
            }

            if (surveyAction?.Text == "Resume Survey" || surveyAction?.Text == "Resume")
            {
                // The accept button ("Go to last answered question") returns true. "Check over
                // previous answers" restarts from the first question.
                if (await DisplayAlert("Resume Survey", "From where would you like to resume?", "Go to last answered question", "Check over previous answers"))
                {
                    if (l_SurveyAnswers != null && l_SurveyAnswers.Count > 0)
                    {
                        // Sorting by Id makes the last element the saved answer with the highest
                        // Id, and its question is taken as the point reached.
                        l_SurveyAnswers = l_SurveyAnswers.OrderBy(o => o.Id).ToList();
                        var sa_Last = l_SurveyAnswers.Last();
                        var ToContinueWith = l_SurveyQuestionToDraw.FirstOrDefault(f => f.Id == sa_Last.SurveyQuestionId);
                        i_questionnumber = ToContinueWith.DisplayOrder.Value;

                        // Walks the questions in DisplayOrder and stops at the first one after the
                        // last answered question whose dependency is unset or matched by any saved
                        // answer's text. For example, with the last answer at order 4 and question
                        // 5 depending on "Yes", question 5 opens if any answer is "Yes", otherwise
                        // the scan moves on to 6.
                        foreach (var sq in l_SurveyQuestionToDraw.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value))
                        {
                            if (!sq.Dependancy_Id.HasValue || l_SurveyAnswers.Count(c => c.Answer == sq.Dependancy_Value || sq.AlternativeDependancies.Contains(c.Answer)) != 0)
                            {
                                if (sq.DisplayOrder.Value > i_questionnumber)
                                {
                                    i_questionnumber = sq.DisplayOrder.Value;
                                    NextUnansweredQuestion(sq);
                                    return;
                                }
                            }
                        }

                        // No open question remains after the last answer, so the assignment is
                        // submitted. When MultiUser is null a fixed Submit_Id is sent instead.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Submit_Generic_SurveyAssign", new List<Param>() { new Param("SurveyAssignId", surveylist.SurveyAssignId),
                            new Param("Submit_Id", (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 1145975)) }, SubmitAssignComplete);
                    }
                    else
                    {
                        StartSurveyFromFirstQuestion();
                    }
                }
                else
                {
                    StartSurveyFromFirstQuestion();
                }
            }
            else if (!b_ReviewSurvey)
            {
                StartSurveyFromFirstQuestion();
            }

            // Review mode opens the first question again.
            if (b_ReviewSurvey)
            {
                StartSurveyFromFirstQuestion(); return;
            }
        }


        /// <summary>
        /// Picks the lowest DisplayOrder. Setting i_questionnumber to 1 matches the numbering in
        /// GetSurveyQuestionCompleted, which starts at 1.
        /// </summary>
        void StartSurveyFromFirstQuestion()
        {
            var sq = l_SurveyQuestionToDraw.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value).FirstOrDefault();
            i_questionnumber = 1;
            NextUnansweredQuestion(sq);
            return;
        }


        /// <summary>
        /// The result is read, then a notice is shown and the stack pops to the root. Any exception
        /// is swallowed, so a failed read shows no notice and does not navigate.
        /// </summary>
        void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {
                var submit = DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Notice", "No more survey questions to complete. The survey will now be submitted", "Close");
                    await Navigation.PopToRootAsync();
                });

            }
            catch { }
        }

        /// <summary>
        /// Finds the question's section among the items built by DrawSurveyInfo and shows a notice
        /// when none matches. Review mode swaps in the first question and first section. With
        /// exactly one section the question page opens directly; otherwise a section intro page
        /// opens first.
        /// </summary>
        void NextUnansweredQuestion(SurveyQuestionList sq)
        {
            var ss = l_SurveySectionsToDraw.FirstOrDefault(s => s.Id == sq.SectionId);

            if (ss == null)
            {
                DisplayAlert("Notice", "There appears to be an issue with this survey, please try again later.", "Close");
                return;
            }

            if (ss != null)
            {
                if (b_ReviewSurvey)
                {
                    sq = l_SurveyQuestionToDraw.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value).First();
                    ss = l_SurveySectionsToDraw.FirstOrDefault();
                }

                if (l_SurveySectionsToDraw != null && l_SurveySectionsToDraw.Count == 1)
                {
                    Navigation.PushAsync(new SurveyQuestion(DataManager, this, sq, s_parent, surveylist, ss, l_SurveyAnswers));
                }
                else
                {
                    Navigation.PushAsync(new SurveySectionIntro(DataManager, s_parent, surveylist, ss, sq, this, true));
                }
            }
        }
        /// <summary>
        /// Second link: stores the sections, then asks for every question in the survey, with
        /// SectionId left null.
        /// </summary>
        void GetSurveySectionCompleted(IAsyncResult result)
        {
			try
			{
                l_SurveySections = DataManager.DataAccess.GetList<SurveySectionList>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyQuestion", new List<Param>() { new Param("Id ", null), new Param("SurveyId", surveylist.SurveyId), new Param("SectionId", null) }, GetSurveyQuestionCompleted);
            }
            catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
        }

        /// <summary>
        /// Third link: keeps only questions belonging to loaded sections, numbers them, and turns
        /// QuestionParameters into dependencies before asking for saved answers.
        /// </summary>
        void GetSurveyQuestionCompleted(IAsyncResult result)
        {
			try
			{
                l_SurveyQuestionToDraw = DataManager.DataAccess.GetList<SurveyQuestionList>(result);

                int i = 1;

                l_SurveyQuestionToDraw = l_SurveyQuestionToDraw.Where(t => l_SurveySections.Select(s => s.Id).ToArray().Contains(t.SectionId)).ToList();

                // DisplayOrder runs across sections by section Order, then QuestionOrder. If
                // section Order 1 has QuestionOrder 1 and 2 and section Order 2 has QuestionOrder
                // 1, they get 1, 2 and 3.
                foreach (SurveySectionList ss in l_SurveySections.OrderBy(o=>o.Order).ToList())
                {
                    foreach (SurveyQuestionList sq in l_SurveyQuestionToDraw.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder).ToList())
                    {
						sq.DisplayOrder = i;
                        i++;
					}
                }
                // Each entry is keyed by the question holding the parameter, paired with the
                // target question's Id and the answer text that unlocks it.
                var dependancies = new List<KeyValuePair<int, KeyValuePair<int, string>>>();
                l_SurveyQuestionToDraw.ForEach(sq =>
                {
                    // Parameters are split on ';', and each part containing '~' is read as
                    // text~targetId with any YesText:/NoText: prefix removed. "YesText:Yes~42"
                    // records that question 42 depends on this question's "Yes". Parts whose
                    // target Id does not parse are skipped.
                    if (sq.QuestionParameters.Contains("~"))
                    {
                        sq.QuestionParameters.Split(';').ForEach(p =>
                        {
                            if (p.Contains("~"))
                            {
                                var s = p.Split('~');
                                try
                                {
                                    dependancies.Add(new KeyValuePair<int, KeyValuePair<int, string>>(sq.Id, new KeyValuePair<int, string>(int.Parse(s[1]), s[0].Replace("YesText:", "").Replace("NoText:", ""))));
                                }
                                catch { }
                            }
                        });
                    }
                });

                // The first dependency on a target fills Dependancy_Id and Dependancy_Value. Later
                // ones add only their answer text to AlternativeDependancies.
                dependancies.ForEach((d) =>
                {
                    foreach (var item in l_SurveyQuestionToDraw)
                    {
                        if (item.Id == d.Value.Key)
                        {

                            if (item.Dependancy_Id == null)
                            {
                                item.Dependancy_Id = d.Key;
                                item.Dependancy_Value = d.Value.Value;
                            }
                            else
                            {
                                item.AlternativeDependancies.Add(d.Value.Value);
                            }
                        }
                    }
                });


                // Last link: saved answers for this assignment.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyAnswer", new List<Param>() { new Param("Id ", null), new Param("SurveyAssignId ", surveylist.SurveyAssignId) }, GetSurveyAnswersCompleted);
            }
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
        }

        internal List<SurveyQuestionList> l_SurveyQuestionToDraw = new List<SurveyQuestionList>();
        internal List<SurveyAnswers> l_SurveyAnswers = new List<SurveyAnswers>();

        /// <summary>
        /// DrawSurveyInfo changes views, so it is run on the main thread.
        /// </summary>
        void GetSurveyAnswersCompleted(IAsyncResult result)
        {
            try
            {
                l_SurveyAnswers = DataManager.DataAccess.GetList<SurveyAnswers>(result);
                Device.BeginInvokeOnMainThread(() => {
                    DrawSurveyInfo();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        internal List<SurveySectionList> l_SurveySectionsToDraw = new List<SurveySectionList>();

        /// <summary>
        /// Builds the section items used for navigation, hides the spinner, shows the button, sets
        /// its text from the saved answers and the status, and works out l_AnswerableQuestions.
        /// </summary>
        void DrawSurveyInfo()
        {
            l_SurveySectionsToDraw = new List<SurveySectionList>();

            SurveySections = l_SurveySections.OrderBy(o => o.Order).ToList();

            foreach (var item in l_SurveySections.OrderBy(o => o.Order))
            {
                var sli = new SectionListItem
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    Id = item.Id,
                    SurveyId = item.SurveyId,
                    Title = item.Title.ConvertUnicode(),
                    Description = item.Description.ConvertUnicode(),
                    Order = item.Order
                };

                // Only this branding name gets a divider colour on the section items.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    sli.DividerColour = DataManager.Options.DarkGrey;
                }

                l_SurveySectionsToDraw.Add(sli);
            }

            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            surveyAction.IsVisible = true;


            // The text changes only when answers exist, so a survey with no answers keeps "Start".
            // Submitted with Display_Type 20 gives "Edit Survey", any other submitted survey gives
            // "Survey Complete", and a survey that is not submitted gives "Resume", because Count
            // is nonzero inside this branch.
            if (l_SurveyAnswers != null && l_SurveyAnswers.Count != 0)
            {
                if (surveylist.Status == "Submitted")
				{
                    if (surveylist.Display_Type == 20)
					{
                        surveyAction.Text = "Edit Survey";
					} else
					{
                        surveyAction.Text = "Survey Complete";
					}

                } else
				{
                    surveyAction.Text = l_SurveyAnswers.Count == 0 ? "Start" : "Resume";
                }
                
            }

            l_AnswerableQuestions = l_SurveyQuestionToDraw.Where(w => w.Dependancy_Value == null).ToList();

            foreach (var item in l_SurveyQuestionToDraw.Where(w => w.Dependancy_Value != null))
            {
                // A value such as "A|B" adds both "A" and "B" to the alternatives, so either
                // answer satisfies the dependency.
                foreach (var value in item.Dependancy_Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    item.AlternativeDependancies.Add(value);
                }
            }

            foreach (var sq_dep in l_SurveyQuestionToDraw.Where(w => w.Dependancy_Value != null))
            {
                // Unlike the resume scan, this check requires the matching answer to belong to the
                // Dependancy_Id question.
                if (l_SurveyAnswers.Count(c => c.SurveyQuestionId == sq_dep.Dependancy_Id.Value && (c.Answer == sq_dep.Dependancy_Value || sq_dep.AlternativeDependancies.Contains(c.Answer))) > 0)
                {
                    l_AnswerableQuestions.Add(sq_dep);
                }
            }
            UpdateHtmlView();

            // Drops any answerable question whose section is not among the loaded sections.
            l_AnswerableQuestions = l_AnswerableQuestions.Where(t => l_SurveySections.Select(s => s.Id).ToArray().Contains(t.SectionId)).ToList();
        }


        /// <summary>
        /// Clears the selection after a tap so the same row can be tapped again.
        /// </summary>
        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }


        void DrawQuestionList(int i_sectionId)
        {
            foreach (var item in l_SurveyQuestionToDraw.Where(o => o.SectionId == i_sectionId))
            {
            }
        }

        /// <summary>
        /// Bindable wrapper for a section. TitleText mirrors Title, DescriptionText is always empty
        /// and Spacing is always zero.
        /// </summary>
        public class SectionListItem : SurveySectionList
        {
            public string TitleText { get { return Title; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }
            public Color DividerColour { get; set; }
        }

        internal enum Question_Type
        {
            YesNo = 0,
            TrueFalse = 1,
            MCQ_Single = 2,
            MCQ_Multi = 3,
            FreeType = 4,
            DropList = 5,
            Rating = 6,
            Scale = 7,
        }

        /// <summary>
        /// Clearing the flag here lets the action button work again when the user comes back to
        /// this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            isNavigating = false;

            base.OnDisappearing();
        }
    }
}

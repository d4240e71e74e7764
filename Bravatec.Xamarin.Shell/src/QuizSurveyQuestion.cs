/*
 * The constructor builds the page and calls LoadQuestions, whose two chained server calls fill
 * l_Questions and l_Answers and pick the starting index i_Current. ShowQuestion draws a button per
 * choice. ChoiceClicked saves the answer, records it in l_Answers and, after a one-second pause,
 * moves to the next unanswered question or calls FinishRound. FinishRound counts the score from
 * l_Answers and runs a chain of calls (point, user earner, optional team earner, played link),
 * each started in the previous one's callback, ending in ShowCongratulations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Asks the questions of a quiz round one by one and scores the round.
	/// A question's QuestionParameters holds its choices separated by ';', the right choice starts with '*'.
	/// Every answer is saved at once (Insert_Generic_SurveyAnswer), so a round left half way resumes at the first unanswered question.
	/// After the last question the score (one point per right answer) is saved as a league point of the round
	/// (Parent = survey section, table 118) earned by the user (table 2) and, in a team quiz, by the team (table 17),
	/// the round is marked as played (Generic_Link key 1060) and Congratulations shows the score.
	/// </summary>
	public class QuizSurveyQuestion : ContentPage
	{
		private DataManager dm;
		private SurveyDescriptions sd_Survey;
		private SurveySectionList ss_Round;
		private Generic_SurveyAssign ga_Assign;
		private Generic_Configuration gc_Team;
		private SurveyQuestionList sq_Resume;

		/// <summary>
		/// l_Questions is held in QuestionOrder. l_Answers mirrors the answers already saved for
		/// this assignment and is updated locally after each save.
		/// </summary>
		private List<SurveyQuestionList> l_Questions = new List<SurveyQuestionList>();
		private List<SurveyAnswers> l_Answers = new List<SurveyAnswers>();
		/// <summary>
		/// Index into l_Questions of the question on screen; -1 means no question is left.
		/// </summary>
		private int i_Current = -1;
		/// <summary>
		/// True from a tap until the next question is drawn or a failed save is undone; taps on the
		/// choices are ignored meanwhile.
		/// </summary>
		private bool b_Answering;

		private Label lbl_Progress;
		private Label lbl_Question;
		private StackLayout sl_Choices;
		private ActivityIndicator ai_Loader;

		public QuizSurveyQuestion(DataManager dataManager, SurveyDescriptions currentSurvey, SurveySectionList ss_CurrentRound, Generic_SurveyAssign currentAssign, Generic_Configuration gc_YourTeam, SurveyQuestionList sq_ResumeQuestion)
		{
			dm = dataManager;
			sd_Survey = currentSurvey;
			ss_Round = ss_CurrentRound;
			ga_Assign = currentAssign;
			gc_Team = gc_YourTeam;
			sq_Resume = sq_ResumeQuestion;

			Title = ss_CurrentRound?.Title ?? currentSurvey.Title;
			NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
			BackgroundColor = dm.Options.QuizPrimaryBGColor;

			Grid g_Main = new Grid { RowSpacing = 10, Padding = new Thickness(0, 20, 0, 20) };
			g_Main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// The optional background image is added first so it lies behind the labels, spanning
			// all three rows.
			if (dm.Options.QuizQuestionBG != null)
			{
				g_Main.Children.Add(new Image { Source = dm.Options.QuizQuestionBG, Aspect = Aspect.AspectFill }, 0, 1, 0, 3);
			}

			lbl_Progress = new Label
			{
				FontSize = 18,
				TextColor = dm.Options.QuizPrimaryText,
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = dm.Options.QuizFontFamily
			};
			g_Main.Children.Add(lbl_Progress, 0, 0);

			lbl_Question = new Label
			{
				FontSize = 24,
				FontAttributes = FontAttributes.Bold,
				TextColor = dm.Options.QuizPrimaryText,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(25, 0),
				FontFamily = dm.Options.QuizFontFamilyBold
			};
			g_Main.Children.Add(lbl_Question, 0, 1);

			sl_Choices = new StackLayout { Spacing = 10, Margin = new Thickness(25, 10) };
			g_Main.Children.Add(new ScrollView { Content = sl_Choices }, 0, 2);

			ai_Loader = new ActivityIndicator { Color = dm.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			// The spinner shares the choices' row and shows until the first question is drawn;
			// FinishRound shows it again while the score is saved.
			g_Main.Children.Add(ai_Loader, 0, 2);

			Content = g_Main;

			LoadQuestions();
		}

		private void LoadQuestions()
		{
			// With a round, questions are fetched by its section; without one, by the survey id
			// with a null section.
			List<Param> l_Params = ss_Round != null
				? new List<Param> { new Param("SectionId", ss_Round.Id) }
				: new List<Param> { new Param("SurveyId", sd_Survey.Id), new Param("SectionId", null) };

			dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyQuestion", l_Params, res =>
			{
				try
				{
					l_Questions = dm.DataAccess.GetList<SurveyQuestionList>(res, true).OrderBy(o => o.QuestionOrder).ToList();

					dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyAnswer", new List<Param> { new Param("SurveyAssignId", ga_Assign.Id) }, res2 =>
					{
						try
						{
							l_Answers = dm.DataAccess.GetList<SurveyAnswers>(res2, true);

							// A resume question found in the list is shown first, even if it is
							// already answered. Otherwise, or if it is not found, the first
							// unanswered question is used. For example, with answers saved for the
							// first two of five questions, i_Current becomes 2 and the page shows
							// "Question 3 of 5".
							i_Current = sq_Resume != null ? l_Questions.FindIndex(f => f.Id == sq_Resume.Id) : -1;
							if (i_Current < 0)
							{
								i_Current = NextUnanswered(0);
							}

							Device.BeginInvokeOnMainThread(() =>
							{
								// If every question is already answered, the round is scored
								// straight away.
								if (i_Current < 0)
								{
									FinishRound();
								}
								else
								{
									ai_Loader.IsVisible = false;
									ShowQuestion();
								}
							});
						}
						catch (Exception ex)
						{
							dm.GenericFaultHandling(ex);
						}
					});
				}
				catch (Exception ex)
				{
					dm.GenericFaultHandling(ex);
				}
			});
		}

		/// <summary>
		/// Returns the index of the first question at or after i_From with no entry in l_Answers,
		/// or -1 if there is none. The search does not wrap, so an unanswered question before the
		/// resume point is passed over.
		/// </summary>
		private int NextUnanswered(int i_From)
		{
			return l_Questions.FindIndex(i_From, f => !l_Answers.Any(a => a.SurveyQuestionId == f.Id));
		}

		/// <summary>
		/// Splits QuestionParameters on ';', trims each entry, strips leading '*' marks and drops
		/// empty entries. For "Paris; *London ;Rome" the choices are "Paris", "London" and "Rome";
		/// null parameters give an empty list.
		/// </summary>
		private static List<string> GetChoices(SurveyQuestionList sq)
		{
			return (sq.QuestionParameters ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Trim().TrimStart('*').Trim())
				.Where(w => w != "")
				.ToList();
		}

		/// <summary>
		/// An answer is right when some ';' entry starts with '*' and, with stars and spaces
		/// removed, equals it exactly, letter case included. For "Paris; *London", "London" is
		/// right and "london" is not.
		/// </summary>
		private static bool IsRightAnswer(SurveyQuestionList sq, string s_Answer)
		{
			return (sq.QuestionParameters ?? "").Split(';')
				.Select(s => s.Trim())
				.Any(a => a.StartsWith("*", StringComparison.Ordinal) && a.TrimStart('*').Trim() == s_Answer);
		}

		private void ShowQuestion()
		{
			SurveyQuestionList sq = l_Questions[i_Current];

			lbl_Progress.Text = "Question " + (i_Current + 1) + " of " + l_Questions.Count;
			lbl_Question.Text = sq.QuestionDescription;
			sl_Choices.Children.Clear();

			List<string> l_Choices = GetChoices(sq);
			// A question without choices gets a single NEXT button, which saves an empty answer
			// and leaves the button colour unchanged.
			if (l_Choices.Count == 0)
			{
				l_Choices.Add("");
			}

			foreach (string s_Choice in l_Choices)
			{
				Button btn_Choice = new Button
				{
					Text = s_Choice == "" ? "NEXT" : s_Choice,
					BackgroundColor = dm.Options.QuizSecondaryColor,
					TextColor = dm.Options.QuizButtonText,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					FontFamily = dm.Options.QuizFontFamily
				};
				// s_Choice and btn_Choice are new on each pass of the loop, so every handler
				// reports its own choice and button.
				btn_Choice.Clicked += (sender, e) => ChoiceClicked(sq, s_Choice, btn_Choice);
				sl_Choices.Children.Add(btn_Choice);
			}

			// The new buttons are live, so taps are accepted again.
			b_Answering = false;
		}

		private void ChoiceClicked(SurveyQuestionList sq, string s_Answer, Button btn_Choice)
		{
			if (b_Answering)
				return;

			b_Answering = true;
			Color c_Before = btn_Choice.BackgroundColor;
			if (s_Answer != "")
			{
				// Colours the tapped button green or red at once, before the save completes;
				// c_Before keeps the old colour to restore if the save fails.
				btn_Choice.BackgroundColor = IsRightAnswer(sq, s_Answer) ? Color.Green : Color.Red;
			}

			dm.DataAccess.CallProcedure(dm.SessionId, "Insert_Generic_SurveyAnswer", new List<Param>
			{
				new Param("SurveyAssignId", ga_Assign.Id),
				new Param("SurveyQuestionId", sq.Id),
				new Param("Answer", s_Answer),
				new Param("Active", 1),
				new Param("AmendId", dm.MultiUser.MultiUserId)
			}, ar =>
			{
				try
				{
					List<IdObj> l_Id = dm.DataAccess.GetList<IdObj>(ar, true);
					// No Id back means the answer was not stored. The colour is restored, taps are
					// accepted again, and the same question stays on screen for another try.
					if (l_Id == null || l_Id.Count == 0)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							btn_Choice.BackgroundColor = c_Before;
							b_Answering = false;
							DisplayAlert("Oops!", "Your answer could not be saved. Please try again", "OK");
						});
						return;
					}

					// Replaces any earlier local answer for this question so the score counts only
					// this one.
					l_Answers.RemoveAll(r => r.SurveyQuestionId == sq.Id);
					l_Answers.Add(new SurveyAnswers
					{
						Id = l_Id[0].Id,
						SurveyAssignId = ga_Assign.Id,
						SurveyQuestionId = sq.Id,
						Answer = s_Answer,
						Active = true,
						CreateId = dm.MultiUser.MultiUserId,
						AmendId = dm.MultiUser.MultiUserId,
						CreateDate = DateTime.Now,
						AmendDate = DateTime.Now
					});

					Device.BeginInvokeOnMainThread(() =>
					{
						// Waits one second so the colour can be seen; returning false makes the
						// timer fire only once.
						Device.StartTimer(TimeSpan.FromSeconds(1), () =>
						{
							i_Current = NextUnanswered(i_Current + 1);
							if (i_Current < 0)
							{
								FinishRound();
							}
							else
							{
								ShowQuestion();
							}
							return false;
						});
					});
				}
				catch (Exception ex)
				{
					// Unlocks the choices so the answer can be tried again after the error is
					// handled.
					b_Answering = false;
					dm.GenericFaultHandling(ex);
				}
			});
		}

		private void FinishRound()
		{
			sl_Choices.Children.Clear();
			lbl_Question.Text = "";
			lbl_Progress.Text = "";
			ai_Loader.IsVisible = true;

			// Scores one point for each question whose last answer in l_Answers is right;
			// unanswered questions score nothing. For 5 questions with 3 right answers, i_Score is
			// 3.
			int i_Score = l_Questions.Count(q =>
			{
				SurveyAnswers sa = l_Answers.LastOrDefault(l => l.SurveyQuestionId == q.Id);
				return sa != null && IsRightAnswer(q, sa.Answer);
			});
			// The point's parent is the round's section Id, or the survey Id for a quiz without
			// rounds.
			int i_RoundId = ss_Round != null ? ss_Round.Id : sd_Survey.Id;

			dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point", new List<Param>
			{
				new Param("MultiId", dm.MultiUser.MultiId),
				new Param("Value", i_Score),
				new Param("Create_Id", dm.MultiUser.MultiUserId),
				new Param("Parent_Id", i_RoundId),
				new Param("Generic_Configuration_Table_Id", 118),
				new Param("Id", 0),
				new Param("Notes", sd_Survey.Title + (ss_Round != null ? " - " + ss_Round.Title : ""))
			}, ar =>
			{
				try
				{
					List<IdObj> l_PointId = dm.DataAccess.GetList<IdObj>(ar);
					if (l_PointId == null || l_PointId.Count == 0)
					{
						// Without a point Id the user is told and the score is still shown, but no
						// earners or played link are written.
						Device.BeginInvokeOnMainThread(async () =>
						{
							await DisplayAlert("Oops!", "Your score could not be saved.", "OK");
							ShowCongratulations(i_Score);
						});
						return;
					}

					int i_PointId = l_PointId[0].Id;
					// Earners are written in order, the user first and then the team in a team
					// quiz. Only after that is the round linked as played.
					AddEarner(i_PointId, dm.MultiUser.MultiUserId, 2, () =>
					{
						if (gc_Team != null)
						{
							AddEarner(i_PointId, gc_Team.Id, 17, () => MarkRoundPlayed(i_RoundId, i_Score));
						}
						else
						{
							MarkRoundPlayed(i_RoundId, i_Score);
						}
					});
				}
				catch (Exception ex)
				{
					dm.GenericFaultHandling(ex);
				}
			});
		}

		private void AddEarner(int i_PointId, int i_EarnerId, int i_TableId, Action a_Then)
		{
			dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point_Earner", new List<Param>
			{
				new Param("Point_Id", i_PointId),
				new Param("Create_Id", dm.MultiUser.MultiUserId),
				new Param("Parent_Id", i_EarnerId),
				new Param("Generic_Configuration_Table_Id", i_TableId),
				new Param("Id", 0)
			}, ar =>
			{
				try
				{
					// The result is read but not inspected, so a_Then runs whenever the call
					// returns without an exception.
					dm.DataAccess.GetList<IdObj>(ar);
					a_Then();
				}
				catch (Exception ex)
				{
					dm.GenericFaultHandling(ex);
				}
			});
		}

		private void MarkRoundPlayed(int i_RoundId, int i_Score)
		{
			// Links the round to the team (table 17) in a team quiz, otherwise to the user (table
			// 2), under key 1060.
			dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Link", new List<Param>
			{
				new Param("Object_Id", i_RoundId),
				new Param("Object_Generic_Configuration_Table_Id", 118),
				new Param("Generic_Configuration_Key_Id", 1060),
				new Param("Link_Id", gc_Team != null ? gc_Team.Id : dm.MultiUser.MultiUserId),
				new Param("Link_Generic_Configuration_Table_Id", gc_Team != null ? 17 : 2),
				new Param("Amend_Id", dm.MultiUser.MultiUserId),
				new Param("Id", null)
			}, ar =>
			{
				try
				{
					dm.DataAccess.GetList<IdObj>(ar, true);
					Device.BeginInvokeOnMainThread(() => ShowCongratulations(i_Score));
				}
				catch (Exception ex)
				{
					dm.GenericFaultHandling(ex);
				}
			});
		}

		private void ShowCongratulations(int i_Score)
		{
			ai_Loader.IsVisible = false;
			// Congratulations receives the score as text, together with the number of questions
			// and the team, which may be null.
			Navigation.PushAsync(new Congratulations(dm, i_Score.ToString(), true, l_Questions.Count, gc_Team));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Members of the appraisal page that the other pieces use and that no piece holds.
	/// </summary>
	public partial class AppraisalsContent : MenuContainerPage
	{
		// Client flags the pieces test; no client of this build sets them.
		private bool b_MFGUser, b_TGIManagerOnly;

		// Index of the section shown when all are complete; AutoSave stops saving when it reaches 48.
		private int navIndex;

		/// <summary>
		/// Draws the questions of one section into sl_AppraisalQuestions: each question's title and description, then the
		/// employee's and the manager's answer (each editable while that side may edit); an objectives question lists the objectives.
		/// The "Documents" section (-1) lists the documents of the assign, with the button that adds one while the user may edit.
		/// </summary>
		private Task DrawPage(int i_Section)
		{
			// sl is pointed at the question stack before drawing. Children are only appended to
			// it; nothing here removes earlier ones.
			sl = sl_AppraisalQuestions;

			if (i_Section == -1)
			{
				// Line managers who may edit also get this button, unlike the Add Objective
				// button.
				if (b_EmployeeEdit || b_ManagerEdit || b_LineManagerEdit)
				{
					Button btn_AddDocument = new Button
					{
						Text = "Add Document",
						ClassId = "Upload_0",
						HeightRequest = 40,
						FontFamily = DataManager.Options.TextFamily,
						BackgroundColor = DataManager.Options.ButtonBackground,
						TextColor = DataManager.Options.ButtonText
					};
					btn_AddDocument.Clicked += SelectDocUploadFiles;
					sl_AppraisalQuestions.Children.Add(btn_AddDocument);
				}
				// The documents branch returns here, so no section's questions get mixed into the
				// documents list.
				DrawPastDocuments();
				return Task.CompletedTask;
			}

			foreach (AppraisalQuestions aq in l_AppraisalQuestions.Where(w => w.AppraisalSectionId == i_Section))
			{
				StackLayout sl_Question = new StackLayout { Spacing = 3, Padding = new Thickness(10, 5), BackgroundColor = Color.White, ClassId = "Question" + aq.AppraisalQuestionId };

				sl_Question.Children.Add(new Label
				{
					Text = aq.Title,
					TextColor = DataManager.Options.DarkText,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = DataManager.Options.PrimaryTextSize,
					FontAttributes = FontAttributes.Bold
				});

				// A blank or whitespace description gets no link.
				if (!string.IsNullOrWhiteSpace(aq.Description))
				{
					Label lbl_Description = new Label
					{
						Text = "Description",
						ClassId = aq.AppraisalQuestionId.ToString(),
						TextColor = DataManager.Options.Primary,
						FontFamily = DataManager.Options.TextFamily,
						FontSize = 13
					};
					lbl_Description.GestureRecognizers.Add(tap_DescriptionAndroid);
					sl_Question.Children.Add(lbl_Description);
				}

				if (aq.QuestionType == "Objectives")
				{
					// Objectives questions get no answer editors; the continue skips them.
					DrawObjectives(sl_Question, aq);
					sl_AppraisalQuestions.Children.Add(sl_Question);
					continue;
				}

				// A Target naming both roles draws both editors. Because b_ForEmployee is true
				// whenever b_ForManager is false, a null, blank or unrecognised Target draws only
				// the employee's editor.
				bool b_ForManager = aq.Target != null && aq.Target.Contains("Manager");
				bool b_ForEmployee = string.IsNullOrWhiteSpace(aq.Target) || aq.Target.Contains("Employee") || !b_ForManager;

				if (b_ForEmployee)
				{
					DrawAnswerEditor(sl_Question, aq, s_EmployeeLabel, aav_Assign.EmployeeMultiUserId, b_EmployeeEdit);
				}
				if (b_ForManager)
				{
					DrawAnswerEditor(sl_Question, aq, s_ManagerLabel, aav_Assign.ManagerAnswerMuid, b_ManagerEdit);
				}

				sl_AppraisalQuestions.Children.Add(sl_Question);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// The employee's objectives of an objectives question (their type is the question's parameters), and while either side
		/// may edit, the button that adds one.
		/// </summary>
		private void DrawObjectives(StackLayout sl_Question, AppraisalQuestions aq)
		{
			// Read-only variants list the same objectives: "X - Read-Only" and "X - ReadOnly" both
			// become "X".
			string s_Type = (aq.QuestionParameters ?? "").Replace(" - Read-Only", "").Replace(" - ReadOnly", "");
			// Only objectives with Active == 1 are listed. A null objectives list draws none.
			foreach (AppraisalObjectives ao in (l_AppraisalObjectives ?? new List<AppraisalObjectives>()).Where(w => w.ObjectiveType == s_Type && w.Active == 1))
			{
				sl_Question.Children.Add(new Label
				{
					Text = ao.ObjectiveTitle,
					TextColor = DataManager.Options.DarkText,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = 13
				});
			}

			// Line managers don't get this button, even when they may edit.
			if (b_EmployeeEdit || b_ManagerEdit)
			{
				Button btn_AddObjective = new Button
				{
					Text = "Add Objective",
					HeightRequest = 40,
					FontFamily = DataManager.Options.TextFamily,
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText
				};
				btn_AddObjective.Clicked += (sender, e) => Navigation.PushAsync(new AppraisalObjectiveNew(DataManager, aav_Assign, aq, this));
				sl_Question.Children.Add(btn_AddObjective);
			}
		}

		/// <summary>
		/// One answer of a question: a caption and an editor holding the answer of the given user; edits go to the save list.
		/// </summary>
		private void DrawAnswerEditor(StackLayout sl_Question, AppraisalQuestions aq, string s_Caption, int i_MultiUserId, bool b_Edit)
		{
			// Pending edits win over loaded answers, so redrawing a section shows text that isn't
			// saved yet. l_UpdatedAppraisalAnswers must be non-null here; l_AppraisalAnswers may
			// be null.
			AppraisalAnswers aa_Answer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MultiUserId)
				?? (l_AppraisalAnswers ?? new List<AppraisalAnswers>()).FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MultiUserId);

			sl_Question.Children.Add(new Label
			{
				Text = s_Caption,
				TextColor = DataManager.Options.DarkGrey,
				FontFamily = DataManager.Options.TextFamily,
				FontSize = 13
			});

			EditorAutoHeight ed_Answer = new EditorAutoHeight
			{
				Text = aa_Answer?.AnswerValue ?? "",
				IsEnabled = b_Edit,
				ClassId = "Answer_" + aq.AppraisalQuestionId + "_" + i_MultiUserId
			};
			// Text is set before TextChanged is attached, so loading an existing answer doesn't
			// queue it for saving.
			ed_Answer.TextChanged += (sender, e) =>
			{
				// The first edit with no stored answer creates a record with AppraisalAnswerId 0.
				// The captured variable then holds that record, so later edits update the same
				// object.
				if (aa_Answer == null)
				{
					aa_Answer = new AppraisalAnswers
					{
						AppraisalAnswerId = 0,
						AppraisalAssignId = aav_Assign.AppraisalAssignId,
						AppraisalQuestionId = aq.AppraisalQuestionId,
						MultiUserId = i_MultiUserId,
						Comments = "",
						AnswerOveridden = 0
					};
				}
				aa_Answer.AnswerValue = ed_Answer.Text;
				AddToUpdateAppraisalAnswersList(aa_Answer);
			};
			sl_Question.Children.Add(ed_Answer);
		}

		/// <summary>
		/// Shows the description of the tapped question (its ClassId is the question id).
		/// </summary>
		private void tap_DescriptionAndroid_Tapped(object sender, EventArgs e)
		{
			// A tap whose ClassId matches no question does nothing.
			AppraisalQuestions aq = l_AppraisalQuestions?.FirstOrDefault(f => f.AppraisalQuestionId.ToString() == ((Element)sender).ClassId);
			if (aq != null)
			{
				Navigation.PushAsync(new GenericPopUp(DataManager, null, "Description", aq.Description));
			}
		}

		/// <summary>
		/// After a rating in the given section changed: recalculates the talent rating when that section holds the talent rating question.
		/// </summary>
		private void UpdateSpiritTalentRating(AppraisalSections as_Sec)
		{
			// A null section does nothing. Any question type containing "Talent" in that section
			// triggers the recalculation.
			if (as_Sec != null && l_AppraisalQuestions.Any(a => a.AppraisalSectionId == as_Sec.AppraisalSectionId && a.QuestionType.Contains("Talent")))
			{
				CheckTalentRatingParamsAndUpdate();
			}
		}
	}
}

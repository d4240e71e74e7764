/*
 * Renders one appraisal section's questions into the shared question stack and keeps edited
 * objective text in the page's update list. DrawAppraisalQuestions shows a spinner in the scroller
 * and clears sl_AppraisalQuestions. It may add a completion gauge, then awaits DrawPage and
 * appends a Next Section button and a hidden web view. Only then does the stack go back into the
 * scroller. The Next Section handler saves, redraws the following section and recolours the
 * section menu, while the two objective handlers copy sibling editor text onto the matching
 * objective record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class AppraisalsContent : MenuContainerPage
	{
		public async Task DrawAppraisalQuestions(int i_Section)
		{
			// The intro grid is removed so only the question area remains on the page.
			g.Children.Remove(gr_Intro);

			// A throwaway grid holding only the spinner stands in as scroller content while the
			// question stack is rebuilt; the stack is put back once drawing finishes.
			Grid g_ObjectiveHolder = new Grid();
			g_ObjectiveHolder.BackgroundColor = Color.Transparent;
			sv_AppQuestionsScroller.Content = g_ObjectiveHolder;

			ActivityIndicator indicator = new ActivityIndicator
			{
				HeightRequest = 30,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 30,
				IsEnabled = true,
				IsRunning = true,
				Color = DataManager.Options.ActivityIndicatorColor
			};
			g_ObjectiveHolder.Children.Add(indicator);

			// Clear old answers on screen and edits
			sl_AppraisalQuestions.Children.Clear();

			// The gauge is added before DrawPage so it sits above the questions; it is drawn only
			// for one multi-user id and for sections other than the one named in the trailing
			// comment.
			if (DataManager.MultiUser.MultiId == 67479 && i_Section != 2807) {   // ELROREN & Employee Section = 2807
				DrawELRORENPercentageGuage(i_Section);
			}

			// This gives us a small delay between drawing the percentage/empty space and then rendering the document meaning we don't appear to just freeze on the current page.
			await Task.Yield();

			// DrawPage is awaited so the questions are in the stack before the Next Section button
			// and web view are appended below them.
			await DrawPage(i_Section);

			Button g_NextSection = new Button
			{
				ClassId = "AutoSave",
				FontSize = DataManager.Options.PrimaryTextSize,
				HeightRequest = 40,
				FontFamily = DataManager.Options.TextFamily,
				Text = "Next Section",
				BackgroundColor = DataManager.Options.ButtonBackground,
				TextColor = DataManager.Options.ButtonText,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0
			};

			// Single throws if the section id is missing or duplicated. Later sections are those
			// with a higher SectionOrder, sorted ascending, so the first is the immediate next
			// one; with orders 1, 2, 3 and current 2, l_Sec holds only order 3.
			AppraisalSections aSec = l_AppraisalSections.Single(w => w.AppraisalSectionId == i_Section);
			List<AppraisalSections> l_Sec = l_AppraisalSections.Where(w => w.SectionOrder > aSec.SectionOrder).OrderBy(o => o.SectionOrder).ToList();
			// On the last section no button is added, so the click handler never runs with an
			// empty l_Sec.
			if (l_Sec.Count > 0) {
				sl_AppraisalQuestions.Children.Add(g_NextSection);
			}

			CustomWKWebView webView = new CustomWKWebView
			{
				Source = new HtmlWebViewSource
				{
					Html = "<html><head><style type=\"text/css\">html, body { background: tranparent; }</style></head><body></body></html>"
				},
				IsVisible = false, // This stops the webview from rendering content onto the iframe box
			};
			sl_AppraisalQuestions.Children.Add(webView);

			// The handler captures l_Sec from this draw, so it moves to the section after the one
			// drawn here.
			g_NextSection.Clicked += (sender, e) =>
			{
				// Saving is triggered before the redraw, which clears sl_AppraisalQuestions.
				Btn_Save_Clicked(g_NextSection, null);

				AppraisalSections nextSection = l_Sec.First();
				DrawAppraisalQuestions(nextSection.AppraisalSectionId);

				// The casts require every child of sl_AppraisalSections to be a Grid and every
				// child of those grids to be a Label; any other type throws InvalidCastException.
				// The label whose ClassId equals the next section id gets the Primary colour, all
				// others Secondary.
				foreach (Grid gr in sl_AppraisalSections.Children)
				{
					if (gr.ClassId == nextSection.AppraisalSectionId.ToString())
					{
						gr.BackgroundColor = Color.White;
					}
					else
					{
						gr.BackgroundColor = Color.White;
					}

					foreach (Label l_Text in gr.Children)
					{
						if (l_Text.ClassId == nextSection.AppraisalSectionId.ToString())
						{
							l_Text.TextColor = DataManager.Options.Primary;
						}
						else
						{
							l_Text.TextColor = DataManager.Options.Secondary;
						}
					}
				}

				// Submit button state is re-evaluated for the newly shown section.
				EnableOrDisableSubmitButton(nextSection.AppraisalSectionId);
			};

			sv_AppQuestionsScroller.Content = sl_AppraisalQuestions;
			// The stack fades to full opacity over 250 ms; the returned task is not awaited.
			sl_AppraisalQuestions.FadeTo(1, 250);
		}

		private void DrawELRORENPercentageGuage(int i_Section)
		{
			// Custom Request for ELROREN a bar at the top of the page to let the user know how much of the appraisal they have completed

			int i = l_AppraisalQuestions.Count(c => c.QuestionType == "AppraiserPicker");     // Makes sure that this is an appraisees segment

			// Runs only when exactly one AppraiserPicker question exists across all loaded
			// questions, not just this section.
			if (i == 1)
			{
				List<AppraisalQuestions> l_AppQues = l_AppraisalQuestions.Where(w => w.AppraisalSectionId == i_Section).ToList();
				List<AppraisalAnswers> lAppAnsweredPercentage = new List<AppraisalAnswers>();

				// Answers are counted for the signed-in user unless an admin is completing the
				// report, in which case the assigned employee's id is used.
				int i_MuidPercentage = DataManager.MultiUser.MultiUserId;
				
				// Handle Admin User completing report as appraiser
				if (b_GenericConfigAdminUser)
				{
					i_MuidPercentage = aav_Assign.EmployeeMultiUserId;
				}

				foreach (AppraisalQuestions aq in l_AppQues)
				{
					// Loaded answers are checked first, then pending edits, so each question adds
					// at most one answer to the count.
					AppraisalAnswers aa = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MuidPercentage);
					if (aa == null)
					{
						aa = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MuidPercentage);
					}

					if (aa != null)
					{
						lAppAnsweredPercentage.Add(aa);
					}
				}

				// The arithmetic is integer before the double assignment, so it truncates: 2 of 3
				// answered gives 200 / 3 = 66, shown as 66%.
				double d_Percentage = lAppAnsweredPercentage.Count * 100 / l_AppQues.Count;

				sl_AppraisalQuestions.Children.Add(new Label
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					TextColor = DataManager.Options.DarkText,
					FontSize = 14,
					FontAttributes = FontAttributes.Italic,
					Text = "Percentage Section Complete"
				});

				// Three columns leave 20-unit margins around the bar; the grey BoxView spans all
				// three as a backdrop.
				Grid holderGrid = new Grid();
				holderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
				holderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				holderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
				holderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				holderGrid.Children.Add(new BoxView
				{
					HeightRequest = 70,
					BackgroundColor = DataManager.Options.DarkGrey,
				}, 0, 3, 0, 1);

				Grid innerGrid = new Grid();

				// One star column per question, so spans count questions: with 5 questions and 2
				// answered the white track spans 5 columns, the pink fill spans 2 and the label
				// reads 40%.
				for (int ai=0; ai< l_AppQues.Count; ai++)
				{
					innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				}

				innerGrid.Children.Add(new Button
				{
					HeightRequest = 30,
					BackgroundColor = Color.White,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand
				}, 0, l_AppQues.Count, 0, 1);

				// Skipped when nothing is answered, leaving only the white track.
				if (lAppAnsweredPercentage.Count > 0)
				{
					var bp = new Button
					{
						HeightRequest = 30,
						BackgroundColor = Color.Pink,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};

					innerGrid.Children.Add(bp, 0, 0);
					Grid.SetColumnSpan(bp, lAppAnsweredPercentage.Count);
				}

				var lbl = new Label()
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = DataManager.Options.DarkText,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 13,
					Text = d_Percentage + "%",
				};

				// The label is added last so it draws over both bars, centred across every column.
				innerGrid.Children.Add(lbl, 0, 0);
				Grid.SetColumnSpan(lbl, l_AppQues.Count);

				holderGrid.Children.Add(innerGrid, 1, 2, 0, 1);

				sl_AppraisalQuestions.Children.Add(holderGrid);
			}
		}

		private void ObjectiveActionChanged(object sender, EventArgs e)
		{
			EditorAutoHeight edit = (EditorAutoHeight)sender;
			// The objective id is the ClassId text after the first underscore, so Measures_42
			// gives 42; with no underscore IndexOf returns -1 and the whole ClassId is used.
			string s_Class = edit.ClassId.Substring(edit.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);

			string s_FuturePastAction = "";
			string s_FutureAction = "";
			string s_Measures = "";
			string s_Support = "";

			// Each editor sits in its own Grid inside a shared StackLayout, so this objective's
			// sibling editors are found among that stack's Grid children.
			StackLayout itemsStack = (StackLayout)((Grid)edit.Parent).Parent;

			// Each loop takes the first grid whose ClassId is the field prefix plus the id; Single
			// then requires exactly one child with that same ClassId. A field with no matching
			// grid stays an empty string.
			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "ActionsPast_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "ActionsPast_" + s_Class);
					s_FuturePastAction = entry_PastAction.Text;
					break;
				}
			}

			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "ActionsFuture_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "ActionsFuture_" + s_Class);
					s_FutureAction = entry_PastAction.Text;
					break;
				}
			}

			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "Measures_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "Measures_" + s_Class);
					s_Measures = entry_PastAction.Text;
					break;
				}
			}

			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "Support_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "Support_" + s_Class);
					s_Support = entry_PastAction.Text;
					break;
				}
			}

			// Add New items to the Global List
			AppraisalObjectives tmpObjective = null;

			// The pending-update copy is preferred over the loaded one so earlier edits are kept;
			// a list is used only when it holds exactly one match.
			if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				tmpObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}
			else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				tmpObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}

			// All four fields are overwritten together, so editing one box also writes the current
			// text of every sibling box.
			tmpObjective.ActionsFuture = s_FutureAction;
			tmpObjective.ActionsPast = s_FuturePastAction;
			tmpObjective.Measure = s_Measures;
			tmpObjective.SupportRequired = s_Support;

			AddToUpdateAppraisalObjectivesList(tmpObjective);
		}

		private void ObjectiveActionCommentsChanged(object sender, EventArgs e)
		{
			EditorAutoHeight edit = (EditorAutoHeight)sender;
			// Same id extraction and sibling lookup as ObjectiveActionChanged, here for the
			// employee and manager comment boxes.
			string s_Class = edit.ClassId.Substring(edit.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);

			string s_EmpComments = "";
			string s_ManComments = "";

			StackLayout itemsStack = (StackLayout)((Grid)edit.Parent).Parent;

			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "ObjEmpComments_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "ObjEmpComments_" + s_Class);
					s_EmpComments = entry_PastAction.Text;
					break;
				}
			}

			foreach (Grid gr in itemsStack.Children.Where(w => w is Grid))
			{
				if (gr.ClassId == "ObjManComments_" + s_Class)
				{
					var entry_PastAction = (EditorAutoHeight)gr.Children.Single(s => s.ClassId == "ObjManComments_" + s_Class);
					s_ManComments = entry_PastAction.Text;
					break;
				}
			}

			// Add New items to the Global List
			AppraisalObjectives tmpObjective = null;

			if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				tmpObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}
			else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				tmpObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}

			// Both comment fields take the boxes' current text before the record is queued for
			// update.
			tmpObjective.EmployeeComments = s_EmpComments;
			tmpObjective.ManagerComments = s_ManComments;

			AddToUpdateAppraisalObjectivesList(tmpObjective);
		}
	}
}

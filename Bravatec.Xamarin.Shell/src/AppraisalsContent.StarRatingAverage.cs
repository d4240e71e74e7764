/*
 * Handles edits on an appraisal page: date and switch changes on objectives, and star-rating
 * questions whose score is worked out from other questions. Each control's ClassId carries the
 * record id after an underscore. The handlers use that id to find the record, first in the updated
 * list and then in the loaded list, change it, and queue it through the page's AddToUpdate
 * methods. UpdateStarRatingAverage builds the employee and manager star rows once and then scores
 * them. Tapping a star saves the tapped value and calls the method again, so the average and the
 * star images are redrawn.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.FilePicker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class AppraisalsContent : MenuContainerPage
	{
		/// <summary>
		/// Runs when any objective date picker changes. It rereads all three dates for that
		/// objective from the sibling grids, so one change saves the whole set of dates.
		/// </summary>
		private void ObjectiveDateChanged(object sender, EventArgs e)
		{
			string s_Date;

			DateTime? dt_CompleteDate = null;
			DateTime? dt_TargetCompleteDate = null;
			DateTime? dt_ActualCompleteDate = null;

			DatePickerExtended dp_Sender = (DatePickerExtended)sender;

			// The objective id is whatever follows the first underscore, e.g.
			// "TargetCompletionDate_17" gives "17". Grids for the other objectives are told apart
			// by this suffix.
			string s_Class = dp_Sender.ClassId.Substring(dp_Sender.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);

			// The picker sits in a Grid whose parent StackLayout holds the grids for every date of
			// the objective.
			StackLayout tl_Details = (StackLayout)((Grid)dp_Sender.Parent).Parent;

			//Get Complete Date
			foreach (Grid gr_CompleteDate in tl_Details.Children.Where(w => w is Grid))
			{
				if (gr_CompleteDate.ClassId == "CompletionDate_" + s_Class)
				{
					// Single throws unless exactly one child of the grid has the matching ClassId.
					// The date is formatted to text and parsed back into a DateTime. A date whose
					// grid is not found stays null.
					s_Date = ((DatePicker)((DatePickerExtended)gr_CompleteDate.Children.Single(s => s.ClassId == "CompletionDate_" + s_Class))).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
					dt_CompleteDate = DateTime.Parse(s_Date);
					break;
				}
			}

			//Get Target Complete Date
			foreach (Grid gr_TargetCompleteDate in tl_Details.Children.Where(w => w is Grid))
			{
				if (gr_TargetCompleteDate.ClassId == "TargetCompletionDate_" + s_Class)
				{
					s_Date = ((DatePicker)((DatePickerExtended)gr_TargetCompleteDate.Children.Single(s => s.ClassId == "TargetCompletionDate_" + s_Class))).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
					dt_TargetCompleteDate = DateTime.Parse(s_Date);
					break;
				}
			}

			//Get Actual Complete Date
			foreach (Grid gr_ActualCompleteDate in tl_Details.Children.Where(w => w is Grid))
			{
				if (gr_ActualCompleteDate.ClassId == "ActualCompletionDate_" + s_Class)
				{
					s_Date = ((DatePicker)((DatePickerExtended)gr_ActualCompleteDate.Children.Single(s => s.ClassId == "ActualCompletionDate_" + s_Class))).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
					dt_ActualCompleteDate = DateTime.Parse(s_Date);
					break;
				}
			}

			AppraisalObjectives ao_Objective = null;

			// A record already changed in this session takes priority over the loaded copy, so
			// earlier unsaved edits are kept. A match is taken only when exactly one record has
			// the id.
			if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				ao_Objective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}
			else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				ao_Objective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}

			ao_Objective.CompleteDate = dt_CompleteDate;
			ao_Objective.TargetCompletionDate = dt_TargetCompleteDate;
			ao_Objective.ActualCompletionDate = dt_ActualCompleteDate;

			AddToUpdateAppraisalObjectivesList(ao_Objective);
		}

		/// <summary>
		/// A switch stores the objective's Status as the text "Yes" or "No". It finds the objective
		/// the same way as the date handler.
		/// </summary>
		private void ObjectiveToggleChanged(object sender, EventArgs e)
		{
			Switch s_Sender = (Switch)sender;

			string s_Class = s_Sender.ClassId.Substring(s_Sender.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);

			string s_Status = "";

			AppraisalObjectives ao_Objective = null;

			if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				ao_Objective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}
			else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
			{
				ao_Objective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
			}

			if (s_Sender.IsToggled)
			{
				s_Status = "Yes";
			}
			else
			{
				s_Status = "No";
			}

			ao_Objective.Status = s_Status;

			AddToUpdateAppraisalObjectivesList(ao_Objective);
		}

		/// <summary>
		/// Returns the employee and manager scores as Key and Value. Both are written into the star
		/// rows and, when editing is allowed, saved as answers to aq.
		/// </summary>
		private KeyValuePair<double, double> UpdateStarRatingAverage(AppraisalQuestions aq, AppraisalAnswers aa_Employee, AppraisalAnswers aa_Manager)
		{
			// For an averaged question, QuestionParameters is a comma-separated list of the ids of
			// the questions it combines.
			List<string> l_QuestionParams = aq.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			List<int> l_EmployeeAnswers = new List<int>();
			List<int> l_ManagerAnswers = new List<int>();
			int i_MaxStars = 0;
			bool b_Overridden = false, b_OverriddenMan = false;
			double d_AvgEmp = 0, d_AvgMan = 0;

			//Check all Q Params are numbers
			foreach (string s_QuestionParm in l_QuestionParams)
			{
				int i_check = 0;
				int.TryParse(s_QuestionParm, out i_check);
				// If any entry fails to parse, or is 0, the whole list is dropped, e.g. "12,abc"
				// or "12,0". The method then falls through to the LinkedQuestionId branch.
				if (i_check == 0)
				{
					l_QuestionParams.Clear();
					break;
				}
			}

			if (l_QuestionParams.Count > 0)
			{
				foreach (AppraisalQuestions aqp in l_AppraisalQuestions)
				{
					AppraisalAnswers aa_Existing_Employee = null;
					AppraisalAnswers aa_Existing_Manager = null;

					// The answers of each linked question are looked up, first among unsaved edits
					// and then among loaded answers, for the employee and the manager.
					aa_Existing_Employee = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId);
					if (aa_Existing_Employee == null)
					{
						aa_Existing_Employee = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId);
					}

					aa_Existing_Manager = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid);
					if (aa_Existing_Manager == null)
					{
						aa_Existing_Manager = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid);
					}

					if (l_QuestionParams.Contains(aqp.AppraisalQuestionId.ToString()))
					{
						int i_AnswerVal = 0;

						// For PlusText questions an answer can hold a number, then '¬', then text.
						// Only the part before '¬' is scored, e.g. "4¬good" gives 4. An answer
						// missing or not a number counts as 0 and still lowers the average.
						if (!aq.QuestionType.Contains("PlusText"))
						{
							if (aa_Existing_Employee != null)
							{
								int.TryParse(aa_Existing_Employee.AnswerValue, out i_AnswerVal);
							}
							l_EmployeeAnswers.Add(i_AnswerVal);
						}
						else if (aa_Existing_Employee != null && aa_Existing_Employee.AnswerValue.Contains("¬"))
						{
							int.TryParse(aa_Existing_Employee.AnswerValue.Substring(0, aa_Existing_Employee.AnswerValue.IndexOf('¬')), out i_AnswerVal);
							l_EmployeeAnswers.Add(i_AnswerVal);
						}
						else
						{
							int.TryParse(aa_Existing_Employee?.AnswerValue, out i_AnswerVal);
							l_EmployeeAnswers.Add(i_AnswerVal);
						}

						int i_AnswerVal2 = 0;
						if (aa_Existing_Manager != null)
						{
							int.TryParse(aa_Existing_Manager.AnswerValue, out i_AnswerVal2);
						}
						l_ManagerAnswers.Add(i_AnswerVal2);

						int i_ValueCheck;
						// A linked question whose parameters are a single number has that many
						// stars. The row length is the largest of these across all linked
						// questions.
						if (int.TryParse(aqp.QuestionParameters, out i_ValueCheck))
						{
							if (i_ValueCheck > i_MaxStars)
							{
								i_MaxStars = i_ValueCheck;
							}
						}
						else if (aqp.QuestionType.Contains("StarRatingAverage"))
						{
							List<string> l_ParamParams = aqp.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
							if (l_ParamParams.Count > 0)
							{
								foreach (AppraisalQuestions aq_Linked in l_AppraisalQuestions)
								{
									if (l_ParamParams.Contains(aq_Linked.AppraisalQuestionId.ToString()))
									{
										if (int.TryParse(aq_Linked.QuestionParameters, out i_ValueCheck))
										{
											if (i_ValueCheck > i_MaxStars)
											{
												i_MaxStars = i_ValueCheck;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else if (aq.LinkedQuestionId.HasValue)
			{
				int i_ValueCheck;
				if (int.TryParse(l_AppraisalQuestions.FirstOrDefault(f => f.AppraisalQuestionId == aq.LinkedQuestionId).QuestionParameters, out i_ValueCheck))
				{
					if (i_ValueCheck > i_MaxStars)
					{
						i_MaxStars = i_ValueCheck;
					}
				}
				else
				{
					i_MaxStars = 5;
				}

				if (aa_LinkedEmployeeAnswer != null)
				{
					int i_AnswerVal = 0;
					int.TryParse(aa_LinkedEmployeeAnswer.AnswerValue, out i_AnswerVal);
					l_EmployeeAnswers.Add(i_AnswerVal);
				}

				if (aa_LinkedManagerAnswer != null)
				{
					int i_AnswerVal = 0;
					int.TryParse(aa_LinkedManagerAnswer.AnswerValue, out i_AnswerVal);
					l_ManagerAnswers.Add(i_AnswerVal);
				}
			}

			// These are embedded resource names: the first image is an empty star and the second a
			// filled one. Some branding names or MultiIds swap in other image pairs.
			string starPic1 = "Bravatec.Xamarin.Shell.Images.Star1.png";
			string starPic2 = "Bravatec.Xamarin.Shell.Images.Star2.png";
			if (DataManager.Options.BrandingName == "pritedex" || DataManager.MultiUser.MultiId == 29712)
			{
				starPic1 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png";
				starPic2 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png";
			}
			else if (DataManager.Options.BrandingName == "TordetroAcademy" || DataManager.MultiUser.MultiId == 15990)
			{
				starPic1 = "Bravatec.Xamarin.Shell.Images.TordetroStar1.png";
				starPic2 = "Bravatec.Xamarin.Shell.Images.TordetroStar2.png";
			}


			// The rows are built only when empty. Later calls, including those from a tap, keep
			// the same images. Their tap handlers keep using the aq and answer objects captured on
			// this first call.
			if (sp_EmpStarsAvg.Children.Count == 0)
			{
				for (int i = 0; i < i_MaxStars; i++)
				{
					Image img_EmpAvg = new Image
					{
						ClassId = "imgEmpStarAvg" + aq.AppraisalQuestionId.ToString() + "_" + (i + 1).ToString()
						, Source = ImageSource.FromResource(starPic1, (Assembly)null)
					};
					// On narrow scroll views (under 325 wide) and on WPF or UWP, the star height
					// is capped at 35.
					if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "UWP")
					{
						img_EmpAvg.HeightRequest = 35;
					}
					img_EmpAvg.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						Command = new Command((s) =>
						{
							// The tapped star's position is the number after the last underscore
							// of its ClassId, e.g. "imgEmpStarAvg42_3" gives 3. Stars 1 to 3 are
							// then filled and the rest emptied.
							int i_ClickStar = int.Parse(img_EmpAvg.ClassId.Substring(img_EmpAvg.ClassId.LastIndexOf("_", StringComparison.Ordinal) + 1));
							int i_setcolor = 0;
							foreach (Image x in sp_EmpStarsAvg.Children)
							{
								if (i_setcolor < i_ClickStar)
								{
									x.Source = ImageSource.FromResource(starPic2);
								}
								else
								{
									x.Source = ImageSource.FromResource(starPic1);
								}
								i_setcolor++;
							}

							AppraisalAnswers aa_Pass = null;
							// When the employee may not edit and no answers are loaded, a new
							// answer with id 0 is used, so the captured answer is not changed.
							if (!b_EmployeeEdit && l_AppraisalAnswers.Count == 0)
							{
								aa_Pass = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
							}
							else
							{
								if (aa_Employee != null)
								{
									aa_Pass = aa_Employee;
								}
								else
								{
									aa_Pass = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
								}
							}
							// This assigns the captured parameter, so the new manager answer is
							// kept for later taps on this row.
							if (aa_Manager == null) { aa_Manager = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 }; }

							// The tapped value is set on the answer, and the method runs again to
							// recompute, save and redraw both rows.
							aa_Pass.AnswerValue = i_ClickStar.ToString();
							UpdateStarRatingAverage(aq, aa_Pass, aa_Manager);
						})
					});
					sp_EmpStarsAvg.Children.Add(img_EmpAvg);

					Image img_ManAvg = new Image
					{
						ClassId = "imgManStarAvg" + aq.AppraisalQuestionId.ToString() + "_" + (i + 1).ToString()
						, Source = ImageSource.FromResource(starPic1, (Assembly)null)
					};
					if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "UWP")
					{
						img_ManAvg.HeightRequest = 35;
					}
					img_ManAvg.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						Command = new Command((s) =>
						{
							// The manager row works the same way as the employee row, with the
							// roles swapped.
							int i_ClickStar = int.Parse(img_ManAvg.ClassId.Substring(img_ManAvg.ClassId.LastIndexOf("_", StringComparison.Ordinal) + 1));
							int i_setcolor = 0;
							foreach (Image x in sp_ManStarsAvg.Children)
							{
								if (i_setcolor < i_ClickStar)
								{
									x.Source = ImageSource.FromResource(starPic2);
								}
								else
								{
									x.Source = ImageSource.FromResource(starPic1);
								}
								i_setcolor++;
							}
							AppraisalAnswers aa_Pass = null;
							if (!b_ManagerEdit && l_AppraisalAnswers.Count == 0)
							{
								aa_Pass = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };
							}
							else
							{
								if (aa_Manager != null)
								{
									aa_Pass = aa_Manager;
								}
								else
								{
									aa_Pass = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };
								}
							}
							if (aa_Employee == null) { aa_Employee = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 }; }

							aa_Pass.AnswerValue = i_ClickStar.ToString();
							UpdateStarRatingAverage(aq, aa_Employee, aa_Pass);
						})
					});
					sp_ManStarsAvg.Children.Add(img_ManAvg);
				}
			}


			if (l_EmployeeAnswers.Count > 0)
			{
				// The minimum is set here but is replaced below, either by a stored override or by
				// the rounded average.
				d_AvgEmp = Convert.ToDouble(l_EmployeeAnswers.Min());
			}
			if (l_ManagerAnswers.Count > 0)
			{
				d_AvgMan = Convert.ToDouble(l_ManagerAnswers.Min());
			}

			AppraisalAnswers aa_ExistingOverridden_Employee = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId);
			if (aa_ExistingOverridden_Employee == null)
			{
				aa_ExistingOverridden_Employee = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId);
			}

			// An answer flagged AnswerOveridden == 1 keeps its own stored value instead of the
			// computed average. The flag is passed on so the star display can show the override.
			if (aa_ExistingOverridden_Employee != null && aa_ExistingOverridden_Employee.AnswerOveridden.HasValue && aa_ExistingOverridden_Employee.AnswerOveridden.Value == 1)
			{
				Double.TryParse(aa_ExistingOverridden_Employee.AnswerValue, out d_AvgEmp);
				b_Overridden = true;
			}
			else if (l_EmployeeAnswers.Count > 0)
			{
				// Math.Round uses banker's rounding by default. For example, answers 4, 3 and 0
				// average 2.33 and give 2. Answers 2 and 3 average 2.5 and also give 2, while an
				// average of 3.5 gives 4.
				d_AvgEmp = Math.Round(l_EmployeeAnswers.Average());
			}

			AppraisalAnswers aa_ExistingOverridden_Manager = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid);
			if (aa_ExistingOverridden_Manager == null)
			{
				aa_ExistingOverridden_Manager = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid);
			}

			if (aa_ExistingOverridden_Manager != null && aa_ExistingOverridden_Manager.AnswerOveridden.HasValue && aa_ExistingOverridden_Manager.AnswerOveridden.Value == 1)
			{
				Double.TryParse(aa_ExistingOverridden_Manager.AnswerValue, out d_AvgMan);
				b_OverriddenMan = true;
			}
			else if (l_ManagerAnswers.Count > 0)
			{
				d_AvgMan = Math.Round(l_ManagerAnswers.Average());
			}

			// The employee score is saved only when the employee may edit. A new answer with id 0
			// is created if none exists yet.
			if (b_EmployeeEdit)
			{
				if (aa_ExistingOverridden_Employee == null)
				{
					aa_ExistingOverridden_Employee = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
				}

				aa_ExistingOverridden_Employee.AnswerValue = d_AvgEmp.ToString();
				AddToUpdateAppraisalAnswersList(aa_ExistingOverridden_Employee);
			}

			// The manager score is saved the same way, but only when the manager may edit.
			if (b_ManagerEdit)
			{
				if (aa_ExistingOverridden_Manager == null)
				{
					aa_ExistingOverridden_Manager = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };
				}
				aa_ExistingOverridden_Manager.AnswerValue = d_AvgMan.ToString();
				AddToUpdateAppraisalAnswersList(aa_ExistingOverridden_Manager);
			}

			// The star rows are redrawn from the final scores, including overridden values.
			SetStarRatingSources(aq, sp_EmpStarsAvg, sp_ManStarsAvg, d_AvgEmp.ToString(), d_AvgMan.ToString(), "", b_Overridden ? 1 : 0, b_OverriddenMan ? 1 : 0);

			return new KeyValuePair<double, double>(d_AvgEmp, d_AvgMan);
		}
	}
}

/*
 * Turns picker, date picker, switch and star-tap input on the appraisal page into edits of
 * appraisal objectives and answers, and queues each edited record with
 * AddToUpdateAppraisalObjectivesList or AddToUpdateAppraisalAnswersList. The answer handlers find
 * their record the same way. They use the one cached in a QuestionAnswerState if there is one.
 * Otherwise they take the first match by question and user in l_UpdatedAppraisalAnswers, then in
 * l_AppraisalAnswers, and failing both they build a new record. The completion switch asks for
 * confirmation, marks the assignment complete, saves, and calls a stored procedure. A star tap
 * repaints the star row and recalculates the dependent ratings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Holds state for one question across repeated events: the question plus the employee and
        /// manager answer records once they are resolved, so later events reuse the same objects
        /// instead of searching again.
        /// </summary>
        private sealed class QuestionAnswerState
        {
            public AppraisalQuestions aq;
            public AppraisalAnswers aa_Employee;
            public AppraisalAnswers aa_Manager;
        }

        /// <summary>
        /// The comparison is ordinal, so it is case-sensitive and ignores culture.
        /// </summary>
        private static bool ObjectiveTypeStartsWith(AppraisalObjectives w, string s_CDG)
        {
            return w.ObjectiveType.StartsWith(s_CDG, StringComparison.Ordinal);
        }

        private void pickerCompleted_SelectedIndexChanged(AppraisalObjectives ao, PickerExtended p_CompletionType, object sender, EventArgs e)
        {
            // Index -1 means nothing is selected, and then nothing changes.
            if(p_CompletionType.SelectedIndex != -1)
            {
                // Only the "Set date" item shows the target and actual date rows; any other item
                // hides them.
                bool bIsDateTypeSelected = ((string)p_CompletionType.Items[p_CompletionType.SelectedIndex]).ToString() == "Set date";

                // The picker must sit in a Grid inside a StackLayout, and the date grids are
                // siblings in that StackLayout, tagged with the objective id; First throws if
                // either is missing.
                StackLayout sl_Parent = (StackLayout)((Grid)p_CompletionType.Parent).Parent;
                Grid grid_Target = (Grid)sl_Parent.Children.First(f => f is Grid && f.ClassId == "TargetCompletionDate_" + ao.AppraisalObjectiveId.ToString());
                Grid grid_Actual = (Grid)sl_Parent.Children.First(f => f is Grid && f.ClassId == "ActualCompletionDate_" + ao.AppraisalObjectiveId.ToString());

                grid_Target.IsVisible = bIsDateTypeSelected;
                grid_Actual.IsVisible = bIsDateTypeSelected;

                // The objective id is the text after the first underscore, so "CompletionType_42"
                // gives "42"; with no underscore, IndexOf returns -1, +1 makes 0, and the whole
                // ClassId is used.
                string s_Class = p_CompletionType.ClassId.Substring(p_CompletionType.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);
                
                AppraisalObjectives c_AppraisalObjective = null;
                // The already-edited copy wins over the loaded one, so earlier changes to the same
                // objective are kept; each list counts only when it holds exactly one match.
                if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
                {
                    c_AppraisalObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
                }
                else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
                {
                    c_AppraisalObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
                }

                // Stores the selected item's text itself, not its index.
                c_AppraisalObjective.CompletionType = (string)p_CompletionType.Items[p_CompletionType.SelectedIndex];
                AddToUpdateAppraisalObjectivesList(c_AppraisalObjective);
            }
        }

        private void DatePickerEmployee_Completed(QuestionAnswerState c_State, DatePickerExtended dp_Employee, object sender, DateChangedEventArgs e)
        {
            // The lookup runs only on the first change; after that the cached record is reused.
            if (c_State.aa_Employee == null)
            {
                c_State.aa_Employee = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                && c.MultiUserId == aav_Assign.EmployeeMultiUserId);

                if (c_State.aa_Employee == null)
                {
                    c_State.aa_Employee = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                    && c.MultiUserId == aav_Assign.EmployeeMultiUserId);
                }

                if (c_State.aa_Employee == null)
                {
                    // A new record gets id 0, empty comments and the assignment's ids.
                    c_State.aa_Employee = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = c_State.aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.EmployeeMultiUserId,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }
            }
            // Stored as text in day/month/year form, so the 5th of March becomes "05/03/" followed
            // by the four-digit year.
            c_State.aa_Employee.AnswerValue = dp_Employee.Date.ToString("dd/MM/yyyy");
            AddToUpdateAppraisalAnswersList(c_State.aa_Employee);
        }

        /// <summary>
        /// Same as the employee handler, but matches and creates answers under ManagerAnswerMuid.
        /// </summary>
        private void DatePickerManager_Completed(QuestionAnswerState c_State, DatePickerExtended dp_Manager, object sender, DateChangedEventArgs e)
        {
            if (c_State.aa_Manager == null)
            {
                c_State.aa_Manager = l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                    && c.MultiUserId == aav_Assign.ManagerAnswerMuid);

                if (c_State.aa_Manager == null)
                {
                    c_State.aa_Manager = l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                    && c.MultiUserId == aav_Assign.ManagerAnswerMuid);
                }

                if (c_State.aa_Manager == null)
                {
                    c_State.aa_Manager = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = c_State.aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.ManagerAnswerMuid,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }
            }
            c_State.aa_Manager.AnswerValue = dp_Manager.Date.ToString("dd/MM/yyyy");
            AddToUpdateAppraisalAnswersList(c_State.aa_Manager);
        }

        private async void AppraisalCompleteSwitch_Toggled(QuestionAnswerState c_State, string[] sa_Parameters, global::Xamarin.Forms.Switch sw, ToggledEventArgs e)
        {
            // Only switching on is handled; the reset to off further down fires this handler again
            // with false and ends here.
            if (!e.Value)
            {
                return;
            }

            // The prompt text comes from sa_Parameters[1], and the buttons are Yes and No.
            var answer = await this.DisplayActionSheet(sa_Parameters[1], null, null, "Yes", "No");

            if(answer == "Yes")
            {
                // Unlike the date handlers, this does not look up the manager answer, so
                // c_State.aa_Manager must already be set.
                c_State.aa_Manager.AnswerValue = "Yes";
                AddToUpdateAppraisalAnswersList(c_State.aa_Manager);

                // Status and completion time are set on the assignment before the save and the
                // status call below.
                aav_Assign.AppraisalStatus = "Complete";
                aav_Assign.CompleteDate = DateTime.Now;

                SaveNextAnswer(true);

                // Disabled so the switch cannot be turned back off after completion.
                sw.IsEnabled = false;
                // Sends the current user as amender with the assignment id and new status; the
                // result arrives in UpdateAppraisalStatusCompleted.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>()
                {
                    new Param("AmendId", this.DataManager.MultiUser.MultiUserId), //Shuld always be the manager, or the person who is pressing this button
                    new Param("AppraisalAssignId", this.aav_Assign.AppraisalAssignId),
                    new Param("Status", this.aav_Assign.AppraisalStatus)
                }, new AsyncCallback(this.UpdateAppraisalStatusCompleted));
            }
            else
            {
                // Any answer other than Yes, including dismissing the sheet, turns the switch back
                // off.
                sw.IsToggled = false;
            }
        }

        private void cstarpicker_TapGestureRecognizer_Tapped(QuestionAnswerState c_State, AppraisalSections as_Star, int i_Section, Image img_Emp, Image img_Man, object x)
        {
            string starPic1 = "Bravatec.Xamarin.Shell.Resources.star-1.png";
            string starPic2 = "Bravatec.Xamarin.Shell.Resources.star-2.png";

            // Only employee edits are handled; when b_EmployeeEdit is false a tap changes nothing.
            if (b_EmployeeEdit == true)
            {
                StackLayout sl_Stars = (StackLayout)img_Emp.Parent;

                // The star number is the text after the underscore, so "Star_3" gives 3;
                // Convert.ToInt32 throws if that text is not a number.
                int a_New = Convert.ToInt32(img_Emp.ClassId.Substring(img_Emp.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));

                // Every child of the row must be an Image with a numbered ClassId. Tapping star 3
                // of 5 shows stars 1–3 with star-2 and stars 4–5 with star-1.
                foreach(Image img in sl_Stars.Children)
                {
                    int a_OriginS = Convert.ToInt32(img.ClassId.Substring(img.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));

                    if(a_OriginS <= a_New)
                    {
                        img.Source = ImageSource.FromResource(starPic2);
                    }
                    else
                    {
                        img.Source = ImageSource.FromResource(starPic1);
                    }
                }

                if (c_State.aa_Employee == null)
                {
                    c_State.aa_Employee = this.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                && c.MultiUserId == this.aav_Assign.EmployeeMultiUserId);

                    if (c_State.aa_Employee == null)
                    {
                        c_State.aa_Employee = this.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == c_State.aq.AppraisalQuestionId
                        && c.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                    }

                    if (c_State.aa_Employee == null)
                    {
                        c_State.aa_Employee = new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = this.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = c_State.aq.AppraisalQuestionId,
                            MultiUserId = this.aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                }
                // The rating is stored as text, such as "3".
                c_State.aa_Employee.AnswerValue = a_New.ToString();
                AddToUpdateAppraisalAnswersList(c_State.aa_Employee);

                // We need to check for the first of the spirit talent ratings
                if(l_AppraisalQuestions.Count(c => c.QuestionType.Contains("Talent")) > 0)
                {
                    UpdateSpiritTalentRating(as_Star);
                }

                if (l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == i_Section) > 0)
                {
                    AppraisalQuestions c_AppraisalQuestion = l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == i_Section);
                    // Both answers are passed; aa_Manager is whatever this state holds and may
                    // still be null.
                    UpdateStarRatingAveragePercentage(c_AppraisalQuestion, c_State.aa_Employee, c_State.aa_Manager);
                }
                // The percentage type is excluded here because "StarRatingAveragePercentage" also
                // contains "StarRatingAverage", so without the exclusion that question would match
                // both checks.
                if (l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAverage") && !c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == i_Section) > 0)
                {
                    AppraisalQuestions c_AppraisalQuestion = l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAverage") && !f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == i_Section);
                    UpdateStarRatingAverage(c_AppraisalQuestion, c_State.aa_Employee, c_State.aa_Manager);
                }
                // Runs after every employee star tap, whatever the section.
                CheckTalentRatingParamsAndUpdate();
            }
        }
    }
}

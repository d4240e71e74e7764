/*
 * Builds a one-button grid whose button, when tapped, hides the grid and writes the current date
 * into the record it was built for. That record is an appraisal answer when no objective is given,
 * otherwise one of the objective's three date fields. The change is only queued on the shared
 * AppraisalsContent through AddToUpdateAppraisalAnswersList or AddToUpdateAppraisalObjectivesList;
 * nothing is saved here.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
namespace Bravatec.Xamarin.Shell
{
    public class DatePickerNullable : Grid
    {
        DataManager DataManager;
        AppraisalsContent ac_Current;

        public DatePickerNullable(DataManager dataManager, bool b_Editable, AppraisalsContent ac, string User, AppraisalAnswers aa, AppraisalQuestions aq, AppraisalObjectives ao, string ObjectiveDate)
        {
            DataManager = dataManager;
            ac_Current = ac;

            Button btnClear = new Button() { HorizontalOptions = LayoutOptions.FillAndExpand, Text = "-", TextColor = DataManager.Options.DarkerGrey, BackgroundColor = Color.White, HeightRequest = 20 };
            // A read-only control still shows the button but disables it, so the click handler
            // below cannot run.
            if (b_Editable == false)
            {
                btnClear.IsEnabled = false;
            }
            btnClear.Clicked += (sender, e) =>
            {
                // The grid hides itself before anything is recorded, even when User matches
                // neither role and no answer is queued.
                this.IsVisible = false;
                if (ao == null)
                {
                    if (User == "Employee")
                    {
                        // With no existing answer a new one is made with id 0, tied to the current
                        // assignment, the question and the employee's MultiUserId, so aq must be
                        // non-null here.
                        if (aa == null)
                        {
                            aa = new AppraisalAnswers()
                            { AppraisalAnswerId = 0, AppraisalAssignId = ac_Current.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = ac_Current.aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                        }
                        // The date is stored as text, and the '/' in the format becomes the
                        // current culture's date separator.
                        aa.AnswerValue = DateTime.Now.ToString("dd/MM/yyyy");
                        ac_Current.AddToUpdateAppraisalAnswersList(aa);
                    }
                    if (User == "Manager")
                    {
                        if (aa == null)
                        {
                            aa = new AppraisalAnswers()
                            { AppraisalAnswerId = 0, AppraisalAssignId = ac_Current.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = ac_Current.aav_Assign.ManagerMultiUserId, Comments = "", AnswerOveridden = 0 };
                        }
                        aa.AnswerValue = DateTime.Now.ToString("dd/MM/yyyy");
                        ac_Current.AddToUpdateAppraisalAnswersList(aa);
                    }
                }
                else
                {
                    // Formatting and parsing back keeps the current time only to the millisecond.
                    // An ObjectiveDate other than the three names below changes no date, yet the
                    // objective is still queued.
                    string s_Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    if (ObjectiveDate == "Completion")
                    {
                        ao.CompleteDate = DateTime.Parse(s_Date);
                    }
                    if (ObjectiveDate == "TargetCompletion")
                    {
                        ao.TargetCompletionDate = DateTime.Parse(s_Date);
                    }
                    if (ObjectiveDate == "ActualCompletion")
                    {
                        ao.ActualCompletionDate = DateTime.Parse(s_Date);
                    }
                    ac_Current.AddToUpdateAppraisalObjectivesList(ao);
                }
            };

            this.Children.Add(btnClear);
        }
    }
}

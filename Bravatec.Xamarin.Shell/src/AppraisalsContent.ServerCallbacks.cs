using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private void SaveNextAnswer(bool b_HideWindow)
        {
            if (l_UpdatedAppraisalAnswers.Count > 0)
            {
                AppraisalAnswers aa = l_UpdatedAppraisalAnswers[0];

                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "InsertUpdateAppraisalAnswer",
                          new List<Param>()
                          {
                      new Param("AmendId", DataManager.MultiUser.MultiUserId),
                      new Param("AppraisalAnswerId", aa.AppraisalAnswerId),
                      new Param("AppraisalQuestionId", aa.AppraisalQuestionId),
                      new Param("MultiUserId", aa.MultiUserId),
                      new Param("AppraisalAssignId", aa.AppraisalAssignId),
                      new Param("AnswerValue", aa.AnswerValue),
                      new Param("Comments", aa.Comments),
                      new Param("AnswerOveridden", aa.AnswerOveridden)
                          },
                          SaveAppraisalAnswersCompleted);
            }
            else if (l_UpdatedAppraisalObjectives.Count > 0)
            {
                AppraisalObjectives objective = l_UpdatedAppraisalObjectives[0];

                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "InsertUpdateAppraisalObjective",
                          new List<Param>()
                          {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalObjectiveId", objective.AppraisalObjectiveId),
                    new Param("MultiUserId", objective.MultiUserId),
                    new Param("CreatedOnAppraisalAssignId", objective.CreatedOnAppraisalAssignId),
                    new Param("ObjectiveTitle", objective.ObjectiveTitle),
                    new Param("ObjectiveDescription", objective.ObjectiveDescription),
                    new Param("ObjectiveType", objective.ObjectiveType),
                    new Param("ActionsPast", objective.ActionsPast),
                    new Param("ActionsFuture", objective.ActionsFuture),
                    new Param("Measure", objective.Measure),
                    new Param("SupportRequired", objective.SupportRequired),
                    new Param("EmployeeRating", objective.EmployeeRating),
                    new Param("ManagerRating", objective.ManagerRating),
                    new Param("Status", objective.Status),
                    new Param("CompleteDate", objective.CompleteDate),
                    new Param("EmployeeComments", objective.EmployeeComments),
                    new Param("ManagerComments", objective.ManagerComments),
                    new Param("CompletionType", objective.CompletionType),
                    new Param("TargetCompletionDate", objective.TargetCompletionDate),
                    new Param("ActualCompletionDate", objective.ActualCompletionDate),
                    new Param("Active", 1)
                          },
                          SaveAppraisalObjectivesCompleted);
            }
            else
            {
                if (aav_Assign.AppraisalId != 467 && aav_Assign.AppraisalStatus.Contains("Awaiting"))
                {
                    string newStatus = "Edited by Employee";

                    if (aav_Assign.AppraisalStatus.Contains("Line Manager"))
                        newStatus = "Edited by Line Manager";
                    else if (aav_Assign.AppraisalStatus.Contains("Manager"))
                        newStatus = "Edited by Manager";

                    aav_Assign.AppraisalStatus = newStatus;

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "UpdateAppraisalStatus",
                          new List<Param>()
                          {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Param("Status", newStatus)
                          },
                          UpdateAppraisalAssignCompleted);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                        OverlayController.HideOverlay();

                    if (!b_HideWindow)
                        DisplayAlert("Saved", "Answers saved", "OK");
                });
            }
        }

        private void GetAppraisalSectionsCompleted(IAsyncResult result)
        {
            try
            {
                l_AppraisalSections = DataManager.DataAccess.GetList<AppraisalSections>(result);
                Device.BeginInvokeOnMainThread(() =>
                {

                    if (aav_Assign.AppraisalId == 467)
                        l_AppraisalSections = l_AppraisalSections.Where(w => w.Title != "Allocation").ToList();

                    DrawAppraisalSections(l_AppraisalSections);

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "GetAppraisalQuestions",
                          new List<Param>()
                          {
                        new Param("AppraisalId", aav_Assign.AppraisalId),
                        new Param("HtmlDesc", 1),
#if !DEBUG
                        new Param("IncludeLinked", 1)
#endif
                          },
                          GetAppraisalQuestionsCompleted);

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "GetAppraisalObjectives",
                          new List<Param>()
                          {
                        new Param("MultiUserId", aav_Assign.EmployeeMultiUserId),
                        new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                        new Param("Html", 1)
                          },
                          GetAppraisalObjectivesCompleted);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetAppraisalQuestionsCompleted(IAsyncResult result)
        {
            try
            {
                l_AppraisalQuestions = DataManager.DataAccess.GetList<AppraisalQuestions>(result);
                Device.BeginInvokeOnMainThread(() =>
                {

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                          "GetAppraisalAnswers",
                          new List<Param>()
                          {
                        new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                        new Param("Html", 1),
#if !DEBUG
                        new Param("IncludeLinked", 1)
#endif
                          },
                          GetAppraisalAnswersCompleted);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetAppraisalAnswersCompleted(IAsyncResult result)
        {
            try
            {
                l_AllAnswers = DataManager.DataAccess.GetList<AppraisalAnswers>(result);
                Device.BeginInvokeOnMainThread(() =>
                {

                    l_AppraisalAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId == aav_Assign.AppraisalAssignId).ToList();

                    l_PreviousEmployeeAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId != aav_Assign.AppraisalAssignId && w.MultiUserId == aav_Assign.EmployeeMultiUserId).ToList();
                    l_PreviousManagerAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId != aav_Assign.AppraisalAssignId && w.MultiUserId != aav_Assign.EmployeeMultiUserId).ToList();

                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;

                    SubmitButtonText();

                    if ((DataManager.MultiUser.MultiId == 692 &&
                         aav_Assign.Title.StartsWith("Job Chat", StringComparison.Ordinal)) ||
                           string.IsNullOrWhiteSpace(aav_Assign.Introduction))
                    {
                        Grid g = (Grid)sl_AppraisalSections.Children.First();
                        g.BackgroundColor = Color.White;
                        ((Label)g.Children.First(f => f is Label)).TextColor = DataManager.Options.Primary;

                        l_AppraisalSections = l_AppraisalSections.OrderBy(o => o.SectionOrder).ToList();

                        DrawAppraisalQuestions(l_AppraisalSections[0].AppraisalSectionId);
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetAppraisalObjectivesCompleted(IAsyncResult result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    l_AppraisalObjectives = DataManager.DataAccess.GetList<AppraisalObjectives>(result);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void SaveAppraisalAnswersCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_AnswerId = DataManager.DataAccess.GetList<IdObj>(result);

                if (l_AnswerId.Count == 1 && l_UpdatedAppraisalAnswers.Count > 0)
                {
                    int i_AnswerId = l_AnswerId[0].Id;

                    AppraisalAnswers aa = l_UpdatedAppraisalAnswers[0];
                    aa.AppraisalAnswerId = i_AnswerId;

                    AppraisalAnswers aa2 = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalAnswerId == i_AnswerId);

                    if (aa2 != null)
                    {
                        aa2.AnswerOveridden = aa.AnswerOveridden;
                        aa2.AnswerValue = aa.AnswerValue;
                        aa2.AppraisalAssignId = aa.AppraisalAssignId;
                        aa2.AppraisalQuestionId = aa.AppraisalQuestionId;
                        aa2.Comments = aa.Comments;
                        aa2.MultiUserId = aa.MultiUserId;
                    }
                    else
                    {
                        l_AppraisalAnswers.Add(aa);
                    }

                    l_UpdatedAppraisalAnswers.RemoveAt(0);

                    SaveNextAnswer(b_HideWindow);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                        OverlayController.HideOverlay();
                });
            }
        }

        private void SaveAppraisalObjectivesCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_AnswerId = DataManager.DataAccess.GetList<IdObj>(result);

                if (l_AnswerId.Count == 1)
                {
                    int i_AnswerId = l_AnswerId[0].Id;

                    AppraisalObjectives o = l_UpdatedAppraisalObjectives[0];
                    o.AppraisalObjectiveId = i_AnswerId;

                    AppraisalObjectives o2 = l_AppraisalObjectives.FirstOrDefault(f => f.AppraisalObjectiveId == i_AnswerId);

                    if (o2 != null)
                    {
                        o2.ActionsFuture = o.ActionsFuture;
                        o2.ActionsPast = o.ActionsPast;
                        o2.Active = o.Active;
                        o2.ActualCompletionDate = o.ActualCompletionDate;
                        o2.CompleteDate = o.CompleteDate;
                        o2.CompletionType = o.CompletionType;
                        o2.EmployeeComments = o.EmployeeComments;
                        o2.EmployeeRating = o.EmployeeRating;
                        o2.ManagerComments = o.ManagerComments;
                        o2.ManagerRating = o.ManagerRating;
                        o2.Measure = o.Measure;
                        o2.MultiUserId = o.MultiUserId;
                        o2.ObjectiveDescription = o.ObjectiveDescription;
                        o2.ObjectiveTitle = o.ObjectiveTitle;
                        o2.ObjectiveType = o.ObjectiveType;
                        o2.Status = o.Status;
                        o2.SupportRequired = o.SupportRequired;
                        o2.TargetCompletionDate = o.TargetCompletionDate;
                    }
                    else
                    {
                        l_AppraisalObjectives.Add(o);
                    }

                    l_UpdatedAppraisalObjectives.RemoveAt(0);

                    SaveNextAnswer(b_HideWindow);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                        OverlayController.HideOverlay();
                });
            }
        }

        private void UpdateAppraisalAssignCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    SubmitButtonText();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void UpdateAppraisalStatusCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (b_EmployeeEdit)
                        b_EmployeeEdit = false;

                    if (b_ManagerEdit)
                        b_ManagerEdit = false;

                    btn_Save.IsEnabled = false;
                    btn_Submit.IsEnabled = false;
                    btn_Complete.IsEnabled = false;

                    if (b_MFGUser)
                        DisplayAlert("Submitted", "MFG course submitted", "OK");
                    else
                        DisplayAlert("Submitted", "Appraisal submitted", "OK");

                    DataManager.b_RefreshAppraisalAssignList = true;
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }


        private bool CheckMandatoryQuestions()
        {
            bool b_Submit = true;

            foreach (AppraisalQuestions aqp in l_AppraisalQuestions)
            {
                bool b_Mandatory = false;

                if (!string.IsNullOrEmpty(aqp.Mandatory))
                {
                    if (new string[] { "Employee", "EmployeeAndManager" }.Contains(aqp.Mandatory) && b_EmployeeEdit)
                    {
                        b_Mandatory = true;
                    }
                    else if (new string[] { "Manager", "EmployeeAndManager" }.Contains(aqp.Mandatory) && b_ManagerEdit)
                    {
                        b_Mandatory = true;
                    }
                    else if (aqp.Mandatory == "ManagerIfEmployee" && b_ManagerEdit &&
                        l_AppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId) == 1)
                    {
                        b_Mandatory = true;
                    }
                }

                if (b_Mandatory)
                {
                    AppraisalSections sect = l_AppraisalSections.Single(s => s.AppraisalSectionId == aqp.AppraisalSectionId);

                    if (!new string[] { "Subtitle", "Divider", "PersonalDevelopment", "PrilevioSummaryGraph", "Objectives", "DocumentUploader" }.Contains(aqp.QuestionType))
                    {
                        if (!AppraisalQuestionAnswered(UserType, aqp))
                        {
                            DisplayAlert("Incomplete", "Please ensure that you answer and enter comments for all mandatory questions.\r\n\r\nQuestion: " + aqp.Title, "OK");

                            DrawAppraisalQuestions(aqp.AppraisalSectionId);
                            EnableOrDisableSubmitButton(aqp.AppraisalSectionId);
                            SectionPicker(sect);

                            b_Submit = false;
                            break;
                        }
                    }
                    else
                    {
                        if ((DataManager.MultiUser.MultiId == 39927 && new string[] { "Objectives" }.Contains(aqp.QuestionType)) && !AppraisalQuestionAnswered(UserType, aqp))
                        {
                            DisplayAlert("Incomplete", "Please ensure that you answer and enter comments for all mandatory questions", "OK");

                            DrawAppraisalQuestions(aqp.AppraisalSectionId);
                            EnableOrDisableSubmitButton(aqp.AppraisalSectionId);
                            SectionPicker(sect);

                            b_Submit = false;
                            break;
                        }
                    }
                }
            }

            return b_Submit;
        }

        private bool AppraisalQuestionAnswered(string UserType, AppraisalQuestions qp)
        {
            bool b_Answered = true;

            AppraisalAnswers aa = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

            if (aa == null)
                aa = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

            AppraisalAnswers mgr = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

            if (mgr == null)
                mgr = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

            if (UserType == "Employee" && !new string[] { "Text", "TextPercentage", "TextDecimalValue" }.Contains(qp.QuestionType))
            {
                if (aa == null || (aa != null && aa.AnswerValue == ""))
                {
                    if (qp.Target.Contains("Employee"))
                    {
                        if (!(qp.QuestionType == "Objectives" && (qp.QuestionParameters.StartsWith("EATBusiness", StringComparison.Ordinal) ||
                                                                qp.QuestionParameters.StartsWith("Not Carried - EATBusiness", StringComparison.Ordinal) ||
                                                                qp.QuestionParameters.StartsWith("DirectorNotCarried", StringComparison.Ordinal))))
                            b_Answered = false;
                    }
                }
            }

            if (UserType == "Manager" && !new string[] { "Text", "TextPercentage", "TextDecimalValue" }.Contains(qp.QuestionType))
            {
                if (mgr == null || (mgr != null && mgr.AnswerValue == ""))
                {
                    if (qp.Target.Contains("Manager"))
                    {
                        if (!(qp.QuestionType == "Objectives" && (qp.QuestionParameters.StartsWith("EATBusiness", StringComparison.Ordinal) ||
                                                               qp.QuestionParameters.StartsWith("Not Carried - EATBusiness", StringComparison.Ordinal) ||
                                                               qp.QuestionParameters.StartsWith("DirectorNotCarried", StringComparison.Ordinal))))
                            b_Answered = false;

                        return b_Answered;
                    }
                }
            }

            if (!qp.QuestionType.Contains("NoComments") && !qp.QuestionType.Contains("DatePickerTargetOnly") &&
               !new string[] { "PrilevioBudgetNoPercentage", "ClickableSpiritTalentRating" }.Contains(qp.QuestionType))
            {
                if (new string[] { "NoEmployeeComms", "EATBusinessPeople", "EATBusinessCustomer", "EATBusinessShareHolder", "Not Carried - EATBusinessPeople", "Not Carried - EATBusinessCustomer", "Not Carried - EATBusinessShareHolder",
                                      "DirectorNotCarriedObjectivePeople", "DirectorNotCarriedObjectiveCustomer", "DirectorNotCarriedObjectiveShareholder", "DirectorNotCarriedStrength", "DirectorNotCarriedAreas" }.Contains(qp.QuestionParameters))
                {
                    //don't need comments
                }
                else
                {
                    List<string> l = null;

                    if (UserType == "Employee" && new string[] { "Employee", "EmployeeAndManager" }.Contains(qp.Target))
                    {
                        if (aa != null)
                            l = aa.Comments.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    else if (UserType == "Manager" && new string[] { "Manager", "EmployeeAndManager" }.Contains(qp.Target))
                    {
                        if (mgr != null)
                            l = mgr.Comments.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (l != null)
                    {
                        bool b_HasComment = false;

                        foreach (string s in l)
                        {
                            if (s.Trim().Length > 10)
                            {
                                b_HasComment = true;
                            }
                        }

                        if (!b_HasComment)
                        {
                            b_Answered = false;
                        }
                    }
                    else
                    {
                        b_Answered = false;
                    }
                }
            }

            return b_Answered;
        }

    }
}

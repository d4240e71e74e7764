using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private sealed partial class da
        {
            internal void EmployeeAverageSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = cju.cjt.cfh.cdy;

                if (page.d_ValSlider.ToString() != d_Value.ToString())
                {
                    lbl_EmpSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_EmpSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                if (cju.aa_Employee == null)
                {
                    cju.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = cju.cjt.aq.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                cju.aa_Employee.AnswerValue = d_Value.ToString();
                if (page.d_ValSlider.ToString() != d_Value.ToString())
                {
                    cju.aa_Employee.AnswerOveridden = 1;
                }
                else
                {
                    cju.aa_Employee.AnswerOveridden = 0;
                }
                if (page.b_EmployeeEdit)
                {
                    page.AddToUpdateAppraisalAnswersList(cju.aa_Employee);
                }
            }

            internal void ManagerAverageSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = cju.cjt.cfh.cdy;

                if (page.d_ManValSlider.ToString() != d_Value.ToString())
                {
                    lbl_ManSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_ManSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                if (cju.aa_Manager == null)
                {
                    cju.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = cju.cjt.aq.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                cju.aa_Manager.AnswerValue = d_Value.ToString();
                if (page.d_ManValSlider.ToString() != d_Value.ToString())
                {
                    cju.aa_Manager.AnswerOveridden = 1;
                }
                else
                {
                    cju.aa_Manager.AnswerOveridden = 0;
                }
                if (page.b_ManagerEdit)
                {
                    page.AddToUpdateAppraisalAnswersList(cju.aa_Manager);
                }
            }

            internal void EmployeeSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                dj toggle = new dj();
                toggle.cld = this;
                toggle.sw = (Switch)sender;
                var page = cju.cjt.cfh.cdy;

                if (cju.cjt.aq.QuestionType == "AutomateSubmission")
                {
                    if (cju.aa_Employee == null)
                    {
                        cju.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                            ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                            ?? new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = cju.cjt.aq.AppraisalQuestionId,
                                MultiUserId = page.aav_Assign.EmployeeMultiUserId,
                                Comments = "",
                                AnswerOveridden = 0
                            };
                    }

                    if (toggle.sw.IsToggled)
                    {
                        if (sa_Parameters[0] == "Yes")
                        {
                            Device.BeginInvokeOnMainThread(toggle.cle);
                            return;
                        }
                    }
                    else
                    {
                        cju.aa_Employee.AnswerValue = "No";
                        page.AddToUpdateAppraisalAnswersList(cju.aa_Employee);
                    }
                }
            }

            internal void ManagerSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                dl toggle = new dl();
                toggle.clj = this;
                toggle.sw = (Switch)sender;
                var page = cju.cjt.cfh.cdy;

                if (cju.cjt.aq.QuestionType == "AutomateSubmission")
                {
                    if (cju.aa_Manager == null)
                    {
                        cju.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerMultiUserId)
                            ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == cju.cjt.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerMultiUserId)
                            ?? new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = cju.cjt.aq.AppraisalQuestionId,
                                MultiUserId = page.aav_Assign.ManagerMultiUserId,
                                Comments = "",
                                AnswerOveridden = 0
                            };
                    }

                    if (toggle.sw.IsToggled)
                    {
                        if (sa_Parameters[0] == "Yes")
                        {
                            Device.BeginInvokeOnMainThread(toggle.clk);
                            return;
                        }
                    }
                    else
                    {
                        cju.aa_Manager.AnswerValue = "No";
                        page.AddToUpdateAppraisalAnswersList(cju.aa_Manager);
                    }
                }
            }

            internal void SsoGuidReceived(IAsyncResult result)
            {
                try
                {
                    string s_SsoGuid = cju.cjt.cfh.cdy.DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        wb_Results.Source = "https://dashboard.example/webview/client/AppraisalAll.aspx?multiuserid="
                            + ((MultiUser)cju.cjt.cfh.cdy.DataManager.MultiUser).MultiUserId
                            + "&SSO=" + s_SsoGuid;
                    });
                }
                catch (Exception ex)
                {
                    cju.cjt.cfh.cdy.DataManager.GenericFaultHandling(ex);
                }
            }
        }

        private sealed class EmployeeSliderScope
        {
            public Label lbl_EmpSliderValue;
            public da QuestionScope;

            internal void EmployeeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = QuestionScope.cju.cjt.cfh.cdy;
                var question = QuestionScope.cju.cjt.aq;

                lbl_EmpSliderValue.Text = d_Value.ToString() + " / " + question.QuestionParameters.Substring(question.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1);

                if (QuestionScope.cju.aa_Employee == null)
                {
                    QuestionScope.cju.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = question.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                QuestionScope.cju.aa_Employee.AnswerValue = d_Value.ToString();
                page.AddToUpdateAppraisalAnswersList(QuestionScope.cju.aa_Employee);

                Func<AppraisalQuestions, bool> isAverage = c => c.QuestionType == "SliderRatingAverage"
                    && c.QuestionParameters.Contains(question.AppraisalQuestionId.ToString())
                    && c.Target.Contains("Employee");
                if (page.l_AppraisalQuestions.Count(isAverage) == 1)
                {
                    AppraisalQuestions aq_Average = page.l_AppraisalQuestions.First(isAverage);
                    page.UpdateSliderRatingAverage(aq_Average);
                }
            }
        }

        private sealed class ManagerSliderScope
        {
            public Label lbl_ManSliderValue;
            public AppraisalSections as_Sec;
            public da QuestionScope;

            internal void ManagerSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = QuestionScope.cju.cjt.cfh.cdy;
                var question = QuestionScope.cju.cjt.aq;

                lbl_ManSliderValue.Text = d_Value.ToString() + " / " + question.QuestionParameters.Substring(question.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1);

                Func<AppraisalQuestions, bool> isAverage = c => c.QuestionType == "SliderRatingAverage"
                    && c.QuestionParameters.Contains(question.AppraisalQuestionId.ToString())
                    && c.Target.Contains("Manager");
                if (page.l_AppraisalQuestions.Count(isAverage) == 1)
                {
                    AppraisalQuestions aq_Average = page.l_AppraisalQuestions.First(isAverage);
                    page.UpdateSliderRatingAverage(aq_Average);
                }

                if (((MultiUser)page.DataManager.MultiUser).MultiId == 39927)
                {
                    if (as_Sec.Title.StartsWith("A6", StringComparison.Ordinal))
                    {
                        page.UpdateSpiritTalentRating(as_Sec);
                    }
                    else if (page.aav_Assign.Title.StartsWith("EAT. Director's Annual Review FY15", StringComparison.Ordinal) && as_Sec.Title.StartsWith("A4", StringComparison.Ordinal))
                    {
                        page.UpdateSpiritTalentRating(as_Sec);
                    }
                    else if (as_Sec.Title.StartsWith("A4", StringComparison.Ordinal))
                    {
                        page.UpdateSpiritTalentRating(as_Sec);
                    }
                }

                if (QuestionScope.cju.aa_Manager == null)
                {
                    QuestionScope.cju.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = question.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                QuestionScope.cju.aa_Manager.AnswerValue = d_Value.ToString();
                page.AddToUpdateAppraisalAnswersList(QuestionScope.cju.aa_Manager);
            }
        }

        private sealed partial class dd
        {
            public Button btn_EmpNum;
            public string NumberBg;
            public string NumberDescription;
            public Button btn_ManNum;
            public da QuestionScope;
        }
    }
}

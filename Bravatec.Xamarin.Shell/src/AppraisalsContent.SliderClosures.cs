/*
 * Event handlers for appraisal question controls: sliders, yes/no switches and a callback that
 * points a results web view at a page URL. Each handler reaches the page through
 * answers.question.section.page. It then finds the employee or manager AppraisalAnswers record,
 * writes the new value into it and passes it to AddToUpdateAppraisalAnswersList. The record is
 * looked up first in l_UpdatedAppraisalAnswers, then in l_AppraisalAnswers, and otherwise created
 * with AppraisalAnswerId 0. Scope objects carry the controls and the shared ControlsScope that
 * each handler needs. Per-question sliders also ask the page to recompute a matching
 * SliderRatingAverage question.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private sealed partial class ControlsScope
        {
            /// <summary>
            /// Handles the employee's average slider: shows the rounded value against d_Max and
            /// marks the employee answer as overridden when the value differs from
            /// page.d_ValSlider.
            /// </summary>
            internal void EmployeeAverageSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                // Math.Round defaults to round-half-to-even, so a slider at 2.5 gives 2 and one at
                // 3.5 gives 4; every later step uses this rounded value.
                double d_Value = Math.Round(e.NewValue);
                var page = answers.question.section.page;

                // The compare uses the text of both numbers. With d_ValSlider at 3, a d_Max of 5
                // and the slider moved to 4, the label reads "4 / 5 * Overidden"; moving back to 3
                // drops the suffix.
                if (page.d_ValSlider.ToString() != d_Value.ToString())
                {
                    lbl_EmpSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_EmpSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                // The record is cached on answers, so the lookup runs only on the first change.
                // Checking the updated list first reuses an edit that is not yet saved rather than
                // a stale loaded copy.
                if (answers.aa_Employee == null)
                {
                    answers.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = answers.question.aq.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                // AnswerValue and AnswerOveridden are set again on every change, so the flag
                // follows the current position instead of staying set once overridden.
                answers.aa_Employee.AnswerValue = d_Value.ToString();
                if (page.d_ValSlider.ToString() != d_Value.ToString())
                {
                    answers.aa_Employee.AnswerOveridden = 1;
                }
                else
                {
                    answers.aa_Employee.AnswerOveridden = 0;
                }
                // Without b_EmployeeEdit the in-memory record still changes but is not queued for
                // update.
                if (page.b_EmployeeEdit)
                {
                    page.AddToUpdateAppraisalAnswersList(answers.aa_Employee);
                }
            }

            /// <summary>
            /// Manager counterpart of the employee average slider, using d_ManValSlider,
            /// lbl_ManSliderValueAvg, b_ManagerEdit and the assignment's ManagerAnswerMuid.
            /// </summary>
            internal void ManagerAverageSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = answers.question.section.page;

                if (page.d_ManValSlider.ToString() != d_Value.ToString())
                {
                    lbl_ManSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_ManSliderValueAvg.Text = d_Value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                if (answers.aa_Manager == null)
                {
                    answers.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
                        ?? new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = answers.question.aq.AppraisalQuestionId,
                            MultiUserId = page.aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }

                answers.aa_Manager.AnswerValue = d_Value.ToString();
                if (page.d_ManValSlider.ToString() != d_Value.ToString())
                {
                    answers.aa_Manager.AnswerOveridden = 1;
                }
                else
                {
                    answers.aa_Manager.AnswerOveridden = 0;
                }
                if (page.b_ManagerEdit)
                {
                    page.AddToUpdateAppraisalAnswersList(answers.aa_Manager);
                }
            }

            /// <summary>
            /// Handles the employee switch. Only AutomateSubmission questions react; for any other
            /// question type the toggle changes nothing here.
            /// </summary>
            internal void EmployeeSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                // The scope object holds this ControlsScope and the sending switch so that the
                // deferred toggle.cle callback can act on them later.
                EmployeeToggleScope toggle = new EmployeeToggleScope();
                toggle.controls = this;
                toggle.sw = (Switch)sender;
                var page = answers.question.section.page;

                if (answers.question.aq.QuestionType == "AutomateSubmission")
                {
                    if (answers.aa_Employee == null)
                    {
                        answers.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                            ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
                            ?? new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = answers.question.aq.AppraisalQuestionId,
                                MultiUserId = page.aav_Assign.EmployeeMultiUserId,
                                Comments = "",
                                AnswerOveridden = 0
                            };
                    }

                    // Turning the switch on when the first question parameter is "Yes" hands work
                    // to toggle.cle on the main thread and sets no answer here. Turning it on
                    // otherwise does nothing. Turning it off stores "No" and queues the record
                    // whatever the edit flags say.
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
                        answers.aa_Employee.AnswerValue = "No";
                        page.AddToUpdateAppraisalAnswersList(answers.aa_Employee);
                    }
                }
            }

            /// <summary>
            /// Manager counterpart of the employee switch handler. It looks the record up by
            /// ManagerMultiUserId and defers to toggle.clk.
            /// </summary>
            internal void ManagerSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                ManagerToggleScope toggle = new ManagerToggleScope();
                toggle.controls = this;
                toggle.sw = (Switch)sender;
                var page = answers.question.section.page;

                if (answers.question.aq.QuestionType == "AutomateSubmission")
                {
                    if (answers.aa_Manager == null)
                    {
                        answers.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerMultiUserId)
                            ?? page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && c.MultiUserId == page.aav_Assign.ManagerMultiUserId)
                            ?? new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = page.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = answers.question.aq.AppraisalQuestionId,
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
                        answers.aa_Manager.AnswerValue = "No";
                        page.AddToUpdateAppraisalAnswersList(answers.aa_Manager);
                    }
                }
            }

            /// <summary>
            /// Async completion callback: GetObject reads the StringResult from the finished call,
            /// and the web view source is then set on the main thread.
            /// </summary>
            internal void SsoGuidReceived(IAsyncResult result)
            {
                try
                {
                    // Failures while reading the result go to GenericFaultHandling. The lambda
                    // below runs later on the main thread, outside this try block.
                    string s_SsoGuid = answers.question.section.page.DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The query carries the signed-in user's MultiUserId and the received
                        // value as the SSO parameter.
                        wb_Results.Source = "https://dashboard.example/webview/client/AppraisalAll.aspx?multiuserid="
                            + ((MultiUser)answers.question.section.page.DataManager.MultiUser).MultiUserId
                            + "&SSO=" + s_SsoGuid;
                    });
                }
                catch (Exception ex)
                {
                    answers.question.section.page.DataManager.GenericFaultHandling(ex);
                }
            }
        }

        /// <summary>
        /// Binds one per-question employee slider to its value label and the shared ControlsScope.
        /// </summary>
        private sealed class EmployeeSliderScope
        {
            public Label lbl_EmpSliderValue;
            public ControlsScope controls;

            internal void EmployeeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = controls.answers.question.section.page;
                var question = controls.answers.question.aq;

                // The maximum shown is the part of QuestionParameters after the first "-". "1-10"
                // at 7 gives "7 / 10". With no "-", IndexOf returns -1, so the substring starts at
                // 0 and the whole text is shown.
                lbl_EmpSliderValue.Text = d_Value.ToString() + " / " + question.QuestionParameters.Substring(question.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1);

                if (controls.answers.aa_Employee == null)
                {
                    controls.answers.aa_Employee = page.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.EmployeeMultiUserId)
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

                controls.answers.aa_Employee.AnswerValue = d_Value.ToString();
                // Unlike the average sliders, this queues the answer on every change with no
                // edit-flag check.
                page.AddToUpdateAppraisalAnswersList(controls.answers.aa_Employee);

                // An average question matches when its type is SliderRatingAverage, its parameters
                // contain this question's id as text and its Target mentions Employee.
                Func<AppraisalQuestions, bool> isAverage = c => c.QuestionType == "SliderRatingAverage"
                    && c.QuestionParameters.Contains(question.AppraisalQuestionId.ToString())
                    && c.Target.Contains("Employee");
                // The average is recomputed only when exactly one question matches; with none or
                // several, no average is updated.
                if (page.l_AppraisalQuestions.Count(isAverage) == 1)
                {
                    AppraisalQuestions aq_Average = page.l_AppraisalQuestions.First(isAverage);
                    page.UpdateSliderRatingAverage(aq_Average);
                }
            }
        }

        /// <summary>
        /// Binds one per-question manager slider to its label, its section and the shared
        /// ControlsScope. It also drives section-based rating updates for one MultiId.
        /// </summary>
        private sealed class ManagerSliderScope
        {
            public Label lbl_ManSliderValue;
            public AppraisalSections as_Sec;
            public ControlsScope controls;

            /// <summary>
            /// Order of work: update the label, recompute a matching manager average, run the
            /// section rating update, then store and queue the manager answer.
            /// </summary>
            internal void ManagerSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                double d_Value = Math.Round(e.NewValue);
                var page = controls.answers.question.section.page;
                var question = controls.answers.question.aq;

                lbl_ManSliderValue.Text = d_Value.ToString() + " / " + question.QuestionParameters.Substring(question.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1);

                Func<AppraisalQuestions, bool> isAverage = c => c.QuestionType == "SliderRatingAverage"
                    && c.QuestionParameters.Contains(question.AppraisalQuestionId.ToString())
                    && c.Target.Contains("Manager");
                if (page.l_AppraisalQuestions.Count(isAverage) == 1)
                {
                    AppraisalQuestions aq_Average = page.l_AppraisalQuestions.First(isAverage);
                    page.UpdateSliderRatingAverage(aq_Average);
                }

                // Only users whose MultiId equals this value get the section rating update.
                if (((MultiUser)page.DataManager.MultiUser).MultiId == 39927)
                {
                    // All three branches make the same call, so in effect any section whose title
                    // starts with "A6" or "A4" triggers UpdateSpiritTalentRating.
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

                // The manager record is keyed by ManagerAnswerMuid, as in the manager average
                // slider.
                if (controls.answers.aa_Manager == null)
                {
                    controls.answers.aa_Manager = page.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == question.AppraisalQuestionId && f.MultiUserId == page.aav_Assign.ManagerAnswerMuid)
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

                controls.answers.aa_Manager.AnswerValue = d_Value.ToString();
                page.AddToUpdateAppraisalAnswersList(controls.answers.aa_Manager);
            }
        }

        private sealed partial class NumberButtonScope
        {
            /// <summary>
            /// Holds the employee and manager number buttons with their background and description
            /// text, plus the shared ControlsScope.
            /// </summary>
            public Button btn_EmpNum;
            public string NumberBg;
            public string NumberDescription;
            public Button btn_ManNum;
            public ControlsScope controls;
        }
    }
}

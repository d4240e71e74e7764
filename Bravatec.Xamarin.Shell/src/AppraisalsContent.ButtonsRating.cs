/*
 * Builds a row of numbered rating buttons for one appraisal question, either on the employee side
 * or the manager side, and handles the confirmation of a submit switch. Both populate methods read
 * the comma-separated QuestionParameters: the first item is the number of buttons, the second is
 * the label text, and when "UserAnswer" is present the next two items name a section and a
 * question whose stored employee answer replaces that label text. A button is only added when its
 * container has no child with the same ClassId yet. A click on an enabled side recolours the row,
 * resolves or creates the answer record for that side, queues it through
 * AddToUpdateAppraisalAnswersList and then refreshes the matching NumberRatingAverage questions
 * and the talent rating. OnSubmitClick asks Yes or No, and on Yes marks the assignment complete,
 * saves it, locks the switch and sends the new status to the server procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Net.Http;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Fills the employee row for question aq. It expects ly_Content to hold a StackLayout with
        /// ClassId "ButtonList_Employee_{AppraisalQuestionId}", and that layout to hold a Label
        /// with ClassId "ButtonLabel_{AppraisalQuestionId}". The aa argument is only read to
        /// highlight the answer that is already saved.
        /// </summary>
        void PopulateEmployeeButtonsRating(AppraisalSections asn, AppraisalQuestions aq, AppraisalAnswers aa)
        {
            StackLayout ly = null;
            Label lb = null;
            // For example, "5,Rate your goals" gives 5 buttons and that label text.
            // "5,Goals,Q1,UserAnswer" gives 4 items, which enables the UserAnswer lookup below.
            string[] sa_Parameters = aq.QuestionParameters.Split(',');
            int i_Rating = Convert.ToInt32(sa_Parameters[0].ToString());
            // The width leaves room for about three button widths per rating plus one. For
            // example, Width 400 with 5 ratings gives Floor(400 / 16) = 25.
            int i_Width = Convert.ToInt32(Math.Floor((double)((double)this.Width / (double)((i_Rating * 3) + 1))));

            ly = (StackLayout)this.ly_Content.FindByClassId("ButtonList_Employee_" + aq.AppraisalQuestionId);
            lb = (Label)ly.FindByClassId("ButtonLabel_" + aq.AppraisalQuestionId);
            bool b_UserAnswer = false;
            // The Length check makes sure indexes 1 and 2 exist before they are used as a section
            // name and a question name.
            if (sa_Parameters.Length > 2)
            {
                if (sa_Parameters.Contains("UserAnswer"))
                {
                    try
                    {
                        // First throws when nothing matches. That jumps to the catch, where
                        // b_UserAnswer stays false and sa_Parameters[1] keeps its original text.
                        AppraisalSections asn_UserAnswer = this.l_AppraisalSections.First(f => f.Name == sa_Parameters[1]);
                        if (asn_UserAnswer != null)
                        {
                            AppraisalQuestions aq_UserAnswer = this.l_AppraisalQuestions.First(f => f.AppraisalSectionId == asn_UserAnswer.AppraisalSectionId && f.Name == sa_Parameters[2]);
                            if (aq_UserAnswer != null)
                            {
                                AppraisalAnswers aa_UserAnswer = this.l_AppraisalAnswers.First(f => f.AppraisalQuestionId == aq_UserAnswer.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                if (aa_UserAnswer != null)
                                {
                                    // This overwrites the label text with the employee's stored
                                    // value for the referenced question. The same value is later
                                    // compared against button numbers, so the matching button is
                                    // widened.
                                    sa_Parameters[1] = aa_UserAnswer.AnswerValue;
                                    b_UserAnswer = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine(sa_Parameters[3]);
                        b_UserAnswer = false;
                    }

                }
            }
            // The label takes either the literal second parameter or the value found by the
            // UserAnswer lookup.
            lb.Text = sa_Parameters[1];
            lb.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Buttons are numbered from 1 to i_Rating, with ClassIds such as "ButtonEE_3_42" for
            // rating 3 of question 42.
            for (int i = 1; i <= i_Rating; i++)
            {

                // If a button with this ClassId already exists, it is left as it is, with its old
                // colour and handler, so calling this method again does not add duplicates.
                if (ly.FindByClassId("ButtonEE_" + i + "_" + aq.AppraisalQuestionId) == null)
                {
                    Button btn_EmpNum = new Button();
                    btn_EmpNum.BackgroundColor = Color.White;
                    btn_EmpNum.ClassId = "ButtonEE_" + i + "_" + aq.AppraisalQuestionId;
                    btn_EmpNum.BorderWidth = 0.5;
                    btn_EmpNum.WidthRequest = i_Width;
                    btn_EmpNum.HorizontalOptions = LayoutOptions.Center;
                    btn_EmpNum.Text = i.ToString();

                    // The saved answer is matched as text. An AnswerValue of "3" gives
                    // "ButtonEE_3_42", which only equals the ClassId of button 3.
                    if (aa.AnswerValue != null && btn_EmpNum.ClassId == "ButtonEE_" + aa.AnswerValue + "_" + aq.AppraisalQuestionId)
                    {
                        btn_EmpNum.BackgroundColor = Color.FromHex("#0e719b");
                    }

                    if (b_UserAnswer)
                    {
                        // When the UserAnswer lookup succeeded, the button whose number equals
                        // that looked-up value is drawn 20 units wider than the others.
                        if (btn_EmpNum.ClassId == "ButtonEE_" + sa_Parameters[1] + "_" + aq.AppraisalQuestionId)
                        {
                            btn_EmpNum.WidthRequest = i_Width + 20;
                        }
                    }
                    // These locals are captured by the click handler. The description is fixed at
                    // the text the label had when the button was created.
                    string NumberBg = "#0e719b";
                    string NumberDescription = sa_Parameters[1].ToString();

                    btn_EmpNum.Clicked += (sender, e) => 
                    {
                        // Clicks do nothing unless employee editing is enabled at the moment of
                        // the click, not at the moment of creation.
                        if (this.b_EmployeeEdit)
                        {
                            // The clicked button turns blue and every other child of its row turns
                            // grey, so only one rating looks selected.
                            StackLayout ly_Holder = (StackLayout)btn_EmpNum.Parent;
                            foreach (var child in ly_Holder.Children)
                            {
                                string id = child.ClassId.Substring(child.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);
                                if (child.ClassId == btn_EmpNum.ClassId)
                                {
                                    child.BackgroundColor = Color.FromHex(NumberBg);
                                }
                                else
                                {
                                    child.BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                            }
                            //Label change
                            Label lb_ = (Label)((StackLayout)ly_Holder.Parent).Children.First(f => f.GetType().ToString().EndsWith("Label", StringComparison.Ordinal));
                            // The Label found here is the first child, whose type name ends in
                            // "Label", of the layout that contains the button row. It gets the
                            // description captured at creation.
                            lb_.Text = NumberDescription;
                            // The field aa_Employee is reused only if it already points at this
                            // question and this employee. Otherwise the pending updates are
                            // searched first, then the loaded answers, and a new record with
                            // AppraisalAnswerId 0 is made last. That order means an unsaved edit
                            // takes precedence over the stored value.
                            if (aa_Employee == null || aa_Employee.AppraisalQuestionId != aq.AppraisalQuestionId || aa_Employee.MultiUserId != this.aav_Assign.EmployeeMultiUserId)
                            {
                                aa_Employee = this.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                if (aa_Employee == null)
                                {
                                    aa_Employee = this.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                }
                                if (aa_Employee == null)
                                {
                                    //Create new AppraisalAnswer
                                    aa_Employee = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = this.aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        MultiUserId = this.aav_Assign.EmployeeMultiUserId,
                                        Comments = "",
                                        AnswerOveridden = 0
                                    };
                                }
                            }
                            // The stored answer is the button text, which is the rating number as
                            // a string, such as "4".
                            aa_Employee.AnswerValue = btn_EmpNum.Text;
                            this.AddToUpdateAppraisalAnswersList(aa_Employee);
                            // Only the first matching average question in the same section is
                            // used. It must target "Employee" and list this question's id
                            // somewhere in its parameter text.
                            AppraisalQuestions aq_Avg = this.l_AppraisalQuestions.FirstOrDefault(c => c.QuestionType.Contains("NumberRatingAverage") && c.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && c.Target.Contains("Employee") && c.AppraisalSectionId == aq.AppraisalSectionId);
                            if (aq_Avg != null)
                            {
                                AppraisalAnswers aa_Employee_UnSaved = null;
                                AppraisalAnswers aa_Manager_UnSaved = null;
                                // Each side's current value for the average question is gathered
                                // only when that side is editable. Pending updates are preferred
                                // over loaded answers. A side that is not editable is passed as
                                // null.
                                if (this.b_EmployeeEdit)
                                {
                                    aa_Employee_UnSaved = this.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                    if (aa_Employee_UnSaved == null)
                                    {
                                        aa_Employee_UnSaved = this.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                    }
                                }
                                if (this.b_ManagerEdit)
                                {
                                    aa_Manager_UnSaved = this.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                    if (aa_Manager_UnSaved == null)
                                    {
                                        aa_Manager_UnSaved = this.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                    }
                                }
                                this.UpdateNumberRatingAverage(aq_Avg, aa_Employee_UnSaved, aa_Manager_UnSaved);
                            }
                            // The talent rating check runs on every enabled employee click,
                            // whether or not an average question was found.
                            this.CheckTalentRatingParamsAndUpdate();                        
                        }
                    };

                    ly.Children.Add(btn_EmpNum);
                }
            }
        }
        /// <summary>
        /// Manager counterpart of the employee method. It uses "ButtonList_Manager_" and
        /// "ButtonMM_" ClassIds, is gated by b_ManagerEdit and stores under ManagerAnswerMuid. The
        /// UserAnswer lookup still reads the employee's answer, through EmployeeMultiUserId.
        /// </summary>
        void PopulateManagerButtonsRating(AppraisalSections asn, AppraisalQuestions aq, AppraisalAnswers aa)
        {
            StackLayout ly = null;
            Label lb = null;
            string[] sa_Parameters = aq.QuestionParameters.Split(',');
            int i_Rating = Convert.ToInt32(sa_Parameters[0].ToString());
            // Same width rule as the employee row: Width / (3 × rating + 1), rounded down.
            int i_Width = Convert.ToInt32(Math.Floor((double)((double)this.Width / (double)((i_Rating * 3) + 1))));




            ly = (StackLayout)this.ly_Content.FindByClassId("ButtonList_Manager_" + aq.AppraisalQuestionId);
            lb = (Label)ly.FindByClassId("ButtonLabel_" + aq.AppraisalQuestionId);
            bool b_UserAnswer = false;
            if (sa_Parameters.Length > 2)
            {
                if (sa_Parameters.Contains("UserAnswer"))
                {
                    try
                    {
                        // A missing section or question makes First throw, so the label falls back
                        // to the literal second parameter.
                        AppraisalSections asn_UserAnswer = this.l_AppraisalSections.First(f => f.Name == sa_Parameters[1]);
                        if (asn_UserAnswer != null)
                        {
                            AppraisalQuestions aq_UserAnswer = this.l_AppraisalQuestions.First(f => f.AppraisalSectionId == asn_UserAnswer.AppraisalSectionId && f.Name == sa_Parameters[2]);
                            if (aq_UserAnswer != null)
                            {
                                AppraisalAnswers aa_UserAnswer = this.l_AppraisalAnswers.First(f => f.AppraisalQuestionId == aq_UserAnswer.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                if (aa_UserAnswer != null)
                                {
                                    sa_Parameters[1] = aa_UserAnswer.AnswerValue;
                                    b_UserAnswer = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        System.Diagnostics.Debug.WriteLine(sa_Parameters[3]);
                        b_UserAnswer = false;
                    }

                }
            }
            lb.Text = sa_Parameters[1];
            lb.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // ClassIds follow "ButtonMM_{n}_{questionId}", which keeps them distinct from the
            // employee buttons of the same question.
            for (int i = 1; i <= i_Rating; i++)
            {

                if (ly.FindByClassId("ButtonMM_" + i + "_" + aq.AppraisalQuestionId) == null)
                {
                    Button btn_ManNum = new Button();
                    btn_ManNum.BackgroundColor = Color.White;
                    btn_ManNum.ClassId = "ButtonMM_" + i + "_" + aq.AppraisalQuestionId;
                    btn_ManNum.BorderWidth = 0.5;
                    btn_ManNum.WidthRequest = i_Width;
                    btn_ManNum.HorizontalOptions = LayoutOptions.Center;
                    btn_ManNum.Text = i.ToString();

                    // The saved manager answer is highlighted by the same text comparison as on
                    // the employee side.
                    if (aa.AnswerValue != null && btn_ManNum.ClassId == "ButtonMM_" + aa.AnswerValue + "_" + aq.AppraisalQuestionId)
                    {
                        btn_ManNum.BackgroundColor = Color.FromHex("#0e719b");
                    }

                    if (b_UserAnswer)
                    {
                        // Widens the button whose number equals the looked-up employee answer,
                        // which lets the manager see the employee's choice.
                        if (btn_ManNum.ClassId == "ButtonMM_" + sa_Parameters[1] + "_" + aq.AppraisalQuestionId)
                        {
                            btn_ManNum.WidthRequest = i_Width + 20;
                        }
                    }
                    string NumberBg = "#0e719b";
                    string NumberDescription = sa_Parameters[1].ToString();

                    btn_ManNum.Clicked += (sender, e) => 
                    {
                        // Manager clicks have an effect only while b_ManagerEdit is true.
                        if (this.b_ManagerEdit)
                        {
                            StackLayout ly_Holder = (StackLayout)btn_ManNum.Parent;
                            foreach (var child in ly_Holder.Children)
                            {

                                string id = child.ClassId.Substring(child.ClassId.IndexOf("_", StringComparison.Ordinal) + 1);
                                if (child.ClassId == btn_ManNum.ClassId)
                                {
                                    child.BackgroundColor = Color.FromHex(NumberBg);
                                }
                                else
                                {
                                    child.BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                            }
                            //Label change
                            Label lb_ = (Label)((StackLayout)ly_Holder.Parent).Children.First(f => f is Label);
                            lb_.Text = NumberDescription;
                            // The field aa_Manager is reused, searched for or created with the
                            // same precedence as aa_Employee, but keyed on ManagerAnswerMuid.
                            if (this.aa_Manager == null || this.aa_Manager.AppraisalQuestionId != aq.AppraisalQuestionId || this.aa_Manager.MultiUserId != this.aav_Assign.ManagerAnswerMuid)
                            {
                                aa_Manager = this.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                if (aa_Manager == null)
                                {
                                    aa_Manager = this.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                }
                                if (aa_Manager == null)
                                {
                                    //Create new AppraisalAnswer
                                    aa_Manager = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = this.aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        MultiUserId = this.aav_Assign.ManagerAnswerMuid,
                                        Comments = "",
                                        AnswerOveridden = 0
                                    };
                                }
                            }
                            aa_Manager.AnswerValue = btn_ManNum.Text;
                            this.AddToUpdateAppraisalAnswersList(aa_Manager);
                            // Unlike the employee side, every matching average question that
                            // targets "Manager" is updated, not just the first one.
                            foreach (AppraisalQuestions aq_Avg in this.l_AppraisalQuestions.Where(c => c.QuestionType.Contains("NumberRatingAverage") && c.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && c.Target.Contains("Manager") && c.AppraisalSectionId == aq.AppraisalSectionId))
                            {
                                AppraisalAnswers aa_Employee_UnSaved = null;
                                AppraisalAnswers aa_Manager_UnSaved = null;
                                if (this.b_EmployeeEdit)
                                {
                                    aa_Employee_UnSaved = this.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                    if (aa_Employee_UnSaved == null)
                                    {
                                        aa_Employee_UnSaved = this.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.EmployeeMultiUserId);
                                    }
                                }
                                if (this.b_ManagerEdit)
                                {
                                    aa_Manager_UnSaved = this.l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                    if (aa_Manager_UnSaved == null)
                                    {
                                        aa_Manager_UnSaved = this.l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId && f.MultiUserId == this.aav_Assign.ManagerAnswerMuid);
                                    }
                                }
                                this.UpdateNumberRatingAverage(aq_Avg, aa_Employee_UnSaved, aa_Manager_UnSaved);
                                // The talent rating check sits inside the loop. It runs once for
                                // each matching average question, and not at all when none match.
                                this.CheckTalentRatingParamsAndUpdate();
                            }

                        }
                    };
                    ly.Children.Add(btn_ManNum);
                }
            }
        }
        /// <summary>
        /// Confirms the submission driven by switch sw. sa_Parameters[1] is the prompt shown as the
        /// action sheet title.
        /// </summary>
        private async void OnSubmitClick(Switch sw, string[] sa_Parameters)
        {
            // Anything other than "Yes", including dismissing the sheet, goes to the else branch.
            string Action = await DisplayActionSheet(sa_Parameters[1], null, null, "Yes", "No");
            if (Action == "Yes")
            {
                // Writes "Yes" into whatever record the field aa_Employee holds at this moment, so
                // that field must already be set before a submit.
                aa_Employee.AnswerValue = "Yes";
                this.AddToUpdateAppraisalAnswersList(aa_Employee);
                // Status and completion time are set before the save and before the server call,
                // which sends this same "Complete" status. DateTime.Now is local device time.
                this.aav_Assign.AppraisalStatus = "Complete";
                this.aav_Assign.CompleteDate = DateTime.Now;
                this.SaveNextAnswer(true);
                // Disabling the switch keeps a second submit from being started.
                sw.IsEnabled = false;
                // Sends the status change with the current user as AmendId. The result is handled
                // by UpdateAppraisalStatusCompleted.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>{

                    new Param("AmendId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAssignId",this.aav_Assign.AppraisalAssignId),
                    new Param("Status", this.aav_Assign.AppraisalStatus)

                },
                this.UpdateAppraisalStatusCompleted);
            }
            else
            {
                // Turns the switch back off when the user does not confirm, so it does not show a
                // submission that never happened.
                sw.IsToggled = false;
            }
        }

    }

}

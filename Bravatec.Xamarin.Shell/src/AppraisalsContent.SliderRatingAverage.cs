/*
 * Tracks pending edits to an appraisal and derives slider ratings from other answers on the page.
 * Answer and objective edits are merged into the pending lists l_UpdatedAppraisalAnswers and
 * l_UpdatedAppraisalObjectives; each merge can enable Save, may change aav_Assign.AppraisalStatus,
 * and refreshes the submit text. UpdateSliderRatingAverage reads pending answers before the saved
 * ones in l_AppraisalAnswers. It averages the listed questions for the employee and for the
 * manager, updates the matching sliders and labels, and feeds the result back through
 * AddToUpdateAppraisalAnswersList. CheckTalentRatingParamsAndUpdate parses the single TalentRating
 * question's parameters to find its two axis questions and passes them to UpdateTalentRating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// This class implements the AppraisalsContent
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Adds to update appraisal answers list.
        /// </summary>
        /// <param name="aa_Update">The aa update.</param>
        internal void AddToUpdateAppraisalAnswersList(AppraisalAnswers aa_Update)
        {
            // A question and MultiUserId pair is appended only when no entry for it is held yet.
            // For a pair already held, only AnswerValue and Comments are copied onto the existing
            // entry, so the incoming object's other fields are dropped. A null list is created on
            // first use.
            if (l_UpdatedAppraisalAnswers != null)
            {
                if (((from c in l_UpdatedAppraisalAnswers where (c.AppraisalQuestionId == aa_Update.AppraisalQuestionId) && (c.MultiUserId == aa_Update.MultiUserId) select c).Count() == 0)) {
                    l_UpdatedAppraisalAnswers.Add(aa_Update);
                } else {
                    var aaJ = (from f in l_UpdatedAppraisalAnswers where (f.AppraisalQuestionId == aa_Update.AppraisalQuestionId) && (f.MultiUserId == aa_Update.MultiUserId) select f).First();
                    aaJ.AnswerValue = aa_Update.AnswerValue;

                    aaJ.Comments = aa_Update.Comments;
                }
            }
            else {
                l_UpdatedAppraisalAnswers = new List<AppraisalAnswers>();
                l_UpdatedAppraisalAnswers.Add(aa_Update);
            }

            // At this point the list always holds at least the incoming entry, so this block runs
            // on every call. Save is turned on unless the appraisal is already Complete.
            if (l_UpdatedAppraisalAnswers.Count > 0) {
                if (!btn_Save.IsEnabled && aav_Assign.AppraisalStatus != "Complete") {
                    btn_Save.IsEnabled = true;
                }

                // Employee editing takes precedence here. A manager edit changes the status only
                // when b_UserManager is also set.
                if (b_EmployeeEdit) {
                    aav_Assign.AppraisalStatus = "Edited by Employee";
                } else if (b_ManagerEdit && b_UserManager) {
                    aav_Assign.AppraisalStatus = "Edited by Manager";
                }
                SubmitButtonText();
            }            
        }

        /// <summary>
        /// Adds to update appraisal objectives list.
        /// </summary>
        /// <param name="ao_Update">The ao update.</param>
        internal void AddToUpdateAppraisalObjectivesList(AppraisalObjectives ao_Update)
        {            
            // The null check is on l_AppraisalObjectives, but the search and the append use
            // l_UpdatedAppraisalObjectives, so that list must already exist whichever branch runs.
            // For a matching AppraisalObjectiveId, every listed field is copied across; a new id
            // is appended.
            if (l_AppraisalObjectives != null) {
                if (((from c in l_UpdatedAppraisalObjectives where (c.AppraisalObjectiveId == ao_Update.AppraisalObjectiveId) select c).Count() == 0)) {
                    l_UpdatedAppraisalObjectives.Add(ao_Update);
                } else {
                    var aaO = (from f in l_UpdatedAppraisalObjectives where (f.AppraisalObjectiveId == ao_Update.AppraisalObjectiveId) select f).First();
                    aaO.ActionsFuture = ao_Update.ActionsFuture;
                    aaO.ActionsPast = ao_Update.ActionsPast;
                    aaO.ActualCompletionDate = ao_Update.ActualCompletionDate;
                    aaO.CompleteDate = ao_Update.CompleteDate;
                    aaO.CompletionType = ao_Update.CompletionType;
                    aaO.EmployeeComments = ao_Update.EmployeeComments;
                    aaO.EmployeeRating = ao_Update.EmployeeRating;
                    aaO.ManagerComments = ao_Update.ManagerComments;
                    aaO.ManagerRating = ao_Update.ManagerRating;
                    aaO.Measure = ao_Update.Measure;
                    aaO.Status = ao_Update.Status;
                    aaO.SupportRequired = ao_Update.SupportRequired;
                    aaO.TargetCompletionDate = ao_Update.TargetCompletionDate;
                }
            } else {
                l_UpdatedAppraisalObjectives.Add(ao_Update);
            }
            
            // Unlike the answers path, Save is switched on only while Submit is enabled, and only
            // an employee edit changes the status.
            if (!btn_Save.IsEnabled && btn_Submit.IsEnabled) {
                btn_Save.IsEnabled = true;
            }

            if (b_EmployeeEdit) {
                aav_Assign.AppraisalStatus = "Edited by Employee";
            }

            SubmitButtonText();
        }

        /// <summary>
        /// Computes a slider-rated question whose QuestionParameters is a comma list of other
        /// question ids. Each listed question's answer is collected, once for the employee and once
        /// for the manager. The rounded mean becomes the slider value unless the stored answer for
        /// aq is marked overridden. The result is shown on the matching Emp or Man grid and stored
        /// in d_ValSlider or d_ManValSlider. When that side is editable, it is also queued through
        /// AddToUpdateAppraisalAnswersList, which can enable Save and change the status even if the
        /// value did not change.
        /// </summary>
        private void UpdateSliderRatingAverage(AppraisalQuestions aq)
        {
            var aq_IDs = aq.QuestionParameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var i_AvgList = new List<int>();            
            var i_ManAvgList = new List<int>();            
            double d_Min = 0;
            double d_Max = 1;

            foreach (var aqp in l_AppraisalQuestions)
            {
                if (aq_IDs.Contains(aqp.AppraisalQuestionId.ToString()))
                {
                    double d_QMin = 0;
                    double d_QMax = 1;

                    // Each listed question's range is read as its first character for the minimum
                    // and the text after the first '-' for the maximum; "1-5" gives 1 and 5. With
                    // no '-', IndexOf returns -1, so the whole string is parsed, and a failed
                    // parse yields 0. A single character cannot parse below zero, so d_Min stays 0
                    // and only d_Max widens, here to 5.
                    double.TryParse(aqp.QuestionParameters.Substring(0, 1), out d_QMin);

                    double.TryParse(aqp.QuestionParameters.Substring(aqp.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1), out d_QMax);

                    if (d_QMin < d_Min)
                        d_Min = d_QMin;

                    if (d_QMax > d_Max)
                        d_Max = d_QMax;

                    // A pending edit wins over the saved answer. Each source is used only when it
                    // holds exactly one non-blank answer for this employee. An unanswered question
                    // counts as the minimum, 0, which pulls the average down. Convert.ToInt32
                    // throws if the value is not an integer string.
                    if ((from c in l_UpdatedAppraisalAnswers where c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId && !string.IsNullOrWhiteSpace(c.AnswerValue) select c).Count() == 1)
                    {
                        var aa_Update = (from s in l_UpdatedAppraisalAnswers where s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.EmployeeMultiUserId select s).Single();
                        i_AvgList.Add(Convert.ToInt32(aa_Update.AnswerValue));
                    }
                    else if ((from c in l_AppraisalAnswers where c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId && !string.IsNullOrWhiteSpace(c.AnswerValue) select c).Count() == 1)
                    {
                        var aa_Answer = (from s in l_AppraisalAnswers where s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.EmployeeMultiUserId select s).Single();
                        i_AvgList.Add(Convert.ToInt32(aa_Answer.AnswerValue));
                    }
                    else
                    {
                        i_AvgList.Add(Convert.ToInt32(Math.Round(d_Min)));
                    }
                }
            }

            Slider s_RateSlider = null;
            Label l_RateScale = null;
            // Finds the employee slider row by its ClassId, such as "Emp42". If several grids
            // match, the last one wins; if none matches, the slider block is skipped. First throws
            // when a matched grid lacks a StackLayout, or its StackLayout lacks a Slider or Label.
            foreach (var gl in from w in sl.Children where w is Grid && w.ClassId == "Emp" + aq.AppraisalQuestionId.ToString() select (Grid)w)
            {
                var sl_Content = (StackLayout)gl.Children.First(w => w is StackLayout);
                s_RateSlider = (Slider)sl_Content.Children.First(w => w is Slider);
                l_RateScale = (Label)sl_Content.Children.First(w => w is Label);
            }

            if (s_RateSlider != null)
            {
                s_RateSlider.Minimum = d_Min;
                s_RateSlider.Maximum = d_Max;

                d_ValSlider = 0;
                double d_Average = 0;
                if (i_AvgList.Count > 0)
                {
                    d_ValSlider = Convert.ToDouble(i_AvgList.Min());
                    // Math.Round uses banker's rounding by default. Answers 3, 4 and 4 average
                    // 3.67 and give 4, while 2 and 3 average 2.5 and give 2.
                    d_Average = Math.Round(i_AvgList.Average());                
                }

                // The composite question's own answer is looked up in the pending list first. When
                // it is marked overridden (AnswerOveridden == 1), its stored value replaces the
                // computed average, and a failed parse gives 0. With no listed answers and no
                // override, the slider stays at 0.
                AppraisalAnswers aa_Answer = (from f in l_UpdatedAppraisalAnswers where (f.AppraisalQuestionId == aq.AppraisalQuestionId) && (f.MultiUserId == aav_Assign.EmployeeMultiUserId) && !string.IsNullOrWhiteSpace(f.AnswerValue) select f).FirstOrDefault();

                if (aa_Answer == null)
                    aa_Answer = (from f in l_AppraisalAnswers where (f.AppraisalQuestionId == aq.AppraisalQuestionId) && (f.MultiUserId == aav_Assign.EmployeeMultiUserId) && !string.IsNullOrWhiteSpace(f.AnswerValue) select f).FirstOrDefault();

                if (aa_Answer != null)
                {
                    if (aa_Answer.AnswerOveridden.HasValue && aa_Answer.AnswerOveridden == 1)
                    {
                        double.TryParse(aa_Answer.AnswerValue, out d_ValSlider);
                    }
                    else if (i_AvgList.Count > 0)
                    {
                        d_ValSlider = d_Average;
                    } 
                }
                else if (i_AvgList.Count > 0)
                {
                    d_ValSlider = d_Average;
                }

                if (aa_Answer != null && aa_Answer.AnswerOveridden.HasValue && aa_Answer.AnswerOveridden == 1)
                {
                    // The label shows the value over the maximum, such as "4 / 5", with a marker
                    // when the value was overridden.
                    l_RateScale.Text = d_ValSlider + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    l_RateScale.Text = d_ValSlider + " / " + Convert.ToInt32(d_Max);
                }

                s_RateSlider.Value = d_ValSlider;

                // Writes the shown value back for the employee, creating a new answer with id 0
                // and no override if none exists, so the composite value is queued along with
                // other edits.
                if (b_EmployeeEdit) {
                    if (aa_Answer == null) {
                        aa_Answer = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                    }
                    aa_Answer.AnswerValue = d_ValSlider.ToString();

                    AddToUpdateAppraisalAnswersList(aa_Answer);
                }
            }

            // Repeats the calculation for the manager's answers under ManagerAnswerMuid. d_Min and
            // d_Max are not reset, so they start from the employee pass; the same questions are
            // scanned, so the range comes out the same.
            foreach (var aqp in l_AppraisalQuestions) {
                if (aq_IDs.Contains(aqp.AppraisalQuestionId.ToString())) {
                    double d_QMin = 0;
                    double d_QMax = 1;

                    double.TryParse(aqp.QuestionParameters.Substring(0, 1), out d_QMin);

                    double.TryParse(aqp.QuestionParameters.Substring(aqp.QuestionParameters.IndexOf("-", StringComparison.Ordinal) + 1), out d_QMax);

                    if (d_QMin < d_Min)
                        d_Min = d_QMin;

                    if (d_QMax > d_Max)
                        d_Max = d_QMax;

                    if ((from c in l_UpdatedAppraisalAnswers where c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid && !string.IsNullOrWhiteSpace(c.AnswerValue) select c).Count() == 1) {
                        var aa_Update = (from s in l_UpdatedAppraisalAnswers where s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.ManagerAnswerMuid select s).Single();
                        i_ManAvgList.Add(Convert.ToInt32(aa_Update.AnswerValue));
                    } else if ((from c in l_AppraisalAnswers where c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid && !string.IsNullOrWhiteSpace(c.AnswerValue) select c).Count() == 1) {
                        var aa_Answer = (from s in l_AppraisalAnswers where s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.ManagerAnswerMuid select s).Single();
                        i_ManAvgList.Add(Convert.ToInt32(aa_Answer.AnswerValue));
                    } else {
                        i_ManAvgList.Add(Convert.ToInt32(Math.Round(d_Min)));
                    }
                }
            }

            Slider s_RateSlider2 = null;
            Label l_RateScale2 = null;
            // The manager row is found by "Man" plus the question id, with the same last-match and
            // First rules as the employee row.
            foreach (var gl in from w in sl.Children where w is Grid && w.ClassId == "Man" + aq.AppraisalQuestionId.ToString() select (Grid)w)
            {
                var sl_Content = (StackLayout)gl.Children.First(w => w is StackLayout);
                s_RateSlider2 = (Slider)sl_Content.Children.First(w => w is Slider);
                l_RateScale2 = (Label)sl_Content.Children.First(w => w is Label);
            }

            if (s_RateSlider2 != null) {
                s_RateSlider2.Minimum = d_Min;
                s_RateSlider2.Maximum = d_Max;

                d_ManValSlider = 0;
                double d_Average = 0;
                if (i_ManAvgList.Count > 0) {
                    d_ManValSlider = Convert.ToDouble(i_ManAvgList.Min());
                    d_Average = Math.Round(i_ManAvgList.Average());
                }

                AppraisalAnswers aa_Answer = (from f in l_UpdatedAppraisalAnswers where (f.AppraisalQuestionId == aq.AppraisalQuestionId) && (f.MultiUserId == aav_Assign.ManagerAnswerMuid) && !string.IsNullOrWhiteSpace(f.AnswerValue) select f).FirstOrDefault();

                if (aa_Answer == null) {
                    aa_Answer = (from f in l_AppraisalAnswers where (f.AppraisalQuestionId == aq.AppraisalQuestionId) && (f.MultiUserId == aav_Assign.ManagerAnswerMuid) && !string.IsNullOrWhiteSpace(f.AnswerValue) select f).FirstOrDefault();
                }

                if (aa_Answer != null) {
                    if (aa_Answer.AnswerOveridden.HasValue && aa_Answer.AnswerOveridden == 1) {
                        double.TryParse(aa_Answer.AnswerValue, out d_ManValSlider);
                    } else if (i_ManAvgList.Count > 0) {
                        d_ManValSlider = d_Average;
                    }
                } else if (i_ManAvgList.Count > 0) {
                    d_ManValSlider = d_Average;
                }

                if (aa_Answer != null && aa_Answer.AnswerOveridden.HasValue && aa_Answer.AnswerOveridden == 1) {
                    l_RateScale2.Text = d_ManValSlider + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                } else {
                    l_RateScale2.Text = d_ManValSlider + " / " + Convert.ToInt32(d_Max);
                }

                s_RateSlider2.Value = d_ManValSlider;
                
                // Only b_ManagerEdit gates this write-back, but AddToUpdateAppraisalAnswersList
                // sets the manager status only when b_UserManager is also true.
                if (b_ManagerEdit) {
                    if (aa_Answer == null) {
                        aa_Answer = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };                        
                    }
                    aa_Answer.AnswerValue = d_ManValSlider.ToString();

                    AddToUpdateAppraisalAnswersList(aa_Answer);
                }
            }
        }

        private void CheckTalentRatingParamsAndUpdate()
        {
            // Acts only when exactly one TalentRating question exists; with none or several, the
            // talent rating is left untouched.
            if ((from c in l_AppraisalQuestions where c.QuestionType == "TalentRating" select c).Count() == 1) 
            {
                var aq = (from f in l_AppraisalQuestions where f.QuestionType == "TalentRating" select f).First();
                // Parameters are separated by ';' with a grid size first:
                // "3x4;XQuestion:12;YQuestion:15" gives 3 and 4 below. int.Parse throws on
                // non-integer parts, and Substring throws if the first part has no 'x'.
                var sParamsAll = aq.QuestionParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var iReflections = int.Parse(sParamsAll[0].Substring(0, sParamsAll.First().IndexOf("x", StringComparison.Ordinal)));
                var iPotentials = int.Parse(sParamsAll[0].Substring(sParamsAll.First().IndexOf("x", StringComparison.Ordinal) + 1));
                int AppraisalQuestionIdXQuestion = 0;
                int AppraisalQuestionIdYQuestion = 0;

                for (int i = 1; i < sParamsAll.Count; i++)
                {
                    string s = sParamsAll[i];
                    if (s.StartsWith("XQuestion:", StringComparison.Ordinal))
                    {
                        // Substring(10) skips the ten characters of "XQuestion:" and keeps the id.
                        // The same cut applies to the Y branch, so "YQuestion:15" gives 15. Later
                        // matching parts overwrite earlier ones, and other parts are ignored.
                        AppraisalQuestionIdXQuestion = int.Parse(s.Substring(10));
                    }
                    else if (s.StartsWith("YQuestion", StringComparison.Ordinal))
                    {
                        AppraisalQuestionIdYQuestion = int.Parse(s.Substring(10));
                    }
                }

                // UpdateTalentRating is called only when both axis question ids were found and are
                // positive.
                if (AppraisalQuestionIdXQuestion > 0 && AppraisalQuestionIdYQuestion > 0)
                {
                    UpdateTalentRating(aq, AppraisalQuestionIdXQuestion, AppraisalQuestionIdYQuestion);
                }
            }
        }
    }    
}

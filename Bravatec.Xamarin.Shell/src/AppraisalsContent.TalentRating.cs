/*
 * Derives a talent rating from the answers to two other appraisal questions, one per axis, and
 * shows it on a grid of BoxViews in the page layout `sl`. Each axis answer comes from the pending
 * list `l_UpdatedAppraisalAnswers` if present, otherwise from the stored `l_AppraisalAnswers`.
 * Grid cells whose column or row does not match the answers are dimmed. The text of the label
 * paired with the first full-opacity cell then becomes the value of the first TalentRating
 * question's answer. That answer is written for the manager or the employee, depending on the edit
 * flags, and queued through `AddToUpdateAppraisalAnswersList`.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Linq;
    using global::Xamarin.Forms;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using FFImageLoading.Svg.Forms;
    using FFImageLoading.Forms;
    using PCLStorage;

    public partial class AppraisalsContent : MenuContainerPage
    {            
        private void UpdateTalentRating(AppraisalQuestions aqp, double XQuestion, double YQuestion)
        {
            // The axis question ids arrive as doubles and `Convert.ToInt32` rounds them to the
            // nearest integer. A missing question on either axis leaves `aqp_X` or `aqp_Y` null,
            // and then the method does nothing.
            AppraisalQuestions aqp_X = l_AppraisalQuestions.FirstOrDefault(s => s.AppraisalQuestionId == Convert.ToInt32(XQuestion));
            AppraisalQuestions aqp_Y = l_AppraisalQuestions.FirstOrDefault(s => s.AppraisalQuestionId == Convert.ToInt32(YQuestion));

            // Only the first non-empty `;`-separated entry is read. It must contain an `x`, for
            // example `"4x4;..."`, which gives XCount 4 and YCount 4. Without an `x`, `IndexOf`
            // returns -1 and `Substring` throws.
            String Parms = aqp.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).First();
            Int32 XCount = Convert.ToInt32(Parms.Substring(0, Parms.IndexOf("x", StringComparison.Ordinal)));
            Int32 YCount = Convert.ToInt32(Parms.Substring(Parms.IndexOf("x", StringComparison.Ordinal) + 1));

            AppraisalAnswers XAnswer = null;
            AppraisalAnswers YAnswer = null;

            if (aqp_X != null && aqp_Y != null)
            {
                // Only an exact `"Employee"` target reads the employee's answers. Every other
                // target reads the manager's, so a target such as `"Employee,Manager"` falls to
                // the manager branch.
                if (aqp.Target == "Employee")
                {
                    // A pending, not-yet-saved answer takes precedence over the stored one, so the
                    // grid reflects edits made on this page before they are saved.
                    XAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_X.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    if (XAnswer == null)
                    {
                        XAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_X.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    }
                    YAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_Y.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    if (YAnswer == null)
                    {
                        YAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_Y.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    }
                }
                else
                {
                    XAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_X.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    if (XAnswer == null)
                    {
                        XAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_X.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    }
                    YAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_Y.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    if (YAnswer == null)
                    {
                        YAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aqp_Y.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    }
                }
                // Both axes need an answer; if either is unanswered, nothing is redrawn and no
                // rating is written.
                if (XAnswer != null && YAnswer != null)
                {
                    String XValue = XAnswer.AnswerValue;
                    String YValue = YAnswer.AnswerValue;

                    Grid GridTalentQual = null;

                    // Only a TalentRating question draws and reads the grid. For any other type
                    // `GridTalentQual` stays null, so the rating below is not written either.
                    if (aqp.QuestionType == "TalentRating")
                    {
                        foreach (Grid gd in sl.Children.Where(w => w is Grid))
                        {
                            // The `ClassId` of the outer grid carries six leading characters
                            // followed by the question id, which is compared as text. A non-null
                            // `ClassId` shorter than six characters makes `Substring` throw.
                            if (gd.ClassId != null && aqp.AppraisalQuestionId.ToString() == gd.ClassId.Substring(6))
                            {
                                // The cells live in the first Grid nested inside the matched grid;
                                // `First` throws if it has none.
                                GridTalentQual = (Grid)gd.Children.First(f => f is Grid);
                                break;
                            }
                        }

                        if (GridTalentQual != null)
                        {
                            foreach (BoxView bv in GridTalentQual.Children.Where(w => w is BoxView))
                            {
                                // Each box `bv_TalentC_R` keeps opacity 1 only when X selects
                                // column C and Y selects row R. Otherwise it drops to 0.3. X
                                // values 1 to 4 pick columns 0 to 3 and Y values 1 to 4 pick rows
                                // 0 to 3. For example, X `"3"` and Y `"2"` leave only
                                // `bv_Talent2_1` at full opacity. Boxes with any other `ClassId`
                                // keep their current opacity.
                                if (bv.ClassId == "bv_Talent0_0")
                                {
                                    // A value of `"0"` dims nothing through that axis's test here.
                                    // So Y `"0"` lights a whole column of cells, and X `"0"`
                                    // lights column 0 in rows 0 to 2.
                                    bv.Opacity = (XValue == "2" || XValue == "3" || XValue == "4" || YValue == "2" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent1_0")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "3" || XValue == "4" || YValue == "2" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent2_0")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "4" || YValue == "2" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent0_1")
                                {
                                    bv.Opacity = (XValue == "2" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent1_1")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent2_1")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "4" || YValue == "1" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent0_2")
                                {
                                    bv.Opacity = (XValue == "2" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent1_2")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent2_2")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent3_0")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "3" || YValue == "2" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent3_1")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "3" || YValue == "1" || YValue == "3" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent3_2")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "3" || YValue == "1" || YValue == "2" || YValue == "4") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent3_3")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "3" || YValue == "1" || YValue == "2" || YValue == "3") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent2_3")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "2" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "3") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent1_3")
                                {
                                    bv.Opacity = (XValue == "0" || XValue == "1" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "3") ? .3 : 1;
                                }
                                else if (bv.ClassId == "bv_Talent0_3")
                                {
                                    // Unlike the other column-0 cells, this one treats X `"0"` as
                                    // dimming, so it is lit only for X `"1"`.
                                    bv.Opacity = (XValue == "0" || XValue == "2" || XValue == "3" || XValue == "4" || YValue == "1" || YValue == "2" || YValue == "3") ? .3 : 1;
                                }
                            }
                        }
                    }
                    // The rating stays empty when no box is at full opacity; the empty string is
                    // then still written as the answer below.
                    String classID = "";
                    if (GridTalentQual != null)
                    {
                        foreach (BoxView bv in GridTalentQual.Children.Where(w => w is BoxView))
                        {
                            // When several boxes are lit, as with a `"0"` value, the first one in
                            // child order decides the rating.
                            if (bv.Opacity == 1)
                            {
                                // The label is found by sharing the box's `ClassId` within the
                                // same parent grid, and `First` throws if no such label exists.
                                // Its text, not the `ClassId`, becomes the stored rating.
                                Label lbl_Fore = (Label)((Grid)bv.Parent).Children.First(f => (f is Label) && f.ClassId != null && f.ClassId == bv.ClassId);
                                classID = lbl_Fore.Text;
                                lbl_Fore.FontAttributes = FontAttributes.Bold;
                                break;
                            }
                        }

                        // The rating is stored on the first TalentRating question in the list,
                        // which is not necessarily `aqp` when several exist.
                        AppraisalQuestions aq_RatingQuestion = l_AppraisalQuestions.First(f => f.QuestionType == "TalentRating");
                        // An existing manager answer is updated whatever the question's target. A
                        // new one is only created when the target mentions Manager, so otherwise
                        // `ma` can stay null and nothing is queued.
                        if (b_ManagerEdit)
                        {
                            AppraisalAnswers ma = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                            if (ma == null)
                            {
                                ma = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                            }
                            if (ma == null && aq_RatingQuestion.Target.Contains("Manager"))
                            {
                                // A new answer uses `AppraisalAnswerId` 0 with empty comments and
                                // no override flag.
                                ma = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq_RatingQuestion.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };
                            }
                            if (ma != null)
                            {
                                ma.AnswerValue = classID;
                                AddToUpdateAppraisalAnswersList(ma);
                            }
                        }

                        // Unlike the manager branch, this one checks the target before looking
                        // anything up, so an employee answer is never touched unless the target
                        // mentions Employee.
                        if (b_EmployeeEdit && aq_RatingQuestion.Target.Contains("Employee"))
                        {
                            AppraisalAnswers ea = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

                            if (ea == null)
                            {
                                ea = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            }

                            if (ea == null)
                            {
                                ea = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq_RatingQuestion.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                            }

                            // The value is overwritten in place on whichever object was found,
                            // including one already held in either answer list, before it is
                            // queued.
                            ea.AnswerValue = classID;

                            AddToUpdateAppraisalAnswersList(ea);
                        }
                    }
                }
            }
        }


    }
}

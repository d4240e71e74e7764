/*
 * Handles user input for one appraisal question: manager star ratings, employee and manager
 * dropdown choices, taps on the talent grid, and comment edits. Each answer handler finds the
 * answer record for the employee or the manager and caches it in aa_Employee or aa_Manager. It
 * looks first in the cached field, then in l_UpdatedAppraisalAnswers, then in l_AppraisalAnswers,
 * and otherwise creates a new record with id 0. It writes the value into that record and passes
 * the record to the page's AddToUpdateAppraisalAnswersList. The cached fields are shared by all
 * handlers, so once one handler has found a record, the others reuse it without searching again.
 * Manager star clicks also recalculate talent and section star-average questions on the page.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Control;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Does nothing unless b_ManagerEdit is true. Every child of the clicked image's parent
        /// StackLayout is cast to Image, so that layout must hold only images, or the loop throws
        /// an InvalidCastException.
        /// </summary>
        private void Img_Man_Clicked(Image img_Man, string starPic2, string starPic1)
        {
            if (section.page.b_ManagerEdit == true)
            {
                StackLayout m = (StackLayout)img_Man.Parent;
                // The star number is the part of ClassId after the first underscore. If there is
                // no underscore, IndexOf returns -1 and the whole ClassId is parsed. A suffix that
                // is not a number makes Convert.ToInt32 throw.
                int a = Convert.ToInt32(img_Man.ClassId.Substring(img_Man.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));

                // set star images
                foreach (Image img in m.Children)
                {
                    // For example, clicking the star whose ClassId ends in "_3" gives stars 1 to 3
                    // the starPic2 image and every higher star the starPic1 image.
                    if (Convert.ToInt32(img.ClassId.Substring(img.ClassId.IndexOf("_", StringComparison.Ordinal) + 1)) <= a)
                    {
                        img.Source = ImageSource.FromResource(starPic2);
                    }
                    else
                    {
                        img.Source = ImageSource.FromResource(starPic1);
                    }
                }

                // stamp man answer
                if (aa_Manager == null) { aa_Manager = section.page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid); }
                // The updated list is searched before the loaded list, so an answer already
                // changed in this session is edited again instead of the stale loaded copy.
                if (aa_Manager == null) { aa_Manager = section.page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid); }
                // A new record has AppraisalAnswerId 0 and empty comments, and belongs to the
                // manager answer user of the current assignment.
                if (aa_Manager == null) { aa_Manager = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = section.page.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = section.page.aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 }; }
                // The stored answer value is the star count as text, for example "3".
                aa_Manager.AnswerValue = a.ToString();
                section.page.AddToUpdateAppraisalAnswersList(aa_Manager);

                // check if there is a talent matrix question, and recalc it
                if (section.page.l_AppraisalQuestions.Count(c => c.QuestionType.Contains("Talent")) > 0)
                {
                    // This runs whenever any question on the page has a Talent type, whichever
                    // section that question belongs to.
                    section.page.UpdateSpiritTalentRating(as_Star);
                }

                // check if there is a star average to update
                if (section.page.l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == section.i_Section) > 0)
                {
                    // A "StarRatingAveragePercentage" type also contains "StarRatingAverage", so
                    // the percentage check has to come first. If the order were swapped,
                    // percentage questions would fall into the plain average branch. Both branches
                    // look only at the current section.
                    section.page.UpdateStarRatingAveragePercentage(section.page.l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == section.i_Section), aa_Employee, aa_Manager);
                }
                else if (section.page.l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAverage") && c.AppraisalSectionId == section.i_Section) > 0)
                {
                    section.page.UpdateStarRatingAverage(section.page.l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAverage") && f.AppraisalSectionId == section.i_Section), aa_Employee, aa_Manager);
                }

                // This runs after every manager star click that passes the edit check, whether or
                // not any average question was found.
                section.page.CheckTalentRatingParamsAndUpdate();
            }
        }

        /// <summary>
        /// Stores the employee's dropdown choice as text. This assumes an item is selected; a
        /// SelectedIndex of -1 would make the Items lookup throw.
        /// </summary>
        private void p_EmpDropDown_SelectedIndexChanged(PickerExtended p_EmpDropDown, EventArgs e)
        {
            if (aa_Employee == null) { aa_Employee = section.page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId); }
            if (aa_Employee == null) { aa_Employee = section.page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId); }
            if (aa_Employee == null) { aa_Employee = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = section.page.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = section.page.aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 }; }
            aa_Employee.AnswerValue = p_EmpDropDown.Items[p_EmpDropDown.SelectedIndex].ToString();
            section.page.AddToUpdateAppraisalAnswersList(aa_Employee);
        }

        /// <summary>
        /// Works the same way as the employee dropdown, but for the record of the manager answer
        /// user.
        /// </summary>
        private void p_ManDropDown_SelectedIndexChanged(PickerExtended p_ManDropDown, EventArgs e)
        {
            if (aa_Manager == null) { aa_Manager = section.page.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid); }
            if (aa_Manager == null) { aa_Manager = section.page.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid); }
            if (aa_Manager == null) { aa_Manager = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = section.page.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = section.page.aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 }; }
            aa_Manager.AnswerValue = p_ManDropDown.Items[p_ManDropDown.SelectedIndex].ToString();
            section.page.AddToUpdateAppraisalAnswersList(aa_Manager);
        }

        /// <summary>
        /// Reads the linked rating question id from QuestionParameters. If that text is not an
        /// integer, TryParse leaves the id at 0. The linked answer is looked for under the
        /// logged-in user from DataManager, not under the assignment's manager id.
        /// </summary>
        private void Bv_Man_Clicked(Label b, Grid g_TalentGrid)
        {
            int i_LinkedRatingQuestionId = 0;
            int.TryParse(aq.QuestionParameters, out i_LinkedRatingQuestionId);
            // The count must be exactly one. If there is no match or more than one, the updated
            // list is skipped and the loaded list is checked next.
            if (section.page.l_UpdatedAppraisalAnswers.Count(c => c.AppraisalQuestionId == i_LinkedRatingQuestionId && c.MultiUserId == ((MultiUser)section.page.DataManager.MultiUser).MultiUserId) == 1)
            {
                AppraisalAnswers tempAA;
                tempAA = section.page.l_UpdatedAppraisalAnswers.Single(c => c.AppraisalQuestionId == i_LinkedRatingQuestionId && c.MultiUserId == ((MultiUser)section.page.DataManager.MultiUser).MultiUserId);
                section.page.s_ManagerOverallStarsRating = tempAA.AnswerValue;
            }
            else if (section.page.l_AppraisalAnswers.Count(c => c.AppraisalQuestionId == i_LinkedRatingQuestionId && c.MultiUserId == ((MultiUser)section.page.DataManager.MultiUser).MultiUserId) == 1)
            {
                // If neither list has exactly one match, s_ManagerOverallStarsRating keeps its
                // previous value.
                AppraisalAnswers tempAA;
                tempAA = section.page.l_AppraisalAnswers.Single(c => c.AppraisalQuestionId == i_LinkedRatingQuestionId && c.MultiUserId == ((MultiUser)section.page.DataManager.MultiUser).MultiUserId);
                section.page.s_ManagerOverallStarsRating = tempAA.AnswerValue;
            }

            // ClassIds have the form "bv_row_col". Row 0 can be chosen only for an overall rating
            // of 1 or 2, row 1 only for 3, and row 2 only for 4 or 5. For example, with a rating
            // of "4", a tap on bv_1_2 changes nothing.
            if (((b.ClassId == "bv_0_0" || b.ClassId == "bv_0_1" || b.ClassId == "bv_0_2") && (new[] { "1", "2" }.Contains(section.page.s_ManagerOverallStarsRating)))
                || ((b.ClassId == "bv_1_0" || b.ClassId == "bv_1_1" || b.ClassId == "bv_1_2") && (new[] { "3" }.Contains(section.page.s_ManagerOverallStarsRating)))
                || ((b.ClassId == "bv_2_0" || b.ClassId == "bv_2_1" || b.ClassId == "bv_2_2") && (new[] { "4", "5" }.Contains(section.page.s_ManagerOverallStarsRating))))
            {
                // disable others
                foreach (BoxView bi in g_TalentGrid.Children.Where(w => w is BoxView))
                {
                    // The selected box is found by comparing ClassId, so any BoxView in the grid
                    // with the same ClassId is also shown at full opacity.
                    if (bi.ClassId == b.ClassId)
                    {
                        bi.Opacity = 1.00;
                    }
                    else
                    {
                        // Every other box is dimmed to 0.30, so only the chosen cell stands out.
                        bi.Opacity = 0.30;
                    }
                }

                // save answer
                string stTalent = "";
                stTalent = b.ClassId;
                // The talent choice is kept on the page as the ClassId string. No answer record is
                // changed here.
                section.page.s_ManagerAnswer = stTalent;
            }
        }

        /// <summary>
        /// Runs on every text change. Each time, it rebuilds the whole Comments value from scratch:
        /// existing comments, then today's date as dd/MM/yyyy, then " - ", then the current text,
        /// then "~". For example, existing "A~" and text "B" give "A~" + date + " - B~".
        /// </summary>
        private void tb_Comment_TextChanged(EditorAutoHeight ed, TextChangedEventArgs e, string s_ExistingComments)
        {
            // save employee comments
            if (aa_Employee == null)
            { // may have already have amended something
                // The match must be unique. When the record is found in the updated list, Comments
                // is replaced without the s_ExistingComments prefix.
                if (section.page.l_UpdatedAppraisalAnswers.Where(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId).Count() == 1)
                {
                    aa_Employee = section.page.l_UpdatedAppraisalAnswers.Where(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId).First();
                    aa_Employee.Comments = DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
                }
                else if (section.page.l_AppraisalAnswers.Any(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId))
                {
                    // When the record comes from the loaded list, the existing comments are put
                    // before the new entry.
                    aa_Employee = section.page.l_AppraisalAnswers.First(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
                    aa_Employee.Comments = s_ExistingComments + DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
                }
                else
                {
                    // A new record gets an empty AnswerValue and has only the new comment entry.
                    aa_Employee = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = section.page.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = section.page.aav_Assign.EmployeeMultiUserId, Comments = DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~", AnswerValue = "", AnswerOveridden = 0 };
                }
            }
            else
            {
                // Because every change rewrites Comments from the same prefix, typing replaces the
                // current entry instead of adding a new entry for each keystroke.
                aa_Employee.Comments = s_ExistingComments + DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
            }
            // The record is queued for update after every text change, including the first one
            // that creates it.
            section.page.AddToUpdateAppraisalAnswersList(aa_Employee);
        }

        /// <summary>
        /// Works the same way as the employee comment handler, but uses the record of the manager
        /// answer user and the manager's existing comments.
        /// </summary>
        private void tb_ManComment_TextChanged(EditorAutoHeight ed, TextChangedEventArgs e, string s_ExistingManComments)
        {
            // save manager comments
            if (aa_Manager == null)
            {
                // As on the employee side, a record found in the updated list gets only the new
                // entry, with no existing comments prefix.
                if (section.page.l_UpdatedAppraisalAnswers.Where(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid).Count() == 1)
                {
                    aa_Manager = section.page.l_UpdatedAppraisalAnswers.Where(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid).First();
                    aa_Manager.Comments = DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
                }
                else if (section.page.l_AppraisalAnswers.Any(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid))
                {
                    aa_Manager = section.page.l_AppraisalAnswers.First(w => w.AppraisalQuestionId == aq.AppraisalQuestionId && w.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid);
                    aa_Manager.Comments = s_ExistingManComments + DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
                }
                else
                {
                    aa_Manager = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = section.page.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = section.page.aav_Assign.ManagerAnswerMuid, Comments = DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~", AnswerValue = "", AnswerOveridden = 0 };
                }
            }
            else
            {
                // Once aa_Manager is cached, every change builds Comments again from
                // s_ExistingManComments plus the dated current text.
                aa_Manager.Comments = s_ExistingManComments + DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
            }
            section.page.AddToUpdateAppraisalAnswersList(aa_Manager);
        }
    }
}

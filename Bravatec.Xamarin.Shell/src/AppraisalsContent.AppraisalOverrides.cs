using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Xamarin.Essentials;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Threading.Tasks;
using Bravatec.Core;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Appraisal question listing page.
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Shows the appraisal.
        /// </summary>
        /// <param name="i_Section">I section.</param>
        /// <param name="i_SectionId">I section identifier.</param>
        /// <param name="i_SubSectionId">I sub section identifier.</param>
        /// <param name="i_ReAssess">If set to <c>true</c> i_ re assess.</param>
        public override async Task ShowAppraisal(int i_Section, int i_SectionId, int i_SubSectionId, bool i_ReAssess)
        {
            // The question lookup runs only when the assignment's line manager id equals cfx. Both
            // branches then pass the same arguments to the base page.
            if (this.question.section.page.aav_Assign.LineManagerMultiUserId == this.question.section.cfx)
            {
                AppraisalQuestion aq;
                int i_AnswerIndex;

                // Reads the line manager's question and answer index for this section and
                // sub-section before the base page shows it.
                this.question.section.page.GetAppraisalQuestion(this.question.section.page.aav_Assign.LineManagerMultiUserId.Value, this.question.section.page.aav_Assign.MultiUserId, i_SectionId, i_SubSectionId, out aq, out i_AnswerIndex);

                await base.ShowAppraisal(i_Section, i_SectionId, i_SubSectionId, i_ReAssess);
            }
            else
            {
                await base.ShowAppraisal(i_Section, i_SectionId, i_SubSectionId, i_ReAssess);
            }
        }

        /// <summary>
        /// Registers the appraisal answer.
        /// </summary>
        /// <param name="i_Section">I section.</param>
        /// <param name="i_SectionId">I section identifier.</param>
        /// <param name="i_SubSectionId">I sub section identifier.</param>
        /// <param name="i_Question">I question.</param>
        /// <param name="aq">Aq.</param>
        /// <param name="an">An.</param>
        /// <param name="i_AnswerOveridden">If set to <c>true</c> i_ answer overidden.</param>
        /// <param name="i_Comment">I comment.</param>
        public override void RegisterAppraisalAnswer(int i_Section, int i_SectionId, int i_SubSectionId, string i_Question, AppraisalQuestion aq, AppraisalAnswers an, int i_AnswerOveridden, string i_Comment)
        {
            base.RegisterAppraisalAnswer(i_Section, i_SectionId, i_SubSectionId, i_Question, aq, an, i_AnswerOveridden, i_Comment);
        }

        /// <summary>
        /// Keeps the line manager answer in step with the comment editor.
        /// </summary>
        /// <param name="ed">Comment editor.</param>
        /// <param name="s_ExistingComments">Comments already recorded.</param>
        private void WatchLineManagerComment(EditorAutoHeight ed, string s_ExistingComments)
        {
            // Every keystroke registers the answer again, so the stored comment always carries the
            // editor's whole current text.
            ed.TextChanged += (sender, e) =>
            {
                if (this.aa_LineManager == null)
                {
                    // The first change with no line manager answer creates one with id 0 and an
                    // empty answer value. Comments is built as the day in dd/MM/yyyy, then " - ",
                    // the text, then a closing "~".
                    this.aa_LineManager = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = this.question.section.page.aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = this.question.aq.AppraisalQuestionId,
                        MultiUserId = this.question.section.page.aav_Assign.LineManagerMultiUserId.Value,
                        Comments = DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~",
                        AnswerValue = "",
                        AnswerOveridden = 0
                    };
                }
                else
                {
                    // The entry is rebuilt from s_ExistingComments each time rather than appended
                    // to Comments. Repeated keystrokes therefore replace the newest entry instead
                    // of stacking copies.
                    this.aa_LineManager.Comments = s_ExistingComments + DateTime.Now.ToString("dd/MM/yyyy") + " - " + ed.Text + "~";
                }

                // Queued on every change, including the one that created the answer.
                this.question.section.page.AddToUpdateAppraisalAnswersList(this.aa_LineManager);
            };
        }
    }
}

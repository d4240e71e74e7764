/*
 * Handles three events of the appraisal page. An upload button tap opens a platform-specific
 * attachment menu. A callback appends past documents and redraws them. A manager's star-rating tap
 * repaints the stars and records an overridden manager answer. These handlers share page state:
 * the question list, the document list, the loaded and pending answer lists, the current
 * assignment in aav_Assign and the b_ManagerEdit flag.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Class that displays the appraisal content.
    /// </summary>
    
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Stores the tapped button in btn_SenderUploading so other members can reach it. Taps are
        /// ignored while the button's text reads "Uploading...".
        /// </summary>
        private async void SelectDocUploadFiles(object sender, EventArgs e)
        {
            btn_SenderUploading = (Button)sender;

            if (btn_SenderUploading.Text != "Uploading...")
            {
                string s_Sender = btn_SenderUploading.ClassId;
                // ClassId is parsed as a prefix, an underscore and a question id, so "q_42" gives
                // 42. With no underscore, IndexOf returns -1, the substring starts at 0, and the
                // whole ClassId is parsed. Convert.ToInt32 throws on non-numeric text.
                AppraisalQuestions aqp_F = l_AppraisalQuestions.FirstOrDefault(f => f.AppraisalQuestionId == Convert.ToInt32(s_Sender.Substring(s_Sender.IndexOf("_", StringComparison.Ordinal) + 1)));

                // The iOS sheet offers only Camera and Gallery. Other platforms also offer Files.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    string actions = await DisplayActionSheet("Attach files", "Cancel", null, "Camera", "Gallery");

                    // Cancel or dismissal returns a value that matches no case, so nothing
                    // happens.
                    switch (actions)
                    {
                        case "Gallery":
                            await AttachFromGallery();
                            break;
                        case "Camera":
                            await AttachFromCamera();
                            break;
                        case "Files":
                            await DisplayAlert("iCloud Access Denied", "This app does not have permission to access your iCloud for security purposes", "OK");
                            break;
                    }
                }
                else
                {
                    string actions = await DisplayActionSheet("Attach files", "Cancel", null, "Camera", "Gallery", "Files");

                    switch (actions)
                    {
                        case "Gallery":
                            await AttachFromGallery();
                            break;
                        case "Camera":
                            await AttachFromCamera();
                            break;
                        case "Files":
                            // Only this path uses the matched question, which is null if no
                            // question id matched.
                            AndroidFilepicker(aqp_F);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The list is appended to, not replaced, so repeated callbacks accumulate documents. A
        /// null or empty result leaves the list and the drawn view unchanged.
        /// </summary>
        private void PastDocumentsReceived(IAsyncResult res)
        {
            List<Documents> l_Documents = DataManager.DataAccess.GetList<Documents>(res, true, (Page)null);

            if (l_Documents != null && l_Documents.Count > 0)
            {
                l_AssignDocuments.AddRange(l_Documents);
                DrawPastDocuments();
            }
        }

        /// <summary>
        /// Does nothing unless b_ManagerEdit is true. The incoming aa_Manager value is overwritten
        /// before use, so the caller's value has no effect.
        /// </summary>
        void StarTapped(AppraisalQuestions aq, string starPic1, string starPic2, AppraisalAnswers aa_Employee, AppraisalAnswers aa_Manager, object sender, EventArgs e)
        {
            if (b_ManagerEdit)
            {
                Image img_ManAvg = ((Image)sender);

                StackLayout parent = (StackLayout)img_ManAvg.Parent;

                // The star number comes from the ClassId suffix, so "star_3" gives 3.
                int selected_star = Convert.ToInt32(img_ManAvg.ClassId.Substring(img_ManAvg.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));

                // Every star numbered at or below the selection gets starPic2 and the rest get
                // starPic1. Selecting 3 of 5 fills stars 1 to 3. Each child must be an Image, or
                // the cast throws.
                foreach (Image s in parent.Children)
                {
                    if (Convert.ToInt32(s.ClassId.Substring(s.ClassId.IndexOf("_", StringComparison.Ordinal) + 1)) <= selected_star)
                    {
                        s.Source = ImageSource.FromResource(starPic2);
                    }
                    else
                    {
                        s.Source = ImageSource.FromResource(starPic1);
                    }
                }

                // A pending edited answer is preferred over the loaded one, so repeated taps
                // update the same object. If neither exists, a new answer with id 0 is built for
                // this assignment and question.
                aa_Manager = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                if (aa_Manager == null)
                    aa_Manager = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                if (aa_Manager == null)
                {
                    aa_Manager = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                    if (aa_Manager == null)
                        aa_Manager = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                    if (aa_Manager == null)
                    {
                        aa_Manager = new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            AnswerOveridden = 1,
                            Comments = "",
                            MultiUserId = aav_Assign.ManagerAnswerMuid
                        };
                    }
                }

                // The rating is stored as text, marked overridden and queued for update. Then the
                // first Label in the stars' grandparent layout is set to show the override notice.
                aa_Manager.AnswerValue = selected_star.ToString();
                aa_Manager.AnswerOveridden = 1;
                AddToUpdateAppraisalAnswersList(aa_Manager);

                ((Label)((StackLayout)((StackLayout)img_ManAvg.Parent).Parent).Children.First(f => f is Label)).Text = "* Answer Overidden";

                // If the question's section has a StarRatingAveragePercentage question, the first
                // one found is recalculated from the employee answer and the updated manager
                // answer.
                if (l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == aq.AppraisalSectionId) > 0)
                {
                    var l = l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == aq.AppraisalSectionId);

                    UpdateStarRatingAveragePercentage(l, aa_Employee, aa_Manager);
                }
            }
        }
    }
}

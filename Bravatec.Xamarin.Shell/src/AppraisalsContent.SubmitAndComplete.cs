/*
 * Handles the final steps of an appraisal page: finishing a document upload, submitting or
 * completing the appraisal, opening the links embedded in question text, and the callback chain
 * that loads the page. Each server call passes a callback, and that callback either starts the
 * next call or posts UI work to the main thread. The load chain runs in order: introduction notes,
 * then the sign-off link, then the appraisal sections request and LoadAppraisalPage. The
 * isUploading flag and the lists of unsaved answers and objectives are shared state that the
 * submit and complete handlers check before doing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using HtmlAgilityPack;
using System.Net.Http.Headers;
using FFImageLoading.Cache;
using ExifLib;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Plugin.Permissions;
using Permission = Xamarin.Essentials.Permissions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.SimpleAudioPlayer;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for the Appraisals Content area
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Function whilst uploading is occurring
        /// </summary>
        private void CompleteUpload()
        {
            // The stored file name joins the upload id and the original name with an underscore,
            // so UploadId 42 and "cv.pdf" become "42_cv.pdf" in the "documents" container.
            DataManager.DataAccess.GetData("CompleteUploadToAzureStorage", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("FileName", _currentFileUpload.UploadId+"_"+_currentFileUpload.FileName),
                new Param("Container", "documents"),
            }, completeUpload =>
            {
                DataManager.DataAccess.GetObject<JObject>(completeUpload);
                // The rest of the work changes controls and page fields, so it is posted to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing this flag lets the Submit and Complete handlers run again, because
                    // both refuse to act while an upload is in progress.
                    isUploading = false;
                    DisplayAlert("Success", "Upload Complete", "OK");
                    btn_SenderUploading.Text = "Add Document";

                    //disable loading icon
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;

                    //Add to L_Documents
                    l_AssignDocuments.Add(new Documents
                    {
                        DocumentId = _currentFileUpload.UploadId,
                        Active = 1,
                        AzureUrl = "",
                        FileName = _currentFileUpload.FileName,
                        CreateId = DataManager.MultiUser.MultiUserId,
                        ItemId = aav_Assign.AppraisalAssignId,
                        DocumentType = "Appraisal"
                    });

                    //Add the uploaded document to the list
                    Grid g_Doc = new Grid
                    {
                        ClassId = _currentFileUpload.UploadId.ToString(),
                        BackgroundColor = Color.Transparent,
                        Margin = 5
                    };
                    // ClassId carries the upload id so the shared tap handler can tell which
                    // document row was tapped.
                    g_Doc.RowDefinitions.Add(new RowDefinition());

                    g_Doc.Children.Add(new Label
                    {
                        Text = _currentFileUpload.FileName,
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamily,
                        FontSize = 13
                    });
                    // The new row is added to the page stack before its tap recognizer is
                    // attached. Both happen in this same main-thread block, so the order does not
                    // matter to the user.
                    sl.Children.Add(g_Doc);

                    //gesture command for the grid itself
                    g_Doc.GestureRecognizers.Add(tap_PastDocuments);

                    return;
                });
            });
        }

        /// <summary>
        /// Get PriteDex 5 Heart descriptions
        /// </summary>
        /// <param name="Value"></param>
        private string GetPriteDex5HeartDesc(int Value)
        {
            // Any value outside 1 to 5 matches no case and returns this empty string.
            string s_HeartDesc = "";

            // Each case picks its label the same way. When QuestionType does not contain
            // "StarRatingAverage", the number itself is returned as text. Otherwise a performance
            // label is returned, for example 3 gives "Good Performer".
            switch (Value)
            {
                case 1:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        s_HeartDesc = "1";
                    }
                    else
                    {
                        s_HeartDesc = "Under performer";
                    }
                    break;
                case 2:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        s_HeartDesc = "2";
                    }
                    else
                    {
                        s_HeartDesc = "Developing Performer";
                    }
                    break;
                case 3:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        s_HeartDesc = "3";
                    }
                    else
                    {
                        s_HeartDesc = "Good Performer";
                    }
                    break;
                case 4:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        s_HeartDesc = "4";
                    }
                    else
                    {
                        s_HeartDesc = "Strong Performer";
                    }
                    break;
                case 5:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        s_HeartDesc = "5";
                    }
                    else
                    {
                        s_HeartDesc = "Exceptional Performer";
                    }
                    break;
            }

            return s_HeartDesc;
        }

        /// <summary>
        /// Employee sections are restricted for this appraisal
        /// </summary>
        internal bool EmployeeRestrictedAccess
        {
            get
            {
                // This is true only for one fixed MultiId and AppraisalId pair, and only when the
                // user is neither the employee nor a generic config admin. It is false whenever
                // MultiUser is null.
                bool b_Restricted = false;
                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 67479 && aav_Assign.AppraisalId == 467 && !b_UserEmployee && !b_GenericConfigAdminUser)
                {
                    b_Restricted = true;
                }
                return b_Restricted;
            }
        }

        /// <summary>
        /// Manager sections are restricted for this appraisal
        /// </summary>
        internal bool ManagerRestrictedAccess
        {
            get
            {
                // This uses the same fixed MultiId and AppraisalId pair as
                // EmployeeRestrictedAccess. It restricts anyone for whom b_UserManagerOnly is not
                // set.
                bool b_Restricted = false;
                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 67479 && aav_Assign.AppraisalId == 467 && !b_UserManagerOnly)
                {
                    b_Restricted = true;
                }
                return b_Restricted;
            }
        }

        /// <summary>
        /// Talent rating is hidden from the employee for these appraisals
        /// </summary>
        internal bool EmployeeHideTalentRating
        {
            get
            {
                bool b_Hide = false;
                // The rating is hidden only when all three hold: the fixed MultiId, one of the two
                // listed appraisal ids, and the current user being the employee.
                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 101693)
                {
                    if (aav_Assign.AppraisalId == 1130 || aav_Assign.AppraisalId == 1133)
                    {
                        if (b_UserEmployee)
                        {
                            b_Hide = true;
                        }
                    }
                }
                return b_Hide;
            }
        }

        /// <summary>
        /// Auto-save the pending answers of the current section while this page is on top
        /// </summary>
        private bool AutoSaveCurrentSection()
        {

            // A save is attempted only when the clicked section is the same one recorded on the
            // previous call, so the first call for a new section only records it.
            if (i_SectionClicked == i_AutoSaveSection)
            {
                // The page must be the top of the main navigation stack. If it is not, the method
                // returns false without updating i_AutoSaveSection, so the next call compares
                // against the same section again.
                if (Application.Current?.MainPage?.Navigation?.NavigationStack?.LastOrDefault() == this)
                {
                    // Nothing is saved when the auto-save button is missing or there are no
                    // pending answers, but the method still returns true.
                    if (btn_AutoSave != null && l_UpdatedAppraisalAnswers.Count > 0)
                    {
                        // The overlay is shown only if it is not already visible, which avoids
                        // stacking it on top of another operation's overlay.
                        if (OverlayController != null && OverlayController.IsOverlayVisible() == false)
                        {
                            OverlayController.ShowOverlay();
                            OverlayController.ChangeOverlayText("Auto-Saving. Please wait...");
                        }
                        // The normal Save handler is reused with the auto-save button as sender
                        // and null event args.
                        Btn_Save_Clicked(btn_AutoSave, null);
                    }
                }
                else
                {
                    return false;
                }
            }


            // The section is recorded on every path except the not-on-top one, and true is
            // returned.
            i_AutoSaveSection = i_SectionClicked;
            return true;
        }

        #region Event Roles
        /// <summary>
        /// Get appraisal role event
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="dataManager"></param>
        /// <param name="aav"></param>
        private void GetAppraisalRoleEvent(IAsyncResult ar, DataManager dataManager, AppraisalAssignView aav)
        {
            // Any exception while reading the result is swallowed, which leaves the role flags as
            // they were.
            try { 
                List<Generic_Configuration> l_Configs = DataManager.DataAccess.GetList<Generic_Configuration>(ar);

                // Exactly one configuration row marks the user as a generic config admin and line
                // manager. Zero rows, or more than one, make the user manager-only and record them
                // as the answering manager on the assignment.
                if(l_Configs.Count == 1)
                {
                    // Admin is a generic config admin.
                    b_GenericConfigAdminUser = true;
                    b_UserLineManager = true;
                }
                else
                {
                    b_UserManagerOnly = true;
                    aav_Assign.ManagerAnswerMuid = DataManager.MultiUser.MultiUserId;
                }

            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Check whether the entry belongs to the current appraisal
        /// </summary>
        /// <param name="kvp_Appraisal"></param>
        private bool IsCurrentAppraisal(KeyValuePair<int?, int> kvp_Appraisal)
        {
            // The key is a nullable int, so a null key never matches.
            return kvp_Appraisal.Key == aav_Assign.AppraisalId;
        }

        /// <summary>
        /// The checks run in order: upload in progress, then unsaved answers or objectives, then
        /// mandatory questions. Only after all three pass does the button's current text choose the
        /// action.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e, DataManager dataManager, AppraisalAssignView aav)
        {
            if (isUploading)
            {
                DisplayAlert("Document Uploading", "In Progress. Please wait", "OK");
                return;
            }

            if (l_UpdatedAppraisalAnswers.Count > 0 || l_UpdatedAppraisalObjectives.Count > 0)
            {
                // Unsaved changes block submission, so the user must save first. The alert is
                // posted to the main thread and the method returns at once.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Warning", "Please save before submitting", "OK"));
                return;
            }
            else
            {
                if (CheckMandatoryQuestions())
                {

                    // Both manager-selection captions lead to the manager chooser instead of a
                    // status change.
                    if (btn_Submit.Text == "Select Manager" || btn_Submit.Text == "Choose Manager")
                    {
                        SetManagerandSubmitUserCheck();
                        return;
                    }
                    else
                    {
                        // The four return, submit and send captions go through the status-change
                        // check. "Agree & Meet" opens the meeting page, and any other caption
                        // updates the status directly.
                        switch (btn_Submit.Text)
                        {
                            case "Return to Employee":
                            case "Submit to Manager":
                            case "Return to Manager":
                            case "Send to Manager":
                                ChangeAppraisalStatusCheck();
                                break;

                            case "Agree & Meet":
                                Navigation.PushAsync(new AgreeMeeting(dataManager, aav));
                                break;

                            default:
                                UpdateAppraisalStatus();
                                break;
                        }
                    }
                }
            }
        }

        private async void Btn_Complete_Clicked(object sender, EventArgs e)
        {
            if(isUploading)
            {
                await DisplayAlert("Document Uploading", "In Progress. Please wait", "OK");
                return;
            }

            // This uses the same guards as Btn_Submit_Clicked, but the complete path also asks for
            // confirmation.
            if (l_UpdatedAppraisalAnswers.Count > 0 || l_UpdatedAppraisalObjectives.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Warning", "Please save before submitting", "OK"));
            }
            else if (CheckMandatoryQuestions())
            {
                    string[] s_btn_SubmitButtons = new String[] {"Choose Manager", "Select Manager"};
                    // Choose Manager button - logic for submitting an assessment without a manager. 
                    if (s_btn_SubmitButtons.Contains(btn_Complete.Text))
                    {
                        SetManagerandSubmitUserCheck();

                        return;
                    }

                    // The confirmation dialog reuses the button caption as both its title and its
                    // accept text.
                    bool b_Complete_Clicked = await DisplayAlert(btn_Complete.Text, "Are you sure?", btn_Complete.Text, "Cancel");

                    if (b_Complete_Clicked)
                    {
                        // The button is disabled once confirmed, so a second tap cannot send
                        // another status update while the call is in flight.
                        btn_Complete.IsEnabled = false;
                        var s_CompleteStatus = string.Empty;
                        // Only the "Send to Manager" caption sends the appraisal to the line
                        // manager, and every other confirmed caption marks it "Complete".
                        if (btn_Complete.Text == "Send to Manager")
                        {
                            s_CompleteStatus = "Awaiting Line Manager";
                        }
                        else
                        {
                            s_CompleteStatus = "Complete";
                        }

                        // The local status is set before the server call, and
                        // UpdateAppraisalStatusCompleted handles the server's result.
                        aav_Assign.AppraisalStatus = s_CompleteStatus;
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>
                        {
                            new Param("AmendId", DataManager.MultiUser.MultiUserId),
                            new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                            new Param("Status", s_CompleteStatus)
                        }, new AsyncCallback(UpdateAppraisalStatusCompleted));
                    }
            }
        }

        private async void LearningSupportRedirect(object sender, EventArgs e)
        {
            // The tapped label's ClassId holds the question id, which is matched against the
            // loaded questions as a string.
            Label ls_sender = (Label)sender;

            string s_Sender = ls_sender.ClassId;
            AppraisalQuestions aq_Question = l_AppraisalQuestions.FirstOrDefault(f => f.AppraisalQuestionId.ToString() == s_Sender);
            if(aq_Question != null)
            {
                // Splitting on the NavigateUri=" marker gives one more piece than there are links,
                // and every piece after the first starts with a link's target.
                string[] s_Split = aq_Question.Description.Split(new string[] { "NavigateUri=\"" }, StringSplitOptions.None);

                // More than two pieces means at least two links. For example, two NavigateUri
                // attributes give three pieces and the targets "a.pdf" and "b.pdf", which are then
                // offered in an action sheet.
                if (s_Split.ToList().Count > 2)
                {
                    List<string> l_list_Docs = new List<string>();
                    for (int i = 1; i < s_Split.ToList().Count; i++)
                    {
                        // Each target is the text before the first double quote in its piece.
                        l_list_Docs.Add(s_Split[i].Substring(0, s_Split[i].IndexOf("\"", StringComparison.Ordinal)));
                    }
                    string[] s_ActionSheet_Docs = l_list_Docs.ToArray();

                    var s_link = await DisplayActionSheet("Open document?", "Cancel", null, s_ActionSheet_Docs);
                    // Choosing the cancel button returns its text, "Cancel", and nothing is
                    // opened.
                    if (s_link == "Cancel")
                    {
                        return;
                    }
                    Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(s_link);
                }
                else
                {
                    var open_page = await DisplayAlert("Open document?", "Are you sure?", "Yes", "No");
                    if (open_page)
                    {
                        string uri = "";
                        // Descriptions containing either the documents or resources path are
                        // checked case-insensitively and passed whole to OpenBRAVATECLink. Any
                        // other description has a single target extracted from it.
                        if (!(aq_Question.Description.ToLower().Contains("/xconsole/documents/") || aq_Question.Description.ToLower().Contains("/xconsole/resources/")))
                        {
                            uri = System.Uri.UnescapeDataString(aq_Question.Description);
                            // "NavigateUri=" is 12 characters, so adding 13 also skips the opening
                            // quote. The following line then cuts the text at the closing quote.
                            uri = uri.Substring(uri.IndexOf("NavigateUri=", StringComparison.Ordinal) + 13);
                            uri = uri.Substring(0, uri.IndexOf("\"", StringComparison.Ordinal));
                            Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(uri);
                        }
                        else
                        {
                            OpenBRAVATECLink(aq_Question.Description);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get appraisal introduction event, then load the sign off link
        /// </summary>
        /// <param name="ar_Swap"></param>
        /// <param name="dataManager"></param>
        /// <param name="aav"></param>
        /// <param name="g_Main"></param>
        private void GetAppraisalIntroductionEvent(IAsyncResult ar_Swap, DataManager dataManager, AppraisalAssignView aav, Grid g_Main)
        {
            // Only the first note becomes the introduction, and the introduction is left unchanged
            // when no notes come back.
            List<GenericNotes> l_Notes = dataManager.DataAccess.GetList<GenericNotes>(ar_Swap, true, null);
            if (l_Notes != null && l_Notes.Count > 0)
            {
                aav_Assign.Introduction = l_Notes[0].Note;
            }
            // SpamSections is true when any note contains "RoleModels", and false when the list is
            // null or empty.
            SpamSections = l_Notes != null && l_Notes.Any(x => x.Note.Contains("RoleModels"));

            // The sign-off link lookup starts only after the introduction is read, and its
            // callback carries the same page context forward.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
            {
                new Param("Object_Id", aav.AppraisalId),
                new Param("Object_Generic_Configuration_Table_Id", 54),
                new Param("Generic_Configuration_Key_Id", 616),
                new Param("Link_Generic_Configuration_Table_Id", 72)
            }, ar => GetSignOffLinkEvent(ar, dataManager, aav, g_Main));
        }

        /// <summary>
        /// Get sign off link event, then load the appraisal sections
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="dataManager"></param>
        /// <param name="aav"></param>
        /// <param name="g_Main"></param>
        private void GetSignOffLinkEvent(IAsyncResult ar, DataManager dataManager, AppraisalAssignView aav, Grid g_Main)
        {
            List<GenericLink> l_Links = dataManager.DataAccess.GetList<GenericLink>(ar, true, null);
            // When several links come back, the last one becomes the sign-off process. With none,
            // the previous value is kept.
            if (l_Links.Count > 0)
            {
                gl_SignOffProcess = l_Links.Last();
            }

            // The sections request is sent with HtmlIntro set to 1, and its result is handled by
            // GetAppraisalSectionsCompleted.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalSections", new List<Param>
            {
                new Param("AppraisalId", aav.AppraisalId),
                new Param("HtmlIntro", 1)
            }, new AsyncCallback(GetAppraisalSectionsCompleted));

            // The two id lists do not overlap, so at most one of these relabels applies. Otherwise
            // the existing labels are kept.
            if (new int[] { 67479, 39927 }.Contains(aav_Assign.EmployeeMultiId))
            {
                s_EmployeeLabel = "Appraisee:";
                s_ManagerLabel = "Appraiser:";
            }
            if (new int[] { 29517 }.Contains(aav_Assign.EmployeeMultiId))
            {
                s_EmployeeLabel = aav_Assign.Employee + ":";
                s_ManagerLabel = aav_Assign.Manager + ":";
            }

            // LoadAppraisalPage builds controls, so it is posted to the main thread. It is posted
            // without waiting for the sections request above to finish.
            Device.BeginInvokeOnMainThread(() => LoadAppraisalPage(g_Main, dataManager, aav));
        }
    }
}

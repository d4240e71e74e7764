/*
 * Lets a user attach a photo or a file to an appraisal, and lays out and locks the objective panel
 * for one objective. Gallery and camera picks both go through AttachImageSelection, which loads
 * the image bytes into the shared _currentFileUpload and then calls UploadFile. The Android file
 * picker fills the same field and sends the same InsertDocument call itself. All three paths hand
 * the server reply to InsertDocumentCompleted. CustomAppraisalObjectives first adds a base set of
 * rows to stl_ObjectivePanel, then removes, re-adds and relabels rows by tenant id, objective type
 * prefix and appraisal title, and finally sets b_ReadOnly and which editors are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using Bravatec.Xamarin.Shell.Controllers;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Picks an image from the device gallery after making sure the platform supports picking
        /// and the needed permission is granted; every failure path returns before the loading
        /// indicator is shown.
        /// </summary>
        private async Task AttachFromGallery()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Notice", "Cannot access device gallery!", "Close");
                return;
            }

            // iOS guards the photo library with the Photos permission, while other platforms use
            // Storage, so the check and the request must use the same value.
            Permission requiredPermission = (Device.RuntimePlatform == "iOS") ? Permission.Photos : Permission.Storage;            

            if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
            {
                // The explanation is shown only when the platform says a rationale is due; the
                // request below runs either way.
                if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                {
                    await DisplayAlert("Notice", "This app requires access to your photo library. Please allow this permission in your settings.", "OK");
                }
                
                await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                {
                    
                    // Permission is re-checked after the request because the user may still have
                    // refused. DisplayAlert returns true for the accept button ("OK"), which opens
                    // the app settings; "Back" just returns.
                    if (await DisplayAlert("Required Permission Not Approved", "In order to attach an image to this message, you must first grant us the neccessary permissions", "OK", "Back"))
                    {
                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    }

                    return;
                }
            }

            // The indicator is turned on before the picker opens; AttachImageSelection turns it
            // off again when no photo is returned.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            // Images are resized to the plugin's Medium size and re-encoded at quality 50 to keep
            // the upload small.
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
            {
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                CompressionQuality = 50
            });

            // A cancelled pick gives null here, which AttachImageSelection treats as "nothing to
            // upload".
            AttachImageSelection(mediaFile);
        }

        /// <summary>
        /// Takes a photo through MediaController and attaches it. Any exception is reported to the
        /// user as a missing camera permission, with the text translated through DataManager.
        /// </summary>
        private async Task AttachFromCamera()
        {
            try
            {
                // Only the media file is used; when the user backs out it comes back as default
                // and nothing is attached.
                var (dataContentType, mediaFile) = await MediaController.GetPhotoFromUserAction(DataManager);

                if(mediaFile != default)
                    AttachImageSelection(mediaFile);
            }
            catch
            {
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your camera", DataManager) + ". " + HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK", HelperMethods.GetTranslationText("Cancel", DataManager));
            }
        }

        /// <summary>
        /// Copies the picked image into a new _currentFileUpload and starts the upload. A null file
        /// only hides the loading indicator.
        /// </summary>
        private void AttachImageSelection(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            if (mediaFile == null)
            {
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                return;
            }

            using (MemoryStream memStream = new MemoryStream())
            {
                // The whole stream is read into memory so the bytes are held in _currentFileUpload
                // before the media file is disposed below.
                mediaFile.GetStream().CopyTo(memStream);

                var fileExtention = mediaFile.Path.FileExtention("jpg");
                // The stored name is the file name from the path plus the chosen extension, with
                // "jpg" given to the extension helper. For example, a path ending in "IMG_12.png"
                // should give "IMG_12.png" here. All the bytes are kept in one list, starting from
                // chunk 0.
                _currentFileUpload = new FileUpload()
                {
                    FileExtention = fileExtention,
                    BytesToUpload = memStream.ToArray().ToList(),
                    CurrentChunk = 0,
                    FileName = mediaFile.Path.GetFilenameFromPath() + "." + fileExtention
                };

                // The image path clears isUploading, while the file-picker path sets it to true
                // before calling the same procedure.
                isUploading = false;

                UploadFile();

                // Disposing after UploadFile is fine because the bytes have already been copied
                // out of the media file.
                mediaFile.Dispose();
            }
        }

        /// <summary>
        /// Registers the file from _currentFileUpload as an appraisal document tied to the current
        /// assignment (aav_Assign). The bytes are not part of this call.
        /// </summary>
        private void UploadFile()
        {
            // The same user id goes in both as the owner and as the creator, and the server reply
            // is passed to InsertDocumentCompleted.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>()
            {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("DocumentType", "Appraisal"),
                new Param("FileName", _currentFileUpload.FileName),
                new Param("CreateId", DataManager.MultiUser.MultiUserId),
                new Param("ItemId", aav_Assign.AppraisalAssignId),
                new Param("Active", 1)
            }, (callback)
            => {
                InsertDocumentCompleted(callback);
            });
        }

        /// <summary>
        /// Picks any file with the file picker and registers it as an appraisal document. It is
        /// attached to the question when aq_Desc is given, otherwise to the assignment.
        /// </summary>
        private async void AndroidFilepicker(Bravatec.Xamarin.Forms.AppraisalQuestions aq_Desc)
        {
            // Unlike the gallery path, this only checks the Storage permission and never requests
            // it; when it is not granted, the user is told to change settings and the method
            // returns.
            if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
            {
                await DisplayAlert("Storage Access Denied", "Allow Permissions in Settings", "OK");
                return;
            }

                // A null result means the user cancelled the picker, so nothing in the UI has been
                // changed yet.
                FileData file = await CrossFilePicker.Current.PickFile();
                if (file == null)
                    return;

                // The button text and isUploading are set before the size check so that the
                // too-large branch can restore both.
                btn_SenderUploading.Text = "Uploading...";
                isUploading = true;

                using (MemoryStream memStream = new MemoryStream())
                {
                    // The extension comes from the picked file name with no fallback argument, and
                    // the file name is kept exactly as picked.
                    _currentFileUpload = new FileUpload()
                    {
                        FileExtention = file.FileName.FileExtention(),
                        BytesToUpload = file.DataArray.ToList(),
                        CurrentChunk = 0,
                        FileName = file.FileName
                    };

                    // The limit is 10,000,000 bytes, checked after the whole file is in memory;
                    // for example, a 12 MB PDF is rejected here and the button goes back to "Add
                    // Document".
                    if (_currentFileUpload.BytesToUpload.Count > 10000000)
                    {
                        await DisplayAlert("File Too Large", "Please try uploading file on a desktop", "OK");
                        btn_SenderUploading.Text = "Add Document";
                        isUploading = false;
                        return;
                    }

                    // The call matches UploadFile except for ItemId, which is the question id when
                    // a question was passed in.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>()
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("DocumentType", "Appraisal"),
                        new Param("FileName", _currentFileUpload.FileName),
                        new Param("CreateId", DataManager.MultiUser.MultiUserId),
                        new Param("ItemId", aq_Desc != null ? aq_Desc.AppraisalQuestionId : aav_Assign.AppraisalAssignId),
                        new Param("Active", 1)
                    }, (callback)
                    => {
                        InsertDocumentCompleted(callback);
                    });

                }
        }

        /// <summary>
        /// Builds the objective panel for one objective in stages. It adds base rows, then applies
        /// each objective-type rule in order, so a later rule can remove or re-add a row an earlier
        /// one set. It then decides b_ReadOnly and which editors and date pickers are enabled for
        /// employee or manager editing.
        /// </summary>
        private void CustomAppraisalObjectives(Bravatec.Xamarin.Forms.AppraisalQuestions aq, AppraisalObjectives ao_Obj, AppraisalAssignView aa_View)
        {
            // ao_ObjectiveData is stored first because every later type check and the EAT draw
            // methods read it.
            ao_ObjectiveData = ao_Obj;

            // For this tenant, the past-actions row goes first, and only for personal development
            // objectives; it is added before the base rows so that it sits above them.
            if (DataManager.MultiUser.MultiId == 67643)
            {
                if (ao_ObjectiveData.ObjectiveType.Contains("CDG - Personal Development"))
                {
                    stl_ObjectivePanel.Children.Add(g_ActionsPast);
                }
            }
            
            // This tenant gets support before measures and no future-actions row; all other
            // tenants get future actions, measures and support in that order.
            if (DataManager.MultiUser.MultiId == 101693)
            {
                stl_ObjectivePanel.Children.Add(g_Support);
                stl_ObjectivePanel.Children.Add(g_Measures);
            }
            else
            {
                stl_ObjectivePanel.Children.Add(g_ActionsFuture);
                stl_ObjectivePanel.Children.Add(g_Measures);
                stl_ObjectivePanel.Children.Add(g_Support);
            }

            // The completion rows are always added at this point and may be taken out again by the
            // type rules below.
            stl_ObjectivePanel.Children.Add(g_CompletionType);
            stl_ObjectivePanel.Children.Add(g_TargetCompletionDate);
            stl_ObjectivePanel.Children.Add(g_ActualCompletionDate);

            //Objective Type Personal Development
            if (DataManager.MultiUser.MultiId == 67643)
            {
                // Personal development objectives for this tenant only get new labels and lose the
                // completion-type and actual-date rows and both comment boxes; the target date row
                // is kept but relabelled as review dates.
                if (ao_ObjectiveData.ObjectiveType.Contains("CDG - Personal Development"))
                {
                    lbl_ActionsPast.Text = "Strengths & Development needs to maximise performance and potential:";
                lbl_ActionsFuture.Text = "Actions and By When:";
                lbl_Support.Text = "Key barriers to overcome:";
                lbl_Measures.Text = "What does success look like?";
                lbl_Target.Text = "Review Dates:";

                stl_ObjectivePanel.Children.Remove(g_ActualCompletionDate);
                stl_ObjectivePanel.Children.Remove(g_CompletionType);
                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);
                }
            }

            // Options are passed to RadioButtons as one semicolon-separated string; the Brains and
            // How branches replace this default.
            string radioButtonOptions = "In Progress;Completed;No longer applicable";

            // A "What - Development" objective also matches the "What -" branch further down, so
            // both sets of changes apply to it.
            if (ao_Obj.ObjectiveType.StartsWith("What - Development", StringComparison.Ordinal) || ao_ObjectiveData.ObjectiveType.StartsWith("Pre Set Objective", StringComparison.Ordinal))
            {
                // Only the half-year development variant keeps the future-actions row; for
                // example, "What - Development (Full Year)" loses it.
                if (!ao_ObjectiveData.ObjectiveType.StartsWith("What - Development (Half Year)", StringComparison.Ordinal))
                {
                    stl_ObjectivePanel.Children.Remove(g_ActionsFuture);
                }
                


                // When the objective already has a description, the measures, support and
                // completion-date rows and both comment boxes are removed.
                if (ao_ObjectiveData.ObjectiveDescription.Length > 0)
                {
                    stl_ObjectivePanel.Children.Remove(g_Measures);
                    stl_ObjectivePanel.Children.Remove(g_Support);
                    stl_ObjectivePanel.Children.Remove(g_CompletionDate);
                    
                    stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                    stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);
                }
            }

            // Custom radio button settings for Objective Type Brains
            if (ao_ObjectiveData.ObjectiveType.StartsWith("Brains -", StringComparison.Ordinal))
            {
                // Comparing assignment ids means the employee comment box is hidden when the
                // objective was created on this assignment or a later one; only objectives from an
                // earlier assignment get the Met/Not Met/Partially Met buttons.
                if(aa_View.AppraisalAssignId <= ao_ObjectiveData.CreatedOnAppraisalAssignId)
                    stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                else
                {
                    radioButtonOptions = "Met;Not Met;Partially Met";

                    AppraisalAnswers questionAnswer_Objective = null;
                    // The radio buttons are preloaded with the manager's answer to this question,
                    // found by matching the question id and the assignment's manager user id; when
                    // there is no answer, null is passed in.
                    questionAnswer_Objective = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                    && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                    stl_ObjectivePanel.Children.Add(new RadioButtons(DataManager, this, radioButtonOptions, true, aq, questionAnswer_Objective, ao_Obj, true, b_EmployeeEdit, b_ManagerEdit));
                }

                // Every Brains objective relabels support as "Actions:"; the Activity type then
                // overrides this with its own labels.
                lbl_Support.Text = "Actions:";

                stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);

                // The exact type "Brains - Activity" also puts the past-actions row back, at the
                // end of the panel.
                if (ao_ObjectiveData.ObjectiveType == "Brains - Activity")
                {
                    lbl_ActionsPast.Text = "Learning Activity:";
                    lbl_ActionsFuture.Text = "Learning Outcome:";
                    lbl_Support.Text = "Supported by:";
                    lbl_Measures.Text = "Key Milestones:";
                    stl_ObjectivePanel.Children.Add(g_ActionsPast);
                }
            }

            // Custom radio button settings for Objective Type How
            if (ao_ObjectiveData.ObjectiveType.StartsWith("How -", StringComparison.Ordinal))
            {
                // How objectives show a Yes/No manager answer in place of the measures and support
                // rows.
                lbl_ActionsPast.Text = "How did you achieve this:";
                lbl_ActionsFuture.Text = "What are you going to do differently:";

                // Grid to wrap the radioButton and label for Manager Comment
                Grid grid = new Grid() { Padding = new Thickness(0, 5, 0, 2) };
                // Column 0 is a fixed 80 units wide for the label and column 1 takes the remaining
                // width for the radio buttons; the label is added without a position, so it goes
                // to column 0, row 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                var s_ManagerLabelControlGroup = new Label { TextColor = DataManager.Options.DarkText, FontSize = 13, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center };
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { Text = s_ManagerLabel, ForegroundColor = DataManager.Options.DarkText, FontSize = 13 });
                // The red asterisk marks a required answer, and it is shown only when the employee
                // is editing.
                if (b_Mandatory && b_EmployeeEdit) { formattedString.Spans.Add(new Span { Text = "*", ForegroundColor = Color.Red, FontSize = 13 }); }
                s_ManagerLabelControlGroup.FormattedText = formattedString;

                AppraisalAnswers questionAnswer_Objective = null;
                questionAnswer_Objective = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                radioButtonOptions = "Yes;No";
                grid.Children.Add(new RadioButtons(DataManager, this, radioButtonOptions, true, aq, questionAnswer_Objective, ao_Obj, false, b_EmployeeEdit, b_ManagerEdit), 1, 0);

                grid.Children.Add(s_ManagerLabelControlGroup);

                stl_ObjectivePanel.Children.Add(grid);

                stl_ObjectivePanel.Children.Remove(g_Support);
                stl_ObjectivePanel.Children.Remove(g_Measures);

                radioButtonOptions = "Yes;No";
                // The future-actions row is shown only when the stored status is "No"; any other
                // status, or null, removes it.
                if (ao_ObjectiveData.Status != null && ao_ObjectiveData.Status == "No")
                {
                    stl_ObjectivePanel.Children.Add(g_ActionsFuture);
                } else
                {
                    stl_ObjectivePanel.Children.Remove(g_ActionsFuture);
                }

                // For appraisals whose title starts with this half-year prefix, How objectives
                // lose future actions and both comment boxes whatever the status is.
                if(aa_View.Title.StartsWith("LIVE - Half Year 2015", StringComparison.Ordinal))
                {
                    stl_ObjectivePanel.Children.Remove(g_ActionsFuture);

                    stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                    stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);
                }
            }
            // Custom radio button settings for Objective Type What
            else if(ao_ObjectiveData.ObjectiveType.StartsWith("What -", StringComparison.Ordinal))
            {
                // Objectives created on this assignment lose the past-actions row unless the
                // appraisal id is in the listed set.
                if (ao_ObjectiveData.CreatedOnAppraisalAssignId == aa_View.AppraisalAssignId)
                {
                    if (!new List<int>() { 371, 374, 375, 376, 377, 378, 379, 380, 382 }.Contains(aa_View.AppraisalId))
                    {
                    stl_ObjectivePanel.Children.Remove(g_ActionsPast);
                    }
                }

                // The same half-year title prefix removes the completion-date row and both comment
                // boxes for What objectives.
                if (aa_View.Title.StartsWith("LIVE - Half Year 2015", StringComparison.Ordinal))
                {
                    stl_ObjectivePanel.Children.Remove(g_CompletionDate);
                    
                    stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                    stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);
                }
            }

            // A capability objective is read-only unless it was created on the current assignment;
            // for other types, b_ReadOnly follows the question's " - ReadOnly" parameter, so the
            // flag is set again on every call.
            if (ao_ObjectiveData.ObjectiveType.StartsWith("CDG - Capability", StringComparison.Ordinal))
            {
                if(ao_ObjectiveData.CreatedOnAppraisalAssignId != aav_Assign.AppraisalAssignId)
                {
                    b_ReadOnly = true;
                } else
                {
                    b_ReadOnly = false;
                }
            }
            else if (aq.QuestionParameters.Contains(" - ReadOnly"))
            {
                b_ReadOnly = true;
            }
            else
                b_ReadOnly = false;


            // Employee editing always locks the manager comment. For half-year titles the editors
            // are only changed when the objective was created on this assignment; otherwise they
            // are left as they were.
            if (b_EmployeeEdit)
            {
                ed_ManObjComments.IsEnabled = false;

                if (!aa_View.Title.StartsWith("LIVE - Half Year 2015") || (aa_View.Title.StartsWith("LIVE - Half Year 2015") && ao_ObjectiveData.CreatedOnAppraisalAssignId == aa_View.AppraisalAssignId))
                {
                    // Brains objectives carried over from an earlier assignment are always locked;
                    // other objectives follow b_ReadOnly.
                    if (!ao_ObjectiveData.ObjectiveType.StartsWith("Brains") || ao_ObjectiveData.CreatedOnAppraisalAssignId == aa_View.AppraisalAssignId)
                    {
                        if (!b_ReadOnly)
                        {
                            ed_ActionsPast.IsEnabled = true;
                            ed_ActionsFuture.IsEnabled = true;
                            ed_Measures.IsEnabled = true;
                            ed_Support.IsEnabled = true;
                            dp_TargetCompletionDate.IsEnabled = true;
                            dp_ActualCompletionDate.IsEnabled = true;
                            dp_CompletionDate.IsEnabled = true;
                        }
                        else
                        {
                            ed_ActionsPast.IsEnabled = false;
                            ed_ActionsFuture.IsEnabled = false;
                            ed_Measures.IsEnabled = false;
                            ed_Support.IsEnabled = false;
                            dp_TargetCompletionDate.IsEnabled = false;
                            dp_CompletionDate.IsEnabled = false;
                            dp_ActualCompletionDate.IsEnabled = false;
                        }
                    }
                    else
                    {
                        ed_ActionsPast.IsEnabled = false;
                        ed_ActionsFuture.IsEnabled = false;
                        ed_Measures.IsEnabled = false;
                        ed_Support.IsEnabled = false;
                        dp_TargetCompletionDate.IsEnabled = false;
                        dp_CompletionDate.IsEnabled = false;
                        dp_ActualCompletionDate.IsEnabled = false;
                    }
                }
            }
            // Setup Manager Edit
            else if (b_ManagerEdit)
            {
                // Prevent editing of the Employee Comment
                ed_EmpObjComments.IsEnabled = false;

                // For a half-year title, a manager can edit the four text fields only for
                // objectives created on this assignment, and nothing is locked here otherwise. For
                // any other title all fields, dates and the completion switch are locked.
                if (aa_View.Title.StartsWith("LIVE - Half Year 2015", StringComparison.Ordinal))
                {
                    if (ao_ObjectiveData.CreatedOnAppraisalAssignId == aa_View.AppraisalAssignId)
                    {
                        ed_ActionsPast.IsEnabled = true;
                        ed_ActionsFuture.IsEnabled = true;
                        ed_Measures.IsEnabled = true;
                        ed_Support.IsEnabled = true;
                    }
                }
                else
                {
                    ed_ActionsPast.IsEnabled = false;
                    ed_ActionsFuture.IsEnabled = false;
                    ed_Measures.IsEnabled = false;
                    ed_Support.IsEnabled = false;

                    dp_TargetCompletionDate.IsEnabled = false;
                    dp_CompletionDate.IsEnabled = false;
                    dp_ActualCompletionDate.IsEnabled = false;
                    
                    sw_Complete.IsEnabled = false;
                }

                
            }

            
            // For this tenant the combined "Not Carried - EATBusiness" prefix must be tested
            // before plain "Not Carried", because that shorter prefix would also match it and draw
            // a fake objective instead.
            if (DataManager.MultiUser.MultiId == 39927)
            {
                // Check for Not Carried - or EATBusiness - objectives. 
                if (ao_ObjectiveData.ObjectiveType.StartsWith("Not Carried - EATBusiness", StringComparison.Ordinal))
                {
                    EATBusinessPlanDrawMethod(aq, ao_ObjectiveData);
                }
                else
                
                    if (ao_ObjectiveData.ObjectiveType.StartsWith("Not Carried", StringComparison.Ordinal))
                {
                    EATFakeObjective();
                }
                else
                        if (ao_ObjectiveData.ObjectiveType.StartsWith("EATBusiness", StringComparison.Ordinal))
                {
                    EATBusinessPlanDrawMethod(aq, ao_ObjectiveData);
                }
                else
                            if (ao_ObjectiveData.ObjectiveType.StartsWith("DirectorNotCarried", StringComparison.Ordinal))
                {
                    EATFakeObjective();

                }

            }

            // Capability objectives run last so that their rows and labels override earlier rules.
            // The completion-date row is always added, but the target and actual rows are added
            // only if an earlier step removed them, which keeps them from being added twice.
            if (ao_ObjectiveData.ObjectiveType.StartsWith("CDG - Capability", StringComparison.Ordinal))
            {
                stl_ObjectivePanel.Children.Add(g_CompletionDate);
                if (!stl_ObjectivePanel.Children.Contains(g_TargetCompletionDate))
                    stl_ObjectivePanel.Children.Add(g_TargetCompletionDate);
                if (!stl_ObjectivePanel.Children.Contains(g_ActualCompletionDate))
                    stl_ObjectivePanel.Children.Add(g_ActualCompletionDate);

                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
                stl_ObjectiveCommentsPanel.Children.Remove(g_ManObjComments);

                lbl_Support.Text = "What specific actions will you take?";
                lbl_Measures.Text = "How will you measure success:";
                lbl_ActionsFuture.Text = "Objective:";
            }
        }
    }
}

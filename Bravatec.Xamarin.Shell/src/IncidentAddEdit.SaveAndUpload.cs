/*
 * Saves an incident form through the InsertUpdateIncident stored procedure and then chains
 * asynchronous follow-up work from its completion callbacks: uploading newly attached documents,
 * updating the page, and saving extra-field answers one at a time. It also lets the user pick or
 * take a photo, registers a document record for it, and sends its bytes in base64 chunks, followed
 * by an EndDocumentUpload call. The data-access callbacks are not assumed to run on the UI thread,
 * so every screen change is marshalled with Device.BeginInvokeOnMainThread. The methods share page
 * state: i_Incident, l_IncidentExtraFields used as a queue with its head at index 0, and the
 * upload fields l_BytesToUpload, i_UploadId, i_CurrentChunkNo and s_UploadFileExtension. The
 * upload order is fixed: a document id must come back before the first chunk is sent, and chunks
 * are numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using System.IO;
using PCLStorage;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// One handler serves both the "Save Changes" and "Submit" buttons and tells them apart
        /// only by the button text. It validates the form, rebuilds i_Incident from the controls
        /// and sends every field in a single InsertUpdateIncident call. The lambda passed to that
        /// call handles the result, and the save button stays disabled until the lambda handles it.
        /// </summary>
        private void btn_Save_Clicked(object sender, EventArgs e)
        {
            // Becomes true only for the Submit button. It is sent as Submitted (1 or 0), and it
            // also stops the Loungers submit row from being added back after a successful submit.
            Boolean b_Submit = false;

            // If the text matches neither label, no activity is recorded and b_Submit stays false,
            // but the save still goes ahead as a plain save.
            Button btn = (Button)sender;

            // When validation fails, nothing is sent and the save button keeps its current enabled
            // state.
            if (FormIsValid(true))
            {
                // Both branches log activity 34, and only the description text tells the two
                // buttons apart.
                if (btn.Text == "Save Changes")
                {
                    //Save changes only
                    DataManager.RecordActivity(34, "Incidents - Add Edit - Save Button");
                }
                else if (btn.Text == "Submit")
                {
                    //Submit
                    DataManager.RecordActivity(34, "Incidents - Add Edit - Submit Button");

                    b_Submit = true;

                    //Remove the submitted row
                    g_Container.Children.Remove(f_SubmittedBtnBorder);
                    // This assumes the submit row is the third row definition of g_Container. The
                    // row is removed before the server replies, so it is gone even if the save
                    // later reports an error.
                    g_Container.RowDefinitions.RemoveAt(2);
                }

                // Both branches rebuild the incident from the form. A null i_Incident marks a new
                // incident, and only that case gets creator details stamped below.
                if (i_Incident != null)
                {
                    //Editing
                    i_Incident = GetIncidentViewFromForm();
                }
                else
                {
                    //Creating?
                    i_Incident = GetIncidentViewFromForm();
                    // The current user becomes the creator, and the device's local time becomes
                    // the creation date.
                    i_Incident.CreateId = DataManager.MultiUser.MultiUserId;
                    i_Incident.CreateDate = DateTime.Now;
                }

                // Fields tagged "datetime" are the date values, and the rest are passed without a
                // type name. The result lambda runs when the call completes, which may be after
                // this method has returned and disabled the button.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateIncident", new List<Param>()
                {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("IncidentId", i_Incident.IncidentId),
                    new Param("MultiUserId", i_Incident.MultiUserId),
                    new Param("IncidentDate", "datetime", i_Incident.IncidentDate),
                    new Param("IncidentTime", i_Incident.IncidentTime),
                    new Param("Telephone", i_Incident.Telephone),
                    new Param("InjuredPartyName", i_Incident.InjuredPartyName),
                    new Param("InjuredPartyAddress", i_Incident.InjuredPartyAddress),
                    new Param("InjuredPartyGender", i_Incident.InjuredPartyGender),
                    new Param("InjuredPartyAge", i_Incident.InjuredPartyAge),
                    new Param("InjuredPartyRelationship", i_Incident.InjuredPartyRelationship),
                    new Param("InjuredPartyJobTitle", i_Incident.InjuredPartyJobTitle),
                    new Param("InjuredPartyOffWork", i_Incident.InjuredPartyOffWork),
                    new Param("IncidentLocation", i_Incident.IncidentLocation),
                    new Param("IncidentType", i_Incident.IncidentType),
                    new Param("IncidentDescription", i_Incident.IncidentDescription),
                    new Param("Injury", i_Incident.Injury),
                    new Param("BodyPartInjured", i_Incident.BodyPartInjured),
                    new Param("TreatmentGiven", i_Incident.TreatmentGiven),
                    new Param("TreatmentDetails", i_Incident.TreatmentDetails),
                    new Param("Unconscious", i_Incident.Unconscious),
                    new Param("Rescuscitation", i_Incident.Rescuscitation),
                    new Param("HospitalOver24H", i_Incident.HospitalOver24H),
                    new Param("Witnesses", i_Incident.Witnesses),
                    new Param("WitnessDetails", i_Incident.WitnessDetails),
                    new Param("OtherComments", i_Incident.OtherComments),
                    new Param("Region", i_Incident.Region),
                    new Param("TypeOfIncident", i_Incident.TypeOfIncident),
                    new Param("OffendingPartyName", i_Incident.OffendingPartyName),
                    new Param("OffendingPartyAddress", i_Incident.OffendingPartyAddress),
                    new Param("OffendingPartyGender", i_Incident.OffendingPartyGender),
                    new Param("OffendingPartyAge", i_Incident.OffendingPartyAge),
                    new Param("OffendingPartyRelationship", i_Incident.OffendingPartyRelationship),
                    new Param("OffendingPartyJobTitle", i_Incident.OffendingPartyJobTitle),
                    new Param("OffendingPartyOffWork", i_Incident.OffendingPartyOffWork),
                    new Param("NoFurtherActionDate", "datetime", i_Incident.NoFurtherActionDate),
                    new Param("NoFurtherActionUserId", i_Incident.NoFurtherActionUserId),
                    new Param("WetDry", i_Incident.WetDry),
                    new Param("Lighting", i_Incident.Lighting),
                    new Param("Ambulance", i_Incident.Ambulance),
                    new Param("CCTVRetained", i_Incident.CCTVRetained),
                    new Param("InjuredPartyDOB", "datetime", i_Incident.InjuredPartyDOB),
                    new Param("RiddorReportable", i_Incident.RiddorReportable),
                    new Param("ReportedToAuthorities", i_Incident.ReportedToAuthorities),
                    new Param("ReportedBy", i_Incident.ReportedBy),
                    new Param("HSEIncidentNumber", i_Incident.HSEIncidentNumber),
                    new Param("DateReported", "datetime", i_Incident.DateReported),
                    new Param("Claim", i_Incident.Claim),
                    new Param("ExcessOfClaim", i_Incident.ExcessOfClaim),
                    new Param("PaidByClient", i_Incident.PaidByClient),
                    new Param("KindOfAccident", i_Incident.KindOfAccident),
                    new Param("InjuredPartyTelephone", i_Incident.InjuredPartyTelephone),
                    new Param("InjuredPartyEmail", i_Incident.InjuredPartyEmail),
                    new Param("DirectToHospital", i_Incident.DirectToHospital),
                    new Param("OffWorkSevenDays", i_Incident.OffWorkSevenDays),
                    new Param("PhotoProof", i_Incident.PhotoProof),
                    new Param("FuturePrevention", i_Incident.FuturePrevention),
                    new Param("RiskAssessment", i_Incident.RiskAssessment),
                    new Param("Escalated", i_Incident.Escalated),
                    new Param("EscalatedName", i_Incident.EscalatedName),
                    new Param("SupportCentreNotes", i_Incident.SupportCentreNotes),
                    new Param("ReasonForClosure", i_Incident.ReasonForClosure),
                    new Param("ClosureDuration", i_Incident.ClosureDuration),
                    new Param("Improvements", i_Incident.Improvements),
                    new Param("EOName", i_Incident.EOName),
                    new Param("EOTelephone", i_Incident.EOTelephone),
                    new Param("EOEmail", i_Incident.EOEmail),
                    new Param("EOIssuesRaised", i_Incident.EOIssuesRaised),
                    new Param("EOReportIssued", i_Incident.EOReportIssued),
                    new Param("EORatingScore", i_Incident.EORatingScore),
                    new Param("EORatingGiven", i_Incident.EORatingGiven),
                    new Param("FireBrigade", i_Incident.FireBrigade),
                    new Param("Police", i_Incident.Police),
                    new Param("PubClosure", i_Incident.PubClosure),
                    new Param("ProductName", i_Incident.ProductName),
                    new Param("ProductCode", i_Incident.ProductCode),
                    new Param("ProductDistributor", i_Incident.ProductDistributor),
                    new Param("ProductBatchCode", i_Incident.ProductBatchCode),
                    new Param("ProductUseByDate", "datetime", i_Incident.ProductUseByDate),
                    new Param("ProductDeliveryDate", "datetime", i_Incident.ProductDeliveryDate),
                    new Param("ProductQuantityAffected", i_Incident.ProductQuantityAffected),
                    new Param("ProductQualityIssue", i_Incident.ProductQualityIssue),
                    new Param("ProductReachGuest", i_Incident.ProductReachGuest),
                    new Param("SupplierResponseReceived", i_Incident.SupplierResponseReceived),
                    new Param("PubNotifiedDate", "datetime", i_Incident.PubNotifiedDate),
                    new Param("GuestContacted", i_Incident.GuestContacted),
                    new Param("FoodSubstance", i_Incident.FoodSubstance),
                    new Param("PartyAdults", i_Incident.PartyAdults),
                    new Param("PartyChildren", i_Incident.PartyChildren),
                    new Param("IllAdults", i_Incident.IllAdults),
                    new Param("IllChildren", i_Incident.IllChildren),
                    new Param("Symptoms", i_Incident.Symptoms),
                    new Param("GP", i_Incident.GP),
                    new Param("GPSample", i_Incident.GPSample),
                    new Param("PubTeamIllness", i_Incident.PubTeamIllness),
                    new Param("PubTeamIllnessDesc", i_Incident.PubTeamIllnessDesc),
                    new Param("MealsSold", i_Incident.MealsSold),
                    new Param("EHInvolvement", i_Incident.EHInvolvement),
                    new Param("EHInvolvementDesc", i_Incident.EHInvolvementDesc),
                    new Param("CrimeReference", i_Incident.CrimeReference),
                    new Param("EstimatedLoss", i_Incident.EstimatedLoss),
                    new Param("Machines", i_Incident.Machines),
                    new Param("Weapon", i_Incident.Weapon),
                    new Param("Injured", i_Incident.Injured),
                    new Param("InjuredPartyTitle", i_Incident.InjuredPartyTitle),
                    new Param("GoodwillGesture", i_Incident.GoodwillGesture),
                    new Param("GuestComplaintRefNo", i_Incident.GuestComplaintRefNo),
                    new Param("BDM", i_Incident.BDM),
                    new Param("OM", i_Incident.OM),
                    new Param("OD", i_Incident.OD),
                    new Param("FHSM", i_Incident.FHSM),
                    new Param("AllToNotify", i_Incident.AllToNotify),
                    new Param("Submitted", b_Submit ? 1 : 0),
                    new Param("AlarmActivated",i_Incident.AlarmActivated),
                    new Param("FireCause",i_Incident.FireCause),
                    new Param("Sensitive",i_Incident.Sensitive),
                    new Param("Resolved",i_Incident.Resolved),
                    new Param("BDMNotified", i_Incident.BDMNotified),

                }, result =>
                {
                    // Any exception while reading the result goes to GenericFaultHandling, and the
                    // remaining steps in this callback are skipped.
                    try
                    {
                        // The procedure is expected to return exactly one row holding the saved
                        // incident's id.
                        var list = DataManager.DataAccess.GetList<InsertUpdateIncidentResult>(result);
                        // Success needs exactly one row with a positive id. For example, zero
                        // rows, two rows or an id of 0 all fall through to the error branch below.
                        if (list.Count == 1 && list[0].IncidentId > 0)
                        {
                            // The returned id is stored so that the document and extra-field saves
                            // that follow can link to this incident.
                            i_Incident.IncidentId = list[0].IncidentId;

                            //If there's and new files attached, upload them
                            if (l_NewUploadedDocIds.Count > 0)
                            {
                                // Document uploads start from the callback thread, before the UI
                                // update below, and only when new documents were attached.
                                SaveNextIncidentDocument();
                            }

                            // The UI work runs on the main thread in this order: show the number,
                            // re-enable saving, refresh the parent list, confirm to the user,
                            // optionally add the submit row, and then save the extra-field
                            // answers.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                //Show the incident number
                                lbl_IncidentNo.FormattedText = new FormattedString()
                                {
                                    Spans =
                                        {
                                            new Span
                                            {
                                                // The label is built from two spans: a grey caption
                                                // and the numeric id in the default colour.
                                                Text = "Incident No: ",
                                                ForegroundColor=DataManager.Options.DarkerGrey
                                            },
                                            new Span
                                            {
                                                Text = i_Incident.IncidentId.ToString()
                                            }
                                        }
                                };

                                // The incident number label may start out hidden, so it is shown
                                // once a number exists.
                                lbl_IncidentNo.IsVisible = true;

                                //Let save button be clicked again
                                btn_Save.IsEnabled = true;

                                //Refresh the incidents list page
                                this.p_ParentPage.RefreshIncidents();

                                // btn is the sender captured when the button was clicked, so this
                                // message matches the button that started the save.
                                if (btn.Text == "Save Changes")
                                {
                                    // DisplayAlert is not awaited here, so the lines below run
                                    // without waiting for the user to dismiss it.
                                    DisplayAlert("Success", "Changes Saved", "OK");
                                }
                                else if (btn.Text == "Submit")
                                {
                                    DisplayAlert("Success", "Changes Submitted", "OK");
                                }

                                //Add a submit button to the bottom for the branded app
                                if (DataManager.Options.BrandingName == "Loungers" && b_Submit == false && i_Incident.Submitted.HasValue == false)
                                {
                                    // Only the Loungers branding gets this row, and only after a
                                    // plain save of an incident whose Submitted value is still
                                    // null.
                                    AddSubmitRow(g_Container);
                                }

                                //Save the incident extra fields
                                SaveNextExtraAnswer();
                            });
                        }
                        else
                        {
                            // Failure path: saving is re-enabled so the user can retry, and a
                            // generic error is shown.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                btn_Save.IsEnabled = true;
                                DisplayAlert("Error", "Error saving changes", "OK");
                            });
                        }

                    }
                    catch (Exception ex)
                    {
                        DataManager.GenericFaultHandling(ex);
                    }
                });

                // This runs right after the call is dispatched, so repeat taps are ignored while
                // the result is pending. Only the two result branches above turn it back on.
                btn_Save.IsEnabled = false;
            }
        }

        /// <summary>
        /// Saves the head of l_IncidentExtraFields with one InsertUpdateIncidentExtra call.
        /// SaveIncidentExtrasCompleted removes that entry and calls this method again, so answers
        /// are saved one after another until the list is empty. An empty list does nothing and ends
        /// the chain.
        /// </summary>
        void SaveNextExtraAnswer()
        {
            if (l_IncidentExtraFields.Count > 0)
            {
                var a = l_IncidentExtraFields[0];

                // Answers entered before the incident had an id are linked to the id that has just
                // been saved. The IncidentId parameter below always uses i_Incident's id.
                if (a.IncidentId == 0)
                {
                    a.IncidentId = i_Incident.IncidentId;
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateIncidentExtra", new List<Param>()
                {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("Id", a.Id),
                    new Param("IncidentId", i_Incident.IncidentId),
                    new Param("Reference", a.Reference),
                    new Param("Value", a.Value)
                }, SaveIncidentExtrasCompleted);
            }
        }

        /// <summary>
        /// Handles each extra-field save result. It writes the returned id back to the head entry,
        /// removes that entry and starts the next save.
        /// </summary>
        void SaveIncidentExtrasCompleted(IAsyncResult result)
        {
            try
            {
                // The procedure returns one row holding the answer's id.
                var list = DataManager.DataAccess.GetList<IdObj>(result);

                // If anything other than one row comes back, the head is not removed and no
                // further answers are sent, so the chain stops at that answer.
                if (list.Count == 1)
                {
                    int i_AnswerId = list[0].Id;

                    // The entry just sent is still at index 0, because nothing removes it until
                    // this callback.
                    var a = l_IncidentExtraFields[0];
                    a.Id = i_AnswerId;

                    // The entry whose Id matches the returned id takes the head's Reference and
                    // Value. If no entry matches, the head is appended to the list.
                    var existingChange = l_IncidentExtraFields.FirstOrDefault(f => f.Id == i_AnswerId);
                    if (existingChange != null)
                    {
                        existingChange.Reference = a.Reference;
                        existingChange.Value = a.Value;
                    }
                    else
                    {
                        l_IncidentExtraFields.Add(a);
                    }

                    // Removing the head before the recursive call moves the next answer to index
                    // 0, so each answer is sent once.
                    l_IncidentExtraFields.RemoveAt(0);
                    SaveNextExtraAnswer();

                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Offers Camera or Gallery in an action sheet, obtains a photo through the media and
        /// permission plugins, and passes it to HandleImageUpload. Choosing Cancel returns a string
        /// that matches neither case, so nothing happens.
        /// </summary>
        async void btn_Upload_Clicked(object sender, EventArgs e)
        {
            // The same activity code 34 is used here, with its own description.
            DataManager.RecordActivity(34, "Incidents - Add Edit - Upload Image Button");

            string s_Chosen = "";

            // Windows and WinPhone are offered only the gallery.
            var opts = new string[] { "Camera", "Gallery" };

            if(Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
            {
                opts = new string[] { "Gallery" };
            }

            s_Chosen = await DisplayActionSheet("Upload Image", "Cancel", null, opts);

            switch (s_Chosen)
            {
                case "Camera":

                    try
                    {
                        // Initialize is awaited before the camera capability flags are read.
                        await CrossMedia.Current.Initialize();

                        // The method stops if the device has no camera or cannot take photos.
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert("Error", "Cannot access device camera", "Close");
                            return;
                        }

                        // The status is checked first, and a request is made only when permission
                        // is not already granted.
                        var hasPermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                        if (hasPermission != PermissionStatus.Granted)
                        {

                            // The rationale notice is shown only when the platform reports that
                            // one should be shown, before the system request.
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                            {
                                await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                            }

                            var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Camera });
                            // The request returns a dictionary keyed by permission, and the camera
                            // entry replaces the earlier status.
                            hasPermission = results[Permission.Camera];
                        }

                        // If permission is still not granted after the request, the user is told
                        // and no photo is taken.
                        if (hasPermission != PermissionStatus.Granted)
                        {
                            await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                            return;
                        }

                        // The photo is taken with the rear camera at compression quality 25, saved
                        // to the device album in an "incidents" directory, with PhotoSize.Custom.
                        // A null result is handled by HandleImageUpload.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                            CompressionQuality = 25,
                            SaveToAlbum = true,
                            Directory = "incidents",
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                        });

                        // HandleImageUpload is synchronous and only starts the upload chain, so
                        // this case ends once the document record request has been sent.
                        HandleImageUpload(file);
                    }
                    catch
                    {
                        // Any exception in the camera path, not only a permission error, shows
                        // this permission message. The OK/Cancel choice is not used.
                        await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK", "Cancel");
                    }

                    break;

                // The gallery path follows the same pattern, using a different permission and a
                // second status check.
                case "Gallery":

                    try
                    {
                        await CrossMedia.Current.Initialize();

                        // The method stops if the device cannot pick photos.
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                            return;
                        }

                        // iOS needs the Photos permission, and other platforms need Storage.
                        var requiredPermission = Device.RuntimePlatform == "iOS" ? Permission.Photos : Permission.Storage;
                        var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
                        if (permissionStatus != PermissionStatus.Granted)
                        {
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                            {
                                // Gallery messages go through GetTranslationText, unlike the
                                // camera messages above.
                                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager),
                                    HelperMethods.GetTranslationText(
                                        "This app requires access to your photo library. Please allow this permission in your settings",
                                        DataManager),
                                    "OK");
                            }
                            // The request's return value is ignored, and the status is read again
                            // on the next line instead.
                            await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);
                            permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
                            // When the permission is still missing, the user is offered the app
                            // settings. This branch does not return, so the picker call below
                            // still runs.
                            if (permissionStatus != PermissionStatus.Granted)
                            {
                                // The prompt is queued on the main thread and not awaited, so
                                // PickPhotoAsync is called straight away.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (await DisplayAlert(
                                        HelperMethods.GetTranslationText("Required Permission Not Proven", DataManager),
                                        HelperMethods.GetTranslationText("In order to attach an image to this message, you must first grant us the necessary permissions", DataManager),
                                        "OK",
                                        HelperMethods.GetTranslationText("Back", DataManager)))
                                    {
                                        // This runs only when the user taps OK, because
                                        // DisplayAlert with two buttons returns true for the first
                                        // one.
                                        CrossPermissions.Current.OpenAppSettings();
                                    }
                                });
                            }
                        }

                        // A null result is handled by HandleImageUpload, as in the camera path.
                        var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Custom,
                            CompressionQuality = 25,
                        });

                        // The picked file is handed to the same upload method as the camera path.
                        HandleImageUpload(file);
                    }
                    catch
                    {
                        // Any exception here shows the gallery permission message.
                        await DisplayAlert("Notice", "This app requires access to your gallery. Please allow this permission in your settings.", "OK", "Cancel");
                    }

                    break;

            }

        }

        /// <summary>
        /// Copies the chosen photo into memory, prepares the byte queue and extension, switches the
        /// page into its uploading state and asks the database for a document id with
        /// InsertDocument. InsertDocumentCompleted carries on from there. A null file only shows a
        /// prompt.
        /// </summary>
        void HandleImageUpload(MediaFile mediaFile)
        {
            if (mediaFile == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This prompt only informs the user, and the upload controls are left as they
                    // were.
                    DisplayAlert("Please select an image", "", "OK");
                });
            }
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole image is read into memory before anything is sent.
                    mediaFile.GetStream().CopyTo(ms);

                    // A leading dot is added here, and later calls strip it with Replace. For
                    // example, ".jpg" becomes "jpg" for the EndDocumentUpload parameter.
                    s_UploadFileExtension = "." + mediaFile.Path.FileExtention("jpg");
                    // A List is used so that UploadNextChunk can remove bytes from the front as
                    // each chunk is sent.
                    l_BytesToUpload = ms.ToArray().ToList();

                    // Upload is disabled straight away on the current thread, and again inside the
                    // main-thread block below.
                    btn_Upload.IsEnabled = false;

                    // The original size is kept here because l_BytesToUpload shrinks as chunks are
                    // sent.
                    i_TotalBytesToUpload = l_BytesToUpload.Count;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Upload.IsEnabled = false;
                        // Clearing the document list source and the image stack hides the existing
                        // documents while the upload runs. The error branch in
                        // InsertDocumentCompleted redraws them with DrawDocs.
                        lv_DocList.ItemsSource = null;

                        f_Uploading.IsVisible = true;
                        ai_Uploading.IsVisible = true;
                        ai_Uploading.IsRunning = true;

                        sl_DocImages.Children.Clear();
                    });

                    //Tell db we are uploading
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>()
                    {
                        new Param("MultiUserId", isSiteIncidents ? s_Site.SiteMultiUserId : DataManager.MultiUser.MultiUserId),
                        new Param("DocumentType", "Incident"),
                        new Param("FileName", "MobileUpload" + s_UploadFileExtension),
                        new Param("CreateId", DataManager.MultiUser.MultiUserId),
                        new Param("ItemId", 0),
                        new Param("Active", 0)
                    }, InsertDocumentCompleted);

                    // The file is disposed after its bytes are copied into l_BytesToUpload, so the
                    // upload does not need it.
                    mediaFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the new document id. If the id is positive, it starts sending chunks. Otherwise it
        /// restores the upload controls and reports an error.
        /// </summary>
        void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var list = DataManager.DataAccess.GetList<NewIdObj>(result);

                // The id is reset first, so an empty or malformed result leaves it at 0 and takes
                // the error branch.
                i_UploadId = 0;

                if (list.Count == 1)
                {
                    i_UploadId = list[0].NewId;
                }

                if (i_UploadId > 0)
                {
                    // The counter starts at 0 because UploadNextChunk increments it before
                    // sending, so the first chunk is number 1.
                    i_CurrentChunkNo = 0;

                    UploadNextChunk();
                }
                else
                {
                    // The error path re-enables upload and redraws the document list that
                    // HandleImageUpload cleared.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Upload.IsEnabled = true;

                        DrawDocs();

                        DisplayAlert("Error", "Error starting upload", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared fault handler, and the upload controls are left
                // unchanged.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends up to i_UploadChunkSize bytes from the front of l_BytesToUpload as base64 to
        /// UploadFilePart, with UploadFilePartCompleted as the callback. When no bytes remain, it
        /// calls EndDocumentUpload instead.
        /// </summary>
        void UploadNextChunk()
        {
            //get the next section of file
            if (l_BytesToUpload.Count > 0)
            {
                // Take returns fewer bytes when less than a full chunk remains. For example, with
                // a chunk size of 100000 and 250000 bytes, the chunks are 100000, 100000 and 50000
                // bytes, numbered 1, 2 and 3.
                var bytes_this_chunk = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
                // Only the bytes actually taken are removed, so the last short chunk empties the
                // list exactly and the next call reaches EndDocumentUpload.
                l_BytesToUpload.RemoveRange(0, bytes_this_chunk.Length);

                // The number is increased before sending, so the server receives 1, 2, 3 and so
                // on. The count restarts only when InsertDocumentCompleted resets it.
                i_CurrentChunkNo++;

                //Upload this file part
                DataManager.DataAccess.GetData("UploadFilePart", new List<Param>()
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id",i_UploadId),
                    new Param("Extension",s_UploadFileExtension.Replace(".","")),
                    new Param("Container","documents"),
                    new Param("ChunkNo",i_CurrentChunkNo),
                    new Param("BytesBase64String",Convert.ToBase64String(bytes_this_chunk))

                }, UploadFilePartCompleted);

            }
            else
            {
                //No more chunks, so confirm to db the doc is ready
                DataManager.DataAccess.GetData("EndDocumentUpload", new List<Param>()
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id",i_UploadId),
                    new Param("FileExtension", s_UploadFileExtension.Replace(".",""))
                }, EndDocumentUploadCompleted);
            }
        }
    }
}

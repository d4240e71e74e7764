/*
 * Fills, clears and redraws parts of an incident add/edit page. LoadIncidentExtraFields copies
 * stored extra-field values into the page's controls, and ResetAddEditIncidentForm puts those
 * controls back to blank or default values; both do more when b_LoungersIncident is set. GetDocs
 * fetches the incident's documents into the shared l_Docs field and then schedules DrawDocs on the
 * UI thread. DrawDocs splits l_Docs into tappable image thumbnails and a list of the other
 * documents, so it must only run after l_Docs has been assigned. AddSpacer and AddDivider append
 * fixed-height BoxViews to whatever StackLayout they are given.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Copies saved extra-field values from l_IncidentExtraFields into their controls, and only
        /// when b_LoungersIncident is true. Each field is matched by its Reference string, and
        /// references with no case are ignored. Yes/No questions map "Yes" to SelectedIndex 1 and
        /// "No" to 2. Any other value leaves the control as it was, which after
        /// ResetAddEditIncidentForm is index 0. The string comparison is case-sensitive, so "yes"
        /// changes nothing.
        /// </summary>
        private void LoadIncidentExtraFields() {

            if(b_LoungersIncident) {
                // Fields with a null Value are dropped here, so text controls keep their current
                // contents for them and the Substring calls in the OnSiteTime case always receive
                // a string.
                var _ExtraFields = l_IncidentExtraFields.Where(w => w.Value != null);

                foreach (var o_Field in _ExtraFields) {

                    switch(o_Field.Reference) {

                        case "OthersInPartyNotAffected":
                        txt_ComplaintOthersAffected.Text = o_Field.Value;
                        break;
                        case "CommonFactorsBeforeEating":
                        // Example: Value "No" sets index 2; Value "N/A" falls through both
                        // branches and leaves the selection unchanged.
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_AnythingInCommon.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_AnythingInCommon.SelectedIndex = 2; }
                        break;
                        case "CommonFactorsBeforeEatingDetails":
                        txt_AnythingInCommon.Text = o_Field.Value;
                        break;
                        case "WhenWasItEaten":
                        txt_EatenWhen.Text = o_Field.Value;
                        break;
                        case "WhoMadeItAndWhen":
                        txt_FoodMadeInHouse.Text = o_Field.Value;
                        break;
                        case "FoodPrepStopped":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_FoodprepCeased.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_FoodprepCeased.SelectedIndex = 2; }
                        break;
                        case "AreTheyRelatedorWorkTogether":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_Related.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_Related.SelectedIndex = 2; }
                        break;
                        case "OnSiteTime":
                        // Reads hours from characters 0-1 and minutes from characters 3-4 and
                        // ignores the separator, so "14:35" becomes 14h 35m 0s. A value shorter
                        // than five characters throws ArgumentOutOfRangeException and non-digits
                        // throw FormatException, and neither is caught in this method.
                        tmp_GuestOnsiteTime.Time = new TimeSpan(int.Parse(o_Field.Value.Substring(0,2)), int.Parse(o_Field.Value.Substring(3, 2)), 0);
                        break;
                        case "OnSiteDuration":
                        txt_GuestDuration.Text = o_Field.Value;
                        break;
                        case "GPOutCome":
                        txt_GPOutcomes.Text = o_Field.Value;
                        break;
                        case "IsAnyoneInHospital":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_Hospitalised.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_Hospitalised.SelectedIndex = 2; }
                        break;
                        case "WhoIsInHospital":
                        txt_Hospitalised.Text = o_Field.Value;
                        break;
                        case "IsAnyoneUnderMedicalTreatment":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_MedicalTreatment.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_MedicalTreatment.SelectedIndex = 2; }
                        break;
                        case "WhoIsUnderMedicalTreatment":
                        txt_MedicalTreatment.Text = o_Field.Value;
                        break;
                        case "SimilarPreviousDaySales":
                        txt_MealsSoldPrevious.Text = o_Field.Value;
                        break;
                        case "SimilarFollowingDaySales":
                        txt_MealsSoldFollowing.Text = o_Field.Value;
                        break;
                        case "AreSamplesAvailableForExamination":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_Samples.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_Samples.SelectedIndex = 2; }
                        break;
                        case "SamplesForExaminationDetails":
                        txt_Samples.Text = o_Field.Value;
                        break;
                        case "HaveSamplesBeenTakenAwayForAnalysis":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_SampleAnalysis.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_SampleAnalysis.SelectedIndex = 2; }
                        break;
                        case "HaveResultsBeenIssued":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_Results.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_Results.SelectedIndex = 2; }
                        break;
                        case "ResultsIssuedDetails":
                        txt_Results.Text = o_Field.Value;
                        break;
                        case "IsEHOInvolved":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_EHOLoungers.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_EHOLoungers.SelectedIndex = 2; }
                        break;
                        case "EHOInvolvementDetails":
                        txt_EHOLoungers.Text = o_Field.Value;
                        break;
                        case "NSFVisit":
                        if (o_Field.Value != null && o_Field.Value == "Yes") { rb_NSF.SelectedIndex = 1; } else if (o_Field.Value != null && o_Field.Value == "No") { rb_NSF.SelectedIndex = 2; }
                        break;
                    
                    }
                }
                
            }
        
        }

        /// <summary>
        /// Returns the page to a blank state. The block before the flag check covers fields shared
        /// by every incident. The b_LoungersIncident block then resets the extra controls,
        /// including the ones LoadIncidentExtraFields fills. Some controls are reset in both
        /// blocks, which gives the same final value.
        /// </summary>
        private void ResetAddEditIncidentForm()
        {
            txt_Telephone.Text = "";
            // Date only, so midnight today, unlike dtp_BatchCodeUseBy and dtp_FoodDrinkDelivery
            // further down, which get DateTime.Now including the current time.
            dtp_IncidentDate.Date = DateTime.Now.Date;
            // Defaults the incident time to the moment of the reset, for example 09:41:07.
            cbo_IncidentTime.Time = DateTime.Now.TimeOfDay;
            txt_IPName.Text = "";
            txt_IPAddress.Text = "";
            rb_IPSex.SelectedIndex = 0;
            txt_IPAge.Text = "";
            cbo_IPRelationship.SelectedIndex = 0;
            txt_IPRelationshipOther.Text = "";
            txt_IPJobTitle.Text = "";
            rb_IPOffWork.SelectedIndex = 0;
            txt_OPName.Text = "";
            txt_OPAddress.Text = "";
            rb_OPSex.SelectedIndex = 0;
            txt_OPAge.Text = "";
            cbo_OPRelationship.SelectedIndex = 0;
            txt_OPRelationshipOther.Text = "";
            txt_OPJobTitle.Text = "";
            rb_OPOffWork.SelectedIndex = 0;
            cbo_Location.SelectedIndex = 0;
            txt_LocationOther.Text = "";
            // The items are removed instead of the selection being reset, so the incident-type
            // list has to be filled again before the user can pick from it.
            cbo_IncidentType.Items.Clear();
            txt_IncidentTypeOther.Text = "";
            cbo_TypeOfIncident.SelectedIndex = 0;
            txt_TypeOfIncidentOther.Text = "";
            txt_AccidentDescription.Text = "";
            txt_FireDescription.Text = "";
            txt_ClosureDescription.Text = "";
            txt_SecurityDescription.Text = "";
            txt_ForeignBodyComplaint.Text = "";
            txt_FoodPoisoningDescription.Text = "";
            cbo_InjuryOccurred.SelectedIndex = 0;
            txt_InjuryOccurredOther.Text = "";
            acb_BodyPartInjured.SelectedIndex = 0;
            txt_BodyPartInjuredOther.Text = "";
            cbo_TreatmentGiven.SelectedIndex = 0;
            txt_TreatmentDetails.Text = "";
            rb_IPUnconscious.SelectedIndex = 0;
            rb_IPResuscitation.SelectedIndex = 0;
            rb_IPHospital24.SelectedIndex = 0;
            rb_Witnesses.SelectedIndex = 0;
            txt_WitnessDetails.Text = "";
            // Empties the non-image document list. The image thumbnails in sl_DocImages are not
            // touched here and stay until DrawDocs clears and rebuilds them.
            lv_DocList.ItemsSource = null;
            txt_OtherInformation.Text = "";
            // Re-enables saving so a new entry can be submitted from the reset form.
            btn_Save.IsEnabled = true;


            // Reset of the extra controls that only apply when b_LoungersIncident is set. Several
            // of them have already been set to 0 or "" above.
            if(b_LoungersIncident) {
                cbo_ComplaintType.SelectedIndex = 0;
                txt_FoodPoisoningDescription.Text = "";
                txt_IncidentFoodDrinkDescription.Text = "";
                txt_ComplaintOthersAffected.Text = "";
                rb_AnythingInCommon.SelectedIndex = 0;
                txt_EatenWhen.Text = "";
                cbo_SupplierOptions.SelectedIndex = 0;
                txt_FoodMadeInHouse.Text = "";
                txt_BatchCodeUseBy.Text = "";
                // Unlike the incident date, this keeps the current time of day as well as today's
                // date.
                dtp_BatchCodeUseBy.Date = DateTime.Now;
                rb_FoodprepCeased.SelectedIndex = 0;
                cbo_ClosurePremises.SelectedIndex = 0;
                txt_ClosurePremisesOther.Text = "";
                txt_IncidentOccurrenceOther.Text = "";
                rb_FireBrigade.SelectedIndex = 0;
                rb_PubClosed.SelectedIndex = 0;
                txt_ExpectedClosure.Text = "";
                txt_FireExpectedClosure.Text = "";
                cbo_IncidentSecurityType.SelectedIndex = 0;
                rb_Police.SelectedIndex = 0;
                txt_CrimeRef.Text = "";
                txt_KindOfAccidentOther.Text = "";
                txt_KindOfAccidentHeight.Text = "";
                // Guarded so a picker that shows nothing selected (-1) stays unselected instead of
                // being moved to its first item. A picker already at 0 is not set again.
                if (cbo_KindOfAccident.SelectedIndex > 0) { cbo_KindOfAccident.SelectedIndex = 0; }
                rb_InjurySustained.SelectedIndex = 0;
                cbo_ClosureReason.SelectedIndex = 0;
                txt_GuestDuration.Text = "";
                txt_ClosureDescription.Text = "";
                txt_PremisesOpen.Text = "";
                txt_PreventAgain.Text = "";
                rb_HygieneScore.SelectedIndex = 0;
                cbo_HygieneRating.SelectedIndex = 0;
                txt_VisitorDesc.Text = "";
                txt_VisitorName.Text = "";
                txt_VisitorTelephone.Text = "";
                txt_VisitorEmail.Text = "";
                txt_VisitOther.Text = "";
                txt_VisitorIssues.Text = "";
                rb_GuestVisitGP.SelectedIndex = 0;
                rb_Results.SelectedIndex = 0;
                //Advisory persons
                cbo_IPRelationship.SelectedIndex = 0;
                txt_IPName.Text = "";
                txt_IPAge.Text = "";
                txt_IPJobTitle.Text = "";
                txt_IPRelationshipOther.Text = "";
                txt_IPAddress.Text = "";
                rb_Hospitalised.SelectedIndex = 0;
                rb_IPResuscitation.SelectedIndex = 0;
                rb_IPHospital24.SelectedIndex = 0;
                rb_IPUnconscious.SelectedIndex = 0;

                //Food or Drink
                txt_FoodDrinkName.Text = "";
                txt_FoodDrinkCode.Text = "";
                cbo_Supplier.SelectedIndex = 0;
                dtp_FoodDrinkDelivery.Date = DateTime.Now;
                txt_FoodDrinkQuantity.Text = "";
                txt_IncidentFoodDrinkDescription.Text = "";
                txt_FoodPoisoningDescription.Text = "";
                txt_ForeignBodyComplaint.Text = "";

                //Situation
                cbo_ForeignBodyType.SelectedIndex = 0;
                txt_ForeignBodyOther.Text = "";

                //Advisory Persons
                rb_ReachGuest.SelectedIndex = 0;
                txt_GuestName.Text = "";
                txt_GuestAddress.Text = "";
                txt_GuestTelephone.Text = "";
                txt_GuestEmail.Text = "";
                rb_GuestContacted.SelectedIndex = 0;

                //Symptoms
                txt_GuestPartyAdult.Text = "";
                txt_GuestPartyChild.Text = "";
                txt_GuestIllAdult.Text = "";
                txt_GuestIllChild.Text = "";
                rb_Related.SelectedIndex = 0;
                txt_GuestSymptoms.Text = "";
                // Onsite time defaults to now, the same way as the incident time.
                // LoadIncidentExtraFields overwrites it from OnSiteTime when that field is
                // present.
                tmp_GuestOnsiteTime.Time = DateTime.Now.TimeOfDay;
                txt_GuestDuration.Text = "";

                //GP
                rb_GuestVisitGP.SelectedIndex = 0;
                txt_GPOutcomes.Text = "";
                rb_GPSample.SelectedIndex = 0;
                rb_Illness.SelectedIndex = 0;
                txt_Illness.Text = "";

                //EHO
                txt_SimilarMeals.Text = "";
                rb_EHO.SelectedIndex = 0;
                txt_EHO.Text = "";
                rb_EHOLoungers.SelectedIndex = 0;
                txt_EHOLoungers.Text = "";
                txt_Hospitalised.Text = "";
                rb_MedicalTreatment.SelectedIndex = 0;
                txt_MedicalTreatment.Text = "";
                txt_MealsSoldPrevious.Text = "";
                txt_MealsSoldFollowing.Text = "";

                //Evidence
                rb_IncidentCaptured.SelectedIndex = 0;
                rb_Photographs.SelectedIndex = 0;
                rb_Witnesses.SelectedIndex = 0;
                txt_FollowUpDescription.Text = "";

                //Closure
                rb_RiskAssessment.SelectedIndex = 0;
                rb_SampleAnalysis.SelectedIndex = 0;
                txt_Samples.Text = "";
                rb_Results.SelectedIndex = 0;

                //Issues to Consider 
                rb_Issues.SelectedIndex = 0;
                txt_Results.Text = "";
                rb_NSF.SelectedIndex = 0;
                txt_NatureIssuesOther.Text = "";
            }
        }

        /// <summary>
        /// Requests the documents for i_Incident under the current session. The result arrives
        /// through the callback, and this method returns without waiting for it. The callback
        /// replaces l_Docs and then queues DrawDocs, so the page only changes after the request
        /// completes.
        /// </summary>
        private void GetDocs()
        {
            // "GetAzureIncidentDocuments" is the request name passed to the data layer, with
            // Session and IncidentId as its parameters. i_Incident must already be set or reading
            // IncidentId fails before the request is made.
            DataManager.DataAccess.GetData("GetAzureIncidentDocuments", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("IncidentId", i_Incident.IncidentId),
            }, result =>
            {
                try
                {
                    //Get the data...
                    l_Docs = DataManager.DataAccess.GetList<Documents>(result, true);
                    // The callback may run off the UI thread, so the redraw is posted to the main
                    // thread instead of being called directly. It runs later, after this callback
                    // has returned.
                    Device.BeginInvokeOnMainThread(DrawDocs);
                }
                catch (Exception e)
                {
                    // Errors from parsing the result or from posting the redraw go to the shared
                    // fault handler. If GetList throws, l_Docs keeps its previous value and
                    // DrawDocs is not scheduled.
                    DataManager.GenericFaultHandling(e);
                }

            });
        }

        /// <summary>
        /// Hides the upload indicators and rebuilds both document displays from l_Docs. Images
        /// become thumbnails in sl_DocImages ordered newest first by UploadDate. All other files
        /// become rows in lv_DocList in their l_Docs order. l_Docs must be non-null, and each
        /// FileName must be non-null because the filters call ToLower on it.
        /// </summary>
        private void DrawDocs()
        {
            // Turns off the upload frame and spinner here, so a redraw after an upload also ends
            // its progress display.
            f_Uploading.IsVisible = false;
            ai_Uploading.IsVisible = false;
            ai_Uploading.IsRunning = false;

            // Existing thumbnails are removed first so repeated calls do not add duplicates.
            sl_DocImages.Children.Clear();

            // Extensions are matched after lowercasing, so "Site.JPG" becomes "site.jpg" and
            // counts as an image, while "scan.pdf" does not.
            foreach (var o_Doc in l_Docs.Where(w => w.FileName.ToLower().EndsWith(".jpg", StringComparison.Ordinal) || w.FileName.ToLower().EndsWith(".jpeg", StringComparison.Ordinal) || w.FileName.ToLower().EndsWith(".png", StringComparison.Ordinal)).OrderByDescending(o => o.UploadDate))
            {
                CachedImageExtended o_Image = new CachedImageExtended()
                {
                    Source = HelperMethods.GetUrl(o_Doc.AzureUrl),
                    DownsampleToViewSize = true,
                };

                // The height request is copied from the page's Width at the time of drawing, so
                // thumbnails keep that height even if the page width later changes.
                o_Image.HeightRequest = Width;
                o_Image.DownsampleToViewSize = true;

                // The foreach variable is fresh on each pass, so each tap handler keeps its own
                // o_Doc and opens that document's image.
                o_Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(x =>
                    {
                        // Logs the selection with the document id appended to the activity text.
                        DataManager.RecordActivity(34, "Incidents - Add Edit - Document Selected - DocumentId:" + o_Doc.DocumentId.ToString());

                        // A new viewer page is built on every tap, using the app's page background
                        // colour.
                        ContentPage o_View = new ContentPage()
                        {
                            Title = "View Image",
                            BackgroundColor = DataManager.Options.PageBackground,
                        };

                        CustomWKWebView o_Content = new CustomWKWebView()
                        {
                            BackgroundColor = DataManager.Options.PageBackground,
                        };
                        // The page is pushed before its content is assigned. Content is set on the
                        // same object further down and appears once that assignment runs.
                        Navigation.PushAsync(o_View);

                        // Markup used on Android: the body fills the page absolutely, and the
                        // image's max-height and max-width of 100% shrink it to fit both
                        // dimensions, centred horizontally.
                        string s_Image = "<html>" +
                        "<head>" +
                        "<style type=\"text/css\">" +
                        " html,body {" +
                        " margin:0;" +
                        " padding:0;" +
                        " background: #ffffff;" +
                        " color: #242424;" +
                        " font-size:13px;" +
                        " font-family: Verdana, Geneva, sans-serif;" +
                        " top:0px;left:0px;right:0px;bottom:0px;position:absolute;" +
                        " }" +
                        " </style>" +
                        "</head>" +
                        "<body>" +
                        "<div style=\"position:absolute;left:0px;top:0px;width:100%;text-align:center;bottom:0px;vertical-align:middle;\">" +
                        "<img style=\"transform: rotate(0deg); -webkit-transform: rotate(0deg);display:block;max-height:100%;max-width:100%;margin-left:auto;margin-right:auto;\" src=\"" + HelperMethods.GetUrl(o_Doc.AzureUrl) + "\" />" +
                        "</div>" +
                        "</body>" +
                        "</html>";

                        // Markup used on other platforms: the image is stretched to full width and
                        // its height follows its aspect ratio, so a tall image can extend below
                        // the visible page.
                        string anStr = "<html>" +
                            "<head>" +
                            "<style type=\"text/css\">" +
                            " html,body {" +
                            " margin:0;" +
                            " padding:0;" +
                            " background: #FFFFFF;" +
                            " color: #242424;" +
                            " font-size:13px;" +
                            " font-family: Verdana, Geneva, sans-serif;" +
                            " }" +
                            " </style>" +
                            "</head>" +
                            "<body>" +
                            "<div style=\"width:100%;text-align:center;\">" +
                            "<img style=\"width:100%; transform: rotate(0eg); -webkit-transform: rotate(0deg);\" src=\"" + HelperMethods.GetUrl(o_Doc.AzureUrl) + "\" />" +
                            "</div>" +
                            "</body>" +
                            "</html>";

                        // Picks which of the two HTML strings to load depending on the runtime
                        // platform. Only the Android check is explicit; every other platform gets
                        // anStr.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            o_Content.Source = new HtmlWebViewSource()
                            {
                                Html = s_Image,
                            };
                        }
                        else
                        {
                            o_Content.Source = new HtmlWebViewSource()
                            {
                                Html = anStr,
                            };
                        }
                        // Assigning Content here fills the page that was already pushed.
                        o_View.Content = o_Content;
                    }),
                });

                sl_DocImages.Children.Add(o_Image);
            }

            // Builds a new list on each redraw instead of changing the old one, and binds it by
            // replacing ItemsSource.
            List<ListViewItemDocument> l_ListView = new List<ListViewItemDocument>();

            // This filter is the exact complement of the image filter above, so each document
            // appears either as a thumbnail or as a list row, never both.
            foreach (var o_Doc in l_Docs.Where(w => !w.FileName.ToLower().EndsWith(".jpg", StringComparison.Ordinal) && !w.FileName.ToLower().EndsWith(".jpeg", StringComparison.Ordinal) && !w.FileName.ToLower().EndsWith(".png", StringComparison.Ordinal)))
            {
                // Copies the document fields one by one and adds fixed colours: dark text on a
                // white background.
                l_ListView.Add(new ListViewItemDocument
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    Active = o_Doc.Active,
                    AzureUrl = o_Doc.AzureUrl,
                    CreateId = o_Doc.CreateId,
                    DefaultDocument = o_Doc.DefaultDocument,
                    DocumentId = o_Doc.DocumentId,
                    DocumentType = o_Doc.DocumentType,
                    FileName = o_Doc.FileName,
                    ItemId = o_Doc.ItemId,
                    MultiUserId = o_Doc.MultiUserId,
                    UploadDate = o_Doc.UploadDate
                });
            }

            lv_DocList.ItemsSource = l_ListView;
        }

        /// <summary>
        /// Adds a transparent 8-unit-high gap to the given stack.
        /// </summary>
        private void AddSpacer(StackLayout Stack)
        {
            Stack.Children.Add(new BoxView
            {
                HeightRequest = 8,
                BackgroundColor = DataManager.Options.Transparent,
            });

        }

        /// <summary>
        /// Adds a 1-unit dark grey line with a transparent 5-unit gap on each side, 11 units in
        /// total, so the line sits centred in the space.
        /// </summary>
        private void AddDivider(StackLayout Stack)
        {
            Stack.Children.Add(new BoxView
            {
                HeightRequest = 5,
                BackgroundColor = DataManager.Options.Transparent,
            });
            Stack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = DataManager.Options.DarkGrey,
            });
            Stack.Children.Add(new BoxView
            {
                HeightRequest = 5,
                BackgroundColor = DataManager.Options.Transparent,
            });
        }

    }
}

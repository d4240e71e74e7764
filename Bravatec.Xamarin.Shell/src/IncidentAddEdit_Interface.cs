/*
 * Sets up the page for adding or editing an incident and guards leaving it. The constructor stores
 * the data manager, parent list page, optional existing incident and site, then builds a two-row
 * grid with the tab control on top and a Save button below. A third Submit row is added only under
 * a branding condition. With an existing incident, the constructor calls the GetIncidentExtras
 * procedure and loads the incident once the extra fields return; without one, it enables Save at
 * once. OnAppearing shows a one-time save reminder, and OnBackButtonPressed asks for confirmation
 * before popping the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using ImageCircle.Forms.Plugin.Abstractions;
using ImageCircle.Forms.Plugin.Forms;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        DataManager DataManager;
        IncidentsList p_ParentPage;
        Bravatec.Xamarin.Forms.Incidents i_Incident;
        Bravatec.Xamarin.Forms.Site_View s_Site;

        SideScrollingTabControl t_Tabs;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Save;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Upload;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Submitted;

        
        /// <summary>
        /// Document list kept for the page; nothing in this part of the class adds to it.
        /// </summary>
        List<Documents> l_Docs = new List<Documents>();
        StackLayout sl_General, sl_Description, sl_InjuredParty, sl_OffendingParty, sl_Injuries, sl_Witnesses, sl_Documents, sl_Other, sl_ComplaintDetails, sl_Guest, sl_Pub, sl_FollowUp,
            sl_Details, sl_VisitDetails, sl_DocImages;

        ActivityIndicator ai_Uploading;
        Frame f_Uploading, f_SubmittedBtnBorder;

        /// <summary>
        /// Working copy of the incident's extra fields, built with ToList from
        /// l_OriginalReturnedExtraFields, so adding or removing entries here leaves the original
        /// list unchanged; the IncidentExtras objects themselves are shared by both lists.
        /// </summary>
        List<IncidentExtras> l_IncidentExtraFields = new List<IncidentExtras>();
        List<IncidentExtras> l_AmendedAndNewFields = new List<IncidentExtras> ();
        List<IncidentExtras> l_OriginalReturnedExtraFields = new List<IncidentExtras>();

        /// <summary>
        /// True only when the multi-user id equals one fixed value, checked once in the
        /// constructor.
        /// </summary>
        bool b_LoungersIncident;

        /// <summary>
        /// Makes the save reminder in OnAppearing show only once per page instance, even though
        /// OnAppearing runs each time the page comes back into view.
        /// </summary>
        bool _alerted = false;
        int i_TotalBytesToUpload;
        int i_UploadId;
        int i_CurrentChunkNo;
        string s_UploadFileExtension = "";
        List<byte> l_BytesToUpload = new List<byte>();
        int i_UploadChunkSize = 46080;

        List<int> l_NewUploadedDocIds = new List<int>();

        #region UI Controls
        Grid g_Container;
        Entry txt_Telephone, txt_TypeOfIncidentOther, txt_IncidentTypeOther, txt_LocationOther, txt_IPName, txt_IPAge, txt_IPRelationshipOther, txt_IPJobTitle, 
            txt_OPName, txt_OPAge, txt_OPRelationshipOther, txt_OPJobTitle, txt_InjuryOccurredOther, txt_BodyPartInjuredOther, txt_TreatmentDetails, txt_InvoiceNo,
            txt_SimilarMeals, txt_MealsSoldPrevious, txt_MealsSoldFollowing, txt_ForeignBodyOther;

        Entry txt_GuestName, txt_GuestTelephone, txt_GuestEmail, txt_GuestPartyAdult, txt_GuestPartyChild, txt_GuestIllAdult, txt_GuestIllChild, txt_GuestDuration, txt_ExpectedClosure, txt_FireExpectedClosure,
            txt_ClosurePremisesOther, txt_IncidentOccurrenceOther, txt_IncidentFireCauseOther;

        Entry txt_VisitorName, txt_VisitorTelephone, txt_VisitorEmail, txt_VisitOther, txt_KindOfAccidentOther, txt_KindOfAccidentHeight, txt_NatureIssuesOther;

        Entry txt_BatchCodeUseBy, txt_EatenWhen, txt_CrimeRef, txt_FoodDrinkName, txt_FoodDrinkCode, txt_FoodDrinkQuantity;
        DatePicker dtp_IncidentDate, dtp_GuestVisit, dtp_BatchCodeUseBy, dtp_FoodDrinkDelivery;
        TimePicker cbo_IncidentTime, tmp_GuestVisit, tmp_GuestOnsiteTime;

        public Picker cbo_TypeOfIncident;
        Picker cbo_IncidentType, cbo_Location, rb_IPSex, cbo_IPRelationship, rb_IPOffWork, rb_OPSex, cbo_OPRelationship, rb_OPOffWork, cbo_InjuryOccurred, cbo_KindOfAccident,
            acb_BodyPartInjured, cbo_TreatmentGiven, rb_IPUnconscious, rb_IPResuscitation, rb_IPHospital24, rb_Witnesses, cbo_Supplier, cbo_NatureIssues, cbo_SupplierOptions;

        Picker rb_IncidentCaptured, rb_Photographs, rb_WitnessStatement, rb_RiskAssessment, rb_Samples, rb_SampleAnalysis, rb_Results, rb_EHOLoungers, rb_NSF, rb_SkyGuard,
            rb_InjurySustained, rb_ReachGuest, rb_Goodwill, rb_GuestTitle, rb_GuestContacted, rb_Related, rb_GuestVisitGP, rb_GPSample, rb_Illness, rb_SimilarMeals, rb_EHO, rb_Hospitalised,
            rb_MedicalTreatment;

        Picker cbo_ClosurePremises, cbo_ClosureReason, cbo_Visit, rb_Issues, rb_HygieneScore, cbo_HygieneRating, rb_AnythingInCommon, rb_FoodprepCeased, cbo_ComplaintType, cbo_IncidentOccurrence,
            cbo_IncidentSecurityType, cbo_FireCause, rb_FireBrigade, rb_PubClosed, rb_Police, cbo_ForeignBodyType;

        Editor txt_AccidentDescription, txt_ClosureDescription, txt_FireDescription, txt_FoodPoisoningDescription, txt_ComplaintsDescription, txt_IPAddress, txt_OPAddress, txt_WitnessDetails,
            txt_OtherInformation, txt_Samples, txt_Results, txt_EHO, txt_EHOLoungers, txt_GuestAddress, txt_GuestSymptoms, txt_GPOutcomes, txt_Illness, txt_Hospitalised, txt_MedicalTreatment,
            txt_IncidentDetail, txt_PremisesOpen, txt_PreventAgain, txt_VisitorDesc, txt_VisitorIssues, txt_FollowUpDescription, txt_IncidentFoodDrinkDescription, txt_ComplaintOthersAffected,
            txt_AnythingInCommon, txt_SupplierDistributor, txt_FoodMadeInHouse, txt_ForeignBodyComplaint, txt_SecurityDescription;


        #region labels
        FontLabel lbl_IncidentNo, tb_IPJobTitleLabel, tb_IPOffWorkLabel, tb_OPJobTitleLabel, tb_OPOffWorkLabel, lbl_InjParty, lbl_Age, lbl_Sex, lbl_Samples, lbl_SamplesAnalysis,
            lbl_IncidentDescription, lbl_SupplierOptions, lbl_Results, lbl_EHO, lbl_NSF, lbl_SkyGuard, lbl_EHOLoungers, lbl_HygieneScore, lbl_HygieneRating, lbl_InjurySustained,
            lbl_ComplaintDesc, lbl_ComplaintFoodDrinkDesc, lbl_ComplaintOthersAffected, lbl_TypeOfComplaint, lbl_WhenEaten, lbl_FoodMadeInHouse, lbl_SupplierDistributor,
            lbl_FoodPrepCeased, lbl_WherePremises, lbl_BatchCode, lbl_DeliveryDate, lbl_Quantity; 
        #endregion

        ListView lv_DocList;

        StackLayout sl_Fire, sl_FireCause, sl_Crime, sl_Closure, sl_DescType, sl_SupplierIssue, sl_FoodComplaint, sl_ForeignBody;

        /// <summary>
        /// Worked out once when the page is created, so a theme change while the page is open does
        /// not update it. On iOS, dark theme gives a grey and light theme gives white; every other
        /// platform gets a light grey.
        /// </summary>
        Color c_PickerBackground = Device.RuntimePlatform == "iOS" ? (AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("686868") : Color.White) : Color.FromHex("F2F2F2");
        /// <summary>
        /// White text only for iOS in dark theme; black in every other case, matching the darker
        /// picker background chosen above.
        /// </summary>
        Color c_PickerText = Device.RuntimePlatform == "iOS" && AppInfo.RequestedTheme == AppTheme.Dark ? Color.White : Color.Black;
        #endregion

        bool isSiteIncidents;

        /// <summary>
        /// IncidentData is null when adding a new incident, and that null drives the title, the
        /// Submit row and whether extra fields are fetched. b_isSiteIncidents is only stored here.
        /// </summary>
        public IncidentAddEdit(DataManager dataManager, Site_View Site, IncidentsList ParentPage, Incidents IncidentData = null, bool b_isSiteIncidents = false)
        {
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            i_Incident = IncidentData;
            s_Site = Site;
            isSiteIncidents = b_isSiteIncidents;

            EnableBackButtonOverride = true;
            ShowHint = true;

            #region IOS 13 NavBar changes
            // The navigation bar is shown on iOS and hidden on other platforms.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == "iOS");
            #endregion

            if (DataManager.Options.BackgroundImage != null)
            { 
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            } 

            b_LoungersIncident = DataManager.MultiUser.MultiId == 67643;

            BackgroundColor = dataManager.Options.PageBackground;
            // Derived from whether an incident was passed in: null gives "Add Incident", otherwise
            // "Edit Incident".
            Title = i_Incident != null ? "Edit Incident" : "Add Incident";

            t_Tabs = new SideScrollingTabControl(DataManager, "Incidents - Add Edit - Tab Clicked - ", this);
            // Runs before the grid and buttons exist, so the tab control is filled with the
            // General tab before it is placed in the grid's first row.
            BuildTabs(Tabs.General);

            g_Container = new Grid
            {
                Padding = 0,
                RowSpacing = 5,
                ColumnSpacing = 0
            };

            // Row 0 takes all remaining height for the tabs; row 1 sizes to the Save button.
            // AddSubmitRow relies on these two rows already existing when it adds row 2.
            g_Container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            g_Container.Children.Add(t_Tabs);

            // Starts disabled. Only the new-incident branch below enables it in this constructor,
            // so for an existing incident it stays disabled while the extra fields are being
            // fetched.
            btn_Save = new Bravatec.Xamarin.Forms.BackgroundButton()
            {
                IsEnabled = false,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = "Save Changes",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders

            };
            btn_Save.Clicked += btn_Save_Clicked;

            var f_BtnBorder = new Frame
            {
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent,
                Padding = new Thickness(3, 2),
                Content = btn_Save
            };
            g_Container.Children.Add(f_BtnBorder, 0, 1);

            // The Submit row appears only for a matching branding name, when editing an existing
            // incident that has no Submitted value yet. A new incident never gets it, because
            // IncidentData is null.
            if(DataManager.Options.BrandingName == "Loungers"&& IncidentData != null && IncidentData.Submitted == null)
            {
                AddSubmitRow(g_Container);
            }
            Content = g_Container;

            if (i_Incident != null)
            {
                List<Param> s_Params = new List<Param>();
                s_Params.Add(new Param("IncidentId", i_Incident.IncidentId));

                // The procedure returns asynchronously through this callback, so the constructor
                // finishes and the page shows before the extra fields arrive.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidentExtras", s_Params, delegate (IAsyncResult result)
                {
                    try
                    {
                        l_OriginalReturnedExtraFields = DataManager.DataAccess.GetList<IncidentExtras>(result, true, null);
                        // A separate list from the returned one, so the original server values
                        // stay available next to the edited set.
                        l_IncidentExtraFields = l_OriginalReturnedExtraFields.ToList();

                        // LoadIncident touches UI controls, so it is queued on the main thread
                        // instead of running inside the data-access callback.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LoadIncident(i_Incident);
                        });
                    }
                    catch (Exception ex)
                    {
                        // If reading the result fails, LoadIncident is never called, so the form
                        // stays unloaded and Save stays disabled.
                        DataManager.GenericFaultHandling(ex);
                    }
                });
                
            }
            else
            {
                btn_Save.IsEnabled = true;
                // The supplier change handler is attached here only for a new incident; for an
                // existing one this constructor does not attach it.
                cbo_Supplier.SelectedIndexChanged += cbo_Supplier_SelectionChanged;
            }
        }

        /// <summary>
        /// Adds a third auto-height row and puts the Submit button in it. It is called once, after
        /// the first two rows have been defined, so index 2 is the new last row.
        /// </summary>
        void AddSubmitRow(Grid g)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            btn_Submitted = new Bravatec.Xamarin.Forms.BackgroundButton()
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = "Submit",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
            // Shares btn_Save_Clicked with the Save button, so both buttons run the same click
            // handler.
            btn_Submitted.Clicked += btn_Save_Clicked;


            f_SubmittedBtnBorder = new Frame
            {
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent,
                Padding = new Thickness(3, 2),
                Content = btn_Submitted
            };
            g.Children.Add(f_SubmittedBtnBorder, 0, 2);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_alerted)
            {
                // Not awaited, so OnAppearing returns while the alert is still open. The flag is
                // set straight away, which stops a second alert on a later appearance.
                DisplayAlert("Notice", "Please ensure that all changes are saved before navigating back.", "Close");
                _alerted = true;
            }
        }

        /// <summary>
        /// Returning true stops the default back navigation. The page is then popped only if the
        /// user picks "Yes" in the confirmation, which runs later on the main thread; "No" leaves
        /// the page open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool leavePage = await DisplayAlert("Close", "Are you sure? There may be unsaved changes.", "Yes", "No");
                
                if (leavePage)
                {
                    await Navigation.PopAsync();
                }
            });

            return true;
        }
    }
}

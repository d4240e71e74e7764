/*
 * Shows incidents fetched from the server for either a site or the logged-in multi-user, with a
 * search box, three date-range tabs and a button to add an incident. The constructor builds a
 * five-row grid (search, tabs, column headings, the list with its overlaid status labels and
 * spinner, and the add button), then calls RefreshIncidents, which requests incidents with
 * GetIncidentsCompleted as the callback. That callback replaces l_Incidents and runs
 * DrawIncidentsList on the main thread, which filters the stored list by the selected tab and the
 * search text, sorts it and builds one row item per incident. Search edits and tab taps only
 * redraw from l_Incidents and send no server request. Tapping a row or the add button pushes
 * IncidentAddEdit, passing this page along.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The Incidents list view where incidents for a multi-user are displayed
    /// </summary>
    public class IncidentsList : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary> DataManager object that handles access to the server, local storage and globally required code </summary>
        private DataManager DataManager;

        #region Declare Components

        /// <summary> The current site to load incidents for </summary>
        private Site_View s_Site;

        /// <summary> Search bar to allow user to search incidents </summary>
        private Entry e_Search;

        /// <summary> Listview to show the incidents from the server </summary>
        private ListView lv_List;

        /// <summary> Label displayed if no content is returned from the server / search finds nothing, default visibility false </summary>
        private Label lbl_NoResults, lbl_NoItems;

        /// <summary> Activity indicator to be shown whilst loading from server, default state is running and visible </summary>
        private ActivityIndicator ai_Loading;

        /// <summary> Button to add a new incident </summary>
        private BackgroundButton btn_AddIncident;

        #endregion

        #region Private Fields

        /// <summary> List of incident objects being displayed in the listview </summary>
        private List<Incidents> l_Incidents = new List<Incidents>();

        /// <summary>
        /// Date ranges offered by the tabs. Last30Days is the first member, so the default value of
        /// f_Filter is Last30Days, which matches the tab the constructor colours Primary.
        /// </summary>
        private enum Filter
        {
            /// <summary>
            /// Keeps incidents whose IncidentDate is on or after midnight 30 days before today. One
            /// dated exactly 30 days ago is kept, and one dated 31 days ago is dropped.
            /// </summary>
            Last30Days,
            /// <summary>
            /// Uses calendar months through AddMonths rather than a fixed day count.
            /// </summary>
            Last6Months,
            /// <summary>
            /// No date test is applied, so this is the only tab that shows incidents with no
            /// IncidentDate.
            /// </summary>
            All
        }
        /// <summary> Determines which Filter table in displayed </summary>
        private Filter f_Filter;

        #endregion

        #region FilterStates

        /// <summary> Label that displays the Last30Days tab </summary>
        private FontLabel lbl_Last30Days;

        /// <summary> Label that displays the Last6Months tab </summary>
        private FontLabel lbl_Last6Months;

        /// <summary> Label that displays the All tab </summary>
        private FontLabel lbl_All;

        /// <summary> Stack layout that holds the FilterStates </summary>
        private StackLayout sl_FilterStates;

        #endregion

        /// <summary> Determines whether incidents to view is site or user </summary>
        private bool isSiteIncidents;

        /// <summary>
        /// Constructor required to create the view
        /// </summary>
        /// <param name="dataManager">The global data manager created on successful login</param>
        /// <param name="Site">The Site related to the list</param>
        public IncidentsList(DataManager dataManager, Site_View Site, bool SiteIncidents) : base(false)
        {
            // Assigned first because every colour, font and navigation setting below is read from
            // DataManager.Options.
            this.DataManager = dataManager;

            // In site mode RefreshIncidents reads s_Site.SiteMultiUserId, so a site must be
            // supplied then. In user mode it is only passed on to IncidentAddEdit.
            s_Site = Site;

            // Also used as the list's background and as each row's divider colour, so the rows
            // blend into the page.
            BackgroundColor = this.DataManager.Options.PageBackground;

            //Set Navigation Bar Options
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);

            // Both navigation bar settings come from Options, so they are the same for every page
            // that reads them.
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // This flag picks both the page title and which MultiUserId is sent to the server, and
            // it is passed on to IncidentAddEdit.
            isSiteIncidents = SiteIncidents;

            //Set page title
            Title = isSiteIncidents ? Site?.SiteName : dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname + " - Incidents";

            //Set Background Image
            if (this.DataManager.Options.BackgroundImage != null) this.BackgroundImageSource = this.DataManager.Options.BackgroundImage;

            //Initialise page layout to add controls to
            Grid PageContent = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            //Add rows to the grid
            PageContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            PageContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            PageContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The star row holds the list and its overlays. It takes whatever height the four auto
            // rows leave, which keeps the add button at the bottom.
            PageContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            PageContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            //Add search functionality ot the listview
            e_Search = new Entry()
            {
                BackgroundColor = this.DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                IsEnabled = false,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = global::Xamarin.Forms.Keyboard.Create(KeyboardFlags.None)
            };

            // Every keystroke logs the full current text and redraws from the stored l_Incidents.
            // The entry starts disabled and is enabled by the first DrawIncidentsList, so it
            // cannot be used before the first redraw.
            e_Search.TextChanged += (sender, e) =>
            {
                // The logged message includes the current search text.
                DataManager.RecordActivity((int)VisitorLogPage.IncidentSearch, "Incidents - Incident List - Search Text Changed - " + e_Search.Text);
                DrawIncidentsList();
            };

            // The frame only adds 10 units of padding around the search entry.
            Frame incidents = new Frame
            {
                BackgroundColor = this.DataManager.Options.Transparent,
                HasShadow = false,
                Padding = new Thickness(10),
                Content = e_Search
            };

            // Added with no row or column given, so it lands in row 0, column 0.
            PageContent.Children.Add(incidents);

            //Configure the filter tabs
            sl_FilterStates = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 6,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 5, 0, 10)
            };

            // The three tab labels differ only in text, filter and starting colour. The Primary
            // colour marks the selected tab, and SwitchTab relies on this to detect repeat taps.
            lbl_Last30Days = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "LAST 30 DAYS",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Primary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        // ai_Loading is assigned later in the constructor, but this lambda only
                        // runs on a tap, after construction has finished.
                        Command = new Command(() => {
                            // Taps are ignored while the spinner runs, that is until the first
                            // server result is drawn. Otherwise the still-empty l_Incidents would
                            // be drawn, which would hide the spinner and show "No incidents" too
                            // early.
                            if(!ai_Loading.IsRunning)
                            {
                                SwitchTab(Filter.Last30Days);
                            }
                        })
                    }
                }
            };

            sl_FilterStates.Children.Add(lbl_Last30Days);

            // Starts in the Secondary colour because it is not the default tab.
            lbl_Last6Months = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "LAST 6 MONTHS",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        Command = new Command(() => {
                            // Same loading guard as the Last 30 Days tab.
                            if(!ai_Loading.IsRunning)
                            {
                                SwitchTab(Filter.Last6Months);
                            }
                        })
                    }
                }
            };

            sl_FilterStates.Children.Add(lbl_Last6Months);

            // Starts in the Secondary colour because it is not the default tab.
            lbl_All = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "ALL",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        Command = new Command(() => {
                            // Same loading guard as the other two tabs.
                            if(!ai_Loading.IsRunning)
                            {
                                SwitchTab(Filter.All);
                            }
                      })
                    }
                }
            };

            sl_FilterStates.Children.Add(lbl_All);

            // The tab strip goes in row 1, under the search box.
            PageContent.Children.Add(sl_FilterStates, 0, 1);

            //Header for ListView
            Grid headings = new Grid()
            {
                Margin = new Thickness(5, 5, 5, 10)
            };
            // The incident type takes the remaining width, and the two date columns are fixed at
            // 90 units each.
            headings.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            headings.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Absolute) });
            headings.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Absolute) });

            headings.Children.Add(new FontLabel
            {
                Margin = new Thickness(10, 0, 0, 0),
                Text = "Incident Type",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 0);

            // Headed "Date Reported", but the row text under it comes from each incident's
            // CreateDate, set in ReportedText.
            headings.Children.Add(new FontLabel
            {
                Margin = new Thickness(0, 0, 5, 0),
                Text = "Date\nReported",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            }, 1, 0);

            // The Incident Date column shows IncidentDate, the same field the date tabs filter on.
            headings.Children.Add(new FontLabel
            {
                Margin = new Thickness(5, 0, 5, 0),
                Text = "Incident\nDate",
                FontFamily = DataManager.Options.TextFamilyLight,
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 0);

            // The headings go in row 2, directly above the list.
            PageContent.Children.Add(headings, 0, 2);

            //Initialise the list view
            lv_List = new ListView()
            {
                RowHeight = 50,
                BackgroundColor = this.DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None
            };

            // Each row is rendered by the ListViewIncidents cell, and DrawIncidentsList supplies
            // ListViewItemIncident objects as its items.
            lv_List.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewIncidents));

            // Rows open on tap rather than on selection, and ItemClicked clears the selection
            // afterwards.
            lv_List.ItemTapped += ItemClicked;

            // The list, the two status labels and the spinner all share row 3 and overlap. Which
            // one the user sees is controlled by their IsVisible flags.
            PageContent.Children.Add(lv_List, 0, 3);

            //Display label if no results are found in a search
            lbl_NoResults = new Label
            {
                IsVisible = false,
                Text = "No search results",
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };

            // Shown only when the selected tab has incidents but the search text removes them all.
            PageContent.Children.Add(lbl_NoResults, 0, 3);

            lbl_NoItems = new Label
            {
                IsVisible = false,
                Text = "No incidents",
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };

            // Shown when the selected tab's date range holds no incidents at all, whatever the
            // search text is.
            PageContent.Children.Add(lbl_NoItems, 0, 3);


            //Display activity indicator whilst loading from server
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Added last to row 3, so it sits above the list. It starts visible and running, and
            // the first DrawIncidentsList turns it off.
            PageContent.Children.Add(ai_Loading, 0, 3);

            //Initialise the bottom button to add Incidents
            btn_AddIncident = new BackgroundButton
            {
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders,
                Text = "Add Incident"
            };

            //Add Incident Button Functionality
            btn_AddIncident.Clicked += async (sender, e) =>
            {
                DataManager.RecordActivity((int)VisitorLogPage.IncidentList, "Incidents - Report Incident Button");
                // Disabled while the push runs so a double tap cannot push two pages. It is
                // re-enabled once PushAsync completes, not when the pushed page is closed.
                btn_AddIncident.IsEnabled = false;
                // Passes null where ItemClicked passes the tapped incident.
                await Navigation.PushAsync(new IncidentAddEdit(DataManager, s_Site, this, null, isSiteIncidents));
                btn_AddIncident.IsEnabled = true;
            };

            var AddIncidentButtonFrame = new Frame
            {
                Padding = 3,
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent,
                Content = btn_AddIncident
            };

            // The add button goes in row 4, the bottom auto-height row.
            PageContent.Children.Add(AddIncidentButtonFrame, 0, 4);

            // The request is only sent here, and its result arrives later through
            // GetIncidentsCompleted. Until then the page shows the spinner.
            RefreshIncidents();

            Content = PageContent;
        }

        /// <summary>
        /// Send a request to the server for an updated list of Incidents
        /// </summary>
        internal void RefreshIncidents()
        {
            // In site mode this sends the site's SiteMultiUserId, otherwise the logged-in
            // multi-user's id. It is internal, so it can be called again from elsewhere in the
            // assembly to reload the list.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidents", new List<Param>()
            {
                new Param("MultiUserId", isSiteIncidents ? s_Site.SiteMultiUserId : DataManager.MultiUser.MultiUserId)
            }, GetIncidentsCompleted);
        }

        /// <summary>
        /// Draw List of Incidents to the List View
        /// </summary>
        /// <param name="result">The returned result from the server</param>
        private void GetIncidentsCompleted(IAsyncResult result)
        {
            try
            {
                // The returned list replaces l_Incidents outright rather than merging into it.
                // Later tab and search redraws all read from this copy.
                l_Incidents = DataManager.DataAccess.GetList<Incidents>(result, true, null);

                // Drawing touches controls, so it is marshalled onto the main thread instead of
                // running on the callback's thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawIncidentsList();
                });
            }
            catch (Exception ex)
            {
                // On failure nothing is drawn and l_Incidents keeps its previous contents. On the
                // first load this leaves the spinner running and the tabs unresponsive.
                DataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Populate the list view with items
        /// </summary>
        private void DrawIncidentsList()
        {
            try
            {
                // Clearing IsRunning is what lets the tab taps through, and enabling the entry
                // allows searching from now on.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                e_Search.IsEnabled = true;

                // Both labels are reset first so that, after this draw, at most one of them is
                // visible.
                lbl_NoResults.IsVisible = false;
                lbl_NoItems.IsVisible = false;

                List<ListViewItemIncident> listViewItems = new List<ListViewItemIncident>();

                // A blank box gives an empty term, and Contains("") is true for any string, so no
                // search filtering is applied. Input is lowercased and trimmed, so " Slip "
                // becomes "slip".
                string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

                List<Incidents> filteredIncidents = new List<Incidents>();

                if (f_Filter == Filter.Last30Days)
                {
                    // DateTime.Now.Date is midnight today in local time. Incidents with no
                    // IncidentDate are excluded, and incidents with future dates pass.
                    filteredIncidents = l_Incidents.Where(w => w.IncidentDate.HasValue && w.IncidentDate.Value >= DateTime.Now.Date.AddDays(-30))
                                                   .ToList();
                }
                else if (f_Filter == Filter.Last6Months)
                {
                    // AddMonths clamps to the end of a shorter month, so counting back from the
                    // 31st of a month can give the last day of a 30-day or February month.
                    filteredIncidents = l_Incidents.Where(w => w.IncidentDate.HasValue && w.IncidentDate.Value >= DateTime.Now.Date.AddMonths(-6))
                                                   .ToList();
                }
                else if (f_Filter == Filter.All)
                {
                    // Copies the stored list so this draw never works on l_Incidents itself.
                    filteredIncidents = l_Incidents.ToList();
                }

                // The id is matched as plain text, so the term "12" matches ids 12, 112 and 1205.
                // The description and name are lowercased before matching, and blank ones are
                // skipped. Results run newest CreateDate first, and a null CreateDate sorts as the
                // smallest value, so those rows come last.
                foreach (Incidents incident in filteredIncidents.Where(w => w.IncidentId.ToString().Contains(s_SearchTerm) ||
                                                             (!string.IsNullOrWhiteSpace(w.IncidentDescription) && w.IncidentDescription.ToLower().Contains(s_SearchTerm)) ||
                                                             (!string.IsNullOrWhiteSpace(w.InjuredPartyName) && w.InjuredPartyName.ToLower().Contains(s_SearchTerm)))
                                                            .OrderByDescending(o => o.CreateDate))
                {
                    // Each row is a new item that copies every incident field and adds display
                    // colours. Every row gets dark text on a white background.
                    ListViewItemIncident newIncident = new ListViewItemIncident
                    {
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = Color.White,
                        AlarmActivated = incident.AlarmActivated,
                        AllToNotify = incident.AllToNotify,
                        Ambulance = incident.Ambulance,
                        BDM = incident.BDM,
                        BDMNotified = incident.BDMNotified,
                        BodyPartInjured = incident.BodyPartInjured,
                        CCTVRetained = incident.CCTVRetained,
                        Claim = incident.Claim,
                        ClosureDuration = incident.ClosureDuration,
                        CreateDate = incident.CreateDate,
                        CreateId = incident.CreateId,
                        CrimeReference = incident.CrimeReference,
                        DateReported = incident.DateReported,
                        DirectToHospital = incident.DirectToHospital,
                        EHInvolvement = incident.EHInvolvement,
                        EHInvolvementDesc = incident.EHInvolvementDesc,
                        EOEmail = incident.EOEmail,
                        EOIssuesRaised = incident.EOIssuesRaised,
                        EOName = incident.EOName,
                        EORatingGiven = incident.EORatingGiven,
                        EORatingScore = incident.EORatingScore,
                        EOReportIssued = incident.EOReportIssued,
                        EOTelephone = incident.EOTelephone,
                        Escalated = incident.Escalated,
                        EscalatedName = incident.EscalatedName,
                        EstimatedLoss = incident.EstimatedLoss,
                        ExcessOfClaim = incident.ExcessOfClaim,
                        FHSM = incident.FHSM,
                        FireBrigade = incident.FireBrigade,
                        FireCause = incident.FireCause,
                        FoodSubstance = incident.FoodSubstance,
                        FuturePrevention = incident.FuturePrevention,
                        GoodwillGesture = incident.GoodwillGesture,
                        GP = incident.GP,
                        GPSample = incident.GPSample,
                        GuestComplaintRefNo = incident.GuestComplaintRefNo,
                        GuestContacted = incident.GuestContacted,
                        HospitalOver24H = incident.HospitalOver24H,
                        HSEIncidentNumber = incident.HSEIncidentNumber,
                        IllAdults = incident.IllAdults,
                        IllChildren = incident.IllChildren,
                        Improvements = incident.Improvements,
                        IncidentDate = incident.IncidentDate,
                        IncidentDescription = incident.IncidentDescription,
                        IncidentId = incident.IncidentId,
                        IncidentLocation = incident.IncidentLocation,
                        IncidentTime = incident.IncidentTime,
                        IncidentType = incident.IncidentType,
                        Injured = incident.Injured,
                        InjuredPartyAddress = incident.InjuredPartyAddress,
                        InjuredPartyAge = incident.InjuredPartyAge,
                        InjuredPartyDOB = incident.InjuredPartyDOB,
                        InjuredPartyEmail = incident.InjuredPartyEmail,
                        InjuredPartyGender = incident.InjuredPartyGender,
                        InjuredPartyJobTitle = incident.InjuredPartyJobTitle,
                        InjuredPartyName = incident.InjuredPartyName,
                        InjuredPartyOffWork = incident.InjuredPartyOffWork,
                        InjuredPartyRelationship = incident.InjuredPartyRelationship,
                        InjuredPartyTelephone = incident.InjuredPartyTelephone,
                        InjuredPartyTitle = incident.InjuredPartyTitle,
                        Injury = incident.Injury,
                        KindOfAccident = incident.KindOfAccident,
                        Lighting = incident.Lighting,
                        Machines = incident.Machines,
                        MealsSold = incident.MealsSold,
                        MultiUserId = incident.MultiUserId,
                        NoFurtherActionDate = incident.NoFurtherActionDate,
                        NoFurtherActionUserId = incident.NoFurtherActionUserId,
                        OD = incident.OD,
                        OffendingPartyAddress = incident.OffendingPartyAddress,
                        OffendingPartyAge = incident.OffendingPartyAge,
                        OffendingPartyGender = incident.OffendingPartyGender,
                        OffendingPartyJobTitle = incident.OffendingPartyJobTitle,
                        OffendingPartyName = incident.OffendingPartyName,
                        OffendingPartyOffWork = incident.OffendingPartyOffWork,
                        OffendingPartyRelationship = incident.OffendingPartyRelationship,
                        OffWorkSevenDays = incident.OffWorkSevenDays,
                        OM = incident.OM,
                        OtherComments = incident.OtherComments,
                        PaidByClient = incident.PaidByClient,
                        PartyAdults = incident.PartyAdults,
                        PartyChildren = incident.PartyChildren,
                        PhotoProof = incident.PhotoProof,
                        Police = incident.Police,
                        ProductBatchCode = incident.ProductBatchCode,
                        ProductCode = incident.ProductCode,
                        ProductDeliveryDate = incident.ProductDeliveryDate,
                        ProductDistributor = incident.ProductDistributor,
                        ProductName = incident.ProductName,
                        ProductQualityIssue = incident.ProductQualityIssue,
                        ProductQuantityAffected = incident.ProductQuantityAffected,
                        ProductReachGuest = incident.ProductReachGuest,
                        ProductUseByDate = incident.ProductUseByDate,
                        PubClosure = incident.PubClosure,
                        PubNotifiedDate = incident.PubNotifiedDate,
                        PubTeamIllness = incident.PubTeamIllness,
                        PubTeamIllnessDesc = incident.PubTeamIllnessDesc,
                        ReasonForClosure = incident.ReasonForClosure,
                        Region = incident.Region,
                        ReportedBy = incident.ReportedBy,
                        ReportedToAuthorities = incident.ReportedToAuthorities,
                        Rescuscitation = incident.Rescuscitation,
                        Resolved = incident.Resolved,
                        RiddorReportable = incident.RiddorReportable,
                        RiskAssessment = incident.RiskAssessment,
                        Sensitive = incident.Sensitive,
                        Submitted = incident.Submitted,
                        SupplierResponseReceived = incident.SupplierResponseReceived,
                        SupportCentreNotes = incident.SupportCentreNotes,
                        Symptoms = incident.Symptoms,
                        Telephone = incident.Telephone,
                        TreatmentDetails = incident.TreatmentDetails,
                        TreatmentGiven = incident.TreatmentGiven,
                        TypeOfIncident = incident.TypeOfIncident,
                        Unconscious = incident.Unconscious,
                        Weapon = incident.Weapon,
                        WetDry = incident.WetDry,
                        WitnessDetails = incident.WitnessDetails,
                        Witnesses = incident.Witnesses,
                        EnteredBy = incident.EnteredBy,
                        EnteredByPosition = incident.EnteredByPosition,
                        DividerColour = DataManager.Options.PageBackground
                    };

                    newIncident.TitleText = "";
                    if (!string.IsNullOrWhiteSpace(incident.IncidentDescription))
                    {
                        newIncident.TitleText = incident.IncidentDescription.ConvertUnicode();
                    }
                    else if (!string.IsNullOrWhiteSpace(incident.InjuredPartyName))
                    {
                        newIncident.TitleText = incident.InjuredPartyName;
                    }

                    // The displayed title is the incident type, with its encoded non-ASCII
                    // characters decoded.
                    newIncident.TitleText = newIncident.IncidentType.DecodeEncodedNonAsciiCharacters();

                    // A missing date gives empty text. The "/" in the format is replaced by the
                    // current culture's date separator, and day and month are zero-padded, so the
                    // fifth of March shows as 05/03 and then the four-digit year.
                    newIncident.IncidentDateText = incident.IncidentDate?.ToString("dd/MM/yyyy") ?? "";
                    // The reported date shown comes from CreateDate, not from the DateReported
                    // field copied above.
                    newIncident.ReportedText = incident.CreateDate?.ToString("dd/MM/yyyy") ?? "";

                    listViewItems.Add(newIncident);
                }

                // A new list is assigned each time, so the list view rebuilds all rows rather than
                // updating them in place.
                lv_List.ItemsSource = listViewItems;

                // The empty-range check comes before the search check. For example, five incidents
                // in range with the search "zzz" show "No search results", while zero incidents in
                // range show "No incidents".
                if (filteredIncidents.Count == 0)
                {
                    lbl_NoItems.IsVisible = true;
                }
                else if (listViewItems.Count == 0)
                {
                    lbl_NoResults.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Records the chosen filter, recolours the tabs and redraws. A tab whose label is already
        /// Primary is treated as already selected, so it is not logged or recoloured again.
        /// </summary>
        private void SwitchTab(Filter SelectedFilter)
        {
            f_Filter = SelectedFilter;
            // Each case makes its own label Primary and sets the other two to Secondary, so
            // exactly one tab stays highlighted.
            switch (f_Filter)
            {
                case Filter.Last30Days:
                    // Comparing the colour with Primary stops repeat taps on the current tab from
                    // adding duplicate activity entries.
                    if (lbl_Last30Days.TextColor != DataManager.Options.Primary)
                    {
                        DataManager.RecordActivity((int)VisitorLogPage.IncidentList, "Incidents - Incident List - Last 30 Days Tab Selected");
                        lbl_Last30Days.TextColor = DataManager.Options.Primary;
                        lbl_Last6Months.TextColor = DataManager.Options.Secondary;
                        lbl_All.TextColor = DataManager.Options.Secondary;
                    }
                    break;
                case Filter.Last6Months:
                    // Same repeat-tap check as the Last 30 Days case.
                    if (lbl_Last6Months.TextColor != DataManager.Options.Primary)
                    {
                        DataManager.RecordActivity((int)VisitorLogPage.IncidentList, "Incidents - Incident List - Last 6 Months Tab Selected");
                        lbl_Last6Months.TextColor = DataManager.Options.Primary;
                        lbl_Last30Days.TextColor = DataManager.Options.Secondary;
                        lbl_All.TextColor = DataManager.Options.Secondary;
                    }
                    break;
                case Filter.All:
                    // Same repeat-tap check as the other two cases.
                    if (lbl_All.TextColor != DataManager.Options.Primary)
                    {
                        DataManager.RecordActivity((int)VisitorLogPage.IncidentList, "Incidents - Incident List - All Tab Selected");
                        lbl_All.TextColor = DataManager.Options.Primary;
                        lbl_Last6Months.TextColor = DataManager.Options.Secondary;
                        lbl_Last30Days.TextColor = DataManager.Options.Secondary;
                    }
                    break;
            }
            // Runs even when the tab did not change, so it also reapplies the current search text.
            DrawIncidentsList();
        }

        /// <summary>
        /// Item tapped event to open selected Incident and add sender
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The item being tapped</param>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            Incidents incident = (e.Item as Incidents);

            (sender as ListView).SelectedItem = null;

            // Logs the tapped incident's id before navigating.
            DataManager.RecordActivity((int)VisitorLogPage.IncidentList, "Incidents - Incidet List - Selected IncidentId:" + incident.IncidentId.ToString());

            // The push is not awaited, so the handler returns as soon as navigation starts.
            Navigation.PushAsync(new IncidentAddEdit(DataManager, s_Site, this, incident, isSiteIncidents));
        }
    }
}

/*
 * Builds a page that lists the user's surveys with a search box and status filters, and opens a
 * follow-on page when one is tapped. The constructor lays out the controls and starts two chained
 * server calls, survey descriptions and then survey status. The result lands in
 * GetSurveysCompleted, which prunes the list and calls DrawSurveys on the main thread. DrawSurveys
 * is the only place the list view's items are set; search edits, filter taps and data arrival all
 * go through it, reading l_CurrentSurveys, activeFilter and the search text. Tapping a row opens a
 * summary or, after a link lookup, a survey info page, while the SurveyClicked flag blocks repeat
 * taps until the page appears again. When requested, a button assigns a new survey to the user and
 * opens it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Bravatec.Xamarin.Forms;

using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class Surveys : MenuContainerPage
    {
        #region Controls

        Entry e_Search;
        ListView lv_List;
        DataManager DataManager;

        ActivityIndicator ai_Loading;
        Label lbl_NoSurveys;
        StackLayout sl_FilterStates;

        #endregion

        #region Lists

        /// <summary>
        /// Filled by the Get_Generic_Link lookup each time a row is tapped, just before SurveyInfo
        /// opens, so it holds the links of the last tapped survey; SurveyInfo receives this page.
        /// </summary>
        public List<GenericLink> l_EventInfo = new List<GenericLink>();

        #endregion

        #region Properties

        /// <summary>
        /// Filter key that matches a label's ClassId, or null when none is selected; null falls to
        /// the default case in DrawSurveys and shows every survey.
        /// </summary>
        string activeFilter;

		/// <summary>
		/// The server list after pruning in GetSurveysCompleted; it starts empty, so any draw
		/// before the data arrives shows nothing.
		/// </summary>
		internal List<SurveyList> l_CurrentSurveys = new List<SurveyList>();

		/// <summary>
		/// Rebuilt on every DrawSurveys call and bound to the list view; it holds SurveyListItem
		/// objects typed as SurveyList.
		/// </summary>
		internal List<SurveyList> l_SurveysToDraw;
        internal List<SurveyDescriptions> l_SurveyDescriptons = new List<SurveyDescriptions>();

        /// <summary>
        /// Survey chosen for Edit; the question callback reads its SurveyAssignId to request
        /// answers, so it must be set before the section call starts.
        /// </summary>
        private SurveyList Review_sl;
		private List<SurveyQuestionList> l_ReviewQuestions = new List<SurveyQuestionList>();
		private List<SurveySectionList> l_ReviewSections = new List<SurveySectionList>();
        private List<SurveyList> l_SurvyesFilterd;
		#endregion

		/// <summary>
		/// Set on the first tap, and cleared in OnAppearing, on Cancel in the action sheet, and
		/// when the Edit chain's answers arrive.
		/// </summary>
		bool SurveyClicked;  //  Fix for survey being clicked multiple times and the second thread conplaining answer is null.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SurveyClicked = false;  //  Button should be enabled at this point.
        }
        #region Constructor

        List<string> nonActiveFilters = new List<string>();
        public Surveys(DataManager dataManager, bool StartNewSurvey = false) : base(false)
        {
            DataManager = dataManager;
            // Uses a configured title when PageTitles has a "Surveys" key, otherwise the literal
            // "Surveys"; the null check keeps a missing dictionary from throwing.
            Title = ((DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Surveys")) ? DataManager.Options.PageTitles["Surveys"] : "Surveys");

            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
                BackgroundImageSource = DataManager.Options.BackgroundImage;

            // Three rows: an auto-height search box, a fixed 45-unit filter strip, and a star row
            // that takes the rest for the list. A fourth row is added only for the new-survey
            // button.
            Grid mainGrid = new Grid { Padding = 0, RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            
            // Starts disabled; DrawSurveys enables it, which first happens during the
            // constructor's initial filter call.
            e_Search = new Entry()
            {
                HeightRequest = 45,
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            
            // Each change logs the whole current text and redraws, so filtering updates on every
            // keystroke.
            e_Search.TextChanged += (sender, e) =>
            {
                DataManager.RecordActivity(37, "Events - Search Text Changed - " + e_Search.Text);
                DrawSurveys();
            };
            
            Frame searchFrame = new Frame()
            {
                HasShadow = false,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = new Thickness(10, 5),
                Content = e_Search
            };
            mainGrid.Children.Add(searchFrame, 0, 0);

            sl_FilterStates = new StackLayout()
            {
                Spacing = 5,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 0, 0, 0)
            };

			// Each filter label's ClassId equals the key its tap passes to OnFilterButtonClick;
			// the highlighting loop relies on this match.
			FontLabel allLbl = new FontLabel
			{
				Text = "VIEW ALL",
				ClassId = "view all",
				TextColor = DataManager.Options.Primary,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 15,
				Margin = new Thickness(5),
				FontFamily = dataManager.Options.TextFamilyLight,

			};
			var listGesture = new TapGestureRecognizer() { Command = new Command(() => OnFilterButtonClick("view all")) };
			allLbl.GestureRecognizers.Add(listGesture);
          
			FontLabel notStarted = new FontLabel
			{
				Text = "NOT STARTED",
				ClassId = "not started",
				TextColor = DataManager.Options.Secondary,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 15,
				Margin = new Thickness(5),
				FontFamily = dataManager.Options.TextFamilyLight,

			};
			var mapGesture = new TapGestureRecognizer() { Command = new Command(() => OnFilterButtonClick("not started")) };
			notStarted.GestureRecognizers.Add(mapGesture);

			FontLabel partComplete = new FontLabel
			{
				Text = "PART COMPLETE",
				ClassId = "part complete",
				TextColor = DataManager.Options.Secondary,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 15,
				Margin = new Thickness(5),
				FontFamily = dataManager.Options.TextFamilyLight,

			};
            var eventsGesture = new TapGestureRecognizer() { Command = new Command(() => OnFilterButtonClick("part complete")) };
            partComplete.GestureRecognizers.Add(eventsGesture);

            sl_FilterStates.Children.Add(allLbl);
            sl_FilterStates.Children.Add(notStarted);
            sl_FilterStates.Children.Add(partComplete);
            mainGrid.Children.Add(sl_FilterStates, 0, 1);


            // The list, the "No Surveys" label and the spinner share grid row 2 and overlay each
            // other; their visibility decides which one shows.
            lv_List = new ListView(listViewCachingStrategy: ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 60
            };
			
            lv_List.ItemTemplate = new DataTemplate(typeof(SurveysListViewDataTemplate));

            lv_List.ItemTapped += Lv_List_ItemTapped;

            ai_Loading = new ActivityIndicator() { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = false, IsRunning = false, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lbl_NoSurveys = new Label() { Text = "No Surveys", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 80, 0, 0) };
            mainGrid.Children.Add(lv_List, 0, 2);
            mainGrid.Children.Add(lbl_NoSurveys, 0, 2);

            mainGrid.Children.Add(ai_Loading, 0, 2);

            // The status call is made inside the descriptions callback, so GetSurveysCompleted
            // runs only after both calls have returned.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Surveys",
				new List<Param>() {
					new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
				},
				new AsyncCallback((IAsyncResult ar) => {
                
                l_SurveyDescriptons = dataManager.DataAccess.GetList<SurveyDescriptions>(ar);
				
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus",
					new List<Param>()
					{
						new Param("Exclude_DisplayType", "IdList", new int[] {21, 22, 27}, "Input"),
						new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
					},
					new AsyncCallback(GetSurveysCompleted));
            }));
            
            // The spinner is made visible before the initial filter call below, so the default
            // case in DrawSurveys sees it and does not show "No Surveys" for the still-empty list.
            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;
            Content = mainGrid;
			
			// From a null filter this sets activeFilter to "view all", highlights that label and
			// draws the empty list; the list is drawn again when GetSurveysCompleted runs.
			OnFilterButtonClick("view all");

			if (StartNewSurvey)
			{
				// Adds a fourth 50-unit row below the star row to hold the button.
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

				Button surveyBtn = new Button()
				{
					FontFamily = DataManager.Options.TextFamily,
					FontSize = DataManager.Options.LargeTextSize,
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
					FontAttributes = FontAttributes.Bold,
					CornerRadius = DataManager.Options.MainButtonBorders,
					Text = "Start New Survey"
				};

				mainGrid.Children.Add(surveyBtn, 0, 3);

				surveyBtn.Clicked += (sender, e) => 
				{
					// Disabled before the call, so further taps send no more assign requests.
					surveyBtn.IsEnabled = false;

					int i_FakeSurvey = 4769;

					// Picks the first current survey whose id is not 4769, falling back to 4769
					// itself. With ids [4769, 120, 305] it picks 120; with no surveys, or only
					// 4769, it stays 4769.
					if (l_CurrentSurveys.Count(c => c.SurveyId != 4769) > 0)
						i_FakeSurvey = l_CurrentSurveys.FirstOrDefault(f => f.SurveyId != 4769).SurveyId;

					dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Insert_Generic_SurveyAssign",
					new List<Param>()
					{
						new Param("SurveyId", i_FakeSurvey),
						new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId),
						new Param("Active", true),
						new Param("CreateId", ((MultiUser)dataManager.MultiUser).MultiUserId)
					},
					new AsyncCallback((IAsyncResult res) => {

						List<IdObj> l_NewSurveyAssign = dataManager.DataAccess.GetList<IdObj>(res);

						// Only the first returned id is used; an empty result opens nothing.
						if (l_NewSurveyAssign.Count > 0)
						{
							// Builds a local entry for the new assignment, live from now for one
							// year, instead of reloading the list.
							SurveyList sl = new SurveyList()
							{
								SurveyAssignId = l_NewSurveyAssign[0].Id,
								Title = "Feedback Survey",
								LiveStartDate = DateTime.Now,
								LiveEndDate = DateTime.Now.AddYears(1),
								Active = "true",
								SurveyId = i_FakeSurvey
							};

							// Navigation changes the UI, so it is queued to the main thread from
							// the callback.
							Device.BeginInvokeOnMainThread(() =>
							{
								Navigation.PushAsync(new SurveyInfo(DataManager, this, sl));
							});
						}
					}));
				};
			}
        }

        #region Delegates

        /// <summary>
        /// Handles the status call: it reads the list, then does all pruning and UI work in a block
        /// queued to the main thread.
        /// </summary>
        void GetSurveysCompleted(IAsyncResult result)
        {
            try
            {
                // The try covers only this read and the queueing; the queued block runs later,
                // outside it.
                l_CurrentSurveys = DataManager.DataAccess.GetList<SurveyList>(result, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Removes four listed survey ids, and display types 21 and 22, before drawing.
                    List<int> l_Eradicate = new List<int>() { 951, 3263, 3416, 3417 };
                    l_CurrentSurveys = l_CurrentSurveys.Where(w => !l_Eradicate.Contains(w.SurveyId)).ToList();
                    l_CurrentSurveys = l_CurrentSurveys.Where(w => w.Display_Type != 21 && w.Display_Type != 22).ToList();

                    DrawSurveys();
					
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;

				    // DrawSurveys above ran while the spinner was still visible, so its default
				    // case skipped the empty label; it is shown here once loading has ended.
				    if (l_CurrentSurveys.Count == 0)
				    {
				        lbl_NoSurveys.IsVisible = true;
				    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Tapping the active filter again toggles it off. With activeFilter "not started", a
        /// second tap sets it to null, DrawSurveys shows all surveys, and every label turns
        /// secondary because no ClassId is null.
        /// </summary>
        void OnFilterButtonClick(string filter)
        {
            activeFilter = filter == activeFilter ? null : filter;
            DrawSurveys();
            foreach (View v in sl_FilterStates.Children)
            {
                if (v == null) 
                    continue;
                // Only the label whose ClassId matches gets the primary colour; all others revert
                // to secondary.
                if (v.ClassId == activeFilter)
            {

				if (v is Label)
				((Label)v).TextColor = DataManager.Options.Primary;
				v.BackgroundColor = Color.Transparent;
            }
            else
            {
	             if (v is Label)
				((Label)v).TextColor = DataManager.Options.Secondary;
				
				v.BackgroundColor = Color.Transparent;
            }
            }
        }

        /// <summary>
        /// Rebuilds the bound list from l_CurrentSurveys using the search text and activeFilter,
        /// and sets the "No Surveys" label. It replaces ItemsSource each time rather than editing
        /// it.
        /// </summary>
        void DrawSurveys()
        {
            e_Search.IsEnabled = true;
            lbl_NoSurveys.IsVisible = false;
            string filter = "";
            string s_Search = "";
            // A null search text becomes empty, and Contains with an empty string matches every
            // title.
            if (e_Search.Text != null) s_Search = e_Search.Text;
            List<SurveyList> filteredSurveys;
			l_SurveysToDraw = new List<SurveyList>();
				
            // Case-insensitive substring match on Title, sorted by title: the search "safe" keeps
            // "Site Safety" because "site safety" contains "safe".
            filteredSurveys = l_CurrentSurveys.Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).OrderBy(o => o.Title).ToList();
            filter = activeFilter != null ? activeFilter : "";

            // Status cases narrow the searched list; "view all" and null both reach the default
            // case, which searches the full list again.
            switch (filter)
            {
                case "not started":
				    filteredSurveys = filteredSurveys.Where(w => w.Status == "Not Started").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
	                 if (filteredSurveys.Count == 0) lbl_NoSurveys.IsVisible = true;
                    break;
                case "part complete":
					filteredSurveys = filteredSurveys.Where(w => w.Status == "Part Complete").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
	                if (filteredSurveys.Count == 0) lbl_NoSurveys.IsVisible = true;
                    break;
                case "complete":
				    // This case accepts both Complete and Submitted surveys.
				    filteredSurveys = filteredSurveys.Where(w => w.Status == "Complete" || w.Status == "Submitted").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
	                if (filteredSurveys.Count == 0) lbl_NoSurveys.IsVisible = true;
                    break;
                default:
					filteredSurveys = l_CurrentSurveys.OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
					// The empty label is shown here only after loading has finished, so the
					// startup draw with no data stays blank.
					if (filteredSurveys.Count == 0 && !ai_Loading.IsVisible) lbl_NoSurveys.IsVisible = true;
                    break;
            }

			// Each match is copied into a SurveyListItem carrying colours and the DataManager its
			// bindings need, and it is stored as its SurveyList base type.
			foreach (var sl in filteredSurveys) { SurveyListItem si = new SurveyListItem() { dm = DataManager, TextColour = DataManager.Options.DarkText, BackgroundColour = Color.White, SurveyId = sl.SurveyId, Title = sl.Title, LiveStartDate = sl.LiveStartDate, LiveEndDate = sl.LiveEndDate, CreateDate = sl.CreateDate, SurveyAssignId = sl.SurveyAssignId, Status = sl.Status, Active = sl.Active, Percentage_Complete = sl.Percentage_Complete, Display_Type = sl.Display_Type, DividerColour = DataManager.Options.PageBackground, SecondaryColor = DataManager.Options.DarkGrey }; l_SurveysToDraw.Add((SurveyList)si); }

			lv_List.ItemsSource = l_SurveysToDraw;
        }
        #endregion
        /// <summary>
        /// Routes a tapped survey. Complete, or Submitted with a display type other than 20, goes
        /// to SurveySummary; Submitted with type 20 offers Review or Edit; every other survey loads
        /// its links and opens SurveyInfo.
        /// </summary>
        async void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            SurveyList sl = e.Item as SurveyList;
            lv_List.SelectedItem = null;
            // The flag stays set while the next page is shown, and OnAppearing clears it on
            // return.
            if (SurveyClicked ) return;
            SurveyClicked = true;
            if (sl.Status == "Complete" || (sl.Status == "Submitted" && sl.Display_Type != 20))
            {
                await Navigation.PushAsync(new SurveySummary(DataManager, sl));
                return;
            }

            if (sl.Display_Type == 20 && sl.Status == "Submitted")
            {
                // The sheet returns the text of the chosen button, which is compared below.
                string action = await DisplayActionSheet(sl.Title, "Cancel", null, new string[] { "Review", "Edit" });
                if (action == "Review")
                {
                    await Navigation.PushAsync(new SurveySummary(DataManager, sl));
                    return;
                }
                else if (action == "Edit")
                {
                    // Edit starts a section, question and answer chain and does not return, so
                    // control also reaches the link lookup below and SurveyInfo opens while that
                    // chain runs.
                    Review_sl = sl;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveySection",
                        new List<Param>()
                        {
                            new Param("Id", null),
                            new Param("SurveyId", sl.SurveyId)
                        },
                        new AsyncCallback((IAsyncResult ar) =>
                        {
                            l_ReviewSections = DataManager.DataAccess.GetList<SurveySectionList>(ar, true);
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyQuestion",
                                new List<Param>()
                                {
                                    new Param("Id ", null),
                                    new Param("SurveyId", sl.SurveyId),
                                    new Param("SectionId", null)
                                },
                                new AsyncCallback(GetSurveyReviewQuestionCompleted));
                        }));
                }
                else if(action == "Cancel")
                {
                    // Cancel clears the guard so that another row can be tapped.
                    SurveyClicked = false;
                    return;
                }
            }

            // Looks up links for the assignment, stores them in l_EventInfo, then opens SurveyInfo
            // on the main thread, passing this page and the survey.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link",
				new List<Param>() {
					new Param("Id", null),
					new Param("Object_Id", sl.SurveyAssignId),
					new Param("Object_Generic_Configuration_Table_Id", 80),
					new Param("Generic_Configuration_Key_Id", 854),
					new Param("Link_Id", null),
					new Param("Link_Generic_Configuration_Table_Id", null),
				},
				new AsyncCallback((IAsyncResult res) => {
                l_EventInfo = DataManager.DataAccess.GetList<GenericLink>(res);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new SurveyInfo(DataManager, this, sl));

                });
            }));
        }

		/// <summary>
		/// Second step of the Edit chain: it stores the questions, then requests answers for the
		/// assignment saved in Review_sl.
		/// </summary>
		private void GetSurveyReviewQuestionCompleted(IAsyncResult result)
		{
			l_ReviewQuestions = DataManager.DataAccess.GetList<SurveyQuestionList>(result);
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyAnswer",
				new List<Param>()
				{
					new Param("Id", null),
					new Param("SurveyAssignId", Review_sl.SurveyAssignId)
				},
				new AsyncCallback(GetSurveyReviewAnswersCompleted));
		}

		/// <summary>
		/// Last step of the Edit chain: it looks up each question's last answer in display order,
		/// then clears SurveyClicked.
		/// </summary>
		private void GetSurveyReviewAnswersCompleted(IAsyncResult result)
		{
			List<SurveyAnswers> answers = DataManager.DataAccess.GetList<SurveyAnswers>(result);

			foreach (SurveyQuestionList ss in l_ReviewQuestions.OrderBy(o => o.DisplayOrder))
			{
				answers.LastOrDefault(l => l.SurveyQuestionId == ss.Id);
			}
			SurveyClicked = false;
		}

        #endregion

        #region Model



        /// <summary>
        /// Binding wrapper over SurveyList for the row template; dm must be set before StatusColor
        /// is read, because StatusColor reads dm.Options.
        /// </summary>
        public class SurveyListItem : SurveyList
        {
            public DataManager dm;
			public string TitleText { get { return Title; } }
			public string DescriptionText
			{
                get 
                {
                    // Always empty.
                    return "";
                }
			}
			public string SurveyStatus { get { return Status; } }
			/// <summary>
			/// Green for Complete or Submitted, orange for Part Complete, and the primary colour
			/// for anything else, so "Not Started" rows use Primary.
			/// </summary>
			public Color StatusColor
			{
				get
				{
					Color c = dm.Options.Primary;

					switch (Status)
					{
                        case "Complete":
                            c = Color.Green;
							break;
						case "Submitted":
							c = Color.Green;
							break;
                        case "Part Complete":
                            c = Color.Orange;
							break;
					}

					return c;
				}
			}
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }

            /// <summary>
            /// Always a zero absolute length.
            /// </summary>
            public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }

            public Color DividerColour { get; set; }
            public Color SecondaryColor { get; set; }
		}
		#endregion

		/// <summary>
		/// Each member has an explicit integer value from 0 to 7, so reordering the members keeps
		/// those values.
		/// </summary>
		internal enum Question_Type
		{
			YesNo = 0,
			TrueFalse = 1,
			MCQ_Single = 2,
			MCQ_Multi = 3,
			FreeType = 4,
			DropList = 5,
			Rating = 6,
			Scale = 7
		}
    }
}

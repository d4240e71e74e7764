/*
 * Shows one learner's training statistics as a horizontally scrolling strip of four summary cards
 * above a list of course rows, where tapping a row opens a detail page. The constructor builds the
 * layout. It then either fetches the products-used list first or loads stats at once. Loading is a
 * chain of asynchronous calls: LoadStats runs the summary query, then the single-user or
 * multi-user course queries, and finally DrawStats, with each UI change sent to the main thread.
 * The summary ring and the course rows read shared fields that earlier callbacks must fill first.
 * Viewers of another user's failed course can reset it, and optional buttons open documents and
 * incidents.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Page is built with base(false); every load it starts runs through asynchronous callbacks, so
	/// fields are written off the main thread and then read by UI work queued with
	/// BeginInvokeOnMainThread.
	/// </summary>
	public class StatsIndividual : MenuContainerPage
	{
		#region Variables
		/// <summary>
		/// Shared session object: supplies options, the session id, the signed-in single or multi
		/// user, cached site and product lists, and the DataAccess used for every server call.
		/// </summary>
		DataManager DataManager;
		/// <summary>
		/// Page that created this one; only checked for being a Stats page, which decides whether
		/// nav buttons are shown and how the products-used callback reloads.
		/// </summary>
		private object p_ParentPage;
		/// <summary>
		/// Kept so GetProductsUsedCompleted can repeat the constructor's LoadStats call after the
		/// product list arrives.
		/// </summary>
		private string s_NameToLoad = "";
		private string s_PositionToLoad = "";
		private Label lbl_Name;
		private Label lbl_Position;
		private Label lbl_NoStatsMsg;
		private StackLayout sl_Courses;
		private StackLayout sl_Name;
		private StackLayout sl_Summary;
		/// <summary>
		/// Holds the first row of the latest summary query; replaced on each successful summary
		/// load.
		/// </summary>
		private MIRIVONextGenStatsSummary currentSummary = new MIRIVONextGenStatsSummary();
		/// <summary>
		/// One entry per ring segment (Passed, Failed, In Progress, Not Started), rebuilt by
		/// LoadStats and read by CanvasView_PaintSurface whenever the ring repaints.
		/// </summary>
		private List<Status> l_currentSummaryStatus = new List<Status>();
		/// <summary>
		/// Link rows returned by Get_Generic_Link; GetMultiUserStatsCompleted uses them to hide
		/// courses that appear only as a linked child.
		/// </summary>
		private List<GenericLink> l_GroupedCourses = new List<GenericLink>();
		/// <summary>
		/// Products the multi user may take; non-custom multi-user stats are kept only if their
		/// ProductId is in this list.
		/// </summary>
		private List<ValidProduct> l_UserValidProducts = new List<ValidProduct>();
		private bool b_ImageLoaded = false;
		private Button btn_ViewProfile;
		private Image img;
		private ActivityIndicator ai_Loading;
		private ActivityIndicator ai_LoadingCourse;
		/// <summary>
		/// Multi user id of the stats currently requested, set at the start of every LoadStats
		/// call.
		/// </summary>
		private int i_CurrentMultiUserId;
		private int i_MultiUserIdToLoad;
		/// <summary>
		/// Tap guard for course rows, switched with Interlocked: 1 while a tap is being handled, 0
		/// otherwise.
		/// </summary>
		private int _isBusy;
		private Button btn_Incidents;
		private double d_ScreenWidth = Application.Current.MainPage.Width;
		private ScrollView sv_SummaryScroller;
		private Grid g_Main;
		/// <summary>
		/// Rows built by the latest course-stats callback; Btn_Reset_Clicked looks up the tapped
		/// course here by ProductId.
		/// </summary>
		List<CourseStat> l_CourseStats = new List<CourseStat>();
		#endregion

		#region Constructor
		/// <summary>
		/// MultiUserIdToLoad of 0 means show the signed-in user; a positive id loads that multi
		/// user with NameToLoad and PositionToLoad as heading text.
		/// </summary>
		public StatsIndividual(DataManager dataManager
							 , object ParentPage
							 , int MultiUserIdToLoad = 0
							 , string NameToLoad = "" 
							 , string PositionToLoad = ""
							 , bool UserProfile = false) : base(false)
		{			
			DataManager = dataManager;
			p_ParentPage = ParentPage;
			BackgroundColor = DataManager.Options.PageBackground;
			Padding = 0;

			var menuButton = DataManager.Options.ShowNavBarMenu;

			if (DataManager.Options.BackgroundImage != null) BackgroundImageSource = DataManager.Options.BackgroundImage;
			Title = "Individual";

			// When a multi user is signed in and the requested id differs from theirs, the page
			// title becomes the viewed person's name instead of "Individual".
			if (dataManager.MultiUser != null && MultiUserIdToLoad != dataManager.MultiUser.MultiUserId)
				Title = NameToLoad;

			i_MultiUserIdToLoad = MultiUserIdToLoad;
			s_NameToLoad = NameToLoad;
			s_PositionToLoad = PositionToLoad;

			// Main grid rows are indexed by position elsewhere: row 1 is the summary that the
			// scroll handler collapses, row 2 holds courses and the loading or empty overlays, and
			// row 3 exists only for a multi user.
			g_Main = new Grid { RowSpacing = 2, ColumnSpacing = 0, Padding = 0, BackgroundColor = DataManager.Options.PageBackground };
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });	// Nav Buttons
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });	// Summary
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); // Courses
			// Row 3 is added only here, so later code touches RowDefinitions[3] only under the
			// same MultiUser check.
			if (dataManager.MultiUser != null)
				g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }); // Buttons

			// Nav buttons sit at grid row 0 and are the first child; ScrollNavButtonIntoView and
			// ChangeMyStatsLabel rely on that position.
			if (ParentPage is Stats && dataManager.MultiUser != null)
			{
				g_Main.Children.Add(new StatsNavButtons(DataManager, (Stats)p_ParentPage, StatsPage.MyStats));
			}

			Grid grid_Heading = new Grid { RowSpacing = 0 };
			sl_Name = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Padding = 0,
				Spacing = 0
			};

			lbl_Name = new Label() { HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.TailTruncation, FontSize = 16, TextColor = DataManager.Options.DarkText, FontAttributes = FontAttributes.None };
			sl_Name.Children.Add(lbl_Name);

			lbl_Position = new Label() { HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.TailTruncation, FontSize = 14, TextColor = DataManager.Options.DarkText, FontAttributes = FontAttributes.Italic };
			sl_Name.Children.Add(lbl_Position);

			sl_Summary = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
			sv_SummaryScroller = new ScrollView
			{
				Content = sl_Summary,
				Orientation = ScrollOrientation.Horizontal,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
				HeightRequest = 150,
				Padding = new Thickness(0),
				Margin = new Thickness(20, 0, 20, 5)
			};

			// Two-row grid holding the loading indicator and the summary scroller.
			Grid grid_Summary = new Grid { RowSpacing = 5 };
			grid_Summary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid_Summary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			ai_Loading = new ActivityIndicator()
			{
				Color = DataManager.Options.ActivityIndicatorColor,
				IsVisible = true,
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			grid_Summary.Children.Add(ai_Loading);
			sl_Courses = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 2 };

			grid_Summary.Children.Add(sv_SummaryScroller, 0, 1);

			ScrollView courseScroller = new ScrollView
			{
				Content = sl_Courses,
				Padding = new Thickness(0, 5, 0, 5)
			};

			// The summary scroller goes into main row 1, the row that Sv_CourseScroller_Scrolled
			// collapses and restores.
			g_Main.Children.Add(sv_SummaryScroller, 0, 1);
			g_Main.Children.Add(courseScroller, 0, 2);

			// Scrolling the course list drives the summary fade and collapse.
			courseScroller.Scrolled += Sv_CourseScroller_Scrolled;

			ai_LoadingCourse = new ActivityIndicator()
			{
				Color = DataManager.Options.ActivityIndicatorColor,
				IsVisible = true,
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// Course spinner and the "No Stats" label share row 2 with the course scroller and
			// overlay it; RunLoaders and DrawStats toggle their visibility.
			g_Main.Children.Add(ai_LoadingCourse, 0, 2);

			lbl_NoStatsMsg = new Label()
			{
				Text = "No Stats",
				IsVisible = false,
				FontSize = 16,
				TextColor = DataManager.Options.DarkText,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			g_Main.Children.Add(lbl_NoStatsMsg, 0, 2);

			Grid grid_Buttons = new Grid()
			{
				RowSpacing = 0,
				Padding = new Thickness(3, 0, 3, 3),
				Margin = new Thickness(5, 0, 5, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};


			Button btn_Document = new Button()
			{
				Text = "Documents",
				HeightRequest = 45,
				CornerRadius = 0,
				FontSize = 13,
				TextColor = dataManager.Options.ButtonText,
				BackgroundColor = dataManager.Options.Primary,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			// The Documents button is added to the button grid only when the option allows it,
			// which changes the child count tested below.
			if (DataManager.Options.ShowStatsDocumentButton)
				grid_Buttons.Children.Add(btn_Document);

			btn_Document.Clicked += (sender, e2) =>
			  {
				  Navigation.PushAsync(new DocumentsList(DataManager, null, 0));
			  };

			// isManager is true only for a signed-in multi user whose PositionId has a value equal
			// to 100.
			var isManager = (dataManager.MultiUser != null && dataManager.MultiUser.PositionId.HasValue && dataManager.MultiUser.PositionId.Value == 100);

			if (dataManager.MultiUser != null)
			{
				// Counts multi-level config entries with key id 435 and value "1"; at least one is
				// needed before the Incidents button can appear.
				int UserIdentitySensitive = dataManager.MultiUser.GenericConfigMultiLevel.Where(t => t.Generic_Configuration_Key_Id == 435 && t.Value == "1").Count();

				if (UserIdentitySensitive > 0)
				{
					// Incidents also needs one of: site descendants, isManager,
					// ShowIncidentsButton, or IncidentAdmin equal to 1.
					if ((dataManager.MultiUser.HasSiteDescendants || isManager || dataManager.MultiUser.ShowIncidentsButton) || (dataManager.MultiUser.IncidentAdmin.HasValue && dataManager.MultiUser.IncidentAdmin.Value == 1))
					{
						btn_Incidents = new Button()
						{
							Text = "Incidents",
							HeightRequest = 45,
							CornerRadius = 0,
							FontSize = 13,
							TextColor = dataManager.Options.ButtonText,
							BackgroundColor = dataManager.Options.Primary,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.Center
						};

						// Placed in column 1 of the button grid, so with Documents also shown the
						// two buttons split the row.
						grid_Buttons.Children.Add(btn_Incidents, 1, 0);

						btn_Incidents.Clicked += (sender, e) =>
						{
							// Button is disabled on click so repeated taps cannot start several
							// navigations; each branch below turns it back on after pushing a
							// page.
							btn_Incidents.IsEnabled = false;

							// A user without site descendants but with a SiteId goes straight to
							// their own site's incidents; users with descendants, or without a
							// SiteId, pick a site on IncidentsSites.
							if (!dataManager.MultiUser.HasSiteDescendants)
							{
								if (dataManager.MultiUser.SiteId != null)
								{
									// Sites are cached in DataManager.l_Sites; an empty cache is
									// filled by GetSites first, and navigation then resumes on the
									// main thread because the callback may run elsewhere.
									if (dataManager.l_Sites.Count > 0)
									{
										NavigateToIncidentsPage();
									}
									else
									{
										// Get Sites
										DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param>()
										{
											new Param("MultiId", dataManager.MultiUser.MultiId)
										}, ar =>
										{
											DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(ar);
											global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
												NavigateToIncidentsPage();
											});
										}); ;
									}
								}
								else
								{
									Navigation.PushAsync(new IncidentsSites(dataManager));
									Task.Delay(250);
									btn_Incidents.IsEnabled = true;
								}
							}
							else
							{
								Navigation.PushAsync(new IncidentsSites(dataManager));
								Task.Delay(250);
								btn_Incidents.IsEnabled = true;
							}
						};
					}
				}
			}

			if (dataManager.MultiUser != null)
			{
				// If neither Documents nor Incidents was added, row 3 is given zero height instead
				// of leaving an empty 50-unit band.
				if (grid_Buttons.Children.Count > 0)
					g_Main.Children.Add(grid_Buttons, 0, 3);
				else
					g_Main.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Absolute);
			}


			Content = g_Main;

			// Course rows need l_ProductsUsed for icons, colours and filtering, so an empty cache
			// is fetched first and GetProductsUsedCompleted starts the stats load; otherwise stats
			// load at once.
			if (DataManager.l_ProductsUsed.Count == 0)
			{
				DataManager.DataAccess.GetData("GetProductsUsed"
																		 , new List<Param>() { new Param("Session", DataManager.SessionId) }
																		 , GetProductsUsedCompleted);
			}
			else
			{
				// A positive id loads that specific multi user with SingleId 0, so the multi-user
				// query path is used.
				if (MultiUserIdToLoad > 0)
					LoadStats(0, i_MultiUserIdToLoad, NameToLoad, PositionToLoad);
				else
					LoadLoggedInUserStats();
			}
		}
		#endregion

		#region EventHandlers
		// summary fades out and collapses as the courses are scrolled
		void Sv_CourseScroller_Scrolled(object sender, ScrolledEventArgs e)
		{
			// Hide above 170, restore below 1, change nothing in between. Example: scrolling to
			// 200 collapses the summary, and coming back to 50 leaves it collapsed until the list
			// reaches the top.
			if(e.ScrollY > 170)
			{
				sv_SummaryScroller.FadeTo(0, 500);
				// Setting row 1 to zero absolute height gives its space to the course list; the
				// fade alone would leave a blank band.
				g_Main.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);
			}
			else if(e.ScrollY < 1)
			{
				sv_SummaryScroller.FadeTo(1, 500);
				g_Main.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
			}
		}
		/// <summary>
		/// Called only from the Incidents handler after it has checked that SiteId is not null,
		/// which makes SiteId.Value below available.
		/// </summary>
		private void NavigateToIncidentsPage()
		{
			var site = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == DataManager.MultiUser.SiteId.Value);

			// A matching cached site opens its incidents list directly; with no match, the site
			// picker is shown instead.
			if (site != null)
			{
				Navigation.PushAsync(new IncidentsList(DataManager, site, false));
				Task.Delay(250);
				btn_Incidents.IsEnabled = true;
			}
			else
			{
				Navigation.PushAsync(new IncidentsSites(DataManager));
				Task.Delay(250);
				btn_Incidents.IsEnabled = true;
			}
		}
		/// <summary>
		/// Only acts when the constructor put StatsNavButtons first in the main grid, that is, when
		/// the parent is Stats and a multi user is signed in.
		/// </summary>
		internal void ScrollNavButtonIntoView(double deviceWidth)
		{
			if(g_Main.Children[0] is StatsNavButtons)
			{
				var navButtons = (StatsNavButtons)g_Main.Children[0];
				navButtons.DelayedScrollIntoView(deviceWidth);
			}
		}
		/// <summary>
		/// The single user takes precedence for id and name; the multi user id is passed too but is
		/// used only when SingleId is 0. Position comes only from the multi user and falls back to
		/// "".
		/// </summary>
		private void LoadLoggedInUserStats()
		{
			var userId = DataManager.SingleUser != null ? DataManager.SingleUser.SingleId : 0;
			var multiUserId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 0;
			// With no single user this reads MultiUser's names, so one of the two users must be
			// present.
			var name = DataManager.SingleUser != null ? DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname : DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
			var position = DataManager.MultiUser != null && !String.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ? DataManager.MultiUser.Position : "";

			LoadStats(userId, multiUserId, name, position);
		}
		/// <summary>
		/// Callback for GetProductsUsed; a null result or null AsyncState returns without loading
		/// anything.
		/// </summary>
		private void GetProductsUsedCompleted(IAsyncResult result)
		{
			try
			{
				if (result == null || result.AsyncState == null)
					return;

				DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result);
				// Only active products are kept, so inactive ones never supply icons, colours or
				// reset targets.
				DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active).ToList();

				// A Stats parent is told the products are ready and this page reloads the
				// signed-in user's stats; otherwise stats load only when a positive multi user id
				// was requested. With neither, nothing loads here.
				if (p_ParentPage is Stats)
				{
					((Stats)p_ParentPage).ProductsUsedLoaded();
					Device.BeginInvokeOnMainThread(() => LoadLoggedInUserStats());
				}
				else if (i_MultiUserIdToLoad > 0)
				{
					Device.BeginInvokeOnMainThread(() => LoadStats(0, i_MultiUserIdToLoad, s_NameToLoad, s_PositionToLoad));
				}
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		/// <summary>
		/// Passes the label text to the nav buttons when they are present; with no nav buttons it
		/// does nothing.
		/// </summary>
		internal void ChangeMyStatsLabel(String Name = "MY STATS")
		{
			if (g_Main.Children[0] is StatsNavButtons)
			{
				var navButtons = (StatsNavButtons)g_Main.Children[0];
				navButtons.ChangeMyStatsLabel(Name);
			}
		}
		/// <summary>
		/// Both spinners are switched together; visibility and IsRunning are set to the same value.
		/// </summary>
		private void RunLoaders(bool On)
		{
			ai_Loading.IsVisible = On;
			ai_Loading.IsRunning = On;

			ai_LoadingCourse.IsVisible = On;
			ai_LoadingCourse.IsRunning = On;
		}
		/// <summary>
		/// Entry point for loading one person's stats; each call clears the course rows, shows the
		/// spinners and hides "No Stats" before querying.
		/// </summary>
		internal void LoadStats(int SingleId, int MultiUserId, String Name, String Position)
		{
			i_CurrentMultiUserId = MultiUserId;

			sl_Courses.Children.Clear();

			RunLoaders(true);

			lbl_NoStatsMsg.IsVisible = false;
			
			// Summary and course lists are fetched in sequence: this callback always goes on to
			// CallStatsSingleOrMultiUser, both after success and from the catch, so a failed
			// summary still lets courses load.
			DataManager.DataAccess.CallMIRIVO(DataManager.SessionId
				, "nextgenindividualstatssummary"
				, new List<Param>() { new Param("MultiUserId", MultiUserId) }
				, res =>
			{
				try
				{
					var summary = DataManager.DataAccess.GetList<MIRIVONextGenStatsSummary>(res);

					// An empty or null summary leaves the previous cards and ring data in place
					// and goes straight on to course stats.
					if (summary?.Count > 0)
					{
						// The ring list is reset here on the callback thread and refilled inside
						// the main-thread block below.
						l_currentSummaryStatus = new List<Status>();
						currentSummary = summary[0];

						Device.BeginInvokeOnMainThread(() =>
						{
							sl_Summary.Children.Clear();

							List<String> summaryheadings = new List<String>();
							summaryheadings.Add("Summary");
							summaryheadings.Add("Average course completion time");
							summaryheadings.Add("Last log in");
							summaryheadings.Add("Last course accessed");

							// Builds one 250-wide card per heading; the order of this list is the
							// left-to-right card order in the summary strip.
							foreach (var sh in summaryheadings)
							{
								Frame _SummaryGridFrame = new Frame
								{
									HasShadow = false,
									HeightRequest = 150,
									WidthRequest = 250,
									Padding = 5,
									BackgroundColor = global::Xamarin.Forms.Color.White,
									HorizontalOptions = LayoutOptions.Center,
									VerticalOptions = LayoutOptions.Center,
								};

								Grid _SummaryGrid = new Grid();

								_SummaryGridFrame.Content = _SummaryGrid;

								switch (sh)
								{
									case "Summary":

										_SummaryGridFrame.BackgroundColor = DataManager.Options.StatsSummaryBackground;

										_SummaryGrid.ColumnDefinitions.Add(new ColumnDefinition());
										_SummaryGrid.ColumnDefinitions.Add(new ColumnDefinition());

										StackLayout _Status_Stack = new StackLayout { VerticalOptions = LayoutOptions.Center };

										List<KeyValuePair<String, global::Xamarin.Forms.Color>> status = new List<KeyValuePair<String, global::Xamarin.Forms.Color>>();
										status.Add(new KeyValuePair<String, global::Xamarin.Forms.Color>("Passed", global::Xamarin.Forms.Color.FromHex("#45C7B3")));
										status.Add(new KeyValuePair<String, global::Xamarin.Forms.Color>("Failed", global::Xamarin.Forms.Color.FromHex("#FE5C6A")));
										status.Add(new KeyValuePair<String, global::Xamarin.Forms.Color>("In Progress", global::Xamarin.Forms.Color.FromHex("#9F85F5")));
										status.Add(new KeyValuePair<String, global::Xamarin.Forms.Color>("Not Started", global::Xamarin.Forms.Color.FromHex("#F0F0F0")));

										// Total attempts across all four states is the denominator
										// for both the ring sweep and the completion percent.
										int _total = summary[0].NoPassed + summary[0].Failed + summary[0].PartComplete + summary[0].NotStarted;

										// Each status adds a coloured legend row and a Status
										// entry whose Value is picked by its key, so the legend
										// and ring segments share the same colours and order.
										foreach (var stat in status)
										{
											Button btn = new Button { HeightRequest = 10, WidthRequest = 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, BackgroundColor = stat.Value };
											FontLabel topsummarystatus = new FontLabel() { Text = stat.Key, TextColor = DataManager.Options.StatsSummaryText, FontFamily = DataManager.Options.TextFamilyLight, FontSize = 13 };
											_Status_Stack.Children.Add(new StackLayout { Margin = new Thickness(10, 0, 0, 0), Orientation = StackOrientation.Horizontal, Children = { btn, topsummarystatus } });

											Status _status = new Status()
											{
												Title = stat.Key,
												Hex = stat.Value,
												Total = _total
											};

											switch (stat.Key)
											{
												case "Passed":
													_status.Value = summary[0].NoPassed;
													break;
												case "Failed":
													_status.Value = summary[0].Failed;
													break;
												case "In Progress":
													_status.Value = summary[0].PartComplete;
													break;
												case "Not Started":
													_status.Value = summary[0].NotStarted;
													break;
											}

											l_currentSummaryStatus.Add(_status);
										}

										_SummaryGrid.Children.Add(_Status_Stack, 1, 0);

										var skiaSummaryChartView = new SKCanvasView();
										// The canvas reads l_currentSummaryStatus when it paints,
										// so the list must be filled before the first paint; it is
										// filled in the loop above on the same main-thread pass.
										skiaSummaryChartView.PaintSurface += CanvasView_PaintSurface;
										skiaSummaryChartView.IgnorePixelScaling = false;

										_SummaryGrid.Children.Add(skiaSummaryChartView);

										// Float division by zero does not throw, so a zero total
										// yields a non-finite value; the guard below keeps
										// _perComp at 0 in that case. Example: 3 passed of 8 gives
										// 37.5, which Convert.ToInt32 rounds to even, giving 38.
										float _comPercent = (float)(summary[0].NoPassed * 100) / _total;

										int _perComp = 0;

										if (_total > 0)
											_perComp = Convert.ToInt32(_comPercent);

										_SummaryGrid.Children.Add(new FontLabel()
										{
											TextColor = DataManager.Options.StatsSummaryText,
											FontFamily = DataManager.Options.TextFamilyLight,
											FormattedText = new FormattedString
											{
												Spans =
											{
												new Span { Text = _perComp.ToString() + "%\n", FontSize = 16 },
												new Span { Text = "complete", FontSize = 11 },
											}
											},
											VerticalOptions = LayoutOptions.Center,
											HorizontalOptions = LayoutOptions.Center,
											VerticalTextAlignment = TextAlignment.Center,
											HorizontalTextAlignment = TextAlignment.Center,
											Margin = new Thickness(12, 0, 0, 0)
										});

										break;

									case "Average course completion time":
									case "Last log in":
									case "Last course accessed":

										// The three text cards share a layout: a 35-unit heading
										// row, a divider line, and a value in row 1 chosen by the
										// inner switch.
										_SummaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
										_SummaryGrid.RowDefinitions.Add(new RowDefinition());

										_SummaryGrid.Children.Add(new FontLabel()
										{
											Text = sh,
											TextColor = global::Xamarin.Forms.Color.Black,
											FontFamily = DataManager.Options.TextFamilyBold,
											VerticalOptions = LayoutOptions.Center,
											HorizontalOptions = LayoutOptions.Start,
											Margin = new Thickness(12, 0, 0, 0),
											FontSize = DataManager.Options.SecondaryTextSize,
											MaxLines = 1
										});

										_SummaryGrid.Children.Add(new BoxView
										{
											BackgroundColor = global::Xamarin.Forms.Color.LightGray,
											VerticalOptions = LayoutOptions.End,
											HorizontalOptions = LayoutOptions.FillAndExpand,
											Margin = new Thickness(0, 0, 0, 0),
											HeightRequest = 1
										});

										switch (sh)
										{
											case "Average course completion time":

												// Rounded half away from zero to whole minutes, so
												// 12.5 shows as 13 and 12.4 as 12.
												var _avgCompTime = Math.Round(summary[0].AverageCompletionTime, 0, MidpointRounding.AwayFromZero);

												_SummaryGrid.Children.Add(new FontLabel()
												{
													TextColor = global::Xamarin.Forms.Color.Black,
													FormattedText = new FormattedString
													{
														Spans =
													{
														new Span { Text = _avgCompTime.ToString() + "\n", FontSize = 16, FontFamily = DataManager.Options.TextFamilyBold },
														new Span { Text = "minutes", FontSize = 11, FontFamily = DataManager.Options.TextFamilyLight },
													}
													},
													VerticalOptions = LayoutOptions.Center,
													HorizontalOptions = LayoutOptions.Center,
													HorizontalTextAlignment = TextAlignment.Center,
													Margin = new Thickness(0, -20, 0, 0)
												}, 0, 1);

												break;

											case "Last log in":

												// The date is split into a large "dd MMM" line and a
												// small year line; a missing date leaves both spans
												// empty.
												var _customDate = HelperMethods.GetMirivoDateTime(summary[0].LastLogin);

												_SummaryGrid.Children.Add(new FontLabel()
												{
													TextColor = global::Xamarin.Forms.Color.Black,
													FormattedText = new FormattedString
													{
														Spans =
													{
														new Span { Text = _customDate.HasValue ? _customDate.Value.ToString("dd MMM") + "\n" : "", FontSize = 16, FontFamily = DataManager.Options.TextFamilyBold },
														new Span { Text = _customDate.HasValue ? _customDate.Value.ToString("yyyy") : "", FontSize = 11, FontFamily = DataManager.Options.TextFamilyLight },
													}
													},
													VerticalOptions = LayoutOptions.Center,
													HorizontalOptions = LayoutOptions.Center,
													HorizontalTextAlignment = TextAlignment.Center,
													Margin = new Thickness(0, -20, 0, 0)
												}, 0, 1);

												break;

											case "Last course accessed":

												// The last course's icon comes from the
												// products-used cache; with no matching product,
												// only the course name is shown.
												var prodStat = DataManager.l_ProductsUsed?.FirstOrDefault(f => f.ProductId == summary[0].ProductId);

												if (prodStat != null)
												{
													var _innerGrid = new Grid();

													_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
													_innerGrid.ColumnDefinitions.Add(new ColumnDefinition());

													_innerGrid.Children.Add(new CachedImage
													{
														Source = HelperMethods.GetUrl(prodStat.IconUrl),
														WidthRequest = 60,
														HeightRequest = 60,
														DownsampleWidth = 60,
														DownsampleHeight = 60,
														DownsampleToViewSize = true,
														HorizontalOptions = LayoutOptions.Center,
														VerticalOptions = LayoutOptions.Center,
														Margin = new Thickness(20, 0, 0, 0)
													});

													_innerGrid.Children.Add(new FontLabel()
													{
														TextColor = global::Xamarin.Forms.Color.Black,
														FormattedText = new FormattedString { Spans = { new Span { Text = summary[0].LastCourseAccessed, FontSize = 16, FontFamily = DataManager.Options.TextFamilyBold } } },
														VerticalOptions = LayoutOptions.Center,
														HorizontalOptions = LayoutOptions.Center,
														Margin = new Thickness(0, -20, 0, 0)
													}, 1, 0);

													_SummaryGrid.Children.Add(_innerGrid, 0, 1);
												}
												else
												{
													_SummaryGrid.Children.Add(new FontLabel
													{
														TextColor = global::Xamarin.Forms.Color.Black,
														FormattedText = new FormattedString { Spans = { new Span { Text = summary[0].LastCourseAccessed, FontSize = 16, FontFamily = DataManager.Options.TextFamilyBold } } },
														VerticalOptions = LayoutOptions.Center,
														HorizontalOptions = LayoutOptions.Center,
														Margin = new Thickness(0, -20, 0, 0)
													}, 0, 1);
												}

												break;
										}

										break;
								}

								sl_Summary.Children.Add(_SummaryGridFrame);
							}
						});
					}

					// Course stats are requested from the callback thread; the card building above
					// is only queued on the main thread, so the two may run in either order.
					CallStatsSingleOrMultiUser(SingleId, MultiUserId);
				}
				catch
				{
					CallStatsSingleOrMultiUser(SingleId, MultiUserId);
				}
			});
		}
		/// <summary>
		/// Draws the summary ring as consecutive arcs, one per Status, using Skia angles in degrees
		/// measured clockwise from the 3 o'clock direction.
		/// </summary>
		private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			var info = e.Info;
			SKCanvas canvas = e.Surface.Canvas;
			canvas.Clear();
			SKRect area;
			float textWidth;
			// Starting at -90 puts the first segment (Passed) at 12 o'clock; each arc starts where
			// the previous one ended.
			float angle = -90;

			float distanceFromTop = 45;
			float _stroke = 35;

			// Width related
			area = new SKRect(_stroke, distanceFromTop, e.Info.Width - (_stroke - 10), e.Info.Height - distanceFromTop);

			foreach (Status status in l_currentSummaryStatus)
			{
				float tempAngle = angle;
				// Each segment's sweep is its share of the total times 360, so the four segments
				// together cover the full circle when their values add up to the total.
				float sweepAngle = 360 * (status.Value / status.Total);
				float add = sweepAngle;
				angle += sweepAngle;
				SKPaint paint = new SKPaint()
				{
					Style = SKPaintStyle.Stroke,
					Color = status.Hex.ToSKColor(),
					StrokeWidth = 30
				};

				using (SKPath path = new SKPath())
				{
					path.AddArc(area, tempAngle, sweepAngle);
					canvas.DrawPath(path, paint);
				}
			}

			textWidth = info.Width;
		}
		/// <summary>
		/// SingleId wins when positive and ends in GetSingleStatsCompleted; otherwise a positive
		/// multi user id fetches valid products, then links, then multi-user stats. With both at 0,
		/// no course query runs and the spinners stay on.
		/// </summary>
		private void CallStatsSingleOrMultiUser(int SingleId, int MultiUserId)
		{
			if (SingleId > 0)
			{
				DataManager.DataAccess.CallMIRIVO(DataManager.SessionId
					, "singleuserstatsquery"
					, new List<Param>() { new Param("SingleId", SingleId) }
					, GetSingleStatsCompleted);
			}
			else if (MultiUserId > 0)
			{
				// get valid courses for user
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidCombined"
																			, new List<Param>() { new Param("MultiUserId", MultiUserId) }
																			, res => {

																				// Valid products are stored before the link query
																				// because that query's id list and the later filter
																				// both read this field.
																				l_UserValidProducts = DataManager.DataAccess.GetList<ValidProduct>(res);

																				CallParentChildCoursesAndMIRIVO(MultiUserId);
																		}
																	);
			}
		}
		private void CallParentChildCoursesAndMIRIVO(int muId)
		{
			// With no valid product list, links are not fetched and l_GroupedCourses keeps
			// whatever it held before.
			if (l_UserValidProducts != null)
			{
				// get the linked courses
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link"
																			, new List<Param>()
																			{
																				new Param("Id", null),
																				new Param("Generic_Configuration_Key_Id", 1488),
																				new Param("Object_Generic_Configuration_Table_Id", 42),
																				new Param("Link_Generic_Configuration_Table_Id", 42),
																				new Param("Object_Id_List", "IdList", l_UserValidProducts.Select(s => (object)s.ProductId).ToArray(), "Input")
																			}
																			, res_Links =>
																			{
																				// The multi-user stats query is made only after
																				// links are stored, so the grouping filter in
																				// GetMultiUserStatsCompleted sees this request's
																				// links.
																				l_GroupedCourses = DataManager.DataAccess.GetList<GenericLink>(res_Links);

																				// get multi user stats
																				DataManager.DataAccess.CallMIRIVO(DataManager.SessionId
																	, "CombinedMultiUserStatsQuery"
																	, new List<Param>() { new Param("MultiUserId", muId) }
																	, GetMultiUserStatsCompleted);
																			}
																			);
			}
			else
			{
				// get multi user stats
				DataManager.DataAccess.CallMIRIVO(DataManager.SessionId
					, "CombinedMultiUserStatsQuery"
					, new List<Param>() { new Param("MultiUserId", muId) }
					, GetMultiUserStatsCompleted);
			}
		}
		/// <summary>
		/// Maps each single-user result to a CourseStat without filtering; products missing from
		/// the cache just get empty colour and icon values.
		/// </summary>
		private void GetSingleStatsCompleted(IAsyncResult result)
		{
			try
			{
				var courseStats = DataManager.DataAccess.GetList<MIRIVOSingleUserStatsResult>(result);

				l_CourseStats = new List<CourseStat>();

				foreach (MIRIVOSingleUserStatsResult result_Course in courseStats)
				{
					var productsUsed = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == result_Course.ProductId);

					l_CourseStats.Add(new CourseStat()
					{
						ActionDate = HelperMethods.GetMirivoDateTime(result_Course.ActionDate),
						TotalAttempts = result_Course.Attempts,
						PagesComplete = result_Course.PageCount,
						PercentPagesComplete = result_Course.PercentPagesComplete,
						PercentQuestionsCorrect = result_Course.PercentQuestionsCorrect,
						TotalCorrect = result_Course.Correct,
						DaysSinceOnline = int.Parse(result_Course.DaysSinceOnline.ToString()),
						FirstTransaction = HelperMethods.GetMirivoDateTime(result_Course.FirstTransactionDate),
						MultiUserId = 0,
						ProductId = result_Course.ProductId,
						SingleId = result_Course.SingleId,
						LastQuestion = HelperMethods.GetMirivoDateTime(result_Course.LastQuestionDate),
						PassPercent = result_Course.PassPercent,
						Product = result_Course.Description,
						TotalQuestions = result_Course.TotalQuestions,
						TotalPages = result_Course.TotalPages,
						ProductColourHex = productsUsed != null ? productsUsed.Colour : "",
						ProductIconUrl = productsUsed != null ? productsUsed.IconUrl : "",
						CourseTime = result_Course.CourseTime,
						ExamTime = result_Course.ExamTime,
						CustomCourse = false
					});
				}

				DrawStats(l_CourseStats);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		/// <summary>
		/// Keeps a multi-user result only when three checks pass: it has a cached product, it is
		/// custom or in the valid product list, and it passes the link grouping test.
		/// </summary>
		private void GetMultiUserStatsCompleted(IAsyncResult result)
		{
			try
			{
				var courseStats = DataManager.DataAccess.GetList<MIRIVOMultiUserStatsResult>(result);

				l_CourseStats = new List<CourseStat>();

				if (courseStats != null && courseStats.Count > 0)
				{
					foreach (MIRIVOMultiUserStatsResult result_Course in courseStats)
					{
						ProductsUsed productsUsed = null;

						// Custom courses are matched on CustomCourseId and standard ones on
						// ProductId; both use the result's ProductId.
						if (result_Course.RecordType == "Custom")
							productsUsed = DataManager.l_ProductsUsed.FirstOrDefault(f => f.CustomCourseId == result_Course.ProductId);
						else
							productsUsed = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == result_Course.ProductId);

						if (productsUsed != null)
						{
							// Custom courses skip the valid-product check.
							if (result_Course.RecordType == "Custom" || (l_UserValidProducts != null && l_UserValidProducts.Any(a => a.ProductId == result_Course.ProductId)))
							{
								// A course is dropped when it appears only as a link target.
								// Example: with one link row Object_Id 5 and Link_Id 9, course 9
								// is hidden, course 5 is shown, and course 12 (in no link) is
								// shown.
								if (!l_GroupedCourses.Any(a => a.Link_Id == result_Course.ProductId)
								  || l_GroupedCourses.Any(a => a.Object_Id == result_Course.ProductId))
								{
									l_CourseStats.Add(new CourseStat()
									{
										ActionDate = HelperMethods.GetMirivoDateTime(result_Course.ActionDate),
										DaysSinceOnline = int.Parse(result_Course.DaysSinceOnline.ToString()),
										FirstTransaction = HelperMethods.GetMirivoDateTime(result_Course.FirstTransactionDate),
										LastQuestion = HelperMethods.GetMirivoDateTime(result_Course.LastQuestionDate),
										MultiUserId = result_Course.MultiUserId,
										PagesComplete = result_Course.PageCount,
										PassPercent = result_Course.PassPercent,
										PercentPagesComplete = result_Course.PercentPagesComplete,
										PercentQuestionsCorrect = result_Course.PercentQuestionsCorrect,
										Product = result_Course.Description,
										ProductId = result_Course.ProductId,
										SingleId = 0,
										TotalAttempts = result_Course.Attempts,
										TotalCorrect = result_Course.Correct,
										TotalPages = result_Course.TotalPages,
										TotalQuestions = result_Course.TotalQuestions,
										ProductColourHex = productsUsed != null ? productsUsed.Colour : "",
										ProductIconUrl = productsUsed != null ? productsUsed.IconUrl : "",
										CourseTime = result_Course.CourseTime,
										ExamTime = result_Course.ExamTime,
										CustomCourse = result_Course.RecordType == "Custom",
										CurrentStatus = result_Course.CurrentStatus
									});
								}
							}
						}
					}
				}

				// DrawStats runs even when nothing matched, so an empty list shows the "No Stats"
				// message.
				DrawStats(l_CourseStats);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// An empty byte array is stored as null so later checks can test for null alone; the image
		/// is set and flagged as loaded on the main thread.
		/// </summary>
		private void GetUserImageCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.MultiUser.RewardCardImage = DataManager.DataAccess.GetList<byte>(result, false).ToArray();

				if (DataManager.MultiUser.RewardCardImage.Length == 0)
					DataManager.MultiUser.RewardCardImage = null;

				if (DataManager.MultiUser.RewardCardImage != null)
				{
					Device.BeginInvokeOnMainThread(() => {
						img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(DataManager.MultiUser.RewardCardImage));
						b_ImageLoaded = true;
					});
				}
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Rebuilds all course rows on the main thread in product-name order; the list fades in
		/// from zero opacity once every row is added.
		/// </summary>
		private void DrawStats(List<CourseStat> StatsList)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (p_ParentPage is Stats)
				{
					var stats = (Stats)p_ParentPage;
					var indStats = stats.p_DescStats;
				}

				sl_Courses.Children.Clear();

				if (StatsList.Count > 0)
				{
					lbl_NoStatsMsg.IsVisible = false;
					sl_Courses.Opacity = 0;

					foreach (CourseStat cs in StatsList.OrderBy(o => o.Product))
					{
						Grid g_Stat = new Grid()
						{
							BackgroundColor = global::Xamarin.Forms.Color.White,
							HeightRequest = 50,
							Padding = 0,
							ColumnSpacing = 3,
						};

						// Row columns: 50 for the icon, auto for the name, 60 for the percent or
						// Reset button, 40 for the status icon.
						g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
						g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Auto) });
						g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
						g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

						g_Stat.Children.Add(new CachedImage
						{
							Source = HelperMethods.GetUrl(cs.ProductIconUrl),
							WidthRequest = 44,
							HeightRequest = 44,
							DownsampleWidth = 44,
							DownsampleHeight = 44,
							DownsampleToViewSize = true,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						});

						// A missing page percent counts as 0, but reaching the pass mark overrides
						// it. Example: 60% of pages with 85% correct against a pass of 80 shows
						// 100%.
						var percentComplete = cs.PercentPagesComplete.HasValue ? cs.PercentPagesComplete.Value : 0;

						if (cs.PercentQuestionsCorrect >= cs.PassPercent)
							percentComplete = 100;

						g_Stat.Children.Add(new FontLabel()
						{
							Text = cs.Product,
							FontFamily = DataManager.Options.TextFamilyBold,
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13,
							Margin = new Thickness(5, 0, 0, 0)
						}, 1, 0);

						Label percComplete = new Label()
						{
							Text = int.Parse(Math.Round(percentComplete, 0, MidpointRounding.AwayFromZero).ToString()).ToString() + "%",
							TextColor = DataManager.Options.DarkText,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13
						};

						Button btn_reset = new Button
						{
							ClassId = cs.ProductId.ToString(),
							Text = "Reset",
							BackgroundColor = global::Xamarin.Forms.Color.FromHex("F0F0F0"),
							FontFamily = DataManager.Options.TextFamilyBold,
							TextColor = DataManager.Options.DarkText,
							HorizontalOptions = LayoutOptions.StartAndExpand,
							VerticalOptions = LayoutOptions.Center,
							HeightRequest = 38,
							WidthRequest = 52,
							FontSize = (global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS ? 13 : 12)
						};

						// Reset replaces the percent only when a multi user is signed in, the row
						// belongs to someone else, and either status field reads Fail or Failed.
						if (DataManager.MultiUser != null
							&& cs.MultiUserId != DataManager.MultiUser.MultiUserId
							&& (new List<String>() { "Fail", "Failed" }.Contains(cs.CurrentStatus)
								|| new List<String>() { "Fail", "Failed" }.Contains(cs.CourseStatus)
								)
							)
						{
							g_Stat.Children.Add(btn_reset, 2, 0);
						}
						else
						{
							g_Stat.Children.Add(percComplete, 2, 0);
						}

						// The handler is attached even when the button is not placed in the row.
						btn_reset.Clicked += Btn_Reset_Clicked;

						var statusImage = new CachedImage { Source = null, WidthRequest = 25, HeightRequest = 25, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, DownsampleHeight = 25, DownsampleWidth = 25, DownsampleToViewSize = true };

						// Pass or Complete gets a tick and Fail or Failed a failed icon, checked
						// on either status field; any other status leaves the source null, so no
						// icon frame is added.
						if (new List<String>() { "Pass", "Complete" }.Contains(cs.CurrentStatus) || new List<String>() { "Pass", "Complete" }.Contains(cs.CourseStatus))
							statusImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
						else if (new List<String>() { "Fail", "Failed" }.Contains(cs.CurrentStatus) || new List<String>() { "Fail", "Failed" }.Contains(cs.CourseStatus))
							statusImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FailedCourseIcon.png");


						if (statusImage.Source != null)
						{
							var innerFrame = new Frame
							{
								HasShadow = false,
								BackgroundColor = DataManager.Options.Transparent,
								Content = statusImage,
								Padding = new Thickness(0, 0, 10, 0)
							};

							g_Stat.Children.Add(innerFrame, 3, 0);
						}

						sl_Courses.Children.Add(g_Stat);

						g_Stat.GestureRecognizers.Add(new TapGestureRecognizer
						{
							Command = new Command((x) =>
							{
								// Only one tap is handled at a time; a tap arriving while the flag
								// is 1 returns. The flag is cleared in finally once navigation has
								// been started.
								if (Interlocked.Exchange(ref _isBusy, 1) != 0)
									return;

								try
								{
									g_Stat.Opacity = 0.5;
									g_Stat.FadeTo(1, 250);

									// register activity - view indiv stat
									DataManager.RecordActivity(
											(int)Activity.Stats_Indiv,
											"Stats - Individual Stats - Selected " + (cs.CustomCourse ? "CustomCourseId:" + cs.ProductId.ToString() : "ProductId:" + cs.ProductId.ToString())
											);

									// The heading name label's text is passed to the detail page.
									Navigation.PushAsync(new StatsIndividualDetail(DataManager, cs, lbl_Name.Text));
								}
								finally
								{
									Interlocked.Exchange(ref _isBusy, 0);
								}
							})
						});

					} //End of Loop

					sl_Courses.FadeTo(1);
					RunLoaders(false);
				}
				else
				{
					lbl_NoStatsMsg.IsVisible = true;

					// The spinners are stopped only while the label still holds its "No Stats"
					// text.
					if (lbl_NoStatsMsg.Text == "No Stats")
						RunLoaders(false);
				}
			});
		}

		/// <summary>
		/// The button's ClassId holds the course ProductId as text, which links it back to the
		/// cached product and to the matching row in l_CourseStats.
		/// </summary>
		private void Btn_Reset_Clicked(object sender, EventArgs e)
		{
			Button btn_Sender = (Button)sender;

			// A product with a SCORM launch URL is reset through ScormCourseReset; other rows use
			// the custom or standard failed-course reset, both called with a fail threshold of 10.
			var prodUsed = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId.ToString() == btn_Sender.ClassId && f.ScormLaunchUrl != null);

			var courseStat = l_CourseStats.FirstOrDefault(f => f.ProductId.ToString() == btn_Sender.ClassId);

			RunLoaders(true);
			// The clicked button stays disabled after the reset; only a reload that rebuilds the
			// rows brings back an active button.
			btn_Sender.IsEnabled = false;

			if (prodUsed != null)
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ScormCourseReset", new List<Param>
				{
					new Param("MultiUserId", courseStat.MultiUserId),
					new Param("ProductId", courseStat.ProductId),
					new Param("CreateId", DataManager.MultiUser.MultiUserId)
				}, CourseResetCompleted);
			}
			else if (courseStat.CustomCourse)
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Reset_Failed_Custom_Course", new List<Param>
				{
					new Param("MultiUserId", courseStat.MultiUserId),
					new Param("CustomCourseId", courseStat.ProductId),
					new Param("Fail_Threshold", 10)
				}, CourseResetCompleted);
			}
			else
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Reset_Failed_Course", new List<Param>
				{
					new Param("MultiUserId", courseStat.MultiUserId),
					new Param("ProductId", courseStat.ProductId),
					new Param("Fail_Threshold", 10)
				}, CourseResetCompleted);
			}
		}

		/// <summary>
		/// Every reset goes through this callback, which shows the success alert and stops the
		/// spinners on the main thread without reading the result.
		/// </summary>
		private void CourseResetCompleted(IAsyncResult result)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
					RunLoaders(false);
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		#endregion
	}
}

/*
 * Shows a paged activity feed loaded through stored-procedure calls, marks entries as seen as they
 * scroll into view, and opens an entry's target when it is tapped. While it loads, a spinner is
 * shown. GetActivity then pulls every 50-row page of the feed into the shared DataManager list,
 * and DrawItems renders it in 20-entry slices under date headers. Scrolling to the last row draws
 * the next slice. Pull-to-refresh re-fetches page 1, merges it ahead of the older events and
 * redraws every slice drawn so far. Seen ids collect in l_MarkAsSeen, and a one-second timer sends
 * them once the queue stops growing between ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Bravatec.Xamarin.Shell
{
	public class ActivityCenter : MenuContainerPage
	{
		ListView lv_List;
		DataManager dm;
		/// <summary>
		/// Rows bound to the list: date-header items and entry items, in drawn order. It is
		/// recreated empty on each full load or refresh, and later slices append to it.
		/// </summary>
		List<ActivityListItem> l_Activity = new List<ActivityListItem>();
		Color c_DarkBlue = Color.FromHex("00003f");
		/// <summary>
		/// Size of l_MarkAsSeen at the previous timer tick. Ids are sent only when the size is
		/// unchanged for a full tick, so a burst of scrolling is batched into one call.
		/// </summary>
		int i_SeenCount = 0;
		List<IdObj> l_MarkAsSeen = new List<IdObj>();
		/// <summary>
		/// Kept so the detail view's Back button can restore it as Content with the list state
		/// intact.
		/// </summary>
		Frame g_Page;
		private ILoadingOverlayControl _overlayController;
		/// <summary>
		/// Index of the last 20-entry slice drawn. i_Take is the drawing slice size and is
		/// independent of the 50-row fetch page size.
		/// </summary>
		int i_Skip = 0;
		int i_Take = 20;

		public ILoadingOverlayControl OverlayController
		{
			get
			{
				// Resolved lazily and cached in the field. If no implementation is registered, the
				// field stays null and each access queries DependencyService again.
				return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
			}
		}

		public ActivityCenter(DataManager data) : base(false)
		{
			dm = data;
			Title = "Activity";
			BackgroundColor = data.Options.PageBackground;
			NavigationPage.SetHasBackButton(this, dm.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, dm.Options.ShowNavBarMenu);

			g_Page = new Frame()
			{
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 0,
				Padding = new Thickness(0, 10, 0, 5),
				BackgroundColor = Color.White
			};

			lv_List = new ListView(ListViewCachingStrategy.RecycleElement) 
			{
				HasUnevenRows = true, 
				BackgroundColor = Color.Transparent, 
				SeparatorVisibility = SeparatorVisibility.None, 
				IsPullToRefreshEnabled = true
			};
			lv_List.ItemTemplate = new DataTemplate(typeof(ListViewActivityCenter));
			lv_List.ItemTapped += Lv_List_ItemTapped;
			lv_List.ItemAppearing += Lv_List_ItemAppearing;
			// Refresh fetches only page 1 and redraws only when it holds at least one id not
			// already in dm.l_ActivityEvents; otherwise it just stops the refresh indicator.
			lv_List.RefreshCommand = new Command(() => 
			{
				lv_List.IsRefreshing = true;
				dm.DataAccess.CallProcedure(dm.SessionId, "[ActivityCentre].Get_Feed", new List<Param>()
				{
					new Param("User_Id", (dm.MultiUser != null == true) ? (dm.MultiUser as MultiUser).MultiUserId : dm.SingleUser.SingleId),
					new Param("User_Type_Id", (dm.MultiUser != null == true) ? 2 : 29),
					new Param("Page",1),
					new Param("Page_Size",50)
				}, res =>
				{
					var l_NewActivityEvents = dm.DataAccess.GetDataSet<ActivityView>(res);
					var l_Ids = dm.l_ActivityEvents.Select(s => s.Id).ToList();
					var l_DifferentActivityEvents = l_NewActivityEvents.Where(w => !l_Ids.Contains(w.Id)).ToList();
					Device.BeginInvokeOnMainThread(() => 
					{
						if (l_DifferentActivityEvents.Count > 0)
						{ 
							var l_NewIds = l_NewActivityEvents.Select(s => s.Id).ToList();
							// New rows go first, then old rows whose ids the new page does not
							// repeat, so refreshed copies replace stale ones. For example,
							// existing [5,4,3] and fetched [6,5,0] give [6,5,4,3]; the Id 0 row is
							// excluded here.
							dm.l_ActivityEvents = l_NewActivityEvents.Where(w => w.Id != 0).Concat(dm.l_ActivityEvents.Where(w => w.Id != 0 && !l_NewIds.Contains(w.Id))).ToList();
							// The Id 0 row carries the summary counts, such as Unseen_Count,
							// rather than an activity entry.
							dm.av_SummaryCount = l_NewActivityEvents.LastOrDefault(l => l.Id == 0);
							l_Activity = new List<ActivityListItem>();
							// Redraws slices 0 through i_Skip so the list keeps its scrolled
							// depth. With i_Skip 2, three DrawItems calls rebuild 60 entries, and
							// they run in posting order on the main thread.
							for (int k = 0; k <= i_Skip; k++)
							{
								DrawItems(k);
							}
							lv_List.IsRefreshing = false;
						}
						else
						{
							lv_List.IsRefreshing = false;
						}
					});
				});
			});

			// Placeholder until the first DrawItems swaps lv_List in as the frame content.
			g_Page.Content = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Color = dm.Options.AlternativeColorTextDarkBG,
				Margin = 50
			};

			Content = g_Page;
			GetActivity(1);
			// Returning true keeps the timer repeating. For example, if tick 1 sees 3 queued ids
			// against a saved 0, it only records 3; if tick 2 still sees 3, it sends them. An
			// empty queue is never sent.
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				if (l_MarkAsSeen.Count == 0 || i_SeenCount != l_MarkAsSeen.Count)
				{
					i_SeenCount = l_MarkAsSeen.Count;
					return true;	
				}
				CallMarkAsSeenProcedure();
				return true;	
			});
		}

		void Lv_List_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			if (e.Item is ActivityView)
			{
				var av = e.Item as ActivityView;
				// Only unseen real entries are queued. Setting Seen to 1 on both the row and the
				// shared list stops a row that reappears from being queued twice, and Unseen_Count
				// is decremented but not below zero.
				if (av.Seen == 0 && av.Id > 0)
				{
					l_MarkAsSeen.Add(new IdObj { Id = av.Id });
					av.Seen = 1;
					dm.l_ActivityEvents.LastOrDefault(l => l.Id == av.Id).Seen = 1;
					if (dm.av_SummaryCount.Unseen_Count > 0)
					{
						dm.av_SummaryCount.Unseen_Count -= 1;
					}
				}
				// Infinite scroll: when the last row appears, i_Skip advances, and the next slice
				// is drawn only if the rows with a non-zero Id already fill every earlier slice.
				// For example, 20 entries drawn and i_Skip now 1 gives an expected 20, so slice 1
				// is drawn; with only 12 entries, nothing is drawn.
				if (l_Activity.Last() == av)
				{
					i_Skip += 1;
					var i_Expected = i_Skip * i_Take;
					if (l_Activity.Count(c => c.Id != 0) >= i_Expected)
					{
						DrawItems(i_Skip);
					}
				}
			}
		}

		void CallMarkAsSeenProcedure()
		{
			// Recomputed from the shared list, which already holds the locally set Seen values, so
			// the bubble clears before the server replies.
			dm.b_ShowActivityBubble = dm.l_ActivityEvents.Any(a => a.Id != 0 && a.Seen == 0);
			dm.DataAccess.CallProcedure(dm.SessionId, "[ActivityCentre].Mark_As_Seen", new List<Param>()
			{
				new Param("User_Id", (dm.MultiUser != null == true) ? (dm.MultiUser as MultiUser).MultiUserId : dm.SingleUser.SingleId),
				new Param("User_Type_Id", (dm.MultiUser != null == true) ? 2 : 29),
				new Param("IdList","idlist",l_MarkAsSeen.Select(s => (object)s.Id).ToArray(),"Input")
			}, res_Seen =>
			{
				dm.DataAccess.GetObject<StringResult>(res_Seen);
				// Clearing the queue and zeroing i_SeenCount makes the timer wait for newly seen
				// ids before calling again.
				l_MarkAsSeen = new List<IdObj>();
				i_SeenCount = 0;
			});
		}

		/// <summary>
		/// Loads the feed page by page, calling itself from the response callback. Page 1 replaces
		/// the shared list and later pages append to it. Loading continues while a page returns
		/// exactly 50 rows with a non-zero Id. For example, 120 events take pages of 50, 50 and 20,
		/// and then the current slice is drawn.
		/// </summary>
		private void GetActivity(int i_Page)
		{
			l_Activity = new List<ActivityListItem>();
			dm.DataAccess.CallProcedure(dm.SessionId, "[ActivityCentre].Get_Feed", new List<Param>()
			{
				new Param("User_Id", (dm.MultiUser != null == true) ? (dm.MultiUser as MultiUser).MultiUserId : dm.SingleUser.SingleId),
				new Param("User_Type_Id", (dm.MultiUser != null == true) ? 2 : 29),
				new Param("Page",i_Page),
				new Param("Page_Size",50)
			}, res =>
			{
				var l_NewActivityEvents = dm.DataAccess.GetDataSet<ActivityView>(res);
				if (i_Page == 1)
				{
					dm.l_ActivityEvents = l_NewActivityEvents.ToList();
				}
				else
				{
					dm.l_ActivityEvents.AddRange(l_NewActivityEvents.ToList());
				}
				if (l_NewActivityEvents.Count(c => c.Id != 0) == 50)
				{
					i_Page++;
					GetActivity(i_Page);
				}
				else
				{
					i_Page = 1;
					DrawItems(i_Skip);
				}
			});
		}

		void DrawItems(int iSkip)
		{
			// Runs on the main thread because it replaces page content and rebinds the ListView.
			Device.BeginInvokeOnMainThread(() => 
			{
				g_Page.Content = lv_List;
				// ItemsSource is cleared and then reassigned to the same list so the ListView
				// picks up rows added to a plain List.
				lv_List.ItemsSource = null;
				// Only rows with non-null Text are drawn. The slice skips iSkip*20 rows and takes
				// 20, so iSkip 1 draws entries 20 to 39.
				foreach (var av in dm.l_ActivityEvents.Where(w => w.Text != null).Skip(iSkip * i_Take).Take(i_Take))
				{
					// A date header is added only when l_Activity has no header for that calendar
					// date, so entries from one day share a single header across slices.
					if (!l_Activity.Any(a => a.ShowDate && a.UTC_Create_Date.Date == av.UTC_Create_Date.Date))
					{
						var lviListItem = new ActivityListItem()
						{
							UTC_Create_Date = av.UTC_Create_Date,
							ShowDate = true,
							ShowDefault = false,
							FontFamily = dm.Options.TextFamilyBold,
							dataM = dm
						};
						// The first header sits flush at the top, and later headers get 20 units
						// of top spacing to separate days.
						if (l_Activity.Count > 0)
						{
							lviListItem.DayDateMargin = new Thickness(15, 20, 0, 0);
						}
						l_Activity.Add(lviListItem);
					}
					// Skips entries whose Id is already drawn, which matters when a refresh
					// redraws several slices.
					if (!l_Activity.Any(a => a.Id == av.Id))
					{
						var lviListItem = new ActivityListItem()
						{
							UTC_Create_Date = av.UTC_Create_Date,
							Detail = "<body style=\"font-family:Segoe UI,SegoeUI,Helvetica Neue,Helvetica,Arial,sans-serif;\">" + av.Detail + "</body>",
							FontFamilyTitle = dm.Options.TextFamilyBold,
							TitleText = av.Text,
							TitleTextColor = c_DarkBlue,
							ShowDefault = true,
							ShowDate = false,
							Id = av.Id,
							Seen = av.Seen,
							Acknowledged = av.Acknowledged,
							Action = av.Action,
							DayDateMargin = 0,
							dataM = dm
						};
						// Paths ending in .svg, matched case-insensitively, use the FFImageLoading
						// SVG source and its display flag; any other path uses the ordinary image
						// source.
						if (av.Path.ToLower().EndsWith(".svg"))
						{
							lviListItem.imgIcon = FFImageLoading.Svg.Forms.SvgImageSource.FromUri(new Uri(av.Path));
							lviListItem.ShowDefaultSVG = true;
						}
						else
						{
							lviListItem.imgCachedIcon = ImageSource.FromUri(new Uri(av.Path));
							lviListItem.ShowDefaultCached = true;
						}
						l_Activity.Add(lviListItem);
					}
				}
				lv_List.ItemsSource = l_Activity;
			});
		}

		void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var lv = (ListView)sender;
			// Clears the selection so the same row can be tapped again.
			lv.SelectedItem = null;

			if (e.Item is ActivityView)
			{
				var av = e.Item as ActivityView;
				var a = l_Activity.FirstOrDefault(t => t.Id == av.Id);
				// Marked acknowledged locally before the call, so repeat taps do not resend it.
				if (av.Acknowledged != 1)
				{
					av.Acknowledged = 1;
					OnPropertyChanged("Acknowledged");
					dm.DataAccess.CallProcedure(dm.SessionId, "[ActivityCentre].Mark_As_Acknowledged", new List<Param>()
					{
						new Param("User_Id", (dm.MultiUser != null == true) ? (dm.MultiUser as MultiUser).MultiUserId : dm.SingleUser.SingleId),
						new Param("User_Type_Id", (dm.MultiUser != null == true) ? 2 : 29),
						new Param("IdList","idlist",new long[] { av.Id },"Input")
					}, res =>
					{
						dm.DataAccess.GetObject<StringResult>(res);
					});
				}
				if (!String.IsNullOrWhiteSpace(av.Action))
				{
					// Action is JSON whose Type_Id picks the destination and whose Id selects the
					// record within it.
					var l_Action = JsonConvert.DeserializeObject<JSONActions>(av.Action);
					// The overlay is shown only if it is not already visible. Each branch hides it
					// when its work ends, inside the callback for branches that fetch data first.
					if (OverlayController != null && !OverlayController.IsOverlayVisible())
					{
						OverlayController.ShowOverlay();
						OverlayController.ChangeOverlayText("Please wait...");
					}
					switch (l_Action.Type_Id)
					{
						case 42:
						case 86:
							// Products are fetched once, filtered to active ones and cached on dm
							// before the course is opened.
							if (dm.l_ProductsUsed.Count == 0)
							{
								dm.DataAccess.GetData("GetProductsUsed", new List<Param>()
								{
									new Param("Session",dm.SessionId)
								}, resProducts =>
								{
									dm.l_ProductsUsed = dm.DataAccess.GetList<ProductsUsed>(resProducts);
									dm.l_ProductsUsed = dm.l_ProductsUsed.Where(w => w.Active).ToList();
									Device.BeginInvokeOnMainThread(() => 
									{
										GoToCourse(l_Action);
										OverlayController.HideOverlay();
									});
								});
							}
							else
							{
								GoToCourse(l_Action);
								OverlayController.HideOverlay();
							}
							break;
						case 14:
							Navigation.PushAsync(new AuthorisationsPage(dm, 0));
							OverlayController.HideOverlay();
							break;
						case 15:
							// A Bookshelf instance is created to call DecipherResourceType on the
							// resource whose ResourceId matches the action Id. Resources are
							// fetched only when dm's list is empty, and the fetched list is not
							// stored back.
							Bookshelf bookshelf = new Bookshelf(dm, 0);
							if (dm.l_Resources.Count == 0)
							{
								dm.DataAccess.CallProcedure(dm.SessionId, "sp_MultiUsers_Resources", new List<Param>()
								{
									new Param("MultiUserId",(dm.MultiUser as MultiUser)?.MultiUserId),
									new Param("ResourceId", null),
									new Param("Active",1)
								}, ar =>
								{
									var l_Found = dm.DataAccess.GetList<Resources>(ar);
									var rr = l_Found.Where(t => t.ResourceId == l_Action.Id).FirstOrDefault();
									if (rr != null)
									{
										Device.BeginInvokeOnMainThread(() => 
										{
											bookshelf.DecipherResourceType(rr);
										});
									}
									OverlayController.HideOverlay();
								});
							}
							else
							{
								var rr = dm.l_Resources.Where(t => t.ResourceId == l_Action.Id).FirstOrDefault();
								if (rr != null)
								{
									bookshelf.DecipherResourceType(rr);
								}
								OverlayController.HideOverlay();
							}
							break;
						case 19:
							dm.DataAccess.GetData("GetAzureNews", new List<Param>()
							{
								new Param("Session",dm.SessionId)
							}, res =>
							{
								// The news list is fetched and searched for the matching NewsId;
								// when nothing matches, only the overlay is hidden.
								var n = dm.DataAccess.GetList<NewsWithReadFlag>(res, false).FirstOrDefault(f => f.NewsId == l_Action.Id);
								if (n != null)
								{
									HelperMethods.OpenNewsItem(dm, n);
								}
								OverlayController.HideOverlay();
							});
							break;
						case 31:
							dm.DataAccess.CallProcedure(dm.SessionId, "GetAppraisalAssignViewByAppraisalId", new List<Param>()
							{
								new Param("MultiUserId",(dm.MultiUser as MultiUser)?.MultiUserId),
								new Param("AppraisalId",389),
								new Param("Exclude",1),
								new Param("HtmlIntro",true),
							}, resAppraisals =>
							{
								var a1 = dm.DataAccess.GetList<AppraisalAssignView>(resAppraisals).LastOrDefault(l => l.AppraisalAssignId == l_Action.Id);
								Device.BeginInvokeOnMainThread(() => 
								{
									if (a1 != null)
									{
										Navigation.PushAsync(new AppraisalsContent(dm, a1.EmployeeMultiUserId, "Employee", a1));
									}
									OverlayController.HideOverlay();
								});
							});
							break;
						case 44:
							Navigation.PushAsync(new AuthorisationsPage(dm, l_Action.Id));
							OverlayController.HideOverlay();
							break;
						case 54:
							Navigation.PushAsync(new AppraisalsPage(dm));
							OverlayController.HideOverlay();
							break;
						case 75:
							Navigation.PushAsync(new Surveys(dm, false));
							OverlayController.HideOverlay();
							break;
						case 76:
							Navigation.PushAsync(new AuthorisationsPage(dm, l_Action.Id));
							OverlayController.HideOverlay();
							break;
						case 80:
							dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyStatus", new List<Param>()
							{
								new Param("Exclude_DisplayType","IdList",new int[]{21,22,27},"Input"),
								new Param("MultiUserId",(dm.MultiUser as MultiUser)?.MultiUserId)
							}, surveystatus =>
							{
								var thesurvey = dm.DataAccess.GetList<SurveyList>(surveystatus).LastOrDefault(l => l.SurveyAssignId == l_Action.Id);
								Device.BeginInvokeOnMainThread(() => 
								{
									if (thesurvey != null)
									{
										// A complete survey, or a submitted one whose Display_Type
										// is not 20, opens its summary. Any other status opens the
										// survey info page.
										if (thesurvey.Status == "Complete" || (thesurvey.Status == "Submitted" && thesurvey.Display_Type != 20))
										{
											Navigation.PushAsync(new SurveySummary(dm, thesurvey));
											OverlayController.HideOverlay();
											return;
										}
										else
										{
											var surveys = new Surveys(dm, false);
											Navigation.PushAsync(new SurveyInfo(dm, surveys, thesurvey));
										}
									}
									OverlayController.HideOverlay();
								});
							});
							break;
						case 90:
							Navigation.PushAsync(new Bookshelf(dm, l_Action.Id));
							OverlayController.HideOverlay();
							break;
						// An unrecognised Type_Id falls back to the plain detail view.
						default:
							OverlayController.HideOverlay();
							ShowDetailFrame(av);
							break;
					}
				}
				else
				{
					ShowDetailFrame(av);
				}
			}
		}

		/// <summary>
		/// Swaps the page Content for a two-row grid holding the HTML detail, sized to 75% of the
		/// main page height, above a 45-unit row for the Back button. Back restores g_Page, so the
		/// list is not rebuilt.
		/// </summary>
		void ShowDetailFrame(ActivityView av)
		{
			var grdContainer = new Grid();
			grdContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grdContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
			grdContainer.Children.Add(new HtmlView()
			{
				TextColor = Color.Black,
				FontFamily = dm.Options.TextFamily,
				FontSize = 18,
				BackgroundColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = Application.Current.MainPage.Height * 0.75,
				Margin = new Thickness(20, 5),
				VerticalOptions = LayoutOptions.Start,
				Text = av.Detail.ConvertUnicode()
			});
			var sbReviewResultBack = new Button
			{
				CornerRadius = 5,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                Margin = new Thickness(20, 2, 20, 0),
				TextColor = dm.Options.ButtonText,
				BackgroundColor = dm.Options.Primary,
                FontFamily = dm.Options.TextFamily,
				FontSize = 15,
				HeightRequest = 40,
				Text = "Back"
			};
			grdContainer.Children.Add(sbReviewResultBack, 0, 1);
			sbReviewResultBack.Clicked += (sender2, e2) => 
			{
				Content = g_Page;
			};
			var frDetailFrame = new Frame
			{
				Margin = 10,
				Padding = 5,
				CornerRadius = 5,
				BackgroundColor = Color.White,
				BorderColor = Color.LightGray,
				HasShadow = false,
				Content = grdContainer
			};
			Content = frDetailFrame;
		}

		/// <summary>
		/// For Type_Id 42 the action Id is passed as a product id; otherwise it is passed as a
		/// custom course id. The last argument is true only when a matching product has a non-blank
		/// ScormLaunchUrl.
		/// </summary>
		void GoToCourse(JSONActions l)
		{
			var c = new Courses(dm, null);
			ProductsUsed pu = null;
			if (l.Type_Id == 42)
			{
				pu = dm.l_ProductsUsed.FirstOrDefault(f => f.ProductId == l.Id);
				c.CheckConnectionBeforeLaunch(l.Id, 0, "", pu != null && !String.IsNullOrWhiteSpace(pu.ScormLaunchUrl));
			}
			else
			{
				pu = dm.l_ProductsUsed.FirstOrDefault(f => f.CustomCourseId == l.Id);
				c.CheckConnectionBeforeLaunch(0, l.Id, "", pu != null && !String.IsNullOrWhiteSpace(pu.ScormLaunchUrl));
			}
		}
	}
}

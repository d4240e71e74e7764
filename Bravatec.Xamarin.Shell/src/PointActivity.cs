/*
 * Shows a feed of point entries for every active user at the current user's site, newest first,
 * loaded 30 rows at a time. The constructor builds the header and list, then
 * GetEveryonePointsTotal fetches the user list. CallSpecificLeaguePointsWithMuIds then asks for
 * one user's points, and ReturnAllPoints stores them and asks for the next, so the requests run
 * one after another. When the queue in l_AllNamesToRemove is empty, DrawActivityList turns the
 * gathered l_AllPoints into rows in l_Everyones. Lv_PointActivity_ItemAppearing draws the next 30
 * when the last row shows, and after each page GetAllProfilePics swaps placeholder pictures for
 * stored ones.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class PointActivity:MenuContainerPage
	{
		/// <summary>
		/// Spinner shown over the list area until the first page is drawn or loading fails; it
		/// starts running and visible.
		/// </summary>
		private ActivityIndicator ai_Loader = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsRunning = true, IsVisible = true};
		private ListView lv_PointActivity = new ListView();
		private DataManager dataManager;
		private Options Options;
		private PointsHub PointData;
		/// <summary>
		/// Rows bound to the list; pages are appended here, so earlier pages stay in place when
		/// more are drawn.
		/// </summary>
		private ObservableCollection<Points> l_Everyones = new ObservableCollection<Points>();
		private List<GenericLeaguePointTable> l_Points = new List<GenericLeaguePointTable>();

		/// <summary>
		/// Active users at the site after filtering; used to turn a point's MultiUserId into a
		/// display name.
		/// </summary>
		private List<MultiUser> l_AllNames = new List<MultiUser> ();
		/// <summary>
		/// Work queue of users whose points are still to be fetched; the head element is the user
		/// of the request in flight and is removed when its reply arrives.
		/// </summary>
		private List<MultiUser> l_AllNamesToRemove = new List<MultiUser>();
		/// <summary>
		/// Every point entry fetched so far for all users, in arrival order; DrawActivityList sorts
		/// it by date before paging.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.GenericLeaguePointTable> l_AllPoints = new List<Bravatec.Xamarin.Forms.GenericLeaguePointTable> ();

		public PointActivity(DataManager dm, Options options, PointsHub pointdata):base(false)
		{
			dataManager = dm;
			ai_Loader.Color = dm.Options.ActivityIndicatorColor;
			Options = options as Options;
			PointData = pointdata;
			// Without a site there is no title lookup and no data load; the title falls back to
			// "Activity".
			if (dm.MultiUser.SiteId != null)
			{
                Site_View s_CurrentSite = null;
                // Uses the cached site list when it has entries; if none match the site id the
                // title stays plain "Activity".
                if (dm.l_Sites.Count > 0)
                {
                    s_CurrentSite = dm.l_Sites.FirstOrDefault(f => f.SiteId == dm.MultiUser.SiteId);
                    Title = "Activity" + (s_CurrentSite != null ? " at " + s_CurrentSite.SiteName : "");                    
                }
                else
                {                                      
                    // No cached sites, so the site name comes from the user summary; the title is
                    // set later on the main thread when the reply arrives.
                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersSummary", new List<Param> {
                    new Param("MultiId", dm.MultiUser.MultiId),
                    new Param("SiteId", dm.MultiUser.SiteId),
                    new Param("Active",1),
                    new Param("MultiUserId",dm.MultiUser.MultiUserId)
                    },
                    res =>
                    {
                        var l_Summary = dm.DataAccess.GetList<MultiUserSummary>(res);
                        if (l_Summary.Count > 0)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                if (l_Summary[0].SiteName != null)
                                {
                                    Title = "Activity at " + l_Summary[0].SiteName;
                                }
                                else
                                {
                                    Title = "Activity";
                                }
                            });
                        }
                    });                    
                }				
			}
			else
			{
				Title = "Activity";
			}

			var grid = new Grid
			{
				RowSpacing = 0
			};
			// Row 0 is the 25-unit header, row 1 takes the rest of the height for the list and the
			// spinner.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			var header = new Grid
			{
				Margin = 0,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0
			};
            // Columns: a 10-unit left gap, Name taking the free width, Miles sized to its text,
            // and a fixed 45-unit Date column.
            header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(10, GridUnitType.Absolute)
            });
            header.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			header.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Auto)
			});
            header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(45, GridUnitType.Absolute)
            });
            

            header.Children.Add(new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Name",
				FontSize = 12

			}, 1, 0);

			header.Children.Add(new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Miles",
				FontSize = 12
			}, 2, 0);
            
			header.Children.Add(new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Date",
				FontSize = 12
			}, 3, 0);

			// Thin grey rule spanning all four header columns, pinned to the bottom of the header.
			header.Children.Add(new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                VerticalOptions=LayoutOptions.End,
				BackgroundColor = Color.FromRgb(201, 201, 201)
			},0,4,0,1);



			lv_PointActivity.ItemTemplate = new DataTemplate(typeof(Pages.PointActivityView));
			lv_PointActivity.BindingContext = l_Everyones;
			lv_PointActivity.SeparatorVisibility = SeparatorVisibility.None;
			lv_PointActivity.RowHeight = 60;
			// Opens the profile of the tapped row's user, then clears the selection after 250 ms
			// so the same row can be tapped again.
			lv_PointActivity.ItemSelected += (sender, e) =>
			{
				var points = e.SelectedItem as Points;
				if (points != null)
				{
					var parent = new Bravatec.Xamarin.Forms.MultiUserSummary() { MultiUserId = points.MuId, MultiId = dataManager.MultiUser.MultiId };
					Navigation.PushAsync(new PointProfile(dm, dm.Options, this, parent));
				}
				Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
				{
					((ListView)sender).SelectedItem = null;
					// Returning false stops the timer after one run.
					return false;
				});
			};
            lv_PointActivity.ItemAppearing += Lv_PointActivity_ItemAppearing;

			grid.Children.Add(header);
			grid.Children.Add(lv_PointActivity, 0, 1);
			// Added after the list in the same cell, so the spinner draws on top of it.
			grid.Children.Add(ai_Loader,0,1);

			if (dataManager.MultiUser.SiteId != null)
			{
				// Starts the asynchronous load; the page content is assigned before any of the
				// data arrives.
				GetEveryonePointsTotal();
			}
			else
			{
				DisplayAlert("Warning", "No Site Activity to display", "OK");
			}
			Content = grid;
		}
        /// <summary>
        /// Page size: how many point entries DrawActivityList adds per call.
        /// </summary>
        int i_Take = 30;
        /// <summary>
        /// Number of extra pages requested by scrolling; the next page starts at i_Refresh *
        /// i_Take.
        /// </summary>
        int i_Refresh = 0;

        ILoadingOverlayControl _overlayController;
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                // Resolved from the DependencyService on first use and cached; it can be null on a
                // platform without an implementation, so callers check it.
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        /// <summary>
        /// Shows the loading overlay, fetches the active users, and either starts the per-user
        /// point chain or goes straight to an empty draw.
        /// </summary>
        private void GetEveryonePointsTotal()
        {
            if (OverlayController != null && !OverlayController.IsOverlayVisible())
            {
                OverlayController.ShowOverlay();
                OverlayController.ChangeOverlayText("Retrieving Activity Data. Please wait...");
            }

            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUsers", new List<Param> {
                    new Param("MultiId", dataManager.MultiUser.MultiId),new Param("Active",1), new Param("SiteId", dataManager.MultiUser.SiteId)
                },ar =>
                {
                    l_AllNames = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.MultiUser>(ar);
                    // Drops users named "Virtual" and users with that one position id, keeping
                    // users whose PositionId is null.
                    l_AllNames = l_AllNames.Where(w => w.Firstname != "Virtual" && (w.PositionId == null || w.PositionId.Value != 346)).ToList();
                    // Copies the list so the queue can be consumed without losing the names needed
                    // later for display.
                    l_AllNamesToRemove = l_AllNames.ToList();
                    if (l_AllNamesToRemove.Count > 0)
                    {
                        CallSpecificLeaguePointsWithMuIds(l_AllNamesToRemove);
                    }
                    else
                    {
                        DrawActivityList(0);
                    }
                });    
        }


        /// <summary>
        /// Requests the points of the user at the head of l_AllNamesToRemove only; the id array
        /// always has one element because l_MuIds holds a single entry.
        /// </summary>
        void CallSpecificLeaguePointsWithMuIds(List<MultiUser> l_Names)
        {
            var l_MuIds = new List<int> { 0 }; //not ajusted for multiUser

            var l_Ids = new Bravatec.Xamarin.Forms.Object_Type_Id[l_MuIds.Count];
            for (int i = 0; i < l_MuIds.Count; i++)
            {
                l_Ids[i] = new Bravatec.Xamarin.Forms.Object_Type_Id
                {
                    __type = "Object_Type_Id:#BravatecMobileDataAccess",
                    Object_Id = l_AllNamesToRemove[i].MultiUserId,
                    Type_Id = 2
                };
            }            

            // Integer arithmetic before the assignment to double, so the result is truncated. With
            // 9 users and 7 still queued: 700 / 9 = 77, then 100 - 77 = 23%.
            double d_PercentageComplete = (l_AllNamesToRemove.Count * 100) / l_AllNames.Count;
            d_PercentageComplete = 100 - d_PercentageComplete;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (OverlayController != null && OverlayController.IsOverlayVisible())
                {
                    OverlayController.ChangeOverlayText("Retrieving Activity Data. " + d_PercentageComplete + "%");
                }
            });

            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point", new List<Param> {
                    new Param("Id", null),
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Parent_Id", null),
                    new Param("Generic_Configuration_Table_Id",null),
                    new Param("Earner","Object_Type_Id_List", l_Ids, "Input"),
                    new Param("Include_Parent_Information", true)
                },ReturnAllPoints);
        }

        /// <summary>
        /// Callback for one user's points. It tags each entry with the head user's id, moves on to
        /// the next user, and draws once the queue is empty.
        /// </summary>
        void ReturnAllPoints(IAsyncResult result)
        {
            try
            {
                var l_Points = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GenericLeaguePointTable>(result);
                foreach (var point in l_Points)
                {
                    //Hack for Multiuser
                    point.MultiUserId = l_AllNamesToRemove[0].MultiUserId;
                }
                l_AllPoints.AddRange(l_Points);
                // Removing only after the entries are tagged keeps the head pointing at the user
                // the reply was for.
                l_AllNamesToRemove.RemoveAt(0);

                if (l_AllNamesToRemove.Count > 0)
                {
                    CallSpecificLeaguePointsWithMuIds(l_AllNamesToRemove);
                }
                else
                {
                    DrawActivityList(0);                    
                }
            }
            catch (Exception e)
            {
                var yu = e.ToString();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                    ai_Loader.IsVisible = false;
                    ai_Loader.IsRunning = false;
                    DisplayAlert("Warning", "Unable to retrieve Activity Data", "OK");
                });
            }
        }

        /// <summary>
        /// Appends up to i_Take rows from l_AllPoints, newest first, starting at i_Skip. It then
        /// refreshes the list and requests profile picture ids for the rows.
        /// </summary>
        void DrawActivityList(int i_Skip)
        {
            if (l_AllPoints.Count > 0)
            {
                // The sort runs on every call, so i_Skip indexes into the same date order each
                // time.
                foreach (var o in l_AllPoints.OrderByDescending(o => o.Create_Date).Skip(i_Skip).Take(i_Take))
                {
                      var s_UserName = "";
                      var i_MultiUserId = 0;
                      // Entries whose user is not in l_AllNames get an empty name and MuId 0.
                      var l_User = l_AllNames.FirstOrDefault(f => f.MultiUserId == o.MultiUserId);
                      if (l_User != null)
                      {
                          s_UserName = l_User.Firstname + " " + l_User.Surname;
                          i_MultiUserId = l_User.MultiUserId;
                      }

                    // Builds a two-line date such as "Mon 05" over "Jan".
                    var s_Date = o.Create_Date.ToString("ddd");
                    s_Date = s_Date + " " + o.Create_Date.ToString("dd");
                    s_Date = s_Date + "\n" + o.Create_Date.ToString("MMM");

                    var s_Action = "Other";
                    // Notes takes priority over Parent_Information, and "Other" is used when both
                    // are null.
                    if (o.Notes != null)
                    {
                        s_Action = o.Notes;
                        if (s_Action.Contains(";"))
                        {
                            var j = 0;
                            // A leading positive number before the first ";" is stripped:
                            // "12;Walked" becomes "Walked", while "0;Walked" or "abc;Walked" stay
                            // whole.
                            int.TryParse(s_Action.Substring(0, (s_Action.IndexOf(";"))), out j);
                            if (j > 0)
                            {
                                s_Action = s_Action.Substring(s_Action.IndexOf(";") + 1);
                            }
                        }
                    }
                    else if (o.Parent_Information != null)
                    {
                        s_Action = o.Parent_Information;
                        if (s_Action.Contains(";"))
                        {
                            var i = 0;
                            int.TryParse(s_Action.Substring(0, (s_Action.IndexOf(";"))), out i);
                            if (i > 0)
                            {
                                s_Action = s_Action.Substring(s_Action.IndexOf(";") + 1);
                            }
                        }
                    }      
                    
                    s_Action = s_Action.Replace("(calculated from start date)", "");
                    // Long action texts (over 40 characters after the strip) get a smaller font so
                    // they fit the 60-unit row.
                    l_Everyones.Add(new Points { MuId = i_MultiUserId, ParentId = o.Parent_Id, ProfilePic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"), UserName = s_UserName, PointValue = o.Value, PointAction = s_Action.Replace("(calculated from start date)",""), PointDate = s_Date, FontSize = s_Action.Length > 40 ? 12:14 });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                    ai_Loader.IsVisible = false;
                    ai_Loader.IsRunning = false;
                    // Setting null first makes the list rebind to the same collection instance.
                    lv_PointActivity.ItemsSource = null;
                    lv_PointActivity.ItemsSource = l_Everyones;                    
                });

                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param> {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id",2),
                    new Param("Generic_Configuration_Key_Id", 167), //activity feed profile pic
                    new Param("Parent_Id_List","idlist",l_Everyones.Select(s=>(object)s.MuId).ToArray(), "Input")
                },ar2 => {
                    var l_ProfileIds = dataManager.DataAccess.GetList<Generic_Configuration>(ar2);
                    // Keeps one configuration row per user, the last one returned in each group.
                    l_ProfileIds = l_ProfileIds.GroupBy(g => g.Parent_Id).Select(s => s.Last()).ToList();
                    
                    Device.BeginInvokeOnMainThread(() => { GetAllProfilePics(l_ProfileIds); });                    
                });                    
                return;
            }
            // No points at all: only the overlay and spinner are cleared, leaving an empty list.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (OverlayController != null && OverlayController.IsOverlayVisible())
                {
                    OverlayController.HideOverlay();
                }
                ai_Loader.IsVisible = false;
                ai_Loader.IsRunning = false;
            });
        }

        /// <summary>
        /// Paging trigger: when the last row in the list appears, draws the next page if any
        /// entries remain. With 75 entries the pages start at 30 and 60; at 90 nothing is drawn,
        /// though the counter still rises.
        /// </summary>
        void Lv_PointActivity_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {            

            var item = e.Item as Points;
            // ItemsSource is assigned only in DrawActivityList after rows exist, so this cast
            // expects it to be l_Everyones.
            var last = ((ObservableCollection<Points>)lv_PointActivity.ItemsSource).Cast<Points>().Last();
            if (item == last)
            {
                i_Refresh = i_Refresh + 1;
                var i_skip = (i_Refresh * i_Take);
                if (l_AllPoints.Count > i_skip)
                {
                    DrawActivityList(i_skip);
                }
            }
        }

        /// <summary>
        /// Turns each configuration id into a file name like "123.jpg" and asks the server for
        /// storage URLs in the "userprofilepics" container. Each returned URL is matched back to
        /// its configuration row by key.
        /// </summary>
        private void GetAllProfilePics(List<Bravatec.Xamarin.Forms.Generic_Configuration> l_ProfileIds)
        {
            if (l_ProfileIds.Count > 0)
            {
                var fileNames = new List<string>();
                foreach (var u in l_ProfileIds)
                {
                    fileNames.Add(u.Id + ".jpg");
                }
                dataManager.DataAccess.GetData("GetAzureStorageUrls", new List<Param> {
                        new Param("Session", dataManager.SessionId),
                        new Param("ContainerName", "userprofilepics"),
                        new Param("FileNames", fileNames.ToArray()),
                    },
                    resDoc =>
                    {
                        try {
                            var l_Docs = dataManager.DataAccess.GetList<KeyValueDatabaseObject>(resDoc);
                            foreach (var kvdo in l_Docs)
                            {
                                // Keys come back as file names, so ".jpg" is stripped to compare
                                // with the configuration id.
                                var gc_ProfileUser = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg", ""));
                                if (gc_ProfileUser != null)
                                {
                                    // A user can have several rows in the feed, so every row with
                                    // that MuId gets the picture.
                                    foreach (var o in l_Everyones.Where(f => f.MuId == gc_ProfileUser.Parent_Id).ToList())
                                    {
                                        o.ProfilePic = kvdo.Value;
                                    }
                                }

                            }
                        }
                        catch
                        {                            
                        }
                    });
            }            
        }

        /// <summary>
        /// One feed row. Only ProfilePic raises a change notification, so it can be updated after
        /// the row is shown; the other values are set once when the row is created.
        /// </summary>
        public class Points : Bravatec.Xamarin.Forms.NotifyChangedProperty
        {
            public int MuId { get; set; }
            public int ParentId { get; set; }
            private ImageSource _profilePic;
            public ImageSource ProfilePic { get { return _profilePic; } set { _profilePic = value;
                    OnPropertyChanged(nameof(ProfilePic));
                } }
            public string UserName { get; set; }
            public int PointValue { get; set; }
            public int FontSize { get; set; }
            public string PointAction { get; set; }
            public string PointDate { get; set; }
        }
	}
}

/*
 * A leaderboard page that can show per-user point totals, per-site totals, or user totals limited
 * to the current user's own site. The constructor builds a four-row layout (picker with info icon,
 * column header, list, personal footer) and starts the first user-points load. Stored-procedure
 * results arrive in callbacks. There, rows are merged by Parent_Id, summed, sorted in descending
 * order and given tie-sharing ranks, and then the list is bound on the main thread. Fetched user
 * and site lists are cached in fields, so later picker changes only re-rank and rebind them.
 * Profile images are loaded through a second chain of calls, after placeholders are set.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointLeaders : MenuContainerPage
    {
        /// <summary>
        /// One list view serves all three leaderboards; its ItemTemplate and ItemsSource are
        /// swapped between the user and site layouts.
        /// </summary>
        private ListView lv_Leaderboard = new ListView();
        private DataManager dataManager;
        private Options Options;
        private ActivityIndicator ai_Loading;

        private PointsHub PointData;
        /// <summary>
        /// Merged, descending user totals; stays empty until the first fetch returns, and
        /// CallUserPoints uses that emptiness to decide between fetching and re-ranking the cached
        /// rows.
        /// </summary>
        private List<PointsTotal> l_UserPoints = new List<PointsTotal>();
        /// <summary>
        /// The current user's row, taken from l_UserPoints by matching Parent_Id to the user's
        /// MultiUserId; null when the user has no row.
        /// </summary>
        private PointsTotal pt_PersonalRank = new PointsTotal();
        /// <summary>
        /// Merged, descending site totals; empty means CallSitePoints must fetch.
        /// </summary>
        private List<PointsTotal> l_SitePoints = new List<PointsTotal>();

        private PickerExtended p_Leaderboard_Selection;

        private Label
            lbl_PersonalRank,
            lbl_PersonalName,
            lbl_SiteName,
            lbl_HeaderName,
            lbl_HeaderSite,
            lbl_HeaderPts;

        private Grid g_header;

        /// <summary>
        /// 0 while users are listed (including the own-site view), 1 while sites are listed; the
        /// tap handler uses it to decide whether Parent_Id is a user id or a site id.
        /// </summary>
        private int leaderboardindex;

        public PointLeaders(DataManager dm, Options options, PointsHub pointdata) : base(false)
        {
            BackgroundColor = Color.White;
            dataManager = dm;
            Options = options;
            PointData = pointdata;
            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = dm.Options.ActivityIndicatorColor
            };
            Title = "Leaderboard";
            var Grid = new Grid();
            // Row heights: 60 for the picker, 25 for column headers, the remaining space for the
            // list, and 65 for the personal footer.
            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });

            var g_SelectionHeader = new Grid
            {
                Padding = 10
            };
            g_SelectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_SelectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });

            p_Leaderboard_Selection = new PickerExtended
            {
                Title = "Leaderboards",
                BackgroundColor = Color.FromHex("EDEDED"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 54,
                PlaceholderTextColor = Color.DarkGray,
                FontSize = 15
            };

            p_Leaderboard_Selection.Items.Add("Global Leaderboard");
            p_Leaderboard_Selection.Items.Add("Site Leaderboard");
            // The selection is set before the SelectedIndexChanged handler is attached, so setting
            // it here starts no load; the constructor's final CallUserPoints call does that
            // instead.
            p_Leaderboard_Selection.SelectedIndex = 0;

            // The site list on dataManager is fetched only when it is empty. On the async path the
            // own-site picker option is appended once the result arrives, so it can appear after
            // the page is shown.
            if(dataManager.l_Sites.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetSites", new List<Param>() { new Param("MultiId", dataManager.MultiUser.MultiId) }, (ar) =>
                {
                    dataManager.l_Sites = dataManager.DataAccess.GetList<Site_View>(ar);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AddSiteOption();
                    });
                });
            else
            {
                AddSiteOption();
            }

            

            // This selects the same first item again, still before the handler is attached.
            p_Leaderboard_Selection.SelectedItem = p_Leaderboard_Selection.Items[0];
            p_Leaderboard_Selection.SelectedIndexChanged += P_Leaderboard_Selection_SelectedIndexChanged;
            g_SelectionHeader.Children.Add(p_Leaderboard_Selection); //Index 0

            // InfoButton
            var gr_tapped = new TapGestureRecognizer();

            var ci_info = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.InfoIcon.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30,
                DownsampleToViewSize = true
            };
            g_SelectionHeader.Children.Add(ci_info, 1, 0);
            ci_info.GestureRecognizers.Add(gr_tapped);

            gr_tapped.Tapped += (sender, e) =>
            {
                DisplayAlert("Notice", "The Leaderboard is an accumulative tally from when you started receieving Miles. This may differ to your Current Miles tally as this value takes into account any redeemed prizes.", "OK");
            };

            g_header = new Grid { Padding = new Thickness(10, 0, 10, 0) };
            // Header columns are 35 and 30 fixed, two star columns, and 50 fixed; the Name label
            // spans columns 1 to 2, because the right index in Add is exclusive.
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            g_header.Children.Add(new Label
            {
                Text = "Rank",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            });

            lbl_HeaderName = new Label
            {
                Text = "Name",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            g_header.Children.Add(lbl_HeaderName, 1, 3, 0, 1);

            lbl_HeaderSite = new Label
            {
                Text = "Site Name",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            g_header.Children.Add(lbl_HeaderSite, 3, 0);

            lbl_HeaderPts = new Label
            {
                Text = "Miles",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black
            };
            g_header.Children.Add(lbl_HeaderPts, 4, 0);

            Grid.Children.Add(g_SelectionHeader, 0, 0);
            Grid.Children.Add(g_header, 0, 1);

            lv_Leaderboard.SeparatorVisibility = SeparatorVisibility.None;
            lv_Leaderboard.RowHeight = 50;
            // The user-row template is used at start; ReFormatSiteLeaderBoard and
            // ReFormatUserLeaderBoard swap it when the picker changes.
            lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersView));
            lv_Leaderboard.ItemTapped += Lv_Leaderboard_ItemTapped;
            Grid.Children.Add(lv_Leaderboard, 0, 2);

            var fr = new Grid
            {
                BackgroundColor = Color.Yellow,
                Padding = new Thickness(10, 0, 10, 0)
            };
            fr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            fr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            lbl_PersonalRank = new Label
            {
                FontSize = 17,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            lbl_PersonalName = new Label
            {
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            lbl_SiteName = new Label
            {
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };

            var sl_Total = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // The total is read once from the static PointsHub.i_TotalPoints when the page is
            // built and is not refreshed afterwards; it is a separate figure from the
            // leaderboard's summed totals.
            var pointsTotal = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Text = PointsHub.i_TotalPoints.ToString(),
                FontSize = Device.RuntimePlatform == "Android" ? 15 : 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = 0
            };
            // Width grows for longer numbers: "980" has 3 characters and gets 45, while "1250" has
            // 4 and gets 55.
            pointsTotal.WidthRequest = pointsTotal.Text.Length > 3 ? 55 : 45;

            var lbl_Current = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Current\nMiles",
                FontSize = Device.RuntimePlatform == "Android" ? 11 : 12,
                TextColor = Color.Black
            };

            sl_Total.Children.Add(pointsTotal);
            sl_Total.Children.Add(lbl_Current);

            fr.Children.Add(lbl_PersonalRank, 0, 0);
            fr.Children.Add(lbl_PersonalName, 1, 3, 0, 1);
            fr.Children.Add(sl_Total, 3, 0);
            Grid.Children.Add(fr, 0, 3);

            // The indicator shares row 2 with the list and is added after it, so it draws over the
            // list until a ReFormat method hides it.
            Grid.Children.Add(ai_Loading, 0, 2);
            Content = Grid;

            // Starts the global user load; at this point l_UserPoints is empty, so this always
            // issues the fetch.
            CallUserPoints();
        }

        /// <summary>
        /// Appends a third picker entry for the current user's site when that site is found in
        /// dataManager.l_Sites. The entry's text, "Leaderboard at ...", matches no case in the
        /// picker handler, so it falls to the default branch, which shows the own-site view.
        /// </summary>
        private void AddSiteOption()
        {
            //Setting up site leaderboard
            var mysite = dataManager.l_Sites.FirstOrDefault(f => dataManager.MultiUser.SiteId == f.SiteId);

            if (mysite is object)
                Device.BeginInvokeOnMainThread(() =>
                {
                    var _sitename = "Leaderboard at " + mysite.SiteName;
                    p_Leaderboard_Selection.Items.Add(_sitename);
                });
        }


        /// <summary>
        /// When nothing is cached, this fetches user totals and hands the result to GetProfilePics.
        /// Otherwise it re-ranks the cached rows in place and rebinds them. The cached list is
        /// already in descending order, and the filter keeps that order, so no re-sort is needed.
        /// RankOrder is written onto the shared PointsTotal objects. Ranking only the site's rows
        /// gives them site-local ranks, and a later call without OwnSiteOnly re-ranks every row
        /// back to global ranks.
        /// </summary>
        private void CallUserPoints(bool OwnSiteOnly = false)
        {
            if (l_UserPoints.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param>()
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Generic_Configuration_Table_Id", 2),
                    new Param("Parent_Id"),
                    new Param("Year", -1),
                    new Param("Exclude_Negative_Points", true),
                    new Param("Additional_Information", true)
                }, GetProfilePics);
            else
            {
                //Our own code for formatting ranks.
                int i = 0;
                // i counts rows, j is a negative offset for ties, and k holds the previous total.
                // For totals 100, 80, 80, 50 this gives ranks 1, 2, 2, 4, because a tie keeps the
                // earlier rank and the next distinct total skips ahead.
                int j = 0;
                int k = 0;

                var l_Sorted = l_UserPoints.ToList();

                if(OwnSiteOnly)
                {
                    // Site membership comes from the static PointsHub.l_SiteUsers; a row is kept
                    // when its Parent_Id equals one of those MultiUserIds.
                    var l_SiteMuids = PointsHub.l_SiteUsers.Select(s => s.MultiUserId).ToList();
                    l_Sorted = l_Sorted.Where(w => l_SiteMuids.Contains(w.Parent_Id)).ToList();
                }

                foreach (var pt in l_Sorted)
                {
                    i++;
                    if (pt.Total_Points == k)
                        j--;
                    else
                        j = 0;
                    pt.RankOrder = (i + j).ToString();
                    k = pt.Total_Points;
                }
                ReFormatUserLeaderBoard(OwnSiteOnly);
            }
        }


        /// <summary>
        /// Puts the header labels back into their user-view columns and restores the user-row
        /// template, undoing ReFormatSiteLeaderBoard's layout. It then binds a List copy of the
        /// cached rows, filtered again by site when OwnSiteOnly is set, and hides the loading
        /// indicator. Callers reach it on the main thread, from the picker handler or from inside
        /// GetProfilePics' main-thread block.
        /// </summary>
        private void ReFormatUserLeaderBoard(bool OwnSiteOnly = false)
        {
            g_header.Children.Add(lbl_HeaderName, 1, 3, 0, 1);
            g_header.Children.Add(lbl_HeaderSite, 3, 0);
            g_header.Children.Add(lbl_HeaderPts, 4, 0);

            lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersView));

            if (OwnSiteOnly)
            {
                var l_SiteMuids = PointsHub.l_SiteUsers.Select(s => s.MultiUserId).ToList();
                lv_Leaderboard.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PointsTotal>(l_UserPoints).Where(w => l_SiteMuids.Contains(w.Parent_Id)).ToList();
            }
            else
                lv_Leaderboard.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PointsTotal>(l_UserPoints).ToList();

            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
        }


        /// <summary>
        /// Callback for the user-points procedure. Rows that share a Parent_Id are collapsed into
        /// the first row of each group, and that row's Total_Points is replaced by the group's sum;
        /// for example, A:30, A:20 and B:40 become A:50 and B:40. The merged rows are sorted in
        /// descending order and ranked with the same tie rule as CallUserPoints. A null site
        /// becomes "Head Office", and each row gets a placeholder image before the profile-id
        /// lookup runs.
        /// </summary>
        private void GetProfilePics(IAsyncResult ar)
        {
            l_UserPoints = dataManager.DataAccess.GetList<PointsTotal>(ar);

            // This snapshot keeps every unmerged row, so the sums below still see all duplicates
            // after l_UserPoints is collapsed.
            var _UserPoints = l_UserPoints.ToList();
            l_UserPoints = l_UserPoints
                            .GroupBy(g => g.Parent_Id)
                            .Select(s => s.First())
                            .ToList();
            foreach (var pt_Add in l_UserPoints)
            {
                var _p = _UserPoints
                    .Where(w => w.Parent_Id == pt_Add.Parent_Id)
                    .Select(s => s.Total_Points).ToList();
                pt_Add.Total_Points = _p.Sum();
            }
            l_UserPoints = l_UserPoints.OrderByDescending(o => o.Total_Points).ToList();
            int i = 0;
            int j = 0;
            int k = 0;
            foreach (var points in l_UserPoints)
            {
                i++;
                if (points.Total_Points == k)
                    j--;
                else
                    j = 0;
                points.RankOrder = (i + j).ToString();
                k = points.Total_Points;

                if (points.Site_Name == null)
                    points.Site_Name = "Head Office";

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Image sources are set on the main thread so that bound rows update from the
                    // UI thread.
                    points.ProfilePic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
                });
            }

            //Call to sql for profile Id from Generic Config Table
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>()
            {
                new Param("Id"),
                new Param("Generic_Configuration_Table_Id", 2),
                new Param("Generic_Configuration_Key_Id", 167),
                new Param("Parent_Id_List", "idlist", l_UserPoints.Select(s => (object)s.Parent_Id).ToArray())
            }, (ar2) =>
            {
                // When several configuration rows share a Parent_Id, the last one returned is
                // kept, giving one profile id per user.
                var l_ProfileIds = dataManager.DataAccess.GetList<Generic_Configuration>(ar2);
                l_ProfileIds = l_ProfileIds
                    .GroupBy(g => g.Parent_Id)
                    .Select(s => s.Last())
                    .ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    GetAllProfilePics(l_ProfileIds);

                    //Get Personal Rank Info
                    pt_PersonalRank = l_UserPoints.FirstOrDefault(f => f.Parent_Id == dataManager.MultiUser.MultiUserId);
                    // With a matching row, the label shows the rank text followed by
                    // HelperMethods.ReturnAbbreviation of that rank. With no matching row, it
                    // shows "--" and the name falls back to the signed-in user's own name.
                    lbl_PersonalRank.Text = pt_PersonalRank != null ? pt_PersonalRank?.RankOrder.ToString() + HelperMethods.ReturnAbbreviation(pt_PersonalRank?.RankOrder) : "--";
                    lbl_PersonalName.Text = pt_PersonalRank != null ? pt_PersonalRank?.Firstname + " " + pt_PersonalRank?.Surname : dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;

                    lbl_SiteName.Text = pt_PersonalRank?.Site_Name;

                    // The list is bound here, after the personal footer is filled, and the image
                    // request above updates rows only as its own results arrive.
                    ReFormatUserLeaderBoard();
                });
            });
        }


        /// <summary>
        /// Builds one thumbnail file name per profile id, then asks for storage URLs for those
        /// names. Each returned key is reduced back to the id by removing the thumbnail or ".jpg"
        /// suffix and compared with Id as a string; a match sets ProfilePic on the user row with
        /// the same Parent_Id. An empty id list sends no request, and rows keep their placeholders.
        /// </summary>
        private void GetAllProfilePics(List<Generic_Configuration> l_ProfileIds)
        {
            if (l_ProfileIds.Count > 0)
            {
                var s_ProfilePics = new List<string>();
                foreach (var g_ProfileUser in l_ProfileIds)
                    s_ProfilePics.Add(g_ProfileUser.Id + ".jpg-thumbnail100x100");

                dataManager.DataAccess.GetData("GetAzureStorageUrls", new List<Param>() {
                    new Param("Session", dataManager.SessionId),
                    new Param("ContainerName", "userprofilepics"),
                    new Param("FileNames", s_ProfilePics.ToArray())
            }, (resDoc) =>
            {
                // Any exception while applying the URLs is caught and ignored, leaving remaining
                // rows with their placeholder image.
                try
                {
                    foreach (var kvdo in dataManager.DataAccess.GetList<KeyValueDatabaseObject>(resDoc))
                    {
                        var gc_ProfileUser = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg-thumbnail100x100", "").Replace(".jpg", ""));
                        if (gc_ProfileUser is object)
                        {
                            var pt = l_UserPoints.FirstOrDefault(f => f.Parent_Id == gc_ProfileUser.Parent_Id);
                            if (pt is object)
                                pt.ProfilePic = kvdo.Value;
                        }
                    }
                }
                catch { }
            });
            }
        }


        /// <summary>
        /// Fetches site totals, using configuration table 50 and no Additional_Information, only
        /// when none are cached; otherwise it rebinds the cached site list.
        /// </summary>
        private void CallSitePoints()
        {
            if (l_SitePoints.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param>()
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Generic_Configuration_Table_Id", 50),
                    new Param("Parent_Id"),
                    new Param("Year", -1),
                    new Param("Exclude_Negative_Points", true),
                }, GetPointsPerSite);
            else
                ReFormatSiteLeaderBoard();
        }


        /// <summary>
        /// Switches the header to the site layout by removing the Name label, spanning the site
        /// label from column 2 and moving the points label right. It then swaps in the site-row
        /// template and binds a List copy of l_SitePoints. The whole step runs on the main thread,
        /// because it is also reached from the data callback.
        /// </summary>
        private void ReFormatSiteLeaderBoard()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                g_header.Children.Remove(lbl_HeaderName);
                g_header.Children.Add(lbl_HeaderSite, 2, 5, 0, 1);
                g_header.Children.Add(lbl_HeaderPts, 5, 0);

                lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersSiteView));
                lv_Leaderboard.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PointsTotal>(l_SitePoints).ToList();

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                
            });
        }


        /// <summary>
        /// Callback for the site-points procedure. It uses the same merge, sum, sort and
        /// tie-ranking steps as GetProfilePics, but the groups are keyed by site id.
        /// </summary>
        private void GetPointsPerSite(IAsyncResult ar)
        {
            l_SitePoints = dataManager.DataAccess.GetList<PointsTotal>(ar);
            var _SitePoints = l_SitePoints.ToList();
            l_SitePoints = l_SitePoints
                            .GroupBy(g => g.Parent_Id)
                            .Select(s => s.First())
                            .ToList();
            foreach (var pt_Add in l_SitePoints)
            {
                var _p = _SitePoints
                    .Where(w => w.Parent_Id == pt_Add.Parent_Id)
                    .Select(s => s.Total_Points).ToList();
                pt_Add.Total_Points = _p.Sum();
            }
            l_SitePoints = l_SitePoints.OrderByDescending(o => o.Total_Points).ToList();
            int i = 0;
            int j = 0;
            int k = 0;
            foreach (var pt in l_SitePoints)
            {
                // Site names come from dataManager.l_Sites, which the constructor may still be
                // loading. A site missing from that list, or any site when the list is not yet
                // filled, gets "Site Unavailable".
                var st_name = dataManager.l_Sites.FirstOrDefault(f => f.SiteId.HasValue && (f.SiteId == pt.Parent_Id));
                pt.Site_Name = st_name is object ? st_name.SiteName : "Site Unavailable";
                i++;
                if (pt.Total_Points == k)
                    j--;
                else
                    j = 0;
                pt.RankOrder = (i + j).ToString();
                k = pt.Total_Points;
            }
            ReFormatSiteLeaderBoard();
        }


        /// <summary>
        /// Dispatches on the selected item's text rather than its index, so the dynamically named
        /// own-site entry reaches the default branch. The indicator is shown first and is hidden by
        /// whichever ReFormat method binds the list.
        /// </summary>
        private void P_Leaderboard_Selection_SelectedIndexChanged(object sender, EventArgs e)
        {
            var i_selected = p_Leaderboard_Selection.Items[p_Leaderboard_Selection.SelectedIndex];
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            switch (i_selected)
            {
                case "Global Leaderboard":
                    leaderboardindex = 0;
                    CallUserPoints();
                    break;
                case "Site Leaderboard":
                    leaderboardindex = 1;
                    CallSitePoints();
                    break;
                default:
                    // The own-site view lists users, so it keeps index 0 for the tap handler.
                    leaderboardindex = 0;
                    CallUserPoints(true);
                    break;
            }
        }


        /// <summary>
        /// Opens a profile page for the tapped row, putting Parent_Id into MultiUserId for user
        /// views or SiteId for the site view. The one-shot timer returns false, so it runs once and
        /// clears the selection after 250 ms, whatever kind of item was tapped.
        /// </summary>
        private void Lv_Leaderboard_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is PointsTotal pt)
            {
                var muser = new MultiUserSummary
                {
                    Firstname = pt.Firstname,
                    Surname = pt.Surname,
                    SiteName = pt.Site_Name,
                    MultiId = dataManager.MultiUser.MultiId,
                };
                if (leaderboardindex == 0) muser.MultiUserId = pt.Parent_Id;
                else muser.SiteId = pt.Parent_Id;

                Navigation.PushAsync(new PointProfile(dataManager, dataManager.Options, this, muser));
            }
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () => {
                ((ListView)sender).SelectedItem = null;
                return false;
            });
        }

        public class Points : PointLeadersView
        {
            public string GlobalRank { get; set; }
            public string UserName { get; set; }
            public string UserSite { get; set; }
            public string UserPoints { get; set; }
            public ImageSource ProfilePic { get; set; }
        }
    }
}

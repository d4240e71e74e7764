/*
 * Builds a prize selection page by chaining asynchronous data calls and then drawing the prizes as
 * image tiles. Each time the page appears, it loads configuration entries and then the prize
 * documents for those entry ids. It then resolves a storage URL for one document at a time and,
 * after the last one, lays the tiles out in a two-column grid on the main thread. The callbacks
 * fill l_PrizeURLS and kvp_Prizes, which OnAppearing resets. Tapping a tile checks for an earlier
 * claim and for enough points before opening the prize page, and on iOS a loading overlay reports
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointPrizeMenu : MenuContainerPage
    {
        private DataManager dataManager;
        private Options Options;
        /// <summary>
        /// Configuration entries from the first call; their Ids filter the document request, match
        /// documents to prizes and are handed to the admin page.
        /// </summary>
        private List<Generic_Configuration> l_config = new List<Generic_Configuration>();
        private List<string> l_PrizeURLS = new List<string>();
        /// <summary>
        /// Each entry pairs (configuration Id, configuration Value) with the resolved image URL;
        /// the Value is read as segments split on ';', the first being the mile cost and the text
        /// after the first ';' the prize name.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<int, string>, string>> kvp_Prizes = new List<KeyValuePair<KeyValuePair<int, string>, string>>();
        private ScrollView sv_MainBody = new ScrollView();
        private PointsHub PointData;
        /// <summary>
        /// One recognizer serves both the profile and admin grids; Tapped_Tapped tells them apart
        /// by ClassId.
        /// </summary>
        private TapGestureRecognizer tapped = new TapGestureRecognizer();
        /// <summary>
        /// One recognizer is shared by every prize tile; the tapped Grid arrives as sender.
        /// </summary>
        private TapGestureRecognizer tap_prize = new TapGestureRecognizer();
        private List<PointsTotal> l_PrizesRedeemed = new List<PointsTotal>();
        private Label lbl_points;
        private Grid g_main;
        private Grid g_buttons;
        private Grid g_topbar;
        private ActivityIndicator ai_loading;
        /// <summary>
        /// Set in OnSizeAllocated; each prize row is half this width tall, giving each of the two
        /// columns a cell about as tall as it is wide.
        /// </summary>
        private double d_DeviceWidth;
        private bool b_Landscape;
        private double i_rowsNeeded;
        private double i_columnsNeeded;
        private double i_prizeCount;
        private double i_builtRows;
        /// <summary>
        /// Documents still waiting for a URL; the front item is removed as each URL resolves.
        /// </summary>
        private List<Documents> l_prizes;
        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Resolved lazily through DependencyService on first use and cached; the callers check it
        /// for null before use.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        /// <summary>
        /// Builds only the top bar here; the scrolling body is filled later by DrawPrizes once the
        /// data calls finish.
        /// </summary>
        public PointPrizeMenu(DataManager dm, Options options, PointsHub ph_Home) : base(false)
        {
            BackgroundColor = Color.FromHex("E5E500");
            dataManager = dm;
            Options = options;
            PointData = ph_Home;
            Title = "Prizes";
            g_main = new Grid
            {
                Margin = 0,
                Padding = 0
            };
            // Row 0 is a fixed 60-unit top bar and row 1 gives the scroll view all remaining
            // height.
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.Children.Add(sv_MainBody, 0, 1);
            g_topbar = new Grid
            {
                Padding = 10,
                BackgroundColor = Color.White
            };
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            var g_profile = new Grid
            {
                ClassId = "Profile"
            };
            var img_profile = new Image();
            // Falls back to an embedded placeholder image when no profile picture is set.
            if (string.IsNullOrWhiteSpace(PointsHub.MyProfilePicture))
            {
                img_profile.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png", null);
            }
            else
            {
                img_profile.Source = PointsHub.MyProfilePicture;
            }
            g_profile.Children.Add(img_profile);
            g_profile.GestureRecognizers.Add(tapped);
                // The handler is attached once here, although the admin grid below also uses this
                // recognizer.
                tapped.Tapped += Tapped_Tapped;
            
            lbl_points = new Label() { Text = PointsHub.i_TotalPoints.ToString(), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, FontSize = 25, TextColor = dm.Options.DarkText };
            var lbl_units = new Label { Text = "miles", VerticalTextAlignment = TextAlignment.Center, FontSize = 18, TextColor = dm.Options.DarkText };
            var sl_sl = new StackLayout { Orientation = StackOrientation.Horizontal };
            sl_sl.Children.Add(lbl_points);
            sl_sl.Children.Add(lbl_units);
            var g_admin = new Grid
            {
                ClassId = "Admin"
            };
            var img_admin = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.cog.png", null) };
            g_admin.Children.Add(img_admin, 0, 0);
            g_topbar.Children.Add(g_profile, 0, 0);
            g_topbar.Children.Add(sl_sl, 1, 0);
            // The admin cog is added, and made tappable, only when Admin has a value equal to 1.
            if (dataManager.MultiUser.Admin.HasValue)
            {
                if (dataManager.MultiUser.Admin == 1)
                {
                    g_topbar.Children.Add(g_admin, 2, 0);
                    g_admin.GestureRecognizers.Add(tapped);
                }

            }

            g_buttons = new Grid
            {
                Padding = 15
            };
            g_buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ai_loading = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = dataManager.Options.ActivityIndicatorColor
            };

            g_main.Children.Add(g_topbar, 0, 0);
            Content = g_main;
            // Keeps only point records with a negative total, i.e. deductions.
            l_PrizesRedeemed = PointData.l_MyPoints.Where(w => w.Total_Points < 0).ToList();
            // The overlay is shown only on iOS; other platforms get no progress display.
            if (Device.RuntimePlatform == "iOS")
            {
                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                {
                    OverlayController.ShowOverlay();
                    OverlayController.ChangeOverlayText("Loading Prizes. Please wait...");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removes the prize handler before reloading, so each completed load through
            // DrawPrizes leaves one subscription instead of stacking a new one on every
            // appearance.
            tap_prize.Tapped -= Tap_Prize_Tapped;
            // Fresh lists keep a repeat visit from adding duplicate URLs and pairs to those from
            // the earlier load.
            l_PrizeURLS = new List<string>();
            kvp_Prizes = new List<KeyValuePair<KeyValuePair<int, string>, string>>();
            if (lbl_points != null)
            {
                // Re-reads the static point total on every appearance.
                lbl_points.Text = PointsHub.i_TotalPoints.ToString();
            }
            // Asynchronous call; GetConfigCompleted receives its IAsyncResult when it finishes.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", 
                new List<Param>
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 1),
                new Param("Generic_Configuration_Key_Id", 858),
                new Param("Parent_Id", null)
            }, GetConfigCompleted);
        }

        /// <summary>
        /// May run off the UI thread, so UI work and the next data call are marshalled through
        /// BeginInvokeOnMainThread; any failure reading the result shows an alert and hides the
        /// overlay.
        /// </summary>
        public void GetConfigCompleted(IAsyncResult r)
        {
            try
            {
                l_config = dataManager.DataAccess.GetList<Generic_Configuration>(r);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (OverlayController != null && !OverlayController.IsOverlayVisible())
                        {
                            OverlayController.ShowOverlay();
                            OverlayController.ChangeOverlayText("Loading Prizes. Nearly there...");
                        }
                    }

                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Documents",
                        new List<Param>
                        {
                            new Param("MultiUserId", -1),
                            new Param("DocumentType", "Prizes"),
                            new Param("IdList", "idlist", l_config.Select(s=>(object)s.Id).ToArray(), "Input")
                        }, GetDocuments);
                });
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Warning", "Couldn't load prizes at this time. Please try again", "OK");
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Stores the document list and starts resolving URLs; errors thrown here or in the first
        /// URL request land in this catch.
        /// </summary>
        private void GetDocuments(IAsyncResult result)
        {
            try
            {
                l_prizes = dataManager.DataAccess.GetList<Documents>(result);
                GetAzureURL();

            }
            catch (Exception ex)
            {
                ex.ToString();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Warning", "Couldn't display prizes at this time. Please try again", "OK");
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Requests a URL for the front document, named "{DocumentId}_{FileName}", e.g. document 42
        /// with file "a.png" gives "42_a.png". If the list is empty, FirstOrDefault returns null
        /// and the property read throws, which the calling try block catches.
        /// </summary>
        private void GetAzureURL()
        {
            dataManager.DataAccess.GetData("GetAzureStorageUrl",
                new List<Param>
                {
                    new Param("Session", dataManager.SessionId),
                    new Param("ContainerName", "documents"),
                    new Param("FileName", $"{l_prizes.FirstOrDefault().DocumentId}_{l_prizes.FirstOrDefault().FileName}")
                }, GetAzureStorageUrlCompleted);
        }

        /// <summary>
        /// Appends each URL and pairs it with the configuration entry whose Id equals the front
        /// document's ItemId. A document with no matching entry still gets a URL, so it is drawn,
        /// but it has no pair.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string s_result = dataManager.DataAccess.GetObject<StringResult>(result).Value;
                l_PrizeURLS.Add(s_result);
                var listItem = l_config.FirstOrDefault(f => f.Id == l_prizes[0].ItemId);
                if (listItem != null)
                {
                    kvp_Prizes.Add(new KeyValuePair<KeyValuePair<int, string>, string>(new KeyValuePair<int, string>(listItem.Id, listItem.Value), s_result));
                }

                // Requests run one after another: with three documents, the third completion sees
                // Count 1 and draws instead of requesting again.
                if (l_prizes.Count > 1)
                {
                    // The front item must be removed before GetAzureURL, which always reads the
                    // first element.
                    l_prizes.RemoveAt(0);
                    GetAzureURL();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            if (OverlayController != null && !OverlayController.IsOverlayVisible())
                            {
                                OverlayController.ShowOverlay();
                            }
                            // Progress uses the configuration count, e.g. five entries with four
                            // documents left after the first URL shows "Prize 1 of 5".
                            OverlayController.ChangeOverlayText($"Loading Prizes. Prize {l_config.Count - l_prizes.Count} of {l_config.Count.ToString()}");
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            if (OverlayController != null && OverlayController.IsOverlayVisible())
                            {
                                OverlayController.HideOverlay();
                                OverlayController.ChangeOverlayText("");
                            }
                        }
                        // Drawing happens only after the last URL, so the grid is built once from
                        // the full list.
                        DrawPrizes();
                    });
                }
            }
            catch (Exception)
            {
                // Any failure in the chain hides the overlay and the indicator, then alerts.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                        }
                    }
                    ai_loading.IsVisible = false;
                    ai_loading.IsRunning = false;
                    await DisplayAlert("Warning", "Couldn't show prizes at this time. Please try again", "OK");

                });
            }
        }

        /// <summary>
        /// Rebuilds the prize grid from scratch, clearing earlier rows and tiles, with one tile per
        /// resolved URL.
        /// </summary>
        private void DrawPrizes()
        {
            i_prizeCount = l_PrizeURLS.Count();
            i_columnsNeeded = 2;
            // For example, five prizes give 2.5, which rounds away from zero to 3.
            i_rowsNeeded = Math.Round(i_prizeCount / 2, MidpointRounding.AwayFromZero);
            g_buttons.RowDefinitions.Clear();
            g_buttons.Children.Clear();
            // The first row is added before the loop because the loop adds rows only from the
            // third tile on.
            g_buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(d_DeviceWidth / 2, GridUnitType.Absolute) });
            int i_column = 0;
            for (var i = 0; i < l_PrizeURLS.Count; i++)
            {
                int i_row = 0;
                // x is i divided by two as a double. Parsing its text succeeds only for whole
                // values, so a new row starts at each even i of 2 or more: i=1 gives "0.5" and
                // stays in row 0, column 1, while i=2 gives "1", which adds a row and resets the
                // column to 0.
                double x = i / i_columnsNeeded;
                Int32.TryParse(x.ToString(), out i_row);
                if (i_row > 0)
                {
                    g_buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(d_DeviceWidth / 2, GridUnitType.Absolute) });
                    i_column = 0;
                }
                var g_btn = new Grid
                {
                    Padding = new Thickness(10, 10)
                };
                g_btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Row heights in the ratio 1:5:2; the white button spans all three as a
                // background, the image sits in the middle and the description at the bottom.
                g_btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
                g_btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                var img_prize = new Image
                {
                    Source = ImageSource.FromUri(new Uri(l_PrizeURLS[i]))
                };

                var btn_pickup = new Button
                {
                    BackgroundColor = Color.White
                };

                var btn_Description = new Button
                {
                    Text = "",
                    TextColor = Color.Black,
                    BackgroundColor = Color.Yellow
                };

                // Looks up the pair by URL; with no match the default struct has a null Key.Value,
                // leaving the tile with blank text and no ClassId or AutomationId.
                var o = kvp_Prizes.FirstOrDefault(f => f.Value == l_PrizeURLS[i]);
                if (o.Key.Value != null)
                {
                    string[] s_split = o.Key.Value.Split(new char[] { ';' });
                    // Only values containing ';' set the tile: the text before it becomes the
                    // miles label and AutomationId (the cost checked on tap), and ClassId holds
                    // the configuration Id.
                    if (s_split.ToList().Count > 1)
                    {
                        btn_Description.Text = s_split[0] + " miles";
                        g_btn.ClassId = o.Key.Key.ToString();
                        g_btn.AutomationId = s_split[0];
                    }
                }

                g_btn.Children.Add(btn_pickup, 0, 0);
                g_btn.Children.Add(img_prize, 0, 1);
                Grid.SetRowSpan(btn_pickup, 3);
                g_btn.Children.Add(btn_Description, 0, 2);

                // Places the tile in the last row added, so it lands in the row the parse above
                // just chose.
                g_buttons.Children.Add(g_btn, i_column, g_buttons.RowDefinitions.Count() - 1);
                i_column++;
                g_btn.GestureRecognizers.Add(tap_prize);
            }
            // Subscribed once after all tiles exist; OnAppearing removes it before the next load.
            tap_prize.Tapped += Tap_Prize_Tapped;
            sv_MainBody.Content = g_buttons;
            ai_loading.IsVisible = false;
            ai_loading.IsRunning = false;
        }

        /// <summary>
        /// Finds the tapped prize by matching the tile's ClassId against each pair's configuration
        /// Id.
        /// </summary>
        private void Tap_Prize_Tapped(object sender, EventArgs e)
        {
            var btn = sender as Grid;
            var w = kvp_Prizes.FirstOrDefault(o => o.Key.Key.ToString() == btn.ClassId);
            string s_Prize = "";
            // The claimed check runs only when some breakdown entry has configuration table 17.
            if (PointsHub.l_MyBreakdown.Count(c => c.Generic_Configuration_Table_Id == 17) > 0)
            {
                // Takes the text after the first ';', e.g. "500;Mug" gives "Mug"; with no ';'
                // IndexOf returns -1, so the whole string is kept.
                s_Prize = w.Key.Value.Substring(w.Key.Value.IndexOf(";") + 1);
                // Compares the text after ';' in each breakdown entry's Notes with the prize name;
                // a null Notes yields null and never matches.
                if (PointsHub.l_MyBreakdown.FirstOrDefault(f => f.Notes?.Substring(f.Notes.IndexOf(";") + 1) == s_Prize) != null)
                {
                    DisplayAlert("Redeemed!", "You have already claimed this prize", "OK");
                    return;
                }
            }
            // The cost comes from AutomationId as set in DrawPrizes; the alert title uses the
            // prize name when the claimed check produced one.
            if (PointsHub.i_TotalPoints < Convert.ToInt32(btn.AutomationId))
            {
                DisplayAlert(!string.IsNullOrWhiteSpace(s_Prize) ? s_Prize : "Warning", "You don't have enough miles to redeem this prize", "OK");
                return;
            }

            // Opens the prize page with the selected pair of configuration Id, value and image
            // URL.
            Navigation.PushAsync(new PointPrizes(dataManager, Options, PointData, w));
        }

        private void Tapped_Tapped(object sender, EventArgs e)
        {
            var btn = sender as Grid;
            // ClassId is "Profile" or "Admin" as set in the constructor; any other value does
            // nothing.
            switch (btn.ClassId)
            {
                case "Profile":
                    Navigation.PushAsync(new PointProfile(dataManager, Options, PointData, null));
                    break;
                case "Admin":
                    // Before the configuration call completes, this hands over the empty list from
                    // the field initializer.
                    Navigation.PushAsync(new PointManager(dataManager, Options, PointData, l_config));
                    break;
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Stores the width for DrawPrizes' row heights; a square size counts as landscape
            // because only width below height clears the flag.
            d_DeviceWidth = width;
            if (width < height)
            {
                b_Landscape = false;
            }
            else
            {
                b_Landscape = true;
            }
        }
    }

}

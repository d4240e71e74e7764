/*
 * Builds a menu page that lists course categories as cards with progress bars, and opens a
 * category's course page when a card is tapped. The constructor lays out a scrolling list, a
 * spinner and a "No Courses" label. If DataManager already holds configuration it draws the cards
 * at once; otherwise it starts a chain of asynchronous calls: a configuration check, a
 * configuration fetch, the products used, then the user's valid products (plus custom courses for
 * a multi user). Each callback starts the next call, and the last one posts drawCatogories to the
 * main thread. Card figures come from the shared DataManager.l_ValidProducts list, and one _isBusy
 * flag serialises taps across all cards.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class CoursesMenu : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared session, options, data access and cached lists; every remote call and both caches
        /// this page reads (configuration and valid products) go through it.
        /// </summary>
        private DataManager DataManager;
        private Entry e_Search;
        private StackLayout sl_CourseList;
        private MultiUserExtended mu_MultiUser;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Set in LaunchCourse before the sign-on request so the request's callback can give the
        /// title to the viewer.
        /// </summary>
        private string s_LaunchedCourseTitle = "";
        private Label lbl_NoCourses;
        /// <summary>
        /// Blocks a second valid-products request while one is pending; set just before the
        /// procedure call and cleared in the final callback of each path.
        /// </summary>
        private bool b_GettingValidProds;
        public BoxView progressPercentageBar;
        private List<Generic_Configuration_Keys> l_GenericConfigKeys = new List<Generic_Configuration_Keys>();
        public Generic_Configuration_Keys GenericConfigKeys;
        private List<Generic_Configuration_Tables> l_GenericConfigTables = new List<Generic_Configuration_Tables>();
        public Generic_Configuration_Tables GenericConfigTables;
        private List<Generic_Configuration> l_GenericConfig = new List<Generic_Configuration>();
        public Generic_Configuration GenericConfig;
        private bool b_GettingValidConfigs;

        public CoursesMenu(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            Title = "Menu";
            BackgroundColor = DataManager.Options.PageBackground;
            progressPercentageBar = new BoxView
            {
                Color = Color.Purple,
                HeightRequest = 10,
                WidthRequest = 20,
                BackgroundColor = Color.Yellow
            };
            // The background image is applied only when the options supply one.
            if (DataManager.Options.BackgroundImage != null)
                BackgroundImageSource = (ImageSource)DataManager.Options.BackgroundImage;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid mainGrid = new Grid
            {
                Padding = 0,
                RowSpacing = 0
            };

            // Three auto-height rows and three columns; the outer columns are 0.1 units wide, so
            // the middle star column takes almost the full width and hosts the list, spinner and
            // label.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Absolute) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Absolute) });

            // Added without a row or column, so it lands in cell 0,0, the thin left column of the
            // first row.
            mainGrid.Children.Add(new BoxView
            {
                BackgroundColor = DataManager.Options.PageBackground
            });

            sl_CourseList = new StackLayout
            {
                Padding = 0,
                Spacing = 3
            };

            ScrollView scrollCourses = new ScrollView
            {
                Padding = 0,
                Content = sl_CourseList
            };
            // The list fills row 0 of the middle column; the spinner and the No Courses label
            // share row 1 beneath it.
            mainGrid.Children.Add(scrollCourses, 1, 0);

            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DataManager.Options.ActivityIndicatorColor,
            };
            mainGrid.Children.Add(ai_Loading, 1, 1);

            lbl_NoCourses = new Label
            {
                Text = "No Courses",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Starts hidden and shares the spinner's cell; the failed configuration check and an
            // empty card list make it visible.
            mainGrid.Children.Add(lbl_NoCourses, 1, 1);

            Content = mainGrid;

            // An empty configuration cache starts the asynchronous chain with a lookup for key 87
            // under the multi user's MultiId, passing null when there is no multi user. Otherwise
            // the cards are drawn straight away on the constructor's thread.
            if (DataManager.l_GenericConfig.Count == 0)
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>() { new Param("Parent_Id", DataManager.MultiUser?.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 87) }, UpdateGenericConfigurationCompleted);
            else
                drawCatogories();

            // Applied after the layout, so this fixed grey replaces the Options.PageBackground
            // colour set at the top of the constructor.
            BackgroundColor = Color.FromRgb(217, 217, 217);

        }

        /// <summary>
        /// Callback for the first configuration lookup. Exactly one returned row moves on to the
        /// second lookup. Zero or several rows end the chain, stop the spinner and show No Courses.
        /// The rows are only counted here, never stored.
        /// </summary>
        private void UpdateGenericConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                var r = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);

                if (r.Count == 1)
                {
                    // Requests the entries for key 90 under the same parent;
                    // GetGenericConfiguration stores them and continues the chain.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>() { new Param("Parent_Id", DataManager.MultiUser.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 90) }, GetGenericConfiguration);
                }
                else
                {
                    // The callback may arrive off the UI thread, so the view changes are posted to
                    // the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        lbl_NoCourses.IsVisible = true;
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Appends each returned row to the shared DataManager.l_GenericConfig cache, keeping only
        /// its key id, id and value, and then requests the products used by this session. Rows are
        /// added to the cache rather than replacing it, so drawCatogories draws every entry in that
        /// list.
        /// </summary>
        private void GetGenericConfiguration(IAsyncResult result)
        {
            try
            {
                var gencon = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);
                foreach (var item in gencon)
                {
                    DataManager.l_GenericConfig.Add(new Generic_Configuration()
                    {
                        Generic_Configuration_Key_Id = item.Generic_Configuration_Key_Id,
                        Id = item.Id,
                        Value = item.Value
                    });
                }
                // Next link in the chain; GetProductsUsedCompleted handles the result.
                DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>() { new Param("Session", DataManager.SessionId) }, GetProductsUsedCompleted);
            }
            catch (Exception)
            {
            }
        }

        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                // The shared list is replaced with the result and then narrowed to the rows whose
                // Active flag is true.
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result, true);
                DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active == true).ToList();
                // Continues into the valid-products request, which finishes by drawing the cards.
                GetValidProducts();
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Refreshes DataManager.l_ValidProducts. While a request is pending the call does nothing.
        /// Otherwise it clears the list and takes the multi-user path if MultiUser is set, or else
        /// the single-user path. If neither user is set, the list is left empty, the flag stays
        /// clear and no request starts, so this route draws no cards.
        /// </summary>
        public void GetValidProducts()
        {
            if (!b_GettingValidProds)
            {
                // Clearing before the request lets the callbacks append their results without
                // stacking them onto earlier entries.
                DataManager.l_ValidProducts.Clear();

                if (DataManager.MultiUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUserValidProductsCompleted);
                }
                else if (DataManager.SingleUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserValidProducts", new List<Param>() { new Param("SingleId", DataManager.SingleUser.SingleId) }, GetSingleUserValidProductsCompleted);
                }
            }
        }
        /// <summary>
        /// First multi-user stage: adds one entry per standard product with CustomCourseId 0, then
        /// requests the custom courses. The pending flag stays set until that second callback runs.
        /// </summary>
        private void GetMultiUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                var viewResults = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result, true);

                foreach (MultiUsersValidUsers_Employees_View m in viewResults)
                {
                    // The percentage is rounded to whole units with Math.Round's default
                    // midpoint-to-even rule and parsed back from its text. For example, 66.5
                    // becomes 66 and 67.5 becomes 68.
                    DataManager.l_ValidProducts.Add(new ValidProduct()
                    {
                        ProductId = m.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = m.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(m.PercentageComplete, 0).ToString())
                    });
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUsersValidCustomCoursesCompleted);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Second multi-user stage: appends the custom courses with ProductId 0, treating a null
        /// percentage as 0, and then schedules drawCatogories.
        /// </summary>
        private void GetMultiUsersValidCustomCoursesCompleted(IAsyncResult result)
        {
            try
            {
                // The flag is cleared before the result is read, so a failure while reading still
                // allows a later request.
                b_GettingValidProds = false;
                var viewResults = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result, true);

                foreach (MultiUsersValidCustomCourses_View c in viewResults)
                {
                    DataManager.l_ValidProducts.Add(new ValidProduct()
                    {
                        ProductId = 0,
                        CustomCourseId = c.CustomCoursesId,
                        CurrentStatus = c.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(c.PercentageComplete ?? 0, 0).ToString())
                    });
                }
                // drawCatogories changes views, so it is posted to the main thread.
                Device.BeginInvokeOnMainThread(drawCatogories);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Single-user path: one stage adds the standard products and then schedules
        /// drawCatogories; there is no custom-course request on this path.
        /// </summary>
        private void GetSingleUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;
                var viewResults = DataManager.DataAccess.GetList<SingleUsersValidUsers_View>(result, true);

                foreach (SingleUsersValidUsers_View s in viewResults)
                {
                    DataManager.l_ValidProducts.Add(new ValidProduct()
                    {
                        ProductId = s.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = s.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(s.PercentageComplete, 0).ToString())
                    });
                }
                Device.BeginInvokeOnMainThread(drawCatogories);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// 0 when idle and 1 while a card tap is being handled. Every card drawn by this page
        /// shares it, and it is only changed through Interlocked.
        /// </summary>
        int _isBusy = 0;

        /// <summary>
        /// Rebuilds the card list from the shared configuration. Each value is read as a display
        /// order, a dash, then comma-separated product ids. The entries are sorted by display
        /// order, and the n-th card takes the n-th entry of the three fixed text arrays. Card
        /// figures count the valid products whose ProductId appears in that card's id list. The
        /// list is hidden first and then fades in over 250 ms.
        /// </summary>
        private void drawCatogories()
        {
            // Parallel arrays indexed by the card's position in the sorted order, not by the
            // display order value itself.
            string[] courseNames = { "ECL", "Thor Cluster", "Roxie Cluster" };
            string[] courseIntroTitles = { "ECL Development using ECL IDE", "Data Refinery", "Data Delivery" };
            string[] courseIntroSubTitles = { "", "Extraction Transformation Loading", "High Performance Highly Concurrent Real-time Delivery" };

            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_CourseList.Children.Clear();
            sl_CourseList.Opacity = 0;

            // Maps each display order to its product id strings. Every card's tap handler captures
            // this map and uses it to find the card before it.
            var courseRoot = new Dictionary<int, List<string>>();
            int i_index = 0;

            foreach (var item in DataManager.l_GenericConfig)
            {
                // Example: 2-10,11,12 gives ids 10, 11 and 12, and empty pieces are dropped, so
                // 2-10,,11 gives 10 and 11. A value without both a dash and a comma gives an empty
                // list, so 2-10 yields no ids.
                List<string> l_courses = (item.Value.Contains("-") && item.Value.Contains(",")) ? item.Value.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
                int count = 0;
                int randomChange = 20;
                // The text before the first dash is the display order, such as 2 for 2-10,11;
                // int.Parse throws if it is not a whole number.
                int displayOrder = int.Parse(item.Value.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                // A taken display order is probed upward: if 2 is used, 3 is tried, then 4, and so
                // on. If every order from one to twenty above the original is taken, the entry
                // gets a random key from 300000 to 499999 and probing stops, which sorts it after
                // any smaller display orders.
                while (courseRoot.ContainsKey(displayOrder))
                {
                    displayOrder++;
                    if (count == randomChange)
                    {
                        displayOrder = new Random().Next(300000, 500000);
                        break;
                    }
                    count++;
                }
                courseRoot.Add(displayOrder, l_courses);
            }

            // i_index follows the ascending order, so it matches the card's position for the text
            // arrays and for the previous-card check in the tap handler.
            foreach (var keyPair in courseRoot.OrderBy(cr => cr.Key))
            {
                var displayOrder = keyPair.Key;
                var l_courses = keyPair.Value.ToList();

                // Counts valid-product rows whose ProductId, as text, is in this card's list.
                // Custom courses carry ProductId 0, so they are counted only if 0 is listed.
                string s_total = DataManager.l_ValidProducts.Count(p => l_courses.Contains(p.ProductId.ToString())).ToString();

                TapGestureRecognizer tapRecon = new TapGestureRecognizer();

                // ClassId holds the card's display order.
                Frame g_frame = new Frame
                {
                    Padding = 0,
                    OutlineColor = Color.Transparent,
                    Margin = 7.5,
                    HasShadow = true,
                    BackgroundColor = Color.White,
                    ClassId = displayOrder.ToString(),
                };

                BoxView progTouchButton = new BoxView
                {
                    BackgroundColor = Color.Transparent
                };

                Grid g_container = new Grid
                {
                    Padding = 0,
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    BackgroundColor = Color.White
                };
                // Six rows: three labels sized to their content, a 45-unit dark band holding the
                // totals grid, a 35-unit band holding the progress bar, and the completed count.
                // With GridUnitType.Auto the number is ignored, so 50, 15, 15 and 30 do not set
                // those heights.
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Auto) });
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Auto) });
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Auto) });
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
                g_container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Auto) });
                g_container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Grid g_progContainer = new Grid
                {
                    Padding = new Thickness(15, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                // Star weights 0.5, 0.3 and 0.2 split the band's width in that ratio, and the rows
                // take 20% and 80% of its height.
                g_progContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                g_progContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                g_progContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                g_progContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                g_progContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });

                Label courseLabel = new Label
                {
                    Text = courseNames[i_index],
                    FontSize = 22,
                    Margin = new Thickness(14, 10, 2, 2),
                    TextColor = Color.FromRgb(100, 105, 111)
                };

                Label courseLabel2 = new Label
                {
                    Text = courseIntroTitles[i_index],
                    FontSize = 13,
                    Margin = new Thickness(14, 2, 2, 2),
                    TextColor = Color.FromRgb(22, 152, 199)
                };

                Label courseLabel3 = new Label
                {
                    Text = courseIntroSubTitles[i_index],
                    FontSize = 12,
                    Margin = new Thickness(14, 2, 2, 8),
                    TextColor = Color.FromRgb(100, 105, 111)
                };

                // Each matching product adds 100 to total, and each one marked Pass or Complete
                // also adds 100 to totalComplete. For example, 4 matches with 3 finished give 300
                // out of 400.
                double total = 0;
                int totalComplete = 0;



                var validCourses = DataManager.l_ValidProducts.Where(p => l_courses.Contains(p.ProductId.ToString())).ToList();

                foreach (var item in validCourses)
                {
                    total = total + 100;
                    if (item.CurrentStatus == "Pass" || item.CurrentStatus == "Complete")
                    {
                        totalComplete = totalComplete + 100;
                    }
                }


                // Zero matches or zero finished products give 0 without dividing. Otherwise the
                // result is rounded half to even: 2 of 3 gives 66.67, shown as 67, and 1 of 8
                // gives 12.5, shown as 12.
                int percent = totalComplete == 0 || total == 0 ? 0 : (int)Math.Round((totalComplete / (double)total) * 100);
                // Number of finished matching products for the Complete label; it equals
                // totalComplete divided by 100.
                int totalComplete2 = validCourses.ToList().Where(p => p.CurrentStatus == "Pass" || p.CurrentStatus == "Complete").Count();

                Label labelTotal = new Label
                {
                    Text = s_total + " Total Courses",
                    TextColor = Color.White,
                    Margin = new Thickness(0, 7.5, 0, 0)
                };

                Label labelPercent = new Label
                {
                    Text = percent + "%",
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 7.5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.End
                };

                Label labelComplete = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = totalComplete2 + " Complete",
                    TextColor = Color.FromRgb(22, 152, 199)
                };


                StackLayout sl_container = new StackLayout
                {
                    Padding = 10
                };
                sl_container.Children.Add(labelComplete);

                // The bar is two star columns weighted percent and 100 minus percent, so 67 fills
                // about two thirds with blue.
                int percentBarWidth1 = percent;
                int percentBarWidth2 = 100 - percent;

                Grid percentGrid = new Grid
                {
                    Padding = new Thickness(15, 0, 15, 15),
                    ColumnSpacing = 0
                };
                percentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) });
                percentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });

                // A weight of 0 switches that column to a zero-width absolute size, so at 0% or
                // 100% only one colour shows. These widths replace the 75/25 weights set just
                // above.
                percentGrid.ColumnDefinitions[0].Width = new GridLength(percentBarWidth1, percentBarWidth1 == 0 ? GridUnitType.Absolute : GridUnitType.Star);
                percentGrid.ColumnDefinitions[1].Width = new GridLength(percentBarWidth2, percentBarWidth2 == 0 ? GridUnitType.Absolute : GridUnitType.Star);

                percentGrid.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(22, 152, 199), }, 0, 0);
                percentGrid.Children.Add(new BoxView { BackgroundColor = Color.White, }, 1, 0);


                g_container.Children.Add(courseLabel, 0, 0);
                g_container.Children.Add(courseLabel2, 0, 1);
                g_container.Children.Add(courseLabel3, 0, 2);
                // A dark BoxView and the totals grid share row 3, so the box paints the band
                // behind the grid.
                g_container.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 0, 3);
                g_container.Children.Add(g_progContainer, 0, 3);
                g_container.Children.Add(percentGrid, 0, 4);
                g_container.Children.Add(sl_container, 0, 5);

                // All six cells of the totals grid get a dark box. The total label then sits over
                // column 0 of row 1, and the percent label over column 2 of row 1.
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 0, 0);
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 0, 1);
                g_progContainer.Children.Add(labelTotal, 0, 1);
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 1, 0);
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 2, 0);
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 1, 1);
                g_progContainer.Children.Add(new BoxView { BackgroundColor = Color.FromRgb(97, 97, 97) }, 2, 1);
                g_progContainer.Children.Add(labelPercent, 2, 1);




                g_container.BackgroundColor = Color.White;
                percentGrid.BackgroundColor = Color.FromRgb(97, 97, 97);

                // Holds the card content with a transparent BoxView above it, because later
                // children of a Grid cell sit on top. On Android, taps therefore land on that box.
                Grid progTouchGrid = new Grid()
                {
                    Padding = 0,
                    BackgroundColor = Color.Transparent
                };

                g_frame.Content = g_container;

                progTouchGrid.Children.Add(g_container);
                progTouchGrid.Children.Add(progTouchButton);

                // The frame ends up holding the overlay grid, which replaces the g_container
                // content assigned just above.
                g_frame.Content = progTouchGrid;

                // On Android the recognizer goes on the overlay box and the bare grid is listed;
                // on other platforms it goes on the frame and the frame is listed.
                if (Device.OS == TargetPlatform.Android)
                    progTouchButton.GestureRecognizers.Add(tapRecon);
                else
                    g_frame.GestureRecognizers.Add(tapRecon);

                // Dims the tapped card. Except for the first card, it requires every matching
                // valid product of the previous card to be Pass or Complete. If that holds, it
                // pushes the course page for this display order and id list. Both exits restore
                // opacity and release _isBusy.
                tapRecon.Tapped += async (s, e) =>
                {
                    // Exchange returns the earlier value; 1 means another tap is still being
                    // handled, so this tap returns without changes.
                    if (Interlocked.Exchange(ref _isBusy, 1) != 0)
                        return;

                    g_frame.Opacity = 0.5;

                    // Rebuilds the same ascending order used to draw the cards; display orders are
                    // unique keys, so IndexOf gives this card's position.
                    List<KeyValuePair<int, List<string>>> customer = courseRoot.OrderBy(cr => cr.Key).ToList();
                    var currentIndex = customer.IndexOf(keyPair);

                    if (currentIndex != 0)
                    {
                        //Check if previous course category is complete, if not prevent access and display alert
                        KeyValuePair<int, List<string>>? kp = customer.ElementAt(currentIndex - 1);
                        // These follow the card percentage rule of 100 per product, and access is
                        // refused when they differ. A previous card with no matching products
                        // leaves both at 0 and allows access.
                        var runningTotal = 0;
                        var progress = 0;
                        var catName = "previous";
                        // catName switches from "previous" to the prior position's name when the
                        // loop reaches the last matching product.
                        List<string> courses = kp.Value.Value;

                        if (courses != null)
                        {
                            var relatedCourses = DataManager.l_ValidProducts.Where(p => courses.Contains(p.ProductId.ToString())).ToList();

                            foreach (var item in relatedCourses)
                            {
                                runningTotal = runningTotal + 100;
                                if (item.CurrentStatus == "Pass" || item.CurrentStatus == "Complete")
                                    progress = progress + 100;
                                if (runningTotal == relatedCourses.Count * 100)
                                    catName = courseNames[currentIndex - 1];
                            }
                            if (progress != runningTotal)
                            {
                                // The alert is not awaited, so opacity and the busy flag reset
                                // right away and the card can be tapped again.
                                DisplayAlert("Notice", "Please complete the " + catName + " category before progressing onto this one.", "Close");
                                g_frame.Opacity = 1;
                                Interlocked.Exchange(ref _isBusy, 0);
                                return;
                            }
                        }
                    }
                    // Awaited so that opacity and the busy flag reset only after the push has
                    // finished.
                    await this.Navigation.PushAsync(new MIRIVOCourses(displayOrder, l_courses, DataManager));
                    g_frame.Opacity = 1;
                    Interlocked.Exchange(ref _isBusy, 0);

                };
                if(Device.OS==TargetPlatform.Android)
                    sl_CourseList.Children.Add(progTouchGrid);
                else
                    sl_CourseList.Children.Add(g_frame);

                i_index++;
            }
            sl_CourseList.FadeTo(1, 250);
            lbl_NoCourses.IsVisible = sl_CourseList.Children.Count == 0;
        }

        /// <summary>
        /// Checks the connection status text from the platform settings service before launching.
        /// "no connection" shows an alert and stops. "cellular" asks for confirmation and launches
        /// only on Continue. Any other status launches at once, and the status is queried once for
        /// each comparison it reaches.
        /// </summary>
        private void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                });
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                // The confirmation is awaited on the main thread, and LaunchCourse then runs there
                // as well.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel"))
                        LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
                });
            }
            else
            {
                LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
            }
        }

        /// <summary>
        /// Records the launch, builds a key, and requests a sign-on token. The callback opens a
        /// CourseViewer and sets its web view address by checking Scorm first, then a positive
        /// CustomCourseId, and otherwise the standard course page.
        /// </summary>
        private void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            DataManager.RecordActivity(34, "Courses - Launch ProductId:" + ProductId.ToString());

            // The key joins the course id, single user id and multi user id with dashes. It uses
            // the custom course id when that is positive, and 0 for an absent user, so product 15
            // for single user 7 gives 15-7-0.
            var key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");
            s_LaunchedCourseTitle = Title;
            // The text sent as Guid describes the launch kind as custom, Scorm, a word tied to one
            // branding name, or none, followed by the platform name.
            DataManager.DataAccess.GetData("SsoSet", new List<Param>() { new Param("Session", DataManager.SessionId), new Param("Key", key), new Param("Guid", ("Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "") + "Course inside app - " + Device.OS.ToString()))}, result =>
            {
                try
                {
                    // Value is the token appended to the chosen launch address.
                    var s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The viewer gets its title from s_LaunchedCourseTitle and is pushed
                        // before its web view source is set.
                        var courseViewer = new CourseViewer(DataManager, s_LaunchedCourseTitle);
                        this.Navigation.PushAsync(courseViewer);
                        if (Scorm)
                        {
                            // Scorm is checked before the custom course id, so a Scorm launch wins
                            // when both are set.
                            courseViewer.wv_WebView.Source = (DataManager.Options.ConsoleRootUrl + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid);
                        }
                        else if (CustomCourseId > 0)
                        {
                            courseViewer.wv_WebView.Source = "https://customcourse.coursehost.example/?sso=" + s_SsoGuid;
                        }
                        else
                        {
                            courseViewer.wv_WebView.Source = (DataManager.Options.ConsoleRootUrl + "/course/squirrel.aspx?sso=" + s_SsoGuid);
                        }
                    });
                }
                catch (Exception e)
                {
                    // A failure to read the token goes to the shared handler, and no viewer is
                    // opened.
                    DataManager.GenericFaultHandling(e);
                }
            });
        }
    }
}

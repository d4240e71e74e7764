/*
 * Shows a searchable, filterable timeline of one user's training records, newest first and grouped
 * under year headers. Loading runs as a chain of asynchronous callbacks: the products used (only
 * when none are cached yet), then the user's training record documents, then the record query.
 * Each result moves back to the main thread before it touches any control. DrawTimeline rebuilds
 * the list from the cached records after every search keystroke and every time the filter overlay
 * closes, reading the search text and FilterStates. The filter overlay edits a temporary copy of
 * the selection, and only Apply copies it into FilterStates. Tapping a row opens a news item, a
 * resource or an attached document, with a guard against repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built entirely in code. The constructor lays out a grid whose rows hold the optional
    /// nav buttons, the search and options bar, and the list area, where the list, the empty
    /// message and the spinner share one cell.
    /// </summary>
    public class StatsTimeline : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared app state: options, session id, the current single or multi user, cached products
        /// used and training record documents, and the data access used for every call on this
        /// page.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Stats page that hosts this timeline. When null, the nav buttons are not added and the
        /// constructor may fetch products on its own.
        /// </summary>
        private Stats s_ParentPage;

        /// <summary>
        /// Drawn over the list in the same grid cell and shown when a load or a redraw yields no
        /// rows.
        /// </summary>
        private Label lbl_NoRecordsMsg;
        /// <summary>
        /// The timeline list. Its ItemsSource is replaced as a whole by DrawTimeline, and it is set
        /// to null while a new user's records load.
        /// </summary>
        private ListView lv_List;
        /// <summary>
        /// Spinner sharing the list's cell. It starts running and stops only once records are drawn
        /// or found empty.
        /// </summary>
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// User whose records are shown. It is set once the documents for that user arrive, and it
        /// is used by Add Training Record and by document lookups on tap.
        /// </summary>
        private int i_CurrentMultiUserId;
        /// <summary>
        /// Search box. It starts disabled and is enabled by the first DrawTimeline, so it cannot be
        /// typed into before records exist.
        /// </summary>
        private CustomEntry e_Search;
        private Button btn_ApplyFilters;
        private Button btn_AddTrainingRecord;
        private TapGestureRecognizer tap_MoreOptions = new TapGestureRecognizer();
        /// <summary>
        /// Every item DrawTimeline has kept, across all redraws. FilterScreen takes one item per
        /// category from it to build the checkbox list.
        /// </summary>
        private List<TrainingRecordListViewItem> l_GlobalItemstoDraw = new List<TrainingRecordListViewItem>();
        /// <summary>
        /// Applied category selection compared against each item's CurrentFilter. Null means no
        /// filtering, so every category is shown.
        /// </summary>
        private List<string> FilterStates;
        /// <summary>
        /// Working copy edited by the filter checkboxes. It only becomes FilterStates when Apply is
        /// pressed, and null here also means all categories.
        /// </summary>
        private List<string> temporaryFilterStates;
        /// <summary>
        /// Raw records from the last record query for i_CurrentMultiUserId. They are filtered and
        /// sorted afresh on each DrawTimeline.
        /// </summary>
        private List<MIRIVOTrainingRecord> l_MIRIVO = new List<MIRIVOTrainingRecord>();
        /// <summary>
        /// Set while a row tap is being handled so further taps are ignored. Success paths, failure
        /// paths and an 8-second timer each clear it.
        /// </summary>
        private bool _rowAction = false;
        private List<TrainingRecordDocument> _trainingRecordDocuments;
        private TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
        private Grid g_Main;
        /// <summary>
        /// Blocks a second Add Training Record push. OnAppearing clears it when the page is shown
        /// again.
        /// </summary>
        private bool IsNavigating;

        #region Navigation
        /// <summary>
        /// Builds the whole UI, then starts loading. With products already cached it loads the
        /// logged-in user's record straight away. With none cached and no parent page, it first
        /// downloads products. With none cached and a parent page, it requests nothing and leaves
        /// the spinner running.
        /// </summary>
        public StatsTimeline(DataManager dataManager, Stats ParentPage) : base(false)
        {
            //Load the parameters into objects we are going to use
            DataManager = dataManager;

            // if null, we arent from the stats page, we need to pass null into the NavButtons so that we dont show the links
            s_ParentPage = ParentPage;

            //Change the background colour of our page based upon the options loaded from the Trained app
            BackgroundColor = DataManager.Options.PageBackground;

            //Get rid of our padding for our menu control
            Padding = 0;

            //Get the page title from the options, or keep it the same as before
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Timeline") ? DataManager.Options.PageTitles["Timeline"] : "Timeline";

            //Work out whether we have the back button configured
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);

            //Work out whether we want the menu button on the navbar
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            //Adds a background image if there is one configured
            if (DataManager.Options.BackgroundImage != null)
            {
                // Set only when configured, so a null option does not replace the page's existing
                // background image.
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            // Grid rows, in order: 0 auto for the nav buttons, 1 auto for the search box and
            // options button, 2 auto, and 3 star for the list, the empty label and the spinner. A
            // fixed row 4 is appended below for the add button when the user may add records.
            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //if multi user is null, remove any nav bar, 
            //if either of them are null, this object is from the home page dashboard, so dont show the nav bar buttons
            if (DataManager.MultiUser != null && s_ParentPage != null)
            {
                // Added without a position, so it lands at row 0, column 0 and becomes
                // Children[0]. ScrollNavButtonIntoView, ChangeMyStatsLabel and the Add Training
                // Record title lookup all rely on finding it at that index.
                g_Main.Children.Add(new StatsNavButtons(DataManager, s_ParentPage, StatsPage.Timeline));
            }


            //Add our search Box
            e_Search = new CustomEntry
            {
                Text = "",
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 45,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Every keystroke logs the search text and rebuilds the whole list with the new text
            // as a case-insensitive description filter.
            e_Search.TextChanged += (sender, e) =>
            {
                DataManager.RecordActivity(37, "Courses - Search Text Changed - " + e_Search.Text);
                DrawTimeline();
            };

            // The 55 right margin leaves room for the 45-wide options button plus its 10 right
            // margin, which sits in the same grid cell at its end.
            Frame fr_SearchBox = new Frame {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0),
                Content = e_Search,
                HeightRequest = 50,
                Margin = new Thickness(0, 0, 55, 0)
            };

            //Add the layout we use for our filter button
            Frame fr_MoreOptions = new Frame
            {
                HeightRequest = 45,
                WidthRequest = 45,
                IsClippedToBounds = true,
                BackgroundColor = DataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 10, 10, 10),
                Content =
                        new Grid
                        {
                            Padding = 0,
                            Margin = 0,
                            Children = {
                                new CachedImageExtended
                                {
                                    // The transparent BoxView layered over this image fills the
                                    // frame, so taps on the whole button area reach the gesture
                                    // recogniser on the frame.
                                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptions.png"),
                                    HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
                                    DownsampleToViewSize = true,
                                    HeightRequest = 35,
                                    Margin = new Thickness(10)
                                },
                                new BoxView
                                {
                                    BackgroundColor = Color.Transparent,
                                    HorizontalOptions = LayoutOptions.Fill,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HeightRequest = 30
                                }
                            }
                        }
            };
            // Both frames go into row 1 and overlap. The options frame is aligned to the end, and
            // the search frame's right margin keeps it clear.
            g_Main.Children.Add(fr_SearchBox, 0, 1);
            g_Main.Children.Add(fr_MoreOptions, 0, 1);
            fr_MoreOptions.GestureRecognizers.Add(tap_MoreOptions);
            // Opens the filter overlay. A new overlay is built on each tap from the current
            // FilterStates.
            tap_MoreOptions.Tapped += (sender, e) => { FilterScreen(); };

            //Show the add training record button and frame if the users has the right to add a training record
            if (DataManager.MultiUser != null && DataManager.MultiUser.TrainingRecordAdmin.HasValue && DataManager.MultiUser.TrainingRecordAdmin.Value == 1)
            {
                btn_AddTrainingRecord = new Button
                {
                    Text = "Add Training Record",
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    FontFamily = DataManager.Options.TextFamily,
                    TextColor = DataManager.Options.ButtonText,
                    FontSize = 15,
                    CornerRadius = 0,
                };
                // Pushes the history page for the user currently shown. IsNavigating blocks double
                // pushes until OnAppearing runs again.
                btn_AddTrainingRecord.Clicked += (sender, e) =>
                {
                    if (IsNavigating)
                    {
                        return;
                    }

                    IsNavigating = true;
                    btn_AddTrainingRecord.IsEnabled = false;

                    // Viewing your own record gives "My Training Record". Anyone else starts with
                    // an empty title, which is then filled from the nav buttons' name label.
                    string Title = DataManager.MultiUser.MultiUserId == i_CurrentMultiUserId ? "My Training Record" : "";
                    if (Title.Length == 0)
                    {
                        //Get the title if we are from a collegue profile
                        StatsNavButtons np = g_Main.Children[0] as StatsNavButtons;
                        if (np != null)
                        {
                            // Walks down from the page content, expecting ScrollView, then
                            // StackLayout, then Grid, and takes that grid's first Label as the
                            // displayed name.
                            Label lbl_Firstname = (Label)(((Grid)((StackLayout)((ScrollView)((Grid)base.Content).Children[0]).Content).Children[0]).Children.FirstOrDefault(f => f is Label));

                            if (lbl_Firstname != null)
                            {
                                // Keeps the text before the first space. For example, a label
                                // reading "A B" gives "A's  Training Record", with two spaces kept
                                // as written.
                                Title = lbl_Firstname.Text.Split(' ')[0] + "'s  Training Record";
                            }
                        }
                    }

                    DataManager.RecordActivity(34, "Stats - Training Record - Add Training Record Button");
                    // The push is not awaited, so the button is re-enabled straight after the push
                    // is started.
                    Navigation.PushAsync(new TrainingRecordHistory(DataManager, i_CurrentMultiUserId, Title));
                    Task.Delay(500);
                    btn_AddTrainingRecord.IsEnabled = true;
                };
                var btn_AddTrainingRecordFrame = new Frame
                {
                    HasShadow = false,
                    BackgroundColor = DataManager.Options.Transparent,
                    Padding = 3,
                    Content = btn_AddTrainingRecord
                };
                // Row 4 exists only for admins. A fixed 50 height keeps the button visible below
                // the star-sized list row.
                g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                g_Main.Children.Add(btn_AddTrainingRecordFrame, 0, 4);
            }


            //Add our list view
            lv_List = new ListView
            {
                RowHeight = 60,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Each row is drawn by this template from the TrainingRecordListViewItem objects that
            // DrawTimeline produces.
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconMoreText));
            lv_List.ItemTapped += ItemClicked;
            // Row 3 is shared by the list, the no-records label and the spinner. Visibility
            // toggles decide which of them the user sees.
            g_Main.Children.Add(lv_List, 0, 3);

            //Add our no records label
            lbl_NoRecordsMsg = new Label
            {
                Text = "No Records",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Main.Children.Add(lbl_NoRecordsMsg, 0, 3);

            //Add our Activity Indicator
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Main.Children.Add(ai_Loading, 0, 3);

            // Every control is created before the load calls below, so their callbacks can safely
            // reference the fields.
            Content = g_Main;

            //Check we aren't already loading the courses
            if (DataManager.l_ProductsUsed.Count == 0)
            {
                // Products are fetched here only when no parent page exists.
                // GetProductsUsedCompleted then loads the user's record itself.
                if (s_ParentPage == null)
                {
                    DataManager.DataAccess.GetData("GetProductsUsed",
                    new List<Param>
                    {
                        {new Param("Session", DataManager.SessionId)}
                    }, GetProductsUsedCompleted);
                }
            }
            else
            {
                // Products are already cached, so the icons DrawTimeline needs are available and
                // the record can load at once.
                LoadLoggedInUserTrainingRecord();
            }
        }

        /// <summary>
        /// Clears the navigation guard when the page becomes visible again, for example after
        /// returning from the pushed history page.
        /// </summary>
        protected override void OnAppearing() 
        {
            IsNavigating = false;

            base.OnAppearing();
        }

        /// <summary>
        /// Scrolls the nav buttons into view when they are present. Without them Children[0] is the
        /// search frame, the cast yields null, and the call does nothing.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            StatsNavButtons np = ((Grid)Content).Children[0] as StatsNavButtons;
            if (np != null)
            {
                np.DelayedScrollIntoView(deviceWidth);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Finds the profile we are viewing if we have one, and downloads the records from the MIRIVO
        /// </summary>
        internal void LoadLoggedInUserTrainingRecord()
        {
            // A single user has no multi user record, so 0 is sent as the id in that case.
            int MultiUserId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 0;
            // Prefers the single user's name and falls back to the multi user's, so at least one
            // of the two must be set.
            string Name = DataManager.SingleUser != null ? DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname :
                                DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            string Position = DataManager.MultiUser != null && !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ?
                                    DataManager.MultiUser.Position : "";
            // Starts the documents-then-records load chain for the logged-in user.
            LoadTrainingRecord(MultiUserId, Name, Position);
        }

        /// <summary>
        /// Does Stuff after the products are downloaded
        /// </summary>
        /// <param name="result"></param>
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result, true, null);
                // Only active products are kept. DrawTimeline skips standard e-Learning rows whose
                // product is not in this list.
                DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active).ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadLoggedInUserTrainingRecord();
                });
            }
            catch (Exception e)
            {
                // Any failure while reading or filtering the result goes to the shared fault
                // handler, and no record load is started.
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Does Stuff after the training record documents are downloaded
        /// </summary>
        /// <param name="result"></param>
        private void GetProductDocumentsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.TrainingRecordDocuments = DataManager.DataAccess.GetList<TrainingRecordDocument>(result, true, null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadLoggedInUserTrainingRecord();
                });
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Renames the "MY STATS" label on the nav buttons. When no nav buttons were added, it does
        /// nothing.
        /// </summary>
        internal void ChangeMyStatsLabel(string Name = "MY STATS")
        {
            //Get the nav buttons at the top of the screen
            StatsNavButtons np = ((Grid)Content).Children[0] as StatsNavButtons;
            if (np != null)
            {
                np.ChangeMyStatsLabel(Name);
            }
        }


        /// <summary>
        /// Loads another user's timeline in two steps. The user's documents are fetched first and
        /// stored on DataManager, then the UI is reset and the record query is sent. Name and
        /// Position are accepted here but not used by this method.
        /// </summary>
        internal void LoadTrainingRecord(int MultiUserId, string Name, string Position)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_TrainingRecordDocuments",
                new List<Param>{
                        new Param("MultiUserId", MultiUserId)
                    },
                ar =>
                {
                    try
                    {
                        // Overwrites the shared document cache that DrawTimeline and ItemClicked
                        // use to decide which rows have an attachment.
                        DataManager.TrainingRecordDocuments = DataManager.DataAccess.GetList<TrainingRecordDocument>(ar, true, null);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The current user changes only after the documents succeed, so Add
                            // Training Record and document taps use the user whose documents are
                            // cached.
                            i_CurrentMultiUserId = MultiUserId;

                            // Clears the old rows and shows the spinner, so records from a
                            // previous user are not shown while the new query runs.
                            lv_List.ItemsSource = null;
                            ai_Loading.IsVisible = true;
                            ai_Loading.IsRunning = true;
                            lbl_NoRecordsMsg.IsVisible = false;

                            // The result arrives in GetMultiUserTrainingRecordsCompleted, which
                            // either draws the timeline or shows the empty message.
                            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "TrainingRecordStatsQuery",
                                new List<Param>{
                                new Param("MultiUserId",MultiUserId)
                            }, GetMultiUserTrainingRecordsCompleted);
                        });
                    }
                    catch (Exception e)
                    {
                        // On failure the current user, the list and the spinner are left as they
                        // were, and no record query is sent.
                        DataManager.GenericFaultHandling(e);
                    }
                }
            );
        }

        /// <summary>
        /// Updates our UI with the nwe training record
        /// </summary>
        /// <param name="result"></param>
        private void GetMultiUserTrainingRecordsCompleted(IAsyncResult result)
        {
            try
            {
                // Assigned off the main thread. Only main-thread code reads it afterwards, through
                // DrawTimeline.
                l_MIRIVO = DataManager.DataAccess.GetList<MIRIVOTrainingRecord>(result, true, null);

                if (l_MIRIVO != null && l_MIRIVO.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DrawTimeline();
                    });

                }
                else
                {
                    // A null or empty result shows "No Records" and stops the spinner.
                    // DrawTimeline is not called, so the search box stays disabled.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_NoRecordsMsg.IsVisible = true;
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
        #endregion
        #region Screen Drawing Methods

        /// <summary>
        /// Rebuilds the list from l_MIRIVO. It keeps records whose description contains the search
        /// text, ignoring case, and whose start date is not blank, sorted newest first. It drops
        /// categories outside FilterStates, inserts a header item whenever the year changes, and
        /// sets each row's icon by supplier, removing rows the user may not see.
        /// </summary>
        private void DrawTimeline()
        {
            List<TrainingRecordListViewItem> l_ItemsToDraw = new List<TrainingRecordListViewItem>();
            MIRIVOTrainingRecord previousTrainingRecord = null;

            // A null search text is treated as empty, so Contains matches every description.
            string s_Search = "";
            if (e_Search.Text != null)
            {
                s_Search = e_Search.Text;
            }


            // Records with a null description or a blank start date are dropped before sorting,
            // because the sort parses StartDate and uses its Value.
            foreach (var tr in l_MIRIVO
                        .Where(w => w.Description != null && w.Description.ToLower().Contains(s_Search.ToLower()) && !string.IsNullOrWhiteSpace(w.StartDate))
                        .OrderByDescending(o => Bravatec.Xamarin.Forms.HelperMethods.GetMirivoDateTime(o.StartDate).Value))
            {
                if (tr != null)
                {
                    //Workout what icon to display
                    TrainingRecordListViewItem trlvi_Item = new TrainingRecordListViewItem
                    {
                        TitleTextColour = DataManager.Options.DarkText,
                        HeaderTextColour = DataManager.Options.DarkerGrey,
                        DescriptionTextColour = DataManager.Options.DarkerGrey,
                        BackgroundColour = Color.White,
                        Description = tr.Description.ConvertUnicode(),
                        EndDate = tr.EndDate,
                        MultiUserId = tr.MultiUserId,
                        Outcome = tr.Outcome.ConvertUnicode(),
                        ProductId = tr.ProductId,
                        StartDate = tr.StartDate,
                        Supplier = tr.Supplier.ConvertUnicode(),
                        DividerColour = Color.LightGray,

                        dm = DataManager,
                        CurrentFilter = GetFilterState(DataManager, tr.Supplier)
                    };

                    // With no filter, every category passes. Otherwise the item's category label
                    // must be one of the selected ones.
                    if (FilterStates == null || FilterStates.Contains(trlvi_Item.CurrentFilter))
                    {
                        // Records arrive newest first, so a header is needed only for the first
                        // kept record and wherever the year differs from the previous kept record.
                        // For example, 2021, 2021, 2020 gives a header before the first row and
                        // before the third.
                        if (previousTrainingRecord == null || Bravatec.Xamarin.Forms.HelperMethods.GetMirivoDateTime(tr.StartDate).Value.Year != Bravatec.Xamarin.Forms.HelperMethods.GetMirivoDateTime(previousTrainingRecord.StartDate).Value.Year)
                        {
                            // Header row: it carries only the start date with ShowDate on, so the
                            // template shows the year rather than record details.
                            TrainingRecordListViewItem trlvi_Year = new TrainingRecordListViewItem
                            {
                                StartDate = tr.StartDate,
                                ShowDate = true,
                                ShowDefault = false,
                                BackgroundColour = Color.Transparent,
                                dm = DataManager
                            };
                            l_ItemsToDraw.Add(trlvi_Year);
                        }

                        previousTrainingRecord = tr;

                        // A right-hand icon marks rows that can be opened: those with a cached
                        // document whose TrainingRecordId matches ProductId, plus every resource
                        // and news row.
                        if ((DataManager.TrainingRecordDocuments != null && DataManager.TrainingRecordDocuments.Any(t => t.TrainingRecordId == tr.ProductId))
                            || (tr.Supplier == "*BRAVATEC e-Learning Resource" || tr.Supplier == "*BRAVATEC e-Learning News"))
                        {
                            var gridLayout = new Grid
                            {
                                Margin = new Thickness(0, 0, 5, 0),
                                RowDefinitions = { new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) } },
                                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(38, GridUnitType.Absolute) } },
                                VerticalOptions = LayoutOptions.Center
                            };
                            gridLayout.Children.Add(new CachedImageExtended
                            {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_trainingrecord_grey.png"),
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                DownsampleToViewSize = true
                            }, 0, 0);
                            trlvi_Item.RightIcon = gridLayout;
                        }

                        // Set by the switch below when a row must be hidden, for example when the
                        // user lacks the admin flag or the product is unknown.
                        bool skip = false;

                        // Default padding for bundled icons. It is cleared to 0 when a product's
                        // own image is used instead.
                        trlvi_Item.IconPadding = 12;
                        // Chooses the icon, and whether the row is hidden, by supplier. Any
                        // supplier not listed gets the news icon.
                        switch (tr.Supplier)
                        {
                            case "*BRAVATEC e-Learning":    //* should stop it being a clashable id
                            case "*BRAVATEC e-Learning Custom":    //* should stop it being a clashable id

                                // A part-complete course is shown as "Incomplete", with today's
                                // date written as yyyyMMdd into EndDate.
                                if (tr.Outcome == "Part Complete")
                                {
                                    trlvi_Item.Outcome = "Incomplete";
                                    trlvi_Item.EndDate = DateTime.Now.ToString("yyyyMMdd");
                                }
                                if (tr.Supplier == "*BRAVATEC e-Learning")
                                {
                                    // Standard courses are matched to products by ProductId. A
                                    // course with no active product entry is hidden.
                                    ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == tr.ProductId);
                                    if (pu != null)
                                    {
                                        trlvi_Item.IconUrl = ImageSource.FromUri(new Uri(Bravatec.Xamarin.Forms.HelperMethods.GetUrl(pu.IconUrl)));
                                        trlvi_Item.IconPadding = 0;
                                    }
                                    else
                                    {
                                        skip = true;
                                    }
                                }
                                else if (tr.Supplier == "*BRAVATEC e-Learning Custom")
                                {
                                    // Custom courses are matched by CustomCourseId instead. When
                                    // none matches, the row stays visible with no icon set.
                                    ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.CustomCourseId == tr.ProductId);
                                    if (pu != null)
                                    {
                                        trlvi_Item.IconUrl = ImageSource.FromUri(new Uri(Bravatec.Xamarin.Forms.HelperMethods.GetUrl(pu.ImageUrl)));
                                        trlvi_Item.IconPadding = 0;
                                    }
                                }
                                break;


                            case "*BRAVATEC e-Learning Complaint":
                                // Complaint rows appear only when ComplaintsAdmin equals 1. The
                                // incident, enforcement liaison and enquiry cases below follow the
                                // same rule with their own admin flags.
                                if (DataManager.MultiUser.ComplaintsAdmin.HasValue && DataManager.MultiUser.ComplaintsAdmin.Value == 1)
                                {
                                    trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_complaint.png");
                                }
                                else
                                {
                                    skip = true;
                                }
                                break;
                            case "*BRAVATEC e-Learning Incident":
                                if (DataManager.MultiUser.IncidentAdmin.HasValue && DataManager.MultiUser.IncidentAdmin.Value == 1)
                                {
                                    trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_incident.png");
                                }
                                else
                                {
                                    skip = true;
                                }
                                break;
                            case "*BRAVATEC e-Learning Enforcement Liaison":
                                if (DataManager.MultiUser.EnforcementLiaisonAdmin.HasValue && DataManager.MultiUser.EnforcementLiaisonAdmin.Value == 1)
                                {
                                    trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_enforcement_liaison.png");
                                }
                                else
                                {
                                    skip = true;
                                }
                                break;
                            case "*BRAVATEC e-Learning Enquiry":
                                if (DataManager.MultiUser.EnquiriesAdmin.HasValue && DataManager.MultiUser.EnquiriesAdmin.Value == 1)
                                {
                                    trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_enquiry.png");
                                }
                                else
                                {
                                    skip = true;
                                }
                                break;
                            
                            case "*BRAVATEC e-Learning News":
                                // News rows are hidden when the multi user's MultiId is 2805 and
                                // shown with the news icon otherwise.
                                if (DataManager.MultiUser.MultiId == 2805)
                                {
                                    skip = true;
                                }
                                else
                                {
                                    trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_news.png");
                                }
                                break;
                            case "*BRAVATEC Appraisal":
                                // The supplier text is rewritten, and the description is replaced
                                // by a label that depends on MultiId ("Review" or "PDR" for the
                                // two listed ids, "Appraisal" for any other).
                                trlvi_Item.Supplier = "*BRAVATEC e-Learning Appraisal*";
                                if (DataManager.MultiUser.MultiId == 29517)
                                {
                                    trlvi_Item.Description = "Review";
                                }
                                else if (DataManager.MultiUser.MultiId == 18870)
                                {
                                    trlvi_Item.Description = "PDR";
                                }
                                else
                                {
                                    trlvi_Item.Description = "Appraisal";
                                }
                                trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_appraisal.png");
                                break;
                            case "*BRAVATEC e-Learning Resource":
                                trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_resource.png");
                                break;
                            case "*BRAVATEC Role":
                                trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_role.png");
                                break;
                            case "*BRAVATEC Event":
                                trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_event.png");
                                break;
                            default:
                                trlvi_Item.IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_news.png");
                                break;
                        }

                        // Items are added only when not skipped. Each kept item is added to both
                        // the list being drawn and the cumulative list that FilterScreen reads.
                        if (!skip)
                        {
                            l_GlobalItemstoDraw.Add(trlvi_Item);
                            l_ItemsToDraw.Add(trlvi_Item);
                        }
                    }
                }
            }

            // Applies the new rows, turns on search, shows "No Records" when nothing passed the
            // filters, and stops the spinner.
            Device.BeginInvokeOnMainThread(() =>
            {
                e_Search.IsEnabled = true;

                lv_List.ItemsSource = l_ItemsToDraw;
                lbl_NoRecordsMsg.IsVisible = l_ItemsToDraw.Count == 0 ? true : false;
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
            });
        }

        /// <summary>
        /// Maps a supplier to the category label used by both the filter checkboxes and
        /// FilterStates. Any unlisted supplier maps to "Training Records". The dm parameter
        /// supplies the page titles used for the resource label.
        /// </summary>
        private string GetFilterState(DataManager dm, string Supplier)
        {
            switch (Supplier)
            {
                case "*BRAVATEC e-Learning":
                    return "eLearning";
                case "*BRAVATEC e-Learning Custom":
                    return "Custom Courses";
                case "*BRAVATEC e-Learning Complaint":
                    return "Complaints";
                case "*BRAVATEC e-Learning Incident":
                    return "Incident";
                case "*BRAVATEC e-Learning Enforcement Liaison":
                    return "Enforcement Liaison";
                case "*BRAVATEC e-Learning Enquiry":
                    return "Enquiry";
                case "*BRAVATEC e-Learning News":
                    return "News Items";
                case "*BRAVATEC Appraisal":
                    return "Appraisal";
                case "*BRAVATEC e-Learning Resource":
                    // The label follows the configured page title for "Bookshelf". With no title
                    // configured it becomes "Bookshelf items".
                    return (dm.Options.PageTitles != null && dm.Options.PageTitles.Keys.Contains("Bookshelf") ? dm.Options.PageTitles["Bookshelf"] : "Bookshelf") + " items";
                case "*BRAVATEC Role":
                    return "Roles";
                case "*BRAVATEC Event":
                    return "Events";
                default:
                    return "Training Records";
            }
        }

        #endregion

        #region Filter Options
        /// <summary>
        /// Builds and shows the filter overlay. Title and close button sit in row 0, a scrolling
        /// list of checkboxes in row 1 ("All" plus one per category seen so far), and Apply in row
        /// 2. Checkbox changes edit temporaryFilterStates, and CloseFilterScreen decides whether
        /// they replace FilterStates.
        /// </summary>
        private void FilterScreen()
        {
            //copy our existing filters
            if (FilterStates != null)
            {
                // The copy lets checkbox changes be thrown away on close without touching the
                // applied filter.
                temporaryFilterStates = new List<string>(FilterStates);
            }


            //Create the screen that lets us select the filters
            Frame fr_Filter = new Frame
            {
                Padding = new Thickness(5, 0),
                Margin = 5,
                BackgroundColor = Color.White,
                BorderColor = Color.Gray
            };
            var fr_FilterScreen = fr_Filter;
            Grid grd_Filter = new Grid
            {
                Margin = 10
            };
            grd_Filter.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) }
            );
            grd_Filter.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }	//scroll section
            );
            grd_Filter.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) }
            );

            fr_FilterScreen.Content = grd_Filter;

            //Add our title
            grd_Filter.Children.Add(
                            new FontLabel
                            {
                                Text = "Filters",
                                TextColor = DataManager.Options.DarkText,
                                FontSize = 20,
                                FontFamily = DataManager.Options.TextFamilyBold,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Start
                            }
        );

            //Add our close button
            Frame fr_CloseScreenButton = new Frame
            {
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = Color.LightGray,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 10, 10, 10),
                Content =
                        new Grid
                        {
                            Padding = 0,
                            Margin = 0,
                            Children = {
                            new CachedImageExtended
                            {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"),
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                DownsampleToViewSize = true,
                                HeightRequest = 30,
                                Margin = new Thickness(10)
                            },
                            new BoxView
                            {
                                BackgroundColor = Color.Transparent,
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill
                            }
                        }
                        }
            };

            grd_Filter.Children.Add(fr_CloseScreenButton);
            fr_CloseScreenButton.GestureRecognizers.Add(tap_CloseScreen);

            // Closing with the cross passes false, so the edits in temporaryFilterStates are
            // discarded and FilterStates stays as it was.
            tap_CloseScreen.Tapped += (sender2, e2) =>
            {
                CloseFilterScreen(fr_FilterScreen, false);
            };
            //Create our scroll with the checkboxes for the filters
            StackLayout sl_Checks = new StackLayout();

            // One representative item per CurrentFilter value, so each category gets one checkbox
            // in first-seen order.
            List<TrainingRecordListViewItem> l_ItemsToFilter = l_GlobalItemstoDraw.GroupBy(s => s.CurrentFilter).Select(s => s.First()).ToList();

            // ClassId "All" marks this row. sw_State_Checked finds the All checkbox and tells it
            // apart from the category rows by this ClassId.
            Grid grd_AllCheckLine = new Grid { ClassId = "All" };
            grd_AllCheckLine.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            );
            grd_AllCheckLine.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            );
            grd_AllCheckLine.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute) }
            );
            grd_AllCheckLine.Children.Add(
                            new FontLabel
                            {
                                Text = "All",
                                TextColor = DataManager.Options.DarkText,
                                FontSize = 14,
                                FontFamily = DataManager.Options.TextFamilyLight,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Start,
                                Margin = new Thickness(10, 0, 0, 0)
                            }
            );


            // "All" starts checked only when no filter is applied.
            Checkbox cb = new Checkbox
            {
                ClassId = "All",
                IsChecked = FilterStates == null ? true : false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 0)
            };


            grd_AllCheckLine.Children.Add(cb, 1, 0);
            sl_Checks.Children.Add(grd_AllCheckLine);
            // Every checkbox shares one handler, which tells the rows apart by ClassId.
            cb.OnCheckChanged += sw_State_Checked;

            foreach (TrainingRecordListViewItem trlvi_Item in l_ItemsToFilter.Where(w => !string.IsNullOrWhiteSpace(w.CurrentFilter)))
            {
                // The row and its checkbox both carry the category label as ClassId, and that
                // label is what gets stored in the filter lists.
                Grid grd_CheckLine = new Grid { ClassId = trlvi_Item.CurrentFilter };
                grd_CheckLine.RowDefinitions.Add(
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                );
                grd_CheckLine.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                );
                grd_CheckLine.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Absolute) }
                );
                grd_CheckLine.Children.Add(
                                new FontLabel
                                {
                                    Text = trlvi_Item.CurrentFilter,
                                    TextColor = DataManager.Options.DarkText,
                                    FontSize = 14,
                                    FontFamily = DataManager.Options.TextFamilyLight,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    Margin = new Thickness(10, 0, 0, 0)
                                }
                );

                // Checked when no filter is applied or when this category is in the applied
                // filter.
                Checkbox cb2 = new Checkbox
                {
                    IsChecked = FilterStates == null || (FilterStates != null && FilterStates.Contains(trlvi_Item.CurrentFilter)) ? true : false,
                    ClassId = trlvi_Item.CurrentFilter,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                grd_CheckLine.Children.Add(cb2, 1, 0);
                cb2.OnCheckChanged += sw_State_Checked;
                sl_Checks.Children.Add(grd_CheckLine);
            }


            ScrollView sv_Check = new ScrollView();
            sv_Check.Content = sl_Checks;
            // Row 1 is star-sized, so a long category list scrolls between the fixed title and
            // Apply rows.
            grd_Filter.Children.Add(sv_Check, 0, 1);

            //Add our Apply button
            btn_ApplyFilters = new Bravatec.Xamarin.Forms.BackgroundButton
            {
                BackgroundColor = DataManager.Options.Primary,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Text = "Apply Filters",
                Margin = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grd_Filter.Children.Add(btn_ApplyFilters, 0, 2);
            btn_ApplyFilters.Clicked += (sender2, e2) =>
            {
                // Apply passes true, so the working selection becomes FilterStates before the
                // timeline is redrawn.
                CloseFilterScreen(fr_FilterScreen, true);
            };

            if (g_Main.Children.Contains(fr_FilterScreen) == false)
            {
                // The overlay spans column 0 and every grid row, including the optional add button
                // row, so it covers the whole page.
                g_Main.Children.Add(fr_FilterScreen, 0, 1, 0, g_Main.RowDefinitions.Count);
            }
        }

        /// <summary>
        /// Closes the overlay and redraws the timeline. With SaveFilter set, a copy of
        /// temporaryFilterStates becomes the applied filter, and null clears filtering.
        /// </summary>
        private void CloseFilterScreen(Frame fr_FilterScreen, bool SaveFilter)
        {
            if (SaveFilter)
            {

                if (temporaryFilterStates != null)
                {
                    // A copy is taken, so later checkbox edits do not change the applied filter.
                    FilterStates = new List<string>(temporaryFilterStates);
                }
                else
                {
                    FilterStates = null;
                }

            }

            // The fade runs for its default length. The timer below then hides the overlay after
            // 250 ms.
            fr_FilterScreen.FadeTo(0);
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                fr_FilterScreen.IsVisible = false;
                // Opacity is restored once the overlay is hidden, so the frame is fully opaque if
                // it is shown again.
                fr_FilterScreen.Opacity = 1;
                // Returning false makes this a one-shot timer.
                return false;
            });


            // Redraws even when cancelled. FilterStates is then unchanged, so the list only
            // reflects any new search text.
            DrawTimeline();
        }

        /// <summary>
        /// Keeps temporaryFilterStates in step with the checkboxes. It reaches the sibling
        /// checkboxes through the parent row grid and its StackLayout.
        /// </summary>
        private void sw_State_Checked(object sender, EventArgs e)
        {
            Checkbox sw_Sender = (Checkbox)sender;
            var g_Parent = (Grid)sw_Sender.Parent;
            StackLayout sl_Checks = (StackLayout)g_Parent.Parent;

            //if all is pressed the all the other need to be switched on or off
            if (sw_Sender.ClassId == "All")
            {
                // Checking All checks every category and sets the working selection to null,
                // meaning everything. Unchecking All changes nothing else.
                if (sw_Sender.IsChecked)
                {
                    foreach (var g_SubLine in sl_Checks.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId))
                    {
                        Checkbox cb = ((Checkbox)((Grid)g_SubLine).Children.FirstOrDefault(f => f is Checkbox));
                        if (cb != null)
                        {
                            cb.IsChecked = true;
                        }
                    }
                    temporaryFilterStates = null;
                }
            }
            else
            {
                // Unchecking a category also unchecks All, because the selection is no longer
                // complete.
                if (!sw_Sender.IsChecked)
                {
                    //if one is switched off then make sure we switch the all switch off so we dont have that on
                    foreach (var g_SubLine in sl_Checks.Children.Where(w => w is Grid && w.ClassId == "All"))
                    {
                        Checkbox cb = ((Checkbox)((Grid)g_SubLine).Children.FirstOrDefault(f => f is Checkbox));
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }

                    //now we need to get all the atually selected records from our screen
                    if (temporaryFilterStates == null)
                    {
                        foreach (var g_SubLine in sl_Checks.Children.Where(w => w is Grid && w.ClassId != "All" && w.ClassId != sw_Sender.ClassId))
                        {
                            Checkbox cb = ((Checkbox)((Grid)g_SubLine).Children.FirstOrDefault(f => f is Checkbox));
                            if (cb != null)    //shouldn't be needed, but still, just in case
                            {
                                if (cb.IsChecked)
                                {
                                    if (temporaryFilterStates == null)
                                    {
                                        temporaryFilterStates = new List<string> { cb.ClassId };
                                    }
                                    else
                                    {
                                        temporaryFilterStates.Add(cb.ClassId);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With an explicit list, the category is removed. An empty list collapses
                        // to null, which the timeline treats as no filter, so all categories show
                        // again.
                        temporaryFilterStates.Remove(sw_Sender.ClassId);
                        if (temporaryFilterStates.Count == 0)
                        {
                            temporaryFilterStates = null;
                        }
                    }
                }
                else
                {
                    // Checking a category adds its label, and the list is created when none exists
                    // yet.
                    if (temporaryFilterStates == null)
                    {
                        temporaryFilterStates = new List<string> { sw_Sender.ClassId };
                    }
                    else
                    {
                        temporaryFilterStates.Add(sw_Sender.ClassId);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles a row tap. News items are fetched and opened, and resources are opened through
        /// ResourceManager. A row with a cached training record document for its ProductId also
        /// fetches that user's documents and pushes a viewer for the first one.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            MIRIVOTrainingRecord tr = e.Item as MIRIVOTrainingRecord;
            ((ListView)sender).SelectedItem = null;

            // Ignores taps while a previous tap is still being handled.
            if (_rowAction) return;
            _rowAction = true;

            // Fallback release: after 8 seconds the guard clears even if no callback has reset it.
            Device.StartTimer(TimeSpan.FromSeconds(8), () =>
            {
                _rowAction = false;
                return false;
            });

            //If the item selected was a news item
            if (tr.Supplier == "*BRAVATEC e-Learning News")
            {
                // Looks up the news item by its id for the record's user.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_News_Item", new List<Param>
                    {
                        new Param("Id", tr.ProductId), new Param("MultiUserId", tr.MultiUserId)
                    }, res =>
                    {
                        try
                        {
                            var news = DataManager.DataAccess.GetList<NewsWithReadFlag>(res, true, null);

                            // No rows means the item is inactive or not assigned. The guard is
                            // released and the user is told.
                            if (news == null || news.Count == 0)
                            {
                                _rowAction = false;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlert(tr.Description, "News item has been made inactive or is not currently assigned to your account", "OK");
                                });
                                return;
                            }

                            // Video and image news hold a file name in NewsContent. The media URL
                            // is requested under the news id joined to that file name by an
                            // underscore.
                            if (new string[] { "Video", "Image" }.Contains(news[0].NewsType)) // Load the media item if applicable
                            {
                                DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                    new List<Param>
                                    {
                                            new Param("Session", DataManager.SessionId),
                                            new Param("ContainerName", "newsmedia"),
                                            new Param("FileName", news[0].NewsId + "_" + news[0].NewsContent),
                                    }, res2 =>
                                    {
                                        try
                                        {
                                            string mediaurl = DataManager.DataAccess.GetObject<StringResult>(res2).Value;
                                            // A blank URL leaves the original NewsContent in
                                            // place.
                                            if (!string.IsNullOrWhiteSpace(mediaurl))
                                            {
                                                news[0].NewsContent = mediaurl;
                                            }

                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                HelperMethods.OpenNewsItem(DataManager, news[0]);

                                                // need to wait here until it sends the data otherwise _rowAction gets reset!
                                                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                                                {
                                                    _rowAction = false;
                                                    return false;
                                                });
                                            });
                                        }
                                        catch
                                        {
                                            // Failure to get the media URL shows an alert and
                                            // releases the guard after the alert closes.
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DisplayAlert(tr.Description, "Could not retrieve media item", "OK");
                                                _rowAction = false;
                                            });
                                        }
                                    }
                                );
                            }
                            else // Load the news item as normal
                            {
                                // Other news types open directly with their stored content, then
                                // hold the guard for the same 3 seconds.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    HelperMethods.OpenNewsItem(DataManager, news[0]);

                                    // need to wait here until it sends the data otherwise _rowAction gets reset!
                                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                                    {
                                        _rowAction = false;
                                        return false;
                                    });
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the news lookup goes to the shared fault handler and
                            // frees the guard at once.
                            DataManager.GenericFaultHandling(ex);
                            _rowAction = false;
                        }
                    }
                );
            }
            else if (tr.Supplier == "*BRAVATEC e-Learning Resource")
            {
                // Removing the handler before adding it keeps exactly one subscription when the
                // same resource is tapped more than once.
                ResourceManager resManager = ResourceManager.GetManager(tr.ProductId);
                resManager.ResourceOpened -= OnResourceLoad;
                resManager.ResourceOpened += OnResourceLoad;
                resManager.PrepareOpen();
            }

            // This check is separate from the supplier checks above, so a news or resource row
            // that also has a document starts the document lookup as well.
            if (DataManager.TrainingRecordDocuments != null && DataManager.TrainingRecordDocuments.Any(t => t.TrainingRecordId == tr.ProductId))
            {
                TrainingRecordDocument TrainingRecordDocument = DataManager.TrainingRecordDocuments.FirstOrDefault(t => t.TrainingRecordId == tr.ProductId);
                // Requests documents of the cached document's type and item id for the user
                // currently shown, not for the record's own MultiUserId.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments",
           new List<Param>
           {
                        new Param("MultiUserId",i_CurrentMultiUserId),
                        new Param("DocumentType",TrainingRecordDocument.DocumentType),
                        new Param("ItemId",TrainingRecordDocument.TrainingRecordId)
                    }, ar3 =>
                    {
                        try
                        {
                            List<Documents> documents = DataManager.DataAccess.GetList<Documents>(ar3, true, null);
                            // With no documents the guard is released at once and nothing opens.
                            if (documents == null || documents.Count() == 0)
                            {
                                _rowAction = false;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                               {
                                   // Opens the first returned document. The guard is then cleared
                                   // by the 8-second timer.
                                   await Navigation.PushAsync(new ViewDocument(DataManager, documents[0]));
                               });
                            }
                        }
                        catch
                        {
                            // Any failure while reading the documents releases the guard without
                            // showing an error.
                            _rowAction = false;
                        }
                    }
           );
            }
        }

        private void OnResourceLoad(object sender, EventArgs args)
        {
        }
    }
}

/*
 * Builds a page for browsing resources arranged in a category tree. The page has a search box, an
 * optional horizontal strip of trending resources, a folder list and an item list. Asynchronous
 * DataAccess callbacks fill lists shared on DataManager: the categories, the assigned resources,
 * the cached resources and the set of categories already loaded. Each loaded batch is drawn on the
 * main thread by DrawBookshelfFolders and DrawBookshelfItems. i_RootCategoryId holds the open
 * category; it changes on folder taps, on Back and after a server search. Item taps go through
 * OpenResourceItemOrCat and DecipherResourceType, and the _isNavigating flag blocks further taps
 * until each path clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Loaded data lives on DataManager rather than on the page, so a Bookshelf opened later reuses
	/// categories and resources already fetched. CallBookshelfFolders and CallBookshelfItems skip
	/// the server when those lists already hold what they need.
	/// </summary>
	public class Bookshelf : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		TapGestureRecognizer tapped = new TapGestureRecognizer();
		TapGestureRecognizer tap_info = new TapGestureRecognizer();
		/// <summary>
		/// tap_info and tap_Trend are each a single recognizer that can be attached to many views.
		/// The handlers tell the views apart through the sender's AutomationId, ClassId or similar
		/// properties.
		/// </summary>
		TapGestureRecognizer tap_Trend = new TapGestureRecognizer();
		StackLayout sl_MainBody = new StackLayout();
		CustomEntry e_Search;
		Grid sl_ListFolders;
		Grid sl_ListItems;
		Label lbl_NoOfItems;
		Label lbl_NoOfFolders;
		/// <summary>
		/// Files downloaded for the Android document intent are queued here by IntentHandler and
		/// deleted by RemoveTempCache when the page disappears or is finalized.
		/// </summary>
		List<PCLStorage.IFile> _filesToRemoveOnAppearing = new List<PCLStorage.IFile>();
		/// <summary>
		/// Works as a 0/1 flag. A tap handler swaps in 1 with Interlocked.Exchange and gives up if
		/// the old value was already 1. Every path that finishes opening a folder or resource
		/// writes 0 back, so only one navigation runs at a time.
		/// </summary>
		int _isNavigating;
		List<GenericNotes> ResourceCategoryDescriptions = new List<GenericNotes>();
		/// <summary>
		/// Holds the tapped resource between DecipherResourceType and the storage URL callbacks,
		/// which need its id, description and type once the URL arrives.
		/// </summary>
		Resources r_ClickedResource;
		DataManager DataManager;
        /// <summary>
        /// Rewritten for each row in DrawBookshelfRows: 120 for grid cells and 55 for list rows.
        /// The row definitions added there read it after it has been set.
        /// </summary>
        private int ListViewRowHeight = 55;
        /// <summary>
        /// The category whose contents are shown now. A value of 0 is the only level at which the
        /// trending strip may be visible.
        /// </summary>
        public int i_RootCategoryId;
        /// <summary>
        /// The category the page was opened with. Back never goes above it, and a completed server
        /// search returns the view to it.
        /// </summary>
        int i_BaseCategoryId;
        /// <summary>
        /// Stays 1 unless the grid design option replaces it with a count derived from the screen
        /// width in the constructor.
        /// </summary>
        int i_FolderColumns = 1;
        /// <summary>
        /// Cleared when the multi-level configuration entry with key 1548 has the value "1"; the
        /// trending strip is then built with zero height and hidden.
        /// </summary>
        bool b_hasTrending = true;
        ActivityIndicator ai_Loading;
        ActivityIndicator ai_Items;
        ActivityIndicator ai_Folders;
        ActivityIndicator ai_Search;
        BookshelfListViewItem blvi;
        Page parentPage;
        bool selectMode;

        /// <summary>
        /// Builds the whole layout first and starts loading only after Content is assigned, so the
        /// callbacks always find the controls in place. The outer grid has three rows: a fixed
        /// 60-unit search row, an auto-height trending row, and a star row holding the scroll view
        /// with the back link, both section headers and both lists.
        /// </summary>
        public Bookshelf(DataManager dataManager, int RootCategoryId, Page parentPage = null, bool selectMode = false, Color? searchBackgroundColor = null, Color? searchBarBackgroundColor = null) : base(false)
        {
            DataManager = dataManager;
            // Both ids start equal, so the back link stays hidden until a subfolder is opened.
            i_BaseCategoryId = i_RootCategoryId = RootCategoryId;
            // True only when the user's MultiUserId equals this fixed value. In that case the
            // trending strip is never built or requested, and searching filters the cached
            // resources locally instead of calling the server.
            PlaceholderMuId = DataManager.MultiUser.MultiUserId == 2090299;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			
            this.parentPage = parentPage;
			this.selectMode = selectMode;
			
            Bravatec.Xamarin.Forms.ResourceCategories rc_OnLoad = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == RootCategoryId);
            if (rc_OnLoad != null) { Title = rc_OnLoad.Description; }

            // The title comes from a PageTitles entry keyed "Bookshelf" when one exists, otherwise
            // from the translated word. The breadcrumb label below starts from this title, and
            // folder names are appended to it.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Bookshelf") ? DataManager.Options.PageTitles["Bookshelf"] : HelperMethods.GetTranslationText("Bookshelf", DataManager);

            Grid g_Overall = new Grid { Padding = 0, RowSpacing = 0 };
            g_Overall.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_Overall.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Overall.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The entry starts disabled. DrawBookshelfFolders and DrawBookshelfItems enable it, so
            // no search can start before the first data has been drawn.
            e_Search = new CustomEntry { BackgroundColor = Color.White, TextColor = DataManager.Options.DarkText, HeightRequest = 40, PlaceholderColor = DataManager.Options.PlaceholderTextColour, IsEnabled = false, Placeholder = HelperMethods.GetTranslationText("Search", DataManager), VerticalOptions = LayoutOptions.CenterAndExpand, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            Frame f_Search = new Frame { HasShadow = false, BackgroundColor = Color.White, Padding = new Thickness(10, 0, 10, 0), Content = e_Search, HeightRequest = 60, Margin = new Thickness(0, 0, 0, 0) };
            // Shares grid row 0 with the search frame and is aligned to the end, so it shows over
            // the right edge of the search box while loading.
            ai_Search = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = false, IsRunning = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 20, WidthRequest = 20, Margin = new Thickness(0, 0, 20, 0) };

            g_Overall.Children.Add(f_Search);
            g_Overall.Children.Add(ai_Search);

            // A keystroke only starts the 0.1-second debounce timer when none is running.
            // SearchTimer keeps itself alive until the text has stayed unchanged for over half a
            // second. It then clears b_SearchTimerRunning, so the next keystroke starts a fresh
            // timer.
            e_Search.TextChanged += (sender, e) => 
				{
					if (!b_SearchTimerRunning)
					{
						b_SearchTimerRunning = true;
						Device.StartTimer(TimeSpan.FromSeconds(0.1), SearchTimer);
					}
				};

            sv = new ScrollView { Padding = 0, Margin = 0, BackgroundColor = Color.Transparent };
            // Collapses the trending strip once the scroll offset passes 250 and restores it only
            // back at the very top (below 1). Between the two it keeps its current state, so small
            // scrolls do not make it flicker. When no trending item could be drawn, the handler
            // leaves the emptied strip at zero height.
            sv.Scrolled += (sender, e) =>
            {
                if (b_NoTrendingItems)
                {
                    return;
                }

                if (e.ScrollY > 250)
                {
                    g_Trending.FadeTo(0, 500);
                    g_Trending.HeightRequest = 0;
                }
                else if (e.ScrollY < 1)
                {
                    g_Trending.FadeTo(1, 500);
                    g_Trending.HeightRequest = 200;
                }
            };

            // Replaces the StackLayout created by the field initialiser. Its children stack in
            // this order: back link, folder header, folder grid, item header, item grid.
            sl_MainBody = new StackLayout { Margin = 0, BackgroundColor = dataManager.Options.PageBackground };
            sv.Content = sl_MainBody;

            // Hidden until a subfolder is opened. Row 0 holds the tappable Back label and row 1
            // the breadcrumb text.
            g_BackToRoot = new Grid { Padding = 10, BackgroundColor = Color.Transparent, IsVisible = false };
            g_BackToRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_BackToRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            lbl_BackNavText = new FontLabel { Text = this.Title, HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.LandingPageLoginTextColor, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 16, Margin = new Thickness(10) };
            Label lbl_Back = new Label { Text = "< " + HelperMethods.GetTranslationText("Back", dataManager), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.LandingPageLoginTextColor, FontSize = 18, Margin = new Thickness(10) };
            g_BackToRoot.Children.Add(lbl_Back);
            g_BackToRoot.Children.Add(lbl_BackNavText, 0, 1);

            sl_MainBody.Children.Add(g_BackToRoot);
            lbl_Back.GestureRecognizers.Add(tap_BackNav);
            tap_BackNav.Tapped += Tap_BackNav_Tapped;

            // Any exception during the configuration lookup is swallowed, and b_hasTrending keeps
            // its default of true.
            try
            {
                if (DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 1548)?.Value == "1")
                {
                    b_hasTrending = false;
                }
            }
            catch { }

            if (!PlaceholderMuId)
            {
                // Row 0 holds the heading and row 1 a running spinner. DrawTrendingResources later
                // removes the spinner as child index 1 and puts the horizontal scroller in row 1.
                g_Trending = new Grid { HeightRequest = b_hasTrending ? 200 : 0, Padding = 10, BackgroundColor = dataManager.Options.PageBackground, IsVisible = b_hasTrending };
                g_Trending.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Trending.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Trending.Children.Add(new FontLabel { Text = HelperMethods.GetTranslationText("Trending", dataManager), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.LandingPageLoginTextColor, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 22, Margin = new Thickness(10), IsVisible = b_hasTrending });
                g_Trending.Children.Add(new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 50, 0, 0) }, 0, 1);
                g_Overall.Children.Add(g_Trending, 0, 1);
            }

            // Column 0 is sized to the "Folders" heading and column 1 holds the count label, whose
            // left margin places it after the heading text.
            g_Folders = new Grid();
            g_Folders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            g_Folders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Folders.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Folders.Children.Add(new FontLabel { Text = HelperMethods.GetTranslationText("Folders", DataManager), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.LandingPageLoginTextColor, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 22, Margin = new Thickness(20, 10, 10, 10) });
            lbl_NoOfFolders = new Label { IsVisible = true, Text = "0 " + HelperMethods.GetTranslationText("folders", DataManager), TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(105, 13, 0, 0), FontSize = 14 };
            g_Folders.Children.Add(lbl_NoOfFolders, 1, 0);
            sl_MainBody.Children.Add(g_Folders);
            
            // ItemClicked treats the presence of this spinner in g_Folders.Children as "folders
            // still loading" and ignores taps while it is there. DrawBookshelfFolders removes it
            // and ItemClickedProgress adds it again.
            ai_Folders = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 50, 0, 0) };
            g_Folders.Children.Add(ai_Folders, 0, i_FolderColumns, 0, 1);
            
            sl_ListFolders = new Grid { BackgroundColor = Color.Transparent, Margin = 0 };
            // In grid design the folder grid gets one equal star column per 120 units of page
            // width, rounded down. For example, a width of 375 gives floor(3.125) = 3 columns.
            if (dataManager.Options.BookshelfGridDesign)
            {
                i_FolderColumns = (int)Math.Floor(Application.Current.MainPage.Width / 120);
                for (int i = 0; i < i_FolderColumns; i++)
                {
                    sl_ListFolders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }
            }
            sl_MainBody.Children.Add(sl_ListFolders);

            g_Items = new Grid();
            g_Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            g_Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Items.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Items.Children.Add(new FontLabel { Text = HelperMethods.GetTranslationText("Items", DataManager), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.LandingPageLoginTextColor, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 22, Margin = new Thickness(20, 10, 10, 10) });
            lbl_NoOfItems = new Label { IsVisible = true, Text = "0 " + HelperMethods.GetTranslationText("items", DataManager), TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(85, 13, 0, 0), FontSize = 14 };
            g_Items.Children.Add(lbl_NoOfItems, 1, 0);
            
            sl_MainBody.Children.Add(g_Items);
            // ai_Items sits in the header row of g_Items and ai_Loading in row 1 below it.
            // DrawBookshelfItems removes ai_Items; ShowHideActivityLoaders only toggles ai_Loading
            // and ai_Search.
            ai_Items = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 50, 0, 0) };
            g_Items.Children.Add(ai_Items);
            
            sl_ListItems = new Grid { BackgroundColor = Color.Transparent, Margin = new Thickness(0, 0, 0, 10) };
            sl_MainBody.Children.Add(sl_ListItems);

            ai_Loading = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Items.Children.Add(ai_Loading, 0, 1);

            g_Overall.Children.Add(sv, 0, 2);

            Content = g_Overall;

            // Starts the folder and item loading chain. GetTrending runs alongside it, and the
            // trending draw waits until the chain has filled DataManager.l_Resources.
            CallBookshelfFolders();

            tap_info.Tapped += Tap_Info_Tapped;
            tap_Trend.Tapped += Tap_Trend_Tapped;

            GetTrending();
        }

        /// <summary>
        /// Moves one level up using only cached lists; nothing is fetched. It strips the " &gt;
        /// description" segment of the current category from the breadcrumb and switches to that
        /// category's parent, or to the base category when the parent is not listed. For example,
        /// at HR under Policies, "Bookshelf &gt; Policies &gt; HR" becomes "Bookshelf &gt;
        /// Policies". If the current category is not in the list, the tap does nothing.
        /// </summary>
        private void Tap_BackNav_Tapped(object sender, EventArgs e)
        {
            Bravatec.Xamarin.Forms.ResourceCategories rc_Back = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == i_RootCategoryId);
            if (rc_Back != null)
            {
                // Replace removes every occurrence of the segment, so two breadcrumb levels with
                // the same name would both be removed.
                lbl_BackNavText.Text = lbl_BackNavText.Text.Replace(" > " + rc_Back?.Description, "");

                var i_ParentCategoryId = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == rc_Back.ParentCategoryId);
                i_RootCategoryId = i_ParentCategoryId != null ? i_ParentCategoryId.ResourceCategoryId : i_BaseCategoryId;

                DrawBookshelfFolders();
                DrawBookshelfItems();

                ShowHideActivityLoaders(false);
                // Clearing the text raises TextChanged, which starts the debounce timer and causes
                // one more local redraw about half a second later.
                e_Search.Text = "";
            }
        }

        /// <summary>
        /// The tapped image carries the alert title in its AutomationId and the message in its
        /// ClassId.
        /// </summary>
        private void Tap_Info_Tapped(object sender, EventArgs e)
        {
            Image img_Info = (Image)sender;
            DisplayAlert(img_Info.AutomationId, img_Info.ClassId, "OK");
        }

        /// <summary>
        /// Deletes downloaded temporary files whenever this page is hidden, including when a pushed
        /// viewer page covers it.
        /// </summary>
        protected override void OnDisappearing()
        {
            RemoveTempCache();
            base.OnDisappearing();
        }

        /// <summary>
        /// Also clears queued temporary files when the page object is finalized, in case
        /// OnDisappearing never ran.
        /// </summary>
        ~Bookshelf()
        {
            RemoveTempCache();
            GC.Collect();
        }


        #region Getting Data ****

        /// <summary>
        /// With no cached categories, it runs the full chain. That chain goes from the category
        /// procedure to GetResourceCategoriesCompleted, then GetResourceAssigns, then
        /// GetResourcesByCategory, and finally to GetResourcesByCategoryCompleted, which draws.
        /// With categories cached, it goes straight to CallBookshelfItems for the current category.
        /// </summary>
        private void CallBookshelfFolders()
		{
			if (DataManager.l_ResourceCategories.Count == 0) {
				ShowHideActivityLoaders(true);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_ResourceCategory", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("ExcludeEmptyCategories", 1) }, GetResourceCategoriesCompleted);
			}
			else
				CallBookshelfItems(i_RootCategoryId);
		}

		/// <summary>
		/// Fetches only when the current category has never been loaded; otherwise it redraws from
		/// cache on the main thread. The check reads i_RootCategoryId, and the caller passes that
		/// same value as the argument.
		/// </summary>
		private void CallBookshelfItems(int i_CategoryId)
		{
			if (DataManager.l_LoadedResourceCategories.Count(c => c == i_RootCategoryId) == 0)
			{
				ShowHideActivityLoaders(true);
				DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param> { new Param("Session", DataManager.SessionId), new Param("CategoryId", i_CategoryId) }, GetResourcesByCategoryCompleted);
			}
			else
			{
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawBookshelfFolders();
					DrawBookshelfItems();
                });
            }
		}

        /// <summary>
        /// Asks the server for the TrendingDocuments dataset for this user unless the fixed-id flag
        /// is set. The reply is handled by TrendingQueryCompleted on a callback thread.
        /// </summary>
        private void GetTrending()
        {
            base.OnAppearing();
            if (!PlaceholderMuId)
            { 
                DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "trendingcoursesanddocuments", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("DataSetNames", "TrendingDocuments") }, TrendingQueryCompleted);
            }
        }

        /// <summary>
        /// Copies each trending result into a Resources object appended to l_Res, which
        /// Tap_Trend_Tapped later searches by id. The draw is deferred because
        /// DrawTrendingResources only shows resources already present in DataManager.l_Resources
        /// and takes thumbnails and dates from there. Any exception goes to GenericFaultHandling
        /// and nothing is drawn.
        /// </summary>
        private void TrendingQueryCompleted(IAsyncResult result)
        {
            try
            {
                List<MIRIVOSearchBookshelfResult> l_Result = DataManager.DataAccess.GetList<MIRIVOSearchBookshelfResult>(result);
                if (l_Result == null)
                {
                    l_Res = new List<Resources>();
                }

                foreach (MIRIVOSearchBookshelfResult sr in l_Result)
                {
                    l_Res.Add(new Resources
                    {
                        Active = sr.Active,
                        AllTime = sr.AllTime,
                        Last1Day = sr.Last1Day,
                        Last30Days = sr.Last30Days,
                        Last365Days = sr.Last365Days,
                        Last7Days = sr.Last7Days,
                        ResourceId = sr.ResourceId,
                        Description = sr.Description,
                        ResourceType = sr.ResourceType,
						FileName = sr.Filename,
                        ThumbnailResourceId = sr.ThumbnailResourceId,
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Polls every 500 ms on the main thread. Returning true keeps polling while
                    // l_Resources is still empty; returning false after one draw stops the timer.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        if (DataManager.l_Resources.Count == 0) return true;

                        DrawTrendingResources(l_Res);

                        // hide if searching ! but dont show if searching
                        if (g_Trending != null)
                        {
                            g_Trending.IsVisible = this.i_RootCategoryId == 0 && string.IsNullOrWhiteSpace(this.e_Search.Text) && b_hasTrending;
                        }

                        return false;
                    });
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
           
            
        }

        /// <summary>
        /// The trending resources, kept so a tapped frame's ClassId, which holds the ResourceId as
        /// text, can be matched back to a resource.
        /// </summary>
        List<Resources> l_Res = new List<Resources>();
        /// <summary>
        /// Claims the navigation flag first, so a double tap cannot open the same resource twice.
        /// DecipherResourceType and the calls it makes clear the flag when they finish.
        /// </summary>
        private void Tap_Trend_Tapped(object sender, EventArgs e)
        {
            if (Interlocked.Exchange(ref _isNavigating, 1) != 0) { return; }
            Frame fr_S = (Frame)sender;

            Resources r = l_Res.FirstOrDefault(f => f.ResourceId.ToString() == fr_S.ClassId);
            if (r != null)
            {
                DecipherResourceType(r);
            }
        }

        Grid g_Trending; 
        Grid g_BackToRoot;
        Label lbl_BackNavText;
        TapGestureRecognizer tap_BackNav = new TapGestureRecognizer();
        Grid g_Folders;
        Grid g_Items;
        bool PlaceholderMuId;
        /// <summary>
        /// Set when the trending draw produced no frames; the scroll handler then stops resizing
        /// the strip.
        /// </summary>
        bool b_NoTrendingItems;
        ScrollView sv;

        /// <summary>
        /// Rebuilds the trending row. It keeps active, non-thumbnail entries, ordered by Last30Days
        /// ascending, takes the first 20, and skips any that are not in DataManager.l_Resources.
        /// Each entry becomes a 200-wide card with an image, a title, a date and a download icon.
        /// The card's ClassId holds the ResourceId for the shared tap handler.
        /// </summary>
        private void DrawTrendingResources(List<Resources> l_Trending)
        {
            ScrollView sv_Trend = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Always, IsVisible = true, HeightRequest = 200 };
            StackLayout sl_Trend = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = true };
            sv_Trend.Content = sl_Trend;

            // Index 1 is the spinner added in the constructor after the heading; the heading stays
            // at index 0.
            g_Trending.Children.RemoveAt(1);
            foreach (Resources ind in l_Trending.Where(w => w.Active == 1 && w.ResourceType != "Thumbnail").OrderBy(o => o.Last30Days).Take(20))
            {
                if (DataManager.l_Resources.FirstOrDefault(f => f.ResourceId == ind.ResourceId) != null)
                {
                    Frame fr_S = new Frame { ClassId = ind.ResourceId.ToString(), IsClippedToBounds = true, BackgroundColor = Color.White, Margin = new Thickness(10, 0), Padding = 0, HasShadow = false, HeightRequest = Device.RuntimePlatform == "iOS" ? 185 : 200, WidthRequest = 200, IsVisible = true };

                    // Rows are an image area that takes the rest of the card, a 20-unit title row
                    // and a 20-unit date row. The download icon is placed in the date row and
                    // aligned to the end, so it overlaps the date at the right.
                    Grid g_all = new Grid { IsClippedToBounds = true, Margin = 0, RowSpacing = Device.RuntimePlatform == "iOS" ? 5 : 0, IsVisible = true };
                    g_all.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    g_all.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                    g_all.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });


                    // A thumbnail is a separate resource of type "Thumbnail" whose ThumbnailUrl is
                    // shown. Those entries reach l_Resources through the category 0 fetch in
                    // GetResourcesByCategoryCompleted. Without one, the embedded folder image is
                    // used.
                    Resources r_Thumbnail = DataManager.l_Resources.FirstOrDefault((f) => f.ResourceId == (ind.ThumbnailResourceId ?? (decimal?)null));
                    string s_ThumbnailUrl = "";
                    if (r_Thumbnail != null)
                    {
                        s_ThumbnailUrl = r_Thumbnail.ThumbnailUrl;
                    }

                    if (!string.IsNullOrWhiteSpace(s_ThumbnailUrl))
                    {
                        g_all.Children.Add(new FFImageLoading.Forms.CachedImage { Source = ImageSource.FromUri(new Uri(s_ThumbnailUrl)), DownsampleToViewSize = true, WidthRequest = 200, HeightRequest = 130, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, Margin = new Thickness(0, 5) });
                        g_all.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 0, HeightRequest = 1, VerticalOptions = LayoutOptions.End });
                    }
                    else
                    {
                        g_all.Children.Add(new FFImageLoading.Forms.CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookFolder.png"), DownsampleToViewSize = true, WidthRequest = 200, HeightRequest = 130, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, Margin = new Thickness(0, 5) });
                        g_all.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 0, HeightRequest = 1, VerticalOptions = LayoutOptions.End });
                    }

                    g_all.Children.Add(new FontLabel { Text = ind.Description, HorizontalTextAlignment = TextAlignment.Start, TextColor = DataManager.Options.DarkGrey, FontFamily = DataManager.Options.TextFamilyBold, FontSize = 12, Margin = new Thickness(10, 0), LineBreakMode = LineBreakMode.TailTruncation }, 0, 1);

                    Resources r_ResourceLookup = DataManager.l_Resources.FirstOrDefault(f => f.ResourceId == ind.ResourceId);
                    // Shows the creation date as two-digit day and abbreviated month, "Today" when
                    // it falls on the current local date, or "N/A" when the resource has no
                    // creation date.
                    string s_CreateDate = "N/A";
                    if (r_ResourceLookup != null)
                    {
                        if (r_ResourceLookup.CreateDate != null)
                        {
                            s_CreateDate = ((DateTime)r_ResourceLookup.CreateDate).ToString("dd MMM");
                            if (((DateTime)r_ResourceLookup.CreateDate).Date == DateTime.Now.Date)
                            {
                                s_CreateDate = "Today";
                            }
                        }
                    }

                    g_all.Children.Add(new FontLabel { Text = s_CreateDate, HorizontalTextAlignment = TextAlignment.Start, TextColor = DataManager.Options.DarkerGrey, FontFamily = DataManager.Options.TextFamily, FontSize = 14, Margin = new Thickness(10, 0), LineBreakMode = LineBreakMode.TailTruncation }, 0, 2);

                    fr_S.GestureRecognizers.Add(tap_Trend);
                    g_all.Children.Add(new FFImageLoading.Forms.CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Download.png"), DownsampleToViewSize = true, WidthRequest = 50, HeightRequest = 50, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, Aspect = Aspect.AspectFit, Margin = new Thickness(0, 0, 0, 5) }, 0, 2);

                    fr_S.Content = g_all;
                    sl_Trend.Children.Add(fr_S);
                }
            }

            // With no cards, the strip is emptied and collapsed. The empty scroller is still added
            // afterwards, but at zero height it takes no space.
            if (sl_Trend.Children.Count == 0)
            {
                b_NoTrendingItems = true;
                g_Trending.HeightRequest = 0;
                g_Trending.Children.Clear();
            }

            g_Trending.Children.Add(sv_Trend, 0, 1);
        }

        /// <summary>
        /// Runs as async void, so callers do not wait for the deletes. If one delete throws, the
        /// loop stops there. Clear still runs, so the files not yet deleted are dropped from the
        /// queue as well.
        /// </summary>
        public async void RemoveTempCache()
        {
            if (_filesToRemoveOnAppearing == null || _filesToRemoveOnAppearing.Count == 0)
                return;

            try
            {
                foreach (var file in _filesToRemoveOnAppearing)
                {
                    await file.DeleteAsync();
                }
            }
            catch
            {
                //no big issue... file will be deleted when app is closed...
            }
            _filesToRemoveOnAppearing.Clear();
        }

		/// <summary>
		/// Loads every active resource assigned to the user, passing a null ResourceId, into
		/// l_ResourcesAssigned. Both draw methods use that list to hide folders that have nothing
		/// in them. Only after it is stored are the current category's resources requested, so the
		/// pruning data is there before the first draw.
		/// </summary>
		private void GetResourceAssigns()
		{
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_Resources", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("ResourceId", (object)null), new Param("Active", 1) }, ar => 
				{
					List<Resources> l_Resources = DataManager.DataAccess.GetList<Resources>(ar);
					DataManager.l_ResourcesAssigned = l_Resources.ToList();

					GetResourcesByCategory(i_RootCategoryId);
				});
		}

		/// <summary>
		/// Unlike CallBookshelfItems, this always calls the server. It is used after the
		/// assignments load and whenever a folder is opened.
		/// </summary>
		private void GetResourcesByCategory(int CategoryId)
		{
			DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param> { new Param("Session", DataManager.SessionId), new Param("CategoryId", CategoryId) }, GetResourcesByCategoryCompleted);
		}

        #endregion

        #region Drawing Lists ****

        /// <summary>
        /// Replaces the cached category list with the server result, then continues the chain with
        /// the assignments. A failure is passed to GenericFaultHandling and the chain stops.
        /// </summary>
        private void GetResourceCategoriesCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_ResourceCategories = DataManager.DataAccess.GetList<ResourceCategories>(result);

				GetResourceAssigns();
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		
		/// <summary>
		/// Merges the fetched resources into l_Resources without adding a ResourceId twice. The
		/// fetched batch is then drawn on the main thread. It uses i_RootCategoryId as it is when
		/// the reply arrives, both for marking the category loaded and for the folder test.
		/// </summary>
		private void GetResourcesByCategoryCompleted(IAsyncResult result)
		{
			try
			{
				foreach (Bravatec.Xamarin.Forms.Resources r in DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result))
				{
					if (DataManager.l_Resources.Count(c => c.ResourceId == r.ResourceId) == 0) 	// check it does not already exist....
					{
						// A Category resource is a subfolder row. It is kept only if a category
						// whose parent is the current category has the same description. For
						// example, at category 5 a row named "HR" is added only if some category
						// with ParentCategoryId 5 is named "HR".
						if (r.ResourceType == "Category")
						{
							if (DataManager.l_ResourceCategories.Count(c => c.ParentCategoryId == this.i_RootCategoryId && c.Description == r.Description) > 0)
								DataManager.l_Resources.Add(r);
						}
						else
							DataManager.l_Resources.Add(r);
					}
				}

				DataManager.l_LoadedResourceCategories.Add(i_RootCategoryId);

				// Below the top level, category 0 is also fetched, and only its Thumbnail entries
				// are kept, so icons for this level can be found. At level 0 the first fetch
				// already covered category 0.
				if (i_RootCategoryId > 0)
				{
					DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param> { new Param("Session", DataManager.SessionId), new Param("CategoryId", 0) }, res_Thumbnails =>
						{
							List<Resources> l_Resources = DataManager.DataAccess.GetList<Resources>(res_Thumbnails);
							DataManager.l_Resources.AddRange(l_Resources.Where(w => w.ResourceType == "Thumbnail").ToList());

                            Device.BeginInvokeOnMainThread(() =>
							{
								DrawBookshelfFolders();
								DrawBookshelfItems();
							});
						});				
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						DrawBookshelfFolders();
						DrawBookshelfItems();
					});	
				}
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

        /// <summary>
        /// Builds the folder list from cached data. It sets the visibility of the trending strip
        /// and back link, narrows the resources to the current category or to the search text,
        /// removes folder rows that do not belong, and orders what is left. It then hides folders
        /// that hold nothing assigned and draws the rest as rows or grid cells. It touches controls
        /// directly, so callers off the UI thread wrap it in BeginInvokeOnMainThread.
        /// </summary>
        private void DrawBookshelfFolders()
        {
            ShowHideActivityLoaders(false);
            e_Search.IsEnabled = true;

            List<Resources> l_ListDisplayedItems = new List<Resources>();

            if (g_Trending != null)
            {
                // Trending shows only at top level (category 0) and only while the search box is
                // empty.
                g_Trending.IsVisible = this.i_RootCategoryId == 0 && string.IsNullOrWhiteSpace(e_Search.Text);
            }
            g_BackToRoot.IsVisible = (this.i_RootCategoryId != this.i_BaseCategoryId) && string.IsNullOrWhiteSpace(e_Search.Text);

            DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == i_RootCategoryId);

            l_ListDisplayedItems = DataManager.l_Resources.Where(w => w.ResourceType != "Thumbnail").ToList();


            if (DataManager.l_ResourceCategories.Count > 0)
            {
                // Inside a subfolder, and equally at the base category, an empty search keeps the
                // resources filed directly under that category. Otherwise a case-insensitive
                // description match runs over every cached resource. For example, the search "pol"
                // keeps "Policies" and "Payroll Policy".
                if (i_RootCategoryId > 0 && this.i_RootCategoryId != i_BaseCategoryId)
                {
                    if (string.IsNullOrWhiteSpace(this.e_Search.Text))
                    {
                        l_ListDisplayedItems = l_ListDisplayedItems.Where(w =>
                            w.ResourceCategoryId != null &&
                            w.ResourceCategoryId == this.i_RootCategoryId).ToList();
                    }
                    else
                    {
                        string s_SearchTerms = this.e_Search.Text.ToLower();
                        l_ListDisplayedItems = l_ListDisplayedItems.Where(w => w.Description.ToLower().Contains(s_SearchTerms)).ToList();
                    }
                }
                else if (i_RootCategoryId == this.i_BaseCategoryId)
                {
                    if (string.IsNullOrWhiteSpace(this.e_Search.Text))
                    {
                        l_ListDisplayedItems = l_ListDisplayedItems.Where(w =>
                            w.ResourceCategoryId != null && w.ResourceCategoryId == this.i_BaseCategoryId).ToList();
                    }
                    else
                    {
                        string s_SearchTerms = this.e_Search.Text.ToLower();
                        l_ListDisplayedItems = l_ListDisplayedItems.Where(w => w.Description.ToLower().Contains(s_SearchTerms)).ToList();
                    }
                }

                List<Resources> r_Remove = new List<Resources>();
                foreach (Resources r_CatCheck in l_ListDisplayedItems.Where(w => w.ResourceType == "Category" && !string.IsNullOrEmpty(w.Description)))
                {
                    string s_ParentCategoryDesc = "";
                    int i_ParentCategoryId = 0;
                    if (DataManager.l_ResourceCategories.Count(c => c.ResourceCategoryId == this.i_RootCategoryId) == 1)
                    {
                        i_ParentCategoryId = DataManager.l_ResourceCategories.Single(s => s.ResourceCategoryId == this.i_RootCategoryId).ParentCategoryId;
                    }
                    if (DataManager.l_ResourceCategories.Count(c => c.ResourceCategoryId == i_ParentCategoryId) == 1)
                    {
                        s_ParentCategoryDesc = DataManager.l_ResourceCategories.Single(s => s.ResourceCategoryId == i_ParentCategoryId).Description;
                    }

                    // The second test is true whenever the current category's parent is in the
                    // list, because s_ParentCategoryDesc was read from that same entry. So a
                    // folder row is dropped only when it names no child of the current category
                    // and the current category's parent is not listed.
                    if (DataManager.l_ResourceCategories.Count(c => c.ParentCategoryId == this.i_RootCategoryId && c.Description == r_CatCheck.Description) == 0 && DataManager.l_ResourceCategories.Count(c => c.ResourceCategoryId == i_ParentCategoryId && c.Description == s_ParentCategoryDesc) == 0)
                    {
                        r_Remove.Add(r_CatCheck);
                    }
                }
                foreach (Resources r_RemoveCategory in r_Remove)
                {
                    l_ListDisplayedItems.Remove(r_RemoveCategory);
                }

                ResourceCategories rc = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == i_RootCategoryId);
                if (rc != null)
                {
                    ResourceCategories rc_ParentCat = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == rc.ParentCategoryId);
                    if (rc_ParentCat != null)
                    {
                        // Removes the row that names the current category's own parent, so the
                        // folder above does not appear among the children.
                        l_ListDisplayedItems.RemoveAll(r => r.ResourceType == "Category" && r.Description == rc_ParentCat.Description);
                    }
                }

                //issue with featured category having the wording "" added this ro remove this category view
                Resources r_FeaturedCategory = l_ListDisplayedItems.FirstOrDefault(f => string.IsNullOrWhiteSpace(f.Description));
                if (r_FeaturedCategory != null)
                {
                    l_ListDisplayedItems.Remove(r_FeaturedCategory);
                }
            }

            List<Resources> l_OrderedCategories = new List<Resources>();
            // Folders with a DisplayOrder come first, in ascending order; the others follow
            // alphabetically by description.
            foreach (Resources r_Category in l_ListDisplayedItems.Where(c => c.ResourceType == "Category" && c.DisplayOrder != null).OrderBy(a => (int)a.DisplayOrder))
            {
                l_OrderedCategories.Add(r_Category);
            }
            foreach (Resources r_Category in l_ListDisplayedItems.Where(c => c.ResourceType == "Category" && c.DisplayOrder == null).OrderBy(b => b.Description))
            {
                l_OrderedCategories.Add(r_Category);
            }

            List<Resources> l_DescriptionResources = new List<Resources>();
            List<ResourceCategories> l_ResourceCategories = DataManager.l_ResourceCategories.ToList();

            // Hides a folder when nothing assigned to the user lies in it or in the single chain
            // of subfolders below it. The category is found by description. A direct non-folder
            // resource keeps it. Failing that, the walk descends into the last subfolder row found
            // and repeats. For example, A holding only subfolder B, with nothing assigned in B,
            // makes the next pass find no entries for B, and A is removed. Anything with a
            // description in B keeps A.
            foreach (Resources re in l_OrderedCategories.ToList())
            {
                ResourceCategories r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == re.Description);
                if (r_Designated != null)
                {
                    int? i_ParentCategory = r_Designated.ResourceCategoryId;

                    while (i_ParentCategory != null)
                    {
                        if (DataManager.l_ResourcesAssigned.Count(c => c.ResourceCategoryId == r_Designated.ResourceCategoryId && (c.ResourceType != "Category" || c.Description != "")) == 0)
                        {
                            l_OrderedCategories.Remove(re);
                            i_ParentCategory = null;
                        }
                        else
                        {
                            if (DataManager.l_ResourcesAssigned.FirstOrDefault(f => f.ResourceCategoryId == r_Designated.ResourceCategoryId && f.ResourceType != "Category") != null)
                            {
                                i_ParentCategory = null;
                            }
                            else
                            {
                                var l_Res = DataManager.l_ResourcesAssigned.Where(w => w.ResourceCategoryId == r_Designated.ResourceCategoryId && w.ResourceType == "Category" && w.Description != "").ToList();
                                if (l_Res.Count > 0)
                                {
                                    foreach (var res_Loop in l_Res)
                                    {
                                        r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == res_Loop.Description);
                                        if (r_Designated != null)
                                        {
                                            i_ParentCategory = r_Designated.ResourceCategoryId;

                                            r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == r_Designated.Description);
                                            if (r_Designated != null)
                                            {
                                                if (DataManager.l_ResourcesAssigned.Where(w => w.ResourceCategoryId == r_Designated.ResourceCategoryId && w.Description != "").ToList().Count > 0)
                                                {
                                                    i_ParentCategory = null;
                                                }
                                            }
                                            else
                                            {
                                                i_ParentCategory = null;
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            i_ParentCategory = null;
                                        }
                                    }
                                }
                                else
                                {
                                    i_ParentCategory = null;
                                }
                            }
                        }
                    }
                }
            }

            // Folder rows carry ShowIcon false, so DrawBookshelfRows shows the icon only because
            // their type is Category. IconUrl comes from the matching thumbnail resource when
            // there is one.
            List<BookshelfListViewItem> l_Display = new List<BookshelfListViewItem>();
            foreach (Resources rr in l_OrderedCategories)
            {
                BookshelfListViewItem t = new BookshelfListViewItem
                {
                    Active = rr.Active,
                    AllTime = rr.AllTime,
                    AmendDate = rr.AmendDate,
                    BackgroundColour = Color.White,
                    Category = rr.Category,
                    Description = rr.Description,
                    FileName = rr.FileName,
                    ThumbnailUrl = rr.ThumbnailUrl,
                    ResourceCategoryId = rr.ResourceCategoryId,
                    ResourceId = rr.ResourceId,
                    ResourceType = rr.ResourceType,
                    ShowIcon = false
                };

                Resources r_Thumbnail = DataManager.l_Resources.FirstOrDefault(f => f.ResourceId == (rr.ThumbnailResourceId ?? (decimal?)null));
                if (r_Thumbnail != null)
                {
                    t.IconUrl = r_Thumbnail.ThumbnailUrl;
                }
                l_Display.Add(t);
            }

            // Removing the spinner is what lets ItemClicked accept taps again.
            g_Folders.Children.Remove(ai_Folders);
            lbl_NoOfFolders.IsVisible = true;
            lbl_NoOfFolders.Text = l_Display.Count + " " + HelperMethods.GetTranslationText("items", DataManager);
            sl_ListFolders.Children.Clear();

            DrawBookshelfRows(l_Display, sl_ListFolders, true);
        }

        /// <summary>
        /// Builds the item list the same way as the folders but keeps only non-folder,
        /// non-thumbnail resources. When categories are loaded, an empty search keeps the items
        /// filed under the current category and a search matches descriptions across all cached
        /// resources. Then folder rows are removed. Without categories, every description is
        /// matched against the search text; an empty term matches all, because Contains("") is
        /// true.
        /// </summary>
        private void DrawBookshelfItems()
        {
            ShowHideActivityLoaders(false);
            e_Search.IsEnabled = true;

            List<Resources> l_ListDisplayedItems = new List<Resources>();

            l_ListDisplayedItems = DataManager.l_Resources.Where(w => w.ResourceType != "Thumbnail").ToList();

            if (DataManager.l_ResourceCategories.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(this.e_Search.Text))
                {
                    l_ListDisplayedItems = l_ListDisplayedItems.Where(w => w.ResourceCategoryId == this.i_RootCategoryId).ToList();
                }
                else
                {
                    string s_SearchTerms = this.e_Search.Text.ToLower();
                    l_ListDisplayedItems = l_ListDisplayedItems.Where(w => w.Description.ToLower().Contains(s_SearchTerms)).ToList();
                }

                List<Resources> l_Categories = new List<Resources>();
                foreach (Resources r_Category in l_ListDisplayedItems.Where(w => w.ResourceType == "Category"))
                {
                    l_Categories.Add(r_Category);
                }
                foreach (Resources r in l_Categories)
                {
                    l_ListDisplayedItems.Remove(r);
                }
            }
            else
            {
                string s_SearchTerms = string.IsNullOrWhiteSpace(this.e_Search.Text) ? "" : this.e_Search.Text.ToLower();
                l_ListDisplayedItems = l_ListDisplayedItems.Where(w => w.Description.ToLower().Contains(s_SearchTerms)).ToList();
            }

            List<Resources> l_OrderedCategories = new List<Resources>();
            // Items with a DisplayOrder come first, in ascending order; the rest follow
            // alphabetically by description.
            foreach (Resources r_Category in l_ListDisplayedItems.Where(c => c.ResourceType != "Thumbnail" && c.ResourceType != "Category" && c.DisplayOrder != null).OrderBy(a => (int)a.DisplayOrder))
            {
                l_OrderedCategories.Add(r_Category);
            }
            foreach (Resources r_Category in l_ListDisplayedItems.Where(c => c.ResourceType != "Thumbnail" && c.ResourceType != "Category" && c.DisplayOrder == null).OrderBy(b => b.Description))
            {
                l_OrderedCategories.Add(r_Category);
            }

            List<Resources> l_DescriptionResources = new List<Resources>();
            List<ResourceCategories> l_ResourceCategories = DataManager.l_ResourceCategories.ToList();

            // Runs the same emptiness pruning as the folder list. Here the category lookup uses
            // the item's description, so it only affects an item whose description equals some
            // category's name.
            foreach (Resources re in l_OrderedCategories.ToList())
            {
                ResourceCategories r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == re.Description);
                if (r_Designated != null)
                {
                    int? i_ParentCategory = r_Designated.ResourceCategoryId;

                    while (i_ParentCategory != null)
                    {
                        if (DataManager.l_ResourcesAssigned.Count(c => c.ResourceCategoryId == r_Designated.ResourceCategoryId && (c.ResourceType != "Category" || c.Description != "")) == 0)
                        {
                            l_OrderedCategories.Remove(re);
                            i_ParentCategory = null;
                        }
                        else
                        {
                            if (DataManager.l_ResourcesAssigned.FirstOrDefault(f => f.ResourceCategoryId == r_Designated.ResourceCategoryId && f.ResourceType != "Category") != null)
                            {
                                i_ParentCategory = null;
                            }
                            else
                            {
                                var l_Res = DataManager.l_ResourcesAssigned.Where(w => w.ResourceCategoryId == r_Designated.ResourceCategoryId && w.ResourceType == "Category" && w.Description != "").ToList();
                                if (l_Res.Count > 0)
                                {
                                    foreach (var res_Loop in l_Res)
                                    {
                                        r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == res_Loop.Description);
                                        if (r_Designated != null)
                                        {
                                            i_ParentCategory = r_Designated.ResourceCategoryId;

                                            r_Designated = l_ResourceCategories.FirstOrDefault(f => f.Description == r_Designated.Description);
                                            if (r_Designated != null)
                                            {
                                                if (DataManager.l_ResourcesAssigned.Where(w => w.ResourceCategoryId == r_Designated.ResourceCategoryId && w.Description != "").ToList().Count > 0)
                                                {
                                                    i_ParentCategory = null;
                                                }
                                            }
                                            else
                                            {
                                                i_ParentCategory = null;
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            i_ParentCategory = null;
                                        }
                                    }
                                }
                                else
                                {
                                    i_ParentCategory = null;
                                }
                            }
                        }
                    }
                }
            }

            List<BookshelfListViewItem> l_Display = new List<BookshelfListViewItem>();
            foreach (Resources rr in l_OrderedCategories)
            {
                BookshelfListViewItem t = new BookshelfListViewItem
                {
                    Active = rr.Active,
                    AllTime = rr.AllTime,
                    AmendDate = rr.AmendDate,
                    BackgroundColour = Color.White,
                    Category = rr.Category,
                    Description = rr.Description,
                    FileName = rr.FileName,
                    ThumbnailUrl = rr.ThumbnailUrl,
                    ResourceCategoryId = rr.ResourceCategoryId,
                    ResourceId = rr.ResourceId,
                    ResourceType = rr.ResourceType,
                    ShowIcon = true,
                };

                Resources r_Thumbnail = DataManager.l_Resources.FirstOrDefault(f => f.ResourceId == (rr.ThumbnailResourceId ?? (decimal?)null));
                if (r_Thumbnail != null)
                {
                    t.IconUrl = r_Thumbnail.ThumbnailUrl;
                }
                l_Display.Add(t);
            }

            lbl_NoOfItems.IsVisible = true;
            lbl_NoOfItems.Text = l_Display.Count + " " + HelperMethods.GetTranslationText("items", DataManager);
            sl_ListItems.Children.Clear();
            DrawBookshelfRows(l_Display, sl_ListItems, false);
            g_Items.Children.Remove(ai_Items);
            // Scrolls the outer view back to the top without animation, so a freshly drawn folder
            // or search result starts at its first row.
            Device.BeginInvokeOnMainThread(async () => await sv.ScrollToAsync(0,0,false));
        }

        /// <summary>
        /// Clears the target grid and lays the items out into it. Folders use a cell grid when the
        /// grid design option is on, with i_FolderColumns cells per row at height 120. Everything
        /// else gets one 55-high row per item. Each cell's ClassId holds the resource type.
        /// AutomationId holds the description for folders and the ResourceId for items, matching
        /// how OpenResourceItemOrCat looks each kind up.
        /// </summary>
        private void DrawBookshelfRows(List<BookshelfListViewItem> l_ToDraw, Grid sl_Parent, bool DrawFolders)
        {
            sl_Parent.Children.Clear();
            sl_Parent.RowDefinitions = new RowDefinitionCollection();

            bool GridCellLayout = DrawFolders && DataManager.Options.BookshelfGridDesign;

            // This variable is used to track the current row number
            int currentRow = -1;
            // This variable determines how many items per row depending on settings
            int rowItems = GridCellLayout ? i_FolderColumns : 1;

            // Looping through all buttons
            for (int i = 0; i < l_ToDraw.Count; i++)
            {
                // This is a single button
                BookshelfListViewItem button = l_ToDraw[i];

                // This is our button container grid
                Grid containerGrid = new Grid
                {
                    ClassId = button.ResourceType,
                    AutomationId = DrawFolders ? button.Description : button.ResourceId.ToString(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = (double)(GridCellLayout ? 5 : 0)
                };

                // Column configuration
                containerGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                // Label and Image, also we define a Vertical Child that depends if we have GridCellLayout enabled!
                StackLayout SL = new StackLayout { Spacing = 5, VerticalOptions = LayoutOptions.Center };

                if (GridCellLayout)
                {
                    ListViewRowHeight = 120;
                    SL.Orientation = StackOrientation.Vertical;
                    SL.HorizontalOptions = LayoutOptions.Center;
                }
                else
                {
                    ListViewRowHeight = 55;
                    containerGrid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(ListViewRowHeight, GridUnitType.Absolute)
                    });
                    SL.Orientation = StackOrientation.Horizontal;
                }

                // Folder rows always show the embedded folder icon. Other rows use IconUrl through
                // ImageSource's implicit conversion from a string, and show it only when ShowIcon
                // is set.
                CachedImageExtended ciEx = new CachedImageExtended()
                {
                    Source = button.ResourceType == "Category" ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_resource.png") : (ImageSource)button.IconUrl,
                    HorizontalOptions = GridCellLayout ? LayoutOptions.Center : LayoutOptions.Start,
                    Margin = new Thickness(5, 0),
                    DownsampleToViewSize = true,
                    IsVisible = button.ResourceType == "Category" || button.ShowIcon,
                };

                Label lbl_ResourceDescription = new Label
                {
                    TextColor = DataManager.Options.DarkerGrey,
                    HorizontalOptions = GridCellLayout ? LayoutOptions.Center : LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(GridCellLayout ? 5 : 20, 5, 5, 5),
                    FontSize = 13,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                
                lbl_ResourceDescription.Text = button.TitleText;

                SL.Children.Add(ciEx);
                SL.Children.Add(lbl_ResourceDescription);

                // Now we add our label and image to our button container grid. Also added a solid background and button to this grid
                containerGrid.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5,
                    BackgroundColor = Color.White,
                });
                containerGrid.Children.Add(SL);

                BoxView box = new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.LightGray,

                };
                // Each cell gets its own recognizer pointing at ItemClicked, which reads the
                // ClassId and AutomationId from the tapped grid.
                TapGestureRecognizer TGR = new TapGestureRecognizer();
                TGR.Tapped += ItemClicked;
                containerGrid.GestureRecognizers.Add(TGR);

                // Create new row every nth element or every star column amount
                if (i % rowItems == 0)
                {
                    sl_Parent.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(ListViewRowHeight, GridUnitType.Absolute)
                    });
                    currentRow++;
                }

                // Now we add our button container grid to the main grid iteratively
                sl_Parent.Children.Add(containerGrid, i % rowItems, currentRow);
            }
        }

        /// <summary>
        /// Maps a resource type or file extension, compared in lower case, to a readable name. For
        /// example, "DOCX" gives "Microsoft Word" and "Category" gives "Folder". Unknown values are
        /// returned unchanged, and a null argument throws on ToLower.
        /// </summary>
        internal static string GetResourceTypeDescription(string ResourceType)
		{
			switch (ResourceType.ToLower()) {
				case "category":
					return "Folder";
				case "doc":
				case "docx":
					return "Microsoft Word";
				case "bmp":
				case "image":
				case "jpg":
				case "jpeg":
				case "png":
				case "gif":
					return "Image";
				case "pdf":
					return "Adobe PDF";
				case "ppt":
				case "pptx":
					return "Microsoft Powerpoint";
				case "rtf":
				case "txt":
					return "Text File";
				case "wmv":
				case "mp4":
					return "Video";
				case "xls":
				case "xlsx":
					return "Microsoft Excel";
				case "audio":
				case "wma":
				case "mp3":
				case "wav":
					return "Audio";
				default:
					return ResourceType;
			}
		}

        #endregion

        #region Clicking and choosing between resource types ****
        
        /// <summary>
        /// Opens a subfolder. It appends " &gt; description" to the breadcrumb, which is the exact
        /// segment Back removes, and switches the current category. It fetches that category from
        /// the server without the cache check. The navigation flag is released as soon as the
        /// request starts, while the folder spinner re-added here keeps ItemClicked ignoring taps
        /// until DrawBookshelfFolders removes it.
        /// </summary>
        private void ItemClickedProgress(Bravatec.Xamarin.Forms.ResourceCategories rc)
        {
            lbl_BackNavText.Text = lbl_BackNavText.Text + " > " + rc?.Description;

            // Show the items and folders loader on the resource click...
            g_Items.Children.Add(ai_Items, 0, 1);
            g_Folders.Children.Add(ai_Folders, 0, 1);

            DataManager.RecordActivity(34, "Bookshelf - Folder Selected - ResourceCategoryId:" + rc.ResourceCategoryId);

            i_RootCategoryId = rc.ResourceCategoryId;

            GetResourcesByCategory(i_RootCategoryId);
            Interlocked.Exchange(ref _isNavigating, 0);
        }

        private async void ItemClicked(object sender, EventArgs e)
        {
            Grid g_Item = (Grid)sender;
            
            // If the folders are still loading (activity indicator shown) ignore the tap
            if (g_Folders.Children.Where(t => t is ActivityIndicator).Count() > 0) 
            { 
                return; 
            }
            else //if its not loading, then set it to loading, open the item and reset loading status
            {
                // Exchange returns the previous value, so only the tap that finds 0 goes on; any
                // tap arriving while a navigation is running returns here.
                if (Interlocked.Exchange(ref _isNavigating, 1) != 0) { return; }

                if (g_Item != null)
                {
                    OpenResourceItemOrCat(g_Item.ClassId, g_Item.AutomationId);
                }
            }
        }

        /// <summary>
        /// For a folder, finds the child of the current category with the tapped description. If
        /// that child has a disclaimer, the user must accept it before the folder opens. A decline
        /// or a missing match releases the navigation flag. For anything else, finds the cached
        /// resource whose ResourceId text equals the id and passes it on. The search text is
        /// cleared afterwards, which triggers a local redraw through the debounce timer.
        /// </summary>
        private async void OpenResourceItemOrCat(string resourcetype, string id)
        {
            if (resourcetype == "Category")
            {
                var rc = DataManager.l_ResourceCategories.Where(f => f.ParentCategoryId == i_RootCategoryId && f.Description == id).FirstOrDefault();

                if (rc != null)
                {
                    if (rc.Disclaimer != null)
                    {
                        bool AcceptedDisclaimer = await DisplayAlert("Disclaimer", rc.Disclaimer, "Accept", "Decline");
                        if (AcceptedDisclaimer)
                        {
                            ItemClickedProgress(rc);
                        }
                        else
                        {
                            Interlocked.Exchange(ref _isNavigating, 0);
                        }
                    }
                    else
                    ItemClickedProgress(rc);
                }
                else
                {
                    Interlocked.Exchange(ref _isNavigating, 0);
                }
            }
            else
            {
                var r = DataManager.l_Resources.Where(t => t.ResourceId.ToString() == id).FirstOrDefault();

                DecipherResourceType(r);
            }

            e_Search.Text = "";
        }

        /// <summary>
        /// Chooses how to open a resource by its type. Folders go back through
        /// OpenResourceItemOrCat, which is how a trending tap on a folder works. Types starting
        /// with mp4, video or mov need a signed storage URL before playing. YouTube links play
        /// directly. Zip files are refused on iOS. Everything else opens either from an absolute
        /// http(s) FileName or through a storage URL lookup.
        /// </summary>
        public void DecipherResourceType(Resources r)
        {
            if (r.ResourceType == "Category")
            {
                OpenResourceItemOrCat(r.ResourceType, r.Description);
            }
            else if (r.ResourceType.ToLower().StartsWith("mp4", StringComparison.Ordinal) || r.ResourceType.ToLower().StartsWith("video", StringComparison.Ordinal) || r.ResourceType.ToLower().StartsWith("mov", StringComparison.Ordinal))
            {
                r_ClickedResource = r;
                DataManager.RecordActivity(34, "Bookshelf - Item Selected - ResourceId:" + r.ResourceId);
                // The stored blob is named by the ResourceId, an underscore and the file name in
                // the "resources" container. For example, ResourceId 42 with FileName intro.mp4
                // gives 42_intro.mp4.
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", DataManager.SessionId), new Param("ContainerName", "resources"), new Param("FileName", Convert.ToInt32(r.ResourceId) + "_" + r.FileName) }, GetAzureStorageUrlVideoCompleted);
            }
            else if (r.ResourceType.ToLower() == "url" && (r.FileName.ToLower().Contains("youtube.com/") || r.FileName.ToLower().Contains("youtu.be/")))
            {
                DataManager.RecordActivity(34, "Bookshelf - Item Selected - ResourceId:" + r.ResourceId);
                DataManager.PlayVideo(r.Description, r.FileName, Convert.ToInt32(r.ResourceId), 0);
                Interlocked.Exchange(ref _isNavigating, 0);
            }
            else if (r.ResourceType.ToLower() == "zip" && Device.RuntimePlatform == Device.iOS)
            {
                DisplayAlert("Notice", "The resource type '" + r.ResourceType.ToLower() + "' is not supported on iOS devices. Please go to our web console to view this resource.", "Close");
                Interlocked.Exchange(ref _isNavigating, 0);
            }
            else
            {
                DataManager.RecordActivity(34, "Bookshelf - Item Selected - ResourceId:" + r.ResourceId);

                if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
                {
                    OpenBookshelfItem(Convert.ToInt32(r.ResourceId), r.FileName, r.Description, r.ResourceType);
                }
                else
                {
                    r_ClickedResource = r;
                    DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", DataManager.SessionId), new Param("ContainerName", "resources"), new Param("FileName", Convert.ToInt32(r.ResourceId) + "_" + r.FileName) }, GetAzureStorageUrlCompleted);
                }
            }
        }

        /// <summary>
        /// Reads the URL from the StringResult reply and plays the video on the main thread using
        /// r_ClickedResource. The navigation flag is released there, or straight away if reading
        /// the reply fails.
        /// </summary>
        private void GetAzureStorageUrlVideoCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;

                Device.BeginInvokeOnMainThread(() =>
                {
                    DataManager.PlayVideo(r_ClickedResource.Description, s_Url, Convert.ToInt32(r_ClickedResource.ResourceId), 0);
                    Interlocked.Exchange(ref _isNavigating, 0);
                });
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref _isNavigating, 0);
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// An empty or blank URL shows an alert and releases the flag. Otherwise OpenBookshelfItem
        /// opens the resource and releases the flag in each of its branches. A failure also
        /// releases it.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string s_FullUrl = DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;
                if (string.IsNullOrWhiteSpace(s_FullUrl))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops!", "No Url found", "OK");
                        Interlocked.Exchange(ref _isNavigating, 0);
                    });
                }
                else
                {
                    OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), s_FullUrl, r_ClickedResource.Description, r_ClickedResource.ResourceType);
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref _isNavigating, 0);
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Records the view on the server without waiting, then picks a viewer by the file type of
        /// the URL. Images get a pushed page with an HTML wrapper in a web view. On Android, other
        /// types except video and URL leave the app, with PDFs going through the IDevice service.
        /// Everything else opens externally on Android or in a pushed WebView page elsewhere.
        /// </summary>
        private void OpenBookshelfItem(Int32 ResourceId, string Url, string Description, string resourceType = null)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkResourceViewed", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("ResourceId", ResourceId) }, new AsyncCallback(DataManager.MarkResourceViewedCompleted));
            var openPage = new Grid { BackgroundColor = Color.White };

            var pageLoader = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            openPage.Children.Add(pageLoader, 0, 0);

            if (FileTypeExtentions.GetFileType(Url) == FileType.Image)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Wraps the image in minimal HTML that centres it and scales it to full width.
                    // The URL is passed through HelperMethods.GetUrl first.
                    string strContent = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + HelperMethods.GetUrl(Url) + "\" /></div></body></html>";
                    var navi2 = new ContentPage { Title = Description, BackgroundColor = this.DataManager.Options.PageBackground };

                    var wv = new CustomWKWebView { BackgroundColor = this.DataManager.Options.PageBackground, IsVisible = true };
                    openPage.Children.Add(wv, 0, 0);
                    wv.Navigated += (sender, e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pageLoader == null || !openPage.Children.Contains(pageLoader))
                            {
                                return;
                            }

                            wv.IsVisible = true;
                            openPage.Children.Remove(pageLoader);
                        });
                    };

                    wv.Source = new HtmlWebViewSource
                    {
                        Html = strContent
                    };

                    Navigation.PushAsync(navi2);
                    NavigationPage.SetHasNavigationBar(navi2, this.DataManager.Options.ShowNavBarMenu);
                    // The pushed image page shows a back button only on iOS.
                    NavigationPage.SetHasBackButton(navi2, Device.RuntimePlatform == Device.iOS);

                    navi2.Content = wv;
                    Interlocked.Exchange(ref _isNavigating, 0);
                });
            }
            else if (Device.RuntimePlatform == "Android" && FileTypeExtentions.GetFileType(Url) != FileType.Video && FileTypeExtentions.GetFileType(Url) != FileType.Url)
            {
                if (FileTypeExtentions.GetFileType(Url) == FileType.Pdf)
                {
                    var d = DependencyService.Get<IDevice>();
                    if (d != null)
                    {
                        // Devices where OldAPILevel reports true open the PDF through
                        // IntentDocument, which downloads it and reports progress to
                        // IntentHandler. Other devices open it in an in-app link page, with
                        // non-ASCII characters encoded and spaces replaced by %20.
                        if (d.OldAPILevel())
                        {
                            try
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // The storage permission status is only read here. If it is
                                    // anything but Granted, the user sees the translated
                                    // explanation and the document is not opened.
                                    if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                                    {
                                        await DisplayAlert(HelperMethods.GetTranslationText("Need Access", DataManager), HelperMethods.GetTranslationText("This app requires access to storage in order to download files", DataManager), "OK");
                                    }
                                    else
                                    {
                                        DependencyService.Get<IDevice>().IntentDocument(ResourceId, Url, IntentHandler, resourceType);
                                    }
                                });
                            }
                            catch { }
                        }
                        else
                        {
                            Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(Url.EncodeNonAsciiCharacters().Replace(" ", "%20"));
                        }
                    }
                    else
                    {
                        Device.OpenUri(new Uri(Url));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(Url));
                }

                // Released right after the external open or the main-thread work has been started,
                // without waiting for the permission check or the download.
                Interlocked.Exchange(ref _isNavigating, 0);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var navi2 = new ContentPage { Title = Description, BackgroundColor = this.DataManager.Options.PageBackground };
                    NavigationPage.SetHasNavigationBar(navi2, this.DataManager.Options.ShowNavBarMenu);

                    if (Device.RuntimePlatform == "Android")
                    {
                        Device.OpenUri(new Uri(HelperMethods.GetUrl(Url)));
                    }
                    else
                    {
                        var wv = new WebView { BackgroundColor = this.DataManager.Options.PageBackground, Source = HelperMethods.GetUrl(Url) };
                        navi2.Content = wv;
                        Navigation.PushAsync(navi2);
                    }

                    Interlocked.Exchange(ref _isNavigating, 0);
                });
            }
        }

        /// <summary>
        /// Receives download progress for intent-opened documents and ignores null arguments. Once
        /// a download completes or fails, its file is queued for RemoveTempCache. A failed
        /// download's file also has a delete started at once without waiting, and it is still
        /// queued, so RemoveTempCache will try to delete it again later.
        /// </summary>
        private void IntentHandler(DownloadEventArgs downloadArgs)
        {
            if (downloadArgs != null)
            {
                //if we already at "Complete" or "Canceled"...
                if (downloadArgs.Complete || downloadArgs.Exception != null)
                {
                    //if canceled or error ... delete file
                    if (downloadArgs.Exception != null)
                    {
                        downloadArgs.File.DeleteAsync();
                    }

                    //add any files downloaded to collection for deletion when coming back
                    _filesToRemoveOnAppearing.Add(downloadArgs.File);
                }
            }
        }

        #endregion

        #region Search box is being utilised ....

        /// <summary>
        /// The text SearchTimer last saw; comparing against it tells whether typing is still going
        /// on.
        /// </summary>
        private string s_SearchTerm = "";
		/// <summary>
		/// When the search text last changed, as seen by the timer.
		/// </summary>
		private DateTime dt_SearchTime = System.DateTime.Now;
		/// <summary>
		/// Ensures only one debounce timer runs at a time.
		/// </summary>
		private bool b_SearchTimerRunning = false;
		/// <summary>
		/// Ensures only one server search runs at a time.
		/// </summary>
		private bool b_SearchQueryRunning = false;

		/// <summary>
		/// Runs every 0.1 seconds while active and returns true to keep running. Each tick that
		/// sees new text stores it and restarts the clock. Once the text has been unchanged for
		/// over 0.5 seconds, the search runs and the method returns false. For example, typing
		/// "pol" quickly and pausing fires about 0.6 seconds after the last key.
		/// </summary>
		private bool SearchTimer()
		{
			if (e_Search.Text != s_SearchTerm)
			{
				s_SearchTerm = e_Search.Text;
				dt_SearchTime = System.DateTime.Now;

				return true;
			}
			else
			{
				if ((System.DateTime.Now - dt_SearchTime).TotalSeconds > 0.5)
				{
					// An empty box, or the fixed-id flag, redraws locally, and both draw methods
					// filter cached resources by the box text. Otherwise a server search starts
					// unless one is already running; in that case this term is dropped, although
					// the timer still stops.
					if (s_SearchTerm == "" || PlaceholderMuId)
					{
						DataManager.RecordActivity(37, "Bookshelf - Search Text Changed - ");
						DrawBookshelfFolders();
						DrawBookshelfItems();
					}
					else
					{
						if (!b_SearchQueryRunning)
						{
							b_SearchQueryRunning = true;
							ShowHideActivityLoaders(true);
							lbl_NoOfFolders.Text = HelperMethods.GetTranslationText("Searching", DataManager);
							lbl_NoOfItems.Text = HelperMethods.GetTranslationText("Searching", DataManager);

                            DataManager.RecordActivity(37, "Bookshelf - Search Text Changed - " + e_Search.Text);
							DataManager.DataAccess.GetData("SearchBookshelf", new List<Param> { new Param("Session", DataManager.SessionId), new Param("SearchTerm", e_Search.Text), new Param("CategoryId", 0) }, SearchBookshelfCompleted);
						}
					}

					b_SearchTimerRunning = false;

					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Merges server search results into the cached resources, skipping ids already present.
		/// Folder rows follow the same rule as in GetResourcesByCategoryCompleted. The view then
		/// returns to the base category with an empty breadcrumb, where the draw methods match the
		/// search text over all cached resources. b_SearchQueryRunning is cleared on success and on
		/// failure, so the next search can run.
		/// </summary>
		private void SearchBookshelfCompleted(IAsyncResult result)
		{
			try
			{
				List<Resources> l_Resources = DataManager.DataAccess.GetList<Resources>(result, false);

				foreach (Bravatec.Xamarin.Forms.Resources r in l_Resources)
				{
					if (DataManager.l_Resources.Count(c => c.ResourceId == r.ResourceId) == 0) 	// check it does not already exist....
					{
						if (r.ResourceType == "Category")
						{
							if (DataManager.l_ResourceCategories.Count(c => c.ParentCategoryId == this.i_RootCategoryId && c.Description == r.Description) > 0)
								DataManager.l_Resources.Add(r);
						}
						else
						{
							// A non-folder result is accepted when it has no category, category 0,
							// or exactly one matching category.
							if (r.ResourceCategoryId == null || r.ResourceCategoryId == 0 || DataManager.l_ResourceCategories.Count(c => c.ResourceCategoryId == (int)r.ResourceCategoryId) == 1)
							{
								// When its category is listed, the parent chain is followed up to
								// ParentCategoryId 0. If any ancestor is missing, the result is
								// skipped. For example, category 12 under 7 under 0 is accepted,
								// but if 7 is not listed the lookup returns null and the result is
								// dropped. A result whose category is not listed at all is added.
								ResourceCategories res_Assigned = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == r.ResourceCategoryId);
								if (res_Assigned != null)
								{
									if (res_Assigned.ParentCategoryId != 0)
									{
										while (res_Assigned.ParentCategoryId != 0)
										{
											res_Assigned = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == res_Assigned.ParentCategoryId);
											if (res_Assigned == null)
												break;
										}

										if (res_Assigned != null)
											DataManager.l_Resources.Add(r);
									}
									else
									{
										DataManager.l_Resources.Add(r);
									}
								}
								else
								{
									DataManager.l_Resources.Add(r);
								}
							}
						}
					}
				}

				List<BookshelfListViewItem> l_Display = new List<BookshelfListViewItem>();
				List<Resources> l_ItemCounter = l_Resources.ToList();
				foreach (Resources sr in l_Resources)
				{
					if (DataManager.l_Resources.FirstOrDefault(f => f.ResourceId == sr.ResourceId) == null)
						l_ItemCounter.Remove(sr);
				}

				Device.BeginInvokeOnMainThread(() =>
					{
						g_BackToRoot.IsVisible = false;

						i_RootCategoryId = i_BaseCategoryId;
						lbl_BackNavText.Text = "";

						DrawBookshelfFolders();
						DrawBookshelfItems();

						ShowHideActivityLoaders(false);
					});

				b_SearchQueryRunning = false;
			}
			catch (Exception ex)
			{
				b_SearchQueryRunning = false;
				DataManager.GenericFaultHandling(ex);
			}
		}

		#endregion

		/// <summary>
		/// Toggles only the general loading spinner and the search spinner, dispatching to the main
		/// thread so callbacks can call it from any thread. The folder and item spinners are shown
		/// and hidden by adding and removing them as grid children instead.
		/// </summary>
		private void ShowHideActivityLoaders(bool Show)
		{
			Device.BeginInvokeOnMainThread(() =>
				{
					ai_Loading.IsVisible = Show;
					ai_Loading.IsRunning = Show;
					ai_Search.IsVisible = Show;
					ai_Search.IsRunning = Show;
				});
		}
	}
}

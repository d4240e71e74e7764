/*
 * Builds a scrollable, paged news feed: the constructor lays out the page and navigation bar, asks
 * the server through `Get_Generic_Link` whether the user may post (and if so adds a "Start an
 * Article" frame to the caller's grid), and requests the news list. `GetNewsCompleted` receives
 * the list and calls `DrawNewsList`, which filters and orders the records, turns them into
 * `NewsListViewItem`s in `l_ItemsToDraw` and marks each as read. It then either resolves thumbnail
 * URLs through `GetThumbnailUrls` or goes straight to `DrawNewsItems`, which renders one page of
 * ten cards built by `DrawNewsItem`. `SwitchPage` moves between pages over the same
 * `l_ItemsToDraw` list, and `RefreshNews` clears the drawn state and repeats the fetch. Like and
 * archive taps change item state locally first and then call server procedures.
 */
using System;
using System.Collections.Generic;
using SlideOverKit;
using Xamarin.Forms;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using System.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Controls
{
	/// <summary>
	/// A `ScrollView` whose content is an inner `ScrollView` holding a grid; `i_PageNo`,
	/// `l_ItemsToDraw` and `g_Navigate`'s children are shared by the drawing and paging methods.
	/// </summary>
	public class DrawNews : ScrollView
	{
		/// <summary>
		/// View-model items in draw order; each page is a slice of `i_PageSize` of them, and
		/// `UpdateLikes` and the archive tap look items up here or remove them.
		/// </summary>
		public List<NewsListViewItem> l_ItemsToDraw = new List<NewsListViewItem>();
		DataManager DataManager;
		/// <summary>
		/// Items per page, used by `SwitchPage`, `DrawNewsList` and `DrawNewsItems`; for example 23
		/// items give 3 pages of 10, 10 and 3.
		/// </summary>
		int i_PageSize = 10;

		/// <summary>
		/// Holds the rendered cards of the current page; `DrawNewsItems` clears and refills it.
		/// </summary>
		internal StackLayout lv_News;
		Grid g_Content;   
		StackLayout sl_FilterList;

		/// <summary>
		/// Set by the `Get_Generic_Link` callback; when true, the "Start an Article" frame is added
		/// to the parent grid.
		/// </summary>
		bool b_AccessConfig;
		Frame f_AddNewsBorder;

		/// <summary>
		/// The page passed to the constructor; only when it is a `NewsPage` do cards show their
		/// likes/comments footer and the article frame open the create page.
		/// </summary>
		object parent;
		/// <summary>
		/// The most recently fetched records; `DrawNewsList` replaces it with only the records not
		/// yet drawn.
		/// </summary>
		internal List<Bravatec.Xamarin.Forms.NewsWithReadFlag> l_News = new List<Bravatec.Xamarin.Forms.NewsWithReadFlag>();
		/// <summary>
		/// Records already turned into items, used by `DrawNewsList` to skip duplicates;
		/// `RefreshNews` replaces it with an empty list.
		/// </summary>
		internal List<Bravatec.Xamarin.Forms.NewsWithReadFlag> l_DrawnNews = new List<Bravatec.Xamarin.Forms.NewsWithReadFlag>();

		/// <summary>
		/// Resolved from `DependencyService` on first access and cached in `_overlayController`;
		/// every caller checks it for null before use.
		/// </summary>
		public ILoadingOverlayControl OverlayController
		{
			get
			{
				return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
			}
		}

		/// <summary>
		/// While this indicator is running, taps on the filter labels are ignored; it is created
		/// already running.
		/// </summary>
		ActivityIndicator ai_LoadingTrends;
		/// <summary>
		/// Read once from the main page when the view is built and passed to every item as
		/// `CellHeight`.
		/// </summary>
		double screenHeight;
		Entry e_Search;
		Label lbl_NoNews;

		/// <summary>
		/// A positive id makes `GetNewsCompleted` open that news item after the first draw; it is
		/// then reset to 0 so later loads do not reopen it.
		/// </summary>
		int i_NewsIdToLoad;
		int ScrollToId;

		/// <summary>
		/// Zero-based page index; the page label shows it plus one.
		/// </summary>
		int i_PageNo;
		/// <summary>
		/// Recomputed from `l_ItemsToDraw.Count` in `DrawNewsList` and `SwitchPage`.
		/// </summary>
		int i_MaxPages;

		/// <summary>
		/// Three equal columns whose children are addressed by index elsewhere: 0 is Previous, 1 is
		/// the page label, 2 is Next, so the order they are added in must stay.
		/// </summary>
		Grid g_Navigate;
		ScrollView sv_Content;

		ILoadingOverlayControl _overlayController;
		bool ScrolledOnce;

		/// <summary>
		/// Builds the layout, starts two independent server requests (access links and news) and
		/// shows the loading overlay; `g_ParentContent` receives the article frame, not this view's
		/// content.
		/// </summary>
		public DrawNews(DataManager dataManager, Grid g_ParentContent, object parentpage, int NewsIdToLoad, int i_ScrollToId = 0)
		{
			this.DataManager = dataManager;
			parent = parentpage;

			screenHeight = Application.Current.MainPage.Height;
			i_NewsIdToLoad = NewsIdToLoad;
			ScrollToId = i_ScrollToId;

			sv_Content = new ScrollView();
			// Rows: 0 and 2 auto, 1 zero height, 3 star-sized holding `lv_News` and `lbl_NoNews`
			// in the same cell, and 4 a fixed 40-unit row for the navigation bar.
			g_Content = new Grid() { RowSpacing = 0, BackgroundColor = this.DataManager.Options.PageBackground };
			g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) });
			g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) });

			g_Navigate = new Grid() { BackgroundColor = this.DataManager.Options.PageBackground };
			g_Navigate.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			g_Navigate.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			g_Navigate.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			// Both arrows start hidden; `DrawNewsList` shows Next when there is more than one page
			// and `SwitchPage` sets both on every move.
			var Previous = new Label() { IsVisible = false, FontSize = 16, BackgroundColor = this.DataManager.Options.PageBackground, TextColor = this.DataManager.Options.Primary, Text = "< " + HelperMethods.GetTranslationText("Previous", this.DataManager).ToUpper(), HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(10, 0) };
			var Next = new Label() { IsVisible = false, FontSize = 16, BackgroundColor = this.DataManager.Options.PageBackground, TextColor = this.DataManager.Options.Primary, Text = HelperMethods.GetTranslationText("Next", this.DataManager).ToUpper() + " >", HorizontalTextAlignment = TextAlignment.End, Margin = new Thickness(10, 0) };

			// The taps pass -1 or +1; `SwitchPage` ignores a move that would leave the valid page
			// range.
			Previous.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { SwitchPage(-1); }) });
			Next.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { SwitchPage(1); }) });

			g_Navigate.Children.Add(Previous, 0, 0);
			// Built while `i_PageNo` is still 0, so it first reads as page 1; `SwitchPage`
			// rewrites this text.
			g_Navigate.Children.Add(new Label() { FontSize = 15, BackgroundColor = this.DataManager.Options.PageBackground, TextColor = this.DataManager.Options.Primary, Text = HelperMethods.GetTranslationText("Page", this.DataManager) + $" {i_PageNo + 1}", HorizontalTextAlignment = TextAlignment.Center }, 1, 0);
			g_Navigate.Children.Add(Next, 2, 0);

			g_Content.Children.Add(g_Navigate, 0, 4);

			sv_Content.Content = g_Content;
			this.Content = sv_Content;

			// Fetches the configuration links for the user's multi id; the table and key ids
			// passed here choose which configuration is read.
			this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_Link",
				new List<Param>() 
				{ 
					new Param("Object_Id", dataManager.MultiUser.MultiId),
					new Param("Object_Generic_Configuration_Table_Id", 1),
					new Param("Generic_Configuration_Key_Id", 658)
				},
				ar =>
				{
					// Decides access from the returned links: with no links and a nonzero
					// `MultiId` everyone may post, otherwise access starts false and a matching
					// link grants it.
					var l_Links = this.DataManager.DataAccess.GetList<GenericLink>(ar);

					if(l_Links.Count == 0 && this.DataManager.MultiUser.MultiId != 0)
						b_AccessConfig = true;
					
					// The link checks and all view building below run on the main thread because
					// they add views to the page.
					Device.BeginInvokeOnMainThread(() =>
					{
						foreach (var link in l_Links)
						{
							// Each link's table id picks which user attribute is compared with
							// `Link_Id`, and `|=` means any single match grants access; for
							// example a link with table 50 and id 7 matches a user whose `SiteId`
							// is 7, while a null `SiteId` never matches; other table ids are
							// ignored.
							switch (link.Link_Generic_Configuration_Table_Id)
							{
								case 1://MULTI
									b_AccessConfig |= dataManager.MultiUser.MultiId == link.Link_Id;
									break;
								case 2://MULTIUSER
									b_AccessConfig |= dataManager.MultiUser.MultiUserId == link.Link_Id;
									break;
								case 50://SITE
									b_AccessConfig |= dataManager.MultiUser.SiteId.HasValue && dataManager.MultiUser.SiteId.Value == link.Link_Id;
									break;
								case 43://POSITION
									b_AccessConfig |= dataManager.MultiUser.PositionId.HasValue && dataManager.MultiUser.PositionId.Value == link.Link_Id;
									break;
								case 86://DIVISION
									b_AccessConfig |= dataManager.MultiUser.DivisionId.HasValue && dataManager.MultiUser.DivisionId.Value == link.Link_Id;
									break;
							}
						}

						// An `Admin` value of 1 grants access whatever the links said.
						if (DataManager.MultiUser.Admin.HasValue && DataManager.MultiUser.Admin.Value == 1)
						{
							b_AccessConfig = true;
						}

                        if (b_AccessConfig)
                        {
                            // Header columns: a 60-unit icon column, a star-sized title column and
                            // a 60-unit right column.
                            var sl_NewsHeader = new Grid() { IsClippedToBounds = true, Margin = new Thickness(5) };
                            sl_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                            sl_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            sl_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });

                            var img_UserProfileIcon = new FFImageLoading.Forms.CachedImage()
                            {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.NewsArticle.png"),
                                Aspect = Aspect.AspectFit,
                                DownsampleToViewSize = true,
                                VerticalOptions = LayoutOptions.Fill,
                                HorizontalOptions = LayoutOptions.Fill,
                                Margin = new Thickness(5)
                            };

                            sl_NewsHeader.Children.Add(img_UserProfileIcon);

                            var fl_Title = new FontLabel()
                            {
                                Text = HelperMethods.GetTranslationText("Start an Article", DataManager),
                                TextColor = DataManager.Options.DarkText,
                                FontFamily = DataManager.Options.TextFamilyLight,
                                FontSize = 15,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(5, 0)
                            };
                            sl_NewsHeader.Children.Add(fl_Title, 1, 0);


                            var img_EnterNews = new FFImageLoading.Forms.CachedImage()
                            {
                                HeightRequest = 50,
                                Source = ImageSource.FromResource(""),
                                Aspect = Aspect.AspectFit,
                                DownsampleToViewSize = true
                            };

                            sl_NewsHeader.Children.Add(img_EnterNews);

                            f_AddNewsBorder = new Frame
                            {
                                HasShadow = false,
                                HeightRequest = 55,
                                BackgroundColor = Color.White,
                                CornerRadius = 5,
                                Padding = 0,
                                Margin = 8,
                                Content = sl_NewsHeader,
                                BorderColor = dataManager.Options.DarkGrey
                            };

                            // Added to the caller's grid rather than to this view's own content.
                            g_ParentContent.Children.Add(f_AddNewsBorder);

                            f_AddNewsBorder.GestureRecognizers.Add(new TapGestureRecognizer()
                            {
                                Command = new Command(() =>
                                {
                                    // Pushes the create page only when the parent is a `NewsPage`
                                    // whose `b_StopSpam` is false, and sets it to true first, so
                                    // repeated taps before it is cleared push only one page.
                                    if (parent != null && parent is NewsPage && !((NewsPage)parent).b_StopSpam)
                                    {
                                        ((NewsPage)parent).b_StopSpam = true;
                                        ((NewsPage)parent).Navigation.PushAsync(new NewsCreate(this.DataManager, (NewsPage)parent));
                                    }
                                })
                            });
                        }

                        // Builds the "FEATURED NEWS" and "TRENDING NEWS" filter labels; the
                        // featured one starts in the primary colour and the other in the secondary
                        // colour.
                        sl_FilterList = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 15, Margin = new Thickness(10, 10) };

                        List<string> types = new List<string> { "FEATURED NEWS", "TRENDING NEWS" };

                        foreach (var type in types)
                        {
                            var fl_Filter = new FontLabel() { Text = type, TextColor = type == "FEATURED NEWS" ? this.DataManager.Options.Primary : this.DataManager.Options.Secondary, FontFamily = this.DataManager.Options.TextFamilyLight, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, ClassId = type };
                            sl_FilterList.Children.Add(fl_Filter);
                            // A tap recolours every `FontLabel` sibling in the secondary colour
                            // and the tapped one in the primary colour; it only changes colours
                            // and does not reload the list, and it does nothing while
                            // `ai_LoadingTrends` is running.
                            fl_Filter.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { if (!ai_LoadingTrends.IsRunning) { foreach (var l in ((StackLayout)fl_Filter.Parent).Children.Where(w => w is FontLabel)) { ((FontLabel)l).TextColor = this.DataManager.Options.Secondary; }  fl_Filter.TextColor = this.DataManager.Options.Primary; } }) });
                            sl_FilterList.Children.Add(fl_Filter);
                        }
                    });
				});

			// Sits in row 3, the same cell that later receives `lbl_NoNews`, so the two overlap.
			lv_News = new StackLayout() { BackgroundColor = this.DataManager.Options.PageBackground };
			g_Content.Children.Add(lv_News, 0, 3);
			// Without `RollingNewsCutOffDays` all news is requested; with it, only a window ending
			// now, e.g. 30 days gives From = now − 30 days and To = now. Both requests finish in
			// `GetNewsCompleted`.
			if (!this.DataManager.Options.RollingNewsCutOffDays.HasValue)
			{
				this.DataManager.DataAccess.GetData("GetAzureNews", new List<Param>() { new Param("Session", this.DataManager.SessionId) }, GetNewsCompleted);
			}
			else
			{
				DateTime dt_ExpireDate = DateTime.Now;
				DateTime dt_RollingDate = dt_ExpireDate - TimeSpan.FromDays(this.DataManager.Options.RollingNewsCutOffDays.Value);
				this.DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param>() { new Param("Session", this.DataManager.SessionId), new Param("To", dt_ExpireDate), new Param("From", dt_RollingDate) }, GetNewsCompleted);
			}
			

			// Assigned after the requests have started; the filter tap handler reads it only when
			// tapped.
			ai_LoadingTrends = new ActivityIndicator() { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			// Shows the overlay only if it is not already visible; `DrawNewsItems`, or the catch
			// block in `DrawNewsList`, hides it.
			if (OverlayController != null && !OverlayController.IsOverlayVisible())
			{
				OverlayController.ChangeOverlayText("Loading...");
				OverlayController.ShowOverlay();
			}

			// Stays hidden until `DrawNewsItems` finds no items; `RefreshNews` hides it again
			// before reloading.
			lbl_NoNews = new Label { IsVisible = false, Text = HelperMethods.GetTranslationText("No news", this.DataManager), FontSize = 14, TextColor = this.DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			g_Content.Children.Add(lbl_NoNews, 0, 3);
		}

		/// <summary>
		/// Moves by `increment` pages (-1 or +1 from the arrows), or with 0 redraws the current
		/// page after the item list has changed, as the archive action does.
		/// </summary>
		void SwitchPage(int increment)
        {
			// Decimal division before rounding up: 23 items / 10 gives 2.3, which becomes 3 pages;
			// 0 items gives 0 pages.
			i_MaxPages = (int)Math.Ceiling((decimal)l_ItemsToDraw.Count / (decimal)i_PageSize);

			// If items were removed so the current page is past the end, the index drops to the
			// last page; e.g. on index 2 with 20 items left, `i_MaxPages` is 2, so `i_PageNo`
			// becomes 1. With no items left `i_MaxPages` is 0 and the index becomes -1.
			if (i_PageNo + 1 > i_MaxPages)
            {
				i_PageNo = i_MaxPages - 1;
            }

			// A target outside 0..`i_MaxPages`−1 leaves everything unchanged; from index 0, a -1
			// step returns here.
			if (i_PageNo + increment < 0 || i_PageNo + increment > i_MaxPages - 1)
			{
				return;
			}

			// Cards are cleared at once only on a real move; with 0 the old cards stay until
			// `DrawNewsItems` replaces them.
			if (increment != 0)
			{
				this.lv_News.Children.Clear();
			}

			// Shown before redrawing; `DrawNewsItems` hides it when the new page is in place.
			if (OverlayController != null && !OverlayController.IsOverlayVisible())
			{
				OverlayController.ChangeOverlayText("Loading...");
				OverlayController.ShowOverlay();
			}

			i_PageNo += increment;

			((Label)g_Navigate.Children[1]).Text = HelperMethods.GetTranslationText("Page", this.DataManager) + $" {i_PageNo + 1}";

			// Previous is hidden on the first page and Next on the last; with 3 pages, index 1
			// shows both.
			if (i_PageNo == 0)
            {
				((Label)g_Navigate.Children[0]).IsVisible = false;
			}
            else
            {
				((Label)g_Navigate.Children[0]).IsVisible = true;
			}
			if (i_PageNo == i_MaxPages - 1)
			{
				((Label)g_Navigate.Children[2]).IsVisible = false;
			}
			else
			{
				((Label)g_Navigate.Children[2]).IsVisible = true;
			}

			// Queues the redraw on the main thread after the label and arrow changes above.
			Device.BeginInvokeOnMainThread(async () =>
			{
				DrawNewsItems();
			});
		}

		/// <summary>
		/// Tap handler on a card's like image: finds the item, flips its liked state and count on
		/// screen at once, then sends the change to the server.
		/// </summary>
		void UpdateLikes(object sender, EventArgs e)
        {
			// The sender is the like `Image` built in `DrawNewsItem`, and its parent is the
			// "Emotions" stack whose `AutomationId` holds the item's `NewsId`.
			global::Xamarin.Forms.Image i_Icon = (Image)sender;

			StackLayout sl_Emotions = (StackLayout)i_Icon.Parent;
			// Matches by comparing the `NewsId` text with `AutomationId`; if nothing matches, the
			// tap does nothing.
			var nlvi = l_ItemsToDraw.FirstOrDefault(w => w.NewsId.ToString() == sl_Emotions.AutomationId);
			if (nlvi == null) { return; }

			// Finds the count label by the "LikesNumber" `ClassId` set in `DrawNewsItem`.
			Label l_LikesImage = (Label)sl_Emotions.Children.FirstOrDefault(w => w is Label && w.ClassId == "LikesNumber");

            // Any `HasLiked` value other than 1, including null, counts as not liked, so the tap
            // adds a like.
            if (nlvi.HasLiked != 1)
            {
				// `Navigating` stays true until the server reply arrives and clears it.
				nlvi.Navigating = true;
				nlvi.HasLiked = 1;
				// A null count becomes 1, otherwise it goes up by one, e.g. 4 becomes 5.
				nlvi.Likes = nlvi.Likes == null ? 1 : nlvi.Likes += 1;

				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				// The image and label are updated directly from the item's computed properties.
				i_Icon.Source = nlvi.LikedIconURL;
				l_LikesImage.Text = nlvi.LikesNum;

				// Sends the item's `NewsItemId` and the current user to `AddNewsLike`; the reply
				// is read and discarded before `Navigating` is cleared.
				DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "AddNewsLike",
							new List<Param>()
							{
								new Param("NewsId", nlvi.NewsItemId),
								new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
							}
							,
							ar =>
							{
								var i_Id = DataManager.DataAccess.GetList<NewsLikes_View>(ar);
								nlvi.Navigating = false;
							});
            }
            else
            {
				nlvi.Navigating = true;
				nlvi.HasLiked = 0;
				// A null count becomes 0, otherwise it goes down by one, e.g. 5 becomes 4.
				nlvi.Likes = nlvi.Likes == null ? 0 : nlvi.Likes -= 1;

				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				i_Icon.Source = nlvi.LikedIconURL;
				l_LikesImage.Text = nlvi.LikesNum;

				// Removes the like on the server with the same parameters; the reply is read and
				// discarded before `Navigating` is cleared.
				DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Delete_NewsLikes",
							new List<Param>()
							{
								new Param("NewsId", nlvi.NewsItemId),
								new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
							}
							,
							ar =>
							{
								var i_Id = DataManager.DataAccess.GetObject<StringResult>(ar);
								nlvi.Navigating = false;
							});
            }
        }

		/// <summary>
		/// Raises `PropertyChanged` on this view for whatever property name the caller passes.
		/// </summary>
		internal void UpdateComments(string property)
	    {
			OnPropertyChanged(property);
	    }

		/// <summary>
		/// Turns fetched records that have not been drawn yet into items, appends them to
		/// `l_ItemsToDraw`, updates paging, and then either resolves thumbnails or draws the
		/// current page.
		/// </summary>
		internal void DrawNewsList()
		{
			try
			{
				// With no search entry the text is empty, and `Contains("")` is true, so every
				// active record matches.
				string s_SearchText = e_Search?.Text != null ? e_Search?.Text.ToLower() : "";

				List<int> l_NewsIds = l_DrawnNews.Select(s => s.NewsId).ToList();

				// Drops records whose `NewsId` was drawn before, so a repeated call does not add
				// duplicate items.
				l_News = l_News.Where(w => !l_NewsIds.Contains(w.NewsId)).ToList();

                // Keeps records with `Active` equal to 1 whose title, content or caption contains
                // the search text, ordered by `Priority` ascending with null last; priorities 2,
                // null, 1 draw as 1, 2, null, and ties keep the fetched order.
                foreach (var news in l_News.Where(w => w.Active.HasValue && w.Active.Value == 1 && (w.NewsTitle.ToLower().Contains(s_SearchText.ToLower()) || w.NewsContent.ToLower().Contains(s_SearchText.ToLower()) || w.Caption.ToLower().Contains(s_SearchText.ToLower()))).OrderBy(o => o.Priority ?? int.MaxValue))
                {
                    // Recorded as drawn before the item is built, so a later call skips it.
                    l_DrawnNews.Add(news);
                    // Text fields are decoded, `<br>` becomes a newline in title and caption, and
                    // in content `"&nbsp;??"` is replaced before `"&nbsp;"` so the longer form is
                    // consumed whole; `CanBeDeleted` is true only for items the current user
                    // created.
                    var liv = new NewsListViewItem(this.DataManager.Options)
                    {
                        Active = news.Active,
                        AllowComments = news.AllowComments,
                        Author = news.Author.DecodeEncodedNonAsciiCharacters(),
                        Caption = news.Caption.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n"),
                        CreateDate = news.CreateDate,
                        CreateId = news.CreateId,
                        GlobalNews = news.GlobalNews,
                        HasRead = news.HasRead,
                        MultiId = news.MultiId,
                        NewsContent = news.NewsContent.DecodeEncodedNonAsciiCharacters().Replace("&nbsp;??", " ").Replace("&nbsp;", " ").Replace("&amp;", "&").Replace("&gt;", ">").Replace("&lt;", "<"),
                        NewsId = news.NewsId,
                        NewsTitle = news.NewsTitle.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n"),
                        NewsType = news.NewsType,
                        NoOfComments = news.NoOfComments,
                        NoOfLikes = news.NoOfLikes,
                        ReadDate = news.ReadDate,
                        DataManager = this.DataManager,
                        HasLiked = news.HasLiked,
						ThumbnailUrl = news.ThumbnailUrl,
						ThumbnailResourceId = news.ThumbnailResourceId,
						ThumbnailFileName = news.ThumbnailFileName,
						ThumbnailContentURL = news.ThumbnailContentURL,
						ThumbnailHeight = 0,
						Priority=news.Priority,
                        Live_Start_Date = news.Live_Start_Date,
                        Live_End_Date = news.Live_End_Date,
                        Position = news.Position,
                        Site = news.Site,
                        CanBeDeleted = DataManager.MultiUser.MultiUserId == news.CreateId,
                        CellHeight = screenHeight,
                        BackgroundColour = this.DataManager.Options.PageBackground,
                        NewsTypeText = "COMPANY NEWS",
                        NewsTypeBackgroundColor = this.DataManager.Options.Primary,
                        PlaceholderMuId = DataManager.MultiUser.MultiUserId == 2090299,
						newsClass = this,
                        CommentsVisible = false,
                        OnScreen = false,
						BodyBGColor = this.DataManager.Options.BodyBGColor
                    };
                    // Only a `NewsPage` parent gets a back reference and a visible likes/comments
                    // footer.
                    if (parent != null && parent is NewsPage)
                    {
                        liv.newsPage = ((NewsPage)parent);
                        liv.CommentsVisible = true;
                    }
                    // Initials are the first letters of the first two space-separated words of the
                    // author: "Jane Q Doe" gives "JQ", a single word gives one letter, and an
                    // empty author gives "".
                    string[] names = news.Author.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    liv.UserInitials = names.Length > 0 ? names[0].Substring(0, 1) : "";
                    if (names.Length > 1)
                    {
                        liv.UserInitials += names[1].Substring(0, 1);
                    }

                    // Flags the source record as paged.
                    news.Paged = 1;
					
					l_ItemsToDraw.Add(liv);

					// Marks each newly drawn item as read on the server without waiting for the
					// reply.
					MarkNewsRead(news.NewsId);
				}

				// Page count over all items so far; Next is coloured and shown only when there are
				// at least two pages, e.g. 11 items give 2 pages.
				i_MaxPages = (int)Math.Ceiling((decimal)l_ItemsToDraw.Count / (decimal)i_PageSize);
				if (i_MaxPages > 1)
                {
					((Label)g_Navigate.Children[2]).TextColor = this.DataManager.Options.Primary;
					((Label)g_Navigate.Children[2]).IsVisible = true;
				}

				// Every item with a thumbnail resource id, including earlier ones, goes to
				// `GetThumbnailUrls`, which draws once its reply arrives; with none, the page is
				// drawn now.
				var l_ThumbnailRes = l_ItemsToDraw.Where(w => w.ThumbnailResourceId.HasValue).ToList();
				if (l_ThumbnailRes != null && l_ThumbnailRes.Count > 0)
                {
					GetThumbnailUrls(l_ThumbnailRes);
                }
                else
                {
					DrawNewsItems();
				}
            }
			catch (Exception e)
			{
				// The exception goes to the data manager's fault handler and the overlay is
				// hidden, so a failed draw does not leave the loading overlay up.
				var s = e.ToString();
				this.DataManager.GenericFaultHandling(e);
				if (OverlayController != null && OverlayController.IsOverlayVisible())
				{
					OverlayController.HideOverlay();
				}
			}
		}

		/// <summary>
		/// Rebuilds `lv_News` on the main thread with the current page's slice; e.g. index 2 with
		/// page size 10 skips 20 items and takes items 21 to 30.
		/// </summary>
		public void DrawNewsItems()
        {
			Device.BeginInvokeOnMainThread(() =>
			{
				this.lv_News.Children.Clear();

				// With no items the empty-state label is shown; it is not hidden here when items
				// exist, which `RefreshNews` takes care of.
				if (l_ItemsToDraw.Count > 0)
				{
					foreach (var item in l_ItemsToDraw.Skip(i_PageNo * i_PageSize).Take(i_PageSize))
					{
						Grid g_LeftNewsObject = DrawNewsItem(item);

						var tgr_LeftNewsObject = new TapGestureRecognizer();
						g_LeftNewsObject.GestureRecognizers.Add(tgr_LeftNewsObject);

						// Each card is added under the current page in order; a tap recognizer is
						// attached to its root grid.
						this.lv_News.Children.Add(g_LeftNewsObject);
					}
				}
                else
                {
					lbl_NoNews.IsVisible = true;
                }

				// Scrolls the inner scroll view back to the top after each redraw without awaiting
				// it.
				sv_Content.ScrollToAsync(0, 0, true);

				// Ends the overlay shown by the constructor, `SwitchPage` or `RefreshNews`.
				if (OverlayController != null && OverlayController.IsOverlayVisible())
				{
					OverlayController.HideOverlay();
				}
			});
		}

		/// <summary>
		/// Builds one card as a five-row grid: header, title, media, description and likes/comments
		/// footer. Values come from the item's properties, and taps go to the item's commands,
		/// `UpdateLikes` or the comments page.
		/// </summary>
		public Grid DrawNewsItem(NewsListViewItem newsItem)
        {
			//COMMENTS
			Label lbl_NumberComments;

			// Holds the item's own media view; a tap on it runs the item's full-screen command.
			ContentView cv_MediaContent = new ContentView();

			cv_MediaContent.Content = newsItem.MediaView;
			var tgr_MediaView = new TapGestureRecognizer();
			cv_MediaContent.GestureRecognizers.Add(tgr_MediaView);
			tgr_MediaView.Command = newsItem.ViewFullScreenNewsItem;

			// `ClassId` carries the `NewsId` as text so handlers can get the item back from the
			// grid.
			var g_NewsObject = new Grid() { Margin = new Thickness(0, 0, 0, 10), BackgroundColor = newsItem.BodyBGColor, ClassId = newsItem.NewsId.ToString() };
			g_NewsObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_NewsObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_NewsObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_NewsObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_NewsObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });



			var g_NewsHeader = new Grid() { Margin = new Thickness(0,10) };
			// Header columns: 60-unit avatar, star-sized name, auto-sized description, an optional
			// 50-unit archive column for deletable items, and a 5-unit spacer.
			g_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
			g_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			g_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            if (newsItem.CanBeDeleted)
            {
				g_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
			}
			g_NewsHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Absolute) });
			g_NewsHeader.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			g_NewsHeader.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

			// A round 44-unit button (corner radius half its size) showing the author's initials
			// as an avatar.
			var img_UserProfileIcon = new Button()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 44,
				WidthRequest = 44,
				CornerRadius = 22,
				BorderColor = Color.Transparent,
				BorderWidth = 0,
				BackgroundColor = Color.FromHex("C9005C"),
				TextColor = Color.White,
				FontSize = 11,
				Margin = new Thickness(5, 0, 5, 5),
				Text = newsItem.UserInitials,
				IsVisible = true

			};

			// Spans both header rows in column 0.
			g_NewsHeader.Children.Add(img_UserProfileIcon, 0, 1, 0, 2);

			var l_UserName = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 15,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.End,
				Text = newsItem.NewsOwner,
				TextColor = newsItem.TextColour,
				FontFamily = newsItem.BoldFont
			};
			
			// Owner name sits in row 0 and position/site in row 1, both in the star column and
			// truncated at the end.
			g_NewsHeader.Children.Add(l_UserName, 1, 0);

			var l_UserJobDepartment = new Label
			{
				TextColor = newsItem.TextColour,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 11,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				Text = newsItem.PositionAtSite,
				FontFamily = newsItem.LightFont
			};
			
			g_NewsHeader.Children.Add(l_UserJobDepartment, 1, 1);

			//ADD FEATURED CONTENT

			var l_FeaturedContent = new Label
			{
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 13,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(5, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				IsVisible = false,
				Text = newsItem.NewsTypeText,
				FontFamily = newsItem.LightFont
		};

			var fi_NewsType = new Frame() { CornerRadius = 5, HeightRequest = 22, HasShadow = false, Padding = 0, IsVisible = false, Content = l_FeaturedContent };

			g_NewsHeader.Children.Add(fi_NewsType, 2, 0);

			var l_LikesNumber = new Label
			{
				TextColor = newsItem.TextColour,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 13,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.End,
				Margin = new Thickness(5, 0),
				Text = newsItem.DescriptionText,
				FontFamily = newsItem.LightFont
			};

			// The description text spans both header rows in column 2.
			g_NewsHeader.Children.Add(l_LikesNumber, 2, 3, 0, 2);

			var bv_Divider = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, BackgroundColor = newsItem.BackgroundColour };
			
			// Divider along the bottom of row 1 spanning columns 0 to 3.
			g_NewsHeader.Children.Add(bv_Divider, 0, 4, 1, 2);

			
			// The archive button exists only for items the current user created, matching the
			// extra 50-unit column added above.
			if (newsItem.CanBeDeleted)
			{
				var b_Archive = new Frame
				{
					ClassId = "Archive",
					HasShadow = false,
					HeightRequest = 40,
					WidthRequest = 40,
					IsClippedToBounds = true,
					BackgroundColor = DataManager.Options.Primary,
					Padding = 0,
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(5)
					
				};
				var g_ArchiveButton = new Grid() { Padding = 0, Margin = 0 };

				g_ArchiveButton.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
				{
					Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_archive.svg"),
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					DownsampleToViewSize = true,
					HeightRequest = 30,
					Margin = 0,
				});

				// After a confirmation alert, removes the item locally and redraws the current
				// page via `SwitchPage(0)`, then sends `UpdateNews` with the item's own fields and
				// `Active` set to 0, and once that returns asks the menu to reload news.
				b_Archive.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(async () =>
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							var confirm = await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Confirm", DataManager), $"{HelperMethods.GetTranslationText("Are you sure that you want to delete", DataManager)}?", HelperMethods.GetTranslationText("Yes", DataManager), HelperMethods.GetTranslationText("No", DataManager));
							if (confirm)
							{
								// Removing before `SwitchPage(0)` lets the page count be
								// recomputed from the shorter list, clamping to the last page if
								// this page emptied.
								l_ItemsToDraw.Remove(newsItem);
								SwitchPage(0);
								DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateNews",
									new List<Param>() {
									new Param("Id", newsItem.NewsItemId),
									new Param("NewsTitle", newsItem.NewsTitle),
									new Param("NewsType", newsItem.NewsType),
									new Param("NewsContent", newsItem.NewsContent),
									new Param("Caption", newsItem.Caption),
									new Param("Active", 0),
									new Param("AllowComments", newsItem.AllowComments),
									},
									result =>
									{
										// Reads the reply, then casts `MenuData` to `MainMenuV2`
										// to call `GetNews`, so that menu type is required here.
										this.DataManager.DataAccess.GetObject<StringResult>(result);
										((Bravatec.Xamarin.Shell.Menu.MainMenuV2)DataManager.Options.MenuData).GetNews();
									}
								);
							}
						});
					})
				});

				b_Archive.Content = g_ArchiveButton;

				// Placed in column 3 across both rows, the column added only for deletable items.
				g_NewsHeader.Children.Add(b_Archive, 3, 4, 0, 2);
			}
			
			

			// Single-row grid holding the bold title with 10 units of padding.
			Grid g_NewsContent = new Grid() { Padding = 10 };
			g_NewsContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            Label l_NewsTitle = new Label()
            {
                TextColor = newsItem.TextColour,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 22,
                Text = newsItem.TitleText,
                FontFamily = newsItem.BoldFont, 
				HorizontalTextAlignment = TextAlignment.Start
			};
			g_NewsContent.Children.Add(l_NewsTitle, 0, 0);

			var g_NewsDescription = new Grid();
			var tgr_NewsDescription = new TapGestureRecognizer();
			g_NewsDescription.GestureRecognizers.Add(tgr_NewsDescription);
			// Tapping the description area runs the item's `CaptionClick` command.
			tgr_NewsDescription.Command = newsItem.CaptionClick;

            // Uses the item's formatted description and its own padding.
            Label l_UserSiteText = new Label()
            {
                FontSize = 14,
                TextColor = newsItem.TextColour,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start, FormattedText = newsItem.NewsDescriptionStripped,
				Padding = newsItem.CaptionDescriptionPadding
				
			};

			g_NewsDescription.Children.Add(l_UserSiteText, 0, 0);

			// Shown only when `CommentsVisible` is set (parent is a `NewsPage`); two equal columns
			// with likes on the left and comments on the right.
			var g_LikesFooter = new Grid() { Padding = 5, IsVisible = newsItem.CommentsVisible, ClassId = "Buttons" };
			g_LikesFooter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
			g_LikesFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_LikesFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var l_LikesDivider = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = newsItem.BackgroundColour };
			g_LikesFooter.Children.Add(l_LikesDivider, 0, 2, 0, 1);

			// `AutomationId` holds the `NewsId` that `UpdateLikes` uses to find the item, so it
			// must stay in step with that lookup.
			var sl_LikeValue = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 10, HorizontalOptions = LayoutOptions.StartAndExpand, ClassId = "Emotions", AutomationId = newsItem.NewsId.ToString()};

			var l_Like = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
				TextColor = newsItem.TextColour,
				Text = newsItem.LikeOrLiked
			};

			sl_LikeValue.Children.Add(l_Like);

					var btn_Like = new global::Xamarin.Forms.Image()
					{
						Margin = new Thickness(0,5,0,5),
						WidthRequest = 30,
						Source = newsItem.LikedIconURL,
						ClassId = "LikedImage",
						Aspect = Aspect.Fill
					};

			sl_LikeValue.Children.Add(btn_Like);

					var l_LikesTotal = new Label
					{
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						FontSize = 14,
						FontFamily = "Verdana",
						Text = newsItem.LikesNum,
						TextColor = newsItem.TextColour,
						ClassId = "LikesNumber"
                    };
					
					
					sl_LikeValue.Children.Add(l_LikesTotal);

			g_LikesFooter.Children.Add(sl_LikeValue, 0, 0);


			// Hidden unless the item's `ShowComments` is true.
			var sl_CommentsValue = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 10, HorizontalOptions = LayoutOptions.EndAndExpand, IsVisible = newsItem.ShowComments, ClassId = "Comments" };

					var btn_Comment = new global::Xamarin.Forms.Image()
					{
						Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.comment.png"), Margin = new Thickness(0, 5),
						WidthRequest = 30,
						Aspect = Aspect.Fill
					};

						sl_CommentsValue.Children.Add(btn_Comment);

                    lbl_NumberComments = new Label
					{
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						FontSize = 14,
						FontFamily = "Verdana",
						Text = newsItem.CommentsNum,
						TextColor = newsItem.TextColour
					};
						sl_CommentsValue.Children.Add(lbl_NumberComments);
					

			g_LikesFooter.Children.Add(sl_CommentsValue, 1, 0);

			// The like image toggles the like through `UpdateLikes`, while one shared recognizer
			// on the "Like" text and the count opens the item's likes page.
			var tgr_LikeImage = new TapGestureRecognizer();
			var tgr_LikeText = new TapGestureRecognizer();
			var tgr_CommentValue = new TapGestureRecognizer();
			
			btn_Like.GestureRecognizers.Add(tgr_LikeImage);
			l_LikesTotal.GestureRecognizers.Add(tgr_LikeText);
			l_Like.GestureRecognizers.Add(tgr_LikeText);
			sl_CommentsValue.GestureRecognizers.Add(tgr_CommentValue);
			tgr_LikeImage.Tapped += UpdateLikes;
			tgr_LikeText.Command = newsItem.ViewLikesPage;
			// Opens the comments page with this card's count label, so that page can update the
			// number shown.
			tgr_CommentValue.Command = new Command(async () =>
          {
			
				await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new NewsCommentsPage(DataManager, newsItem.newsPage, newsItem, lbl_NumberComments));
          });

			// Header goes in row 0 and the other parts in rows 1 to 4 in card order.
			g_NewsObject.Children.Add(g_NewsHeader);
			g_NewsObject.Children.Add(g_NewsContent, 0, 1);
			g_NewsObject.Children.Add(cv_MediaContent, 0, 2);
			g_NewsObject.Children.Add(g_NewsDescription, 0, 3);
			g_NewsObject.Children.Add(g_LikesFooter, 0, 4);

			var bv_Emotions = new Frame() {IsVisible =  false,Padding = 0, CornerRadius = 5, HeightRequest = 45, HasShadow = false, BorderColor = Color.LightGray, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Margin = new Thickness(10, 0, 0, 10) };

			StackLayout sl_EmotionButtons = new StackLayout() { Spacing = 5, Orientation = StackOrientation.Horizontal };

			List<string> emoticons = new List<string>() { "Like", "Love", "Haha", "Wow", "Sad" };

			foreach (var emoticon in emoticons)
			{
				Grid emoticonObject = new Grid() { HeightRequest = 40 };
				emoticonObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
				emoticonObject.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

				emoticonObject.Children.Add(new FFImageLoading.Forms.CachedImage()
				{
					HeightRequest = 45,
					Source = new Uri($"https://assets.example/genericforumicons/AppNews{emoticon}.png"),
					DownsampleToViewSize = true,
					Aspect = Aspect.AspectFit
				});
				emoticonObject.Children.Add(new Label()
				{
					Text = emoticon,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 11,
					FontFamily = "Verdana",
					TextColor = Color.LightGray
				}, 0, 1);

				sl_EmotionButtons.Children.Add(emoticonObject);
            }
			bv_Emotions.Content = sl_EmotionButtons;
			g_NewsObject.Children.Add(bv_Emotions, 0, 1, 2, 4);

			var bv_MainDivider = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, BackgroundColor = newsItem.BackgroundColour };
			// A bottom divider in row 4, drawn over the footer.
			g_NewsObject.Children.Add(bv_MainDivider, 0, 4);

			return g_NewsObject;
		}

		//class to decide on the datatemplate to use for the respective items in the news listview.
		//makes it possible to current user to delete their own news
		public class NewsDataTemplateSelector : DataTemplateSelector
		{
			public DataTemplate DefaultTemplate { get; set; }
			public DataTemplate AddContextTemplate { get; set; }

			/// <summary>
			/// `item` must be a `NewsListViewItem`; the direct cast throws `InvalidCastException`
			/// for anything else.
			/// </summary>
			protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
			{
				var newsListViewItem = ((NewsListViewItem)item);
				return newsListViewItem.CanBeDeleted ? AddContextTemplate : DefaultTemplate;
			}
		}

		/// <summary>
		/// Tells the server the current user read `NewsId`; nothing waits for it, and an error
		/// while reading the reply goes to the fault handler.
		/// </summary>
		private void MarkNewsRead(int NewsId)
        {
			this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "MarkNewsRead",
				new List<Forms.Param>()
				{
						new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
						new Param("NewsId", NewsId)
				},
					ar =>
					{
						try
						{
							this.DataManager.DataAccess.GetObject<StringResult>(ar);
						}
						catch (Exception e)
						{
							this.DataManager.GenericFaultHandling(e);
						}
					});
		}

		/// <summary>
		/// Requests storage URLs for each item's thumbnail, keyed as "resourceId_fileName", then
		/// fills them into the matching items and draws the page.
		/// </summary>
		private void GetThumbnailUrls(List<NewsListViewItem> l_ThumbnailRes)
        {
			var l_FileNames = new List<string>();
			foreach(var u in l_ThumbnailRes)
            {
				// Key format for an item with resource id 12 and file name "a": "12_a".
				l_FileNames.Add(($"{u.ThumbnailResourceId}_{u.ThumbnailFileName}"));
            }

			// All keys go in one request to the "resources" container, and the reply is handled in
			// the callback below.
			this.DataManager.DataAccess.GetData("GetAzureStorageUrls",
					new List<Param>()
					{
						new Param("Session", this.DataManager.SessionId),
						new Param("ContainerName", "resources"),
						new Param("FileNames", l_FileNames.ToArray())
					},
					res =>
					{
						var l_ThumbnailUrls = this.DataManager.DataAccess.GetList<KeyValueDatabaseObject>(res);

						foreach (var unc in l_ThumbnailUrls)
                        {
							// Reply keys have ".jpg" removed before matching, so "12_a.jpg"
							// matches "12_a"; replies that match no item are skipped.
							var f_Object = l_ThumbnailRes.FirstOrDefault(w => $"{w.ThumbnailResourceId}_{w.ThumbnailFileName}" == unc.Key.Replace(".jpg", ""));
							if(f_Object != null)
                            {
                                // An item with empty content takes the URL as its content;
                                // otherwise it becomes the thumbnail, shown at height 100 with the
                                // profile icon hidden.
                                if (f_Object.NewsContent == "")
                                {
									f_Object.NewsContent = unc.Value;
                                }
                                else
                                {
									f_Object.ThumbnailContentURL = unc.Value;
									f_Object.ThumbnailHeight = 100;
									f_Object.ThumbnailContentShow = true;
									
									f_Object.ProfileIconShow = false;
								}
								
							}
						}
						// Draws once per reply, after all matched items are updated.
						DrawNewsItems();
					});
		}

		/// <summary>
		/// Reloads the feed: shows the overlay, hides the empty-state label, forgets what was
		/// drawn, and fetches again with the same choice between full and date-range requests as
		/// the constructor.
		/// </summary>
		internal void RefreshNews()
		{
			if (OverlayController != null && !OverlayController.IsOverlayVisible())
			{
				OverlayController.ChangeOverlayText("Loading...");
				OverlayController.ShowOverlay();
			}

			lbl_NoNews.IsVisible = false;
			// A fresh drawn list lets every fetched record pass the duplicate filter in
			// `DrawNewsList` again; `l_ItemsToDraw` is emptied in place.
			l_DrawnNews = new List<NewsWithReadFlag>();
			l_ItemsToDraw.Clear();
			if (!this.DataManager.Options.RollingNewsCutOffDays.HasValue)
			{
				DataManager.DataAccess.GetData("GetAzureNews", new List<Param>() { new Param("Session", this.DataManager.SessionId) }, GetNewsCompleted);
			}
			else
			{
				DateTime dt_ExpireDate = DateTime.Now;
				DateTime dt_RollingDate = dt_ExpireDate - TimeSpan.FromDays(this.DataManager.Options.RollingNewsCutOffDays.Value);
				this.DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param>() { new Param("Session", this.DataManager.SessionId), new Param("To", dt_ExpireDate), new Param("From", dt_RollingDate) }, GetNewsCompleted);
			}
		}

		

		/// <summary>
		/// Callback for both news requests: stores the records, fills in missing start dates, then
		/// draws and, if asked, opens one item.
		/// </summary>
		private void GetNewsCompleted(IAsyncResult result)
        {
            try
            {
				// Replaces `l_News` with the new records before `DrawNewsList` filters them.
				l_News = this.DataManager.DataAccess.GetList<NewsWithReadFlag>(result, false);

				foreach (var news in l_News)
				{
					// A record without `Live_Start_Date` takes its `CreateDate`, so every record
					// has a start date.
					if (!news.Live_Start_Date.HasValue)
					{
						news.Live_Start_Date = news.CreateDate;
					}
				}

				// Drawing and opening run on the main thread since both change the UI.
				Device.BeginInvokeOnMainThread(() =>
				{
					DrawNewsList();

					if (i_NewsIdToLoad > 0)
					{
						// Looks the id up in `l_News` as left by `DrawNewsList`, which at first
						// load still holds every fetched record.
						var OpenNews = l_News.FirstOrDefault(f => f.NewsId == i_NewsIdToLoad);
						// Cleared before opening so a later refresh does not open the item again.
						i_NewsIdToLoad = 0;

						HelperMethods.OpenNewsItem(DataManager, OpenNews);
					}		
				});			
			}
			catch (Exception e)
			{
				this.DataManager.GenericFaultHandling(e);
			}			
		}

		private void NewsItemClicked(object sender, EventArgs e)
		{
			var i_Newsid = Int32.Parse(((Grid)sender).ClassId);
			var nlvi = l_ItemsToDraw.FirstOrDefault(t => t.NewsId == i_Newsid);


			this.DataManager.RecordActivity(EventHub.ButtonClickId, $"News - Item Selected - NewsId:{nlvi.NewsId}");

			if (nlvi.NewsType == "Text")
			{
				nlvi.ViewFullScreenNewsItem.Execute(nlvi);
			}
		}
	}
}

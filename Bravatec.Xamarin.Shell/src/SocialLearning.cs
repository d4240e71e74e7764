/*
 * Shows a paged, searchable list of user uploads split into Live and Pending tabs, and attaches
 * category icons and media links looked up as storage URLs. The constructor builds the layout and
 * starts a chain of callbacks: icon configuration, then icon documents, then one page of uploads,
 * which GetUserUploadsCompleted handles. That method resolves the icon URLs and calls
 * CheckPostsAndDraw. It starts the pending-uploads request and the live media lookup, and each of
 * those ends by drawing its list on the main thread. Paging, search and tab state sit in shared
 * fields: i_CurrentPage and i_PageSize, the collections bound to the two ListViews, and the label
 * colours that mark the selected tab. When the application id is 1078, the constructor shows
 * static images instead and skips all of this setup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{		

	/// <summary>
	/// Page with a menu container, built with base(false).
	/// </summary>
	public class SocialLearning : MenuContainerPage
	{
		/// <summary>
		/// Assigned only on the path where the application id is not 1078, so every later method
		/// depends on that path having run.
		/// </summary>
		DataManager DataManager;

		Entry e_Search;
		ListView lv_Live;
		ListView lv_Pending;
		Button btn_Upload;

		ActivityIndicator ai_Loading;
		Label lbl_NoItems;

		StackLayout sl_LivePending;

		Label lbl_Live;
		Label lbl_Pending;
		Label lbl_GetPending;

		/// <summary>
		/// Replaced by each pending-uploads response, and never null once a response has arrived.
		/// </summary>
		public ObservableCollection<UserUploads> l_PendingItems;

		/// <summary>
		/// Set to the last row when scrolling reaches the end and the next page is requested.
		/// </summary>
		SocialLearningListViewItem LastSeenItem;
		/// <summary>
		/// Stays null unless configuration key 1223 holds a positive integer, and it is sent as the
		/// Timeframe parameter of every uploads request.
		/// </summary>
		int? TimeFrame;
		/// <summary>
		/// Id of an upload that is opened once, from the Pending tab, after the pending list loads;
		/// it is then reset to 0.
		/// </summary>
		int i_UserUploadIdSubmittedForReview;
		/// <summary>
		/// Id of an upload that is opened once after the live list loads; it is then reset to 0.
		/// </summary>
		int i_UserUploadIdApproved;

		public enum Tab
		{
			Live,
			Pending
		}

		Tab _selectedTab;
		/// <summary>
		/// Set at the end of SwitchTab; the drawing code itself tests label colours, not this
		/// value.
		/// </summary>
		public Tab SelectedTab
		{
			get
			{
				return _selectedTab;
			}
			set
			{
				_selectedTab = value;
			}
		}

		/// <summary>
		/// When set to true before the page reappears, OnAppearing resets paging and reloads
		/// everything once.
		/// </summary>
		public bool ChildContextChanged = false;
		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (ChildContextChanged)
			{
				ChildContextChanged = false;
				// Clears the drawn live rows and the raw list, then goes back to page 1 with 20
				// items per page, so the reload starts from scratch.
				l_LiveItemsToDraw.Clear();
				l_Social.Clear();
				i_CurrentPage = 1;
				i_PageSize = 20;

				// lbl_Live is null on the 1078 path; a non-Primary colour means Pending is the
				// selected tab.
				if (lbl_Live != null && lbl_Live.TextColor != DataManager.Options.Primary)
				{
					SwitchTab(Tab.Live);
				}

				RefreshData();

			}
		}

		/// <summary>
		/// Holds the row most recently reported by ItemAppearing on the live list.
		/// </summary>
		private SocialLearningListViewItem d_lastInList;

		/// <summary>
		/// Holds only the most recently fetched page, since each non-empty response replaces it.
		/// </summary>
		internal List<SocialWithReadFlag> l_Social = new List<SocialWithReadFlag>();
		/// <summary>
		/// Source for DrawLiveList and for the live media lookup; it also holds only the latest
		/// page.
		/// </summary>
		public ObservableCollection<UserUploads> l_SocialLearningItems = new ObservableCollection<UserUploads>();
		int i_CurrentPage = 1;
		int i_PageSize = 20;

		/// <summary>
		/// Media URLs keyed as "Id.FileType". GetAllMedia replaces the list and GetPendingMedia
		/// appends to it, so the live lookup runs first in each load.
		/// </summary>
		List<KeyValueDatabaseObject> uploadImages = new List<KeyValueDatabaseObject>();
		/// <summary>
		/// Icon documents; when this list is empty, every row is drawn with CustomIcons false.
		/// </summary>
		List<Documents> l_CustomIcons = new List<Documents>();
		/// <summary>
		/// Configuration rows whose Value is a category name and whose Parent_Id is a document id.
		/// </summary>
		List<Generic_Configuration> l_Icons = new List<Generic_Configuration>();

		/// <summary>
		/// Pairs of icon file name (without the id prefix and extension) and URL. New pairs are
		/// appended on every load.
		/// </summary>
		List<KeyValuePair<string, string>> l_CustomUrls = new List<KeyValuePair<string, string>>();

		ObservableCollection<SocialLearningListViewItem> l_ItemsToDraw = new ObservableCollection<SocialLearningListViewItem>();
		/// <summary>
		/// Accumulates rows across pages, because DrawLiveList adds or updates rows but never
		/// removes them.
		/// </summary>
		public ObservableCollection<SocialLearningListViewItem> l_LiveItemsToDraw = new ObservableCollection<SocialLearningListViewItem>();
		public ObservableCollection<SocialLearningListViewItem> l_PendingItemsToDraw = new ObservableCollection<SocialLearningListViewItem>();

		/// <summary>
		/// The two optional ids let the caller ask for one live or pending item to be opened
		/// automatically once data arrives.
		/// </summary>
		public SocialLearning (DataManager dataManager, int UserUploadIdSubmittedForReview = 0, int UserUploadIdApproved = 0) : base (false)
		{
			// Uses the last configuration row with key 1223. If the value fails to parse, TryParse
			// leaves 0, so TimeFrame stays null.
			if (dataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 1223) > 0)
			{
				int tf = 0;
				int.TryParse(dataManager.MultiUser.GenericConfigMultiLevel.Last(l => l.Generic_Configuration_Key_Id == 1223).Value, out tf);
				if (tf > 0)
				{
					TimeFrame = tf;
				}
			}
				
			if (dataManager.Options.ApplicationId != 1078)
			{

				DataManager = dataManager;

				Title = "Social Learning";
				// A page title configured for "Social Learning" takes the place of the default.
				Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Social Learning") ? DataManager.Options.PageTitles["Social Learning"] : "Social Learning";

				if (DataManager.Options.BackgroundImage != null)
				{
					BackgroundImageSource = DataManager.Options.BackgroundImage;
				}

				NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
				NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

				BackgroundColor = DataManager.Options.PageBackground;

				i_UserUploadIdSubmittedForReview = UserUploadIdSubmittedForReview;
				i_UserUploadIdApproved = UserUploadIdApproved;

				// Rows: 0 Auto holds the tab strip, 1 has zero height, 2 Star overlays both lists,
				// the spinner and the two status labels, and 3 Auto holds the upload button.
				Grid mainGrid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = 0,
					BackgroundColor = DataManager.Options.PageBackground
				};
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				// Hidden until the pending response contains at least one item.
				sl_LivePending = new StackLayout()
				{
					IsVisible = false,
					Orientation = StackOrientation.Horizontal,
					Spacing = 10,
					BackgroundColor = DataManager.Options.PageBackground,
					HeightRequest = 50
				};

				// Its TextColor doubles as the tab state: Primary means selected, Secondary means
				// not selected.
				lbl_Live = new FontLabel
				{
					FontFamily = DataManager.Options.TextFamilyLight,
					Text = "LIVE",
					TextColor = DataManager.Options.Primary,
					FontSize = 15,
					Margin = new Thickness(15, 0, 0, 0),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				lbl_Live.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						SwitchTab(Tab.Live);
					})
				});
				sl_LivePending.Children.Add(lbl_Live);

				lbl_Pending = new FontLabel
				{
					FontFamily = DataManager.Options.TextFamilyLight,
					Text = "PENDING",
					TextColor = DataManager.Options.Secondary,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				lbl_Pending.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						SwitchTab(Tab.Pending);
					})
				});
				sl_LivePending.Children.Add(lbl_Pending);

				mainGrid.Children.Add(sl_LivePending);


				e_Search = new Entry
				{
					PlaceholderColor = DataManager.Options.PlaceholderTextColour,
					BackgroundColor = DataManager.Options.SearchBar,
					TextColor = DataManager.Options.DarkText,
					Placeholder = "Search",
					VerticalOptions = LayoutOptions.Center,
					Keyboard = Keyboard.Create(KeyboardFlags.None)
				};
				// Each keystroke logs activity, clears both drawn collections and redraws them
				// from the data already held. No new request is made.
				e_Search.TextChanged += (object sender, TextChangedEventArgs e) =>
				{
					DataManager.RecordActivity((int)AuditTypes.Navigation_RelevantPage, "Social Learning - Search Text Changed - " + e_Search.Text);
					l_LiveItemsToDraw.Clear();
					l_PendingItemsToDraw.Clear();
					DrawLiveList();
					DrawPendingList();
				};

				Frame searchFrame = new Frame { BackgroundColor = DataManager.Options.Transparent, Padding = 10, Content = e_Search, HasShadow = false };

				lv_Live = new ListView
				{
					HasUnevenRows = true,
					BackgroundColor = Color.White,
					SeparatorVisibility = SeparatorVisibility.None
				};
				// Infinite scroll: when the last bound row appears and no load is in progress
				// (spinner hidden), the page number goes up and the next page is fetched.
				lv_Live.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
				{
					d_lastInList = e.Item as SocialLearningListViewItem;
					SocialLearningListViewItem t1 = lv_Live.ItemsSource.Cast<SocialLearningListViewItem>().Last();
					// The spinner check stops repeated ItemAppearing events for the same last row
					// from requesting several pages while one request is in flight.
					if (t1 == d_lastInList && !ai_Loading.IsVisible)
					{
						LastSeenItem = t1;
						DisableListViewWhileLoading();
						i_CurrentPage++;
						RefreshData();
					}
				};
				// Live rows use a template with icon and comments, and pending rows use one
				// without actions.
				lv_Live.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconAndComments));
				lv_Live.ItemTapped += new EventHandler<ItemTappedEventArgs>(ItemClicked);
				mainGrid.Children.Add(lv_Live, 0, 2);


				lv_Pending = new ListView
				{
					IsVisible = false,
					HasUnevenRows = true,
					BackgroundColor = Color.White,
					SeparatorVisibility = SeparatorVisibility.None
				};
				lv_Pending.ItemTemplate = new DataTemplate(typeof(ListViewRowIconCommentsNoAction));
				lv_Pending.ItemTapped += new EventHandler<ItemTappedEventArgs>(ItemClicked);
				mainGrid.Children.Add(lv_Pending, 0, 2);

				// Visible from the start, so the first load shows as in progress and paging is
				// blocked until EnableListViewWhileLoading hides it.
				ai_Loading = new ActivityIndicator
				{
					Color = dataManager.Options.ActivityIndicatorColor,
					IsVisible = true,
					IsRunning = true,
					WidthRequest = 30,
					HeightRequest = 30,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				mainGrid.Children.Add(ai_Loading, 0, 2);

				// Shown when Pending is selected before the pending list has ever been bound.
				lbl_GetPending = new Label
				{
					IsVisible = false,
					Text = "Loading Pending Items",
					FontSize = 14,
					TextColor = DataManager.Options.DarkText,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				mainGrid.Children.Add(lbl_GetPending, 0, 2);

				// Shown by SetNoItemsLabelVisibility when the selected tab's bound list is empty.
				lbl_NoItems = new Label
				{
					IsVisible = false,
					Text = "Loading items",
					FontSize = 14,
					TextColor = DataManager.Options.DarkText,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				mainGrid.Children.Add(lbl_NoItems, 0, 2);

				// Disabled in sample-app view.
				btn_Upload = new BackgroundButton
				{
					IsEnabled = dataManager.Options.SampleAppView ? false : true,
					Text = "Post Item",
					FontFamily = DataManager.Options.TextFamily,
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
					FontSize = DataManager.Options.LargeTextSize,
					FontAttributes = FontAttributes.Bold,
					BorderRadius = 0
				};
				btn_Upload.Clicked += (object sender, EventArgs e) =>
				{
					DataManager.RecordActivity((int)AuditTypes.Open_Add_Form, "Social Learning - Upload Video BackgroundButton");

					// Passes this page to the post page.
					Navigation.PushAsync(new SocialLearningPost(DataManager, this));
				};

				Frame f_UploadBorder = new Frame { Padding = 3, BackgroundColor = DataManager.Options.PageBackground, HasShadow = false, Content = btn_Upload };
				mainGrid.Children.Add(f_UploadBorder, 0, 3);
				// Hides the upload button while the search box has focus and shows it again when
				// focus leaves.
				e_Search.Focused += (objects, o) =>
				{
					f_UploadBorder.IsVisible = false;
				};
				e_Search.Unfocused += (object s, FocusEventArgs o) =>
				{
					f_UploadBorder.IsVisible = true;
				};

				// Start of the load chain: fetches configuration rows for table 74, key 662. If
				// any exist, it fetches their documents and then the first page of uploads.
				// Otherwise RefreshData fetches the uploads without icons.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param> { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 74), new Param("Generic_Configuration_Key_Id", "662") }, (AsyncCallback)(ar =>
				  {
					  l_Icons = dataManager.DataAccess.GetList<Generic_Configuration>(ar, true, null);
					  if (l_Icons != null && l_Icons.Count > 0)
					  {
						  // Keeps only rows created by the current MultiId; if none remain,
						  // Get_Documents is called with an empty id list.
						  l_Icons = l_Icons.Where(w => w.Create_Id == dataManager.MultiUser.MultiId).ToList();

						  // The Parent_Id values of the kept rows are sent as the document id
						  // list.
						  dataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Documents", new List<Param>
						  {
							new Param("MultiUserId", -1),  new Param("DocumentType", "Attachment"), new Param("IdList", "idlist", l_Icons.Select<Generic_Configuration, object>(s => s.Parent_Id).ToArray(), "Input")
						  }, (AsyncCallback)(ar2 =>
						  {
							  l_CustomIcons = this.DataManager.DataAccess.GetList<Documents>(ar2, true, null);
							  // Same request as RefreshData, but sent from the callback so the
							  // icon documents are stored before the uploads are handled.
							  this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetUserUploads", new List<Param>
							{
							  new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId), new Param("CurrentPage", i_CurrentPage), new Param("PageSize", i_PageSize), new Param("Timeframe", TimeFrame)
							}, (AsyncCallback)(GetUserUploadsCompleted));
						  }));
					  }
					  else
						  RefreshData();
				  }));

				Content = mainGrid;
				return;
			}

			// On the 1078 path, the page shows a background image with a centred image over it,
			// and tablets get the second pair of resources. No data is loaded.
			var config = new Grid
			{
				Margin = 0,
				Padding = 0
			};

			Title = "Social Learning";

			var lastCol1 = new Image
			{
				Aspect = Aspect.AspectFill,
				Margin = 0,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.background1.png")
			};

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				lastCol1.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.background2.png");
			}

			var lastCol = new Grid
			{
				Margin = 0,
				Padding = 0
			};
			var lastCol2 = new Image
			{
				Aspect = Aspect.AspectFit,
				Margin = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.coming_soon1.png")
			};

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				lastCol2.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.coming_soon2.png");
			}

			config.Children.Add(lastCol1, 0, 0);
			config.Children.Add(lastCol, 0, 0);
			lastCol.Children.Add(lastCol2, 0, 0);

			Content = config;
		}

		/// <summary>
		/// Disables the live list on the main thread, then requests the page given by i_CurrentPage
		/// and i_PageSize. GetUserUploadsCompleted handles the result.
		/// </summary>
		internal void RefreshData()
		{

			Device.BeginInvokeOnMainThread(() => {
				DisableListViewWhileLoading();
			});

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploads",
				new List<Param>
					{
						new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("CurrentPage", i_CurrentPage), new Param("PageSize", i_PageSize), new Param("Timeframe", TimeFrame)
					}, (AsyncCallback)(GetUserUploadsCompleted));

		}

		/// <summary>
		/// Does nothing visible if the requested tab is already selected (its label is Primary). It
		/// still records SelectedTab and updates the no-items label.
		/// </summary>
		void SwitchTab(Tab TabToSwitchTo)
		{

			switch (TabToSwitchTo)
			{
				case Tab.Live:

					if (lbl_Live.TextColor != DataManager.Options.Primary)
					{
						DataManager.RecordActivity((int)AuditTypes.Open_Add_Form, "Social Learning - Live Tab");

						lbl_Live.TextColor = DataManager.Options.Primary;
						lbl_Pending.TextColor = DataManager.Options.Secondary;

						lv_Live.IsVisible = true;
						lv_Pending.IsVisible = false;
						lbl_GetPending.IsVisible = false;
					}

					break;

				case Tab.Pending:

					if (lbl_Pending.TextColor != DataManager.Options.Primary)
					{
						DataManager.RecordActivity((int)AuditTypes.Open_Add_Form, "Social Learning - Pending Tab");

						lbl_Pending.TextColor = DataManager.Options.Primary;
						lbl_Live.TextColor = DataManager.Options.Secondary;


						lv_Pending.IsVisible = true;
						lv_Live.IsVisible = false;

						// A null ItemsSource means DrawPendingList has not run yet, so the loading
						// label is shown in its place.
						if (lv_Pending.ItemsSource == null)
						{
							lbl_GetPending.IsVisible = true;
						}
					}

					break;
			}

			SelectedTab = TabToSwitchTo;

			SetNoItemsLabelVisibility();
		}


		/// <summary>
		/// For a non-empty page, it stores the items, builds icon file names for their categories
		/// and requests their URLs, then calls CheckPostsAndDraw. An empty or null page only
		/// re-enables the list, so i_CurrentPage keeps its increased value.
		/// </summary>
		void GetUserUploadsCompleted(IAsyncResult result)
		{
			try 
			{
				List<SocialWithReadFlag> list = DataManager.DataAccess.GetList<SocialWithReadFlag>(result, true, null);
				if (list != null && list.Count > 0)
				{
					l_Social = list;
					// The list is already checked as non-null and non-empty here, so the empty
					// collection in the else branch is never built on this path.
					l_SocialLearningItems = l_Social != null ? new ObservableCollection<UserUploads>(l_Social) : new ObservableCollection<UserUploads>();

					// Gives one entry per distinct category.
					var multiCats = l_SocialLearningItems.GroupBy(g => g.Category).Select(s => s.First().Category).ToList();
					List<string> filesLookingFor = new List<string>();
					foreach (var cat in multiCats)
					{
						var cat_Generic = l_Icons.FirstOrDefault(f => f.Value == cat);
						if (cat_Generic != null)
						{
							var docId = l_CustomIcons.FirstOrDefault(f => f.DocumentId == cat_Generic.Parent_Id);
							if (docId != null)
							{
								// The file name is built as DocumentId, an underscore, then
								// FileName; for example, document 12 named "icon.png" gives
								// "12_icon.png".
								filesLookingFor.Add(docId.DocumentId.ToString() + "_" + docId.FileName);
							}
						}
					}

					this.DataManager.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
					{
						new Param("Session", this.DataManager.SessionId), new Param("ContainerName", "documents"),new Param("FileNames", filesLookingFor.ToArray())
					},
					(ar) =>
					{
						foreach (var item in this.DataManager.DataAccess.GetList<KeyValueDatabaseObject>(ar, true, null))
						{
							// Takes the text after the first underscore, then cuts it at the first
							// dot that follows. For example, "12_Health.png" becomes "Health". A
							// key without an underscore is kept whole.
							string fileName = item.Key;
							if (item.Key.Contains("_"))
							{
								fileName = item.Key.Substring(item.Key.IndexOf("_", StringComparison.InvariantCultureIgnoreCase) + 1);
								if (fileName.Contains("."))
								{
									fileName = fileName.Substring(0, fileName.IndexOf(".", StringComparison.InvariantCultureIgnoreCase));
								}
							}
							l_CustomUrls.Add(new KeyValuePair<string, string>(fileName, item.Value));
						}

					 	// Runs only after the icon URLs are stored, so the live rows can find
					 	// their CustomUrl.
					 	CheckPostsAndDraw();

					});
				}
				else
				{
					// No new items: the spinner is hidden and the list re-enabled after the 500 ms
					// delay.
					Device.BeginInvokeOnMainThread(() => {
						EnableListViewWhileLoading();
					});
				}
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// The pending request starts first, but its response is handled on its own and can arrive
		/// before or after the live media.
		/// </summary>
		void CheckPostsAndDraw()
		{
			CheckPendingPosts();

			Device.BeginInvokeOnMainThread(() =>
			{
				GetAllMedia();

				// Opens the requested approved item once. The id is cleared before navigation, so
				// later pages and reloads don't open it again.
				if (i_UserUploadIdApproved > 0)
				{
					var tApprovedItem = l_SocialLearningItems.FirstOrDefault(f => f.Id == i_UserUploadIdApproved);

					i_UserUploadIdApproved = 0;

					if(tApprovedItem != null)
					{
						Navigation.PushAsync(new SocialLearningView(DataManager, (SocialWithReadFlag)tApprovedItem, this));
					}
				}
			});
		}

		/// <summary>
		/// Fetches all pending uploads for the user; this request sends no paging parameters.
		/// </summary>
		void CheckPendingPosts()
		{
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPendingUserUploads",
				new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, (AsyncCallback)(GetPendingUserUploadsCompleted));
		}

		void GetPendingUserUploadsCompleted(IAsyncResult result)
		{
			try
			{
				List<UserUploads> list = DataManager.DataAccess.GetList<UserUploads>(result, true, null);
				// A null response gives an empty collection, so later Count and Where calls are
				// safe to make.
				l_PendingItems = list != null ? new ObservableCollection<UserUploads>(list) : new ObservableCollection<UserUploads>();
				Device.BeginInvokeOnMainThread(() =>
				{
					// The tab strip appears and pending media is fetched only when pending items
					// exist.
					if (l_PendingItems.Count > 0)
					{
						sl_LivePending.IsVisible = true;

						GetPendingMedia();
					}

					// Looks for the submitted item only in the pending list. The id is reset even
					// if the item is not found.
					if (i_UserUploadIdSubmittedForReview > 0)
					{
						var tSubmittedItem = l_PendingItems.FirstOrDefault(f => f.Id == i_UserUploadIdSubmittedForReview);

						i_UserUploadIdSubmittedForReview = 0;

						if(tSubmittedItem != null)
						{

							// Selects the Pending tab before pushing the view, so returning from
							// the view shows that tab.
							SwitchTab(Tab.Pending);

							Navigation.PushAsync(new SocialLearningView(DataManager, tSubmittedItem, this));

						}
					}


				});

			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}

		}

		/// <summary>
		/// Filters l_SocialLearningItems by the search text, newest UploadEndDate first. It adds a
		/// row for each new Id and updates counts on rows already drawn, then rebinds the live
		/// list.
		/// </summary>
		public void DrawLiveList()
		{
			try 
			{
			// An empty search term matches every item, because Contains("") is true.
			string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower() : "";
			// The filter matches Title, Category, Tags or Author, case-insensitively.
			foreach (SocialWithReadFlag item in l_SocialLearningItems.Where(w => w.Title.ToLower().Contains(s_SearchTerm) ||
			w.Category.ToLower().Contains(s_SearchTerm) ||
			w.Tags.ToLower().Contains(s_SearchTerm) || w.Author.ToLower().Contains(s_SearchTerm)).OrderByDescending(o => o.UploadEndDate))
			{

				// Description, Tags and Title are decoded; Category and Author are kept as they
				// are for the matching steps below.
				SocialLearningListViewItem sllvi = new SocialLearningListViewItem(DataManager.Options)
				{   
					TextColour = DataManager.Options.DarkText, 
					BackgroundColour = Color.White,
					Approved = item.Approved,
					Category = item.Category,
					CheckedById = item.CheckedById,
					CheckedDate = item.CheckedDate,
					Description = item.Description.DecodeEncodedNonAsciiCharacters(),
					FileType = item.FileType, 
					Id = item.Id,
					MultiUserId = item.MultiUserId,
					Rejected = item.Rejected,
					Tags = item.Tags.DecodeEncodedNonAsciiCharacters(),
					Title = item.Title.DecodeEncodedNonAsciiCharacters(), 
					UploadEndDate = item.UploadEndDate,
					UploadStartDate = item.UploadStartDate,
					Author = item.Author,
					SiteName = item.SiteName,
					Viewed = item.Viewed,
					ReadDate = item.ReadDate,
					CustomIcons = l_CustomIcons.Count > 0 ? true : false,
					Comments = item.Comments,
					Likes = item.Likes,
					Liked = item.Liked,
					Disliked = item.Disliked,
					Dislikes = item.Dislikes,
					DataManager = DataManager, 
					InLiveList = true,
					InPendingList = false,
					sl_SocialLearning = this,
					DeleteUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.delete.png"),
					DividerColour = DataManager.Options.PageBackground
					
				};

				// Loose icon match: the category is lowercased and "!" and "/" are removed. For
				// example, "Health/Safety!" becomes "healthsafety", which matches a key such as
				// "HealthSafety". A default pair has a null Key, which means no match.
				var cUrl = l_CustomUrls.FirstOrDefault(f => f.Key.ToLower().Contains(sllvi.Category.ToLower().Replace("!", "").Replace("/", "")));
				if (cUrl.Key != null)
				{
					sllvi.CustomUrl = cUrl.Value;
				}


				// Media keys look like "42.mp4"; the text before the first dot must equal the row
				// Id, so "42" matches Id 42.
				var m = uploadImages.FirstOrDefault(f => f.Key.Substring(0, f.Key.IndexOf(".", StringComparison.InvariantCultureIgnoreCase)) == sllvi.Id.ToString());
				if (m != null)
				{
					sllvi.MediaActive = true;
					sllvi.MediaUrl = m.Value;
				}
				else
				{
					sllvi.MediaActive = false;
				}

				sllvi.BackgroundColour = Color.White;

				// Existing rows are updated in place rather than replaced, so only likes, dislikes
				// and comment count refresh.
				if (l_LiveItemsToDraw.Count(c => c.Id == sllvi.Id) == 0)
				{
					l_LiveItemsToDraw.Add(sllvi);
				}
				else
				{
					var itemToAlter = l_LiveItemsToDraw.FirstOrDefault(f => f.Id == sllvi.Id);
					if (itemToAlter != null)
					{
						itemToAlter.Dislikes = sllvi.Dislikes;
						itemToAlter.Disliked = sllvi.Disliked;
						itemToAlter.Likes = sllvi.Likes;
						itemToAlter.Liked = sllvi.Liked;
						itemToAlter.Comments = sllvi.Comments;
					}
				}
			}

			// Setting ItemsSource to null first makes the ListView rebind the whole collection.
			lv_Live.ItemsSource = null;
			lv_Live.ItemsSource = l_LiveItemsToDraw;
			lv_Live.ScrollTo(l_LiveItemsToDraw, ScrollToPosition.End, false);

			// Hides the spinner only after the 500 ms delay, so the paging guard in ItemAppearing
			// stays closed until then.
			EnableListViewWhileLoading();

			SetNoItemsLabelVisibility();
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// Shows the spinner and blocks taps on the live list; the spinner's visibility is also the
		/// flag that blocks another page request.
		/// </summary>
		void DisableListViewWhileLoading()
		{
			ai_Loading.IsRunning = true;
			ai_Loading.IsVisible = true;
			lv_Live.IsEnabled = false;
		}
		void EnableListViewWhileLoading()
		{
			// One-shot timer: returning false stops it after its first run.
			Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
			{
				ai_Loading.IsRunning = false;
				ai_Loading.IsVisible = false;
				lv_Live.IsEnabled = true;

				return false;
			});
		}

		/// <summary>
		/// Requests storage URLs for every non-text upload in the latest page, named "Id.FileType".
		/// It replaces uploadImages, then draws the live list on the main thread.
		/// </summary>
		void GetAllMedia()
		{
			List<string> filesToGetUrlsFor = new List<string>();
			foreach (var item in l_SocialLearningItems.Where(w => w.FileType.ToLower() != "text"))
			{
				filesToGetUrlsFor.Add(item.Id + "." + item.FileType);
			}

			this.DataManager.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
			{
				new Param("Session", this.DataManager.SessionId), new Param("ContainerName", "social"),new Param("FileNames", filesToGetUrlsFor.ToArray())
			},
			(res) =>
			{
				uploadImages = this.DataManager.DataAccess.GetList<KeyValueDatabaseObject>(res, true, null);
				Device.BeginInvokeOnMainThread(() =>
				{
					DrawLiveList();
				});
			});
		}

		/// <summary>
		/// Same lookup for pending items, but it appends to uploadImages so live media URLs already
		/// fetched are kept.
		/// </summary>
		void GetPendingMedia()
		{
			List<string> filesToGetUrlsFor = new List<string>();
			foreach (var item in l_PendingItems.Where(w => w.FileType.ToLower() != "text"))
			{
				filesToGetUrlsFor.Add(item.Id + "." + item.FileType);
			}

			this.DataManager.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
			{
				new Param("Session", this.DataManager.SessionId), new Param("ContainerName", "social"),new Param("FileNames", filesToGetUrlsFor.ToArray())
			},
			(res) =>
			{
				uploadImages.AddRange(this.DataManager.DataAccess.GetList<KeyValueDatabaseObject>(res, true, null));

				Device.BeginInvokeOnMainThread(() =>
				{
					DrawPendingList();
				});
			});
		}


		/// <summary>
		/// Removed selects where the list scrolls after the rebind: to the start when true, to the
		/// end otherwise.
		/// </summary>
		internal void DrawPendingList(bool Removed = false)
		{
			try
			{
				string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower() : "";
				
				foreach (UserUploads uploadedItem in l_PendingItems.Where(w => w.Title.ToLower().Contains(s_SearchTerm) ||
				w.Category.ToLower().Contains(s_SearchTerm) ||
				w.Tags.ToLower().Contains(s_SearchTerm) || w.Author.ToLower().Contains(s_SearchTerm)).OrderByDescending(o => o.UploadEndDate))
				{
					SocialLearningListViewItem sllvi = new SocialLearningListViewItem(this.DataManager.Options)
					{   
						TextColour = DataManager.Options.DarkText, 
						BackgroundColour = Color.White,
						Approved = uploadedItem.Approved,
						Category = uploadedItem.Category,
						CheckedById = uploadedItem.CheckedById,
						CheckedDate = uploadedItem.CheckedDate,
						Description = uploadedItem.Description.DecodeEncodedNonAsciiCharacters(),
						FileType = uploadedItem.FileType, 
						Id = uploadedItem.Id,
						MultiUserId = uploadedItem.MultiUserId,
						Rejected = uploadedItem.Rejected,
						Tags = uploadedItem.Tags.DecodeEncodedNonAsciiCharacters(),
						Title = uploadedItem.Title.DecodeEncodedNonAsciiCharacters(), 
						UploadEndDate = uploadedItem.UploadEndDate,
						UploadStartDate = uploadedItem.UploadStartDate,
						Author = uploadedItem.Author,
						SiteName = uploadedItem.SiteName,
						Liked = uploadedItem.Liked,
						Comments = uploadedItem.Comments,
						Likes = uploadedItem.Likes,
						CustomIcons = l_CustomIcons.Count > 0 ? true : false,
						Dislikes = uploadedItem.Dislikes,
						Disliked = uploadedItem.Disliked,
						DataManager = DataManager, 
						InLiveList = false,
						InPendingList = true,
						sl_SocialLearning = this,
						DividerColour = DataManager.Options.PageBackground
					};

					// Unlike the live list, this match needs the category to equal the parsed file
					// name exactly.
					var cUrl = l_CustomUrls.FirstOrDefault(f => f.Key == sllvi.Category);
					if (cUrl.Key != null)
					{
						sllvi.CustomUrl = cUrl.Value;
					}

					var m = uploadImages.FirstOrDefault(f => f.Key.Substring(0, f.Key.IndexOf(".", StringComparison.InvariantCultureIgnoreCase)) == sllvi.Id.ToString());
					if (m != null)
					{
						sllvi.MediaUrl = m.Value;
						sllvi.MediaActive = true;
					}
					else
					{
						sllvi.MediaActive = false;
					}

					// Existing pending rows also take the newly decoded Title and Description, so
					// edits to a pending item show up.
					if (l_PendingItemsToDraw.Count(c => c.Id == sllvi.Id) == 0)
					{
						l_PendingItemsToDraw.Add(sllvi);
					}
					else
					{
						var itemToAlter = l_PendingItemsToDraw.FirstOrDefault(f => f.Id == sllvi.Id);
						if (itemToAlter != null)
						{
							itemToAlter.Dislikes = sllvi.Dislikes;
							itemToAlter.Disliked = sllvi.Disliked;
							itemToAlter.Likes = sllvi.Likes;
							itemToAlter.Liked = sllvi.Liked;
							itemToAlter.Comments = sllvi.Comments;
							itemToAlter.Title = sllvi.Title;
							itemToAlter.Description = sllvi.Description;
						}
					}
				}

				lv_Pending.ItemsSource = null;
				lv_Pending.ItemsSource = l_PendingItemsToDraw;
				if (Removed)
				{
					lv_Pending.ScrollTo(l_PendingItemsToDraw, ScrollToPosition.Start, false);
				}
				else
				{
					lv_Pending.ScrollTo(l_PendingItemsToDraw, ScrollToPosition.End, false);
				}

				SetNoItemsLabelVisibility();
				// Hides the loading label once the pending list has been bound at least once.
				lbl_GetPending.IsVisible = false;

			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// Shows the no-items label when the selected tab's bound list exists and is empty. Tab
		/// selection is read from the label colour.
		/// </summary>
		void SetNoItemsLabelVisibility()
		{
			try
			{
				// A list that was never bound has a null ItemsSource and does not count as empty.
				if ((lv_Live.ItemsSource != null
					&& lv_Live.ItemsSource.Cast<SocialLearningListViewItem>().Count() == 0 && lbl_Live.TextColor == DataManager.Options.Primary)
					|| (lv_Pending.ItemsSource != null
					&& lv_Pending.ItemsSource.Cast<SocialLearningListViewItem>().Count() == 0 && lbl_Pending.TextColor == DataManager.Options.Primary))

				{
					lbl_NoItems.IsVisible = true;
				}
				else
				{
					lbl_NoItems.IsVisible = false;

				}


			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// Opens the tapped row in the view page, for both the live and the pending list.
		/// </summary>
		void ItemClicked(object sender, ItemTappedEventArgs e)
		{
			SocialLearningListViewItem selectedItem = e.Item as SocialLearningListViewItem;

			if (selectedItem == null)
			{
				return;
			}

			// While no live data is loaded, a tap only clears the selection, on either tab.
			if (l_SocialLearningItems.Count == 0)
			{
				var list = (ListView)sender;
				list.SelectedItem = null;

				return;
			}

			// Marks the row as viewed before navigation.
			selectedItem.Viewed = true;

			var list2 = (ListView)sender;
			// Clearing SelectedItem removes the highlight, so the same row can be tapped again
			// later.
			list2.SelectedItem = null;


			DataManager.RecordActivity((int)AuditTypes.Open_Add_Form, "Social Learning - Item Selected - UserUploadId:" + selectedItem.Id);

			Navigation.PushAsync(new SocialLearningView(DataManager, selectedItem, this));
		}
	}
}

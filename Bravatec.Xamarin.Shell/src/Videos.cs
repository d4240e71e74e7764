/*
 * Shows a two-tab page: a searchable, paged two-column grid of video thumbnails, and a list of
 * top-level playlists. If the shared DataManager already holds video items and playlists, both
 * views are drawn at once. Otherwise a chain of calls loads them first: GetVideos, then resource
 * categories, then playlists, with the final callback drawing everything on the main thread.
 * Tapping a thumbnail asks the server for a storage URL for that file, then either plays it
 * through DataManager.PlayVideo or downloads it, showing progress in the loading overlay.
 * r_ClickedResource carries the tapped video from the tap handler to these callbacks, and the
 * running state of ai_Loading works as a busy flag that blocks a second tap until the work ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;
using System.IO;
using Plugin.SimpleAudioPlayer;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System.ComponentModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The page is built entirely in code in the constructor; the video grid and the search box are
    /// created lazily on the first DrawVideosList call and reused after that.
    /// </summary>
    public class Videos : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        private DataManager DataManager; //The application's applicationwide data manager
        /// <summary>
        /// Cache for OverlayController, filled on first read.
        /// </summary>
        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Each read looks the folder up again from the path IDevice reports, blocking on the async
        /// lookup's Result until it finishes.
        /// </summary>
        private PCLStorage.IFolder fileDownloadFolder { get { return PCLStorage.FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result; } }
        /// <summary>
        /// Target path for a download: the download folder plus the clicked resource's file name
        /// with every space removed, so "My Clip.mp4" becomes "MyClip.mp4". r_ClickedResource must
        /// be set before this is read. The same space stripping is used by the existence check and
        /// by DownloadRequested, so all three refer to the same file.
        /// </summary>
        private string filePath { get { return System.IO.Path.Combine(fileDownloadFolder.Path, this.r_ClickedResource.FileName.Replace(" ", string.Empty)); } }
        /// <summary>
        /// Resolved through DependencyService on first use and then cached; if the lookup returns
        /// null, the ?? retries it on the next read, which is why most callers check for null
        /// first.
        /// </summary>
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        /// <summary>
        /// Unhooks the page's progress handler from the most recent download so a download still
        /// running does not keep calling into this page after the user leaves it. The base
        /// implementation still decides whether the back press is handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Only the latest DownloadManager is held in the field, so only that one is unhooked
            // here.
            if (downloadManager != null) 
            {
                downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;

            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// g_Vids is the two-column thumbnail grid, rebuilt on every page or search change; the two
        /// tab grids act as buttons.
        /// </summary>
        private Grid g_VideosBtn, g_PlaylistsBtn, g_Vids;
        private Entry e_SearchVids;
        private ScrollView sv_Videos;
        private Label lbl_NoItems, lbl_Videos, lbl_Playlists;
        private StackLayout sl_Videos;
        /// <summary>
        /// Zero-based page of l_CurrentHowToVids that is on screen; DrawVideosList resets it to 0
        /// and the Back/Next buttons move it.
        /// </summary>
        private int i_CurrentPageIndex;
        private List<Bravatec.Xamarin.Forms.Resources> l_CurrentHowToVids = new List<Bravatec.Xamarin.Forms.Resources>(); //The currently visible items to show in the gallery, used to help paging and searching
        /// <summary>
        /// Video the user last tapped; the storage-URL, download and play callbacks all read it, so
        /// it is set before any of those requests go out.
        /// </summary>
        private Bravatec.Xamarin.Forms.Resources r_ClickedResource;
        private ActivityIndicator ai_Loading;
        private ListView lv_Playlists;
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Replaced with a new instance on every download request.
        /// </summary>
        private DownloadManager downloadManager;


        private Options _options;
        /// <summary>
        /// An override given to the constructor wins; with no override every read falls through to
        /// DataManager.Options, so later changes there are picked up.
        /// </summary>
        private Options Options
        {
            get
            {
                if (_options != null) { return _options; }
                else { return DataManager.Options; }
            }
            set
            {
                _options = value;
            }
        }

        private Bravatec.Xamarin.Forms.IDevice _iDevice;
        /// <summary>
        /// Platform device service, resolved lazily like OverlayController; it supplies the gallery
        /// path used for downloads.
        /// </summary>
        public Bravatec.Xamarin.Forms.IDevice IDevice
        {
            get
            {
                return _iDevice ?? (_iDevice = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>());
            }
        }

        /// <summary>
        /// optionsOverride may be null, in which case the page styles itself from
        /// dataManager.Options. intialTab only has an effect once the layout and data views exist,
        /// which is why SwitchTab is the last step.
        /// </summary>
        public Videos(DataManager dataManager, VideoTab intialTab = VideoTab.Videos, Options optionsOverride = null)
            : base(false)
        {
            #region General Layout Setup

            DataManager = dataManager;
            Options = optionsOverride;

            // The background image always comes from the data manager's options, even when an
            // override is supplied.
            if (dataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = dataManager.Options.BackgroundImage;
            }


            BackgroundColor = Options.PageBackground;
            Padding = 0;
            // The title is taken from the "Videos" entry of PageTitles when that dictionary exists
            // and holds the key; otherwise it falls back to the literal "Videos".
            this.Title = Options.PageTitles != null && Options.PageTitles.Keys.Contains("Videos") ? Options.PageTitles["Videos"] : "Videos";
            NavigationPage.SetHasBackButton(this, Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, Options.ShowNavBarMenu);
            // Layout: two equal columns; row 0 is a fixed 50-unit strip for the tab buttons, row 1
            // takes the remaining space for content, and a third auto-sized row is added only for
            // the upload button.
            Grid g_Layout = new Grid() { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, BackgroundColor = Options.VideosPageBackground };

            if (Options.MenuBackgroundImage != null)
            {
                // Added before anything else so it sits underneath; the 0, 2, 0, 2 arguments span
                // both columns and rows 0 and 1.
                g_Layout.Children.Add(new Image()
                {
                    Source = Options.MenuBackgroundImage,
                    Aspect = Aspect.AspectFill
                }, 0, 2, 0, 2);
            }

            g_Layout.ColumnDefinitions.Add(new ColumnDefinition() { });
            g_Layout.ColumnDefinitions.Add(new ColumnDefinition() { });

            g_Layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The Videos tab starts out styled as selected, with its label in PrimaryAppColour;
            // SwitchTab relies on that colour as its marker.
            g_VideosBtn = new Grid()
            {
                BackgroundColor = Options.VideosSelectedTabBackground
            };
            lbl_Videos = new Label() { Text = "Videos", TextColor = Options.PrimaryAppColour, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_VideosBtn.Children.Add(lbl_Videos);
            // Both tab grids are plain grids with tap recognizers that route to SwitchTab.
            g_VideosBtn.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SwitchTab(Bravatec.Xamarin.Shell.VideoTab.Videos)) });
            g_Layout.Children.Add(g_VideosBtn, 0, 0);

            g_PlaylistsBtn = new Grid()
            {
                BackgroundColor = Options.VideosTabBackground
            };
            lbl_Playlists = new Label() { Text = "Playlists", TextColor = Options.VideosTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_PlaylistsBtn.Children.Add(lbl_Playlists);
            g_PlaylistsBtn.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SwitchTab(Bravatec.Xamarin.Shell.VideoTab.Playlists)) });
            g_Layout.Children.Add(g_PlaylistsBtn, 1, 0);

            // Hidden until the Playlists tab is chosen; it shares row 1, spanning both columns,
            // with the scroll view, and the two are shown alternately.
            lv_Playlists = new ListView()
            {
                IsVisible = false,
                RowHeight = 50,
                BackgroundColor = Options.VideosPageBackground,
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Row cells come from ListViewRowWithIconNoDesc and are bound to the
            // PlaylistListViewItem objects built in DrawPlaylists.
            lv_Playlists.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewRowWithIconNoDesc));
            lv_Playlists.ItemTapped += PlaylistItemClicked;
            Grid.SetColumnSpan(lv_Playlists, 2);
            Grid.SetRow(lv_Playlists, 1);
            g_Layout.Children.Add(lv_Playlists);

            //Setup the scrollview
            sv_Videos = new ScrollView()
            {
                BackgroundColor = Options.VideosPageBackground
            };
            // The scroll view's content is not set here; DrawVideosList assigns the search box and
            // grid stack the first time it runs.
            Grid.SetColumnSpan(sv_Videos, 2);
            Grid.SetRow(sv_Videos, 1);
            g_Layout.Children.Add(sv_Videos);

            #region Activity Indicator
            // Starts spinning so the user sees activity while data loads; DrawVideosList stops it.
            // The colour always comes from dataManager.Options.
            ai_Loading = new ActivityIndicator() { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Placed over both columns of row 1, above the list and scroll view, so it shows in
            // the middle of the content area.
            g_Layout.Children.Add(ai_Loading, 0, 2, 1, 2);
            #endregion

            // Also overlaid on row 1; its visibility is managed by SwitchTab and
            // SetNoMessagesLabelVisibility, separately from the "No videos" label inside the grid.
            lbl_NoItems = new Label()
            {
                IsVisible = false,
                Text = "No items",
                FontSize = 14,
                TextColor = Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            g_Layout.Children.Add(lbl_NoItems, 0, 2, 1, 2);

            //Setup upload button
            if (Options.VideoAdminUploader && dataManager.MultiUser.Admin != null && dataManager.MultiUser.Admin == 1)
            {
                // Third row added here, so the button sits below the content area across both
                // columns.
                g_Layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                Bravatec.Xamarin.Forms.BackgroundButton b_Upload = new Bravatec.Xamarin.Forms.BackgroundButton()
                {
                    Text = "Upload Video",
                    BackgroundColor = Options.ButtonBackground,
                    TextColor = Options.ButtonText,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    CornerRadius = 0,
                };
                b_Upload.Clicked += (object sender, System.EventArgs e) =>
                {
                    DataManager.RecordActivity(34, "Videos - Upload Video Button");
                    this.Navigation.PushAsync(new HowToVideoUpload(DataManager));
                };
                Grid.SetColumnSpan(b_Upload, 2);
                Grid.SetRow(b_Upload, 2);
                g_Layout.Children.Add(b_Upload);
            }

            // Both lists must already be loaded to draw straight away; if either is null the whole
            // load chain runs and GetPlaylistsCompleted does the drawing instead.
            if (DataManager.l_VideoItems != null && DataManager.l_Playlists != null)
            {
                // With no playlists at all, both tab buttons are hidden and the page shows only
                // the video grid.
                if (DataManager.l_Playlists.Count == 0)
                {
                    g_VideosBtn.IsVisible = false;
                    g_PlaylistsBtn.IsVisible = false;
                }

                // Playlists are drawn before videos because DrawVideosList stops the activity
                // indicator.
                DrawPlaylists();
                DrawVideosList();
            }
            else
            { 
                // First step of the load chain: GetVideosCompleted stores the items and goes on to
                // fetch categories and then playlists.
                DataManager.DataAccess.GetData("GetVideos", new List<Forms.Param>()
                    {
                        new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId)
                    }, GetVideosCompleted);
            }
            Content = g_Layout;

            // Runs after Content is assigned so the tab views it toggles are already part of the
            // page.
            SwitchTab(intialTab);
            #endregion
        }

        /// <summary>
        /// Restyles the tabs and toggles the two content views. Each branch runs only when the
        /// target tab's label colour differs from PrimaryAppColour. At construction the Videos
        /// label already holds PrimaryAppColour, so an initial Videos tab leaves the starting
        /// styles untouched, while an initial Playlists tab restyles and logs an activity.
        /// </summary>
        private void SwitchTab(Bravatec.Xamarin.Shell.VideoTab TabToSwitchTo)
        {
            switch (TabToSwitchTo)
            {
                case Bravatec.Xamarin.Shell.VideoTab.Videos:
                    if (lbl_Videos.TextColor != Options.PrimaryAppColour)
                    {
                        DataManager.RecordActivity(34, "Videos - Videos Tab");
                        g_VideosBtn.BackgroundColor = Options.VideosSelectedTabBackground;
                        lbl_Videos.TextColor = Options.VideosPrimary;
                        g_PlaylistsBtn.BackgroundColor = Options.VideosTabBackground;
                        lbl_Playlists.TextColor = Options.VideosTabText;

                        sv_Videos.IsVisible = true;
                        lv_Playlists.IsVisible = false;
                        // Thumbnail records are kept in the same list as the videos, so only
                        // entries whose ResourceType is not "Thumbnail" count. The label shows
                        // only when the list is loaded and holds no real videos.
                        lbl_NoItems.IsVisible = DataManager.l_VideoItems != null && DataManager.l_VideoItems.Count(c => c.ResourceType != "Thumbnail") == 0;
                    }
                    break;
                case Bravatec.Xamarin.Shell.VideoTab.Playlists:
                    if (lbl_Playlists.TextColor != Options.PrimaryAppColour)
                    {
                        DataManager.RecordActivity(34, "Videos - Playlists Tab");
                        g_PlaylistsBtn.BackgroundColor = Options.VideosSelectedTabBackground;
                        lbl_Playlists.TextColor = Options.VideosPrimary;
                        g_VideosBtn.BackgroundColor = Options.VideosTabBackground;
                        lbl_Videos.TextColor = Options.VideosTabText;

                        lv_Playlists.IsVisible = true;
                        sv_Videos.IsVisible = false;
                        // Shows the label only when playlists are loaded and the list is empty.
                        lbl_NoItems.IsVisible = DataManager.l_Playlists != null && DataManager.l_Playlists.Count == 0;
                    }
                    break;

            }

        }
        /// <summary>
        /// Applies the Videos-tab rule for the empty label: shown only when the list is loaded and
        /// holds no non-thumbnail entries, hidden when the list is null. It is called after
        /// playlists load, whichever tab is active.
        /// </summary>
        private void SetNoMessagesLabelVisibility()
        {
            if (DataManager.l_VideoItems != null)
            {
                if (DataManager.l_VideoItems.Count(c => c.ResourceType != "Thumbnail") == 0)
                {
                    lbl_NoItems.IsVisible = true;
                }
                else
                {
                    lbl_NoItems.IsVisible = false;
                }
            }
            else
            {
                lbl_NoItems.IsVisible = false;
            }
        }

        /// <summary>
        /// Second step of the load chain, requesting the categories for the current user with empty
        /// categories left out; its completion fetches the playlists.
        /// </summary>
        private void GetResourceCategories()
        {
            //Get the different resource categories
            this.DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_ResourceCategory", new List<Bravatec.Xamarin.Forms.Param>()
            {
                //We get the resource categories for this user
                new Bravatec.Xamarin.Forms.Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                //We also want to retrieve the latest categories in case any changes were made
                new Bravatec.Xamarin.Forms.Param("ExcludeEmptyCategories", 1),
            }, this.GetResourceCategoriesCompleted);
        }
        /// <summary>
        /// Stores the category list that DrawVideosList uses to hide videos whose category chain is
        /// not available to the user, then requests the playlists. On any failure the fault handler
        /// runs and the chain stops, so no lists are drawn.
        /// </summary>
        private void GetResourceCategoriesCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.l_ResourceCategories = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.ResourceCategories>(result);
                // Get the playlists
                this.DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Permission", new List<Bravatec.Xamarin.Forms.Param>()
                    {
                        new Bravatec.Xamarin.Forms.Param("TypeId", "int", 5, "Input"),
                        new Bravatec.Xamarin.Forms.Param("MultiUserId", "int", this.DataManager.MultiUser.MultiUserId, "Input")
                    }, GetPlaylistsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Callback for GetVideos: stores the video items, then starts the category request. An
        /// exception goes to the fault handler and stops the chain.
        /// </summary>
        private void GetVideosCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.l_VideoItems = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result, false);
                GetResourceCategories();


            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Last step of the load chain: stores the playlists, then does all drawing through
        /// BeginInvokeOnMainThread, since the callback may arrive off the UI thread.
        /// </summary>
        private void GetPlaylistsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_Playlists = DataManager.DataAccess.GetList<Forms.Playlist>(result);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DataManager.l_Playlists.Count == 0)
                    {
                        g_VideosBtn.IsVisible = false;
                        g_PlaylistsBtn.IsVisible = false;
                    }

                    DrawPlaylists();
                    DrawVideosList();
                    // Called here because SwitchTab sets the empty label only when a tab actually
                    // changes.
                    SetNoMessagesLabelVisibility();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Every keystroke logs the current text and redraws the list from scratch, which also
        /// returns the grid to page 0.
        /// </summary>
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            this.DataManager.RecordActivity(37, "Videos - Search Text Changed - " + e_SearchVids.Text);
            this.DrawVideosList();
        }
        /// <summary>
        /// Rebuilds the visible video set. The indicator is stopped first. The search stack and
        /// grid are created only on the first call. The remaining steps run every time: drop
        /// thumbnail records, keep only videos whose category chain is available, apply the search
        /// text, sort by Description, reset to page 0, then lay out the page with AddHowToVids.
        /// </summary>
        private void DrawVideosList()
        {
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            // sl_Videos doubles as the first-run flag; the search entry created inside this block
            // is read later in the method, so it must exist before the filtering below.
            if (sl_Videos == null)
            {


                #region Main Stacklayout Setup

                this.sl_Videos = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                };
                #endregion

                #region Search area setup

                Grid grid_Search = new Grid() { Padding = new Thickness(10, 10, 10, 10), BackgroundColor = Options.VideosSearchBackground };

                this.e_SearchVids = new Entry()
                {
                    PlaceholderColor = Options.VideosSearchPlaceholderTextColour,
                    Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),
                    BackgroundColor = Options.VideosEntryBackground,
                    TextColor = Options.VideosSearchTextColour,
                    VerticalOptions = LayoutOptions.Start,
                    Keyboard = Keyboard.Create(KeyboardFlags.None),

                };
                e_SearchVids.TextChanged += SearchTextChanged;


                grid_Search.Children.Add(e_SearchVids, 0, 0);


                this.sl_Videos.Children.Add(grid_Search);
                #endregion
            }
            // A fresh filter or search always starts from the first page.
            this.i_CurrentPageIndex = 0;
            var resources = new List<Forms.Resources>();

            // Thumbnail records are skipped; the FileName ordering here is later replaced by the
            // Description sort.
            foreach (var r in DataManager.l_VideoItems.Where(w => w.ResourceType != "Thumbnail").OrderBy(o => o.FileName))
            {
                //First make sure that the thumbnail resource has a resource category and then checks if the resource can be accessed through it
                if (r.ResourceCategoryId.HasValue)
                {
                    // blnResCatParent set to true marks the resource to be left out. A non-zero
                    // category id that is missing from the user's category list is dropped at
                    // once. An id of 0 with no match is kept.
                    int i_ResCatId = r.ResourceCategoryId.Value;
                    // to determine if there is no parent
                    bool blnResCatParent = false;
                    List<Forms.ResourceCategories> list_Rc = this.DataManager.l_ResourceCategories.Where(w => w.ResourceCategoryId == i_ResCatId).ToList();
                    if (i_ResCatId != 0 && list_Rc.Count == 0)
                    {
                        blnResCatParent = true;
                    }
                    // query to find the parent
                    foreach (Forms.ResourceCategories rc in list_Rc)
                    {
                        // Walks up the parent chain until it reaches 0. Example: with categories 5
                        // (parent 3) and 3 (parent 0), a video in 5 is kept. If 3 were missing
                        // from the list, the lookup would fail at 3 and the video would be hidden.
                        int i_Parent = rc.ParentCategoryId;
                        while (i_Parent != 0 && !blnResCatParent)
                        {
                            // Any ancestor absent from the list hides the video, so a whole
                            // subtree disappears when one category above it is not returned.
                            if (this.DataManager.l_ResourceCategories.Count(c => c.ResourceCategoryId == i_Parent) == 0)
                            {
                                // go no further and move onto the next enquiry
                                blnResCatParent = true;
                                break;
                            }
                            i_Parent = this.DataManager.l_ResourceCategories.FirstOrDefault(f => f.ResourceCategoryId == i_Parent).ParentCategoryId;
                        }
                    }
                    if (blnResCatParent == false)
                    {
                        resources.Add(r);
                    }
                }
                else
                {
                    // Videos without a category are always listed.
                    resources.Add(r);
                }
            }

            // Case-insensitive substring match on Description; for example, "intro" matches
            // "Product Introduction". Blank or whitespace-only text shows everything.
            if (!string.IsNullOrWhiteSpace(e_SearchVids.Text))
            {
                this.l_CurrentHowToVids = this.l_CurrentHowToVids = resources.Where(w => w.Description.ToLower().Contains(e_SearchVids.Text.ToLower())).OrderBy(o => o.Description).ToList();
            }
            else
            {
                this.l_CurrentHowToVids = this.l_CurrentHowToVids = resources.OrderBy(o => o.Description).ToList();
            }

            // Created once, with two equal columns; the stack becomes the scroll view's content
            // only at this point, after both the search box and the grid are in it.
            if (g_Vids == null)
            {
                this.g_Vids = new Grid()
                {
                    ColumnSpacing = 10,
                    RowSpacing = 10,
                    Padding = new Thickness(10, 0, 10, 10),
                };
                this.g_Vids.ColumnDefinitions.Add(new ColumnDefinition());
                this.g_Vids.ColumnDefinitions.Add(new ColumnDefinition());
                this.sl_Videos.Children.Add(this.g_Vids);
                this.sv_Videos.Content = this.sl_Videos;
            }
            AddHowToVids();
        }

        /// <summary>
        /// Clears the grid and lays out one page of l_CurrentHowToVids as two-column rows of tiles,
        /// followed by a row for Back/Next buttons. Page size is 30, or 20 on Android. Example: 45
        /// matches on Android give pages of 20, 20 and 5; Next shows while 45 &gt; (index + 1) *
        /// 20, so on pages 0 and 1, and Back shows on pages 1 and 2.
        /// </summary>
        private void AddHowToVids()
        {
            int i = 0;

            this.g_Vids.Children.Clear();
            this.g_Vids.RowDefinitions.Clear();
            int pagesize = 30;
            if (Device.RuntimePlatform == "Android")
            {
                pagesize = 20;
            }
            // An empty result while real videos exist means the search or the category filter
            // removed them all, so an inline "No videos" message is shown. With no videos at all,
            // the grid stays empty and lbl_NoItems covers that case instead.
            if (this.l_CurrentHowToVids.Count == 0)
            {
                if (this.DataManager.l_VideoItems.Count(c => c.ResourceType != "Thumbnail") > 0)
                {
                    this.g_Vids.RowDefinitions.Add(new RowDefinition() { Height = 150 });
                    Label l_ErrMsg = new Label()
                    {
                        Text = "No videos",
                        TextColor = Options.DarkText,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 14
                    };
                    Grid.SetColumnSpan(l_ErrMsg, 2);
                    this.g_Vids.Children.Add(l_ErrMsg);
                    return;
                }

            }
            // i is the column (0 or 1) for the next tile; a new row is opened only when it wraps
            // back to 0, and each tile goes into the last row.
            foreach (var v in l_CurrentHowToVids.OrderBy(o => o.Description).Skip(pagesize * this.i_CurrentPageIndex).Take(pagesize))
            {

                #region Main galleryitem layout setup
                #region Grid setup


                if (i == 0)
                {
                    this.g_Vids.RowDefinitions.Add(new RowDefinition() { });
                }

                Grid g_GalleryItem = new Grid()
                {
                    BackgroundColor = Options.LightGrey,
                    HeightRequest = 200
                };
                // ClassId "R<ResourceId>" lets PopulateHowToVidGrid find the resource again from
                // the tile alone; it is set only for positive ids.
                if (v.ResourceId > 0)
                {
                    g_GalleryItem.ClassId = "R" + v.ResourceId.ToString();
                }

                Grid.SetColumn(g_GalleryItem, i);
                Grid.SetRow(g_GalleryItem, this.g_Vids.RowDefinitions.Count - 1);

                // The resource is passed directly, so the ClassId lookup in PopulateHowToVidGrid
                // is not needed here.
                PopulateHowToVidGrid(g_GalleryItem, true, v);
                #endregion

                g_GalleryItem.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    //Put all of the code in here that you want to occur when any image in the galler is pressed
                    Command = new Command(async () =>
                    {
                        // Taps are ignored while the indicator is running, so only one play or
                        // download request is in flight at a time. Every completion path stops the
                        // indicator again.
                        if (!ai_Loading.IsRunning)
                        {
                            // Without the download option, a tap goes straight to playback.
                            if (!DataManager.Options.ShowDownloadButton)
                            {
                                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                {
                                    OverlayController.ShowOverlay();
                                    OverlayController.ChangeOverlayText("Loading video...");
                                }
                                r_ClickedResource = v;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                this.DataManager.RecordActivity(34, "Videos - ResourceId:" + v.ResourceId.ToString());
                                // The storage file name is the integer ResourceId, an underscore,
                                // then FileName; for example, id 42 with "clip.mp4" asks for
                                // "42_clip.mp4".
                                this.DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Bravatec.Xamarin.Forms.Param>()
                        {
                            new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                            new Bravatec.Xamarin.Forms.Param("ContainerName", "resources"),
                            new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(v.ResourceId).ToString() + "_" + v.FileName)
                           }, GetAzureStorageUrlVideoCompleted);
                            }
                            else
                            {
                                // display options dialog
                                string[] optionsArray = { "Download", "Watch" };
                                // Both "Cancel" and a null answer are treated as cancel; the
                                // overlay is cleared and nothing else changes.
                                string action = await Application.Current.MainPage.DisplayActionSheet("What would you like to do?", "Cancel", null, optionsArray);

                                if (action == "Cancel" || action == null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                                        {
                                            OverlayController.HideOverlay();
                                            OverlayController.ChangeOverlayText("Please Wait...");
                                        }
                                    });
                                    return;
                                }
                                // Set only after the user picks an action, so cancelling leaves
                                // the previous selection in place.
                                r_ClickedResource = v;
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;
                                this.DataManager.RecordActivity(34, "Videos -" + action + "ResourceId:" + v.ResourceId.ToString());
                                if (action == "Watch")
                                {
                                    if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                    {
                                        OverlayController.ShowOverlay();
                                        OverlayController.ChangeOverlayText("Loading video...");
                                    }
                                    this.DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Bravatec.Xamarin.Forms.Param>()
                                   {
                                       new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                       new Bravatec.Xamarin.Forms.Param("ContainerName", "resources"),
                                       new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(v.ResourceId).ToString() + "_" + v.FileName)
                                      }, GetAzureStorageUrlVideoCompleted);
                                }
                                if (action == "Download")
                                {
                                    // The delegate reads filePath when it is called, so it uses
                                    // whatever r_ClickedResource holds at that moment, which was
                                    // set just above.
                                    CrossDownloadManager.Current.PathNameForDownloadedFile = File => this.filePath;
                                    if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            OverlayController.ShowOverlay();
                                            OverlayController.ChangeOverlayText("Preparing video for download...");
                                        });
                                    }
                                    // Download path: the URL callback checks for an existing file
                                    // and permissions before starting the transfer.
                                    this.DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Bravatec.Xamarin.Forms.Param>()
                                {
                                    new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                    new Bravatec.Xamarin.Forms.Param("ContainerName", "resources"),
                                    new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(v.ResourceId).ToString() + "_" + v.FileName)
                                }, AzureStorageUrlVideoRetrievedForDownload);

                                }
                            }

                        }
                    })

                });
                #endregion

                // Tiles fill left to right; for example, tiles a, b and c land at (row 0, column
                // 0), (row 0, column 1) and (row 1, column 0).
                this.g_Vids.Children.Add(g_GalleryItem);

                //Makes sure that there are 2 columns and then moves to the next row
                if (i == this.g_Vids.ColumnDefinitions.Count - 1)
                {
                    i = 0;
                }
                else
                {
                    i++;
                }

            }


            // Extra auto-height row for paging; Back stays in the default column 0 and Next is
            // placed in column 1.
            this.g_Vids.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            if (i_CurrentPageIndex > 0)
            {
                Bravatec.Xamarin.Forms.BackgroundButton b_PreviousPage = new Bravatec.Xamarin.Forms.BackgroundButton
                {
                    Text = "Back",
                    BackgroundColor = Options.Transparent,
                    TextColor = Options.DarkText,
                    FontSize = 14,
                    BorderWidth = 0,
                    FontAttributes = FontAttributes.Bold

                };
                // Page changes call AddHowToVids directly rather than DrawVideosList, so the page
                // index and the current filter are kept.
                b_PreviousPage.Clicked += (object sender, System.EventArgs e) =>
                {
                    this.i_CurrentPageIndex = this.i_CurrentPageIndex - 1;
                    this.AddHowToVids();
                    sv_Videos.ScrollToAsync(0, 45, true);
                };

                Grid.SetRow(b_PreviousPage, this.g_Vids.RowDefinitions.Count - 1);
                this.g_Vids.Children.Add(b_PreviousPage);

            }
            // Next appears only when items remain beyond the current page; for example, 30 items
            // with a page size of 30 give no Next on page 0.
            if (l_CurrentHowToVids.Count > ((this.i_CurrentPageIndex + 1) * (pagesize)))
            {
                Bravatec.Xamarin.Forms.BackgroundButton b_NextPage = new Bravatec.Xamarin.Forms.BackgroundButton
                {
                    Text = "Next",
                    BackgroundColor = Options.Transparent,
                    TextColor = Options.DarkText,
                    FontSize = 14,
                    BorderWidth = 0,
                    FontAttributes = FontAttributes.Bold

                };
                b_NextPage.Clicked += (object sender, System.EventArgs e) =>
                {
                    this.i_CurrentPageIndex = this.i_CurrentPageIndex + 1;
                    this.AddHowToVids();
                    sv_Videos.ScrollToAsync(0, 45, true);
                };
                Grid.SetRow(b_NextPage, this.g_Vids.RowDefinitions.Count - 1);
                Grid.SetColumn(b_NextPage, 1);
                this.g_Vids.Children.Add(b_NextPage);

            }


        }


        /// <summary>
        /// Before downloading, on Android, makes sure storage permission is granted, asking for it
        /// and explaining why when the platform says so; a refusal resets the overlay and indicator
        /// and stops. Then, if a file with the space-stripped name already exists in the download
        /// folder, the user chooses whether to overwrite it; otherwise the download starts
        /// directly.
        /// </summary>
        private async void CheckFileExistsAndPromt (string url)
        {
            if (Device.RuntimePlatform == "Android")
            {
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    // Only a Granted result lets the download continue.
                    if (results[Permission.Storage] !=  PermissionStatus.Granted) //if the result of the request was denied
                    {
                        await DisplayAlert("Storage Access Denied", "Operation cannot continue", "OK");
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ai_Loading.IsRunning = false;
                            ai_Loading.IsVisible = false;
                        });
                        return;
                    }
                }
            }
            //Check if file exits
            if (await fileDownloadFolder.CheckExistsAsync(r_ClickedResource.FileName.Replace(" ", string.Empty)) == PCLStorage.ExistenceCheckResult.FileExists)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The accept button is "Cancel" and the cancel button is "Overwrite", so
                    // DisplayAlert returns false when Overwrite is chosen, and that is the branch
                    // that downloads.
                    if (!await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite"))
                    {
                        //Download for real
                        DownloadRequested(url);
                    }
                    else
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");
                        }
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                    }
                });
            }
            else
            {
                //Download for real
                DownloadRequested(url);
            }
        }

        /// <summary>
        /// Creates a new DownloadManager for each request and subscribes the page's progress
        /// handler once. The -= before += guards against a double subscription. The file name
        /// passed is the same space-stripped name used for the existence check.
        /// </summary>
        private async void DownloadRequested(string url)
        {
            downloadManager = new DownloadManager();
            downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            // The += binds whichever HandleDownloadCallback overload matches the event's handler
            // type.
            downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;
            downloadManager.IntializeDownload(url, this.r_ClickedResource.FileName.Replace(" ", string.Empty));
        }

        /// <summary>
        /// Handler variant for Forms.DownloadEventArgs. On completion it hides the overlay, shows a
        /// platform-specific success notice and stops the indicator; otherwise it shows
        /// CurrentPercentage in the overlay.
        /// </summary>
        [Obsolete]
        private async void HandleDownloadCallback(object sender, Forms.DownloadEventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () => {
                if (args.Complete)
                {
                    OverlayController.HideOverlay();
                    OverlayController.ChangeOverlayText("Please Wait...");
                    if (Device.RuntimePlatform == "Android")
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                    }
                    else
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                    }
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                }
                else
                {
                    OverlayController.ChangeOverlayText(args.CurrentPercentage + "%");
                }
            });

        }
        /// <summary>
        /// Handler variant for property-change notifications, whose sender is the IDownloadFile. A
        /// Status change to completed, failed or canceled resets the overlay and indicator and
        /// tells the user; any other status leaves the UI alone. Changes to the byte counters
        /// update the percentage in the overlay.
        /// </summary>
        private async void HandleDownloadCallback(object sender, PropertyChangedEventArgs e)
        {
            var downloadFile = (IDownloadFile)sender;
            switch (e.PropertyName)
            {
                case "Status":
                    switch (((IDownloadFile)sender).Status)
                    {
                        case DownloadFileStatus.COMPLETED:
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                OverlayController.HideOverlay();
                                OverlayController.ChangeOverlayText("Please Wait...");
                                if (Device.RuntimePlatform == "Android")
                                {
                                    await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                                }
                                else
                                {
                                    await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                                }
                                ai_Loading.IsRunning = false;
                                ai_Loading.IsVisible = false;
                            });
                            break;
                        case DownloadFileStatus.FAILED:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OverlayController.HideOverlay();
                                OverlayController.ChangeOverlayText("Please Wait...");
                                ai_Loading.IsRunning = false;
                                ai_Loading.IsVisible = false;
                                // StatusDetails from the download file is appended to the message;
                                // the ?. yields an empty addition if the cast result were null.
                                Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + downloadFile?.StatusDetails, "OK");
                            });
                            break;
                        case DownloadFileStatus.CANCELED:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OverlayController.HideOverlay();
                                OverlayController.ChangeOverlayText("Please Wait...");
                                ai_Loading.IsRunning = false;
                                ai_Loading.IsVisible = false;
                                Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");
                            });
                            break;
                    }

                    break;
                case "TotalBytesWritten":
                case "TotalBytesExpected":
                    float expected = ((IDownloadFile)sender).TotalBytesExpected;
                    float written = ((IDownloadFile)sender).TotalBytesWritten;
                    // The total may be unknown (0) early in a transfer, so no percentage is shown
                    // until it is positive, which also avoids dividing by zero. Example: 2,500,000
                    // of 10,000,000 bytes written gives 25%.
                    if (expected > 0)
                    {
                        double percentage = Math.Round((written / expected) * 100f);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OverlayController.ChangeOverlayText(percentage + "%");
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Callback for the download-URL request: a non-null URL continues to the permission and
        /// existence checks. A null URL silently resets the overlay and indicator. An exception
        /// goes to the fault handler and resets the UI the same way, so taps work again.
        /// </summary>
        private async void AzureStorageUrlVideoRetrievedForDownload(IAsyncResult result)
        {
            try
            {
                string s_Url = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;
                if (s_Url != null)
                {
                    CheckFileExistsAndPromt(s_Url);

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");
                        }
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }


            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
            }
        }
        /// <summary>
        /// Callback for the play-URL request: stops the indicator, hands the clicked video's
        /// description, URL and integer id to DataManager.PlayVideo, then hides the overlay. On an
        /// exception the fault handler runs and the UI is reset without playing.
        /// </summary>
        private void GetAzureStorageUrlVideoCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;


                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    this.DataManager.PlayVideo(r_ClickedResource.Description, s_Url, Convert.ToInt32(r_ClickedResource.ResourceId), 0);
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                });


            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                });
            }
        }

        /// <summary>
        /// Fills a tile with three stacked children: a cover-filled thumbnail, a centred
        /// semi-transparent play icon inside a frame padded 20 at the bottom, and a white title bar
        /// pinned to the bottom. When no resource is passed, it is found in l_CurrentHowToVids from
        /// the "R&lt;id&gt;" ClassId. With PopulateImageSources false, both images are left without
        /// a source.
        /// </summary>
        private void PopulateHowToVidGrid(Grid VidGrid, bool PopulateImageSources, Bravatec.Xamarin.Forms.Resources Data = null)
        {
            if (Data == null && VidGrid.ClassId.StartsWith("R"))
            {
                Data = this.l_CurrentHowToVids.FirstOrDefault(f => f.ResourceId == int.Parse(VidGrid.ClassId.Substring(1)));
            }


            Image i_Image = new Image()
            {
                Aspect = Aspect.AspectFill,
                Opacity = 1
            };

            if (PopulateImageSources)
            {
                i_Image.Source = Data.ThumbnailUrl;
            }


            VidGrid.Children.Add(i_Image);

            Image i_PlayIcon = new Image()
            {
                Opacity = 0.8,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                WidthRequest = 30
            };
            if (PopulateImageSources)
            {

                i_PlayIcon.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PlayIcon.png");
            }


            Frame f_PlayIcon = new Frame()
            {
                Content = i_PlayIcon,
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Options.Transparent,
                HasShadow = false
            };

            VidGrid.Children.Add(f_PlayIcon);

            #region Title Label
            Grid g_Title = new Grid()
            {
                Opacity = 1,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 4
            };
            g_Title.Children.Add(new Label()
            {
                TextColor = Color.Black,
                FontSize = 12,
                Text = Data.Description,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                Margin = 5
            });

            VidGrid.Children.Add(g_Title);
            #endregion
        }

        /// <summary>
        /// Builds the playlist rows from top-level playlists only, those whose Parent_Id is null.
        /// Ones with a DisplayOrder come first in that order, followed by the rest sorted by Title.
        /// Example: A (order 2), B (order 1), C ("Zed", no order) and D ("Alpha", no order) give B,
        /// A, D, C.
        /// </summary>
        private void DrawPlaylists()
        {
            var plOrdered = new List<Forms.Playlist>();

            foreach (var pl in DataManager.l_Playlists.Where(c => c.DisplayOrder != null && c.Parent_Id == null).OrderBy(a => a.DisplayOrder))
            { plOrdered.Add(pl); }
            foreach (var pl in DataManager.l_Playlists.Where(c => c.DisplayOrder == null && c.Parent_Id == null).OrderBy(b => b.Title))
            { plOrdered.Add(pl); }
            var playlistItems = new List<PlaylistListViewItem>();
            foreach (var pl in plOrdered)
            {
                PlaylistListViewItem pu = new PlaylistListViewItem()
                {
                    BackgroundColour = Color.White,
                    Title = pl.Title,
                    Id = pl.Id,
                    TextColour = Options.DarkText,
                    DividerColour = Options.DarkGrey
                };
                // The row icon is the thumbnail of the video whose ResourceId matches the
                // playlist's ThumbnailResourceId; with no match, the row has no icon. This reads
                // l_VideoItems, so videos must already be loaded.
                var resource = DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == pl.ThumbnailResourceId);
                if (resource != null)
                {
                    pu.IconUrl = resource.ThumbnailUrl;
                }
                playlistItems.Add(pu);
            }
            lv_Playlists.ItemsSource = playlistItems;
        }

        /// <summary>
        /// Clears the selection so the same row can be tapped again, then opens the playlist.
        /// </summary>
        private void PlaylistItemClicked(object sender, ItemTappedEventArgs e)
        {
            var playlist = e.Item as Forms.Playlist;
            ((ListView)sender).SelectedItem = null;
            LoadPlaylist(playlist);
        }
        /// <summary>
        /// False for a null playlist or a null or empty list; otherwise true when any playlist
        /// names this one as its parent.
        /// </summary>
        private bool HasPlaylistGotChildren(Forms.Playlist playlist, List<Forms.Playlist> playlists)
        {
            if (playlist == null || playlists == null || playlists.Count == 0) { return false; }
            return playlists.Any(p => p.Parent_Id == playlist.Id);
        }
        /// <summary>
        /// A playlist with children opens a VideosPlaylist page holding just its direct children. A
        /// leaf playlist logs the selection, fetches its items with GetPlaylistItems and pushes a
        /// VideosPlaylistItems page on the main thread. A fetch failure goes to the fault handler
        /// and no page opens.
        /// </summary>
        private void LoadPlaylist(Forms.Playlist Playlist)
        {
            if (HasPlaylistGotChildren(Playlist, DataManager.l_Playlists))
            {
                this.Navigation.PushAsync(new VideosPlaylist(this.DataManager, Playlist, DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()));
            }
            else
            {
                DataManager.RecordActivity(34, "Videos - Playlist Selected - PlaylistId:" + Playlist.Id.ToString());
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPlaylistItems", new List<Forms.Param>()
            {
                new Forms.Param("PlaylistId", Playlist.Id)
            }, new AsyncCallback((result) =>
            {
                try
                {
                    var items = DataManager.DataAccess.GetList<Forms.GetPlaylistItemsResult>(result);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PushAsync(new VideosPlaylistItems(DataManager, Playlist.Title, items));
                    });
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            }));
            }
        }
    }
}

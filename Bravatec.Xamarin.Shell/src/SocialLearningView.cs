/*
 * Shows one user-uploaded post and lets the current user react to it or moderate it. The
 * constructor puts up a spinner and starts a chain of server calls, each started from the previous
 * one's callback: the storage URL (skipped for text posts), then the user's rating, the user's
 * like state, the totals summary and the active comments. The last callback runs DrawPage on the
 * main thread, and DrawPage replaces the spinner with the real layout. Approved posts get like and
 * dislike buttons, stars, comments and an optional video download; other posts get Approve, Reject
 * and Edit. The handlers share the like, summary and comment fields and write changes back to the
 * parent SocialLearning page's lists and flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Bravatec.Xamarin.Forms.ServiceReferenceLMS;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace Bravatec.Xamarin.Shell
{
    public class SocialLearningView : MenuContainerPage
    {
        /// <summary>
        /// Data shared by the load chain and the UI handlers. Each server callback fills one of
        /// these before starting the next call, so DrawPage can read all of them once the comments
        /// arrive.
        /// </summary>
        private DataManager DataManager;
        private SocialLearning sl_ParentPage;
        private SocialWithReadFlag s_social;
        private UserUploads u_ItemInfo;
        /// <summary>
        /// The current user's own star rating. It stays 0 when the server returns no single rating
        /// row, which draws all five stars empty; StarRatingClicked sets it to 1 to 5.
        /// </summary>
        private int i_CurrentRating;
        /// <summary>
        /// Holds only comments whose Active flag is set. It is replaced after each submit and
        /// shrunk on delete, then redrawn through ClearCommentsAndReAdd.
        /// </summary>
        private List<UserUploadsComments_Extended> l_Comments;

        private ScrollView sv;
        private StackLayout sl;
        private CachedImageExtended img_Star1;
        private CachedImageExtended img_Star2;
        private CachedImageExtended img_Star3;
        private CachedImageExtended img_Star4;
        private CachedImageExtended img_Star5;
        private Grid g_Rating;
        private Entry e_Title;
        private Editor e_Comment, e_Description;
        private Button btn_Comment, btn_Like, btn_Dislike, btn_Approve, btn_Reject, btn_Edit;
        private Label lbl_LikeCount, lbl_DislikeCount, lbl_Title;
        /// <summary>
        /// Filled only for non-text posts by GetAzureStorageUrlCompleted. For text posts it stays
        /// an empty string, which DrawPage never uses because text is neither video nor image.
        /// </summary>
        private string s_AzureUrl = "";
        /// <summary>
        /// The current user's own reaction, with Like and Dislike each 0 or 1 and at most one of
        /// them set by the button handlers. Both default to 0 when the server returns no row.
        /// </summary>
        private UserUploadsLikes l_LikeData = new UserUploadsLikes() { Like = 0, Dislike = 0 };
        /// <summary>
        /// Server totals with the current user's own vote taken out in
        /// GetUserUploadsSummaryCompleted, so UpdateLikeCountLabels can add the live flags back in.
        /// The defaults give "0 likes" when no summary row is returned.
        /// </summary>
        private GetUserUploadsSummaryResult s_SummaryData = new GetUserUploadsSummaryResult() { AverageRating = 0, Dislikes = 0, Likes = 0 };
        /// <summary>
        /// The comment picked from the options sheet for editing or deleting. On the next submit
        /// its Id is sent as the Id parameter and the field is cleared; with no pick, Id is sent as
        /// null.
        /// </summary>
        private UserUploadsComments_Extended userComment;
        /// <summary>
        /// One tap recognizer is shared by every commenter BoxView and routes to Tap_Tapped. The
        /// download recognizer is created only when a download button is built.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer(), tap_Video = new TapGestureRecognizer(), downloadButtonTapped;
        private Label downloadProgressLabel;
        private Image downloadButtonImage;
        /// <summary>
        /// Blocks re-entry into the download tap while its animation and checks run. It is put back
        /// to false only when storage permission is refused or the overwrite prompt is cancelled.
        /// </summary>
        private bool downloadButtonClicked = false;
        private Grid g_DownloadButtonGrid;
        private ActivityIndicator ai_Loading;
        private DownloadManager downloadManager;
        private IDevice _iDevice;
        private ISettingsManager _settingsManager;
        private bool b_AbilityToDeleteComments;
        /// <summary>
        /// Debounce flag for profile taps. Tap_Tapped sets it and a one-second timer clears it, so
        /// a double tap pushes one profile page.
        /// </summary>
        private bool b_Tapped;

        /// <summary>
        /// Both services are looked up through DependencyService on first access and then cached in
        /// their backing fields.
        /// </summary>
        public IDevice IDevice => _iDevice ?? (_iDevice = DependencyService.Get<IDevice>());
        public ISettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());

        /// <summary>
        /// Each access looks the gallery folder up again and blocks the calling thread on .Result
        /// until the lookup finishes. filePath and CheckFileExistsAndPromt both go through it.
        /// </summary>
        private IFolder fileDownloadFolder => FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;

        protected override bool OnBackButtonPressed()
        {
            // detach download events
            if (downloadManager != null)
            {
                // Unsubscribing here stops download progress callbacks from reaching this page's
                // labels after it leaves. DownloadRequested also removes the handler before adding
                // it, so a handler is never attached twice.
                downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Constructor.  Sets up display elements and display the view.
        /// </summary>
        /// <param name="dataManager">DataManager</param>
        /// <param name="Item">Item</param>
        /// <param name="ParentPage">Parent Page</param>
        public SocialLearningView(DataManager dataManager, UserUploads Item, SocialLearning ParentPage) : base(false)
        {
            DataManager = dataManager;
            sl_ParentPage = ParentPage;
            Title = "View Item";
            BackgroundColor = DataManager.Options.PageBackground;
            u_ItemInfo = Item;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Until DrawPage runs, the page shows only this spinner. The same indicator is later
            // moved into the download button grid by DownloadRequested.
            ai_Loading = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid loadingGrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            loadingGrid.Children.Add(ai_Loading);
            if (DataManager.Options.BackgroundImage != null)
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            Content = loadingGrid;

            // Wired once here. AddComment attaches this recognizer to the BoxView of every comment
            // it draws.
            tap.Tapped += Tap_Tapped;

            // FileType is compared in lower case, so "Text" and "TEXT" count too. Text posts go
            // straight to the rating call. Any other post first asks for a URL for the file named
            // Id plus extension, e.g. Id 42 with FileType "mp4" asks for "42.mp4" in the "social"
            // container.
            if (u_ItemInfo.FileType.ToLower() == "text")
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsRating", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id) }, GetUserUploadsRatingCompleted);
            else
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>() { new Param("Session", DataManager.SessionId), new Param("ContainerName", "social"), new Param("FileName", u_ItemInfo.Id + "." + u_ItemInfo.FileType) }, GetAzureStorageUrlCompleted);
        }

        /// <summary>
        /// Matches the extension in lower case against the three video types, so "MP4" and "mov"
        /// are videos. Only videos get the player and the download button.
        /// </summary>
        private bool IsVideo()
        {
            var video = new[] { "mov", "mp4", "wmv" };
            return video.Contains(u_ItemInfo.FileType.ToLower());
        }

        /// <summary>
        /// Image check with the same lower-case matching. A type in neither list, such as "pdf",
        /// gets no media view at all, only the title and description.
        /// </summary>
        private bool IsImage()
        {
            var image = new[] { "png", "jpg", "jpeg", "gif" };
            return image.Contains(u_ItemInfo.FileType.ToLower());
        }

        /// <summary>
        /// Stores the URL and moves on to the rating call. If reading the result throws, the chain
        /// stops here: DrawPage is never reached on this load and the spinner stays.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                s_AzureUrl = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsRating", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id) }, GetUserUploadsRatingCompleted);
            }
            catch (Exception Ex)
            {
                DataManager.GenericFaultHandling(Ex);
            }
        }

        /// <summary>
        /// A rating is taken only when exactly one row comes back. Zero rows, or several, leave
        /// i_CurrentRating at 0, and the chain still continues to the like-state call.
        /// </summary>
        private void GetUserUploadsRatingCompleted(IAsyncResult result)
        {
            try
            {
                var l_Result = DataManager.DataAccess.GetList<UserUploadsRatings>(result, true);

                if (l_Result.Count == 1)
                    i_CurrentRating = l_Result[0].Rating;

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsLike", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id) }, GetUserUploadsLikeCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Same single-row rule as the rating: otherwise l_LikeData keeps its default of both flags
        /// 0. The summary call that follows needs no user id because it fetches totals for the
        /// post.
        /// </summary>
        void GetUserUploadsLikeCompleted(IAsyncResult result)
        {
            try
            {
                var result_req = DataManager.DataAccess.GetList<UserUploadsLikes>(result, true);
                if (result_req.Count == 1)
                    l_LikeData = result_req[0];

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsSummary", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id) }, GetUserUploadsSummaryCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Removes the current user's own vote from the server totals. For example, if the summary
        /// says 5 likes and the user has Like set, 4 is stored; UpdateLikeCountLabels then shows 4
        /// + 1 = 5, and 4 once the user unlikes. No adjustment is made when the summary row is
        /// missing.
        /// </summary>
        void GetUserUploadsSummaryCompleted(IAsyncResult result)
        {
            try
            {
                var result_req = DataManager.DataAccess.GetList<GetUserUploadsSummaryResult>(result, true);
                if (result_req.Count == 1)
                {
                    s_SummaryData = result_req[0];
                    if (l_LikeData.Like == 1)
                        s_SummaryData.Likes--;
                    if (l_LikeData.Dislike == 1)
                        s_SummaryData.Dislikes--;
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsComments", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id) }, GetUserUploadsCommentsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Inactive comments are dropped before anything is drawn. The layout is built through
        /// Device.BeginInvokeOnMainThread because the views must be created on the UI thread and
        /// this callback gives no such guarantee.
        /// </summary>
        void GetUserUploadsCommentsCompleted(IAsyncResult result)
        {
            try
            {
                l_Comments = DataManager.DataAccess.GetList<UserUploadsComments_Extended>(result, true);
                l_Comments = l_Comments.Where(w => w.Active).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawPage();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Builds the whole page into a new StackLayout and sets it as the page Content at the end.
        /// Every view field it assigns is used later by the click handlers, so those handlers only
        /// work after this has run.
        /// </summary>
        private void DrawPage()
        {
            sl = new StackLayout { BackgroundColor = DataManager.Options.PageBackground, Spacing = 5, Padding = 0 };

            // The "Posted by" line is shown only when both Author and Category are non-blank. A
            // post with an author but no category shows no author line.
            if (!string.IsNullOrWhiteSpace(u_ItemInfo.Author) && !string.IsNullOrWhiteSpace(u_ItemInfo.Category))
            {
                Grid g = new Grid();
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                FontLabel l_Data = new FontLabel
                {
                    Text = "Posted by " + u_ItemInfo.Author,
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10),
                    FontFamily = DataManager.Options.TextFamily
                };
                g.Children.Add(l_Data);

                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.Transparent,
                    HasShadow = false,
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    Content = g
                });
            }

            // The label shows the decoded title while the Entry holds the raw stored title. Both
            // sit in the same grid cell and ToggleEdit keeps just one of them visible.
            lbl_Title = new Label { Text = u_ItemInfo.Title.DecodeEncodedNonAsciiCharacters(), HorizontalOptions = LayoutOptions.Center, TextColor = DataManager.Options.DarkText, FontSize = 14 };

            e_Title = new Entry
            {
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                Text = u_ItemInfo.Title,
                Placeholder = "Title",
                IsVisible = false
            };

            Grid titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            titleGrid.Children.Add(lbl_Title, 0, 0);
            titleGrid.Children.Add(e_Title, 0, 0);

            sl.Children.Add(new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = 10,
                Content = titleGrid
            });

            // The player is a fixed 290 by 200 video element, centred by placing its left edge at
            // 50% and shifting it back by half its width (margin-left -145 = 290 / 2).
            if (IsVideo())
            {
                // add video player
                var htmlSource = "<html>" +
                                "<head>" +
                                    "<style type=\"text/css\">" +
                                        " html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } " +
                                    "</style>" +
                                "</head>" +
                                "<body>" +
                                    "<div style=\"width:100%;height:200px;\">" +
                                        "<video style=\"position:absolute;width:290px;height:200px;left:50%;margin-left:-145px;\" width=\"290\" height=\"200\" controls autoplay>" +
                                        "<source src=\"" + s_AzureUrl.GetUrl() + "\" type=\"video/mp4\">Your browser does not support the video tag.</video>" +
                                    "</div>" +
                                "</body>" +
                                "</html>";

                var wv = new CustomWKWebView
                {
                    Source = new HtmlWebViewSource { Html = htmlSource },
                    HeightRequest = 200,
                    WidthRequest = 290,
                    HorizontalOptions = LayoutOptions.Center
                };

                sl.Children.Add(wv);
            }
            else if (IsImage())
            {
                // add image image
                var img = new CachedImageExtended
                {
                    Source = s_AzureUrl.GetUrl(),
                    HeightRequest = 140,
                    DownsampleToViewSize = false
                };

                // Tapping the thumbnail pushes a new page at once and fills it afterwards with a
                // web view that shows the image at full width. Android and other platforms each
                // get their own HTML string, chosen by RuntimePlatform.
                img.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(x => {
                        GC.Collect();
                        var page = new ContentPage() { Title = "View Image", BackgroundColor = DataManager.Options.PageBackground };
                        var webView = new CustomWKWebView() { BackgroundColor = DataManager.Options.PageBackground };
                        Navigation.PushAsync(page);
                        var htmlSourceAndroid = "<html>" +
                            "<head>" +
                                "<style type=\"text/css\">" +
                                    " html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } " +
                                "</style>" +
                            "</head>" +
                            "<body>" +
                                "<div style=\"width:100%;text-align:center;\">" +
                                    "<img style=\"width:100%; transform: rotate(0deg); -webkit-transform: rotate(0deg);\" src=\"" + s_AzureUrl.GetUrl() + "\" />" +
                                "</div>" +
                            "</body>" +
                            "</html>";
                        var htmlSourceIos = "<html>" +
                            "<head>" +
                                "<style type=\"text/css\">" +
                                    " html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } " +
                                "</style>" +
                            "</head>" +
                            "<body>" +
                                "<div style=\"width:100%;text-align:center;\">" +
                                    "<img style=\"width:100%; transform: rotate(0eg); -webkit-transform: rotate(0deg);\" src=\"" + s_AzureUrl.GetUrl() + "\" />" +
                                "</div>" +
                            "</body>" +
                            "</html>";
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            webView.Source = new HtmlWebViewSource { Html = htmlSourceAndroid };
                        }
                        else
                        {
                            webView.Source = new HtmlWebViewSource { Html = htmlSourceIos };
                        }
                        page.Content = webView;
                    })
                });
                
                // Long-pressing the image offers only "Save to gallery". Cancel or dismissing the
                // sheet returns some other value, which matches no case and does nothing. If
                // saving throws, the user sees the failure notice instead of the success one.
                img.LongPress += async (sender, e) =>
                {
                    var result = await DisplayActionSheet("Options", "Cancel", null, "Save to gallery");
                    switch (result)
                    {
                        case "Save to gallery":
                            try
                            {
                                IDevice.SaveImageSourceToDevice(img.Source);
                                await DisplayAlert("Notice", "The image has successfully been saved to your gallery!", "Close");
                            }
                            catch
                            {
                                await DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
                            }
                            break;
                    }
                };
                sl.Children.Add(img);
            }

            // e_Description is created only when the post has a description and stays null
            // otherwise. ToggleEdit and CompleteEdit both check for that null.
            if (u_ItemInfo.Description != null)
            {
                e_Description = new EditorAutoHeight
                {
                    TextColor = DataManager.Options.DarkText,
                    Text = u_ItemInfo.Description.DecodeEncodedNonAsciiCharacters(),
                    IsEnabled = false,
                    BackgroundColor = Color.Transparent
                };
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.Transparent,
                    HasShadow = false,
                    Padding = 5,
                    Content = e_Description
                });
            }

            // Only Approved equal to 1 gets the social controls. Null, 0 or any other value falls
            // to the moderation branch with Approve, Reject and Edit.
            if (u_ItemInfo.Approved != null && u_ItemInfo.Approved.Value == 1) // This means that the user has already approved the uploaded social, hence it will be in the social list.
            {
                Grid g = new Grid { BackgroundColor = DataManager.Options.PageBackground, RowSpacing = 5, ColumnSpacing = 15, Padding = new Thickness(10, 15) };
                g.ColumnDefinitions.Add(new ColumnDefinition());
                g.ColumnDefinitions.Add(new ColumnDefinition());
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // The download grid is always created in this branch, but it is added to the page
                // only when downloads are enabled and the post is a video.
                g_DownloadButtonGrid = new Grid { BackgroundColor = DataManager.Options.PageBackground, Padding = new Thickness(10, 15) };
                g_DownloadButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                g_DownloadButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // The button starts in its "Liked" state when the loaded like flag is already set.
                btn_Like = new BackgroundButton { Text = "Like", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 2 };
                if (l_LikeData.Like == 1)
                {
                    btn_Like.Text = "Liked";
                    btn_Like.BackgroundColor = DataManager.Options.ButtonAlternativeBackground;
                }
                // Liking and disliking exclude each other: liking clears Dislike and resets the
                // dislike button. The handler uses btn_Dislike, which is created further down;
                // that is fine because the handler only runs after the layout is finished.
                btn_Like.Clicked += (sender, e) =>
                {
                    if (l_LikeData.Like == 1)
                    {
                        DataManager.RecordActivity(34, "Social Learning - View Item - Remove Like");
                        l_LikeData.Like = 0;
                        btn_Like.Text = "Like";
                        btn_Like.BackgroundColor = DataManager.Options.ButtonBackground;
                    }
                    else
                    {
                        DataManager.RecordActivity(34, "Social Learning - View Item - Like");
                        l_LikeData.Like = 1;
                        l_LikeData.Dislike = 0;
                        btn_Like.Text = "Liked";
                        btn_Like.BackgroundColor = DataManager.Options.ButtonAlternativeBackground;
                        btn_Dislike.Text = DataManager.Options.SocialLearningDislikeButtonText;
                        btn_Dislike.BackgroundColor = DataManager.Options.ButtonBackground;
                    }
                    // The counts are updated on screen first and then the new pair of flags is
                    // sent to the server.
                    UpdateLikeCountLabels();
                    RecordLikeData();
                };
                g.Children.Add(btn_Like);

                if (DataManager.Options.ShowDownloadButton && IsVideo())
                {
                    // Set the download path
                    CrossDownloadManager.Current.PathNameForDownloadedFile = file =>
                    {
                        // The download plugin asks for a path for each file. The answer is worked
                        // out at call time as the gallery folder path joined with
                        // DownloadFileName.
                        return filePath;
                    };

                    // Add download button
                    downloadProgressLabel = new Label
                    {
                        BackgroundColor = DataManager.Options.ButtonBackground,
                        TextColor = Color.Black,
                        FontSize = 9,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        WidthRequest = 50,
                        HeightRequest = 40
                    };

                    // The icon and the percentage label share one grid cell with the icon on top.
                    // Hiding the icon during a download shows the progress label underneath.
                    downloadButtonImage = new Image
                    {
                        Source = DataManager.Options.DownloadIcon,
                        BackgroundColor = DataManager.Options.ButtonBackground,
                        WidthRequest = 50,
                        HeightRequest = 30,
                        VerticalOptions = LayoutOptions.Center
                    };

                    g_DownloadButtonGrid.Children.Add(downloadProgressLabel);
                    g_DownloadButtonGrid.Children.Add(downloadButtonImage);

                    // The flag blocks a second tap while the grid scales to half size over 750 ms
                    // and bounces back over another 750 ms. Only after that does the existence
                    // check and download start.
                    downloadButtonTapped = new TapGestureRecognizer
                    {
                        Command = new Command(async o =>
                        {
                            if (downloadButtonClicked) return;
                            downloadButtonClicked = true;
                            await g_DownloadButtonGrid.ScaleTo(0.5, 750, Easing.CubicOut);
                            await g_DownloadButtonGrid.ScaleTo(1, 750, Easing.BounceOut);
                            CheckFileExistsAndPromt(DownloadFileName());
                            downloadButtonClicked = true;
                        })
                    };
                    g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
                    sl.Children.Add(g_DownloadButtonGrid);
                }

                // Both dislike captions come from options, so the wording is configurable. The
                // active caption is shown when the loaded dislike flag is set.
                btn_Dislike = new BackgroundButton { Text = DataManager.Options.SocialLearningDislikeButtonText, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 2 };
                if (l_LikeData.Dislike == 1)
                {
                    btn_Dislike.Text = DataManager.Options.SocialLearningDislikeActiveText;
                    btn_Dislike.BackgroundColor = DataManager.Options.ButtonAlternativeBackground;
                }
                btn_Dislike.Clicked += (sender, e) =>
                {
                    if (l_LikeData.Dislike == 1)
                    {
                        DataManager.RecordActivity(34, "Social Learning - View Item - Remove " + DataManager.Options.SocialLearningDislikeButtonText);
                        l_LikeData.Dislike = 0;
                        btn_Dislike.Text = DataManager.Options.SocialLearningDislikeButtonText;
                        btn_Dislike.BackgroundColor = DataManager.Options.ButtonBackground;
                    }
                    else
                    {
                        DataManager.RecordActivity(34, "Social Learning - View Item - " + DataManager.Options.SocialLearningDislikeButtonText);
                        l_LikeData.Dislike = 1;
                        l_LikeData.Like = 0;
                        btn_Dislike.Text = DataManager.Options.SocialLearningDislikeActiveText;
                        btn_Dislike.BackgroundColor = DataManager.Options.ButtonAlternativeBackground;
                        btn_Like.Text = "Like";
                        btn_Like.BackgroundColor = DataManager.Options.ButtonBackground;
                    }
                    UpdateLikeCountLabels();
                    RecordLikeData();
                };

                // Tapping either count label opens the list of users with that reaction type for
                // this post.
                lbl_LikeCount = new Label { FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
                TapGestureRecognizer t_LikeLabel = new TapGestureRecognizer();
                t_LikeLabel.Tapped += (sender, e) =>
                {
                    Navigation.PushAsync(new SocialLearningViewInfo(DataManager, u_ItemInfo, ReactionType.Like));
                };
                lbl_LikeCount.GestureRecognizers.Add(t_LikeLabel);
                g.Children.Add(lbl_LikeCount, 0, 1);

                lbl_DislikeCount = new Label { FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
                TapGestureRecognizer t_DislikeLabel = new TapGestureRecognizer();
                t_DislikeLabel.Tapped += (sender, e) =>
                {
                    Navigation.PushAsync(new SocialLearningViewInfo(DataManager, u_ItemInfo, ReactionType.Dislike));
                };
                lbl_DislikeCount.GestureRecognizers.Add(t_DislikeLabel);

                // When dislikes are hidden, the like button and its count span both columns. The
                // dislike button and label still exist because UpdateLikeCountLabels writes to
                // both labels.
                if (DataManager.Options.HideSocialDislike)
                {
                    Grid.SetColumnSpan(btn_Like, 2);
                    Grid.SetColumnSpan(lbl_LikeCount, 2);
                }
                else
                {
                    g.Children.Add(btn_Dislike, 1, 0);
                    g.Children.Add(lbl_DislikeCount, 1, 1);
                }

                UpdateLikeCountLabels();

                sl.Children.Add(g);

                // Seven columns: the two outer star-width columns share the free space and so
                // centre the five auto-width star columns (1 to 5) between them. Row 1 holds the
                // average, spanning all seven.
                g_Rating = new Grid { BackgroundColor = DataManager.Options.PageBackground, RowSpacing = 5, ColumnSpacing = 15, Padding = new Thickness(10, 15) };
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Rating.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Rating.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Rating.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // Draw star rating
                img_Star1 = new CachedImageExtended { WidthRequest = 35, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 1 ? "2" : "1") + ".png") };
                // Like the first star, each star shows Star2 when the current rating reaches its
                // position and Star1 otherwise. For example, rating 3 fills stars 1 to 3 and
                // leaves stars 4 and 5 empty.
                img_Star2 = new CachedImageExtended { WidthRequest = 35, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 2 ? "2" : "1") + ".png") };
                img_Star3 = new CachedImageExtended { WidthRequest = 35, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 3 ? "2" : "1") + ".png") };
                img_Star4 = new CachedImageExtended { WidthRequest = 35, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 4 ? "2" : "1") + ".png") };
                img_Star5 = new CachedImageExtended { WidthRequest = 35, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 5 ? "2" : "1") + ".png") };

                g_Rating.Children.Add(img_Star1, 1, 0);
                g_Rating.Children.Add(img_Star2, 2, 0);
                g_Rating.Children.Add(img_Star3, 3, 0);
                g_Rating.Children.Add(img_Star4, 4, 0);
                g_Rating.Children.Add(img_Star5, 5, 0);

                // Each star sends its own position to StarRatingClicked, so tapping the fourth
                // star rates 4.
                img_Star1.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => { StarRatingClicked(1); }) });
                img_Star2.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => { StarRatingClicked(2); }) });
                img_Star3.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => { StarRatingClicked(3); }) });
                img_Star4.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => { StarRatingClicked(4); }) });
                img_Star5.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => { StarRatingClicked(5); }) });

                // The average comes from the summary as it was loaded and is not recalculated
                // after the user rates.
                Label l_AverageRating = new Label { Text = "Average Rating: " + s_SummaryData.AverageRating.ToString(), FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
                g_Rating.Children.Add(l_AverageRating, 0, 7, 1, 2);

                // The rating grid and its handlers are built even when hidden. Only adding it to
                // the page depends on the option.
                if (DataManager.Options.ShowStarRatingOnSocialLearning)
                    sl.Children.Add(g_Rating);
                
                // Comment section
                Label l_CommentLabel = new Label { Text = "What are your thoughts on this post?", TextColor = DataManager.Options.DarkText, FontSize = 13 };
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 0),
                    Content = l_CommentLabel
                });

                // Comment editor
                e_Comment = new EditorAutoHeight
                {
                    IsEnabled = DataManager.Options.SampleAppView ? false : true,
                    TextColor = DataManager.Options.DarkText,
                    BackgroundColor = DataManager.Options.EditorBackgroundColor
                };
                // The comment editor and submit button are disabled in the sample app view.
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 0),
                    Content = e_Comment
                });

                // Comment button
                btn_Comment = new BackgroundButton { Text = "Submit Comment", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 2, IsEnabled = DataManager.Options.SampleAppView ? false : true };
                // Blank or whitespace-only text gets a warning and no server call.
                btn_Comment.Clicked += (sender, e) =>
                {
                    if (!String.IsNullOrWhiteSpace(e_Comment.Text))
                    {
                        DataManager.RecordActivity(34, "Social Learning - View Item - Submit Comment");
                        // Scroll down second last frame
                        var foundComment = false;
                        Frame topComment = null;
                        // Comments are added after the submit button's frame, newest first. The
                        // first Frame found after that button frame is therefore the newest
                        // comment, and the view scrolls it into view.
                        foreach (var child in sl.Children)
                        {
                            if (foundComment && child is Frame)
                            {
                                topComment = (Frame)child;
                                break;
                            }
                            if (child is Frame && ((Frame)child).Content == btn_Comment)
                                foundComment = true;
                        }
                        if (topComment != null)
                            sv.ScrollToAsync(topComment, ScrollToPosition.End, true);

                        // The button stays disabled until the create call returns, so a second tap
                        // cannot send the same comment twice.
                        btn_Comment.IsEnabled = false;

                        int? i_UserCommentId = null;

                        // A chosen comment makes this an edit of that comment's Id. Clearing the
                        // field straight away means the following submit is a new comment again.
                        if (userComment != null)
                        {
                            i_UserCommentId = userComment.Id;
                            userComment = null;
                        }

                        // The text is passed through ConvertUnicode and sent as nvarchar, with
                        // Active set to 1 and the current user as the amender.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_UserUploadsComments", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id), new Param("Comment", "nvarchar", e_Comment.Text.ConvertUnicode(), "Input"), new Param("Amend_Id", DataManager.MultiUser.MultiUserId), new Param("Flagged_Id", null), new Param("Flagged_Date", null), new Param("Active", 1), new Param("Id", i_UserCommentId) }, r =>
                        {
                            try
                            {
                                // If reading the create result throws, the catch below runs and
                                // neither the reload nor the editor reset takes place.
                                List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(r, true);
                                // Reloads all comments from the server rather than patching the
                                // list. The new list is swapped in and redrawn on the main thread,
                                // with inactive comments filtered out as in the first load.
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadsComments", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id) }, c =>
                                {
                                    try
                                    {
                                        var l_New = DataManager.DataAccess.GetList<UserUploadsComments_Extended>(c, true).Where(w => w.Active).ToList();
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            l_Comments = l_New;
                                            ClearCommentsAndReAdd();
                                        });
                                    }
                                    catch (Exception exc)
                                    {
                                        DataManager.GenericFaultHandling(exc);
                                    }
                                });
                                // The editor is cleared and the button re-enabled as soon as the
                                // create succeeds, without waiting for the reload.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    e_Comment.Text = "";
                                    btn_Comment.IsEnabled = true;
                                });
                            }
                            catch (Exception ex)
                            {
                                DataManager.GenericFaultHandling(ex);
                            }
                        });
                    }
                    else
                        DisplayAlert("Warning", "Please enter a comment before submitting.", "OK");
                };

                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 5),
                    Content = btn_Comment
                });

                // Draw comments
                var ordered = l_Comments.OrderByDescending(o => o.Create_Date);

                // Comments are drawn newest first by creation date and appended below the submit
                // button.
                foreach (UserUploadsComments_Extended comment in ordered)
                    AddComment(comment.Commenter, comment.Create_Date, comment.Comment.DecodeEncodedNonAsciiCharacters(), comment.Create_Id, comment.Id, comment.Amend_Date);
            }
            else
            {
                btn_Approve = new BackgroundButton { Text = "Approve", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 0 };
                btn_Approve.Clicked += async (sender, e) =>
                {
                    // Approving first checks connectivity through the settings service and stops
                    // with an alert when it reports "no connection".
                    if (SettingsManager.InternetConnectionStatus() == "no connection")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                        });
                        return;
                    }
                    var answer = await DisplayAlert("Approve Post", "Are you sure you want to approve this post?", "Approve", "Cancel");

                    // Only a confirmed dialog sends the approval with the current user as checker.
                    // The completion handler removes the post from the pending list and closes the
                    // page.
                    if (answer)
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ApproveUserUpload", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id), new Param("CheckedById", DataManager.MultiUser.MultiUserId) }, ApproveUserUploadCompleted);
                };
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 5),
                    Content = btn_Approve
                });

                btn_Reject = new BackgroundButton { Text = "Reject", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 0 };
                btn_Reject.Clicked += async (sender, e) =>
                {
                    var answer = await DisplayAlert("Reject Post", "Are you sure you want to reject this post?", "Reject", "Cancel");

                    // A confirmed reject goes to the server the same way, and its completion
                    // handler also removes the post and pops this page.
                    if (answer)
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "RejectUserUpload", new List<Param>() { new Param("UserUploadId", u_ItemInfo.Id), new Param("CheckedById", DataManager.MultiUser.MultiUserId) }, RejectUserUploadCompleted);
                };
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 5),
                    Content = btn_Reject
                });

                btn_Edit = new BackgroundButton { Text = "Edit", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontSize = 20, CornerRadius = 0 };
                btn_Edit.Clicked += (sender, e) =>
                {
                    // The button's own text holds the edit state: "Complete edit" means editing is
                    // on. The text is flipped first, and then edit mode is entered or CompleteEdit
                    // runs.
                    btn_Edit.Text = btn_Edit.Text == "Edit" ? "Complete edit" : "Edit";
                    if (btn_Edit.Text == "Complete edit")
                    {
                        ToggleEdit(true);
                    }
                    else
                    {
                        CompleteEdit();
                    }
                };
                sl.Children.Add(new Frame
                {
                    BackgroundColor = DataManager.Options.PageBackground,
                    HasShadow = false,
                    Padding = new Thickness(5, 0, 5, 5),
                    Content = btn_Edit
                });
            }

            // The ScrollView exists only from here on; the submit handler scrolls through sv.
            sv = new ScrollView { Content = sl, BackgroundColor = DataManager.Options.PageBackground, Padding = 0 };
            Content = sv;

            // Only posts opened from the Live tab are marked as viewed. The parent's matching
            // entry gets its Viewed flag set on the main thread once the call returns.
            if ((sl_ParentPage.SelectedTab) == SocialLearning.Tab.Live)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkUserUploadViewed", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id) }, j =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (sl_ParentPage == null) return;
                        var comment = sl_ParentPage.l_Social.FirstOrDefault(u => u.Id == u_ItemInfo.Id);
                        if (comment != null && !comment.Viewed)
                            comment.Viewed = true;
                    });
                    DataManager.DataAccess.GetObject<StringResult>(j);
                });
            }
        }

        /// <summary>
        /// Copies the Entry text to the label before switching, so leaving edit mode shows the
        /// edited title. Approve and Reject are disabled while btn_Edit reads anything other than
        /// "Edit", which the click handler sets before calling here.
        /// </summary>
        private void ToggleEdit(bool edit)
        {
            lbl_Title.Text = e_Title.Text;
            e_Title.IsVisible = edit;
            lbl_Title.IsVisible = !edit;
            if (e_Description != null)
            {
                e_Description.BackgroundColor = edit ? Color.FromHex("eaeaea") : Color.Transparent;
                e_Description.IsEnabled = edit;
            }
            if (btn_Edit.Text != "Edit")
            {
                btn_Approve.IsEnabled = false;
                btn_Reject.IsEnabled = false;
            }
            else
            {
                btn_Approve.IsEnabled = true;
                btn_Reject.IsEnabled = true;
            }
        }
        private void CompleteEdit()
        {
            // If neither title nor description changed, edit mode simply ends with no server call.
            // This shortcut needs a description editor, so a post without one always takes the
            // save path.
            if (e_Title != null && u_ItemInfo.Title == e_Title.Text && e_Description != null && u_ItemInfo.Description == e_Description.Text.DecodeEncodedNonAsciiCharacters())
            {
                ToggleEdit(false);
                return;
            }
            else if (string.IsNullOrWhiteSpace(e_Title.Text))
            {
                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("Notice", "Posts titles cannot be empty!", "Close");
                });
                return;
            }
            ToggleEdit(false);
            // The title is trimmed. The description becomes an empty string when there is no
            // editor, and otherwise the editor text decoded.
            u_ItemInfo.Title = e_Title.Text.Trim();
            u_ItemInfo.Description = e_Description == null ? "" : e_Description.Text.DecodeEncodedNonAsciiCharacters();

            // The edited object replaces the matching entry in the parent's item list, and then in
            // its pending list, so the parent shows the new title. The swap runs on the main
            // thread.
            var item = sl_ParentPage.l_SocialLearningItems.FirstOrDefault(i => i.Id == u_ItemInfo.Id);
            if (item != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    sl_ParentPage.l_SocialLearningItems[sl_ParentPage.l_SocialLearningItems.IndexOf(item)] = u_ItemInfo;
                });
            }

            item = sl_ParentPage.l_PendingItems.FirstOrDefault(i => i.Id == u_ItemInfo.Id);
            if (item != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    sl_ParentPage.l_PendingItems[sl_ParentPage.l_PendingItems.IndexOf(item)] = u_ItemInfo;
                });
            }

            // Update DB
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_UserUploads", new List<Param>() {
                new Param("MultiUserId", u_ItemInfo.MultiUserId),
                new Param("Title", "NVarchar", u_ItemInfo.Title, "Input"),
                new Param("Category", u_ItemInfo.Category),
                new Param("Tags", "NVarchar", u_ItemInfo.Tags, "Input"),
                new Param("UploadEndDate", "datetime", u_ItemInfo.UploadEndDate, "Input"),
                new Param("Approved", u_ItemInfo.Approved),
                new Param("Rejected", u_ItemInfo.Rejected),
                new Param("CheckedById", u_ItemInfo.CheckedById),
                new Param("CheckedDate", "datetime", u_ItemInfo.CheckedDate, "Input"),
                new Param("FileType", u_ItemInfo.FileType),
                new Param("Description", "NVarchar", u_ItemInfo.Description, "Input"),
                new Param("Id", u_ItemInfo.Id),
                new Param("Archived", 0)
            }, EditComplete);
        }

        /// <summary>
        /// Marks the parent as changed before reading the save result, so the flag is set even if
        /// reading throws. The save call itself resends every field of the post with its Id and
        /// Archived 0.
        /// </summary>
        private void EditComplete(IAsyncResult result)
        {
            try
            {
                sl_ParentPage.ChildContextChanged = true;
                DataManager.DataAccess.GetObject<JObject>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Draws one comment frame. The options button appears when the comment belongs to the
        /// current user, or when the post author, lower-cased with spaces removed, equals first
        /// name plus surname treated the same way (e.g. "Ann Lee" against "Ann" and "Lee" gives
        /// "annlee" on both sides). A null Author fails the name test.
        /// </summary>
        private void AddComment(string Commenter, DateTime CommentDate, string Comment, int i_MuId, int i_UserCommentId, DateTime? dt_AmendDate, bool AtTop = false)
        {
            // Add edit option if applicable
            if (i_MuId == DataManager.MultiUser.MultiUserId || u_ItemInfo.Author?.ToLower().Replace(" ", "") == DataManager.MultiUser.Firstname.ToLower().Replace(" ", "") + DataManager.MultiUser.Surname.ToLower().Replace(" ", ""))
            {
                // b_AbilityToDeleteComments is rewritten on every call and only means something
                // for the comment being drawn.
                b_AbilityToDeleteComments = true;
            }
            else
            {
                b_AbilityToDeleteComments = false;
            }

            // Add comment
            var CommentGrid = new Grid { BackgroundColor = Color.White, Padding = 4, RowSpacing = 4, ColumnSpacing = 0 };
            // Three auto-height rows hold name, date and text. A fixed 50-unit second column is
            // added only when the options button will be shown.
            CommentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            CommentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            CommentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            CommentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            if (b_AbilityToDeleteComments)
            {
                CommentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            }

            CommentGrid.Children.Add(new Label { Text = Commenter, FontSize = 13, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, TextColor = DataManager.Options.DarkText, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center }, 0, 0);
            // A comment whose amend date equals its creation date shows the creation time.
            // Otherwise it shows "Last Edited:" with the amend time, in the format
            // day/month/two-digit-year hour:minute.
            CommentGrid.Children.Add(new Label { Text = dt_AmendDate == CommentDate ? CommentDate.ToString("dd/MM/yy HH:mm") : "Last Edited: " + dt_AmendDate.Value.ToString("dd/MM/yy HH:mm"), FontSize = 13, HorizontalOptions = LayoutOptions.Start, TextColor = DataManager.Options.DarkText, Margin = new Thickness(0, 0, 0, 5) }, 0, 1);
            CommentGrid.Children.Add(new Label { Text = Comment.DecodeEncodedNonAsciiCharacters(), FontSize = 12, HorizontalOptions = LayoutOptions.Start, TextColor = DataManager.Options.DarkText, Margin = new Thickness(0, 0, 0, 5) }, 0, 2);

            // ClassId "Comment" is the marker ClearCommentsAndReAdd uses to find and remove
            // comment frames.
            var container = new Frame
            {
                Content = CommentGrid,
                ClassId = "Comment",
                Padding = new Thickness(5, 0),
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent
            };

            // A transparent BoxView carries the commenter's user id in ClassId for Tap_Tapped. It
            // is added without a row or column, so it sits in row 0, column 0, over the commenter
            // name.
            var boxView = new BoxView
            {
                ClassId = i_MuId.ToString(),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            CommentGrid.Children.Add(boxView);
            boxView.GestureRecognizers.Add(tap);

            // If add the more button here
            if (b_AbilityToDeleteComments)
            {
                // The icon and a transparent BoxView share one cell. The BoxView is added last,
                // lies on top and receives the tap.
                Grid commentOptionsGrid = new Grid { Margin = new Thickness(0) };
                commentOptionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                commentOptionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                commentOptionsGrid.VerticalOptions = LayoutOptions.Center;

                TapGestureRecognizer userCommentOptionsTap = new TapGestureRecognizer();
                userCommentOptionsTap.Tapped += async (object sender, EventArgs e) =>
                {
                    // "Delete Comment" is passed as the destructive option and "Edit Comment" as
                    // the other one; Cancel or dismissal matches no case.
                    var result = await DisplayActionSheet("Options", "Cancel", "Delete Comment", "Edit Comment");
                    switch (result)
                    {
                        case "Edit Comment":
                            // Editing loads the stored comment text into the editor and keeps the
                            // comment in userComment, so the next submit sends its Id.
                            userComment = l_Comments.Where(w => w.Id == i_UserCommentId).FirstOrDefault();
                            e_Comment.Text = userComment.Comment;
                            e_Comment.Focus();
                            break;

                        case "Delete Comment":
                            // The comment is kept in userComment until DeleteCommentCompleted
                            // removes it from the list. Answering No clears it so a later submit
                            // does not edit it.
                            userComment = l_Comments.Where(w => w.Id == i_UserCommentId).FirstOrDefault();
                            var commentTitle = "Delete Comment";
                            var commentMessage = "Are you sure you want to delete your comment: " + userComment.Comment.DecodeEncodedNonAsciiCharacters();
                            var yes = "Yes";
                            var no = "No";
                            if (await DisplayAlert(commentTitle, commentMessage, yes, no))
                            {
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Delete_UserUploadsComments", new List<Param>() { new Param("Id", i_UserCommentId) }, DeleteCommentCompleted);
                            }
                            else
                            {
                                userComment = null;
                            }
                            break;
                    }
                };
                var img = new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 30
                };
                commentOptionsGrid.Children.Add(img, 0, 0);


                var boxView2 = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ClassId = i_UserCommentId.ToString()
                };

                boxView2.GestureRecognizers.Add(userCommentOptionsTap);


                commentOptionsGrid.Children.Add(boxView2, 0, 0);

                // The options grid goes in column 1, spanning rows 0 to 3 so it covers all three
                // text rows.
                CommentGrid.Children.Add(commentOptionsGrid, 1, 2, 0, 3);
            }

            if (AtTop)
            {
                // Counts children up to the frame holding the "Submit Comment" button, then
                // inserts the new frame just below that frame.
                int commentButtonIndex = 0;
                foreach (var child in sl.Children)
                {
                    if (child is Frame && ((Frame)child).Content is Button && ((Button)((Frame)child).Content).Text == "Submit Comment")
                        break;
                    commentButtonIndex++;
                }
                sl.Children.Insert(commentButtonIndex + 1, container);
            }
            else
                sl.Children.Add(container);
        }

        private void ClearCommentsAndReAdd()
        {
            // ToList takes a copy first, so removing from sl.Children does not disturb the
            // enumeration. The comments are then redrawn newest first, as in DrawPage.
            foreach (View view in sl.Children.Where(w => w is Frame && ((Frame)w).ClassId == "Comment").ToList())
                sl.Children.Remove(view);

            var ordered = l_Comments.OrderByDescending(o => o.Create_Date);

            foreach (UserUploadsComments_Extended comment in ordered)
                AddComment(comment.Commenter, comment.Create_Date, comment.Comment.DecodeEncodedNonAsciiCharacters(), comment.Create_Id, comment.Id, comment.Amend_Date);
        }

        /// <summary>
        /// Rating is expected to be 1 to 5. The grid is dimmed to half opacity and faded back over
        /// 250 ms, the stars are redrawn with the same rule as DrawPage, and the rating is sent.
        /// The average label is not changed.
        /// </summary>
        private void StarRatingClicked(int Rating)
        {
            DataManager.RecordActivity(34, "Social Learning - View Item - Rate:" + Rating.ToString());
            i_CurrentRating = Rating;
            g_Rating.Opacity = 0.5;
            g_Rating.FadeTo(1, 250);
            img_Star1.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 1 ? "2" : "1") + ".png");
            img_Star2.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 2 ? "2" : "1") + ".png");
            img_Star3.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 3 ? "2" : "1") + ".png");
            img_Star4.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 4 ? "2" : "1") + ".png");
            img_Star5.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star" + (i_CurrentRating >= 5 ? "2" : "1") + ".png");
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "RateUserUpload", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id), new Param("Rating", Rating) }, i =>
            {
                try
                {
                    DataManager.DataAccess.GetObject<StringResult>(i);
                }
                catch (Exception Ex)
                {
                    DataManager.GenericFaultHandling(Ex);
                }
            });
        }

        /// <summary>
        /// Adds the live flags to the adjusted totals. For example, Likes 4 with Like 1 gives "5
        /// likes", and 1 gives "1 like". With a dislike caption "Dislike", Dislikes 1 plus Dislike
        /// 1 gives "2 dislikes".
        /// </summary>
        void UpdateLikeCountLabels()
        {
            int likes = s_SummaryData.Likes + l_LikeData.Like;
            int dislikes = s_SummaryData.Dislikes + l_LikeData.Dislike;
            lbl_LikeCount.Text = likes.ToString() + " like" + (likes == 1 ? "" : "s");
            lbl_DislikeCount.Text = dislikes.ToString() + " " + DataManager.Options.SocialLearningDislikeButtonText.ToLower() + (dislikes == 1 ? "" : "s");
        }

        /// <summary>
        /// Sends both flags together, so one call records either a like, a dislike or neither. The
        /// parent is marked as changed only after the result is read without error.
        /// </summary>
        void RecordLikeData()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "LikeUserUpload", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", u_ItemInfo.Id), new Param("Like", l_LikeData.Like), new Param("Dislike", l_LikeData.Dislike) }, i =>
            {
                try
                {
                    DataManager.DataAccess.GetObject<StringResult>(i);
                    sl_ParentPage.ChildContextChanged = true;
                }
                catch (Exception Ex)
                {
                    DataManager.GenericFaultHandling(Ex);
                }
            });
        }

        void ApproveUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                var i = DataManager.DataAccess.GetObject<StringResult>(result);
                RemoveItemReDrawPendingItems(u_ItemInfo);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Reads the string result and passes any error to the general fault handler.
        /// </summary>
        void MarkSocialViewedCompleted(IAsyncResult result)
        {
            try
            {
                var i = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Runs on the main thread because it changes the parent's lists and redraws them. The last
        /// pending entry with this Id is removed and the list redrawn. The page is popped only if
        /// it is still on the navigation stack, so no other page is popped.
        /// </summary>
        void RemoveItemReDrawPendingItems(UserUploads u_Item)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                sl_ParentPage.ChildContextChanged = true;
                sl_ParentPage.l_PendingItemsToDraw.Clear();
                var l_PrevItem = sl_ParentPage.l_PendingItems.LastOrDefault(l => l.Id == u_Item.Id);
                if (l_PrevItem != null)
                    sl_ParentPage.l_PendingItems.Remove(l_PrevItem);
                sl_ParentPage.DrawPendingList(true);
                if (Navigation.NavigationStack.Contains(this))
                {
                    Navigation.PopAsync();
                }
            });
        }

        void RejectUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                var i = DataManager.DataAccess.GetObject<StringResult>(result);
                RemoveItemReDrawPendingItems(u_ItemInfo);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Tap event that opens the profile page of the commenter so that users can view profiles of others.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            // The sender is always one of the commenter BoxViews that AddComment attached this
            // handler to.
            BoxView senderBoxView = (BoxView)sender;

            if (!b_Tapped)
            {
                b_Tapped = true;

                var multiUserId = 0;

                // A ClassId that does not parse leaves 0, and 0 or a negative id opens nothing.
                int.TryParse(((VisualElement)senderBoxView).ClassId, out multiUserId);

                if (multiUserId > 0)
                {
                    Navigation.PushAsync(new UserProfile(DataManager, multiUserId, false));
                }

                // The timer returns false, so it fires once and clears the debounce after one
                // second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    b_Tapped = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// The full target path is the gallery folder path joined with the file name; both parts
        /// are worked out again on each read.
        /// </summary>
        private string filePath
        {
            get
            {
                return System.IO.Path.Combine(fileDownloadFolder.Path, DownloadFileName());
            }
        }

        /// <summary>
        /// Removes spaces, turns backslashes into slashes and keeps the part after the last slash,
        /// then adds ".mp4". For example, "My Clip\Part 2" becomes "MyClip/Part2", then
        /// "Part2.mp4". With no slash, LastIndexOf gives -1 and the whole string is kept.
        /// </summary>
        private string DownloadFileName()
        {
            var name = u_ItemInfo.Title.Replace(" ", string.Empty).Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            return name + ".mp4";
        }

        private async void CheckFileExistsAndPromt(string fileName)
        {
            // Only Android asks for storage permission. A refusal shows an alert, frees the button
            // again and stops before any file check.
            if (Device.RuntimePlatform == Device.Android)
            {
                var permissionAccepted = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permissionAccepted != PermissionStatus.Granted)
                {
                    // Check if we should show permission rational
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
                    }
                    var permissionStatus = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (permissionStatus[Permission.Storage] != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Storage Access Denied", "Operation cannot continue", "OK");
                        g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
                        downloadButtonClicked = false;
                        return;
                    }
                }
            }
            var fileExists = await fileDownloadFolder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists;

            // download file
            if (fileExists)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // "Cancel" is passed as the accept button and "Overwrite" as the cancel
                    // button, so the call returns false when Overwrite is chosen. That is why
                    // false starts the download and true frees the button again.
                    var result = await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite");
                    if (!result)
                    {
                        DownloadRequested();
                    }
                    else
                    {
                        g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
                        downloadButtonClicked = false;
                    }
                });
            }
            else
            {
                DownloadRequested();
            }
        }

        /// <summary>
        /// The spinner takes the icon's place inside the download grid until the RUNNING status
        /// removes it. One manager is created and kept for the page's lifetime; removing the
        /// handler before adding it keeps repeated downloads from subscribing twice.
        /// </summary>
        private async void DownloadRequested()
        {
            DataManager.RecordActivity(34, "Social Learning - View Item - Download");
            Device.BeginInvokeOnMainThread(() =>
            {
                downloadButtonImage.IsVisible = false;
                g_DownloadButtonGrid.Children.Add(ai_Loading);
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
            });
            if (downloadManager == null)
            {
                downloadManager = new DownloadManager();
            }
            downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;
            downloadManager.IntializeDownload(s_AzureUrl.GetUrl(), DownloadFileName());
        }

        /// <summary>
        /// On completion this shows a platform-specific success notice, swaps in the finished icon
        /// and hides the progress label. Until the finished icon is set, the icon stays hidden so
        /// the percentage label shows through.
        /// </summary>
        private async void HandleDownloadCallback(object sender, DownloadEventArgs args)
        {
            if (args.Complete)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                }
                else
                {
                    await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                }
                downloadButtonImage.Source = DataManager.Options.FinishedDownloadIcon;
                downloadButtonImage.IsVisible = true;
                downloadButtonImage.IsEnabled = true;
                downloadProgressLabel.IsVisible = false;
            }
            // The comparison is by Source reference. Only the exact finished-icon object assigned
            // above keeps the icon visible.
            if (downloadButtonImage.Source != DataManager.Options.FinishedDownloadIcon)
            {
                downloadButtonImage.IsVisible = false;
            }
            downloadProgressLabel.Text = args.CurrentPercentage.ToString() + "%";
        }

        private async void HandleDownloadCallback(object sender, PropertyChangedEventArgs e)
        {
            // The sender is the file being downloaded. Status changes are handled in the first
            // switch and byte counts in the second, both marshalled to the main thread.
            var download = (IDownloadFile)sender;
            switch (e.PropertyName)
            {
                case "Status":
                    switch (((IDownloadFile)sender).Status)
                    {
                        // RUNNING removes the spinner from the download grid, which shows the
                        // progress label and the percentage.
                        case DownloadFileStatus.RUNNING:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                g_DownloadButtonGrid.Children.Remove(ai_Loading);
                                ai_Loading.IsVisible = false;
                                ai_Loading.IsRunning = false;
                            });
                            break;
                        case DownloadFileStatus.COMPLETED:

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                                });
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                downloadButtonImage.Source = DataManager.Options.FinishedDownloadIcon;
                                downloadButtonImage.IsVisible = true;
                                downloadButtonImage.IsEnabled = true;
                                downloadProgressLabel.IsVisible = false;
                            });
                            break;
                        // FAILED and CANCELED only show an alert through the app's main page. The
                        // icon stays hidden and downloadButtonClicked stays set.
                        case DownloadFileStatus.FAILED:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + download?.StatusDetails, "OK");
                            });
                            break;
                        case DownloadFileStatus.CANCELED:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");

                            });
                            break;
                    }
                    break;
            }
            switch (e.PropertyName)
            {
                case "TotalBytesWritten":
                case "TotalBytesExpected":
                    {
                        var expected = ((IDownloadFile)sender).TotalBytesExpected;
                        var written = ((IDownloadFile)sender).TotalBytesWritten;
                        // Progress is shown only once the expected size is known and above zero,
                        // which avoids dividing by zero before the server sends a length.
                        if (expected > 0)
                        {
                            var percentage = Math.Round(written / expected * 100);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                downloadProgressLabel.Text = percentage + "%";
                            });
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// A non-empty result counts as a successful delete. The comment chosen in the options
        /// sheet is then removed from the list, the field cleared and the list redrawn. An empty
        /// result leaves everything as it was and asks the user to try again.
        /// </summary>
        private void DeleteCommentCompleted(IAsyncResult ar)
        {
            try
            {
                var commentDeleted = DataManager.DataAccess.GetList<IdObj>(ar, true);
                if (commentDeleted.Count > 0)
                {
                    l_Comments.Remove(userComment);
                    userComment = null;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sl_ParentPage.ChildContextChanged = true;
                        ClearCommentsAndReAdd();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops!", "Something went wrong. Please try again", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}

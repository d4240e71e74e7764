/*
 * Builds a form for a title, article or caption, one picked image or video, a comments switch and
 * a recipient list, and turns a tap on Post into a chain of asynchronous service calls. For text,
 * Post calls CreateNews directly. For media, UploadNextChunk and UploadChunkCompleted call each
 * other until every chunk is sent, then CompleteUploadCompleted confirms the file and fetches its
 * URL, which becomes the article content in CreateNews. Each callback either moves the chain on or
 * calls PostFailed. The b_Posting flag stops a second Post while a chain runs; only PostFailed
 * clears it, and a successful post leaves the page instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controllers;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Writes a news article of the type picked in NewsCreate (Text, Image, Video or GIF).
    /// An image or video is uploaded to the "news" storage container and its URL is the article's content.
    /// The article is stored with UpdateNews (no Id: a new article, as DrawNews removes one with Active 0)
    /// with the users chosen as its recipients (none: everyone), then the news page is refreshed.
    /// </summary>
    public class NewsCreateItem : Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// The upload, completion and URL requests must all name the same container, or the URL
        /// lookup would not find the uploaded file.
        /// </summary>
        private const string NewsContainer = "news";

        DataManager DataManager;
        NewsPage np_ParentNewsPage;
        NewsCreate nc_CreatePage;
        /// <summary>
        /// Holds the mapped type, so "GIF" never appears here; every later check and the NewsType
        /// sent to UpdateNews use this value.
        /// </summary>
        string s_NewsType;

        /// <summary>
        /// An empty list means everyone: ShowRecipients shows "Everyone" and CreateNews then sends
        /// an empty id list. l_Filters is only handed back to the picker and is never sent with the
        /// article.
        /// </summary>
        List<Recipient> l_Recipients = new List<Recipient>();
        List<Recipient> l_Filters = new List<Recipient>();
        /// <summary>
        /// Stays null until media is picked; Post uses null both to reject a media post with
        /// nothing selected and to choose between posting directly and uploading.
        /// </summary>
        byte[] b_Media;
        string s_MediaExtension;
        /// <summary>
        /// Created anew by each Post; its byte list is consumed chunk by chunk, and its FileName
        /// and FileExtention make up UploadFileName.
        /// </summary>
        FileUpload fileUpload;
        bool b_Posting;

        Entry e_Title;
        Editor e_Content;
        Label lbl_Media;
        Label lbl_Recipients;
        Switch sw_AllowComments;

        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Resolved on first use and may be null, which is why every use checks it first.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());

        public NewsCreateItem(DataManager dataManager, NewsPage ParentNewsPage, NewsCreate CreatePage, string NewsType) : base(false)
        {
            DataManager = dataManager;
            np_ParentNewsPage = ParentNewsPage;
            nc_CreatePage = CreatePage;
            // A GIF is shown as an image
            s_NewsType = NewsType == "GIF" ? "Image" : NewsType;
            // Uses the unmapped NewsType, so a GIF page keeps the GIF title while the rest of the
            // page treats it as an image.
            Title = HelperMethods.GetTranslationText(NewsType, DataManager);

            if (DataManager.Options.BackgroundImage != null)
                BackgroundImageSource = DataManager.Options.BackgroundImage;

            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout Holder = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 15 };

            e_Title = new Entry
            {
                Placeholder = HelperMethods.GetTranslationText("Title", DataManager),
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                FontSize = DataManager.Options.LargeTextSize
            };
            Holder.Children.Add(e_Title);

            // For a Text article no media button or label is made and lbl_Media stays null; only
            // the media handler writes to it.
            if (s_NewsType != "Text")
            {
                var btn_Select = new BackgroundButton
                {
                    Text = HelperMethods.GetTranslationText(s_NewsType == "Video" ? "Select Video" : "Select Image", DataManager),
                    FontFamily = DataManager.Options.TextFamily,
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    TextColor = DataManager.Options.ButtonText,
                    FontSize = DataManager.Options.LargeTextSize,
                    BorderRadius = DataManager.Options.MainButtonBorders
                };
                btn_Select.Clicked += async (sender, e) =>
                {
                    // When the user cancels, media is null and the handler returns, so any earlier
                    // selection is kept.
                    var picked = s_NewsType == "Video" ? await MediaController.GetVideoFromUserAction() : await MediaController.GetPhotoFromUserAction();
                    if (picked.media == null)
                    {
                        return;
                    }

                    using (var memory = new MemoryStream())
                    {
                        // The whole file is copied into memory so it can be disposed now and
                        // uploaded later from b_Media alone.
                        picked.media.GetStream().CopyTo(memory);
                        b_Media = memory.ToArray();
                    }
                    // Passes the picked path and "mp4" for video or "jpg" otherwise to the
                    // FileExtention extension; the result becomes the uploaded file's extension.
                    s_MediaExtension = picked.media.Path.FileExtention(s_NewsType == "Video" ? "mp4" : "jpg");
                    lbl_Media.Text = Path.GetFileName(picked.media.Path);
                    picked.media.Dispose();
                };
                Holder.Children.Add(btn_Select);

                // Created after the handler is attached, which is fine because the handler reads
                // the field only when the button is clicked.
                lbl_Media = new Label
                {
                    Text = HelperMethods.GetTranslationText("Nothing selected", DataManager),
                    FontSize = DataManager.Options.PrimaryTextSize,
                    TextColor = DataManager.Options.DarkText
                };
                Holder.Children.Add(lbl_Media);
            }

            e_Content = new Editor
            {
                Placeholder = HelperMethods.GetTranslationText(s_NewsType == "Text" ? "Article" : "Caption", DataManager),
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                FontSize = DataManager.Options.LargeTextSize,
                HeightRequest = 150
            };
            Holder.Children.Add(e_Content);

            // Comments are on by default; CreateNews sends the switch as 1 or 0.
            sw_AllowComments = new Switch { IsToggled = true, HorizontalOptions = LayoutOptions.End };
            Holder.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = HelperMethods.GetTranslationText("Allow comments", DataManager),
                        FontSize = DataManager.Options.LargeTextSize,
                        TextColor = DataManager.Options.DarkText,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    },
                    sw_AllowComments
                }
            });

            lbl_Recipients = new Label
            {
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            // Must run after lbl_Recipients is created; with the empty starting list it shows
            // "Everyone".
            ShowRecipients();

            var btn_Recipients = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Select Recipients", DataManager),
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize,
                BorderRadius = DataManager.Options.MainButtonBorders
            };
            btn_Recipients.Clicked += async (sender, e) =>
            {
                // The picker gets the current lists so it can show the existing choice, and
                // reports back through AddRecipients or ClearRecipients.
                await Navigation.PushAsync(new CustomSelectionPicker(DataManager, this, l_Recipients, l_Filters));
            };
            Holder.Children.Add(btn_Recipients);
            Holder.Children.Add(lbl_Recipients);

            var btn_Post = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Post", DataManager),
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            };
            btn_Post.Clicked += (sender, e) => Post();
            Holder.Children.Add(btn_Post);

            Content = new ScrollView { Content = Holder, Padding = 0 };
        }

        /// <summary>
        /// Called by CustomSelectionPicker with the chosen users and the divisions, sites and positions they were chosen from
        /// </summary>
        internal void AddRecipients(List<Recipient> Recipients, List<Recipient> Filters)
        {
            // Replaces both lists outright rather than merging, so a new choice discards the old
            // one.
            l_Recipients = Recipients;
            l_Filters = Filters;
            ShowRecipients();
        }

        /// <summary>
        /// Called by CustomSelectionPicker when the user backs out without choosing anyone
        /// </summary>
        internal void ClearRecipients()
        {
            l_Recipients = new List<Recipient>();
            l_Filters = new List<Recipient>();
            ShowRecipients();
        }

        void ShowRecipients()
        {
            // For example, two recipients described "A" and "B" show as "A, B".
            lbl_Recipients.Text = l_Recipients.Count == 0
                ? HelperMethods.GetTranslationText("Everyone", DataManager)
                : string.Join(", ", l_Recipients.Select(r => r.Description));
        }

        void Post()
        {
            // Ignores repeated taps while a post is in flight, which would otherwise start a
            // second upload of the same file.
            if (b_Posting)
                return;

            // Checks run in order: title, then the article for Text, then the media for other
            // types. Each shows a notice and returns before b_Posting is set, so the user can
            // correct and retry.
            if (string.IsNullOrWhiteSpace(e_Title.Text))
            {
                DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Please enter a title", DataManager), "OK");
                return;
            }
            if (s_NewsType == "Text" && string.IsNullOrWhiteSpace(e_Content.Text))
            {
                DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Please enter the article", DataManager), "OK");
                return;
            }
            if (s_NewsType != "Text" && b_Media == null)
            {
                DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText(s_NewsType == "Video" ? "Please select a video" : "Please select an image", DataManager), "OK");
                return;
            }

            b_Posting = true;
            // Shows the overlay only if it is not already showing, and changes its text only in
            // that case.
            if (OverlayController != null && !OverlayController.IsOverlayVisible())
            {
                OverlayController.ChangeOverlayText(HelperMethods.GetTranslationText("Posting", DataManager) + "...");
                OverlayController.ShowOverlay();
            }

            if (b_Media == null)
            {
                // For Text the article is the content and the caption is empty; validation has
                // already ensured the text is not blank.
                CreateNews(e_Content.Text.EncodeNonAsciiCharacters(), "");
            }
            else
            {
                // ToList gives the upload its own list, so removing sent chunks leaves b_Media
                // intact.
                fileUpload = new FileUpload { FileExtention = s_MediaExtension, BytesToUpload = b_Media.ToList() };
                UploadNextChunk();
            }
        }

        /// <summary>
        /// Every chunk, the completion call and the URL request must use this same name to refer to
        /// one file.
        /// </summary>
        string UploadFileName => fileUpload.FileName + "." + fileUpload.FileExtention;

        void UploadNextChunk()
        {
            // An empty list means every chunk has been sent; a zero-byte file goes straight to
            // completion with no chunks.
            if (fileUpload.BytesToUpload.Count == 0)
            {
                DataManager.DataAccess.GetData("CompleteUploadToAzureStorage", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("FileName", UploadFileName),
                    new Param("Container", NewsContainer)
                }, CompleteUploadCompleted);
                return;
            }

            // Takes up to ChunkSize bytes. If ChunkSize were 1000, a 2500-byte file would go as
            // 1000, 1000 and 500 bytes over three calls.
            var bytes = fileUpload.BytesToUpload.Take(fileUpload.ChunkSize).ToArray();
            // Removing exactly bytes.Length lets the last, shorter chunk empty the list, which
            // ends the loop on the next call.
            fileUpload.BytesToUpload.RemoveRange(0, bytes.Length);
            // Incremented before the call, so each chunk carries a number one higher than the
            // previous one.
            fileUpload.CurrentChunk++;
            DataManager.DataAccess.GetData("UploadChunkToAzureStorage", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("FileName", UploadFileName),
                new Param("Container", NewsContainer),
                new Param("ChunkNo", fileUpload.CurrentChunk),
                new Param("BytesBase64String", Convert.ToBase64String(bytes))
            }, UploadChunkCompleted);
        }

        void UploadChunkCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);
                // Any value other than "Success" stops the upload, and the server's text, if there
                // is any, becomes the failure message.
                if (sr == null || sr.Value != "Success")
                {
                    PostFailed(sr?.Value);
                    return;
                }
                // The next chunk is sent only after this one succeeds, so chunks go one at a time
                // and in order.
                UploadNextChunk();
            }
            catch (Exception ex)
            {
                PostFailed(null);
                DataManager.GenericFaultHandling(ex);
            }
        }

        void CompleteUploadCompleted(IAsyncResult result)
        {
            try
            {
                var stored = DataManager.DataAccess.GetObject<Newtonsoft.Json.Linq.JObject>(result);
                // The response must contain a FileName entry, but its value is not used; the URL
                // request still uses UploadFileName.
                if (stored == null || stored["FileName"] == null)
                {
                    PostFailed(null);
                    return;
                }
            }
            catch (Exception ex)
            {
                PostFailed(null);
                DataManager.GenericFaultHandling(ex);
                // This return is needed because the URL request below sits outside the try block.
                return;
            }
            DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("ContainerName", NewsContainer),
                new Param("FileName", UploadFileName)
            }, ar =>
            {
                try
                {
                    var url = DataManager.DataAccess.GetObject<StringResult>(ar);
                    if (url == null || string.IsNullOrWhiteSpace(url.Value))
                    {
                        PostFailed(null);
                        return;
                    }
                    // The stored file's URL becomes the content and the typed text becomes the
                    // caption, the reverse of the Text case; a blank editor gives an empty
                    // caption.
                    CreateNews(url.Value, (e_Content.Text ?? "").EncodeNonAsciiCharacters());
                }
                catch (Exception ex)
                {
                    PostFailed(null);
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        void CreateNews(string NewsContent, string Caption)
        {
            // A null Id with Active 1 stores the article as a new, visible item.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateNews", new List<Param>
            {
                new Param("Id", null),
                new Param("NewsTitle", e_Title.Text.EncodeNonAsciiCharacters()),
                new Param("NewsType", s_NewsType),
                new Param("NewsContent", NewsContent),
                new Param("Caption", Caption),
                new Param("Active", 1),
                new Param("AllowComments", sw_AllowComments.IsToggled ? 1 : 0),
                new Param("MultiUserIds", "idlist", l_Recipients.Select(s => (object)s.Id).ToArray(), "Input")
            }, CreateNewsCompleted);
        }

        void CreateNewsCompleted(IAsyncResult result)
        {
            try
            {
                var ids = DataManager.DataAccess.GetList<NewIdObj>(result);
                // Success requires a first row with a positive NewId; an empty or missing result
                // counts as a failure.
                if (ids == null || ids.Count == 0 || ids[0].NewId <= 0)
                {
                    PostFailed(null);
                    return;
                }

                DataManager.RecordActivity(EventHub.ButtonClickId, "Add News - " + s_NewsType + " Posted - NewsId:" + ids[0].NewId);

                // The overlay, alert and navigation are updated on the main thread because this
                // code runs in a service callback.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                    await DisplayAlert(HelperMethods.GetTranslationText("Success", DataManager), HelperMethods.GetTranslationText("Article posted", DataManager), "OK");
                    // Refreshes the news list before leaving, then pops this page and asks
                    // NewsCreate to pop itself, returning to the news page; b_Posting stays set
                    // because the page is closing.
                    np_ParentNewsPage.drawNews.RefreshNews();
                    await Navigation.PopAsync();
                    nc_CreatePage.Pop();
                });
            }
            catch (Exception ex)
            {
                PostFailed(null);
                DataManager.GenericFaultHandling(ex);
            }
        }

        void PostFailed(string reason)
        {
            // b_Posting is reset on the main thread together with the UI, so Post can be tapped
            // again once the alert shows.
            Device.BeginInvokeOnMainThread(() =>
            {
                b_Posting = false;
                if (OverlayController != null && OverlayController.IsOverlayVisible())
                {
                    OverlayController.HideOverlay();
                }
                // A null reason, as in every failure apart from a chunk reply, shows the generic
                // translated message.
                DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), reason ?? HelperMethods.GetTranslationText("The article could not be posted", DataManager), "OK");
            });
        }
    }
}

/*
 * Shows the resources attached to an authorisation, or a list of evidence links, and opens
 * whichever item is tapped. In resource mode the constructor collects resource ids from
 * DataManager.l_MultiAuthResourceConfig and fetches them one at a time: GetResourcesCompleted
 * requests each next id until the expected count is reached, then calls DrawResources. In evidence
 * mode the supplied links are drawn directly. A tap stores the item in r_ClickedResource or
 * gl_Clicked, because the server's storage-URL reply arrives later in GetAzureStorageUrlCompleted,
 * which uses EvidenceType to route to OpenItem or OpenBookshelfItem. OpenBookshelfItem also
 * records the view and redraws the list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page listing resources or evidence. It relies on DataManager for the session, display
    /// options, the data-access calls and the shared list of viewed resource ids.
    /// </summary>
    public class AuthorisationsResources : MenuContainerPage
    {
        private DataManager DataManager;

        /// <summary>
        /// Supplies the AuthorisationId that picks which resource config rows belong on this page.
        /// </summary>
        private Bravatec.Xamarin.Forms.AuthorisationsAssign_View aav;
        private Bravatec.Xamarin.Forms.StackLayoutExtended sl_Resources;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Set by a tap in DrawResources and read after the asynchronous round trip by
        /// GetAzureStorageUrlCompleted and OpenBookshelfItem. A second tap before the reply arrives
        /// replaces it, so the reply opens the later item.
        /// </summary>
        private Bravatec.Xamarin.Forms.Resources r_ClickedResource;
        /// <summary>
        /// Evidence counterpart of r_ClickedResource. It is set by a tap in DrawEvidence and read
        /// in GetAzureStorageUrlCompleted.
        /// </summary>
        private Bravatec.Xamarin.Forms.GenericLink gl_Clicked;
        /// <summary>
        /// Number of resources expected. GetResourcesCompleted lowers it whenever a lookup does not
        /// return exactly one row, so the fetch loop still ends.
        /// </summary>
        private int i_Count;
        /// <summary>
        /// Chooses which of gl_Clicked and r_ClickedResource GetAzureStorageUrlCompleted reads.
        /// </summary>
        private bool EvidenceType;

        private List<Bravatec.Xamarin.Forms.Resources> l_ResourcesConfig = new List<Bravatec.Xamarin.Forms.Resources>();
        /// <summary>
        /// Ids still waiting to be fetched. Each GetResourceById request uses the first element,
        /// and each reply removes one id.
        /// </summary>
        private List<int> l_ResourceIds = new List<int>();
        /// <summary>
        /// Filled by IntentHandler with downloaded files, including files whose download failed.
        /// </summary>
        private List<IFile> _filesToRemoveOnAppearing = new List<IFile>();

        public AuthorisationsResources(DataManager dataManager, Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_View, List<Bravatec.Xamarin.Forms.GenericLink> links = null, bool Evidence = false)
            : base(false)
        {
            DataManager = dataManager;
            aav = aa_View;
            EvidenceType = Evidence;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            Title = "Resources";

            // Back button and navigation bar visibility both follow DataManager.Options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Row 0 sizes to the optional prompt. Row 1 takes the remaining height and holds both
            // the loading indicator and the list.
            var grid_Main = new Grid
            {
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            //// if multiuser is on, show prompt UI to resources.
            if (DataManager.MultiUser != null)
            {
                // The prompt appears only when a multi-user is set. It is added without a row
                // index, so it lands in row 0.
                var grid_Click = new Grid
                {
                    Padding = new Thickness(0,10,0,10),
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength (1, GridUnitType.Auto)}
                    }
                };

                var label_Click = new Label { Text = Evidence ? "Tap to show evidence" : "Click to open resources", FontSize = 16, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

                grid_Click.Children.Add(label_Click);
                grid_Main.Children.Add(grid_Click);
            }

            // Each matching row's Value must be an integer string, because int.Parse throws on
            // anything else. Example: two rows under this authorisation with Values "12" and "7"
            // give l_ResourceIds [12, 7] and i_Count 2.
            l_ResourceIds = DataManager.l_MultiAuthResourceConfig.Where(w => w.Parent_Id == aav.AuthorisationId).Select(s => int.Parse(s.Value)).ToList();
            i_Count = l_ResourceIds.Count();

            if (!Evidence)
            {
                // Only the first id is requested here. GetResourcesCompleted issues the request
                // for every later id, so requests run one after another rather than in parallel.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetResourceById",
                            new List<Bravatec.Xamarin.Forms.Param>{
                                new Bravatec.Xamarin.Forms.Param("ResourceId", l_ResourceIds.First())
                            },
                            GetResourcesCompleted);
            }
            else
            {
                // Evidence needs no server fetch. DrawEvidence queues its work to the main thread
                // and uses sl_Resources and ai_Loading, which are only assigned further down in
                // this constructor.
                DrawEvidence(links);
            }

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            var grid_LandingPoint = new Grid
            {
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                },
                RowSpacing = 0
            };

            #region Resources Stack

            // Every row built by DrawResources or DrawEvidence goes into this stack. Both methods
            // clear it first, so redrawing replaces the rows instead of appending to them.
            sl_Resources = new Bravatec.Xamarin.Forms.StackLayoutExtended { Orientation = StackOrientation.Vertical, Spacing = 3 };

            var sv_Resources = new AppraisalScroller
            {
                Content = sl_Resources,
                Padding = new Thickness(0, 1)
            };

            grid_LandingPoint.Children.Add(sv_Resources, 0, 2);

            #endregion

            // Visible and spinning from the start. DrawResources or DrawEvidence hides it once the
            // rows exist.
            ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            grid_Main.Children.Add(ai_Loading, 0, 1);

            // Shares row 1 with the indicator. It is added after the indicator, so it sits above
            // it in the same cell.
            grid_Main.Children.Add(grid_LandingPoint, 0, 1);

            Content = grid_Main;
        }

        /// <summary>
        /// Handles each GetResourceById reply, keeps the match and then either requests the next id
        /// or draws the list. Trace with ids [12, 7] and i_Count 2: the reply for 12 has one row,
        /// so the config count is 1 and ids becomes [7]; 1 &lt; 2, so 7 is requested. If that reply
        /// is empty, ids becomes [] and i_Count becomes 1; 1 &lt; 1 is false, so the list is drawn
        /// with one entry.
        /// </summary>
        private void GetResourcesCompleted(IAsyncResult result)
        {
            try
            {
                var Resources = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result);

                if (Resources.Count == 1)
                {
                    // Copies the listed fields into a new Resources instance that is kept for
                    // drawing and ordering.
                    l_ResourcesConfig.Add(new Bravatec.Xamarin.Forms.Resources {
                        Active = Resources[0].Active,
                        AmendDate = Resources[0].AmendDate,
                        MultiId = Resources[0].MultiId,
                        ResourceType = Resources[0].ResourceType,
                        FileName = Resources[0].FileName,
                        DefaultMedia = Resources[0].DefaultMedia,
                        ThumbnailResourceId = Resources[0].ThumbnailResourceId,
                        Description = Resources[0].Description,
                        Category = Resources[0].Category,
                        ResourceCategoryId = Resources[0].ResourceCategoryId,
                        DisplayOrder = Resources[0].DisplayOrder,
                        ReviewMonths = Resources[0].ReviewMonths,
                        ResourceId = Resources[0].ResourceId
                    });

                    // Removes the returned ResourceId by value, taking the first occurrence. With
                    // duplicate config ids such as [5, 5], both fetches return resource 5 and the
                    // list gets two entries.
                    l_ResourceIds.Remove(Convert.ToInt32(Resources[0].ResourceId));
                }
                else
                {
                    // Zero or several rows: the requested id is dropped and the expected count
                    // lowered, so this id no longer holds the loop open.
                    l_ResourceIds.RemoveAt(0);
                    i_Count--;
                }

                if (l_ResourcesConfig.Count < i_Count)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetResourceById",
                            new List<Bravatec.Xamarin.Forms.Param>{
                                    new Bravatec.Xamarin.Forms.Param("ResourceId", l_ResourceIds.First())
                            },
                            GetResourcesCompleted);
                }
                else
                {
                    // All expected resources are collected, so the list is drawn.
                    DrawResources(l_ResourcesConfig);
                }
            }
            catch (Exception e)
            {
                // A failure here stops the chain, so the list is not drawn and the indicator keeps
                // spinning.
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Rebuilds every resource row on the main thread. It runs once loading finishes and again
        /// from OpenBookshelfItem, so a just-opened item shows its viewed state.
        /// </summary>
        private void DrawResources(List<Bravatec.Xamarin.Forms.Resources> l_List)
        {
            Device.BeginInvokeOnMainThread(() => {
                sl_Resources.Children.Clear();

                // Rows are ordered by ResourceId, not by the order of the config rows.
                foreach (var r in l_List.OrderBy(o=> o.ResourceId))
                {
                    // A resource counts as viewed when its id appears in
                    // DataManager.l_ResourceIdsViewed, which OpenBookshelfItem also adds to.
                    var viewed = DataManager.l_ResourceIdsViewed.Where(c => c.ResourceId == r.ResourceId).Count() > 0;

                    // Viewed rows are white with dark text and the suffix " (Viewed)". Unviewed
                    // rows use the Primary colour with white text.
                    var grid_Content = new Grid
                    {
                        RowDefinitions = {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                        },
                        Padding = 15,
                        BackgroundColor = viewed ? Color.White : DataManager.Options.Primary
                    };

                    var label_Section = new Label { Text = r.Description, FontSize = 14, TextColor = viewed ? DataManager.Options.DarkText : Color.White, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None };

                    if (viewed) { label_Section.Text += " (Viewed)"; }

                    grid_Content.Children.Add(label_Section);

                    grid_Content.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(x =>
                        {
                            // Stored so the asynchronous reply and OpenBookshelfItem know which
                            // resource was tapped.
                            r_ClickedResource = r;

                            if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
                            {
                                OpenBookshelfItem(Convert.ToInt32(r.ResourceId), r.FileName, r.Description);
                            }
                            else
                            {
                                // The blob name is the resource id, an underscore and the file
                                // name. Id 12 with "guide.pdf" becomes "12_guide.pdf" in the
                                // "resources" container.
                                DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                                                new List<Bravatec.Xamarin.Forms.Param>{
                                new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                new Bravatec.Xamarin.Forms.Param("ContainerName", "resources"),
                                new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(r.ResourceId) + "_" + r.FileName)
                                                                },
                                                                GetAzureStorageUrlCompleted);
                            }
                        })
                    });

                    sl_Resources.Children.Add(grid_Content);
                }

                // Runs after the loop, so the indicator stays up until every row has been added.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Builds the evidence rows, newest first by Create_Id. All rows are white because evidence
        /// has no viewed tracking.
        /// </summary>
        private void DrawEvidence(List<Bravatec.Xamarin.Forms.GenericLink> l_List)
        {
            Device.BeginInvokeOnMainThread(() => {
                sl_Resources.Children.Clear();

                foreach (var r in l_List.OrderByDescending(o => o.Create_Id))
                {
                    var grid_Content = new Grid
                    {
                        RowDefinitions = {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                        },
                        Padding = 15,
                        BackgroundColor = Color.White
                    };

                    var label_Section = new Label { Text = r.Link_Description, FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None };

                    grid_Content.Children.Add(label_Section);

                    grid_Content.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(x =>
                        {
                            // Stored for GetAzureStorageUrlCompleted, which opens it through
                            // OpenItem.
                            gl_Clicked = r;

                            // Evidence lives in the "documents" container. The blob name is
                            // Link_Id, an underscore and Link_Description, so 40 with "scan.jpg"
                            // becomes "40_scan.jpg".
                            DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                                            new List<Bravatec.Xamarin.Forms.Param>{
                                new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                new Bravatec.Xamarin.Forms.Param("ContainerName", "documents"),
                                new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(r.Link_Id) + "_" + r.Link_Description)
                                                            },
                                                            GetAzureStorageUrlCompleted);

                        })
                    });

                    sl_Resources.Children.Add(grid_Content);
                }

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Reads the URL from the StringResult Value. EvidenceType decides whether the last tapped
        /// link or the last tapped resource receives it.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                var Url = DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;

                if (EvidenceType)
                {
                    OpenItem(Convert.ToInt32(gl_Clicked.Link_Id), Url, gl_Clicked.Link_Description);
                }
                else
                {
                    OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), Url, r_ClickedResource.Description);
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Records the view on the server and locally, opens the resource according to its type and
        /// platform, and then redraws the list. ResourceType is read from r_ClickedResource rather
        /// than a parameter, so the caller must set that field before calling.
        /// </summary>
        private void OpenBookshelfItem(int ResourceId, string Url, string Description)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkResourceViewed", new List<Bravatec.Xamarin.Forms.Param> { new Bravatec.Xamarin.Forms.Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Bravatec.Xamarin.Forms.Param("ResourceId", ResourceId) }, DataManager.MarkResourceViewedCompleted);

            // Tells the rest of the app that the appraisal assignment list must be refreshed.
            DataManager.b_RefreshAppraisalAssignList = true;

            // Adds the id locally only when it is absent. The redraw at the end then shows
            // "(Viewed)" without waiting for the server reply, and repeated taps create no
            // duplicates.
            var c_Count = DataManager.l_ResourceIdsViewed.Where(c => c.ResourceId == ResourceId).Count();
            if (c_Count == 0) { DataManager.l_ResourceIdsViewed.Add(new Bravatec.Xamarin.Forms.GetMultiUserResourcesViewedResult { ResourceId = ResourceId }); }

            if (r_ClickedResource.ResourceType == "Image")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Images are shown in an HTML page that scales the picture to full width. The
                    // page is pushed first and its content is assigned afterwards.
                    var cp = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };

                    var wv = new Bravatec.Xamarin.Forms.CustomWKWebView { BackgroundColor = DataManager.Options.PageBackground };

                    Navigation.PushAsync(cp);

                    var html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url) + "\" /></div></body></html>";

                    wv.Source = new HtmlWebViewSource { Html = html };

                    cp.Content = wv;
                });
            }
            else if (Device.RuntimePlatform == Device.Android && r_ClickedResource.ResourceType != "Video")
            {
                // Android, not image or video: PDFs take a separate path, and every other file
                // type goes to the system URI handler.
                if (Url.GetFileType() == FileType.Pdf)
                {
                    // If no IDevice implementation is registered, the URL is handed to the system
                    // instead.
                    var d = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>();

                    if (d != null)
                    {
                        // When OldAPILevel is true, storage permission must already be granted
                        // before IntentDocument downloads the file and reports back through
                        // IntentHandler.
                        if (d.OldAPILevel())
                        {
                            // This catch covers only exceptions raised while posting the work.
                            // Exceptions inside the async lambda happen later and are not caught
                            // by it.
                            try
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                                    if (status != PermissionStatus.Granted)
                                    {
                                        // An alert is shown only when permission is not granted.
                                        // No permission request is made here.
                                        await this.DisplayAlert("Allow Access", "Go to Settings and allow access to Storage permission in order to download files", "OK");
                                    }
                                    else
                                    {
                                        DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>().IntentDocument(ResourceId, Url, IntentHandler, r_ClickedResource.ResourceType);
                                    }
                                });
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Non-ASCII characters are encoded and spaces become %20, so "my
                            // file.pdf" becomes "my%20file.pdf" before the link opens in a new
                            // page.
                            Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(Bravatec.Xamarin.Forms.StringExtentions.EncodeNonAsciiCharacters(Url).Replace(" ", "%20"));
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
            }
            else
            {
                // Reached by video on Android and by every non-image resource on other platforms.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cp = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };

                    // iOS and Android show the URL in a WebView. Other platforms hand the URL and
                    // resource type to DownloadPDFFile and push a page holding only a spinner.
                    if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                    {
                        var wv = new WebView { BackgroundColor = DataManager.Options.PageBackground };
                        cp.Content = wv;

                        Navigation.PushAsync(cp);

                        wv.Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
                    }
                    else
                    {
                        var url = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);

                        DependencyService.Get<Bravatec.Xamarin.Forms.DownloadPDFFile>().RunThis(url, r_ClickedResource.ResourceType);

                        cp.Content = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsEnabled = true, IsRunning = true };

                        Navigation.PushAsync(cp);
                    }
                });
            }

            // The redraw starts right after opening, not after the server confirms, using the
            // local viewed list updated above.
            DrawResources(l_ResourcesConfig);
        }

        /// <summary>
        /// Ignores null events and events that are neither complete nor failed. A failed file is
        /// deleted without awaiting the deletion, yet it is still added to the list, as is a
        /// completed file.
        /// </summary>
        private void IntentHandler(Bravatec.Xamarin.Forms.DownloadEventArgs downloadArgs)
        {
            if (downloadArgs == null || (!downloadArgs.Complete && downloadArgs.Exception == null))
                return;

            if (downloadArgs.Exception != null)
                downloadArgs.File.DeleteAsync();

            _filesToRemoveOnAppearing.Add(downloadArgs.File);
        }

        /// <summary>
        /// Picks the viewer from the extension at the end of Description, ignoring case. "scan.JPG"
        /// opens as an image page; on Android "clip.mp4" opens in a WebView and "report.pdf" goes
        /// to the system handler; a null Description matches no extension.
        /// </summary>
        private void OpenItem(int DocumentId, string Url, string Description)
        {
            if (new string[] { ".png", ".jpg" }.Any(e => Description != null && Description.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cp = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };

                    var wv = new Bravatec.Xamarin.Forms.CustomWKWebView { BackgroundColor = DataManager.Options.PageBackground };

                    Navigation.PushAsync(cp);

                    var html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url) + "\" /></div></body></html>";

                    wv.Source = new HtmlWebViewSource { Html = html };

                    cp.Content = wv;
                });
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android anything that is not .mov, .wmv or .mp4 is opened externally, and
                    // the method returns early so no page is pushed.
                    if (!new string[] { ".mov", ".wmv", ".mp4" }.Any(e => Description != null && Description.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                    {
                        Device.OpenUri(new Uri(Url));
                        return;
                    }
                }

                // Video on Android and every non-image item elsewhere open in a WebView on a new
                // page. The source is set after the page is pushed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cp = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };

                    var wv = new WebView { BackgroundColor = DataManager.Options.PageBackground };

                    cp.Content = wv;

                    Navigation.PushAsync(cp);

                    wv.Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
                });
            }
        }
    }
}

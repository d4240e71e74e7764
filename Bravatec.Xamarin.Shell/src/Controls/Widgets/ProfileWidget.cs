/*
 * Builds a profile card as a Grid. The card shows the user's photo, position, company and start
 * date, a ring chart of job results with a percent-complete label, and a tappable "Manage account"
 * row. The constructor only records the tablet check and starts a chain of asynchronous data
 * calls: stats summary, then site, then position, then profile picture id, and then the storage
 * URL when an id is found. Every branch of that chain ends by running DrawStatsFrame on the main
 * thread. DrawStatsFrame rebuilds the whole grid from the fields the chain filled, and fills
 * l_currentSummaryStatus, which the canvas paint handler reads to draw the arcs. Until the chain
 * finishes, the grid has no children.
 */
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using FFImageLoading.Forms;
using Plugin.DeviceInfo;

using SkiaSharp;

namespace Bravatec.Xamarin.Shell.Controls.Widgets
{
    public class ProfileWidget : Grid
    {
        /// <summary>
        /// Supplies colours and fonts through Options, the session id, the current MultiUser and
        /// the data access calls used throughout.
        /// </summary>
        private DataManager dataManager;
        /// <summary>
        /// Decided once at construction. When MainPage is null, the lifted comparison null &gt; 500
        /// is false, so the phone layout is used.
        /// </summary>
        private bool b_TabletView;
        /// <summary>
        /// Stays empty unless the storage URL call returns a non-blank value. Empty makes the photo
        /// fall back to the embedded placeholder.
        /// </summary>
        private string ProfilePhotoUri;
        /// <summary>
        /// Null when GetSiteMulti returns no rows, in which case the company label shows empty
        /// text.
        /// </summary>
        private SiteInformation si_Site;
        /// <summary>
        /// Null when GetPosition returns no rows, in which case the description label shows empty
        /// text.
        /// </summary>
        private Position po_Position;
        /// <summary>
        /// Starts as a fresh instance so DrawStatsFrame still has counts to read when the stats
        /// call returns no rows.
        /// </summary>
        private MIRIVONextGenStatsSummary mirivo_StatsSummary;
        /// <summary>
        /// Filled in legend order (Passed, Failed, In Progress, Not Started), which is also the
        /// order the arcs are drawn clockwise from the top.
        /// </summary>
        List<Status> l_currentSummaryStatus;

        public ProfileWidget(DataManager dm)
        {
            ProfilePhotoUri = "";
            mirivo_StatsSummary = new MIRIVONextGenStatsSummary();
            l_currentSummaryStatus = new List<Status>();


            this.dataManager = dm;
            this.b_TabletView = global::Xamarin.Forms.Application.Current.MainPage?.Width > 500;

            // Only starts the request chain; the grid gets its rows and children later, in
            // DrawStatsFrame.
            GetStatsSummary();
        }


        private void DrawStatsFrame()
        {
            if (this != null)
            {
                // Clearing children and definitions first lets the whole layout be rebuilt from
                // scratch rather than appended to an existing one.
                this.Children.Clear();
                this.RowDefinitions.Clear();
                this.ColumnDefinitions.Clear();

                // A 30-pixel header, with the rest split 3:3:1 between profile info, graph and
                // account. For example, 730 pixels of height leaves 700, giving 300, 300 and 100.
                this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Side gutters are 10 pixels on phones and collapse to 0 on tablets; all content
                // sits in column 1.
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView ? 0 : 10, GridUnitType.Absolute) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView ? 0 : 10, GridUnitType.Absolute) });

              
                this.Children.Add(new Label { Text = "Progress", TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 18, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(10,0)}, 1, 0);

                #region 1st row
                // Underlines the header across all three columns (columns 0 to 3, row 0 to 1).
                this.Children.Add(new BoxView { Color = dataManager.Options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 3, 0, 1);
                Grid profileInfoGrid = new Grid();

                profileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                profileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // A blank ProfilePhotoUri selects the embedded placeholder image instead.
                profileInfoGrid.Children.Add(new Bravatec.Xamarin.Forms.ImageCircle()
                {
                    Source = !string.IsNullOrWhiteSpace(ProfilePhotoUri) ? ProfilePhotoUri : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    BorderColor = Color.White,
                    BorderWidth = 2,
                    WidthRequest = 130,
                    HeightRequest = 130,
                    DownsampleToViewSize = true
                }, 0, 0);
                profileInfoGrid.Children.Add(new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center, Children =
                    {
                        new Label() { Text = po_Position?.Description ?? "", FontFamily = dataManager.Options.TextFamilyBold, TextColor = Color.Black },
                        new Label() { Text = si_Site?.CompanyName ?? "", FontFamily = dataManager.Options.TextFamily, TextColor = Color.Black },
                        new Label() { Text = "Started " + (((MultiUser)dataManager.MultiUser).CreateDate?.ToString("dd MMM yyyy") ?? "Unknown"), FontFamily = dataManager.Options.TextFamily, TextColor = Color.Black }
                    }
                }, 1, 0);
                // Divider spans both columns at the bottom of the profile block.
                profileInfoGrid.Children.Add(new BoxView { Color = dataManager.Options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 2, 0, 1);

                this.Children.Add(profileInfoGrid, 1, 1);
                #endregion

                #region 2nd row
                Grid GraphGrid = new Grid();

                GraphGrid.ColumnDefinitions.Add(new ColumnDefinition());
                GraphGrid.ColumnDefinitions.Add(new ColumnDefinition());

                StackLayout legendLayout = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center
                };

                // These label strings are also the case keys in the switch below, so renaming a
                // label needs the matching case changed too.
                List<KeyValuePair<string, Color>> kvp_JobCriteria = new List<KeyValuePair<string, Color>>();
                kvp_JobCriteria.Add(new KeyValuePair<string, Color>("Passed", Color.FromHex("#45C7B3")));
                kvp_JobCriteria.Add(new KeyValuePair<string, Color>("Failed", Color.FromHex("#FE5C6A")));
                kvp_JobCriteria.Add(new KeyValuePair<string, Color>("In Progress", Color.FromHex("#9F85F5")));
                kvp_JobCriteria.Add(new KeyValuePair<string, Color>("Not Started", Color.FromHex("#F0F0F0")));

                // The sum of the four counts is the shared denominator for every Status.Total and
                // for the percent-complete figure.
                int i_total = mirivo_StatsSummary.NoPassed + mirivo_StatsSummary.Failed + mirivo_StatsSummary.PartComplete + mirivo_StatsSummary.NotStarted;

                foreach (var kvp in kvp_JobCriteria)
                {
                    // Serves as a 10 by 10 coloured dot in the legend.
                    Button locationColorPoint = new Button()
                    {
                        HeightRequest = 10,
                        WidthRequest = 10,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        BackgroundColor = kvp.Value
                    };
                    legendLayout.Children.Add(new StackLayout()
                    {
                        Children = {
                            locationColorPoint,
                            new FontLabel() { Text = kvp.Key, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyLight, FontSize = 13}
                        },
                        Margin = new Thickness(10, 0, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center
                    });

                    Status newStatus = new Status() { Title = kvp.Key, Hex = kvp.Value, Total = i_total };
                    // Maps each label to its count. A label with no matching case keeps Value at
                    // its default.
                    switch (kvp.Key)
                    {
                        case "Passed":
                            newStatus.Value = mirivo_StatsSummary.NoPassed;
                            break;
                        case "Failed":
                            newStatus.Value = mirivo_StatsSummary.Failed;
                            break;
                        case "In Progress":
                            newStatus.Value = mirivo_StatsSummary.PartComplete;
                            break;
                        case "Not Started":
                            newStatus.Value = mirivo_StatsSummary.NotStarted;
                            break;
                    }

                    l_currentSummaryStatus.Add(newStatus);
                }
                GraphGrid.Children.Add(legendLayout, 1, 0);

                var canvasView = new SKCanvasView();
                canvasView.HeightRequest = 100f;
                canvasView.WidthRequest = 100f;

                // The handler reads l_currentSummaryStatus, which this loop has already completed
                // before the view is laid out.
                canvasView.PaintSurface += CanvasView_PaintSurface;
                canvasView.IgnorePixelScaling = false;

                GraphGrid.Children.Add(canvasView);

                // Computed before the guard. With i_total 0 the division gives NaN, and
                // Convert.ToInt32 would throw on NaN, so the guard keeps the result at 0.
                // Otherwise Convert.ToInt32 rounds half to even: 1 passed of 8 gives 12.5, which
                // becomes 12.
                float i = ((float)mirivo_StatsSummary.NoPassed * (float)100) / (float)i_total;
                int iCompletePercent = 0;

                if (i_total > 0)
                {
                    iCompletePercent = Convert.ToInt32(i);
                }

                // Added with no position, so it lands in column 0 on top of the canvas and centres
                // the percentage inside the ring.
                GraphGrid.Children.Add(new FontLabel() {  TextColor = dataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,  VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontFamily = dataManager.Options.TextFamilyLight,
                                                          FormattedText = new FormattedString()
                                                          {
                                                              Spans =
                                                              {
                                                                  new Span() { Text = iCompletePercent + "%\n", FontSize = 16 },
                                                                  new Span() { Text = "complete" , FontSize = 11 }
                                                              }
                                                          }, Margin = new Thickness(12, 0, 0, 0) });

                this.Children.Add(GraphGrid, 1, 2);
                #endregion

                #region 3rd row
                var account = new Grid();
                account.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // A fixed 40-pixel column holds the arrow over a grey background.
                account.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

                // Top divider spanning both columns of the account row.
                account.Children.Add(new BoxView { Color = dataManager.Options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.Start }, 0, 2, 0, 1);
                account.Children.Add(new Label() { Text = "Manage account",  TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(25,5) }, 0, 0);
                account.Children.Add(new BoxView { Color = dataManager.Options.LightGrey }, 1, 0);
                // The arrow image is rotated 180 degrees to point the other way.
                account.Children.Add(new CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), Rotation = 180, DownsampleToViewSize = true, }, 1, 0);

                // The gesture is attached to the whole account grid, so a tap anywhere in the row
                // triggers it.
                account.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        // Cookies are cleared before the account page is pushed.
                        global::Xamarin.Forms.DependencyService.Get<IClearCookies>().Clear();

                        string deviceID = CrossDeviceInfo.Current.Id;
                        string devicetype = Device.RuntimePlatform;
                        // The stored "ApiAuthToken" setting is decrypted using the device id.
                        string authToken = global::Xamarin.Forms.DependencyService.Get<ISettingsManager>().DecryptToken(global::Xamarin.Forms.DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), deviceID);

                        string url = "https://account.example/Security?Token=" + authToken + "&DeviceId=" + deviceID + "&DeviceType=" + devicetype + "&OriginUrl=http%3A%2F%2F" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account/Access&DeviceId=" + deviceID;

                        // PushAsync is not awaited, so GC.Collect runs as soon as the push has
                        // started.
                        Application.Current.MainPage.Navigation.PushAsync(new AccountsSecurity(url));
                        GC.Collect();
                    })
                }
                );
                this.Children.Add(account, 1, 3);

                // On phones, paints both gutter columns with the page background across all four
                // rows.
                if (!b_TabletView)
                {
                    this.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 0, 1, 0, 4);
                    this.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 2, 3, 0, 4);
                }
                #endregion



            }

        }



        /// <summary>
        /// Redraws the ring from scratch on every paint, using the statuses collected in
        /// DrawStatsFrame.
        /// </summary>
        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear();

            // Draw progression
            SKRect rect;
            // Insets differ by platform. With IgnorePixelScaling false, they are in device pixels.
            // On a 300 by 300 canvas outside iOS, the rect runs from (60, 80) to (250, 220), so
            // the arc is elliptical unless the canvas shape compensates.
            float top = global::Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 65 : 80;
            float left = global::Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 75 : 60;

            rect = new SKRect(left, top, e.Info.Width - (left - 10), e.Info.Height - top);

            // -90 degrees is the top of the ring. Each arc starts where the previous one ended, so
            // the statuses are laid end to end clockwise.
            float iStartPoint = -90;
            foreach (var status in l_currentSummaryStatus)
            {
                float startAngle = iStartPoint;
                float sweep = 360 * (status.Value / status.Total);
                iStartPoint += sweep;

                // A 30-wide stroke draws a ring segment rather than a filled wedge.
                SKPaint arcPaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = status.Hex.ToSKColor(), StrokeWidth = 30 };
                // The path is disposed right after drawing; a new one is made for each status.
                using (SKPath path = new SKPath())
                {
                    path.AddArc(rect, startAngle, sweep);
                    canvas.DrawPath(path, arcPaint);
                }
            }
        }

        /// <summary>
        /// Requests the summary for the current MultiUserId, with GetStatsCompleted as the callback
        /// that continues the chain.
        /// </summary>
        private void GetStatsSummary()
        {
            dataManager.DataAccess.CallMIRIVO(dataManager.SessionId, "nextgenindividualstatssummary", new List<Param>(){     new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId) }, GetStatsCompleted);
        }
        private void GetStatsCompleted(IAsyncResult result)
        {
            // Only the first row is used. An empty list keeps the existing summary instance.
            List<MIRIVONextGenStatsSummary> mirivoStats = dataManager.DataAccess.GetList<MIRIVONextGenStatsSummary>(result, true, null);

            if (mirivoStats.Count > 0)
                mirivo_StatsSummary = mirivoStats[0];

            // Site, position and picture lookups run one after another. Each starts inside the
            // previous callback, so si_Site and po_Position are set before any DrawStatsFrame call
            // below.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetSiteMulti", new List<Param>() { new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId) }, siteRes =>
            {
                List<SiteInformation> l_sites = dataManager.DataAccess.GetList<SiteInformation>(siteRes, true, null);

                // FirstOrDefault leaves si_Site null when no site rows come back.
                si_Site = l_sites.FirstOrDefault();

                // A null PositionId is sent as 0.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetPosition", new List<Param>() { new Param("PositionId", ((MultiUser)dataManager.MultiUser).PositionId ?? 0) }, posRes =>
                {
                    List<Position> l_positons = dataManager.DataAccess.GetList<Position>(posRes, true, null);

                    po_Position = l_positons.FirstOrDefault();

                    dataManager.DataAccess.CallProcedure(dataManager.SessionId,"GetUserProfilePicId",new List<Param>(){ new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId) }, Profileidres =>
                    {
                        List<IdObj> pId = dataManager.DataAccess.GetList<IdObj>(Profileidres, true, null);
                        if (pId.Count > 0)
                        {
                            //get the azure storage url
                            int iid = pId[0].Id;
                            if (iid > 0)
                            {
                                // The blob name is the picture id plus ".jpg" in the
                                // "userprofilepics" container; for example, id 42 requests
                                // "42.jpg".
                                dataManager.DataAccess.GetData("GetAzureStorageUrl",new List<Param>(){ new Param("Session", dataManager.SessionId), new Param("ContainerName", "userprofilepics"), new Param("FileName", iid + ".jpg") }, ar =>
                                {
                                    StringResult urlResult = dataManager.DataAccess.GetObject<StringResult>(ar);

                                    // A null or blank result leaves ProfilePhotoUri unchanged, so
                                    // the placeholder is shown.
                                    if (urlResult != null && !String.IsNullOrWhiteSpace(urlResult.Value))
                                    {
                                        ProfilePhotoUri = urlResult.Value;
                                    }
                                    // DrawStatsFrame changes the grid's children, so it is
                                    // marshalled onto the main thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DrawStatsFrame();
                                    });

                                });
                                // Returning here stops the fallback draws below from also running,
                                // so each path draws the frame once.
                                return;
                            }
                            // An id of zero or less means there is no photo, so the frame is drawn
                            // with the placeholder.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DrawStatsFrame();
                            });
                            return;
                        }
                        // Reached when the picture id query returns no rows.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DrawStatsFrame();
                        });

                    });
                });
            });
        }
    }
}

/*
 * Rebuilds the account summary panel of the main menu: a "Progress" heading, a profile row, a ring
 * chart of pass/fail progress with a colour key and a percentage, and a tappable "Manage account"
 * row. DrawStatsFrame lays everything out in the first child grid of whichever scroller the
 * current layout uses. It also fills l_currentSummaryStatus with one entry per status. The
 * SkiaSharp paint handler CanvasView_PaintSurface later reads that list to draw the ring segments,
 * so the list must be filled before the canvas paints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using Plugin.DeviceInfo;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Label = Xamarin.Forms.Label;
using Span = Xamarin.Forms.Span;
using StackLayout = Xamarin.Forms.StackLayout;

namespace Bravatec.Xamarin.Shell.Menu
{
    public partial class MainMenuV3 : BaseMenuData
    {


        /// <summary>
        /// Clears the target grid and rebuilds it, so calling it again replaces the panel rather
        /// than stacking a second copy; if the scroller's first child is not a Grid, nothing
        /// happens.
        /// </summary>
        private void DrawStatsFrame()
        {
            // Tablet and phone layouts host the panel in different containers, so b_TabletView
            // picks which scroller's first child is used.
            var grid = b_TabletView
                ? (sl_MainScroller.Children[0] as Grid)
                : (cv_MainScroller.Children[0] as Grid);
            if (grid != null)
            {
                // Children, rows and columns are all cleared because the definitions below are
                // added, not replaced; a repeat call would otherwise add extra rows and columns.
                grid.Children.Clear();
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();

                //Setup Grid
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                // Rows below the fixed 30-unit heading split the remaining height 3:3:1 between
                // the profile, the progress chart and the manage row.
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                // The outer columns are 10 units wide on phones and zero on tablets, giving phones
                // a side gutter that is painted further down.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(b_TabletView ? 0 : 10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(b_TabletView ? 0 : 10) });

                //add view title and box & progress bar
                grid.Children.Add(new Label()
                {
                    Text = "Progress",
                    TextColor = o_options.DarkText,
                    FontFamily = o_options.TextFamilyBold,
                    FontSize = 18,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 0)
                }, 1, 0);
                // Separator spans columns 0 to 2 of the heading row and sits at its bottom edge,
                // so it runs under the title and across the gutters.
                grid.Children.Add(new BoxView() { Color = o_options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 3, 0, 1);

                //profile image
                var profile = new Grid();
                profile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                profile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                
                //add circle top of screen
                profile.Children.Add(new Bravatec.Xamarin.Forms.ImageCircle()
                {
                    Source = !string.IsNullOrWhiteSpace(ProfilePhotoUri) ? (ImageSource)ProfilePhotoUri : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"), 
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    BorderColor = Color.White,
                    BorderWidth = 2,
                    WidthRequest = 130,
                    HeightRequest = 130,
                    DownsampleToViewSize = true
                }, 0, 0);

                //setup details
                var profileDetail = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // The null-conditional operators keep the labels empty rather than throwing when
                // no position or site is loaded.
                profileDetail.Children.Add(new Label { Text = po_Position?.Description ?? "", FontFamily = o_options.TextFamilyBold, TextColor = Color.Black });
                profileDetail.Children.Add(new Label { Text = si_Site?.CompanyName ?? "", FontFamily = o_options.TextFamily, TextColor = Color.Black });
                // A missing creation date shows "Unknown"; otherwise it is formatted like "05 Mar
                // 2021".
                profileDetail.Children.Add(new Label { Text = "Started " + (DataManager.MultiUser.CreateDate?.ToString("dd MMM yyyy") ?? "Unknown"), FontFamily = o_options.TextFamily, TextColor = Color.Black });
                profile.Children.Add(profileDetail, 1, 0);
                // Spans both profile columns and sits at the bottom, underlining the photo and the
                // details together.
                profile.Children.Add(new BoxView() { Color = o_options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 2, 0, 1);

                grid.Children.Add(profile, 1, 1);

                //draw progress
                var progress = new Grid();
                // Column 0 holds the ring chart with the percentage over it, and column 1 holds
                // the colour key.
                progress.ColumnDefinitions.Add(new ColumnDefinition());
                progress.ColumnDefinitions.Add(new ColumnDefinition());

                var progressKey = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center
                };

                // Order matters: it is the order of the key entries and of the ring segments drawn
                // clockwise from the top.
                var color_names = new List<KeyValuePair<string, global::Xamarin.Forms.Color>>();
                color_names.Add(new KeyValuePair<string, global::Xamarin.Forms.Color>("Passed", global::Xamarin.Forms.Color.FromHex("#45C7B3")));
                color_names.Add(new KeyValuePair<string, global::Xamarin.Forms.Color>("Failed", global::Xamarin.Forms.Color.FromHex("#FE5C6A")));
                color_names.Add(new KeyValuePair<string, global::Xamarin.Forms.Color>("In Progress", global::Xamarin.Forms.Color.FromHex("#9F85F5")));
                color_names.Add(new KeyValuePair<string, global::Xamarin.Forms.Color>("Not Started", global::Xamarin.Forms.Color.FromHex("#F0F0F0")));

                // Sum of all four counts; it is the denominator for every segment and for the
                // percentage, e.g. 3+1+2+6 = 12.
                var progressOutOf = mirivo_StatsSummary.NoPassed + mirivo_StatsSummary.Failed + mirivo_StatsSummary.PartComplete + mirivo_StatsSummary.NotStarted;
                foreach (var cn in color_names)
                {
                    // Each key entry pairs a small 10×10 button, used only as a coloured swatch,
                    // with the status name.
                    progressKey.Children.Add(new StackLayout
                    {
                        Margin = new Thickness(10, 0, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Button()
                            {
                                HeightRequest = 10,
                                WidthRequest = 10,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                BackgroundColor = cn.Value,
                            },
                            new FontLabel()
                            {
                                Text = cn.Key,
                                TextColor = DataManager.Options.DarkText,
                                FontFamily = DataManager.Options.TextFamilyLight,
                                FontSize = 13
                            }
                        },
                        VerticalOptions = LayoutOptions.Center
                    });

                    // Every status carries the shared total, so the paint handler can compute its
                    // fraction without rereading the summary.
                    var status = new Status { Title = cn.Key, Hex = cn.Value, Total = progressOutOf };
                    // The cases must match the strings in color_names exactly; a key with no
                    // matching case leaves Value at its default.
                    switch (cn.Key)
                    {
                        case "Passed":
                            status.Value = mirivo_StatsSummary.NoPassed;
                            break;
                        case "Failed":
                            status.Value = mirivo_StatsSummary.Failed;
                            break;
                        case "In Progress":
                            status.Value = mirivo_StatsSummary.PartComplete;
                            break;
                        case "Not Started":
                            status.Value = mirivo_StatsSummary.NotStarted;
                            break;
                    }
                    // Entries are appended to this list; the paint handler draws one segment per
                    // entry it holds.
                    l_currentSummaryStatus.Add(status);
                }

                progress.Children.Add(progressKey, 1, 0);

                //get circle graph stats
                var canvasView = new SKCanvasView() { HeightRequest = 100, WidthRequest = 100 };
                // Subscribing here ties the drawing to l_currentSummaryStatus, which has just been
                // filled.
                canvasView.PaintSurface += CanvasView_PaintSurface;
                canvasView.IgnorePixelScaling = false;
                // Added without a position, so the canvas lands in column 0, row 0 of the progress
                // grid.
                progress.Children.Add(canvasView);

                // With progressOutOf at zero this float division yields NaN or infinity rather
                // than throwing; the check below keeps that value out of the label.
                var percentageComplete = (float)(mirivo_StatsSummary.NoPassed * 100) / (float)progressOutOf;

                // Stays 0 when there is nothing to count. Otherwise Convert.ToInt32 rounds to the
                // nearest integer, e.g. 3 passed of 12 gives 25, and 1 of 3 gives 33.33, shown as
                // 33.
                var campPercentage = 0;
                if (progressOutOf > 0)
                    campPercentage = Convert.ToInt32(percentageComplete);
                // Also placed in column 0 and centred, so the percentage text sits inside the ring
                // drawn on the canvas.
                progress.Children.Add(new FontLabel()
                {
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{Text = campPercentage + "%\n", FontSize = 16},
                            new Span{Text = "complete", FontSize = 11}
                        }
                    },
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(12, 0, 0, 0)
                });

                grid.Children.Add(progress, 1, 2);

                // A star column holds the label and a 40-unit column holds the arrow; the thin box
                // at the top spans both as a divider.
                var manage = new Grid();
                manage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                manage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                manage.Children.Add(new BoxView() { Color = o_options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.Start }, 0, 2, 0, 1);
                manage.Children.Add(new Label { Text = "Manage account", TextColor = o_options.DarkText, FontFamily = o_options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(25, 5) });

                // The grey box and the arrow image share column 1, so the box acts as a background
                // behind the arrow.
                manage.Children.Add(new BoxView { Color = o_options.LightGrey }, 1, 0);
                manage.Children.Add(new CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), Rotation = 180, DownsampleToViewSize = true }, 1, 0);

                // The whole row is the tap target, not only the arrow.
                manage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Browser cookies are cleared before the security page opens, so it starts
                        // without a leftover web session.
                        DependencyService.Get<IClearCookies>().Clear();
                        var deviceId = CrossDeviceInfo.Current.Id;
                        var devicePlatform = Device.RuntimePlatform;
                        // The stored auth token is decrypted with the device id, so the same id
                        // must be the one used when the token was saved.
                        var token = DependencyService.Get<ISettingsManager>().DecryptToken(DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), deviceId);
                        // Token, device id, platform and an origin built from the app's bundle
                        // identifier are put into the query string; deviceId appears twice.
                        var securityUri = "https://account.example/Security?Token="
                                        + token
                                        + "&DeviceId=" + deviceId
                                        + "&DeviceType=" + devicePlatform
                                        + "&OriginUrl=http%3A%2F%2F" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account"
                                        + "/Access&DeviceId=" + deviceId;

                        // PushAsync is not awaited, so the command returns while navigation is
                        // still in progress.
                        Application.Current.MainPage.Navigation.PushAsync(new AccountsSecurity(securityUri));

                        // Requests a full garbage collection right after starting navigation.
                        GC.Collect();
                    })
                });
                // The manage row takes the 1-star bottom row.
                grid.Children.Add(manage, 1, 3);

                // Phones fill the 10-unit gutter columns across all four rows with the page
                // background, hiding the separators' overhang; tablets have zero-width gutters, so
                // they skip this.
                if (!b_TabletView)
                {
                    //left margin line for phones
                    grid.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = o_options.AppPageBackgroundColor }, 0, 1, 0, 4);
                    //right margin line for phones
                    grid.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = o_options.AppPageBackgroundColor }, 2, 3, 0, 4);
                }
            }
        }

        /// <summary>
        /// Draws a ring of stroked arcs, one per entry in l_currentSummaryStatus, each sweeping its
        /// share of 360 degrees.
        /// </summary>
        void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // The surface is cleared first so a repaint does not draw over the previous segments.
            canvas.Clear();

            SKRect rect;
            // The insets are fixed pixel values chosen per platform and are not scaled by the
            // canvas size.
            var offsetY = Device.RuntimePlatform == Device.iOS ? 65 : 80;
            var offsetX = Device.RuntimePlatform == Device.iOS ? 75 : 60;
            // Example on Android with a 300×300 surface: left 60, top 80, right 300−50 = 250,
            // bottom 220, so the arc is drawn in a 190×140 box.
            rect = new SKRect(offsetX, offsetY, info.Width - (offsetX - 10), info.Height - offsetY);
            // Skia measures angles clockwise from the positive x axis, so −90 starts the first
            // segment at the top.
            var currentPieStart = -90f;
            foreach (var p in l_currentSummaryStatus)
            {
                var startAngle = currentPieStart;
                // The segment angle is the entry's share of the total, e.g. 3 of 12 gives 90
                // degrees.
                var sweepAngle = 360 * (p.Value / p.Total);
                var endAngle = sweepAngle;
                // Each segment starts where the previous one ended, so segments follow the
                // color_names order around the ring.
                currentPieStart += sweepAngle;

                // A 30-pixel stroke, rather than a fill, is what makes the chart a ring instead of
                // a pie.
                var paint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = p.Hex.ToSKColor(), StrokeWidth = 30 };
                using (var path = new SKPath())
                {
                    // AddArc's third argument is a sweep, not an end angle, so passing the sweep
                    // here draws exactly this segment's share.
                    path.AddArc(rect, startAngle, endAngle);
                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}

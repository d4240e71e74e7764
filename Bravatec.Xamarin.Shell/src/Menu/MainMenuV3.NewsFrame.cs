/*
 * Rebuilds the company news card on the main menu inside the third child of whichever scroller the
 * current layout uses. The card is reset into a three-row grid: a "News" header, a body holding up
 * to three news entries, and a "View All" footer. Active items from l_DrawNews are given a default
 * priority and sorted, and their text fields are decoded in place on those shared objects. Each
 * item is then laid out according to its NewsType. All entries share the tap_NewsItem recognizer
 * and carry their NewsId in ClassId, while the footer opens NewsPage. On phones, the narrow side
 * columns are painted with the page background.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell.Menu
{
	public partial class MainMenuV3 : BaseMenuData
    {
        /// <summary>
        /// Needs l_DrawNews filled and the chosen scroller holding at least three children;
        /// indexing Children[2] with fewer children throws ArgumentOutOfRangeException before the
        /// null check is reached.
        /// </summary>
        void DrawCompanyNewsFrame(){
            // Tablet and phone layouts keep the card in different containers; if the third child
            // is not a Grid, the as-cast yields null and the method draws nothing.
            var grid = b_TabletView ?
                                    sl_MainScroller.Children[2] as Grid :
                                    cv_MainScroller.Children[2] as Grid;
            if (grid != null)
            {
                // Clearing children and both definition lists first lets the method be called
                // repeatedly: each call rebuilds the card from scratch instead of stacking a
                // second copy onto the old one.
                grid.Children.Clear();
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();
                // The header row is fixed at 30 units, and the body and footer split the remaining
                // height 6:1; for example, 730 units of card height leaves 700, giving 600 to the
                // body and 100 to the footer.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The outer columns are 10 units wide on phones and collapse to 0 on tablets, so
                // column 1 spans the full card width on tablets.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView ? 0 : 10, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView ? 0 : 10, GridUnitType.Absolute) });

                // Header text and its divider share cell column 1, row 0; the 1-unit BoxView
                // aligned to End draws a rule along the bottom of that 30-unit row.
                grid.Children.Add(new Label
                {
                    Text = "News",
                    TextColor = o_options.DarkText,
                    FontFamily = o_options.TextFamilyBold,
                    FontSize = 18,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 0)
                }, 1, 0);
                grid.Children.Add(new BoxView
                {
                    Color = o_options.LightGrey,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                }, 1, 0);
                // Three equal star rows give one slot per entry; with fewer than three entries the
                // unused rows stay empty but still take their share of height.
                Grid g_news = new Grid
                {
                    Margin = new Thickness(10, 0)
                };
                g_news.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_news.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g_news.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The default 999 is written back into the objects held by l_DrawNews, so it
                // persists for later calls and places items without a priority after any item
                // whose priority is below 999.
                foreach (NewsWithReadFlag n_new in l_DrawNews.Where(w => w.Active == 1))
                {
                    if (!n_new.Priority.HasValue)
                        n_new.Priority = 999;
                }
                // Example: active items A (priority 1, older), B (no priority, so 999), and C
                // (priority 1, newer) are ordered C, A, B; only the first three after sorting are
                // drawn.
                var _newNews = l_DrawNews.Where(w => w.Active == 1)
                                         .OrderBy(o => o.Priority)
                                         .ThenByDescending(t => t.CreateDate)
                                         .Take(3).ToList();
                // ii_count is both the body row for the current entry and the test for whether a
                // separator follows it.
                int ii_count = 0;
                foreach (NewsWithReadFlag nwr in _newNews)
                {
                    // Each entry is a fixed 100-unit cell that clips its children, so content
                    // taller than that is cut off rather than pushing the rows apart.
                    Grid g_news_inner = new Grid
                    {
                        ClassId = nwr.NewsId.ToString(),
                        IsClippedToBounds = true,
                        Margin = 10,
                        BackgroundColor = Color.Transparent,
                        RowSpacing = Device.RuntimePlatform == Device.iOS ? 5 : 0,
                        HeightRequest = 100
                    };

                    // These replacements overwrite the fields on the shared objects, so a second
                    // call decodes already-decoded text again. "&nbsp;??" is replaced before
                    // "&nbsp;" so the longer pattern is matched as a whole, and "&amp;" is handled
                    // last.
                    nwr.Caption = nwr.Caption.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");
                    nwr.NewsContent = nwr.NewsContent.DecodeEncodedNonAsciiCharacters().Replace("&nbsp;??", " ").Replace("&nbsp;", " ").Replace("&amp;", "&"); ;
                    nwr.NewsTitle = nwr.NewsTitle.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");

                    // A NewsType other than the four cases adds no rows, columns, or children, but
                    // the empty cell still gets the tap recognizer, takes a body row, and counts
                    // toward the separators.
                    string s_Type = nwr.NewsType;
                    switch (s_Type)
                    {
                        case "Image":
                            // Image layout: an 80-unit image column, a star text column, and an
                            // 80-unit right column over a 30-unit top row and a star row.
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            // For this type NewsContent is used as the image address; new Uri
                            // throws UriFormatException when the string is not an absolute URI.
                            CachedImage cachedImage = new CachedImage
                            {
                                Source = ImageSource.FromUri(new Uri(nwr.NewsContent)),
                                DownsampleToViewSize = true,
                                WidthRequest = 80,
                                HeightRequest = 80,
                                DownsampleHeight = 80,
                                DownsampleWidth = 80,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.AspectFill : Aspect.AspectFit,
                                Margin = 0
                            };

                            // The arguments are left, right, top, bottom with the ends exclusive,
                            // so the image fills column 0 across both rows.
                            g_news_inner.Children.Add(cachedImage, 0, 1, 0, 2);
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.Author,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 11,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 1, 0);
                            // The title spans columns 1 and 2 of the lower row, beneath both the
                            // author and the date.
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.NewsTitle,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 11,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 1, 3, 1, 2);
                            // With the (column, row) overload, the creation time sits in the
                            // 80-unit top-right cell.
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = TimeCreated(nwr),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 12,
                                Margin = new Thickness(10, 0)
                            }, 2, 0);

                            break;
                        // Text layout: a star column plus an 80-unit column for the date, over a
                        // 30-unit author row, an auto-height title row, and a star content row.
                        case "Text":
                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

                            // The date goes in column 1, row 0, next to the author in column 0.
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = TimeCreated(nwr),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 11,
                                Margin = new Thickness(10, 5, 10, 0)
                            }, 1, 0);
                            // Only this title also passes through ConvertUnicode; it spans both
                            // columns and truncates after two lines.
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.NewsTitle.ConvertUnicode(),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 12,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2,
                                LineBreakMode = LineBreakMode.TailTruncation
                            }, 0, 2, 1, 2);
                            // The body is rendered from HTML into formatted spans. Its 120-unit
                            // request exceeds the 100-unit entry, so the clipping entry grid hides
                            // whatever falls past its bounds.
                            Label l_Content = new Label
                            {
                                FormattedText = HelperMethods.HtmltoFormattedString(nwr.NewsContent),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 12,
                                Margin = new Thickness(10, 5),
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 120
                            };
                            // Only iOS gets a six-line limit with an ellipsis; on other platforms
                            // the content is cut off only by the entry's clipping.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                l_Content.MaxLines = 6;
                                l_Content.LineBreakMode = LineBreakMode.TailTruncation;
                            }

                            g_news_inner.Children.Add(l_Content, 0, 2, 2, 3);

                            // The author label is aligned to the bottom of the 30-unit top row
                            // with a 4-unit bottom margin, so it sits just above the title.
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.Author,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                TextColor = Color.Black,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = 14,
                                Margin = new Thickness(10, 0, 10, 4)
                            }, 0, 0);
                            break;
                        // Video and Audio share one layout: a thumbnail with a play overlay on the
                        // left, then author, title, and date as in the image case.
                        case "Video":
                        case "Audio":
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            g_news_inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                            g_news_inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            // The thumbnail and overlay sit in separate grids placed in the same
                            // cell; because g_center is added after g_thumbnail, the play icon is
                            // drawn on top.
                            Grid g_thumbnail = new Grid
                            {
                                Padding = 0,
                                Margin = 0,
                                RowSpacing = 0,
                                IsClippedToBounds = true
                            };
                            CachedImage c_thumbnail = new CachedImage
                            {
                                DownsampleToViewSize = true,
                                WidthRequest = 80,
                                HeightRequest = 80,
                                Aspect = Aspect.AspectFill,
                                VerticalOptions = LayoutOptions.Start,
                            };
                            CachedImage c_Overlay = new CachedImage
                            {
                                DownsampleToViewSize = true,
                                WidthRequest = 80,
                                HeightRequest = 80,
                                Aspect = Aspect.AspectFill,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png", null),
                                VerticalOptions = LayoutOptions.Center
                            };
                            Grid g_center = new Grid();

                            g_center.Children.Add(c_Overlay);
                            g_thumbnail.Children.Add(c_thumbnail);
                            g_news_inner.Children.Add(g_thumbnail, 0, 1, 0, 2);
                            g_news_inner.Children.Add(g_center, 0, 1, 0, 2);
                            // A non-blank ThumbnailUrl is assigned as a string, which
                            // Xamarin.Forms converts implicitly to an ImageSource; otherwise a
                            // bundled video placeholder is used.
                            if (!string.IsNullOrWhiteSpace(nwr.ThumbnailUrl))
                                c_thumbnail.Source = nwr.ThumbnailUrl;
                            else
                                c_thumbnail.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png", null);
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.Author,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 11,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 1, 0);
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = nwr.NewsTitle,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 11,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 1, 3, 1, 2);
                            g_news_inner.Children.Add(new FontLabel
                            {
                                Text = TimeCreated(nwr),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 12,
                                Margin = new Thickness(10, 0)
                            }, 2, 0);

                            break;
                    }

                    // One recognizer instance is attached to every entry, so the handler has to
                    // tell entries apart by their contents, such as the ClassId set above.
                    g_news_inner.GestureRecognizers.Add(tap_NewsItem);
                    g_news.Children.Add(g_news_inner, 0, ii_count);
                    // A divider is drawn at the bottom of every row except the last; for example,
                    // three entries get dividers in rows 0 and 1, and a single entry gets none.
                    if (ii_count < _newNews.Count - 1)
                        g_news.Children.Add(new BoxView
                        {
                            HeightRequest = 1,
                            Color = o_options.LightGrey,
                            VerticalOptions = LayoutOptions.End
                        }, 0, ii_count);

                    ii_count++;
                }

                // The entries occupy the middle column of the body row, between the phone-only
                // gutters.
                grid.Children.Add(g_news, 1, 1);

                // The footer is a star column for the label plus a 40-unit column for the arrow.
                Grid g_ViewAllNews = new Grid();
                g_ViewAllNews.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_ViewAllNews.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                // A 1-unit rule across both columns separates the footer from the entries above
                // it.
                g_ViewAllNews.Children.Add(new BoxView
                {
                    Color = o_options.LightGrey,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Start,
                }, 0, 2, 0, 1);
                // Added without a position, the label lands in column 0, row 0.
                g_ViewAllNews.Children.Add(new Label
                {
                    Text = "View All",
                    TextColor = o_options.DarkText,
                    FontFamily = o_options.TextFamilyBold,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(25, 5)
                });
                // The grey box fills the 40-unit column as a backdrop, and the arrow added next is
                // drawn over it.
                g_ViewAllNews.Children.Add(new BoxView
                {
                    Color = o_options.LightGrey
                }, 1, 0);
                // Rotating the navigation arrow by 180 degrees flips it to point the opposite way.
                g_ViewAllNews.Children.Add(new CachedImage
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png", null),
                    Rotation = 180,
                    DownsampleToViewSize = true,
                }, 1, 0);
                // FooterFocus is set before the push so it is already "News" when NewsPage is
                // created. The cast throws InvalidCastException if the app's MainPage is not a
                // NavigationPage.
                g_ViewAllNews.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        o_options.FooterFocus = "News";
                        ((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(new NewsPage(DataManager, 0, 0));
                    })
                });
                grid.Children.Add(g_ViewAllNews, 1, 2);

                // Only phones have 10-unit gutters; filling them across all three rows with the
                // page background makes the card appear inset from the screen edges.
                if (!b_TabletView)
                {
                    grid.Children.Add(new BoxView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = o_options.AppPageBackgroundColor
                    }, 0, 1, 0, 3);
                    grid.Children.Add(new BoxView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = o_options.AppPageBackgroundColor
                    }, 2, 3, 0, 3);
                }
            }
        }
    }
}

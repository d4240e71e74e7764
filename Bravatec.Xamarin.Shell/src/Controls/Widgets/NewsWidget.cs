/*
 * Requests news for the span from 365 days before now up to now through the data manager's
 * asynchronous call, and rebuilds this grid once the reply arrives. The completion callback stores
 * the reply in l_DrawNews and then, on the main thread, redraws a heading, up to three active
 * items and a "View All" footer. Each item grid gets the same tap recognizer and carries its
 * NewsId in ClassId, which lets the tap handler find the item again in l_DrawNews. TimeCreated
 * turns each item's live start date into a relative or short date label.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Controls.Widgets
{
	public class NewsWidget : Grid
	{
		/// <summary>
		/// The tablet flag is read once, from the main page width at construction; with no main
		/// page the width counts as 0, which gives the phone layout.
		/// </summary>
		public NewsWidget(DataManager dm)
		{
			tap_NewsItem = new TapGestureRecognizer();

			// Starts empty and is replaced as a whole by each completed fetch.
			l_DrawNews = new List<NewsWithReadFlag>();
			dataManager = dm;
			b_TabletView = ((Application.Current.MainPage?.Width ?? 0) > 500);

			// One recognizer instance is shared by every item grid, so the handler tells items
			// apart by the sender it receives.
			tap_NewsItem.Tapped += Tap_NewsItem_Tapped;
			GetNews();
		}

		/// <summary>
		/// Can be called again to refresh; each reply replaces the list and the whole grid is
		/// rebuilt.
		/// </summary>
		public void GetNews()
		{
			DateTime now = DateTime.Now;
			DateTime earlier = now - TimeSpan.FromDays(365);

			dataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param>
			{
				new Param("Session", dataManager.SessionId),
				new Param("To", now),
				new Param("From", earlier)
			}, GetNewsCompleted);
		}

		/// <summary>
		/// Reads the reply and fills in missing live dates before switching threads, then marshals
		/// the layout work to the main thread. If reading the reply throws, the exception is caught
		/// and the previous list and layout stay.
		/// </summary>
		void GetNewsCompleted(IAsyncResult result)
		{
			try
			{
				l_DrawNews = dataManager.DataAccess.GetList<NewsWithReadFlag>(result);
				foreach (NewsWithReadFlag nw in l_DrawNews)
				{
					// Items with no live start date fall back to CreateDate, because TimeCreated
					// reads Live_Start_Date.Value.
					if (!nw.Live_Start_Date.HasValue)
						nw.Live_Start_Date = nw.CreateDate;
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					DrawCompanyNewsFrame();
				});
			}
			catch (Exception ex)
			{
				var test = ex.ToString();
			}
		}

		void DrawCompanyNewsFrame()
		{
			if (this != null)
			{
				// Clearing children and definitions first lets repeated fetches redraw without
				// stacking old views.
				Children.Clear();
				RowDefinitions.Clear();
				ColumnDefinitions.Clear();

				// Heading row is 30 high, and the rest is split 6:1, e.g. 700 left over gives 600
				// to the list and 100 to the footer.
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				// Side columns are 10 wide on phones and 0 on tablets; on phones they are painted
				// with the page background at the end.
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView?0:10, GridUnitType.Absolute) });
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(b_TabletView ? 0 : 10, GridUnitType.Absolute) });

				Label l_Heading = new Label { Margin = new Thickness(10, 0), Text = "News", TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 18, VerticalTextAlignment = TextAlignment.Center };
				Children.Add(l_Heading, 1, 0);
				Children.Add(new BoxView { Color = dataManager.Options.LightGrey, VerticalOptions = LayoutOptions.End, HeightRequest = 1 }, 1, 0);

				Grid g_EventsList = new Grid { Margin = new Thickness(10, 0) };
				g_EventsList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				g_EventsList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				g_EventsList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				// filter out any news that're not active
				// then take top 3 ordered by priority then create date
				foreach (var nw in l_DrawNews.Where(w => w.Active == 1))
				{
					// Null priorities become 999 so they sort after items with a lower priority,
					// e.g. 1, null, 2 orders as 1, 2, 999. The change is written onto the stored
					// items.
					if (nw.Priority == null)
						nw.Priority = 999;
				}
				// Ties in priority go to the newest CreateDate. At most three items are taken, one
				// for each star row of the list; fewer items leave rows empty.
				List<NewsWithReadFlag> lst = l_DrawNews.Where(w => w.Active == 1).OrderBy(o => o.Priority).ThenByDescending(t => t.CreateDate).Take(3).ToList();

				int i_RowPosition = 0;
				foreach (NewsWithReadFlag nw in lst)
				{
					// ClassId holds the NewsId as text for Tap_NewsItem_Tapped to parse.
					Grid gl_NewsItem = new Grid
					{
						ClassId = nw.NewsId.ToString(),
						IsClippedToBounds = true,
						Margin = 10,
						BackgroundColor = Color.Transparent,
						RowSpacing = (Device.RuntimePlatform == "iOS" ? 5 : 0),
						HeightRequest = 100
					};
					
					// The decoded text overwrites the stored fields, so later reads of l_DrawNews
					// see the replaced values. For content, "&nbsp;??" is replaced before "&nbsp;"
					// so the longer pattern is matched first.
					nw.Caption = nw.Caption.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");
					nw.NewsContent = nw.NewsContent.DecodeEncodedNonAsciiCharacters().Replace("&nbsp;??", " ").Replace("&nbsp;", " ").Replace("&amp;", "&");
					nw.NewsTitle = nw.NewsTitle.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");

					// The type picks the layout. A type not listed here leaves an empty item grid
					// that still responds to taps.
					switch (nw.NewsType)
					{
						// For image items, NewsContent is read as an absolute image address, not
						// as text.
						case "Image":
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

							CachedImage im_NewsImage = new CachedImage
							{
								Source = ImageSource.FromUri(new Uri(nw.NewsContent)),
								WidthRequest = 80,
								HeightRequest = 80,
								DownsampleHeight = 80,
								DownsampleWidth = 80,
								DownsampleToViewSize = true,
								HorizontalOptions = LayoutOptions.Center,
								VerticalOptions = LayoutOptions.Center,
								Margin = 0,
								Aspect = Device.RuntimePlatform == "iOS" ? Aspect.AspectFill : Aspect.AspectFit
							};
							// The image spans both rows of the first column. Author and time share
							// the 30-high top row, and the title spans the last two columns below.
							gl_NewsItem.Children.Add(im_NewsImage, 0, 1, 0, 2);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = nw.Author,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkerGrey,
								FontFamily = dataManager.Options.TextFamilyBold,
								FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 11),
								Margin = new Thickness(10, 0),
								MaxLines = 2
							}, 1, 0);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = nw.NewsTitle,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkerGrey,
								FontFamily = dataManager.Options.TextFamilyBold,
								FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 11),
								Margin = new Thickness(10, 0),
								MaxLines = 2
							}, 1, 3, 1, 2);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = TimeCreated(nw),
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkGrey,
								FontFamily = dataManager.Options.TextFamily,
								FontSize = 12,
								Margin = new Thickness(10, 0)
							}, 2, 0);

							break;
						// Rows are: 30 high for author and time, auto height for the title, and
						// the rest for the body. The 80-wide right column holds the time.
						case "Text":
							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = TimeCreated(nw),
								HorizontalTextAlignment = TextAlignment.Start,
								TextColor = dataManager.Options.DarkGrey,
								FontFamily = dataManager.Options.TextFamily,
								FontSize = 11,
								Margin = new Thickness(10, 5, 10, 0)
							}, 1, 0);

							gl_NewsItem.Children.Add(new FontLabel { Text = nw.NewsTitle.ConvertUnicode(), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.DarkerGrey, FontFamily = dataManager.Options.TextFamilyBold, FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 12), Margin = new Thickness(10, 0), MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation }, 0, 2, 1, 2);

							// The body is converted from HTML to formatted text; only iOS caps it
							// at six lines with tail truncation.
							Label l_NewsTextContent = new Label { FormattedText = HelperMethods.HtmltoFormattedString(nw.NewsContent), HorizontalTextAlignment = TextAlignment.Start, TextColor = dataManager.Options.DarkerGrey, FontFamily = dataManager.Options.TextFamily, FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 12), Margin = new Thickness(10, 5), VerticalOptions = LayoutOptions.Fill, HeightRequest = 120 };
							if (Device.RuntimePlatform == "iOS")
							{
								l_NewsTextContent.MaxLines = 6;
								l_NewsTextContent.LineBreakMode = LineBreakMode.TailTruncation;
							}
							gl_NewsItem.Children.Add(l_NewsTextContent, 0, 2, 2, 3);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = nw.Author,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.End,
								TextColor = Color.Black,
								FontFamily = dataManager.Options.TextFamilyBold,
								FontSize = 14,
								Margin = new Thickness(10, 0, 10, 4)
							}, 0, 0);

							break;
						// Video and audio share one layout, with the same columns and rows as
						// image items.
						case "Video":
						case "Audio":
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
							gl_NewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });

							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
							gl_NewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

							// Thumbnail
							Grid gr_Thumb = new Grid { Padding = 0, Margin = 0, RowSpacing = 0, IsClippedToBounds = true };
							CachedImage im_Video = new CachedImage
							{
								WidthRequest = 80,
								HeightRequest = 80,
								DownsampleToViewSize = true,
								Aspect = Aspect.AspectFill,
								VerticalOptions = LayoutOptions.Start
							};
							CachedImage im_Play = new CachedImage
							{
								WidthRequest = 80,
								HeightRequest = 80,
								DownsampleToViewSize = true,
								Aspect = Aspect.AspectFill,
								Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png"),
								VerticalOptions = LayoutOptions.Center
							};
							Grid g_Play = new Grid();
							g_Play.Children.Add(im_Play);
							gr_Thumb.Children.Add(im_Video);
							gl_NewsItem.Children.Add(gr_Thumb, 0, 1, 0, 2);
							// The play icon's grid is added after the thumbnail in the same cell,
							// so it is drawn over it.
							gl_NewsItem.Children.Add(g_Play, 0, 1, 0, 2);

							// With a blank thumbnail address, the bundled video image is used
							// instead.
							if (!string.IsNullOrWhiteSpace(nw.ThumbnailUrl))
								im_Video.Source = nw.ThumbnailUrl;
							else
								im_Video.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = nw.Author,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkerGrey,
								FontFamily = dataManager.Options.TextFamilyBold,
								FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 11),
								Margin = new Thickness(10, 0),
								MaxLines = 2
							}, 1, 0);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = nw.NewsTitle,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkerGrey,
								FontFamily = dataManager.Options.TextFamilyBold,
								FontSize = (Device.RuntimePlatform == "iOS" ? 14 : 11),
								Margin = new Thickness(10, 0),
								MaxLines = 2
							}, 1, 3, 1, 2);

							gl_NewsItem.Children.Add(new FontLabel
							{
								Text = TimeCreated(nw),
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								TextColor = dataManager.Options.DarkGrey,
								FontFamily = dataManager.Options.TextFamily,
								FontSize = 12,
								Margin = new Thickness(10, 0)
							}, 2, 0);
							break;
					}

					// Attaching the shared recognizer makes the whole item grid the tap target and
					// the sender.
					gl_NewsItem.GestureRecognizers.Add(tap_NewsItem);

					g_EventsList.Children.Add(gl_NewsItem, 0, i_RowPosition);
					// Adds a divider under every item but the last, e.g. with three items only
					// rows 0 and 1 get one.
					if (i_RowPosition < lst.Count - 1)
						g_EventsList.Children.Add(new BoxView { VerticalOptions = LayoutOptions.End, HeightRequest = 1, Color = dataManager.Options.LightGrey }, 0, i_RowPosition);
					i_RowPosition++;
				}

				Children.Add(g_EventsList, 1, 1);

				// Footer with text on the left and a 40-wide arrow cell on the right; the top
				// border spans both columns.
				Grid g_ViewAll = new Grid();
				g_ViewAll.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_ViewAll.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

				g_ViewAll.Children.Add(new BoxView { VerticalOptions = LayoutOptions.Start, HeightRequest = 1, Color = dataManager.Options.LightGrey }, 0, 2, 0, 1);
				g_ViewAll.Children.Add(new Label { Text = "View All", Margin = new Thickness(25, 5), TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center });

				g_ViewAll.Children.Add(new BoxView { Color = dataManager.Options.LightGrey }, 1, 0);
				// The navigation arrow is rotated 180 degrees to point the other way.
				g_ViewAll.Children.Add(new CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), Rotation = 180, DownsampleToViewSize = true }, 1, 0);
				// Tapping the footer marks News as the footer focus and pushes the full news page;
				// MainPage is cast to NavigationPage.
				g_ViewAll.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
				{
					dataManager.Options.FooterFocus = "News";
					((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(new NewsPage(dataManager));
				})});
				Children.Add(g_ViewAll, 1, 2);

				// Only on phones are the 10-wide side columns filled, across all three rows.
				if (!b_TabletView)
				{
					Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 0, 1, 0, 3);
					Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 2, 3, 0, 3);
				}
			}
		}

		/// <summary>
		/// Reads Live_Start_Date.Value, which GetNewsCompleted fills from CreateDate when missing.
		/// A date in another year gives "d MMM yy". For today in the same hour, it gives "Just now"
		/// while the current minute is at most the start minute plus two; e.g. a start at 10:15 and
		/// now 10:16 gives "Just now", and now 10:40 gives "25 minutes ago". For today in another
		/// hour, it subtracts the hour parts, e.g. 9:50 to 13:05 gives "4 hours ago".
		/// </summary>
		string TimeCreated(NewsWithReadFlag nw)
		{
			string s_TempNum = "";
			string s_NewText = "";
			if (nw.Live_Start_Date.Value.Date.Year != DateTime.Now.Date.Year)
			{
				return nw.Live_Start_Date.Value.ToString("d MMM yy");
			}
			else
			{
				if (nw.Live_Start_Date.Value.Date == DateTime.Now.Date)
				{
					// less than 60 minutes ago
					if (DateTime.Now.Hour == nw.Live_Start_Date.Value.Hour)
					{
						if (DateTime.Now.Minute <= nw.Live_Start_Date.Value.AddMinutes(2).Minute)
							return HelperMethods.GetTranslationText("Just now", dataManager);
						s_TempNum = (DateTime.Now.Minute - nw.Live_Start_Date.Value.Minute).ToString();
						s_NewText = HelperMethods.GetTranslationText("minutes ago", dataManager);
						// Translated phrases use "~" as the number placeholder; a translation
						// without "~" falls back to the English phrase with the number prepended.
						if (!s_NewText.Contains("~"))
							return s_TempNum + " minutes ago";
						return s_NewText.Replace("~", s_TempNum);
					}
					// less than 24 hours ago
					else
					{
						if (DateTime.Now.Hour == nw.Live_Start_Date.Value.AddHours(1).Hour)
							return HelperMethods.GetTranslationText("1 hour ago", dataManager);
						s_TempNum = (DateTime.Now.Hour - nw.Live_Start_Date.Value.Hour).ToString();
						s_NewText = HelperMethods.GetTranslationText("hours ago", dataManager);
						if (!s_NewText.Contains("~"))
							return s_TempNum + " hours ago";
						return s_NewText.Replace("~", s_TempNum);
					}
				}
				else if (DateTime.Now.Date <= nw.Live_Start_Date.Value.Date.AddDays(7))
				{
					if (DateTime.Now.Date == nw.Live_Start_Date.Value.Date.AddDays(1))
						return HelperMethods.GetTranslationText("1 day ago", dataManager);
					s_TempNum = (DateTime.Now.DayOfYear - nw.Live_Start_Date.Value.DayOfYear).ToString();
					s_NewText = HelperMethods.GetTranslationText("days ago", dataManager);
					if (!s_NewText.Contains("~"))
						return s_TempNum + " days ago";
					return s_NewText.Replace("~", s_TempNum);
				}
				// Older dates this year are formatted as "d MMM" in the neutral culture of the UI
				// language, e.g. month names in that language.
				CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
				return nw.Live_Start_Date.Value.ToString("d MMM", ci);
			}
		}


		/// <summary>
		/// Styles the navigation bar and sets the footer focus before navigating.
		/// </summary>
		void Tap_NewsItem_Tapped(object sender, EventArgs e)
		{
			((NavigationPage)Application.Current.MainPage).BarBackgroundColor = dataManager.Options.NavBarBackground;
			((NavigationPage)Application.Current.MainPage).BarTextColor = dataManager.Options.NavBarText;
			dataManager.Options.FooterFocus = "News";
			Grid g_Item = (Grid)sender;
			var i_NewsIdToLoad = 0;
			// A ClassId that does not parse leaves the id at 0, which takes the else branch to the
			// full news list.
			int.TryParse(g_Item.ClassId, out i_NewsIdToLoad);
			if (i_NewsIdToLoad > 0)
			{
				// Looks the item up in the current l_DrawNews, so a fetch that replaced the list
				// meanwhile decides which object is opened.
				var nw = l_DrawNews.FirstOrDefault(f => f.NewsId == i_NewsIdToLoad);
				HelperMethods.OpenNewsItem(dataManager, nw);
			}
			else
			{
				dataManager.Options.FooterFocus = "News";
				Application.Current.MainPage.Navigation.PushAsync(new NewsPage(dataManager));
			}
		}

		/// <summary>
		/// Supplies data access, session id, theme options and the footer focus shared with other
		/// pages.
		/// </summary>
		DataManager dataManager;

		/// <summary>
		/// Fixed at construction; decides the side column widths and whether side backgrounds are
		/// drawn.
		/// </summary>
		bool b_TabletView;
		/// <summary>
		/// Shared by every item grid and subscribed once, in the constructor.
		/// </summary>
		TapGestureRecognizer tap_NewsItem;

		/// <summary>
		/// The last fetched items; GetNewsCompleted replaces it, while drawing and tapping read it.
		/// </summary>
		List<NewsWithReadFlag> l_DrawNews;
	}
}

/*
 * Builds the main menu's update area and its menu tiles, and fetches the activity feed and news
 * behind them. LoadFrames puts three widget grids either into a horizontal scroll stack on tablets
 * or into a carousel with a row of dot buttons on phones. On phones, the carousel's Scrolled
 * handler and each dot's Clicked handler keep i_SelectedTab, the carousel's SelectedIndex and the
 * dot colours in step. GetActivity pages through the feed recursively using the shared i_Page
 * field and refreshes DataManager.l_ActivityEvents and l_MenuActivities, which MarkAsSeen later
 * reports back. AddToSideBarPanel builds a MenuTile, draws its content with CreateTileContent and
 * can also add a matching sidebar entry.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controls.Widgets;
using FFImageLoading.Svg.Forms;
using Xamarin.Essentials;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
	public partial class MainMenuV3 : BaseMenuData
	{
		#region Methods

		/// <summary>
		/// Widgets are created by name, so adding a widget needs only a new class in the widgets
		/// namespace whose constructor takes the DataManager, plus its name in this list.
		/// </summary>
		void LoadFrames()
		{
			//Load the latest update widgets
			string[] a_Widgets = new string[] {
				"ProfileWidget",
				"ActivityWidget",
				"NewsWidget"
			};
			// Clearing first stops a second call from stacking a new scroller on top of the old
			// one in row 1.
			MainUpdatesGrid.Children.Clear();


			if ( b_TabletView)
			{
				sl_MainScroller = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = Color.Transparent
				};
				sv_MainScroller = new ScrollView
				{
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 450,
					Orientation = ScrollOrientation.Horizontal,
					Content = sl_MainScroller,
					HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
					VerticalScrollBarVisibility = ScrollBarVisibility.Never
				};
				MainUpdatesGrid.Children.Add(sv_MainScroller, 0, 1);
			}
			else
			{
				cv_MainScroller = new CarouselLayout
				{
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 450,
					HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
					VerticalScrollBarVisibility = ScrollBarVisibility.Never
				};
				// The handler reads sl_Dots only when it fires, so creating sl_Dots a few lines
				// below is fine. It recolours the dots only when the carousel has settled on a
				// different index.
				cv_MainScroller.Scrolled += (sender, e) => {
					if (i_SelectedTab != cv_MainScroller.SelectedIndex)
					{
						i_SelectedTab = cv_MainScroller.SelectedIndex;

						for (int i = 0; i < sl_Dots.Children.Count; i++)
						{
							var c = sl_Dots.Children[i] as Button;
							c.BackgroundColor = i == i_SelectedTab ? Color.Black : Color.Gray;
						}
					}
				};
				MainUpdatesGrid.Children.Add(cv_MainScroller, 0, 1);
				sl_Dots = new StackLayout
				{
					HeightRequest = 20,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal
				};
				MainUpdatesGrid.Children.Add(sl_Dots, 0, 2);
			}
			// Type.GetType returns null for an unknown name, so a misspelt widget makes
			// CreateInstance throw rather than being skipped.
			foreach (var w_Name in a_Widgets)
			{
				//Generate the widget type by its name
				Grid w = (Grid)Activator.CreateInstance(Type.GetType("Bravatec.Xamarin.Shell.Controls.Widgets."+ w_Name+ ", Bravatec.Xamarin.Shell"), DataManager);

				w.BackgroundColor = Color.White;
				w.Padding = new Thickness(0, 0);
				w.HorizontalOptions = LayoutOptions.FillAndExpand;
				
				w.HeightRequest = 450;

				w.RowSpacing = 0;
				// Tablet widgets get a fixed 400 width with 10 on each side, so about 420 per
				// widget is laid out side by side in the horizontal stack.
				if (b_TabletView)
				{
					w.WidthRequest = 400;
					w.Margin = new Thickness(10, 0);
					sl_MainScroller.Children.Add(w);
				}
				else
				{
					cv_MainScroller.Children.Add(w);
				}
			}
			if (!b_TabletView)
			{
				CreateDots();
			}
		}
		/// <summary>
		/// Adds one dot per carousel child, and the one at i_SelectedTab starts black. It must run
		/// after the widgets are added, or no dots are created.
		/// </summary>
		void CreateDots()
		{
			// A new sl_Dots is created on each phone LoadFrames call, so this guard only stops
			// repeat calls against the same dot row.
			if (sl_Dots.Children.Count > 0)
				return;
			for (int i = 0; i < cv_MainScroller.Children.Count; i++)
			{
				var dot = new Button
				{
					CornerRadius = Convert.ToInt32(10),
					HeightRequest = 20,
					WidthRequest = 20,
					BackgroundColor = i == i_SelectedTab ? Color.Black : Color.Gray,
					Margin = new Thickness(5, 0)
				};
				// Copies the loop variable so that each handler keeps its own index and does not
				// share the final value of i.
				int index = i;

				dot.Clicked += (sender, e) =>
				{
					// A black dot is the current page, so tapping it does nothing.
					if (dot.BackgroundColor == Color.Black)
						return;

					var v_workingChild = cv_MainScroller.Children[index];

					// iOS always scrolls. On other platforms the scroll is skipped while the
					// carousel has focus, but the selected index is still set.
					if (Device.RuntimePlatform == Device.iOS)
					{
						cv_MainScroller.ScrollToAsync(v_workingChild, ScrollToPosition.Center, true);
						i_SelectedTab = index;
						cv_MainScroller.SelectedIndex = i_SelectedTab;
					}
					else
					{
						if (!cv_MainScroller.IsFocused)
						{
							cv_MainScroller.ScrollToAsync(v_workingChild, ScrollToPosition.Center, true);
						}

						i_SelectedTab = index;
						cv_MainScroller.SelectedIndex = i_SelectedTab;
					}
					for (int j = 0; j < sl_Dots.Children.Count; j++)
					{
						var c = sl_Dots.Children[j] as Button;
						c.BackgroundColor = j == i_SelectedTab ? Color.Black : Color.Gray;
					}
				};
				sl_Dots.Children.Add(dot);
			}
		}
		/// <summary>
		/// Sends the ids of unseen entries in l_MenuActivities, skipping summary rows with id 0.
		/// Once the call returns, every one of those entries is marked seen locally.
		/// </summary>
		void MarkAsSeen()
		{
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "[ActivityCentre].Mark_As_Seen", new List<Param> {
				new Param("User_Id",DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : DataManager.SingleUser.SingleId),
				new Param("User_Type_Id",DataManager.MultiUser != null ? 2 : 29),
				 new Param("IdList", "idlist", l_MenuActivities.Where(t=>t.Seen==0 && t.Id>0).Select(s=> (object)s.Id).ToArray(),"Input")
			}, res_Seen =>
			{
				DataManager.DataAccess.GetObject<StringResult>(res_Seen);
				foreach (var a in l_MenuActivities) a.Seen = 1;
			});
		}
		/// <summary>
		/// Expects i_Page to be 1 when called with PageCount 1, because later pages are requested
		/// through i_Page. Example with page size 10 and 25 real rows: pages 1, 2 and 3 return 10,
		/// 10 and 5, it stops after page 3 and resets i_Page.
		/// </summary>
		void GetActivity(int PageCount, Bravatec.Xamarin.Forms.Menu.Menu _menu)
		{
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "[ActivityCentre].Get_Feed", new List<Param> {
				new Param("User_Id",DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : DataManager.SingleUser.SingleId),
				new Param("User_Type_Id",DataManager.MultiUser != null ? 2 : 29),
				new Param("Page",PageCount),
				new Param("Page_Size",i_Page_Size)
			}, res =>
			{
				var data = DataManager.DataAccess.GetDataSet<ActivityView>(res);
				// Page 1 replaces the cached events, and later pages append to them. Rows with id
				// 0 are left out of the list.
				if (PageCount == 1)
				{
					DataManager.l_ActivityEvents = data.Where(w => w.Id != 0).ToList();
				}
				else
				{
					DataManager.l_ActivityEvents.AddRange(data.Where(w => w.Id != 0).ToList());
				}
				// Takes the first five of all events loaded so far, so it is recomputed after
				// every page.
				l_MenuActivities = DataManager.l_ActivityEvents.Take<ActivityView>(5).ToList();
				// A full page means more rows may follow. With exactly 20 rows, page 3 comes back
				// empty and the recursion stops there.
				if (data.Count(c => c.Id != 0) == i_Page_Size)
				{
					i_Page++;
					GetActivity(i_Page, _menu);
					return;
				}
				i_Page = 1;
				// The summary row is the last id 0 row of the final page only, since earlier pages
				// return before reaching this point.
				var data2 = data.LastOrDefault(l => l.Id == 0);

				if (data2 != null)
				{
					// The bubble is switched on when the unseen count changes, but it is not
					// switched off when the count stays the same.
					if (DataManager.av_SummaryCount.Unseen_Count != data2.Unseen_Count)
					{
						DataManager.b_ShowActivityBubble = true;
					}
					DataManager.av_SummaryCount = data2;
				}
				else
				{
					DataManager.b_ShowActivityBubble = false;
				}

			});
		}
		/// <summary>
		/// The tapped grid's ClassId carries the news id. An empty, non-numeric or non-positive id
		/// opens the full news page instead of a single item.
		/// </summary>
		void Tap_NewsItem_Tapped(object sender, EventArgs e)
		{


			((NavigationPage)Application.Current.MainPage).BarBackgroundColor = o_options.NavBarBackground;
			((NavigationPage)Application.Current.MainPage).BarTextColor = o_options.NavBarText;
			o_options.FooterFocus = "News";

			//try to parse element id
			var fr_Sender = (Grid)sender;
			int.TryParse(fr_Sender.ClassId, out int i_NewsIdToLoad);
			if (i_NewsIdToLoad > 0)
			{
				var o_NewsItem = l_DrawNews.FirstOrDefault(f => f.NewsId == i_NewsIdToLoad);
				HelperMethods.OpenNewsItem(DataManager, o_NewsItem);
			}
			else
			{
				o_options.FooterFocus = "News";
				Application.Current.MainPage.Navigation.PushAsync(new NewsPage(DataManager, 0, 0));
			}
		}
		/// <summary>
		/// Loads the news of the last year.
		/// </summary>
		public void GetNews()
		{
			// Covers the 365 days up to now. The results are handled asynchronously by
			// GetNewsCompleted.
			DateTime dt_To = DateTime.Now;
			DateTime dt_From = dt_To - TimeSpan.FromDays(365);
			List<Param> Params = new List<Param> {
				new Param("Session",DataManager.SessionId),
				new Param("To",dt_To),
				new Param("From",dt_From)
			};


			DataManager.DataAccess.GetData("GetAzureNewsDateRange", Params, GetNewsCompleted);
		}
		/// <summary>
		/// ClassId picks the network. An unrecognised ClassId is treated as the URL itself, or as
		/// "Coming Soon", which shows an alert titled with the frame's AutomationId.
		/// </summary>
		void Tap_SocialMedia_Tapped(object sender, EventArgs e)
		{
			var fr_Sender = (Frame)sender;
			var l_Links = new List<Generic_Configuration>();
			int keyId = 0;
			string DefaultLink = "";
			Generic_Configuration OpenLink = null;

			switch (fr_Sender.ClassId)
			{
				case "Facebook":
					keyId = 406;
					DefaultLink = "https://www.facebook.com";
					break;
				case "Twitter":
					keyId = 407;
					DefaultLink = "https://www.twitter.com";
					break;
				case "Instagram":
					keyId = 1432;
					DefaultLink = "https://www.instagram.com";
					break;
				case "LinkedIn":
					keyId = 408;
					DefaultLink = "https://www.linkedin.com";
					break;
				default:
					DefaultLink = fr_Sender.ClassId;
					break;
			}
			if (DefaultLink == "Coming Soon")
			{
				Application.Current.MainPage.DisplayAlert(fr_Sender.AutomationId, "Coming Soon", "OK");
				return;
			}
			Device.BeginInvokeOnMainThread(() =>
			{
				// Only unrecognised ClassIds leave keyId at 0 and open directly. Known networks
				// first look up a configured link.
				if (keyId == 0)
				{
					Launcher.OpenAsync(new Uri(DefaultLink));
				}
				else
				{
					DataManager.DataAccess.GetData("Get_Keyed_Generic_Configurations", new List<Param> {
						new Param("Batch",DataManager.DefaultBatch),
						new Param("Session",DataManager.SessionId),
						new Param("KeyId",keyId==0?406:keyId)
					}, getOptions =>
				   {
					   l_Links = DataManager.DataAccess.GetList<Generic_Configuration>(getOptions);
					   // Uses the first configuration with a non-empty value, and falls back to
					   // the network's home page when there is none.
					   OpenLink = l_Links.FirstOrDefault(f => f.Value != null && f.Value != "");
					   Launcher.OpenAsync(new Uri(OpenLink == null ? DefaultLink : OpenLink.Value));
				   });
				}
			});
		}
		/// <summary>
		/// The shown title comes from Options.PageTitles when tileName is mapped there, but Token
		/// and the click events use the raw tileName. icon is drawn on the tile and svgIcon on the
		/// sidebar.
		/// </summary>
		public static MenuTile AddToSideBarPanel(MainMenuV3 layout,
			string tileName,
			SvgImageSource icon,
			int? genericConfigKey = null,
			BooleanDelegate visibilityAction = null,
			bool showTile = true,
			SvgImageSource svgIcon = null, string description = "",
			bool showOnSideBar = true)
		{
			var tile = new MenuTile
			{
				IsButton = true,
				GenericConfigKey = genericConfigKey,
				Actions = new Dictionary<string, BooleanDelegate>()
				{
					{ "visibility",  visibilityAction}
				},
				IsVisible = showTile,
				Token = tileName,
				ButtonClickEvents = GenerateButtonClicks(tileName, layout, genericConfigKey),
				CanScroll = false,
				Width = 1,
				Height = 1
			};
			tile.Content = CreateTileContent(tile, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, tileName, icon, layout.Options, description);
			if (showOnSideBar)
			{
				AddNavigationBarButton(layout, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, tile, svgIcon);
			}
			return tile;
		}
		static void AddNavigationBarButton(MainMenuV3 layout, string tileName, MenuTile tile, SvgImageSource svgIcon)
		{
			var Item = new MenuSidebarItem
			{
				Title = tileName.Format(layout.Options.MenuTileTextType),
				ButtonClickEvents = tile.ButtonClickEvents,
				Token = tile.Token,
				DividerRow = new GridLength(0, GridUnitType.Absolute),
				BackgroundColor = Color.White,
				TextColor = Color.Black,
				FontSize = 15,
				Margin = 5,
				ImgIcon = svgIcon,
				TextFontFamily = layout.o_options.TextFamilyBold
			};
			// The count is shown as text and also turns on the bubble when it is above zero.
			var NotificationBubbles = GetNotificationBubbleCount(Item);

			Item.NotificationCount = NotificationBubbles.ToString();
			Item.ShowNotification = NotificationBubbles > 0;
			// Once an item with an empty title exists, new entries other than Account, Help and
			// Log Out go four places from the end, so those last four entries stay at the bottom.
			// With 10 items the new one goes in at index 6.
			if (layout._menuNavigationItems.Count(c => c.Title == "") > 0 && !new string[] { "Account", "Help", "Log Out" }.Contains(tile.Token))
			{
				layout._menuNavigationItems.Insert(layout._menuNavigationItems.Count - 4, Item);
			}
			else
			{
				layout._menuNavigationItems.Add(Item);
			}
		}

		/// <summary>
		/// One 50-high cell holds a rounded background box with the content grid on top. The
		/// content grid has a star-width icon column, an auto-width title column and a fixed 25
		/// column for the notification bubble.
		/// </summary>
		public static Grid CreateTileContent(MenuTile tile, string tileName, string id, SvgImageSource icon, Options options, string Description)
		{
			#region Variables
			var color = options.Primary;
			Grid grid = new Grid
			{
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(5, 5),
				ColumnSpacing = 5,
				RowSpacing = 0
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			var tc = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5, 0)
			};
			tc.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			tc.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			tc.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(25, GridUnitType.Absolute)
			});
			#endregion

			//Setup tile background
			grid.Children.Add(new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 5,
				BackgroundColor = color
			});

			//Setup icon
			tc.Children.Add(new SvgCachedImage
			{
				DownsampleToViewSize = true,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				Margin = 0,
				Source = icon
			});

			//Setup Inner text
		
			var label = new Label
			{
				Text = tileName,
				TextColor = Color.White,
				BackgroundColor = Color.Transparent,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = options.TextFamily,
				FontSize = 14
			};
			tc.Children.Add(label, 1, 0);

			// The bubble comes from the tile's own generic notification state and goes in the
			// 25-wide last column.
			var multi = AddGenericNotificationBubble(options, tile);

			multi.Margin = new Thickness(0, 10);


			multi.HorizontalOptions = LayoutOptions.Start;
			multi.VerticalOptions = LayoutOptions.Center;
			tc.Children.Add(multi, 2, 0);
			grid.Children.Add(tc);
			return grid;
		}
		#endregion
	}
}

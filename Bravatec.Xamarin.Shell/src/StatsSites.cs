/*
 * Loads the user's sites, then one stats summary per site, and lists each site as a row whose four
 * coloured columns are sized by its counts of passed, failed, part-complete and not-started
 * courses. GetSites calls the GetSites procedure, keeps sites with a positive SiteMultiUserId
 * sorted by name, and starts one nextgendescendantstatssummary call per site. Each callback stores
 * its result in d_Summaries, and the callback that brings the count up to the number of sites
 * queues DrawSites on the main thread. DrawSites hides the spinner, builds one SiteStatsRow per
 * site and shows "No sites" when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Site Stats: the user's sites, each with a bar of its staff's courses passed, failed, part complete and not started
	/// </summary>
	public class StatsSites : ContentPage
	{
		/// <summary>
		/// Used by both the legend labels and the bar columns, so the two match.
		/// </summary>
		private static readonly Color c_Passed = Color.FromHex("#4CAF50");
		private static readonly Color c_Failed = Color.FromHex("#E53935");
		private static readonly Color c_PartComplete = Color.FromHex("#FFB300");

		private DataManager DataManager;
		private ListView lv_Sites;
		private ActivityIndicator ai_Loading;
		private Label lbl_NoSites;

		private List<Site_View> l_Sites = new List<Site_View>();
		/// <summary>
		/// Keyed by the Site_View instances in l_Sites; a failed or empty call stores null, which
		/// still counts toward the total the page waits for.
		/// </summary>
		private Dictionary<Site_View, MIRIVONextGenDescendantSummary> d_Summaries = new Dictionary<Site_View, MIRIVONextGenDescendantSummary>();

		public StatsSites(DataManager dataManager)
		{
			DataManager = dataManager;

			// A "Site Stats" entry in PageTitles replaces the default title.
			Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Site Stats") ? DataManager.Options.PageTitles["Site Stats"] : "Site Stats";
			BackgroundColor = DataManager.Options.PageBackground;

			StackLayout sl_Legend = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 5),
				Spacing = 10,
				BackgroundColor = Color.White
			};
			sl_Legend.Children.Add(new Label { Text = "Passed", FontSize = 12, TextColor = c_Passed });
			sl_Legend.Children.Add(new Label { Text = "Failed", FontSize = 12, TextColor = c_Failed });
			sl_Legend.Children.Add(new Label { Text = "Part Complete", FontSize = 12, TextColor = c_PartComplete });
			sl_Legend.Children.Add(new Label { Text = "Not Started", FontSize = 12, TextColor = DataManager.Options.DarkGrey });

			lv_Sites = new ListView
			{
				RowHeight = 50,
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(typeof(ListViewSiteStats))
			};
			// Rows have no tap action; clearing the selection keeps a tapped row from staying
			// highlighted.
			lv_Sites.ItemTapped += (sender, e) => lv_Sites.SelectedItem = null;

			ai_Loading = new ActivityIndicator
			{
				Color = DataManager.Options.ActivityIndicatorColor,
				IsVisible = true,
				IsRunning = true,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			lbl_NoSites = new Label
			{
				Text = "No sites",
				IsVisible = false,
				FontSize = 16,
				TextColor = DataManager.Options.DarkText,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			Grid g_Main = new Grid { RowSpacing = 0, Padding = 0 };
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Main.Children.Add(sl_Legend, 0, 0);
			g_Main.Children.Add(lv_Sites, 0, 1);
			// List, spinner and label share row 1; DrawSites decides which of them is visible.
			g_Main.Children.Add(ai_Loading, 0, 1);
			g_Main.Children.Add(lbl_NoSites, 0, 1);

			Content = g_Main;

			GetSites();
		}

		private void GetSites()
		{
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, result =>
			{
				try
				{
					// The site's SiteMultiUserId is the parameter of its summary call, so sites
					// where it is 0 or less are dropped.
					l_Sites = DataManager.DataAccess.GetList<Site_View>(result).Where(w => w.SiteMultiUserId > 0).OrderBy(o => o.SiteName).ToList();
				}
				catch (Exception ex)
				{
					// On a failure the list is emptied, so the page goes on to show "No sites"
					// instead of a spinner that never stops.
					l_Sites = new List<Site_View>();
					DataManager.GenericFaultHandling(ex);
				}

				// With no sites no summary callback would ever run, so drawing is queued here
				// instead.
				if (l_Sites.Count == 0)
				{
					Device.BeginInvokeOnMainThread(DrawSites);
					return;
				}

				// Each site gets its own server call; the callbacks can arrive in any order and on
				// other threads.
				foreach (Site_View site in l_Sites.ToList())
				{
					DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "nextgendescendantstatssummary", new List<Param> { new Param("MultiUserId", site.SiteMultiUserId) }, res =>
					{
						MIRIVONextGenDescendantSummary summary = null;

						try
						{
							summary = DataManager.DataAccess.GetList<MIRIVONextGenDescendantSummary>(res, true, null).FirstOrDefault();
						}
						catch (Exception ex)
						{
							DataManager.GenericFaultHandling(ex);
						}

						bool b_AllReturned;
						// The write and the count happen under one lock, so with 3 sites only the
						// callback whose entry makes Count reach 3 sees b_AllReturned true.
						lock (d_Summaries)
						{
							d_Summaries[site] = summary;
							b_AllReturned = d_Summaries.Count == l_Sites.Count;
						}

						if (b_AllReturned)
						{
							Device.BeginInvokeOnMainThread(DrawSites);
						}
					});
				}
			});
		}

		private void DrawSites()
		{
			ai_Loading.IsRunning = false;
			ai_Loading.IsVisible = false;

			List<SiteStatsRow> l_Rows = new List<SiteStatsRow>();

			foreach (Site_View site in l_Sites)
			{
				MIRIVONextGenDescendantSummary summary;
				// A site with no entry leaves summary null, which the ?? 0 fallbacks below turn
				// into zero counts.
				d_Summaries.TryGetValue(site, out summary);

				SiteStatsRow row = new SiteStatsRow
				{
					NameText = string.IsNullOrWhiteSpace(site.SiteName) ? site.Description : site.SiteName,
					TextColour = DataManager.Options.DarkText,
					BackgroundColour = Color.White,
					DividerColour = DataManager.Options.LightGrey,
					Col1Colour = c_Passed,
					Col2Colour = c_Failed,
					Col3Colour = c_PartComplete,
					Col4Colour = DataManager.Options.LightGrey,
					Col1Width = BarWidth(summary?.NoPassed ?? 0),
					Col2Width = BarWidth(summary?.Failed ?? 0),
					Col3Width = BarWidth(summary?.PartComplete ?? 0),
					Col4Width = BarWidth(summary?.NotStarted ?? 0)
				};

				// nothing to show: the whole bar is "not started"
				if (summary == null || summary.NoPassed + summary.Failed + summary.PartComplete + summary.NotStarted == 0)
				{
					// Every other column is 0 wide in this case, so one star makes the whole bar
					// grey.
					row.Col4Width = new GridLength(1, GridUnitType.Star);
				}

				l_Rows.Add(row);
			}

			// A new list is assigned on each draw rather than an existing one being changed.
			lv_Sites.ItemsSource = l_Rows;
			lbl_NoSites.IsVisible = l_Rows.Count == 0;
		}

		private static GridLength BarWidth(int Count)
		{
			// Counts become star weights, so the columns share the bar in proportion: passed 3,
			// failed 1, the rest 0 gives 3* and 1*, three quarters green and one quarter red, with
			// the zero columns at 0 pixels.
			return Count > 0 ? new GridLength(Count, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
		}

		/// <summary>
		/// A row of the list, as ListViewSiteStats binds it
		/// </summary>
		public class SiteStatsRow
		{
			public string NameText { get; set; }
			public Color TextColour { get; set; }
			public Color BackgroundColour { get; set; }
			public Color DividerColour { get; set; }
			/// <summary>
			/// Widths and colours pair by number: 1 passed, 2 failed, 3 part complete, 4 not
			/// started.
			/// </summary>
			public GridLength Col1Width { get; set; }
			public GridLength Col2Width { get; set; }
			public GridLength Col3Width { get; set; }
			public GridLength Col4Width { get; set; }
			public Color Col1Colour { get; set; }
			public Color Col2Colour { get; set; }
			public Color Col3Colour { get; set; }
			public Color Col4Colour { get; set; }
		}
	}
}

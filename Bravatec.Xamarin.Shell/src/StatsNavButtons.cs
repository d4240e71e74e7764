/*
 * Builds a horizontal strip of stats tabs and routes taps on them to the parent Stats page. MY
 * STATS and TIMELINE are always added. DESCENDANTS and EMPLOYEES are added only when the user has
 * descendants. The tab for CurrentPage takes the primary colour. Each other tab, when tapped, logs
 * the tap through DataManager.RecordActivity and calls SwitchPage. The first tab's label is kept
 * so ChangeMyStatsLabel can rename it later. DelayedScrollIntoView, called both by the constructor
 * and from outside, scrolls the strip right after half a second when one of the last two tabs is
 * current.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Nav Buttons For Stats
	/// </summary>
	public class StatsNavButtons : ScrollView
	{
		// Declare Private Objects
		StatsPage sp_CurrentPage;
		/// <summary>
		/// Row of tab grids; its measured Width is exposed by StatNavButtonsWidth and used for the
		/// scroll offset.
		/// </summary>
		StackLayout sl;
		double d_DeviceWidth;
		Stats s_ParentPage;
		/// <summary>
		/// Kept as a field, unlike the other captions, so ChangeMyStatsLabel can rename the first
		/// tab after construction.
		/// </summary>
		FontLabel fl_NameLabel;

		// Declare internal Objects
		internal double StatNavButtonsWidth { get { return sl.Width; } }


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="DataManager">The DataManager instance from the App class.</param>
		/// <param name="StatsCarousel">The Stats page instance</param>
		/// <param name="CurrentPage">The current stats page.</param>
		public StatsNavButtons(DataManager DataManager, Stats StatsCarousel, StatsPage CurrentPage)
		{
			// Assign local objects
			s_ParentPage = StatsCarousel;
			sp_CurrentPage = CurrentPage;
			
			// Initialise Control
			this.BackgroundColor = DataManager.Options.PageBackground;
			this.Padding = 0;
			this.HeightRequest = 50;
			this.Orientation = ScrollOrientation.Horizontal;

			// Declare Local Objects
			sl = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(10, 5, 5, 5),
				Spacing = 6
			};
			this.Content = sl;


			// --------------------------------
			// Individual Stats Button
			// --------------------------------
			Grid g_IndStatsBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = Color.Transparent };
			fl_NameLabel = new FontLabel()
			{
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 12,
				TextColor = CurrentPage == StatsPage.MyStats ? DataManager.Options.Primary : DataManager.Options.Secondary,
				Text = "MY STATS",
				FontFamily = DataManager.Options.TextFamilyLight
			};

			// A StatsTitles entry under "MY STATS" overrides the caption; a null map or a missing
			// key keeps "MY STATS".
			fl_NameLabel.Text = DataManager.Options.StatsTitles != null && DataManager.Options.StatsTitles.Keys.Contains("MY STATS") ? DataManager.Options.StatsTitles["MY STATS"] : "MY STATS";

			g_IndStatsBtn.Children.Add(fl_NameLabel);
			sl.Children.Add(g_IndStatsBtn);
			// The current page's tab gets no tap handler, so only the other tabs switch pages.
			if (CurrentPage != StatsPage.MyStats)
				g_IndStatsBtn.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(() =>
					{
						// Animate the button
						g_IndStatsBtn.Opacity = 0.5;
						g_IndStatsBtn.FadeTo(1, 250);
						// Each handler records the tap through DataManager, with text naming its
						// target, before switching; the flash animation is not awaited.
						DataManager.RecordActivity(34, "Stats - Nav Button - My Stats");
						StatsCarousel.SwitchPage(StatsPage.MyStats);
					})
				});

			// --------------------------------
			// Training Record Button
			// --------------------------------
			Grid g_TrainingRecordBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = Color.Transparent };
			g_TrainingRecordBtn.Children.Add(new FontLabel()
			{
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 12,
				TextColor = CurrentPage == StatsPage.Timeline ? DataManager.Options.Primary : DataManager.Options.Secondary,
				Text = "TIMELINE",
				FontFamily = DataManager.Options.TextFamilyLight
			});
			sl.Children.Add(g_TrainingRecordBtn);
			if (CurrentPage != StatsPage.Timeline)
				g_TrainingRecordBtn.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command(() =>
					{
						// Animate the button
						g_TrainingRecordBtn.Opacity = 0.5;
						g_TrainingRecordBtn.FadeTo(1, 250);
						DataManager.RecordActivity(34, "Stats - Nav Button - Timeline");
						StatsCarousel.SwitchPage(StatsPage.Timeline);
					})
				});

			// If user has any descendants, put descendant-based stats/employees buttons
			if (DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value)
			{
				// --------------------------------
				// Descendants Stats Button
				// --------------------------------
				Grid g_DescStatsBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = Color.Transparent };
				// These two tabs exist only when HasDescendants holds true; a null value is
				// treated as having none.
				g_DescStatsBtn.Children.Add(new FontLabel()
				{
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 12,
					TextColor = CurrentPage == StatsPage.DescStats ? DataManager.Options.Primary : DataManager.Options.Secondary,
					Text = "DESCENDANTS",
					FontFamily = DataManager.Options.TextFamilyLight
				});
				sl.Children.Add(g_DescStatsBtn);
				if (CurrentPage != StatsPage.DescStats)
					g_DescStatsBtn.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						Command = new Command(() =>
						{
							// Animate the button
							g_DescStatsBtn.Opacity = 0.5;
							g_DescStatsBtn.FadeTo(1, 250);
							DataManager.RecordActivity(34, "Stats - Nav Button - Desc Stats");
							StatsCarousel.SwitchPage(StatsPage.DescStats);
						})
					});

				// --------------------------------
				// Hierarchy Button
				// --------------------------------
				Grid g_HierarchyBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = Color.Transparent };
				g_HierarchyBtn.Children.Add(new FontLabel()
				{
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 12,
					TextColor = CurrentPage == StatsPage.Employees ? DataManager.Options.Primary : DataManager.Options.Secondary,
					Text = "EMPLOYEES",
					FontFamily = DataManager.Options.TextFamilyLight
				});
				sl.Children.Add(g_HierarchyBtn);
				if (CurrentPage != StatsPage.Employees)
					g_HierarchyBtn.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						Command = new Command(() =>
						{
							// Animate the button
							g_HierarchyBtn.Opacity = 0.5;
							g_HierarchyBtn.FadeTo(1, 250);
							DataManager.RecordActivity(34, "Stats - Nav Button - Employees");
							StatsCarousel.SwitchPage(StatsPage.Employees);
						})
					});
			}

			// At this point d_DeviceWidth still holds its default 0, so the scheduled offset is
			// the row's full measured width, clamped at 0.
			DelayedScrollIntoView(d_DeviceWidth);
		}

		/// <summary>
		/// Changes the label showing the name of the person being stats
		/// </summary>
		/// <param name="Name"></param>
		internal void ChangeMyStatsLabel(string Name = "MY STATS")
		{
			// Uppercases the given name to match the other captions; a call without an argument
			// restores "MY STATS", and a null Name throws.
			this.fl_NameLabel.Text = Name.ToUpper();
		}

		internal void DelayedScrollIntoView(double DeviceWidth)
		{
			d_DeviceWidth = DeviceWidth;
			// The half-second delay lets the row be laid out and its Width measured;
			// ScrollIntoView returns false, so the timer fires once.
			Device.StartTimer(TimeSpan.FromSeconds(0.5), ScrollIntoView);
		}
		bool ScrollIntoView()
		{
			// Only Employees and DescStats, the tabs placed last in the row, cause a scroll; other
			// pages leave the strip at its start.
			if (sp_CurrentPage == StatsPage.Employees || sp_CurrentPage == StatsPage.DescStats)
			{
				// Offset that aligns the row's right end with the screen edge: a row 480 wide on a
				// 360-wide screen gives 120, and narrower rows clamp to 0.
				var _posX = sl.Width - d_DeviceWidth;
				if (_posX < 0) _posX = 0;
				this.ScrollToAsync(_posX - ((sp_CurrentPage == StatsPage.Timeline && _posX > 50) ? 50 : 0), 0, true);
			}
			// Returning false ends the Device.StartTimer repetition after this single run.
			return false;
		}

	}
}

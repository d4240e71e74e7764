/*
 * Builds a two-row grid with a horizontally scrolling strip of button headers on top and one body
 * grid below, where every tab's content sits in the same cell and only the selected one is
 * visible. AddTab appends a header and its content. Every selection change goes through Select,
 * which hides and recolours the previous tab, shows the new one and scrolls its header to the
 * centre. RemoveTab only flags the tab and hides its header, so ReAddTab can bring it back by
 * title without adding the content again. ClearTabs drops every tab, including removed ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// A row of tab headers that scrolls sideways, above the content of the selected tab.
	/// Removed tabs keep their content and come back with ReAddTab.
	/// </summary>
	public class SideScrollingTabControl : Grid
	{
		/// <summary>
		/// Per-tab state; a Removed tab keeps its entry in l_Tabs and its content in the body grid,
		/// only its header is hidden.
		/// </summary>
		class Tab
		{
			public string Title;
			public View Content;
			public Button Header;
			public bool Removed;
		}

		/// <summary>
		/// Source of the header font size and of the selected and unselected header colours.
		/// </summary>
		readonly DataManager DataManager;
		/// <summary>
		/// Written to the debug output, followed by the tab title, on each header click.
		/// </summary>
		readonly string s_TrackingPrefix;

		/// <summary>
		/// Every tab in the order added, removed ones included; RemoveTab picks its fallback
		/// selection from the front of this list.
		/// </summary>
		readonly List<Tab> l_Tabs = new List<Tab>();
		readonly StackLayout sl_Headers;
		readonly ScrollView sv_Headers;
		readonly Grid g_Body;
		/// <summary>
		/// Null when there are no tabs or every tab was removed; AddTab and ReAddTab select a tab
		/// automatically while it is null.
		/// </summary>
		Tab t_Selected;

		public SideScrollingTabControl(DataManager dataManager, string trackingPrefix, Page parentPage)
		{
			DataManager = dataManager;
			s_TrackingPrefix = trackingPrefix;

			RowSpacing = 0;
			ColumnSpacing = 0;
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			sl_Headers = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 2
			};
			sv_Headers = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				Content = sl_Headers
			};
			// One cell for all contents, so they overlap and visibility alone decides which one
			// shows.
			g_Body = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

			Children.Add(sv_Headers, 0, 0);
			Children.Add(g_Body, 0, 1);
		}

		public void ClearTabs()
		{
			l_Tabs.Clear();
			sl_Headers.Children.Clear();
			g_Body.Children.Clear();
			t_Selected = null;
		}

		public void AddTab(string title, View content, bool selected)
		{
			var tab = new Tab
			{
				Title = title,
				Content = content,
				Header = new Button
				{
					Text = title,
					FontSize = DataManager.Options.SecondaryTextSize
				}
			};
			// The handler captures the Tab object, not the title, so a click always selects its
			// own tab even when another tab has the same title.
			tab.Header.Clicked += (sender, e) =>
			{
				Debug.WriteLine(s_TrackingPrefix + title);
				Select(tab);
			};
			// Hidden on arrival so adding a tab never shows two contents at once; only Select
			// makes content visible.
			content.IsVisible = false;

			l_Tabs.Add(tab);
			sl_Headers.Children.Add(tab.Header);
			g_Body.Children.Add(content);

			// The first tab added is selected even when selected is false: AddTab("A", a, false)
			// then AddTab("B", b, true) leaves B selected and A's header white.
			if (selected || t_Selected == null)
			{
				Select(tab);
			}
			else
			{
				ColourHeader(tab, false);
			}
		}

		public void SelectTab(string title)
		{
			var tab = Find(title);
			// Unknown titles and removed tabs are ignored.
			if (tab != null && !tab.Removed)
			{
				Select(tab);
			}
		}

		public void RemoveTab(string title)
		{
			var tab = Find(title);
			if (tab == null || tab.Removed)
			{
				return;
			}

			// If this tab is not the selected one its content is already hidden, so only the flag
			// and header change.
			tab.Removed = true;
			tab.Header.IsVisible = false;
			if (t_Selected == tab)
			{
				// The fallback is the earliest remaining tab in l_Tabs, not the neighbour of the
				// removed one.
				var next = l_Tabs.FirstOrDefault(t => !t.Removed);
				if (next != null)
				{
					Select(next);
				}
				else
				{
					// No tab remains, so the content is hidden and the selection cleared; the next
					// AddTab or ReAddTab then selects.
					tab.Content.IsVisible = false;
					t_Selected = null;
				}
			}
		}

		public void ReAddTab(string title)
		{
			var tab = Find(title);
			if (tab == null || !tab.Removed)
			{
				return;
			}

			tab.Removed = false;
			tab.Header.IsVisible = true;
			// A restored tab does not take the selection from a tab that already has it.
			if (t_Selected == null)
			{
				Select(tab);
			}
		}

		Tab Find(string title)
		{
			// Exact title match, first one wins, so a later tab with a duplicate title can't be
			// selected, removed or restored by title.
			return l_Tabs.FirstOrDefault(t => t.Title == title);
		}

		void Select(Tab tab)
		{
			// Selecting the current tab again skips the hiding step; only the colouring and the
			// scroll repeat.
			if (t_Selected != null && t_Selected != tab)
			{
				t_Selected.Content.IsVisible = false;
				ColourHeader(t_Selected, false);
			}

			t_Selected = tab;
			tab.Content.IsVisible = true;
			ColourHeader(tab, true);
			// The scroll task is not awaited, so the animation runs on after Select returns.
			sv_Headers.ScrollToAsync(tab.Header, ScrollToPosition.Center, true);
		}

		void ColourHeader(Tab tab, bool selected)
		{
			tab.Header.BackgroundColor = selected ? DataManager.Options.ButtonBackground : Color.White;
			tab.Header.TextColor = selected ? DataManager.Options.ButtonText : DataManager.Options.DarkText;
		}
	}
}

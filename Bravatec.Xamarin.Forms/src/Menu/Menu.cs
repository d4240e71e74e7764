using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
	/// <summary>
	/// The menu page: lays out the tiles, header and footer of a MenuData and raises its
	/// pre-render, render complete and appear handlers.
	/// </summary>
	public class Menu : MenuContainerPage
	{
		/// <summary>
		/// This is the data manager of this page. The static DataManager below is overwritten by
		/// every new menu.
		/// </summary>
		private MenuData _currentMenuData;
		private readonly DataManager _dataManager;

		/// <summary>
		/// Data manager of the logged in user, set by the most recently created menu
		/// </summary>
		public static DataManager DataManager { get; private set; }

		/// <summary>
		/// The app's main menu
		/// </summary>
		public static Menu Instance { get; private set; }

		/// <summary>
		/// The menu that was created or shown last
		/// </summary>
		public static Menu MostRecentMenu { get; private set; }

		/// <summary>
		/// Creates the menu page for the given menu data
		/// </summary>
		/// <param name="menuData">Tiles, layout and handlers of the menu</param>
		/// <param name="dataManager">Data manager of the logged in user</param>
		public Menu(MenuData menuData, DataManager dataManager) : base(true)
		{
			_dataManager = dataManager;
			DataManager = dataManager;
			// The setter links the menu data back to this page through MenuInstance, which Render
			// later compares page types against.
			MenuData = menuData;

			// The first menu becomes the main one. A later menu replaces it only when forced, or
			// when its data is the options' main menu data.
			if (Instance == null || menuData.ForceMainInstance || menuData == dataManager.Options?.MenuData)
			{
				Instance = this;
			}

			MostRecentMenu = this;

			Title = menuData.Title;
			NavigationPage.SetHasNavigationBar(this, menuData.HasNavigationBar);

			// The base constructor skipped setup, so it runs here with this menu's own data. It
			// fills TilesToRender, which CreateMenuLayout reads, so it must come first.
			SetupPage(this, dataManager.Options, menuData, dataManager);

			// Pre-render handlers run before any content exists.
			RaiseHandlers(menuData.PreRenderEventHandlers);

			if (menuData.RenderOnCreation)
			{
				CreateMenuLayout();
			}
			else if (menuData.LoadingViewGenerator != null)
			{
				// The loading view stays until CreateMenuLayout is called from elsewhere.
				Content = menuData.LoadingViewGenerator();
			}
		}

		/// <summary>
		/// The menu data shown by this page
		/// </summary>
		public MenuData MenuData
		{
			get => _currentMenuData;
			set
			{
				_currentMenuData = value;

				if (_currentMenuData != null)
				{
					_currentMenuData.MenuInstance = this;
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			HandleAppearing();
		}

		/// <summary>
		/// Makes this the most recent menu and runs the appear handlers of its menu data
		/// </summary>
		public void HandleAppearing()
		{
			MostRecentMenu = this;

			// The data may have been set to null, in which case only MostRecentMenu is updated.
			if (MenuData == null)
			{
				return;
			}

			RaiseHandlers(MenuData.AppearEventHandlers);
		}

		/// <summary>
		/// Builds the page content from the menu data, then runs the render complete handlers
		/// </summary>
		public void CreateMenuLayout()
		{
			var menuData = MenuData;

			if (menuData == null)
			{
				return;
			}

			Title = menuData.Title;
			BackgroundColor = menuData.BackgroundColor;

			if (menuData.BackgroundImage != null)
			{
				BackgroundImageSource = menuData.BackgroundImage;
			}

			// Page header and footer stay in place when fixed, otherwise they scroll with the tiles
			var scrolling = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			var layout = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			var hasHeader = menuData.HasHeader && menuData.Header != null;
			var hasFooter = menuData.HasFooter && menuData.Footer != null;

			if (hasHeader)
			{
				// A fixed header goes in the outer grid so it stays outside the ScrollView.
				AddRow(menuData.FixedHeader ? layout : scrolling, menuData.HeaderRow, menuData.Header);
			}

			// The tile grid takes all remaining height inside the scrolling part.
			AddRow(scrolling, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, CreateTileGrid(menuData));

			if (hasFooter && !menuData.FixedFooter)
			{
				AddRow(scrolling, menuData.FooterRow, menuData.Footer);
			}

			View body = scrolling;

			if (menuData.CanScroll)
			{
				body = new ScrollView
				{
					Content = scrolling
				};
			}

			// The body sits in a star row between any fixed header and fixed footer.
			AddRow(layout, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, body);

			if (hasFooter && menuData.FixedFooter)
			{
				AddRow(layout, menuData.FooterRow, menuData.Footer);
			}

			// The Content setter hands the layout to Render, which wraps it with the page header
			// and footer on the main thread.
			Content = layout;

			// Rendering is queued on the main thread, so these handlers can run before the new
			// content is on screen.
			RaiseHandlers(menuData.RenderCompleteEventHandlers);
		}

		/// <summary>
		/// Lays the tiles out left to right, top to bottom, each spanning its width and height,
		/// with the tile header above and the tile footer below
		/// </summary>
		private Grid CreateTileGrid(MenuData menuData)
		{
			var grid = new Grid
			{
				Margin = menuData.Margin,
				Padding = menuData.Padding,
				ColumnSpacing = menuData.ColumnSpacing,
				RowSpacing = menuData.RowSpacing
			};

			foreach (var column in menuData.Columns)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width });
			}

			// With no configured columns, the tiles fall back to a single star column.
			if (grid.ColumnDefinitions.Count == 0)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}

			var columnCount = grid.ColumnDefinitions.Count;

			if (menuData.HasTileHeader && menuData.TileHeader != null)
			{
				AddRow(grid, menuData.TileHeaderRow, menuData.TileHeader);
				// The tile header spans every column, including the fallback column.
				Grid.SetColumnSpan(menuData.TileHeader, columnCount);
			}

			// Tile rows are counted from here, so occupancy row 0 is the grid row just below any
			// tile header.
			var firstTileRow = grid.RowDefinitions.Count;
			var tileRows = new List<bool[]>();
			// A null list is treated as no tiles.
			var tiles = menuData.TilesToRender ?? new List<MenuTile>();

			for (var index = 0; index < tiles.Count; index++)
			{
				var tile = tiles[index];
				// Tiles wider than the grid are clamped. For example, width 3 in 2 columns becomes
				// 2. Height is not clamped.
				var width = Math.Min(tile.Width, columnCount);
				var height = tile.Height;

				// Placement is first fit. With 2 columns and tiles 1x1, 2x1, 1x1, they land at row
				// 0 col 0, row 1 cols 0-1, and row 0 col 1, so a later small tile fills an earlier
				// gap.
				FindFreeCell(tileRows, columnCount, width, height, out var row, out var column);

				for (var r = row; r < row + height; r++)
				{
					for (var c = column; c < column + width; c++)
					{
						tileRows[r][c] = true;
					}
				}

				// One RowDefinition is kept per occupancy row, added as placement grows the
				// occupancy list.
				while (grid.RowDefinitions.Count < firstTileRow + tileRows.Count)
				{
					var rowIndex = grid.RowDefinitions.Count - firstTileRow;
					// Row heights come from Rows by index, then RowTemplate, then Auto. For
					// example, with 2 Rows, row 2 onward uses the template (120 by default).
					var template = menuData.Rows.ElementAtOrDefault(rowIndex) ?? menuData.RowTemplate;
					grid.RowDefinitions.Add(new RowDefinition { Height = template != null ? template.Height : GridLength.Auto });
				}

				var view = CreateTileView(tile, index, menuData);
				// The right and bottom arguments are exclusive, so the tile covers width columns
				// and height rows.
				grid.Children.Add(view, column, column + width, firstTileRow + row, firstTileRow + row + height);
			}

			if (menuData.HasTileFooter && menuData.TileFooter != null)
			{
				AddRow(grid, menuData.TileFooterRow, menuData.TileFooter);
				Grid.SetColumnSpan(menuData.TileFooter, columnCount);
			}

			return grid;
		}

		/// <summary>
		/// Finds the first cell, row by row, where a tile of the given size fits, adding rows as needed
		/// </summary>
		private static void FindFreeCell(List<bool[]> rows, int columnCount, int width, int height, out int row, out int column)
		{
			// This loop always ends: width never exceeds columnCount, so a block of fresh empty
			// rows always fits.
			for (row = 0; ; row++)
			{
				// Rows row through row+height-1 must exist before their cells can be checked.
				while (rows.Count < row + height)
				{
					rows.Add(new bool[columnCount]);
				}

				for (column = 0; column + width <= columnCount; column++)
				{
					var free = true;

					for (var r = row; r < row + height && free; r++)
					{
						for (var c = column; c < column + width && free; c++)
						{
							free = !rows[r][c];
						}
					}

					if (free)
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Wraps a tile's content: margin, scrolling, palette colour and the tap for button tiles
		/// </summary>
		private View CreateTileView(MenuTile tile, int index, MenuData menuData)
		{
			// A tile with no content still gets a cell, and a tap target when it is a button.
			View content = tile.Content ?? new BoxView { BackgroundColor = Color.Transparent };
			// A view can have only one parent, and the content may still sit in the holder from a
			// previous render.
			Detach(content);

			if (tile.CanScroll)
			{
				content = new ScrollView
				{
					Content = content
				};
			}

			var holder = new ContentView
			{
				Padding = new Thickness(tile.WiderMargin ? tile.Margin * 2 : tile.Margin, tile.Margin),
				Content = content
			};

			var colour = tile.BespokeColor;

			if (colour == null && menuData.ColorPalette != null && menuData.ColorPalette.Length > 0)
			{
				// The palette cycles by position in TilesToRender. With 3 colours, tile 4 gets
				// colour 1. Hidden tiles therefore shift the colours of those after them.
				colour = menuData.ColorPalette[index % menuData.ColorPalette.Length];
			}

			if (colour != null && menuData.ColorIdentifiers != null)
			{
				// Only the content is recoloured, never the holder itself.
				ApplyColour(content, colour.Value, menuData.ColorIdentifiers);
			}

			if (tile.IsButton)
			{
				var tap = new TapGestureRecognizer();
				// The tap is on the holder, so the padding around the content also responds.
				tap.Tapped += (sender, e) => OnTileTapped(tile, sender, e);
				holder.GestureRecognizers.Add(tap);
			}

			return holder;
		}

		private async void OnTileTapped(MenuTile tile, object sender, EventArgs e)
		{
			// The offline check matches this exact status text. Without a registered settings
			// manager, the check is skipped.
			if (tile.UnavailableOffline
				&& DependencyService.Get<ISettingsManager>()?.InternetConnectionStatus() == "no connection")
			{
				await DisplayAlert("No internet connection available", "Unavailable in offline mode", "OK");
				return;
			}

			// Handlers run over a copy, so they can change ButtonClickEvents while running.
			foreach (var handler in tile.ButtonClickEvents.ToList())
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Colours the views of a tile whose ClassId is one of the colour identifiers
		/// </summary>
		private static void ApplyColour(View view, Color colour, List<string> identifiers)
		{
			if (view == null)
			{
				return;
			}

			// Only Grid, StackLayout, ScrollView and ContentView are searched. Children of other
			// containers are not coloured.
			if (view.ClassId != null && identifiers.Contains(view.ClassId))
			{
				view.BackgroundColor = colour;
			}

			switch (view)
			{
				case Grid grid:
					foreach (var child in grid.Children)
					{
						ApplyColour(child, colour, identifiers);
					}
					break;
				case StackLayout stack:
					foreach (var child in stack.Children)
					{
						ApplyColour(child, colour, identifiers);
					}
					break;
				case ScrollView scroll:
					ApplyColour(scroll.Content, colour, identifiers);
					break;
				case ContentView contentView:
					ApplyColour(contentView.Content, colour, identifiers);
					break;
			}
		}

		private static void AddRow(Grid grid, RowDefinition row, View view)
		{
			// Only the height is copied into a new RowDefinition. A null row gives Auto.
			grid.RowDefinitions.Add(new RowDefinition { Height = row != null ? row.Height : GridLength.Auto });
			Detach(view);
			// The view goes in column 0. Callers that need full width set the span themselves.
			grid.Children.Add(view, 0, grid.RowDefinitions.Count - 1);
		}

		/// <summary>
		/// Takes a view out of the layout it was put in by an earlier render
		/// </summary>
		private static void Detach(View view)
		{
			// A view with no parent, or with another parent type, is left as is.
			switch (view.Parent)
			{
				case Grid grid:
					grid.Children.Remove(view);
					break;
				case StackLayout stack:
					stack.Children.Remove(view);
					break;
				case ScrollView scroll:
					scroll.Content = null;
					break;
				case ContentView contentView:
					contentView.Content = null;
					break;
			}
		}

		private void RaiseHandlers(List<EventHandler<MenuEventArgs>> handlers)
		{
			if (handlers == null)
			{
				return;
			}

			var args = new MenuEventArgs
			{
				Menu = this,
				Options = _dataManager.Options,
				DataManager = _dataManager
			};

			// A copy is iterated, so handlers may add or remove handlers from the list.
			foreach (var handler in handlers.ToList())
			{
				handler(this, args);
			}
		}
	}
}

using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// ViewCell used in ListView to form a row of an icon and a title without a description
	/// (a playlist, a person who reacted to a post): binds IconUrl, TitleText, TextColour, BackgroundColour and DividerColour
	/// </summary>
	public class ListViewRowWithIconNoDesc : ViewCell
	{
		public const int IconSize = 38;

		public ListViewRowWithIconNoDesc()
		{
			var rootGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(55) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				}
			};
			rootGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

			var icon = new CachedImage
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				DownsampleWidth = IconSize,
				DownsampleHeight = IconSize,
				DownsampleToViewSize = true,
				Margin = new Thickness(5)
			};
			icon.WidthRequest = icon.HeightRequest = IconSize;
			icon.SetBinding(CachedImage.SourceProperty, "IconUrl");
			rootGrid.Children.Add(icon, 0, 0);

			var title = new Label
			{
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 16,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			title.SetBinding(Label.TextProperty, "TitleText");
			title.SetBinding(Label.TextColorProperty, "TextColour");
			rootGrid.Children.Add(title, 1, 0);

			var divider = new BoxView
			{
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
			// Spans both columns in row 0; being End-aligned, it overlays the bottom edge of the
			// row.
			rootGrid.Children.Add(divider, 0, 2, 0, 1);

			View = rootGrid;
		}
	}
}

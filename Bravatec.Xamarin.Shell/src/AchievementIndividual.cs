/*
 * Builds a detail page for one achievement. The upper half shows a centred badge over a backing
 * image, and the lower half shows the name, description and lock status. The badge shows a lock
 * image unless the item's Achieved value is exactly 1, in which case its icon is loaded from a
 * remote address built from the item's icon path. All content is set once in the constructor, so
 * later changes to the item are not reflected.
 */
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class AchievementIndividual : MenuContainerPage
	{
		DataManager dataManager = null;
		Options Options;

		AchievementItems ai_Item;

		public AchievementIndividual(DataManager dm, Options options, AchievementItems ai) : base(false)
		{
			dataManager = dm;
			Options = options;
			ai_Item = ai;

			Title = ai_Item.Name;

			// Two equal star rows split the page height evenly between the badge area and the text
			// area.
			Grid mainGrid = new Grid();
			mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			// The 3x3 grid has an Auto centre cell between star rows and columns, so the badge at
			// cell (1,1) stays centred at its requested 170 size while the outer cells take the
			// remaining space.
			Grid opGrid = new Grid();
			opGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			opGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			opGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			opGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			opGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
			opGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			Image imageBacking = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"), Aspect = Aspect.AspectFill };
			Grid.SetColumnSpan(imageBacking, 3);

			Image achImage = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.stamp_lock.png"), Aspect = Aspect.AspectFill, WidthRequest = 170, HeightRequest = 170 };

			// Any value other than 1, such as 0 or 2, keeps the lock image; the status label below
			// uses the same test.
			if (ai_Item.Achieved == 1)
			{
				achImage.Source = "https://cdn.example/genericachievement/" + ai_Item.CDN_Icon_Address;
			}

			// The backing is added before the badge so it is drawn underneath, and spanning all
			// three rows and columns makes it fill the area behind it.
			opGrid.Children.Add(imageBacking, 0, 0);
			opGrid.Children.Add(achImage, 1, 1);
			Grid.SetColumnSpan(imageBacking, 3);
			Grid.SetRowSpan(imageBacking, 3);

			Grid leftColumn = new Grid();
			leftColumn.Padding = new Thickness(10, 20, 10, 20);
			// The name row sizes to its text; of the remaining height, the description gets two
			// thirds (2*) and the status one third (1*).
			leftColumn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			leftColumn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
			leftColumn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			Label name = new FontLabel { Text = ai.Name, TextColor = Color.Black, FontSize = 28, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily };
			Label desc = new Label { Text = ai.Description, TextColor = Color.Black, FontSize = 22, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
			Label unlockText = new FontLabel { Text = ai_Item.Achieved == 1 ? "Unlocked" : "Locked", TextColor = Color.Black, FontSize = 18, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily };

			// Adding a child without coordinates places it at row 0, column 0.
			leftColumn.Children.Add(name);
			leftColumn.Children.Add(desc, 0, 1);
			leftColumn.Children.Add(unlockText, 0, 2);

			mainGrid.Children.Add(opGrid, 0, 0);
			mainGrid.Children.Add(leftColumn, 0, 1);


			Content = mainGrid;
		}
	}
}

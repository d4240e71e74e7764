/*
 * Builds a list cell whose text, colours, fonts, hint visibility and context action all come from
 * bindings to the row's BindingContext. A three-column grid puts the title and manager in a middle
 * column that takes the spare width, the date and status right-aligned in an auto-width column,
 * and an orange hint strip in a fixed 5-unit left column beside the two text rows. A 1-unit third
 * row holds a divider across all columns. A destructive context action takes both its label and
 * its command from the bound item.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// ViewCell of the appraisal lists (UserAppraisals, StaffAppraisals): title, assign date, status and manager of one appraisal assign,
	/// an orange hint when it awaits the user, and an Archive / Restore context action. Everything comes through Bindings.
	/// </summary>
	public class ListViewAppraisals : ViewCell
	{
		public ListViewAppraisals()
		{
			Grid gridRow = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
			gridRow.SetBinding(VisualElement.BackgroundColorProperty, "GridBackgroundColour");
			// Column 0 holds only the hint strip; the star-sized column 1 gives way first, so long
			// titles truncate instead of squeezing the date and status.
			gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) });
			gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			// The third row is exactly 1 unit high, matching the divider's HeightRequest.
			gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

			BoxView boxHint = new BoxView { BackgroundColor = Color.Orange };
			boxHint.SetBinding(VisualElement.IsVisibleProperty, "OrangeHintOn");
			// Children.Add(view, left, right, top, bottom) uses exclusive ends: 0,1,0,2 covers
			// column 0 over rows 0 and 1, leaving the divider row clear.
			gridRow.Children.Add(boxHint, 0, 1, 0, 2);

			Label labelTitle = new Label
			{
				Margin = new Thickness(10, 5, 5, 0),
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			labelTitle.SetBinding(Label.TextProperty, "TitleText");
			labelTitle.SetBinding(Label.TextColorProperty, "DarkTextColour");
			gridRow.Children.Add(labelTitle, 1, 0);

			Label labelDate = new Label
			{
				Margin = new Thickness(5, 5, 10, 0),
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.End
			};
			labelDate.SetBinding(Label.TextProperty, "AssignDateText");
			labelDate.SetBinding(Label.TextColorProperty, "GreyTextColour");
			labelDate.SetBinding(Label.FontFamilyProperty, "SecondaryFont");
			gridRow.Children.Add(labelDate, 2, 0);

			Label labelManager = new Label
			{
				Margin = new Thickness(10, 0, 5, 5),
				FontSize = 12,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			labelManager.SetBinding(Label.TextProperty, "ManagerText");
			labelManager.SetBinding(Label.TextColorProperty, "GreyTextColour");
			labelManager.SetBinding(Label.FontFamilyProperty, "SecondaryFont");
			gridRow.Children.Add(labelManager, 1, 1);

			Label labelStatus = new Label
			{
				Margin = new Thickness(5, 0, 10, 5),
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.End
			};
			labelStatus.SetBinding(Label.TextProperty, "StatusText");
			labelStatus.SetBinding(Label.TextColorProperty, "GreyTextColour");
			labelStatus.SetBinding(Label.FontFamilyProperty, "SecondaryFont");
			gridRow.Children.Add(labelStatus, 2, 1);

			BoxView dividerBox = new BoxView { HeightRequest = 1 };
			dividerBox.SetBinding(VisualElement.BackgroundColorProperty, "GreyDividerColour");
			// The arguments 0,3,2,3 span all three columns in row 2 only.
			gridRow.Children.Add(dividerBox, 0, 3, 2, 3);

			// The text binding lets the same menu item read as archive or restore per row, while
			// the command binding decides what it does.
			MenuItem archiveItem = new MenuItem { IsDestructive = true };
			archiveItem.SetBinding(MenuItem.TextProperty, "ArchiveRestore");
			archiveItem.SetBinding(MenuItem.CommandProperty, "ArchiveItem");
			ContextActions.Add(archiveItem);

			View = gridRow;
		}
	}
}

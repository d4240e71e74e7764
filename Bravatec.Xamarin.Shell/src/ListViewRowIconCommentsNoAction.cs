/*
 * A row for a social learning post under review. The grid has two columns and six rows: the icon
 * beside the title and author/date, then the description, the media, and the like, dislike and
 * comment counts, each spanning both columns, then a 1-unit divider. Every value is bound by
 * property name as a string, so a name that does not match the item binds nothing and shows
 * nothing. The public constructor adds the Approve, Reject and Remove actions; the protected one
 * builds only the layout, for derived rows.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// ViewCell for a social learning post (SocialLearningListViewItem) waiting for review: icon, title, author and date,
	/// description, media and the like/dislike/comment counts, which cannot be tapped here.
	/// Its context actions approve, reject or remove the post.
	/// </summary>
	public class ListViewRowIconCommentsNoAction : ViewCell
	{
		/// <summary>
		/// The icon column is IconSize + 10 = 48 wide, leaving a 10-unit gap before the text.
		/// </summary>
		public const int IconSize = 38;

		/// <summary>
		/// Protected so derived rows can reach the like and dislike images.
		/// </summary>
		protected Image LikeIcon;
		protected Image DislikeIcon;

		/// <summary>
		/// this(false) builds the whole layout before the three actions are added.
		/// </summary>
		public ListViewRowIconCommentsNoAction() : this(false)
		{
			var approveItem = new MenuItem { Text = "Approve" };
			// The command comes from the item's ApproveItem; without it the menu item does
			// nothing.
			approveItem.SetBinding(MenuItem.CommandProperty, "ApproveItem");
			ContextActions.Add(approveItem);

			var rejectItem = new MenuItem { Text = "Reject" };
			rejectItem.SetBinding(MenuItem.CommandProperty, "RejectItem");
			ContextActions.Add(rejectItem);

			var removeItem = new MenuItem { Text = "Remove", IsDestructive = true };
			removeItem.SetBinding(MenuItem.CommandProperty, "ArchiveItem");
			ContextActions.Add(removeItem);
		}

		/// <summary>
		/// Builds the row without context actions (the live row adds its own)
		/// </summary>
		protected ListViewRowIconCommentsNoAction(bool layoutOnly)
		{
			var rootGrid = new Grid
			{
				Padding = new Thickness(10, 10, 10, 0),
				RowSpacing = 5,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(IconSize + 10) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(1) }
				}
			};
			// Each item sets its own row background through BackgroundColour.
			rootGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

			// The image is decoded at 38 by 38, the size it is shown at.
			var icon = new CachedImage
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				DownsampleWidth = IconSize,
				DownsampleHeight = IconSize,
				DownsampleToViewSize = true
			};
			icon.WidthRequest = icon.HeightRequest = IconSize;
			icon.SetBinding(CachedImage.SourceProperty, "IconUrl");
			// Fills column 0 across rows 0 and 1, so the icon sits beside both the title and the
			// author/date line.
			rootGrid.Children.Add(icon, 0, 1, 0, 2);

			var title = new Label
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			title.SetBinding(Label.TextProperty, "TitleText");
			title.SetBinding(Label.TextColorProperty, "TextColour");
			rootGrid.Children.Add(title, 1, 0);

			var name = new Label { FontSize = 13, HorizontalOptions = LayoutOptions.StartAndExpand };
			name.SetBinding(Label.TextProperty, "NameText");
			name.SetBinding(Label.TextColorProperty, "TextColour");
			var date = new Label { FontSize = 13, HorizontalOptions = LayoutOptions.End };
			date.SetBinding(Label.TextProperty, "DateText");
			date.SetBinding(Label.TextColorProperty, "TextColour");
			rootGrid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, date } }, 1, 1);

			var description = new Label { FontSize = 14, MaxLines = 4, LineBreakMode = LineBreakMode.TailTruncation };
			description.SetBinding(Label.TextProperty, "DescriptionText");
			description.SetBinding(Label.TextColorProperty, "TextColour");
			// The description spans both columns under the icon and is cut after 4 lines.
			rootGrid.Children.Add(description, 0, 2, 2, 3);

			var media = new ContentView();
			media.SetBinding(ContentView.ContentProperty, "MediaView");
			// The media area is hidden while MediaActive is false.
			media.SetBinding(VisualElement.IsVisibleProperty, "MediaActive");
			rootGrid.Children.Add(media, 0, 2, 3, 4);

			LikeIcon = new Image { WidthRequest = 22, HeightRequest = 22 };
			LikeIcon.SetBinding(Image.SourceProperty, "LikedIconURL");
			var likes = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center };
			likes.SetBinding(Label.TextProperty, "LikesNum");
			likes.SetBinding(Label.TextColorProperty, "CommentsNumColor");

			DislikeIcon = new Image { WidthRequest = 22, HeightRequest = 22 };
			DislikeIcon.SetBinding(Image.SourceProperty, "DislikedIconURL");
			var dislikes = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center };
			dislikes.SetBinding(Label.TextProperty, "DislikesNum");
			dislikes.SetBinding(Label.TextColorProperty, "CommentsNumColor");
			var dislikeStack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { DislikeIcon, dislikes } };
			// Visibility follows HideSocialDislikeButton directly, so true shows the dislike icon
			// and count.
			dislikeStack.SetBinding(VisualElement.IsVisibleProperty, "HideSocialDislikeButton");

			var comments = new Label { FontSize = 13, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand };
			// The count is formatted, so 3 shows as "3 Comments".
			comments.SetBinding(Label.TextProperty, "CommentsNum", stringFormat: "{0} Comments");
			comments.SetBinding(Label.TextColorProperty, "CommentsNumColor");

			rootGrid.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				Children = { LikeIcon, likes, dislikeStack, comments }
			}, 0, 2, 4, 5);

			var divider = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
			divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
			// The divider fills the last row, which is 1 unit high.
			rootGrid.Children.Add(divider, 0, 2, 5, 6);

			View = rootGrid;
		}
	}
}

/*
 * Builds, entirely in code, a list cell that shows one news post as a card, with most text,
 * colours, visibility and actions bound by property name to the item the list assigns as the
 * cell's binding context. The constructor lays out a five-row main grid: a profile header, a
 * title, the post's media, a description, and a footer with like and comment counts. Taps on the
 * media, description, like icon, like count and comment area, plus a "Delete Item" context action,
 * each run a command taken from the bound item. The cell keeps no state of its own beyond the view
 * tree it builds once.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewNewsRemovePost : ViewCell
    {
        private Forms.BackgroundButton btn_Likes;
        private Forms.BackgroundButton btn_Comments;
        private Forms.BackgroundButton btn_Post;
        private Forms.BackgroundButton btn_Delete;
        /// <summary>
        /// Assigned once in the constructor; it is the profile thumbnail that shares the avatar
        /// slot with the initials button.
        /// </summary>
        private FFImageLoading.Forms.CachedImage img_ThumbailUrl;

        public ListViewNewsRemovePost()
        {
            // Tapping anywhere over the media runs the item's ViewFullScreenNewsItem command. The
            // recognizer sits on the wrapping ContentView, whose content (MediaView) is itself
            // bound, so it keeps working whatever view the item supplies.
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ViewFullScreenNewsItem");
            ContentView vwMedia = new ContentView();
            vwMedia.SetBinding(ContentView.ContentProperty, "MediaView");
            vwMedia.GestureRecognizers.Add(tapGesture);
            // Five auto-height rows hold the profile header (0), title (1), media (2), description
            // (3) and footer (4). The 10-unit bottom margin leaves a gap between consecutive
            // cards.
            Grid grid_Main = new Grid
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            grid_Main.SetBinding(VisualElement.BackgroundColorProperty, "BodyBGColor");
            grid_Main.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid_Main.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid_Main.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid_Main.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid_Main.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

            // Columns are a fixed 60-wide avatar slot, a star column for name and position, an
            // auto column for the type badge and description, and a 5-wide right gutter. The two
            // auto rows put the name above the position.
            Grid grid_Profile = new Grid();
            grid_Profile.Margin = new Thickness(0, 10);
            grid_Profile.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(60, GridUnitType.Absolute)});
            grid_Profile.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            grid_Profile.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            grid_Profile.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(5, GridUnitType.Absolute)});
            grid_Profile.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid_Profile.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            // Downsampling to the view size decodes the image at about 45 high rather than at full
            // resolution. Children.Add(view, 0, 1, 0, 2) uses exclusive right and bottom bounds,
            // so the image fills column 0 across rows 0 and 1.
            img_ThumbailUrl = new FFImageLoading.Forms.CachedImage()
            {
                DownsampleToViewSize = true,
                HeightRequest = 45,
                Aspect = Aspect.AspectFit
            };
            img_ThumbailUrl.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ThumbnailContentURL");
            img_ThumbailUrl.SetBinding(VisualElement.IsVisibleProperty, "ThumbnailContentShow");
            grid_Profile.Children.Add(img_ThumbailUrl, 0, 1, 0, 2);


            // Occupies the same cell as the thumbnail, and ThumbnailContentShow and
            // ProfileIconShow decide which one appears; if both are true this button, added later,
            // draws on top. CornerRadius 22 is half of the 44 width and height, which makes the
            // button a circle.
            Button btn_Initials = new Button()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 44,
                WidthRequest = 44,
                CornerRadius = 22,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                BackgroundColor = Color.FromHex("C9005C"),
                TextColor = Color.White,
                FontSize = 11,
                Margin = new Thickness(5, 0, 5, 5),
            };
            btn_Initials.SetBinding(Button.TextProperty, "UserInitials");
            btn_Initials.SetBinding(VisualElement.IsVisibleProperty, "ProfileIconShow");
            grid_Profile.Children.Add(btn_Initials, 0, 1, 0, 2);

            // Anchored to the bottom of row 0 so the name sits tight against the position line
            // below it. Tail truncation keeps a long name on one line with an ellipsis.
            Label lbl_Owner = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.End
            };
            lbl_Owner.SetBinding(Label.TextProperty, "NewsOwner");
            lbl_Owner.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_Owner.SetBinding(Label.FontFamilyProperty, "BoldFont");
            grid_Profile.Children.Add(lbl_Owner, 1, 0);

            // The fixed Black is only a starting value, because the TextColour binding below
            // replaces it once the item supplies a colour.
            Label lbl_Position = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black
            };
            lbl_Position.SetBinding(Label.TextProperty, "PositionAtSite");
            lbl_Position.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_Position.SetBinding(Label.FontFamilyProperty, "LightFont");
            grid_Profile.Children.Add(lbl_Position, 1, 1);

            // The frame and its label both start hidden, and only the label's text and font are
            // bound, so nothing in this cell changes their visibility.
            Frame frm_NewsType = new Frame()
            {
                Padding = 0,
                CornerRadius = 5,
                HeightRequest = 22,
                HasShadow = false,
                IsVisible = false
            };
            Label lbl_NewsType = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0),
                TextColor = Color.White,
                IsVisible = false
            };
            lbl_NewsType.SetBinding(Label.TextProperty, "NewsTypeText");
            lbl_NewsType.SetBinding(Label.FontFamilyProperty, "LightFont");
            frm_NewsType.Content = lbl_NewsType;
            grid_Profile.Children.Add(frm_NewsType, 2, 0);

            // Spans column 2 across both header rows (2, 3, 0, 2), so it shares that column with
            // the type badge. It is right-aligned against the gutter.
            Label lbl_Description = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(5, 0)
            };
            lbl_Description.SetBinding(Label.TextProperty, "DescriptionText");
            lbl_Description.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_Description.SetBinding(Label.FontFamilyProperty, "LightFont");
            grid_Profile.Children.Add(lbl_Description, 2, 3, 0, 2);

            // A one-unit divider that spans all four columns (0 to 4) in row 1 and sits at the
            // bottom edge, separating the header from the title.
            BoxView bxvw_Footer1 = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            bxvw_Footer1.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");
            grid_Profile.Children.Add(bxvw_Footer1, 0, 4, 1, 2);


            // Holds only the post title, which wraps freely because no line break mode is set.
            Grid grid_CaptionTime = new Grid
            {
                Padding = new Thickness(10)
            };
            grid_CaptionTime.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            Label lbl_Title = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 22,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start
            };

            lbl_Title.SetBinding(Label.TextProperty, "TitleText");
            lbl_Title.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_Title.SetBinding(Label.FontFamilyProperty, "BoldFont");
            grid_CaptionTime.Children.Add(lbl_Title, 0, 0);



            // Tapping anywhere in the description area, padding included, runs the item's
            // CaptionClick command.
            Grid grid_Description = new Grid
            {
                Padding = new Thickness(10)
            };
            TapGestureRecognizer tapGesture_CapDesc = new TapGestureRecognizer();
            tapGesture_CapDesc.SetBinding(TapGestureRecognizer.CommandProperty, "CaptionClick");
            grid_Description.GestureRecognizers.Add(tapGesture_CapDesc);


            Label lbl_Description2 = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14
            };

            // Binding to FormattedText rather than Text lets the item supply span-based styled
            // text.
            lbl_Description2.SetBinding(Label.FormattedTextProperty, "NewsDescriptionStripped");
            lbl_Description2.SetBinding(Label.TextColorProperty, "TextColour");
            // The fixed padding of 10 is only a starting value, because the item's
            // CaptionDescriptionPadding replaces it once bound.
            grid_Description.SetBinding(Layout.PaddingProperty, "CaptionDescriptionPadding");
            grid_Description.Children.Add(lbl_Description2, 0, 0);


            // The whole footer is shown or hidden by CommentsVisible. It has one 40-high row split
            // into two equal star columns, with likes on the left and comments on the right.
            Grid grid_FooterLikesCmts = new Grid
            {
                Padding = new Thickness(5)
            };
            grid_FooterLikesCmts.SetBinding(VisualElement.IsVisibleProperty, "CommentsVisible");
            grid_FooterLikesCmts.RowDefinitions.Add(new RowDefinition {Height = new GridLength(40, GridUnitType.Absolute)});
            grid_FooterLikesCmts.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)});
            grid_FooterLikesCmts.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // A divider across both columns (0 to 2) at the top of the footer row.
            BoxView bxvw_Footer2 = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            bxvw_Footer2.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");
            grid_FooterLikesCmts.Children.Add(bxvw_Footer2, 0, 2, 0, 1);


            // Left-hand group of three views: the like text, the like icon and the like count.
            StackLayout stkLout_Likes = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Label lbl_Like = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lbl_Like.SetBinding(Label.TextProperty, "LikeOrLiked");
            lbl_Like.SetBinding(Label.TextColorProperty, "TextColour");
            stkLout_Likes.Children.Add(lbl_Like);

            Image img_Like = new Image
            {
                Aspect = Aspect.Fill,
                WidthRequest = 30,
                Margin = new Thickness(0, 5)
            };
            // This recognizer's command is bound to LikeItem further down, together with the other
            // footer commands.
            TapGestureRecognizer tapGesture_img_Like = new TapGestureRecognizer();
            img_Like.SetBinding(Image.SourceProperty, "LikedIconURL");
            img_Like.GestureRecognizers.Add(tapGesture_img_Like);
            stkLout_Likes.Children.Add(img_Like);



            Label lbl_LikeNum = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana"
            };
            // The same recognizer instance is attached to both the count and the like text, so
            // tapping either one runs ViewLikesPage rather than LikeItem.
            TapGestureRecognizer tapGesture_lbl_LikeNum = new TapGestureRecognizer();
            lbl_LikeNum.SetBinding(Label.TextProperty, "LikesNum");
            lbl_LikeNum.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_LikeNum.GestureRecognizers.Add(tapGesture_lbl_LikeNum);
            lbl_Like.GestureRecognizers.Add(tapGesture_lbl_LikeNum);

            stkLout_Likes.Children.Add(lbl_LikeNum);
            // Added without a row or column, so it lands in row 0, column 0 of the footer.
            grid_FooterLikesCmts.Children.Add(stkLout_Likes);

            // Hidden when ShowComments is false. Because the enclosing footer also depends on
            // CommentsVisible, both must be true for this group to show.
            StackLayout stkLout_Cmts = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            stkLout_Cmts.SetBinding(VisualElement.IsVisibleProperty, "ShowComments");
            // The comment icon is a fixed embedded resource, not a binding, so it looks the same
            // for every item.
            Image img_Cmts = new Image
            {
                Aspect = Aspect.Fill,
                WidthRequest = 30,
                Margin = new Thickness(0, 5),
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.comment.png"),
            };
            stkLout_Cmts.Children.Add(img_Cmts);

            Label lbl_Cmts = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana"
            };
            TapGestureRecognizer tapGesture_lbl_Cmts = new TapGestureRecognizer();
            lbl_Cmts.SetBinding(Label.TextProperty, "CommentsNum");
            lbl_Cmts.SetBinding(Label.TextColorProperty, "TextColour");
            // The recognizer sits on the stack rather than on the label, so tapping the icon or
            // the count runs ViewCommentsPage.
            stkLout_Cmts.GestureRecognizers.Add(tapGesture_lbl_Cmts);
            stkLout_Cmts.Children.Add(lbl_Cmts);


            grid_FooterLikesCmts.Children.Add(stkLout_Cmts, 1, 0);

            // These bindings resolve against the binding context whenever it is set, so binding
            // them after the views are built works the same as binding them earlier.
            tapGesture_img_Like.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
            tapGesture_lbl_LikeNum.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesPage");
            tapGesture_lbl_Cmts.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommentsPage");

            // With no row or column given, the profile grid goes to row 0, column 0.
            grid_Main.Children.Add(grid_Profile);
            grid_Main.Children.Add(grid_CaptionTime, 0, 1);
            grid_Main.Children.Add(vwMedia, 0, 2);
            grid_Main.Children.Add(grid_Description, 0, 3);
            grid_Main.Children.Add(grid_FooterLikesCmts, 0, 4);

            // Placed in row 4 at the bottom edge, the same cell as the footer, so this line
            // overlays the footer's bottom rather than taking its own row.
            BoxView bxvw_Delete = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // ClassId carries the item's CanBeDeleted value as the view's identifier, and nothing
            // in this cell reads it back.
            bxvw_Delete.SetBinding(Element.ClassIdProperty, "CanBeDeleted");
            bxvw_Delete.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");
            grid_Main.Children.Add(bxvw_Delete, 0, 4);

            // IsDestructive marks the action as destructive to the platform, which may style it
            // differently in the context menu.
            MenuItem item_Delete = new MenuItem
            {
                Text = "Delete Item",
                IsDestructive = true,
            };
            // The menu item sits in the cell's ContextActions, so this binding resolves against
            // the same post item as the views.
            item_Delete.SetBinding(MenuItem.CommandProperty, "RemovePostItem");
            this.ContextActions.Add(item_Delete);

            // The main grid becomes the cell's content. The list sets the cell's binding context
            // to the post, and that context flows down to every child binding built above.
            this.View = grid_Main;
        }
    }
}

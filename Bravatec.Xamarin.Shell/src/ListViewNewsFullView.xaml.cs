/*
 * Builds, in code, a list row for a news feed item. Every displayed value, colour, font,
 * visibility flag and tap command comes from a binding to the item the row is bound to. The
 * constructor stacks five sections in one outer grid: a header with avatar, owner and position; a
 * title; a media area; a tappable description; and a likes and comments bar. It then overlays a
 * hidden reaction strip and a bottom divider before assigning the finished grid as the cell's
 * view.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin;


namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A ViewCell whose whole visual tree is created once in the constructor. The binding paths are
    /// plain strings, so renaming a view model property breaks that binding at runtime and not at
    /// compile time.
    /// </summary>
    public class ListViewNewsFullView : ViewCell
    {
        /// <summary>
        /// Thumbnail shown in the header's first column; it is held in a field, while every other
        /// view is a local of the constructor.
        /// </summary>
        private FFImageLoading.Forms.CachedImage img_ThumbailUrl;

        /// <summary>
        /// Builds the tree top-down; the order of the Children.Add calls only matters where two
        /// views share a grid cell, since later children draw over earlier ones.
        /// </summary>
        public ListViewNewsFullView()
        {
            // Holds whatever View the item exposes as MediaView, so the item chooses its own media
            // content; the wrapper only adds the full-screen tap.
            var outerGridAsCell = new ContentView();
            outerGridAsCell.SetBinding(ContentView.ContentProperty, "MediaView");
            var tgr = new TapGestureRecognizer();
            outerGridAsCell.GestureRecognizers.Add(tgr);
            tgr.SetBinding(TapGestureRecognizer.CommandProperty, "ViewFullScreenNewsItem");
            // Outer layout with five auto-height rows, one per section, filled as rows 0 to 4
            // further down.
            var grid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BodyBGColor");
            for (int i = 0; i < 5; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Header strip with columns of 60, star, auto and 5 units and two auto rows: the
            // avatar column, the owner and position column, a right-hand column for the
            // description text, and a 5-unit right gutter.
            var source = new Grid()
            {
                Margin = new Thickness(0, 10)
            };
            source.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
            source.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            source.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            source.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5) });
            source.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            source.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Downsampling decodes the image near its displayed size, which keeps memory low for
            // rows with large source images.
            this.img_ThumbailUrl = new FFImageLoading.Forms.CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 45,
                Aspect = Aspect.AspectFit,
            };
            this.img_ThumbailUrl.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ThumbnailContentURL");
            this.img_ThumbailUrl.SetBinding(VisualElement.IsVisibleProperty, "ThumbnailContentShow");

            // Left 0, right 1, top 0, bottom 2 places the thumbnail in column 0 spanning both
            // header rows.
            source.Children.Add(img_ThumbailUrl, 0, 1, 0, 2);

            // A 44 by 44 button with corner radius 22, half its size, so it renders as a circle
            // showing the user's initials.
            Button btn_UserInitials = new Button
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
                Margin = new Thickness(5, 0, 5, 5)
            };
            btn_UserInitials.SetBinding(Button.TextProperty, "UserInitials");
            btn_UserInitials.SetBinding(VisualElement.IsVisibleProperty, "ProfileIconShow");

            // Shares the same cell as the thumbnail; the two visibility bindings decide which of
            // them appears, and if both are visible the button draws on top.
            source.Children.Add(btn_UserInitials, 0, 1, 0, 2);


            Label lbl_NewsOwner = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.End,
            };
            lbl_NewsOwner.SetBinding(Label.TextProperty, "NewsOwner");
            // The TextColour binding applies once the binding context is set, so the colours given
            // in initialisers here and below act only until then or when the binding yields no
            // value.
            lbl_NewsOwner.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_NewsOwner.SetBinding(Label.FontFamilyProperty, "BoldFont");

            source.Children.Add(lbl_NewsOwner, 1, 0);
            Label lbl_PositionAtSite = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black
            };
            lbl_PositionAtSite.SetBinding(Label.TextProperty, "PositionAtSite");
            lbl_PositionAtSite.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_PositionAtSite.SetBinding(Label.FontFamilyProperty, "LightFont");

            source.Children.Add(lbl_PositionAtSite, 1, 1);

            // Rounded badge frame for the news type text. Both it and its label start hidden and
            // have no visibility binding, so they stay hidden unless code elsewhere changes that.
            Frame caption_holder = new Frame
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
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Margin = new Thickness(5, 0),
                IsVisible = false
            };
            lbl_NewsType.SetBinding(Label.TextProperty, "NewsTypeText");
            lbl_NewsType.SetBinding(Label.FontFamilyProperty, "LightFont");

            // Column 2, row 0 is the same cell the description label later spans, so the two
            // overlap there.
            source.Children.Add(caption_holder, 2, 0);
            caption_holder.Content = lbl_NewsType;

            Label lbl_DescriptionText = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                Margin = new Thickness(5, 0)
            };
            lbl_DescriptionText.SetBinding(Label.TextProperty, "DescriptionText");
            lbl_DescriptionText.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_DescriptionText.SetBinding(Label.FontFamilyProperty, "LightFont");

            // Spans column 2 across both header rows, with the text right-aligned and truncated at
            // the tail.
            source.Children.Add(lbl_DescriptionText, 2, 3, 0, 2);

            // Thin divider spanning all four header columns in row 1; VerticalOptions End pins it
            // to the bottom edge of the header.
            BoxView bv_Top = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };
            bv_Top.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

            source.Children.Add(bv_Top, 0, 4, 1, 2);

            // Title section with a single auto row and a 10-unit padding.
            var captionr = new Grid() { Padding = 10 };
            captionr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label lbl_TitleText = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 22,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbl_TitleText.SetBinding(Label.TextProperty, "TitleText");
            lbl_TitleText.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_TitleText.SetBinding(Label.FontFamilyProperty, "BoldFont");

            captionr.Children.Add(lbl_TitleText, 0, 0);

            // Description section; its padding comes from the item, which means the bound value
            // must be convertible to a Thickness.
            Grid caption = new Grid();
            caption.SetBinding(Layout.PaddingProperty, "CaptionDescriptionPadding");
            var tgrt = new TapGestureRecognizer();
            caption.GestureRecognizers.Add(tgrt);
            tgrt.SetBinding(TapGestureRecognizer.CommandProperty, "CaptionClick");

            Label lbl_NewsDescriptionTextStripped = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
            };
            // Binds FormattedText and not Text, so the item supplies styled spans and not a plain
            // string.
            lbl_NewsDescriptionTextStripped.SetBinding(Label.FormattedTextProperty, "NewsDescriptionStripped");
            lbl_NewsDescriptionTextStripped.SetBinding(Label.TextColorProperty, "TextColour");


            caption.Children.Add(lbl_NewsDescriptionTextStripped, 0, 0);

            // Footer bar with one 40-unit row split into two equal star columns, likes on the left
            // and comments on the right; the whole bar hides when CommentsVisible is false.
            var bottomPart = new Grid()
            {
                Padding = 5
            };
            bottomPart.SetBinding(VisualElement.IsVisibleProperty, "CommentsVisible");
            bottomPart.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            bottomPart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomPart.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Top divider of the footer, spanning both columns and pinned to the start of the row.
            var boxViewBottom = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            boxViewBottom.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");



            bottomPart.Children.Add(boxViewBottom, 0, 2, 0, 1);


            //LikesHolder
            var sl_LikesHolder = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            var lbl_LikeOrLiked = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lbl_LikeOrLiked.SetBinding(Label.TextColorProperty, "TextColour");
            lbl_LikeOrLiked.SetBinding(Label.TextProperty, "LikeOrLiked");
            sl_LikesHolder.Children.Add(lbl_LikeOrLiked);
            // Tapping the like icon runs LikeItem, while the label and count use a separate
            // recognizer.
            var tapGestureLikeIcon = new TapGestureRecognizer();
            var imgLikeIcon = new Image()
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(0, 5),
                WidthRequest = 30,
            };
            imgLikeIcon.SetBinding(Image.SourceProperty, "LikedIconURL");
            sl_LikesHolder.Children.Add(imgLikeIcon);
            imgLikeIcon.GestureRecognizers.Add(tapGestureLikeIcon);
            tapGestureLikeIcon.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
            var tapGestureNumberOfLikes = new TapGestureRecognizer();
            var lbl_LikesNum = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lbl_LikesNum.SetBinding(Label.TextProperty, "LikesNum");
            // A single recognizer is attached to both the count label and the like label, so
            // tapping either opens the likes page through the same ViewLikesPage command.
            lbl_LikesNum.GestureRecognizers.Add(tapGestureNumberOfLikes);
            lbl_LikeOrLiked.GestureRecognizers.Add(tapGestureNumberOfLikes);
            lbl_LikesNum.SetBinding(Label.TextColorProperty, "TextColour");
            tapGestureNumberOfLikes.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesPage");
            sl_LikesHolder.Children.Add(lbl_LikesNum);

            bottomPart.Children.Add(sl_LikesHolder, 0, 0);
            //CommentsHolder

            var sl_CommentsHolder = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            sl_CommentsHolder.SetBinding(VisualElement.IsVisibleProperty, "ShowComments");
            // The comment icon is an embedded resource and not a binding, so it is the same for
            // every item; the resource must exist under that exact manifest name.
            var imgCommentIcon = new Image()
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(0, 5),
                WidthRequest = 30,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.comment.png")
            };
            sl_CommentsHolder.Children.Add(imgCommentIcon);
            var lblCommentsNum = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lblCommentsNum.SetBinding(Label.TextProperty, "CommentsNum");
            lblCommentsNum.SetBinding(Label.TextColorProperty, "TextColour");
            sl_CommentsHolder.Children.Add(lblCommentsNum);
            var tapGestureShowComments = new TapGestureRecognizer();
            // The recognizer sits on the whole stack, so a tap on the icon or on the count opens
            // the comments page.
            sl_CommentsHolder.GestureRecognizers.Add(tapGestureShowComments);
            tapGestureShowComments.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommentsPage");
            bottomPart.Children.Add(sl_CommentsHolder, 1, 0);

            // Adding source without a position puts it at row 0, column 0; the remaining sections
            // follow in rows 1 to 4.
            grid.Children.Add(source);
            grid.Children.Add(captionr, 0, 1);
            grid.Children.Add(outerGridAsCell, 0, 2);
            grid.Children.Add(caption, 0, 3);
            grid.Children.Add(bottomPart, 0, 4);



            // Reaction strip frame, created hidden and anchored to the bottom-left corner of the
            // area it spans with a 10-unit margin.
            var popupFrame = new Frame
            {
                IsVisible = false,
                Padding = 0,
                CornerRadius = 5,
                HeightRequest = 45,
                HasShadow = false,
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 10)
            };
            var sl = new StackLayout()
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal
            };
            // Fixed reaction list; each entry yields one icon-and-label tile, in this order from
            // left to right.
            List<string> reactionNames = new List<string>
            {
                "Like", "Love", "Haha", "Wow", "Sad"
            };
            foreach (var reaction in reactionNames)
            {
                // Each tile gets a star row for the icon and an auto row for the name, so the
                // label keeps its natural height and the icon takes what remains.
                var grid_Reaction = new Grid
                {
                    HeightRequest = 40
                };
                grid_Reaction.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid_Reaction.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The icon address is formed by putting the reaction name into the {0}
                // placeholder, so "Wow" produces a file name ending in AppNewsWow.png.
                var reactionIcon = new FFImageLoading.Forms.CachedImage
                {
                    DownsampleToViewSize = true,
                    HeightRequest = 45,
                    Source = new Uri(string.Format(@"https://icons.example/genericforumicons/AppNews{0}.png", reaction)),
                    Aspect = Aspect.AspectFit,
                };
                grid_Reaction.Children.Add(reactionIcon);
                var reactionName = new Label()
                {
                    Text = reaction,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 11,
                    FontFamily = "Verdana",
                    TextColor = Color.LightGray
                };
                grid_Reaction.Children.Add(reactionName, 0, 1);
                sl.Children.Add(grid_Reaction);

            }
            popupFrame.Content = sl;
            // Left 0, right 1, top 2, bottom 4 spans rows 2 and 3, so the hidden strip overlays
            // the media and description sections instead of adding a row of its own.
            grid.Children.Add(popupFrame, 0, 1, 2, 4);

            // Row-closing divider that shares row 4 with the footer; VerticalOptions End keeps it
            // along the bottom edge, and being added later it draws above the footer.
            var bottomLineGrid = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // ClassId receives the item's CanBeDeleted value as a string, which stores that value
            // on the view without changing how it looks.
            bottomLineGrid.SetBinding(Element.ClassIdProperty, "CanBeDeleted");
            bottomLineGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            grid.Children.Add(bottomLineGrid, 0, 4);

            // Assigned last, so the cell receives the complete tree in a single step.
            this.View = grid;

        }
    }
}

/*
 * Builds a list cell for one news post, stacking a header (owner, position, description), a
 * thumbnail, a bold title, a media area, an HTML web view, a bar of like and comment icons with
 * counts, and a thin separator. The whole tree is built once in the constructor, and every text,
 * image, height and command is bound by property path to the cell's BindingContext, so the cell
 * keeps no post state of its own. Taps and the delete context action only forward to commands
 * exposed by the bound item. The web view type is chosen by runtime platform.
 */
using System.Reflection;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class NewsRemovePostWebView : ViewCell
    {
        private BackgroundButton btn_Likes;

        private BackgroundButton btn_Comments;

        private BackgroundButton btn_Post;

        private BackgroundButton btn_Delete;

        /// <summary>
        /// Holds the thumbnail image, which is placed in row 1 of the main grid and downsampled to
        /// its view size.
        /// </summary>
        private CachedImage img_ThumbailUrl;

        /// <summary>
        /// Builds the layout and wires the bindings. Nothing is read from the binding context here;
        /// the values arrive when the list assigns an item to the cell.
        /// </summary>
        public NewsRemovePostWebView()
        {
            // Displays whatever view the item exposes as MediaView, and tapping anywhere in it
            // runs the item's ViewFullScreenNewsItem command.
            ContentView contentView = new ContentView();
            contentView.SetBinding(ContentView.ContentProperty, "MediaView");
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            contentView.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewFullScreenNewsItem");
            // Seven rows, top to bottom: header, thumbnail, title, media, web view, actions,
            // separator. The children added near the end use these row indexes 0 to 6, so adding
            // or removing a row shifts every later index.
            Grid mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            // Starts at zero height so the thumbnail takes no space until the binding to
            // ThumbnailHeight below replaces it. A post without a thumbnail can collapse this row
            // by exposing a height of zero.
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(0.0)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            // Fixed 5-unit row that holds the black separator box.
            mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5.0)
            });
            // The bound CellHeight sets the requested height of the whole cell, on top of the
            // auto-sized rows.
            mainGrid.SetBinding(VisualElement.HeightRequestProperty, "CellHeight");
            // Two equal star columns and two equal star rows: owner at column 0 row 0, description
            // right-aligned at column 1 row 0, and position spanning both columns in row 1.
            Grid headerGrid = new Grid
            {
                Padding = 10.0
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            headerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            headerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            Label ownerLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13.0,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Label positionLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 11.0,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Label descriptionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13.0,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Each label takes its text and colour from the item. A path with no matching property
            // leaves the label at the default set in its initializer.
            ownerLabel.SetBinding(Label.TextProperty, "NewsOwner");
            ownerLabel.SetBinding(Label.TextColorProperty, "TextColour");
            positionLabel.SetBinding(Label.TextProperty, "PositionAtSite");
            positionLabel.SetBinding(Label.TextColorProperty, "TextColor");
            descriptionLabel.SetBinding(Label.TextProperty, "DescriptionText");
            descriptionLabel.SetBinding(Label.TextColorProperty, "TextColour");
            headerGrid.Children.Add(ownerLabel, 0, 0);
            headerGrid.Children.Add(positionLabel, 0, 1);
            headerGrid.Children.Add(descriptionLabel, 1, 0);
            // Lets the position text use the full header width, since row 1 has nothing in column
            // 1.
            Grid.SetColumnSpan(positionLabel, 2);
            img_ThumbailUrl = new CachedImage
            {
                DownsampleToViewSize = true
            };
            img_ThumbailUrl.SetBinding(CachedImage.SourceProperty, "ThumbnailContentURL");
            // Binds the thumbnail row's height, not the image's, so the item controls how much
            // vertical space the image gets.
            mainGrid.RowDefinitions[1].SetBinding(RowDefinition.HeightProperty, "ThumbnailHeight");
            Grid titleGrid = new Grid
            {
                Padding = 10.0
            };
            titleGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            Label titleLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13.0,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.TextProperty, "TitleText");
            titleLabel.SetBinding(Label.TextColorProperty, "TextColour");
            titleGrid.Children.Add(titleLabel, 0, 0);
            // Both branches bind the same NewsContentForWebView source and place the view at row 0
            // column 0 of this padded grid. Only the control type differs, by platform.
            Grid webViewGrid = new Grid
            {
                Padding = 10.0
            };
            if (global::Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                CustomWKWebView customWKWebView = new CustomWKWebView();
                customWKWebView.SetBinding(WebView.SourceProperty, "NewsContentForWebView");
                webViewGrid.Children.Add(customWKWebView, 0, 0);
            }
            else
            {
                ExtendedWebView extendedWebView = new ExtendedWebView();
                extendedWebView.SetBinding(WebView.SourceProperty, "NewsContentForWebView");
                webViewGrid.Children.Add(extendedWebView, 0, 0);
            }

            // One fixed 30-unit row across six columns: star columns 0 and 5 take equal shares of
            // the leftover width and centre the controls, 60-unit columns 1 and 3 hold the icons,
            // and 20-unit columns 2 and 4 hold the counts. On a 300-unit-wide bar the fixed
            // columns use 160, leaving 140 split as 70 on each side, before the padding.
            Grid actionsGrid = new Grid
            {
                Padding = 5.0
            };
            actionsGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(30.0, GridUnitType.Absolute)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2.0, GridUnitType.Star)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(60.0, GridUnitType.Absolute)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20.0, GridUnitType.Absolute)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(60.0, GridUnitType.Absolute)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20.0, GridUnitType.Absolute)
            });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2.0, GridUnitType.Star)
            });
            // The like icon's image comes from the item, so the item can show a liked or not-liked
            // picture. The comment icon is a fixed embedded resource.
            Image likeIcon = new Image();
            likeIcon.SetBinding(Image.SourceProperty, "LikedIconURL");
            Image commentIcon = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.comment.png", (Assembly)null)
            };
            Label likesLabel = new Label
            {
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14.0,
                FontFamily = "Verdana"
            };
            likesLabel.SetBinding(Label.TextProperty, "LikesNum");
            likesLabel.SetBinding(Label.TextColorProperty, "TextColour");
            Label commentsLabel = new Label
            {
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14.0,
                FontFamily = "Verdana"
            };
            commentsLabel.SetBinding(Label.TextProperty, "CommentsNum");
            commentsLabel.SetBinding(Label.TextColorProperty, "TextColour");
            // Each count sits to the right of its icon: like icon in column 1 with its count in 2,
            // comment icon in 3 with its count in 4.
            actionsGrid.Children.Add(likesLabel, 2, 0);
            actionsGrid.Children.Add(commentsLabel, 4, 0);
            actionsGrid.Children.Add(likeIcon, 1, 0);
            actionsGrid.Children.Add(commentIcon, 3, 0);
            // Three separate recognizers, because each tap target runs a different command: the
            // like icon runs LikeItem, the likes count opens ViewLikesPage, and the comment icon
            // opens ViewCommentsPage.
            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
            TapGestureRecognizer tapGestureRecognizer4 = new TapGestureRecognizer();
            likeIcon.GestureRecognizers.Add(tapGestureRecognizer2);
            likesLabel.GestureRecognizers.Add(tapGestureRecognizer3);
            commentIcon.GestureRecognizers.Add(tapGestureRecognizer4);
            tapGestureRecognizer2.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
            tapGestureRecognizer3.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesPage");
            tapGestureRecognizer4.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommentsPage");
            // Row indexes here must match the row definitions above, with column 0 in every case.
            mainGrid.Children.Add(headerGrid, 0, 0);
            mainGrid.Children.Add(img_ThumbailUrl, 0, 1);
            mainGrid.Children.Add(titleGrid, 0, 2);
            mainGrid.Children.Add(contentView, 0, 3);
            mainGrid.Children.Add(webViewGrid, 0, 4);
            mainGrid.Children.Add(actionsGrid, 0, 5);
            BoxView separator = new BoxView
            {
                BackgroundColor = Color.Black
            };
            // Copies the item's CanBeDeleted value into the separator's ClassId.
            separator.SetBinding(Element.ClassIdProperty, "CanBeDeleted");
            mainGrid.Children.Add(separator, 0, 6);
            // Added as a context action, so the list shows it on the platform's long-press or
            // swipe gesture for this cell, and IsDestructive marks it with the platform's
            // destructive styling. Choosing it runs the item's RemovePostItem command.
            MenuItem deleteItem = new MenuItem
            {
                Text = "Delete Comment",
                IsDestructive = true
            };
            deleteItem.SetBinding(MenuItem.CommandProperty, "RemovePostItem");
            ContextActions.Add(deleteItem);
            // Makes the assembled grid the cell's content. The grid must be complete before this
            // point, since the cell shows only this root view.
            View = mainGrid;
        }
    }
}

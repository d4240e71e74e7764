/*
 * Lays out one list cell for a news item, built entirely in code and filled through data bindings
 * to the cell's binding context. A seven-row outer grid stacks a header with owner, position and
 * added text, a thumbnail whose row height is bound, a bold title, a bound media view, a
 * platform-specific web view for the item's content, a centred likes and comments bar, and a thin
 * black strip at the bottom. Taps on the media area, the like icon, the likes count and the
 * comment icon are routed to commands on the bound item rather than handled here, so the cell
 * keeps no state beyond its views.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using FFImageLoading;
using Bravatec.Core.Messaging;
using Bravatec.Core.Messaging.TransactionMessage;
using FFImageLoading.Forms;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using ExifLib;
using Bravatec.Core.Encoders;
using Bravatec.Core.Sockets;
using Microsoft.AppCenter.Crashes;
using Plugin.SimpleAudioPlayer;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.Net.Http;
using HtmlAgilityPack;


namespace Bravatec.Xamarin.Shell
{
    public class NewsFullViewWebView : ViewCell
    {
        Bravatec.Xamarin.Forms.BackgroundButton btn_Likes;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Comments;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Post;
        Bravatec.Xamarin.Forms.BackgroundButton btn_Delete;
        FFImageLoading.Forms.CachedImage img_ThumbailUrl;

        public NewsFullViewWebView()
        {
            // The item supplies its own media view through the MediaView binding, and tapping
            // anywhere on it runs the item's ViewFullScreenNewsItem command.
            ContentView con = new ContentView();
            con.SetBinding(ContentView.ContentProperty, "MediaView");
            TapGestureRecognizer tapGestNews = new TapGestureRecognizer();
            con.GestureRecognizers.Add(tapGestNews);
            tapGestNews.SetBinding(TapGestureRecognizer.CommandProperty, "ViewFullScreenNewsItem");

            // Rows in order are header, thumbnail, title, media, web content, likes bar and bottom
            // strip. Every row except the thumbnail and the strip sizes to its content.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // This row starts at zero height, so nothing shows until the ThumbnailHeight binding
            // sets it.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });


            // Two equal columns and two equal rows: owner at top left, added text at top right and
            // right-aligned, and position on the second row across both columns.
            Grid item1 = new Grid() { Padding = 10 };
            item1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            item1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            item1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            item1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            // Colours set inline on the labels are fallbacks, and a bound colour from the item
            // replaces them once the binding resolves.
            Label lblOwner = new Label
            {
                TextColor = global::Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize=13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lblOwner.SetBinding(Label.TextProperty, "NewsOwner");
            lblOwner.SetBinding(Label.TextColorProperty, "TextColour");
          

            Label lblPostionAtSite = new Label
            {
                TextColor = global::Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lblPostionAtSite.SetBinding(Label.TextProperty, "PositionAtSite");
            lblPostionAtSite.SetBinding(Label.TextColorProperty, "TextColor");
         

            Label lblAdded = new Label
            {
                TextColor = global::Xamarin.Forms.Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lblAdded.SetBinding(Label.TextProperty, "DescriptionText");
            lblAdded.SetBinding(Label.TextColorProperty, "TextColour");
            

            item1.Children.Add(lblOwner, 0, 0);
            item1.Children.Add(lblPostionAtSite, 0, 1);
            item1.Children.Add(lblAdded, 1, 0);
            // Without the span the position text would be clipped to the left half, because its
            // column shares the width equally with the added text.
            Grid.SetColumnSpan(lblPostionAtSite, 2);

            // DownsampleToViewSize makes FFImageLoading decode the image at the view's size rather
            // than at full resolution, which keeps memory down in a scrolling list.
            img_ThumbailUrl = new FFImageLoading.Forms.CachedImage { DownsampleToViewSize = true   };
            img_ThumbailUrl.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ThumbnailContentURL");
            grid.RowDefinitions[1].SetBinding(RowDefinition.HeightProperty, "ThumbnailHeight");


            //// description details
            Grid item2 = new Grid() { Padding = 10 };
            // A single auto row lets the word-wrapped title grow the cell to as many lines as it
            // needs.
            item2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label lblText = new Label
            {
                TextColor = global::Xamarin.Forms.Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,                
            };
            lblText.SetBinding(Label.TextProperty, "TitleText");
            lblText.SetBinding(Label.TextColorProperty, "TextColour");
            item2.Children.Add(lblText, 0, 0);

            // content
            View mediaView;
            Grid item5 = new Grid() { Padding = 10 };
            // iOS gets CustomWKWebView and other platforms get ExtendedWebView. Both receive the
            // same NewsContentForWebView binding and the same grid cell, so the bound item need
            // not know the platform.
            if (Device.RuntimePlatform == Device.iOS)
            {
                mediaView = new Bravatec.Xamarin.Forms.CustomWKWebView() { };
                mediaView.SetBinding(WebView.SourceProperty, "NewsContentForWebView");
                item5.Children.Add(mediaView, 0, 0);
            }
            else
            {
                mediaView = new Bravatec.Xamarin.Forms.ExtendedWebView() ;
                mediaView.SetBinding(WebView.SourceProperty, "NewsContentForWebView");
                item5.Children.Add(mediaView, 0, 0);
            }


            //Icon
            Grid item6 = new Grid() { Padding = 5 };
            // The bar is a fixed 30 units tall. The two outer star columns take equal shares of
            // the leftover width, centring the four fixed columns (like icon 60, like count 20,
            // comment icon 60, comment count 20). In a 360-wide bar, minus 5 padding on each side,
            // 350 - 160 = 190 leaves 95 on each side.
            item6.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
            item6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });


           // The like icon's source comes only from LikedIconURL, whereas the comment icon uses a
           // fixed embedded resource.
           Image imageLikesIcon = new Image
            {
            };
            imageLikesIcon.SetBinding(Image.SourceProperty, "LikedIconURL");

            Image imageCommentIcon = new Image
            {
                Source = global::Xamarin.Forms.ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.comment.png"),
            };
            

            Label lbl_Likes = new Label
            {
               TextColor = global::Xamarin.Forms.Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lbl_Likes.SetBinding(Label.TextProperty, "LikesNum");
            lbl_Likes.SetBinding(Label.TextColorProperty, "TextColour");

            Label lbl_Comments = new Label
            {
              TextColor  = global::Xamarin.Forms.Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                FontFamily = "Verdana",
            };
            lbl_Comments.SetBinding(Label.TextProperty, "CommentsNum");
            lbl_Comments.SetBinding(Label.TextColorProperty, "TextColour");

            
         
            // Each count sits in the 20-unit column to the right of its icon, and each label
            // centres and expands within its column.
            item6.Children.Add(lbl_Likes, 2, 0);
            item6.Children.Add(lbl_Comments, 4, 0);
            item6.Children.Add(imageLikesIcon, 1, 0);
            item6.Children.Add(imageCommentIcon, 3, 0);

            // Three separate recognizers, one per target, each bound to a different command: the
            // like icon to LikeItem, the likes count to ViewLikesPage and the comment icon to
            // ViewCommentsPage.
            TapGestureRecognizer tapGestureLike = new TapGestureRecognizer();
            TapGestureRecognizer tapGestureViewLikes = new TapGestureRecognizer();
            TapGestureRecognizer tapGestureViewComments = new TapGestureRecognizer();
           

            imageLikesIcon.GestureRecognizers.Add(tapGestureLike);
            lbl_Likes.GestureRecognizers.Add(tapGestureViewLikes);
            imageCommentIcon.GestureRecognizers.Add(tapGestureViewComments);
       

            tapGestureLike.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
            tapGestureViewLikes.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesPage");
            tapGestureViewComments.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommentsPage");
            

            // Children are placed by row index to match the row definitions above, with the media
            // ContentView in row 3 and the platform web view in row 4.
            grid.Children.Add(item1, 0, 0);
            grid.Children.Add(img_ThumbailUrl, 0, 1);
            grid.Children.Add(item2, 0, 2);
            grid.Children.Add(con, 0, 3);
            grid.Children.Add(item5, 0, 4);
            grid.Children.Add(item6, 0, 5);
            // Fills the fixed 5-unit last row as a black separator between cells. Its ClassId
            // carries the item's CanBeDeleted value through a binding.
            BoxView privateEmpty = new BoxView { BackgroundColor = global::Xamarin.Forms.Color.Black};
            privateEmpty.SetBinding(Element.ClassIdProperty, "CanBeDeleted");
            grid.Children.Add(privateEmpty, 0, 6);
            
            // The assembled grid becomes the cell's view, and all values arrive later from
            // whatever binding context the list assigns.
            View = grid;
        }
    }
}

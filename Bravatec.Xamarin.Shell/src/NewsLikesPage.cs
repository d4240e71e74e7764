/*
 * Shows who has liked a news item and lets the current user add their own like. The constructor
 * starts an asynchronous "GetNewsLikes" call. Its callback stores the returned rows and runs
 * DrawPage on the main thread, which builds all of the page content. The like button adds a row
 * for the user straight away and then calls "AddNewsLike", whose callback updates the like count
 * on the parent news page and on the item. One shared tap recognizer on each row's background box
 * opens the liker's profile, and a flag set for one second stops repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controls;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class NewsLikesPage : MenuContainerPage
    {
        /// <summary>
        /// A single recognizer instance is attached to every row's background BoxView, so
        /// Tap_Tapped tells the rows apart only by the sender's ClassId.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        private DataManager DataManager = null;
        private NewsPage n_NewsParentPage;
        private NewsWithReadFlag n_NewsItem;
        /// <summary>
        /// Replaced by the fetched list. Its Count is later used as the like total from before the
        /// current user's like.
        /// </summary>
        private List<NewsLikes_View> l_NewsLikes = new List<NewsLikes_View>();
        private Button btn_Like;
        private BoxView bv_Spacer;
        /// <summary>
        /// Set while a profile push is pending so that quick repeated taps don't open several
        /// profile pages. A one-shot timer clears it.
        /// </summary>
        private bool b_Tapped = false;

        /// <summary>
        /// The page has no content until the like list arrives, because DrawPage is only reached
        /// from the fetch callback.
        /// </summary>
        public NewsLikesPage(DataManager dataManager, NewsPage NewsParentPage, NewsWithReadFlag NewsItem) : base(false)
        {
            DataManager = dataManager;
            n_NewsParentPage = NewsParentPage;
            n_NewsItem = NewsItem;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
                this.BackgroundImageSource = DataManager.Options.BackgroundImage;

            BackgroundColor = DataManager.Options.PageBackground;

            Title = "Likes";

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetNewsLikes", new List<Param>() { new Param("NewsId", n_NewsItem.NewsId) },
                new AsyncCallback(GetNewsItemLikesCompleted));

            tap.Tapped += Tap_Tapped;
        }

        /// <summary>
        /// Runs on whatever thread completes the async call, so UI work is sent to the main thread.
        /// If GetList throws, the fault handler runs and the page stays empty.
        /// </summary>
        private void GetNewsItemLikesCompleted(IAsyncResult result)
        {
            try
            {
                l_NewsLikes = DataManager.DataAccess.GetList<NewsLikes_View>(result);

                Device.BeginInvokeOnMainThread(DrawPage);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawPage()
        {
            var grid = new Grid() { BackgroundColor = DataManager.Options.PageBackground };
            var sl = new StackLayout() { Padding = 5, Spacing = 5 };

            // The button is offered only when the current user's id is not among the likers. For
            // example, with 3 likes and none by this user, the button and spacer become children 0
            // and 1 of the stack.
            if (l_NewsLikes.Count(c => c.MultiUserId == DataManager.MultiUser.MultiUserId) == 0)
            {
                btn_Like = new BackgroundButton()
                {
                    Text = "I like this post",
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.SecondaryTextSize,
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    TextColor = DataManager.Options.ButtonText,
                    BorderRadius = DataManager.Options.MainButtonBorders
                };

                btn_Like.Clicked += (object sender, EventArgs e) =>
                {
                    DataManager.RecordActivity((int)ActivityTypes.NewsLikePageLike, "News - Likes Page - Like Button");

                    // Hiding the button keeps the user from liking twice. The spacer is hidden
                    // with it so no gap is left.
                    btn_Like.IsVisible = false;
                    bv_Spacer.IsVisible = false;

                    var llShowNewsItem = new Grid();
                    llShowNewsItem.Padding = 8;
                    llShowNewsItem.BackgroundColor = Color.White;
                    llShowNewsItem.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    llShowNewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    llShowNewsItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });


                    // This row is given no ClassId and no tap recognizer, so the user's own new
                    // row does not open a profile.
                    var lblLiker = new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };


                    var lblLikedDate = new Label
                    {
                        HorizontalOptions = LayoutOptions.End,
                        Text = DateTime.Now.ToString("dd/MM/yyyy"),
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                    };

                    llShowNewsItem.Children.Add(lblLiker, 0, 0);
                    llShowNewsItem.Children.Add(lblLikedDate, 1, 0);


                    // Index 2 is just after the hidden button and spacer and before the existing
                    // likes, so the new row appears at the top of the list. This only holds
                    // because this handler exists only in the branch that added those two children
                    // first.
                    sl.Children.Insert(2, llShowNewsItem);

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "AddNewsLike", new List<Param>() { new Param("NewsId", n_NewsItem.NewsId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
                            new AsyncCallback(AddNewsLikeCompleted));
                };

                sl.Children.Add(btn_Like);


                bv_Spacer = new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent };
                sl.Children.Add(bv_Spacer);
            }


            // Newest likes come first.
            foreach (NewsLikes_View newsLikes in l_NewsLikes.OrderByDescending(o => o.LikeDate))
            {
                var ll = new Grid();
                // The liker's id is stored as a string so the tap handler can parse it back and
                // open that user's profile.
                ll.ClassId = newsLikes.MultiUserId.ToString();
                ll.Padding = 8;
                ll.BackgroundColor = Color.White;
                // The first row is a fixed 20 units high for the name and date. The second,
                // star-sized row is left empty.
                ll.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                ll.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ll.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                ll.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Added without a position, so the box sits in row 0, column 0, behind the name
                // label. It is the only tappable element in the row.
                var bvBackgroundBox = new BoxView() { ClassId = newsLikes.MultiUserId.ToString(), BackgroundColor = Color.Transparent, HeightRequest = 25 };
                ll.Children.Add(bvBackgroundBox);

                var lblLiker = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Text = newsLikes.Liker,
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,

                };

                var lblLikedDate = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Text = newsLikes.LikeDate.ToString("dd/MM/yyyy"),
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                };

                ll.Children.Add(lblLiker, 0, 0);
                ll.Children.Add(lblLikedDate, 1, 0);

                sl.Children.Add(ll);


                // Separator lines are drawn between likes for one branding name only.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    var bvSeparator = new BoxView()
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };

                    sl.Children.Add(bvSeparator);
                }

                bvBackgroundBox.GestureRecognizers.Add(tap);
            }

            var svContent = new ScrollView
            {
                Content = sl
            };

            grid.Children.Add(svContent);
            this.Content = grid;
        }

        private void AddNewsLikeCompleted(IAsyncResult result)
        {
            try
            {
                // The returned value is not used. The read completes the call so that any failure
                // reaches the catch.
                DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (n_NewsParentPage != null)
                    {
                        // The new total is the fetched count plus one, so 4 fetched likes give 5.
                        // Single needs exactly one item in the parent's list with this NewsId.
                        n_NewsParentPage.drawNews.l_News.Single(s => s.NewsId == n_NewsItem.NewsId).NoOfLikes = l_NewsLikes.Count + 1;
                        n_NewsParentPage.drawNews.DrawNewsList();
                    }

                    // This runs only when the item passed in is a NewsListViewItem. It marks the
                    // item as liked and sets the same total.
                    if (n_NewsItem is NewsListViewItem)
                    {
                        var vNewsItem = n_NewsItem as NewsListViewItem;

                        vNewsItem.HasLiked = 1;
                        vNewsItem.Likes = l_NewsLikes.Count + 1;
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Handles taps on any like row's background box. The sender is always one of those
        /// BoxViews.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            var bv = (BoxView)sender;

            if (!b_Tapped && !DataManager.HidePersonalProfile)
            {
                b_Tapped = true;

                int iMultiUserId = 0;
                // If parsing fails, the id stays 0, so a missing or non-numeric ClassId causes no
                // navigation.
                int.TryParse(bv.ClassId, out iMultiUserId);

                if (iMultiUserId > 0)
                {
                    Navigation.PushAsync(new UserProfile(DataManager, iMultiUserId, this));
                }

                // Returning false makes the timer fire once. After one second it re-enables taps,
                // whether or not navigation happened.
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    b_Tapped = false;
                    return false;
                }));
            }
        }
    }
}

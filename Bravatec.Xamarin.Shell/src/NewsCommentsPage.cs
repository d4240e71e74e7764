/*
 * Shows the comments on one news item and lets the current user add, amend or deactivate comments.
 * The constructor shows a spinner and asks the server for the comments. Its callback stores them
 * in l_NewsComments, and DrawPage rebuilds the whole layout from that list on the main thread.
 * Submitting, editing and deleting all call the same "Create_NewsComments" procedure. Their
 * callbacks change l_NewsComments locally and call DrawPage again instead of fetching the list
 * anew. The clickedNews field and the button's text together decide whether a submit creates a new
 * comment or amends the one chosen from a row's action sheet.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built on the menu container page. Every view is created in code, and DrawPage rebuilds
    /// the views from scratch on each refresh.
    /// </summary>
    public class NewsCommentsPage : Forms.Menu.MenuContainerPage
	{
        /// <summary>
        /// Source of the display options, session id, data access, current user (MultiUser) and
        /// translations used throughout the page.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Parent news page whose drawNews list has its comment count increased after a new comment
        /// is sent. It may be null, and btn_Comment_Clicked checks for that before using it.
        /// </summary>
        private NewsPage n_NewsParentPage;
        private NewsWithReadFlag n_NewsItem;
        /// <summary>
        /// Local cache of the comments that DrawPage renders. After a successful add, amend or
        /// delete, it is updated in place rather than reloaded from the server.
        /// </summary>
        private List<NewsComments_View> l_NewsComments = new List<NewsComments_View>();
        
        private EditorAutoHeight e_Comment;
        private Button btn_Comment;
        private StackLayout sl;
        private Grid g_Layout;
        /// <summary>
        /// Comment chosen through a row's ellipsis menu, or null for a new comment. The ellipsis
        /// tap sets it, btn_Comment_Clicked clears it when not amending, and
        /// AddNewsCommentCompleted clears it after a successful amend.
        /// </summary>
        private NewsComments_View clickedNews;
        /// <summary>
        /// One recognizer shared by the author header of every comment row, so its Tapped handler
        /// is wired only once, in the constructor.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        ScrollView sv;
        ScrollView sv_Main;
        /// <summary>
        /// Created as the page's whole content in the constructor, then placed into each rebuilt
        /// grid so the same indicator covers the page during later submits.
        /// </summary>
        ActivityIndicator aILoader;
        BoxView bv_Spacer;
        /// <summary>
        /// Label supplied by the caller that shows the comment count. Its text is rewritten here
        /// after a new comment.
        /// </summary>
        Label lbl_Comments;

        /// <summary>
        /// Recomputed for each row in AddComment, so it only holds the permission of the row most
        /// recently drawn.
        /// </summary>
        bool b_AbilityToDeleteComments = false;

        /// <summary>
        /// Debounce flag for author taps. Tap_Tapped sets it, and a one-second timer clears it.
        /// </summary>
        bool b_Tapped = false;

        /// <summary>
        /// Until the comments arrive, the page shows only a centred spinner. The load request is
        /// asynchronous and completes in GetNewsItemCommentsCompleted.
        /// </summary>
        public NewsCommentsPage (DataManager dataManager, NewsPage NewsParentPage, NewsWithReadFlag NewsItem, Label lbl) : base(false)
		{
            DataManager = dataManager;
            n_NewsParentPage = NewsParentPage;
            n_NewsItem = NewsItem;
            lbl_Comments = lbl;
            // The spinner is stored in the field as well as set as Content, so that DrawPage can
            // reuse the same indicator inside its grid.
            Content = aILoader = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true,
                Color = dataManager.Options.ActivityIndicatorColor
            };
            
            if (DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImageSource = DataManager.Options.BackgroundImage;
            }
            BackgroundColor = DataManager.Options.PageBackground;
            Title = HelperMethods.GetTranslationText("Comments", DataManager);
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            
            // Wired here once, because the same recognizer is attached to every comment row that
            // DrawPage creates.
            tap.Tapped += Tap_Tapped;
            
            // Loads every comment for this news item. Inactive comments are filtered out later,
            // when DrawPage renders the list.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetNewsComments", new List<Param> 
            {
                new Param("NewsId", n_NewsItem.NewsId),
            }, 
            GetNewsItemCommentsCompleted);
        }

        /// <summary>
        /// Callback for the load request. It reads the result list and hands the layout work to the
        /// main thread, since DrawPage creates views.
        /// </summary>
        private void GetNewsItemCommentsCompleted(IAsyncResult result)
        {
            try
            {
                l_NewsComments = DataManager.DataAccess.GetList<NewsComments_View>(result);
                Device.BeginInvokeOnMainThread(DrawPage);
            }
            catch (Exception e)
            {
                // On failure, DrawPage is not called, so the spinner stays as the page content.
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Rebuilds the whole page each time it runs: the comments list, the editor and the button.
        /// The fields sl, e_Comment and btn_Comment therefore refer to new views afterwards, and
        /// the button text returns to "Submit".
        /// </summary>
        private void DrawPage()
        {
            g_Layout = new Grid()
            {
                BackgroundColor = DataManager.Options.PageBackground
            };
            
            // Row 0 takes the remaining height for the scrolling comments. Row 1 sizes itself to
            // the input area below.
            g_Layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            sl = new StackLayout()
            {
                Padding = 5,
                Spacing = 0,
            };

            // Comments whose Active is false are skipped, because deletes only deactivate them.
            // The rest are drawn oldest first. For example, comments at 09:00 and 08:30 appear in
            // the order 08:30, then 09:00.
            foreach (NewsComments_View item in l_NewsComments.Where(w => w.Active != false).OrderBy(o => o.CommentDate))
            {
                AddComment(item.Commenter, item.CommentDate, item.Comments, false, item.MultiUserId, item.NewsCommentsId);

                // A one-pixel dark separator after each comment.
                sl.Children.Add(new BoxView
                {
                    BackgroundColor = DataManager.Options.DarkGrey,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                });
            }
                
            // Input area: the editor sits in an auto-height row, and the submit button in a fixed
            // 44-unit row beneath it.
            Grid g = new Grid()
            {
                Padding = 8,
                BackgroundColor = DataManager.Options.PageBackground,
                ColumnSpacing = 8,
            };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44, GridUnitType.Absolute) });

            // The editor grows with its text and is capped at 500 characters.
            e_Comment = new EditorAutoHeight
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,

                Placeholder = "Write a comment",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                MaxLength = 500,
            };

            // On every platform except Android, finishing the editor (Completed) submits as if the
            // button were pressed. On Android, only the button submits.
            e_Comment.Completed += delegate
            {
                if (Device.RuntimePlatform != "Android")
                {
                    btn_Comment_Clicked(null, null);
                }
            };
            g.Children.Add(e_Comment, 0, 0);

            btn_Comment = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Submit", DataManager),
                FontFamily = DataManager.Options.TextFamily,

                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.SecondaryTextSize,
                BorderRadius = DataManager.Options.MainButtonBorders,

                WidthRequest = 100,
            };
            btn_Comment.Clicked += btn_Comment_Clicked;

            // Transparent one-unit spacer that stays as the last child of sl. AddComment's insert
            // position for new rows counts from the end of the list, which includes this spacer.
            bv_Spacer = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = DataManager.Options.Transparent,
            };

            sl.Children.Add(bv_Spacer);
            g.Children.Add(btn_Comment, 0, 1);
            
            sv = new ScrollView()
            {
                Content = sl
            };
            
            g_Layout.Children.Add(sv);

            g_Layout.Children.Add(g, 0, 1);

            // Spans columns 0 to 1 and rows 0 to 2, so the indicator overlays both the comment
            // list and the input area.
            g_Layout.Children.Add(aILoader, 0, 1, 0, 2);

            // The outer ScrollView wraps the grid that holds the inner comments ScrollView.
            sv_Main = new ScrollView()
            {
                Content = g_Layout
            };

            Content = sv_Main;

            // The spinner is hidden only after the new content has been assigned.
            aILoader.IsRunning = false;
            aILoader.IsVisible = false;
        }

        /// <summary>
        /// Does nothing when the editor is empty or only whitespace. Otherwise it disables the
        /// button and shows the spinner until AddNewsCommentCompleted re-enables or hides them.
        /// </summary>
        private  void btn_Comment_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e_Comment.Text))
            {
                btn_Comment.IsEnabled = false;
                DataManager.RecordActivity(34, "News - Comments Page - Submit Button");
                aILoader.IsRunning = true;
                aILoader.IsVisible = true;

                // Defaults for a new comment: no comment id, and the current user as author.
                int? NewsCommentsId = null;
                int? MultiuserId = DataManager.MultiUser.MultiUserId;

                // Amend mode is recognised by the button text equal to the translated "Submit
                // Amend" together with a selected comment. Otherwise the selection is cleared, so
                // that opening the menu and then cancelling or viewing a profile does not turn the
                // next submit into an edit.
                if (btn_Comment.Text == HelperMethods.GetTranslationText("Submit Amend", DataManager) && clickedNews != null)
                {
                    NewsCommentsId = clickedNews.NewsCommentsId;
                    MultiuserId = clickedNews.MultiUserId;
                }
                else
                {
                    clickedNews = null;
                }
                
                // Amend: the original NewsId, author, CommentDate and comment id are sent back
                // unchanged, so only the text changes and the comment stays active.
                if (clickedNews != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_NewsComments", new List<Param>
                    {
                        new Param("NewsId", clickedNews.NewsId),
                        new Param("MultiUserId", clickedNews.MultiUserId),
                        new Param("Comments", "nvarchar", e_Comment.Text.EncodeNonAsciiCharacters().ConvertUnicode(), "Input"), 
                        new Param("CommentDate", "datetime", clickedNews.CommentDate, "Input"),
                        new Param("Active", 1),
                        new Param("NewsCommentsId", clickedNews.NewsCommentsId),
                    },
                    result =>
                    {
                        AddNewsCommentCompleted(result);
                    });
                }
                else 
                {
                    // New comment: NewsCommentsId stays null and CommentDate is the device's
                    // current local time.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_NewsComments", new List<Param>
                    {
                        new Param("NewsId", n_NewsItem.NewsId),
                        new Param("MultiUserId", MultiuserId),
                        new Param("Comments", "nvarchar", e_Comment.Text.EncodeNonAsciiCharacters().ConvertUnicode(), "Input"), 
                        new Param("CommentDate", "datetime", DateTime.Now, "Input"),
                        new Param("Active", 1),
                        new Param("NewsCommentsId", NewsCommentsId),
                    },
                    result =>
                    {
                        AddNewsCommentCompleted(result);
                    });
                }

                // Only for a new comment (NewsCommentsId still null), a list item and a known
                // parent page. This runs right after the request is sent, without waiting for the
                // server to confirm.
                if (n_NewsItem is Shell.Controls.NewsListViewItem && NewsCommentsId == null && n_NewsParentPage != null)
                {
                    try
                    {
                        // Single throws when zero or several items match the NewsId. The empty
                        // catch below then leaves the count and the label unchanged.
                        int? i = n_NewsParentPage.drawNews.l_ItemsToDraw.Single(s => s.NewsId == n_NewsItem.NewsId).CommentsNo;

                        if (i == null)
                        {
                            // A null count becomes 1, and an existing count is increased by one.
                            // For example, 3 becomes 4.
                            n_NewsParentPage.drawNews.l_ItemsToDraw.Single(s => s.NewsId == n_NewsItem.NewsId).CommentsNo = 1;
                        }
                        else
                        {
                            Shell.Controls.NewsListViewItem temp = n_NewsParentPage.drawNews.l_ItemsToDraw.Single(s => s.NewsId == n_NewsItem.NewsId);
                            i = temp.CommentsNo;
                            temp.CommentsNo = i + 1;
                        }

                        // Tells the parent's news list that the count property changed, so its
                        // display refreshes.
                        n_NewsParentPage.drawNews.UpdateComments("CommentsNo");

                        // The label shows the updated number followed by the translated word. For
                        // example, a count of 4 gives "4 comments".
                        lbl_Comments.Text = n_NewsParentPage.drawNews.l_ItemsToDraw.Single(s => s.NewsId == n_NewsItem.NewsId).CommentsNo + " " + HelperMethods.GetTranslationText("comments", DataManager);                        
                    }
                    catch
                    {
                    }                    
                }
            }
        }

        /// <summary>
        /// Shared completion for both new and amended comments. A non-empty list of IdObj means
        /// success, and its first Id is the comment's id.
        /// </summary>
        private void AddNewsCommentCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(result);

                if (l_Id.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Amend: the cached entry is removed and re-added with the new text. Its
                        // position in the list does not matter, because DrawPage sorts by
                        // CommentDate.
                        if (clickedNews != null)
                        {
                            l_NewsComments.Remove(clickedNews);
                            // Reads the text from the current editor, so this must happen before
                            // DrawPage replaces that editor.
                            clickedNews.Comments = e_Comment.Text.ConvertUnicode();
                            l_NewsComments.Add(clickedNews);
                            clickedNews = null;
                        }
                        else
                        {
                            // The new entry is built locally, with the commenter's name made from
                            // the user's first name and surname, and the current time as its date.
                            l_NewsComments.Add(new NewsComments_View()
                            {
                                Comments = e_Comment.Text.ConvertUnicode(),
                                Commenter = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                                CommentDate = System.DateTime.Now,
                                NewsCommentsId = l_Id[0].Id,
                                NewsId = n_NewsItem.NewsId,
                                MultiUserId = DataManager.MultiUser.MultiUserId
                            });
                        }
                        
                        // The redraw creates a fresh editor and button. The lines after it then
                        // clear the text and reset the button on those new views.
                        DrawPage();

                        e_Comment.Text = "";
                        btn_Comment.IsEnabled = true;
                        btn_Comment.Text = HelperMethods.GetTranslationText("Submit", DataManager);
                    });
                }
                else
                {
                    // No id returned: the button is re-enabled and the spinner hidden. The editor
                    // text, the button text and clickedNews are kept, so a retry repeats the same
                    // new comment or amend.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Comment.IsEnabled = true;
                        aILoader.IsRunning = false;
                        aILoader.IsVisible = false;
                        DisplayAlert(HelperMethods.GetTranslationText("Oops", DataManager) + "!", HelperMethods.GetTranslationText("Something went wrong. Please try again", DataManager), "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the result ends the same way, but shows the
                // exception message instead.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Comment.IsEnabled = true;
                    aILoader.IsRunning = false;
                    aILoader.IsVisible = false;
                    DisplayAlert(HelperMethods.GetTranslationText("Error", DataManager), ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Builds one comment row in sl. A row is manageable (ellipsis menu) when the comment is
        /// the user's own, the user created the news item, or the user's Admin value is 1. For
        /// example, user 7 viewing a comment by user 9 on a news item created by user 7 gets the
        /// menu.
        /// </summary>
        void AddComment(string Commenter, DateTime CommentDate, string Comments, bool NewComment, int i_MuId, int i_NewsCommentId)
        {
            if (i_MuId != DataManager.MultiUser.MultiUserId &&
                n_NewsItem.CreateId != DataManager.MultiUser.MultiUserId && 
                !(DataManager.MultiUser.Admin == 1 && DataManager.MultiUser.Admin != null))
            {
                b_AbilityToDeleteComments = false;
            }
            else
            {
                b_AbilityToDeleteComments = true;
            }

            Grid g = new Grid()
            {
                Padding = 8,
                BackgroundColor = Color.White,
                ColumnSpacing = 14,
            };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A second, 50-wide column for the ellipsis is added only when the option is on and
            // the row is manageable.
            if (DataManager.Options.ShowNewsCommentMore && b_AbilityToDeleteComments)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            }
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //Commenter and Date
            StackLayout sl_CommenterInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            sl_CommenterInfo.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = Commenter,
                TextColor = DataManager.Options.DarkText,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
            });

            sl_CommenterInfo.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = CommentDate.ToString("dd/MM/yy HH:mm"),
                TextColor = DataManager.Options.DarkText,
                FontSize = 12,
            });

            g.Children.Add(sl_CommenterInfo);
            
            //Comment
            Comments = Comments.Replace("<br />", "\n");
            // Before display, stored "<br />" tags are turned into newlines and encoded non-ASCII
            // characters are decoded.
            g.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Text = Comments.DecodeEncodedNonAsciiCharacters(),
                TextColor = DataManager.Options.DarkText,
                FontSize = 14,
            }, 0, 1);

            // Transparent overlay added at cell 0,0, the author header. Its ClassId holds the
            // author's id, which Tap_Tapped parses to open that profile.
            BoxView bv_Clickable = new BoxView
            {
                ClassId = i_MuId.ToString(),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            g.Children.Add(bv_Clickable);
            // The shared author-tap recognizer is attached and then removed again when
            // ShowNewsCommentMore is off, so the header responds only when that option is on.
            bv_Clickable.GestureRecognizers.Add(tap);
            if (!DataManager.Options.ShowNewsCommentMore)
            {
                bv_Clickable.GestureRecognizers.Remove(tap);
            }

            // A new row goes before the last two children (the final separator and the spacer).
            // For example, with [row1, sep1, row2, sep2, spacer], Count - 2 is 3, so the row lands
            // before sep2. Loaded rows are simply appended.
            if (NewComment)
            {
                sl.Children.Insert(sl.Children.Count - 2, g);
            }
            else
            {
                sl.Children.Add(g);
            }

            // The ellipsis menu is built only for rows the user may manage, as decided above.
            if (b_AbilityToDeleteComments)
            {
                Grid g_Ellipsis = new Grid()
                {
                    Margin = new Thickness(0),
                };
                g_Ellipsis.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g_Ellipsis.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g_Ellipsis.VerticalOptions = LayoutOptions.Center;

                TapGestureRecognizer tap_Ellipsis = new TapGestureRecognizer();
                
                CachedImageExtended ib_Ellipsis = new CachedImageExtended()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                };
                
                g_Ellipsis.Children.Add(ib_Ellipsis, 0, 0);

                BoxView bv_Remove = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ClassId = i_NewsCommentId.ToString(),
                };
                bv_Remove.GestureRecognizers.Add(tap_Ellipsis);

                g_Ellipsis.Children.Add(bv_Remove, 0, 0);

                g.Children.Add(g_Ellipsis, 1, 0);

                // When the option is off, the ellipsis is taken out of the row, so its menu cannot
                // be opened even though the handler below is still attached.
                if (!DataManager.Options.ShowNewsCommentMore)
                {
                    g.Children.Remove(g_Ellipsis);
                }

                // Resets the button to "Submit" first, which abandons any amend already in
                // progress. It then looks up the tapped comment by comparing its id as a string
                // with the overlay's ClassId. clickedNews is null when no cached comment matches.
                tap_Ellipsis.Tapped += async delegate (object sender, EventArgs e)
                {
                    btn_Comment.Text = HelperMethods.GetTranslationText("Submit", DataManager);

                    BoxView bv = (BoxView)sender;
                    clickedNews = l_NewsComments.FirstOrDefault(f => f.NewsCommentsId.ToString() == bv.ClassId);

                    List<string> l_Options = new List<string>();
                    l_Options.Add(HelperMethods.GetTranslationText("View Personal Profile", DataManager));
                    l_Options.Add(HelperMethods.GetTranslationText("Edit Comment", DataManager));
                    l_Options.Add(HelperMethods.GetTranslationText("Delete Comment", DataManager));

                    // The profile option is dropped by matching its translated text when personal
                    // profiles are hidden.
                    if (DataManager.HidePersonalProfile) { l_Options.Remove(HelperMethods.GetTranslationText("View Personal Profile", DataManager)); }

                    string[] s_Options = l_Options.ToArray();

                    // The returned choice is compared with the same translated strings. Choosing
                    // Cancel matches none of the branches, so nothing happens, although
                    // clickedNews stays set.
                    string action = await DisplayActionSheet(HelperMethods.GetTranslationText("Options", DataManager), HelperMethods.GetTranslationText("Cancel", DataManager), null, s_Options);

                    if (action == HelperMethods.GetTranslationText("View Personal Profile", DataManager))
                    {
                        if (clickedNews != null)
                        {
                            // Opens the profile of the comment's author, not of the current user.
                            await Navigation.PushAsync(new UserProfile(DataManager, clickedNews.MultiUserId, this));
                        }
                        else
                        {
                            await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Saving comment in progress. Please try again", DataManager), "OK");
                        }
                    }
                    else if (action == HelperMethods.GetTranslationText("Edit Comment", DataManager))
                    {
                        if (clickedNews != null)
                        {
                            // Loads the comment into the editor. Switching the button to "Submit
                            // Amend" is what makes btn_Comment_Clicked send an amend.
                            e_Comment.Text = clickedNews?.Comments.ConvertUnicode();
                            e_Comment.Focus();
                            btn_Comment.Text = HelperMethods.GetTranslationText("Submit Amend", DataManager);
                        }
                        else
                        {
                            await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Saving comment in progress. Please try again", DataManager), "OK");
                        }
                    }
                    else if (action == HelperMethods.GetTranslationText("Delete Comment", DataManager))
                    {
                        if (clickedNews != null)
                        {
                            // Asks for confirmation first. Answering Cancel returns without
                            // calling the server.
                            bool yes = await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Are you sure that you want to delete", DataManager) + "?", HelperMethods.GetTranslationText("Yes", DataManager), HelperMethods.GetTranslationText("Cancel", DataManager));
                            if (!yes)
                            {
                                return;
                            }

                            // A delete only deactivates: the same procedure is called with Active
                            // 0 and the original fields. The text is sent as stored, without the
                            // encoding that submit applies.
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_NewsComments", new List<Param>()
                            {
                                new Param("NewsId", clickedNews.NewsId),
                                new Param("MultiUserId", clickedNews.MultiUserId),
                                new Param("Comments", clickedNews.Comments),
                                new Param("CommentDate", "datetime", clickedNews.CommentDate, "Input"),
                                new Param("Active", 0),
                                new Param("NewsCommentsId", clickedNews.NewsCommentsId),
                            },
                            result =>
                            {
                                try
                                {
                                List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(result);

                                if (l_Id.Count > 0)
                                {
                                    // Removed from the cache before the redraw is queued, so the
                                    // redrawn list no longer contains this row.
                                    l_NewsComments.Remove(clickedNews);

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DrawPage();
                                    });
                                }
                                else
                                {
                                    // No id returned: an alert is shown and the cached list stays
                                    // unchanged.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert(HelperMethods.GetTranslationText("Oops", DataManager) + "!", HelperMethods.GetTranslationText("Something went wrong. Please try again", DataManager), "OK");
                                    });
                                }
                                }
                                catch (Exception ex)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert(HelperMethods.GetTranslationText("Error", DataManager), ex.Message, "OK");
                                    });
                                }
                            });
                        }
                        else
                        {
                            await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Saving comment in progress. Please try again", DataManager), "OK");
                        }
                    }
                };
            }
        }
        
        /// <summary>
        /// Opens the profile of the author whose header was tapped. b_Tapped ignores further taps
        /// until the timer clears it, and no tap does anything while personal profiles are hidden.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            BoxView bv = (BoxView)sender;

            if (!b_Tapped && !DataManager.HidePersonalProfile)
            {
                b_Tapped = true;
                var i = 0;
                // A ClassId that does not parse leaves i at 0, and any id of 0 or less skips
                // navigation. The flag still gets its reset timer in that case.
                int.TryParse(bv.ClassId, out i);

                if (i > 0)
                {
                    if (!DataManager.Options.ShowNewsCommentMore)
                    {
                        return;
                    }

                    Navigation.PushAsync(new UserProfile(DataManager, i, this));
                }

                // Runs once after one second (TicksPerSecond ticks). Returning false stops the
                // timer after it clears the flag.
                Device.StartTimer(
                new TimeSpan(TimeSpan.TicksPerSecond),
                () =>
                {
                    b_Tapped = false;
                    return false;
                });
            }
        }
    }
}

/*
 * Shows the signed-in multi-user's messages in two tabs, inbox and sent, with search, paging on
 * scroll, opening, composing and deleting through archive calls. The constructor builds the whole
 * layout once. OnAppearing resets paging and loads the active tab. Each load or search calls the
 * "GetMultiUserMessages" procedure asynchronously; its completion callback stores the rows in a
 * per-tab list and then calls DrawMessages on the main thread. DrawMessages turns the rows into
 * list items in the shared collection `l` and splits that collection into the two list views by
 * creator. Across methods, the active tab is read from whether lbl_Inbox's text colour equals
 * Options.Primary, and from the InboxMessages flag that SwitchTab keeps in step.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Bravatec.Xamarin.Forms.Menu;
namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Full-screen message list page; the false passed to MenuContainerPage is kept as given, and
    /// everything the page shows is created in the constructor.
    /// </summary>
    public class MessagesPage : MenuContainerPage
    {
        /// <summary>
        /// Supplies options, translations, the session id, the current multi-user and the data
        /// access object used for every server call on this page.
        /// </summary>
        DataManager DataManager;
        enum Tab
        {
            /// <summary>
            /// Tab values are only consumed by SwitchTab, which is fired from the two tab label
            /// taps.
            /// </summary>
            Inbox,
            Sent
        }
        enum SelectionType
        {
            /// <summary>
            /// MessageClicked ignores list taps unless the current selection type is Open.
            /// </summary>
            Select,
            Open
        }
        /// <summary>
        /// Starts as Open, so row taps open messages.
        /// </summary>
        SelectionType CurrentSelectionType = SelectionType.Open;
        Entry e_Search;
        Button btn_Compose, btn_DeleteSelected;
        internal ListView lv_Inbox, lv_Sent;
        ActivityIndicator ai_Loading;
        Label lbl_NoMessages, lbl_Inbox, lbl_Sent;
        /// <summary>
        /// Id of a message to open automatically once a load finishes; the first completion handler
        /// to run resets it to 0, so at most one attempt is made.
        /// </summary>
        int i_MessageIdToLoad = 0;
        bool GarbageCollected = false;
        /// <summary>
        /// Inbox and sent lists grow page by page through AddRange, while the search list is
        /// replaced wholesale by each search result.
        /// </summary>
        internal List<GetMultiUserMessagesResult> l_InboxMessages = new List<GetMultiUserMessagesResult>(),l_SentMessages = new List<GetMultiUserMessagesResult>(), l_SearchMessages = new List<GetMultiUserMessagesResult>();
        /// <summary>
        /// One-based page numbers sent as CurrentPage; they are incremented just before a
        /// scroll-triggered load and reset to 1 by ResetCalls.
        /// </summary>
        private int i_CurrentInboxPage = 1, i_CurrentSentBoxPage = 1;
        /// <summary>
        /// Set when a page comes back with zero rows, which stops the ItemAppearing handlers from
        /// asking for further pages.
        /// </summary>
        bool NoMoreInboxToLoad = false,NoMoreSentBoxToLoad = false;
        /// <summary>
        /// When positive and not already present in the loaded sent rows, a placeholder row with
        /// this id is put at the top of the sent list, after which the id is cleared.
        /// </summary>
        public int PendingMessageId=0;
        StackLayout sl_InboxSent;
        /// <summary>
        /// When true, the next OnAppearing discards everything cached and reloads the active tab
        /// from page 1.
        /// </summary>
        internal bool ChildChanged = false;
        /// <summary>
        /// False until the first OnAppearing has loaded data, which forces that first load.
        /// </summary>
        bool initialCall = false;
        /// <summary>
        /// Items whose check box is ticked; the delete-selected button is visible exactly while
        /// this list is non-empty.
        /// </summary>
        internal List<MessageListViewItem> MessagesToArchive = new List<MessageListViewItem>();
        /// <summary>
        /// Every item drawn so far across both tabs, unique by MessageId; DrawMessages filters it
        /// into the inbox and sent list views.
        /// </summary>
        ObservableCollection<MessageListViewItem> l = new ObservableCollection<MessageListViewItem>();

        /// <summary>
        /// HTML body for the pending placeholder row; it is consumed and cleared together with
        /// PendingMessageId.
        /// </summary>
        public string PendingHTMLContent = "";
        /// <summary>
        /// Stops a second message from being pushed while one open is in progress; OnAppearing
        /// resets it when the page shows again.
        /// </summary>
        bool b_Clicked = false;
        TapGestureRecognizer tap_Edit = new TapGestureRecognizer();
        /// <summary>
        /// A MessageIdToLoad above 0 asks the page to open that message as soon as the first load
        /// result arrives.
        /// </summary>
        public MessagesPage(DataManager dataManager,int MessageIdToLoad = 0):base(false)
        {
            DataManager = dataManager;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            BackgroundColor = DataManager.Options.PageBackground;
            // Uses a custom title stored under the "Messages" key when PageTitles has one,
            // otherwise the plain default title.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Messages") ? DataManager.Options.PageTitles["Messages"] : "Messages";
            BackgroundColor = DataManager.Options.PageBackground;
            // Replaces the data access object on the shared DataManager, so anything else holding
            // this DataManager uses the new instance from here on.
            DataManager.DataAccess = new DataAccess();
            i_MessageIdToLoad = MessageIdToLoad;
            Grid messagesGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground,
                IsVisible = true
            };
            // Row 0 holds the search box and edit icon, row 1 the tab labels, row 2 the list
            // views, spinner and empty label stacked in one cell, and row 3 the action buttons.
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            messagesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            // Stays disabled until DrawMessages first finishes, so nobody can search before any
            // data has been shown.
            e_Search = new CustomEntry
            {
                Text = "",
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                FontSize = 15
            };
            // Each text change may start a search; clearText detaches this handler when it empties
            // the box, so that reset does not trigger a redraw.
            e_Search.TextChanged += E_Search_TextChanged;


            // The 55-unit right margin keeps the entry clear of the 40-wide edit frame and its
            // 10-unit right margin, which share the same cell.
            Frame textboxFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 55, 0)
            };
            messagesGrid.Children.Add(textboxFrame);


            CachedImageExtended img_Edit = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EditIcon.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin = 0
            };
            // ClassId "Compose" makes the tap handler open the compose page; a ClassId of "Delete"
            // would skip navigation and only play the press animation.
            Frame btn_Edit = new Frame()
            {
                ClassId = "Compose",
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 15, 10, 15),
                HasShadow = false,
                Content = new Grid
                {
                    Padding = 0,
                    Margin = 0,
                    BackgroundColor = Color.Transparent,
                    Children =
                        {
                            new BoxView() { BackgroundColor = DataManager.Options.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,HeightRequest = 30},
                            img_Edit
                        }

                }
            };
            messagesGrid.Children.Add(btn_Edit);

            img_Edit.GestureRecognizers.Add(tap_Edit);
            // The sender is the image, so Parent is the inner grid and Parent.Parent is the frame.
            // Because PushAsync is awaited first, the shrink to 0.8 and return to 1 (200 ms each,
            // with a 200 ms pause) run after navigation completes.
            tap_Edit.Tapped += async (object sender, System.EventArgs e) =>
            {
                var fr = (Frame)((CachedImageExtended)sender).Parent.Parent;

                if (fr.ClassId != "Delete")
                {
                    await Navigation.PushAsync(new MessagesCompose(DataManager, null, default(MessageType), null, null, this, null, false));
                }
                await fr.ScaleTo(0.8, 200);
                await System.Threading.Tasks.Task.Delay(200);
                await fr.ScaleTo(1, 200);
            };


            // Holds the INBOX and SENT labels stacked vertically inside the scroll view in row 1.
            sl_InboxSent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 15,
                BackgroundColor = DataManager.Options.PageBackground
            };
            ScrollView sv_InboxSent = new ScrollView
            {
                Padding = new Thickness(15, 5, 10, 15),
                Content = sl_InboxSent,
                BackgroundColor = DataManager.Options.PageBackground
            };

            messagesGrid.Children.Add(sv_InboxSent, 0, 1);


            // Starts in the Primary colour, so the inbox is the active tab at first; SwitchTab
            // swaps Primary and Secondary between the two labels.
            lbl_Inbox = new FontLabel
            {
                Text = HelperMethods.GetTranslationText("INBOX", DataManager),
                TextColor = DataManager.Options.Primary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamilyLight,
            };
            sl_InboxSent.Children.Add(lbl_Inbox);
            lbl_Inbox.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Tab switches are ignored while the spinner runs, so a second load cannot
                        // start while one is still outstanding.
                        if (!ai_Loading.IsRunning)
                        {
                            SwitchTab(Tab.Inbox);
                        }
                    })
                }
            );


            lbl_Sent = new FontLabel
            {
                Text = HelperMethods.GetTranslationText("SENT", DataManager),
                TextColor = DataManager.Options.Secondary,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamilyLight,
            };
            sl_InboxSent.Children.Add(lbl_Sent);

            lbl_Sent.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Tab.Sent);
                    }
                })
            }
            );



            // Hidden until ItemCheckBoxChanged finds at least one ticked item.
            btn_DeleteSelected = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = HelperMethods.GetTranslationText("Delete Selected", DataManager),
                BackgroundColor = Color.FromHex("b04040"),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders,
                IsVisible = false
            };
            btn_DeleteSelected.Clicked += (sender, e) =>
            {

                // Deletes the ticked items from whichever list view belongs to the tab whose label
                // currently shows the Primary colour.
                ArchiveSelection(lbl_Inbox.TextColor == DataManager.Options.Primary ? lv_Inbox : lv_Sent);


            };

            btn_Compose = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = HelperMethods.GetTranslationText("Create New", DataManager),
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
            // Local flag captured by the handler below; it blocks repeat taps until 500 ms after
            // the compose page push completes.
            bool ComposeClicked = false;
            btn_Compose.Clicked += async (object sender, System.EventArgs e) =>
            {
                if (!ComposeClicked)
                {
                    ComposeClicked = true;
                    DataManager.RecordActivity(34, "Messages - Compose Message Button");
                    await Navigation.PushAsync(new MessagesCompose(DataManager, null, default(MessageType), null, null, this, null, false));
                    await System.Threading.Tasks.Task.Delay(500);
                    ComposeClicked = false;
                }
            };

            // Row 0 holds the delete-selected button and row 1 the create button.
            Grid messageButtonsGrid = new Grid()
            {
                RowSpacing = 0,
                BackgroundColor = DataManager.Options.SearchBackground,
            };
            messageButtonsGrid.RowDefinitions.Add
            (new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            messageButtonsGrid.RowDefinitions.Add
            (new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            messageButtonsGrid.Children.Add(btn_DeleteSelected);
            messageButtonsGrid.Children.Add(btn_Compose, 0, 1);

            Frame messageButtonFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Padding = 3,
                Content = messageButtonsGrid
            };
            messagesGrid.Children.Add(messageButtonFrame, 0, 3);

            // Each row uses the multi-select template with a fixed 70-unit height; ItemAppearing
            // drives paging and ItemTapped opens a message.
            lv_Inbox = new ListView
            {
                IsVisible = true,
                RowHeight = 70,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                BackgroundColor = DataManager.Options.PageBackground,
                ItemTemplate = new DataTemplate(typeof(ListViewRowMultiSelect))
            };
            lv_Inbox.ItemAppearing += Lv_Inbox_ItemAppearing;
            lv_Inbox.ItemTapped += MessageClicked;
            messagesGrid.Children.Add(lv_Inbox, 0, 2);



            // Starts hidden because the inbox tab is active first.
            lv_Sent = new ListView
            {
                IsVisible = false,
                RowHeight = 70,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                BackgroundColor = DataManager.Options.PageBackground,
                ItemTemplate = new DataTemplate(typeof(ListViewRowMultiSelect))
            };
            lv_Sent.ItemTapped += MessageClicked;
            lv_Sent.ItemAppearing += Lv_Sent_ItemAppearing;
            messagesGrid.Children.Add(lv_Sent, 0, 2);
            // Starts running. Its IsVisible flag also works as an in-flight guard: the paging
            // handlers refuse to load while it is visible, and DrawMessages hides it.
            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 15,
                HeightRequest = 15,
                Color = DataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            messagesGrid.Children.Add(ai_Loading, 0, 2);
            // Placed in the same cell as the lists; SetNoMessagesLabelVisibility shows it only
            // when the active tab's list is empty.
            lbl_NoMessages = new Label
            {
                IsVisible = false,
                Text = HelperMethods.GetTranslationText("No messages", DataManager),
                FontSize = 14,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            messagesGrid.Children.Add(lbl_NoMessages, 0, 2);
            Content = messagesGrid;
        }
        void SwitchSelectMode()
        {

        }
        /// <summary>
        /// A one-character query returns before any work, so "a" does nothing while "ab" searches.
        /// Empty or whitespace-only text clears `l` and redraws the active tab from its cached
        /// rows. Any other text resets paging and searches the tab whose label is Primary.
        /// </summary>
        private void E_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                DataManager.RecordActivity(37, "Messages - Search Text Changed - " + e_Search.Text);
                // Only a length of exactly 1 is skipped; length 0 falls through to the redraw
                // branch.
                if ((new int[] { 1 }).Contains(e_Search.Text.Length))
                {
                    return;
                }

                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;

                if (!string.IsNullOrWhiteSpace(e_Search.Text))
                {
                    // Paging counters are reset so that, once the search is cleared, scrolling
                    // starts again from page 1.
                    ResetCalls();
                    ai_Loading.IsRunning = true;
                    ai_Loading.IsVisible = true;
                    SearchMessages(e_Search.Text, lbl_Inbox.TextColor == DataManager.Options.Primary);
                }
                else
                {
                    // Clearing `l` first removes the search results, so the redraw shows only the
                    // cached rows of the current tab.
                    l.Clear();
                    DrawMessages(false);
                }
            }
            catch (System.Exception ex)
            {
                string Log = ex.Message;
            }
        }

        /// <summary>
        /// Puts both tabs back to page 1 and re-enables loading more pages.
        /// </summary>
        void ResetCalls()
        {
            NoMoreInboxToLoad = false;
            NoMoreSentBoxToLoad = false;

            i_CurrentInboxPage = 1;
            i_CurrentSentBoxPage = 1;
        }
        /// <summary>
        /// Reloads only on the first appearance or after ChildChanged was set; otherwise the cached
        /// lists and list views are kept as they are.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (ChildChanged || !initialCall)
                {
                    ResetCalls();

                    // A fresh collection replaces `l`, so items from the earlier load are no
                    // longer counted when duplicates are checked.
                    l = new ObservableCollection<MessageListViewItem>();
                    l_InboxMessages.Clear();
                    l_SentMessages.Clear();
                    // Empties the search box without firing E_Search_TextChanged.
                    clearText();
                    // The label colour tells which tab was active when the page last showed, and
                    // only that tab is reloaded.
                    if (lbl_Inbox.TextColor == DataManager.Options.Primary)
                    {
                        LoadMessages();
                    }
                    else
                    {
                        // The sent list view's source is cleared before reloading;
                        // SetNoMessagesLabelVisibility checks the sent source for null.
                        lv_Sent.ItemsSource = null;
                        LoadSentMessages();

                    }
                    // Runs a full garbage collection after the previous collections were released.
                    GC.Collect();
                    ChildChanged = false;
                    initialCall = true;
                }
                // Re-enables opening messages each time the page shows, including on return from a
                // message view.
                b_Clicked = false;

            }
            catch (Exception x)
            {
                string ex = x.Message;
            }
        }
        /// <summary>
        /// Requests only page 1 of matches, with PageSize from options; the Inbox and Sent flags
        /// are always opposite values, so a search covers just one box.
        /// </summary>
        public void SearchMessages(string SearchTerm, bool Inbox)
        {
            List<Param> para = new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("IncludeRecipientString", 1),
                new Param("HtmlOnly", 1),
                new Param("CurrentPage", 1),
                new Param("Inbox", Inbox?1:0),
                new Param("Sent", Inbox ? 0 : 1),
                new Param("PageSize", DataManager.Options.MessagesPageLimit),
                new Param("Search_Term", SearchTerm)
            };
            // The call is asynchronous; GetSearchMessagesCompleted receives the result and does
            // all UI work through the main thread.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserMessages", para, GetSearchMessagesCompleted);
        }
        /// <summary>
        /// Fetches the page held in i_CurrentInboxPage, so callers set the page number before
        /// calling.
        /// </summary>
        public void LoadMessages()
        {
            List<Param> para = new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("IncludeRecipientString", 1),
                new Param("HtmlOnly", 1),
                new Param("CurrentPage", i_CurrentInboxPage),
                new Param("Inbox", 1),
                new Param("Sent", 0),
                new Param("PageSize", DataManager.Options.MessagesPageLimit)
            };
            // GetMessagesCompleted appends this page to l_InboxMessages.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserMessages", para, GetMessagesCompleted);
        }
        /// <summary>
        /// Same request as LoadMessages but with Inbox 0 and Sent 1, paged by i_CurrentSentBoxPage.
        /// </summary>
        public void LoadSentMessages()
        {
            List<Param> para = new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("IncludeRecipientString", 1),
                new Param("HtmlOnly", 1),
                new Param("CurrentPage", i_CurrentSentBoxPage),
                new Param("Inbox", 0),
                new Param("Sent", 1),
                new Param("PageSize", DataManager.Options.MessagesPageLimit)
            };
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserMessages", para, GetSentMessagesCompleted);
        }
        /// <summary>
        /// Loads the next sent page when the last item scrolls into view. Loading only happens if
        /// the search box is empty, no load is in flight (spinner hidden) and the last page was not
        /// empty. With a page size of 20, for example, showing item 20 requests page 2.
        /// </summary>
        private void Lv_Sent_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var currentItem = e.Item as MessageListViewItem;
                // Last throws on an empty or null source; the catch below absorbs it and nothing
                // loads.
                var lastItem = lv_Sent.ItemsSource.Cast<MessageListViewItem>().Last();
                if (e_Search.Text.Length == 0 && currentItem == lastItem && !ai_Loading.IsVisible && !NoMoreSentBoxToLoad)
                {
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    i_CurrentSentBoxPage++;
                    LoadSentMessages();
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }
        }

        /// <summary>
        /// Inbox counterpart of Lv_Sent_ItemAppearing; it pages through i_CurrentInboxPage and
        /// checks NoMoreInboxToLoad.
        /// </summary>
        private void Lv_Inbox_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var currentItem = e.Item as MessageListViewItem;
                var lastItem = lv_Inbox.ItemsSource.Cast<MessageListViewItem>().Last();
                if (e_Search.Text.Length == 0 && currentItem == lastItem && !ai_Loading.IsVisible && !NoMoreInboxToLoad)
                {
                    // The spinner is made visible before the request so that further ItemAppearing
                    // events for the same last row are ignored.
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    i_CurrentInboxPage++;
                    LoadMessages();
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }

        }
        /// <summary>
        /// Does nothing when the box is already empty. Otherwise the handler is detached around the
        /// reset so no search or redraw runs, and `l` is cleared.
        /// </summary>
        private void clearText()
        {
            if (e_Search.Text.Length > 0)
            {
                e_Search.TextChanged -= E_Search_TextChanged;
                e_Search.Text = "";
                l.Clear();
                e_Search.TextChanged += E_Search_TextChanged;

            }
        }
        /// <summary>
        /// True while the inbox tab is active. When not searching, DrawMessages uses it to pick the
        /// cached list and the sender text, and it also selects which empty check runs.
        /// </summary>
        internal bool InboxMessages = true;
        /// <summary>
        /// Acts only when the target tab is not already active, judged by the label colour. It
        /// swaps the colours and list visibility, clears the search, then redraws from cached rows,
        /// or loads the first page when that tab has nothing cached.
        /// </summary>
        private void SwitchTab(Tab TabToSwitchTo)
        {
            try
            {
                // Set before the switch so the DrawMessages or load started below already sees the
                // new tab.
                InboxMessages = TabToSwitchTo == Tab.Inbox;
                switch (TabToSwitchTo)
                {
                    case Tab.Inbox:
                        if (lbl_Inbox.TextColor != DataManager.Options.Primary)
                        {
                            DataManager.RecordActivity(34, "Messages - Inbox Tab");
                            lbl_Inbox.TextColor = DataManager.Options.Primary;
                            lbl_Sent.TextColor = DataManager.Options.Secondary;
                            lv_Inbox.IsVisible = true;
                            lv_Sent.IsVisible = false;
                            clearText();
                            // A tab with cached rows is redrawn without a server call; an empty
                            // cache triggers a load with the spinner shown.
                            if (l_InboxMessages == null || l_InboxMessages.Count == 0)
                            {
                                ai_Loading.IsVisible = true;
                                ai_Loading.IsRunning = true;

                                LoadMessages();
                            }
                            else
                            {
                                DrawMessages(false);
                            }
                        }
                        break;
                    case Tab.Sent:
                        if (lbl_Sent.TextColor != DataManager.Options.Primary)
                        {
                            clearText();
                            DataManager.RecordActivity(34,"Messages - Sent Tab");
                            lbl_Sent.TextColor = DataManager.Options.Primary;
                            lbl_Inbox.TextColor = DataManager.Options.Secondary; ;
                            lv_Sent.IsVisible = true;
                            lv_Inbox.IsVisible = false;
                            if (l_SentMessages == null || l_SentMessages.Count == 0)
                            {
                                ai_Loading.IsVisible = true;
                                ai_Loading.IsRunning = true;
                                LoadSentMessages();
                            }
                            else
                            {
                                DrawMessages(false);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }
        }
        /// <summary>
        /// Runs on the data access callback, so the UI work is posted to the main thread. A failure
        /// while reading the result goes to GenericFaultHandling on the main thread instead.
        /// </summary>
        private void GetSearchMessagesCompleted(IAsyncResult result)
        {
            try
            {
                var objResult = DataManager.DataAccess.GetList<GetMultiUserMessagesResult>(result, true);
                // Each search replaces the previous search rows rather than adding to them.
                l_SearchMessages = objResult.ToList();
                NoMoreSentBoxToLoad = objResult.Count == 0;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Search mode clears `l`, so only the matches are listed.
                    DrawMessages(true);

                    if (i_MessageIdToLoad > 0)
                    {
                        // Only the current search results are checked for the requested message,
                        // and the id is reset whether or not it is found.
                        var MessageToLoad = l_SearchMessages.FirstOrDefault(f => f.MessageId == i_MessageIdToLoad);
                        i_MessageIdToLoad = 0;
                        if (MessageToLoad != null)
                        {
                            // SenderText is taken from Creator here.
                            MessageListViewItem messageToSend = new MessageListViewItem(DataManager.Options)
                            {
                                MessageId = MessageToLoad.MessageId,
                                MessageTitle = MessageToLoad.MessageTitle,
                                HtmlContent = MessageToLoad.HtmlContent,
                                CreateId = MessageToLoad.CreateId,
                                CreateDate = MessageToLoad.CreateDate,
                                Creator = MessageToLoad.Creator,
                                HasRead = MessageToLoad.HasRead,
                                Recipients = MessageToLoad.Recipients,
                                SenderText = MessageToLoad.Creator
                            };
                            // Opens the message view directly with a copy built from the raw row.
                            Navigation.PushAsync(new MessagesView(DataManager, this, messageToSend));
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => DataManager.GenericFaultHandling(ex));
            }
        }
        /// <summary>
        /// Appends one inbox page and redraws. An empty page marks the end of paging, and a pending
        /// auto-open id is looked for in everything loaded so far.
        /// </summary>
        private void GetMessagesCompleted(IAsyncResult result)
        {
            try
            {
                var objResult = DataManager.DataAccess.GetList<GetMultiUserMessagesResult>(result, true);
                l_InboxMessages.AddRange(objResult);
                NoMoreInboxToLoad = objResult.Count == 0;
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawMessages(false);

                    // Because the id is reset after this first check, a message that is not in the
                    // first loaded result is never opened automatically.
                    if (i_MessageIdToLoad > 0)
                    {
                        var MessageToLoad = l_InboxMessages.FirstOrDefault(f => f.MessageId == i_MessageIdToLoad);
                        i_MessageIdToLoad = 0;
                        if (MessageToLoad != null)
                        {
                            MessageListViewItem messageToSend = new MessageListViewItem(DataManager.Options)
                            {
                                MessageId = MessageToLoad.MessageId,
                                MessageTitle = MessageToLoad.MessageTitle,
                                HtmlContent = MessageToLoad.HtmlContent,
                                CreateId = MessageToLoad.CreateId,
                                CreateDate = MessageToLoad.CreateDate,
                                Creator = MessageToLoad.Creator,
                                HasRead = MessageToLoad.HasRead,
                                Recipients = MessageToLoad.Recipients,
                                SenderText = MessageToLoad.Creator
                            };
                            Navigation.PushAsync(new MessagesView(DataManager, this, messageToSend));
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => DataManager.GenericFaultHandling(ex));
            }
        }
        /// <summary>
        /// Appends one sent page, adds the pending placeholder when needed, then redraws and
        /// handles a pending auto-open.
        /// </summary>
        private void GetSentMessagesCompleted(IAsyncResult result)
        {
            try
            {
                var objResult = DataManager.DataAccess.GetList<GetMultiUserMessagesResult>(result, true);
                l_SentMessages.AddRange(objResult);
                NoMoreSentBoxToLoad = objResult.Count == 0;
                // The placeholder is added only if the server rows do not already contain that id,
                // so a message that has come back from the server is never listed twice.
                if (PendingMessageId > 0 && l_SentMessages.Count(c => c.MessageId == PendingMessageId) == 0)
                {
                    // Inserted at index 0 so it shows first. CreateId is the current user, so
                    // DrawMessages puts it in the sent list view, and its translated "Pending
                    // Message" title is what the tap handlers check to refuse opening it.
                    l_SentMessages.Insert(0, new GetMultiUserMessagesResult()
                    {
                        MessageId = PendingMessageId,
                        Active = 1,
                        Creator = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                        CreateDate = DateTime.Now,
                        MessageTitle = HelperMethods.GetTranslationText("Pending Message", DataManager),
                        Recipients = "Ready To Send",
                        HtmlContent = PendingHTMLContent,
                        CreateId = DataManager.MultiUser.MultiUserId
                    }
                    );
                    // Clearing both fields means the placeholder is added once; later page loads
                    // do not bring it back.
                    PendingMessageId = 0;
                    PendingHTMLContent = "";
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawMessages(false);

                    if (i_MessageIdToLoad > 0)
                    {
                        var MessageToLoad = l_SentMessages.FirstOrDefault(f => f.MessageId == i_MessageIdToLoad);
                        i_MessageIdToLoad = 0;
                        if (MessageToLoad != null)
                        {
                            // SenderText is taken from Recipients for sent messages, where the
                            // inbox and search paths use Creator.
                            MessageListViewItem messageToSend = new MessageListViewItem(DataManager.Options)
                            {
                                MessageId = MessageToLoad.MessageId,
                                MessageTitle = MessageToLoad.MessageTitle,
                                HtmlContent = MessageToLoad.HtmlContent,
                                CreateId = MessageToLoad.CreateId,
                                CreateDate = MessageToLoad.CreateDate,
                                Creator = MessageToLoad.Creator,
                                HasRead = MessageToLoad.HasRead,
                                Recipients = MessageToLoad.Recipients,
                                SenderText = MessageToLoad.Recipients
                            };
                            Navigation.PushAsync(new MessagesView(DataManager, this, messageToSend));
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => DataManager.GenericFaultHandling(ex));
            }
        }

        /// <summary>
        /// Builds list items from the search rows when Search is true, otherwise from the active
        /// tab's cached rows. New items are added to `l` unless their id is already present. Then
        /// `l` is split into the inbox view (items not created by the current user) and the sent
        /// view (items created by the current user). Finally the empty label is updated, the
        /// spinner is stopped and search is enabled.
        /// </summary>
        internal void DrawMessages(bool Search)
        {
            try
            {
                List<GetMultiUserMessagesResult> messages = new List<GetMultiUserMessagesResult>();
                if (Search)
                {
                    // ToList takes a copy, so the loop is not disturbed if a callback changes the
                    // source list meanwhile.
                    messages = l_SearchMessages.ToList();
                    l.Clear();
                }
                else if (InboxMessages)
                {
                    messages = l_InboxMessages.ToList();
                }
                else
                {
                    messages = l_SentMessages.ToList();
                }

                foreach (var m in messages)
                {
                    // Rows with a blank title or blank HTML content are skipped entirely and never
                    // appear in either list.
                    if (!string.IsNullOrWhiteSpace(m.MessageTitle) && !string.IsNullOrWhiteSpace(m.HtmlContent))
                    {
                        MessageListViewItem mlvi = new MessageListViewItem(DataManager.Options)
                        {
                            MessageId = m.MessageId,
                            MessageTitle = m.MessageTitle.DecodeEncodedNonAsciiCharacters(),
                            HtmlContent = m.HtmlContent.DecodeEncodedNonAsciiCharacters(),
                            CreateId = m.CreateId,
                            CreateDate = m.CreateDate,
                            Creator = m.Creator,
                            HasRead = m.HasRead,
                            Recipients = m.Recipients,
                            TitleText = m.MessageTitle
                        };
                        // Each command captures this particular item, so ticking a row toggles
                        // exactly that object in MessagesToArchive.
                        mlvi.OnCheck = new Command(() => { ItemCheckBoxChanged(mlvi); });
                        // InboxMessages is read when the command runs, not when the item is built,
                        // so the target list follows the tab active at archive time.
                        mlvi.ArchiveItem = new Command(() => { ArchiveMessage(mlvi, InboxMessages ? lv_Inbox : lv_Sent); });
                        mlvi.OpenMessageTap = new Command(() =>
                        {
                            if (!b_Clicked)
                            {
                                b_Clicked = true;
                                DataManager.RecordActivity(34,"Messages - Selected MessageId:" + m.MessageId.ToString());
                                // Compares against the same translated title given to the pending
                                // placeholder; that row cannot be opened and the click guard is
                                // released.
                                if (m.MessageTitle == HelperMethods.GetTranslationText("Pending Message", DataManager))
                                {
                                    b_Clicked = false;
                                    return;
                                }
                                Navigation.PushAsync(new MessagesView(DataManager, this, mlvi));
                            }
                        });
                        // With a comma-separated list such as "Alpha Beta, Gamma Delta, Eps Zeta",
                        // the result is the first letter and the text after the first space of the
                        // first entry plus a count: "A Beta + 2 others", or "+ 1 other" for two
                        // entries. A first entry with no space gives IndexOf -1, so Substring(0)
                        // repeats it: "Alpha" becomes "A Alpha". A single recipient is shown
                        // unchanged.
                        string Recipient = "";
                        if (m.Recipients != null && m.Recipients.Contains(","))
                        {
                            var split = m.Recipients.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            Recipient += split[0][0] + " ";
                            Recipient += split[0].Substring(split[0].IndexOf(" ") + 1);
                            var Remaining = split.Count - 1;
                            Recipient += " + " + Remaining + " " + ((Remaining == 1)?HelperMethods.GetTranslationText("other", DataManager) : HelperMethods.GetTranslationText("others", DataManager));
                        }
                        else
                        {
                            Recipient = m.Recipients;
                        }
                        // The inbox shows who sent the message; the sent tab shows the recipient
                        // summary.
                        mlvi.SenderText = InboxMessages ? m.Creator : Recipient;
                        // Shows "Today" for messages created on the current date, otherwise a
                        // two-digit day and abbreviated month, then a newline and the 24-hour
                        // time.
                        string td = ((DateTime.Now.Date == m.CreateDate.Date) ? "Today" : m.CreateDate.ToString("dd MMM"))+"\n";
                        td += m.CreateDate.ToString("HH:mm");
                        mlvi.DateTimeText = td;
                        // Skips ids already in `l`, so overlapping pages or redraws do not create
                        // duplicate rows.
                        if (l.Count(c => c.MessageId == mlvi.MessageId) == 0)
                        {
                            l.Add(mlvi);
                        }
                    }
                }


                //Inbox
                lv_Inbox.ItemsSource = new ObservableCollection<MessageListViewItem>(l.Where(w => w.CreateId != DataManager.MultiUser.MultiUserId));
                //Sent
                lv_Sent.ItemsSource = new ObservableCollection<MessageListViewItem>(l.Where(w => w.CreateId == DataManager.MultiUser.MultiUserId));
                // Must run after both ItemsSource assignments, because it counts the new sources.
                SetNoMessagesLabelVisibility(InboxMessages);
                // Hiding the spinner also lifts the paging guard and lets the tab labels switch
                // again.
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                e_Search.IsEnabled = true;

            }
            catch (System.Exception ex)
            {
                ex.ToString();
            }
        }
        /// <summary>
        /// Toggles the item in or out of the selection, then shows the delete-selected button only
        /// while something is selected.
        /// </summary>
        void ItemCheckBoxChanged(MessageListViewItem message)
        {
            if (MessagesToArchive.Contains(message))
            {
                MessagesToArchive.Remove(message);
            }
            else
            {
                MessagesToArchive.Add(message);
            }
            btn_DeleteSelected.IsVisible = (MessagesToArchive.Count > 0);
        }
        /// <summary>
        /// Archives one message on the server. On success it alerts and removes the item from the
        /// given list view and from every local cache, so later redraws cannot bring it back. Any
        /// exception while reading the result shows a failure alert instead.
        /// </summary>
        void ArchiveMessage(MessageListViewItem message, ListView messageList)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                 "Archive_Message_Assign",
                 new List<Param> {
                             new Param("MessageId", message.MessageId),new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                 },
                 ar =>
                 {
                     try
                     {
                         // The returned object is not used; calling GetObject surfaces a server
                         // failure as an exception, which leads to the failure alert.
                         DataManager.DataAccess.GetObject<JObject>(ar);
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), message.TitleText + " " + HelperMethods.GetTranslationText("message has been deleted", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                             try
                             {
                                 ((ObservableCollection<MessageListViewItem>)(ObservableCollection<MessageListViewItem>)messageList.ItemsSource).Remove(message);
                             }
                             catch
                             {
                                 // Fallback used when the list view source cannot be treated as an
                                 // ObservableCollection: both list views are filtered by id
                                 // instead.
                                 var archivedMessages = new List<int>() { message.MessageId };
                                 lv_Sent.ItemsSource = lv_Sent.ItemsSource.Cast<MessageListViewItem>().Where(m => !archivedMessages.Contains(m.MessageId));
                                 lv_Inbox.ItemsSource = lv_Inbox.ItemsSource.Cast<MessageListViewItem>().Where(m => !archivedMessages.Contains(m.MessageId));
                             }
                             // Removes the message from the selection, from `l` and from all three
                             // row caches.
                             MessagesToArchive.Remove(message);
                             l.Remove(message);
                             l_InboxMessages.RemoveAll(r => r.MessageId == message.MessageId);
                             l_SentMessages.RemoveAll(r => r.MessageId == message.MessageId);
                             l_SearchMessages.RemoveAll(r => r.MessageId == message.MessageId);
                         });
                     }
                     catch (System.Exception)
                     {
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             DisplayAlert(HelperMethods.GetTranslationText("Oops", DataManager) + "...", HelperMethods.GetTranslationText("Could not delete message", DataManager) + ": " + message.TitleText + "\n" + HelperMethods.GetTranslationText("Please try again later", DataManager), HelperMethods.GetTranslationText("Close", DataManager));

                         });
                     }
                 }
                 );
        }

        /// <summary>
        /// After a Yes on the confirmation, sends every selected id in one call as a list
        /// parameter, with MessageId passed as null. On success the items are removed from the
        /// given list view and all caches, the selection is emptied and the button hidden. With
        /// NavigateBack the current page is popped afterwards.
        /// </summary>
        internal void ArchiveSelection(ListView messageList,bool NavigateBack=false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The prompt shows the number of ticked items; answering No leaves the selection
                // and lists unchanged.
                if (await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), MessagesToArchive.Count + " " + HelperMethods.GetTranslationText("message(s) selected",DataManager)+". "+ HelperMethods.GetTranslationText("Are you sure that you want to delete", DataManager)+"?", HelperMethods.GetTranslationText("Yes", DataManager), HelperMethods.GetTranslationText("No", DataManager)))
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                    "Archive_Message_Assign",
                    new List<Param> {
                             new Param("MessageIdList","idlist", MessagesToArchive.Select(m => (object)m.MessageId).ToArray(),"Input"),
                             new Param("MultiUserId",DataManager.MultiUser.MultiUserId),
                             new Param("MessageId", null)
                    },
                         ar =>
                         {
                             try
                             {
                                 DataManager.DataAccess.GetObject<JObject>(ar);
                                 Device.BeginInvokeOnMainThread(() =>
                                 {
                                     // The count is read before MessagesToArchive is cleared
                                     // below, so the alert reports how many were sent.
                                     DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), MessagesToArchive.Count + " " + HelperMethods.GetTranslationText("message(s) deleted", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                                     // Ids are copied first because the selection list is cleared
                                     // further down.
                                     var archivedMessages = MessagesToArchive.Select(s => s.MessageId).ToList();
                                     foreach (var m in MessagesToArchive)
                                     {
                                         ((ObservableCollection<MessageListViewItem>)(ObservableCollection<MessageListViewItem>)messageList.ItemsSource).Remove(m);
                                     }
                                     l_InboxMessages.RemoveAll(r => archivedMessages.Contains(r.MessageId));
                                     l_SentMessages.RemoveAll(r => archivedMessages.Contains(r.MessageId));
                                     l_SearchMessages.RemoveAll(r => archivedMessages.Contains(r.MessageId));
                                     // ToList takes a snapshot so items can be removed from `l`
                                     // while looping over the matches.
                                     foreach (var a in l.Where(w => archivedMessages.Contains(w.MessageId)).ToList())
                                     {
                                         l.Remove(a);
                                     }
                                     MessagesToArchive.Clear();
                                     btn_DeleteSelected.IsVisible = false;
                                     // Pops the top page of the navigation stack only after the
                                     // local removals are done.
                                     if (NavigateBack)
                                     {
                                         Navigation.PopAsync();
                                     }
                                 });
                             }
                             catch (System.Exception)
                             {
                                 Device.BeginInvokeOnMainThread(() =>
                                 {
                                     DisplayAlert(HelperMethods.GetTranslationText("Oops", DataManager) + "...", HelperMethods.GetTranslationText("Something went wrong. Please try again later", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                                 });
                             }
                         }
                     );
                }
            });
        }
        /// <summary>
        /// Shows the empty label only when the requested tab's list view has no items and that tab
        /// is the active one by label colour; in every other case the label is hidden.
        /// </summary>
        void SetNoMessagesLabelVisibility(bool Inbox)
        {
            if (Inbox)
            {
                if (lv_Inbox.ItemsSource.Cast<MessageListViewItem>().ToList().Count == 0 && lbl_Inbox.TextColor == DataManager.Options.Primary)
                {
                    lbl_NoMessages.IsVisible = true;
                }
                else
                {
                    lbl_NoMessages.IsVisible = false;
                }
            }
            else
            {
                // The sent source can be null right after OnAppearing clears it, and a null source
                // hides the label.
                if (lv_Sent.ItemsSource != null && lv_Sent.ItemsSource.Cast<MessageListViewItem>().ToList().Count == 0 && lbl_Sent.TextColor == DataManager.Options.Primary)
                {
                    lbl_NoMessages.IsVisible = true;
                }
                else
                {
                    lbl_NoMessages.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Handles row taps on both list views. The row selection is cleared, the pending
        /// placeholder is refused, and a message view opens for a copy of the tapped item;
        /// b_Clicked blocks further opens until it is reset.
        /// </summary>
        private void MessageClicked(object sender, ItemTappedEventArgs e)
        {
            if (CurrentSelectionType != SelectionType.Open)
            {
                return;
            }
            if (!b_Clicked)
            {
                b_Clicked = true;

                MessageListViewItem message = e.Item as MessageListViewItem;
                ((ListView)sender).SelectedItem = null;
                DataManager.RecordActivity(34, "Messages - Selected MessageId:" + message.MessageId.ToString());
                if (message.MessageTitle == HelperMethods.GetTranslationText("Pending Message", DataManager))
                {
                    b_Clicked = false;
                    return;
                }
                // The copy carries the message data fields but not SenderText, TitleText or
                // DateTimeText.
                MessageListViewItem messageToSend = new MessageListViewItem(DataManager.Options)
                {
                    MessageId = message.MessageId,
                    MessageTitle = message.MessageTitle,
                    HtmlContent = message.HtmlContent,
                    CreateId = message.CreateId,
                    CreateDate = message.CreateDate,
                    Creator = message.Creator,
                    HasRead = message.HasRead,
                    Recipients = message.Recipients
                };
                Navigation.PushAsync(new MessagesView(DataManager, this, messageToSend));

            }
        }

        /// <summary>
        /// Wraps a message in a complete HTML page. A null message gives a translated error body
        /// instead. Otherwise the page has inline CSS, the decoded title in bold, a divider line
        /// and the decoded HTML content.
        /// </summary>
        public string BuildMessage(GetMultiUserMessagesResult messageInfo)
        {
            if (messageInfo == null)
            {
                return "<html><body>"+HelperMethods.GetTranslationText("Could not build message body", DataManager)+"</body></html>";
            }

            // Page overflow is "scroll" on Android and "hidden" elsewhere. Every reply-level block
            // except the last gets a divider after it, and every reply level except level 0 shows
            // a translated, upper-cased "FROM: " before its sender. A null title or body adds
            // nothing to the page.
            return "<html><head><style type=\"text/css\">body,html{overflow:" + ((Device.RuntimePlatform == "Android") ? "scroll" : "hidden") + ";background:#FFF;color:#242424;font-size:13px;font-family:Verdana,Geneva,sans-serif}.dividerLine,[class^=Reply_Level_]:not(:last-child):after{width:100%;height:1px;background:#CCC;margin:15px 0px;display:block}[class^=Reply_Level_]:not(:last-child):after{content:' '}[class^=Reply_Level_]:not(.Reply_Level_0) .Reply_From:before{content:'"+HelperMethods.GetTranslationText("FROM",DataManager).ToUpper() + ": '}.Reply_From{font-weight:700}</style></head><body><div style=\"font-size:13px;padding-top:10px;padding-bottom:10px;\"><strong>" + messageInfo.MessageTitle?.DecodeEncodedNonAsciiCharacters() + "</strong></div><div class=\"dividerLine\"></div>" + messageInfo.HtmlContent?.DecodeEncodedNonAsciiCharacters() + "</body></html>";
        }
    }
}

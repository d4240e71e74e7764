/*
 * Shows one message to the signed-in user as a page: a header with the sender's initials, name, a
 * shortened recipient list and the send time, the message HTML in a platform-specific web view,
 * and buttons to forward, reply and archive. The constructor builds the layout and then starts up
 * to three server calls: mark the message read when it is unread, fetch the reply-all list when
 * the user is not the sender, and fetch the attachments. Their callbacks later append rows to the
 * main grid through the main thread. Attachment URLs are resolved one at a time through a chained
 * lookup, and each attachment is shown as a thumbnail or a file-type icon under the message.
 * Reply, reply-all and forward push a compose page, while archive hands this message to the parent
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.SimpleAudioPlayer;
using FFImageLoading.Svg.Forms;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Message detail page
    /// </summary>
    public class MessagesView : MenuContainerPage
    {
        #region Properties
        private DataManager DataManager;                //reference to the DataManager class

        /// <summary>
        /// The parent page supplies the message HTML through BuildMessage and receives the
        /// ChildChanged flag after the read mark. It also performs archiving on its own inbox or
        /// sent list.
        /// </summary>
        private MessagesPage m_ParentPage;              //hold a reference to the main messages page
        /// <summary>
        /// The message being shown. The constructor may overwrite its Recipients before the header
        /// is built, and every reply or forward passes it on to the compose page.
        /// </summary>
        private GetMultiUserMessagesResult m_Message;   //hold the message that was passed from the messages page

        private Button btn_Reply;                       //hold a reference to the reply button
        private Button forwardButton;                   //hold a reference to the forward button
        private WebView wv_Message;                     //WebView used to load the Message HTML

        /// <summary>
        /// Rows are appended over time. Row 0 holds the header and divider and row 1 the message.
        /// Later rows are added at the end for the reply button, the reply-all button and
        /// attachments, in whatever order those arrive.
        /// </summary>
        private Grid _mainGrid;                         //Main Grid
        private Grid _messageButtonsGrid;               //Grid to hold the send message and cancel buttons on the bottom of the screen

        /// <summary>
        /// Filled by the documents callback and shared by the chained URL lookups. An entry with a
        /// blank AzureUrl is still pending; the lookup fills it with the URL or with the text
        /// "NULL".
        /// </summary>
        List<Documents> _documents;                     //List of attached documents
        private bool _unsupportedFileTypes;             //True if any of the attachments are a unsupported file type
        /// <summary>
        /// Stays null until the first attachment is displayed, which is how DisplayAttachment knows
        /// to create the attachment area only once.
        /// </summary>
        private StackLayout _images;                    //Stacklayout to hold images
        /// <summary>
        /// Row 0 holds the web view, or its scroll view on iOS. A fixed 150-unit row 1 is added for
        /// the attachment strip when the first attachment arrives.
        /// </summary>
        private Grid _MainMessage;                      //Main message grid layout

        //Device service used to save images to the gallery
        public Bravatec.Xamarin.Forms.IDevice IDevice
        {
            get
            {
                // The service is looked up through DependencyService on first use and cached. If
                // the lookup yields null, it is tried again on the next access.
                if (_IDevice == null)
                    _IDevice = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>();
                return _IDevice;
            }
        }
        Bravatec.Xamarin.Forms.IDevice _IDevice;

        //Hold a list of all the reply all recipients
        private List<MessageAssign> l_ReplyAllRecipients = new List<MessageAssign>();

        //Tap gesture for forward, reply and archive buttons
        private TapGestureRecognizer tap_Action = new TapGestureRecognizer();

        MessageListViewItem mlvi_Current;               // Message to archive

        #endregion

        #region Construction
        /// <summary>
        /// Create a new instance of the MessageView
        /// </summary>
        public MessagesView(DataManager dataManager, MessagesPage ParentPage, GetMultiUserMessagesResult MessageInfo)
            : base(false)
        {
            DataManager = dataManager;
            m_ParentPage = ParentPage;
            m_Message = MessageInfo;
            Title = HelperMethods.GetTranslationText("View Message", DataManager);

            // Copies the incoming message's fields into a list item. The Archive tap later places
            // this item, not the message itself, into the parent's archive selection.
            mlvi_Current = new MessageListViewItem(dataManager.Options)
            {
                Active = MessageInfo.Active,
                CreateDate = MessageInfo.CreateDate,
                CreateId = MessageInfo.CreateId,
                Creator = MessageInfo.Creator,
                HtmlContent = MessageInfo.HtmlContent,
                MessageId = MessageInfo.MessageId,
                MessageLink = MessageInfo.MessageLink,
                MessageTitle = MessageInfo.MessageTitle,
                MultiId = MessageInfo.MultiId,
                Recipients = MessageInfo.Recipients,
                TitleText = MessageInfo.MessageTitle
            };

            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.MenuBackgroundImage != null)
                BackgroundImageSource = DataManager.Options.BackgroundImage;

            // Only unread messages (HasRead of 0) are marked read, and the callback then flags the
            // parent page as changed.
            if (m_Message.HasRead == 0)
            {
                //Mark the Message as read 
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkMessageRead", new List<Param>
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("MessageId", m_Message.MessageId)
                    }, MarkMessageReadCompleted);
            }

            // The reply-all list is fetched only when the current user did not write the message,
            // which is the same test that sets hasReply below. The call passes a null Id together
            // with the message id.
            if (MessageInfo.CreateId != DataManager.MultiUser.MultiUserId)
            {
                //Get all the users that need to be on the reply to all list
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MessageAssign", new List<Param>{
                            new Param("Id", null),
                            new Param("MessageId", m_Message.MessageId)
                    }, ReplyAllRecipientsCompleted);
            }

            //Set the Message navigation bar settings
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            // The back button is shown only on iOS; other platforms hide it.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS ? true : false);

            _mainGrid = new Grid { Padding = 0, ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = DataManager.Options.PageBackground };

            _MainMessage = new Grid();
            // The single star row lets the message view take all height not claimed by the
            // attachment row added later.
            _MainMessage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //Sometimes recipients and creators are blank, so this is a temporary fix.
            if (m_Message != null && m_Message.Recipients != null && m_Message.Creator != null && !m_Message.Recipients.Contains(",") && m_Message.Recipients == m_Message.Creator)
            {
                // When the recipient string names one person and equals the creator, it is
                // replaced with the signed-in user's first name and surname. For example,
                // Recipients "A B" with Creator "A B" becomes the current user's full name. A
                // comma means several recipients, so such lists are left alone.
                m_Message.Recipients = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }

            #region MessageHeader && Message

            //Add the message HTML web view display
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the HTML built by the parent page goes straight into the grid. On
                // other platforms the web view is wrapped in a ScrollView instead.
                wv_Message = new MyWebView
                {
                    Source = new HtmlWebViewSource { Html = m_ParentPage.BuildMessage(m_Message) },
                    WidthRequest = 5000, //for scrolling fix
                    DisableGestures = true,
                    OpenLinksInNewTab = true,
                    HeightRequest = Application.Current.MainPage.Height//for scroll crash fix
                };

                _MainMessage.Children.Add(wv_Message);
            }
            else
            {
                wv_Message = new CustomWKWebView
                {
                    Source = new HtmlWebViewSource { Html = m_ParentPage.BuildMessage(m_Message) },
                    HeightRequest = Application.Current.MainPage.Height//for scroll crash fix
                };

                var innerScroll = new ScrollView
                {
                    Content = wv_Message
                };

                _MainMessage.Children.Add(innerScroll);
            }

            #endregion

            #region HeaderGrid

            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // At this point the grid has two rows, so Count() - 1 is 1 and the message sits in the
            // star-sized row under the header.
            _mainGrid.Children.Add(_MainMessage, 0, _mainGrid.RowDefinitions.Count() - 1);

            var headerGrid = new Grid { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center };
            // The three columns are 50 units for the initials button, the rest for the sender
            // details, and 160 units for the action buttons.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160, GridUnitType.Absolute) });

            //Determin if the right switch has the reply button
            var hasReply = MessageInfo.CreateId != DataManager.MultiUser.MultiUserId;

            // Initials are the creator's first character plus, when the name has a space, the
            // first character of its second word. "Alpha Beta Gamma" gives "AB", "Alpha" gives
            // "A", and a blank creator leaves the button empty.
            var colorButtonInitials = "";
            if (!string.IsNullOrWhiteSpace(MessageInfo.Creator))
            {
                colorButtonInitials = MessageInfo.Creator.Substring(0, 1);
                if (MessageInfo.Creator.Contains(" "))
                {
                    // RemoveEmptyEntries drops repeated spaces, so the second entry is a real
                    // word; "A  B" still gives "AB".
                    var splitList = MessageInfo.Creator.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    try
                    {
                        if (splitList.Count > 1)
                        {
                            colorButtonInitials += splitList[1].Substring(0, 1);
                        }
                    }
                    catch { }
                }
            }
            var colourButton = new Button
            {
                Text = colorButtonInitials,
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = 20,
                FontSize = 11,
                TextColor = Color.White,
                BackgroundColor = dataManager.Options.Primary,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            headerGrid.Children.Add(colourButton);

            StackLayout stack = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            stack.Children.Add(new FontLabel { Text = MessageInfo.Creator, TextColor = DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamilyBold, LineBreakMode = LineBreakMode.TailTruncation });

            var Recipients = "";
            // A null recipient string becomes an empty list, which falls to the else branch below.
            var recipientList = MessageInfo.Recipients != null ? MessageInfo.Recipients.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
            var RecipientsCount = 3;
            // Up to three names are listed as stored. With more than three, the first three are
            // shown followed by a count of the rest.
            if (recipientList.Count > RecipientsCount)
            {
                var others = recipientList.Count - RecipientsCount;
                for (int i = 0; i < RecipientsCount; i++)
                {
                    Recipients += recipientList[i] + ", ";
                }
                // Trims the trailing ", " after the last appended name. For "A,B,C,D,E" the loop
                // builds "A, B, C, ", which becomes "A, B, C", and then " + 2 others" is added;
                // one extra name would give " + 1 other".
                Recipients = Recipients.Substring(0, Recipients.LastIndexOf(",", StringComparison.CurrentCulture));
                Recipients += " + " + others + (others == 1 ? " other" : " others");
            }
            else
            {
                // Three or fewer names are shown as the raw string, with the commas as stored. A
                // null value yields the label "To: ".
                Recipients = MessageInfo.Recipients;
            }
            stack.Children.Add(new FontLabel { Text = "To: " + Recipients, TextColor = DataManager.Options.DarkText, FontSize = 11, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamilyLight, MaxLines = 2 });

            // Uses the day, short month name and 24-hour time. A message from today's local date
            // shows "Today" with only the time.
            var DateStr = MessageInfo.CreateDate.ToString("dd MMM HH:mm");
            if (MessageInfo.CreateDate.Date == DateTime.Now.Date)
                DateStr = "Today " + MessageInfo.CreateDate.ToString("HH:mm");
            stack.Children.Add(new FontLabel { Text = DateStr, TextColor = DataManager.Options.DarkGrey, FontSize = 11, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamilyLight });

            headerGrid.Children.Add(stack, 1, 0);

            var rightButtons = new StackLayout { Margin = new Thickness(10, 15), HorizontalOptions = LayoutOptions.End, Orientation = StackOrientation.Horizontal };

            //Reply button
            var replyButtonFrame = new Frame
            {
                ClassId = "Forward",
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                HasShadow = false
            };

            // This frame carries the forward icon and ClassId "Forward", and it is added for every
            // message regardless of who wrote it.
            var tempReplyButton = new Grid { Padding = 0, Margin = 0 };
            tempReplyButton.Children.Add(new SvgCachedImage { Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_forward.svg"), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 0 });
            tempReplyButton.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });

            replyButtonFrame.Content = tempReplyButton;
            rightButtons.Children.Add(replyButtonFrame);
            // All three frames share tap_Action, and the handler tells them apart by ClassId.
            replyButtonFrame.GestureRecognizers.Add(tap_Action);

            //Reply  All button
            if (hasReply)
            {
                // Added only when the current user is not the sender. Its ClassId "Reply" routes
                // the tap to a reply addressed only to the creator.
                var replyAllButtonFrame = new Frame
                {
                    ClassId = "Reply",
                    HeightRequest = 40,
                    WidthRequest = 40,
                    IsClippedToBounds = true,
                    BackgroundColor = dataManager.Options.Primary,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    HasShadow = false
                };

                var tempReplyAllButton = new Grid { Padding = 0, Margin = 0 };
                tempReplyAllButton.Children.Add(new SvgCachedImage { Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_reply.svg"), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 0 });
                tempReplyAllButton.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });

                replyAllButtonFrame.Content = tempReplyAllButton;
                rightButtons.Children.Add(replyAllButtonFrame);
                replyAllButtonFrame.GestureRecognizers.Add(tap_Action);
            }

            //Archive Button
            var archiveButtonFrame = new Frame
            {
                ClassId = "Archive",
                HasShadow = false,
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            // The archive frame is always present, so the user can archive both received and own
            // messages.
            var tempArchiveButton = new Grid { Padding = 0, Margin = 0 };
            tempArchiveButton.Children.Add(new SvgCachedImage { Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_archive.svg"), HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 0 });
            tempArchiveButton.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, HeightRequest = 30 });

            archiveButtonFrame.Content = tempArchiveButton;
            rightButtons.Children.Add(archiveButtonFrame);
            archiveButtonFrame.GestureRecognizers.Add(tap_Action);

            // The handler casts sender to Frame, so only frames should carry this recognizer. The
            // action runs first, and the press animation (shrink to 0.8, hold 200 ms, restore)
            // starts only after it finishes, which for forward and reply means after PushAsync
            // completes.
            tap_Action.Tapped += async (sender, e) =>
            {
                var frm = (Frame)sender;
                switch (frm.ClassId)
                {
                    case "Forward":
                        // Every "RE: " and "FW: " is stripped from the title before the forward
                        // prefix is added, so "RE: FW: Plan" becomes "FW: Plan" instead of
                        // stacking prefixes. The result goes through
                        // DecodeEncodedNonAsciiCharacters before reaching the compose page.
                        var txt = "FW: " + m_Message.MessageTitle.Replace("RE: ", "").Replace("FW: ", "");
                        DataManager.RecordActivity(34, "View Message - Reply Button");
                        // Forward passes null recipients, so the compose page starts with no one
                        // selected.
                        await Navigation.PushAsync(new MessagesCompose(DataManager, MessageInfo, MessageType.Forward, txt.DecodeEncodedNonAsciiCharacters(), null, m_ParentPage));
                        break;
                    case "Reply":
                        // The reply goes only to the creator. The creator's display name is used
                        // as Firstname with an empty Surname, so the recipient description ends
                        // with a trailing space.
                        var RecipList = new MultiUserSummary
                        {
                            MultiUserId = m_Message.CreateId,
                            Firstname = m_Message.Creator,
                            Surname = ""
                        };
                        var txt2 = "RE: " + m_Message.MessageTitle.Replace("RE: ", "").Replace("FW: ", "");
                        DataManager.RecordActivity(34, "View Message - Reply Button");
                        await Navigation.PushAsync(new MessagesCompose(DataManager, MessageInfo, MessageType.Reply, txt2.DecodeEncodedNonAsciiCharacters(), new List<Recipient>{new Recipient
                        {
                            Id = RecipList.MultiUserId,
                            Type = "User",
                            Description = RecipList.Firstname + " " + RecipList.Surname
                        }}, m_ParentPage));
                        break;
                    case "Archive":
                        // The parent's selection is cleared first so that only this message is
                        // archived. ArchiveSelection then runs against the inbox list or the sent
                        // list, depending on the parent's InboxMessages flag.
                        m_ParentPage.MessagesToArchive.Clear();
                        m_ParentPage.MessagesToArchive.Add(mlvi_Current);
                        m_ParentPage.ArchiveSelection(m_ParentPage.InboxMessages ? m_ParentPage.lv_Inbox : m_ParentPage.lv_Sent, true);
                        break;
                    default:
                        break;
                }

                await frm.ScaleTo(0.8, 200);
                await Task.Delay(200);
                await frm.ScaleTo(1, 200);
            };

            headerGrid.Children.Add(rightButtons, 2, 0);

            // Added without a position, the header and the divider both land in row 0, column 0.
            // The divider's End alignment draws it along the header's bottom edge.
            _mainGrid.Children.Add(headerGrid);
            _mainGrid.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = Color.LightGray, VerticalOptions = LayoutOptions.End });

            #endregion

            #region Buttons

            //Reply Button Controls
            if (hasReply)
            {

                // Shown only for messages the user did not write. It repeats the header's Reply
                // action as a full-width button under the message.
                btn_Reply = new BackgroundButton { Text = HelperMethods.GetTranslationText("Reply", DataManager), Margin = new Thickness(5) };
                btn_Reply.BackgroundColor = DataManager.Options.ButtonBackground;
                btn_Reply.TextColor = DataManager.Options.ButtonText;
                btn_Reply.FontAttributes = FontAttributes.Bold;
                btn_Reply.CornerRadius = DataManager.Options.MainButtonBorders;
                // Translated labels longer than 8 characters drop to size 12; the English "Reply"
                // (5 characters) stays at 18.
                btn_Reply.FontSize = btn_Reply.Text.Length > 8 ? 12 : 18;
                btn_Reply.Clicked += (sender, e) =>
                {
                    var RecipList = new MultiUserSummary
                    {
                        MultiUserId = m_Message.CreateId,
                        Firstname = m_Message.Creator,
                        Surname = ""
                    };

                    var str = "RE: " + m_Message.MessageTitle.Replace("RE: ", "").Replace("FW: ", "");
                    DataManager.RecordActivity(34, "View Message - Reply Button");
                    // PushAsync is not awaited here, unlike in the header tap handler, so the
                    // click handler returns immediately.
                    Navigation.PushAsync(new MessagesCompose(DataManager, MessageInfo, MessageType.Reply, str.DecodeEncodedNonAsciiCharacters(), new List<Recipient>{new  Recipient {
                                Id =RecipList.MultiUserId,
                                Type ="User",
                                Description=RecipList.Firstname + " " + RecipList.Surname
                            }}, m_ParentPage));
                };

                //This is to allow access to the features you see in the app, not including saving messages
                if (dataManager.Options.SampleAppView)
                {
                    // In the sample app view the reply button is shown but cannot be pressed.
                    btn_Reply.IsEnabled = false;
                    if (forwardButton != null)
                        forwardButton.IsEnabled = false;
                }

                //Adding the button and row definition to the main grid
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The new row is the last one, so Count() - 1 points at it; at construction time
                // this is row 2, under the header and message rows.
                _mainGrid.Children.Add(btn_Reply, 0, _mainGrid.RowDefinitions.Count() - 1);
            }

            #endregion

            //Set the grid as the content
            Content = _mainGrid;

            // Attachments are requested last, after Content is set, so the grids their callback
            // appends to already exist.
            LoadDocuments();
        }
        #endregion
        #region CallBacks

        /// <summary>
        /// Asynchronous callback to after message has been marked as read
        /// </summary>
        /// <param name="result"></param>
        private void MarkMessageReadCompleted(IAsyncResult result)
        {
            try
            {
                // The returned value is not used. Reading it lets a failed call throw into the
                // catch instead of setting ChildChanged.
                DataManager.DataAccess.GetObject<StringResult>(result);
                if (m_ParentPage != null)
                {
                    m_ParentPage.ChildChanged = true;
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Once we recieve the reply all recipients, try and setup the reply all button
        /// </summary>
        /// <param name="result"></param>
        private void ReplyAllRecipientsCompleted(IAsyncResult result)
        {
            try
            {
                // Replaces the initial empty list with the server's assignments, then removes the
                // current user from them.
                l_ReplyAllRecipients = DataManager.DataAccess.GetList<MessageAssign>(result, true, null);
                l_ReplyAllRecipients = l_ReplyAllRecipients.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId).ToList();

                //Add a reply all button if there are more than 2 users in this chat group
                if (l_ReplyAllRecipients.Count > 1)
                {
                    // The button appears only when at least two people other than the current user
                    // remain; with a single other participant, no reply-all button is added. The
                    // grid is changed through BeginInvokeOnMainThread because this runs inside a
                    // data-access callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // This row is appended whenever the callback finishes, so it can land
                        // before or after the attachment row depending on which server call
                        // returns first.
                        _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        var replyAllButton = new BackgroundButton { Text = HelperMethods.GetTranslationText("Reply All", DataManager), Margin = new Thickness(5, 0, 5, 5) };
                        replyAllButton.BackgroundColor = DataManager.Options.ButtonBackground;
                        replyAllButton.TextColor = DataManager.Options.ButtonText;
                        replyAllButton.FontAttributes = FontAttributes.Bold;
                        replyAllButton.CornerRadius = DataManager.Options.MainButtonBorders;
                        // The threshold here is 10 characters, so the English "Reply All" (9
                        // characters) stays at size 18.
                        replyAllButton.FontSize = replyAllButton.Text.Length > 10 ? 12 : 18;
                        _mainGrid.Children.Add(replyAllButton, 0, _mainGrid.RowDefinitions.Count() - 1);

                        replyAllButton.Clicked += (sender, e) =>
                        {
                            var repList = new List<Recipient>();
                            // Each remaining assignment becomes a "User" recipient described by
                            // first name and surname. The list is read when the button is clicked,
                            // so it holds the filtered set.
                            foreach (var l in l_ReplyAllRecipients)
                            {
                                repList.Add(new Recipient
                                {
                                    Id = l.MultiUserId,
                                    Type = "User",
                                    Description = l.FirstName + " " + l.Surname
                                });
                            }
                            var str = "RE: " + m_Message.MessageTitle.Replace("RE: ", "").Replace("FW: ", "");
                            DataManager.RecordActivity(34, "View Message - Reply All Button");
                            Navigation.PushAsync(new MessagesCompose(DataManager, m_Message, MessageType.Reply, str.DecodeEncodedNonAsciiCharacters(), repList, m_ParentPage));
                        };
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region Documents
        /// <summary>
        /// Load the list of attached documents
        /// </summary>
        private void LoadDocuments()
        {
            //Create a background thread to load the attachements
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments", new List<Param>
            {
                new Param("MultiUserId", m_Message.CreateId),
                new Param("DocumentType", "Attachment"),
                new Param("ItemId", m_Message.MessageId),
            }, GetDocumentsCompleted);
        }

        /// <summary>
        /// Once documents list returns, start the azure url process for each one
        /// </summary>
        /// <param name="result"></param>
        private void GetDocumentsCompleted(IAsyncResult result)
        {
            try
            {
                // Stored for the whole lookup chain. A null or empty list ends the work with
                // nothing shown.
                _documents = DataManager.DataAccess.GetList<Documents>(result, true, null);

                if (_documents == null || _documents.Count == 0)
                    return;

                // Starts the chain that resolves one storage URL at a time.
                GetNextDocument();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Get the Documents Azure Url One at a time
        /// </summary>
        private void GetNextDocument()
        {
            // Picks the first document whose AzureUrl is still blank. Once every entry has a URL
            // or the "NULL" marker, the chain stops here. Because only one request is in flight at
            // a time, documents are resolved in list order.
            var nextDoc = _documents.FirstOrDefault(d => string.IsNullOrWhiteSpace(d.AzureUrl));

            if (nextDoc == null)
                return;

            // The storage file name joins the document id and the file name with an underscore;
            // for example, id 42 and "notes.pdf" give "42_notes.pdf", looked up in the "documents"
            // container.
            DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("ContainerName", "documents"),
                    new Param("FileName", nextDoc.DocumentId + "_" + nextDoc.FileName)
                }, (ar) =>
                {
                    try
                    {
                        var url = DataManager.DataAccess.GetObject<StringResult>(ar);
                        // The same first-blank search is repeated to find the index. It finds the
                        // document requested above because nothing else changes AzureUrl while
                        // this request is pending.
                        int documentIndex = _documents.IndexOf(_documents.FirstOrDefault(d => string.IsNullOrWhiteSpace(d.AzureUrl)));
                        // An empty answer stores the "NULL" marker so later searches skip this
                        // document. This branch returns without calling GetNextDocument, so no
                        // further document is requested from here.
                        if (url == null || string.IsNullOrWhiteSpace(url.Value))
                        {
                            _documents[documentIndex].AzureUrl = "NULL";
                            return;
                        }
                        else
                        { 
                            // Storing the URL before recursing keeps the next search from picking
                            // this same document again and requesting it repeatedly.
                            _documents[documentIndex].AzureUrl = url.Value;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The file type comes from the file name through GetFileType and
                                // decides whether a thumbnail or an icon is shown.
                                DisplayAttachment(_documents[documentIndex].FileName.GetFileType(), _documents[documentIndex]);
                            });
                        }
                        //Process the next document
                        GetNextDocument();
                    }
                    catch (Exception ex)
                    {
                        DataManager.GenericFaultHandling(ex);
                    }
                });
        }

        /// <summary>
        /// Process the display for the attachemnt
        /// </summary>
        private void DisplayAttachment(FileType type, Documents document)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                //Prepare the image launcher if this is the first image
                if (_images == null)
                {
                    // Runs for the first attachment only. One Auto row is added to the main grid,
                    // and a fixed 150-unit row holding a horizontal ScrollView of _images is
                    // placed at row 1 of _MainMessage, below the message view.
                    _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _images = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = 5, HeightRequest = 150 };

                    _MainMessage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(150, GridUnitType.Absolute) });
                    _MainMessage.Children.Add(new ScrollView { Content = _images, Orientation = ScrollOrientation.Horizontal, HeightRequest = 150 }, 0, 1);

                    if (m_Message.CreateId != DataManager.MultiUser.MultiUserId && _messageButtonsGrid != null)
                    {
                        _mainGrid.Children.Add(_messageButtonsGrid, 0, _mainGrid.RowDefinitions.Count() - 1);
                    }
                }

                //Create the image button
                View image = new CachedImageExtended
                {
                    HeightRequest = type == FileType.Image ? 90 : 120,
                    WidthRequest = type == FileType.Image ? 90 : 120,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    Source = type == FileType.Image ? ImageSource.FromUri(new Uri(document.AzureUrl)) : ImageSource.FromResource(FileImage(type))
                };

                // Images are shown at 90 by 90 and loaded from their URL; other types get a 120 by
                // 120 icon from FileImage. Tapping any thumbnail opens ViewDocument for that
                // document.
                var imgTap = new TapGestureRecognizer();
                imgTap.Tapped += (sender, e) =>
                {
                    Navigation.PushAsync(new ViewDocument(DataManager, document));
                };

                if (image is CachedImageExtended)
                {
                    (image as CachedImageExtended).LongPress += (sender, e) =>
                    {
                        // A long press offers "Save to gallery". Any other choice, including
                        // Cancel or dismissing the sheet, returns without saving. The comparison
                        // uses the same translated text that labels the option.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await DisplayActionSheet(HelperMethods.GetTranslationText("Options", DataManager), HelperMethods.GetTranslationText("Cancel", DataManager), null, HelperMethods.GetTranslationText("Save to gallery", DataManager)) != HelperMethods.GetTranslationText("Save to gallery", DataManager))
                                return;

                            try
                            {
                                // Saving goes through the device service with the document's URL.
                                // Any exception shows the failure notice instead of the success
                                // one.
                                IDevice.SaveImageSourceToDevice(document.AzureUrl);
                                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("The image has successfully been saved to your gallery", DataManager) + "!", HelperMethods.GetTranslationText("Close", DataManager));
                            }
                            catch
                            {
                                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Unable to save image to gallery", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                            }
                        });
                    };
                }
                image.GestureRecognizers.Add(imgTap);

                // Thumbnails are appended left to right in the order their URLs resolve.
                _images.Children.Add(image);
            });
        }

        /// <summary>
        /// Get the Asset name for a given file type
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private string FileImage(FileType file)
        {
            // Maps a file type to an embedded image resource name. Docs and Image share the
            // document icon, and any type not listed falls back to the folder icon.
            string res = null;
            switch (file)
            {
                case (FileType.Url):
                    res = "Bravatec.Xamarin.Shell.Images.BookUrl.png";
                    break;
                case (FileType.Pdf):
                    res = "Bravatec.Xamarin.Shell.Images.BookPDF.png";
                    break;
                case (FileType.Excel):
                    res = "Bravatec.Xamarin.Shell.Images.BookXLS.png";
                    break;
                case (FileType.Docs):
                case (FileType.Image):
                    res = "Bravatec.Xamarin.Shell.Images.BookDoc.png";
                    break;
                case (FileType.Video):
                    res = "Bravatec.Xamarin.Shell.Images.BookVideo.png";
                    break;
                default:
                    res = "Bravatec.Xamarin.Shell.Images.BookFolder.png";
                    break;
            }

            return res;
        }
        #endregion
    }
}

/*
 * Builds a message-compose page and runs the send workflow behind it. The constructor lays out a
 * seven-row grid: recipient search and picker icon, recipient chips, subject, body, an optional
 * quoted original message, attachment thumbnails, and the action buttons. l_Recipients holds the
 * recipient data, and sl_Recipients shows one chip per recipient, linked by a ClassId of the form
 * "Type-Id". Send validates the input, wraps the body in Section/Paragraph/Run markup and calls
 * SendMessageAdvanced. When that returns a message id, each pending attachment goes through
 * InsertDocument, then chunked base64 uploads, then a completion call, repeating until no
 * attachment has bytes left. Server replies arrive as IAsyncResult callbacks, and their UI work is
 * posted to the main thread.
 */
using ExifLib;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using System;
using Bravatec.Xamarin.Shell.Controllers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A page derived from MenuContainerPage. The constructor builds all of its UI. Send, upload
    /// and recipient state live in private fields and change only through the handlers and
    /// callbacks below.
    /// </summary>
    public class MessagesCompose : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Outer scroll view that wraps grid_Root. The body editor's Focused handler scrolls it
        /// back to the top.
        /// </summary>
        readonly ScrollView sv_Body = new ScrollView();
        /// <summary>
        /// Recipients that will be sent. AddRecipient rejects duplicates by Id alone, while
        /// RemoveRecipient matches on both Id and Type. The same list instance is handed to
        /// RecipientPicker.
        /// </summary>
        readonly List<Recipient> l_Recipients = new List<Recipient>();
        /// <summary>
        /// Horizontal scroller around sl_Recipients. It starts hidden, AddRecipient shows it, and
        /// RemoveRecipient or ClearRecipients hide it again once no chips remain.
        /// </summary>
        readonly ScrollView sv_RecipientsScroller;
        /// <summary>
        /// Holds one Grid chip per recipient, each with ClassId "Type-Id". RemoveRecipient casts
        /// every child to Grid, so only Grids may be added here.
        /// </summary>
        readonly StackLayout sl_Recipients;
        readonly BackgroundButton btn_AttachDocuments;
        readonly BackgroundButton btn_Send;
        readonly DataManager DataManager;
        readonly Entry e_Subject;
        readonly Editor e_Body;
        /// <summary>
        /// Spinner placed in the same grid cell as the search box. It shows while a recipient
        /// search request is outstanding.
        /// </summary>
        private ActivityIndicator ai_Recipient;
        /// <summary>
        /// Set by InsertNextDocument when uploads begin, and cleared on upload failure or by
        /// AttachImageSelection. While true, the attach button and the attachment remove taps do
        /// nothing.
        /// </summary>
        bool isUploading = false;
        /// <summary>
        /// Body markup built in btn_Send_Clicked. It is sent as the Body parameter and later passed
        /// to the parent page as PendingHTMLContent.
        /// </summary>
        private string _messageBodyContent = null;
        /// <summary>
        /// The attachment whose chunks are in flight. Its BytesToUpload list is consumed in place,
        /// chunk by chunk.
        /// </summary>
        private FileUpload _currentFileUpload = null;
        /// <summary>
        /// Null until SendMessageAdvanced returns a message id. InsertNextDocument does nothing
        /// while it is null, because each document record needs this id as its ItemId.
        /// </summary>
        private int? _messageId = null;
        readonly MessagesPage m_ParentMessagesPage;
        private readonly GetMultiUserMessagesResult m_MessageInfo;
        private ILoadingOverlayControl _overlayController = null;
        /// <summary>
        /// Resolved from DependencyService on first access and then cached. While the lookup
        /// returns null, every access repeats it, so callers null-check before use.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        private ISettingsManager ism;
        /// <summary>
        /// Attachments waiting to be sent. An entry whose BytesToUpload is empty counts as fully
        /// uploaded, and InsertNextDocument relies on this to choose the next file.
        /// </summary>
        private List<FileUpload> fileUploads = new List<FileUpload>();
        private readonly MessageType _messageType;
        /// <summary>
        /// Row of attachment thumbnails. It stays hidden until AddImagetoScroller adds the first
        /// one.
        /// </summary>
        private readonly StackLayout _attachedImages;
        ScrollView imageScroller = null;
        private TapGestureRecognizer tap_More = new TapGestureRecognizer();
        /// <summary>
        /// Maps MultiUserId to display text for the autocomplete list. It is rebuilt on every
        /// search response, and key -1 holds the "No match found" placeholder.
        /// </summary>
        private Dictionary<int, string> recipientDictionary = new Dictionary<int, string>();
        private AutoCompletePickerAmended e_Search = null;
        /// <summary>
        /// The latest search text longer than two characters, set just before GetValidRecipients
        /// runs.
        /// </summary>
        private string s_RecipientSearch;
        /// <summary>
        /// When true, the action row shows a confirmation checkbox and the send button instead of
        /// the attach and send buttons.
        /// </summary>
        private bool b_RequestPlace;
        /// <summary>
        /// Grid rows: 0 search, 1 recipient chips, 2 subject, 3 body, 4 quoted original message
        /// (only when the type is not New and MessageInfo is given), 5 attachment thumbnails, 6
        /// actions. The seventh row definition is appended near the end, with height 110 for the
        /// request layout or 50 otherwise. Recipients are added through AddRecipient, so self and
        /// duplicate entries are filtered out.
        /// </summary>
        public MessagesCompose(DataManager dataManager, GetMultiUserMessagesResult MessageInfo, MessageType messageType = MessageType.New, string Subject = null, List<Recipient> Recipients = null, MessagesPage ParentMessagesPage = null, string Body = null, bool RequestAPlace = false) : base(false)
        {

            DataManager = dataManager;
            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            ai_Recipient = new ActivityIndicator()
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = false,
                IsVisible = false
            };
            b_RequestPlace = RequestAPlace;
            _messageType = messageType;
            m_ParentMessagesPage = ParentMessagesPage;
            this.Title = HelperMethods.GetTranslationText("New Message", DataManager);
            m_MessageInfo = MessageInfo;
            // Hides the loading overlay when the connection drops. The matching unsubscribe is in
            // the finalizer.
            DataManager.NetworkManager.NetworkStatusChange += HandleNetworkStatusChange;
            ism = DependencyService.Get<ISettingsManager>();

            #region Compose

            // Six row definitions are declared here, and the actions row at index 6 gets its
            // definition appended further down.
            Grid grid_Root = new Grid()
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                        }
            };
            #region New line 1

            // Autocomplete box for finding user recipients by name. Typing triggers a search after
            // three characters, and selecting an item adds a "User" recipient.
            e_Search = new AutoCompletePickerAmended(this.DataManager.Options, false, null, "To...")
            {
                IsEnabled = true,
                IsVisible = true,
                BackgroundColor = Color.White
            };
            e_Search.TextChanged += E_Search_TextChanged;
            e_Search.ItemSelected += E_Search_ItemSelected;
            // The search box and the spinner share cell 0,0, so the spinner is drawn over the
            // search box while it runs.
            grid_Root.Children.Add(e_Search);
            grid_Root.Children.Add(ai_Recipient);
            // Person icon at the right of row 0. Tapping it opens RecipientPicker with the shared
            // l_Recipients list.
            var frame = new Frame
            {
                ClassId = "Recipients",
                HeightRequest = 40,
                WidthRequest = 40,
                CornerRadius = 5,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 20, 10, 15),
                Content = new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_person_white.svg"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    Margin = 5
                },
            };
            grid_Root.Children.Add(frame);
            frame.GestureRecognizers.Add(tap_More);
            // Captured by the tap closure to block re-entry. It stays true through the page push
            // and about 600 ms of scale animation, so quick repeated taps push only one picker.
            var RecipientPickerClicked = false;

            tap_More.Tapped += async (sender, e) =>
            {
                if (RecipientPickerClicked)
                {
                    return;
                }
                RecipientPickerClicked = true;
                var fr = (Frame)sender;
                // The push is awaited before the press animation runs on the frame.
                await Navigation.PushAsync(new RecipientPicker(DataManager, this, l_Recipients));
                await fr.ScaleTo(0.8, 200, null);
                await Task.Delay(200);
                await fr.ScaleTo(1d, 200, null);
                RecipientPickerClicked = false;
            };

            sl_Recipients = new StackLayout
            {
                IsVisible = true,
                HeightRequest = 25,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2),
                Spacing = 2
            };


            // Hidden until the first recipient is added.
            sv_RecipientsScroller = new ScrollView
            {
                IsVisible = false,
                Orientation = ScrollOrientation.Horizontal,
                Padding = 0,
                Margin = new Thickness(10, 0, 10, 10),
                Content = sl_Recipients
            };
            grid_Root.Children.Add(sv_RecipientsScroller, 0, 1);


            #endregion

            #region New line 2

            // Three children in a single cell: a top divider, the subject entry and a bottom
            // divider. The entry must stay at index 1 because the cast below takes Children[1].
            Grid grid_Subject = new Grid()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new BoxView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1,
                            BackgroundColor = Color.LightGray,
                            VerticalOptions = LayoutOptions.Start
                        },
                        new BorderlessEntry
                        {
                            BackgroundColor = Color.White,
                            TextColor = this.DataManager.Options.DarkText,
                            Placeholder = HelperMethods.GetTranslationText("Subject", DataManager),
                            Margin = new Thickness(10,20),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            PlaceholderColor = Color.Gray
                        },
                        new BoxView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1,
                            BackgroundColor = Color.LightGray,
                            VerticalOptions = LayoutOptions.End
                        },
                    }
            };

            // Casts the second grid child to BorderlessEntry. Reordering the children in the
            // initializer would throw here.
            this.e_Subject = (BorderlessEntry)((BorderlessEntry)grid_Subject.Children[1]);
            if (!string.IsNullOrWhiteSpace(Subject))
            {
                this.e_Subject.Text = Subject;
            }
            grid_Root.Children.Add(grid_Subject, 0, 2);

            #endregion

            #region New line 3

            // Replies and other non-New types get an ExpandableEditor, while New messages get a
            // plain Editor. The assignment inside the initializer is what sets the readonly field
            // e_Body.
            Grid grid_Body = new Grid()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                            {
                                (e_Body = (_messageType != MessageType.New ? new ExpandableEditor
                                {
                                    TextColor = this.DataManager.Options.DarkText,
                                    BackgroundColor = Color.White,
                                    Placeholder = "Your message",
                                    PlaceholderColor = Color.Gray,
                                    Margin = 5,
                                }: new Editor
                                {
                                        TextColor = this.DataManager.Options.DarkText,
                                        BackgroundColor = Color.White,
                                        Placeholder = "Your message",
                                        PlaceholderColor = Color.Gray,
                                        Margin = 5,
                                }))
                            }
            };


            // The scroll call is not awaited, so the handler returns immediately.
            e_Body.Focused += (s, e) =>
            {
                sv_Body.ScrollToAsync(0, 0, true);
            };
            
            e_Body.Unfocused += (s, e) =>
            {
            };

            // A prefilled body is used only for New messages. Other types start with an empty
            // editor under the quoted original.
            if (!string.IsNullOrWhiteSpace(Body) && _messageType == MessageType.New)
            {
                this.e_Body.Text = Body;

            }

            grid_Root.Children.Add(grid_Body, 0, 3);

            #endregion

            #region New Line 4

            // Renders the message being answered as HTML in row 4. BuildMessage is called on
            // m_ParentMessagesPage, so this path needs a parent page.
            if (_messageType != MessageType.New && MessageInfo != null)
            {
                e_Body.MinimumWidthRequest = 100;

                var CustomWkWebview = new CustomWKWebView
                {
                    Source = new HtmlWebViewSource
                    {
                        Html = m_ParentMessagesPage.BuildMessage(m_MessageInfo)

                    },
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    WidthRequest = 5000,
                    
                };

                grid_Root.Children.Add(CustomWkWebview, 0, 4);
            }

            #endregion

            #region New Line 5

            // Two auto-width columns: attach and send, or one request panel spanning both.
            Grid grid_Actions = new Grid()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0, 10, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };
            // Disabled in the sample app view, as is the send button.
            btn_AttachDocuments = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Attachments", DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontSize = dataManager.Options.PrimaryTextSize,
                CornerRadius = this.DataManager.Options.MainButtonBorders,
                IsEnabled = !dataManager.Options.SampleAppView,
                FontFamily = this.DataManager.Options.TextFamily
            };

            // Ignores taps while an upload sequence is running, so no attachment is added
            // mid-send.
            this.btn_AttachDocuments.Clicked += async (sender, e) =>
            {
                if (isUploading)
                {
                    return;
                }

                // The sheet offers "Photos" and "Files". "Photos" goes to AttachFromCamera. Cancel
                // or dismissing the sheet matches no case and does nothing.
                string action = await DisplayActionSheet("Attach files", "Cancel", null, "Photos", "Files");

                switch (action)
                {
                    case "Gallery":
                        await AttachFromGallery();
                        break;
                    case "Photos":
                        await AttachFromCamera();
                        break;
                    case "Files":

                        // Checks Storage permission. If it is not granted, shows a rationale when
                        // the platform asks for one, requests the permission and checks again. If
                        // it is still denied, offers to open the app settings. The platform picker
                        // call follows this block.
                        const Plugin.Permissions.Abstractions.Permission requiredPermission =
                            Plugin.Permissions.Abstractions.Permission.Storage;
                        if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                                requiredPermission)) !=
                            Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            if (await
                                Plugin.Permissions.CrossPermissions.Current
                                    .ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                            {
                                await this.DisplayAlert("Notice",
                                    "This app requires access to your storage. Please allow this permission in your settings.",
                                    "OK");
                            }

                            await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                                requiredPermission);
                            if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                                    requiredPermission)) !=
                                Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                            {
                                // Posted to the main thread without being awaited. DisplayAlert
                                // returns true for the "OK" button, which opens the app settings.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (await DisplayAlert("Required Permission Not Approved",
                                        "In order to upload a document, you must first grant us the neccessary permissions",
                                        "OK", "Back"))
                                    {
                                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                                    }
                                });
                            }
                        }

                        // Only Android and iOS have a file picker path. On other platforms this
                        // case attaches nothing.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await AttachFileAndroid();
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            await AttachFileIOS();
                        }

                        break;
                }
            };
            _attachedImages = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 5, 0, 0), IsVisible = false };

            imageScroller = new ScrollView
            {

                Content = _attachedImages,
                Orientation = ScrollOrientation.Horizontal

            };

            // Thumbnails go in row 5, between the quoted message and the actions.
            grid_Root.Children.Add(imageScroller, 0, 5);



            #endregion

            // The AutomationId lets UI tests find the button.
            btn_Send = new BackgroundButton
            {
                FontFamily = this.DataManager.Options.TextFamily,
                Text = HelperMethods.GetTranslationText("Send", DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontSize = dataManager.Options.PrimaryTextSize,
                CornerRadius = this.DataManager.Options.MainButtonBorders,
                IsEnabled = !dataManager.Options.SampleAppView,
                AutomationId = "Message Compose - Send",
            };

            btn_Send.Clicked += btn_Send_Clicked;
            // Request layout: a checkbox, a confirmation label and the send button stacked in one
            // panel. The attach button is not added in this layout.
            if (b_RequestPlace)
            {
                var request_panel = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                var request_grid = new Grid
                {
                    ColumnDefinitions =
                   {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                   }
                };
                var cb_Confirm = new Checkbox
                {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Margin = new Thickness(10, 5, 0, 0)
                };
                request_grid.Children.Add(cb_Confirm);
                cb_Confirm.OnCheckChanged += (sender, e2) =>
                {
                    // Send is enabled exactly while the box is checked. Unchecking it disables
                    // send again.
                    btn_Send.IsEnabled = cb_Confirm.IsChecked;
                };
                request_grid.Children.Add(new FontLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "Please check this box to confirm your line manager has authorised you to attend this event",
                    FontFamily = dataManager.Options.TextFamilyLight,
                    FontSize = 11
                }, 1, 0);
                request_panel.Children.Add(request_grid);
                request_panel.Children.Add(btn_Send);
                // Starts disabled so the checkbox must be ticked before sending.
                btn_Send.IsEnabled = false;
                // Spans column 0 to 2 and row 0 to 1, so the panel fills both action columns.
                grid_Actions.Children.Add(request_panel, 0, 2, 0, 1);

                // The row definition for index 6, taller here to fit the checkbox text above the
                // button.
                grid_Root.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(110, GridUnitType.Absolute) });
            }
            else
            {
                grid_Actions.Children.Add(btn_AttachDocuments);
                grid_Actions.Children.Add(btn_Send, 1, 0);
                grid_Root.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            }

            grid_Root.Children.Add(grid_Actions, 0, 6);

            // Each initial recipient goes through AddRecipient, which runs on the main thread and
            // applies the self and duplicate checks with their alerts.
            if (Recipients != null)
            {
                foreach (var r in Recipients)
                {
                    AddRecipient(r);
                }
            }
            sv_Body.Content = grid_Root;
            #endregion

            Content = sv_Body;
        }

        /// <summary>
        /// Forwards the picked dictionary key and text. The key becomes the recipient Id.
        /// </summary>
        private void E_Search_ItemSelected(object sender, AutoCompleteItemSelectedEventArgs e)
        {
            this.RecipientChanged(e.Id, e.Text);
        }

        /// <summary>
        /// Searches only when the text is longer than two characters. For example, "ab" clears the
        /// suggestion list, while "abc" records the query and starts a search.
        /// </summary>
        private void E_Search_TextChanged(object sender, AutoCompleteTextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 2)
            {
                this.s_RecipientSearch = e.NewTextValue;
                GetValidRecipients(e.NewTextValue);
            }
            else
            {
                e_Search.ItemSource = null;
            }
        }

        /// <summary>
        /// Shows the spinner and calls Search_MultiUsers_Summary for active, non-virtual users in
        /// the current multi-user group. The callback runs on the main thread: it parses the rows,
        /// takes at most six, and builds entries of the form "Firstname Surname - (SiteName)",
        /// dropping the site part when SiteName is blank. Responses are not matched to queries, so
        /// the last one to arrive sets ItemSource.
        /// </summary>
        private void GetValidRecipients(string query)
        {
            if (query == this.s_RecipientSearch)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ChangeActivityLoader(true);
                });

                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Search_MultiUsers_Summary", new List<Param>
                  {
                      new Param("SearchTerm", query),
                      new Param("ActiveOnly", 1),
                      new Param("MultiId", this.DataManager.MultiUser.MultiId),
                      new Param("ExcludeVirtualUsers", 1)
                  }, res =>
                 {

                     Device.BeginInvokeOnMainThread(() =>
                     {

                         List<MultiUserSummary> users = this.DataManager.DataAccess.GetList<MultiUserSummary>(res);
                         this.ChangeActivityLoader(false);
                         this.recipientDictionary = new Dictionary<int, string>();
                         // Dictionary.Add throws if two of these rows share a MultiUserId.
                         foreach (var u in users.Take(6))
                         {
                             // Removes unicode characters from the site name before it is shown,
                             // using StripUniCodeFromString.
                             u.SiteName = HelperMethods.StripUniCodeFromString(u.SiteName);
                             this.recipientDictionary.Add(u.MultiUserId,
                                 u.Firstname + " " + u.Surname +
                                 (!string.IsNullOrWhiteSpace(u.SiteName) ? " - (" + u.SiteName + ")" : ""));
                         }

                         // The loader was switched off just above, so an empty result always adds
                         // the -1 "No match found" entry.
                         if (users.Count == 0 && this.ai_Recipient.IsRunning == false)
                         {
                             this.recipientDictionary.Add(-1, "No match found");
                         }
                         this.e_Search.ItemSource = this.recipientDictionary;
                     });
                 });
            }
        }

        /// <summary>
        /// Drives both the running and visible states together, so a stopped spinner takes no space
        /// over the search box.
        /// </summary>
        private void ChangeActivityLoader(bool On)
        {
            this.ai_Recipient.IsRunning = On;
            this.ai_Recipient.IsVisible = On;
        }

        /// <summary>
        /// Adds the selected user as a "User" recipient. The search text is then cleared with
        /// TextChanged detached, so clearing does not run E_Search_TextChanged and null out the
        /// suggestion list.
        /// </summary>
        private void RecipientChanged(int id, string text)
        {

            this.AddRecipient(new Recipient {
                Id = id,
                Description = text,
                Type = "User"
            });
            this.e_Search.TextChanged -= E_Search_TextChanged;
            e_Search.Text = "";
            this.e_Search.TextChanged += E_Search_TextChanged;
        }

        /// <summary>
        /// Uses CrossFilePicker.Current to pick one file. A null result means nothing was picked,
        /// and nothing is added. The whole file content is queued, and the thumbnail is a file-type
        /// icon rather than the image. Any exception shows a "Files not accessible" alert on the
        /// main thread.
        /// </summary>
        private async Task AttachFileIOS()
        {
            try
            {
                var picked = new CrossFilePicker();
                var data = await CrossFilePicker.Current.PickFile();
                if (data == null)
                {
                    return;
                }

                this.fileUploads.Add(new FileUpload()
                {
                    BytesToUpload = data.DataArray.ToList(),
                    FileName = data.FileName.GetFilenameFromPath(),
                    FileExtention = StringExtentions.FileExtention(data.FileName)
                });

                AddImagetoScroller(fileUploads.Last(), false);
            }
            catch
            {
               Device.BeginInvokeOnMainThread(() =>
               {
                DisplayAlert("Oops!", "Files not accessible at present.", "OK"); 
               });
            }
        }

        /// <summary>
        /// Lists files returned by ism.GetExternalStorage, keeps the supported extensions and shows
        /// them in an action sheet. The chosen name is then resolved inside the Download folder,
        /// and its bytes are read through ism.SaveFiles. Errors during lookup or reading are
        /// swallowed and nothing is attached. Errors in the listing step show a "Files not allowed"
        /// alert.
        /// </summary>
        private async Task AttachFileAndroid()
        {
            try
            {
                var allFiles = ism.GetExternalStorage();
                List<string> filteredfiles = new List<string>();
                foreach (string filePath in allFiles)
                {
                    // The extension is the text after the last dot, compared case-sensitively. For
                    // example, "/storage/emulated/0/Download/report.pdf" gives "pdf", while
                    // "REPORT.PDF" gives "PDF" and is skipped.
                    String extenstion = filePath.Substring(filePath.LastIndexOf(".") + 1);
                    switch (extenstion)
                    {
                        case "pdf":
                        case "xls":
                        case "xlsx":
                        case "doc":
                        case "docx":
                        case "png":
                        case "jpg":
                        case "jpeg":
                            // Strips the Download folder prefix so the sheet shows bare names.
                            // Files outside that folder keep their full path.
                            filteredfiles.Add(filePath.Replace("/storage/emulated/0/Download/", ""));
                            break;
                    }
                }

                // The chosen name comes back as the result, and dismissing the sheet gives null.
                string action = await DisplayActionSheet("Pick an Item", "Back", null, filteredfiles.ToArray());
                if (action != null)
                {
                    // Picked names are resolved only inside this Download folder, matching the
                    // prefix stripped above.
                    var mfile = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/Download/");
                    try
                    {
                        var mfile2 = await mfile.GetFileAsync(action);
                        byte[] data = ism.SaveFiles(mfile2.Name);
                        // Takes the extension as the text after the last dot in the file name,
                        // using ordinal comparison.
                        string extension = mfile2.Name.Substring(mfile2.Name.LastIndexOf(".", StringComparison.Ordinal) + 1);
                        var upload = new FileUpload()
                        {
                            FileExtention = extension,
                            BytesToUpload = data.ToArray().ToList(),
                            CurrentChunk = 0,
                            FileName = mfile2.Name.GetFilenameFromPath()
                        };
                        this.fileUploads.Add(upload);
                        AddImagetoScroller(upload, false);
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    DisplayAlert("Oops!", "Files not allowed", "OK");
                });
            }
        }

        /// <summary>
        /// Initialises the media plugin and stops with a notice if picking photos is unsupported.
        /// It then checks permission (Photos on iOS, Storage elsewhere), requests it if needed and
        /// offers the settings page if it is still denied. Finally it picks a medium-size photo at
        /// quality 50. A cancelled pick yields null, which AttachImageSelection ignores. Any
        /// exception is logged and shown as a photo-library permission notice.
        /// </summary>
        private async Task AttachFromGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await
                        DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager),
                            HelperMethods.GetTranslationText("Cannot access device gallery", DataManager) + "!",
                            HelperMethods.GetTranslationText("Close", DataManager));
                    return;
                }
                var requiredPermission = Device.RuntimePlatform == Device.iOS
                    ? Plugin.Permissions.Abstractions.Permission.Photos
                    : Plugin.Permissions.Abstractions.Permission.Storage;
                if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                        requiredPermission)) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (
                        await Plugin.Permissions.CrossPermissions.Current
                            .ShouldShowRequestPermissionRationaleAsync(
                                requiredPermission))
                    {
                        await this.DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager),
                            HelperMethods.GetTranslationText("This app requires access to your photo library", DataManager) + ". " +
                            HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK");
                    }

                    await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);
                    if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                            requiredPermission)) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (
                                await DisplayAlert(
                                    HelperMethods.GetTranslationText("Required Permission Not Proven", DataManager),
                                    HelperMethods.GetTranslationText("In order to attach an image to this message, you must first grant us the necessary permissions", DataManager),
                                    "OK", HelperMethods.GetTranslationText("Back", DataManager)))
                            {
                                Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                            }

                        });


                    }
                }
                var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() {PhotoSize = PhotoSize.Medium, CompressionQuality = 50});
                AttachImageSelection(mediaFile);

            }
            catch (System.Exception excep)
            {
                Debug.WriteLine(excep);
                await
                    DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your photo library", DataManager) + ". " +
                        HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK",
                        HelperMethods.GetTranslationText("Cancel", DataManager));
            }
        }

        /// <summary>
        /// MediaController decides how the photo is obtained. The returned type is not used, and a
        /// null file means the user chose nothing.
        /// </summary>
        private async Task AttachFromCamera()
        {
            try
            {
                var (type, mediaFile) = await MediaController.GetPhotoFromUserAction(DataManager);
                if (mediaFile != null)
                {
                    AttachImageSelection(mediaFile);
                }
            }
            catch (System.Exception excep)
            {
                Debug.WriteLine(excep);
                await
                    DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your camera", DataManager) + ". " +
                        HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK",
                        HelperMethods.GetTranslationText("Cancel", DataManager));
            }
        }
        /// <summary>
        /// Copies the whole media stream into memory, queues it as a FileUpload with CurrentChunk
        /// 0, shows its own picture as the thumbnail, then disposes the media file. A null file is
        /// ignored.
        /// </summary>
        private void AttachImageSelection(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            if (mediaFile == null)
            {
                return;
            }
            // Recreates the list if it is null, so the Add below always has a list.
            if (this.fileUploads == null)
            {
                this.fileUploads = new List<FileUpload>();
            }

            using (var memStream = new MemoryStream())
            {
                mediaFile.GetStream().CopyTo(memStream);
                var newUpload = new FileUpload()
                {
                    FileExtention = mediaFile.Path.FileExtention("jpg"),
                    BytesToUpload = memStream.ToArray().ToList(),
                    CurrentChunk = 0,
                    FileName = mediaFile.Path.GetFilenameFromPath()
                };
                fileUploads.Add(newUpload);
                isUploading = false;
                AddImagetoScroller(newUpload, true);

                // Disposed only after its stream has been copied into memStream.
                mediaFile.Dispose();
            }
        }

        /// <summary>
        /// Builds an 80x80 thumbnail cell and adds it to the attachment row on the main thread.
        /// Images show the uploaded bytes, and other files show an icon chosen by FileImage from
        /// the extension. A small cross in the top-right corner removes both the cell and the
        /// matching FileUpload after the user confirms.
        /// </summary>
        private void AddImagetoScroller(FileUpload upload, bool isImage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                var imageContainer = new Grid()
                {
                    Padding = 5,
                    RowDefinitions =
            {
                new RowDefinition()
                {
                    Height = new GridLength(1,GridUnitType.Star)
                }
            },
                    ColumnDefinitions =
            {
                new ColumnDefinition()
                {
                    Width = new GridLength(1,GridUnitType.Star)
                },
            }
                };



                // The stream factory wraps a fresh copy of the bytes each time the image source is
                // loaded, so no stream is shared between loads.
                var fileAdded = new CachedImageExtended() 
                { 
                    Source = isImage ? ImageSource.FromStream(() => new MemoryStream(upload.BytesToUpload.ToArray())) :
                    ImageSource.FromResource(this.FileImage(upload.FileExtention)),
                    DownsampleToViewSize = true,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill
                };

                var crop = new BoxView
                {
                    BackgroundColor = Color.Transparent
                };

                var removeBtn_grid = new Grid()
                {
                    Margin = 5,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    RowDefinitions =
                    {
                        new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Auto)}
                    }
                };
                // One recognizer is shared by the cross image and a transparent box over it, so a
                // tap on either one triggers removal.
                var btn_GesturesRecognisers = new TapGestureRecognizer();
                btn_GesturesRecognisers.Tapped += (sender, e) =>
                {

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Ignores the tap if this cell or upload was already removed, or if an
                        // upload is running. This keeps an attachment from being removed while its
                        // bytes are being consumed.
                        if (_attachedImages == null || !((StackLayout)_attachedImages).Children.Contains(imageContainer) ||
                        !this.fileUploads.Contains(upload) || this.isUploading)
                        {
                            return;
                        }
                        // DisplayAlert returns true for "Yes". Any other choice keeps the
                        // attachment.
                        if (!await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Are you sure you want to remove this attachment", DataManager) + "?", HelperMethods.GetTranslationText("Yes", DataManager), HelperMethods.GetTranslationText("Cancel", DataManager)))
                        {
                            return;
                        }
                        ((StackLayout)_attachedImages).Children.Remove(imageContainer);
                        this.fileUploads.Remove(upload);
                    });
                };
                var removeBtn = new CachedImageExtended()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                removeBtn.GestureRecognizers.Add(btn_GesturesRecognisers);
                var btn_crop = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                btn_crop.GestureRecognizers.Add(btn_GesturesRecognisers);
                // Both the cross and its hit box sit in cell 0,0, and the hit box, added last,
                // lies on top.
                removeBtn_grid.Children.Add(removeBtn, 0, 0);
                removeBtn_grid.Children.Add(btn_crop, 0, 0);
                // All three layers share cell 0,0, and their add order sets the z-order: image,
                // then transparent overlay, then remove button.
                imageContainer.Children.Add(fileAdded, 0, 0);
                imageContainer.Children.Add(crop, 0, 0);
                imageContainer.Children.Add(removeBtn_grid, 0, 0);
                ((StackLayout)_attachedImages).Children.Add(imageContainer);

                ((StackLayout)_attachedImages).IsVisible = true;
            });
        }

        /// <summary>
        /// Runs once the current file's byte list is empty. The name must match the one used for
        /// its chunks, UploadId_FileName.Extension; for example, UploadId 42, "report" and "pdf"
        /// give "42_report.pdf". CompleteMessageSend is the callback.
        /// </summary>
        private void CompleteUpload()
        {
            // Confirm that upload has been completed
            this.DataManager.DataAccess.GetData("CompleteUploadToAzureStorage",
                new List<Param>
                {
                        new Param("Session",this.DataManager.SessionId),
                        new Param("FileName",_currentFileUpload.UploadId + "_" + this._currentFileUpload.FileName + "." +
                        _currentFileUpload.FileExtention),
                        new Param("Container","documents")
                }, CompleteMessageSend);
        }
        /// <summary>
        /// With a result (after a file completion call), it moves on to the next attachment if any
        /// still has bytes. Without a result, or when none is left, it finishes: hides the overlay,
        /// marks the parent page changed, shows "Message sent" and pops this page.
        /// </summary>
        private void CompleteMessageSend(IAsyncResult result = null)
        {
            if (result != null)
            {
                var result2 = this.DataManager.DataAccess.GetObject<JObject>(result);

                if (this.fileUploads.Any(f => f.BytesToUpload != null && f.BytesToUpload.Count != 0))
                {
                    InsertNextDocument();
                    return;
                }
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.OverlayController != null && this.OverlayController.IsOverlayVisible())
                {
                    this.OverlayController.HideOverlay();
                }
                if (this.m_ParentMessagesPage != null)
                {
                    this.m_ParentMessagesPage.ChildChanged = true;
                }

                await DisplayAlert(HelperMethods.GetTranslationText("Success", DataManager), HelperMethods.GetTranslationText("Message sent", DataManager), "OK");
                await Navigation.PopAsync(true);
            });
        }

        /// <summary>
        /// Sends the next slice of the current file. With no current file or no bytes left, it
        /// calls CompleteUpload instead. For example, if ChunkSize were 100000, a 250000-byte file
        /// would go as chunks 1, 2 and 3 of 100000, 100000 and 50000 bytes, and the fourth call
        /// would find the list empty.
        /// </summary>
        private void UploadNextChunk()
        {
            if (_currentFileUpload == null || _currentFileUpload.BytesToUpload == null ||
                       _currentFileUpload.BytesToUpload.Count == 0)
            {
                this.CompleteUpload();
                return;
            }

            // Take copies up to ChunkSize bytes, and RemoveRange then drops exactly that many from
            // the front. This draining is how progress is recorded.
            var bytes = _currentFileUpload.BytesToUpload.Take(_currentFileUpload.ChunkSize).ToArray();
            _currentFileUpload.BytesToUpload.RemoveRange(0, bytes.Length);
            // Incremented before the call, so the first chunk sent is number 1.
            _currentFileUpload.CurrentChunk++;
            this.DataManager.DataAccess.GetData("UploadChunkToAzureStorage", new List<Param>
                    {
                        new Param("Session",DataManager.SessionId),
                        new Param("FileName",_currentFileUpload.UploadId + "_" + this._currentFileUpload.FileName + "." +
                        this._currentFileUpload.FileExtention),
                        new Param("Container","documents"),
                        new Param("ChunkNo",_currentFileUpload.CurrentChunk),
                        new Param("BytesBase64String",Convert.ToBase64String(bytes))
                    }, this.UploadFilePartCompleted);
        }

        /// <summary>
        /// The exact reply "Success" continues with the next chunk. Any other text is shown as the
        /// failure detail, and an empty reply gives a generic failure. Both failure paths clear
        /// isUploading and hide the overlay, leaving the current file partly consumed. Exceptions
        /// go to GenericFaultHandling.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = this.DataManager.DataAccess.GetObject<StringResult>(result);

                if (!String.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.isUploading = false;
                            if (this.OverlayController != null && this.OverlayController.IsOverlayVisible())
                            {
                                this.OverlayController.HideOverlay();
                            }
                            this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", DataManager), HelperMethods.GetTranslationText("Failed to upload documents to this message, details below", DataManager) + ":\n\n" + sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.isUploading = false;
                        if (this.OverlayController != null && this.OverlayController.IsOverlayVisible())
                        {
                            this.OverlayController.HideOverlay();
                        }
                        this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", DataManager), HelperMethods.GetTranslationText("An unknown error occured while uploading documents to this message, sorry about that", DataManager), "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Empties both the data list and the chips on the main thread, then hides the scroller.
        /// </summary>
        internal void ClearRecipients()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.l_Recipients.Clear();
                ((StackLayout)this.sl_Recipients).Children.Clear();
                this.sv_RecipientsScroller.IsVisible = false;
            });
        }

        /// <summary>
        /// Runs on the main thread. It rejects the current user and any Id already in the list,
        /// with an alert either way. Because the duplicate check ignores Type, for example a Site
        /// with Id 3 is refused if a User with Id 3 is present. Accepted recipients become a chip
        /// showing their description with an "X" remove cell.
        /// </summary>
        internal void AddRecipient(Recipient RecipientInfo)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                if (RecipientInfo.Id == this.DataManager.MultiUser.MultiUserId)
                {
                    this.DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("You cannot send a message to yourself, therefore you've been removed from this message recipient list", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                    return;
                }

                if (this.l_Recipients.Any(c => c.Id == RecipientInfo.Id))
                {
                    this.DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This recipient is already in the list", DataManager), HelperMethods.GetTranslationText("Close", DataManager));
                    return;
                }

                this.l_Recipients.Add(RecipientInfo);

                // ClassId "Type-Id" (for example, "User-17") is the key RemoveRecipient uses to
                // find this chip. The second column is a fixed 25 units wide for the "X".
                Grid grid_Container = new Grid()
                {
                    Padding = 0,
                    ColumnSpacing = 0,
                    ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString(),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute)}
                    },
                    HeightRequest = 30
                };
                grid_Container.Children.Add(new BoxView
                {
                    BackgroundColor = Color.White
                });
                grid_Container.Children.Add(new BoxView
                {
                    BackgroundColor = Color.White
                }, 1, 0);
                grid_Container.Children.Add(new Frame
                {
                    Content = new Label
                    {
                        Text = RecipientInfo.Description,
                        FontSize = 12,
                        TextColor = this.DataManager.Options.Secondary,
                        VerticalOptions = LayoutOptions.Center
                    },
                    Padding = new Thickness(3,0),
                    BackgroundColor = this.DataManager.Options.Transparent,
                    HasShadow = false
                });
                grid_Container.Children.Add(new Label
                {
                    Text = "X",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                    TextColor = this.DataManager.Options.Primary,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }, 1, 0);

                // A transparent hit box over the "X" with the same ClassId, which its tap command
                // reads back.
                BoxView bv_RemoveBtnHit = new BoxView
                {
                    ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString(),
                    BackgroundColor = this.DataManager.Options.Transparent,
                };
                grid_Container.Children.Add(bv_RemoveBtnHit, 1, 0);
                bv_RemoveBtnHit.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(new Action<object>(sender =>
                    {
                        // The ClassId is split at the first "-": the type is everything before it,
                        // and the number is everything after it. For example, "Position-8" gives
                        // "Position" and 8, and "User--1" gives "User" and -1.
                        var ids = bv_RemoveBtnHit.ClassId;

                        var type = ids.Substring(0, ids.IndexOf("-", StringComparison.CurrentCulture));
                        var id = int.Parse(ids.Substring(type.Length + 1));

                        RemoveRecipient(new Recipient
                        {
                            Id = id,
                            Type = type
                        });
                    }))
                });
                ((StackLayout)this.sl_Recipients).Children.Add(grid_Container);
                this.sv_RecipientsScroller.IsVisible = true;
            });
        }

        /// <summary>
        /// Removes the data entry matching both Id and Type, and the chip whose ClassId is
        /// "Type-Id". Either may be missing without error. Runs on the main thread.
        /// </summary>
        internal void RemoveRecipient(Recipient RecipientInfo)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                var _lRecipient = this.l_Recipients.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
                if (_lRecipient != null)
                {
                    this.l_Recipients.Remove(_lRecipient);
                }

                // Cast<Grid> works because AddRecipient adds only Grids to sl_Recipients.
                var _eRecipViual = ((StackLayout)this.sl_Recipients).Children.Cast<Grid>().FirstOrDefault(f => f.ClassId == RecipientInfo.Type + "-" + RecipientInfo.Id.ToString());
                if (_eRecipViual != null)
                {
                    ((StackLayout)this.sl_Recipients).Children.Remove(_eRecipViual);
                }

                // This expression can only hide the scroller, never show it. It becomes false when
                // no chips remain.
                this.sv_RecipientsScroller.IsVisible = this.sv_RecipientsScroller.IsVisible && ((StackLayout)this.sl_Recipients).Children.Count != 0;
            });
        }

        /// <summary>
        /// Disables send at once to block double submission. It then checks, in order, for a
        /// connection, at least one recipient (opening the picker if there are none), a subject,
        /// and a body (which may be empty only for Reply). Each failed check re-enables the button
        /// and alerts. If all pass, it shows the overlay, builds the body markup and calls
        /// SendMessageAdvanced.
        /// </summary>
        private void btn_Send_Clicked(object sender, EventArgs e)
        {
            this.btn_Send.IsEnabled = false;

            // ism reports the connection as a string, and only the exact value "no connection"
            // blocks sending.
            if (ism.InternetConnectionStatus() == "no connection")
            {
                this.btn_Send.IsEnabled = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayAlert(HelperMethods.GetTranslationText("Oops", DataManager), HelperMethods.GetTranslationText("You must have an internet connection to Send messages", DataManager), "OK");
                });
                return;
            }

            if (this.l_Recipients.Count == 0)
            {
                this.btn_Send.IsEnabled = true;
                Navigation.PushAsync(new RecipientPicker(DataManager, this, this.l_Recipients));
                this.DisplayAlert(HelperMethods.GetTranslationText("No Recipient", DataManager), HelperMethods.GetTranslationText("Please select one or more recipients", DataManager), "OK");
                return;
            }

            if (String.IsNullOrWhiteSpace(this.e_Subject.Text))
            {
                this.btn_Send.IsEnabled = true;
                this.DisplayAlert(HelperMethods.GetTranslationText("No Subject", DataManager), HelperMethods.GetTranslationText("Please enter subject", DataManager), "OK");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.e_Body.Text) && _messageType != MessageType.Reply)
            {
                this.btn_Send.IsEnabled = true;
                this.DisplayAlert(HelperMethods.GetTranslationText("No Message", DataManager), HelperMethods.GetTranslationText("Please enter a message", DataManager), "OK");
                return;
            }
            // A Reply can reach here with a null body. Replacing it with "" gives Escape below a
            // string to work on.
            this.e_Body.Text = this.e_Body.Text ?? "";

            Device.BeginInvokeOnMainThread(() =>
            {

                if (this.OverlayController != null && !this.OverlayController.IsOverlayVisible())
                {
                    this.OverlayController.ChangeOverlayText(HelperMethods.GetTranslationText("Sending message. Please wait", DataManager) + "...");
                    this.OverlayController.ShowOverlay();
                }
            });

            this.DataManager.RecordActivity(34, "Compose Message - Send Button");

            // Escapes the text for XML, then ends and reopens the Run at each line break. For
            // example, "a\nb" gives "<Run>a</Run><LineBreak/><Run>b</Run>". Because "\n" is
            // replaced first and "\r" second, a "\r\n" pair yields two LineBreaks with an empty
            // Run between them.
            this._messageBodyContent = "<Section xml:space=\"preserve\" HasTrailingParagraphBreakOnPaste=\"False\" " +
                "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
                "<Paragraph FontSize=\"12\" FontFamily=\"Verdana\" Foreground=\"#FF242424\" FontWeight=\"Normal\" FontStyle=\"Normal\" FontStretch=\"Normal\" TextAlignment=\"Left\">" +
                        "<Run>" + System.Security.SecurityElement.Escape(this.e_Body.Text).Replace("\n", "</Run><LineBreak/><Run>").Replace("\r", "</Run><LineBreak/><Run>").Replace("\r\n", "</Run><LineBreak/><Run>") +
                             "</Run></Paragraph></Section>";

            this.SendMessageAdvanced();
        }

        /// <summary>
        /// Starts the next attachment. It needs a message id, picks the first upload that still has
        /// bytes, marks uploading, and creates a document record linked to the message with the
        /// name "FileName.Extension". With no pending upload left, it ends through
        /// CompleteMessageSend with no result.
        /// </summary>
        private void InsertNextDocument()
        {
            if (this._messageId.HasValue == false)
            {
                return;
            }

            this._currentFileUpload = this.fileUploads.FirstOrDefault(d => d.BytesToUpload != null && d.BytesToUpload.Count > 0);

            if (this._currentFileUpload == null)
            {
                this.CompleteMessageSend();
                return;
            }

            this.isUploading = true;

            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertDocument",
                new List<Param>
                {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("DocumentType", "Attachment"),
                    new Param("FileName", this._currentFileUpload.FileName + "." + this._currentFileUpload.FileExtention),
                    new Param("CreateId", this.DataManager.MultiUser.MultiUserId),
                    new Param("ItemId", this._messageId.Value),
                    new Param("Active", 1)
                }, this.InsertDocumentCompleted);
        }

        /// <summary>
        /// Takes the new document id as UploadId, which prefixes the stored file name for every
        /// chunk, then starts the chunks. If no id comes back, it hands off to CompleteMessageSend
        /// with no result, ending the send sequence.
        /// </summary>
        private void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var r = this.DataManager.DataAccess.GetList<NewIdObj>(result);
                if (r == null || r.Count == 0)
                {
                    this.CompleteMessageSend();
                    return;
                }
                this._currentFileUpload.UploadId = r[0].NewId;
                this.UploadNextChunk();
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Groups recipients by Type into comma-separated id strings, one parameter per type, and
        /// leaves the current user out of the user ids. For example, User 5, User 9 and Site 3 give
        /// ToMultiUserIds "5,9", ToSiteIds "3" and empty strings elsewhere. SendToAllDescendants is
        /// the count of "MyStaff" entries with Id 0. Parent_Id is null when no original message was
        /// given.
        /// </summary>
        private void SendMessageAdvanced()
        {
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId,
                "SendMessageAdvanced",
                new List<Param>
                {
                    new Param("FromMultiUserId",this.DataManager.MultiUser.MultiUserId),
                    new Param("ToMultiUserIds",
                        string.Join(",", this.l_Recipients.Where(w => w.Type == "User" &&
                            w.Id != this.DataManager.MultiUser.MultiUserId).Select(s => s.Id.ToString()))),
                    new Param("ToPositionIds", string.Join(",",this.l_Recipients.Where(w=>w.Type == "Position").Select(s=>s.Id.ToString()))),
                    new Param("ToSiteIds", string.Join(",",this.l_Recipients.Where(w=>w.Type == "Site").Select(s=>s.Id.ToString()))),
                    new Param("ToDivisionIds",string.Join(",",this.l_Recipients.Where(w=>w.Type == "Division").Select(s=>s.Id.ToString()))),
                    new Param("ToRoleIds",string.Join(",",this.l_Recipients.Where(w=>w.Type == "Role").Select(s=>s.Id.ToString()))),
                    new Param("SendToAllDescendants",this.l_Recipients.Count(c=>c.Type == "MyStaff" && c.Id == 0)),
                    new Param("Title", this.e_Subject.Text.EncodeNonAsciiCharacters()),
                    new Param("Body", this._messageBodyContent.EncodeNonAsciiCharacters()),
                    new Param("MessageLink",""),
                    new Param("Parent_Id",m_MessageInfo?.MessageId)
                }, this.SendMessageAdvancedCompleted);
        }

        /// <summary>
        /// Expects exactly one result row. A positive TotalRecipients counts as success: the parent
        /// page is told to reload and given the new id and body, the id is stored, and attachments,
        /// if any, start uploading. Otherwise it alerts, re-enables send and hides the overlay.
        /// Exceptions do the same cleanup after GenericFaultHandling.
        /// </summary>
        private void SendMessageAdvancedCompleted(IAsyncResult result)
        {
            try
            {
                var listR = DataManager.DataAccess.GetList<SendMessageAdvancedResult>(result);

                int i_TotalRecipients = 0;
                // Zero rows or more than one leave the total at 0, which takes the failure branch.
                if (listR.Count == 1)
                {
                    i_TotalRecipients = listR[0].TotalRecipients;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                if (i_TotalRecipients > 0)
                    {
                        if (this.m_ParentMessagesPage != null)
                        {
                            this.m_ParentMessagesPage.ChildChanged = true;
                            this.m_ParentMessagesPage.LoadMessages();
                            this.m_ParentMessagesPage.PendingMessageId = listR[0].MessageId;
                            this.m_ParentMessagesPage.PendingHTMLContent = this._messageBodyContent;
                        }
                        this._messageId = listR[0].MessageId;

                        // Attachments removed by the user are already gone from fileUploads, so
                        // only the remaining ones are sent.
                        if (this.fileUploads != null && this.fileUploads.Any())
                        {
                            this.InsertNextDocument();
                        }
                        else
                        {
                            this.CompleteMessageSend(null);
                        }
                    }
                    else
                    {
                        //FALL BACK function
                        await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Error Sending Message", DataManager), "OK");
                        this.btn_Send.IsEnabled = true;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (this.OverlayController != null && this.OverlayController.IsOverlayVisible())
                            {
                                this.OverlayController.HideOverlay();
                            }
                        });
                    }

                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.btn_Send.IsEnabled = true;
                    if (this.OverlayController != null && this.OverlayController.IsOverlayVisible())
                    {
                        this.OverlayController.HideOverlay();
                    }
                });
            }
        }

        /// <summary>
        /// When the status changes to "no connection" while the overlay is showing, the overlay is
        /// hidden. Other statuses, a null argument or a hidden overlay are ignored.
        /// </summary>
        private void HandleNetworkStatusChange(object sender, NetworkStatusChangeEventArgs args)
        {
            if (args == null || args.NewStatus != "no connection" || OverlayController == null || !this.OverlayController.IsOverlayVisible())
            {
                return;
            }
            this.OverlayController.HideOverlay();
        }

        /// <summary>
        /// Maps an extension to the embedded icon resource shown for non-image attachments.
        /// Matching is exact and case-sensitive, so unlisted or upper-case extensions get the
        /// folder icon.
        /// </summary>
        private string FileImage(string extension)
        {
            string source = null;

            switch (extension)
            {
                case "url":
                    source = "Bravatec.Xamarin.Shell.Images.BookUrl.png"; 
                    break;
                case "pdf":
                case "pdf prompt":
                case "pdf readonly":
            source = "Bravatec.Xamarin.Shell.Images.BookPDF.png"; 
                    break;
                case "image":
                case "jpeg":
                case "bmp":
                case "png":
                    source = "Bravatec.Xamarin.Shell.Images.BookImage.png"; 
                    break;
                case "xlsx":
                case "csv":
                case "xls":
                    source = "Bravatec.Xamarin.Shell.Images.BookXLS.png"; 
                    break;
                case "doc":
                case "docx":
                    source = "Bravatec.Xamarin.Shell.Images.BookDoc.png"; 
                    break;
                case "ppt":
                case "pptx":
                    source = "Bravatec.Xamarin.Shell.Images.BookPPT.png"; 
                    break;
                case "mp3":
                case "wav":
                    source = "Bravatec.Xamarin.Shell.Images.BookAudio.png"; 
                    break;
                case "mp4":
                case "mov":
                    source = "Bravatec.Xamarin.Shell.Images.BookVideo.png"; 
                    break;
                default:
                    source = "Bravatec.Xamarin.Shell.Images.BookFolder.png"; 
                    break;
            }

            return source;
        }

        /// <summary>
        /// Detaches the network handler attached in the constructor.
        /// </summary>
        ~MessagesCompose()
        {
            DataManager.NetworkManager.NetworkStatusChange -= HandleNetworkStatusChange;
        }
    }
}

/*
 * Builds a page that either shows a block of HTML text or, when an event details page is supplied,
 * lets the signed-in user request or make a booking on that event. The mode comes from
 * i_PendingType: 0 picks a line manager from the event's manager lists, 1 requests approval from a
 * manager found by position links or by search, and 2 books a staff member directly. Every server
 * call goes through DataManager.DataAccess.CallProcedure with a callback, and callbacks often
 * chain further calls, with control updates queued onto the main thread. Fields such as
 * mus_StaffDescendant, kvp_Manager, l_Users and the busy flags carry state between the
 * constructor, the search timer, the tap and picker handlers and the submit callbacks. A
 * successful submit sends an in-app message and an email, then strips event pages from the
 * navigation stack and pushes a fresh Events page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms.Maps;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.IO;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built entirely in code inside the constructor. The other members are the handlers and
    /// server callbacks that fill in and update the controls the constructor created, so most of
    /// them assume the form layout exists.
    /// </summary>
    public class GenericPopUp : MenuContainerPage
    {
        DataManager DataManager;
        EventDetails ed_Parent;
        Picker p_LineManager;
        KeyValuePair<int, string> kvp_Manager;
        BackgroundButton btn_Submit, btn_Cancel;
        Entry e_Search;
        Editor e_AdditionalNeeds;
        bool b_SearchTimerRunning, b_SearchQueryRunning;
        ActivityIndicator ai_Loading;
        Label lbl_LineManagerName, lbl_LineManagerRole;
        ListView lv_List;
        const string ADDITIONAL_NOTES_GENERIC_TEXT = "Add any additional needs here";
        /// <summary>
        /// ed_P decides the layout. When it is null, s_Text is shown as HTML and nothing else is
        /// created, so lv_List, the buttons and the labels stay null. Otherwise the form for
        /// i_PType is built, its handlers are wired, and the server calls that fill it are started.
        /// s_Title becomes the page title.
        /// </summary>
        public GenericPopUp(DataManager dataManager, EventDetails ed_P, string s_Title, string s_Text, int i_PType = 0, Boolean PendingMulti = false)
            : base(false)
        {
            DataManager = dataManager;
            ed_Parent = ed_P;
            // Both values are stored before the layout branch runs, because the branch reads
            // i_PendingType to choose labels and sections.
            b_PendingMulti = PendingMulti;
            i_PendingType = i_PType;
            Title = s_Title;
            BackgroundColor = this.DataManager.Options.PageBackground;
            // The background image is applied only when the options supply one; otherwise only the
            // background colour set just above is used.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }
            // Navigation bar and back button visibility both come from the shared options rather
            // than from this page.
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            // The whole page sits in a scroll view so the long type 1 form can scroll on small
            // screens.
            var parentScrollView = new ScrollView { BackgroundColor = this.DataManager.Options.PageBackground };
            var parentGrid = new Grid { Padding = new Thickness(5, 10, 5, 10) };
            // With no event page there is nothing to book, so the page only renders s_Text.
            if (ed_P == null)
            {
                // An Auto row lets the grid take the height of the web view placed in it.
                parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                // Android uses MyWebView with a fixed height request of 500; every other platform
                // uses CustomWKWebView with no height request.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // One branding name in the options turns the grid behind the web view white on
                    // Android.
                    if (DataManager.Options.BrandingName == "Loungers")
                    {
                        parentGrid.BackgroundColor = Color.White;
                    }
                    // s_Text is concatenated into the body unescaped, so any markup it contains is
                    // rendered as HTML rather than shown as plain text.
                    MyWebView webview = new MyWebView()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background:" + Color.White + "; }</style></head><body>" + s_Text + "</body></html>" },
                        HeightRequest = 500
                    };
                    parentGrid.Children.Add(webview);
                }
                else
                {
                    CustomWKWebView wv = new CustomWKWebView();
                    wv.Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background:"+Color.White+"; }</style></head><body>" + s_Text + "</body></html>" };
                    parentGrid.Children.Add(wv);
                }
            }
            else
            {
                // A Star row lets the form grid fill the remaining page height, which the
                // scrolling area and fixed button row inside it rely on.
                parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                sl_Select = new StackLayout() { Spacing = 10, VerticalOptions = LayoutOptions.FillAndExpand };
                // Submit starts disabled. It is enabled only once a recipient is known: a real
                // picker entry, a tapped list row, or a manager found by
                // GetPrePopulateManagerLinks.
                btn_Submit = new BackgroundButton()
                {
                    IsEnabled = false,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Submit",
                    BackgroundColor = DataManager.Options.MainButtonBackground,
                    TextColor = DataManager.Options.MainButtonText,
                    CornerRadius = DataManager.Options.MainButtonBorders
                };
                btn_Cancel = new BackgroundButton()
                {
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Cancel",
                    BackgroundColor = DataManager.Options.MainButtonBackground,
                    TextColor = DataManager.Options.MainButtonText,
                    CornerRadius = DataManager.Options.MainButtonBorders
                };
                // Prompt text per mode: type 2 asks for a staff member, types 0 and 1 ask for a
                // line manager.
                string lbl_ManagerText = "Please select your line manager:";
                if (i_PendingType == 2)
                {
                    lbl_ManagerText = "Please select a member of staff:";
                }
                // Label prefixes per mode: type 0 keeps "* Line Manager Name:", type 1 gets "*
                // Line Manager: " and type 2 "* Staff Member: ". Later code cuts these back to the
                // colon plus one character before appending a name, so the trailing ": " matters
                // for types 1 and 2.
                string manageText = "* Line Manager Name:";
                if (i_PendingType == 1)
                {
                    manageText = "* Line Manager: ";
                }
                if (i_PendingType == 2)
                {
                    manageText = "* Staff Member: ";
                }
                lbl_LineManagerName = new Label() { Text = manageText, TextColor = dataManager.Options.DarkText, FontSize = 18, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
                // On iOS the picker background follows the requested light or dark theme; on other
                // platforms it is always white.
                global::Xamarin.Essentials.AppTheme theme = global::Xamarin.Essentials.AppInfo.RequestedTheme;
                p_LineManager = new PickerExtended()
                {
                    BackgroundColor = Device.RuntimePlatform == Device.iOS ? (theme == global::Xamarin.Essentials.AppTheme.Dark ? Color.FromHex("797979") : Color.FromHex("F2F2F3")) : Color.White,
                    HeightRequest = 50,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.DarkText
                };
                // The placeholder at index 0 shifts picker indices one ahead of l_ManagerIds,
                // which is why the selection handler matches entries by display text instead of by
                // index.
                p_LineManager.Items.Add("-- Please Select --");
                p_LineManager.SelectedIndexChanged += P_LineManager_SelectedIndexChanged;
                // Type 0 fills the picker from the event's manager lists instead of using search.
                if (i_PendingType == 0)
                {
                    sl_Select.Children.Add(new Label() { Text = lbl_ManagerText, TextColor = dataManager.Options.DarkText, FontSize = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
                    sl_Select.Children.Add(lbl_LineManagerName);
                    // The site manager list is used first, leaving out the signed-in user; the
                    // head-office list is used only when the site list has nobody else. Each name
                    // goes both into l_ManagerIds, paired with its id, and into the picker.
                    if (ed_P.l_SiteManagers.Where(c => c.MultiUserId != DataManager.MultiUser.MultiUserId).Count() > 0)
                    {
                        foreach (MultiUser mu in ed_P.l_SiteManagers.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId))
                        {
                            l_ManagerIds.Add(new KeyValuePair<int, string>(mu.MultiUserId, mu.Firstname + " " + mu.Surname));
                            p_LineManager.Items.Add(mu.Firstname + " " + mu.Surname);
                        }
                        // Selecting index 0 selects the placeholder, so the selection handler
                        // finds no matching entry and keeps Submit disabled until a real name is
                        // chosen.
                        p_LineManager.SelectedIndex = 0;
                        sl_Select.Children.Add(p_LineManager);
                    }
                    else if (ed_P.l_HOManagers.Where(c => c.MultiUserId != DataManager.MultiUser.MultiUserId).Count() > 0)
                    {
                        foreach (MultiUser mu in ed_P.l_HOManagers.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId))
                        {
                            l_ManagerIds.Add(new KeyValuePair<int, string>(mu.MultiUserId, mu.Firstname + " " + mu.Surname));
                            p_LineManager.Items.Add(mu.Firstname + " " + mu.Surname);
                        }
                        p_LineManager.SelectedIndex = 0;
                        sl_Select.Children.Add(p_LineManager);
                    }
                    else
                    {
                        // With no manager to choose, no picker is added and Submit stays disabled,
                        // so a type 0 request cannot be sent.
                        btn_Submit.IsEnabled = false;
                        sl_Select.Children.Add(new Label() { Text = "No Manager is available", TextColor = dataManager.Options.DarkText, FontSize = 16, FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
                    }
                }
                else if (i_PendingType == 1 || i_PendingType == 2)
                {
                    // Type 1 opens with a read-only summary of the signed-in user taken from
                    // DataManager.MultiUser.
                    if (i_PendingType == 1)
                    {
                        sl_Select.Children.Add(new FontLabel() { Text = "Delegate Details:" ,TextColor = dataManager.Options.DarkText, FontFamily= dataManager.Options.TextFamily, FontSize = 18, HorizontalOptions = LayoutOptions.Start });

                        FormattedString fs_Delegate = new FormattedString();
                        fs_Delegate.Spans.Add(new Span { Text = "Full Name: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold });
                        fs_Delegate.Spans.Add(new Span { Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Delegate, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});

                        FormattedString fs_JobTitle = new FormattedString();
                        fs_JobTitle.Spans.Add(new Span { Text = "Job Title: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold });
                        fs_JobTitle.Spans.Add(new Span { Text = dataManager.MultiUser.Position, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_JobTitle, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});

                        // Only the heading span is added to the department field here; the value
                        // span is appended later by the GetMultiUsersSummary callback at the end
                        // of the constructor.
                        fs_Department = new FormattedString();
                        fs_Department.Spans.Add(new Span { Text = "Department/Unit: ", ForegroundColor = this.DataManager.Options.DarkText , FontFamily = dataManager.Options.TextFamilyBold});
                        lbl_Department = new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Department, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
                        sl_Select.Children.Add(lbl_Department);

                        // This is the class field fs_Location, not the local of the same name
                        // declared in the booking details block. It gets the heading and
                        // MultiUser.Site now, and the summary's SiteName is appended after them
                        // later.
                        fs_Location.Spans.Add(new Span { Text = "Work Location: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        fs_Location.Spans.Add(new Span { Text = dataManager.MultiUser.Site, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        lbl_Location = new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Location, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
                        sl_Select.Children.Add(lbl_Location);

                        FormattedString fs_Email = new FormattedString();
                        fs_Email.Spans.Add(new Span { Text = "Email: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        fs_Email.Spans.Add(new Span { Text = DataManager.MultiUser.Email, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Email, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});

                        FormattedString fs_Telephone = new FormattedString();
                        fs_Telephone.Spans.Add(new Span { Text = "Mobile Number & Direct Landline Number: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        fs_Telephone.Spans.Add(new Span { Text = DataManager.MultiUser.Telephone, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5,5,5,10), FormattedText = fs_Telephone, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});
                        sl_Select.Children.Add(new BoxView
                        {
                            BackgroundColor = Color.Gray,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1,
                            Margin = new Thickness(0, 5)
                        });
                    }
                    // From here the prompt, name label, search box, result list and notes editor
                    // are shared by types 1 and 2.
                    sl_Select.Children.Add(new Label() { Text = lbl_ManagerText, TextColor = dataManager.Options.DarkText, FontSize = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
                    sl_Select.Children.Add(lbl_LineManagerName);
                    // The role label is created for both types but only added to the layout, and
                    // only updated by the tap handler, in type 1.
                    string manageRoleText = "Line Manager Role: ";
                    lbl_LineManagerRole = new Label()
                    {
                        Margin = new Thickness(10, 0, 0, 0),
                        Text = manageRoleText,
                        TextColor = dataManager.Options.DarkText,
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    if (i_PendingType == 1)
                    sl_Select.Children.Add(lbl_LineManagerRole);
                    // The keyboard is created with no flags, and the placeholder text follows the
                    // mode.
                    e_Search = new Entry()
                    {
                        BackgroundColor = DataManager.Options.SearchBar,
                        TextColor = DataManager.Options.DarkText,
                        Placeholder = i_PendingType == 2 ? "Search Staff" : "Search Manager",
                        VerticalOptions = LayoutOptions.Start,
                        Keyboard = Keyboard.Create(KeyboardFlags.None),
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    // Keystrokes do not search directly. The first change starts a 0.1 second
                    // repeating timer, and later changes while it runs only alter the text that
                    // SearchTimer checks on each tick.
                    e_Search.TextChanged += (sender, e) =>
                    {
                        if (!b_SearchTimerRunning)
                        {
                            b_SearchTimerRunning = true;
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), SearchTimer);
                        }
                    };
                    sl_Select.Children.Add(e_Search);
                    // The result list stays hidden until a search or a focus change decides its
                    // visibility.
                    lv_List = new ListView()
                    {
                        Margin = new Thickness(0, 5, 0, 0),
                        RowHeight = 50,
                        BackgroundColor = Color.White,
                        SeparatorVisibility = SeparatorVisibility.None,
                        HeightRequest = 200
                    };
                    lv_List.IsVisible = false;
                    // Rows are drawn by ListViewRow; the items bound to it are ListViewUser
                    // objects built by SearchTimer and DrawListViewUsers.
                    lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRow));
                    lv_List.ItemTapped += Lv_List_ItemTapped;
                    sl_Select.Children.Add(lv_List);
                    // The spinner is shown while the position-link lookup or a search is in
                    // progress and hidden by RemoveLoader, DrawListViewUsers or SearchTimer.
                    ai_Loading = new ActivityIndicator() { IsVisible = false, IsRunning = false, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = dataManager.Options.ActivityIndicatorColor };
                    sl_Select.Children.Add(ai_Loading);
                    var lbl_AdditionalNeeds = new Label() { Text = "Additional Needs", TextColor = dataManager.Options.DarkText, FontSize = 18, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
                    // The editor starts holding ADDITIONAL_NOTES_GENERIC_TEXT in grey as a
                    // placeholder. Every submit path compares the text with this constant so the
                    // placeholder is never saved as a note.
                    e_AdditionalNeeds = new Editor()
                    {
                        BackgroundColor = DataManager.Options.SearchBar,
                        TextColor = Color.Gray,
                        VerticalOptions = LayoutOptions.Start,
                        Keyboard = Keyboard.Create(KeyboardFlags.None),
                        Margin = new Thickness(0, 10, 0, 0),
                        HeightRequest = 150,
                        Text = ADDITIONAL_NOTES_GENERIC_TEXT
                    };
                    // Focusing the editor always hides the result list; the placeholder handling
                    // below runs only on the first focus, guarded by
                    // additionalNeedsEditorContainsStockText.
                    e_AdditionalNeeds.Focused += new EventHandler<FocusEventArgs>((object sender, FocusEventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                    {
                        lv_List.IsVisible = false;
                        if (additionalNeedsEditorContainsStockText)
                        {
                            // The text is compared before clearing, so a note already loaded by
                            // CallAdditionalNotesforUser is kept when the user first focuses the
                            // editor.
                            if (e_AdditionalNeeds.Text == ADDITIONAL_NOTES_GENERIC_TEXT)
                            {
                                e_AdditionalNeeds.Text = "";
                            }
                            e_AdditionalNeeds.TextColor = DataManager.Options.DarkText;
                            additionalNeedsEditorContainsStockText = false;
                        }
                    });
                    });
                    sl_Select.Children.Add(lbl_AdditionalNeeds);
                    sl_Select.Children.Add(e_AdditionalNeeds);

                    // Type 1 closes with the booking details taken from the parent page's event.
                    if (i_PendingType == 1)
                    {
                        sl_Select.Children.Add(new FontLabel(){ Text = "Booking Details:",Margin = new Thickness(5,10,0,5), TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily, FontSize = 18, HorizontalOptions = LayoutOptions.Start });

                        FormattedString fs_Name = new FormattedString();
                        fs_Name.Spans.Add(new Span { Text = "Name of "+ dataManager.Options.EventLabelText+" you would like to request: ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        fs_Name.Spans.Add(new Span { Text = ed_Parent.ev.CourseName, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Name, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});

                        FormattedString fs_Date = new FormattedString();
                        fs_Date.Spans.Add(new Span { Text = "Date of "+ dataManager.Options.EventLabelText +": ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        // A missing event date shows "Not set"; otherwise the date is written
                        // day/month/year.
                        fs_Date.Spans.Add(new Span { Text = ed_Parent.ev.EventDate != null ? ed_Parent.ev.EventDate.Value.ToString("dd/MM/yyyy") : "Not set", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Date, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});

                        // This local shadows the fs_Location field inside this block only.
                        FormattedString fs_Location = new FormattedString();
                        fs_Location.Spans.Add(new Span { Text = "Location of "+ dataManager.Options.EventLabelText + ": ", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold});
                        // The address starts with the venue name, and each non-blank address part
                        // is added on its own line; for example a venue with only a town set gives
                        // two lines.
                        string s_EventAddress = ed_Parent.ev.VenueName;
                        if (!string.IsNullOrWhiteSpace(ed_Parent.ev.Address1)) s_EventAddress += "\n" + ed_Parent.ev.Address1;
                        if (!string.IsNullOrWhiteSpace(ed_Parent.ev.Address2)) s_EventAddress += "\n" + ed_Parent.ev.Address2;
                        if (!string.IsNullOrWhiteSpace(ed_Parent.ev.Town)) s_EventAddress += "\n" + ed_Parent.ev.Town;
                        if (!string.IsNullOrWhiteSpace(ed_Parent.ev.County)) s_EventAddress += "\n" + ed_Parent.ev.County;
                        if (!string.IsNullOrWhiteSpace(ed_Parent.ev.Postcode)) s_EventAddress += "\n" + ed_Parent.ev.Postcode;
                        fs_Location.Spans.Add(new Span { Text = s_EventAddress, ForegroundColor = this.DataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamily});
                        sl_Select.Children.Add(new FontLabel() { Margin = new Thickness(5), FormattedText = fs_Location, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand});
                    }

                    // Type 2 preloads data for its local search and checks: the user's descendants
                    // into l_Users, then the event's existing bookings into l_ExistingBookings.
                    // The calls are nested, so bookings are requested only after descendants
                    // return, and both fields are assigned on the callback thread.
                    if (i_PendingType == 2)
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendants",
                            new List<Param>
                            {
                            new Param("MultiId", DataManager.MultiUser.MultiId),
                            new Param("MultiUserId",DataManager.MultiUser.MultiUserId)
                            },
                            ar =>
                            {
                                l_Users = DataManager.DataAccess.GetList<MultiUserSummary>(ar);

                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings",
                                new List<Param>
                                {
                                new Param("EventCourseId", ed_P.ev.EventCourseId)
                                },
                                ar2 =>
                                {
                                    l_ExistingBookings = DataManager.DataAccess.GetList<EventBooking>(ar2);
                                });
                            });
                    }
                }
                // Two equal Star columns put Submit on the left and Cancel on the right.
                Grid buttonGrid = new Grid() { HeightRequest = 40};
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                buttonGrid.Children.Add(btn_Submit);
                buttonGrid.Children.Add(btn_Cancel, 1, 0);
                // Both buttons are disabled first so a second tap cannot send a second request
                // while the first is in flight; the failure paths turn them back on.
                btn_Submit.Clicked += new EventHandler(((object sender, EventArgs e) =>
                {
                    btn_Submit.IsEnabled = false;
                    btn_Cancel.IsEnabled = false;
                    // Type 2 books the chosen staff member directly rather than sending a request
                    // for approval.
                    if (i_PendingType == 2)
                    {
                        // The capacity check runs only when MaxAttendees is set and positive.
                        // Example: MaxAttendees 10, TotalBookings 12, Cancelled 2 gives 10 >= 10,
                        // so the course counts as full.
                        if (ed_P.ev.MaxAttendees != null && ed_P.ev.MaxAttendees > 0)
                        {
                            if (((ed_P.ev.TotalBookings - ed_P.ev.Cancelled) >= ed_P.ev.MaxAttendees))
                            {
                                // After the alert only Cancel is re-enabled; Submit stays
                                // disabled.
                                DisplayAlert("Fully Booked", "This course is fully booked", "OK");
                                btn_Cancel.IsEnabled = true;
                                return;
                            }
                        }
                        if (l_ExistingBookings != null)
                        {
                            // A staff member who already has a booking row for this event cannot
                            // be booked again.
                            if (l_ExistingBookings.Count(c => c.MultiUserId == mus_StaffDescendant.MultiUserId) == 0)
                            {
                                // bookingStaff makes SubmitEventCompleted message and email the
                                // staff member instead of the picker's kvp_Manager.
                                bookingStaff = true;
                                if (mus_StaffDescendant != null)
                                {
                                    // currentNoteFor makes the notes written for this booking
                                    // carry the staff member's id as Amend_Id.
                                    this.currentNoteFor = mus_StaffDescendant;
                                    // The pending record is written as already approved, with the
                                    // signed-in user as manager and the approval time set to now,
                                    // before the confirmed booking is created.
                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateEventBookingPending",
                                        new List<Param>
                                        {
                                    new Param("Id",0),
                                    new Param("MultiUserId",mus_StaffDescendant.MultiUserId),
                                    new Param("EventCourseId",ed_Parent.ev.EventCourseId),
                                    new Param("ManagerMultiUserId",DataManager.MultiUser.MultiUserId),
                                    new Param("ManagerApprovedDate","datetime",DateTime.Now,"Input")
                                        },
                                        res =>
                                        {
                                            List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(res);
                                            // When the insert returns an id, a note is attached to
                                            // that pending record first; with no id the note is
                                            // skipped. Either way the confirmed booking is still
                                            // created.
                                            if (l_Id.Count > 0)
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    // A note is written only when the editor holds real
                                                    // text, not the placeholder, and a staff member is
                                                    // recorded.
                                                    if (!string.IsNullOrEmpty(e_AdditionalNeeds.Text) && currentNoteFor != null && e_AdditionalNeeds.Text != ADDITIONAL_NOTES_GENERIC_TEXT)
                                                    {
                                                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Notes",
                                                            new List<Param>
                                                            {
                                                                new Param("Table_Id",117),
                                                                new Param("Parent_Id",l_Id[0].Id),
                                                                new Param("Note",e_AdditionalNeeds.Text),
                                                                new Param("Amend_Id",currentNoteFor.MultiUserId),
                                                                new Param("Id",null)
                                                            },
                                                            ar =>
                                                            {
                                                                // The result is read and then the booking is
                                                                // created, so the note call finishes before the
                                                                // booking insert starts.
                                                                DataManager.DataAccess.GetObject<StringResult>(ar);
                                                                CreateEventBookingRow();
                                                            });
                                                    }
                                                    else
                                                    {
                                                        CreateEventBookingRow();
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                CreateEventBookingRow();
                                            }
                                        });
                                }
                            }
                            else
                            {
                                DisplayAlert("Double Booked", "This user has already been booked on this course", "OK");
                                btn_Cancel.IsEnabled = true;
                            }
                        }
                    }
                    else
                    {
                        // Types 0 and 1 create a pending request for the signed-in user awaiting
                        // approval. The manager is mus_StaffDescendant when one was found or
                        // tapped, otherwise the picker's kvp_Manager.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateEventBookingPending",
                        new List<Param>
                        {
                            new Param("Id",0),
                            new Param("MultiUserId",DataManager.MultiUser.MultiUserId),
                            new Param("EventCourseId",ed_Parent.ev.EventCourseId),
                            new Param("ManagerMultiUserId",mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key),
                        },
                        SubmitPendingEventCompleted);
                    }
                }));
                // Cancel only pops this page; nothing is written.
                btn_Cancel.Clicked += new EventHandler(((object sender, EventArgs e) =>
                {
                    Navigation.PopAsync();
                }));

                // The scrolling form takes the Star row and the buttons sit in a fixed 50 unit row
                // below it, so they stay visible while the form scrolls.
                g_Select = new Grid();
                g_Select.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g_Select.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
                ScrollView sv = new ScrollView() { Content = sl_Select };
                g_Select.Children.Add(sv);
                g_Select.Children.Add(buttonGrid, 0, 1);
                parentGrid.Children.Add(g_Select);
            }
            // lv_List exists only for types 1 and 2. For these the position-link lookup starts
            // here to pre-fill a manager; setting b_SearchQueryRunning makes SearchTimer drop any
            // search until RemoveLoader or DrawListViewUsers clears it.
            if (lv_List != null)
            {
                b_SearchQueryRunning = true;
                lv_List.Opacity = 0.5;
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>() {
                new Param("Object_Generic_Configuration_Table_Id", 43),
                new Param("Generic_Configuration_Key_Id", 797),
                new Param("Link_Generic_Configuration_Table_Id", 43)
                }, GetPositionLinks);
            }
            parentScrollView.Content = parentGrid;
            Content = parentScrollView;
            // Type 1 loads the signed-in user's summary to fill the department and site spans,
            // then loads any note from their pending bookings into the editor.
            if (i_PendingType == 1)
            {
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetMultiUsersSummary",
                new List<Param>
                {
                new Param("MultiId",DataManager.MultiUser.MultiId),
                new Param("Active",1),
                new Param("MultiUserId",DataManager.MultiUser.MultiUserId)
                }, resSummary =>
                {
                    List<MultiUserSummary> l_Summary = DataManager.DataAccess.GetList<MultiUserSummary>(resSummary);
                    if (l_Summary.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Only the first summary row is used, and a blank Division or SiteName
                            // is shown as "--".
                            fs_Department.Spans.Add(new Span { Text = !string.IsNullOrWhiteSpace(l_Summary[0].Division) ? l_Summary[0].Division : "--", ForegroundColor = this.DataManager.Options.DarkText ,FontFamily = DataManager.Options.TextFamily});
                            fs_Location.Spans.Add(new Span { Text = !string.IsNullOrWhiteSpace(l_Summary[0].SiteName) ? l_Summary[0].SiteName : "--", ForegroundColor = this.DataManager.Options.DarkText, FontFamily = DataManager.Options.TextFamily });
                            lbl_Location.FormattedText = fs_Location;
                            lbl_Department.FormattedText = fs_Department;
                        });
                        // This runs on the callback thread; the editor update inside it is queued
                        // onto the main thread.
                        CallAdditionalNotesforUser(DataManager.MultiUser.MultiUserId);
                    }
                });
            }
        }

        /// <summary>
        /// Inserts a confirmed booking for mus_StaffDescendant on the event, dated now and created
        /// by the signed-in user with attendance confirmed, and hands the result to
        /// SubmitEventCompleted. It is called only from the type 2 submit path, where
        /// mus_StaffDescendant has been checked for null.
        /// </summary>
        private void CreateEventBookingRow()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>(){
                new Param("EventBookingId", 0),
                new Param("EventCourseId", ed_Parent.ev.EventCourseId),
                new Param("MultiUserId", mus_StaffDescendant.MultiUserId),
                new Param("BookingDate", "datetime", DateTime.Now, "Input"),
                new Param("CreateId", DataManager.MultiUser.MultiUserId),
                new Param("CreateDate", "datetime", DateTime.Now, "Input"),
                new Param("AttendanceConfirmed", 1),
                new Param("ExternalReference", null),
                new Param("NotAttendingReason", null)
                }, SubmitEventCompleted);
        }

        /// <summary>
        /// Starts at 3 and is replaced only when Get_Generic_Int returns exactly one row; both
        /// manager searches pass it as DescendantsLevels.
        /// </summary>
        int i_LineManagerHierarchyLevels = 3;
        /// <summary>
        /// Filled by the type 2 preload and read only by the double-booking check on submit.
        /// </summary>
        List<EventBooking> l_ExistingBookings = new List<EventBooking>();
        /// <summary>
        /// Position links that apply to the signed-in user; their Link_Id values are the positions
        /// GetPrePopulateManagerLinks looks for among the returned managers.
        /// </summary>
        List<GenericLink> l_PreApprovalPositions = new List<GenericLink>();
        /// <summary>
        /// Callback for Get_Generic_Link. It narrows the links to those for the user's position
        /// and, when any remain, chains the hierarchy-level lookup and the manager search that end
        /// in GetPrePopulateManagerLinks; every other path ends by calling RemoveLoader.
        /// </summary>
        void GetPositionLinks(IAsyncResult result)
        {
            List<GenericLink> l_Links = DataManager.DataAccess.GetList<GenericLink>(result);
            List<GenericLink> l_Poscrossovers = new List<GenericLink>();
            // A user with no PositionId skips the lookup entirely and just has the loader removed.
            if (DataManager.MultiUser.PositionId != null)
            {
                // When the user has configuration entries for key 797, only links whose Id, as
                // text, equals one of those entry values are kept; for example a Value of "12"
                // keeps the link with Id 12. Without such entries every link is kept.
                if (DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 797))
                {
                    foreach (Generic_Configuration gc in DataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 797))
                    {
                        l_Poscrossovers.AddRange(l_Links.Where(f => f.Id.ToString() == gc.Value));
                    }
                }
                else
                {
                    l_Poscrossovers = l_Links.ToList();
                }
                // Links for the user's own position are preferred; when there are none, links
                // whose Object_Id is -1 are used instead.
                l_PreApprovalPositions = l_Poscrossovers.Where(w => w.Object_Id == DataManager.MultiUser.PositionId).ToList();
                if (l_PreApprovalPositions.Count == 0)
                {
                    l_PreApprovalPositions = l_Poscrossovers.Where(w => w.Object_Id == -1).ToList();
                }
                // With applicable links, the hierarchy-level setting is read and the manager
                // search started. The return skips RemoveLoader here because
                // GetPrePopulateManagerLinks removes the loader itself.
                if (l_PreApprovalPositions.Count > 0)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Int", new List<Param>()
                    {
                        new Param("Id", "BigInt", null, "Input"),
                        new Param("Parent_IdList", "IdList", new long[]{ DataManager.MultiUser.MultiId }, "Input"),
                        new Param("Generic_Configuration_Table_Id", 1),
                        new Param("Generic_Configuration_key_Id", 1400)
                    },
                    ar =>
                    {
                        if (ar != null)
                        {
                            List<Generic_Int> largenericint = DataManager.DataAccess.GetList<Generic_Int>(ar);
                            if (largenericint.Count == 1)
                            {
                                // The override applies only when exactly one row comes back;
                                // otherwise the default or earlier value stays.
                                i_LineManagerHierarchyLevels = (int)largenericint[0].Value;
                            }
                            // An empty search term with the signed-in user, DescendantsMode 3 and
                            // the level count returns the candidate managers in one call, with no
                            // text filter.
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Search_MultiUsers_Summary",
                                new List<Param>
                                {
                                    new Param("SearchTerm",""),
                                    new Param("ActiveOnly",1),
                                    new Param("MultiId",DataManager.MultiUser.MultiId),
                                    new Param("HasDescendants",1),
                                    new Param("DescendantsMode",3),
                                    new Param("MultiUserId",DataManager.MultiUser.MultiUserId),
                                    new Param("DescendantsLevels",i_LineManagerHierarchyLevels)
                                },
                                GetPrePopulateManagerLinks);
                        }
                    });
                    return;
                }
                RemoveLoader();
                return;
            }
            RemoveLoader();
        }

        /// <summary>
        /// Queued onto the main thread because it is called from server callbacks. It clears the
        /// busy flag so searches can run again and hides the spinner.
        /// </summary>
        void RemoveLoader()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                b_SearchQueryRunning = false;
                lv_List.Opacity = 0.5;
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }
        /// <summary>
        /// The chosen person: the manager in types 0 and 1, the staff member in type 2. It is set
        /// by a list tap, by GetPrePopulateManagerLinks, or by its fallback lookup, and read by
        /// every submit path.
        /// </summary>
        MultiUserSummary mus_StaffDescendant;
        /// <summary>
        /// Set only on the type 2 submit path; notes are written against this person's id.
        /// </summary>
        MultiUserSummary currentNoteFor;
        bool b_PendingMulti;
        Grid g_Select;
        StackLayout sl_Select;
        /// <summary>
        /// Pairs of user id and display name in the same order as the picker items after the
        /// placeholder.
        /// </summary>
        List<KeyValuePair<int, string>> l_ManagerIds = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// The last text SearchTimer saw and when it changed; together they form the quiet window
        /// the timer waits for.
        /// </summary>
        string s_SearchTerm = "";
        DateTime dt_SearchTime = DateTime.Now;
        /// <summary>
        /// 0, 1 or 2 as passed to the constructor; the layout, search and submit all branch on it.
        /// </summary>
        int i_PendingType = 0;
        /// <summary>
        /// Callback for the manager search. It keeps the managers whose position matches a link for
        /// later type 1 searches, picks one to pre-fill, and updates the labels on the main thread.
        /// When the search returns nothing, a fallback may load one fixed user as the manager.
        /// </summary>
        void GetPrePopulateManagerLinks(IAsyncResult result)
        {
            List<MultiUserSummary> l_Managers = DataManager.DataAccess.GetList<MultiUserSummary>(result);
            if (l_Managers != null && l_Managers.Count > 0)
            {
                // l_SearchUsersPrePopulate holds only managers in a linked position; when it is
                // non-empty, type 1 searches filter this list instead of calling the server.
                List<int> l_PosIds = l_PreApprovalPositions.Select(s => s.Link_Id).ToList();
                l_SearchUsersPrePopulate = l_Managers.Where(f => l_PosIds.Contains(f.PositionId)).ToList();
                // The order of the link ids sets priority: the first id held by any manager wins,
                // and within that id the first manager in the returned order. Example: link ids
                // [5, 8] with managers holding positions 8 and 5 picks the one in position 5.
                for (var i = 0; i < l_PosIds.Count; i++)
                {
                    mus_StaffDescendant = l_Managers.FirstOrDefault(f => f.PositionId == l_PosIds[i]);
                    if (mus_StaffDescendant != null)
                    {
                        break;
                    }
                }
                if (mus_StaffDescendant != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Everything after the colon and the following character is cut, so
                        // repeated selections replace the name instead of appending. Example: "*
                        // Line Manager: " has its colon at index 14, so Substring(0, 16) keeps the
                        // whole prefix.
                        lbl_LineManagerName.Text = lbl_LineManagerName.Text.Substring(0, lbl_LineManagerName.Text.IndexOf(":") + 2);
                        lbl_LineManagerName.Text += mus_StaffDescendant.Firstname + " " + mus_StaffDescendant.Surname;
                        if (i_PendingType == 1)
                        {
                            // The role is appended without cutting here; a later tap cuts it back
                            // at the colon before appending again.
                            lbl_LineManagerRole.Text += !string.IsNullOrWhiteSpace(mus_StaffDescendant.Position) ? mus_StaffDescendant.Position : "N/A";
                        }
                        // Long names get a smaller font: 9 + 10 letters = 19, which is over 18, so
                        // the size becomes 16.
                        if (mus_StaffDescendant.Firstname.Length + mus_StaffDescendant.Surname.Length > 18)
                        {
                            lbl_LineManagerName.FontSize = 16;
                        }
                        else
                        {
                            lbl_LineManagerName.FontSize = 18;
                        }
                        RemoveLoader();
                        btn_Submit.IsEnabled = true;
                    });
                }
                else
                {
                    RemoveLoader();
                }
            }
            else
            {
                // Reached when the search returned no managers.
                if (mus_StaffDescendant == null)
                {
                    // The fallback runs only for two specific course name ids and one specific
                    // MultiId; it loads one fixed user and uses them as the manager.
                    if (ed_Parent.ev.EventCourseNamesId == 9709 || ed_Parent.ev.EventCourseNamesId == 9710)
                    {
                        if (DataManager.MultiUser.MultiId == 96528)
                        {
                            List<MultiUserSummary> l_mus = new List<MultiUserSummary>();
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MultiUser", new List<Param>() {
                            new Param("Id", 1313519)
                        }, ar =>
                    {
                        l_mus = DataManager.DataAccess.GetList<MultiUserSummary>(ar);
                        mus_StaffDescendant = l_mus.FirstOrDefault();
                        if (mus_StaffDescendant != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_LineManagerName.Text = lbl_LineManagerName.Text.Substring(0, lbl_LineManagerName.Text.IndexOf(":") + 2);
                            lbl_LineManagerName.Text += mus_StaffDescendant.Firstname + " " + mus_StaffDescendant.Surname;
                            if (i_PendingType == 1)
                            {
                                lbl_LineManagerRole.Text += !string.IsNullOrWhiteSpace(mus_StaffDescendant.Position) ? mus_StaffDescendant.Position : "N/A";
                            }
                            if (mus_StaffDescendant.Firstname.Length + mus_StaffDescendant.Surname.Length > 18)
                            {
                                lbl_LineManagerName.FontSize = 16;
                            }
                            else
                            {
                                lbl_LineManagerName.FontSize = 18;
                            }
                            // The fixed user is added to the pre-fill list so type 1 searches can
                            // find them.
                            l_SearchUsersPrePopulate.Add(mus_StaffDescendant);
                            RemoveLoader();
                            btn_Submit.IsEnabled = true;
                        });
                        }
                    });
                            // The return leaves RemoveLoader to the callback, which calls it once
                            // a user comes back.
                            return;
                        }
                    }
                }
                RemoveLoader();
            }
        }
        /// <summary>
        /// Type 2 fills this from GetDescendants and searches it locally; in type 1
        /// DrawListViewUsers replaces its contents with each set of results shown.
        /// </summary>
        List<MultiUserSummary> l_Users = new List<MultiUserSummary>();
        /// <summary>
        /// Working list for the local search, rebuilt on each run and checked to skip duplicate
        /// user ids.
        /// </summary>
        List<MultiUserSummary> l_DrawUsers = new List<MultiUserSummary>();
        /// <summary>
        /// Repeating timer callback started from the search box. Returning true keeps ticking every
        /// 0.1 seconds; it runs the search and returns false once the text has been unchanged for
        /// more than 0.5 seconds.
        /// </summary>
        bool SearchTimer()
        {
            // Any change since the last tick restarts the quiet window. Example: typing a letter
            // every 0.2 seconds keeps resetting it, so the search runs on roughly the sixth tick
            // after the last keystroke.
            if (e_Search.Text != s_SearchTerm)
            {
                s_SearchTerm = e_Search.Text;
                dt_SearchTime = DateTime.Now;
                return true;
            }
            else if ((DateTime.Now - dt_SearchTime).TotalSeconds > 0.5)
            {
                // An empty box clears the results instead of searching.
                if (s_SearchTerm == "")
                {
                    l_DrawUsers.Clear();
                    lv_List.ItemsSource = null;
                }
                else
                {
                    // While another query or the initial lookup is running no search is made, yet
                    // the timer still stops below, so a further keystroke is needed to search
                    // again.
                    if (!b_SearchQueryRunning)
                    {
                        b_SearchQueryRunning = true;
                        lv_List.Opacity = 0.5;
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        // Type 1 searches only with three or more characters.
                        if (this.i_PendingType == 1 && s_SearchTerm.Length > 2)
                        {
                            if (l_SearchUsersPrePopulate.Count > 0)
                            {
                                // Both sides are lower-cased with spaces removed. Example: the
                                // term "a b" becomes "ab" and matches the full name "Ab Cd",
                                // compared as "abcd".
                                DrawListViewUsers(l_SearchUsersPrePopulate.Where(w => w.FullName.Replace(" ", "").ToLower().Contains(s_SearchTerm.ToLower().Replace(" ", ""))).ToList());
                            }
                            else
                            {
                                // With nothing pre-filled the server is searched. The parent
                                // page's two flags decide whether HasDescendants is 0 or 1 and
                                // whether the user id and DescendantsMode are sent or left null.
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Search_MultiUsers_Summary",
                                new List<Param>
                                {
                                    new Param("SearchTerm",e_Search.Text),
                                    new Param("ActiveOnly",1),
                                    new Param("MultiId",DataManager.MultiUser.MultiId),
                                    new Param("HasDescendants",ed_Parent.p_parentpage.b_PendingMultiBookingForm ? 0 : 1),
                                    new Param("MultiUserId",ed_Parent.p_parentpage.b_PendingMultiAscendantSelect ? DataManager.MultiUser.MultiUserId : (int?)null),
                                    new Param("DescendantsMode",ed_Parent.p_parentpage.b_PendingMultiAscendantSelect ? 3 : (int?)null),
                                    new Param("DescendantsLevels",i_LineManagerHierarchyLevels)
                                },
                                SearchMultiUsersCompleted);
                            }
                        }
                        else
                        {
                            // Local search over l_Users, reached by type 2 and by type 1 with
                            // fewer than three characters; in type 1 that always clears the list.
                            l_DrawUsers.Clear();
                            if (s_SearchTerm.Length > 2)
                            {
                                // The signed-in user is left out, first and last names are matched
                                // separately without removing spaces, and the results are ordered
                                // by surname then first name.
                                foreach (MultiUserSummary mus in l_Users.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId
                                    && (w.Firstname.ToLower().Contains(s_SearchTerm.ToLower())
                                    || w.Surname.ToLower().Contains(s_SearchTerm.ToLower()))).OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                                {
                                    Color bg = Color.White;
                                    ListViewUser lvr = new ListViewUser()
                                    {
                                        MultiUserId = mus.MultiUserId,
                                        MultiId = mus.MultiId,
                                        Title = mus.Title,
                                        Firstname = mus.Firstname,
                                        Surname = mus.Surname,
                                        PositionId = mus.PositionId,
                                        Position = mus.Position,
                                        SiteId = mus.SiteId,
                                        SiteName = mus.SiteName,
                                        TextColour = DataManager.Options.DarkText,
                                        BackgroundColour = bg
                                    };
                                    // Users already in the list are skipped, so the same
                                    // MultiUserId is never shown twice.
                                    if (l_DrawUsers.Count(c => c.MultiUserId == mus.MultiUserId) == 0)
                                    {
                                        l_DrawUsers.Add(lvr);
                                    }
                                }
                                // Rows with an empty first name are filtered out of the display.
                                lv_List.ItemsSource = l_DrawUsers.Where(w => w.Firstname != "");
                                lv_List.IsVisible = true;
                            }
                            else
                            {
                                lv_List.ItemsSource = null;
                            }
                            // No server call is made on this path, so the busy state ends at once.
                            b_SearchQueryRunning = false;
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                        }
                    }
                }
                // Clearing the flag lets the next keystroke start a new timer.
                b_SearchTimerRunning = false;
                return false;
            }
            else
            {
                // Still inside the quiet window, so the timer keeps ticking.
                return true;
            }
        }
        /// <summary>
        /// Server search callback; the results go straight to the drawing step.
        /// </summary>
        private void SearchMultiUsersCompleted(IAsyncResult result)
        {
            List<MultiUserSummary> l = DataManager.DataAccess.GetList<MultiUserSummary>(result);
            DrawListViewUsers(l);
        }

        /// <summary>
        /// Queued onto the main thread. It replaces l_Users with the given users, leaving out the
        /// signed-in user and ordering by surname then first name, shows the list and clears the
        /// busy state. Unlike the local search it does not skip duplicate ids, and on null it
        /// leaves ItemsSource as it was.
        /// </summary>
        private void DrawListViewUsers(List<MultiUserSummary> l)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                l_Users.Clear();
                if (l != null)
                {
                    foreach (MultiUserSummary mus in l.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId).OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                    {
                        ListViewUser lvr = new ListViewUser()
                        {
                            MultiUserId = mus.MultiUserId,
                            MultiId = mus.MultiId,
                            Title = mus.Title,
                            Firstname = mus.Firstname,
                            Surname = mus.Surname,
                            PositionId = mus.PositionId,
                            Position = mus.Position,
                            SiteId = mus.SiteId,
                            SiteName = mus.SiteName,
                            TextColour = DataManager.Options.DarkText,
                            SubjectTextColour = DataManager.Options.DarkText,
                            BackgroundColour = Color.White
                        };
                        l_Users.Add(lvr);
                    }
                    lv_List.ItemsSource = l_Users.Where(w => w.Firstname != "");
                }
                lv_List.IsVisible = true;
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                b_SearchQueryRunning = false;
            });
        }

        /// <summary>
        /// Callback for a type 0 or type 1 pending request. On success it saves the note, messages
        /// and emails the manager, then resets navigation; when no id comes back it re-enables both
        /// buttons and shows an error.
        /// </summary>
        private void SubmitPendingEventCompleted(IAsyncResult result)
        {
            List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(result);
            if (l_Id.Count > 0)
            {
                // The note is attached to the pending record with the signed-in user as Amend_Id,
                // and its result is not waited for.
                if (e_AdditionalNeeds != null && !string.IsNullOrEmpty(e_AdditionalNeeds.Text) && e_AdditionalNeeds.Text != ADDITIONAL_NOTES_GENERIC_TEXT)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Notes",
                        new List<Param>
                        {
                            new Param("Table_Id",117),
                            new Param("Parent_Id",l_Id[0].Id),
                            new Param("Note",e_AdditionalNeeds.Text),
                            new Param("Amend_Id",DataManager.MultiUser.MultiUserId),
                            new Param("Id",null)
                        },
                        ar => { });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Example: a course with EventCourseId 42 gives the subject "<course name>
                    // (ID:42)".
                    string subject = ed_Parent.ev.CourseName.ConvertUnicode() + " (ID:" + ed_Parent.ev.EventCourseId + ")";
                    // The date is written as day, month name and year, then start and end times
                    // are added when present; for example a 09:30 start and 11:00 end give "<date>
                    // at 09:30 - 11:00". With no date the text is "(Date to be Set)" and no times
                    // are added.
                    string eventTime = ed_Parent.ev.EventDate != null ? ed_Parent.ev.EventDate.Value.ToString("d MMMM yyyy") : "(Date to be Set)";
                    if (eventTime != "(Date to be Set)")
                    {
                        if (ed_Parent.ev.EventDate.HasValue) eventTime += " at " + ed_Parent.ev.EventDate.Value.ToString("HH:mm");
                        if (ed_Parent.ev.EventEndDate.HasValue) eventTime += " - " + ed_Parent.ev.EventEndDate.Value.ToString("HH:mm");
                    }
                    // Plain-text body; argument {8} is the additional-needs sentence, or empty
                    // when the editor holds nothing or the placeholder.
                    string body = string.Format(@"{0} {1} has requested to go on the following {2}...
                    
                    {3} (EventId: {4}
                    at {5}
                    on {6}
                    with {7}.
                    {8}

                    This is now available for you to approve/decline.
                    ", DataManager.MultiUser.Firstname, DataManager.MultiUser.Surname, DataManager.Options.EventLabelText, ed_Parent.ev.CourseName.ConvertUnicode(), ed_Parent.ev.EventCourseId, ed_Parent.ev.VenueName, eventTime, ed_Parent.ev.Organiser,
                        e_AdditionalNeeds != null && !string.IsNullOrWhiteSpace(e_AdditionalNeeds.Text) && e_AdditionalNeeds.Text != ADDITIONAL_NOTES_GENERIC_TEXT ? "They've specified the following additional needs: " + e_AdditionalNeeds.Text : ""
                    );
                    // The in-app message goes to the same manager chosen when the request was
                    // submitted.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SendMessage",
                        new List<Param>
                        {
                            new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("ToMultiUserId", mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key),
                            new Param("Title", subject),
                            new Param("Body", body),
                            new Param("MessageLink", "")
                        },
                        ar2 =>
                        {
                            // The email is sent only when that manager appears in the event's site
                            // list, checked first, or head-office list and has an email address; a
                            // manager found only through search gets the message but no email.
                            int i_ToManagerId = mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key;
                            MultiUser emailTo = ed_Parent.l_SiteManagers.FirstOrDefault(f => f.MultiUserId == i_ToManagerId);
                            if (emailTo == null) emailTo = ed_Parent.l_HOManagers.FirstOrDefault(f => f.MultiUserId == i_ToManagerId);
                            if (emailTo != null && !string.IsNullOrWhiteSpace(emailTo.Email))
                            {
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Send_Mail",
                                new List<Param>
                                {
                                        new Param("Profile_Id", 1),
                                        new Param("To_Addresses", emailTo.Email),
                                        new Param("Subject", subject),
                                        new Param("Body", body),
                                        new Param("Create_Id", DataManager.MultiUser.MultiUserId),
                                        new Param("Is_Body_Html", false),
                                },
                                ar =>
                                {
                                    StringResult r = DataManager.DataAccess.GetObject<StringResult>(ar);
                                });
                            }

                            // The alert and the navigation reset run after the message call
                            // returns, but without waiting for the email.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Request sent", "Your request has gone to your line manager", "OK");
                                var pages = Application.Current.MainPage.Navigation.NavigationStack.ToList();
                                // Every event-related page except the top one is removed before a
                                // new Events page is pushed. Example: [A, Events, EventDetails,
                                // GenericPopUp] becomes [A, GenericPopUp] and then [A,
                                // GenericPopUp, Events].
                                foreach (var page in pages)
                                {
                                    if (page is Events || page is EventDetails || page is EventRegister || page is DocumentsList || page is EventCancel || page is EventTrainerDates || page is GenericPopUp)
                                    {
                                        if (page != pages.Last())
                                        {
                                            Application.Current.MainPage.Navigation.RemovePage(page);
                                        }
                                    }
                                }
                                await Application.Current.MainPage.Navigation.PushAsync(new Events(DataManager));
                            });
                        });
                });
            }
            else
            {
                // With no id returned, both buttons are re-enabled so the user can retry.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Submit.IsEnabled = true;
                    btn_Cancel.IsEnabled = true;
                    DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
                });
            }
        }
        /// <summary>
        /// Returns false without sending when the address is blank. Otherwise it queues Send_Mail
        /// and returns true at once, without waiting for the send result.
        /// </summary>
        bool SendEmail(string emailAddress, string subject, string body)
        {
            if (string.IsNullOrWhiteSpace(emailAddress)) return false;
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Send_Mail",
            new List<Param>
            {
                new Param("Profile_Id", 1),
                new Param("To_Addresses", emailAddress),
                new Param("Subject", subject),
                new Param("Body", body),
                new Param("Create_Id", DataManager.MultiUser.MultiUserId),
                new Param("Is_Body_Html", false),
            },
            ar =>
            {
                StringResult r = DataManager.DataAccess.GetObject<StringResult>(ar);
            });
            return true;
        }
        /// <summary>
        /// Callback for the type 2 confirmed booking. On success it saves the note, messages the
        /// staff member, emails them, and resets navigation; when no row comes back it re-enables
        /// both buttons and shows an error.
        /// </summary>
        private void SubmitEventCompleted(IAsyncResult result)
        {
            List<CreateEventBookingResult> l = DataManager.DataAccess.GetList<CreateEventBookingResult>(result);
            if (l != null && l.Count > 0)
            {
                // The note goes on the new booking row and carries the staff member's id from
                // currentNoteFor.
                if (!string.IsNullOrEmpty(e_AdditionalNeeds.Text) && currentNoteFor != null && e_AdditionalNeeds.Text != ADDITIONAL_NOTES_GENERIC_TEXT)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Notes",
                        new List<Param>
                        {
                            new Param("Table_Id",25),
                            new Param("Parent_Id",l[0].EventBookingId),
                            new Param("Note",e_AdditionalNeeds.Text),
                            new Param("Amend_Id",currentNoteFor.MultiUserId),
                            new Param("Id",null)
                        },
                        ar => { });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only the times go into this value; the date is formatted separately as
                    // argument {6}. Example: a 09:30 start and 11:00 end give "09:30 - 11:00";
                    // with neither set it stays empty.
                    string eventTime = ed_Parent.ev.EventDate != null ? ed_Parent.ev.EventDate.Value.ToString("HH:mm") : "";
                    eventTime += ed_Parent.ev.EventEndDate != null ? " - " + ed_Parent.ev.EventEndDate.Value.ToString("HH:mm") : "";
                    string trainerStatement = !string.IsNullOrWhiteSpace(ed_Parent.ev.Trainer) ? "<br/>Your Trainer will be " + ed_Parent.ev.Trainer : "";
                    string subject = DataManager.Options.EventLabelText+ " Booking - " + ed_Parent.ev.CourseName.ConvertUnicode();
                    // The body uses <br/> tags, and argument {8} is the additional-needs line, {9}
                    // the organiser and {10} the trainer sentence or an empty string.
                    string body = string.Format(@"{0} {1} has approved you to go on the following {2}...<br/>
                    
                        {3} (EventId: {4})
                        at {5}
                        on {6}
                        at {7}
                        {8}
                        <br/>Organiser: {9}
                        {10}",
                           DataManager.MultiUser.Firstname, DataManager.MultiUser.Surname, DataManager.Options.EventLabelText, ed_Parent.ev.CourseName.ConvertUnicode(), ed_Parent.ev.EventCourseId, ed_Parent.ev.VenueName, ed_Parent.ev.EventDate != null ? ed_Parent.ev.EventDate.Value.ToString("d MMMM yyyy") : "(Date to be Set)", eventTime,
                           !string.IsNullOrWhiteSpace(e_AdditionalNeeds.Text) && e_AdditionalNeeds.Text != ADDITIONAL_NOTES_GENERIC_TEXT ? "<br/>Additional needs: " + e_AdditionalNeeds.Text : "",
                           ed_Parent.ev.Organiser, trainerStatement);
                    // The recipient is the staff member when bookingStaff is set, otherwise the
                    // picker's kvp_Manager.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SendMessage",
                        new List<Param>
                        {
                            new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("ToMultiUserId", bookingStaff ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key),
                            new Param("Title", subject),
                            new Param("Body", body),
                            new Param("MessageLink", "")
                        },
                        ar2 =>
                        {
                            if (bookingStaff)
                            {
                                // The staff member's email comes from a fresh Get_MultiUser
                                // lookup; any exception from an empty result or the send is
                                // swallowed, so the user never sees an email failure.
                                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUser",
                                    new List<Param> {
                                        new Param("Id",mus_StaffDescendant.MultiUserId)
                                    },
                                        multiUser =>
                                        {
                                            try
                                            {
                                                MultiUser emailTo = this.DataManager.DataAccess.GetList<MultiUser>(multiUser).First();
                                                this.SendEmail(emailTo.Email, subject, body);
                                            }
                                            catch
                                            {

                                            }
                                        });
                            }
                            else
                            {
                                // The manager's email is looked up in the site list first, then in
                                // the head-office list.
                                MultiUser emailTo = ed_Parent.l_SiteManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key);
                                if (emailTo == null) emailTo = ed_Parent.l_HOManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key);
                                this.SendEmail(emailTo.Email, subject, body);
                            }
                        });
                    // This is queued right after SendMessage is issued, so the alert and
                    // navigation reset do not wait for the message or the email.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Request sent", "This booking has been made, and the staff member has been notified", "OK");
                        var pages = Application.Current.MainPage.Navigation.NavigationStack.ToList();
                        foreach (var page in pages)
                        {
                            if (page is Events || page is EventDetails || page is EventRegister || page is DocumentsList || page is EventCancel || page is EventTrainerDates || page is GenericPopUp)
                            {
                                if (page != pages.Last())
                                {
                                    Application.Current.MainPage.Navigation.RemovePage(page);
                                }
                            }
                        }
                        await Application.Current.MainPage.Navigation.PushAsync(new Events(DataManager));
                    });
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Submit.IsEnabled = true;
                    btn_Cancel.IsEnabled = true;
                    DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
                });
            }
        }
        /// <summary>
        /// Maps the chosen picker text back to l_ManagerIds. The placeholder has no entry, so the
        /// default pair with a null Value comes back and Submit is disabled; with two identical
        /// names the first id wins.
        /// </summary>
        void P_LineManager_SelectedIndexChanged(object sender, EventArgs e)
        {
            string s_Manager = p_LineManager.Items[p_LineManager.SelectedIndex];
            kvp_Manager = l_ManagerIds.FirstOrDefault(f => f.Value == s_Manager);
            if (kvp_Manager.Value != null)
            {
                btn_Submit.IsEnabled = true;
            }
            else
            {
                btn_Submit.IsEnabled = false;
            }
        }
        /// <summary>
        /// Handles a tap on a search result: records the person, shows their name and, in type 1,
        /// their role, enables Submit, and always hides the list afterwards.
        /// </summary>
        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The rows are ListViewUser objects, which are stored in MultiUserSummary lists, so
            // this test passes for them.
            if (e.Item is MultiUserSummary)
            {
                mus_StaffDescendant = e.Item as MultiUserSummary;
                // Cutting back at the colon lets a new tap replace the earlier name, as with "*
                // Staff Member: ", whose colon at index 14 keeps all 16 characters.
                lbl_LineManagerName.Text = lbl_LineManagerName.Text.Substring(0, lbl_LineManagerName.Text.IndexOf(":") + 2);
                lbl_LineManagerName.Text += mus_StaffDescendant.Firstname + " " + mus_StaffDescendant.Surname;
                if (i_PendingType == 1)
                {
                    // "Line Manager Role: " is cut back the same way: the colon at index 17 plus 2
                    // keeps all 19 characters before the new position, or "N/A", is added.
                    lbl_LineManagerRole.Text = lbl_LineManagerRole.Text.Substring(0, lbl_LineManagerRole.Text.IndexOf(":") + 2);
                    lbl_LineManagerRole.Text += !string.IsNullOrWhiteSpace(mus_StaffDescendant.Position) ? mus_StaffDescendant.Position : "N/A";
                }
                if (mus_StaffDescendant.Firstname.Length + mus_StaffDescendant.Surname.Length > 18)
                {
                    lbl_LineManagerName.FontSize = 16;
                }
                else
                {
                    lbl_LineManagerName.FontSize = 18;
                }
                btn_Submit.IsEnabled = true;
                // In type 2, picking a staff member loads that person's pending-booking note into
                // the editor.
                if (i_PendingType == 2)
                {
                    CallAdditionalNotesforUser(mus_StaffDescendant.MultiUserId);
                }
            }
            else
            {
                btn_Submit.IsEnabled = false;
            }
            lv_List.IsVisible = false;
        }
        /// <summary>
        /// Kept as fields because the GetMultiUsersSummary callback appends spans to them after the
        /// constructor has built the labels.
        /// </summary>
        FontLabel lbl_Location, lbl_Department;
        FormattedString fs_Department = new FormattedString();
        FormattedString fs_Location = new FormattedString();
        List<MultiUserSummary> l_SearchUsersPrePopulate = new List<MultiUserSummary>();
        /// <summary>
        /// Set only on the type 2 submit path and read by SubmitEventCompleted to choose the
        /// recipient.
        /// </summary>
        bool bookingStaff = false;

        /// <summary>
        /// Looks up the pending bookings for one user, then the notes attached to those bookings,
        /// and puts the last note returned into the editor. With no notes the editor is left
        /// unchanged, and additionalNeedsEditorContainsStockText is not touched, so the focus
        /// handler keeps the loaded note.
        /// </summary>
        void CallAdditionalNotesforUser(int MuId)
        {
            List<int> i = new List<int>();
            i.Add(MuId);
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_EventBookingPending",
                new List<Param> {
                    new Param("MultiUserIds","idlist",i.Select(s => (Object)s).ToArray(),"Input")
                },
                resPendingBookings =>
                {
                    List<EventPendingBooking> l_epb = DataManager.DataAccess.GetList<EventPendingBooking>(resPendingBookings);
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Notes",
                        new List<Param>
                        {
                            new Param("Id",null),
                            new Param("Generic_Configuration_Table_Id",117),
                            new Param("Parent_Id_List","idlist",l_epb.Select(s => (object)s.Id).ToArray(),"Input")
                        }, resNotes =>
                        {
                            {
                                List<GenericNotes> l_Notes = DataManager.DataAccess.GetList<GenericNotes>(resNotes);
                                if (l_Notes.Count > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        this.e_AdditionalNeeds.Text = l_Notes.LastOrDefault().Note;
                                    });
                                }
                            }
                        });
                });
        }
        /// <summary>
        /// Stays true until the editor is first focused; the focus handler uses it to clear the
        /// placeholder text only once.
        /// </summary>
        bool additionalNeedsEditorContainsStockText = true;
    }
}

/*
 * Shows the user's coffee chats in four tabs (all, requested, my coffee chats, archived), loads
 * each tab's list from the API page by page, and offers a status filter, a create button and a
 * tap-through to a chat's detail page. Each tab has its own cached list of CoffeeChatDisplay
 * items. A null cache means the list is stale, so SwitchTab fetches it again through
 * GetCoffeeChatsAsync; otherwise SwitchTab rebinds the cached list. l_CurrentList always points at
 * the list the status picker filters. Display items keep a reference back to the page so their
 * archive and complete commands can call the API, edit the caches and redraw the current tab.
 */
using Bravatec.Core.Models.Api;
using Bravatec.Core.Models.Api.CoffeeChat;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Classes;
using Bravatec.Xamarin.Shell.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built entirely in code in the constructor; every API-dependent action first awaits
    /// CheckIsApiEnabled and shows the same generic alert when it returns false.
    /// </summary>
    public class CoffeeChat : MenuContainerPage
    {
        enum SelectionType
        {
            Select,
            Open
        }

        /// <summary>
        /// Declaration order matters: All is the default value, so CurrentTab starts on the All tab
        /// before any switch happens.
        /// </summary>
        enum Tab
        {
            All,
            Requester,
            Recipient,
            Archived
        }

        SelectionType CurrentSelectionType = SelectionType.Open;

        /// <summary>
        /// Updated only at the end of SwitchTab, after the API check passes; the archive command
        /// and RefreshList read it to redraw the tab the user is on.
        /// </summary>
        Tab CurrentTab;

        ListView ChatsContainer;

        Label l_RequestedTab, l_RecipientTab, l_AllTab, l_ArchiveTab, l_NoCount;
        Grid main, g_RequestedTab, g_RecipientTab, g_AllTab, g_NewButton, g_ArchiveTab, g_MultiSelectActions;
        ActivityIndicator CoffeeChatsLoading;

        PickerExtended pe_Filter;

        /// <summary>
        /// Per-tab caches. Setting one to null marks it stale, so the next SwitchTab to that tab
        /// refetches it instead of rebinding it; the initial empty lists count as loaded.
        /// </summary>
        List<CoffeeChatDisplay> RequestedCoffeeChats = new List<CoffeeChatDisplay>();
        List<CoffeeChatDisplay> RecipientCoffeeChats = new List<CoffeeChatDisplay>();
        List<CoffeeChatDisplay> AllCoffeeChats = new List<CoffeeChatDisplay>();
        List<CoffeeChatDisplay> ArchivedCoffeeChats = new List<CoffeeChatDisplay>();

        /// <summary>
        /// Holds the same list object as whichever cache was bound last, so the status filter works
        /// on the current tab's full list rather than on what is currently shown.
        /// </summary>
        List<CoffeeChatDisplay> l_CurrentList = new List<CoffeeChatDisplay>();

        /// <summary>
        /// Filled and emptied by each item's SelectChat command through ItemCheckBoxChanged.
        /// </summary>
        List<CoffeeChatDisplay> SelectedCoffeeChats = new List<CoffeeChatDisplay>();

        /// <summary>
        /// Colour of the active tab label and of the "No Chats" label; inactive tab labels use
        /// TabColour, which comes from the DataManager options.
        /// </summary>
        readonly Color SelectedTabColour = Color.FromHex("152835");
        Color TabColour;

        /// <summary>
        /// Read once in the constructor. Widths under 325 count as small and shrink tab label text
        /// by one point, e.g. PrimaryTextSize 14 gives 13 on a 320-wide screen.
        /// </summary>
        double screenWidth;
        bool smallScreen;
        double d_FontSize = 12;
        /// <summary>
        /// Distinct statuses of the bound list, sorted, with "All" inserted at index 0 so picker
        /// index 0 means no filter.
        /// </summary>
        List<string> l_Statuses;

        /// <summary>
        /// Adds display strings and per-item commands to the API summary; ListViewCoffeeChat rows
        /// are created for these items, and this_CC lets the commands reach the page's Api and
        /// caches.
        /// </summary>
        public class CoffeeChatDisplay : Core.Models.Api.CoffeeChat.CoffeeChatSummary
        {
            public CoffeeChat this_CC { get; set; }
            public string RecipientText { get; set; }
            public Func<bool> AcceptChat { get; set; }
            public string DisplayStartTime { get; set; }
            public string DisplayAttendees { get; set; }
            public string DisplayStatus { get; set; }
            public string ArchiveText { get; set; }
            public bool Archiveable { get; set; }
            public bool ToBeCompleted { get; set; }
            private Command _ArchiveItem;
            private Command _MarkCompleteItem;
            public Command SelectChat { get; set; }
            public DateTime EndDate { get; set; }

            /// <summary>
            /// Created lazily and then reused; the canExecute delegate reads Navigating, and
            /// ExecuteArchiveItem checks the same flag itself so a second tap during a call returns
            /// early.
            /// </summary>
            public Command ArchiveItem
            {
                get
                {
                    return _ArchiveItem ?? (_ArchiveItem = new Command
                    (
                        execute: ExecuteArchiveItem,
                        canExecute: () =>
                        {
                            return !Navigating;
                        }));
                }
            }

            /// <summary>
            /// Busy flag shared by both commands on this item; it is set before each API call and
            /// cleared once the call and redraw finish.
            /// </summary>
            public bool Navigating { get; set; }

            /// <summary>
            /// One command covers both directions: Archiveable is the inverse of Archived, so an
            /// active chat is archived and an archived chat (labelled "Reactivate") is brought
            /// back. Only the caches it cannot patch locally are set to null, and SwitchTab then
            /// reloads those.
            /// </summary>
            private async void ExecuteArchiveItem()
            {
                try
                {
                    if (Navigating)
                        return;

                    Navigating = true;

                    var l_ChatIds = new List<int>() { Id };

                    // An archive is only allowed once the chat's end date is before today's date:
                    // an end of 08:00 today is refused even in the afternoon, while an end at any
                    // time yesterday is accepted.
                    if (this.Archiveable)
                    {
                        if (this.EndTime.Date < DateTime.Now.Date)
                        {
                            // Runs the call on a worker thread; the first tuple element reports
                            // success and the result value is discarded.
                            var (archived, _) = await Task.Run(async () =>
                            {
                                return await this_CC.Api.CallApiAsync<int>("/v1/coffeechat/archive", RequestMethod.Post, l_ChatIds);
                            });

                            // On failure the alert is shown, the busy flag is cleared and the
                            // caches stay as they were.
                            if (!archived)
                            {
                                this_CC.SomethingWentWrong();
                                Navigating = false;
                                return;
                            }

                            // The All cache is patched in place so the All tab can redraw without
                            // a new call; the other three caches are cleared so they are refetched
                            // when next shown.
                            this_CC.AllCoffeeChats.RemoveAll(r => r.Id == Id);
                            this_CC.ArchivedCoffeeChats = null;
                            this_CC.RecipientCoffeeChats = null;
                            this_CC.RequestedCoffeeChats = null;
                        }
                        else
                            this_CC.DisplayAlert("Something went wrong", "This chat has not passed their End Time therefore cannot be Archived at this time", "OK");
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            return await this_CC.Api.CallApiAsync<int>("/v1/coffeechat/unarchive", RequestMethod.Put, l_ChatIds);
                        });

                        // The reactivated item is taken from the archived cache, which is where
                        // its Reactivate command came from, and moved into the All cache.
                        this_CC.AllCoffeeChats.Add(this_CC.ArchivedCoffeeChats.First(f => f.Id == Id));
                        this_CC.ArchivedCoffeeChats.RemoveAll(r => r.Id == Id);
                        this_CC.RecipientCoffeeChats = null;
                        this_CC.RequestedCoffeeChats = null;
                    }

                    // redrawList: true is needed because the tab does not change; without it
                    // SwitchTab returns early and the list keeps showing the old items.
                    this_CC.SwitchTab(this_CC.CurrentTab, redrawList: true);

                    Navigating = false;
                }
                catch (Exception ex)
                {
                    var t = ex.ToString();
                }
            }

            /// <summary>
            /// Same lazy pattern and Navigating guard as ArchiveItem.
            /// </summary>
            public Command MarkCompleteItem
            {
                get
                {
                    return _MarkCompleteItem ?? (_MarkCompleteItem = new Command
                    (
                        execute: ExecuteMarkCompleteItem,
                        canExecute: () =>
                        {
                            return !Navigating;
                        }));
                }
            }

            /// <summary>
            /// Marks the chat complete with a PUT for this single id. Once the call returns,
            /// RefreshList discards every cache so the current tab reloads with the server's
            /// statuses.
            /// </summary>
            private async void ExecuteMarkCompleteItem()
            {
                try
                {
                    if (Navigating)
                        return;

                    Navigating = true;

                    var l_ChatIds = new List<int>() { Id };

                    await Task.Run(async () =>
                    {
                        return await this_CC.Api.CallApiAsync<int>("/v1/coffeechat/complete", RequestMethod.Put, l_ChatIds);
                    });

                    this_CC.RefreshList();

                    Navigating = false;
                }
                catch (Exception ex)
                {
                    var t = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Runs on first display and again when returning from the detail or create page. It clears
        /// three caches and starts a fetch for CurrentTab. Because the tab passed to SwitchTab
        /// equals CurrentTab and redrawList is false, SwitchTab only performs its API check here,
        /// so the fetch started just before is what redraws the list.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();


            this.RequestedCoffeeChats = null;
            this.RecipientCoffeeChats = null;
            this.ArchivedCoffeeChats = null;

            GetCoffeeChatsAsync(CurrentTab);

            this.SwitchTab(CurrentTab);
        }

        /// <summary>
        /// Supplies the colour and text-size options used throughout the layout, and is passed to
        /// the detail and create pages.
        /// </summary>
        readonly DataManager DataManager;
        readonly Api Api;

        /// <summary>
        /// Builds the whole layout. Main grid rows: the tab bar (auto height), a divider (auto
        /// height), the filter row fixed at 50, and the chat list taking the remaining height. The
        /// "No Chats" label and the spinner sit over the list in the same row.
        /// </summary>
        public CoffeeChat(DataManager dataManager) : base(false)
        {
            // The right margin of 60 leaves room for the 35-wide new button that shares this grid
            // cell, since 35 plus its own margins of 5 and 15 is 55.
            pe_Filter = new PickerExtended
            {
                HeightRequest = 40,
                Margin = new Thickness(0, 5, 60, 5),
                TextColor = Color.Gray,
                BackgroundColor = Device.RuntimePlatform == (Device.iOS) ? AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("686868") : Color.White : Color.FromHex("F2F2F2"),
                PlaceholderTextColor = Color.Gray,
                Title = "--Select Status Filter--",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14
            };

            l_Statuses = new List<string>();

            DataManager = dataManager;

            NavigationPage.SetHasNavigationBar(this, true);
            // Back button is shown only on iOS.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);

            Api = new Api(this.DataManager);

            TabColour = this.DataManager.Options.CoffeeChatLightText;

            Title = "COFFEE CHATS";

            // Taken from the main page at construction time. A main page that has not been laid
            // out yet reports -1, which also counts as a small screen.
            screenWidth = Application.Current.MainPage.Width;

            smallScreen = screenWidth < 325;

            d_FontSize = smallScreen ? dataManager.Options.PrimaryTextSize - 1 : dataManager.Options.PrimaryTextSize;

            l_AllTab = new Label { Text = "ALL", TextColor = SelectedTabColour, FontSize = d_FontSize, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };

            g_AllTab = new Grid { HeightRequest = 70, HorizontalOptions = LayoutOptions.FillAndExpand };

            // One-pixel vertical divider on the tab's right edge, inset 8 at top and bottom. The
            // All, recipient and requested tabs each get one; the archived tab in the last column
            // does not.
            g_AllTab.Children.Add(new BoxView { WidthRequest = 1, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.End, BackgroundColor = Color.FromHex("CCCCCC"), Margin = new Thickness(0, 8) });
            g_AllTab.Children.Add(l_AllTab);

            g_AllTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.SwitchTab(Tab.All);
                })
            });

            l_RecipientTab = new Label { Text = "MY COFFEE CHATS", TextColor = TabColour, FontSize = d_FontSize, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };

            g_RecipientTab = new Grid { HeightRequest = 70, HorizontalOptions = LayoutOptions.FillAndExpand };

            g_RecipientTab.Children.Add(l_RecipientTab);
            g_RecipientTab.Children.Add(new BoxView { WidthRequest = 1, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.End, BackgroundColor = Color.FromHex("CCCCCC"), Margin = new Thickness(0, 8) });

            g_RecipientTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.SwitchTab(Tab.Recipient);
                })
            });

            l_RequestedTab = new Label { Text = "REQUESTED", TextColor = TabColour, FontSize = d_FontSize, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };

            g_RequestedTab = new Grid { HeightRequest = 70, HorizontalOptions = LayoutOptions.FillAndExpand };

            g_RequestedTab.Children.Add(l_RequestedTab);
            g_RequestedTab.Children.Add(new BoxView { WidthRequest = 1, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.End, BackgroundColor = Color.FromHex("CCCCCC"), Margin = new Thickness(0, 8) });

            g_RequestedTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.SwitchTab(Tab.Requester);
                })
            });

            // SelectionMode None keeps rows from staying highlighted and still raises ItemTapped.
            // The initial source is the empty requested list until a fetch or switch binds real
            // data.
            ChatsContainer = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ListViewCoffeeChat)),
                ItemsSource = RequestedCoffeeChats,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.FromHex("CCCCCC")
            };

            // The list is disabled before navigating so repeated taps cannot push several detail
            // pages, and re-enabled after the push completes. The cast holds because every source
            // bound to the list is a sequence of CoffeeChatDisplay.
            ChatsContainer.ItemTapped += async (sender, e) =>
            {
                if (await this.CheckIsApiEnabled())
                {
                    ChatsContainer.IsEnabled = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new CoffeeChatDetail(dataManager, ((CoffeeChatDisplay)e.Item).Id));
                        ChatsContainer.IsEnabled = true;
                    });

                    return;
                }
                else
                    this.DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
            };

            g_MultiSelectActions = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(0.5, GridUnitType.Star) }
                },
                HeightRequest = 60,
            };

            // Star widths 5:6:6:6 make the All tab slightly narrower: on a 360-wide screen All
            // gets about 78 and each other tab about 94.
            var tabSelector = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(6, GridUnitType.Star) }
                },
                HeightRequest = 70,
                BackgroundColor = Color.FromHex("f2f2f2"),
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0)
            };

            l_ArchiveTab = new Label { Text = "ARCHIVED", TextColor = TabColour, FontSize = d_FontSize, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };

            g_ArchiveTab = new Grid { HeightRequest = 70, HorizontalOptions = LayoutOptions.FillAndExpand };

            g_ArchiveTab.Children.Add(l_ArchiveTab);

            g_ArchiveTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.SwitchTab(Tab.Archived);
                })
            });

            // Added without a position, so it lands in column 0, row 0. Requested goes in column
            // 1, my coffee chats in column 2 and archived in column 3.
            tabSelector.Children.Add(g_AllTab);
            tabSelector.Children.Add(g_RecipientTab, 2, 0);
            tabSelector.Children.Add(g_RequestedTab, 1, 0);
            tabSelector.Children.Add(g_ArchiveTab, 3, 0);

            g_NewButton = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 35,
                WidthRequest = 35,
                Margin = new Thickness(5, 5, 15, 5)
            };

            // Loaded from an embedded resource in this assembly.
            var img_NewButton = new Image { HeightRequest = 35, WidthRequest = 35, Source = ImageSource.FromResource($"Bravatec.Xamarin.Shell.Images.cyanAdd.png") };

            g_NewButton.Children.Add(img_NewButton);
            g_NewButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (await CheckIsApiEnabled())
                    {
                        // Opens the create page after the API check; OnAppearing reloads the list
                        // when the user comes back.
                        this.Navigation.PushAsync(new CoffeeChatCreate(dataManager));
                    }
                    else
                        this.DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
                })
            });

            main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground,
                RowDefinitions = {
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height= new GridLength(50, GridUnitType.Absolute) },
                    new RowDefinition { Height= new GridLength(1, GridUnitType.Star) },
                }
            };

            main.Children.Add(tabSelector, 0, 0);
            main.Children.Add(pe_Filter, 0, 2);
            main.Children.Add(g_NewButton, 0, 2);

            main.Children.Add(new BoxView { BackgroundColor = Color.FromHex("f2f2f2"), HeightRequest = 1, Margin = new Thickness(0, 0, 0, 2), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 1);

            main.Children.Add(ChatsContainer, 0, 3);

            l_NoCount = new Label { Text = "No Chats", TextColor = SelectedTabColour, FontSize = 14, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };

            main.Children.Add(l_NoCount, 0, 3);

            // Starts visible so the first load shows progress; each path that binds a list hides
            // it again.
            CoffeeChatsLoading = new ActivityIndicator { IsRunning = true, IsVisible = true, IsEnabled = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = this.DataManager.Options.ActivityIndicatorColor };

            main.Children.Add(CoffeeChatsLoading, 0, 3);

            // Hooked up last, so building the picker does not fire it. Later, SwitchTab resetting
            // SelectedIndex to 0 does fire it, which rebinds the unfiltered list.
            pe_Filter.SelectedIndexChanged += Pe_Filter_SelectedIndexChanged;

            this.Content = main;
        }

        /// <summary>
        /// Posted to the main thread because callers include async continuations such as the
        /// archive command's failure path.
        /// </summary>
        private void SomethingWentWrong()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
            });
        }

        /// <summary>
        /// Turns one API summary into a display item. The attendee text depends on ownership: for
        /// your own chat with recipients X, Y, Z it gives "Yourself with X+2 other(s)"; for a chat
        /// requested by X with three recipients it gives "X with you and 2 other(s)"; with no
        /// recipients it gives "Yourself" or "With you".
        /// </summary>
        private CoffeeChatDisplay CoffeeChatSummaryToCoffeeChatDisplay(CoffeeChatSummary summary)
        {
            var displayParticipants = "";

            if (summary.IsYours)
            {
                if (summary.RecipientNames.Count > 0)
                {
                    displayParticipants = "Yourself with " + (summary.RecipientNames.Count == 1 ? summary.RecipientNames.First() : $"{summary.RecipientNames.FirstOrDefault()}+{summary.RecipientNames.Count - 1} other(s)");
                }
                else
                    displayParticipants = "Yourself";
            }
            else
            {
                if (summary.RecipientNames.Count > 0)
                {
                    var count = summary.RecipientNames.Count;

                    displayParticipants = summary.RequesterName + (count == 1 ? " with you" : $" with you and {count - 1} other(s)");
                }
                else
                {
                    displayParticipants = $"With you";
                }
            }

            // Read once so both parts of the ToBeCompleted test compare against the same instant.
            var now = DateTime.Now;

            // ToBeCompleted holds only when the chat ends today, its end time of day has already
            // passed, and its status is still Waiting. For example, an end at 14:00 today checked
            // at 15:00 gives true, while an end yesterday gives false. StartTime is shown as
            // day/month/year with a 24-hour clock.
            var display = new CoffeeChatDisplay
            {
                EndTime = summary.EndTime,
                Id = summary.Id,
                RecipientNames = summary.RecipientNames,
                RequesterName = summary.RequesterName,
                StartTime = summary.StartTime,
                Status = summary.Status,
                Topic = summary.Topic,
                TopicColour = summary.TopicColour,
                DisplayStartTime = summary.StartTime.ToString("dd/MM/yyyy HH:mm"),
                DisplayAttendees = displayParticipants,
                DisplayStatus = summary.Status.ToString(),
                ToBeCompleted = summary.EndTime.TimeOfDay < now.TimeOfDay && summary.EndTime.Date.ToString("dd/MM/yyyy") == now.Date.ToString("dd/MM/yyyy") && summary.Status == CoffeeChatStatus.Waiting,
                Archiveable = !summary.Archived,
                Archived = summary.Archived,
                IsYours = summary.IsYours,
                ArchiveText = summary.Archived ? "Reactivate" : "Archive",
                this_CC = this,
                AcceptChat = () => AcceptCoffeeChat(summary.Id),
            };

            // The SelectChat command captures this item and toggles it in SelectedCoffeeChats each
            // time it runs.
            var display2 = display;
            display.SelectChat = new Command(() => ItemCheckBoxChanged(display2));

            // Short recipient summary: first name plus the count of the rest, e.g. X, Y, Z gives
            // "X + 2", one name gives just that name, and none gives an empty string.
            if (display.RecipientNames.Any())
            {
                var l_Count = display.RecipientNames.Count();

                display.RecipientText = display.RecipientNames[0] + (l_Count > 1 ? string.Format(" + {0}", l_Count - 1) : "");
            }
            else
            {
                display.RecipientText = "";
            }

            return display;
        }

        /// <summary>
        /// Toggles membership: a second call for the same item removes what the first call added.
        /// </summary>
        private void ItemCheckBoxChanged(CoffeeChatDisplay display)
        {
            if (SelectedCoffeeChats.Contains(display))
                SelectedCoffeeChats.Remove(display);
            else
                SelectedCoffeeChats.Add(display);
        }

        /// <summary>
        /// Replaces one tab's cache with fresh data from the API, fetching pages until the cache
        /// holds at least TotalRecords items or a call fails. With pageSize 50 and 120 records,
        /// pages 1 to 3 are requested (50, 100, then 120 items). With 0 records a single call ends
        /// the loop. A failure shows the alert and keeps whatever pages already arrived. Each case
        /// then rebuilds the status list, points l_CurrentList at the new cache, binds it newest
        /// first and hides the spinner.
        /// </summary>
        async void GetCoffeeChatsAsync(Tab coffeeChatType, int pageSize = 50, int page = 1)
        {
            if (pe_Filter.SelectedIndex > 0)
            {
                var s_Filter = pe_Filter.Items[pe_Filter.SelectedIndex];
            }


            // Cleared first so rows from the previous tab disappear while the new pages load.
            ChatsContainer.ItemsSource = null;

            PagedResult pagedResults;
            bool success;

            switch (coffeeChatType)
            {
                case Tab.Recipient:
                    RecipientCoffeeChats = new List<CoffeeChatDisplay>();

                    var rec_retrieved = false;

                    while (!rec_retrieved)
                    {
                        (success, pagedResults) = await Api.CallApiAsync<PagedResult>($"/v1/coffeechat/recipient?page={page}&pageSize={pageSize}", RequestMethod.Get, addToken: false);

                        if (!success)
                        {
                            SomethingWentWrong();
                            rec_retrieved = true;
                        }
                        else
                        {
                            // Each page's data is converted to display items and appended; the
                            // stop test compares the running total, not the page size, with the
                            // server's TotalRecords.
                            RecipientCoffeeChats.AddRange((pagedResults.GetData<List<CoffeeChatSummary>>()).Select(CoffeeChatSummaryToCoffeeChatDisplay).ToList());

                            rec_retrieved = pagedResults.TotalRecords <= RecipientCoffeeChats.Count;
                        }
                        page++;
                    }

                    foreach (var resultItem in RecipientCoffeeChats)
                    {
                        resultItem.DisplayStatus = resultItem.Status.ToString();
                    }

                    // Sorting before grouping yields each status once in alphabetical order, e.g.
                    // Waiting, Accepted, Waiting becomes Accepted, Waiting, and then "All" is put
                    // in front.
                    l_Statuses = RecipientCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                    l_Statuses.Insert(0, "All");

                    pe_Filter.ItemsSource = l_Statuses;

                    this.l_CurrentList = RecipientCoffeeChats;
                    // Bound as an ordered query over the cache, so the newest start time comes
                    // first.
                    ChatsContainer.ItemsSource = RecipientCoffeeChats.OrderByDescending(o => o.StartTime);

                    CoffeeChatsLoading.IsVisible = false;
                    break;
                case Tab.Requester:
                    var req_retrieved = false;
                    RequestedCoffeeChats = new List<CoffeeChatDisplay>();

                    while (!req_retrieved)
                    {
                        (success, pagedResults) = await Api.CallApiAsync<PagedResult>($"/v1/coffeechat/requester?page={page}&pageSize={pageSize}", RequestMethod.Get, addToken: false);

                        if (!success)
                        {
                            SomethingWentWrong();
                            req_retrieved = true;
                        }
                        else
                        {
                            RequestedCoffeeChats.AddRange(pagedResults.GetData<List<CoffeeChatSummary>>().Select(CoffeeChatSummaryToCoffeeChatDisplay).ToList());

                            req_retrieved = pagedResults.TotalRecords <= RequestedCoffeeChats.Count;
                        }
                        page++;
                    }

                    foreach (var resultItem in RequestedCoffeeChats)
                    {
                        resultItem.DisplayStatus = resultItem.Status.ToString();
                    }

                    l_Statuses = RequestedCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                    l_Statuses.Insert(0, "All");

                    pe_Filter.ItemsSource = l_Statuses;

                    this.l_CurrentList = RequestedCoffeeChats;

                    ChatsContainer.ItemsSource = RequestedCoffeeChats.OrderByDescending(o => o.StartTime);

                    CoffeeChatsLoading.IsVisible = false;

                    break;
                // Unlike the two cases above, this case and the archived case also update the "No
                // Chats" label from the fetched count.
                case Tab.All:
                    var all_retrieved = false;
                    AllCoffeeChats = new List<CoffeeChatDisplay>();

                    while (!all_retrieved)
                    {
                        (success, pagedResults) = await Api.CallApiAsync<PagedResult>($"/v1/coffeechat?page={page}&pageSize={pageSize}", RequestMethod.Get, addToken: false);

                        if (!success)
                        {
                            SomethingWentWrong();
                            all_retrieved = true;
                        }
                        else
                        {
                            AllCoffeeChats.AddRange(pagedResults.GetData<List<CoffeeChatSummary>>().Select(CoffeeChatSummaryToCoffeeChatDisplay).ToList());

                            all_retrieved = pagedResults.TotalRecords <= AllCoffeeChats.Count;
                        }
                        page++;
                    }

                    this.l_CurrentList = AllCoffeeChats;

                    CheckNoItems(l_CurrentList.Count);

                    foreach (var resultItem in AllCoffeeChats)
                    {
                        resultItem.DisplayStatus = resultItem.Status.ToString();
                    }

                    l_Statuses = AllCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                    l_Statuses.Insert(0, "All");

                    pe_Filter.ItemsSource = l_Statuses;

                    ChatsContainer.ItemsSource = AllCoffeeChats.OrderByDescending(o => o.StartTime);

                    CoffeeChatsLoading.IsVisible = false;

                    break;
                case Tab.Archived:
                    var arch_retrieved = false;
                    ArchivedCoffeeChats = new List<CoffeeChatDisplay>();

                    while (!arch_retrieved)
                    {
                        (success, pagedResults) = await Api.CallApiAsync<PagedResult>($"/v1/coffeechat/archived?page={page}&pageSize={pageSize}", RequestMethod.Get, addToken: false);

                        if (!success)
                        {
                            SomethingWentWrong();
                            arch_retrieved = true;
                        }
                        else
                        {
                            ArchivedCoffeeChats.AddRange(pagedResults.GetData<List<CoffeeChatSummary>>().Select(CoffeeChatSummaryToCoffeeChatDisplay).ToList());

                            arch_retrieved = pagedResults.TotalRecords <= ArchivedCoffeeChats.Count;
                        }
                        page++;
                    }

                    this.l_CurrentList = ArchivedCoffeeChats;

                    CheckNoItems(l_CurrentList.Count);

                    foreach (var archived in ArchivedCoffeeChats)
                    {
                        archived.DisplayStatus = archived.Status.ToString();
                    }

                    l_Statuses = ArchivedCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                    l_Statuses.Insert(0, "All");

                    pe_Filter.ItemsSource = l_Statuses;

                    ChatsContainer.ItemsSource = ArchivedCoffeeChats.OrderByDescending(o => o.StartTime);

                    CoffeeChatsLoading.IsVisible = false;

                    break;
            }
        }

        /// <summary>
        /// Index 0 ("All") and -1 (nothing selected) both show the full current list. Any other
        /// index keeps only the items whose DisplayStatus equals the picked text, e.g. picking
        /// "Waiting" shows only Waiting chats, and the "No Chats" label follows that filtered
        /// count.
        /// </summary>
        private void Pe_Filter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pe_Filter.SelectedIndex > 0)
            {
                var s_Filter = pe_Filter.Items[pe_Filter.SelectedIndex];

                ChatsContainer.ItemsSource = l_CurrentList.Where(w => w.DisplayStatus == s_Filter).ToList().OrderByDescending(o => o.StartTime);

                CheckNoItems(l_CurrentList.Count(c => c.DisplayStatus == s_Filter));
            }
            else
            {
                ChatsContainer.ItemsSource = this.l_CurrentList.OrderByDescending(o => o.StartTime);

                CheckNoItems(l_CurrentList.Count);
            }
        }

        /// <summary>
        /// The "No Chats" label is shown only for a count of exactly zero.
        /// </summary>
        private void CheckNoItems(int i_Count)
        {
            if (i_Count == 0)
                l_NoCount.IsVisible = true;
            else
                l_NoCount.IsVisible = false;
        }

        /// <summary>
        /// Returns early when the requested tab is already showing and no redraw is asked for.
        /// Otherwise it shows the spinner, then either starts a fetch for a stale (null) cache or
        /// rebinds the cached list, rebuilds the status choices and resets the picker to "All". It
        /// always recolours the four tab labels. GetCoffeeChatsAsync is not awaited, so CurrentTab
        /// changes before a started fetch has finished.
        /// </summary>
        private async void SwitchTab(Tab switchTo, bool redrawList = false)
        {
            if (await this.CheckIsApiEnabled())
            {
                if (CurrentTab == switchTo && !redrawList)
                    return;

                CoffeeChatsLoading.IsRunning = true;
                CoffeeChatsLoading.IsVisible = true;
                CoffeeChatsLoading.IsEnabled = true;

                switch (switchTo)
                {
                    case Tab.Recipient:

                        if (RecipientCoffeeChats == null)
                            GetCoffeeChatsAsync(Tab.Recipient);
                        else
                        {
                            this.l_CurrentList = RecipientCoffeeChats;
                            ChatsContainer.ItemsSource = RecipientCoffeeChats.OrderByDescending(o => o.StartTime);

                            CheckNoItems(RecipientCoffeeChats.Count);

                            l_Statuses = RecipientCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                            l_Statuses.Insert(0, "All");

                            pe_Filter.ItemsSource = l_Statuses;

                            // Resetting to index 0 fires the picker handler, which rebinds the
                            // unfiltered list and clears any filter left from the previous tab.
                            pe_Filter.SelectedIndex = 0;

                            CoffeeChatsLoading.IsVisible = false;
                        }

                        l_RecipientTab.TextColor = SelectedTabColour;
                        l_RequestedTab.TextColor = TabColour;
                        l_AllTab.TextColor = TabColour;
                        l_ArchiveTab.TextColor = TabColour;
                        break;
                    case Tab.Requester:
                        if (RequestedCoffeeChats == null)
                            GetCoffeeChatsAsync(Tab.Requester);
                        else
                        {
                            this.l_CurrentList = RequestedCoffeeChats;
                            ChatsContainer.ItemsSource = RequestedCoffeeChats.OrderByDescending(o => o.StartTime);

                            CheckNoItems(RequestedCoffeeChats.Count);

                            l_Statuses = RequestedCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                            l_Statuses.Insert(0, "All");

                            pe_Filter.ItemsSource = l_Statuses;

                            pe_Filter.SelectedIndex = 0;

                            CoffeeChatsLoading.IsVisible = false;
                        }

                        l_RecipientTab.TextColor = TabColour;
                        l_ArchiveTab.TextColor = TabColour;
                        l_RequestedTab.TextColor = SelectedTabColour;
                        l_AllTab.TextColor = TabColour;
                        break;
                    case Tab.All:
                        if (AllCoffeeChats == null)
                            GetCoffeeChatsAsync(Tab.All, 50);
                        else
                        {
                            this.l_CurrentList = AllCoffeeChats;
                            ChatsContainer.ItemsSource = AllCoffeeChats.OrderByDescending(o => o.StartTime);

                            CheckNoItems(AllCoffeeChats.Count);

                            CoffeeChatsLoading.IsVisible = false;
                        }

                        l_Statuses = AllCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                        l_Statuses.Insert(0, "All");

                        pe_Filter.ItemsSource = l_Statuses;

                        pe_Filter.SelectedIndex = 0;

                        l_RecipientTab.TextColor = TabColour;
                        l_RequestedTab.TextColor = TabColour;
                        l_ArchiveTab.TextColor = TabColour;
                        l_AllTab.TextColor = SelectedTabColour;
                        break;
                    case Tab.Archived:
                        if (ArchivedCoffeeChats == null)
                            GetCoffeeChatsAsync(Tab.Archived, 50);
                        else
                        {
                            this.l_CurrentList = ArchivedCoffeeChats;
                            ChatsContainer.ItemsSource = ArchivedCoffeeChats.OrderByDescending(o => o.StartTime);

                            CheckNoItems(ArchivedCoffeeChats.Count);

                            l_Statuses = ArchivedCoffeeChats.OrderBy(o => o.DisplayStatus).GroupBy(g => g.DisplayStatus).Select(s => s.FirstOrDefault().DisplayStatus).ToList();

                            l_Statuses.Insert(0, "All");

                            pe_Filter.ItemsSource = l_Statuses;

                            pe_Filter.SelectedIndex = 0;

                            CoffeeChatsLoading.IsVisible = false;
                        }

                        l_RecipientTab.TextColor = TabColour;
                        l_RequestedTab.TextColor = TabColour;
                        l_AllTab.TextColor = TabColour;
                        l_ArchiveTab.TextColor = SelectedTabColour;
                        break;
                }
                CurrentTab = switchTo;
            }
            else
                this.DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
        }

        /// <summary>
        /// Given to each item as its AcceptChat delegate. It sends the accept PUT for this chat,
        /// refreshes the current tab and returns true.
        /// </summary>
        private bool AcceptCoffeeChat(int coffeeChatId)
        {
            Task.Run(async () => await Api.CallApiAsync<int>($"/v1/coffeechat/{coffeeChatId}/accept", RequestMethod.Put));
            RefreshList();
            return true;
        }

        /// <summary>
        /// Marks all four caches stale and forces a redraw of the current tab, which triggers a new
        /// fetch for it; the other tabs refetch only when the user opens them.
        /// </summary>
        internal void RefreshList()
        {
            var requestedTab = this.CurrentTab;

            AllCoffeeChats = null;
            ArchivedCoffeeChats = null;
            RequestedCoffeeChats = null;
            RecipientCoffeeChats = null;

            SwitchTab(requestedTab, true);
        }

        /// <summary>
        /// Builds a new Api from the current DataManager and asks it, off the UI thread, whether
        /// the API is enabled. Any exception counts as disabled, so callers show their generic
        /// connection alert.
        /// </summary>
        private async Task<bool> CheckIsApiEnabled()
        {
            try
            {
                var dm = DataManager;

                var isEnabled = await Task.Run(async () =>
                {
                    return await new Api(dm).IsApiEnabled();
                });

                if (isEnabled)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
    }
}

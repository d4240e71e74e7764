/*
 * Builds the menu's footer bar and handles its taps, with helpers for loading news, handling terms
 * acceptance and opening social links. BuildPageFooter makes one column for each footer entry in
 * o_options and tags each cell with its key (ClassId) and its label (AutomationId).
 * OnItemTapped_initv3 reads those tags back to set FooterFocus and choose the page to open. On the
 * next build, FooterFocus decides which item is drawn as selected. The b_StopSpam field is shared
 * between taps and a 250 ms timer, so rapid repeat taps are dropped. ActivityBubbleShowing is set
 * while the footer is built and is compared with the data manager's flag when Home is tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Xamarin.Forms.Application;
using Grid = Xamarin.Forms.Grid;

using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// current menu version
    /// </summary>
    public partial class MainMenuV3 : BaseMenuData
    {
        /// <summary>
        /// Set by the first accepted tap and cleared by a 250 ms timer; while it is true, further
        /// taps are ignored.
        /// </summary>
        private bool b_StopSpam = false;

        /// <summary>
        /// A manager is a multi user with staff below them
        /// </summary>
        bool IsManager()
        {
            // && short-circuits, so MultiUser is not read when IsMultiUser() is false. The
            // comparison with true treats any other value as not a manager.
            return IsMultiUser() && DataManager.MultiUser.HasDescendants == true;
        }

        /// <summary>
        /// A trainer is a multi user that runs events (found at login)
        /// </summary>
        bool IsTrainer()
        {
            return IsMultiUser() && DataManager.MultiUser.ShowEventTrainerButton;
        }

        /// <summary>
        /// Builds the page footer: one item per footer entry of the options, a tap opens its page
        /// </summary>
        View BuildPageFooter()
        {
            // The outer grid has a single row, and each item adds a star-width column, so the
            // items share the width equally (five items get a fifth each).
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                Margin = new Thickness(20, 0),
                BackgroundColor = o_options.MenuFooterColour,
                HeightRequest = 70
            };

            // ToList copies the pairs, so the removal below leaves o_options.kvp_FooterItems
            // unchanged.
            var items = o_options.kvp_FooterItems.ToList();
            if (DataManager.SingleUser != null)
            {
                // With a single user, only the Home, Courses and Stats keys stay, in their
                // original order; a key that is absent just means fewer columns.
                items.RemoveAll(r => r.Key != "Home" && r.Key != "Courses" && r.Key != "Stats");
            }

            // The unseen count covers activity events with a positive Id and Seen equal to 0; it
            // decides whether the Activity item gets a red badge.
            int i_Unseen = DataManager.l_ActivityEvents.Count(c => c.Id > 0 && c.Seen == 0);
            for (int i = 0; i < items.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // An item is selected when its label (Value, not Key) equals FooterFocus. The tap
                // handler stores the same Value into FooterFocus through AutomationId.
                bool selected = items[i].Value == o_options.FooterFocus;
                var item = new Grid
                {
                    ClassId = items[i].Key,
                    AutomationId = items[i].Value,
                    BackgroundColor = o_options.MenuFooterColour,
                    Margin = new Thickness(0, 5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Row 0 is a fixed 30-unit icon row; row 1 takes the remaining height for the
                // label.
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Icons are looked up by key. When a key is missing, FirstOrDefault yields the
                // default pair, whose Value is the type's default.
                var icons = selected ? o_options.kvp_FooterIconsSelected : o_options.kvp_FooterIconsUnselected;
                item.Children.Add(new SvgCachedImage
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Source = icons.FirstOrDefault(t => t.Key == items[i].Key).Value
                }, 0, 0);
                // The tap handler finds this label and checks whether its TextColor equals
                // PrimaryAppColour. If FooterUnselectedColour were the same colour, taps on
                // unselected items would be ignored.
                item.Children.Add(new FontLabel
                {
                    Text = items[i].Value,
                    TextColor = selected ? o_options.PrimaryAppColour : o_options.FooterUnselectedColour,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = o_options.TextFamilyLight,
                    FontSize = o_options.FooterTextFontSize,
                    HorizontalOptions = LayoutOptions.Center
                }, 0, 1);

                // The badge appears only on an unselected Activity item with unseen events.
                // ActivityBubbleShowing changes only while Home has focus: it becomes true when a
                // badge is drawn and false when nothing is unseen. With any other focus it keeps
                // its last value.
                if (!selected && items[i].Key == "Activity" && i_Unseen > 0)
                {
                    if (o_options.FooterFocus == "Home")
                    {
                        ActivityBubbleShowing = true;
                    }
                    // A 12×12 box with CornerRadius 6 draws as a red dot at the top-right of the
                    // cell.
                    item.Children.Add(new BoxView
                    {
                        BackgroundColor = Color.Red,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0, 0, 10, 0),
                        CornerRadius = 6,
                        HeightRequest = 12,
                        WidthRequest = 12
                    });
                }
                else if (o_options.FooterFocus == "Home" && i_Unseen == 0)
                {
                    ActivityBubbleShowing = false;
                }

                // Every item gets its own recognizer but shares one handler, which tells items
                // apart through sender.
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnItemTapped_initv3;
                item.GestureRecognizers.Add(tap);
                grid.Children.Add(item, i, 0);
            }

            // The grey frame shows through the 1-unit top padding as a divider line above the
            // footer.
            return new Frame
            {
                BackgroundColor = Color.FromHex("9A9A9A"),
                Padding = new Thickness(0, 1, 0, 0),
                Content = grid
            };
        }

        /// <summary>
        /// Keeps the company news of the last year (read by the news frame and its taps)
        /// </summary>
        void GetNewsCompleted(IAsyncResult result)
        {
            try
            {
                // Runs as the callback of an async data call; GetList turns the result into the
                // news list.
                var news = DataManager.DataAccess.GetList<NewsWithReadFlag>(result);
                foreach (var n in news)
                {
                    // Items without a live start date fall back to their creation date, so readers
                    // of l_DrawNews always find Live_Start_Date set.
                    if (!n.Live_Start_Date.HasValue)
                    {
                        n.Live_Start_Date = n.CreateDate;
                    }
                }
                // The list is assigned only after every item has been patched.
                l_DrawNews = news;
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Any failure, including one thrown by GetList, leaves an empty list in place of
                // the old one.
                l_DrawNews = new List<NewsWithReadFlag>();
            }
        }

        private async void OnItemTapped_initv3(object sender, EventArgs e)
        { 
            DataManager da_datamanager = this.DataManager;
            
            // A one-shot timer (returning false stops it) clears the throttle after 250 ms. It is
            // started before the check, so every tap, even an ignored one, schedules a clear.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                b_StopSpam = false;
                return false; 
            });

            if (!b_StopSpam)
            {
                b_StopSpam = true;

                var nav = Application.Current.MainPage;
                // Reverse walks the stack from the top down. Pages are removed until the first
                // Menu is met, so that menu and everything below it stay.
                var l_pages = nav.Navigation.NavigationStack.Reverse().ToList();
                foreach (var lvp in l_pages)
                {
                    if (!(lvp is Bravatec.Xamarin.Forms.Menu.Menu))
                    {
                        // On iOS the page is removed directly. On other platforms each pass awaits
                        // a pop of the current top page, which is lvp because the list runs
                        // top-down.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            nav.Navigation.RemovePage(lvp);
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                l_pages = null;
                GC.Collect();

                // sender is an item grid from BuildPageFooter; it carries the key in ClassId and
                // the label in AutomationId.
                Grid fr_sender = (Grid)sender;
                
                Label l_check = (Label)fr_sender.Children.FirstOrDefault(f => f is Label);
                // If the label is in PrimaryAppColour, the item is already selected, so the tap
                // does nothing beyond the popping above.
                if (l_check == null || l_check.TextColor != o_options.PrimaryAppColour)
                {
                    // Navigation needs a connection status other than the exact string "no
                    // connection". A null SettingsManager leads to the offline alert.
                    if (SettingsManager != null && SettingsManager.InternetConnectionStatus() != "no connection")
                    { 
                        // FooterFocus is set before navigating, so any footer built afterwards
                        // marks this item as selected.
                        o_options.FooterFocus = fr_sender.AutomationId;
                        switch (fr_sender.ClassId)
                        {
                            case "Home":
                                // For Home, the popping above has already returned to the menu. A
                                // NavContainer is constructed only when the data manager's bubble
                                // flag differs from what the footer last showed.
                                if (da_datamanager.b_ShowActivityBubble != ActivityBubbleShowing)
                                {
                                    new LanlaLia.Pages.NavContainer(da_datamanager);
                                }
                                break;
                            case "Courses":
                                await Application.Current.MainPage.Navigation.PushAsync(new Courses(da_datamanager));
                                break;
                            case "Bookshelf":
                                await Application.Current.MainPage.Navigation.PushAsync(new Bookshelf(da_datamanager, 0));
                                break;
                            case "Stats":
                                await Application.Current.MainPage.Navigation.PushAsync(new Stats(da_datamanager));
                                break;
                            case "Profile":
                                // Profile opens the current multi user's own profile, identified
                                // by MultiUser.MultiUserId.
                                await Application.Current.MainPage.Navigation.PushAsync(new UserProfile(da_datamanager, DataManager.MultiUser.MultiUserId));
                                break;
                            case "News":
                                await Application.Current.MainPage.Navigation.PushAsync(new NewsPage(da_datamanager));
                                break;
                            case "Messages":
                                await Application.Current.MainPage.Navigation.PushAsync(new MessagesPage(da_datamanager));
                                break;
                            case "Activity":
                                await Application.Current.MainPage.Navigation.PushAsync(new ActivityCenter(da_datamanager));
                                break;
                            default:
                                // Keys not handled here are passed to the options' FooterClick.
                                o_options.FooterClick(fr_sender.ClassId);
                                break;
                            }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("No internet connection available", "Unavailable in offline mode", "OK");
                    }
                }    
            } 
        }

        /// <summary>
        /// Logs out when the terms were not agreed to, otherwise closes the modal
        /// </summary>
        /// <param name="b_error"></param>
        /// <param name="b_agreed"></param>
        private async void Get_LogoutOrPopModal(bool b_error, bool b_agreed)
        {

            // An error counts as refusal: the user sees the alert and is then logged out. Only
            // success with agreement closes the top modal page.
            if (b_error || !b_agreed)
            { 
                await Application.Current.MainPage.DisplayAlert("Login Failed",
                    "Please accept our terms and conditions to continue!",
                    "OK");
                DataManager.Logout(this); 
            }
            else
            {
                //close modal
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Opens the configured link for a social item, or the default link when none is configured
        /// </summary>
        /// <param name="fr_Sender"></param>
        /// <param name="keyId"></param>
        /// <param name="DefaultLink"></param>
        private async void OpenSocialLink(Frame fr_Sender, int keyId, string DefaultLink)
        {
            string OpenLink = null;
            // Collects every configured value for this key from the multi user's configuration.
            List<Generic_Configuration> l_Links = DataManager.MultiUser.GenericConfigMultiLevel
                .Where(f => f.Generic_Configuration_Key_Id == keyId).ToList();

            if (l_Links.Count == 0)
            {
                // With no configured links, the default link opens straight away, without the
                // LinkedIn warning.
                Device.OpenUri(new Uri(DefaultLink));
                return;
            }

            if (l_Links.Count == 1)
            {
                OpenLink = l_Links.First().Value;
            }
            else if (l_Links.Count > 1)
            {
                // With several links the user picks one. Cancel returns the string "Cancel", so
                // nothing opens; a null choice falls through to the default link below.
                OpenLink = await Application.Current.MainPage.DisplayActionSheet("Open Link", "Cancel", null,
                    l_Links.Select(t => t.Value).ToArray());
                if (OpenLink == "Cancel")
                {
                    return;
                }
            }

            if (OpenLink != null)
            {
                // A LinkedIn link needs confirmation unless LinkedInAuthorisation is set; choosing
                // Cancel opens nothing.
                if (fr_Sender.ClassId == "LinkedIn" && !LinkedInAuthorisation)
                {
                    if (await Application.Current.MainPage.DisplayAlert("Warning",
                        "LinkedIn encourages all users to be logged in to their account before accessing public pages. You will not be authorised to see this page otherwise.",
                        "Continue", "Cancel"))
                    {
                        Device.OpenUri(new Uri(OpenLink));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(OpenLink));
                }
            }
            else
            {
                // Reached when the chosen or single configured value is null; the default link
                // opens instead.
                Device.OpenUri(new Uri(DefaultLink));
            }
        }
    }
}

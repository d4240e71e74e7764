/*
 * Drives the app's main menu: it refreshes notification counts and a descendants flag each time
 * the menu appears, and it can ask a multi-user for a notification email before the menu renders.
 * It builds the click handler for each tile, which maps the tile's name to a page and pushes that
 * page after trimming the navigation stack. Server data comes from
 * DataManager.DataAccess.CallProcedure, which takes callbacks; each callback reads its rows with
 * GetList and sends UI work through Device.BeginInvokeOnMainThread. The pathway tile chains
 * several such calls and stores their results in lists on the DataManager before it opens a
 * folder, category or carousel page. The static b_TileClicked flag is shared by every instance. It
 * blocks repeat taps on the Career Pathway and Account tiles, and the appear handler clears it
 * each time the menu shows.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Extensions;
using Bravatec.Xamarin.Forms.Menu;
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// Menu data that holds the options, reaches the shared DataManager through the menu's static
    /// property, and supplies event handlers, tile click routing, logout and notification helpers
    /// to the menu it is attached to.
    /// </summary>
    public class BaseMenuData : MenuData
    {
        public List<MenuSidebarItem> _menuNavigationItems = new List<MenuSidebarItem>();
        private Options _options;
        private readonly Core.Api Api = new Core.Api(Bravatec.Xamarin.Forms.Options.BravatecApiBaseUrl.ToString(), null, null, null);
        /// <summary>
        /// Backing field for the IDevice property. It is static, so every instance and static
        /// helper in this class shares one resolved device service.
        /// </summary>
        private static IDevice _device;

        /// <summary>
        /// The cast is a direct cast, so it throws InvalidCastException if the menu's static
        /// DataManager holds another type. A null value passes through as null.
        /// </summary>
        public DataManager DataManager => (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
        public Options Options { get => _options; set => _options = value; }

        /// <summary>
        /// Resolves the device service through DependencyService on first access and caches it. If
        /// the lookup returns null, the next access tries the lookup again.
        /// </summary>
        public static IDevice IDevice
        {
            get
            {
                if (_device == null)
                {
                    _device = DependencyService.Get<IDevice>();
                }

                return _device;
            }
        }

        private DataManager dataManager { get; set; }

        /// <summary>
        /// Set to true when the Career Pathway or Account tile starts its work, so a second tap is
        /// ignored. The menu's appear handler sets it back to false, so the guard lasts until the
        /// menu shows again.
        /// </summary>
        public static bool b_TileClicked;

        /// <summary>
        /// Stores the options and registers two handlers. The appear handler refreshes notification
        /// bubbles and, when needed, the descendants flag, then clears the tap guard. The
        /// pre-render handler decides whether rendering waits for an email check.
        /// </summary>
        public BaseMenuData(Options options)
        {
            Options = options;
            // Starts with RenderOnCreation set to true. The pre-render handler below then does
            // nothing until that flag is false.
            RenderOnCreation = true;
            // The bubble refresh and the descendants request both send asynchronous calls and
            // return at once. The tap guard is therefore cleared before either result arrives.
            AppearEventHandlers.Add((s, e) => {
                //Get notifications before updating the menu to take account of any actions
                UpdateNotificationBubbles();

                //Request CallHasDescendants if not set
                if (DataManager.MultiUser == null || DataManager.MultiUser.HasDescendants == null)
                {
                    // Runs only when HasDescendants has not been filled in yet, so the descendants
                    // call is made once per user unless the value is cleared. For a single user,
                    // CallHasDescendants returns without calling.
                    CallHasDescendants();
                }

                //Set Tile Clicked Variable
                b_TileClicked = false;
            });
            //Load AccountConfiguration then Refresh the Menu
            PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>>() { (object sender, MenuEventArgs e) =>
            {
                // Leaves rendering alone when RenderOnCreation is true or when there is no menu to
                // render.
                if (RenderOnCreation || e.Menu == null) return;
                // The email check runs only when the options ask for emails and the user is a
                // multi-user. In every other case the menu renders straight away. CheckAccountInfo
                // renders the menu itself when it finishes or fails.
                if (Options.RequestEmails && DataManager != null && IsMultiUser())
                {
                    CheckAccountInfo(e);
                }
                else
                {
                    RenderMenu(e.Menu);
                }
            }
            };
        }

        /// <summary>
        /// Finds the page on top of the root navigation. It returns null if there is no main page
        /// or navigation, and the root itself if the stack is empty. For a stack of [Menu, Courses]
        /// it returns Courses.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var root = Application.Current.MainPage;
                if (root?.Navigation == null)
                    return null;

                if (root.Navigation.NavigationStack == null || root.Navigation.NavigationStack.Count == 0)
                    return root;

                return root.Navigation.NavigationStack.LastOrDefault();
            }
        }

        /// <summary>
        /// Builds the footer name only when ShowLoginNameInFooter is true. A single-user login wins
        /// over a multi-user one. When both name parts are null the joined text is a single space,
        /// which IsNullOrWhiteSpace rejects, so nothing is added.
        /// </summary>
        public void DisplayNameInFooter(Grid footerGrid, Label nameLabel)
        {
            if (Options.ShowLoginNameInFooter == false) return;
            string loggedInName = "";
            if (DataManager.SingleUser != null)
            {
                loggedInName = DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname;
            }
            else if (DataManager.MultiUser != null)
            {
                loggedInName = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }

            if (!string.IsNullOrWhiteSpace(loggedInName))
            {
                // The label is placed in column 0, row 2 of the footer grid on the UI thread.
                // Three trailing spaces are appended to the text.
                Device.BeginInvokeOnMainThread(() =>
                {
                    nameLabel.Text = loggedInName + "   ";
                    footerGrid.Children.Add(nameLabel, 0, 2);
                });
            }
        }

        #region Logout

        /// <summary>
        /// Replaces the current Options with a fresh instance of the type in LoginPageType. That
        /// type must derive from Options, or the cast throws. The new instance then drives the
        /// static Logout.
        /// </summary>
        public void Logout()
        {
            Options = (Options)Activator.CreateInstance(Options.LoginPageType);
            Logout(Options);
        }

        /// <summary>
        /// The badge is always reset first. A "launch" action then replaces the rest of logout.
        /// Otherwise a login page is built (wrapped in Landing unless forceLoginView is set),
        /// InitalPage may replace it, cookies are cleared, and a new NavigationPage becomes the
        /// main page with the configured bar colours.
        /// </summary>
        public static void Logout(Options options, bool forceLoginView = false)
        {
            //Reset notification badge to 0
            IDevice.SetNotificationBadgeCount(0);

            // When the menu data defines a "launch" action, only that action runs. No login page
            // is built and cookies are not cleared here.
            if (options.MenuData.Actions != null && options.MenuData.Actions.ContainsKey("launch"))
            {
                options.MenuData.Actions["launch"]();
                return;
            }

            //Go to log in 
            var login = new Login(options);
            // After a successful login, a new DataManager is built from the session id, options,
            // user info and a new DataAccess. It is passed to a NavContainer, which is created on
            // the main thread.
            login.LoginSuccessful += (sender2, e2) =>
            {
                Device.BeginInvokeOnMainThread(() => new LanlaLia.Pages.NavContainer(new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo, new Bravatec.Xamarin.Forms.DataAccess())));
            };
            Page page = login;

            // Landing wraps the login page unless the caller forces the login view.
            if (!forceLoginView)
            {
                page = new Landing(login);
            }

            // An InitalPage type replaces both the login and Landing pages. If its instance is not
            // a Page, the method returns before cookies are cleared or the main page changes.
            if (options.InitalPage != null)
            {
                var instance = Activator.CreateInstance(options.InitalPage);

                if (!(instance is Page))
                {
                    return;
                }

                page = (Page)instance;
            }

            //Clear cookies
            DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies>().Clear();

            // The main page is replaced by a new navigation root. Any previous navigation stack
            // goes with it, and the bar colours are set from the options passed in.
            Application.Current.MainPage = new NavigationPage(page);
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = options.NavBarBackground;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = options.NavBarText;
        }

        /// <summary>
        /// Ends the user's stored sessions on the server and removes them locally. With no
        /// connection the list stays empty, so nothing is sent and nothing is removed.
        /// </summary>
        public static void UnauthenticateSessions(DataManager dm)
        {
            var sessions = new List<UserSessionStorage>();
            // The connection check compares against the exact text "no connection". Any other
            // status counts as online.
            if (DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>().InternetConnectionStatus() != "no connection")
            {
                // Unauthenticate all other sessions before redirecting
                sessions = DataManager.LoadStoredSessionsForUser();
                // All stored session ids go to the server in one list parameter. The callback is
                // empty, so the loop below does not wait for the server's reply.
                dm.DataAccess.CallProcedure(dm.SessionId, NewSprocs.Unauthenticate_UserSession, new List<Param>()
                {
                    new Param("IdList", Sprocs.UniqueIdentifierList, sessions.Select(s => (object)s.Session).ToArray(), "Input")
                },
                ar =>
                {
                });
            }

            // Runs right after the request is issued. Local sessions are removed whatever the
            // server result turns out to be.
            foreach (var item in sessions)
            {
                DataManager.RemoveSessionForUser(item);
            }
        }

        #endregion

        #region Generate Content Function

        /// <summary>
        /// Returns a list holding one handler for the named tile. The handler records the click and
        /// runs an override from TileClicks if there is one. Otherwise it resolves a page for the
        /// tile, trims the navigation stack back to the menu, and pushes the page. i_ConfigKeyId is
        /// used to detect a "coming soon" configuration.
        /// </summary>
        public static List<EventHandler> GenerateButtonClicks(string tileName, BaseMenuData layout, int? i_ConfigKeyId)
        {
            var test = new List<EventHandler>()
            {
                (sender, e) =>
                {   Device.BeginInvokeOnMainThread(async () =>
                    {
                        //Record Activity
                        layout.DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - " + tileName);

                        //Check if clicks have been overridden, if so trigger the action for this tile
                        if (layout.Options.TileClicks != null && layout.Options.TileClicks.ContainsKey(tileName) && layout.Options.TileClicks[tileName] != null)
                        {
                            // An override replaces all the built-in routing for this tile,
                            // including the stack trimming, the footer focus and the page choice
                            // below.
                            layout.Options.TileClicks[tileName]();
                        }
                        else
                        {
                            string AlternativeName = tileName;
                            // A multi-user config entry whose key id equals i_ConfigKeyId and
                            // whose value reads "coming soon" in any letter case sends the tile to
                            // the Coming Soon page. The original tile name is kept for that page.
                            if (layout.DataManager.MultiUser != null && layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == i_ConfigKeyId && c.Value.ToLower() == "coming soon"))
                            {
                                AlternativeName = "Coming Soon";
                            }
                            // Queued separately, so the bar colour is reset after the current
                            // block finishes, not before the stack is trimmed.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                //Revert the back of the nav bar
                                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = layout.DataManager.Options.NavBarBackground;
                            });

                            var list = CurrentPage.Navigation.NavigationStack.ToList();
                            // Trimming is needed only when something sits above the root page.
                            if (list.Count > 1)
                            {
                                var title = AlternativeName;
                                // A custom page title replaces the name when one matches. Here the
                                // last matching entry is used. The result is compared with the
                                // page at index 1.
                                if (layout.DataManager.Options.PageTitles.Any(a => a.Key == AlternativeName))
                                {
                                    title = layout.DataManager.Options.PageTitles.Last(l => l.Key == AlternativeName).Value;
                                }
                                // If the page just above the root already has this title, the tap
                                // is ignored. For example, when "News" maps to the title "Latest"
                                // and the stack is [Menu, Latest], nothing happens.
                                if (list[1].Title == title)
                                {
                                    return;
                                }

                                // Walks the stack from the top down and stops at the first Menu
                                // page. Every page above the menu is removed, so the new page is
                                // pushed directly above the menu.
                                foreach (var page in CurrentPage.Navigation.NavigationStack.Reverse())
                                {
                                    if (page is Bravatec.Xamarin.Forms.Menu.Menu)
                                    {
                                        break;
                                    }

                                    // Bug in iOS 13 if remove page then the back button is hidden and MUST be pressed to remove navgationbar tint
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        // On iOS the page is removed in place and no pop animation
                                        // runs. On other platforms each pop is awaited before the
                                        // loop moves to the next page.
                                        page.Navigation.RemovePage(page);
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.Navigation.PopAsync();
                                    }
                                }
                                // Forces a full garbage collection once the pages above the menu
                                // have been removed.
                                GC.Collect();
                            }

                            // Runs as a second queued block on the UI thread, after the trimming.
                            // It chooses the page and then navigates.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                string title = tileName;
                                if (layout.DataManager.Options.PageTitles != null)
                                {
                                    // A miss gives the default pair, whose Key is null. The title
                                    // then stays as the tile name. Unlike the check above, this
                                    // lookup takes the first matching entry.
                                    var a = layout.DataManager.Options.PageTitles.FirstOrDefault(f => f.Key == tileName);
                                    if (a.Key != null) title = a.Value;
                                }
                                // FooterFocus gets the resolved title, not the tile name, so it
                                // matches what the title lookup produced.
                                layout.DataManager.Options.FooterFocus = title;
                                Page page = null;
                                // The network flag on DataAccess is set to true before every
                                // tile's page is built.
                                layout.DataManager.DataAccess.hasNetwork = true;
                                // Routes on AlternativeName, which is either the tile name or
                                // "Coming Soon". A name with no case here leaves the page null,
                                // and NavigatePage ignores a null page.
                                switch (AlternativeName)
                                {
                                    case "Courses":
                                        // The offline check applies only when
                                        // CheckForInternetOnCourses is enabled. When offline, an
                                        // alert is shown and the page stays null, so no navigation
                                        // follows.
                                        if (DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>().InternetConnectionStatus() == "no connection" && layout.Options.CheckForInternetOnCourses)
                                        {
                                            Device.BeginInvokeOnMainThread(() => {
                                                Application.Current.MainPage.DisplayAlert("No internet connection", "You must have an internet connection to use Courses", "OK");
                                            });
                                        }
                                        else
                                        {
                                            page = new Courses(layout.DataManager);
                                        }
                                        break;
                                    case "User Profile":
                                        page = new UserProfile(layout.DataManager, layout.DataManager.MultiUser.MultiUserId);
                                        break;
                                    case "Social Learning":
                                        page = new SocialLearning(layout.DataManager);
                                        break;
                                    case "Messages":
                                        page = new MessagesPage(layout.DataManager);
                                        break;
                                    case "Stats":
                                        page = new Stats(layout.DataManager);
                                        break;
                                    case "Site Stats":
                                        page = new StatsSites(layout.DataManager);
                                        break;
                                    case "Training Record":
                                        page = new StatsTimeline(layout.DataManager, null);
                                        break;
                                    case "Bookshelf":
                                        page = new Bookshelf(layout.DataManager, 0);
                                        break;
                                    case "Events":
                                        page = new Events(layout.DataManager);
                                        break;
                                    case "Surveys":
                                        page = new Surveys(layout.DataManager);
                                        break;
                                    case "News":
                                        page = new NewsPage(layout.DataManager);
                                        break;
                                    case "Videos":
                                        page = new Videos(layout.DataManager, VideoTab.Videos);
                                        break;
                                    case "Authorisations":
                                        page = new AuthorisationsPage(layout.DataManager);
                                        break;
                                    case "Appraisals":
                                        page = new AppraisalsPage(layout.DataManager);
                                        break;
                                    case "Incidents":
                                        page = new IncidentsSites(layout.DataManager);
                                        break;
                                    case "Certificates":
                                        page = new StatsCertificates(layout.DataManager, null);
                                        break;
                                    case "Coffee Chats":
                                        // Waits for the API check. When it returns false, the page
                                        // stays null and the user sees the alert raised inside
                                        // that check.
                                        if (await CheckIsApiEnabled(layout.DataManager))
                                        {
                                            page = new CoffeeChat(layout.DataManager);
                                        }
                                        break;
                                    case "Rotas":
                                        page = new RotaCalender(layout.DataManager);
                                        break;
                                    // Both spellings of the logout tile lead to the DataManager's
                                    // logout. The page stays null, so NavigatePage does nothing
                                    // afterwards.
                                    case "Logout":
                                    case "Log Out":
                                        layout.DataManager.Logout(layout);
                                        break;
                                    case "Coming Soon":
                                        // Passes the original tile name and config key, not the
                                        // "Coming Soon" alias, so that page knows which feature
                                        // was tapped.
                                        page = new ComingSoon(layout.DataManager, tileName, i_ConfigKeyId);
                                        break;
                                    case "Trainer":
                                        page = new EventTrainerDates(layout.DataManager);
                                        break;
                                    case "Career Pathway":
                                        // The guard stops repeat taps while the pathway request is
                                        // running. The result decides the route. With exactly one
                                        // pathway and key 509 set to "1", that pathway opens
                                        // directly. With key 509 set to "2", the pathways are
                                        // searched for a group the user belongs to. In any other
                                        // case the pathway menu opens.
                                        if (!b_TileClicked)
                                        {
                                            b_TileClicked = true;
                                            layout.DataManager.b_ShowProgressPathwayStatus = false;
                                            //Get multiple pathways
                                            layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, NewSprocs.Get_Pathway, new List<Param>()
                                            {
                                                new Param("Id", 0),
                                                new Param("MultiId", layout.DataManager.MultiUser.MultiId)
                                            }, ar =>
                                            {
                                                var l_Pathway = layout.DataManager.DataAccess.GetList<GetPathwayResult>(ar);
                                                // One pathway without key 509 set to "1" is not
                                                // handled here. It falls through to the key 509 "2"
                                                // check below.
                                                if (l_Pathway.Count == 1)
                                                {
                                                    //Single pathway, go through pathway navigation
                                                    if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 509 && c.Value == "1"))
                                                    {
                                                        layout.GetPathwayData(layout, l_Pathway[0]);
                                                        return;
                                                    }
                                                }
                                                if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 509 && c.Value == "2"))
                                                {
                                                    //Multi-Pathway
                                                    layout.GetAllGroupData(layout, l_Pathway);
                                                }
                                                else
                                                {
                                                    //Single pathway, show the menu
                                                    page = new PathwayMenu(layout.DataManager);
                                                    layout.NavigatePage(page);
                                                }
                                            });
                                        }
                                        // Returns from the lambda, so the shared navigation step
                                        // after the switch never runs for this tile. Navigation
                                        // happens only inside the procedure callback.
                                        return;
                                    case "Miles":
                                        page = new PointsHub(layout.DataManager, layout._options);
                                        break;
                                    case "Quiz":
                                        page = new QuizHome(layout.DataManager);
                                        break;
                                    case "Help":
                                        page = new HelpFAQs(layout.DataManager);
                                        break;
                                    case "Vacancies":
                                        // Takes the last config entry with key 1095 and loads its
                                        // value as a URL in a bare WebView page. If there is no
                                        // entry, the page stays null and nothing opens.
                                        var link = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1095);
                                        if (link != null)
                                        {
                                            var uri = link.Value;

                                            // The string value converts implicitly to a URL web
                                            // view source. A malformed value is not checked here.
                                            var web = new WebView
                                            {
                                                Source = uri
                                            };
                                            page = new ContentPage() { Content = web };
                                        }
                                        break;
                                    case "Apprenticeships":
                                        // Same pattern as Vacancies, but reads the URL from the
                                        // last config entry with key 1147.
                                        var link_2 = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1147);
                                        if (link_2 != null)
                                        {
                                            var uri = link_2.Value;

                                            var web = new WebView
                                            {
                                                Source = uri
                                            };
                                            page = new ContentPage() { Content = web };
                                        }
                                        break;
                                    case "GenericUri":
                                        // Same pattern again, but reads the URL from the last
                                        // config entry with key 1249.
                                        var link_3 = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1249);
                                        if (link_3 != null)
                                        {
                                            var uri = link_3.Value;

                                            var web = new WebView
                                            {
                                                Source = uri
                                            };
                                            page = new ContentPage() { Content = web };
                                        }
                                        break;
                                    case "Account":
                                        {
                                            // The guard stops a second tap from building the
                                            // security page twice before the menu shows again.
                                            if (!b_TileClicked)
                                            {
                                                b_TileClicked = true;

                                                // Clear internal cookies so that they do not affect the security page, e.g. CurrentUser
                                                DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies>().Clear();

                                                var id = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
                                                var os = Device.RuntimePlatform;
                                                // The stored API token is decrypted with this
                                                // device's id as input. The token, the device id and
                                                // the platform name then go into the query string of
                                                // the security page URL.
                                                var token = DependencyService.Get<ISettingsManager>().DecryptToken(DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), id);
                                                // The origin part of the URL is built from the app's
                                                // bundle identifier. The device id appears twice in
                                                // the query string.
                                                var url = "https://account.learning.example/Security?Token=" + token + "&DeviceId=" + id + "&DeviceType=" + os + "&OriginUrl=http%3A%2F%2F" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier() + "-Account/Access&DeviceId=" + id;
                                                page = new AccountsSecurity(url);
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // The exclusion list holds only "Career Pathway". That tile
                                // navigates from its own callback, so every other tile navigates
                                // here.
                                if (!(new List<string>() { "Career Pathway" }).Contains(AlternativeName))
                                {
                                    layout.NavigatePage(page);
                                    // Another full garbage collection runs once the new page has
                                    // been queued for display.
                                    GC.Collect();
                                }
                            });
                        }
                    });
                }
            };

            return test;
        }

        /// <summary>
        /// Checks on a thread-pool task whether the API is enabled for this account and returns
        /// true when it is. Otherwise it queues an alert and returns false at once, without waiting
        /// for the user's answer. Any exception also gives false.
        /// </summary>
        private static async Task<bool> CheckIsApiEnabled(DataManager dm)
        {
            try
            {
                if (await System.Threading.Tasks.Task.Run(async () =>
                {
                    var api = new Classes.Api(dm);
                    return await api.IsApiEnabled();
                }))
                {
                    return true;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert returns true for the accept button, so only "OK" opens the
                    // account site in the browser. "Back" just closes the alert.
                    if (await Application.Current.MainPage.DisplayAlert("Account not configured", "Your account requires additional configuration to access this feature, please login to your account in a browser to continue setting it up.", "OK", "Back"))
                    {
                        Device.OpenUri(new Uri("https://account.learning.example"));
                    }
                });

                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion Generate Content Function

        #region Get Pathway Data

        /// <summary>
        /// Loads one pathway by chaining calls: groups, then folders, then icons, then items, and,
        /// for a single group, categories. Each call starts inside the previous one's callback, so
        /// the order is fixed. Folders, icons, items and categories are stored on the DataManager
        /// for the pages that open afterwards. Exceptions in a step end the chain silently.
        /// </summary>
        public void GetPathwayData(BaseMenuData layout, GetPathwayResult Pathway)
        {
            //Call all the procs we need
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Group, new List<Param>()
            {
                new Param("Pathway_Id", Pathway.Id),
                new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
            }, res =>
            {
                try
                {
                    // Groups are kept in this local list, not on the DataManager. Later callbacks
                    // read them through the closure.
                    var l_PathwayGroups = DataManager.DataAccess.GetList<PathwayGroup>(res);
                    //Get Folders
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Folder, new List<Param>()
                    {
                        new Param("Pathway_Id", Pathway.Id)
                    }, res2 =>
                    {
                        try
                        {
                            DataManager.l_PathwayFolders = DataManager.DataAccess.GetList<PathwayFolder>(res2);

                            //Get Icons that belong to the system
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Icon, new List<Param>()
                            {
                                new Param("Pathway_Id", Pathway.Id)
                            }, res3 =>
                            {
                                try
                                {
                                    DataManager.l_PathwayIcons = DataManager.DataAccess.GetList<PathwayIcon>(res3);

                                    // The item request starts from the UI thread. The branch
                                    // depends on whether the user's pathway has exactly one group.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        var l_ActionTypes = new List<string>();

                                        //Get Items
                                        if (l_PathwayGroups.Count == 1)
                                        {
                                            // Single-group branch: items, then categories. After
                                            // that it opens a folder menu, a category menu or a
                                            // carousel.
                                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Item, new List<Param>()
                                             {
                                                 new Param("Pathway_Id", Pathway.Id)
                                             }, res4 =>
                                             {
                                                 try
                                                 {
                                                     // Clear empties the list object held until now
                                                     // before a new list replaces it. Anything else
                                                     // holding the old list sees it empty.
                                                     DataManager.l_PathwayItems.Clear();
                                                     DataManager.l_PathwayItems = DataManager.DataAccess.GetList<PathwayItem>(res4);
                                                     foreach (var item in DataManager.l_PathwayItems)
                                                     {
                                                         // AlternativeAction starts as the raw action and is
                                                         // renamed for five known actions, for example
                                                         // "Label" becomes "Read Only". Action itself never
                                                         // changes, so the grouping below uses the raw names.
                                                         item.AlternativeAction = item.Action;
                                                         switch (item.Action)
                                                         {
                                                             case "Custom Elearning":
                                                                 item.AlternativeAction = "Elearning";
                                                                 break;

                                                             case "AuthorisationGroups":
                                                                 item.AlternativeAction = "Authorisations";
                                                                 break;

                                                             case "Resource Non Mandatory":
                                                                 item.AlternativeAction = "Resource";
                                                                 break;

                                                             case "Label":
                                                                 item.AlternativeAction = "Read Only";
                                                                 break;

                                                             case "NavigateNewWindowWithSSO":
                                                                 item.AlternativeAction = "External Links";
                                                                 break;
                                                         }
                                                     }
                                                     // Distinct raw actions in order of first appearance.
                                                     // Items with actions [Resource, Event, Resource]
                                                     // give [Resource, Event].
                                                     l_ActionTypes = DataManager.l_PathwayItems
                                                        .GroupBy(g => g.Action).Select(s => s.First().Action).ToList();

                                                     // Get catergory items
                                                     DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Category, new List<Param>()
                                                     {
                                                         new Param("Pathway_Id", Pathway.Id)
                                                     }, res5 =>
                                                     {
                                                         try
                                                         {
                                                             DataManager.l_PathwayCategories = DataManager.DataAccess.GetList<PathwayCategory>(res5);
                                                             Device.BeginInvokeOnMainThread(() =>
                                                             {
                                                                 // Root folders are the ones with no parent.
                                                                 var l_RootFolders = DataManager.l_PathwayFolders.Where(w => w.Parent_Id == null).ToList();
                                                                 // The folder count is taken for the first group
                                                                 // only. Any count other than one, including zero,
                                                                 // opens the generic folder menu over the root
                                                                 // folders. Exactly one folder skips straight to its
                                                                 // content.
                                                                 if (DataManager.l_PathwayFolders.Count(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id) != 1)
                                                                 {
                                                                     Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(DataManager, Pathway, l_RootFolders.Where(w => w.Parent_Id == null).ToList(), l_PathwayGroups, l_ActionTypes, null), DataManager));
                                                                     DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
                                                                 }
                                                                 else
                                                                 {
                                                                     // Go straight to page as there is only one
                                                                     var pf = DataManager.l_PathwayFolders.First(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id);
                                                                     // Keeps items that belong to the first group, sit
                                                                     // directly under it (their parent id equals the
                                                                     // group id), and have a category.
                                                                     var l_PathwayItems = DataManager.l_PathwayItems.Where(w => w.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Parent_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Category_Id != null).ToList();
                                                                     if (l_PathwayItems.Any())
                                                                     {
                                                                         // One entry per distinct category id. Items with
                                                                         // category ids [4, 4, 9] give [4, 9], and the
                                                                         // matching categories build the category menu.
                                                                         var l_PCIds = l_PathwayItems.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                                                                         var l_PathwayCategories = DataManager.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();
                                                                         Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayCategoryMenu(DataManager, l_PathwayCategories, pf, l_PathwayGroups[0]), DataManager));
                                                                     }
                                                                     else
                                                                     {
                                                                         //If nothing is loaded in, show blank
                                                                         int i_TypesCalled = 0;
                                                                         bool b_GettingProds = false;
                                                                         foreach (var act in l_ActionTypes)
                                                                         {
                                                                             switch (act)
                                                                             {
                                                                                 case "Resource":
                                                                                 case "Resource Category":
                                                                                     DataManager.DataAccess.CallProcedure(DataManager.SessionId, Bravatec.Xamarin.Forms.Sprocs.GetMultiUserResourcesViewed, new List<Param>()
                                                                                     {
                                                                                         new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                                                                     }, result1 =>
                                                                                     {
                                                                                         DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result1);
                                                                                         i_TypesCalled++;
                                                                                     });
                                                                                     break;
                                                                                 case "Elearning":
                                                                                 case "Custom Elearning":
                                                                                     // Valid products are fetched only when the list is
                                                                                     // null, or when it is empty and no fetch is running.
                                                                                     // A second e-learning action type seen during the
                                                                                     // same fetch counts itself done at once.
                                                                                     if (DataManager.l_PathwayValidProducts == null || (DataManager.l_PathwayValidProducts.Count == 0 && !b_GettingProds))
                                                                                     {
                                                                                         b_GettingProds = true;
                                                                                         DataManager.DataAccess.CallProcedure(DataManager.SessionId, Bravatec.Xamarin.Forms.Sprocs.GetMultiUserValidProducts, new List<Param>()
                                                                                    {
                                                                                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                                                                        new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true)
                                                                                    }, result2 =>
                                                                                         {
                                                                                             var l_ValidProducts = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2);
                                                                                             foreach (var vp in l_ValidProducts)
                                                                                             {
                                                                                                 //Double check it hasn't already been added
                                                                                                 if (!DataManager.l_PathwayValidProducts.Any(c => c.ProductId == vp.ProductId))
                                                                                                 {
                                                                                                     DataManager.l_PathwayValidProducts.Add(new ValidProduct
                                                                                                     {
                                                                                                         ProductId = vp.ProductId,
                                                                                                         CustomCourseId = 0,
                                                                                                         CurrentStatus = vp.CurrentStatus,
                                                                                                         PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
                                                                                                     });
                                                                                                 }
                                                                                             }

                                                                                             // Custom courses are requested only after products
                                                                                             // are merged. This action type is counted once,
                                                                                             // after both calls finish.
                                                                                             DataManager.DataAccess.CallProcedure(DataManager.SessionId, Sprocs.GetMultiUsersValidCustomCourses, new List<Param>()
                                                                                             {
                                                                                                 new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                                                                             }, result3 =>
                                                                                            {
                                                                                                // Clears the fetch flag once the custom courses have
                                                                                                // arrived.
                                                                                                b_GettingProds = false;
                                                                                                var l_ValidCustomProducts = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result3);
                                                                                                foreach (var vp in l_ValidCustomProducts)
                                                                                                {
                                                                                                   //Double check it hasn't already been added
                                                                                                   if (!DataManager.l_PathwayValidProducts.Any(c => c.CustomCourseId == vp.CustomCoursesId))
                                                                                                    {
                                                                                                        DataManager.l_PathwayValidProducts.Add(new ValidProduct
                                                                                                        {
                                                                                                            ProductId = 0,
                                                                                                            CustomCourseId = vp.CustomCoursesId,
                                                                                                            CurrentStatus = vp.CurrentStatus,
                                                                                                            PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString())
                                                                                                        });
                                                                                                    }
                                                                                                }
                                                                                                i_TypesCalled++;
                                                                                            });
                                                                                         });
                                                                                     }
                                                                                     else
                                                                                     {
                                                                                         i_TypesCalled++;
                                                                                     }
                                                                                    break;
                                                                                 case "Event":
                                                                                     // The event config and the passed event courses are
                                                                                     // loaded one after the other. The type counts as
                                                                                     // done only after the second result is stored.
                                                                                     DataManager.DataAccess.CallProcedure(DataManager.SessionId, Bravatec.Xamarin.Forms.Sprocs.GetEventConfig, new List<Param>()
                                                                                     {
                                                                                         new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                                                                     }, result4 =>
                                                                                     {
                                                                                         DataManager.l_CurrentEventConfig = DataManager.DataAccess.GetList<EventConfig>(result4);

                                                                                         DataManager.DataAccess.CallProcedure(DataManager.SessionId, Bravatec.Xamarin.Forms.Sprocs.GetMultiUserEventsPassed, new List<Param>()
                                                                                         {
                                                                                             new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                                                                         }, result6 =>
                                                                                         {
                                                                                             DataManager.l_EventCourseNamesPassed = DataManager.DataAccess.GetList<CreateEventCoursesNamesResult>(result6);
                                                                                             i_TypesCalled++;
                                                                                         });
                                                                                     });
                                                                                     break;
                                                                                 case "Authorisations":
                                                                                     DataManager.DataAccess.CallProcedure(DataManager.SessionId, Bravatec.Xamarin.Forms.Sprocs.GetAuthorisationAssignViews, new List<Param>()
                                                                                     {
                                                                                         new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                                                                     }, result7 =>
                                                                                     {
                                                                                         DataManager.l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result7);
                                                                                         i_TypesCalled++;
                                                                                     });
                                                                                     break;
                                                                                 // Appraisals, AuthorisationGroups and any other
                                                                                 // action need no preload here, so each is counted at
                                                                                 // once.
                                                                                 case "Appraisals":
                                                                                     i_TypesCalled++;
                                                                                     break;
                                                                                 case "AuthorisationGroups":
                                                                                     i_TypesCalled++;
                                                                                     break;
                                                                                 default:
                                                                                     i_TypesCalled++;
                                                                                     break;
                                                                             }
                                                                         }

                                                                         // Checks every half second. Returning true keeps the
                                                                         // timer running until every action type has
                                                                         // reported. Returning false stops it after the
                                                                         // carousel is pushed.
                                                                         Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                                                                         {
                                                                             if (i_TypesCalled < l_ActionTypes.Count)
                                                                             {
                                                                                 return true;
                                                                             }
                                                                             // The carousel gets the single folder and the first
                                                                             // group. The items and preloaded lists are read from
                                                                             // the DataManager.
                                                                             Page page = new PathwayCarousel(DataManager, pf, l_PathwayGroups[0]);
                                                                             Application.Current.MainPage.Navigation.PushAsync(page);
                                                                             return false;
                                                                         });
                                                                     }
                                                                 }
                                                             });
                                                         }
                                                         catch { }
                                                     });
                                                 }
                                                 catch { }
                                             });
                                        }
                                        else
                                        {
                                            // Multi-group branch: items are loaded without the
                                            // AlternativeAction mapping. The config key 546 with
                                            // value "1" decides the view.
                                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Item, new List<Param>()
                                             {
                                                 new Param("Pathway_Id", Pathway.Id)
                                             }, res4 =>
                                             {
                                                 DataManager.l_PathwayItems.Clear();
                                                 DataManager.l_PathwayItems = DataManager.DataAccess.GetList<PathwayItem>(res4);

                                                 l_ActionTypes = DataManager.l_PathwayItems
                                                    .GroupBy(g => g.Action).Select(s => s.First().Action).ToList();

                                                 var l_RootFolders = DataManager.l_PathwayFolders.Where(w => w.Parent_Id == null).ToList();
                                                 Device.BeginInvokeOnMainThread(() =>
                                                 {
                                                     // Without key 546 set to "1", the folder menu shows
                                                     // every root folder across all groups.
                                                     if (!DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 546 && c.Value == "1"))
                                                     {
                                                         Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(DataManager, Pathway, l_RootFolders, l_PathwayGroups, l_ActionTypes), DataManager));
                                                         DataManager.RecordActivity(EventHub.ButtonClickId, "Pathway Button - Pathway Group");
                                                     }
                                                     else
                                                     {
                                                         // With the key set, exactly one group must have the
                                                         // user as a member. Zero or several member groups
                                                         // show the allocation notice instead.
                                                         if (l_PathwayGroups.Count(c => c.Is_Member) == 1)
                                                         {
                                                             var pg = l_PathwayGroups.First(c => c.Is_Member);
                                                             var pf = DataManager.l_PathwayFolders.FirstOrDefault(f => f.Pathway_Group_Id == pg.Pathway_Group_Id && f.Parent_Id == null);
                                                             // If the member group has no root folder, the method
                                                             // stops and nothing opens.
                                                             if (pf == null)
                                                             {
                                                                 return;
                                                             }
                                                             else
                                                             {
                                                                 // Shows the children of the group's root folder, and
                                                                 // passes only the member groups.
                                                                 l_RootFolders = DataManager.l_PathwayFolders.Where(w => w.Parent_Id == pf.Id).ToList();
                                                                 Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(DataManager, Pathway, l_RootFolders, l_PathwayGroups.Where(w => w.Is_Member).ToList(), l_ActionTypes), DataManager));
                                                             }
                                                         }
                                                         else
                                                         {
                                                             Application.Current.MainPage.DisplayAlert("Notice", "Your account hasn't been allocated correctly. Please contact support", "OK");
                                                         }
                                                     }
                                                 });
                                             });
                                        }
                                    });
                                }
                                catch { }
                            });
                        }
                        catch { }
                    });
                }
                catch { }
            });
        }

        #endregion Get Pathway Data

        #region Clicked Tile Method

        /// <summary>
        /// Finds the first pathway with a group the user belongs to and loads that pathway. Each
        /// pass asks for the groups of the first pathway. If the user is a member, GetPathwayData
        /// runs. If not, the first pathway is removed and the method calls itself on the rest. The
        /// caller's list is changed in place, so [A, B] becomes [B] after a miss on A. An empty
        /// list shows a notice.
        /// </summary>
        public void GetAllGroupData(BaseMenuData layout, List<GetPathwayResult> l_Pathway)
        {
            if (l_Pathway.Count > 0)
            {
                List<PathwayGroup> l_Groups = new List<PathwayGroup>();
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_Pathway_Group, new List<Param>()
                {
                    new Param("Pathway_Id", l_Pathway[0].Id),
                    new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
                }, res =>
                {
                    l_Groups = DataManager.DataAccess.GetList<PathwayGroup>(res);
                    if (l_Groups.Any(c => c.Is_Member))
                    {
                        //Get pathway groups
                        layout.GetPathwayData(layout, l_Pathway[0]);
                    }
                    else
                    {
                        l_Pathway.RemoveAt(0);
                        GetAllGroupData(layout, l_Pathway);
                    }
                });
            }
            else
            {
                //Send an alert if nothing found
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert("Notice", "No Pathway has been assigned to you", "OK");
                });
            }
        }

        #endregion Clicked Tile Method

        #region Navigate Page Function

        /// <summary>
        /// Everything runs on the UI thread. A null page does nothing. Otherwise pages above the
        /// root are popped one by one until MenuInstance or an empty stack is reached, and then the
        /// page is pushed.
        /// </summary>
        public void NavigatePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (page == null) return;

                // Flush the nav stack if any pages in it beyond the menu screen - at index 1
                var list = CurrentPage.Navigation.NavigationStack.ToList();
                if (list.Count > 1)
                {
                    // Ignore menu page if <root> which is at the navstack<0> index
                    list.RemoveAt(0);
                    foreach (var item in list)
                    {
                        // To ensure that a crash doesnt happen when a new site is connected to the application and doesnt have a home page
                        if (MenuInstance != null && item == MenuInstance)
                        {
                            break;
                        }

                        // Was throwing xamarin app when there was only one item in the list and had allowed this item to be removed
                        if (item.Navigation.NavigationStack.Any())
                        {
                            // Pops are started without awaiting and without animation. The push
                            // below is issued right after them, not after they finish.
                            item.Navigation.PopAsync(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Now show the new page
                CurrentPage.Navigation.PushAsync(page);
            });
        }

        #endregion Navigate Page Function

        /// <summary>
        /// A user counts as a multi-user whenever the DataManager holds a MultiUser object.
        /// </summary>
        public bool IsMultiUser()
        {
            return DataManager.MultiUser != null;
        }

        /// <summary>
        /// Asks the server for the multi-user's notification email. If a non-blank email comes
        /// back, it is stored on the user and the menu renders. If the first row has no email, the
        /// details form is shown. A null list or any exception renders the menu without asking.
        /// </summary>
        public void CheckAccountInfo(MenuEventArgs data)
        {
            data.DataManager.DataAccess.CallProcedure(data.DataManager.SessionId, NewSprocs.Get_MultiUsers_Notification_Email_Address, new List<Param>{
                new Param("MultiUserId", ((MultiUser)data.DataManager.MultiUser).MultiUserId)
            }, ar =>
            {
                try
                {
                    var l_Details = data.DataManager.DataAccess.GetList<Details>(ar);
                    if (l_Details == null)
                    {
                        RenderMenu(data.Menu);
                        return;
                    }
                    if (l_Details.Count > 0 && !string.IsNullOrWhiteSpace(l_Details[0].Email))
                    {
                        data.DataManager.MultiUser.NotificationEmail = l_Details[0].Email;
                        RenderMenu(data.Menu);
                    }
                    else
                    {
                        RequestAccountInfo(data, l_Details[0]);
                    }
                }
                catch { RenderMenu(data.Menu); }
            });
        }

        /// <summary>
        /// Opens the personal details page as a modal over the menu. The delegate it receives
        /// renders the menu and returns true.
        /// </summary>
        void RequestAccountInfo(MenuEventArgs data, Details details)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                data.Menu.Navigation.PushModalAsync(new PersonalDetails((DataManager)data.DataManager, details, new Delegate<object>(() =>
                {
                    RenderMenu(data.Menu);
                    return true;
                })));
            });
        }

        /// <summary>
        /// Menu layout is always built on the UI thread. A null menu is ignored.
        /// </summary>
        void RenderMenu(Bravatec.Xamarin.Forms.Menu.Menu menu)
        {
            if (menu == null) return;
            Device.BeginInvokeOnMainThread(menu.CreateMenuLayout);
        }

        #region Has Descendants

        /// <summary>
        /// Only multi-users are checked. The request sends both the multi id and the multi-user id,
        /// and the fixed completion handler below receives the result. The callback parameter is
        /// not passed to the call.
        /// </summary>
        public void CallHasDescendants(AsyncCallback callback = null)
        {
            if (IsMultiUser() == false)
            {
                return;
            }
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.GetDirectDescendants, new List<Param>()
            {
                new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId),
                new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
            }, GetDirectDescendantsCompleted);
        }

        void GetDirectDescendantsCompleted(IAsyncResult result)
        {
            try
            {
                var users = DataManager.DataAccess.GetList<Base_MultiUsersHierarchyInfoLiteExtended>(result);
                // HasDescendants is true when at least one direct descendant row comes back.
                // Failures go to the DataManager's generic fault handler, and the flag is left
                // unchanged.
                DataManager.MultiUser.HasDescendants = users.Count > 0;
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion Has Descendants

        #region Notification Bubbles

        /// <summary>
        /// Only multi-users get bubble counts. The request is scoped to the application id in the
        /// options. A caller-supplied callback replaces the default handler, which then does not
        /// run.
        /// </summary>
        public void UpdateNotificationBubbles(AsyncCallback callback = null)
        {
            try
            {
                // Only display for multi-users
                if (IsMultiUser() == false)
                {
                    return;
                }
                //Get new notification bubbles
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, NewSprocs.Get_MultiUser_Notification_Bubble_Counts, new List<Param>()
                {
                    new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                    new Param("Application_Id", DataManager.Options.ApplicationId)
                }, callback ?? GetNotificationStatusCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetNotificationStatusCompleted(IAsyncResult result)
        {
            try
            {
                var dataBubbles = DataManager.DataAccess.GetList<NotificationBubble>(result);
                // An empty or null result leaves the stored bubbles, tiles and sidebar counts as
                // they were.
                if (dataBubbles == null || dataBubbles.Count == 0) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    DataManager.MultiUser.NotificationBubbles = dataBubbles;
                    // The bubbles are saved on the user even when no menu exists yet. Only the
                    // tile and sidebar updates need the latest menu.
                    if (Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu == null)
                    {
                        return;
                    }
                    // Reset to 0 to make sure correct count added up for all notification methods
                    IDevice.SetNotificationBadgeCount(0);

                    // Only tiles that show notifications and have both a view and an update
                    // callback are refreshed. Each gets the bubbles whose description contains its
                    // token.
                    foreach (var tile in Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData.Tiles.Where(k => k.DisplayNotifications == true && k.UpdateNotification != null && k.NotificationView != null))
                    {
                        tile.UpdateNotification(dataBubbles.Where(b => b.Description.Contains(tile.Token)).ToList());
                    }

                    // For each sidebar item with a non-empty token, the positive counts of
                    // matching bubbles are added up. Counts 3 and 5 show "8", 120 shows "99+", and
                    // 0 hides the marker.
                    foreach (var msi in Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData.SidebarData.Items.Where(w => w.Token != ""))
                    {
                        msi.NotificationCount = "";
                        var count = 0;
                        foreach (var item in dataBubbles.Where(w => w.Description.Contains(msi.Token)))
                        {
                            if (item.Counted > 0)
                            {
                                count = count + item.Counted;
                            }
                        }
                        msi.NotificationCount = count > 99 ? "99+" : count > 0 ? count.ToString() : "";
                        msi.ShowNotification = msi.NotificationCount.Length > 0;
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion Notification Bubbles

        #region Sidebar Items

        public static int GetNotificationBubbleCount(MenuSidebarItem tile)
        {
            // Default to 0, if not use the value supplied
            var notificationCount = 0;
            // Sets the tile's sidebar callback to total the bubbles it is given. The total goes
            // into the local variable captured by the callback.
            tile.UpdateSideBarNotification = (bubbles) =>
            {
                notificationCount = TotalNotifications(bubbles);
            };

            return notificationCount;
        }

        /// <summary>
        /// Builds a square grid sized by NotificationSize for the tile's count. It marks the tile
        /// as showing notifications and sets an update callback that shows or hides a coloured
        /// circle with the count. The grid is returned as the tile's notification view.
        /// </summary>
        public static View AddGenericNotificationBubble(Options options, MenuTile tile)
        {
            var notificationGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(options.NotificationSize) } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(options.NotificationSize) } },
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
            };

            var cmlbl = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, FontSize = options.NotificationTextSize, TextColor = options.NotificationTextColor, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
            var cm = new CircleImage
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = options.NotificationSize,
                HeightRequest = options.NotificationSize,
                Aspect = Aspect.AspectFill,
                BorderColor = options.NotificationBackgroundColor,
                FillColor = options.NotificationBackgroundColor,
                BorderThickness = 0f,
                HorizontalOptions = LayoutOptions.Center
            };

            Button notificationCountButton = new Button
            {
                HeightRequest = options.NotificationSize,
                WidthRequest = options.NotificationSize,
                TextColor = options.NotificationTextColor,
                BackgroundColor = options.NotificationBackgroundColor,
                FontSize = options.NotificationTextSize,
                CornerRadius = options.NotificationBorderRadius,
                Opacity = options.NotificationOpacity
            };

            tile.DisplayNotifications = true;
            tile.NotificationView = notificationGrid;
            tile.UpdateNotification = (bubbles) =>
                {
                    var notificationCount = TotalNotifications(bubbles);

                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // A total of zero removes the circle and label and leaves the badge
                            // alone.
                            if (notificationCount == 0)
                            {
                                notificationGrid.Children.Remove(cm);
                                notificationGrid.Children.Remove(cmlbl);
                                return;
                            }

                            // The badge rises by one for each tile with a non-zero total, not by
                            // the tile's count. After the reset, two tiles with 4 and 7 leave the
                            // badge at 2. This happens only when a badge count is available and an
                            // account is saved.
                            if (IDevice.GetNotificationBadgeCount() != null && Login.HasAccountSaved())
                            {
                                IDevice.SetNotificationBadgeCount(IDevice.GetNotificationBadgeCount() + 1);
                            }

                            // Counts of 100 or more make the button font one point smaller than
                            // the configured size.
                            notificationCountButton.FontSize = (options.NotificationTextSize - (notificationCount < 100 ? 0 : 1));

                            notificationGrid.Children.Add(cm, 0, 0);
                            notificationGrid.Children.Add(cmlbl, 0, 0);
                            // The circle and label share cell 0,0, so the label sits on the
                            // circle. Totals of 100 and up read "99+".
                            cmlbl.Text = notificationCount < 100 ? notificationCount.ToString() : "99+";
                        });
                };

            return tile.NotificationView;
        }

        /// <summary>
        /// Adds only positive Counted values, and gives 0 for a null or empty list. Counts [2, -1,
        /// 5] give 7.
        /// </summary>
        public static int TotalNotifications(List<NotificationBubble> bubbles)
        {
            // Default to 0, if not use the value supplied
            if (bubbles == null || bubbles.Count == 0) return 0;
            var count = 0;

            foreach (var item in bubbles)
            {
                if (item.Counted > 0)
                {
                    count = count + item.Counted;
                }
            }

            return count;
        }

        /// <summary>
        /// After more than ten seconds away, the launch action runs instead of a resume. A
        /// 12-second gap relaunches, and a 5-second gap resumes. On resume the current menu reruns
        /// its appearing logic and the DataManager processes any push notification info. Exceptions
        /// are swallowed, and a missing menu or DataManager ends it quietly.
        /// </summary>
        public static void HandleResume(DateTime lastActive, Action launch)
        {
            var diff = (DateTime.Now - lastActive);
            if (diff.TotalSeconds > 10)
            {
                launch();
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var menu = Bravatec.Xamarin.Forms.Menu.Menu.Instance;

                    if (menu == null)
                    {
                        return;
                    }

                    // Rerunning the appearing logic also reruns the appear handlers, including the
                    // bubble refresh and the tap guard reset.
                    menu.HandleAppearing();

                    var dataManager = Bravatec.Xamarin.Forms.Menu.Menu.DataManager as DataManager;
                    if (dataManager == null)
                    {
                        return;
                    }

                    dataManager.HandlePushNotificationSuppliedInfo();
                }
                catch
                {
                }
            });
        }

        #endregion Sidebar Items
    }
}

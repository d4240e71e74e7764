/*
 * Extends the shared data manager with the app-wide state for the shell: lists of data cached for
 * pages, a lazily built network manager, and flags read by other screens. It also handles the
 * user-facing flows that go through settings storage via ISettingsManager. These flows are logout,
 * a JSON list of stored sessions, and ids saved from push notifications that open a page on the
 * next call. Errors are sent to App Center when it and its crash module are enabled, and then
 * shown as alerts on the main thread. A session-expired error sends the user back to login, or
 * shows a sign-in alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Microsoft.AppCenter;
using Plugin.Media;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using System.Threading;
using Plugin.Permissions;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Derives from the base DataManager and passes every constructor argument straight to it; the
    /// Options property below reads the base _options field through a cast.
    /// </summary>
    public class DataManager : Bravatec.Xamarin.Forms.DataManager
    {
        /// <summary>
        /// The settings key under which the whole list of stored sessions is saved as one JSON
        /// array of UserSessionStorage.
        /// </summary>
        public const string SessionStoreFileName = "session-store.json";
        /// <summary>
        /// Static, so it is shared by every instance; it is filled lazily by GetSettingsManager,
        /// and GenericFaultHandling also assigns it directly.
        /// </summary>
        private static ISettingsManager _settingsManager;

        public bool b_Pushed = false;
        public List<Resources> l_VideoItems;
        public List<Bravatec.Xamarin.Forms.Playlist> l_Playlists;

        public List<Generic_Configuration_Keys> l_GenericConfigKeys = new List<Generic_Configuration_Keys>();
        public List<Generic_Configuration_Tables> l_GenericConfigTables = new List<Generic_Configuration_Tables>();
        public List<Generic_Configuration> l_GenericConfig = new List<Generic_Configuration>();
        public List<MIRIVOGenericConfig> l_MirivoGenericConfig = new List<MIRIVOGenericConfig>();

        public List<ResourceCategories> l_ResourceCategories = new List<ResourceCategories>();
        public List<TrainingRecordDocument> TrainingRecordDocuments = new List<TrainingRecordDocument>();
        public List<Resources> l_Resources = new List<Resources>();
        public List<Resources> l_ResourcesAssigned = new List<Resources>();
        public List<int> l_LoadedResourceCategories = new List<int>();
        public List<ProductsUsed> l_ProductsUsed = new List<ProductsUsed>();

        public List<ValidProduct> l_ValidProducts = new List<ValidProduct>();
        public List<ValidProduct> l_PathwayValidProducts = new List<ValidProduct>();

        public List<MIRIVOMobileSiteHierarchyStatsQueryResult> l_SiteStats = new List<MIRIVOMobileSiteHierarchyStatsQueryResult>();
        public List<Site_View> l_IncidentSites = new List<Site_View>();

        public List<Generic_Configuration> l_MultiAuthResourceConfig = new List<Generic_Configuration>();
        internal List<AuthorisationsAssign_View> l_DescendantAssigns = new List<AuthorisationsAssign_View>();
        public List<AuthorisationsAssign_View> l_UserAssigns = new List<AuthorisationsAssign_View>();
        internal List<AppraisalAssignView> l_UserAppraisalAssigns = new List<AppraisalAssignView>();
        public List<AuthorisationGroups> l_MultiAuthGroups = new List<AuthorisationGroups>();
        public List<Authorisations> l_MultiAuths = new List<Authorisations>();
        public List<GetMultiUserResourcesViewedResult> l_ResourceIdsViewed = new List<GetMultiUserResourcesViewedResult>();
        public List<CreateEventCoursesNamesResult> l_EventCourseNamesPassed = new List<CreateEventCoursesNamesResult>();

        private readonly SemaphoreSlim gate = new SemaphoreSlim(1);
        internal List<MultiUserSummary> l_AllUsers = new List<MultiUserSummary>();
        internal List<MultiUser> l_AllMuIds = new List<MultiUser>();
        internal List<Site_View> l_Sites = new List<Site_View>();
        internal List<Division> l_Divisions = new List<Division>();
        internal List<Position> l_Positions = new List<Position>();
        internal List<SurveyList> l_CurrentSurveys = new List<SurveyList>();
        internal bool b_RefreshAppraisalAssignList = false;
        internal bool b_AuthResourcesCalled = false;

        public List<RSSNewsFeed> l_CachedIndustryNews = new List<RSSNewsFeed>();
        public List<Resources> l_CachedIndustryResources = new List<Resources>();

        private bool portraitView = false;
        private bool landscapeView = false;

        public bool b_ShowIncidents = false;
        public bool b_ShowProgressPathwayStatus = false;

        private int _isBusy = 0;

        public NavigationPage NavCtr;

        internal StaffDiscountCard rc_RewardCard;
        private NetworkManager _networkManager;

        public List<PathwayItem> l_PathwayItems = new List<PathwayItem>();
        public List<PathwayGroup> l_PathwayGroups = new List<PathwayGroup>();
        public List<PathwayIcon> l_PathwayIcons = new List<PathwayIcon>();
        public List<PathwayFolder> l_PathwayFolders = new List<PathwayFolder>();
        public List<PathwayCategory> l_PathwayCategories = new List<PathwayCategory>();
        public List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();
        public List<GenericLink> l_CompletePathwayGroups = new List<GenericLink>();
        public List<Resources> l_ResourcesFromCategory = new List<Resources>();

        public bool b_NetworkChanging = false;
        public GetPathwayResult p_CurrentPathway;
        public List<ActivityView> l_ActivityEvents = new List<ActivityView>();
        public ActivityView av_SummaryCount = new ActivityView();
        public bool b_ShowActivityBubble = false;

        /// <summary>
        /// Resolves the settings service once and reuses it on later calls.
        /// </summary>
        private static ISettingsManager GetSettingsManager() => _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());
        /// <summary>
        /// Strict comparison, so a square page counts as not portrait; for example, 400 by 800
        /// gives true and 800 by 800 gives false.
        /// </summary>
        private static bool IsPortrait(Page p) => p.Width < p.Height;
        public int? CurrentCourseId { get; set; }

        /// <summary>
        /// Built on the first get. A manager assigned through the setter replaces it and does not
        /// get the status-change handler that GenerateDefaultNetworkManager attaches.
        /// </summary>
        public NetworkManager NetworkManager
        {
            get => _networkManager ?? (_networkManager = GenerateDefaultNetworkManager());
            set => _networkManager = value;
        }

        /// <summary>
        /// True only when a multi user is set and its MultiId equals this one fixed value; it is
        /// always false when MultiUser is null.
        /// </summary>
        public bool HidePersonalProfile
        {
            get
            {
                var hidePersonalProfile = false;
                if (MultiUser != null && MultiUser.MultiId == 88555)
                {
                    hidePersonalProfile = true;
                }

                return hidePersonalProfile;
            }
        }

        public Options Options
        {
            // An explicit cast, so if _options holds an object of another type the getter throws
            // InvalidCastException.
            get => (Options)_options;
            set => _options = value;
        }

        public DataManager(string sessionId, Options options, MultiUserExtended multiUser, Bravatec.Xamarin.Forms.Single singleUser, DataAccess dataAccess = null)
            : base(sessionId, options, multiUser, singleUser, dataAccess)
        {
        }

        /// <summary>
        /// Wires the manager's own NetworkStatusChange event back into its HandleNetworkChange.
        /// Events with null args or a null NewStatus are dropped before that call.
        /// </summary>
        private NetworkManager GenerateDefaultNetworkManager()
        {
            var manager = new NetworkManager();
            manager.NetworkStatusChange += (sender, e) =>
            {
                if (e == null || e.NewStatus == null)
                {
                    return;
                }

                manager.HandleNetworkChange(e.NewStatus);
            };
            return manager;
        }

        public void Logout(Bravatec.Xamarin.Forms.Menu.MenuData data)
        {
            // The whole flow runs on the main thread because it starts with an alert; choosing
            // Cancel leaves every stored value untouched.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await Application.Current.MainPage.DisplayAlert("Log out", "Are you sure?", "Yes", "Cancel");
                if (!answer)
                {
                    return;
                }

                RecordActivity(11, "Log Out Button Clicked");
                // A single user's name takes precedence over the multi user's; with neither set,
                // the password is cleared under an empty username.
                var username = MultiUser != null ? MultiUser.UserName : "";
                if (SingleUser != null)
                {
                    username = SingleUser.UserName;
                }

                // The saved username, password, API token and remember-me flag are cleared, so the
                // next start has no stored login. The four pending push ids are cleared too, so
                // HandlePushNotificationSuppliedInfo will not open a page after logout. All of
                // this happens before the try block, so it holds even if the steps below throw.
                DependencyService.Get<ISettingsManager>().Save("BRAVATECMobileConsoleUsername", "");
                DependencyService.Get<ISettingsManager>().SavePassword(username, "");
                DependencyService.Get<ISettingsManager>().Save("ApiAuthToken", "");
                DependencyService.Get<ISettingsManager>().Save("RememberMe", "");

                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "");
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushNewsIdToLaunch", "");
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdSubmitted", "");
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdApproved", "");

                try
                {
                    BaseMenuData.UnauthenticateSessions(this);
                    // Without a "login" action the method returns here, so cookies are cleared
                    // only after the login action has been invoked.
                    if (data.Actions == null || !data.Actions.ContainsKey("login"))
                    {
                        return;
                    }

                    data.Actions["login"].Invoke();
                    DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies>().Clear();
                }
                catch
                {
                    // ignored
                }
            });
        }

        /// <summary>
        /// Read, append, write back. There is no duplicate check, so adding the same session twice
        /// stores two entries. If the stored value cannot be read, LoadStoredSessions gives null
        /// and the store is overwritten with just this session.
        /// </summary>
        public static void AddSession(UserSessionStorage session)
        {
            var storedSessions = LoadStoredSessions() ?? new List<UserSessionStorage>();
            storedSessions.Add(session);

            GetSettingsManager().Save(SessionStoreFileName, JsonConvert.SerializeObject(storedSessions));
        }

        /// <summary>
        /// Matches on the Session value only and drops every entry with it, duplicates included.
        /// The store is rewritten even when nothing matched.
        /// </summary>
        public static void RemoveSessionForUser(UserSessionStorage session)
        {
            var storedSessions = LoadStoredSessions() ?? new List<UserSessionStorage>();
            storedSessions = storedSessions.Where(w => w.Session != session.Session).ToList();

            GetSettingsManager().Save(SessionStoreFileName, JsonConvert.SerializeObject(storedSessions));
        }

        /// <summary>
        /// Any failure while loading or parsing is swallowed and turned into null, so callers must
        /// handle null as well as an empty list.
        /// </summary>
        public static List<UserSessionStorage> LoadStoredSessions()
        {
            try
            {
                return JsonConvert.DeserializeObject<List<UserSessionStorage>>(GetSettingsManager().Load(SessionStoreFileName));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a fresh copy of all stored sessions with no filtering by user, and an empty list
        /// instead of null.
        /// </summary>
        public static List<UserSessionStorage> LoadStoredSessionsForUser() => LoadStoredSessions()?.ToList() ?? new List<UserSessionStorage>();

        /// <summary>
        /// Checks the four saved ids in a fixed order: message, news, submitted upload, approved
        /// upload. Only the first that parses as an int is handled per call, and the rest stay
        /// saved for a later call. For example, with the message id empty and the news id "42", the
        /// first TryParse fails and a NewsPage for 42 is opened.
        /// </summary>
        public async void HandlePushNotificationSuppliedInfo()
        {
            var s_MessageIdToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushMessageIdToLaunch");
            var s_NewsIdToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushNewsIdToLaunch");
            var s_UserUploadIdSubmittedToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushUserUploadIdSubmitted");
            var s_UserUploadIdApprovedToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushUserUploadIdApproved");

            var navigation = Application.Current.MainPage.Navigation;
            // Each branch pops to the root and clears its own key before pushing, so the same
            // notification does not open the page a second time.
            if (int.TryParse(s_MessageIdToLaunch, out var i_MessageIdToLaunch))
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    await navigation.PopToRootAsync();
                }

                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "");
                // After the pop, only the root can remain; if that is a MessagesPage it reloads
                // its messages before the new MessagesPage is pushed on top.
                if (Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(m => m is MessagesPage) != null)
                {
                    ((MessagesPage)Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(m => m is MessagesPage))?.LoadMessages();
                }

                await navigation.PushAsync(new MessagesPage(this, i_MessageIdToLaunch));
            }
            else if (int.TryParse(s_NewsIdToLaunch, out var i_NewsIdToLaunch))
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    await navigation.PopToRootAsync();
                }

                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushNewsIdToLaunch", "");
                await navigation.PushAsync(new NewsPage(this, i_NewsIdToLaunch, 0));
            }
            else if (int.TryParse(s_UserUploadIdSubmittedToLaunch, out var i_UserUploadIdSubmittedToLaunch))
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    await navigation.PopToRootAsync();
                }

                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdSubmitted", "");
                // The submitted upload id goes in the second constructor argument.
                await navigation.PushAsync(new SocialLearning(this, i_UserUploadIdSubmittedToLaunch));
            }
            else if (int.TryParse(s_UserUploadIdApprovedToLaunch, out var i_UserUploadIdApprovedToLaunch))
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    await navigation.PopToRootAsync();
                }

                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdApproved", "");
                // The approved upload id goes in the third argument, with 0 in the second.
                await navigation.PushAsync(new SocialLearning(this, 0, i_UserUploadIdApprovedToLaunch));
            }
        }

        /// <summary>
        /// Tracks the error only when both AppCenter and Crashes report enabled; the Crashes check
        /// is skipped once AppCenter is off. Any exception from TrackError is discarded.
        /// </summary>
        public static async Task LogExceptionToAppCenter(Exception ex)
        {
            var appCenterEnabled = await AppCenter.IsEnabledAsync();
            if (appCenterEnabled)
            {
                appCenterEnabled = await Crashes.IsEnabledAsync();
            }

            if (appCenterEnabled)
            {
                try
                {
                    Crashes.TrackError(ex);
                }
                catch { }//do nothing
            }
        }

        /// <summary>
        /// The exception is always logged first. Without a MainPage nothing is shown. Otherwise a
        /// session-expired error leads to login or logout, and any other error shows a generic
        /// alert.
        /// </summary>
        public void GenericFaultHandling(Exception ex)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DataManager.LogExceptionToAppCenter(ex);

                var v_Page = Application.Current.MainPage;

                if (v_Page == null)
                {
                    return;
                }

                // Session expiry is detected only by this exact message text; any other wording
                // falls through to the generic alert.
                if (ex.Message == "Session has expired.")
                {
                    _settingsManager = DependencyService.Get<ISettingsManager>();
                    var rememberme = _settingsManager.Load("RememberMe");

                    // Case-insensitive, so "True" and "TRUE" both choose the login page path.
                    if (rememberme.ToLower() == "true")
                    {
                        var loginPage = new Login(Options, rememberme);
                        await Application.Current.MainPage.Navigation.PushAsync(new NavigationPage(loginPage));
                        // The handler is attached after the login page has been pushed. On success
                        // it builds a NavContainer around a new DataManager made from the session,
                        // options and user data in the event args.
                        loginPage.LoginSuccessful += (sender2, e2) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                new LanlaLia.Pages.NavContainer(new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo, new DataAccess()));
                            });
                        };
                    }
                    else
                    {
                        // The user can only dismiss this alert, after which the base logout runs
                        // with the current options.
                        await v_Page.DisplayAlert("Oops...", "Oops, it appears your session expired.\nPlease press 'Sign in' to restart the app!", "Sign in");
                        BaseMenuData.Logout(Options, false);
                    }
                }
                else
                {
                    await v_Page.DisplayAlert("Oops...", "We had an error whilst getting your data, please go back and try again!", "Close");
                }
            });
        }

        /// <summary>
        /// Callback for an asynchronous survey request. The result is read on the main thread, so
        /// l_CurrentSurveys is replaced there; the outer catch only covers scheduling that work.
        /// </summary>
        void GetSurveysCompleted(IAsyncResult result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        l_CurrentSurveys = DataAccess.GetList<SurveyList>(result);
                    }
                    catch (Exception ex)
                    {
                        GenericFaultHandling(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Creates a DataAccess when none is set. The viewed mark is sent only for a positive
        /// ResourceId with a multi user, so single users and id 0 mark nothing. The player page is
        /// pushed at once without waiting for the mark call.
        /// </summary>
        public void PlayVideo(string Title, string Url, int ResourceId, int UserUploadId)
        {
            if (DataAccess == null)
            {
                DataAccess = new DataAccess();
            }

            if (ResourceId > 0 && MultiUser != null)
            {
                DataAccess.CallProcedure(SessionId, "MarkResourceViewed",
                 new List<Param>
                 {
                     new Param("MultiUserId", ((MultiUser)MultiUser).MultiUserId),
                     new Param("ResourceId", ResourceId)
                 }, MarkResourceViewedCompleted);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new VideoPlayer(Title, Url));
            });
        }

        /// <summary>
        /// Reads the result only so that a failed call throws. The value is discarded, and failures
        /// go to App Center in the background with no alert, unlike GenericFaultHandling.
        /// </summary>
        public void MarkResourceViewedCompleted(IAsyncResult result)
        {
            try
            {
                DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                Task.Run(async () =>
                {
                    await DataManager.LogExceptionToAppCenter(ex);
                });
            }
        }

        /// <summary>
        /// Pushes a white page holding just the image; unlike PlayVideo it does not switch to the
        /// main thread itself.
        /// </summary>
        internal void ViewImage(ImageSource Source)
        {
            var navigation = Application.Current.MainPage.Navigation;
            var contentPage = new ContentPage
            {
                Title = "View Image",
                BackgroundColor = Color.White,
                Content = new Image
                {
                    Source = Source
                }
            };
            navigation.PushAsync(contentPage);
        }

        /// <summary>
        /// Falls back to the default when Options, its TextConfig or the key is missing. For
        /// example, with TextConfig {"Title":"Home"}, TextConfig("Title","X") gives "Home" and
        /// TextConfig("Foo","X") gives "X".
        /// </summary>
        public string TextConfig(string key, string defaultValue)
        {
            if (Options == null || Options.TextConfig == null || !Options.TextConfig.ContainsKey(key))
            {
                return defaultValue;
            }

            return Options.TextConfig[key];
        }
    }
}

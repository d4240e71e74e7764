/*
 * Signs a user in and builds the session state the main app needs, through a chain of server calls
 * in which each callback starts the next. Login starts from a token: either one passed in, or a
 * stored token when remember-me is on. The token is exchanged for an SSO identifier and then for a
 * session id. The installed version is checked against a block list, and the session is then
 * resolved to either a multi user or a single user. For a multi user, the code also gathers
 * activity, position, configuration and feature flags. Most steps share the session id and user
 * fields, and the chain ends by raising LoginSuccessful. On failure it shows an alert, or returns
 * to the landing page.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Classes;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using static System.String;

namespace Bravatec.Xamarin.Shell
{
    using Single = Bravatec.Xamarin.Forms.Single;
    /// <summary>
    /// Page whose constructor starts the login at once, and whose callbacks run strictly in
    /// sequence. Each callback reads fields such as s_SessionId and mu_MultiUser that earlier steps
    /// set, so the order of the chain must be kept when adding steps.
    /// </summary>
    public class Login : ContentPage
    {
        /// <summary>
        /// Table and per-platform key ids sent to Get_Generic_Configuration in LoginCompleted to
        /// fetch the version entries that CheckAppIsPermittedVersionCompleted treats as blocked.
        /// </summary>
        private const int APPLICATIONS_TABLE = 79;
        private const int ANDROID_DISALLOWED_VERSION_KEY = 1145;
        private const int IOS_DISALLOWED_VERSION_KEY = 1144;

        private DataAccess DataAccess;

        private MultiUserExtended mu_MultiUser;
        private Single s_SingleUser;
        /// <summary>
        /// Session id returned by AuthenticateViaSSO; every later procedure call is made with it.
        /// </summary>
        private string s_SessionId;
        private Label lbl_Version;
        private ActivityIndicator ai_LoggingIn;
        private Frame fr_Loading;
        private Button btn_SignIn;
        private bool hadAccountSaved = true;
        private bool b_ShowIncidents = false;

        private bool b_SsoLogin = false;

        private Image backgroundImage;
        private string s_PublicBackNavImageUrl;
        /// <summary>
        /// Counts header-write retries in LoginCompleted for this page instance; it is never reset,
        /// so at most five retries happen over the page's life.
        /// </summary>
        private int i_LoginRetry;
        private ISettingsManager _settingsManager;
        /// <summary>
        /// Resolves the service lazily and caches it; if DependencyService returns null the field
        /// stays null and the lookup is repeated on the next access.
        /// </summary>
        public ISettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());

        private ILoadingOverlayControl _overlayController;
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());

        /// <summary>
        /// Returning true consumes the back press, so a user with a saved account stays on this
        /// page; otherwise the default back navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!HasAccountSaved()) { return false; } //if no account saved, we are post logout so allow to go back to landing page 
            return true;
        }
        //Logic for LandingPage - user has account saved so check sso
        private void AttemptSSOLogin(string sso)
        {
            // Marks this page as being in the SSO path.
            b_SsoLogin = true;
            // Prefers a stored UserToken as the device identifier and falls back to the platform
            // id; any exception leaves it empty and the call still goes ahead.
            string deviceId = "";
            try
            {
                deviceId = SettingsManager.Load("UserToken");
                if (IsNullOrWhiteSpace(deviceId)) { deviceId = CrossDeviceInfo.Current.Id; }
            }
            catch
            {
            }
            // Every platform other than Android is reported as "Apple".
            string devicetype = Device.RuntimePlatform == "Android" ? "Android" : "Apple";
            // The overlay is shown at most once, so repeat calls do not stack overlays or reset
            // the text.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                {
                    OverlayController.ShowOverlay();
                    OverlayController.ChangeOverlayText("Signing in. Please wait...");
                }
            });
            var p_Params = new List<Param>
            {
                new Param("Guid", sso),
                new Param("DeviceIdentifier",deviceId),
                new Param("DeviceType",devicetype),
                new Param("ApplicationId", o_Options.ApplicationId),
                new Param("Version", o_Options.VersionLabelText)
            };
            // The server's reply is a string result holding the new session id, handled by
            // LoginCompleted.
            DataAccess.GetData("AuthenticateViaSSO", p_Params, LoginCompleted);
        }


        /// <summary>
        /// Sessions to revoke on the server, filled by UnauthenticateSessions and sent again by
        /// LoginCompleted once a new session exists.
        /// </summary>
        private List<UserSessionStorage> sessionsToDelete = new List<UserSessionStorage>();
        /// <summary>
        /// Activity events collected page by page in GetActivity, then copied into the DataManager
        /// when login succeeds.
        /// </summary>
        public List<ActivityView> l_ActivityLogin = new List<ActivityView>();
        /// <summary>
        /// Summary row of the feed, the one with Id 0, kept apart from the event list.
        /// </summary>
        public ActivityView av_Summary = new ActivityView();
        private int i_Page = 1;
        private int i_Page_Size = 50;

        public Options o_Options;

        /// <summary>
        /// A non-empty Rememberme is saved, otherwise the saved value is used. A non-null token is
        /// encrypted with the device id, stored and used at once. Without a token, the stored one
        /// is used only when remember-me reads "true" case-insensitively. A value of "True" from
        /// bool.ToString therefore counts.
        /// </summary>
        public Login(Options Options, string Rememberme = null, string token = null)
        {
            string username = null;
            o_Options = Options;

            Title = "";
            // DataAccess must exist before any login attempt, because every server step uses it.
            DataAccess = new DataAccess();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, true);

            //Boot up form
            InitialiseForm();
            try
            {
                // Called only for its effect here; its result is ignored.
                SettingsManager.InternetConnectionStatus();
                var deviceId = CrossDeviceInfo.Current.Id;

                if (Rememberme != null && Rememberme.Length > 0)
                {
                    SettingsManager.Save("RememberMe", Rememberme.ToString());
                }
                else
                {
                    Rememberme = SettingsManager.Load("RememberMe");
                }

                if (token != null)
                {
                    // The token is always stored encrypted against the device id, so
                    // AttemptTokenLogin decrypts it with the same id.
                    var encryptedNewToken = SettingsManager.EncryptToken(token, deviceId);
                    SettingsManager.Save("ApiAuthToken", encryptedNewToken);
                    AttemptTokenLogin();
                    return;
                }
                else
                {
                    var decryptedToken = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), deviceId);
                    if (Rememberme.ToLower() == "true" && !IsNullOrWhiteSpace(decryptedToken))
                    {
                        token = decryptedToken;
                        // Re-encrypting and saving keeps the stored value in the same form before
                        // AttemptTokenLogin reads it again.
                        var encryptedToken = SettingsManager.EncryptToken(token, deviceId);
                        SettingsManager.Save("ApiAuthToken", encryptedToken);
                        AttemptTokenLogin();
                        return;
                    }
                }

                if (username != null)
                {
                    AttemptSSOLogin(username);
                }
            }
            catch
            {
                // Any failure during start-up wipes the saved username, token and remember-me
                // flag, so HasAccountSaved turns false, and shows the landing page wrapping this
                // page.
                DependencyService.Get<ISettingsManager>().Save("BRAVATECMobileConsoleUsername", "");
                DependencyService.Get<ISettingsManager>().Save("ApiAuthToken", "");
                DependencyService.Get<ISettingsManager>().Save("RememberMe", "");
                Application.Current.MainPage = new NavigationPage(new Landing(this));
            }
        }

        /// <summary>
        /// Sets up front end 
        /// </summary>
        private void InitialiseForm()
        {
            // The grid has two rows: the logo goes in row 0, and on iOS a sign-in label goes in
            // row 1.
            BackgroundColor = o_Options.LoginPageBackground;
            var grd_MainCtrls = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                RowSpacing = 20,
            };
            grd_MainCtrls.RowDefinitions.Add(new RowDefinition());
            grd_MainCtrls.RowDefinitions.Add(new RowDefinition());

            var logo = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = o_Options.LoginLogoImageSource,
            };
            grd_MainCtrls.Children.Add(logo);

            // Tapping the logo signs the user out locally. It clears the three saved values and
            // replaces the whole navigation stack with a landing page that wraps this page.
            logo.GestureRecognizers.Add(
            new TapGestureRecognizer
            {

                Command = new Command(
                     x =>
                     {
                         DependencyService.Get<ISettingsManager>().Save("BRAVATECMobileConsoleUsername", "");
                         DependencyService.Get<ISettingsManager>().Save("ApiAuthToken", "");
                         DependencyService.Get<ISettingsManager>().Save("RememberMe", "");
                         Application.Current.MainPage = new NavigationPage(new Landing(this));
                     }),
            });


            // iOS alone gets a visible tap target with the same sign-out action as the logo.
            if (Device.RuntimePlatform == "iOS")
            {
                var label = new FontLabel
                {
                    Text = "Welcome!\n\nClick here to sign in",
                    FontFamily = o_Options.TextFamily,
                    TextColor = o_Options.FooterUnselectedColour,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                label.GestureRecognizers.Add(
                new TapGestureRecognizer
                {

                    Command = new Command(
                         x =>
                         {
                             DependencyService.Get<ISettingsManager>().Save("BRAVATECMobileConsoleUsername", "");
                             DependencyService.Get<ISettingsManager>().Save("ApiAuthToken", "");
                             DependencyService.Get<ISettingsManager>().Save("RememberMe", "");
                             Application.Current.MainPage = new NavigationPage(new Landing(this));
                         }),
                });

                grd_MainCtrls.Children.Add(label, 0, 1);
            }
            Content = grd_MainCtrls;

        }
        /// <summary>
        /// Asks the account API for the SSO identifier tied to this app's bundle identifier, then
        /// signs in with it through AttemptSSOLogin. If that call throws, a web sign-in is tried
        /// instead. This happens only when remember-me is on and a token is stored. The account
        /// site then returns to the app through OnAppLinkRequestReceived.
        /// </summary>
        internal async void AttemptTokenLogin()
        {
            var api = new Api(null, null);

            try
            {
                var deviceId = CrossDeviceInfo.Current.Id;
                var deviceType = Device.RuntimePlatform;

                var decryptedToken = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), deviceId);
                // The bundle identifier is sent, URL-encoded behind an http scheme, as the url
                // query value; the lookup's Description field becomes the SSO identifier.
                var (success, result) = await Task.Run(async () => await api.CallApiAsync<Bravatec.Core.Models.Sql.LookupResult>("/v1/account/user/sso?url=http%3A%2F%2F" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier(), RequestMethod.GET));

                if (!success)
                {
                    LoginFailed();
                }
                AttemptSSOLogin(result.Description);
            }
            catch (Exception ex)
            {
                var deviceId = CrossDeviceInfo.Current.Id;
                var deviceType = Device.RuntimePlatform;
                var rememberme = SettingsManager.Load("RememberMe");
                var decryptedToken = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), deviceId);

                if (rememberme.ToLower() == "true" && !IsNullOrWhiteSpace(decryptedToken))
                {
                    // Builds the account login address carrying the decrypted token, device id and
                    // platform. The return URL is the app's bundle identifier, so the site
                    // redirects back into the app.
                    var s_URL = "https://account.example/Account/Login?ReturnUrl=http%3A%2F%2F" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier() + "-Account%2FAccess&Token=" + decryptedToken + "&DeviceId=" + deviceId + "&DeviceType=" + deviceType;
                    // The test service address is used instead when UseTestWebservice is set.
                    if (Bravatec.Xamarin.Forms.Options.UseTestWebservice)
                    {
                        s_URL = "https://accountdev.example/Account/Login?ReturnUrl=http%3A%2F%2F" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier() + "-Account%2FAccess&Token=" + decryptedToken + "&DeviceId=" + deviceId + "&DeviceType=" + deviceType;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var webViewer = new WebView
                        {
                            Source = s_URL
                        };


                        // Redirects that target the app's http bundle-identifier scheme are handed
                        // to OnAppLinkRequestReceived, which reads the token from the URL. The
                        // match is a case-insensitive prefix match.
                        webViewer.Navigating += (sender, enav) =>
                        {
                            if (enav.Url.StartsWith("http://" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier().ToLower(), StringComparison.OrdinalIgnoreCase))
                            {
                                OnAppLinkRequestReceived(new Uri(enav.Url));
                            }
                        };

                        // Checks the backing field, not the SettingsManager property, together
                        // with the connection status before showing the web view.
                        if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // "Try Again" returns true and reruns this method; "OK"
                                    // abandons this page for a fresh login behind a landing page.
                                    bool test = await DisplayAlert("Notice", "No internet connection has been found. Connect to the internet and try again", "Try Again", "OK");
                                    if (test == true)
                                    {
                                        AttemptTokenLogin();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // A new page is used so its login chain starts from
                                            // scratch. Its success handler builds the main app
                                            // from that page's session, but copies the activity
                                            // collected on this page.
                                            var generic_LoginPage = new Login(o_Options, null, null);
                                            generic_LoginPage.LoginSuccessful += (sender2, e2) =>
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {

                                                    var dm = new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo, new DataAccess());
                                                    dm.l_ActivityEvents = l_ActivityLogin.ToList();
                                                    dm.av_SummaryCount = av_Summary;
                                                    new LanlaLia.Pages.NavContainer(dm);
                                                });
                                            };

                                            Page generic_LandingPage = new Landing(generic_LoginPage);

                                            // Cookies are cleared before leaving, so the web
                                            // sign-in does not reuse the previous account session.
                                            DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies>().Clear();
                                            Application.Current.MainPage = new NavigationPage(generic_LandingPage);
                                        }
                                        catch (Exception ex1)
                                        {



                                        }
                                    }
                                    return;
                                }
                                );
                        }
                        else
                        {
                            // With a connection, the web view is pushed inside an AccountsWebView
                            // for the user to complete sign-in.
                            Navigation.PushAsync(new AccountsWebView { Content = webViewer });
                        }

                    });
                }
                else
                {
                    LoginFailed();
                }
            }
        }

        /// <summary>
        /// Reads the token from a redirect URL and starts a new login page with it. Everything
        /// after "Token=" is taken, the key matched case-insensitively, up to the end of the path
        /// and query. For "/Access?Token=abc&amp;persistent=true", remember-me is true and the
        /// token is "abc" once "&amp;persistent=true" is removed.
        /// </summary>
        public void OnAppLinkRequestReceived(Uri uri)
        {
            // Clears web cookies so a later web sign-in starts without the account site's session.
            DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies>().Clear();
            var rememberme = uri.PathAndQuery.Contains("persistent=true");
            string token = "";
            if (!rememberme)
            {
                token = uri.PathAndQuery.Substring(uri.PathAndQuery.IndexOf("Token=", StringComparison.OrdinalIgnoreCase) + 6);
            }
            else
            {
                token = uri.PathAndQuery.Substring(uri.PathAndQuery.IndexOf("Token=", StringComparison.OrdinalIgnoreCase) + 6).Replace("&persistent=true", "");
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The bool becomes "True" or "False", which the constructor and HasAccountSaved
                // compare case-insensitively.
                var generic_LoginPage = new Login(o_Options, rememberme.ToString(), token);
                Application.Current.MainPage.Navigation.PushAsync(new NavigationPage(generic_LoginPage));
                // The handler is added after the page is built. The event fires only at the end of
                // the asynchronous server chain the constructor starts.
                generic_LoginPage.LoginSuccessful += (sender2, e2) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var dm = new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo, new DataAccess());
                        dm.l_ActivityEvents = l_ActivityLogin.ToList();
                        dm.av_SummaryCount = av_Summary;
                        new LanlaLia.Pages.NavContainer(dm);
                    });
                };
            });
        }


        /// <summary>
        /// True when remember-me reads "true", or when a username is saved and its stored password
        /// is not blank. False when the settings service cannot be resolved.
        /// </summary>
        public static bool HasAccountSaved()
        {
            var settingsManager = DependencyService.Get<ISettingsManager>();
            if (settingsManager == null) { return false; }
            var rememberme = settingsManager.Load("RememberMe");

            if (!IsNullOrWhiteSpace(rememberme) && rememberme.ToLower() == "true")
            {
                return true;
            }

            var username = settingsManager.Load("BRAVATECMobileConsoleUsername");
            if (IsNullOrWhiteSpace(username))
            {
                return false;
            }

            var decryptedPassword = settingsManager.LoadPassword(username);
            return !IsNullOrWhiteSpace(decryptedPassword);
        }

        /// <summary>
        /// Revokes every session in sessionsToDelete with one call, passing their ids as a
        /// UniqueIdentifierList. The local copies are removed only after the server replies, and
        /// then the optional continuation runs.
        /// </summary>
        private void UnauthenticateUserSession(Action after)
        {
            var p_UnauthenticateParams = new List<Param>
            {
                new Param("IdList", "UniqueIdentifierList", sessionsToDelete.Select(s => s.Session).ToArray(), "Input"),
            };

            DataAccess.CallProcedure(s_SessionId, "Unauthenticate_UserSession", p_UnauthenticateParams, (res) =>
            {
                foreach (var session in sessionsToDelete)
                {
                    DataManager.RemoveSessionForUser(session);
                }

                after?.Invoke();
            });
        }


        /// <summary>
        /// Returns the page to a usable state after any failed step. It runs on the main thread,
        /// shows the back button again, and optionally alerts with the given reason or a default
        /// message. It then hides the overlay if one is showing. Passing displayAlert false only
        /// resets the UI.
        /// </summary>
        public void LoginFailed(string reason = null, bool displayAlert = true)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ToggleFormEnabled(true);
                var deviceId = CrossDeviceInfo.Current.Id;
                var decryptedToken = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), deviceId);
                if (displayAlert)
                {
                    await DisplayAlert("Log in Failed", reason ?? "Please check that your username and password are correct and try again", "OK");
                }

                if (OverlayController != null && OverlayController.IsOverlayVisible())
                {
                    OverlayController.HideOverlay();
                }
            });

        }

        /// <summary>
        /// Only the back button's visibility reflects the enabled state.
        /// </summary>
        private void ToggleFormEnabled(bool Enabled)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationPage.SetHasBackButton(this, Enabled);
            });
        }

        /// <summary>
        /// Handles the AuthenticateViaSSO reply. A non-blank value is the new session id. Stale
        /// sessions, if any, are revoked without waiting, and the version block list is fetched
        /// next. A blank value fails the login.
        /// </summary>
        private void LoginCompleted(IAsyncResult result)
        {
            try
            {
                var s_Result = DataAccess.GetObject<StringResult>(result);
                if (!IsNullOrWhiteSpace(s_Result.Value))
                {
                    s_SessionId = s_Result.Value;

                    // The revoke call is not awaited; the version check below proceeds in
                    // parallel.
                    if (sessionsToDelete != null && sessionsToDelete.Count > 0)
                        UnauthenticateUserSession(null);

                    var p_ConfigParams = new List<Param>
                    {
                        new Param("Id", null),
                        new Param("Generic_Configuration_Table_Id", APPLICATIONS_TABLE),
                        Device.RuntimePlatform == "iOS"
                            ? new Param("Generic_Configuration_Key_Id", IOS_DISALLOWED_VERSION_KEY)
                            : new Param("Generic_Configuration_Key_Id", ANDROID_DISALLOWED_VERSION_KEY),
                        new Param("Parent_Id", o_Options.ApplicationId),
                    };
                    DataAccess.CallProcedure(s_SessionId, "Get_Generic_Configuration", p_ConfigParams, CheckAppIsPermittedVersionCompleted);

                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoginFailed();
                });

            }
            catch (Exception ex)
            {
                // Only this exact message is retried, by restarting the token login; with the
                // counter at 0 to 4 a retry happens, so five retries at most. Any other error
                // fails the login.
                if (ex.Message == "Error writing headers" && i_LoginRetry < 5)
                {
                    i_LoginRetry++;
                    AttemptTokenLogin();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoginFailed();
                        return;
                    });
                }
            }
        }

        /// <summary>
        /// Blocks sign-in when a configuration value starts with the current version, compared
        /// case-insensitively. Values are split on '~': part 1 is the message and part 2 the iOS
        /// store id. For example, a value of "2.1~Please update~555" blocks "2.1". It shows "Please
        /// update" and can open the iOS store entry 555. Being a prefix test, a current version
        /// "2.1" also matches a value beginning "2.10".
        /// </summary>
        private void CheckAppIsPermittedVersionCompleted(IAsyncResult result)
        {
            var s_Config = DataAccess.GetList<Generic_Configuration>(result, true);

            var currentVersion = DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetCurrentVersion();

            Generic_Configuration configForCurrentVersion =
                s_Config.FirstOrDefault(gc => gc.Value.StartsWith(currentVersion, StringComparison.OrdinalIgnoreCase));

            if (configForCurrentVersion != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Loading overlay needs to be removed if the version doesn't agree
                    LoginFailed(null, false);
                    var s_SplitString = configForCurrentVersion.Value.Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                    // Android always offers the store button because its store link uses the
                    // bundle identifier. iOS offers it only when a store id part is present.
                    if (s_SplitString.Count > 2 || Device.RuntimePlatform == Device.Android)
                    {
                        var test = await DisplayAlert("App Version Not Supported", (configForCurrentVersion.Value.Split('~'))[1], "OK", "Go to Store");

                        // The cancel button is labelled "Go to Store", so a false result means the
                        // user chose the store.
                        if (test == false)
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                Device.OpenUri(new Uri("itms-apps://itunes.apple.com/app/id" + s_SplitString[2]));
                            }
                            else
                            {
                                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=" + DependencyService.Get<Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo>().GetBundleIdentifier() + ""));
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("App Version Not Supported", s_SplitString[1], "OK");
                    }
                });
                return;
            }
            // No blocking entry, so the session is resolved to a user next.
            var p_GetUserSessionParams = new List<Param>();
            p_GetUserSessionParams.Add(new Param("Session", s_SessionId));
            DataAccess.GetData("GetUserSession", p_GetUserSessionParams, GetUserSessionCompleted);

        }


        /// <summary>
        /// Routes the session to the multi-user or single-user path by whichever id is positive;
        /// multi takes precedence. With neither id positive, or a null result, the chain stops
        /// without a message.
        /// </summary>
        private void GetUserSessionCompleted(IAsyncResult result)
        {
            try
            {
                var s_Result = DataAccess.GetObject<SessionObject>(result);


                if (s_Result == null) { return; }
                //Multiuser application
                if (s_Result.MultiUserId > 0)
                {

                    var p_GetMultiUserParams = new List<Param>
                        {new Param("MultiUserId", @"int", s_Result.MultiUserId, @"Input")};
                    DataAccess.CallProcedure(s_SessionId, "GetMultiUser", p_GetMultiUserParams, GetMultiUserCompleted);
                }
                else if (s_Result.SingleId > 0)
                {
                    var p_GetSingleUserParams = new List<Param> { new Param("SingleId", @"int", s_Result.SingleId, @"Input") };
                    DataAccess.CallProcedure(s_SessionId, "GetSingleUser", p_GetSingleUserParams, GetSingleUserCompleted);
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Continues only when exactly one user row comes back; zero or several rows end the chain
        /// silently. The row is copied field by field into the extended type that later steps add
        /// to.
        /// </summary>
        private void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                var l_mu_MultiUser = DataAccess.GetList<MultiUser>(result, true);
                if (l_mu_MultiUser.Count != 1) { return; }

                this.mu_MultiUser = new MultiUserExtended
                {
                    Active = l_mu_MultiUser[0].Active,
                    Admin = l_mu_MultiUser[0].Admin,
                    AmendDate = l_mu_MultiUser[0].AmendDate,
                    AmendId = l_mu_MultiUser[0].AmendId,
                    AppraisalAdmin = l_mu_MultiUser[0].AppraisalAdmin,
                    AuthorisationAdmin = l_mu_MultiUser[0].AuthorisationAdmin,
                    CompanyAdmin = l_mu_MultiUser[0].CompanyAdmin,
                    ComplaintsAdmin = l_mu_MultiUser[0].ComplaintsAdmin,
                    CreateDate = l_mu_MultiUser[0].CreateDate,
                    CreateId = l_mu_MultiUser[0].CreateId,
                    CustomCourseCreator = l_mu_MultiUser[0].CustomCourseCreator,
                    DateofBirth = l_mu_MultiUser[0].DateofBirth,
                    Directory_Bio = l_mu_MultiUser[0].Directory_Bio,
                    Directory_Position_Id = l_mu_MultiUser[0].Directory_Position_Id,
                    DivisionId = l_mu_MultiUser[0].DivisionId,
                    DocumentsAdmin = l_mu_MultiUser[0].DocumentsAdmin,
                    Email = l_mu_MultiUser[0].Email,
                    EnforcementLiaisonAdmin = l_mu_MultiUser[0].EnforcementLiaisonAdmin,
                    EnquiriesAdmin = l_mu_MultiUser[0].EnquiriesAdmin,
                    ExternalReference = l_mu_MultiUser[0].ExternalReference,
                    ExternalReference2 = l_mu_MultiUser[0].ExternalReference2,
                    FailedLoginCount = l_mu_MultiUser[0].FailedLoginCount,
                    Firstname = l_mu_MultiUser[0].Firstname,
                    Gender = l_mu_MultiUser[0].Gender,
                    HomeAddress1 = l_mu_MultiUser[0].HomeAddress1,
                    HomeAddress2 = l_mu_MultiUser[0].HomeAddress2,
                    HomeAddress3 = l_mu_MultiUser[0].HomeAddress3,
                    HomeTown = l_mu_MultiUser[0].HomeTown,
                    HomeCounty = l_mu_MultiUser[0].HomeCounty,
                    HomePostcode = l_mu_MultiUser[0].HomePostcode,
                    Image_Id = l_mu_MultiUser[0].Image_Id,
                    IncidentAdmin = l_mu_MultiUser[0].IncidentAdmin,
                    Include_In_Directory = l_mu_MultiUser[0].Include_In_Directory,
                    Initials = l_mu_MultiUser[0].Initials,
                    LastLogin = l_mu_MultiUser[0].LastLogin,
                    LeaveDate = l_mu_MultiUser[0].LeaveDate,
                    LockoutDateTime = l_mu_MultiUser[0].LockoutDateTime,
                    MenuSelector = l_mu_MultiUser[0].MenuSelector,
                    Mobile = l_mu_MultiUser[0].Mobile,
                    MultiId = l_mu_MultiUser[0].MultiId,
                    MultiUserId = l_mu_MultiUser[0].MultiUserId,
                    NINumber = l_mu_MultiUser[0].NINumber,
                    PositionId = l_mu_MultiUser[0].PositionId,
                    QuestionBankTool = l_mu_MultiUser[0].QuestionBankTool,
                    ReminderAnswer = l_mu_MultiUser[0].ReminderAnswer,
                    ReminderQuestion = l_mu_MultiUser[0].ReminderQuestion,
                    ResetPassword = l_mu_MultiUser[0].ResetPassword,
                    ResitAdmin = l_mu_MultiUser[0].ResitAdmin,
                    RolesAdmin = l_mu_MultiUser[0].RolesAdmin,
                    Segment = l_mu_MultiUser[0].Segment,
                    ShowReports = l_mu_MultiUser[0].ShowReports,
                    SiteId = l_mu_MultiUser[0].SiteId,
                    StaffId = l_mu_MultiUser[0].StaffId,
                    StartDate = l_mu_MultiUser[0].StartDate,
                    Start_Visible = l_mu_MultiUser[0].Start_Visible,
                    Surname = l_mu_MultiUser[0].Surname,
                    TCsConfirmed = l_mu_MultiUser[0].TCsConfirmed,
                    Telephone = l_mu_MultiUser[0].Telephone,
                    Title = l_mu_MultiUser[0].Title,
                    TrainingRecordAdmin = l_mu_MultiUser[0].TrainingRecordAdmin,
                    UserName = l_mu_MultiUser[0].UserName,
                    VirtualUser = l_mu_MultiUser[0].VirtualUser
                };


                // The session is recorded against the user before the remaining lookups, so it is
                // stored even if a later step fails.
                NewUserSession(true, l_mu_MultiUser[0].MultiUserId);
                GetUserIdAndActivity(true, null);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Looks up the linked user id for the multi or single user, then moves on to the activity
        /// feed. For a multi user, the first link's Object_Id becomes UserId; a failed lookup still
        /// continues. For a single user, the lookup result is not used, and an exception fails the
        /// login.
        /// </summary>
        private void GetUserIdAndActivity(bool MultiUserId, Single l)
        {
            if (MultiUserId)
            {
                var p_GetGenLinkParams = new List<Param>
                {

                    new Param("Object_Generic_Configuration_Table_Id", "int", 109, "Input"),
                    new Param("Generic_Configuration_Key_Id", "int", 827, "Input"),

                    new Param("Link_Generic_Configuration_Table_Id", "int", 2, "Input"),
                    new Param("Link_Id", mu_MultiUser.MultiUserId)
                };
                // Exceptions here are swallowed so the activity feed still loads; UserId then
                // keeps its default.
                DataAccess.CallProcedure(s_SessionId, "Get_Generic_Link", p_GetGenLinkParams, (ar) =>
                {
                    try
                    {
                        var s_Site = DataAccess.GetList<GenericLink>(ar, true);
                        if (s_Site != null && s_Site.Count > 0)
                        {
                            mu_MultiUser.UserId = s_Site[0].Object_Id;
                        }
                        GetActivity(true, null);
                    }
                    catch
                    {
                        GetActivity(true, null);
                    }


                });
            }
            else
            {
                // Stored before the call because GetActivity reads s_SingleUser when no multi user
                // is set.
                this.s_SingleUser = l;
                var p_GetGenLinkParams = new List<Param>
                {

                    new Param("Object_Generic_Configuration_Table_Id", "int", 109, "Input"),
                    new Param("Generic_Configuration_Key_Id", "int", 827, "Input"),

                    new Param("Link_Generic_Configuration_Table_Id", "int", 29, "Input"),
                    new Param("Link_Id", this.s_SingleUser != null ? this.s_SingleUser.SingleId : l.SingleId)
                };
                DataAccess.CallProcedure(s_SessionId, "Get_Generic_Link", p_GetGenLinkParams, (ar) =>
                {
                    try
                    {
                        var s_Site = DataAccess.GetList<GenericLink>(ar, true);
                        GetActivity(false, l);
                    }
                    catch
                    {
                        LoginFailed();
                    }

                });
            }
        }

        /// <summary>
        /// Pages through the activity feed in pages of 50 until a page returns fewer than 50
        /// events. Each page adds its events to l_ActivityLogin, and the summary row, Id 0,
        /// replaces av_Summary. For 120 events, pages return 50, 50 and 20, so three calls are
        /// made. For exactly 100, a third call returns no events and ends the loop.
        /// </summary>
        private void GetActivity(bool b_MultiUser, Single l)
        {
            var p_GetFeedParams = new List<Param>
            {
                new Param("User_Id", mu_MultiUser != null ? mu_MultiUser.MultiUserId : s_SingleUser.SingleId),
                new Param("User_Type_Id", mu_MultiUser != null ? 2 : 29),
                new Param("Page", i_Page),
                new Param("Page_Size",i_Page_Size)
            };
            DataAccess.CallProcedure(s_SessionId, @"[ActivityCentre].Get_Feed", p_GetFeedParams, (res) =>
            {
                var l_Activity = DataAccess.GetDataSet<ActivityView>(res, true);
                // LastOrDefault yields null when a page has no summary row, so av_Summary reflects
                // only the last page fetched.
                av_Summary = l_Activity.LastOrDefault(la => la.Id == 0);
                l_ActivityLogin.AddRange(l_Activity.Where(w => w.Id != 0).ToList());

                // Only non-summary rows count toward a full page, so the summary row does not
                // trigger extra paging.
                if (l_Activity.Count(c => c.Id != 0) == i_Page_Size)
                {
                    i_Page++;
                    GetActivity(b_MultiUser, l);
                }
                else
                {
                    // The page counter is reset so a later feed load starts from the first page.
                    i_Page = 1;

                    if (!b_MultiUser)
                    {
                        LogInSingleUser(l);
                        return;
                    }

                    //Every multiuser needs a position so return position description
                    var p_GetPositionParams = new List<Param>
{
    new Param("PositionId", mu_MultiUser.PositionId ?? 0)
};
                    // A missing PositionId is sent as 0.
                    DataAccess.CallProcedure(s_SessionId, "GetPosition", p_GetPositionParams, GetPositionCompleted);

                }


            });
        }



        /// <summary>
        /// Stores the position description when exactly one row returns. It then fetches the
        /// multi-level configuration, using MultiId as parent and table 1.
        /// </summary>
        private void GetPositionCompleted(IAsyncResult result)
        {
            try
            {
                var l_Position = DataAccess.GetList<Position>(result, true);

                if (l_Position.Count == 1)
                {
                    mu_MultiUser.Position = l_Position[0].Description;
                }

                var p_GetGenParams = new List<Param>
                {
                    new Param("Parent_Id", mu_MultiUser.MultiId),
                    new Param("Table_Id", 1)
                };
                DataAccess.CallProcedure(s_SessionId, "GetGenericConfig", p_GetGenParams, GetGenericConfigTableInfoCompleted);

            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Loads every locally stored session and asks the server to revoke them all, using the
        /// current session id. Local copies are then dropped in UnauthenticateCompleted. With no
        /// connection, the sessions are left as they are.
        /// </summary>
        private void UnauthenticateSessions()
        {
            //Quick test for connectivity here
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection") { return; } //Dont worry about wiping unused sessions because there is no connection

            sessionsToDelete = DataManager.LoadStoredSessionsForUser();

            var p_UnauthenticateParams = new List<Param>
            {
                new Param("IdList", "UniqueIdentifierList", sessionsToDelete.Select(s => s.Session).ToArray(), "Input"),
            };
            DataAccess.CallProcedure(s_SessionId, "Unauthenticate_UserSession", p_UnauthenticateParams, UnauthenticateCompleted);
        }

        /// <summary>
        /// Local sessions are removed once the server has replied; the returned string is read but
        /// not checked.
        /// </summary>
        private void UnauthenticateCompleted(IAsyncResult result)
        {

            var s_Result = DataAccess.GetObject<StringResult>(result);

            foreach (var session in sessionsToDelete)
            {
                DataManager.RemoveSessionForUser(session);
            }
        }

        /// <summary>
        /// Saves the multi-level configuration that the feature step later reads. A user with a
        /// position also gets that position's configuration from table 43. Both routes then check
        /// site descendants.
        /// </summary>
        private void GetGenericConfigTableInfoCompleted(IAsyncResult result)
        {
            try
            {
                this.mu_MultiUser.GenericConfigMultiLevel = DataAccess.GetList<Generic_Configuration>(result, true);
                if (mu_MultiUser.PositionId != null)
                {
                    var p_GetGenParams = new List<Param>
                    {
                        new Param("Parent_Id", mu_MultiUser.PositionId),
                        new Param("Table_Id", 43)
                    };
                    DataAccess.CallProcedure(s_SessionId, "GetGenericConfig", p_GetGenParams, GetGenericConfigMultiLevelCompleted);

                }
                else
                {
                    DataAccess.CallProcedure(s_SessionId, "MultiUserHasSiteDescendants", new List<Param>
                        { new Param("MultiUserId", mu_MultiUser.MultiUserId) }, CheckForSiteStatsReturned);
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        private void GetGenericConfigMultiLevelCompleted(IAsyncResult result)
        {
            try
            {
                // The list is stored as GenericConfigPosition, separate from
                // GenericConfigMultiLevel.
                this.mu_MultiUser.GenericConfigPosition = DataAccess.GetList<Generic_Configuration>(result, true);

                DataAccess.CallProcedure(s_SessionId, "MultiUserHasSiteDescendants", new List<Param>
                    { new Param("MultiUserId", mu_MultiUser.MultiUserId) }, CheckForSiteStatsReturned);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sets HasSiteDescendants only when exactly one row returns, a value of 1 meaning true. A
        /// MultiId of 93227 calls Allocate_On_Demand; every other MultiId calls Get_Multi. Both
        /// replies go to GetMultiCompleted.
        /// </summary>
        private void CheckForSiteStatsReturned(IAsyncResult result)
        {
            try
            {
                var l_MultiUserSiteStatsResult = DataAccess.GetList<MultiUserHasSiteDescendantsResult>(result, true);

                if (l_MultiUserSiteStatsResult.Count == 1)
                {
                    mu_MultiUser.HasSiteDescendants = l_MultiUserSiteStatsResult[0].HasSiteDescendants == 1 ? true : false;
                }
                if (mu_MultiUser != null && mu_MultiUser.MultiId == 93227)
                {
                    DataAccess.CallProcedure(s_SessionId, "Allocate_On_Demand", new List<Param>
                        { new Param("User_Id", mu_MultiUser.MultiUserId) }, GetMultiCompleted);
                }
                else
                {


                    DataAccess.CallProcedure(s_SessionId, "Get_Multi", new List<Param>
                        { new Param("MultiId", mu_MultiUser.MultiId) }, GetMultiCompleted);
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        private void AllocateOnDemand(IAsyncResult result)
        {
            try
            {
                DataAccess.CallProcedure(s_SessionId, "Get_Multi", new List<Param>
                    { new Param("MultiId", mu_MultiUser.MultiId) }, GetMultiCompleted);
            }
            catch (Exception ex)
            {

                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// When exactly one row returns, ManagerOnlyCerts is OR-ed with whether
        /// ManagerOnlyOnlineCerts equals 1; a set flag is never cleared here. The feature checks
        /// follow.
        /// </summary>
        private void GetMultiCompleted(IAsyncResult result)
        {
            try
            {
                var l_multis = DataAccess.GetList<Multi>(result, true);

                if (l_multis.Count == 1)
                {
                    mu_MultiUser.ManagerOnlyCerts |= l_multis[0].ManagerOnlyOnlineCerts.HasValue && l_multis[0].ManagerOnlyOnlineCerts.Value == 1;
                }

                CheckEventTrainerAndMultiUserFeatures();
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sets the event trainer button and id from the first trainer row, if any. Errors are
        /// ignored so the feature check always follows.
        /// </summary>
        private void CheckEventTrainerAndMultiUserFeatures()
        {
            DataAccess.CallProcedure(s_SessionId, "Get_EventTrainer",
                new List<Param>
                {
                    new Param("MultiId", mu_MultiUser.MultiId),
                    new Param("MultiUserId", mu_MultiUser.MultiUserId)

                }, ar =>
                {
                    try
                    {
                        var l_EventTrainer = DataAccess.GetList<EventTrainer>(ar, true);
                        if (l_EventTrainer?.Count > 0)
                        {
                            mu_MultiUser.ShowEventTrainerButton = true;
                            mu_MultiUser.EventTrainerId = l_EventTrainer[0].EventTrainerId;
                        }
                    }
                    catch
                    {
                        
                    }

                    DataAccess.CallProcedure(s_SessionId, "CheckMultiUserFeatures",
                        new List<Param> { new Param("MultiUserId", mu_MultiUser.MultiUserId) },
                        GetMultiUserFeaturesCompleted);
                });
        }

        /// <summary>
        /// Each row with Applicable 1 OR-s in its named flag, so one matching row is enough and
        /// flags are never cleared. Surveys also shows when the multi-level configuration has key
        /// 278 set to "coming soon". That test runs inside the loop, so it applies only when at
        /// least one row is returned.
        /// </summary>
        private void GetMultiUserFeaturesCompleted(IAsyncResult result)
        {
            try
            {
                var l_CheckMultiUserResults = DataAccess.GetList<CheckMultiUserFeatureResult>(result, true);
                foreach (var checkMultiUserResult in l_CheckMultiUserResults)
                {
                    if ((checkMultiUserResult.FeatureName == "Surveys" && checkMultiUserResult.Applicable == 1) || mu_MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 278 && c.Value.ToLower() == "coming soon")) {
                        mu_MultiUser.ShowSurveysButton = true;
                    }
                    if (checkMultiUserResult.Applicable == 1)
                    {
                        mu_MultiUser.ShowIncidentsButton |= checkMultiUserResult.FeatureName == "Incidents";
                        mu_MultiUser.ShowAuthorisationsButton |= checkMultiUserResult.FeatureName == "Authorisations";
                        mu_MultiUser.IsSocialLearningReviewer |= checkMultiUserResult.FeatureName == "Social Learning Reviewer";
                        mu_MultiUser.ShowStaffAppraisalsButton |= checkMultiUserResult.FeatureName == "Staff Appraisals";
                        if (checkMultiUserResult.FeatureName == "Appraisals")
                        {
                            mu_MultiUser.ShowAppraisalsButton = true;

                            if (mu_MultiUser.GenericConfigMultiLevel != null)
                            {

                                // The added key 415 entry, with value "1", is created at most once
                                // because of the Any check.
                                if (!mu_MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 415))
                                {
                                    mu_MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration { Generic_Configuration_Key_Id = 415, Generic_Configuration_Table_Id = 1, Value = "1", Parent_Id = mu_MultiUser.MultiId });
                                }
                            }
                        }
                    }

                }

                // Login success follows the feature flags so the user object is complete when the
                // event fires.
                CallDifferentBrandingOptions();
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        private void CallDifferentBrandingOptions()
        {
            LoginSuccess();
        }

        /// <summary>
        /// Stores the session id with the user id so UnauthenticateSessions can later revoke it.
        /// The Multiuser argument is not used.
        /// </summary>
        private void NewUserSession(bool Multiuser, int Id)
        {


            DataManager.AddSession(new UserSessionStorage
            {
                Session = s_SessionId,
                Id = Id
            });
        }

        /// <summary>
        /// Exactly one row is required for a single user; any other count fails the login.
        /// </summary>
        private void GetSingleUserCompleted(IAsyncResult result)
        {
            try
            {
                var s_SingleUser = DataAccess.GetList<Single>(result, true);
                if (s_SingleUser.Count == 1)
                {
                    GetUserIdAndActivity(false, s_SingleUser[0]);
                }
                else { LoginFailed(); }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Records the session and sets s_SingleUser, so the success event carries it, then
        /// finishes the login.
        /// </summary>
        private void LogInSingleUser(Single l)
        {
            NewUserSession(false, l.SingleId);

            this.s_SingleUser = l;
            LoginSuccess();
        }

        /// <summary>
        /// Runs on the main thread. It replaces o_Options with guest options when SampleAppView is
        /// set, or with a new instance of appSettings or LoginPageType. Activator needs a
        /// parameterless constructor, and the cast needs the type to derive from Options. The
        /// overlay is then hidden and LoginSuccessful is raised, each queued to run in that order.
        /// </summary>
        private void LoginSuccess(Type appSettings = null)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                o_Options = o_Options.SampleAppView ? new GuestOptions(o_Options.LoginPageType) : (Options)Activator.CreateInstance(appSettings ?? o_Options.LoginPageType);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                });
                //Load The Main App
                Device.BeginInvokeOnMainThread(() =>
                {
                    // User_Id is 0 for a single user, since only the multi-user path looks up a
                    // linked user id.
                    OnLoginSuccessful(new LoginSuccessfulEventArgs { SessionId = s_SessionId, options = o_Options, MultiUserInfo = mu_MultiUser, SingleUserInfo = s_SingleUser, User_Id = mu_MultiUser != null ? mu_MultiUser.UserId : 0 });
                });
            });


        }
        public event EventHandler<LoginSuccessfulEventArgs> LoginSuccessful;
        protected virtual void OnLoginSuccessful(LoginSuccessfulEventArgs e)
        {
            LoginSuccessful?.Invoke(this, e);
        }

        /// <summary>
        /// An expired session, matched by exact message, shows the error and then restarts login on
        /// a new page behind a landing page. That page's success builds the main app with this
        /// page's options and a null DataAccess. Any other error shows an alert that is not
        /// awaited, and the chain stops.
        /// </summary>
        private void GenericFaultHandling(Exception ex)
        {
            if (ex.Message == "Session has expired.")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Error", ex.Message, "OK");

                    var generic_LoginPage = new Login(o_Options);
                    generic_LoginPage.LoginSuccessful += (sender, e) =>
                    {
                        var dm = new DataManager(e.SessionId, o_Options, e.MultiUserInfo, e.SingleUserInfo, null);
                        dm.l_ActivityEvents = l_ActivityLogin.ToList();
                        dm.av_SummaryCount = av_Summary;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            new LanlaLia.Pages.NavContainer(dm);
                        });
                    };

                    Page generic_LandingPage = new Landing(generic_LoginPage);

                    Application.Current.MainPage = new NavigationPage(generic_LandingPage);
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
    }
}

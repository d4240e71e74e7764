/*
 * Reacts to changes in a connection status string by prompting the user. Losing the connection
 * shows an offline warning, and regaining it offers to log out so the user can log in again.
 * HandleNetworkChange remembers the last status, waits half a second, then checks the top page of
 * the navigation stack so that neither prompt appears over the Login or Landing pages. Two flags
 * keep the prompts from stacking: while one alert is pending, the opposite one is not shown.
 * NetworkStatusChange is a plain event, and OnNetworkStatusChange forwards to it.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class NetworkManager
    {
        bool _connetionChangedShowing = false;
        bool _attemptingLoginShowing = false;

        /// <summary>
        /// Read from the shared menu DataManager on each access. It is null when there is no data
        /// manager or when its Options is not this library's Options type.
        /// </summary>
        public Options _options
        {
            get
            {
                return Forms.Menu.Menu.DataManager?.Options as Options;
            }
        }

        public void OnNetworkStatusChange(object sender, NetworkStatusChangeEventArgs args)
        {
            NetworkStatusChange?.Invoke(sender, args);
        }

        public EventHandler<NetworkStatusChangeEventArgs> NetworkStatusChange;

        /// <summary>
        /// Starts as "wifi", so a first report of "wifi" is ignored as no change.
        /// </summary>
        string currentConnection = "wifi";
        public void HandleNetworkChange(string status)
        {
            // The new status is recorded only when the options and the navigation stack exist, so
            // a change that arrives before then is treated as new on the next call.
            if(currentConnection != status && _options != null && Application.Current.MainPage != null && Application.Current.MainPage.Navigation != null && Application.Current.MainPage.Navigation.NavigationStack != null)
            {
                currentConnection = status;

                // Returning false from the callback makes the timer fire only once.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    var view = Application.Current.MainPage.Navigation.NavigationStack.Last();
                    var type = view.GetType();
                    if(status == "no connection" && type != typeof(Login) && type != typeof(Landing) && !_attemptingLoginShowing)
                    {
                        WarnUserOffline();
                        _connetionChangedShowing = true;
                    }
                    else if(status != "no connection" && type != typeof(Login) && type != typeof(Landing) && !_connetionChangedShowing)
                    {
                        _attemptingLoginShowing = true;
                        AttemptRelogin();
                    }
                    return false;
                });
            }
        }

        void WarnUserOffline()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(Application.Current.MainPage != null && Forms.Menu.Menu.DataManager != null)
                {
                    var yes = await Application.Current.MainPage.DisplayAlert("Connection changed", "Note: The app will not function correctly with limited or no internet. Please check your connection.", "Cancel", "OK");
                    if (yes)
                    {
                        _connetionChangedShowing = false;
                    }
                    else
                    {
                        _connetionChangedShowing = false;
                    }
                }
            });
        }

        void AttemptRelogin()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(Forms.Menu.Menu.DataManager != null)
                {
                    var yes = await Application.Current.MainPage.DisplayAlert("Connection found", "An Internet connection has been found. Please attempt to re-login.", "Attempt Re-Login", "Ignore");
                    if (yes)
                    {
                        _attemptingLoginShowing = false;
                        if (_options.MenuData is Menu.BaseMenuData)
                        {
                            ((Menu.BaseMenuData)_options.MenuData).Logout();
                        }
                        else
                        {
                            Menu.BaseMenuData.Logout(_options, yes);
                        }
                    }
                }
                // Cleared whatever the answer, so the next regained connection can prompt again.
                _attemptingLoginShowing = false;
            });
        }
    }
}

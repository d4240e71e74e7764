// Left out of the build (see README): the first commit's LoginSuccess of Login.cs, which opened the menu itself through NavCtr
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
    public class Login : ContentPage
    {
        /// <summary>
        /// Builds the signed-in DataManager and opens the main app. Everything runs inside
        /// main-thread callbacks, so the options swap, the overlay hide and the push happen in that
        /// queued order.
        /// </summary>
        private void LoginSuccess(Type appSettings = null)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // The sample app view gets GuestOptions. Otherwise a fresh instance of appSettings
                // is made, or of o_Options.LoginPageType when appSettings is null. That type needs
                // a parameterless constructor and must cast to Options.
                o_Options = o_Options.SampleAppView ? new GuestOptions(o_Options.LoginPageType) : (Options)Activator.CreateInstance(appSettings ?? o_Options.LoginPageType);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The overlay is hidden only when a controller exists and its overlay is
                    // showing.
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                });
                //Load The Main App
                Device.BeginInvokeOnMainThread(() =>
                {
                    var d_Data = new DataManager(s_SessionId, o_Options, mu_MultiUser, s_SingleUser, new DataAccess());
                    // ToList gives the DataManager its own list of the login activity events.
                    d_Data.l_ActivityEvents = l_ActivityLogin.ToList();
                    d_Data.av_SummaryCount = av_Summary;

                    // NavCtr is pushed modally on top of the current MainPage with the new
                    // DataManager.
                    Application.Current.MainPage.Navigation.PushModalAsync(new NavCtr(d_Data));
                });
            });


        }
    }
}

/*
 * Shows a spinner, fetches a single sign-on value from the server and then opens the course
 * console in an embedded web view. The constructor places the spinner in a grid. Half a second
 * later it makes one "SsoSet" data request. On success, the web view's source is set to the
 * console root URL with that value attached, and the view is added to the same grid. The spinner
 * is removed once the web view reports a finished navigation. A failure while reading the reply
 * goes to the data manager's shared fault handler.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class CoursesWebViewPage : MenuContainerPage

    {
        public CoursesWebViewPage(DataManager dataManager) : base(false)
        {
            Grid containerGrid = new Grid();

            ActivityIndicator activityLoader = new ActivityIndicator()
            {
                IsRunning = true,
                IsEnabled = true,
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = dataManager.Options.ActivityIndicatorColor
            };

            containerGrid.Children.Add(activityLoader);

            WebView coursesWebView = new WebView
            {

            };

            // The spinner and web view share the grid's single cell, so the spinner stays on top
            // until the first completed navigation removes it.
            coursesWebView.Navigated += delegate (Object sender, WebNavigatedEventArgs e)
            {

                containerGrid.Children.Remove(activityLoader);
            };

            // "0" is sent as the key when there is no multi-user.
            string s_Key = dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId.ToString() : "0";

            DataAccess dataAccess = new DataAccess();


            // Returning false from this callback stops the timer after its first tick, so the
            // request is made exactly once.
            Device.StartTimer(TimeSpan.FromSeconds(.5), delegate ()
            {

                dataAccess.GetData("SsoSet", new List<Param>
                    {
                        new Param("Session", dataManager.SessionId),
                        new Param("Key",s_Key),
                        new Param("Guid","Launch " + (dataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "") +  "Course inside app - " + Device.OS)
                    }, delegate (IAsyncResult result)
                    {

                        try
                        {
                            string s_SsoGuid = dataAccess.GetObject<StringResult>(result).Value;

                            // The reply callback is not guaranteed to run on the UI thread, so the
                            // source change and the grid insert are queued onto the main thread.
                            Device.BeginInvokeOnMainThread(delegate ()
                            {
                                coursesWebView.Source = dataManager.Options.ConsoleRootUrl + "/?SSO=" + s_SsoGuid;
                                containerGrid.Children.Add(coursesWebView);
                            });
                        }
                        catch (Exception ee)
                        {
                            dataManager.GenericFaultHandling(ee);
                        }

                    });

                return false;
            });


            Content = containerGrid;
        }
    }
}

/*
 * Shows a course in a full-page web view styled from the data manager's options, and pops itself
 * off the navigation stack when the view starts navigating to a login URL.
 */
using System;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class CourseViewer : ContentPage
    {
        public WebView wv_WebView;

        public CourseViewer(DataManager dataManager, string Title)
        {
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavigationForCoursePlayer);

            base.Title = Title;

            BackgroundColor = dataManager.Options.PageBackground;

            wv_WebView = new WebView
            {
                BackgroundColor = dataManager.Options.PageBackground
            };

            Content = wv_WebView;

            // No Source is set here, so the page stays blank until wv_WebView's Source is
            // assigned.
            wv_WebView.Navigating += Wv_WebView_Navigating;
        }

        private void Wv_WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("https://account.learnportal.example/Account/Login?ReturnUrl")) 
            {
                // Unsubscribing first keeps later login redirects from calling PopAsync a second
                // time.
                wv_WebView.Navigating -= Wv_WebView_Navigating;
                Navigation.PopAsync();
            }
        }

    }
}

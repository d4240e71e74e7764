/*
 * Builds a horizontally scrolling strip of text buttons for switching between the user and staff
 * authorisation pages of a carousel object. The constructor decides from the data manager's user
 * flags which buttons appear and colours the current page's label with the primary colour. It also
 * wires taps on the other button to SwitchToPage, which forwards to whichever of two known
 * carousel types it gets. After construction the host can call DelayedScrollIntoView, which, when
 * the staff page is current, scrolls the strip to its right end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AuthorisationsNavButtons : ScrollView
    {
        AuthorisationsPage.AuthorisationsPages sp_CurrentPage;
        StackLayout sl_Container;
        /// <summary>
        /// Reads the inner stack's width, so it only has a real value once layout has run.
        /// </summary>
        internal double AppraisalNavButtonsWidth { get { return sl_Container.Width; } }
        public AuthorisationsNavButtons(DataManager dataManager, object AppCarousel, AuthorisationsPage.AuthorisationsPages CurrentPage)
        {
            Grid g_UserAuthorisationsBtn;
            Grid g_StaffAuthorisationsBtn;
            sp_CurrentPage = CurrentPage;
            Convert.ToInt32(((VisualElement)AppCarousel).Width);
            BackgroundColor = dataManager.Options.PageBackground;
            Padding = 0;
            HeightRequest = 50;
            Orientation = ScrollOrientation.Horizontal;
            // When MultiId equals 692 the user button is never added, and the staff page is opened
            // automatically if this user qualifies for it.
            var nativeAppraisalsUser = dataManager.MultiUser.MultiId == 692;
            // ScrollIntoView and AppraisalNavButtonsWidth measure this inner stack, not the
            // ScrollView.
            Content = sl_Container = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 10, VerticalOptions=LayoutOptions.Center,  HeightRequest=50, Margin = new Thickness(20, 0, 0, 0) };
            
            g_UserAuthorisationsBtn = new Grid
            {
                Padding = 0,
                BackgroundColor = dataManager.Options.PageBackground,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            var o = dataManager.Options;
            // The label text comes from UserTitles when it holds the key, otherwise the key itself
            // is shown, e.g. with no override the label reads "MY AUTHORISATIONS".
            g_UserAuthorisationsBtn.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                TextColor = CurrentPage == AuthorisationsPage.AuthorisationsPages.UserAuthorisations ? o.Primary : o.Secondary,
                FontFamily = o.TextFamilyLight,
                Text = o.UserTitles != null && o.UserTitles.Keys.Contains("MY AUTHORISATIONS") ? o.UserTitles["MY AUTHORISATIONS"] : "MY AUTHORISATIONS"
            });

            if (!nativeAppraisalsUser)
            {
                sl_Container.Children.Add(g_UserAuthorisationsBtn);
            }
            // Only the button for the page not currently shown gets a tap handler, so tapping the
            // active button does nothing.
            if (CurrentPage != AuthorisationsPage.AuthorisationsPages.UserAuthorisations)
            {
                g_UserAuthorisationsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Dropping to half opacity and fading back to full over 250 ms gives press
                        // feedback, and the page switch is posted to the main thread.
                        g_UserAuthorisationsBtn.Opacity = 0.5;
                        ViewExtensions.FadeTo(g_UserAuthorisationsBtn, 1, 250, null);
                        Device.BeginInvokeOnMainThread(() => SwitchToPage(AppCarousel, AuthorisationsPage.AuthorisationsPages.UserAuthorisations));
                    }),
                });
            }

            g_StaffAuthorisationsBtn = new Grid
            {
                Padding = 0,
                BackgroundColor = dataManager.Options.PageBackground,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            // The staff label is created only when HasDescendants is known and true and
            // AuthorisationAdmin equals 1; otherwise the staff grid stays empty.
            if (dataManager.MultiUser.HasDescendants.HasValue)
            {
                if (dataManager.MultiUser.HasDescendants.Value && dataManager.MultiUser.AuthorisationAdmin.HasValue && dataManager.MultiUser.AuthorisationAdmin.Value == 1)
                {
                    g_StaffAuthorisationsBtn.Children.Add(new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 15,
                        TextColor = CurrentPage == AuthorisationsPage.AuthorisationsPages.StaffAuthorisations ? o.Primary : o.Secondary,
                        FontFamily = o.TextFamilyLight,
                        Text = o.StaffTitles != null && o.StaffTitles.Keys.Contains("STAFF AUTHORISATIONS") ? o.StaffTitles["STAFF AUTHORISATIONS"] : "STAFF AUTHORISATIONS"
                    });
                }
            }
            // The same condition decides placement: the 692 user is sent straight to the staff
            // page with no buttons, and anyone else gets the staff button after the user button.
            if (dataManager.MultiUser.HasDescendants.HasValue)
            {
                if (dataManager.MultiUser.HasDescendants.Value && dataManager.MultiUser.AuthorisationAdmin.HasValue && dataManager.MultiUser.AuthorisationAdmin.Value == 1)
                {
                    if (nativeAppraisalsUser)
                    {
                        sl_Container.Children.Remove(g_UserAuthorisationsBtn);
                        Device.BeginInvokeOnMainThread(() => SwitchToPage(AppCarousel, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations));
                    }
                    else
                    {
                        sl_Container.Children.Add(g_StaffAuthorisationsBtn);
                    }
                }
            }
            if (CurrentPage != AuthorisationsPage.AuthorisationsPages.StaffAuthorisations)
            {
                g_StaffAuthorisationsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        g_StaffAuthorisationsBtn.Opacity = 0.5;
                        ViewExtensions.FadeTo(g_StaffAuthorisationsBtn, 1, 250, null);
                        Device.BeginInvokeOnMainThread(() => SwitchToPage(AppCarousel, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations));
                    })
                });
            }
        }
        double d_DeviceWidth;
        /// <summary>
        /// Keeps the width for the timer callback and runs ScrollIntoView once after half a second,
        /// leaving time for layout to give sl_Container its width.
        /// </summary>
        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;
            Device.StartTimer(TimeSpan.FromSeconds(.5), ScrollIntoView);
        }
        bool ScrollIntoView()
        {
            // Aligns the strip's right end with the screen edge. For example, a container 600 wide
            // on a 400-wide device gives x = 200, and a 300-wide container gives -100, clamped to
            // 0. Returning false stops the timer from repeating.
            if (sp_CurrentPage == AuthorisationsPage.AuthorisationsPages.StaffAuthorisations)
            {
                var x = sl_Container.Width - d_DeviceWidth;
                if (x < 0)
                {
                    x = 0;
                }
                ScrollToAsync(x, 0, true);
            }
            return false;
        }
        /// <summary>
        /// Dispatches on the carousel's runtime type; any other type is ignored.
        /// </summary>
        void SwitchToPage(object carousel, AuthorisationsPage.AuthorisationsPages pages)
        {
            if (carousel is AuthorisationsPage)
            {
                ((AuthorisationsPage)carousel).SwitchPage(pages);
            }

            if (carousel is AuthsV2Main)
            {
                ((AuthsV2Main)carousel).SwitchPage(pages);
            }
        }
    }
}

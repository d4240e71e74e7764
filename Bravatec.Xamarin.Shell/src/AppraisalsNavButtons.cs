/*
 * Builds a horizontal, scrollable strip of text tabs for the appraisal screens and sends taps on
 * them to the parent AppraisalsPage. The constructor always adds a "my appraisals" tab. It adds a
 * "team appraisals" tab only when the user has descendants or the staff-button flag is set. The
 * tab matching CurrentPage is drawn in the primary colour and the other tab in the secondary one.
 * Tapping a non-current tab flashes it and calls SwitchPage. The owner later calls
 * DelayedScrollIntoView with the screen width, which schedules one scroll to the strip's right end
 * when the staff page is current.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Nav Buttons For Appraisals
    /// </summary>
    public class AppraisalsNavButtons : ScrollView
    {
        // Declare Private Objects
        AppraisalsPage.AppraisalsPages sp_CurrentPage;
        /// <summary>
        /// Row holding the tab grids; its measured Width feeds both AppraisalNavButtonsWidth and
        /// the scroll offset in ScrollIntoView.
        /// </summary>
        StackLayout sl_Container;
        double d_DeviceWidth;
        AppraisalsPage s_ParentPage;

        // Declare Internal Objects
        internal double AppraisalNavButtonsWidth { get { return sl_Container.Width; } }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DataManager">The DataManager instance from the App class.</param>
        /// <param name="AppCarousel">The current Appraisal page instance.</param>
        /// <param name="CurrentPage">The current page in the Appraisal process.</param>
        public AppraisalsNavButtons(DataManager DataManager, AppraisalsPage AppCarousel, AppraisalsPage.AppraisalsPages CurrentPage)
        {
            // Assign local objects
            s_ParentPage = AppCarousel;
            // Kept so ScrollIntoView, which runs after construction, knows whether the staff tab
            // is the one to bring into view.
            sp_CurrentPage = CurrentPage;
            Convert.ToInt32(AppCarousel.Width);

            // Initialise Control
            this.BackgroundColor = Color.Transparent;
            this.Padding = 0;
            this.HeightRequest = 50;
            this.Orientation = ScrollOrientation.Horizontal;

            // Declare Local Objects
            sl_Container = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 15,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Margin = new Thickness(20, 0, 0, 0),
            };
            this.Content = sl_Container;


            // --------------------------------
            // Appraisal Navigation Buttons
            // --------------------------------

            // My Appraisals
            Grid g_UserAppraisalsBtn = new Grid() { Padding = new Thickness(0), BackgroundColor = Color.Transparent };
            Label fl_MyAppraisalsBtn = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 15,
                TextColor = CurrentPage == AppraisalsPage.AppraisalsPages.UserAppraisals ? DataManager.Options.Primary : DataManager.Options.Secondary,
                Text = "MY APPRAISALS",
                FontFamily = DataManager.Options.TextFamilyLight
            };
            // Replaces the default caption with a configured one when UserTitles has a "MY
            // APPRAISALS" key; a null map or a missing key keeps the default text.
            fl_MyAppraisalsBtn.Text = DataManager.Options.UserTitles != null && DataManager.Options.UserTitles.Keys.Contains("MY APPRAISALS") ? DataManager.Options.UserTitles["MY APPRAISALS"] : "MY APPRAISALS";
            g_UserAppraisalsBtn.Children.Add(fl_MyAppraisalsBtn);
            sl_Container.Children.Add(g_UserAppraisalsBtn);
            // Only non-current tabs get a tap handler, so tapping the tab already shown does
            // nothing.
            if (CurrentPage != AppraisalsPage.AppraisalsPages.UserAppraisals)
                g_UserAppraisalsBtn.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
                    {
                        // Animate the button
                        g_UserAppraisalsBtn.Opacity = 0.5;
                        // FadeTo is not awaited, so SwitchPage runs while the half-opacity flash
                        // fades back to full over 250 ms.
                        g_UserAppraisalsBtn.FadeTo(1, 250);
                        AppCarousel.SwitchPage(AppraisalsPage.AppraisalsPages.UserAppraisals);
                    })
                });
            
            // Staff Appraisals
            Grid g_StaffAppraialsBtn = new Grid() { Padding = new Thickness(0), BackgroundColor = Color.Transparent };
            Label fl_MyStaffAppraisalsBtn = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 15,
                TextColor = CurrentPage == AppraisalsPage.AppraisalsPages.StaffAppraisals ? DataManager.Options.Primary : DataManager.Options.Secondary,
                FontFamily = DataManager.Options.TextFamilyLight
            };
            // The team tab joins the row when HasDescendants is true (null counts as false) or
            // when ShowStaffAppraisalsButton is set; otherwise its grid is built but not placed in
            // the row.
            if ((DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value) || DataManager.MultiUser.ShowStaffAppraisalsButton)
            {
                fl_MyStaffAppraisalsBtn.Text = DataManager.Options.StaffTitles != null && DataManager.Options.StaffTitles.Keys.Contains("TEAM APPRAISALS") ? DataManager.Options.StaffTitles["TEAM APPRAISALS"] : "TEAM APPRAISALS";
                g_StaffAppraialsBtn.Children.Add(fl_MyStaffAppraisalsBtn);
                sl_Container.Children.Add(g_StaffAppraialsBtn);
            }
            if (CurrentPage != AppraisalsPage.AppraisalsPages.StaffAppraisals)
                g_StaffAppraialsBtn.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Animate the button
                        g_StaffAppraialsBtn.Opacity = 0.5;
                        g_StaffAppraialsBtn.FadeTo(1, 250);
                        AppCarousel.SwitchPage(AppraisalsPage.AppraisalsPages.StaffAppraisals);
                    })
                });
        }

        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;
            // The half-second wait lets a layout pass give sl_Container a measured Width;
            // ScrollIntoView returns false, so each call scrolls at most once.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), ScrollIntoView);
        }
        bool ScrollIntoView()
        {
            if (sp_CurrentPage == AppraisalsPage.AppraisalsPages.StaffAppraisals)
            {
                // Aligns the row's right end with the screen's right edge: a row 520 wide on a
                // 375-wide screen gives 145, while a narrower row gives a negative value that is
                // clamped to 0.
                double xOffset = sl_Container.Width - d_DeviceWidth;
                if (xOffset < 0) xOffset = 0;
                this.ScrollToAsync(xOffset, 0, true);
            }
            // Returning false stops Device.StartTimer from repeating the callback.
            return false;
        }
    }
}

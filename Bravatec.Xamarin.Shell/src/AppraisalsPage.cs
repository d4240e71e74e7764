/*
 * Hosts the appraisal screens as swipeable carousel pages: the user's own appraisals always, and a
 * staff appraisals list for managers. The staff list is built whenever a MultiUser is present, but
 * it is added to the carousel only when that user has descendants or the staff button option is
 * on. Each size change records the width and orientation and passes the width on to the child
 * pages, so each can scroll its navigation button into view. SwitchPage later uses that stored
 * width when it changes the current page on the main thread.
 */
using System;
using Bravatec.Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading;

namespace Bravatec.Xamarin.Shell
{
    public class AppraisalsPage : CarouselPage
    {
        #region Enumarations
        /// <summary>
        /// Targets accepted by SwitchPage, one for each carousel child.
        /// </summary>
        public enum AppraisalsPages
        {
            UserAppraisals,
            StaffAppraisals,
        }
        #endregion

        #region members
        DataManager DataManager { get; set; }
        public List<AppraisalAssignView> l_Assigns;
        public List<AppraisalAssignView> l_UserAssings;
        public List<AppraisalAssignView> l_StaffAssigns;
        internal UserAppraisals p_UserApprs;
        internal StaffAppraisalsList p_StaffApprs;
        /// <summary>
        /// Last width from OnSizeAllocated, reused by SwitchPage. It stays 0 until the first layout
        /// pass.
        /// </summary>
        double d_DeviceWidth;
        bool b_Landscape;
        /// <summary>
        /// Set from OnSizeAllocated: true when width is at least height.
        /// </summary>
        internal bool Landscape
        {
            get
            {
                return b_Landscape;
            }
            set
            {
                b_Landscape = value;
            }
        }
        #endregion

        public AppraisalsPage(DataManager dataManager)
        {
            DataManager = dataManager;

            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);
            BackgroundColor = dataManager.Options.PageBackground;
            // Uses a configured title under the key "Appraisals" when PageTitles has one,
            // otherwise the literal "Appraisals".
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Appraisals") ? DataManager.Options.PageTitles["Appraisals"] : "Appraisals";
            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            p_UserApprs = new UserAppraisals(DataManager, this);
            Children.Add(p_UserApprs);

            if (DataManager.MultiUser != null)
            {
                p_StaffApprs = new StaffAppraisalsList(DataManager, this);
                // A null HasDescendants counts as false here, so the staff page is shown only when
                // that flag is set to true or ShowStaffAppraisalsButton is on.
                if ((DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value) || DataManager.MultiUser.ShowStaffAppraisalsButton)
                {
                    // For users who qualify, the staff list is selected as the current page.
                    CurrentPage = p_StaffApprs;
                    Children.Add(p_StaffApprs);
                }
            }

            // Hide nav bar and back button if required
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            d_DeviceWidth = width;

            #region Allows the nav bar to adapt to being vertical while in horizontal orientation
            // A square allocation (width equal to height) falls into the landscape branch. Both
            // branches pass the same allocated width on to the user page.
            if (width < height)
            {
                b_Landscape = false;
                if (p_UserApprs != null)
                    p_UserApprs.ScrollNavButtonIntoView(width);
            }
            else
            {
                b_Landscape = true;
                if (p_UserApprs != null)
                    p_UserApprs.ScrollNavButtonIntoView(d_DeviceWidth);
            }
            // The staff page is notified whenever it was created, whether or not it was added to
            // the carousel.
            if (p_StaffApprs != null)
                p_StaffApprs.ScrollNavButtonIntoView(d_DeviceWidth);
            #endregion
        }

        /// <summary>
        /// Changes pages on the main thread, so it can be called from callbacks on other threads.
        /// It then asks the newly current page to scroll its navigation button into view, using the
        /// last recorded width.
        /// </summary>
        internal void SwitchPage(AppraisalsPage.AppraisalsPages NewPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (NewPage)
                {
                    case AppraisalsPage.AppraisalsPages.UserAppraisals:
                        CurrentPage = p_UserApprs;
                        p_UserApprs.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                    case AppraisalsPage.AppraisalsPages.StaffAppraisals:
                        CurrentPage = p_StaffApprs;
                        p_StaffApprs.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                }
            });
        }
    }
}

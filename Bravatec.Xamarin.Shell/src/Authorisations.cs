/*
 * Defines a list-item model that exposes a person's name, their position and site, and layout
 * settings for course-status columns. It also defines a carousel page that hosts up to two child
 * pages: the current user's authorisations and a staff list. The constructor picks which children
 * to add based on the current multi-user. When an authorisation group id is given, it
 * asynchronously fetches a configured page title. Size changes and page switches both tell the
 * visible children to scroll their navigation buttons into view, using the last width this page
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Bravatec.Xamarin.Forms;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Name and PositionAndSite wrap base-class values for display. The width, visibility and
    /// corner-radius properties are plain settable values and are not computed here.
    /// </summary>
    public class DescStatsListItem : ParentMIRIVOCombinedDescendants
    {
        public string Name
        {
            get
            {
                return base.NameText;
            }
        }

        public string PositionAndSite
        {
            get
            {
                // For example, Position "Manager" and Site "North" give "Manager, North". A null
                // part concatenates as an empty string, so the comma always appears.
                return base.Position + ", " + base.Site;
            }
        }
        public string FontFamily { get; set; }
        public string FontFamilyBold { get; set; }

        public GridLength FailedCourseWidth { get; set; }
        public GridLength InProgressCourseWidth { get; set; }
        public GridLength CompleteCourseWidth { get; set; }
        public GridLength NotStartedCourseWidth { get; set; }

        public bool ShowFailedCourses { get; set; }
        public bool ShowInProgressCourses { get; set; }
        public bool ShowCompleteCourses { get; set; }

        public CornerRadius FailedCoursesCornerRadius { get; set; }
        public CornerRadius InProgressCoursesCornerRadius { get; set; }
        public CornerRadius CompleteCoursesCornerRadius { get; set; }
    }

    public class AuthsV2Main : CarouselPage
    {
        private DataManager DataManager;
        internal string s_AuthParent = "";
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

        internal AuthsV2User p_UserAuths;
        internal AuthsV2StaffList p_StaffAuths;

        double d_DeviceWidth;

        private bool b_Landscape = false;

        internal List<Generic_Configuration> l_ResourceNeedUpload = new List<Generic_Configuration>();

        internal List<GenericLink> l_AuthEvidence = new List<GenericLink>();
        internal List<GenericLink> l_StaffAuthEvidence = new List<GenericLink>();

        string s_AuthGroupId = "Root";

        public AuthsV2Main(DataManager dataManager, int AuthGroupID = 0)
        {
            DataManager = dataManager;

            // MyProfile is false when MultiUser is null, because the null-conditional yields null,
            // which never equals the constant. The cast throws if MultiUser is not a MultiUser.
            bool MyProfile = ((MultiUser)dataManager.MultiUser)?.MultiId == 692;

            // Only a positive id replaces the default "Root". Zero or a negative id keeps "Root"
            // for both the config lookup and the user page.
            if (AuthGroupID > 0)
            {
                s_AuthGroupId = AuthGroupID.ToString();
            }

            BackgroundColor = DataManager.Options.PageBackground;

            // Uses the configured title for the "Authorisations" key if the PageTitles dictionary
            // has one, otherwise the literal text.
            Title = (DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Authorisations") ? DataManager.Options.PageTitles["Authorisations"] : "Authorisations");
            if (AuthGroupID > 0)
            {
                // The callback may run off the UI thread, so the title is assigned through
                // BeginInvokeOnMainThread. Only the first returned entry is used. An empty result
                // leaves the title set above.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetGenericConfig", new List<Param> { new Param("Parent_Id", s_AuthGroupId), new Param("Table_Id", "44"), new Param("Key_Id", "985") }, (AsyncCallback)((result) =>
                {
                    List<Generic_Configuration> l_Titles = dataManager.DataAccess.GetList<Generic_Configuration>(result);

                    if (l_Titles.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            base.Title = l_Titles[0].Value;
                        });
                    }
                    
                }));
            }
            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The user page is created only when MultiUser is present and MyProfile is false.
            // Otherwise p_UserAuths stays null, which is why the later calls check it first.
            if (!MyProfile && DataManager.MultiUser != null)
            {
                p_UserAuths = new AuthsV2User(DataManager, this, s_AuthGroupId, ((MultiUser)DataManager.MultiUser).Firstname + " " + ((MultiUser)DataManager.MultiUser).Surname, AuthGroupID);
                Children.Add(p_UserAuths);
            }
            if (DataManager.MultiUser != null)
            {
                // The staff list is built whenever MultiUser exists, but it is added as a child
                // only when HasDescendants is true. A null or false value leaves it built but not
                // shown.
                p_StaffAuths = new AuthsV2StaffList(DataManager, this);
                if (DataManager.MultiUser.HasDescendants != null)
                {
                    if (DataManager.MultiUser.HasDescendants == true)
                    {
                        Children.Add(p_StaffAuths);
                    }
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Stores the width so that SwitchPage, which has no size arguments, can pass it to the
            // child pages.
            d_DeviceWidth = width;

            // A square size falls to the else branch, so 600 by 600 counts as landscape, and 800
            // by 600 does too. Both branches pass the same value, since d_DeviceWidth was just set
            // to width.
            if (width < height)
            {
                b_Landscape = false;
                if (p_UserAuths != null)
                {
                    p_UserAuths.ScrollNavButtonIntoView(width);
                }
            }
            else
            {
                b_Landscape = true;
                if (p_UserAuths != null)
                {
                    p_UserAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                }
            }
            if (p_StaffAuths != null)
            {
                p_StaffAuths.ScrollNavButtonIntoView(d_DeviceWidth);
            }
        }

        /// <summary>
        /// The switch runs on the main thread because CurrentPage is a UI property. Values other
        /// than the two listed cases leave the current page unchanged.
        /// </summary>
        internal void SwitchPage(AuthorisationsPage.AuthorisationsPages NewPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (NewPage)
                {
                    case AuthorisationsPage.AuthorisationsPages.UserAuthorisations:
                        {
                            CurrentPage = p_UserAuths;
                            p_UserAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                            break;
                        }
                    case AuthorisationsPage.AuthorisationsPages.StaffAuthorisations:
                        {
                            CurrentPage = p_StaffAuths;
                            p_StaffAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                            break;
                        }
                }
            });
        }
    }
}

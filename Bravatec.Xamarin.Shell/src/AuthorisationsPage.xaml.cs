/*
 * Builds a carousel of authorisation pages for the signed-in user. The constructor sets the title,
 * and for a positive group id replaces it once a stored-procedure call returns a configured group
 * title. It adds a user-authorisations child unless the user's MultiId is 692, and a staff list
 * child only when the user reports descendants. OnSizeAllocated records width and orientation on
 * each layout pass and has the child pages scroll their navigation buttons into view. SwitchPage
 * moves the carousel to a chosen child on the main thread, using the last recorded width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthorisationsPage : CarouselPage
    {
        /// <summary>
        /// Passed to both child pages and used here for options, session id and data access.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Holds the width from the last OnSizeAllocated call; it stays 0 until the first layout
        /// pass, so an earlier SwitchPage passes 0.
        /// </summary>
        private double d_DeviceWidth;

        private bool b_Landscape;
        /// <summary>
        /// Set only from the width and height comparison in OnSizeAllocated; a square size counts
        /// as landscape.
        /// </summary>
        internal bool Landscape
        {
            get { return b_Landscape; }
            set { b_Landscape = value; }
        }

        internal string s_AuthParent = "";

        /// <summary>
        /// Starts as an empty list rather than null, so items can be added without a null check.
        /// </summary>
        internal List<Generic_Configuration> l_ResourceNeedUpload = new List<Generic_Configuration>();

        internal List<GenericLink> l_AuthEvidence = new List<GenericLink>();

        internal List<GenericLink> l_StaffAuthEvidence = new List<GenericLink>();             

        internal UserAuthorisations p_UserAuths;
        internal StaffAuthorisationsList p_StaffAuths;

        /// <summary>
        /// Keeps "Root" when no positive group id is given; this value goes to the user page and,
        /// for positive ids, to the title query.
        /// </summary>
        private string s_AuthGroupId = "Root";

        public enum AuthorisationsPages
        {
            UserAuthorisations,
            StaffAuthorisations
        }

        public AuthorisationsPage(DataManager dataManager, int AuthGroupID = 0)
        {
            this.DataManager = dataManager;

            // With no MultiUser the null-conditional gives null, which never equals 692, so the
            // user counts as non-admin.
            bool IsAdminUser = ((MultiUser)dataManager.MultiUser)?.MultiId == 692;

            if (AuthGroupID > 0)
            {
                s_AuthGroupId = AuthGroupID.ToString();
            }

            this.BackgroundColor = this.DataManager.Options.PageBackground;
            // Falls back to "Authorisations" when there is no title map or it lacks that key.
            Title = this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("Authorisations") ? this.DataManager.Options.PageTitles["Authorisations"] : "Authorisations";

            // For example, AuthGroupID 5 queries Parent_Id "5", and the first returned row's Value
            // becomes the title.
            if (AuthGroupID > 0)
            {
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetGenericConfig", new List<Param>()
                {
                    new Param("Parent_Id", s_AuthGroupId),
                    new Param("Table_Id", "44"),
                    new Param("Key_Id", "985")
                },
                result =>
                {
                    List<Generic_Configuration> l_Titles = dataManager.DataAccess.GetList<Generic_Configuration>(result, true, null);
                    if (l_Titles.Count > 0)
                    {
                        // Xamarin.Forms UI properties must be changed on the main thread, so the
                        // title update is marshalled there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Title = l_Titles[0].Value;
                        });
                    }
                });
            }

            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (!IsAdminUser && DataManager.MultiUser != null)
            {
                // The display name is the first name and surname joined by one space.
                p_UserAuths = new UserAuthorisations(DataManager, this, s_AuthGroupId, ((MultiUser)DataManager.MultiUser).Firstname + " " + ((MultiUser)DataManager.MultiUser).Surname, AuthGroupID);
                Children.Add(p_UserAuths);
            }
            /// Only add Staff stuff if they have at least one descendent
            /// A non manager will have NULL for this.
            if ( DataManager.MultiUser != null)
            {
                // Created for every signed-in user but shown only when HasDescendants is true;
                // with null or false it stays out of Children while still being non-null, so
                // OnSizeAllocated still calls it.
                p_StaffAuths = new StaffAuthorisationsList(DataManager, this);
                if (DataManager.MultiUser.HasDescendants.HasValue)
                {
                    if (DataManager.MultiUser.HasDescendants.Value)
                    {
                        Children.Add(p_StaffAuths);
                    }
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            d_DeviceWidth = width;
            // Both branches scroll with the same value, since d_DeviceWidth was just set to width.
            if (width < height)
            {
                Landscape = false;
                if (p_UserAuths != null)
                {
                    p_UserAuths.ScrollNavButtonIntoView(width);
                }
            }
            else
            {
                Landscape = true;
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
        /// CurrentPage is a UI property, so the switch is queued on the main thread.
        /// </summary>
        internal void SwitchPage(AuthorisationsPages NewPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (NewPage)
                {
                    case AuthorisationsPages.UserAuthorisations:
                        this.CurrentPage = p_UserAuths;
                        p_UserAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                    case AuthorisationsPages.StaffAuthorisations:
                        this.CurrentPage = p_StaffAuths;
                        p_StaffAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                    default:
                        break;
                }
            });
        }
    }
}

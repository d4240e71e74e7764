/*
 * Hosts the stats pages in a carousel that holds a single child at a time. The individual stats
 * page is added at construction, while the timeline, descendant and hierarchy pages are only built
 * and kept in fields until SwitchPage swaps one in. Which descendant page is built depends on
 * configuration key 1537 and on the multi-user having descendants. Size changes record the width
 * and pass it to the built pages so their navigation buttons scroll into view. ProductsUsedLoaded
 * lets a caller start the timeline and certificate loads.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Linq;
using Xamarin.Forms;

/*
 * This is container page for all the stats pages (individual, staff)
 */

namespace Bravatec.Xamarin.Shell
{
    public class Stats : CarouselPage
    {
        internal StatsIndividual p_IndStats;
        internal StatsHierarchy p_Hierarchy;
        internal StatsDescendantsV2 p_DescStatsV2;
        internal StatsDescendants p_DescStats;
        internal StatsTimeline p_TrainRec;
        internal StatsCertificates p_Certs;

        Page PreviousPage;

        DataManager dm;

        double d_DeviceWidth;

        bool b_Landscape;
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

        bool ShowStatsDescendantsV2;

        public Stats(DataManager dataManager)
        {
            dm = dataManager;
            BackgroundColor = dataManager.Options.PageBackground;
            Padding = 0;
            // Uses the "Stats" entry from PageTitles when that dictionary exists and has the key,
            // otherwise the literal "Stats".
            Title = dataManager.Options.PageTitles != null && dataManager.Options.PageTitles.Keys.Contains("Stats") ? dataManager.Options.PageTitles["Stats"] : "Stats";

            if (dataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = dataManager.Options.BackgroundImage;
            }

            // True unless any multi-level entry has key 1537 with value "0"; it is always false
            // with no multi-user, though descendant pages are not built then anyway.
            ShowStatsDescendantsV2 = dm.MultiUser != null && !((MultiUser)dm.MultiUser).GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1537 && a.Value == "0");


            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

            // The only page placed in the carousel by the constructor; the others wait for
            // SwitchPage.
            p_IndStats = new StatsIndividual(dataManager, this,0,"","",false);
            Children.Add(p_IndStats);

            if (dataManager.MultiUser != null)
            {
                // Built but not added as a child, so it is shown only through SwitchPage.
                p_TrainRec = new StatsTimeline(dataManager, this);

                // HasDescendants is nullable; null and false both skip the descendant and
                // hierarchy pages, leaving those fields null.
                if (((MultiUser)dataManager.MultiUser).HasDescendants != null)
                {
                    if ((bool)((MultiUser)dataManager.MultiUser).HasDescendants)
                    {
                        if (ShowStatsDescendantsV2)
                        {
                            p_DescStatsV2 = new StatsDescendantsV2(dataManager, this);
                        }
                        else
                        {
                            p_DescStats = new StatsDescendants(dataManager, this);
                        }

                        p_Hierarchy = new StatsHierarchy(dataManager, this);
                    }
                }
            }

            this.CurrentPageChanged += (object sender, EventArgs e) =>
            {
                UpdatePage();
            };
        }

        void UpdatePage()
        {
            
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Stored so SwitchPage can pass the last known width to the page it swaps in.
            d_DeviceWidth = width;

            // Height greater than width counts as portrait; a square size counts as landscape, and
            // both branches pass the same width.
            if (width < height)
            {
                Landscape = false;
                if (p_TrainRec != null)
                {
                    p_TrainRec.ScrollNavButtonIntoView(width);
                }
            }
            else
            {
                Landscape = true;
                if (p_TrainRec != null)
                {
                    p_TrainRec.ScrollNavButtonIntoView(d_DeviceWidth);
                }
            }

            // Each page is checked for null because only the pages built in the constructor exist.
            if (p_DescStatsV2 != null)
            {
                p_DescStatsV2.ScrollNavButtonIntoView(d_DeviceWidth);
            }

            if (p_DescStats != null)
            {
                p_DescStats.ScrollNavButtonIntoView(d_DeviceWidth);
            }

            if (p_Certs != null)
            {
                p_Certs.ScrollNavButtonIntoView(d_DeviceWidth);
            }
        }

        internal void SwitchPage(StatsPage NewPage)
        {
            // Posted to the main thread because it replaces the carousel's children.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing first leaves exactly one page in the carousel after the switch.
                this.Children.Clear();

                switch (NewPage)
                {

                    case StatsPage.MyStats:
                        this.Children.Add(p_IndStats);
                        // Uses the width recorded by the last OnSizeAllocated, which is 0 if no
                        // size has been allocated yet.
                        p_IndStats.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;

                    case StatsPage.Employees:
                        this.Children.Add(p_Hierarchy);
                        p_Hierarchy.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;

                    case StatsPage.DescStats:

                        // Tests the same flag the constructor used, so it picks whichever
                        // descendant page was actually built.
                        if (ShowStatsDescendantsV2)
                        {
                            this.Children.Add(p_DescStatsV2);
                            p_DescStatsV2.ScrollNavButtonIntoView(d_DeviceWidth);
                        }
                        else
                        {
                            this.Children.Add(p_DescStats);
                            p_DescStats.ScrollNavButtonIntoView(d_DeviceWidth);

                        }

                        break;

                    case StatsPage.Timeline:
                        this.Children.Add(p_TrainRec);
                        p_TrainRec.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                }
              
            });
        }

        internal void ProductsUsedLoaded()
        {
            // The timeline page exists only with a multi-user, hence the check.
            if (p_TrainRec != null)
            {
                p_TrainRec.LoadLoggedInUserTrainingRecord();
            }

            if (p_Certs != null)
            {
                p_Certs.LoadLoggedInUserCerts();
            }
        }
    }
}

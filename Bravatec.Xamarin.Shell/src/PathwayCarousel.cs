/*
 * Builds a carousel page that shows the pathway items under one folder, optionally filtered by
 * category id and by action text, and holds one PathwayAction child at a time. The constructor
 * filters the data manager's items into two lists. One is the full item list for the group. The
 * other is a deduplicated, ordered list of tabs. It then creates a child for the first tab, or an
 * "N/A" child when nothing matches. SwitchPage later replaces that child on the main thread,
 * reusing the stored items, category id and group. OnSizeAllocated records the width and
 * orientation, and asks p_ActionType, when set, to scroll its nav button into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Bravatec.Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    public class PathwayCarousel : CarouselPage
    {
        /// <summary>
        /// Not assigned in this class; OnSizeAllocated uses it only when it is non-null.
        /// </summary>
        internal PathwayAction p_ActionType;
        DataManager dm;
        bool b_Landscape;
        public PathwayFolder pf_CurrentFolder;
        /// <summary>
        /// Last width seen by OnSizeAllocated; SwitchPage passes it to the new child, so it is 0
        /// until the first size allocation.
        /// </summary>
        double d_DeviceWidth;

        /// <summary>
        /// A value of 0 or below turns off the category filter in the constructor.
        /// </summary>
        int PathwayCategoryId = -1;
        internal string s_ActionType = "";

        internal bool Landscape
        {
            get { return b_Landscape; }
            set { b_Landscape = value; }
        }
        private PathwayGroup pg_Group;
        internal bool b_CategoriseItems;

        /// <summary>
        /// Every item under the folder that passed the filters, not deduplicated; each
        /// PathwayAction child receives it, including children built later by SwitchPage.
        /// </summary>
        private List<PathwayItem> l_AllItemsInGroup = new List<PathwayItem>();
        public PathwayCarousel(DataManager dataManager, PathwayFolder pf, PathwayGroup pg, int CatId = -1, bool CategoriseItems = false, string ActionType = "")
        {
            dm = dataManager;
            s_ActionType = ActionType;
            b_CategoriseItems = CategoriseItems;
            PathwayCategoryId = CatId;
            pg_Group = pg;
            pf_CurrentFolder = pf;
            this.BackgroundColor = dataManager.Options.PathwayCarouselBG;
            Padding = 0;

            Title = dataManager.Options.PageTitles != null && dataManager.Options.PageTitles.Keys.Contains("Pathway") ? dataManager.Options.PageTitles["Pathway"] : "Pathway";
                
            if (dataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImageSource = dataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

            List<PathwayItem> l_Folders = new List<PathwayItem>();
            // Stamps every item's CategoryAction with the description of category CatId so the
            // tabs can later be grouped by it; if no category has that id, items keep their old
            // value. This changes the shared item objects held by the data manager.
            if (CategoriseItems)
            {
                foreach (PathwayItem pItem in dataManager.l_PathwayItems)
                {
                    PathwayCategory pCat = dm.l_PathwayCategories.FirstOrDefault(f => f.Id == CatId);
                    if (pCat != null)
                    {
                        pItem.CategoryAction = pCat.Description;
                    }
                }
            }
            if (PathwayCategoryId > 0)
            {
                if (ActionType == "")
                {
                    // Items must match both the category and the parent folder; pf may be null,
                    // hence the ?. access.
                    l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => (w.Category_Id == PathwayCategoryId) && (w.Parent_Id == pf?.Id)).ToList();

                    l_Folders = dataManager.l_PathwayItems.Where(w => (w.Category_Id == PathwayCategoryId) && (w.Parent_Id == pf?.Id)).ToList();
                }
                else
                {
                    // Action.Contains is a case-sensitive substring test, so an ActionType of
                    // "Course" also matches "Courses".
                    l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => (w.Category_Id == PathwayCategoryId) && (w.Parent_Id == pf?.Id) && (w.Action.Contains(ActionType)) ).ToList();

                    l_Folders = dataManager.l_PathwayItems.Where(w => (w.Category_Id == PathwayCategoryId) && (w.Parent_Id == pf?.Id) && (w.Action.Contains(ActionType))).ToList();
                }

            }
            else
            {
                if (ActionType == "")
                {
                    // Keeps only the first item for each AlternativeAction so each action gives
                    // one tab: items with actions A, A, B give two tabs, while l_AllItemsInGroup
                    // keeps all three.
                    l_Folders = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id).GroupBy(g => g.AlternativeAction).Select(s => s.First()).ToList();
                    l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id).ToList();
                }
                else
                {
                    l_Folders = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).GroupBy(g => g.AlternativeAction).Select(s => s.First()).ToList();
                    l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).ToList();
                }
            }

            // For MultiId 29517 only, the first tab whose AlternativeAction or Action contains
            // "Elearning" gets GroupOrder -1, moving it ahead of any tab with a higher order in
            // the sort below.
            if (dataManager.MultiUser.MultiId == 29517)
            {
                PathwayItem pi = l_Folders.FirstOrDefault(f => f.AlternativeAction.Contains("Elearning") || f.Action.Contains("Elearning"));
                if(pi != null)
                {
                    pi.GroupOrder = -1;
                }
            }

            if (l_Folders.Count > 0)
            {
                // When categorising, tabs are deduplicated by the CategoryAction stamped above
                // instead of AlternativeAction; either way they are then sorted by ascending
                // GroupOrder.
                if (CategoriseItems)
                {
                    l_Folders = l_Folders.GroupBy(g => g.CategoryAction).Select(s => s.First()).OrderBy(o => o.GroupOrder).ToList();
                }
                else
                {
                    l_Folders = l_Folders.GroupBy(g => g.AlternativeAction).Select(s => s.First()).OrderBy(o => o.GroupOrder).ToList();
                }
            }

            // Only the first tab after sorting becomes a child; its ClassId records which action
            // is active.
            if (l_Folders.Count > 0)
            {

                PathwayItem pi = l_Folders.FirstOrDefault();
                // Children.Count is 0 at this point, so true is passed.
                PathwayAction pa = new PathwayAction(dataManager, this, pi.AlternativeAction, pg_Group, l_AllItemsInGroup, (Children.Count == 0), PathwayCategoryId, CategoriseItems);
                pa.ClassId = pi.AlternativeAction;
                Children.Add(pa);

            }
        
            // Keeps the carousel from being empty: adds an "N/A" child with no category filter and
            // categorising off.
            if(Children.Count == 0)
            {
                Children.Add(new PathwayAction(dataManager, this, "N/A", pg_Group, l_AllItemsInGroup, false, -1, false));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            d_DeviceWidth = width;

            // Width below height counts as portrait; equal sizes count as landscape. Both branches
            // pass the same width.
            if (width < height)
            {
                //portrait
                b_Landscape = false;
                if (p_ActionType != null)
                {
                    p_ActionType.ScrollNavButtonIntoView(width);
                }
            }
            else
            {
                b_Landscape = true;
                if (p_ActionType != null)
                {
                    p_ActionType.ScrollNavButtonIntoView(d_DeviceWidth);
                }
            }
        }

        /// <summary>
        /// Swaps the single child for one showing Action; categorising is always off for pages
        /// built here. Runs on the main thread because it changes the page's children.
        /// </summary>
        internal void SwitchPage(string Action)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Children.Clear();
                PathwayAction pa = new PathwayAction(dm, this, Action, pg_Group, l_AllItemsInGroup, false, PathwayCategoryId, false);
                this.CurrentPage = pa;
                Children.Add(pa);
                pa.ScrollNavButtonIntoView(d_DeviceWidth);
            });
        }

    }
}

/*
 * Builds the authorisation section of a pathway action page. It clears and hides the list, adds a
 * header row, then gathers the user's assignments for the current pathway category, including
 * those reached through nested authorisation groups, and keeps one assignment per action id. It
 * then uses those assignments to mark the already-complete pathway items, hides the loading
 * indicator, fades the list in and sets Pageloaded.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Rebuilds everything on each call, reading the shared state i_PathwayCategoryId,
        /// l_ItemsComplete and the DataManager lists.
        /// </summary>
        void DrawAuthorisations()
        {
            // Clearing first stops repeated calls from stacking duplicate header rows.
            sl_List.Children.Clear();

            // The list stays invisible while it is rebuilt and is faded back in at the end.
            sl_List.Opacity = 0;

            // header
            Grid headerGrid = new Grid
            {
                HeightRequest = 20,
                Padding = new Thickness(5, 0, 5, 5),
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                                     {

                                         new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                                         new ColumnDefinition { Width = new GridLength(50)}, // NA
                                         new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}, // Authorise

                                     }
            };

            // The N/A and Authorise labels start at opacity 0 and nothing here raises it, while
            // the unavailable message starts fully visible.
            lbl_NA = new Label { Text = "N/A", Opacity = 0, FontSize = 11, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lbl_Authorise = new Label { Text = "Authorise", Opacity = 0, FontSize = 11, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            lbl_NoAuthorisationsMsg = new Label { Margin = new Thickness(0, 10), Text = "Authorisation Unavailable", Opacity = 1, FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // On WPF and UWP the Authorise label gets a larger font and a 20-unit right margin.
            if (Device.RuntimePlatform == Device.WPF || Device.RuntimePlatform == Device.UWP)
            {
                lbl_Authorise.FontSize = 13;
                lbl_Authorise.Margin = new Thickness(0, 0, 20, 0);
            }

            headerGrid.Children.Add(lbl_NA, 1, 0);
            headerGrid.Children.Add(lbl_Authorise, 2, 0);
            // The message spans columns 0 to 2 of row 0, so it shares the row with the two column
            // labels.
            headerGrid.Children.Add(lbl_NoAuthorisationsMsg, 0, 3, 0, 1);

            sl_List.Children.Add(headerGrid);

            // body
            List<AuthorisationsAssign_View> l_PathwayAssigns = new List<AuthorisationsAssign_View>();
            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;

            List<string> ids = new List<string>();

            // add all authorisations

            ids = DataManager.l_PathwayItems.Where(p => p.Action == "Authorisations" && p.CategoryId == i_PathwayCategoryId).OrderBy(p => p.DisplayOrder).Select(p => p.ActionId).Distinct().ToList();

            // A negative category id means every category. The query over all Authorisations items
            // replaces the category-filtered result computed just above.
            if (i_PathwayCategoryId < 0)
                ids = DataManager.l_PathwayItems.Where(p => p.Action == "Authorisations").OrderBy(p => p.DisplayOrder).Select(p => p.ActionId).Distinct().ToList();

            foreach (string id in ids)
            {
                // Take(1) keeps at most one assignment per single authorisation id, whereas the
                // group ids below keep every match.
                l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == id).ToList().Take(1));
            }

            // all multi authorisations
            ids = DataManager.l_PathwayItems.Where(p => p.Action == "AuthorisationGroups" && p.CategoryId == i_PathwayCategoryId).OrderBy(p => p.DisplayOrder).Select(p => p.ActionId).Distinct().ToList();

            if (i_PathwayCategoryId < 0)
                ids = DataManager.l_PathwayItems.Where(p => p.Action == "AuthorisationGroups").OrderBy(p => p.DisplayOrder).Select(p => p.ActionId).Distinct().ToList();

            foreach (string id in ids)
            {
                // Group membership is followed five levels below each top group. Each level finds
                // the l_MultiAuthGroups rows whose GroupGUID equals the previous ChildGUID and
                // adds the assignments for that ChildGUID. Members deeper than that are not
                // visited.
                l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == id).ToList());

                foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(p => p.GroupGUID == id).ToList())
                {
                    l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == ag.ChildGUID).ToList());

                    foreach (AuthorisationGroups ag_Child in DataManager.l_MultiAuthGroups.Where(p => p.GroupGUID == ag.ChildGUID).ToList())
                    {

                        l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == ag_Child.ChildGUID).ToList());

                        foreach (AuthorisationGroups ag_Child2 in DataManager.l_MultiAuthGroups.Where(p => p.GroupGUID == ag_Child.ChildGUID).ToList())
                        {
                            l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == ag_Child2.ChildGUID).ToList());

                            foreach (AuthorisationGroups ag_Child3 in DataManager.l_MultiAuthGroups.Where(p => p.GroupGUID == ag_Child2.ChildGUID).ToList())
                            {
                                l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == ag_Child3.ChildGUID).ToList());

                                foreach (AuthorisationGroups ag_Child4 in DataManager.l_MultiAuthGroups.Where(p => p.GroupGUID == ag_Child3.ChildGUID).ToList())
                                {
                                    l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(p => p.ActionId == ag_Child4.ChildGUID).ToList());
                                }
                            }
                        }
                    }
                }
            }

            // Keeps the first assignment seen for each ActionId in insertion order. For example,
            // if an id was added both as a single authorisation and inside a group, the entry
            // added earlier survives.
            l_PathwayAssigns = l_PathwayAssigns.GroupBy(p => p.ActionId).Select(p => p.First()).ToList();

            // complete any non authorisation based items for the current pathway
            foreach (PathwayItem pitem in l_ItemsComplete)
            {

                switch (pitem.Action)
                {
                    // An Authorisations item is marked complete when an assignment with its
                    // ActionId exists.
                    case "Authorisations":
                        if (l_PathwayAssigns.FirstOrDefault(p => p.ActionId == pitem.ActionId) != null)
                        {
                            pitem.ItemComplete = true;
                        }
                        break;
                    // For AuthorisationGroups the test is reversed: the item is marked complete
                    // when no assignment carries its ActionId.
                    case "AuthorisationGroups":
                        if (l_PathwayAssigns.Where(p => p.ActionId == pitem.ActionId).ToList().Count == 0)
                        {
                            pitem.ItemComplete = true;
                        }

                        break;
                }
            }

            // Returning false means the callback runs only once, 500 ms later, and it does
            // nothing.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                return false;
            });

            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            // The 250 ms fade is not awaited, so Pageloaded is set before the fade finishes.
            sl_List.FadeTo(1, 250);

            Pageloaded = true;
        }
    }
}

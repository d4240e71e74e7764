/*
 * Shows a searchable list of incident sites and opens the incident list for the site that is
 * tapped. The constructor builds the layout. It then either draws straight away from the site list
 * cached on the shared DataManager, or starts the GetIncidentSites procedure call. That call's
 * callback stores the result on the DataManager and redraws on the main thread. DrawSiteList is
 * the only redraw path: both search text changes and the load completion call it, and it filters,
 * sorts and maps sites into row items.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Bravatec.Xamarin.Forms;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Maps;

    public class IncidentsSites : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared with other pages; its l_IncidentSites list acts as a cache, so a page created
        /// after a successful load skips the fetch.
        /// </summary>
        DataManager DataManager;

        Entry e_Search;
        ListView lv_List;
        Label lbl_NoResults;
        Label lbl_NoItems;
        ActivityIndicator ai_Loading;

        public IncidentsSites(DataManager dataManager) : base(false)
        {
            this.DataManager = dataManager;

            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Title = "Select Site";

            if (this.DataManager.Options.BackgroundImage != null)
                this.BackgroundImageSource = DataManager.Options.BackgroundImage;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid grid = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
            };

            // Row 0 takes the remaining height and holds the search frame over a transparent
            // BoxView. Row 1 sizes to its content and stacks the list, both empty-state labels and
            // the spinner in one cell, so visibility decides which of them shows.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            grid.Children.Add(new BoxView()
            {
                BackgroundColor = this.DataManager.Options.Transparent,
            });

            // Disabled until DrawSiteList first runs, so nothing can be typed before the sites are
            // loaded.
            e_Search = new Entry()
            {
                BackgroundColor = this.DataManager.Options.SearchBar,
                HeightRequest = 45,
                TextColor = this.DataManager.Options.DarkText,
                IsEnabled = false,

                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };

            // Each keystroke logs the current text and rebuilds the whole list from the cached
            // sites; no new request is made.
            e_Search.TextChanged += (sender, e) =>
            {
                this.DataManager.RecordActivity(37, "Incidents - Sites - Search Text Changed - " + e_Search.Text);
                DrawSiteList();
            };

            var f_Search = new global::Xamarin.Forms.Frame()
            {
                HasShadow = false,
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                Padding = 10,
                Content = e_Search
            };

            grid.Children.Add(f_Search);

            lv_List = new ListView()
            {
                BackgroundColor = this.DataManager.Options.PageBackground,
                RowHeight = 50,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRowRecipients));
            // ItemClicked receives the bound row object, which is a ListViewItemSiteWithAddress
            // built in DrawSiteList.
            lv_List.ItemTapped += ItemClicked;

            lbl_NoResults = new Label()
            {
                IsVisible = false,
                Text = "No search results",
                TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
            };

            lbl_NoItems = new Label()
            {
                IsVisible = false,
                Text = "No sites",
                TextColor = this.DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
            };

            grid.Children.Add(lv_List, 0, 1);
            grid.Children.Add(lbl_NoResults, 0, 1);
            grid.Children.Add(lbl_NoItems, 0, 1);

            // Loading Spinner
            ai_Loading = new ActivityIndicator()
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            grid.Children.Add(ai_Loading, 0, 1);

            // A non-empty cached list is drawn at once. An empty one triggers a fetch, so a site
            // list that really has no entries is requested again each time the page is built.
            if (this.DataManager.l_IncidentSites.Count > 0)
                DrawSiteList();
            else
            {
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;

                // The request is asynchronous; GetIncidentSitesCompleted is passed as the callback
                // and runs when the call finishes.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetIncidentSites",
                                                                new List<Param>()
                                                                {
                                                                    new Param("MultiId", DataManager.MultiUser.MultiId),
                                                                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                                                },
                                                                GetIncidentSitesCompleted);
            }

            this.Content = grid;
        }

        /// <summary>
        /// Replaces the shared cache with the returned sites, then marshals DrawSiteList to the
        /// main thread because it changes controls. Exceptions from reading the result go to the
        /// shared fault handler, and no drawing happens.
        /// </summary>
        private void GetIncidentSitesCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.l_IncidentSites = this.DataManager.DataAccess.GetList<Site_View>(result, true);

                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawSiteList();
                });
            }
            catch(Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawSiteList()
        {
            // Clearing both labels first means at most one empty-state message shows after the
            // checks at the end.
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            e_Search.IsEnabled = true;
            lbl_NoResults.IsVisible = false;
            lbl_NoItems.IsVisible = false;

            List<ListViewItemSiteWithAddress> ll_SearchList = new List<ListViewItemSiteWithAddress>();

            // Null or whitespace-only text becomes an empty term, and every name contains the
            // empty string, so all sites are listed. Both sides are lowercased: for example, "
            // North " becomes "north", which matches "North Yard" but not "Southgate". Matches are
            // sorted by name.
            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

            var result = from w in this.DataManager.l_IncidentSites
                         where w.SiteName.ToLower().Contains(s_SearchTerm)
                         orderby w.SiteName
                         select w;

            foreach (Site_View site in result)
            {
                // Copies the site's fields into a row item and adds fixed row colours; this new
                // object is what the row template binds to.
                ListViewItemSiteWithAddress item = new ListViewItemSiteWithAddress()
                {
                    MultiId = site.MultiId,
                    SiteId = site.SiteId,
                    SiteName = site.SiteName,
                    SiteMultiUserId = site.SiteMultiUserId,
                    ExternalReference = site.ExternalReference,
                    DivisionId = site.DivisionId,
                    Division = site.Division,
                    Region = site.Region,
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    Address = site.Address,
                    SiteNo = site.SiteNo,
                    DividerColour = DataManager.Options.PageBackground,
                };

                ll_SearchList.Add(item);
            }

            lv_List.ItemsSource = ll_SearchList;

            // An empty source list shows "No sites" and takes precedence; otherwise an empty
            // filtered list means the search matched nothing.
            if (this.DataManager.l_IncidentSites.Count == 0)
                lbl_NoItems.IsVisible = true;
            else if (ll_SearchList.Count == 0)
                lbl_NoResults.IsVisible = true;
        }
        /// <summary>
        /// Clearing SelectedItem stops the row staying highlighted and lets the same row be tapped
        /// again. The tapped site then opens the incident list page, with true as its third
        /// argument.
        /// </summary>
        void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            Site_View o_Item = e.Item as Site_View;
            ((ListView)sender).SelectedItem = null;

            this.DataManager.RecordActivity(34, "Incidents - Sites - Selected SiteId:" + o_Item.SiteId.Value.ToString());
            Navigation.PushAsync(new IncidentsList(DataManager, o_Item, true));
        }
    }
}

/*
 * Builds a news page whose content is a two-row grid: an auto-height top row and a star-height row
 * holding a DrawNews view, which also receives the data manager, this page and the ids to load and
 * scroll to. Background colour, title and navigation bar visibility come from DataManager.Options.
 * Appearing resets b_StopSpam, and pressing back clears drawNews between forced garbage
 * collections before the base back handling runs.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms.Maps;

using Bravatec.Core;
using Bravatec.Xamarin.Shell.Controls;

namespace Bravatec.Xamarin.Shell
{
    public class NewsPage : MenuContainerPage
    {
        private DataManager DataManager;

		private ActivityIndicator ai_Loading;
        private ActivityIndicator ai_LoadingTrends;
        int i_NewsIdToLoad;
        private VideoPlayer vp;
        private StackLayout sl_FilterList;

        private Grid g_Content;
        private bool b_AccessConfig;

        public Controls.DrawNews drawNews;

        internal bool b_StopSpam;

        private int Order = 1;
		public NewsPage (DataManager dataManager, int NewsIdToLoad = 0, int ScrollToId = 0) : base(false)
		{
			DataManager = dataManager;

			BackgroundColor = DataManager.Options.PageBackground;

			// Uses the "News" entry of Options.PageTitles when that dictionary exists and has the
			// key, otherwise the literal "News".
			Title = (DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("News")) ? DataManager.Options.PageTitles["News"] : "News";
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            i_NewsIdToLoad = NewsIdToLoad;

            Grid gGrid = new Grid()
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                BackgroundColor = DataManager.Options.PageBackground
            };

            gGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            // Row 0 receives nothing in this constructor; DrawNews is also handed gGrid itself.
            drawNews = new DrawNews(dataManager, gGrid, this, i_NewsIdToLoad, ScrollToId);
            gGrid.Children.Add(drawNews, 0, 1);

			base.Content = gGrid;
		}
        
        protected override void OnAppearing()
        {
            b_StopSpam = false;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            GC.Collect();

            drawNews = null;

            GC.WaitForPendingFinalizers();
            GC.Collect();

            return base.OnBackButtonPressed();
        }
    }
}

/*
 * Shows a news page. It applies the page background and navigation-bar flags from the shared
 * options and picks a configured title. All content loading is handed to a DrawNews control, which
 * is placed in the grid's second row.
 */
namespace Bravatec.Xamarin.Shell
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using global::Xamarin.Forms;

    public class NewsPublic : ContentPage
    {
        DataManager DataManager;
        /// <summary>
        /// Defaults to 0 when no id is passed; it is stored only to be handed to DrawNews.
        /// </summary>
        int i_NewsIdToLoad;

        public NewsPublic(DataManager dataManager, int NewsIdToLoad = 0)
        {
            this.DataManager = dataManager;
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            // Uses the configured title only when PageTitles is non-null and has a News key;
            // otherwise it falls back to the literal, so a null map raises no exception.
            this.Title = this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("News") ? this.DataManager.Options.PageTitles["News"] : "News";
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            i_NewsIdToLoad = NewsIdToLoad;
            var MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = this.DataManager.Options.PageBackground };
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // DrawNews receives the grid and the page as well as the id; it fills row 1, the star
            // row, and leaves the Auto row 0 empty here.
            MainGrid.Children.Add(new Controls.DrawNews(dataManager, MainGrid, this, i_NewsIdToLoad), 0, 1);
            Content = MainGrid;
        }
    }
}

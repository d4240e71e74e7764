/*
 * Shows a page where the user picks a news type (Text, Image, Video, plus GIF on Android), each as
 * a tappable white row with an icon and a translated label. Tapping a row records a click activity
 * and pushes a NewsCreateItem page for that type. The page passes itself to that page along with
 * the parent news page. A shared CreateItem flag keeps repeated taps from pushing more than one
 * page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class NewsCreate : Xamarin.Forms.Menu.MenuContainerPage
    {
        DataManager DataManager;
        NewsPage np_ParentNewsPage;
        /// <summary>
        /// Set while a tap is being handled; other taps return early until 500 ms after the push
        /// completes.
        /// </summary>
        private bool CreateItem = false;

        public NewsCreate(DataManager dataManager, NewsPage ParentNewsPage) : base(false)
        {
            DataManager = dataManager;
            np_ParentNewsPage = ParentNewsPage;
            Title = HelperMethods.GetTranslationText("Start an Article", DataManager);

            if (DataManager.Options.BackgroundImage != null)
                BackgroundImageSource = DataManager.Options.BackgroundImage;

            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            StackLayout TypeSelectHolder = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 15 };

            TypeSelectHolder.Children.Add(new Label
            {
                Text = HelperMethods.GetTranslationText("Select news type", DataManager) + "...",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.AlternativeColorTextDarkBG
            });

            // Each key serves as the translation key for the row label and as the type passed to
            // NewsCreateItem; each value is the icon source.
            var lKVPs = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Text", "http://media.example/MobileApp/images/TextIconNew.png"),
                new KeyValuePair<string, string>("Image", "http://media.example/MobileApp/images/ImageIconNew.png"),
                new KeyValuePair<string, string>("Video", "http://media.example/MobileApp/images/VideoIconNew.png"),
            };

            // GIF is offered only on Android and reuses the Image icon.
            if (Device.RuntimePlatform == Device.Android)
                lKVPs.Add(new KeyValuePair<string, string>("GIF", "http://media.example/MobileApp/images/ImageIconNew.png"));

            foreach (var kvp in lKVPs)
            {
                // The star column gives the icon all width left over after the auto column is
                // sized to the label.
                Grid Mini = new Grid
                {
                    BackgroundColor = Color.White,
                    ColumnSpacing = 15,
                    Padding = 15,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) },
                    }
                };

                // Added without a position, so the icon lands in column 0, row 0.
                Mini.Children.Add(new Image { Source = kvp.Value });

                Mini.Children.Add(new Label
                {
                    Text = HelperMethods.GetTranslationText(kvp.Key, DataManager),
                    FontSize = DataManager.Options.LargeTextSize,
                    TextColor = DataManager.Options.DarkText,
                    VerticalOptions = LayoutOptions.Center
                }, 1, 0);

                Mini.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        if (CreateItem)
                            return;
                        CreateItem = true;

                        //Record Activity
                        DataManager.RecordActivity((int)Forms.EventHub.ButtonClickId, $@"Add News - {kvp.Key} Button");

                        // Each loop pass has its own kvp, so each row's command pushes its own
                        // type.
                        await Navigation.PushAsync(new NewsCreateItem(DataManager, np_ParentNewsPage, this, kvp.Key));
                        // Holding the flag briefly after the push absorbs quick double taps that
                        // arrive just as the new page appears.
                        await Task.Delay(500);
                        CreateItem = false;
                    })
                });
                TypeSelectHolder.Children.Add(Mini);
            }

            Content = new ScrollView { Content = TypeSelectHolder, Padding = 0 };
        }

        /// <summary>
        /// Removes the top page without awaiting the pop, so this returns before navigation
        /// finishes.
        /// </summary>
        internal void Pop()
        {
            Navigation.PopAsync();
        }
    }
}

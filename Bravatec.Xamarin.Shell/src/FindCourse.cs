/*
 * Shows a search page that lists products matching a search text and opens a product tile page
 * when a row is tapped. The constructor builds the layout and then calls GetProductsListByMulti,
 * which may first load a list of allowed product tiles and in every branch ends by calling
 * SearchProducts. SearchProducts runs the GetProducts procedure. Its callback,
 * GetProductsUsedCompleted, hands the rows to LoopThroughAndDrawCourses, which redraws the list on
 * the main thread. LinkedMultiId and l_ProductsByMulti carry the filter from the load step to the
 * draw step, and isNavigating is shared between row taps and OnAppearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class FindCourse : ContentPage
    {
        /// <summary>
        /// Supplies the session id, data access and colours used by every procedure call and view
        /// on the page.
        /// </summary>
        DataManager DataManager;

        StackLayout sl_CourseList;
        Label lbl_NoCourses;
        StackLayout sl_FilterList;
        Entry e_Search;
        ActivityIndicator ai_Loading;
        TapGestureRecognizer tap_Search = new TapGestureRecognizer();
        /// <summary>
        /// Last result set from GetProducts; it is replaced on each completed search.
        /// </summary>
        List<AllProductsUsed> l_SearchedProducts = new List<AllProductsUsed>();
        /// <summary>
        /// Product tiles linked to LinkedMultiId. While LinkedMultiId is above 0, only products
        /// whose ProductId appears here are drawn; the list stays empty when no link is found.
        /// </summary>
        List<ProductTiles> l_ProductsByMulti = new List<ProductTiles>();
        /// <summary>
        /// Starts at 0, and any value of 0 or below turns off the tile filter in
        /// LoopThroughAndDrawCourses.
        /// </summary>
        int LinkedMultiId = new int();
        /// <summary>
        /// Stops repeated taps from opening more than one product page. It is set when a row tap
        /// starts a lookup and cleared in OnAppearing or when the lookup returns no tile.
        /// </summary>
        bool isNavigating;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning to this page, for example from a pushed ProductTile, clears the guard so
            // rows can be tapped again.
            isNavigating = false;
        }
        /// <summary>
        /// The searchedProducts text is searched as soon as the page is built, through
        /// GetProductsListByMulti at the end of the constructor.
        /// </summary>
        public FindCourse(DataManager dataManager, string searchedProducts)
        {
            this.DataManager = dataManager;
            Title = "Search Courses";
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            var gridWrapper = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
            };

            // Row 0 holds the search entry and the refresh button. Row 1 holds the results, the
            // loading spinner and the no-results label, layered in the same cell.
            gridWrapper.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            gridWrapper.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            gridWrapper.Children.Add(new BoxView()
            {
                BackgroundColor = this.DataManager.Options.PageBackground
            });
            // Stays disabled until the first results are drawn or a load fails, so no new search
            // can be typed while one is running.
            e_Search = new CustomEntry()
            {
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The right margin of 50 keeps the entry clear of the 40-wide refresh button, which
            // sits at the end of the same row with a right margin of 10.
            var frame_Entry = new Frame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0, 10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 50, 0)
            };

         
            gridWrapper.Children.Add(frame_Entry);


            var fr_Refresh = new Frame
            {
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 15, 10, 15)
            };
            var gd_refresh = new Grid() { Padding = 0, Margin = 0 };
            gd_refresh.Children.Add(new CachedImageExtended()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.RefreshWhite.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin = 0
            });
            // A transparent box laid over the icon, filling the same cell.
            gd_refresh.Children.Add(new BoxView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 30
            });
            fr_Refresh.Content = gd_refresh;

            gridWrapper.Children.Add(fr_Refresh);

            fr_Refresh.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command
                (
                    async () =>
                   {
                       // Blank or whitespace-only text shows an alert instead of running a search.
                       if (!string.IsNullOrWhiteSpace(e_Search.Text))
                       {
                           ai_Loading.IsVisible = true;
                           ai_Loading.IsRunning = true;
                           e_Search.IsEnabled = false;
                           // SearchProducts only starts the call and the results arrive later
                           // through its callback. The scale animation below therefore runs while
                           // the request is in progress and takes about 550 ms (200 + 150 + 200).
                           SearchProducts(e_Search.Text);
                           await fr_Refresh.ScaleTo(0.8, 200);
                           await Task.Delay(150);
                           await fr_Refresh.ScaleTo(1, 200);
                       }
                       else
                       {
                           await DisplayAlert("Search", "Please type before you search", "OK");
                       }
                   }
                )
            });

            sl_CourseList = new StackLayout()
            {
                Padding = 0,
                Spacing = 5
            };

            var sclView = new ScrollView()
            {
                Padding = 0,
                Content = sl_CourseList,
                
            };
            gridWrapper.Children.Add(sclView, 0, 1);

            // Starts visible and spinning because the constructor begins loading at once;
            // LoopThroughAndDrawCourses or the failure path hides it.
            ai_Loading = new ActivityIndicator()
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            gridWrapper.Children.Add(ai_Loading, 0, 1);
            lbl_NoCourses = new Label()
            {
                Text = "No Results",
                IsVisible = false,
                FontSize = 16,
                TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 40, 0, 0)
            };
            gridWrapper.Children.Add(lbl_NoCourses, 0, 1);


            Content = gridWrapper;
            // Starts the asynchronous load, so the constructor returns before any results exist.
            GetProductsListByMulti(searchedProducts);
        }

        /// <summary>
        /// Looks up a generic link for this application, passing the numeric ids as given. Each
        /// branch ends in SearchProducts. In the filtered case the search starts only after the
        /// tiles list is stored, so the draw step sees the complete filter.
        /// </summary>
        void GetProductsListByMulti(string searchedProducts)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
            {
                new Param("Object_Id",DataManager.Options.ApplicationId),
                new Param("Object_Generic_Configuration_Table_Id",79),
                new Param("Generic_Configuration_Key_Id",450),
                new Param("Link_Generic_Configuration_Table_Id",1)
            }, new AsyncCallback((ar) =>
            {
                var genericLink = this.DataManager.DataAccess.GetList<GenericLink>(ar);
                if (genericLink.Count(c => c.Link_Id != -1) > 0)
                {
                    // Takes the Link_Id of the last link in the full list, not only among links
                    // other than -1. With links [5, -1] the check above passes, but LinkedMultiId
                    // becomes -1, so no filter is applied.
                    LinkedMultiId = genericLink.Select(s => s.Link_Id).Last();
                    if (LinkedMultiId > 0)
                    {

                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetProductTilesUsedByMultiId", new List<Param>()
                    {
                        new Param("MultiId",LinkedMultiId),
                        new Param("Return_Type",1)
                    }, new AsyncCallback((resTiles) =>
                   {
                       // Stored before the search starts so that LoopThroughAndDrawCourses can
                       // filter against it.
                       l_ProductsByMulti = DataManager.DataAccess.GetList<ProductTiles>(resTiles);
                       SearchProducts(searchedProducts);
                   }));
                    }
                    else
                    {
                        SearchProducts(searchedProducts);
                    }
                }
                else
                {
                    SearchProducts(searchedProducts);
                }
            }));
        }

        void SearchProducts(string SearchedProducts)
        {
            // ProductId is passed as null, so only the search text narrows the results.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetProducts", new List<Param>
            {
                new Param("Search",SearchedProducts),
                new Param("ProductId",null),
            }, GetProductsUsedCompleted);
        }

        /// <summary>
        /// Completion callback for GetProducts. If reading the list throws, the entry is re-enabled
        /// and the spinner hidden on the main thread before the error goes to GenericFaultHandling,
        /// so the page is not left locked.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {

            try
            {
                l_SearchedProducts = DataManager.DataAccess.GetList<AllProductsUsed>(result);
                LoopThroughAndDrawCourses(l_SearchedProducts);
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    e_Search.IsEnabled = true;
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
                DataManager.GenericFaultHandling(ex);
            }
        }

        void LoopThroughAndDrawCourses(List<AllProductsUsed> l_products)
        {
            // All view changes are posted to the main thread because this runs from a data
            // callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Earlier rows are cleared so each search replaces the list instead of adding to
                // it.
                sl_CourseList.Children.Clear();

                foreach (var pu in l_products)
                {
                    // Example: with LinkedMultiId 12 and tiles for products 3 and 7, a search
                    // returning 3, 4 and 7 draws rows for 3 and 7 only.
                    if (LinkedMultiId > 0)
                    {
                        if (!l_ProductsByMulti.Any(a => a.ProductId == pu.ProductId))
                        {
                            continue;
                        }
                    }

                    // AutomationId carries the ProductId as text, and the tap handler parses it
                    // back to look up the tile.
                    var g = new Grid()
                    {
                        AutomationId = pu.ProductId.ToString(),
                        ClassId = pu.Description,
                        HeightRequest = 60,
                        Padding = 0,
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                        BackgroundColor = Color.White
                    };

                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    // Rows of 59 and 1 make up the 60-high row; the 1-high row is left empty.
                    g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(59, GridUnitType.Absolute) });
                    g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
                    // Custom courses (CustomCourseId above 0) show ImageUrl and others show
                    // IconUrl, placed in the 60-wide first column.
                    g.Children.Add(new Image()
                    {
                        Source = HelperMethods.GetUrl(pu.CustomCourseId > 0 ? pu.ImageUrl : pu.IconUrl),
                        WidthRequest = 100,
                        HeightRequest = 10.2
                    });
                    g.Children.Add(new Label()
                    {
                        Text = pu.Description,
                        TextColor = DataManager.Options.DarkText,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize= 14
                    }, 1, 0);

                    var tap = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                    g.GestureRecognizers.Add(tap);
                    tap.Command = new Command
                    (
                        async (x) =>
                        {
                            if (!isNavigating)
                            {
                                isNavigating = true;
                                // The row dims and then fades back over 250 ms as tap feedback.
                                // The fade is not awaited, so the lookup starts at once.
                                g.Opacity = 0.5;
                                g.FadeTo(1, 250);
                                int map;
                                // A failed parse leaves map at 0, which is then sent as the
                                // ProductId.
                                int.TryParse(g.AutomationId, out map);
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetProductTile", new List<Param>
                                {
                                    new Param("ProductId",map),

                                }, new AsyncCallback((res_Tile) =>
                                {
                                    // Reading the result and navigating both happen on the main
                                    // thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        var tile = DataManager.DataAccess.GetList<ProductTiles>(res_Tile);
                                        if (tile.Count > 0)
                                        {
                                            // Only the first returned tile is opened, and
                                            // isNavigating stays set until OnAppearing runs again.
                                            Navigation.PushAsync(new ProductTile(DataManager, tile[0]));
                                        }
                                        else
                                        {
                                            // No tile was found, so the guard is cleared and the
                                            // row can be tapped again.
                                            isNavigating = false;
                                        }
                                    });
                                }));
                            }
                        }
                    );

                    sl_CourseList.Children.Add(g);
                }
                // The entry is re-enabled after every draw, including an empty one.
                e_Search.IsEnabled = true;
                sl_CourseList.FadeTo(1, 250);
                // The count is taken after filtering, so a search whose results are all filtered
                // out also shows "No Results".
                lbl_NoCourses.IsVisible = sl_CourseList.Children.Count == 0;
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
            });
        }
    }
}

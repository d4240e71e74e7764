/*
 * Builds a page that shows the user's generic achievements as a three-column grid of stamp tiles
 * over a background image. The constructor lays out the page and starts a chain of two
 * stored-procedure calls: "Check_Generic_Achievement" reports newly unlocked achievements, and its
 * callback then requests the full list through "Get_Generic_Achievement". GetAchievementsCompleted
 * keeps that list in l_Achievements and builds one tile per entry on the main thread. A single
 * shared tap recognizer maps a tapped tile back to its achievement through the tile's ClassId and
 * opens an AchievementIndividual page.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms.Menu;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class Achievements : MenuContainerPage
    {
        private DataManager dataManager;
        private Options Options;
        /// <summary>
        /// Filled by GetAchievementsCompleted and read by Tapped_Tapped to resolve which
        /// achievement a tapped tile shows.
        /// </summary>
        private List<AchievementItems> l_Achievements;
        /// <summary>
        /// Holds the tiles. It starts with one 170-high row, and GetAchievementsCompleted adds a
        /// row each time the current one has three tiles.
        /// </summary>
        private Grid g_main;

        private object _parentPage;
        /// <summary>
        /// One recognizer is shared by every tile, so the handler relies on the sender to tell the
        /// tiles apart.
        /// </summary>
        private TapGestureRecognizer GridTap = new TapGestureRecognizer();

        public Achievements(DataManager dm, Options options,object parentPage = null) : base(false)
        {
            dataManager = dm;

            Options = options;

            _parentPage = parentPage;
            // When opened from a PointsHub the page is titled "Passport", and unlocked values are
            // added to the hub's total.
            if (_parentPage != null && _parentPage is PointsHub)
            {
                Title = "Passport";
            }else
            {
                Title = "Achievements";
            }

            this.BackgroundColor = Color.Yellow;

            // The background image and the scroll view go into the same cell of this grid. The
            // image is added first, so it draws behind the tiles.
            var main = new Grid
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            g_main = new Grid
            {
                Margin = 20
            };

            //Create Columns
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //Create Rows
            g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });


            Image img = new Image()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.background.jpg"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };

            main.Children.Add(img);

            //Create ScrollView
            ScrollView view = new ScrollView
            {
                Content = g_main
            };

            main.Children.Add(view);

            Content = main;

            GridTap.Tapped += Tapped_Tapped;

            // Starts the load chain, so the grid fills in asynchronously after the constructor
            // returns.
            CreateGenericConfigurationCompleted();
        }

        private void Tapped_Tapped(object sender, EventArgs e)
        {
            Grid g_Sender = (Grid)sender;
            // Each tile's ClassId holds its achievement Id as a string, set when the tile is
            // built. FirstOrDefault yields null if no entry matches.
            var achievement = l_Achievements.FirstOrDefault(f => f.Id.ToString() == g_Sender.ClassId);


            Navigation.PushAsync(new AchievementIndividual(dataManager,Options,achievement));
        }

        private void CreateGenericConfigurationCompleted()
        {
            try
            {
                // The delegate runs when the call completes. A null list from GetList is treated
                // as nothing newly unlocked.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Check_Generic_Achievement",

                    new List<Param>()
                    {
                        new Param("MultiUserId",dataManager.MultiUser.MultiUserId)
                    }, delegate (IAsyncResult ar)
                    {
                        var unlockedAchievements = dataManager.DataAccess.GetList<AchievementItems>(ar);

                        //Check for empty (no achievements unlocked)
                        if (unlockedAchievements != null)
                        {
                            foreach(var ai in unlockedAchievements)
                            {
                                if (_parentPage != null && _parentPage is PointsHub)
                                {
                                    // The static PointsHub total is updated directly on the
                                    // callback, not on the main thread.
                                    PointsHub.i_TotalPoints += ai.Value;
                                }

                                // Alerts must be raised on the main thread. One alert is queued
                                // for each unlocked achievement.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Unlocked!", ai.Name + " - " + ai.Description, "OK");
                                });
                            }
                        }

                        try
                        {
                            // The full list is requested only after the check finishes, so newly
                            // unlocked items already show as achieved. Any exception here is
                            // discarded.
                            GetAchievements();
                        } catch { }

                        return;
                    });

              

            }
            catch (Exception)
            {
            }
        }



        public void GetAchievements()
        {
            try
            {
                //Get All 
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Achievement", 
                    
                    new List<Param>()
                    {
                        new Param("MultiUserId",dataManager.MultiUser.MultiUserId)
                    }, GetAchievementsCompleted);

            }
            catch (Exception)
            {
            }
        }


        private void GetAchievementsCompleted(IAsyncResult result)
        {
            
            // Stored before the null check, so a null result also replaces the list used by taps.
            l_Achievements = dataManager.DataAccess.GetList<AchievementItems>(result);

            if (l_Achievements == null)
                return;

            double i_Achievement = 0;
            int i_ColumnsTaken = 0;
            

            // The counters are captured by this closure and advanced only inside it on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {

                foreach (var achievement in l_Achievements)
                {
                    
                    i_Achievement = i_Achievement + 1;

                    // This keeps three tiles per row. With one row, items 1 to 3 give 0.33, 0.67
                    // and 1, which is not above 1. Item 4 gives 1.33, so a second row is added and
                    // the column resets to 0.
                    if (i_Achievement/3 > g_main.RowDefinitions.Count)
                    {
                        i_ColumnsTaken = 0;

                        //Create a Row
                        g_main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });
                        
                    }


                    Grid grid = new Grid
                    {
                        ClassId = achievement.Id.ToString(),
                        Padding = new Thickness(0,10,0,10)
                    };

                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68) });



                    Image image = new Image
                    {
                        Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.stamp_lock.png"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 170,
                        HeightRequest = 170 
                    };

                    // Only an Achieved value of 1 replaces the locked stamp with the remote icon
                    // named by CDN_Icon_Address.
                    if (achievement.Achieved == 1)
                    {
                        image.Source = "https://achievements-cdn.example/genericachievement/" + achievement.CDN_Icon_Address;
                    }

                    // Names longer than 18 characters get font size 15 instead of 16 to fit the
                    // 68-high label row.
                    Label label = new Label
                    {
                        Text = achievement.Name,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.WordWrap,

                        FontSize = achievement.Name.Length > 18 ? 15 : 16,
                        TextColor = Color.Black
                    };


                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(label , 0, 1);

                    // Tiles always go into the newest row, at the next free column.
                    g_main.Children.Add(grid, i_ColumnsTaken, g_main.RowDefinitions.Count - 1);

                    i_ColumnsTaken++;

                    grid.GestureRecognizers.Add(GridTap);

                }

            });


        }
    }
}

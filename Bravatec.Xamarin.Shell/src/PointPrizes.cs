/*
 * Shows a prize the user has picked, checks a PIN typed by a manager and, on a match, records the
 * redemption through a chain of stored-procedure calls. Afterwards it updates the points totals
 * kept statically on PointsHub. The constructor splits the clicked entry's text into a point cost
 * and a prize name, builds the layout and wires the Redeem button. Each remote call's callback
 * starts the next call, so the calls run strictly in sequence, and only the last callback touches
 * shared state, on the main thread. OnSizeAllocated later resizes the header row whenever the
 * page's width and height change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for one chosen prize; everything it needs comes through the constructor's kvp argument
    /// and the DataManager.
    /// </summary>
    public class PointPrizes : MenuContainerPage
    {
        private string s_Prize = "";
        DataManager dataManager;
        Options Options;
        private int i_Prize;

        /// <summary>
        /// The clicked prize. Key.Key is sent as Parent_Id when the point is recorded, Key.Value is
        /// text of the form cost;name, and Value is the image source string.
        /// </summary>
        private KeyValuePair<KeyValuePair<int, string>, string> kvp_Clicked;
        private Grid g_main;
        private Grid g_header;
        /// <summary>
        /// Header row height used in portrait, kept in a field so OnSizeAllocated can put it back
        /// after a landscape layout.
        /// </summary>
        private double GridRowHeight;
        /// <summary>
        /// Read once, when the page is created, from the app's current main page, so later
        /// rotations do not change it.
        /// </summary>
        double d_ScreenHeight = Application.Current.MainPage.Height;
        private double d_DeviceWidth;
        private double d_DeviceHeight;
        private bool b_Landscape;

        public PointPrizes(DataManager dm, Options options, PointsHub ph_Home, KeyValuePair<KeyValuePair<int, string>, string> kvp)
            : base(false)
        {
            Title = "Claim your Prize";
            dataManager = dm;
            Options = options;
            kvp_Clicked = kvp;
            // Example: a main-page height of 720 gives (720 - 120) / 2 = 300 for the header row,
            // and the prize image then asks for 150.
            GridRowHeight = (d_ScreenHeight - 120) / 2;

            #region XAML
            ScrollView sv = new ScrollView();

            g_main = new Grid() { RowSpacing = 0 };
            // Three rows: the header at the computed height, the details taking the remaining
            // space, and a fixed 50-unit row for the Redeem button.
            g_main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(GridRowHeight, GridUnitType.Absolute) });
            g_main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });

            g_header = new Grid();
            g_header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(GridRowHeight, GridUnitType.Absolute) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The backing and prize images share the header's single cell, so the prize is drawn
            // over the backing, which fills the cell.
            Image img_backing = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"), Aspect = Aspect.AspectFill };

            // The string in kvp_Clicked.Value converts implicitly to an ImageSource through
            // Xamarin.Forms' string conversion.
            Image img_prize = new Image()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = ((ImageSource)kvp_Clicked.Value),
                Aspect = Aspect.AspectFit,
                HeightRequest = GridRowHeight / 2
            };

            g_header.Children.Add(img_backing);
            g_header.Children.Add(img_prize);

            Grid g_sub = new Grid() { RowSpacing = 10, Margin = new Thickness(0, 10, 0, 0) };

            // Four auto-sized rows hold, from top to bottom, the congratulations text, the prize
            // name, the instructions and the PIN entry.
            g_sub.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_sub.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_sub.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_sub.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            Label l_congrats = new Label() { Text = "CONGRATULATIONS", TextColor = Color.Black, FontSize = 25, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            // Key.Value holds the cost and the name, split at the first ';'. For "500;Free coffee"
            // the name is "Free coffee", and the next line parses 500 as the cost.
            s_Prize = kvp_Clicked.Key.Value.Substring(kvp_Clicked.Key.Value.IndexOf(';') + 1);
            i_Prize = Convert.ToInt32(kvp_Clicked.Key.Value.Substring(0, kvp_Clicked.Key.Value.IndexOf(';')));
            Label l_prize = new Label() { Text = s_Prize, TextColor = Color.Black, FontSize = 18, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            Label l_instruction = new Label() { Text = "Show this to your manager so they can enter a PIN below for you to redeem your prize", TextColor = Color.Gray, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(20, 0) };

            Entry e_PIN = new Entry()
            {
                FontFamily = Options.TextFamily,
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
                Placeholder = "Enter PIN...",
                Margin = new Thickness(20, 0),
                HeightRequest = 50,
                Keyboard = Keyboard.Numeric
            };

            // The button starts disabled and is enabled by the first text change in the PIN box,
            // even if that text is then cleared.
            Button btn_Redeem = new Button
            {
                FontFamily = Options.TextFamily,
                TextColor = Options.ButtonText,
                BackgroundColor = options.ButtonBackground,
                Margin = 0,
                Text = "REDEEM",
                IsEnabled = false,
                FontSize = 18,
                BorderRadius = 0,
                HeightRequest = 50
            };
            e_PIN.TextChanged += delegate
            {
                btn_Redeem.IsEnabled = true;
            };
            btn_Redeem.Clicked += delegate
            {
                // The PIN to match is the Value of the first multi-level configuration entry with
                // key id 874. Without such an entry the click does nothing.
                var pin = dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 874);
                if (pin == null)
                    return;
                // Exact string comparison between the typed text and the stored value.
                if (e_PIN.Text != pin.Value)
                {
                    DisplayAlert("Oops!", "Incorrect Code", "OK");
                    return;
                }
                // Disabled before the remote calls so repeated taps cannot start a second
                // redemption. The catch blocks below turn it back on.
                btn_Redeem.IsEnabled = false;
                try
                {
                    // First records a league point worth minus the prize cost for the user's
                    // MultiId, with Key.Key as parent and the full cost;name text as notes. The
                    // callback receives the new record's id.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point", new List<Param>()
                    { new Param("MultiId", dataManager.MultiUser.MultiId), new Param("Value", -i_Prize),
                        new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                        new Param("Parent_Id", kvp_Clicked.Key.Key), new Param("Generic_Configuration_Table_Id", 17), new Param("Id", 0), new Param("Notes", kvp_Clicked.Key.Value)}, (aRes) =>
                         {
                             var lip = dataManager.DataAccess.GetList<IdObj>(aRes);
                             // The chain continues only when exactly one id comes back.
                             if (lip.Count == 1)
                             {
                                 int i_PointId = lip[0].Id;
                                 try
                                 {
                                     // Links the new point to the current user as an earner; its
                                     // callback starts the next link.
                                     dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>()
                                     { new Param("Point_Id", i_PointId),
                                         new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                         new Param("Parent_Id", dataManager.MultiUser.MultiUserId),
                                         new Param("Generic_Configuration_Table_Id", 2), new Param("Id", 0)}, (arRes1) =>
                                         {
                                             var lip1 = dataManager.DataAccess.GetList<IdObj>(arRes1);
                                             try
                                             {
                                                 // Links the same point to the user's site. If SiteId
                                                 // has no value, reading .Value throws inside this
                                                 // try and the catch below reports it.
                                                 dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>()
                                                 { new Param("Point_Id", i_PointId),
                                                     new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                                     new Param("Parent_Id", dataManager.MultiUser.SiteId.Value),
                                                     new Param("Generic_Configuration_Table_Id", 50), new Param("Id", 0)}, (arRes2) =>
                                                     {
                                                         var lip2 = dataManager.DataAccess.GetList<IdObj>(arRes2);
                                                         // The updates to the shared PointsHub state, the
                                                         // alert and the navigation all run on the main
                                                         // thread.
                                                         Device.BeginInvokeOnMainThread(async () =>
                                                               {
                                                                   // Local copy of the record just created, using the
                                                                   // same fields that were sent to the first procedure.
                                                                   PointsHub.l_MyBreakdown.Add(new GenericLeaguePointTable()
                                                                   {
                                                                       Id = i_PointId,
                                                                       Create_Date = DateTime.Now,
                                                                       MultiUserId = dataManager.MultiUser.MultiUserId,
                                                                       Generic_Configuration_Table_Id = 17,
                                                                       Parent_Id = kvp_Clicked.Key.Key,
                                                                       MultiId = dataManager.MultiUser.MultiId,
                                                                       Notes = kvp_Clicked.Key.Value,
                                                                       Value = -i_Prize,
                                                                       Create_Id = dataManager.MultiUser.MultiUserId
                                                                   });
                                                                   // Subtracts the prize cost from the static running
                                                                   // total, matching the negative Value recorded.
                                                                   PointsHub.i_TotalPoints += -i_Prize;
                                                                   await DisplayAlert("Success", "Prize has been redeemed", "OK");
                                                                   // The page closes only after the user dismisses the
                                                                   // success alert.
                                                                   await Navigation.PopAsync();
                                                               });
                                                     });
                                             }
                                             catch
                                             {
                                                 // Failure handlers run on the main thread because
                                                 // they show an alert and change the button.
                                                 Device.BeginInvokeOnMainThread(() =>
                                                 {
                                                     DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                                     btn_Redeem.IsEnabled = true;
                                                 });
                                             }
                                    });
                                 }
                                 catch
                                 {
                                     Device.BeginInvokeOnMainThread(() =>
                                     {
                                         DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                         btn_Redeem.IsEnabled = true;
                                     });
                                 }
                             }
                         });
                }
                catch
                {
                    // Catches exceptions thrown while the first call is being started; the later
                    // callbacks have their own try blocks.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                        btn_Redeem.IsEnabled = true;
                    });
                }
            };

            // The header goes in row 0 by default, the details in row 1 and the button in the
            // fixed bottom row.
            g_main.Children.Add(g_header);
            g_sub.Children.Add(l_congrats);
            g_sub.Children.Add(l_prize, 0, 1);
            g_sub.Children.Add(l_instruction, 0, 2);
            g_sub.Children.Add(e_PIN, 0, 3);

            g_main.Children.Add(btn_Redeem, 0, 2);
            g_main.Children.Add(g_sub, 0, 1);

            sv.Content = g_main;
            Content = sv;
            #endregion
        }

        /// <summary>
        /// Runs on each size change. Width less than height counts as portrait and restores the
        /// computed header height; otherwise, including a square size, both header rows drop to 50.
        /// Example: 800 x 400 is landscape, so the header becomes 50 units.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            d_DeviceWidth = width;
            d_DeviceHeight = height;

            if (width < height) // PORTRAIT
            {
                b_Landscape = false;
                g_main.RowDefinitions[0].Height = new GridLength(GridRowHeight, GridUnitType.Absolute);
                g_header.RowDefinitions[0].Height = new GridLength(GridRowHeight, GridUnitType.Absolute);
            }
            else // LANDSCAPE
            {
                b_Landscape = true;
                g_main.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Absolute);
                g_header.RowDefinitions[0].Height = new GridLength(50, GridUnitType.Absolute);
            }
        }
    }
}

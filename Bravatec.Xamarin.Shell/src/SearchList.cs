/*
 * Lets the user search for people and add the chosen ones as recipients of a video meeting. The
 * constructor builds a grid with the search entry and a tappable search button in the top row, a
 * scrolling result list in the middle row and an "Add to List" button in the bottom row. A loading
 * indicator lies over the top two rows. Tapping the search button starts an asynchronous
 * stored-procedure call, and its callback, GetMultiUsersSearchCompleted, keeps the results in
 * l_Users and has DrawUsers draw them on the main thread. Tapping a result row toggles that user
 * in the pending selection, and the button passes each selected user to the parent VideoMeeting
 * and records them as already on the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SearchList : MenuContainerPage
    {
        /// <summary>
        /// Supplies styling options, translations, data access, the session, the signed-in user and
        /// the site list used throughout the page.
        /// </summary>
        private DataManager DataManager;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Full result of the latest search, including the signed-in user; Btn_AddtoList_Clicked
        /// looks selected ids up here, so it must match the rows currently drawn.
        /// </summary>
        List<MultiUserSummary> l_Users = new List<MultiUserSummary>();

        private int i_CurrentMultiUserId;
        private Label lbl_Name;
        private Label lbl_Position;
        private Label lbl_NoStatsMsg;
        private Entry e_Search;
        /// <summary>
        /// While true, DrawUsers clears the list but draws no rows, even for a non-empty result.
        /// </summary>
        private bool b_ClearSearch;

        public SearchList(DataManager dataManager, List<int> l_ExlcudeMuIds, AppraisalAssignView aav_View, VideoMeeting videoParent) : base(false)     {
            this.DataManager = dataManager;
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // ToList makes a new list, so ids added later by this page do not change the caller's
            // list.
            l_MuIdsOnList = l_ExlcudeMuIds.ToList();
            parentPage = videoParent;
            aav = aav_View;

            Grid gr_Main = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 5,
                BackgroundColor = this.DataManager.Options.PageBackground

            };

            // Rows 0 and 2 share the leftover height equally, while row 1 (the result list) is
            // sized to its content.
            gr_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gr_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            gr_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            e_Search = new Entry()
            {
                BackgroundColor = this.DataManager.Options.SearchBar,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),

                VerticalOptions = LayoutOptions.Center,

                Keyboard = Keyboard.Create(KeyboardFlags.None)

            };

            // The 50-unit right margin leaves room for the 40-wide search button that shares row 0
            // at its end.
            var fr_SearchBar = new Frame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,

                Padding = new Thickness(5, 0, 10, 0),
                Content = e_Search,
                HeightRequest = 50,
                Margin = new Thickness(0, 0, 50, 0)


            };

            // Added without a position, so it lands in row 0, column 0.
            gr_Main.Children.Add(fr_SearchBar);


            Frame fr_Refresh = new Frame()
            {

                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions=LayoutOptions.End,
                Margin=new Thickness(0,10,10,10)

            };

            Grid gr_FrameRefresh = new Grid()
            {
                Padding = 0,
                Margin = 0,
                
            };

            gr_FrameRefresh.Children.Add(new CachedImageExtended()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Search.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin=new Thickness(5)
                

            });

            // A transparent box the size of the cell, sitting over the search icon in the same
            // cell.
            gr_FrameRefresh.Children.Add(new BoxView()
            {
                BackgroundColor=Color.Transparent,
                HorizontalOptions=LayoutOptions.Fill,
                VerticalOptions=LayoutOptions.Fill,
                HeightRequest=30
                
            });

            fr_Refresh.Content = gr_FrameRefresh;

            gr_Main.Children.Add(fr_Refresh);


            fr_Refresh.GestureRecognizers.Add(tap_Search);
            // The handler reads ai_Loading when a tap happens; the field is assigned later in this
            // constructor, before the page can be tapped. The procedure call is not awaited: the
            // button animation runs while the request is pending, and the result arrives through
            // GetMultiUsersSearchCompleted.
            tap_Search.Tapped += async (sender, e) =>
            {
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;

                // Searches active users matching the entry text, scoped by the signed-in user's
                // MultiId.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Search_MultiUsers_Summary", new List<Param>() {
                    new Param("SearchTerm",e_Search.Text),
                    new Param("ActiveOnly",1),
                    new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId)}, GetMultiUsersSearchCompleted);

                // Press feedback of about 700 ms: shrink to 80% over 250 ms, hold 200 ms, grow
                // back over 250 ms.
                await fr_Refresh.ScaleTo(0.8, 250);
                await Task.Delay(200);
                await fr_Refresh.ScaleTo(1, 250);
            };

            ScrollView sa_UserList = new ScrollView() {HorizontalOptions = LayoutOptions.StartAndExpand, Padding=new Thickness(0),Orientation = ScrollOrientation.Vertical };
            sl_AppraiserList = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand};

            sa_UserList.Content = sl_AppraiserList;

            gr_Main.Children.Add(sa_UserList, 0, 1);


            // Starts disabled; it is enabled only while at least one row is selected.
            btn_AddtoList = new Button()
            {
                IsEnabled=false,
                FontSize = this.DataManager.Options.LargeTextSize,
                HeightRequest=40,
                FontFamily = this.DataManager.Options.TextFamily,
                Text = "Add to List",
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };

            gr_Main.Children.Add(btn_AddtoList, 0, 2);
            btn_AddtoList.Clicked += Btn_AddtoList_Clicked;

            
            ai_Loading = new ActivityIndicator()
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Left 0, right 1, top 0, bottom 2 puts it in column 0 across rows 0 and 1, centred
            // over the search bar and the results.
            gr_Main.Children.Add(ai_Loading, 0, 1, 0, 2);

            
            Content = gr_Main;
            
        }

        /// <summary>
        /// Adds every selected user that is still in l_Users to the parent meeting and then resets
        /// the page. An id with no match in l_Users is skipped without notice.
        /// </summary>
        private void Btn_AddtoList_Clicked(object sender, EventArgs e)
        {
            foreach (int i_Add in l_MuIdsToAddToList)
            {
                MultiUserSummary mu = l_Users.FirstOrDefault(f => f.MultiUserId == i_Add);

                if (mu != null)
                {
                    parentPage.AddRecipient(new Recipient()
                    {
                        Id = mu.MultiUserId,
                        Description=mu.FullName,
                        Type="User",                                              
                        
                    },false);

                    // Recorded so that tapping this user in a later search shows the "already in
                    // the list" warning instead of selecting them.
                    l_MuIdsOnList.Add(i_Add);
                }
            }

            // Not awaited, so the reset below runs at once; the alert appears whatever the number
            // of users actually added.
            DisplayAlert("Suucess", "User(s) added to call", "OK");

            l_MuIdsToAddToList.Clear();


            // Removing the rows drops any highlight state, so the next search starts with nothing
            // selected.
            sl_AppraiserList.Children.Clear();

            e_Search.Text = "";
            btn_AddtoList.IsEnabled = false;


        }

        /// <summary>
        /// l_MuIdsToAddToList holds the ids of the rows currently highlighted; l_MuIdsOnList holds
        /// the ids already on the call, seeded from the constructor.
        /// </summary>
        List<int> l_MuIdsToAddToList = new List<int>();
        List<int> l_MuIdsOnList = new List<int>();        
        Button btn_AddtoList;

        TapGestureRecognizer tap_Search= new TapGestureRecognizer();
        Button btn_Search;

        StackLayout sl_AppraiserList;
        AppraisalAssignView aav;
        VideoMeeting parentPage;
        

        /// <summary>
        /// Rebuilds the result list from scratch, sorted by first name. It first discards the
        /// previous selection and disables the button, so any new search drops earlier picks. The
        /// loading indicator is hidden at the end even when no rows are drawn.
        /// </summary>
        internal void DrawUsers(List<MultiUserSummary> l_MuIds)
        {
            sl_AppraiserList.Children.Clear();
            l_MuIdsToAddToList.Clear();
            btn_AddtoList.IsEnabled = false;

            if (l_MuIds.Count > 0 && !b_ClearSearch)
            {


                foreach (MultiUserSummary mu_Appraisers in l_MuIds.OrderBy(o => o.Firstname))
                {
                    Grid gr_Appraisers = new Grid()
                    {
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    gr_Appraisers.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                    // The user id travels with the row as a string in ClassId; the tap command
                    // converts it back, so "42" becomes 42.
                    gr_Appraisers.ClassId = mu_Appraisers.MultiUserId.ToString();

                    // A user whose SiteId matches no known site is shown under "Head Office".
                    var site = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu_Appraisers.SiteId);

                    StackLayout sl_Inner = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5) , HorizontalOptions=LayoutOptions.StartAndExpand};
                    sl_Inner.Children.Add(new Label() { Text = mu_Appraisers.Firstname + " " + mu_Appraisers.Surname ,HorizontalOptions=LayoutOptions.Start, TextColor=this.DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 });
                    // Only a null position becomes "No Position"; an empty string is shown as it
                    // is.
                    sl_Inner.Children.Add(new Label() { Text = mu_Appraisers.Position != null ? mu_Appraisers.Position : "No Position", HorizontalOptions = LayoutOptions.Start, TextColor = this.DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 12 ,FontAttributes=FontAttributes.Italic});
                    sl_Inner.Children.Add(new Label() { Text = site != null ? site.SiteName : "Head Office", HorizontalOptions = LayoutOptions.Start, TextColor = this.DataManager.Options.DarkerGrey, VerticalOptions = LayoutOptions.Center, FontSize = 12 });


                    gr_Appraisers.Children.Add(sl_Inner);


                    gr_Appraisers.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(x =>
                        {
                            // Users already on the call cannot be selected, whatever their
                            // highlight state.
                            if (l_MuIdsOnList.Contains(Convert.ToInt32(gr_Appraisers.ClassId)))
                            {
                                DisplayAlert("Warning", "Attendee already in the list", "OK");
                                return;
                            }

                            // The row's background colour is the selection state: White means not
                            // selected, AliceBlue means selected.
                            if (gr_Appraisers.BackgroundColor == Color.White)
                            {
                                gr_Appraisers.BackgroundColor = Color.AliceBlue;
                                btn_AddtoList.IsEnabled = true;
                                l_MuIdsToAddToList.Add(Convert.ToInt32(gr_Appraisers.ClassId));
                            }
                            else
                            {
                                // Each id is added once per White-to-AliceBlue toggle, so removing
                                // one occurrence keeps the list in step with the highlight; the
                                // button turns off when the last one goes.
                                l_MuIdsToAddToList.Remove(Convert.ToInt32(gr_Appraisers.ClassId));
                                if (l_MuIdsToAddToList.Count == 0)
                                {
                                    btn_AddtoList.IsEnabled = false;
                                }

                                gr_Appraisers.BackgroundColor = Color.White;
                            }

                        })
                    });

                    sl_AppraiserList.Children.Add(gr_Appraisers);
                }
            }

            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
        }



        /// <summary>
        /// Callback for the search call, which may run off the UI thread, so drawing is passed to
        /// the main thread. If reading the result throws, the error goes to GenericFaultHandling
        /// and DrawUsers is not reached, so the loading indicator is left as it was.
        /// </summary>
        private void GetMultiUsersSearchCompleted(IAsyncResult result)
        {
            try
            {
                l_Users = DataManager.DataAccess.GetList<MultiUserSummary>(result);



                Device.BeginInvokeOnMainThread(() =>
                {
                    // The signed-in user is left out of the rows but stays in l_Users.
                    DrawUsers(l_Users.Where(w => w.MultiUserId != ((MultiUser)DataManager.MultiUser).MultiUserId).ToList());

                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void CreateGenericConfigurationCompleted(IAsyncResult result)
        {

        }
    }
}

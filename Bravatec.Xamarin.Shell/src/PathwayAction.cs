/*
 * Builds a page that lists one pathway action's items for the signed-in user and fills it from
 * server calls chosen by the action text. The constructor lays out a two-row grid, adds a
 * PathwayTerms bar when the parent is a PathwayCarousel, then branches on the lowercased action to
 * start asynchronous DataAccess calls whose callbacks draw on the main thread. E-learning data is
 * fetched as a chain: products used, then valid products, then valid custom courses, each started
 * from the previous callback and stored on the shared DataManager. GetDependencies runs from both
 * the constructor and OnAppearing, fetching dependency records for the items and, on its first run
 * only, starting the congratulations timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Bravatec.Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Work;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {
        #region Variables
        /// <summary>
        /// Shared state: lists such as l_PathwayItems, l_ProductsUsed and l_PathwayValidProducts
        /// live here and are read and rewritten by this page and its callbacks.
        /// </summary>
        DataManager DataManager;
        /// <summary>
        /// Kept as object; the constructor and the survey branch cast it to PathwayCarousel when
        /// they need its s_ActionType.
        /// </summary>
        object p_ParentPage;

        StackLayout sl_List;

        /// <summary>
        /// Replaced in the constructor, which builds the real layout grid and assigns it to
        /// Content.
        /// </summary>
        Grid g_Main = new Grid();
        ColumnDefinition cd_ProfileBtnCol;
        ActivityIndicator ai_Loading;

        bool _isNavigating = false;
        bool Pageloaded = false;

        string s_LaunchedCourseTitle = "";
        /// <summary>
        /// Guard so GetValidProducts starts at most one GetMultiUserValidProducts request while
        /// this flag is set.
        /// </summary>
        bool b_GettingValidProds = false;
        /// <summary>
        /// Guard so the constructor does not start a second GetProductsUsed request while one is
        /// pending.
        /// </summary>
        bool b_GettingProds = false;

        List<EventCourseNames> l_EventCourseNames = new List<EventCourseNames>();
        internal List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();
        List<GetMultiUserResourcesViewedResult> l_Viewed = new List<GetMultiUserResourcesViewedResult>();
        List<ValidProduct> products;

        /// <summary>
        /// Working copy of the items passed in, so Elearning items can be removed without changing
        /// the caller's list.
        /// </summary>
        List<PathwayItem> l_ItemsComplete = new List<PathwayItem>();
        PathwayGroup pg_PathwayGroup;
        internal bool b_PendingMulti = false;
        internal bool b_PendingMultiBookingForm = false;
        internal bool b_PendingMultiBookingFormBookStaff = false;

        Resources r_ClickedResource;
        int i_PathwayCategoryId;

        internal bool CongratsPopUp = false;
        int i_ActionData = 0;
        bool b_CategoriseItems = false;

        Label lbl_NA;
        Label lbl_Authorise;
        Label lbl_NoAuthorisationsMsg;
        #endregion

        #region Dependency
        List<PathwayItem> l_ResourceItems = new List<PathwayItem>();
        List<Generic_Dependency> l_DependencyItems = new List<Generic_Dependency>();
        /// <summary>
        /// Set false when a dependency request starts and true when its callback finishes, whether
        /// the call succeeded or failed.
        /// </summary>
        bool b_CalledDependencies = false;
        #endregion

        /// <summary>
        /// Every chosen action branch starts its own work, and callbacks may finish after the
        /// constructor returns, so fields set by callbacks are not filled yet when it ends.
        /// </summary>
        public PathwayAction(DataManager dataManager, object ParentPage, string s_Action, PathwayGroup pg_Path, List<PathwayItem> l_Items, bool b_CongratsPopUp = false, int i_CatId = -1, bool CategoriseItems = false) : base(false)
        {
            ClassId = s_Action;
            b_CategoriseItems = CategoriseItems;

            // Copying with ToList lets the loop below iterate l_Items while removing from
            // l_ItemsComplete; removing from the list being iterated would throw.
            l_ItemsComplete = l_Items.ToList();

            CongratsPopUp = b_CongratsPopUp;

            pg_PathwayGroup = pg_Path;
            i_PathwayCategoryId = i_CatId;

            DataManager = dataManager;
            p_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            Title = s_Action;

            g_Main = new Grid() { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, BackgroundColor = DataManager.Options.PageBackground };
            // Row 0 is a fixed 45-unit strip for the PathwayTerms bar; row 1 takes the remaining
            // height for the list.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) }); 
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 

            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                // Spans column 0 and rows 0 to 1, and is added first so everything added later
                // draws on top of it.
                g_Main.Children.Add(new CachedImage() { Source = dataManager.Options.PathwayBackgroundImage, Aspect = Aspect.AspectFill }, 0, 1, 0, 2);
            }

            // The terms bar is shown only under a carousel parent with a signed-in multi user and
            // a real action; "N/A" means no pathway is assigned.
            if (p_ParentPage is PathwayCarousel && DataManager.MultiUser != null && s_Action != "N/A")
            {
                PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
                List<PathwayItem> l_temp = new List<PathwayItem>();

                // Categorised pages match items on RequiredData and the others on
                // AlternativeAction against the carousel's s_ActionType; a category id of -1 or
                // lower means no category filter.
                if (CategoriseItems)
                {
                    if (i_PathwayCategoryId >= 0)
                    {
                        // Every kept item already has Action equal to s_Action, so grouping by
                        // Action and taking the first leaves at most one item in l_temp.
                        l_temp = DataManager.l_PathwayItems
                        .Where(w => w.PathwayCategoryId == i_PathwayCategoryId && w.Action == s_Action && w.RequiredData == pc.s_ActionType).GroupBy(w => w.Action).Select(s => s.FirstOrDefault()).ToList();
                    }
                    else
                    {
                        l_temp = DataManager.l_PathwayItems.Where(w => w.Action == s_Action && w.RequiredData == pc.s_ActionType).GroupBy(w => w.Action).Select(s => s.FirstOrDefault()).ToList();
                    }
                }
                else
                {
                    if (i_PathwayCategoryId >= 0)
                    {
                        l_temp = DataManager.l_PathwayItems
                        .Where(w => w.PathwayCategoryId == i_PathwayCategoryId && w.Action == s_Action && w.AlternativeAction == pc.s_ActionType).GroupBy(w => w.Action).Select(s => s.FirstOrDefault()).ToList();
                    }
                    else
                    {
                        l_temp = DataManager.l_PathwayItems.Where(w => w.Action == s_Action && w.AlternativeAction == pc.s_ActionType).GroupBy(w => w.Action).Select(s => s.FirstOrDefault()).ToList();
                    }
                }

                // For MultiId 29517 only, an item with Action "Employability Assessment" gets
                // GroupOrder -1 so the OrderBy below sorts it ahead of items with non-negative
                // orders.
                if (((MultiUser)DataManager.MultiUser).MultiId == 29517)
                {
                    PathwayItem Emp_Action = l_temp.FirstOrDefault(f => f.Action == "Employability Assessment");
                    if (Emp_Action != null)
                    {
                        Emp_Action.GroupOrder = -1;
                    }
                }

                l_temp = l_temp.OrderBy(o => o.GroupOrder).ToList();

                // Added without row or column, so it sits in row 0, column 0 of g_Main.
                g_Main.Children.Add(new PathwayTerms(DataManager, l_temp, (PathwayCarousel)p_ParentPage, this, pc.s_ActionType));
            }

            foreach (PathwayItem pi in l_Items)
            {
                // Drops an Elearning item unless l_PathwayValidProducts holds an entry with that
                // item's Id as ProductId and CustomCourseId 0. The check uses whatever that list
                // holds when the page is built.
                if (pi.AlternativeAction == "Elearning" && DataManager.l_PathwayValidProducts.Count(w => w.ProductId == pi.Id && w.CustomCourseId == 0) == 0)
                {
                    l_ItemsComplete.Remove(pi);
                }
            }

            // Inner grid: an auto-height row 0 above a star row 1 that holds the scrolling list.
            Grid g_Temp = new Grid() { RowSpacing = 0 };
            g_Temp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Temp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            sl_List = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // sl_List is the container the Draw methods fill; the ScrollView lets long lists
            // scroll.
            ScrollView sv_TasksScore = new ScrollView() { Padding = new Thickness(0, 1), Content = sl_List };
            g_Temp.Children.Add(sv_TasksScore, 0, 1);


            g_Main.Children.Add(g_Temp, 0, 1);

            // The categorised view draws the generic list straight away from l_ItemsComplete, with
            // no server call first.
            if (CategoriseItems)
            {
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

                g_Main.Children.Add(ai_Loading, 0, 1);

                // Called synchronously, so the list is drawn before the dependency request below
                // is even started.
                DrawGenericList(l_ItemsComplete);
            }
            else if (s_Action != "N/A")
            {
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

                g_Main.Children.Add(ai_Loading, 0, 1);

                // These action checks are separate ifs, not else-ifs, so an action text matching
                // several of them, such as one containing both "elearning" and "resource", starts
                // every matching branch.
                if (s_Action.ToLower().Contains("elearning"))
                {
                    // Fetches products used only when none are cached; GetProductsUsedCompleted
                    // then calls GetValidProducts, so both paths end in the same valid-products
                    // chain.
                    if (DataManager.l_ProductsUsed.Count == 0 && !b_GettingProds)
                    {
                        b_GettingProds = true;
                        DataManager.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", DataManager.SessionId) }, GetProductsUsedCompleted);
                    }
                    else
                    {
                        GetValidProducts();
                    }
                }

                if (s_Action.ToLower().Contains("resource"))
                {
                    // The CallProcedure callback may run off the main thread, so list parsing
                    // happens there and layout changes are posted with
                    // Device.BeginInvokeOnMainThread.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId) }, ar =>
                    {
                        try
                        {
                            l_Viewed = dataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(ar);
                            Device.BeginInvokeOnMainThread(() => {
                                g_Main.Children.Add(ai_Loading, 0, 1);
                                DrawResources(s_Action);
                            });
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");
                            });
                        }
                    });
                }

                if (s_Action.ToLower().StartsWith("authorisation"))
                {
                    // Authorisation groups are cached on DataManager; when already loaded,
                    // DrawAuthorisations runs at once with no request.
                    if (dataManager.l_MultiAuthGroups.Count == 0)
                    {
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId", new List<Param> { new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId) }, ar =>
                        {
                            try
                            {
                                DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(ar);

                                Device.BeginInvokeOnMainThread(() => {
                                    g_Main.Children.Add(ai_Loading, 0, 1);
                                    DrawAuthorisations();
                                });
                            }
                            catch (Exception ex)
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    // Hides the spinner on failure so the page is not left loading
                                    // indefinitely.
                                    ai_Loading.IsRunning = false;
                                    ai_Loading.IsVisible = false;
                                    Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");
                                });
                            }
                        });
                    }
                    else
                    {
                        DrawAuthorisations();
                    }
                }

                if (s_Action.ToLower().StartsWith("event"))
                {
                    // FutureOnly is sent as 1; the results are kept for use once bookings are
                    // loaded.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventCourseNames", new List<Param> { new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId), new Param("FutureOnly", 1) }, ar =>
                    {
                        try
                        {
                            l_EventCourseNames = DataManager.DataAccess.GetList<EventCourseNames>(ar, true, null);

                            // Called straight from the callback because it only issues the next
                            // request; its own callback posts DrawEventList to the main thread.
                            GetCurrentEventBookings();
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");
                            });
                        }
                    });
                }

                if (s_Action.ToLower().StartsWith("label") || s_Action.ToLower().StartsWith("read only") || s_Action.ToLower().StartsWith("external"))
                {
                    // These actions need no server data here and are drawn synchronously.
                    DrawEvidence(s_Action);
                }

                if (s_Action.ToLower().StartsWith("appraisal"))
                {
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetAppraisalAssignView", new List<Param> { new Param("MultiUserId", ((MultiUser)dataManager.MultiUser).MultiUserId) }, ar =>
                    {
                        try
                        {
                            List<AppraisalAssignView> l_Appraisals = dataManager.DataAccess.GetList<AppraisalAssignView>(ar);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                g_Main.Children.Add(ai_Loading, 0, 1);
                                DrawUserAppraisals(l_Appraisals);
                            });
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");
                            });
                        }

                    });
                }

                if (s_Action.ToLower().StartsWith("survey"))
                {
                    List<SurveyList> l_Surveys = new List<SurveyList>();
                    // This branch requires p_ParentPage to be a PathwayCarousel; the cast throws
                    // for any other parent.
                    PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
                    foreach (PathwayItem pi in dataManager.l_PathwayItems.Where(w => w.Action == s_Action && w.AlternativeAction == pc.s_ActionType))
                    {
                        if (pi.Action.ToLower().Contains("survey"))
                        {
                            // Collects current surveys whose Pathway_Group_Id matches each
                            // matching item's PathwayGroupId, so an item matched twice adds its
                            // surveys twice.
                            l_Surveys.AddRange(dataManager.l_CurrentSurveys.Where(w => w.Pathway_Group_Id == pi.PathwayGroupId));
                        }
                    }

                    DrawSurveyList(l_Surveys);
                }
            }
            else
            {
                // Unassigned state: a full-height background image with a centred message in row
                // 1.
                g_Main.Children.Add(new Image()
                {
                    Source = DataManager.Options.UnassignedPathwayBG,
                    Aspect = Aspect.AspectFill
                }, 0, 1, 0, 2);

                g_Main.Children.Add(new Label()
                {
                    Text = "No Pathway assigned to you at this level",
                    TextColor = DataManager.Options.UnassignedPathwayTextColor,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14
                }, 0, 1);
            }

            Content = g_Main;

            // Runs after Content is set; this first call also starts the congratulations timer.
            GetDependencies();
        }

        /// <summary>
        /// True until the first GetDependencies call, which clears it; later calls refresh valid
        /// products instead of starting the timer.
        /// </summary>
        bool _intial = true;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refreshes dependencies on each appearance; because the constructor already cleared
            // _intial, this call takes the refresh branch.
            GetDependencies();
        }

        private void GetDependencies()
        {
            b_CalledDependencies = false;

            // With no items, no dependency request is sent and l_DependencyItems keeps its
            // previous contents.
            if (l_ItemsComplete != null && l_ItemsComplete.Count > 0)
            {
                Object_Type_Id[] o = new Object_Type_Id[l_ItemsComplete.Count];
                for (int i = 0; i < l_ItemsComplete.Count; i++)
                {
                    // One entry per item, each with Type_Id 88; __type uses the "Name:#Namespace"
                    // form the WCF data contract JSON serializer reads to pick the concrete type.
                    o[i] = new Object_Type_Id() { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_ItemsComplete[i].Id, Type_Id = 88 };
                }

                // The Id parameter is sent as null, so the request is driven by the
                // Object_Type_Id_List table of item ids.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_Dependency", new List<Param> { new Param("Id", "Int32", null, "Input"), new Param("Object_Type_Id_List", "Object_Type_Id_List", o, "Input") }, ar =>
                {
                    try
                    {
                        // Set before parsing, so the flag turns true even if GetList throws.
                        this.b_CalledDependencies = true;
                        l_DependencyItems = DataManager.DataAccess.GetList<Generic_Dependency>(ar);
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            this.b_CalledDependencies = true;
                            Application.Current.MainPage.DisplayAlert("Error whilst appearing", e.Message + "\nst: " + e.StackTrace, "Close");
                        });
                    }
                });
            }

            if (_intial)
            {
                _intial = false;

                // Polls once a second; returning true keeps the timer going, and returning false
                // after CongratsPage is shown stops it, so the page shows at most once per timer.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (CongratsPopUp && Pageloaded)
                    {
                        CongratsPage();

                        return false;
                    }

                    return true;
                });
            }
            else
            {
                // Categorised pages skip this refresh; other pages refetch valid products on each
                // later appearance, subject to the b_GettingValidProds guard.
                if (!b_CategoriseItems)
                {
                    GetValidProducts();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the first child of the page grid is a PathwayTerms; otherwise it
        /// passes the width on to DelayedScrollIntoView.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is PathwayTerms)
            {
                ((PathwayTerms)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Draws the pathway's resources, marking the ones the user has viewed (l_Viewed)
        /// </summary>
        private void DrawResources(string s_Action)
        {
            // Publishes the viewed list on DataManager before drawing, so the bookshelf can read
            // it from there.
            DataManager.l_ResourceIdsViewed = l_Viewed;

            // An action containing "category" is passed as true, choosing the categorised
            // bookshelf layout.
            DrawBookshelf(s_Action.ToLower().Contains("category"));
        }

        /// <summary>
        /// Gets the user's event bookings, then draws the pathway's events
        /// </summary>
        private void GetCurrentEventBookings()
        {
            // IncludeDetails is sent as 1; the bookings are stored in l_CurrentEventBooking, which
            // is internal so other types can read it.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param> { new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId), new Param("IncludeDetails", 1) }, ar =>
            {
                try
                {
                    l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(ar);

                    Device.BeginInvokeOnMainThread(DrawEventList);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");
                    });
                }
            });
        }

        #region Products
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                // Only active products are kept, so an empty result or all-inactive rows leave
                // l_ProductsUsed empty and the constructor will fetch again next time.
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.ProductsUsed>(result, true);

                DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active).ToList();

                // Continues the chain whatever the result; a parse failure instead shows an alert
                // and stops the chain.
                GetValidProducts();
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops", "Something went wrong when returning company products.", "OK");
                });
            }
        }

        public void GetValidProducts()
        {
            // Skipped while a request is in flight or when no multi user is signed in.
            if (!b_GettingValidProds && DataManager.MultiUser != null)
            {
                b_GettingValidProds = true;

                // TreatPreviousGenerationPassesAsCurrentGenerationPasses is sent as true; the
                // result arrives in GetMultiUserValidProductsCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, GetMultiUserValidProductsCompleted);
            }
        }

        private void GetMultiUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUsersValidUsers_Employees_View> l_ValidProducts = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result, true);

                // Rebuilds the shared valid-product list from scratch, so entries missing from
                // this response are dropped.
                DataManager.l_PathwayValidProducts.Clear();

                foreach (MultiUsersValidUsers_Employees_View vp in l_ValidProducts)
                {
                    // Rows are de-duplicated on the ProductId and CustomCourseId pair; the first
                    // row for a pair creates the entry with its percentage rounded.
                    if (DataManager.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId && c.CustomCourseId == vp.CustomCourseId) == 0)
                    {
                        DataManager.l_PathwayValidProducts.Add(new ValidProduct()
                        {
                            ProductId = vp.ProductId,
                            CustomCourseId = vp.CustomCourseId,
                            CurrentStatus = vp.CurrentStatus,
                            PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
                        });
                    }

                    // Example: 42.6 is stored as 43 by Math.Round; then 43 differs from (int)42.6,
                    // which is 42, so the entry is set to Convert.ToInt32(42.6), which is 43. A
                    // later duplicate row with a new percentage overwrites the stored one the same
                    // way.
                    if (DataManager.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId && c.CustomCourseId == vp.CustomCourseId && c.PercentageComplete != (int)vp.PercentageComplete) == 1)
                    {
                        DataManager.l_PathwayValidProducts.First(f => f.ProductId == vp.ProductId && f.CustomCourseId == vp.CustomCourseId).PercentageComplete = Convert.ToInt32(vp.PercentageComplete);
                    }
                }

                // Next step of the chain; the custom-course results go to
                // GetMultiUsersValidCustomCoursesCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param> { new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId) }, GetMultiUsersValidCustomCoursesCompleted);
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops", "There was a problem calculating your data. Please return to the main menu", "OK");
                });
            }
        }
        #endregion Products
    }
}

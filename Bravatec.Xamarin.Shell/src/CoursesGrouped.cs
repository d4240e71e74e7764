/*
 * Shows the child courses of one parent product as a scrollable list of tappable rows, and
 * launches the course a user picks. The constructor builds the page layout and calls
 * DrawChildCourses. That method orders the children taken from DataManager.l_ValidProducts and can
 * drop pathway courses, fetching pathway items first when none are cached.
 * LoopThroughAndDrawCourses then builds the rows on the main thread. A tap either opens another
 * instance of this page for a parent course, or checks dependencies and passes through
 * CheckConnectionBeforeLaunch to LaunchCourse, which asks the server for an SSO value and opens
 * the course. The shared _isNavigating flag blocks repeat taps until a tap's handling ends, and
 * GetValidCombinedProducts reloads the products and redraws through one of two callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class CoursesGrouped : MenuContainerPage
	{
	    /// <summary>
	    /// Source of options and of every shared list read here: valid products, products used and
	    /// pathway items.
	    /// </summary>
	    private DataManager DataManager; 
        StackLayout sl_CourseList, sl_FilterList;
        ActivityIndicator ai_Loading;
        Label lbl_NoCourses;
        /// <summary>
        /// Stops GetValidCombinedProducts from starting a second request while one is running; each
        /// completion callback clears it first.
        /// </summary>
        bool b_GettingValidProds;
	    /// <summary>
	    /// Child products in display order, rebuilt by DrawChildCourses on every draw.
	    /// </summary>
	    private List<ValidProduct> products;
	    private List<Generic_Configuration> l_CoursesToOpenInBrowser = new List<Generic_Configuration>();
        string s_LaunchedCourseTitle = "";
	    /// <summary>
	    /// Set when a tap starts being handled and cleared when that handling ends, is cancelled or
	    /// the launch callback finishes; taps that arrive while it is set are ignored.
	    /// </summary>
	    bool _isNavigating;
	    bool _intial = true;
	    bool CoursesTab = true;
        List<GenericLink> l_GroupedCourses = new List<GenericLink>();
        /// <summary>
        /// Grouped mode: DrawChildCourses orders products group by group and
        /// LoopThroughAndDrawCourses inserts a header row whenever the group changes.
        /// </summary>
        bool ShowUnlockingCategories = false;
	    /// <summary>
	    /// Each entry's ReferenceId is compared with a product's GroupUnlockingOrder, and its Value
	    /// is the header text.
	    /// </summary>
	    List<Generic_Configuration> l_UnlockingGroups = new List<Generic_Configuration>(); 
        ScrollView sv_CoursesScroller;
	    /// <summary>
	    /// Kept so the product-reload callbacks can redraw the children of the same parent.
	    /// </summary>
	    ValidProduct parentProduct;

		/// <summary>
		/// Applies the page options, takes the title from the ProductsUsed entry for the parent,
		/// builds the layout and starts the first draw.
		/// </summary>
		public CoursesGrouped (DataManager dataManager, ValidProduct parent_Product) : base(false)
		{
			DataManager = dataManager;
            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

		    parentProduct = parent_Product;

		    // An entry matches only when both ProductId and CustomCourseId agree with the parent.
		    ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == parent_Product.ProductId && f.CustomCourseId == parent_Product.CustomCourseId);

		    Title = pu.Title;
            

            // A one-row grid puts every child in the same cell, so the spinner and the "No
            // Courses" label float over the scroller; the spinner runs until drawing finishes.
            var g_PageContent = new Grid
            {
                Padding = 0, 
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                }, Children =
                {
                    new BoxView{BackgroundColor = DataManager.Options.PageBackground}, 
                    (sv_CoursesScroller = new ScrollView
                    {
                        Padding = 0,
                        Content = (sl_CourseList = new StackLayout {Padding = 0, Spacing = 5 })
                    }),
                    (ai_Loading = new ActivityIndicator {Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true,  IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center}),
                    (lbl_NoCourses = new Label {Text = "No Courses", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 40, 0, 0)})
                }
            };

            Content = g_PageContent;

            DrawChildCourses(parent_Product);


        }
        /// <summary>
        /// Clears the rows and sets the list to opacity 0 so it can fade in once the new rows are
        /// added, then collects the children in display order.
        /// </summary>
        void DrawChildCourses(ValidProduct parentProduct)
        {
            sl_CourseList.Children.Clear();
            sl_CourseList.Opacity = 0;

            products?.Clear();

            if(products == null || products.Count == 0)
            {
                products = new List<ValidProduct>();
                if (ShowUnlockingCategories)
                {
                    // Groups run in ascending ReferenceId, so rows come out one group after
                    // another, which the header logic in LoopThroughAndDrawCourses depends on.
                    foreach (var gc_Groups in l_UnlockingGroups.OrderBy(o=> o.ReferenceId))
                    {
                        // Each group appends three batches. First come regular courses of this
                        // parent with any status other than Not Started, Complete or Fail, highest
                        // PercentageComplete first. Next come regular courses in those three
                        // statuses, sorted by status text descending, which gives Not Started,
                        // then Fail, then Complete. Last come the custom courses.
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.ProductId && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId == 0 && !new[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.PercentageComplete).ThenBy(t => t.ProductId));
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.ProductId && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId == 0 && new[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.CurrentStatus).ThenBy(t => t.ProductId));
                        // Custom courses are matched on the parent's CustomCourseId rather than
                        // its ProductId. They are sorted by status text descending, then
                        // percentage descending, then CustomCourseId.
                        products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.CustomCourseId && w.GroupUnlockingOrder == gc_Groups.ReferenceId && w.CustomCourseId > 0).OrderByDescending(o => o.CurrentStatus).ThenByDescending(t => t.PercentageComplete).ThenBy(t => t.CustomCourseId));
                    }

                }
                else
                {
                    // The same three batches without the group filter. Example: in-progress
                    // courses at 80% and 20% appear in that order, ahead of a Not Started course,
                    // which appears ahead of a Complete one.
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.ProductId && w.CustomCourseId == 0 && !new[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.PercentageComplete).ThenBy(t => t.ProductId));
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.ProductId && w.CustomCourseId == 0 && new[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.CurrentStatus).ThenBy(t => t.ProductId));
                    products.AddRange(DataManager.l_ValidProducts.Where(w => w.ParentCourseId > 0 && w.ParentCourseId == parentProduct.CustomCourseId && w.CustomCourseId > 0).OrderByDescending(o => o.CurrentStatus).ThenByDescending(t => t.PercentageComplete).ThenBy(t => t.CustomCourseId));
                }

                //Check if "Exclude Pathway Courses" is enabled
                if (DataManager.Options.ExcludePathwayCourses)
                {
                    //If there are no Pathway Courses, then get Pathway Courses first
                    if (DataManager.l_PathwayItems.Count == 0)
                    {
                        // The request is asynchronous. Its callback stores the items on
                        // DataManager so later draws skip the call, then continues with the
                        // filter.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Item", 
                        new List<Param> { new Param("Pathway_Id", DataManager.Options.PathwayId) }, 
                        (IAsyncResult res) =>
                        {
                            DataManager.l_PathwayItems = DataManager.DataAccess.GetList<PathwayItem>(res, true);
                            GetPathwayCourses(products, sl_CourseList);
                        });
                    }
                    else
                    {
                        GetPathwayCourses(products, sl_CourseList);
                    }
                }
                else
                {
                    LoopThroughAndDrawCourses(products, sl_CourseList);
                }


            }
        }

        /// <summary>
        /// Drops every product that appears as an eLearning pathway item, then draws the rest.
        /// </summary>
        private void GetPathwayCourses(List<ValidProduct> l_products, StackLayout sl_Current)
        {
            // Matches "elearning" anywhere in Action, ignoring case. Items that repeat an
            // Action_Data value are collapsed to the first one.
            List<PathwayItem> pathways = DataManager.l_PathwayItems.Where(w => w.Action.ToLower().Contains("elearning")).ToList();
            pathways = pathways.GroupBy(g => g.Action_Data).Select(s => s.First()).ToList();

            // Removals go to a copy so that l_products can be enumerated safely while items are
            // removed.
            List<ValidProduct> l_validProducts = products.ToList();

            foreach(ValidProduct vp in l_products)
            {
                //Remove the course from the list of courses if course is a pathway course 
                if (pathways.Count(c => vp.CustomCourseId == 0 && c.Action_Data.ToString() == vp.ProductId.ToString()) > 0)
                {
                    l_validProducts.Remove(vp);
                }
                else if(pathways.Count(c => vp.CustomCourseId > 0 && c.Action_Data.ToString() == vp.CustomCourseId.ToString()) > 0)
                {
                    l_validProducts.Remove(vp);
                }
            }

            LoopThroughAndDrawCourses(l_validProducts, sl_Current);

        }

        /// <summary>
        /// Adds one row for each product that has a ProductsUsed entry and skips products without
        /// one. All UI work is queued on the main thread, so the method returns before any row
        /// exists.
        /// </summary>
        void LoopThroughAndDrawCourses(List<ValidProduct> l_products, StackLayout sl_Current)
        {
            // Group of the previous product. Starting at -1 gives the first grouped product a
            // header unless its group value is -1.
            int CategoryGroup = -1;
            List<string> assignedCategories = new List<string>();
            Device.BeginInvokeOnMainThread(() => {
                foreach (ValidProduct vp in l_products)
                {


                    if (ShowUnlockingCategories)
                        if (vp.GroupUnlockingOrder != null)
                            if (CategoryGroup != vp.GroupUnlockingOrder.Value)
                            {
                                CategoryGroup = vp.GroupUnlockingOrder.Value;
                                Generic_Configuration u = l_UnlockingGroups.FirstOrDefault(f => f.ReferenceId == vp.GroupUnlockingOrder.Value);
                                sl_Current.Children.Add(new Grid { HeightRequest = 60, Padding = 0, ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = DataManager.Options.DarkerGrey, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, }, RowDefinitions = { new RowDefinition { Height = new GridLength(59) }, }, Children = { new Label { Text = u?.Value, TextColor = Color.White, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0), FontSize = 14 } } });
                            }


                    
                    ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == vp.ProductId && f.CustomCourseId == vp.CustomCourseId);

                    if (pu != null)
                    {
                        
                        if (!string.IsNullOrWhiteSpace(pu.Category) && !assignedCategories.Contains(pu.Category))
                            assignedCategories.Add(pu.Category);

                        // The row has a 60-wide icon column, a stretching title column and a
                        // 60-wide column for the status button, plus a 1-high second row. Custom
                        // courses use ImageUrl and other courses use IconUrl.
                        var g = new Grid { HeightRequest = 60, Padding = 0, ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = Color.White, ColumnDefinitions = { new ColumnDefinition { Width = 60 }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = 60 }
                    }, RowDefinitions = { new RowDefinition { Height = new GridLength(59) }, new RowDefinition { Height = 1 } }, Children = { new Image { Source = HelperMethods.GetUrl(pu.CustomCourseId > 0 ? pu.ImageUrl : pu.IconUrl), WidthRequest = 100, HeightRequest = 10.2 }, { new Label { Text = pu.Title, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 0 
                        }
                        }
                        };


                        // ClassId holds ProductId and CustomCourseId joined by a dash, for example
                        // "15-0".
                        Grid g_Btn = new Grid { ClassId = vp.ProductId + "-" + vp.CustomCourseId, Padding = 0, ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = DataManager.Options.Primary, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } } };


                        string s_btnImage = "StartCourseIcon.png";
                        string s_text = "Start";

                        // The status picks the icon and caption. Complete and Pass share the pass
                        // look, and both finished states, along with Fail, get a grey background.
                        switch (vp.CurrentStatus)
                        {
                            case "Complete":
                            case "Pass":
                                s_btnImage = "PassedCourseIcon.png";
                                s_text = "Pass";
                                g_Btn.BackgroundColor = Color.FromHex("#DFDFDF");
                                break;
                            case "Fail":
                                s_btnImage = "FailedCourseIcon.png";
                                s_text = "Fail";
                                g_Btn.BackgroundColor = Color.FromHex("#DFDFDF");
                                break;
                            // Later percentage checks override earlier ones. Example: 50 gives
                            // ResumeCourseIcon50 and 95 gives ResumeCourseIcon90, while 15 or less
                            // keeps ResumeCourseIcon20.
                            case "Part Complete":
                            case "Incomplete":
                                s_btnImage = "ResumeCourseIcon20.png";
                                if (vp.PercentageComplete > 15 && vp.PercentageComplete <= 30)
                                    s_btnImage = "ResumeCourseIcon20.png";
                                if (vp.PercentageComplete > 30 && vp.PercentageComplete <= 45)
                                    s_btnImage = "ResumeCourseIcon30.png";
                                if (vp.PercentageComplete > 45 && vp.PercentageComplete <= 55)
                                    s_btnImage = "ResumeCourseIcon50.png";
                                if (vp.PercentageComplete > 55 && vp.PercentageComplete <= 70)
                                    s_btnImage = "ResumeCourseIcon60.png";
                                if (vp.PercentageComplete > 80 && vp.PercentageComplete <= 90)
                                    s_btnImage = "ResumeCourseIcon80.png";
                                if (vp.PercentageComplete > 90)
                                    s_btnImage = "ResumeCourseIcon90.png";
                                s_text = "Resume";
                                break;
                            default:
                                s_btnImage = "StartCourseIcon.png";
                                s_text = "Start";
                                break;
                        }


                        // The grey background marks a finished course. Such buttons get a second
                        // 25-high row with a small icon and a caption, while other buttons show
                        // only a larger centred icon.
                        if (g_Btn.BackgroundColor == Color.FromHex("#DFDFDF"))
                        {
                            g_Btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                            g_Btn.Children.Add(new Image { WidthRequest = 24, HeightRequest = 24, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + s_btnImage), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End });
                            g_Btn.Children.Add(new Label { Text = s_text, TextColor = DataManager.Options.DarkText, FontSize = 12, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }, 0, 1);
                        }
                        else
                        {
                            g_Btn.Children.Add(new Image { WidthRequest = 30, HeightRequest = 30, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + s_btnImage), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
                        }

                        // One recognizer is attached to both the button and the whole row, so
                        // tapping either one behaves the same way.
                        var tkPartner = new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                        {
                            if (_isNavigating)
                                return;
                            _isNavigating = true;
                            // A short fade from half opacity back to full gives feedback for the
                            // tap.
                            g_Btn.Opacity = 0.5;
                            g_Btn.FadeTo(1, 250);
                            g.Opacity = 0.5;
                            g.FadeTo(1, 250);

                            // A parent course opens a new page listing its own children instead of
                            // launching.
                            if (vp.ParentCourse)
                            {
                                Navigation.PushAsync(new CoursesGrouped(DataManager, vp));
                                _isNavigating = false;
                            }
                            else
                            {
                                // Every dependency must have the status Complete or Pass. The
                                // first unfinished one stops the launch with an alert, and a
                                // dependency with no matching valid product or ProductsUsed entry
                                // is skipped.
                                foreach (int i_ParentCourse in vp.DependencyCourseIds)
                                {
                                    var vp_Prod = DataManager.l_ValidProducts.FirstOrDefault(t => t.ProductId == i_ParentCourse);
                                    var pu_Prod = DataManager.l_ProductsUsed.FirstOrDefault(t => t.ProductId == vp_Prod?.ProductId);

                                    if (vp_Prod != null && pu_Prod != null && !new[] { "Complete", "Pass" }.Contains(vp_Prod.CurrentStatus))
                                    {
                                        DisplayAlert("Course Incomplete", pu_Prod?.Title + " must be completed first", "OK");
                                        _isNavigating = false;
                                        return;
                                    }
                                }

                                // The same check for custom-course dependencies, matched on
                                // CustomCourseId.
                                foreach (int i_ParentCustomCourse in vp.DependencyCustomCourseIds)
                                {
                                    var vp_CC = DataManager.l_ValidProducts.FirstOrDefault(t => t.CustomCourseId == i_ParentCustomCourse);
                                    var pu_CC = DataManager.l_ProductsUsed.FirstOrDefault(t => t.CustomCourseId == vp_CC?.CustomCourseId);

                                    if (vp_CC != null && pu_CC != null && !new[] { "Complete", "Pass" }.Contains(vp_CC.CurrentStatus))
                                    {
                                        DisplayAlert("Course Incomplete", pu_CC?.Title + " must be completed first", "OK");
                                        _isNavigating = false; return;
                                    }
                                }

                                // An enabled HTML5 live course launches as non-Scorm, and
                                // otherwise a Scorm launch URL makes it a Scorm launch. Failing
                                // both, the attempt is recorded and an alert shows DisabledTitle
                                // and DisabledReason, or built-in text when they are blank.
                                if (pu.HTML5Live == 1 && pu.Enabled)
                                {
                                    CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(pu.ScormLaunchUrl))
                                {
                                    CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, true);
                                }
                                else
                                {
                                    DataManager.RecordActivity((int)ActivityType.Library, "Courses - Attempted Launch ProductId:" + pu.ProductId.ToString());
                                    _isNavigating = false;
                                    DisplayAlert(string.IsNullOrWhiteSpace(pu.DisabledTitle) ? "This course is not yet available on this platform." : pu.DisabledTitle, string.IsNullOrWhiteSpace(pu.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : pu.DisabledReason, "OK");
                                }
                            }
                        })
                        };


                        g_Btn.GestureRecognizers.Add(tkPartner);
                        tkPartner.NumberOfTapsRequired = 1;
                        // The button goes in the third column of the first row.
                        g.Children.Add(g_Btn, 2, 0);

                        g.GestureRecognizers.Add(tkPartner);
                        sl_Current.Children.Add(g);
                    }
                }


                // Runs after every row is queued. Header rows count as children, so the "No
                // Courses" label appears only when nothing at all was added.
                sl_Current.FadeTo(1, 250);
                lbl_NoCourses.IsVisible = sl_Current.Children.Count == 0;
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
            });
        }

        /// <summary>
        /// Gates a launch on the connection status text. "no connection" blocks the launch with an
        /// alert, "cellular" is either refused or needs the user's consent, and any other value
        /// launches straight away.
        /// </summary>
        void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                    _isNavigating = false;
                });
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                if (DataManager.MultiUser != null)
                {
                    // A multi-user configuration entry with Generic_Configuration_Key_Id 1273 and
                    // Value "1" refuses cellular launches outright.
                    if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 1273 && c.Value == "1") > 0)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            DisplayAlert("Warning", "Courses can only be taken on a WiFi connection as they use a large amount of data", "OK");
                            _isNavigating = false;
                        });

                        return;
                    }
                }
                // Otherwise the user decides: Continue launches, and Cancel releases the tap
                // guard.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel"))
                    {
                        LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
                    }
                    else
                    {
                        _isNavigating = false;
                    }
                });
            }
            else
            {
                LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
            }
        }

        /// <summary>
        /// Returning false lets the default back-button handling go ahead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Records the launch, builds the SSO key, asks the server for an SSO value, then opens the
        /// course either inside the app or outside it.
        /// </summary>
        void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            DataManager.RecordActivity((int)ActivityType.Library, "Courses - Launch ProductId:" + ProductId.ToString());
            DataManager.CurrentCourseId = CustomCourseId;
            // The default key is course, single user and multi user joined by dashes, with "0" for
            // a user that is absent, and a custom course id is preferred over the product id.
            // Example: custom course 7, single user 3 and no multi user give "7-3-0".
            string s_DataKey = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");
            // A regular non-Scorm product uses "~" as separator and adds an app URL scheme built
            // from ApplicationId and the lowercased bundle identifier, ending "~false".
            // CurrentCourseId then becomes the ProductId.
            if (ProductId > 0 && !Scorm)
            {
                DataManager.CurrentCourseId = ProductId;
                s_DataKey = (ProductId) + "~" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~" + string.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower()) + "~false";

            }
            // Stored in a field because the asynchronous callback reads it to title the viewer.
            s_LaunchedCourseTitle = Title;
            // The Guid parameter describes the kind of launch and the runtime platform. The
            // callback reads the returned StringResult as the SSO value.
            DataManager.DataAccess.GetData("SsoSet", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("Key", s_DataKey),
                new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : DataManager.Options.BrandingName == "FenvoMex" ? "FenvoMex" : "") + "Course inside app - " + Device.RuntimePlatform.ToString())
            }, (IAsyncResult result) => {
                // Any failure while reading the result goes to GenericFaultHandling and releases
                // the tap guard.
                try
                {
                    string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    Device.BeginInvokeOnMainThread(async () => {
                        var cv_CourseWrapper = new CourseViewer(DataManager, s_LaunchedCourseTitle);
                        if (Scorm)
                        {
                            // Scorm courses open outside the app, at the console root with
                            // "/5console" removed, on the framed Scorm launch page.
                            Device.OpenUri(new System.Uri(DataManager.Options.ConsoleRootUrl.Replace("/5console", "") + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid));
                        }
                        else
                        {
                            // The start URL depends on whether the course is custom and whether
                            // the test webservice is used. Only custom courses are shown in the
                            // CourseViewer page; other courses open through Device.OpenUri,
                            // although the viewer's source is still set.
                            string StartUrl = CustomCourseId > 0 ? "https://customcourse.learning.example/?sso=" + (s_SsoGuid) : Options.UseTestWebservice ? "https://coursedev.learning.example/?SSO=" + (s_SsoGuid) : "https://course.learning.example/?SSO=" + (s_SsoGuid);
                            cv_CourseWrapper.wv_WebView.Source = StartUrl;

                            if (CustomCourseId > 0)
                                await Navigation.PushAsync(cv_CourseWrapper);
                            else
                                Device.OpenUri(new Uri(StartUrl));
                        }
                        _isNavigating = false;
                    });
                }
                catch (Exception e)
                {
                    DataManager.GenericFaultHandling(e);
                    _isNavigating = false;
                }
            });
        }


        /// <summary>
        /// Reloads the valid products, and a multi-user takes precedence over a single user. When
        /// neither is present, no request is sent.
        /// </summary>
        public void GetValidCombinedProducts()
        {
            if (!b_GettingValidProds)
            {
                b_GettingValidProds = true;
                // The shared list is emptied at once, so it stays empty until a callback fills it.
                DataManager.l_ValidProducts.Clear();

                if (DataManager.MultiUser != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidCombined", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUserValidProductsCombinedCompleted);
                }
                else if (DataManager.SingleUser != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserValidProducts", new List<Param> { new Param("SingleId", DataManager.SingleUser.SingleId) }, GetSingleUserValidProductsCompleted);
                }
            }
        }


        /// <summary>
        /// Replaces the shared valid products with the server list and redraws the same parent. The
        /// guard is cleared first so a new reload can start.
        /// </summary>
        void GetMultiUserValidProductsCombinedCompleted(IAsyncResult result)
        {
            b_GettingValidProds = false;
            List<ValidProduct> l_list = DataManager.DataAccess.GetList<ValidProduct>(result, true);
            DataManager.l_ValidProducts.Clear();
            foreach (var vp in l_list)
            {
                DataManager.l_ValidProducts.Add(vp);
            }

            DrawChildCourses(parentProduct);
        }

        /// <summary>
        /// Turns single-user view rows into ValidProduct entries with CustomCourseId 0. The
        /// percentage is rounded with Math.Round's default to-even rule, so 42.6 becomes 43 and
        /// 42.5 becomes 42. Any error goes to GenericFaultHandling and skips the redraw.
        /// </summary>
        void GetSingleUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;

                List<SingleUsersValidUsers_View> l_List = DataManager.DataAccess.GetList<SingleUsersValidUsers_View>(result, true);
                DataManager.l_ValidProducts.Clear();
                foreach (SingleUsersValidUsers_View vp in l_List)
                {
                    // Only the first row for each ProductId is kept.
                    if (DataManager.l_ValidProducts.Where(t => vp.ProductId == t.ProductId).Count() == 0)
                    {
                        DataManager.l_ValidProducts.Add(new ValidProduct() { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                    }
                }
                DrawChildCourses(parentProduct);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }

        }  



    }
}

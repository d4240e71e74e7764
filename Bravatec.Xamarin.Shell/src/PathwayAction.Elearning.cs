/*
 * Loads the user's company-assigned custom course results, draws the e-learning list for the
 * current pathway category, and launches a course when its row is tapped. The async data callback
 * merges the results into the shared DataManager.l_PathwayValidProducts list and then posts
 * DrawElearning to the main thread. DrawElearning orders the valid products by the pathway items
 * and builds one tappable row for each product that has a ProductsUsed record. It also sets
 * ItemComplete on passed pathway items, which is the flag the dependency check reads. A tap runs
 * LoopThroughDependencies, and only when no listed dependency blocks it does it call LaunchCourse
 * or OpenResourceItem.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ExifLib;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SlideOverKit;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : Forms.Menu.MenuContainerPage
    {
        #region GetDatas
        /// <summary>
        /// Async completion callback for the multi-user custom course request. It merges each
        /// returned course into DataManager.l_PathwayValidProducts, keyed by CustomCourseId, and
        /// redraws the list if this page is an e-learning page. Any exception raised while reading
        /// or merging shows an alert instead of drawing.
        /// </summary>
        private void GetMultiUsersValidCustomCoursesCompleted(IAsyncResult result)
        {
            try
            {
                // Both loading flags are cleared before the result is read, so they are reset even
                // when reading the result throws.
                b_GettingProds = false;
                b_GettingValidProds = false;
                List<MultiUsersValidCustomCourses_View> m_multi = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result, true, null);
                foreach (MultiUsersValidCustomCourses_View vp in m_multi)
                {

                    // A course not yet in the shared list is added as a custom course entry with
                    // ProductId 0. A null percentage becomes 0, and Math.Round rounds ties to
                    // even, so 42.5 is stored as 42 and 42.7 as 43.
                    if (DataManager.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                    {
                        ValidProduct vp_add = new ValidProduct()
                        {
                            ProductId = 0,
                            CustomCourseId = vp.CustomCoursesId,
                            CurrentStatus = vp.CurrentStatus,
                            PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete != null ? (double)vp.PercentageComplete : 0, 0).ToString()),
                        };
                        DataManager.l_PathwayValidProducts.Add(vp_add);
                    }

                    // Refreshes the stored percentage of an existing entry when it differs from
                    // the server value truncated to an int. The update happens only when exactly
                    // one entry for the course differs. Convert.ToInt32 rounds rather than
                    // truncates, so a server value of 42.7 is stored as 43.
                    if (DataManager.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId && c.PercentageComplete != (int)vp.PercentageComplete) == 1)
                    {
                        DataManager.l_PathwayValidProducts.First(f => f.CustomCourseId == vp.CustomCoursesId).PercentageComplete = Convert.ToInt32(vp.PercentageComplete);
                    }
                }

                // The comparison ignores case, so any ClassId containing "eLearning" triggers the
                // redraw. The redraw is posted to the main thread because this callback changes
                // the UI.
                if (ClassId.ToLower().Contains("elearning"))
                {
                    Device.BeginInvokeOnMainThread(DrawElearning);
                }

            }
            catch (Exception)
            {
                // The alert is also marshalled to the main thread because the failure happens
                // inside the async callback.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops", "Something went wrong when returning company courses.", "OK");
                });
            }
        }

        /// <summary>
        /// Rebuilds sl_List from scratch. The list starts transparent and fades in at the end, so
        /// the user never sees rows being added one by one.
        /// </summary>
        private void DrawElearning()
        {
            sl_List.Children.Clear();
            sl_List.Opacity = 0;

            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
            // The products field is replaced on every draw and holds only the products that match
            // an item in the current category.
            products = new List<ValidProduct>();

            List<string> l_Ids = new List<string>();
            // Ids come from pathway items in the selected category, or from category 0 when no
            // category is set. Each id is an item's Action_Data, taken in Order_Index order.
            if (i_PathwayCategoryId > 0)
            {
                l_Ids = DataManager.l_PathwayItems.Where(w => w.Carousel_Category == i_PathwayCategoryId).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();
            }
            else
            {
                l_Ids = DataManager.l_PathwayItems.Where(w => w.Carousel_Category == 0).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();
            }

            int i_Order = 0;
            // Every Order is reset to 0 first, so products from an earlier draw or another
            // category drop out of this one.
            foreach (ValidProduct vp in DataManager.l_PathwayValidProducts)
            {
                vp.Order = 0;
            }
            // Numbers the matched products 1, 2, 3 in pathway order, skipping ids with no product.
            // A product with CustomCourseId 0 matches on ProductId; a custom course matches on
            // CustomCourseId. For ids "12", "7" and "99", where only product 12 and custom course
            // 7 exist, the orders are 1 and 2 with no gap. An id that appears twice keeps its
            // later number.
            foreach (String item in l_Ids)
            {
                ValidProduct p = DataManager.l_PathwayValidProducts.FirstOrDefault(f => (f.CustomCourseId == 0 && f.ProductId.ToString() == item) || (f.CustomCourseId > 0 && f.CustomCourseId.ToString() == item));
                if (p != null)
                {
                    i_Order += 1;
                    p.Order = i_Order;
                }
            }

            products.AddRange(DataManager.l_PathwayValidProducts.Where(w => w.Order != 0).OrderBy(o => o.Order));
            foreach (var vp in products.Where(w => w.Order != 0).OrderBy(o => o.Order))
            {
                // A row is drawn only when a ProductsUsed record matches both the product id and
                // the custom course id. A valid product without one is left out silently.
                ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f =>
                                                                                f.ProductId == vp.ProductId &&
                                                                                f.CustomCourseId == vp.CustomCourseId
                                                                           );
                string s_Description = "";
                // The description first comes from the pathway item that matches both ids.
                // Otherwise it comes from any item whose Action_Data equals the custom course id.
                // With no match, the row falls back to the product title.
                var pi = DataManager.l_PathwayItems.FirstOrDefault(f => f.Action_Data.ToString() == vp.ProductId.ToString() && f.CustomCourseId.ToString() == vp.CustomCourseId.ToString());
                if (pi == null)
                {
                    pi = DataManager.l_PathwayItems.FirstOrDefault(f => f.Action_Data.ToString() == vp.CustomCourseId.ToString());
                }
                if (pi != null)
                {
                    s_Description = pi.Description;
                }
                if (pu != null)
                {
                    // Each row is a 60-high grid with three columns: a 60-wide image, the title in
                    // the remaining width, and a 60-wide status button. Its second row is only 1
                    // high.
                    Grid g = new Grid()
                    {
                        HeightRequest = 60,
                        Padding = 0,
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                        BackgroundColor = Color.White,
                    };

                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });

                    g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(59) });
                    g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });

                    // Custom courses show their ImageUrl and catalogue products show their
                    // IconUrl.
                    g.Children.Add(new CachedImage()
                    {
                        Source = HelperMethods.GetUrl((pu.CustomCourseId > 0 ? pu.ImageUrl : pu.IconUrl)),
                        WidthRequest = 100,
                        DownsampleWidth = 100,
                        HeightRequest = 10.2D,
                        DownsampleHeight = 100,

                    });
                    g.Children.Add(new Label
                    {
                        Text = (s_Description != "" ? s_Description : pu.Title),
                        TextColor = DataManager.Options.DarkText,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 14
                    },
                    1, 0);
                    // The button's ClassId encodes "ProductId-CustomCourseId", so custom course 15
                    // gives "0-15". Courses in progress get the primary colour as background.
                    Grid g_Btn = new Grid()
                    {
                        ClassId = vp.ProductId + "-" + vp.CustomCourseId,
                        Padding = 0,
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        BackgroundColor = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus) ? DataManager.Options.Primary : Color.Transparent
                    };
                    // With built-in icons, the button stacks a 24x24 embedded-resource icon above
                    // a text label in a 25-high row.
                    if (!DataManager.Options.BespokeCourseStatusIcons)
                    {
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });

                        // Any status outside the cases below, including null, keeps the Start icon
                        // and text.
                        string s_Status = "HierarchyNext.png";
                        string s_StatusText = "Start";
                        switch (vp.CurrentStatus)
                        {
                            case "Complete":
                            case "Pass":
                                s_Status = "tick2.png";
                                s_StatusText = "Pass";
                                // A passed course marks its pathway item complete, which
                                // LoopThroughDependencies later treats as a met dependency.
                                DataManager.l_PathwayItems.First(f => f.Id == pi.Id).ItemComplete = true;
                                break;
                            case "Fail":
                                s_Status = "FailedCourseIcon.png";
                                s_StatusText = "Fail";
                                break;
                            case "Part Complete":
                            case "Incomplete":
                                // Picks a resume icon by progress bucket: up to 30 uses 20, above
                                // 30 to 45 uses 30, above 45 to 60 uses 50, above 60 to 75 uses
                                // 60, above 75 to 90 uses 80, and above 90 uses 90. A course at
                                // 50% gets ResumeCourseIcon50.png.
                                s_Status = "ResumeCourseIcon20.png";
                                if (vp.PercentageComplete > 30
                                    && vp.PercentageComplete <= 45)
                                {
                                    s_Status = "ResumeCourseIcon30.png";
                                }
                                if (vp.PercentageComplete > 45
                                    && vp.PercentageComplete <= 60)
                                {
                                    s_Status = "ResumeCourseIcon50.png";
                                }
                                if (vp.PercentageComplete > 60
                                    && vp.PercentageComplete <= 75)
                                {
                                    s_Status = "ResumeCourseIcon60.png";
                                }
                                if (vp.PercentageComplete > 75
                                    && vp.PercentageComplete <= 90)
                                {
                                    s_Status = "ResumeCourseIcon80.png";
                                }
                                if (vp.PercentageComplete > 90)
                                {
                                    s_Status = "ResumeCourseIcon90.png";
                                }
                                s_StatusText = "Resume";
                                break;
                        }
                        g_Btn.Children.Add(new Image
                        {
                            WidthRequest = 24,
                            HeightRequest = 24,
                            Aspect = Aspect.Fill,
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + s_Status),
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.End,
                        });
                        g_Btn.Children.Add(new Label
                        {
                            Text = s_StatusText,
                            TextColor = DataManager.Options.DarkText,
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        },
                       0, 1);
                    }
                    else
                    {
                        // Bespoke icons take their names or URLs from DataManager.Options, and the
                        // button has a single row.
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        string s_Status = DataManager.Options.CourseStartIcon;
                        switch (vp.CurrentStatus)
                        {
                            case "Complete":
                            case "Pass":
                                s_Status = DataManager.Options.CourseCompleteIcon;
                                DataManager.l_PathwayItems.First(f => f.Id == pi.Id).ItemComplete = true;
                                break;
                            case "Fail":
                                s_Status = DataManager.Options.CourseFailedIcon;
                                break;
                            case "Part Complete":
                            case "Incomplete":
                                // The resume icon name is the configured prefix plus a bucket in
                                // steps of ten: up to 20 gives "10.png", above 90 gives "90.png",
                                // and 65 gives "60.png".
                                s_Status = DataManager.Options.CourseResumeIcon + "10.png";
                                if (vp.PercentageComplete > 20
                                    && vp.PercentageComplete <= 30)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "20.png";
                                }
                                if (vp.PercentageComplete > 30
                                    && vp.PercentageComplete <= 40)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "30.png";
                                }
                                if (vp.PercentageComplete > 40
                                    && vp.PercentageComplete <= 50)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "40.png";
                                }
                                if (vp.PercentageComplete > 50
                                    && vp.PercentageComplete <= 60)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "50.png";
                                }
                                if (vp.PercentageComplete > 60
                                    && vp.PercentageComplete <= 70)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "60.png";
                                }
                                if (vp.PercentageComplete > 70
                                    && vp.PercentageComplete <= 80)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "70.png";
                                }
                                if (vp.PercentageComplete > 80
                                    && vp.PercentageComplete <= 90)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "80.png";
                                }
                                if (vp.PercentageComplete > 90)
                                {
                                    s_Status = DataManager.Options.CourseResumeIcon + "90.png";
                                }

                                break;
                        }
                        // In-progress courses get a larger 40x40 icon, and the label shows their
                        // percentage, such as "65%". All other statuses show a 24x24 icon with an
                        // empty label.
                        bool b_Text = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus);
                        g_Btn.Children.Add(new Image
                        {
                            WidthRequest = (b_Text ? 40 : 24),
                            HeightRequest = (b_Text ? 40 : 24),
                            Aspect = Aspect.Fill,
                            Source = s_Status,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        });
                        g_Btn.Children.Add(new Label
                        {
                            Text = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus) ? vp.PercentageComplete + "%" : "",
                            TextColor = DataManager.Options.DarkText,
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        });
                    }

                    // The same recognizer is attached to the button and to the whole row, so
                    // tapping anywhere on the row does the same thing. The dependency list is
                    // filtered at tap time and copied with ToList, so the recursion can remove
                    // entries without changing l_DependencyItems.
                    TapGestureRecognizer tap = new TapGestureRecognizer()
                    {
                        Command = new Command(o =>
                        {
                            LoopThroughDependencies(l_DependencyItems.Where(w => w.Object_Id == pi.Id).ToList(), "Course", vp, pu, pi, g);
                        })
                    };
                    g_Btn.GestureRecognizers.Add(tap);
                    tap.NumberOfTapsRequired = 1;
                    g.Children.Add(g_Btn, 2, 0);
                    g.GestureRecognizers.Add(tap);
                    sl_List.Children.Add(g);
                    // A thin separator follows each row. Separators are added only with rows, so
                    // an empty list below means no row was drawn.
                    sl_List.Children.Add(new BoxView
                    {
                        HeightRequest = 0.75,
                        BackgroundColor = DataManager.Options.LightGrey,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }


            if (sl_List.Children.Count == 0)
            {
                sl_List.Children.Add(new Label
                {
                    Margin = new Thickness(0, 10),
                    Text = "No courses assigned at present",
                    FontSize = 11,
                    TextColor = DataManager.Options.PathwayTextColour,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                });
            }
            // Hides the spinner and fades the list in over 250 ms before marking the page as
            // loaded.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_List.FadeTo(1, 250);
            Pageloaded = true;
        }

        /// <summary>
        /// Checks the item's dependencies one at a time, recursing on the same list after removing
        /// its first entry. The list is changed in place, which is why the caller passes a fresh
        /// copy. The first incomplete dependency shows a Locked alert and stops. Once the list is
        /// empty, the action named by s_ItemType runs.
        /// </summary>
        private void LoopThroughDependencies(List<Generic_Dependency> l_DependentOnItems, string s_ItemType, ValidProduct vp, ProductsUsed pu, PathwayItem pi, Grid g)
        {
            if (l_DependentOnItems.Count > 0)
            {
                // A dependency whose pathway item cannot be found is treated as met.
                PathwayItem pf_dependentItem = DataManager.l_PathwayItems.FirstOrDefault(f => f.Id == l_DependentOnItems[0].Dependency_Value);
                // An e-learning dependency that the user has no valid product for is also treated
                // as met, so an unassigned course never locks anything. Because && binds tighter
                // than ||, the count matches either a catalogue product by ProductId or a custom
                // course by CustomCourseId.
                if (pf_dependentItem?.AlternativeAction.ToLower() == "elearning")
                {
                    if (DataManager.l_PathwayValidProducts.Count(c => c.CustomCourseId == 0 && c.ProductId.ToString() == pf_dependentItem.Action_Data.ToString() || c.ProductId == 0 && c.CustomCourseId.ToString() == pf_dependentItem.Action_Data) == 0)
                    {
                        pf_dependentItem = null;
                    }
                }
                if (pf_dependentItem != null && pf_dependentItem.ItemComplete == false)
                {
                    // Clears the navigation flag so the user can tap again after dismissing the
                    // alert.
                    _isNavigating = false;
                    Application.Current.MainPage.DisplayAlert("Locked", "This item is dependent on you completing the " + pf_dependentItem.Description + " element", "OK");
                }
                else
                {
                    l_DependentOnItems.RemoveAt(0);
                    LoopThroughDependencies(l_DependentOnItems, s_ItemType, vp, pu, pi, g);
                }
            }
            else
            {
                // Only "Course" and "Resource" do anything. Any other item type finishes silently
                // once its dependencies pass.
                switch (s_ItemType)
                {
                    case "Course":
                        {
                            LaunchCourse(pu, vp);
                            break;
                        }
                    case "Resource":
                        {
                            OpenResourceItem(pi, g);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Chooses how to launch a course. An enabled HTML5 course is checked with a final flag of
        /// false, and a course with a SCORM launch URL is checked with a final flag of true.
        /// Otherwise the attempt is logged and the course's own or a default unavailable message is
        /// shown.
        /// </summary>
        private void LaunchCourse(ProductsUsed pu, ValidProduct vp)
        {

            if (pu.HTML5Live == 1 && pu.Enabled)
            {
                // The product id comes from the valid product, while the custom course id and
                // title come from the ProductsUsed record.
                CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, false);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(pu.ScormLaunchUrl))
                {
                    CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, true);
                }
                else
                {
                    // Records the failed attempt under activity code 34 with the product id, then
                    // clears the navigation flag so the page accepts taps again.
                    this.DataManager.RecordActivity(34, "Courses - Attempted Launch ProductId:" + pu.ProductId.ToString());
                    _isNavigating = false;
                    DisplayAlert(String.IsNullOrWhiteSpace(pu.DisabledTitle) ? "This course is not yet available on this platform." : pu.DisabledTitle,
                                            String.IsNullOrWhiteSpace(pu.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : pu.DisabledReason,
                                            "OK");

                }
            }
        }
        #endregion
    }
}

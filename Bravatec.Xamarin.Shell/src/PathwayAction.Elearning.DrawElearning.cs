// Left out of the build (see README): the first commit's DrawElearning of PathwayAction.Elearning.cs, whose course tile's tap command is from another version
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
    public partial class PathwayAction : MenuContainerPage
    {
        /// <summary>
        /// Rebuilds sl_List with one row per e-learning course of the current pathway category, in
        /// the category's Order_Index order. A course gets a row only if it also has a ProductsUsed
        /// record. The list is hidden while it is rebuilt; at the end it is faded in, the loading
        /// indicator is stopped and Pageloaded is set.
        /// </summary>
        private void DrawElearning()
        {
            // Starts from an empty, fully transparent list so the rows are not seen being added
            // one by one; the FadeTo at the end brings it back to full opacity over 250 ms.
            sl_List.Children.Clear();
            sl_List.Opacity = 0;

            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
            products = new List<ValidProduct>();

            List<string> l_Ids = new List<string>();
            // A category id of zero or below falls back to the items of category 0. Each item's
            // Action_Data is a course id as text, matched below against ProductId or
            // CustomCourseId.
            if (i_PathwayCategoryId > 0)
            {
                l_Ids = DataManager.l_PathwayItems.Where(w => w.Carousel_Category == i_PathwayCategoryId).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();
            }
            else
            {
                l_Ids = DataManager.l_PathwayItems.Where(w => w.Carousel_Category == 0).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();
            }

            // Order is kept on the shared DataManager.l_PathwayValidProducts objects, so every
            // product is reset to 0 first; otherwise products numbered by an earlier call for
            // another category would still be picked up below.
            int i_Order = 0;
            foreach (ValidProduct vp in DataManager.l_PathwayValidProducts)
            {
                vp.Order = 0;
            }
            foreach (String item in l_Ids)
            {
                // A product with no custom course is matched on ProductId, and one with a
                // CustomCourseId above zero only on that id. Matching products get 1, 2, 3 and so
                // on in list order, and ids with no product use no number. An id that appears
                // twice renumbers the same product: for ids "5", "9", "5", product 5 ends with
                // Order 3 and is listed after product 9.
                ValidProduct p = DataManager.l_PathwayValidProducts.FirstOrDefault(f => (f.CustomCourseId == 0 && f.ProductId.ToString() == item) || (f.CustomCourseId > 0 && f.CustomCourseId.ToString() == item));
                if (p != null)
                {
                    i_Order += 1;
                    p.Order = i_Order;
                }
            }

            // Only numbered products are kept, sorted by their position in the category.
            products.AddRange(DataManager.l_PathwayValidProducts.Where(w => w.Order != 0).OrderBy(o => o.Order));
            foreach (var vp in products.Where(w => w.Order != 0).OrderBy(o => o.Order))
            {
                // The tile is drawn only when a ProductsUsed entry with the same ProductId and
                // CustomCourseId exists; that entry supplies the image and the fallback title.
                ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f =>
                                                                                f.ProductId == vp.ProductId &&
                                                                                f.CustomCourseId == vp.CustomCourseId
                                                                           );
                string s_Description = "";
                // The description comes from the pathway item whose Action_Data is the ProductId
                // and whose CustomCourseId matches. Failing that, it comes from the first item
                // whose Action_Data is the CustomCourseId. With neither, s_Description stays empty
                // and the label shows pu.Title. pi is also used by the completion marking and the
                // tap command below.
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
                    // Row layout: a 60-unit image column, a stretching title column and a 60-unit
                    // status button column. The 59-unit row holds the content and the 1-unit row
                    // is left empty beneath it.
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

                    // Custom courses use the ImageUrl of the ProductsUsed entry, and other
                    // products its IconUrl, both passed through HelperMethods.GetUrl. With no
                    // column given, the image goes into column 0, row 0.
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
                    // ClassId carries both ids joined by a dash, for example "12-0" for product 12
                    // with no custom course. Courses under way ("Part Complete" or "Incomplete")
                    // get the Primary colour behind the status button; all others get a
                    // transparent one.
                    Grid g_Btn = new Grid()
                    {
                        ClassId = vp.ProductId + "-" + vp.CustomCourseId,
                        Padding = 0,
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        BackgroundColor = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus) ? DataManager.Options.Primary : Color.Transparent
                    };
                    // There are two icon schemes. The built-in one draws an embedded image over a
                    // text caption in two rows. The bespoke one uses icon names from Options and
                    // puts a percentage over the icon in one row.
                    if (!DataManager.Options.BespokeCourseStatusIcons)
                    {
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });

                        // These defaults cover any status not listed below, such as null or an
                        // unknown value, which shows as "Start".
                        string s_Status = "HierarchyNext.png";
                        string s_StatusText = "Start";
                        switch (vp.CurrentStatus)
                        {
                            case "Complete":
                            case "Pass":
                                s_Status = "tick2.png";
                                s_StatusText = "Pass";
                                // A passed course marks its item in DataManager.l_PathwayItems as
                                // complete, looking the item up by the Id of pi found above.
                                DataManager.l_PathwayItems.First(f => f.Id == pi.Id).ItemComplete = true;
                                break;
                            case "Fail":
                                s_Status = "FailedCourseIcon.png";
                                s_StatusText = "Fail";
                                break;
                            case "Part Complete":
                            case "Incomplete":
                                s_Status = "ResumeCourseIcon20.png";
                                // The resume icon is picked from the percentage. Up to 30 keeps
                                // the 20 icon, and each bucket includes its upper bound: 45 gives
                                // the 30 icon, 46 the 50 icon, 75 the 60 icon, and anything over
                                // 90 the 90 icon.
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
                        g_Btn.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        // CourseStartIcon is likewise the fallback for any unlisted status.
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
                                // The resume icon name is CourseResumeIcon plus a suffix in steps
                                // of ten. Up to 20 gives "10.png", and each bucket includes its
                                // upper bound: 50 gives "40.png", 51 gives "50.png" and 91 gives
                                // "90.png".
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
                        // In-progress courses get a larger 40-unit icon with the percentage shown,
                        // for example "45%". Other statuses get a 24-unit icon and an empty label.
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
                        // Added without a row or column, the label shares the single cell with the
                        // icon and is centred on top of it.
                        g_Btn.Children.Add(new Label
                        {
                            Text = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus) ? vp.PercentageComplete + "%" : "",
                            TextColor = DataManager.Options.DarkText,
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        });
                    }

                    // The command captures this iteration's vp, pu and pi, so each tile acts on
                    // its own course.
                    TapGestureRecognizer tap = new TapGestureRecognizer()
                    {
                        Command = new Command(async o =>
                        {
                            // PushedState is set to the course id before any action runs: the
                            // CustomCourseId when there is no ProductId, otherwise the ProductId.
                            DataManager.Options.PushedState = new object();
                            if (vp.ProductId == 0)
                            {
                                DataManager.Options.PushedState = vp.CustomCourseId;
                            }
                            else
                            {
                                DataManager.Options.PushedState = vp.ProductId;
                            }
                            // The action configuration is looked up by the pathway item's Id. It
                            // may be null and is passed on to PerformAction either way.
                            DataModel.MobileConfigurationPathwayAction mcpa = DataManager.l_PathwayActions.FirstOrDefault(w => w.ItemId == pi.Id);

                            // An AlternativeAction of "sublist", in any letter case, opens a
                            // chooser of sub-items instead of acting at once. Any other value is
                            // handed straight to PerformAction.
                            if (pi.AlternativeAction.ToLower() == "sublist")
                            {
                                StackLayout stack = new StackLayout
                                {
                                    BackgroundColor = DataManager.Options.Background,
                                    Padding = new Thickness(30, 20),
                                    VerticalOptions = LayoutOptions.CenterAndExpand
                                };
                                // Templates 3 and 4 show the list without the stack's background
                                // colour.
                                if (DataManager.Options.LCTemplate == 3
                                           || DataManager.Options.LCTemplate == 4)
                                {
                                    stack.BackgroundColor = Color.Transparent;
                                }
                                // The sub-items listed are those in l_PathwayItemsSub whose ItemId
                                // equals the product's ProductId, each shown by its Description.
                                ListView l = new ListView
                                {
                                    HasUnevenRows = true,
                                    SeparatorColor = Color.Transparent,
                                    ItemsSource = DataManager.l_PathwayItemsSub.Where(s => s.ItemId == vp.ProductId).ToList(),
                                    ItemTemplate = new DataTemplate(() =>
                                    {
                                        var v = new ViewCell();
                                        var l2 = new Label
                                        {
                                            Margin = new Thickness(4, 8, 4, 4),
                                            TextColor = DataManager.Options.DarkText,
                                            FontSize = 11,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            HorizontalOptions = LayoutOptions.FillAndExpand
                                        };
                                        l2.SetBinding(Label.TextProperty, "Description");
                                        v.View = l2;
                                        v.Tapped += (sender, e) =>
                                        {
                                            // The tapped cell's bound item is looked up again by
                                            // Id in l_PathwayItemsSub. Its own action
                                            // configuration is passed alongside the parent's mcpa.
                                            DataModel.PathwayItems pi2 = DataManager.l_PathwayItemsSub.FirstOrDefault(x => x.Id == (((PathwayItems)(((ViewCell)sender).BindingContext)).Id));
                                            if (pi2 != null)
                                            {
                                                DataModel.MobileConfigurationPathwayAction mcpa_sub = DataManager.l_PathwayActions.FirstOrDefault(w => w.ItemId == pi2.Id);
                                                PerformAction(pi2.AlternativeAction, pi2.Action_Data, pu, vp, mcpa, mcpa_sub);
                                            }
                                        };
                                        return v;
                                    })
                                };
                                stack.Children.Add(l);

                                // The chooser slides in from the top with a SlideSize of 0.8 and
                                // full close enabled. Its close event closes it through
                                // SlideMenuService.
                                SlideMenuView modal = new SlideMenuView
                                {
                                    BackgroundColor = DataManager.Options.Background,
                                };
                                modal.Content = stack;
                                modal.MenuOptions.SlidePosition = MenuSlidePosition.Top;
                                modal.MenuOptions.SlideSize = 0.8;
                                modal.MenuOptions.FullCloseEnable = true;
                                SlideMenuService.Menu.OpenSlideMenu(modal);
                                modal.OnCloseSelected += delegate (object sender, EventArgs e)
                                {
                                    SlideMenuService.Menu.CloseSlideMenu();
                                };
                            }
                            else
                            {
                                PerformAction(pi.AlternativeAction, pi.Action_Data, pu, vp, mcpa);
                            }
                        })
                    };
                    // The same recognizer goes on both the status button and the whole row, so a
                    // tap anywhere on the tile runs the command.
                    g_Btn.GestureRecognizers.Add(tap);
                    tap.NumberOfTapsRequired = 1;
                    g.Children.Add(g_Btn, 2, 0);
                    g.GestureRecognizers.Add(tap);
                    sl_List.Children.Add(g);
                    // A 0.75-unit LightGrey rule follows each tile as a separator.
                    sl_List.Children.Add(new BoxView
                    {
                        HeightRequest = 0.75,
                        BackgroundColor = DataManager.Options.LightGrey,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }


            // No rows are drawn when the category has no matching products or none of them has a
            // ProductsUsed entry; a message then replaces the empty list.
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
            // With the rows in place, the spinner is hidden and the list is faded in. Pageloaded
            // marks that the draw has finished.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_List.FadeTo(1, 250);
            Pageloaded = true;
        }
    }
}

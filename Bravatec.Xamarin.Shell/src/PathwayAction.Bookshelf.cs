/*
 * Builds the pathway page's bookshelf list and reacts to taps on it. DrawBookshelf picks pathway
 * items from the shared DataManager lists and renders one tappable row per item, with an icon, a
 * label and a tick. While drawing, it marks viewed resources complete on the shared item objects.
 * Each tap first checks the user's generic links, then OpenResourceItem either fetches a single
 * resource or loads a resource category, and hands the result to asynchronous completion
 * callbacks. CongratsPage reads the ItemComplete flags on l_ItemsComplete and, once every item is
 * complete, pushes a Congratulations page.
 */
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;

namespace  Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {
        /// <summary>
        /// Runs only when three things hold: the option is on, l_CompletePathwayGroups has no link
        /// for the current group, and there is at least one tracked item. The Count &gt; 0 guard
        /// stops an empty list from passing the all-complete test below as 0 == 0.
        /// </summary>
        void CongratsPage()
        {
            if (DataManager.Options.ShowCongratsPathway && DataManager.l_CompletePathwayGroups.Count(c => c.Object_Id == pg_PathwayGroup.Pathway_Group_Id) == 0 && l_ItemsComplete.Count > 0)
            {
                // The all-complete test compares the total with the number of completed items, so
                // 5 items with 4 complete gives 5 != 4 and nothing is shown.
                if (l_ItemsComplete.Count == l_ItemsComplete.Count(c => c.ItemComplete == true))
                {
                    // This branch also writes a completion link to the server; the else branch
                    // only shows a folder-level message and records nothing.
                    if (DataManager.MultiUser.MultiId != 34147 && DataManager.p_CurrentPathway != null)
                    {
                        // If the group and pathway descriptions match, e.g. both "Onboarding", the
                        // text is "Onboarding pathway!", otherwise "Week 1 phase of the Onboarding
                        // pathway!". PushAsync is not awaited, so the server call below starts
                        // straight away.
                        Application.Current.MainPage.Navigation.PushAsync(new Congratulations(DataManager, pg_PathwayGroup.Description == DataManager.p_CurrentPathway.Description ? DataManager.p_CurrentPathway.Description + " pathway!" : pg_PathwayGroup.Description + " phase of the " + DataManager.p_CurrentPathway.Description + " pathway!"));
                        // Records the completion as a generic link from the pathway group to the
                        // user; the trailing "Id" parameter carries no value and its result is
                        // read back in the callback.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                   "Create_Generic_Link", new List<Bravatec.Xamarin.Forms.Param>() {
                            new Bravatec.Xamarin.Forms.Param("Object_Id", "int", pg_PathwayGroup.Pathway_Group_Id, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id", "int", 32, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", "int", 458, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Link_Id", "int", DataManager.MultiUser.MultiUserId, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id", "int", 2, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Amend_Id", "int", DataManager.MultiUser.MultiUserId, "Input"),
                            new Bravatec.Xamarin.Forms.Param("Id", null)
                        },
                       new AsyncCallback(delegate (IAsyncResult ar)
                       {
                           // Runs when the procedure call finishes; the first returned Id becomes
                           // the Id of the local copy of the link.
                           List<Bravatec.Xamarin.Forms.IdObj> l_logged = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(ar);
                           // On an empty or null result no local record is added, so a later call
                           // to CongratsPage can show the page again for this group.
                           if (l_logged != null && l_logged.Count > 0)
                           {
                               // Adding the link locally makes the Count(...) == 0 check at the
                               // top fail next time, so the congratulations appear once per group
                               // without reloading the list.
                               DataManager.l_CompletePathwayGroups.Add(new Bravatec.Xamarin.Forms.GenericLink()
                               {
                                   Id = l_logged[0].Id,
                                   Object_Id = pg_PathwayGroup.Pathway_Group_Id,
                                   Object_Generic_Configuration_Table_Id = 32,
                                   Generic_Configuration_Key_Id = 458,
                                   Link_Id = DataManager.MultiUser.MultiUserId,
                                   Link_Generic_Configuration_Table_Id = 2,
                                   Amend_Id = DataManager.MultiUser.MultiUserId
                               });
                           }
                       }));
                    }
                    else
                    {
                        // Only shown when the parent is a PathwayCarousel; the message names its
                        // current folder, e.g. "Module A area!", and the push is marshalled onto
                        // the main thread.
                        if (p_ParentPage is PathwayCarousel && DataManager.MultiUser != null)
                        {
                            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
                            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(new Congratulations(DataManager, pc.pf_CurrentFolder.Description + " area!")));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds sl_List from scratch: choose items, add a row and a separator per item, then
        /// hide the spinner and fade the list in. b_FromCategory overrides Category and uses
        /// l_ResourceItems as given.
        /// </summary>
        void DrawBookshelf(bool Category = false, bool b_FromCategory = false)
        {
            sl_List.Children.Clear();
            // The list stays invisible while rows are added; FadeTo(1) at the end reveals it.
            sl_List.Opacity = 0;
            // The current folder read by the last filter comes from the parent carousel page.
            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;

            List<Bravatec.Xamarin.Forms.PathwayItem> l_pathwayitems = new List<Bravatec.Xamarin.Forms.PathwayItem>();
            if (b_FromCategory)
            {
                // ToList iterates a new list, so changes made to l_ResourceItems during drawing do
                // not affect the loop.
                l_pathwayitems = l_ResourceItems.ToList();
            }
            else
            {
                if (Category)
                {
                    // A positive category id selects that category's items; zero or less falls
                    // back to every item whose Action starts with "Resource Category".
                    if (i_PathwayCategoryId > 0)
                    {
                        l_pathwayitems = DataManager.l_PathwayItems.Where(f => f.Pathway_Category_Id == i_PathwayCategoryId).ToList();
                    }
                    else
                        l_pathwayitems = DataManager.l_PathwayItems.Where(f => f.Action.StartsWith("Resource Category")).ToList();
                }
                else
                {
                    if (i_PathwayCategoryId > 0)
                    {
                        // Outside category mode, category rows are excluded. Without a category
                        // id, the list is narrowed to items in the current folder's group whose
                        // Parent_Id equals the folder's Id.
                        l_pathwayitems = DataManager.l_PathwayItems.Where(f => !f.Action.StartsWith("Resource Category") && f.Pathway_Category_Id == i_PathwayCategoryId).ToList();
                    }
                    else
                        l_pathwayitems = DataManager.l_PathwayItems.Where(f => !f.Action.StartsWith("Resource Category") && f.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && f.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
                }
            }

            foreach (Bravatec.Xamarin.Forms.PathwayItem pi in l_pathwayitems)
            {
                // ClassId holds Action_Data as text; it is later parsed as the resource id and
                // compared with Action_Data to find the item again.
                Grid g = new Grid() { ClassId = pi.Action_Data.ToString(), HeightRequest = 60, Padding = 0, ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = Color.White };
                // Three columns: a 60-wide icon, a star-sized label and a 60-wide tick. The 59 + 1
                // row heights add up to the 60 HeightRequest.
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(59, GridUnitType.Absolute) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
                string str_icon = "";
                // Icons are matched by Description against the item's Icon_Key, and the first
                // match wins.
                Bravatec.Xamarin.Forms.PathwayIcon pi_icon = DataManager.l_PathwayIcons.FirstOrDefault(p => p.Description == pi.Icon_Key);
                // Without a matching icon the source stays an empty string and the first column
                // shrinks to 10, so the label starts near the left edge.
                if (pi_icon != null)
                {
                    str_icon = pi_icon.CDN_Address;
                }
                else
                    g.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Absolute); 
                // Added without a column or row, so the image lands in cell 0,0.
                g.Children.Add(new CachedImage()
                {
                    Source = str_icon,
                    WidthRequest = 100,
                    DownsampleWidth = 100,
                    HeightRequest = 10.2,
                    DownsampleHeight = 100,
                    Margin = 5
                });
                g.Children.Add(new Label() { Text = pi.Description, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 0);
                Grid innerGrid = new Grid() { Padding = 0, ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = Color.Transparent };
                innerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                Image img_tick = new Image() { WidthRequest = 30, HeightRequest = 30, Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                // The tick appears only for non-category items found exactly once in
                // l_ResourceIdsViewed with the given table id. Zero matches, or two or more, leave
                // the image without a source.
                if (!pi.Action.Contains("Category") && DataManager.l_ResourceIdsViewed.Count(r => r.ObjectGenericConfigurationTableId == 23 && r.ObjectId == int.Parse(g.ClassId)) == 1)
                {
                    // Sets ItemComplete on the first shared item whose Action_Data equals this
                    // row's ClassId.
                    Bravatec.Xamarin.Forms.PathwayItem pisetasviewed = DataManager.l_PathwayItems.FirstOrDefault(s => s.Action_Data == g.ClassId);
                    if (pisetasviewed != null)
                    {
                        pisetasviewed.ItemComplete = true;
                    }

                    // Uses the built-in tick resource unless bespoke status icons are enabled, in
                    // which case the configured CourseCompleteIcon is used.
                    if (!DataManager.Options.BespokeCourseStatusIcons)
                    {
                        img_tick.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
                        img_tick.Source = DataManager.Options.CourseCompleteIcon;
                }
                // The image is added even with no source, so the third column keeps its layout.
                innerGrid.Children.Add(img_tick);
                g.Children.Add(innerGrid, 2, 0);
                g.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command((obj) =>
                    {
                        // Blocks further taps while the link check runs; both callbacks set
                        // InputTransparent back to false.
                        sl_List.InputTransparent = true;
                        // Checks the generic links whose Object_Id is this item's Id. The first
                        // callback receives the access result and the second handles a failed
                        // check.
                        new GenericLinkHelper(DataManager, DataManager.l_PathwayItemGenericLinks.Where(g1 => g1.Object_Id == pi.Id).ToList()).CheckForUserLinks((b_result) =>
                        {
                            // Callbacks may arrive off the UI thread, so alerts and navigation are
                            // marshalled onto the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (b_result)
                                {
                                    OpenResourceItem(pi, g);
                                }
                                else
                                {
                                    DisplayAlert("", "You don't currently have access to this content", "OK");
                                }
                                sl_List.InputTransparent = false;
                            });
                        }
                        , (obj1) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // On a failed check, "Move" returns true and opens the item
                                // anyway; "Back" only re-enables the list.
                                bool b = await DisplayAlert("", "There has been a problem loading this, check your internet connection", "Move", "Back");
                                {
                                    if (b)
                                    {
                                        OpenResourceItem(pi, g);
                                    }
                                    sl_List.InputTransparent = false;
                                }
                            }
                            );
                        }
                        );
                    })
                });
                // A thin separator follows every row, so the list holds two children per item.
                sl_List.Children.Add(g);
                sl_List.Children.Add(new BoxView() { HeightRequest = 0.75, BackgroundColor = DataManager.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand });
            }

            // The count is zero only when no items were selected, and then a placeholder label is
            // shown instead.
            if (sl_List.Children.Count == 0)
            {
                sl_List.Children.Add(new Label() { Margin = new Thickness(0, 10), Text = "No resources assigned at present", FontSize = 11, TextColor = DataManager.Options.PathwayTextColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
            }
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_List.FadeTo(1);
            // Pageloaded is set only after the list has been fully rebuilt.
            Pageloaded = true;
        }
        /// <summary>
        /// Dispatches on the item's Action. Both resource paths start asynchronous calls and return
        /// at once; any other Action does nothing.
        /// </summary>
        void OpenResourceItem(Bravatec.Xamarin.Forms.PathwayItem pi, Grid g)
        {
            switch (pi.Action)
            {
                case "Resource":
                case "Resource Non Mandatory":
                    {
                        // Fetches the resource whose id is parsed from the row's ClassId and uses
                        // the first returned row.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetResourceById",
                        new List<Bravatec.Xamarin.Forms.Param>() {
                                        new Bravatec.Xamarin.Forms.Param("ResourceId", int.Parse(g.ClassId))
                        },
                        new AsyncCallback(delegate (IAsyncResult result)
                        {
                            List<Bravatec.Xamarin.Forms.Resources> l_Resource = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result);
                            if (l_Resource != null && l_Resource.Count > 0)
                            {
                                // Stored in a field so the storage-URL callback can read the
                                // clicked resource.
                                r_ClickedResource = l_Resource[0];
                                string chkFilename = l_Resource[0].FileName.ToLower();
                                // The lower-cased name is used only for this test, and the
                                // original FileName is passed on. A full URL opens directly;
                                // otherwise a URL is requested for the blob
                                // "<ResourceId>_<FileName>" in "resources", e.g. 42 and
                                // "guide.pdf" give "42_guide.pdf".
                                if (chkFilename.StartsWith("http://") || chkFilename.StartsWith("https://"))
                                {
                                    OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), r_ClickedResource.FileName, r_ClickedResource.Description, true);
                                    return;
                                }
                                else
                                {
                                    //First check the azure storage to retrieve a secure url
                                    DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Xamarin.Forms.Param> {
                                        new Param("Session", (object)DataManager.SessionId), new Param("ContainerName", (object)"resources"), new Param("FileName", (object)(Convert.ToInt32(r_ClickedResource.ResourceId).ToString() + "_" + r_ClickedResource.FileName))}, 
                                        new AsyncCallback(GetAzureStorageUrlCompleted));
                                }
                            }
                        }));
                    }
                    break;
                case "Resource Category":
                    {
                        // Categories are loaded only while the cached list is empty; the resource
                        // request is then made inside that callback, after the list has been
                        // filled.
                        if (DataManager.l_ResourceCategories.Count == 0)
                        {
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                       "sp_MultiUsers_ResourceCategory",
                       new List<Bravatec.Xamarin.Forms.Param>() {
                                                new Bravatec.Xamarin.Forms.Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                                new Bravatec.Xamarin.Forms.Param("ExcludeEmptyCategories", 1)
                       },
                       new AsyncCallback(delegate (IAsyncResult ar)
                       {
                           DataManager.l_ResourceCategories = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.ResourceCategories>(ar);
                           // TryParse leaves i_ActionData at 0 when Action_Data is not numeric.
                           // The value is kept in a field that GetResourcesByCategoryCompleted can
                           // read.
                           int.TryParse(pi.Action_Data, out i_ActionData);
                           DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Bravatec.Xamarin.Forms.Param>() {
                                new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                new Bravatec.Xamarin.Forms.Param("CategoryId", i_ActionData)
                           },
                           new AsyncCallback(GetResourcesByCategoryCompleted));
                       }));
                        }
                        else
                        {
                            // Categories are already cached, so the same category request is made
                            // immediately.
                            int.TryParse(pi.Action_Data, out i_ActionData);
                            DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Bravatec.Xamarin.Forms.Param>() {
                                new Bravatec.Xamarin.Forms.Param("Session", DataManager.SessionId),
                                new Bravatec.Xamarin.Forms.Param("CategoryId", i_ActionData)
                           },
                           new AsyncCallback(GetResourcesByCategoryCompleted));
                        }
                    }
                    break;
                default: break;
            }
        }
    }
}

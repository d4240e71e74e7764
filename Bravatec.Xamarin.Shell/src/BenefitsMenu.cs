/*
 * Shows benefits as a two-column grid of image tiles, browsed as a folder tree loaded through
 * chained stored-procedure calls. LoadTiles fetches the children of a parent, then fetches images,
 * content records and links for those children, and keeps them in shared fields before redrawing
 * the grid on the main thread. Tapping a tile calls LoadTiles with that tile's id. If the tile has
 * children, it becomes the current folder and is recorded in the path that the back label walks.
 * If it has none, it is treated as a leaf and resolved against the lists kept from the previous
 * load: it opens a content page, a bookshelf or a stored resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class BenefitsMenu : ContentPage
    {
        private readonly DataManager dataManager = null;
        private Grid g_Body = null;
        private ActivityIndicator ai_Loading = null;

        /// <summary>
        /// Path of opened folder ids, outermost first; the last entry is the folder currently
        /// shown, and an empty list means the top level.
        /// </summary>
        private List<int> l_ParentFolders = new List<int>();
        /// <summary>
        /// These three lists hold the results of the last load that found children, so the leaf
        /// lookups further down only work for tiles listed in that load.
        /// </summary>
        private List<Generic_Configuration> l_TileContent = new List<Generic_Configuration>();
        private List<GenericLink> l_TileLinks = new List<GenericLink>();
        private List<GenericLink> l_Images = new List<GenericLink>();

        /// <summary>
        /// Half the main page width, rounded down, read once when the page is created; each tile
        /// row gets this height, for example 187 for a width of 375.
        /// </summary>
        private int i_Tileheight = (int)Math.Floor(Application.Current.MainPage.Width / 2);

        public BenefitsMenu(DataManager dm)
        {
            dataManager = dm;
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            this.BackgroundColor = dataManager.Options.PageBackground;

            ScrollView sv_Body = new ScrollView();
            g_Body = new Grid { Margin = 10 };
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = dataManager.Options.ActivityIndicatorColor,
            };
            // The spinner spans both columns of the first row and stays until the first results
            // clear the grid.
            g_Body.Children.Add(ai_Loading, 0, 2, 0, 1);
            sv_Body.Content = g_Body;
            // Loading is asynchronous, so the scroll view is shown right away with only the
            // spinner in it.
            LoadTiles();
            Content = sv_Body;
        }

        /// <summary>
        /// A Parent_Id of 0 means the top level: the lookup then uses the user's MultiId as parent
        /// with table id 1, otherwise the tile id with table 72.
        /// </summary>
        private void LoadTiles(int Parent_Id = 0)
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Lookup", new List<Param> {
                new Param("Id", null),
                new Param("Parent_Id", Parent_Id > 0 ? Parent_Id : dataManager.MultiUser.MultiId),
                new Param("Generic_Configuration_Key_Id", 1425),
                new Param("Generic_Configuration_Table_Id", Parent_Id > 0 ? 72 : 1)
            }, (result) =>
            {
                List<Generic_Configuration> l_Tiles = dataManager.DataAccess.GetList<Generic_Configuration>(result);
                // Any children mean a folder to draw; none means Parent_Id is a leaf and goes to
                // the navigation branch below.
                if (l_Tiles.Count > 0)
                {
                    // Images for all child tiles, fetched in one call by id list; key 1426 marks
                    // tile images and key 1430 marks content banners.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param>
                    {
                        new Param("Id", "Int", null, "Input"),
                        new Param("Link_Generic_Configuration_Table_Id", 131),
                        new Param("Populate_Description", true),
                        new Param("Object_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input"),
                    }, (result2) =>
                    {
                        l_Images = dataManager.DataAccess.GetList<GenericLink>(result2);

                        // Content records whose parent is one of the child tiles; a leaf with such
                        // a record opens as a content page.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>
                        {
                            new Param("Id", "Int", null, "Input"),
                            new Param("Generic_Configuration_Table_Id", 72),
                            new Param("Generic_Configuration_Key_Id", 1429),
                            new Param("Parent_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input"),
                        }, (result3) =>
                        {
                            l_TileContent = dataManager.DataAccess.GetList<Generic_Configuration>(result3);

                            // Links attached to the child tiles under key 1522, used when a leaf
                            // has no content record.
                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Param>
                            {
                                new Param("Id", "Int", null, "Input"),
                                new Param("Object_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input"),
                                new Param("Object_Generic_Configuration_Table_Id", 72),
                                new Param("Generic_Configuration_Key_Id", 1522),
                            }, (result4) =>
                            {
                                l_TileLinks = dataManager.DataAccess.GetList<GenericLink>(result4);

                                // A folder id is added to the path only once, so reloading a
                                // folder already in the path (as the back label does) does not
                                // duplicate it.
                                if (Parent_Id > 0 && !l_ParentFolders.Contains(Parent_Id)) { l_ParentFolders.Add(Parent_Id); }

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Clearing the grid also removes the loading spinner.
                                    g_Body.Children.Clear();
                                    g_Body.RowDefinitions.Clear();

                                    // Index of the last grid row in use; it starts at -1 so the
                                    // first added row becomes row 0.
                                    int parentElement = -1;
                                    int placedTiles = 0;

                                    // The back label appears only inside a folder and takes row 0,
                                    // which pushes the tiles down one row.
                                    if (l_ParentFolders.Count > 0)
                                    {
                                        g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                        parentElement += 1;

                                        Label backButton = new Label
                                        {
                                            Text = "< Back",
                                            FontSize = 18,
                                            Margin = new Thickness(10),
                                            HorizontalOptions = LayoutOptions.Start,
                                            TextColor = dataManager.Options.AlternativeTextOnDarkBackground,
                                            GestureRecognizers =
                                                {
                                                        new TapGestureRecognizer
                                                        {
                                                                Command = new Command (() => Device.BeginInvokeOnMainThread (() =>
                                                                {
                                                                    g_Body.Children.Clear ();
                                                                    g_Body.RowDefinitions.Clear ();
                                                                    // Going back drops the current folder and reloads
                                                                    // the new last entry, or 0 for the top level when
                                                                    // the path is empty. For example, with path [12, 40]
                                                                    // one tap loads 12 and a second tap loads the top
                                                                    // level.
                                                                    if (Parent_Id > 0) { l_ParentFolders.Remove (Parent_Id); }
                                                                    LoadTiles (l_ParentFolders.LastOrDefault ());
                                                                }))
                                                        }
                                                },
                                        };
                                        g_Body.Children.Add(backButton, 0, 0);
                                    }

                                    for (int iTiles = 0; iTiles < l_Tiles.Count; iTiles++)
                                    {
                                        Generic_Configuration tile = l_Tiles[iTiles];

                                        // Tiles without a key-1426 image are skipped entirely and
                                        // take no grid slot.
                                        GenericLink banner = l_Images.Where(t => t.Object_Id == tile.Id && t.Generic_Configuration_Key_Id == 1426).FirstOrDefault();
                                        if (banner != null)
                                        {
                                            // The tile id is kept in ClassId and parsed back when
                                            // the tile is tapped.
                                            Grid mt_Tile = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, ClassId = tile.Id.ToString(), Margin = 5 };
                                            mt_Tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                            mt_Tile.Children.Add(new Image { Aspect = Aspect.AspectFill, Source = ImageSource.FromUri(new Uri("https://resources.example/media/" + banner.Link_Id + "_" + banner.Link_Description)) });
                                            mt_Tile.GestureRecognizers.Add(new TapGestureRecognizer
                                            {
                                                Command = new Command(() => Device.BeginInvokeOnMainThread(() => LoadTiles(int.Parse(mt_Tile.ClassId))))
                                            });
                                            // Even placement counts start a new row in the left
                                            // column, and odd counts fill the right column of that
                                            // row. For example, three tiles at the top level go to
                                            // (row 0, col 0), (row 0, col 1) and (row 1, col 0).
                                            if (placedTiles++ % 2 == 0)
                                            {
                                                g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(i_Tileheight, GridUnitType.Absolute) });
                                                parentElement += 1;
                                                g_Body.Children.Add(mt_Tile, 0, parentElement);
                                            }
                                            else
                                            { g_Body.Children.Add(mt_Tile, 1, parentElement); }
                                        }
                                    }
                                });
                            });
                        });
                    });
                }
                else
                {
                    // A leaf tile has no child folders, so it is resolved with the lists from the
                    // load that displayed it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Content takes priority over links; its page uses the key-1430 image for
                        // this tile as its banner, or none.
                        if (l_TileContent.Where(t => t.Parent_Id == Parent_Id).Count() > 0)
                        {
                            GenericLink banner = l_Images.FirstOrDefault(t => t.Generic_Configuration_Key_Id == 1430 && t.Object_Id == Parent_Id);
                            Generic_Configuration tileContent = l_TileContent.FirstOrDefault(t => t.Parent_Id == Parent_Id);
                            Navigation.PushAsync(new BenefitsContent(dataManager, banner, tileContent));
                            return;
                        }

                        if (l_TileLinks.Where(t => t.Object_Id == Parent_Id).Count() > 0)
                        {
                            GenericLink link = l_TileLinks.FirstOrDefault(t => t.Object_Id == Parent_Id);
                            // Link table id 90 opens a bookshelf for the linked id; table id 15
                            // opens a stored resource; any other table id does nothing.
                            if (link.Link_Generic_Configuration_Table_Id == 90)
                            {
                                Navigation.PushAsync(new Bookshelf(dataManager, link.Link_Id, null, false, null, null));
                                return;
                            }
                            if (link.Link_Generic_Configuration_Table_Id == 15)
                            {
                                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById", new List<Param>
                                {
                                    new Param("ResourceId", link.Link_Id)
                                }, (ResResult) =>
                                {
                                    List<Resources> l_Resources = dataManager.DataAccess.GetList<Resources>(ResResult);
                                    if (l_Resources.Count > 0)
                                    {
                                        Resources resource = l_Resources.First();
                                        // The storage URL is requested for the "resources"
                                        // container, with the file named as resource id, an
                                        // underscore and the file name.
                                        dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                                        {
                                            new Param("Session", dataManager.SessionId),
                                            new Param("ContainerName", "resources"),
                                            new Param("FileName", resource.ResourceId + "_" + resource.FileName)
                                        }, (UrlResult) =>
                                        {
                                            // Spaces in the returned URL are encoded as %20 before
                                            // the link is opened.
                                            HelperMethods.OpenLinkInNewPage(dataManager.DataAccess.GetObject<StringResult>(UrlResult).Value.Replace(" ", "%20"));
                                        });
                                    }
                                });
                            }
                        }
                    });
                }
            });
        }
    }
}

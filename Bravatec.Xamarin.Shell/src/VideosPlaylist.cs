/*
 * Shows one level of a playlist tree as a tappable list and opens the next level on tap. The
 * constructor builds the list view from the shared data manager's options and then queues drawing
 * of the given sibling playlists. A tapped playlist that has children in the data manager's full
 * playlist list opens a new page of this same type for those children. Any other playlist triggers
 * a remote call for its items, and the page for those items is opened on the main thread.
 */
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class VideosPlaylist : MenuContainerPage
    {
        /// <summary>
        /// Shared source of options, cached playlists, video resources, the session id and activity
        /// logging.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Playlist whose children this page shows; it supplies the page title.
        /// </summary>
        private Bravatec.Xamarin.Forms.Playlist playlist;
        private ListView lv_Playlists;
        private Bravatec.Xamarin.Forms.DataAccess DataAccess;
        private List<Bravatec.Xamarin.Forms.Playlist> Playlists;

        /// <summary>
        /// The base constructor is passed false.
        /// </summary>
        public VideosPlaylist(DataManager dataManager, Bravatec.Xamarin.Forms.Playlist playlist, List<Bravatec.Xamarin.Forms.Playlist> playlists) : base(false)
        {
            this.DataManager = dataManager;
            this.playlist = playlist;
            this.Playlists = playlists;

            DataAccess = new Bravatec.Xamarin.Forms.DataAccess();
             
            Title = playlist.Title;

            if (this.DataManager.Options.BackgroundImage != null)
                this.BackgroundImageSource = this.DataManager.Options.BackgroundImage;

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // The default row height of 40 is raised to 55 on Android.
            lv_Playlists = new ListView() { IsVisible = true, RowHeight = 40, BackgroundColor = this.DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.None };
            if (global::Xamarin.Forms.Device.RuntimePlatform == "Android")
                lv_Playlists.RowHeight = 55;

            lv_Playlists.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewRowWithIconNoDesc));
            lv_Playlists.ItemTapped += PlaylistItemClicked;

            this.Content = this.lv_Playlists;

            // Drawing is queued on the main thread rather than done inline, so it runs after
            // construction has finished.
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { this.DrawPlaylists(); });
        }

        /// <summary>
        /// Playlists with a display order come first, sorted by it; the rest follow sorted by
        /// title. Example: A(order 2), B(order 1), C(no order, "Zed"), D(no order, "Alpha") gives
        /// B, A, D, C.
        /// </summary>
        private void DrawPlaylists()
        {
            List<Bravatec.Xamarin.Forms.Playlist> orderedList = new List<Bravatec.Xamarin.Forms.Playlist>();
            
            foreach (Bravatec.Xamarin.Forms.Playlist p in Playlists.Where(c => c.DisplayOrder.HasValue).OrderBy(a => a.DisplayOrder.Value))
                orderedList.Add(p);

            foreach (Bravatec.Xamarin.Forms.Playlist p in Playlists.Where(c => c.DisplayOrder.HasValue == false).OrderBy(b => b.Title))
                orderedList.Add(p);

            List<PlaylistListViewItem> resourcelist = new List<PlaylistListViewItem>();
            foreach (Bravatec.Xamarin.Forms.Playlist pl in orderedList)
            {
                // Only title and id are copied from the source playlist, which is all that tap
                // handling reads.
                PlaylistListViewItem i = new PlaylistListViewItem() { BackgroundColour = Color.White, Title = pl.Title, Id = pl.Id, TextColour = this.DataManager.Options.DarkText };
                // Rows get a divider colour only for one specific branding name.
                if (this.DataManager.Options.BrandingName == "Loungers")
                    i.DividerColour = this.DataManager.Options.DarkGrey;

                // The icon comes from the first video resource whose id matches the playlist's
                // thumbnail id; rows with no match keep a null icon URL.
                Bravatec.Xamarin.Forms.Resources r = this.DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == pl.ThumbnailResourceId);
                if (r != null)
                    i.IconUrl = r.ThumbnailUrl;

                resourcelist.Add(i);
            }
            this.lv_Playlists.ItemsSource = resourcelist;
        }

        private void PlaylistItemClicked(object sender, ItemTappedEventArgs e)
        {
            // Rows are PlaylistListViewItem, which derives from Playlist, so the cast yields the
            // tapped row itself.
            Bravatec.Xamarin.Forms.Playlist item = e.Item as Bravatec.Xamarin.Forms.Playlist;
            ((ListView)sender).SelectedItem = null;

            LoadPlaylist(item);
        }

        /// <summary>
        /// Returns false for a null playlist or a null or empty list; otherwise it is true if any
        /// entry names the playlist as its parent.
        /// </summary>
        private bool HasPlaylistGotChildren(Bravatec.Xamarin.Forms.Playlist playlist, List<Bravatec.Xamarin.Forms.Playlist> playlists)
        {
            if (playlist == null || playlists == null || playlists.Count == 0)
                return false;

            return playlists.Any(p => p.Parent_Id == playlist.Id);
        }

        private void LoadPlaylist(Bravatec.Xamarin.Forms.Playlist Playlist)
        {
            // The list passed in is already filtered to this playlist's children, so the check is
            // true whenever at least one child exists.
            if (HasPlaylistGotChildren(Playlist, this.DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()))
            {// parent playlist with child playlists
                this.Navigation.PushAsync(new VideosPlaylist(this.DataManager, Playlist, this.DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()));
                return;
            }

            this.DataManager.RecordActivity(34, "Videos - Playlist Selected - PlaylistId:" + Playlist.Id.ToString());
            // Items are fetched by playlist id, and the callback parses the result.
            DataAccess.CallProcedure(this.DataManager.SessionId, "GetPlaylistItems", new List<Bravatec.Xamarin.Forms.Param>{
                            new Bravatec.Xamarin.Forms.Param("PlaylistId",Playlist.Id)
            }, (result) =>
            {
                try
                {
                    List<Bravatec.Xamarin.Forms.GetPlaylistItemsResult> resultlist = DataAccess.GetList<Bravatec.Xamarin.Forms.GetPlaylistItemsResult>(result, true, null);

                    // Navigation touches the UI, so the push is marshalled onto the main thread.
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        this.Navigation.PushAsync(new VideosPlaylistItems(this.DataManager, Playlist.Title, resultlist));
                    });
                }
                catch (Exception e)
                {
                    // Parsing or navigation errors go to the data manager's shared fault handler,
                    // and no page is opened.
                    this.DataManager.GenericFaultHandling(e);
                }
            });
        }
    }
}

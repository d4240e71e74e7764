/*
 * Defines a list row model that reuses a playlist's title, id and other data, and adds the icon
 * URL and the colours a playlist list row binds to.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PlaylistListViewItem : Bravatec.Xamarin.Forms.Playlist
    {
        public String IconUrl { get; set; }

        /// <summary>
        /// Listview uses title
        /// </summary>
        public String TitleText { get { return this.Title; } }
        
        public Color BackgroundColour { get; set; }

        public Color DividerColour { get; set; }

        public Color TextColour { get; set; }
    }
}

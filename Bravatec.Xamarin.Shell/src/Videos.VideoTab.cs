// Left out of the build (see README): the first commit's second VideoTab, from Videos.cs; VideoTab.cs holds the one built
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;
using System.IO;
using Plugin.SimpleAudioPlayer;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System.ComponentModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{

    /// <summary>
    /// The tab Videos opens on. SwitchTab has one case per member, so a new member needs its own
    /// case there.
    /// </summary>
    public enum VideoTab
    {
        Videos,
        Playlists
    }
}

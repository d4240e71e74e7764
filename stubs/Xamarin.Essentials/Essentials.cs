// Stand-in for the Xamarin.Essentials package (not served on this machine's NuGet).
// Only what the app calls: the theme the device asks for, opening a URI, which is recorded for the host, and a Location value.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        // The host may set it; a device without a theme setting reports Unspecified.
        public static AppTheme RequestedTheme { get; set; } = AppTheme.Unspecified;
    }

    public static class Launcher
    {
        static readonly List<Uri> opened = new List<Uri>();

        // Raised for each URI the app opens, for the host to show or follow.
        public static event Action<Uri> UriOpened;

        // Every URI opened so far, oldest first.
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (opened) return opened.ToArray(); }
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (opened)
                opened.Add(uri);
            UriOpened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }

    // Only named by a using alias in the app (`using Permission = Xamarin.Essentials.Permissions;`), never called.
    public static class Permissions
    {
    }

    // A point on the earth; the app reads one from the server's GeocodePostcode reply (JSON) to place a map pin.
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }
}

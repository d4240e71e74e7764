// Stand-in for the Xamarin.Forms.Maps package (not served by the package feeds here).
// A map as plain data: the region it shows, its pins and options; nothing is drawn.
// SendClicked on a pin is how the host taps it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult,
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }

        public event EventHandler Clicked;

        /// <summary>A tap on the pin's marker.</summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Map : View
    {
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            VisibleRegion = region;
        }

        public IList<Pin> Pins
        {
            get { return pins; }
        }

        /// <summary>The region shown: the one given at creation or by the last MoveToRegion.</summary>
        public MapSpan VisibleRegion { get; private set; }
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public bool HasScrollEnabled { get; set; } = true;
        public bool HasZoomEnabled { get; set; } = true;

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}

// Stand-in for the Xamarin.Forms.Maps package (not served): a map view with pins and a visible region,
// and no tiles. A host raises SendMapClicked where a renderer would report a tap.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public class MapSpan
    {
        private const double MetersPerDegreeLatitude = 111319.9;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegreeLatitude;
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 0.0001);
            return new MapSpan(center, latitudeDegrees, Math.Min(longitudeDegrees, 360));
        }
    }

    public class Pin : Element
    {
        public string Label { get; set; }

        public Position Position { get; set; }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty MoveToLastRegionOnLayoutChangeProperty =
            BindableProperty.Create(nameof(MoveToLastRegionOnLayoutChange), typeof(bool), typeof(Map), true);

        public bool HasScrollEnabled
        {
            get { return (bool)GetValue(HasScrollEnabledProperty); }
            set { SetValue(HasScrollEnabledProperty, value); }
        }

        public bool HasZoomEnabled
        {
            get { return (bool)GetValue(HasZoomEnabledProperty); }
            set { SetValue(HasZoomEnabledProperty, value); }
        }

        public bool MoveToLastRegionOnLayoutChange
        {
            get { return (bool)GetValue(MoveToLastRegionOnLayoutChangeProperty); }
            set { SetValue(MoveToLastRegionOnLayoutChangeProperty, value); }
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public void MoveToRegion(MapSpan mapSpan)
        {
            // The real Xamarin.Forms Map only records the span and asks the renderer to move
            // there, and VisibleRegion changes later when the renderer reports the new view. This
            // stub sets VisibleRegion at once, so tests read the requested span straight back.
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }

        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }
}

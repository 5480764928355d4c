// Stand-in of package Xamarin.Forms.Maps (not served here) for the headless host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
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

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0.0), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0.0), 180.0);
        }
        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
    }

    public enum MapType { Street, Satellite, Hybrid }

    public class Pin : Element
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    // Headless: nothing is drawn; the region asked for becomes the visible one at once.
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public IList<Pin> Pins => _pins;

        public MapSpan LastMoveToRegion { get; private set; }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            // In Xamarin.Forms, VisibleRegion changes only when the platform renderer reports
            // where the native map moved. In this stub, it takes the asked span at once and raises
            // the change itself.
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}

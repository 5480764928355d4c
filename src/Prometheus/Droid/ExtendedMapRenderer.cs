/*
 * Two Google Maps renderers that get the native GoogleMap asynchronously, run the base renderer's
 * own map-ready handler through reflection, and then register their own listeners.
 * CustomMapRenderer gives the shared CustomMap circles, custom pins keyed by marker id,
 * zoom-change notification, visible bounds and route polylines decoded from a directions response.
 * ExtendedMapRenderer adds pins whose icons are downloaded on a worker thread and then added on
 * the main thread. It also runs a stored action when a pin's info window is tapped. Every method
 * that touches the map needs OnMapReady to have run first, because until then the map field is
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Prometheus.Appeal.Search.Core;
using Prometheus.UtilityPages.Core;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Circle = Android.Gms.Maps.Model.Circle;
using Color = Android.Graphics.Color;
using Context = Android.Content.Context;

namespace Prometheus.Droid
{
  /// <summary>
  /// Registers itself on the CustomMap through ICustomMapRenderer, so shared code calls
  /// AddCustomPin, AddCircle, RemovePins and the other members here.
  /// </summary>
  public class CustomMapRenderer : MapRenderer, GoogleMap.IOnMarkerClickListener, IOnMapReadyCallback, ICustomMapRenderer
  {
    private GoogleMap map = null;
    public CustomMap formsMap = null;
    /// <summary>
    /// Tracks every circle added, so ClearOverlays can remove them from the map.
    /// </summary>
    private List<Circle> circles = new List<Circle>();
    /// <summary>
    /// Id of the last tapped marker, set in OnMarkerClick and read by RemovePins to keep that
    /// marker.
    /// </summary>
    private string clickedMarkerId;
    /// <summary>
    /// -1 means the zoom has not been read yet, so the first check differs from any real level and
    /// raises the event.
    /// </summary>
    int _ZoomLevelInt_LastValue = -1;

    /// <summary>
    /// Maps the Google marker Id to the app's pinId and the Marker, so an info-window tap can be
    /// turned back into the app's pin id.
    /// </summary>
    private Dictionary<string, Tuple<string, Marker>> pins =
      new Dictionary<string, Tuple<string, Marker>>();

    protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
    {
      base.OnElementChanged(e);

      if (e.NewElement != null)
      {
        // The cast throws if the element is not a CustomMap.
        formsMap = (global::Prometheus.Appeal.Search.Core.CustomMap)e.NewElement;
        formsMap.ICustomMapRenderer = this;
        // The GoogleMap arrives later in OnMapReady; map stays null until then.
        Control.GetMapAsync(this);
      }
    }

    public void OnMapReady(GoogleMap googleMap)
    {
      map = googleMap;
      // This class re-implements IOnMapReadyCallback, so the callback lands here and not in the
      // base class. The reflective call lets the base renderer run its own handler as well.
      InvokeOnMapReadyBaseClassHack(map);
      // The listeners are set after the base handler runs, so the ones registered here are the
      // ones in effect.
      map.SetOnMarkerClickListener(this);
      map.InfoWindowClick += OnInfoWindowClick;
    }

    /// <summary>
    /// Looks through MapRenderer's declared non-public instance methods for a private, final one
    /// named OnMapReady or ending in ".OnMapReady", which is how an explicit interface
    /// implementation is named. If none matches, nothing is invoked.
    /// </summary>
    private void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
    {
      MethodInfo onMapReadyMethod = null;
      Type baseType = typeof(MapRenderer);

      foreach (MethodInfo method in baseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
      {
        if (method.IsFinal && method.IsPrivate)
        {
          if (string.Equals(method.Name, "OnMapReady", StringComparison.Ordinal))
          {
            onMapReadyMethod = method;
            break;
          }

          if (method.Name.EndsWith(".OnMapReady", StringComparison.Ordinal))
          {
            onMapReadyMethod = method;
            break;
          }
        }
      }

      if (onMapReadyMethod != null)
      {
        onMapReadyMethod.Invoke(this, new object[] { googleMap });
      }
    }

    private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
    {
      global::Prometheus.Appeal.Search.Core.CustomMap.PinTappedEventArgs evt =
        new global::Prometheus.Appeal.Search.Core.CustomMap.PinTappedEventArgs();
      // The indexer throws if the marker was not added through AddCustomPin.
      Tuple<string, Marker> pinDatas = pins[e.Marker.Id];
      evt.pinId = pinDatas.Item1;
      formsMap.PinCalloutTapped(null, evt);
    }

    public override bool OnInterceptTouchEvent(Android.Views.MotionEvent ev)
    {
      // Stops parent views such as scroll containers from taking the gesture, so panning and
      // zooming reach the map.
      Parent.RequestDisallowInterceptTouchEvent(true);
      return base.OnInterceptTouchEvent(ev);
    }

    public void AddCircle(CustomCircle circle)
    {
      var circleOptions = new CircleOptions();
      circleOptions.InvokeCenter(new LatLng(circle.Position.Latitude, circle.Position.Longitude));
      circleOptions.InvokeRadius(circle.Radius);
      // Alpha 0 hides the outline; the fill is red at alpha 65 of 255, about a quarter opaque.
      circleOptions.InvokeStrokeColor(Color.Argb(0, 255, 0, 0));
      circleOptions.InvokeFillColor(Color.Argb(65, 255, 0, 0));
      Circle c = map.AddCircle(circleOptions);

      circles.Add(c);
    }

    public void ClearOverlays()
    {
      foreach (var c in circles)
      {
        c.Remove();
      }

      circles = new List<Circle>();
    }

    public int ZoomLevelInt()
    {
      // The cast truncates the float zoom, so 13.8 becomes 13.
      return (int)map.CameraPosition.Zoom;
    }

    /// <summary>
    /// Raises CustomMapZoomChanged only when the integer zoom changes. A move from 13.2 to 13.9
    /// raises nothing, while 13.9 to 14.1 raises the event.
    /// </summary>
    public void ZoomLevelCheckIfChanged()
    {
      if (formsMap != null)
      {
        int _ZoomLevelInt_NewValue = ZoomLevelInt();

        if (_ZoomLevelInt_LastValue != _ZoomLevelInt_NewValue)
        {
          _ZoomLevelInt_LastValue = _ZoomLevelInt_NewValue;
          formsMap.CustomMapZoomChanged?.Invoke(formsMap, null);
        }
      }
    }

    public void AddDirections(Position start, Position end)
    {
      Valsaria.Utils.HttpHelper _HttpHelper_instance = new Valsaria.Utils.HttpHelper();
      var postData = new Dictionary<string, string>();
      // Swapping ',' for '.' gives a dot decimal under any culture, so 52,1 becomes "52.1". The
      // values are then joined as "lat,lng".
      postData["origin"] = $"{start.Latitude}".Replace(',', '.') + "," + $"{start.Longitude}".Replace(',', '.');
      postData["destination"] = $"{end.Latitude}".Replace(',', '.') + "," + $"{end.Longitude}".Replace(',', '.');
      _HttpHelper_instance.Get<GoogleDirectionsHttpResponse>("http://maps.googleapis.com/maps/api/directions/json",
        postData, null, true);
      _HttpHelper_instance.OnResult += (sender, e) =>
      {
        Valsaria.Utils.HttpHelperEventArgs<GoogleDirectionsHttpResponse> args =
          (Valsaria.Utils.HttpHelperEventArgs<GoogleDirectionsHttpResponse>)e;
        GoogleDirectionsHttpResponse resp = args.response;

        for (int j = 0; j < resp.routes.Count; j++)
        {
          string encodedString = resp.routes[j].overview_polyline.points;
          List<LatLng> list = decodePoly(encodedString);
          var polylineOptions = new PolylineOptions();
          polylineOptions.InvokeWidth(5);
          polylineOptions.InvokeColor(Color.Blue);

          for (int i = 0; i < list.Count; i++)
          {
            polylineOptions.Add(list[i]);
          }

          var polyline = map.AddPolyline(polylineOptions);
        }
      };
    }

    /// <summary>
    /// Decodes the encoded-polyline format. Each character minus 63 carries 5 payload bits plus a
    /// continuation bit (32). The low bit of the result marks a negative value, and each value is a
    /// delta from the previous point in 1e-5 degrees. Example: "A@" gives 'A' → 2 → +1 for latitude
    /// and '@' → 1 → -1 for longitude, so one point (0.00001, -0.00001).
    /// </summary>
    private List<LatLng> decodePoly(string _encoded)
    {
      var encoded = new Java.Lang.String(_encoded);
      var poly = new List<LatLng>();
      var index = 0;
      var len = encoded.Length();
      var lat = 0;
      var lng = 0;

      while (index < len)
      {
        int b;
        var shift = 0;
        var result = 0;

        do
        {
          // The lower 5 bits are placed at the growing shift; a chunk of 32 or more means another
          // chunk follows.
          b = encoded.CharAt(index++) - 63;
          result |= (b & 31) << shift;
          shift += 5;
        } while (b >= 32);

        // An odd result is negative: ~(result >> 1) turns 1 into -1, and an even result is halved.
        var dlat = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
        // Adds the delta to the running total, since each point is stored relative to the one
        // before.
        lat += dlat;

        shift = 0;
        result = 0;

        do
        {
          b = encoded.CharAt(index++) - 63;
          result |= (b & 31) << shift;
          shift += 5;
        } while (b >= 32);

        var dlng = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
        lng += dlng;

        // Scales the integer hundred-thousandths back to degrees.
        double p1 = ((double)lat / 1E5);
        double p2 = ((double)lng / 1E5);
        var p = new LatLng(p1, p2);
        poly.Add(p);
      }

      return poly;
    }

    public void AddCustomPin(CustomMapPin pin, bool openCallout = false)
    {
      var pincustom = new MarkerOptions();
      pincustom.SetPosition(new LatLng(pin.position.Latitude, pin.position.Longitude));
      pincustom.SetTitle(pin.title);

      // Default pins use the pinx drawable; other types keep the standard marker icon.
      if (pin.type == CustomMapPinType.Default)
      {
        pincustom.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pinx));
      }

      var mapPin = map.AddMarker(pincustom);
      // Records the marker so info-window taps and RemovePins can find it; Add throws on a
      // repeated key.
      pins.Add(mapPin.Id, Tuple.Create(pin.pinId, mapPin));

      if (openCallout)
      {
        mapPin.ShowInfoWindow();
      }
    }

    public void RemovePins()
    {
      // Below zoom 14 every marker is removed. At 14 or above, only the last tapped marker
      // survives and is carried into the new dictionary. For example, at zoom 15 with marker "m3"
      // tapped, only m3 remains.
      bool removePins = (ZoomLevelInt() < 14);
      Marker selectedPin = null;
      string selectedPinId = null;
      string selectedPinPinId = null;

      foreach (var kvp in pins)
      {
        if (removePins == false && kvp.Key == clickedMarkerId)
        {
          selectedPin = kvp.Value.Item2;
          selectedPinId = kvp.Key;
          selectedPinPinId = kvp.Value.Item1;
        }
        else
        {
          kvp.Value.Item2.Remove();
        }
      }

      // The dictionary is replaced after the loop, not changed while it is being enumerated.
      pins = new Dictionary<string, Tuple<string, Marker>>();
      if (selectedPin != null)
      {
        pins.Add(selectedPinId, Tuple.Create(selectedPinPinId, selectedPin));
      }
    }

    /// <summary>
    /// Builds all four corners from the northeast and southwest points. Top-left takes the
    /// northeast latitude with the southwest longitude, and bottom-right takes the southwest
    /// latitude with the northeast longitude.
    /// </summary>
    public MapBounds CustomMapVisibleRegionBounds()
    {
      var _LatLngBounds_Value = map.Projection.VisibleRegion.LatLngBounds;
      MapBounds _MapBounds_ReturnValue = new MapBounds();
      _MapBounds_ReturnValue.TopRightCorner = new Position(_LatLngBounds_Value.Northeast.Latitude,
        _LatLngBounds_Value.Northeast.Longitude);
      _MapBounds_ReturnValue.BottomLeftCorner = new Position(_LatLngBounds_Value.Southwest.Latitude,
        _LatLngBounds_Value.Southwest.Longitude);
      _MapBounds_ReturnValue.TopLeftCorner = new Position(_LatLngBounds_Value.Northeast.Latitude,
        _LatLngBounds_Value.Southwest.Longitude);
      _MapBounds_ReturnValue.BottomRightCorner = new Position(_LatLngBounds_Value.Southwest.Latitude,
        _LatLngBounds_Value.Northeast.Longitude);
      return _MapBounds_ReturnValue;
    }

    public bool OnMarkerClick(Marker marker)
    {
      clickedMarkerId = marker.Id;
      // Returning false lets the map's default marker behaviour, such as showing the info window,
      // still run.
      return false;
    }

    /// <summary>
    /// JSON shapes for the directions response; the property names match the JSON keys routes,
    /// status, overview_polyline and points.
    /// </summary>
    public class GoogleDirectionsHttpResponse : Valsaria.Utils.HttpResponse
    {
      public List<Route> routes { get; set; }
      public string status { get; set; }
    }

    public class Route
    {
      public OverviewPolyline overview_polyline { get; set; }
    }

    public class OverviewPolyline
    {
      public string points { get; set; }
    }
  }

  /// <summary>
  /// Registers itself on the ExtendedMap as its renderer, so shared code can call AddMapPin. It
  /// raises the element's MapReady once the native map exists and routes info-window taps to
  /// per-marker actions.
  /// </summary>
  public class ExtendedMapRenderer : MapRenderer, IOnMapReadyCallback, IExtendedMapRenderer, GoogleMap.IOnInfoWindowClickListener
  {
    private GoogleMap map;
    public ExtendedMap formsMap;
    /// <summary>
    /// Maps each marker Id to the action run when that marker's info window is tapped.
    /// </summary>
    private Dictionary<string, Action> pinsActions = new Dictionary<string, Action>();

    public ExtendedMapRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
    {
      base.OnElementChanged(e);

      if (e.NewElement != null)
      {
        formsMap = (ExtendedMap)e.NewElement;
        formsMap.renderer = this;
        Control.GetMapAsync(this);
      }
    }

    public override bool OnInterceptTouchEvent(Android.Views.MotionEvent ev)
    {
      Parent.RequestDisallowInterceptTouchEvent(true);
      return base.OnInterceptTouchEvent(ev);
    }

    public void OnMapReady(GoogleMap googleMap)
    {
      map = googleMap;
      InvokeOnMapReadyBaseClassHack(map);

      if (formsMap != null)
      {
        // Raised after the base handler has run, so listeners can add pins at once.
        formsMap.MapReady?.Invoke(this, new EventArgs());
      }

      map.SetOnInfoWindowClickListener(this);
    }

    /// <summary>
    /// Same reflective lookup as in CustomMapRenderer: the first private, final declared method
    /// named OnMapReady or ending in ".OnMapReady" is invoked, and nothing happens if none exists.
    /// </summary>
    private void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
    {
      MethodInfo baseOnMapReady = null;
      Type rendererType = typeof(MapRenderer);
      var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

      foreach (MethodInfo candidate in rendererType.GetMethods(flags))
      {
        if (!candidate.IsFinal || !candidate.IsPrivate)
        {
          continue;
        }

        if (string.Equals(candidate.Name, "OnMapReady", StringComparison.Ordinal)
            || candidate.Name.EndsWith(".OnMapReady", StringComparison.Ordinal))
        {
          baseOnMapReady = candidate;
          break;
        }
      }

      baseOnMapReady?.Invoke(this, new object[] { googleMap });
    }

    public void AddMapPin(double Lat, double Lng, string title, string address, string pinImg, Action pinTapAction)
    {
      var markerOptions = new MarkerOptions();
      markerOptions.SetPosition(new LatLng(Lat, Lng));
      markerOptions.SetTitle(title);
      markerOptions.SetSnippet(address);

      // The download and decode run on a worker thread. The marker is added on the main thread,
      // where map objects must be touched. An exception in either stage is caught, and the pin is
      // then not added.
      Task.Run(() =>
      {
        try
        {
          Stream imageStream = GetStreamFromUrl(pinImg);
          Bitmap icon = BitmapFactory.DecodeStream(imageStream);

          Device.BeginInvokeOnMainThread(() =>
          {
            try
            {
              markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(icon));
              Marker marker = map.AddMarker(markerOptions);

              // The check keeps Add from throwing if the same marker id appears again.
              if (!pinsActions.ContainsKey(marker.Id))
              {
                pinsActions.Add(marker.Id, pinTapAction);
              }
            }
            catch (Exception)
            {
            }
          });
        }
        catch (Exception)
        {
        }
      });
    }

    public void OnInfoWindowClick(Marker marker)
    {
      if (pinsActions.ContainsKey(marker.Id))
      {
        // A null action is allowed and does nothing.
        pinsActions[marker.Id]?.Invoke();
      }
    }

    /// <summary>
    /// Downloads the whole response into memory synchronously. Android forbids network calls on the
    /// main thread, which is why AddMapPin calls this inside Task.Run.
    /// </summary>
    private static Stream GetStreamFromUrl(string url)
    {
      byte[] imageData = null;

      using (var webClient = new WebClient())
      {
        imageData = webClient.DownloadData(url);
      }

      return new MemoryStream(imageData);
    }
  }
}

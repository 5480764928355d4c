// Stand-in of Xamarin.GooglePlayServices.Maps (Google Play services' maps, not served here): the map view and its model types, only the members the head calls; no map service is reachable, so a map never becomes ready.
using System;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapView : Views.ViewGroup
	{
		public MapView(Context context) : base(context) { }

		// Google Play services cannot be had here: the callback is never called.
		public void GetMapAsync(IOnMapReadyCallback callback) { }
	}

	public sealed class GoogleMap : Java.Lang.Object
	{
		public interface IOnMarkerClickListener
		{
			bool OnMarkerClick(Marker marker);
		}

		public interface IOnInfoWindowClickListener
		{
			void OnInfoWindowClick(Marker marker);
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
			public Marker Marker { get; }
		}

		internal GoogleMap() { }

		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
		/// <summary>
		/// Always zoom 2 here, where the real map reports its current camera.
		/// </summary>
		public CameraPosition CameraPosition { get; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
		public Projection Projection { get; } = new Projection();

		/// <summary>
		/// Listeners are dropped and InfoWindowClick is never raised here, unlike the real map,
		/// which calls them on a tap.
		/// </summary>
		public void SetOnMarkerClickListener(IOnMarkerClickListener listener) { }
		public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) { }
		public Marker AddMarker(MarkerOptions options) => new Marker();
		public Circle AddCircle(CircleOptions options) => new Circle();
		public Polyline AddPolyline(PolylineOptions options) => new Polyline();
	}

	public sealed class Projection : Java.Lang.Object
	{
		internal Projection() { }
		/// <summary>
		/// Always the whole world between latitudes -85 and 85 here, not the part on screen.
		/// </summary>
		public VisibleRegion VisibleRegion { get; } = new VisibleRegion(new LatLngBounds(new LatLng(-85, -180), new LatLng(85, 180)));
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class LatLng : Java.Lang.Object
	{
		public readonly double Latitude;
		public readonly double Longitude;
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
	}

	public sealed class LatLngBounds : Java.Lang.Object
	{
		public readonly LatLng Southwest;
		public readonly LatLng Northeast;
		public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
	}

	public sealed class VisibleRegion : Java.Lang.Object
	{
		public readonly LatLngBounds LatLngBounds;
		internal VisibleRegion(LatLngBounds latLngBounds) { LatLngBounds = latLngBounds; }
	}

	public sealed class CameraPosition : Java.Lang.Object
	{
		public readonly float Zoom;
		/// <summary>
		/// Only the zoom is kept; the target, tilt and bearing are dropped, unlike the real type.
		/// </summary>
		public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { Zoom = zoom; }
	}

	public sealed class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor() { }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor();
		public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor();
	}

	public sealed class Marker : Java.Lang.Object
	{
		static int count;
		internal Marker() { Id = "m" + count++; }
		public string Id { get; }
		public void Remove() { }
		public void ShowInfoWindow() { }
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		public MarkerOptions SetPosition(LatLng latlng) => this;
		public MarkerOptions SetTitle(string title) => this;
		public MarkerOptions SetSnippet(string snippet) => this;
		public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
	}

	public sealed class Circle : Java.Lang.Object
	{
		internal Circle() { }
		public void Remove() { }
	}

	public sealed class CircleOptions : Java.Lang.Object
	{
		public CircleOptions InvokeCenter(LatLng center) => this;
		public CircleOptions InvokeRadius(double radius) => this;
		public CircleOptions InvokeStrokeColor(int color) => this;
		public CircleOptions InvokeFillColor(int color) => this;
	}

	public sealed class Polyline : Java.Lang.Object
	{
		internal Polyline() { }
	}

	public sealed class PolylineOptions : Java.Lang.Object
	{
		public PolylineOptions InvokeWidth(float width) => this;
		public PolylineOptions InvokeColor(int color) => this;
		public PolylineOptions Add(params LatLng[] points) => this;
	}
}

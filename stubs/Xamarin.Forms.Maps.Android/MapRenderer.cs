// Stand-in of Xamarin.Forms.Maps.Android (Xamarin.Forms' Android maps, not served here): the map renderer the head derives from; like the base renderers it draws nothing.
using System;
using Android.Content;
using Android.Gms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
	public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
	{
		public MapRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public MapRenderer() { }

		protected GoogleMap NativeMap { get; private set; }

		protected override MapView CreateNativeControl() => new MapView(Context);

		// Private, as in the binding: subclasses that take over the callback reach it by reflection.
		void IOnMapReadyCallback.OnMapReady(GoogleMap map) => NativeMap = map;
	}
}

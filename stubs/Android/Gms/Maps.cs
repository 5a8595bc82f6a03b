// Stand-in for Xamarin.GooglePlayServices.Maps' Android.Gms.Maps: a map fragment whose GoogleMap keeps a camera that
// follows Web Mercator for a 1080 x 1600 px view, its markers and listeners; nothing is drawn, the view prints the markers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        GoogleMap _map;

        public static SupportMapFragment NewInstance() => new SupportMapFragment();

        internal GoogleMap Map => _map ??= new GoogleMap();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return Map.View = new MapView(container?.Context ?? Activity, Map);
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            StandIn.Device.Post(() => callback.OnMapReady(Map));
        }
    }

    // The map's view: prints the zoom, the map type unless normal, and the markers inside the visible region.
    internal class MapView : View
    {
        readonly GoogleMap _map;

        public MapView(Context context, GoogleMap map) : base(context) { _map = map; }

        internal override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }
            sb.Append(' ', depth * 2).AppendLine(FormattableString.Invariant($"map: zoom {_map.CameraPosition.Zoom:0.##}{(_map.MapType > GoogleMap.MapTypeNormal ? " " + new[] { "satellite", "terrain", "hybrid" }[_map.MapType - 2] : "")}"));
            int n = 0;
            foreach (var m in _map.VisibleMarkers())
            {
                sb.Append(' ', depth * 2 + 2).AppendLine(FormattableString.Invariant($"marker {n++}: {m.Position.Latitude:0.######},{m.Position.Longitude:0.######} {m.Icon?.Text}").TrimEnd());
            }
        }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal Func<CameraPosition, CameraPosition> Apply;
    }

    public static class CameraUpdateFactory
    {
        static CameraUpdate Of(Func<CameraPosition, CameraPosition> apply) => new CameraUpdate { Apply = apply };

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => Of(c => new CameraPosition(latLng, zoom));

        // The zoom that fits the bounds into the view less the padding on each side, centred on them.
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => Of(c =>
        {
            double x1 = Mercator.X(bounds.Southwest.Longitude), x2 = Mercator.X(bounds.Northeast.Longitude);
            double y1 = Mercator.Y(bounds.Southwest.Latitude), y2 = Mercator.Y(bounds.Northeast.Latitude);
            double zoom = Math.Log2(Math.Min((Mercator.Width - 2 * padding) / (x2 - x1), (Mercator.Height - 2 * padding) / (y1 - y2)));
            return new CameraPosition(new LatLng(Mercator.Lat((y1 + y2) / 2), Mercator.Lon((x1 + x2) / 2)), (float)zoom);
        });
    }

    // Web Mercator in world pixels at zoom 0 (one 256 px tile).
    internal static class Mercator
    {
        internal const double Width = 1080, Height = 1600;
        internal static double X(double lon) => (lon + 180) / 360 * 256;
        internal static double Y(double lat) => (1 - Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)) / Math.PI) * 128;
        internal static double Lon(double x) => Math.Clamp(x / 256 * 360 - 180, -180, 180);
        internal static double Lat(double y) => Math.Atan(Math.Sinh(Math.PI * (1 - y / 128))) * 180 / Math.PI;
    }

    public sealed class Projection : Java.Lang.Object
    {
        readonly CameraPosition _camera;

        internal Projection(CameraPosition camera) { _camera = camera; }

        public VisibleRegion VisibleRegion
        {
            get
            {
                double scale = Math.Pow(2, _camera.Zoom), x = Mercator.X(_camera.Target.Longitude), y = Mercator.Y(_camera.Target.Latitude);
                double w = Mercator.Width / 2 / scale, h = Mercator.Height / 2 / scale;
                return new VisibleRegion(new LatLngBounds(new LatLng(Mercator.Lat(y + h), Mercator.Lon(x - w)), new LatLng(Mercator.Lat(y - h), Mercator.Lon(x + w))));
            }
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeTerrain = 3;
        public const int MapTypeHybrid = 4;

        internal static readonly List<GoogleMap> Live = new List<GoogleMap>();
        internal readonly List<Marker> Markers = new List<Marker>();
        internal MapView View;
        IOnMapLoadedCallback _loaded;
        IOnCameraIdleListener _idle;
        float _maxZoom = 21;

        internal GoogleMap()
        {
            lock (Live)
            {
                Live.Add(this);
            }
        }

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public Projection Projection => new Projection(CameraPosition);
        public int MapType { get; set; } = MapTypeNormal;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        // Called once, after it is set.
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback)
        {
            _loaded = callback;
            StandIn.Device.Post(() =>
            {
                var loaded = _loaded;
                _loaded = null;
                loaded?.OnMapLoaded();
            });
        }

        public void SetOnCameraIdleListener(IOnCameraIdleListener listener)
        {
            _idle = listener;
            Idle();
        }

        void Idle() => StandIn.Device.Post(() => _idle?.OnCameraIdle());

        public void SetMaxZoomPreference(float maxZoomPreference) { _maxZoom = maxZoomPreference; }

        public void MoveCamera(CameraUpdate update)
        {
            var c = update.Apply(CameraPosition);
            CameraPosition = new CameraPosition(c.Target, Math.Clamp(c.Zoom, 2, _maxZoom));
            Idle();
        }

        /// <summary>
        /// Jumps at once, where the library animates the camera over time before it goes idle.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public void Clear() { Markers.Clear(); }

        // The visible markers inside the visible region, in the order they were added.
        internal Marker[] VisibleMarkers()
        {
            var bounds = Projection.VisibleRegion.LatLngBounds;
            return Markers.ToArray().Where(m => m.Visible && bounds.Contains(m.Position)).ToArray();
        }

        /// <summary>
        /// Handled is never read back in this stub; in the library a click left unhandled also
        /// moves the camera to the marker and opens its info window.
        /// </summary>
        internal void Tap(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(true, marker));

        public interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }

        public interface IOnCameraIdleListener
        {
            void OnCameraIdle();
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }
            public Marker Marker { get; }
        }
    }
}

namespace StandIn
{
    public static class Maps
    {
        // Taps the n-th marker the screen prints for the map shown in the current activity.
        public static void TapMarker(int n)
        {
            Android.Gms.Maps.GoogleMap map;
            lock (Android.Gms.Maps.GoogleMap.Live)
            {
                map = Android.Gms.Maps.GoogleMap.Live.LastOrDefault(m => m.View != null && m.View.Context == Device.CurrentActivity);
            }
            var markers = map?.VisibleMarkers();
            if (markers == null || n < 0 || n >= markers.Length)
            {
                throw new ArgumentException("no marker " + n);
            }
            Device.RunOnUi(() => map.Tap(markers[n]));
        }
    }
}

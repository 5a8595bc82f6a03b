// Stand-in for Xamarin.GooglePlayServices.Maps' Android.Gms.Maps.Model: positions, bounds, camera position,
// markers and their icons, kept as plain values.
using System;
using Android.Graphics;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng
    {
        /// <summary>
        /// Stores the values as given, where the library's LatLng clamps latitude to -90..90 and
        /// wraps longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is LatLng o && o.Latitude == Latitude && o.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        /// <summary>
        /// A plain range test, so bounds that cross the 180th meridian are not handled as the
        /// library handles them.
        /// </summary>
        public bool Contains(LatLng p) => p.Latitude >= Southwest.Latitude && p.Latitude <= Northeast.Latitude && p.Longitude >= Southwest.Longitude && p.Longitude <= Northeast.Longitude;

        public LatLngBounds Including(LatLng p) => new LatLngBounds(new LatLng(Math.Min(Southwest.Latitude, p.Latitude), Math.Min(Southwest.Longitude, p.Longitude)),
            new LatLng(Math.Max(Northeast.Latitude, p.Latitude), Math.Max(Northeast.Longitude, p.Longitude)));

        public sealed class Builder : Java.Lang.Object
        {
            LatLngBounds _bounds;

            public Builder Include(LatLng point)
            {
                _bounds = _bounds == null ? new LatLngBounds(point, point) : _bounds.Including(point);
                return this;
            }

            public LatLngBounds Build() => _bounds ?? throw new InvalidOperationException("no included points");
        }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        internal CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }

    // Keeps what the icon came from; Text is what the screen prints for it.
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal int ResourceId;
        internal Bitmap Bitmap;
        internal string Text => Bitmap != null ? string.Join(" ", Bitmap.Texts) : ResourceId != 0 ? StandIn.ResourceTable.NameOf(ResourceId) : "";
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { ResourceId = resourceId };
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor { Bitmap = image };
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        /// <summary>
        /// The anchor is ignored here and in Marker.SetAnchor; the library places the icon by it.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public sealed class Marker : Java.Lang.Object
    {
        static int _count;
        internal BitmapDescriptor Icon;

        internal Marker(MarkerOptions o)
        {
            Id = "m" + _count++;
            Position = o.Position;
            Icon = o.Icon;
        }

        public string Id { get; }
        public LatLng Position { get; }
        public bool Visible { get; set; } = true;

        public void SetIcon(BitmapDescriptor iconDescriptor) { Icon = iconDescriptor; }
        public void SetAnchor(float anchorU, float anchorV) { }
    }
}

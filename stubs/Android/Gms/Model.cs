// Stands in for Google Play Services' map model types (Android.Gms.Maps.Model).
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            // Both values are kept as given; Android clamps the latitude to -90..90 and wraps the
            // longitude into -180..180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        internal LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public class Builder : Java.Lang.Object
        {
            double south = 90, west = 180, north = -90, east = -180;

            public Builder Include(LatLng point)
            {
                south = System.Math.Min(south, point.Latitude);
                north = System.Math.Max(north, point.Latitude);
                // Longitude is a plain minimum and maximum; Android's builder picks the narrower
                // span, which may cross the 180° meridian.
                west = System.Math.Min(west, point.Longitude);
                east = System.Math.Max(east, point.Longitude);
                return this;
            }

            public LatLngBounds Build()
            {
                // With no point included this gives southwest (90, 180) and northeast (-90, -180);
                // Android's Build throws IllegalStateException instead.
                return new LatLngBounds(new LatLng(south, west), new LatLng(north, east));
            }
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }

        public static Builder InvokeBuilder()
        {
            return new Builder();
        }

        public class Builder : Java.Lang.Object
        {
            LatLng target;
            float zoom;

            public Builder Target(LatLng location)
            {
                target = location;
                return this;
            }

            public Builder Zoom(float value)
            {
                zoom = value;
                return this;
            }

            public CameraPosition Build()
            {
                return new CameraPosition(target, zoom);
            }
        }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        // The icon's source: a resource id (int), a default marker's hue (float) or a Bitmap.
        internal readonly object Source;

        internal BitmapDescriptor(object source)
        {
            Source = source;
        }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(float hue)
        {
            return new BitmapDescriptor(hue);
        }

        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor(resourceId);
        }

        public static BitmapDescriptor FromBitmap(Bitmap image)
        {
            return new BitmapDescriptor(image);
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            // The anchor is ignored here, as it is in the info-window anchor below; Android places
            // the icon by it.
            return this;
        }

        public MarkerOptions InfoWindowAnchor(float u, float v)
        {
            return this;
        }

        public MarkerOptions InvokeIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Title = options.Title;
            Snippet = options.Snippet;
            Position = options.Position;
            Icon = options.Icon;
        }

        internal BitmapDescriptor Icon { get; }
        internal View InfoWindow { get; private set; }

        public string Id { get; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public LatLng Position { get; set; }
        public bool IsInfoWindowShown => map.ShownMarker == this;

        public void Remove()
        {
            HideInfoWindow();
            map.Markers.Remove(this);
        }

        public void ShowInfoWindow()
        {
            GoogleMap.IInfoWindowAdapter adapter = map.InfoWindowAdapter;
            InfoWindow = adapter == null ? null : adapter.GetInfoWindow(this) ?? adapter.GetInfoContents(this);
            map.ShownMarker = this;
        }

        public void HideInfoWindow()
        {
            if (IsInfoWindowShown) {
                map.ShownMarker = null;
            }
        }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();

        public PolylineOptions Add(LatLng point)
        {
            Points.Add(point);
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Polyline(GoogleMap map, IList<LatLng> points)
        {
            this.map = map;
            Points = new List<LatLng>(points);
        }

        public IList<LatLng> Points { get; set; }
        public int Color { get; set; }
        public float Width { get; set; }
        public float ZIndex { get; set; }

        public void Remove()
        {
            map.Polylines.Remove(this);
        }
    }
}

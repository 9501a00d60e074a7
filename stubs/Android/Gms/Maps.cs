// Stands in for Google Play Services' Maps API (Android.Gms.Maps): the map keeps its camera,
// markers and lines in memory and draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
    public class MapFragment : Android.App.Fragment
    {
        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal readonly CameraPosition Position;

        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }

        // The map is taken as a 1080 px square at 3 px per dp (a tile of 256 dp is 768 px).
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            // This never throws; on Android, moving the camera with this two-argument form before
            // the map has been laid out throws IllegalStateException.
            double lngSpan = (bounds.Northeast.Longitude - bounds.Southwest.Longitude) / 360;
            double latSpan = (MercatorY(bounds.Northeast.Latitude) - MercatorY(bounds.Southwest.Latitude)) / (2 * Math.PI);
            double span = Math.Max(Math.Max(lngSpan, latSpan), 1e-9);
            double zoom = Math.Clamp(Math.Log2((1080 - 2 * padding) / (768 * span)), 2, 21);
            var target = new LatLng((bounds.Northeast.Latitude + bounds.Southwest.Latitude) / 2,
                (bounds.Northeast.Longitude + bounds.Southwest.Longitude) / 2);
            return new CameraUpdate(new CameraPosition(target, (float)zoom));
        }

        static double MercatorY(double latitude)
        {
            double sin = Math.Sin(latitude * Math.PI / 180);
            return 0.5 * Math.Log((1 + sin) / (1 - sin));
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter : Android.Runtime.IJavaObject, IDisposable
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public interface ICancelableCallback : Android.Runtime.IJavaObject, IDisposable
        {
            void OnCancel();
            void OnFinish();
        }

        public class CameraChangeEventArgs : EventArgs
        {
            public CameraPosition Position { get; internal set; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public Marker Marker { get; internal set; }
        }

        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        internal readonly List<Marker> Markers = new List<Marker>();
        internal readonly List<Polyline> Polylines = new List<Polyline>();
        internal IInfoWindowAdapter InfoWindowAdapter;
        internal Marker ShownMarker;
        int nextMarkerId;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Position;
            CameraPosition position = CameraPosition;
            new Handler(Looper.MainLooper).Post(() => CameraChange?.Invoke(this, new CameraChangeEventArgs { Position = position }));
        }

        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            // The camera moves at once and the duration is ignored. OnFinish is posted rather than
            // called after an animation, and OnCancel is never called.
            MoveCamera(update);
            if (callback != null) {
                new Handler(Looper.MainLooper).Post(callback.OnFinish);
            }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + nextMarkerId++, options);
            Markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(this, options.Points);
            Polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            Markers.Clear();
            Polylines.Clear();
            ShownMarker = null;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            InfoWindowAdapter = adapter;
        }

        internal IEnumerable<string> ScreenLines()
        {
            var c = CultureInfo.InvariantCulture;
            yield return string.Format(c, "camera {0:F5}, {1:F5} zoom {2:0.#}", CameraPosition.Target.Latitude, CameraPosition.Target.Longitude, CameraPosition.Zoom);
            foreach (Marker m in Markers) {
                yield return "marker " + m.Title + (m.Snippet != null ? " | " + m.Snippet : "") + (m.IsInfoWindowShown ? " [info window]" : "");
            }
            foreach (Polyline p in Polylines) {
                yield return "line of " + p.Points.Count + " points";
            }
        }

        internal bool ClickInfoWindow(string title)
        {
            Marker marker = Markers.FirstOrDefault(m => m.Title == title || m.Title == "SHOWINFO_" + title);
            if (marker == null) {
                return false;
            }
            marker.ShowInfoWindow();
            InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs { Marker = marker });
            return true;
        }

        internal void MoveByFinger(double lat, double lng, float zoom)
        {
            MoveCamera(new CameraUpdate(new CameraPosition(new LatLng(lat, lng), zoom)));
        }
    }
}

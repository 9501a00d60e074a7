// Stands in for Android's LocationManager: fixes come from the device (Fix), not from a GPS.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string KeyProximityEntering = "entering";

        internal static readonly LocationManager Instance = new LocationManager();

        class ProximityAlert
        {
            public double Latitude, Longitude;
            public float Radius;
            public DateTime Expires;
            public PendingIntent Intent;
            public bool Inside;
        }

        readonly List<ILocationListener> listeners = new List<ILocationListener>();
        readonly List<ProximityAlert> alerts = new List<ProximityAlert>();
        Location lastKnown;

        LocationManager()
        {
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // The provider, minTime and minDistance are ignored, so each listener hears every fix.
            listeners.Remove(listener);
            listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            listeners.Remove(listener);
        }

        public void AddProximityAlert(double latitude, double longitude, float radius, long expiration, PendingIntent intent)
        {
            alerts.Add(new ProximityAlert {
                Latitude = latitude, Longitude = longitude, Radius = radius, Intent = intent,
                Expires = expiration < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(expiration)
            });
        }

        public void RemoveProximityAlert(PendingIntent intent)
        {
            alerts.RemoveAll(a => a.Intent.Equals(intent));
        }

        public Location GetLastKnownLocation(string provider)
        {
            return lastKnown;
        }

        // A GPS fix: listeners hear of it, and each alert whose circle it enters fires once.
        internal void Fix(double lat, double lng)
        {
            var location = new Location(GpsProvider) {
                Latitude = lat, Longitude = lng, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            lastKnown = location;
            new Handler(Looper.MainLooper).Post(() => {
                foreach (ILocationListener listener in listeners.ToArray()) {
                    listener.OnLocationChanged(location);
                }
                alerts.RemoveAll(a => a.Expires < DateTime.Now);
                float[] distance = new float[1];
                foreach (ProximityAlert a in alerts.ToArray()) {
                    Location.DistanceBetween(lat, lng, a.Latitude, a.Longitude, distance);
                    // Only entering fires an intent; Android also sends one on leaving the circle,
                    // with the entering extra set to false.
                    bool entering = distance[0] <= a.Radius && !a.Inside;
                    a.Inside = distance[0] <= a.Radius;
                    if (entering) {
                        var fillIn = new Intent();
                        fillIn.PutExtra(KeyProximityEntering, true);
                        a.Intent.Send(Application.Context, Result.Ok, fillIn);
                    }
                }
            });
        }
    }
}

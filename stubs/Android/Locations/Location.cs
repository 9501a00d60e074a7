// Stands in for Android's Location, ILocationListener and Availability (Android.Locations).
using System;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener : Android.Runtime.IJavaObject, IDisposable
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }

        // Great-circle distance in metres on a sphere of the Earth's mean radius.
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            double lat1 = startLatitude * Math.PI / 180, lat2 = endLatitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = (endLongitude - startLongitude) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            // Only results[0] is written, while Android's version uses the WGS84 ellipsoid and
            // also puts bearings in results[1] and results[2] when the array is long enough.
            results[0] = (float)(2 * 6371008.8 * Math.Asin(Math.Sqrt(a)));
        }
    }
}

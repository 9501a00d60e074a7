/*
 * App-wide static state: a default coordinate, the latest GPS fix, the search pick handed between
 * screens, route preferences and the server address. The address is read from the
 * ZENVILIN_REQUEST_URL environment variable, with a fixed fallback.
 */
using System;
using System.Collections.Generic;

namespace ZenviLin
{
    public static class Global
    {
        public static CLLocationCoordinate2D DefaultLocation = new CLLocationCoordinate2D (51.5050, -0.0865);
        /// <summary>
        /// Stays null until BaseActivity receives a first location fix.
        /// </summary>
        public static CLLocationCoordinate2D CurrentLocation;
        public static SearchResult SearchResult;

        /// <summary>
        /// Two corners of a box: 60.9 is north of 49.8, and -8.7 is west of 1.8.
        /// </summary>
        public static CLLocationCoordinate2D NwBoundary = new CLLocationCoordinate2D (60.9, -8.7);
        public static CLLocationCoordinate2D SeBoundary = new CLLocationCoordinate2D (49.8, 1.8);

        public static string DistanceUnit = "miles";
        public static List<string> PreferredTransitModes = new List<string> () { "train", "bus", "subway", "tram" };
        public static string PreferredTransitRoute = "best";

        public static string RequestUrl = Environment.GetEnvironmentVariable ("ZENVILIN_REQUEST_URL") ?? "http://127.0.0.1:5080/";
    }
}

/*
 * The transit stop model from nearby_stops replies. Favourites are also stored as JSON under
 * "fav:stops", keyed by Id.
 */
using System.Collections.Generic;

namespace ZenviLin
{
    public class TransitStop
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TransitMode { get; set; }
        public string Identifier { get; set; }
        public string Direction { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<TransitLine> Lines { get; set; }
        public float Distance { get; set; }

        /// <summary>
        /// Returns a new coordinate object on each call.
        /// </summary>
        public CLLocationCoordinate2D Coordinate() {
            return new CLLocationCoordinate2D(Latitude, Longitude);
        }
    }

    public class TransitLine
    {
        public string LineName { get; set; }
        public string LineColor { get; set; }
    }
}

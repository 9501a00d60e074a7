/*
 * Location types that are stored and passed around as JSON. These are a coordinate pair, a place
 * search result and a saved Placemark.
 */
namespace ZenviLin
{
    /// <summary>
    /// A bare latitude and longitude pair. BaseActivity stores it under "last_known_location".
    /// </summary>
    public class CLLocationCoordinate2D
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// The empty constructor lets Json.NET build the object before setting its properties.
        /// </summary>
        public CLLocationCoordinate2D() {
        }

        public CLLocationCoordinate2D(double lat, double lng) {
            Latitude = lat;
            Longitude = lng;
        }
    }

    /// <summary>
    /// A search pick; it is handed from the search screen to the next screen through
    /// Global.SearchResult.
    /// </summary>
    public class SearchResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PlaceType { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Returns a new coordinate object on each call.
        /// </summary>
        public CLLocationCoordinate2D Coordinate() {
            return new CLLocationCoordinate2D(Latitude, Longitude);
        }
    }

    /// <summary>
    /// A saved place. Home and work are stored singly, and other places go in the "myplaces" list.
    /// </summary>
    public class Placemark
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public Placemark() {
        }

        public Placemark(string name, double lat, double lng) {
            Name = name;
            Latitude = lat;
            Longitude = lng;
        }
    }
}

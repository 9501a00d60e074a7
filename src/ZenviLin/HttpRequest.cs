/*
 * Wraps the server's GET endpoints. Each public method names a path, adds its query parameters and
 * passes typed callbacks to Get. Get runs the request synchronously and parses the JSON reply into
 * the callback's type. All callbacks therefore run on the calling thread before the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using RestSharp;

namespace ZenviLin
{
    public static class HttpRequest
    {
        public static Tuple<string, List<TransitStop>> NearbyStops(string request_id, CLLocationCoordinate2D coord) {
            List<TransitStop> stops = new List<TransitStop>();
            // The failure callback does nothing, so on any failure stops stays the empty list. The
            // caller gets the request_id back alongside the answer.
            Get<List<TransitStop>>("nearby_stops", result => stops = result, () => { },
                ("latitude", coord.Latitude), ("longitude", coord.Longitude));
            return Tuple.Create(request_id, stops);
        }

        public static void PlanTrip(Placemark start, Placemark finish, DateTime date, string date_mode, Action<List<Journey>> success, Action failure) {
            Get("plan_trip", success, failure,
                ("start_name", start.Name), ("start_latitude", start.Latitude), ("start_longitude", start.Longitude),
                ("finish_name", finish.Name), ("finish_latitude", finish.Latitude), ("finish_longitude", finish.Longitude),
                ("date", date.ToString("s")), ("date_mode", date_mode),
                ("modes", string.Join(",", Global.PreferredTransitModes)), ("route", Global.PreferredTransitRoute));
        }

        public static void BusDepartures(string stop_id, Action<List<Departure>> success, Action failure) {
            Get("bus_departures", success, failure, ("stop_id", stop_id));
        }

        public static void RailDepartures(string stop_id, Action<RailDepartureGroup> success, Action failure) {
            Get("rail_departures", success, failure, ("stop_id", stop_id));
        }

        public static void MetroDepartures(string stop_id, Action<List<MetroDepartureGroup>> success, Action failure) {
            Get("metro_departures", success, failure, ("stop_id", stop_id));
        }

        public static void LiveProgress(string stop_id, string journey_id, Action<LiveProgress> success, Action failure) {
            Get("live_progress", success, failure, ("stop_id", stop_id), ("journey_id", journey_id));
        }

        // Asks the server and hands the parsed answer to success, or calls failure when the server
        // can't be reached, answers an error status or sends something that does not parse.
        static void Get<T>(string path, Action<T> success, Action failure, params (string Name, object Value)[] parameters) {
            RestClient client = new RestClient(Global.RequestUrl);
            RestRequest request = new RestRequest(path, Method.GET);
            // The timeout is 15000 ms, that is 15 seconds.
            request.Timeout = 15000;
            foreach (var parameter in parameters) {
                // The invariant culture keeps numbers such as 51.505 written with a dot whatever
                // the device locale.
                request.AddParameter(parameter.Name, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
            }

            T result = default(T);
            IRestResponse response = client.Execute(request);
            try {
                if (response.IsSuccessful) {
                    result = JsonConvert.DeserializeObject<T>(response.Content);
                }
            } catch (JsonException) {
            }

            // Failure is judged by a null result. An empty JSON list "[]" is not null, so it
            // reaches success as an empty list. A body of "null" counts as a failure.
            if (result == null) {
                failure();
            } else {
                success(result);
            }
        }
    }
}

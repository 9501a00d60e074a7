/*
 * Plain data classes that Json.NET fills from the server's departure replies. Bus departures
 * arrive as a list of Departure. Rail departures come as a group holding departure and arrival
 * lists. Metro departures are nested as line, then direction, then times.
 */
using System;
using System.Collections.Generic;

namespace ZenviLin
{
    /// <summary>
    /// One row of departure data, shared by the bus lists, the rail lists and the metro direction
    /// lists.
    /// </summary>
    public class Departure
    {
        public string JourneyId { get; set; }
        public string LineName { get; set; }
        public string LineColor { get; set; }
        public string Destination { get; set; }
        public string Origin { get; set; }
        public string Location { get; set; }
        public string Platform { get; set; }
        public string PlatformStatus { get; set; }
        public string Status { get; set; }
        public DateTime ScheduledTime { get; set; }
        public DateTime ExpectedTime { get; set; }
        public bool RealTime { get; set; }
        /// <summary>
        /// An int count of minutes; the value is whatever the server sends.
        /// </summary>
        public int Minutes { get; set; }
        public List<RailCallingPoint> CallingAt { get; set; }
    }

    public class RailCallingPoint
    {
        public string StationId { get; set; }
        public string StationName { get; set; }
        public DateTime DepartTime { get; set; }
    }

    /// <summary>
    /// The rail_departures reply; it holds two Departure lists.
    /// </summary>
    public class RailDepartureGroup
    {
        public List<Departure> Departures { get; set; }
        public List<Departure> Arrivals { get; set; }
    }

    /// <summary>
    /// Metro results are grouped by line, and each line holds one Times list per direction.
    /// </summary>
    public class MetroDepartureGroup
    {
        public string LineName { get; set; }
        public string LineColor { get; set; }
        public List<MetroDepartureDirection> Directions { get; set; }
    }

    public class MetroDepartureDirection
    {
        public string DirectionName { get; set; }
        public List<Departure> Times { get; set; }
    }

    /// <summary>
    /// A stop on a live progress reply: its Id, a type string, the full TransitStop and a departure
    /// time.
    /// </summary>
    public class LiveProgressCallingPoint
    {
        public string StopId { get; set; }
        public string Type { get; set; }
        public TransitStop Stop { get; set; }
        public DateTime DepartureTime { get; set; }
    }
}

/*
 * The journey model. HttpRequest.PlanTrip fills it, TripItineraryActivity passes it between
 * screens as JSON, and saved copies are stored under "fav:journeys".
 */
using System;
using System.Collections.Generic;

namespace ZenviLin
{
    public class Journey
    {
        /// <summary>
        /// Null for a freshly planned journey until it is first saved.
        /// </summary>
        public string Id { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        public double Duration { get; set; }
        public List<JourneyLeg> Legs { get; set; }
    }

    public class JourneyLeg
    {
        /// <summary>
        /// The value "walk" marks a walking leg. Other values choose a transit icon, and any value
        /// containing "bus" gets a "Bus " prefix in the itinerary.
        /// </summary>
        public string Mode { get; set; }
        public string LineName { get; set; }
        public string Destination { get; set; }
        public JourneyLegPoint Start { get; set; }
        public JourneyLegPoint Finish { get; set; }
    }

    public class JourneyLegPoint
    {
        public string Name { get; set; }
        public string StopId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Time { get; set; }
    }
}

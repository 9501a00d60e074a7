// Stand-in for the transit data server's trip planner: journeys on one line between a stop within
// walking distance of the start and one of the finish, with the walks before and after.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransitApi
{
    public static class Planner
    {
        const double WalkingMeters = 1000, MetersPerMinute = 70;

        static readonly Dictionary<string, string> Preference = new Dictionary<string, string> {
            ["rail"] = "train", ["bus"] = "bus", ["londonunderground"] = "subway", ["dlr"] = "subway", ["manchestermetro"] = "tram"
        };

        // Departing at or after date (arriving at or before it for arrive), sorted by the route preference.
        public static IEnumerable<object> Plan(Timetable timetable, Stop start, Stop finish, DateTime date, bool arrive, string[] modes, string route, DateTime now)
        {
            var options = new List<(object Journey, DateTime Start, DateTime Finish, double Walk)>();
            foreach (Line line in timetable.Lines.Where(l => modes.Contains(Preference[l.Mode]))) {
                for (int d = 0; d < line.Directions.Count; d++) {
                    Route r = line.Directions[d];
                    var calls = Enumerable.Range(0, r.Stops.Count);
                    var best = (from i in calls
                                from j in calls
                                let a = Timetable.Meters(start, timetable[r.Stops[i]])
                                let b = Timetable.Meters(timetable[r.Stops[j]], finish)
                                where i < j && a <= WalkingMeters && b <= WalkingMeters
                                orderby a + b
                                select (i, j, a: Math.Ceiling(a / MetersPerMinute), b: Math.Ceiling(b / MetersPerMinute))).FirstOrDefault();
                    if (best.j == 0) {
                        continue;
                    }

                    var trips = timetable.Trips(line, d, date.AddDays(-1), date.AddDays(1)).Where(t => !t.Cancelled);
                    trips = arrive ? trips.Where(t => t.Expected(best.j).AddMinutes(best.b) <= date).Reverse().Take(3)
                        : trips.Where(t => t.Expected(best.i).AddMinutes(-best.a) >= date).Take(3);
                    foreach (Trip t in trips) {
                        DateTime board = t.Expected(best.i), alight = t.Expected(best.j);
                        DateTime begin = board.AddMinutes(-best.a), end = alight.AddMinutes(best.b);
                        Stop on = timetable[r.Stops[best.i]], off = timetable[r.Stops[best.j]];
                        options.Add((new {
                            Id = Guid.NewGuid().ToString(),
                            CreateDate = now,
                            StartTime = begin,
                            FinishTime = end,
                            Duration = (end - begin).TotalMinutes,
                            Legs = new[] {
                                Leg("walk", null, null, Point(start, begin), Point(on, board)),
                                Leg(line.Mode, line.Name, r.Destination, Point(on, board), Point(off, alight)),
                                Leg("walk", null, null, Point(off, alight), Point(finish, end))
                            }
                        }, begin, end, best.a + best.b));
                    }
                }
            }
            // Best is the earliest arrival (the latest start for arrive); every journey rides one line,
            // so fewer_transfers sorts as best does.
            return options.OrderBy(o => route == "less_walking" ? o.Walk : 0).ThenBy(o => arrive ? -o.Start.Ticks : o.Finish.Ticks)
                .Take(6).Select(o => o.Journey);
        }

        static object Leg(string mode, string lineName, string destination, object start, object finish)
        {
            return new { Mode = mode, LineName = lineName, Destination = destination, Start = start, Finish = finish };
        }

        static object Point(Stop stop, DateTime time)
        {
            return new { Name = stop.Name, StopId = stop.Id, Latitude = stop.Latitude, Longitude = stop.Longitude, Time = time };
        }
    }
}

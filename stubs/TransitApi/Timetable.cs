// Stand-in for the transit data server's timetable: the stops and lines of data/transit.json, the
// trips they run on any day, and the stops, departures and live progress computed from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TransitApi
{
    public class Stop
    {
        public string Id, Name, TransitMode, Identifier, Direction;
        public double Latitude, Longitude;
        public List<StopLine> Lines = new List<StopLine>();
    }

    public record StopLine(string LineName, string LineColor);

    // One direction of a line: its stops in order, the running minutes from the first one and,
    // for rail, the platform at each.
    public class Route
    {
        public string Name, Destination;
        public List<string> Stops, Platforms;
        public List<int> Mins;
    }

    // A line runs each direction from First to Last (past midnight when Last is earlier) every
    // Headway minutes; trip number k of the day is delayed when k % DelayEvery == 1 and
    // cancelled when k % CancelEvery == CancelEvery - 1.
    public class Line
    {
        public string Id, Name, Mode, Color, First, Last;
        public int Headway, DelayEvery, DelayMinutes, CancelEvery;
        public List<Route> Directions;
    }

    public class Trip
    {
        public Line Line;
        public int Dir, Index;
        public DateTime Start;

        public Route Route => Line.Directions[Dir];
        public string JourneyId => Line.Id + "_" + Dir + "_" + Start.ToString("yyyyMMddHHmm");
        public bool Cancelled => Line.CancelEvery > 0 && Index % Line.CancelEvery == Line.CancelEvery - 1;
        public int Delay => !Cancelled && Line.DelayEvery > 0 && Index % Line.DelayEvery == 1 ? Line.DelayMinutes : 0;

        public DateTime Scheduled(int call) => Start.AddMinutes(Route.Mins[call]);
        public DateTime Expected(int call) => Scheduled(call).AddMinutes(Delay);
    }

    public class Timetable
    {
        public List<Stop> Stops;
        public List<Line> Lines;
        Dictionary<string, Stop> byId;

        public static Timetable Load(string path)
        {
            var options = new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip };
            Timetable t = JsonSerializer.Deserialize<Timetable>(File.ReadAllText(path), options);
            t.byId = t.Stops.ToDictionary(s => s.Id);
            foreach (Line line in t.Lines) {
                foreach (string id in line.Directions.SelectMany(r => r.Stops)) {
                    Stop stop = t.byId[id];
                    stop.TransitMode = line.Mode;
                    if (!stop.Lines.Any(l => l.LineName == line.Name)) {
                        stop.Lines.Add(new StopLine(line.Name, line.Color));
                    }
                }
            }
            return t;
        }

        public Stop this[string id] => byId[id];

        public static double Meters(Stop a, Stop b)
        {
            double rad = Math.PI / 180;
            double h = Math.Pow(Math.Sin((b.Latitude - a.Latitude) * rad / 2), 2)
                + Math.Cos(a.Latitude * rad) * Math.Cos(b.Latitude * rad) * Math.Pow(Math.Sin((b.Longitude - a.Longitude) * rad / 2), 2);
            return 12742000 * Math.Asin(Math.Sqrt(h));
        }

        // The trips of one direction that leave their first stop between from and to.
        public IEnumerable<Trip> Trips(Line line, int dir, DateTime from, DateTime to)
        {
            TimeSpan first = TimeSpan.Parse(line.First), last = TimeSpan.Parse(line.Last);
            if (last < first) {
                last += TimeSpan.FromDays(1);
            }
            for (DateTime day = from.Date.AddDays(-1); day <= to.Date; day = day.AddDays(1)) {
                for (int k = 0; first + TimeSpan.FromMinutes(k * line.Headway) <= last; k++) {
                    DateTime start = day + first + TimeSpan.FromMinutes(k * line.Headway);
                    if (start >= from && start <= to) {
                        yield return new Trip { Line = line, Dir = dir, Index = k, Start = start };
                    }
                }
            }
        }

        public IEnumerable<Stop> Nearby(Stop here)
        {
            return Stops.Where(s => Meters(s, here) < (s.TransitMode == "bus" ? 1500 : 3000)).OrderBy(s => Meters(s, here));
        }

        public IEnumerable<Stop> Search(string query, Stop here)
        {
            string[] words = query.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Stops.Where(s => words.All(s.Name.ToLowerInvariant().Contains))
                .OrderBy(s => here == null ? 0 : Meters(s, here)).ThenBy(s => s.Name).Take(20);
        }

        // The next 90 minutes of departures (or arrivals) at a stop, at most 10 per line and
        // direction, by scheduled time: the trip and the index of its call at the stop.
        public IEnumerable<(Trip Trip, int Call)> Board(string stopId, DateTime now, bool arrivals)
        {
            var calls = new List<(Trip Trip, int Call)>();
            foreach (Line line in Lines) {
                for (int d = 0; d < line.Directions.Count; d++) {
                    Route r = line.Directions[d];
                    int c = r.Stops.IndexOf(stopId);
                    if (c < 0 || c == (arrivals ? 0 : r.Stops.Count - 1)) {
                        continue;
                    }
                    calls.AddRange(Trips(line, d, now.AddMinutes(-r.Mins[c] - 60), now.AddMinutes(90 - r.Mins[c]))
                        .Where(t => t.Expected(c) >= now).Take(10).Select(t => (t, c)));
                }
            }
            return calls.OrderBy(v => v.Trip.Scheduled(v.Call));
        }

        public IEnumerable<object> Departures(string stopId, DateTime now, bool arrivals)
        {
            return Board(stopId, now, arrivals).Select(v => Departure(v.Trip, v.Call, now, arrivals));
        }

        public object Departure(Trip t, int c, DateTime now, bool arrival)
        {
            Route r = t.Route;
            double minutes = (t.Expected(c) - now).TotalMinutes;
            return new {
                JourneyId = t.JourneyId,
                LineName = t.Line.Name,
                LineColor = t.Line.Color,
                Destination = r.Destination,
                Origin = StationName(r.Stops[0]),
                Location = t.Line.Mode == "londonunderground" ? Location(t, now) : null,
                Platform = r.Platforms?[c],
                Status = t.Cancelled ? "cancelled" : t.Delay > 0 ? "delayed" : "on time",
                ScheduledTime = t.Scheduled(c),
                ExpectedTime = t.Expected(c),
                RealTime = minutes < 30,
                Minutes = (int)minutes,
                CallingAt = t.Line.Mode != "rail" ? null : Enumerable.Range(0, r.Stops.Count).Where(i => arrival ? i < c : i > c)
                    .Select(i => new { StationId = r.Stops[i], StationName = StationName(r.Stops[i]), DepartTime = t.Expected(i) })
            };
        }

        string StationName(string id) => Regex.Replace(byId[id].Name, " (Rail|Underground) Station$", "");

        // Where a tube train is now: at a stop in the minute after it gets there, else approaching the next.
        string Location(Trip t, DateTime now)
        {
            int i = Enumerable.Range(0, t.Route.Stops.Count).LastOrDefault(c => t.Expected(c) <= now, -1);
            if (i < 0 || i == t.Route.Stops.Count - 1) {
                return null;
            }
            return now < t.Expected(i).AddMinutes(1) ? "At " + StationName(t.Route.Stops[i]) : "Approaching " + StationName(t.Route.Stops[i + 1]);
        }

        public object LiveProgress(string journeyId)
        {
            string[] parts = journeyId.Split('_');
            DateTime start = DateTime.ParseExact(parts[2], "yyyyMMddHHmm", CultureInfo.InvariantCulture);
            Trip t = Trips(Lines.First(l => l.Id == parts[0]), int.Parse(parts[1]), start, start).First();
            return new {
                JourneyId = journeyId,
                LineId = t.Line.Id,
                LineName = t.Line.Name,
                Destination = t.Route.Destination,
                Times = t.Route.Stops.Select((id, i) => new { StopId = id, Stop = byId[id], DepartureTime = t.Expected(i) })
            };
        }
    }
}

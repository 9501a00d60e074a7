/*
 * Drives a Phone through scripted commands and splits what it printed on "> screen": index 0 holds
 * the output before the first dump, and each later index holds one screen in order. The tests then
 * assert on text and regular expressions in those screens. Some tests read the device's built-in
 * data. Others start a FakeServer on the phone's Url and queue JSON bodies per path, built by
 * Stop, Departure and Progress and serialized by Json. Run is synchronous and runs the whole
 * session, so every On call has to come before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace ZenviLin.Tests
{
    // The departure boards and live progress. From London Bridge, with no fix, the
    // nearby rows are: 0 the Underground station, 1 the rail station, 2 bus stop G, 3 bus stop F.
    public class BoardTests
    {
        [Fact]
        public void EachModeOpensItsBoard()
        {
            // Disposing the Phone deletes its data folder, so no saved state leaks into another
            // test.
            using (var phone = new Phone()) {
                // screens[1] to screens[4] are the boards opened from the bus row, then the rail,
                // underground and DLR markers.
                string[] screens = phone.Run("tap tblNearby 3", "screen", "back", "marker London Bridge Rail Station", "screen", "back",
                    "marker London Bridge Underground Station", "screen", "back", "marker Bank DLR Station", "screen").Split("> screen");
                Assert.Contains("BusDepartureBoardActivity \"London Bridge Station\"", screens[1]);
                Assert.Contains("RailDepartureBoardActivity \"London Bridge\"", screens[2]);
                Assert.Contains("MetroDepartureBoardActivity \"London Bridge\"", screens[3]);
                Assert.Contains("MetroDepartureBoardActivity \"Bank\"", screens[4]);
                // The DLR board uses the metro layout, grouped under a "LINE - DIRECTION" header.
                Assert.Contains("] DLR - TOWARDS LEWISHAM", screens[4]);
            }
        }

        [Fact]
        public void BusBoardShowsTheNextBuses()
        {
            using (var phone = new Phone()) {
                string screen = Phone.LastScreen(phone.Run("tap tblNearby 3", "screen"));
                // A real-time bus shows "due" or a count of minutes, while the scheduled one on
                // route 43 shows a clock time.
                Assert.Matches(@"\] 21 \| Newington Green \| (due|\d+ \| min)\n", screen);
                Assert.Matches(@"\] 43 \| Friern Barnet \| \d\d:\d\d\n", screen);
                Assert.Contains("lblRefreshedTime [TextView] \"Updated at ", screen);
            }
        }

        [Fact]
        public void RailBoardShowsDeparturesAndArrivalsWithTheirStatus()
        {
            using (var phone = new Phone()) {
                // "tab 1" switches the board to Arrivals, which lists the same calling points in
                // reverse order.
                string[] screens = phone.Run("tap tblNearby 1", "screen", "tab 1", "screen").Split("> screen");
                Assert.Contains("*Departures | Arrivals", screens[1]);
                Assert.Contains("| Dartford | Deptford, Greenwich, Maze Hill, Charlton, Woolwich Arsenal, Dartford | ", screens[1]);
                Assert.Matches(@"\] \d\d:\d\d \| \d+ \| min \| ", screens[1]);
                Assert.Contains("Plat. 1", screens[1]);
                Assert.Contains("Departures | *Arrivals", screens[2]);
                Assert.Contains("| Dartford | Dartford, Woolwich Arsenal, Charlton, Maze Hill, Greenwich, Deptford | ", screens[2]);
                // The data delays some trains and cancels every 6th to Dartford: each board of 90 minutes has both.
                foreach (string screen in screens.Skip(1)) {
                    Assert.Contains("| On Time |", screen);
                    Assert.Contains("| Delayed |", screen);
                    Assert.Contains("| Cancelled |", screen);
                }
            }
        }

        [Fact]
        public void MetroBoardGroupsDeparturesByLineAndDirection()
        {
            using (var phone = new Phone()) {
                string screen = Phone.LastScreen(phone.Run("tap tblNearby 0", "screen"));
                Assert.Contains("] JUBILEE - EASTBOUND", screen);
                Assert.Contains("] JUBILEE - WESTBOUND", screen);
                Assert.Contains("] NORTHERN - NORTHBOUND", screen);
                Assert.Contains("] NORTHERN - SOUTHBOUND", screen);
                Assert.Matches(@"\] Stratford \|.* (due|\d+ \| min)\n", screen);
            }
        }

        [Fact]
        public void LiveProgressShowsTheRouteAndMovesToATappedStop()
        {
            using (var phone = new Phone()) {
                // Row 0 of tblNextBus opens live progress. Row 3 of tblStops is the finish,
                // Moorgate.
                string[] screens = phone.Run("tap tblNearby 3", "tap tblNextBus 0", "wait 2", "screen", "tap tblStops 3", "screen").Split("> screen");
                Assert.Contains("LiveProgressActivity", screens[1]);
                Assert.Matches(@"\[0\] \(\w+\) \| London Bridge Station \| \d\d:\d\d\n", screens[1]);
                Assert.Matches(@"\[3\] \(LiveFinish\) \| Moorgate Station \| \d\d:\d\d\n", screens[1]);
                Assert.Matches(@"marker London Bridge Station \| \w+ at \d\d:\d\d \[info window\]\n", screens[1]);
                Assert.Contains("line of 4 points", screens[1]);

                // Tapping a stop centres the camera on it at zoom 14 and moves the only open info
                // window there, as the DoesNotMatch on London Bridge below checks.
                Assert.Contains("camera 51.51840, -0.08880 zoom 14", screens[2]);
                Assert.Matches(@"marker Moorgate Station \| arrives at \d\d:\d\d \[info window\]\n", screens[2]);
                Assert.DoesNotMatch(@"marker London Bridge Station .*\[info window\]", screens[2]);
            }
        }

        // The calling-at filter: under 3 characters none; a match keeps only the matching rows and
        // says how many; no match keeps every row.
        [Fact]
        public void RailBoardFiltersByACallingPoint()
        {
            using (var phone = new Phone()) {
                // Three inputs: "gr" is under the 3-character minimum, "greenwich" is a calling
                // point, and "xyzzy" matches nothing.
                string[] screens = phone.Run("tap tblNearby 1", "screen", "type searchbar gr", "screen", "type searchbar greenwich", "screen",
                    "type searchbar xyzzy", "screen").Split("> screen");
                int all = RowCount(screens[1]);
                Assert.Equal(all, RowCount(screens[2]));
                Assert.DoesNotContain("that match", screens[2]);

                int found = RowCount(screens[3]);
                // The range 1 to all-1 proves the filter removed some rows but not every row.
                Assert.InRange(found, 1, all - 1);
                Assert.Contains("\"Found " + found + " departures that match\"", screens[3]);
                Assert.DoesNotContain("Hayes (Kent)", screens[3]);

                Assert.Equal(all, RowCount(screens[4]));
                Assert.DoesNotContain("that match", screens[4]);
            }
        }

        // Real-time departures under an hour in minutes, under 2 "due", others at their (expected) time;
        // refresh by pulling and by menu; no departures; the server failing.
        [Fact]
        public void BusBoardShowsTimesByRuleAndItsTwoErrors()
        {
            // The usings dispose in reverse, so the listener closes before the phone's folder is
            // deleted.
            using (var phone = new Phone())
            using (var server = new FakeServer(phone.Url)) {
                server.On("nearby_stops", Json(new[] { Stop("490007708J", "Hay's Galleria", "bus") }));
                // The three bodies answer three requests in turn: the five departures, then "[]",
                // then null. Null stays last, so that request and any later one get HTTP 500.
                server.On("bus_departures", Json(new[] {
                    Departure("N381", "Peckham", true, 1, "10:00", null),
                    Departure("N381", "Peckham", true, 5, "10:04", null),
                    Departure("N381", "Peckham", true, 75, "11:14", "11:15"),
                    Departure("N381", "Peckham", false, 20, "10:20", null),
                    Departure("N381", "Peckham", false, 30, "10:30", "10:33") }), "[]", null);

                // The first load, the pull refresh and the menu refresh line up with the three
                // queued answers.
                string[] screens = phone.Run("tap tblNearby 0", "screen", "tap refresher", "screen", "menu menu_item_refresh", "screen").Split("> screen");
                // 1 real-time minute is under 2, so it shows "due". 5 shows "5 | min". 75 is over
                // an hour, so it shows its expected 11:15. The two scheduled buses show 10:20, and
                // 10:33 where an expected time exists.
                Assert.Contains("[0] N381 | Peckham | due\n", screens[1]);
                Assert.Contains("[1] N381 | Peckham | 5 | min\n", screens[1]);
                Assert.Contains("[2] N381 | Peckham | 11:15\n", screens[1]);
                Assert.Contains("[3] N381 | Peckham | 10:20\n", screens[1]);
                Assert.Contains("[4] N381 | Peckham | 10:33\n", screens[1]);
                Assert.Contains("lblNextBusError [TextView] \"We can't find any upcoming departures\"", screens[2]);
                Assert.Contains("lblNextBusError [TextView] \"Could not retrieve departure info\"", screens[3]);
            }
        }

        // Passed calling points are inactive, the next one is the crossover; a train's live progress
        // shows its whole route.
        [Fact]
        public void LiveProgressMarksPassedAndNextCallingPoints()
        {
            using (var phone = new Phone())
            using (var server = new FakeServer(phone.Url)) {
                server.On("nearby_stops", Json(new[] { Stop("910GLNDNBDG", "London Bridge Rail Station", "rail") }));
                server.On("rail_departures", Json(new { Departures = new[] { Departure("Southeastern", "Dartford", true, 5, "10:00", null) }, Arrivals = new object[0] }));
                // The third calls at its first stop again at its end.
                server.On("live_progress", Progress(-10, -5, 5, 10, 15), Progress(5, 10, 15), Progress(-10, -5, 5, 10, 15).Replace("S4", "S0"));

                string[] screens = phone.Run("tap tblNearby 0", "tap tblDepartures 0", "wait 2", "screen", "back", "tap tblDepartures 0", "wait 2", "screen",
                    "back", "tap tblDepartures 0", "wait 2", "screen").Split("> screen");
                // Times -10 and -5 are past, so S0 and S1 are inactive. S2, at +5, is the board's
                // station and becomes the crossover. S3 and S4 follow.
                Assert.Equal(new[] { "LiveStartInactive", "LiveIntermediateInactive", "LiveCrossover", "LiveIntermediate", "LiveFinish" }, Icons(screens[1]));
                Assert.Matches(@"marker S0 \| departed at \d\d:\d\d\n", screens[1]);
                Assert.Matches(@"marker S2 \| departs at \d\d:\d\d \[info window\]\n", screens[1]);
                Assert.Matches(@"marker S3 \| arrives at \d\d:\d\d\n", screens[1]);
                // The whole route is in view.
                Assert.Matches(@"camera 51\.52000, -0\.08600 zoom 1[0-3]", screens[1]);

                // Progress(5, 10, 15) has no past time, so no icon is inactive.
                Assert.Equal(new[] { "LiveStart", "LiveIntermediate", "LiveFinish" }, Icons(screens[2]));

                // Row 4, renamed S0, keeps the finish icon and its marker reads "arrives". The
                // line still has five points.
                Assert.Matches(@"\[4\] \(LiveFinish\) \| S0 \| \d\d:\d\d\n", screens[3]);
                Assert.Matches(@"marker S0 \| arrives at \d\d:\d\d\n", screens[3]);
                Assert.Contains("line of 5 points", screens[3]);
            }
        }

        // A delayed train counts the minutes to its expected time, even past the hour.
        [Fact]
        public void RailBoardCountsTheMinutesToADelayedTrain()
        {
            using (var phone = new Phone())
            using (var server = new FakeServer(phone.Url)) {
                server.On("nearby_stops", Json(new[] { Stop("910GLNDNBDG", "London Bridge Rail Station", "rail") }));
                server.On("rail_departures", Json(new { Departures = new[] { new {
                    // The scheduled time is 50 minutes away and the expected time 71. The count
                    // uses the expected time, so it falls in 60 to 79, and the later expected time
                    // marks the train Delayed.
                    Destination = "Dartford", ScheduledTime = DateTime.Now.AddMinutes(50).ToString("s"), ExpectedTime = DateTime.Now.AddMinutes(71).ToString("s") } } }));

                string screen = Phone.LastScreen(phone.Run("tap tblNearby 0", "screen"));
                Assert.Matches(@"\] \d\d:\d\d \| [67]\d \| min \| Dartford \| Delayed", screen);
            }
        }

        /// <summary>
        /// Counts every indexed row "[n] " at the start of a line, whatever the indent.
        /// </summary>
        static int RowCount(string screen) => Regex.Matches(screen, @"\n *\[\d+\] ").Count;

        /// <summary>
        /// Captures the bracketed icon of each row whose name is S followed by a digit. Every
        /// Progress stop is named that way, including S2.
        /// </summary>
        static string[] Icons(string screen) => Regex.Matches(screen, @"\] \((\w+)\) \| S\d").Select(m => m.Groups[1].Value).ToArray();

        static object Stop(string id, string name, string mode)
        {
            // Every fake stop sits at the same point and lists no lines.
            return new { Id = id, Name = name, TransitMode = mode, Latitude = 51.505, Longitude = -0.086, Lines = new object[0] };
        }

        // A departure on 1 January 2030 at the given times ("HH:mm"; no expected time when null).
        static object Departure(string line, string destination, bool realTime, int minutes, string scheduled, string expected)
        {
            // Minutes is sent as given and is not derived from the times. "0001-01-01T00:00" is
            // how DateTime.MinValue reads, so it serves as the "no expected time" value.
            return new {
                JourneyId = "J", LineName = line, Destination = destination, RealTime = realTime, Minutes = minutes,
                ScheduledTime = "2030-01-01T" + scheduled, ExpectedTime = expected == null ? "0001-01-01T00:00" : "2030-01-01T" + expected
            };
        }

        // Calling points S0, S1, ... going north, each at the given minutes from now; S2 is the fake's stop.
        static string Progress(params int[] minutes)
        {
            // Stop i sits 0.01 degrees further north than stop i-1. Stop 2 takes the rail
            // station's Id served for nearby_stops, and times are local, with no offset.
            return Json(new {
                JourneyId = "J",
                Times = minutes.Select((m, i) => new {
                    StopId = i == 2 ? "910GLNDNBDG" : "S" + i,
                    DepartureTime = DateTime.Now.AddMinutes(m).ToString("s"),
                    Stop = new { Id = i == 2 ? "910GLNDNBDG" : "S" + i, Name = "S" + i, Latitude = 51.50 + i * 0.01, Longitude = -0.086 }
                })
            });
        }

        static string Json(object value) => JsonConvert.SerializeObject(value);
    }

    // A data server on the phone's address that answers each path with its next answer (the last
    // one again once they run out); a null answer is an HTTP 500.
    sealed class FakeServer : IDisposable
    {
        /// <summary>
        /// Listens on the phone's Url, and the Url ends in "/" as HttpListener prefixes require.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keyed by the request's absolute path, e.g. "/bus_departures".
        /// </summary>
        readonly Dictionary<string, Queue<string>> answers = new Dictionary<string, Queue<string>>();

        public FakeServer(string url)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            // The loop runs on the thread pool and is not awaited, so the constructor returns
            // while it serves.
            Task.Run(Serve);
        }

        public void On(string path, params string[] bodies)
        {
            // Registering a path again replaces its earlier queue.
            answers["/" + path] = new Queue<string>(bodies);
        }

        async Task Serve()
        {
            while (listener.IsListening) {
                HttpListenerContext context = await listener.GetContextAsync();
                // An unregistered path gets a fresh "[]" queue, so it always answers an empty
                // list.
                Queue<string> queue = answers.GetValueOrDefault(context.Request.Url.AbsolutePath) ?? new Queue<string>(new[] { "[]" });
                // With bodies A, B: the first request dequeues A, and every later one peeks B
                // without removing it.
                string body = queue.Count > 1 ? queue.Dequeue() : queue.Peek();
                // A null body becomes an empty 500 response.
                context.Response.StatusCode = body == null ? 500 : 200;
                context.Response.Close(Encoding.UTF8.GetBytes(body ?? ""), false);
            }
        }

        public void Dispose()
        {
            // Closing makes IsListening false, which ends the serve loop.
            listener.Close();
        }
    }
}

using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace ZenviLin.Tests
{
    // The Nearest tab: start, nearby stops, the location and the search.
    public class NearbyTests
    {
        [Fact]
        public void StartsOnThreeTabsWithTheMapOnTheDefaultLocation()
        {
            using (var phone = new Phone()) {
                // LastScreen keeps only what followed the last screen command, here the start
                // screen.
                string screen = Phone.LastScreen(phone.Run("screen"));
                Assert.Contains("MainActivity \"ZenviLin\"", screen);
                Assert.Contains("tabs [TabLayout] *Nearest | Saved | Plan trip", screen);
                Assert.Contains("camera 51.50500, -0.08650 zoom 16", screen);
            }
        }

        [Fact]
        public void ShowsNearbyStopsOnTheMapAndInTheList()
        {
            using (var phone = new Phone()) {
                // Splitting on "> screen" leaves the output before the first screen in screens[0],
                // so screens[1] to [4] follow the four screen commands in order.
                string[] screens = phone.Run("screen", "gps 51.5045 -0.0860", "screen", "camera 51.5045 -0.0860 12", "screen",
                    "camera 53.4809 -2.2367 16", "screen").Split("> screen");

                Assert.Contains("lblNearby [TextView] \"Nearby: The Shard\"", screens[1]);
                Assert.Contains("[0] (tubestop) | London Bridge Underground Station | London Underground station", screens[1]);
                Assert.Contains("(icon_bus_identifier) | G | London Bridge Station | Bus stop for services 21, 43, N381", screens[1]);
                Assert.Contains("(icon_bus_identifier) | J | Hay's Galleria | Bus stop for service N381", screens[1]);
                Assert.Contains("marker SHOWINFO_London Bridge Station | 21, 43, N381", screens[1]);
                Assert.Contains("marker SHOWINFO_London Bridge Rail Station | National Rail station", screens[1]);
                Assert.Contains("marker SHOWINFO_Bank DLR Station | Docklands Light Railway station", screens[1]);
                // No location fix yet, so no row can show a walk.
                Assert.DoesNotContain("(walking)", screens[1]);

                // Once the location is known, each row shows the walk to it.
                Assert.Contains("London Bridge Rail Station | National Rail station | (walking) | 1 min", screens[2]);

                // Zoomed out, bus stops leave the map.
                Assert.DoesNotContain("marker SHOWINFO_London Bridge Station", screens[3]);
                // Rail stations keep their markers when zoomed out; only the bus stops go.
                Assert.Contains("marker SHOWINFO_London Bridge Rail Station", screens[3]);

                // An address given in one line.
                Assert.Contains("lblNearby [TextView] \"Nearby: Piccadilly Gardens, Manchester M1 1RG\"", screens[4]);
            }
        }

        [Fact]
        public void AFixMovesTheMapOnceStartsTripsThereAndIsKeptForTheNextStart()
        {
            using (var phone = new Phone()) {
                // screens[1] and [2] follow the first and second fix; screens[3] follows opening
                // Plan trip.
                string[] screens = phone.Run("gps 51.5045 -0.0860", "screen", "gps 51.5130 -0.0890", "screen", "tab 2", "screen").Split("> screen");
                Assert.Contains("camera 51.50450, -0.08600 zoom 16", screens[1]);
                // The second fix leaves the camera where the first one put it.
                Assert.Contains("camera 51.50450, -0.08600 zoom 16", screens[2]);
                Assert.Contains("lblPlanTripStart [TextView] \"My location\"", screens[3]);

                // A new Run starts the device again on the same data folder, so this is a restart:
                // the camera opens on the last fix, not on the default location.
                string restarted = Phone.LastScreen(phone.Run("screen"));
                Assert.Contains("camera 51.51300, -0.08900 zoom 16", restarted);
            }
        }

        [Fact]
        public void SearchFindsPlacesAndStopsAndMovesTheMapToTheChosenPlace()
        {
            using (var phone = new Phone()) {
                // screens[1] to [4] follow typing "bo", typing "bor", choosing row 1 for "borough
                // market", and reopening the search with a fix.
                string[] screens = phone.Run("tap fab_nearby", "type action_search bo", "screen", "type action_search bor", "screen",
                    "type action_search borough market", "tap tblView 1", "wait 2", "screen",
                    "gps 51.5045 -0.0860", "tap fab_nearby", "screen").Split("> screen");

                // Fewer than 3 characters look nothing up.
                Assert.DoesNotContain("[0]", screens[1]);

                Assert.Contains("LOCAL PLACES", screens[2]);
                Assert.Contains("(ArrowIconGrey) | Borough Market, 8 Southwark Street, London SE1 1TL", screens[2]);
                Assert.Contains("STOPS AND STATIONS", screens[2]);
                Assert.Contains("(tubestop) | Borough Underground Station | London Underground station", screens[2]);

                // Choosing a place closes the search and shows the place as a marker with its info
                // window open.
                Assert.Contains("MainActivity", screens[3]);
                Assert.Contains("camera 51.50550, -0.09100 zoom 16", screens[3]);
                Assert.Contains("marker Borough Market, 8 Southwark Street, London SE1 1TL [info window]", screens[3]);

                // With a fix the search opens on "Use my current location", then the place just
                // chosen under recent searches.
                Assert.Contains("[0] (MapPinIconGrey) | Use my current location", screens[4]);
                Assert.Contains("[1] RECENT SEARCHES", screens[4]);
                Assert.Contains("[2] (ArrowIconGrey) | Borough Market, 8 Southwark Street, London SE1 1TL", screens[4]);
            }
        }

        // A server that answers an error with no body: the stop search finds nothing, the places stay.
        [Fact]
        public void SearchKeepsThePlacesWhenTheStopSearchAnswersAnErrorWithNoBody()
        {
            using (var phone = new Phone())
            using (var server = new HttpListener()) {
                // The device sends its requests to phone.Url, so every request reaches this
                // listener instead of a data server.
                server.Prefixes.Add(phone.Url);
                // It must be listening before Run starts the device and the search is typed.
                server.Start();
                Task.Run(() => {
                    while (server.IsListening) {
                        HttpListenerContext context = server.GetContext();
                        // A 500 status with text/html and no body gives the device no answer to
                        // read.
                        context.Response.StatusCode = 500;
                        context.Response.ContentType = "text/html";
                        context.Response.Close();
                    }
                });
                string screen = Phone.LastScreen(phone.Run("tap fab_nearby", "type action_search bor", "screen"));
                Assert.Contains("(ArrowIconGrey) | Borough Market, 8 Southwark Street, London SE1 1TL", screen);
                Assert.DoesNotContain("STOPS AND STATIONS", screen);
            }
        }

        // MainActivity.UpdateTable: within 500 m, the 3 nearest other stops and every bus stop;
        // zoomed out, the other stops within 3 km and no bus stop.
        [Fact]
        public void TheNearbyListKeepsTheNearestStopsByTheZoomRule()
        {
            using (var phone = new Phone()) {
                // screens[1] is the default location at zoom 16, [2] King William Street at 16,
                // [3] the same at 12, [4] back near London Bridge at 16, [5] King William Street
                // at 12 again.
                string[] screens = phone.Run("screen", "camera 51.5120 -0.0890 16", "screen", "camera 51.5120 -0.0890 12", "screen",
                    "camera 51.5050 -0.0865 16", "screen", "camera 51.5120 -0.0890 12", "screen").Split("> screen");

                // Only two stations within 500 m of London Bridge: Monument's (640 m) is left out.
                Assert.Equal(new[] { "London Bridge Underground Station", "London Bridge Rail Station", "G", "F", "J" }, Rows(screens[1]));

                // Six stations within 500 m of King William Street: the nearest three, and the bus stops.
                Assert.Equal(new[] { "London Cannon Street Rail Station", "Cannon Street Underground Station", "Bank Underground Station", "L", "K", "M", "N" }, Rows(screens[2]));

                string[] zoomedOut = Rows(screens[3]);
                Assert.Contains("Bank DLR Station", zoomedOut);
                Assert.Contains("Mansion House Underground Station", zoomedOut);
                Assert.Contains("Bethnal Green Underground Station", zoomedOut);
                Assert.DoesNotContain("G", zoomedOut);
                // Canada Water is 3.1 km away: still on the map, not in the list.
                Assert.DoesNotContain("Canada Water Underground Station", zoomedOut);
                Assert.Contains("marker SHOWINFO_Canada Water Underground Station", screens[3]);

                // Zooming in or out while moving away shows or hides the bus stops as well.
                Assert.Equal(new[] { "London Bridge Underground Station", "London Bridge Rail Station", "G", "F", "J" }, Rows(screens[4]));
                Assert.DoesNotContain("marker SHOWINFO_London Bridge Station", screens[5]);
            }
        }

        // The second field of each nearby row: the stop letter of a bus stop, else the name.
        static string[] Rows(string screen)
        {
            // Header rows such as "[1] RECENT SEARCHES" have no " | " and are skipped.
            return screen.Split('\n').Where(l => l.Trim().StartsWith("[") && l.Contains(" | "))
                .Select(l => l.Split(" | ")[1]).ToArray();
        }
    }
}

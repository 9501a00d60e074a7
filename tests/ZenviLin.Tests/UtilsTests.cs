/*
 * Unit tests for the Utils helpers: postcode matching, date and distance text, polyline decoding,
 * rounding up to time slots, substring search, contrast colour, transit icons and the region
 * check. Each test calls the helper directly with fixed inputs. GetDistanceText reads the shared
 * Global.DistanceUnit, so that test sets the unit and puts it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Xunit;

namespace ZenviLin.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void IsPostCode()
        {
            // Accepted forms include a postcode with no space and one in lower case.
            foreach (string code in new[] { "SE1 9SG", "EC3N 4AB", "M1 1RG", "W1A 1AA", "M601RG", "cr2 6xh", "GIR 0AA" }) {
                Assert.True(Utils.IsPostCode(code), code);
            }
            // Rejected: an outward part on its own, extra trailing characters, plain words and the
            // empty string.
            foreach (string code in new[] { "SE1", "Q1 1AA", "SE1 9SGX", "SE1 9CG", "London Bridge", "" }) {
                Assert.False(Utils.IsPostCode(code), code);
            }
        }

        [Fact]
        public void FormatDate_TodayTomorrowOrTheDate()
        {
            DateTime later = DateTime.Today.AddDays(5).AddHours(9.5);
            Assert.Equal("today - 00:05", Utils.FormatDate(DateTime.Today.AddMinutes(5)));
            // Five minutes before midnight still counts as today.
            Assert.Equal("today - 23:55", Utils.FormatDate(DateTime.Today.AddDays(1).AddMinutes(-5)));
            Assert.Equal("tomorrow - 09:30", Utils.FormatDate(DateTime.Today.AddDays(1).AddHours(9.5)));
            Assert.Equal(later.ToString("ddd d MMM") + " - 09:30", Utils.FormatDate(later));
            DateTime earlier = DateTime.Today.AddDays(-1).AddHours(9.5);
            // A past day gets the full date form, not a relative word.
            Assert.Equal(earlier.ToString("ddd d MMM") + " - 09:30", Utils.FormatDate(earlier));
        }

        [Fact]
        public void GetDistanceText_KmAndMiles()
        {
            // The unit is saved first and restored in finally, so other tests still see the
            // original value.
            string unit = Global.DistanceUnit;
            try {
                Global.DistanceUnit = "km";
                Assert.Equal("150m", Utils.GetDistanceText(150));
                // Values under a kilometre are rounded to whole metres, so 12.4 shows as 12m.
                Assert.Equal("12m", Utils.GetDistanceText(12.4));
                Assert.Equal("0.3 km", Utils.GetDistanceText(300));
                Assert.Equal("2.6 km", Utils.GetDistanceText(2600));
                Global.DistanceUnit = "miles";
                Assert.Equal("< 0.1 mile", Utils.GetDistanceText(161));
                Assert.Equal("0.3 miles", Utils.GetDistanceText(500));
                // 1609.344 m is exactly one mile, which is shown in the singular with no decimal.
                Assert.Equal("1 mile", Utils.GetDistanceText(1609.344));
                Assert.Equal("2 miles", Utils.GetDistanceText(3218.688));
            } finally {
                Global.DistanceUnit = unit;
            }
        }

        [Fact]
        public void DecodePolylinePoints()
        {
            // Latitude and longitude are rounded to five places before being compared to the
            // expected pairs.
            List<CLLocationCoordinate2D> points = Utils.DecodePolylinePoints("_p~iF~ps|U_ulLnnqC_mqNvxq`@");
            Assert.Equal(new[] { (38.5, -120.2), (40.7, -120.95), (43.252, -126.453) },
                points.Select(p => (Math.Round(p.Latitude, 5), Math.Round(p.Longitude, 5))));
            // Both empty and null input give null, not an empty list.
            Assert.Null(Utils.DecodePolylinePoints(""));
            Assert.Null(Utils.DecodePolylinePoints(null));
        }

        [Fact]
        public void SetToNextTimeInterval_RoundsUpToFiveMinutes()
        {
            DateTime day = new DateTime(2026, 3, 1);
            Assert.Equal(day.AddHours(10).AddMinutes(5), Utils.SetToNextTimeInterval(day.AddHours(10).AddMinutes(1)));
            // A time already on a five-minute mark is kept as it is.
            Assert.Equal(day.AddHours(10).AddMinutes(5), Utils.SetToNextTimeInterval(day.AddHours(10).AddMinutes(5)));
            // Rounding up from 23:59:30 moves over to midnight of the next day.
            Assert.Equal(day.AddDays(1), Utils.SetToNextTimeInterval(day.AddHours(23).AddMinutes(59).AddSeconds(30)));
        }

        [Fact]
        public void FindIndexes_EveryStart()
        {
            // Matches may overlap: "ana" starts at 1 and again at 3 in "banana".
            Assert.Equal(new[] { 1, 3 }, Utils.FindIndexes("banana", "ana"));
            Assert.Equal(new[] { 0 }, Utils.FindIndexes("Bank", "Bank"));
            // Matching is case-sensitive, and a needle longer than the text gives no matches.
            Assert.Empty(Utils.FindIndexes("Bank", "bank"));
            Assert.Empty(Utils.FindIndexes("Bank", "Bank Station"));
        }

        [Fact]
        public void ContrastColor_BlackOnBrightWhiteOnDark()
        {
            int black = new Color(0, 0, 0), white = new Color(255, 255, 255);
            // White and bright yellow get black text, while black and dark blue get white.
            Assert.Equal(black, (int)Utils.ContrastColor(new Color(255, 255, 255)));
            Assert.Equal(black, (int)Utils.ContrastColor(new Color(255, 211, 0)));
            Assert.Equal(white, (int)Utils.ContrastColor(new Color(0, 0, 0)));
            Assert.Equal(white, (int)Utils.ContrastColor(new Color(0, 25, 168)));
        }

        [Fact]
        public void TransitModeIcon_ByModeAndLine()
        {
            Assert.Equal(Resource.Drawable.bus, Utils.TransitModeIcon("bus", "21"));
            Assert.Equal(Resource.Drawable.londonbus, Utils.TransitModeIcon("londonbus", null));
            Assert.Equal(Resource.Drawable.train, Utils.TransitModeIcon("heavy_rail", null));
            Assert.Equal(Resource.Drawable.UndergroundStopIcon, Utils.TransitModeIcon("subway", null));
            Assert.Equal(Resource.Drawable.tubestop, Utils.TransitModeIcon("londonunderground", null));
            // For London Underground, a line name picks a line-specific icon, and a null line
            // falls back to the generic tube-stop icon.
            Assert.Equal(Resource.Drawable.northern, Utils.TransitModeIcon("londonunderground", "Northern"));
            Assert.Equal(Resource.Drawable.dlr_line, Utils.TransitModeIcon("londonunderground", "DLR"));
            Assert.Equal(Resource.Drawable.dlr, Utils.TransitModeIcon("dlr", "DLR"));
            Assert.Equal(Resource.Drawable.manchestermetro, Utils.TransitModeIcon("manchestermetro", "Bury"));
            // An unknown mode such as "walk" falls back to the tram icon.
            Assert.Equal(Resource.Drawable.tram, Utils.TransitModeIcon("walk", null));
        }

        [Fact]
        public void TransitModeIcon_ByStationId()
        {
            // Each station ID should give both an icon and a label; the pair is compared as a
            // whole.
            var expected = new Dictionary<string, KeyValuePair<int, string>> {
                { "490000139F", new KeyValuePair<int, string>(Resource.Drawable.londonbus, "Bus stop") },
                { "1800SB12345", new KeyValuePair<int, string>(Resource.Drawable.bus, "Bus stop") },
                { "910GLNDNBDG", new KeyValuePair<int, string>(Resource.Drawable.train, "National Rail station") },
                { "9300LBG", new KeyValuePair<int, string>(Resource.Drawable.ferry, "Ferry terminal") },
                { "9400ZZLULNB", new KeyValuePair<int, string>(Resource.Drawable.tubestop, "London Underground station") },
                { "9400ZZDLBNK", new KeyValuePair<int, string>(Resource.Drawable.dlr, "DLR station") },
                { "9400ZZMAPGD", new KeyValuePair<int, string>(Resource.Drawable.manchestermetro, "Manchester Metro station") },
                { "9400ZZXX1", new KeyValuePair<int, string>(Resource.Drawable.tram, "Tram stop") },
            };
            foreach (var e in expected) {
                Assert.Equal(e.Value, Utils.TransitModeIcon(e.Key));
            }
        }

        [Fact]
        public void IsWithinRegion_TheUK()
        {
            // Points in London and Manchester are inside. Paris, New York, one point far to the
            // north-west and one in the Channel are outside.
            Assert.True(Utils.IsWithinRegion(new CLLocationCoordinate2D(51.5050, -0.0865)));
            Assert.True(Utils.IsWithinRegion(new CLLocationCoordinate2D(53.4808, -2.2426)));
            Assert.False(Utils.IsWithinRegion(new CLLocationCoordinate2D(48.8566, 2.3522)));
            Assert.False(Utils.IsWithinRegion(new CLLocationCoordinate2D(62.0, -6.8)));
            Assert.False(Utils.IsWithinRegion(new CLLocationCoordinate2D(40.7128, -74.0060)));
            Assert.False(Utils.IsWithinRegion(new CLLocationCoordinate2D(49.8, -0.1)));
        }
    }
}

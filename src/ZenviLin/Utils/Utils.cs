/*
 * Static helpers for an Android transit app. They cover distances and region checks on
 * coordinates, postcode checks, date and distance text, polyline decoding, drawing a view to a
 * bitmap, rounding times, substring search, text contrast, transit icon choice, and timers.
 * Several helpers read shared state in Global: the region boundaries, the distance unit and the
 * current location. ShowDistanceIcon builds on DistanceFrom, so both give distances in metres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;

namespace ZenviLin
{
	public static class Utils
	{
		/// <summary>
		/// Android's DistanceBetween writes the distance in metres into the first slot of the
		/// one-element array; the method returns 0 if nothing was written there.
		/// </summary>
		public static float DistanceFrom (CLLocationCoordinate2D from, CLLocationCoordinate2D to)
		{
			float result = 0;
			float[] results = new float[1];
			Android.Locations.Location.DistanceBetween (from.Latitude, from.Longitude, to.Latitude, to.Longitude, results);
			if (results.Length > 0) {
				result = results [0];
			}
			return result;
		}

		public static bool IsWithinRegion (CLLocationCoordinate2D pointToCheck)
		{
			// Strict bounding box: latitude must lie between the south-east (lower) and north-west
			// (upper) corners, and longitude between north-west (west) and south-east (east). A
			// point exactly on an edge returns false.
			if (pointToCheck.Latitude < Global.NwBoundary.Latitude && pointToCheck.Latitude > Global.SeBoundary.Latitude && pointToCheck.Longitude > Global.NwBoundary.Longitude && pointToCheck.Longitude < Global.SeBoundary.Longitude) {
				return true;
			}
			return false;
		}

		public static bool IsPostCode (string postcode)
		{
			// Seven anchored patterns, one per outward-code shape plus the special GIR 0AA code.
			// Case is handled by explicit letter ranges, and any number of spaces is allowed
			// before the inward part. For example, "SW1A 1AA" matches the
			// letter-letter-digit-letter pattern. A null argument makes Regex.IsMatch throw.
			return Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][0-9][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][0-9][A-HJKS-UWa-hjks-uw][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[A-PR-UWYZa-pr-uwyz][A-HK-Ya-hk-y][0-9][A-Za-z][ ]*[0-9][ABD-HJLNP-UW-Zabd-hjlnp-uw-z]{2}$)") || Regex.IsMatch (postcode, @"(^[Gg][Ii][Rr][ ]*0[Aa][Aa]$)");
		}

		public static string FormatDate (DateTime dt)
		{
			var formattedDate = dt.ToString ("ddd d MMM - HH:mm");
			// Anything from the start of today up to the end of tomorrow is first labelled
			// tomorrow. Earlier or later dates keep the long "ddd d MMM" form.
			if (dt >= DateTime.Today && dt < DateTime.Today.AddDays (2)) {
				formattedDate = "tomorrow - " + dt.ToString ("HH:mm");
			}
			// Runs after the tomorrow check so it overwrites that label for today's times. For
			// example, 09:30 today becomes "today - 09:30".
			if (dt >= DateTime.Today && dt < DateTime.Today.AddDays (1)) {
				formattedDate = "today - " + dt.ToString ("HH:mm");

			}
			return formattedDate;
		}

		/// <summary>
		/// Distance is in metres. In km mode, 1234 gives "1.2 km" and 120 gives "120m". In miles
		/// mode, 3000 gives "1.9 miles" and 1609.344 rounds to "1", which gives "1 mile". Anything
		/// at or under 161 m gives "&lt; 0.1 mile". Any other unit setting returns an empty string.
		/// </summary>
		public static string GetDistanceText (double distance)
		{
			var distanceText = string.Empty;
			if (Global.DistanceUnit == "km") {
				if (distance > 150) {
					distanceText = Math.Round (distance / 1000, 1).ToString () + " km";
				} else {
					distanceText = Math.Round (distance).ToString () + "m";
				}
			} else if (Global.DistanceUnit == "miles") {
				if (distance > 161) {
					var rndMile = Math.Round (distance / 1609.344, 1).ToString ();
					if (rndMile == "1") {
						distanceText = "1 mile";

					} else {
						distanceText = Math.Round (distance / 1609.344, 1).ToString () + " miles";
					}
				} else {
					distanceText = "< 0.1 mile";
				}
			}
			return distanceText;
		}

		/// <summary>
		/// For example, 16 dp at a density of 2.0 gives 32 px.
		/// </summary>
		public static int PixelsFromDP (int dp, Android.App.Activity activity)
		{
			// Get the screen's density scale
			float scale = activity.Resources.DisplayMetrics.Density;
			// Calculate the actual pixels for the view based on the screen's scale
			return (int)Math.Round (dp * scale);
		}

		/// <summary>
		/// Decodes the encoded polyline format: each value is a zigzag-encoded delta from the
		/// previous point, stored as 5-bit chunks in printable characters. Null or empty input
		/// returns null rather than an empty list. Any exception is swallowed and the points
		/// decoded so far are returned.
		/// </summary>
		public static List<CLLocationCoordinate2D> DecodePolylinePoints (string encodedPoints)
		{
			if (encodedPoints == null || encodedPoints == string.Empty)
				return null;
			var poly = new List<CLLocationCoordinate2D> ();

			char[] polylinechars = encodedPoints.ToCharArray ();
			int index = 0;

			int currentLat = 0;
			int currentLng = 0;
			int next5bits;

			try {
				while (index < polylinechars.Length) {
					// calculate next latitude
					int sum = 0;
					int shifter = 0;
					do {
						// Subtracting 63 leaves a 6-bit value: the low 5 bits carry data, and bit
						// 32 means another chunk follows. Chunks are low-order first, so each one
						// is shifted 5 bits further.
						next5bits = polylinechars [index++] - 63;
						sum |= (next5bits & 31) << shifter;
						shifter += 5;
					} while (next5bits >= 32 && index < polylinechars.Length);

					// If the input ends right after a latitude, that latitude is dropped because
					// it has no longitude to pair with.
					if (index >= polylinechars.Length)
						break;

					// Zigzag decode: an odd sum is negative. For example, 'A' (65) gives 2, which
					// becomes +1, while '@' (64) gives 1, which becomes ~0, that is -1.
					currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

					//calculate next longitude
					sum = 0;
					shifter = 0;
					do {
						next5bits = polylinechars [index++] - 63;
						sum |= (next5bits & 31) << shifter;
						shifter += 5;
					} while (next5bits >= 32 && index < polylinechars.Length);

					// Unlike the latitude check, this stops only if the input ended in the middle
					// of a chunk, so a complete final longitude is still used.
					if (index >= polylinechars.Length && next5bits >= 32)
						break;

					currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);
					CLLocationCoordinate2D p = new CLLocationCoordinate2D ();
					// The running totals are in units of 1e-5 degrees, so an accumulated 3850000
					// becomes 38.5.
					p.Latitude = Convert.ToDouble (currentLat) / 100000.0;
					p.Longitude = Convert.ToDouble (currentLng) / 100000.0;
					poly.Add (p);
				}
			} catch (Exception) {
			}
			return poly;
		}

		public static Android.Graphics.Bitmap BitmapFromView (Android.Views.View v, int width, int height)
		{
			// The view must be measured, then laid out at the full size, before Draw. The caller
			// owns the returned ARGB_8888 bitmap.
			v.Measure (width, height);
			Android.Graphics.Bitmap b = Android.Graphics.Bitmap.CreateBitmap (width, height, Android.Graphics.Bitmap.Config.Argb8888);
			Android.Graphics.Canvas c = new Android.Graphics.Canvas (b);
			v.Layout (0, 0, width, height);
			v.Draw (c);
			return b;
		}

		public static DateTime SetToNextTimeInterval (DateTime dt)
		{
			TimeSpan interval = TimeSpan.FromMinutes (5);
			// Rounds up to the next 5-minute boundary by adding one tick less than the interval
			// before integer division. For example, 10:02 becomes 10:05, and exactly 10:05:00
			// stays. The result's DateTimeKind is Unspecified.
			return new DateTime ((dt.Ticks + interval.Ticks - 1) / interval.Ticks * interval.Ticks);
		}

		public static IEnumerable<int> FindIndexes (string text, string query)
		{
			// Returns every start index, overlaps included: "aaa" with "aa" gives 0 and 1. A query
			// longer than the text gives no indexes. An empty query matches at every position from
			// 0 to text.Length. The sequence is lazy, so it is evaluated on enumeration.
			return System.Linq.Enumerable.Range (0, Math.Max (0, text.Length - query.Length + 1))
				.Where (i => query.Equals (text.Substring (i, query.Length)));
		}

		public static Android.Graphics.Color ContrastColor (Android.Graphics.Color color)
		{
			var d = 0;
			// Counting the perceptive luminance - human eye favors green color... 
			double a = 1 - (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;

			if (a < 0.4)
				d = 0; // bright colors - black font
			else
				d = 255;
			return new Android.Graphics.Color (d, d, d);			
		}

		/// <summary>
		/// Exact, case-sensitive mode matching. Unknown modes fall back to the tram icon. For
		/// London Underground, the line name then selects a line-specific icon by case-insensitive
		/// prefix. An unmatched line keeps the generic tube icon.
		/// </summary>
		public static int TransitModeIcon (string mode, string line_name)
		{
			int modeIconId = Resource.Drawable.tram;
			if (mode == "bus") {
				modeIconId = Resource.Drawable.bus;
			} else if (mode == "londonbus") {
				modeIconId = Resource.Drawable.londonbus;
			} else if (mode == "rail" || mode == "heavy_rail") {
				modeIconId = Resource.Drawable.train;
			} else if (mode == "tram") {
				modeIconId = Resource.Drawable.tram;
			} else if (mode == "metro" || mode == "subway") {
				modeIconId = Resource.Drawable.UndergroundStopIcon;

			} else if (mode == "tramlink") {
				modeIconId = Resource.Drawable.tramlink;

			} else if (mode == "dlr") {
				modeIconId = Resource.Drawable.dlr;

			} else if (mode == "londonunderground") {
				modeIconId = Resource.Drawable.tubestop;

			} else if (mode == "edinburghtram") {
				modeIconId = Resource.Drawable.edinburghtram;

			} else if (mode == "manchestermetro") {
				modeIconId = Resource.Drawable.manchestermetro;

			} else if (mode == "midlandmetro") {
				modeIconId = Resource.Drawable.midlandmetro;

			} else if (mode == "nottinghamtram") {
				modeIconId = Resource.Drawable.nottinghamtram;

			} else if (mode == "sheffieldtram") {
				modeIconId = Resource.Drawable.tram;

			} else if (mode == "sptsubway") {
				modeIconId = Resource.Drawable.sptsubway;

			} else if (mode == "tramlink") {
				modeIconId = Resource.Drawable.tramlink;

			} else if (mode == "tynewearmetro") {
				modeIconId = Resource.Drawable.tynewearmetro;
			}
			if (mode == "londonunderground" && line_name != null) {
				if (line_name.ToLower ().StartsWith ("bakerloo")) {
					modeIconId = Resource.Drawable.bakerloo;
				} else if (line_name.ToLower ().StartsWith ("central")) {
					modeIconId = Resource.Drawable.central;
				} else if (line_name.ToLower ().StartsWith ("circle")) {
					modeIconId = Resource.Drawable.circle;
				} else if (line_name.ToLower ().StartsWith ("district")) {
					modeIconId = Resource.Drawable.district;
				} else if (line_name.ToLower ().StartsWith ("hammersmith")) {
					modeIconId = Resource.Drawable.hammersmith;
				} else if (line_name.ToLower ().StartsWith ("jubilee")) {
					modeIconId = Resource.Drawable.jubilee;
				} else if (line_name.ToLower ().StartsWith ("metropolitan")) {
					modeIconId = Resource.Drawable.metropolitan;
				} else if (line_name.ToLower ().StartsWith ("northern")) {
					modeIconId = Resource.Drawable.northern;
				} else if (line_name.ToLower ().StartsWith ("piccadilly")) {
					modeIconId = Resource.Drawable.piccadilly;
				} else if (line_name.ToLower ().StartsWith ("victoria")) {
					modeIconId = Resource.Drawable.victoria;
				} else if (line_name.ToLower ().StartsWith ("waterloo")) {
					modeIconId = Resource.Drawable.waterloo;
				} else if (line_name.ToLower ().StartsWith ("dlr")) {
					modeIconId = Resource.Drawable.dlr_line;
				}
			}
			return modeIconId;
		}

		public static KeyValuePair<int,string> TransitModeIcon (
			string station_id)
		{
			// Bus is the default. The first chain picks a broad prefix, then the independent
			// checks below override it for more specific 9400ZZ prefixes. For example,
			// "9400ZZLU..." is first set to Tram stop and then replaced by London Underground
			// station, so this order must be kept. A null id throws.
			KeyValuePair<int,string> keyValuePair = new KeyValuePair<int,string> (Resource.Drawable.bus, "Bus stop");
			if (station_id.StartsWith ("4900")) {// londonbus
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.londonbus, 
					"Bus stop"
				);
			} else if (station_id.StartsWith ("910"))  {// rail
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.train, 
					"National Rail station"
				);
			} else if (station_id.StartsWith ("930"))  {// ferry terminal
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.ferry, 
					"Ferry terminal"
				);
			} else if (station_id.StartsWith ("940")) {// tram
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.tram, 
					"Tram stop"
				);
			}
			if (station_id.StartsWith ("9400ZZLU"))  {// tube
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.tubestop, 
					"London Underground station"
				);
			}
			if (station_id.StartsWith ("9400ZZDL"))  {// dlr
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.dlr, 
					"DLR station"
				);
			}
			if (station_id.StartsWith ("9400ZZBV")) { // blackpool tram
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.blackpooltram, 
					"Blackpool tram stop"
				);
			}
			if (station_id.StartsWith ("9400ZZCR")) { // tramlink
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.tramlink, 
					"London Tramlink station"
				);
			}
			if (station_id.StartsWith ("9400ZZED"))  {// edinburgh tram
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.edinburghtram, 
					"Edinburgh Trams stop"
				);
			}
			if (station_id.StartsWith ("9400ZZGL"))  {// spt subway
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.sptsubway, 
					"SPT Subway station"
				);
			}
			if (station_id.StartsWith ("9400ZZMA"))  {// manchester metro
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.manchestermetro, 
					"Manchester Metro station"
				);
			}
			if (station_id.StartsWith ("9400ZZNO"))  {// nottingham tram 
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.nottinghamtram, 
					"Nottingham tram stop"
				);
			}
			if (station_id.StartsWith ("9400ZZSY")) { // sheffield tram
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.tram, 
					"Sheffield Supertram stop"
				);
			}
			if (station_id.StartsWith ("9400ZZTW"))  {// tyne wear metro
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.tynewearmetro,
					"Tyne & Wear tram stop"
				);
			}
			if (station_id.StartsWith ("9400ZZWM"))  { // midland metro
				keyValuePair = new KeyValuePair<int,string> (
					Resource.Drawable.midlandmetro,
					"Midland Metro tram stop"
				);
			}
			return keyValuePair;
		}

		public static void ShowDistanceIcon (
			CLLocationCoordinate2D location,
			Android.Widget.LinearLayout container,
			Android.Widget.ImageView icon,
			Android.Widget.TextView label
		)
		{
			// Does nothing when there is no current location, so the container keeps its previous
			// visibility.
			if (Global.CurrentLocation != null) {
				double distance = Utils.DistanceFrom (location, Global.CurrentLocation);
				var distanceText = string.Empty;
				// Dividing by 70 gives walking minutes. Under 11 minutes (below 770 m) the walking
				// icon is shown; for example, 350 m gives "5 min", and anything up to 70 m shows
				// "1 min".
				double distanceInMins = distance / 70; // walking pace in metres per minute
				if (distanceInMins < 11) {
					if (distanceInMins <= 1) {
						distanceText = "1 min";
					} else {
						distanceText = Math.Round (distanceInMins).ToString () + " min";
					}
					icon.SetImageResource (Resource.Drawable.walking);
				} else if (distance > 150) {
					// Whole kilometres, so 2600 m shows "3 km". The icon is left unchanged in this
					// case.
					distanceText = Math.Round (distance / 1000, 0).ToString () + " km";
				} else {
					distanceText = Math.Round (distance, 0).ToString () + "m";
				}
				label.Text = distanceText;
				container.Visibility = Android.Views.ViewStates.Visible;
			}
		}

		public static class EasyTimer
		{
			/// <summary>
			/// Sets the interval.
			/// </summary>
			/// <returns>The interval.</returns>
			/// <param name="method">Method.</param>
			/// <param name="delayInMilliseconds">Delay in milliseconds.</param>
			public static IDisposable SetInterval (Action method, int delayInMilliseconds)
			{
				// System.Timers.Timer raises Elapsed on a thread-pool thread, so the callback must
				// marshal any UI work itself. Disposing the returned timer stops further calls.
				System.Timers.Timer timer = new System.Timers.Timer (delayInMilliseconds);
				timer.Elapsed += (source, e) => {
					method.Invoke ();
				};
				timer.Enabled = true;
				timer.Start ();
				return timer;
			}

			/// <summary>
			/// Sets the timeout.
			/// </summary>
			/// <returns>The timeout.</returns>
			/// <param name="method">Method.</param>
			/// <param name="delayInMilliseconds">Delay in milliseconds.</param>
			public static IDisposable SetTimeout (Action method, int delayInMilliseconds)
			{
				System.Timers.Timer timer = new System.Timers.Timer (delayInMilliseconds);
				timer.Elapsed += (source, e) => {
					method.Invoke ();
				};
				// With AutoReset off, the callback fires once. SetInterval keeps the default
				// AutoReset of true and repeats until the timer is disposed.
				timer.AutoReset = false;
				timer.Enabled = true;
				timer.Start ();
				return timer;
			}
		}
	}
}

// Stands in for Android's Geocoder and Address: look-ups over a small gazetteer that ships
// inside this assembly (gazetteer.json) instead of Google's geocoding service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        internal string[] Lines;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int MaxAddressLineIndex => Lines.Length - 1;

        public string GetAddressLine(int index)
        {
            // An index past the last line throws IndexOutOfRangeException here, where Android's
            // Address returns null for it.
            return Lines[index];
        }
    }

    public class Geocoder : Java.Lang.Object
    {
        // Reverse geocoding finds nothing farther than this, in metres.
        const float ReverseRange = 2000;

        static readonly Lazy<List<Address>> gazetteer = new Lazy<List<Address>>(Load);

        public Geocoder(Context context)
        {
        }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            float[] d = new float[1];
            return gazetteer.Value
                .Select(a => { Location.DistanceBetween(latitude, longitude, a.Latitude, a.Longitude, d); return (a, d[0]); })
                .Where(x => x.Item2 <= ReverseRange)
                .OrderBy(x => x.Item2)
                .Take(maxResults)
                .Select(x => x.a)
                .ToList();
        }

        public IList<Address> GetFromLocationName(string locationName, int maxResults, double lowerLeftLatitude, double lowerLeftLongitude, double upperRightLatitude, double upperRightLongitude)
        {
            string[] words = Words(Regex.Replace(locationName, @",\s*UK\s*$", "", RegexOptions.IgnoreCase));
            if (words.Length == 0) {
                return new List<Address>();
            }
            return gazetteer.Value
                .Where(a => a.Latitude >= lowerLeftLatitude && a.Latitude <= upperRightLatitude
                    && a.Longitude >= lowerLeftLongitude && a.Longitude <= upperRightLongitude)
                .Where(a => {
                    string[] placeWords = Words(string.Join(" ", a.Lines));
                    // A place matches only when every query word begins some word of its lines, so
                    // "high st" finds "High Street".
                    return words.All(w => placeWords.Any(p => p.StartsWith(w)));
                })
                .Take(maxResults)
                .ToList();
        }

        // The lower-case words, short ones ("of") included.
        static string[] Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}']+").Where(w => w.Length > 0).ToArray();
        }

        static List<Address> Load()
        {
            using var stream = typeof(Geocoder).Assembly.GetManifestResourceStream("Android.Locations.gazetteer.json");
            using JsonDocument doc = JsonDocument.Parse(stream);
            return doc.RootElement.GetProperty("places").EnumerateArray().Select(p => new Address {
                Lines = p.GetProperty("lines").EnumerateArray().Select(l => l.GetString()).ToArray(),
                Latitude = p.GetProperty("lat").GetDouble(),
                Longitude = p.GetProperty("lng").GetDouble()
            }).ToList();
        }
    }
}

// Stands in for Google Analytics (Android.Gms.Analytics): hits are kept in memory, never sent.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics instance = new GoogleAnalytics();
        static readonly List<string> hits = new List<string>();

        public static GoogleAnalytics GetInstance(Context context)
        {
            return instance;
        }

        public Tracker NewTracker(string trackingId)
        {
            return new Tracker();
        }

        internal static void AddHit(string hit)
        {
            lock (hits) {
                hits.Add(hit);
            }
        }

        internal static List<string> TakeHits()
        {
            lock (hits) {
                var taken = new List<string>(hits);
                hits.Clear();
                return taken;
            }
        }
    }

    public class Tracker : Java.Lang.Object
    {
        string screenName;

        internal Tracker()
        {
        }

        public void SetScreenName(string screenName)
        {
            this.screenName = screenName;
        }

        public void Send(IDictionary<string, string> hit)
        {
            // Only the hit type and the screen name are kept. Other hit fields and the tracking id
            // are dropped, and nothing is sent.
            GoogleAnalytics.AddHit(hit["&t"] + ": " + screenName);
        }
    }

    public class HitBuilders : Java.Lang.Object
    {
        public class ScreenViewBuilder : Java.Lang.Object
        {
            public IDictionary<string, string> Build()
            {
                return new Dictionary<string, string> { { "&t", "screenview" } };
            }
        }
    }
}

/*
 * A base for the app's activities. It reports screen views through one Analytics tracker shared by
 * all of them. While an activity is in the foreground, it receives GPS updates. Each new fix is
 * stored in Global.CurrentLocation and in UserSettings, and then announced by a broadcast.
 */
using Android.Content;
using Android.Gms.Analytics;
using Android.Locations;
using Android.OS;
using Android.Support.V7.App;
using Newtonsoft.Json;

namespace ZenviLin
{
    public class BaseActivity : AppCompatActivity, ILocationListener
    {
        /// <summary>
        /// The tracker is static, so every activity shares the one created by the first TrackView
        /// call.
        /// </summary>
        static Tracker tracker;
        LocationManager locationManager;

        public void TrackView (string name)
        {
            if (tracker == null) {
                tracker = GoogleAnalytics.GetInstance (this).NewTracker ("UA-00000000-1");
            }
            tracker.SetScreenName (name);
            tracker.Send (new HitBuilders.ScreenViewBuilder ().Build ());
        }

        protected override void OnResume ()
        {
            base.OnResume ();
            locationManager = (LocationManager) GetSystemService (LocationService);
            // Updates come at most every 10000 ms, and only after a move of at least 10 metres.
            locationManager.RequestLocationUpdates (LocationManager.GpsProvider, 10000, 10, this);
        }

        protected override void OnPause ()
        {
            base.OnPause ();
            // Updates are removed on pause, paired with the request in OnResume, so only the
            // foreground activity listens.
            locationManager.RemoveUpdates (this);
        }

        public void OnLocationChanged (Location location)
        {
            Global.CurrentLocation = new CLLocationCoordinate2D (location.Latitude, location.Longitude);
            UserSettings.Set.String ("last_known_location", JsonConvert.SerializeObject (Global.CurrentLocation));
            // The broadcast goes out after both stores, so receivers already see the new location.
            SendBroadcast (new Intent (MainActivity.LocationBroadcastReceiver.GPS_UPDATED));
        }

        public void OnProviderDisabled (string provider)
        {
        }

        public void OnProviderEnabled (string provider)
        {
        }

        public void OnStatusChanged (string provider, Availability status, Bundle extras)
        {
        }
    }
}

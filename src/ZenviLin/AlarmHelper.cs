/*
 * Keeps location alarms as a JSON list under "alarms" and registers each one with the Android
 * LocationManager as a proximity alert. Each alert fires a PendingIntent at AlarmReceiver, which
 * posts a notification when the device enters the area. The PendingIntent's request code is
 * derived from the alarm id. Rebuilding it from the same id and name therefore matches the
 * registered one, so it can be removed.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Newtonsoft.Json;

namespace ZenviLin
{
    public class Alarm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class AlarmHelper
    {
        public static List<Alarm> GetAll ()
        {
            if (!UserSettings.Exists ("alarms")) {
                return new List<Alarm> ();
            }
            return JsonConvert.DeserializeObject<List<Alarm>> (UserSettings.Get.String ("alarms"));
        }

        public static bool Exists (string id)
        {
            return GetAll ().Exists (a => a.Id == id);
        }

        public static void ActivateProximityAlarm (string id, string name, string type, CLLocationCoordinate2D coord, View view)
        {
            List<Alarm> alarms = GetAll ();
            // Any existing alarm with this id is dropped first, so activating again replaces the
            // alarm rather than adding a second one.
            alarms.RemoveAll (a => a.Id == id);
            alarms.Add (new Alarm { Id = id, Name = name, Type = type, Latitude = coord.Latitude, Longitude = coord.Longitude });
            UserSettings.Set.String ("alarms", JsonConvert.SerializeObject (alarms));

            // Radius is 200 metres. An expiration of -1 means the alert never expires.
            Manager ().AddProximityAlert (coord.Latitude, coord.Longitude, 200, -1, AlarmIntent (id, name));

            Snackbar.Make (view, "Alarm set: we'll tell you when you are near " + name, Snackbar.LengthLong).Show ();
        }

        public static void Deactivate (string id, View view)
        {
            List<Alarm> alarms = GetAll ();
            // FindAll returns a separate list, so removing from alarms inside the loop does not
            // disturb the iteration.
            foreach (Alarm alarm in alarms.FindAll (a => a.Id == id)) {
                Manager ().RemoveProximityAlert (AlarmIntent (alarm.Id, alarm.Name));
                alarms.Remove (alarm);
            }
            UserSettings.Set.String ("alarms", JsonConvert.SerializeObject (alarms));

            Snackbar.Make (view, "Alarm removed", Snackbar.LengthLong).Show ();
        }

        /// <summary>
        /// Hashes the id as code*31 + char. For example, "ab" gives 0*31+97 = 97, then 97*31+98 =
        /// 3105. The int arithmetic wraps on overflow, in C#'s default unchecked context. The same
        /// id always gives the same code.
        /// </summary>
        internal static int RequestCode (string id)
        {
            int code = 0;
            foreach (char c in id) {
                code = code * 31 + c;
            }
            return code;
        }

        static LocationManager Manager ()
        {
            return (LocationManager) Application.Context.GetSystemService (Context.LocationService);
        }

        static PendingIntent AlarmIntent (string id, string name)
        {
            Intent intent = new Intent (Application.Context, typeof(AlarmReceiver));
            intent.PutExtra ("id", id);
            intent.PutExtra ("name", name);
            // UpdateCurrent keeps a matching existing PendingIntent and replaces its extras with
            // these.
            return PendingIntent.GetBroadcast (Application.Context, RequestCode (id), intent, PendingIntentFlags.UpdateCurrent);
        }
    }

    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive (Context context, Intent intent)
        {
            // The extra is true on entering the area and false on leaving it, so only arrivals
            // notify.
            if (intent.GetBooleanExtra (LocationManager.KeyProximityEntering, false)) {
                Notification notification = new NotificationCompat.Builder (context)
                    .SetSmallIcon (Resource.Drawable.favorites_alert)
                    .SetContentTitle ("Stop alarm")
                    .SetContentText ("You are nearly at " + intent.GetStringExtra ("name"))
                    .Build ();

                NotificationManager manager = (NotificationManager) context.GetSystemService (Context.NotificationService);
                // The notification id comes from the alarm id. A repeat alert for the same alarm
                // replaces the earlier notification instead of stacking.
                manager.Notify (AlarmHelper.RequestCode (intent.GetStringExtra ("id")), notification);
            }
        }
    }
}

/*
 * Keeps favourite stops as a JSON dictionary keyed by stop Id under "fav:stops". Every call reads
 * the whole dictionary from UserSettings, and Save writes it back.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.Design.Widget;
using Android.Views;
using Newtonsoft.Json;

namespace ZenviLin
{
    public static class FavouritesHelper
    {
        public static class Stop
        {
            public static Dictionary<string, TransitStop> AllStops ()
            {
                if (!UserSettings.Exists ("fav:stops")) {
                    return new Dictionary<string, TransitStop> ();
                }
                return JsonConvert.DeserializeObject<Dictionary<string, TransitStop>> (UserSettings.Get.String ("fav:stops"));
            }

            public static bool Exists (string id)
            {
                return AllStops ().ContainsKey (id);
            }

            /// <summary>
            /// Toggles the stop: an Id that is already stored is removed, and any other stop is
            /// added. The snackbar text follows whichever happened.
            /// </summary>
            public static void Save (Activity activity, TransitStop stop, View view)
            {
                Dictionary<string, TransitStop> stops = AllStops ();
                string message = stop.Name + " has been added to the Saved screen";
                if (stops.ContainsKey (stop.Id)) {
                    stops.Remove (stop.Id);
                    message = stop.Name + " has been removed from the Saved screen";
                } else {
                    stops.Add (stop.Id, stop);
                }
                UserSettings.Set.String ("fav:stops", JsonConvert.SerializeObject (stops));

                Snackbar.Make (view, message, Snackbar.LengthLong).Show ();
                // Makes the activity build its options menu again after the change.
                activity.InvalidateOptionsMenu ();
            }
        }
    }
}

/*
 * Shows the legs of one journey, received as JSON in the "journey" extra, as a list of rows built
 * by LegAdapter. The save action adds the journey to the JSON list stored under "fav:journeys".
 * Each row shows a leg's mode icon, its line and destination, and its start and finish stops with
 * HH:mm times.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ZenviLin
{
    [Activity (Label = "Trip itinerary")]
    public class TripItineraryActivity : BaseActivity
    {
        Journey journey;
        CoordinatorLayout vwContainer;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            TrackView ("Trip itinerary");
            SetContentView (Resource.Layout.TripItinerary);

            Toolbar toolbar = FindViewById<Toolbar> (Resource.Id.toolbar);
            SetSupportActionBar (toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SupportActionBar.SetHomeButtonEnabled (true);

            // The whole journey is passed as a JSON string, so it is rebuilt here. The same object
            // is later saved as it stands.
            journey = JsonConvert.DeserializeObject<Journey> (Intent.GetStringExtra ("journey"));

            vwContainer = FindViewById<CoordinatorLayout> (Resource.Id.vwContainer);
            ListView tblLegs = FindViewById<ListView> (Resource.Id.tblLegs);
            // The adapter reads journey.Legs directly; it keeps no copy.
            tblLegs.Adapter = new LegAdapter (this, journey.Legs);
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            MenuInflater.Inflate (Resource.Menu.TripItinerary, menu);
            return true;
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            switch (item.ItemId) {
            case Resource.Id.action_save_trip:
                SaveTrip ();
                break;
            default:
                Finish ();
                break;
            }
            return base.OnOptionsItemSelected (item);
        }

        public void SaveTrip ()
        {
            List<Journey> journeys = new List<Journey> ();
            if (UserSettings.Exists ("fav:journeys")) {
                journeys = JsonConvert.DeserializeObject<List<Journey>> (UserSettings.Get.String ("fav:journeys"));
            }

            // The Id is given on the first save and stays on this object. A second tap in the same
            // screen then finds the same Id and adds nothing.
            if (journey.Id == null) {
                journey.Id = Guid.NewGuid ().ToString ();
            }
            // CreateDate is set only when the journey is actually added. A journey already in the
            // list keeps its stored entry and date.
            if (!journeys.Exists (j => j.Id == journey.Id)) {
                journey.CreateDate = DateTime.Now;
                journeys.Add (journey);
                UserSettings.Set.String ("fav:journeys", JsonConvert.SerializeObject (journeys));
            }

            // The confirmation shows even when the journey was already saved.
            Snackbar.Make (vwContainer, "This trip has been added to the Saved screen", Snackbar.LengthLong).Show ();
        }

        public class LegAdapter : BaseAdapter<JourneyLeg>
        {
            List<JourneyLeg> items;
            Activity context;

            public LegAdapter (Activity context, List<JourneyLeg> items)
            {
                this.context = context;
                this.items = items;
            }

            public override long GetItemId (int position)
            {
                // The row position doubles as the item id; the adapter has no other identity for a
                // leg.
                return position;
            }

            public override JourneyLeg this [int position] {
                get { return items [position]; }
            }

            public override int Count {
                get { return items.Count; }
            }

            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                JourneyLeg leg = items [position];

                // A new row is inflated for every call, and convertView is not reused.
                View view = context.LayoutInflater.Inflate (Resource.Layout.TripItineraryRow, null);

                ImageView imgMode = view.FindViewById<ImageView> (Resource.Id.imgMode);
                TextView lblLegLine = view.FindViewById<TextView> (Resource.Id.lblLegLine);
                TextView lblLegFrom = view.FindViewById<TextView> (Resource.Id.lblLegFrom);
                TextView lblLegTo = view.FindViewById<TextView> (Resource.Id.lblLegTo);

                // Rows default to the walking icon and "Walk". Any other mode overwrites both.
                imgMode.SetImageResource (Resource.Drawable.walking);
                lblLegLine.Text = "Walk";
                if (leg.Mode != "walk") {
                    imgMode.SetImageResource (Utils.TransitModeIcon (leg.Mode, leg.LineName));
                    string line = leg.LineName;
                    // For example, Mode "bus" with LineName "73" gives "Bus 73 to " plus the
                    // destination. Other modes show only the line name before " to ".
                    if (leg.Mode.Contains ("bus")) {
                        line = "Bus " + leg.LineName;
                    }
                    lblLegLine.Text = line + " to " + leg.Destination;
                }
                // "HH:mm" is the 24-hour clock, so 2:05 pm shows as 14:05.
                lblLegFrom.Text = "From " + leg.Start.Name + " at " + leg.Start.Time.ToString ("HH:mm");
                lblLegTo.Text = "To " + leg.Finish.Name + " at " + leg.Finish.Time.ToString ("HH:mm");

                return view;
            }
        }
    }
}

/*
 * Shows the live progress of one journey through the stop the user opened, as a list of calling
 * points and a map of markers and a route line. OnCreate reads the departure and stop from JSON
 * intent extras and centres the map on the stop. A one-second timer then waits for the map and
 * issues the first requests. OnResume starts repeating refreshes and OnPause disposes them.
 * RequestLiveProgress labels each calling point with a Type string on a worker thread, then on the
 * UI thread refills TableAdapter and rebuilds the map through ShowRouteOnMap. Rows and markers
 * share the `stop` field and the stop-id keys of stop_markers, which HighlightStop uses when a row
 * is tapped.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using System.Linq;
using System;
using Android.Content;
using Android.Runtime;
using Android.Graphics;

using static ZenviLin.Utils;

namespace ZenviLin
{
    [Activity (Label = "Live Progress")]
    public class LiveProgressActivity : BaseActivity
    {
        /// <summary>
        /// Set to a fresh GUID in OnCreate for each instance of the activity.
        /// </summary>
        string journey_id;
        /// <summary>
        /// Stop the user opened. Its Id decides which row is tinted, which marker is orange, and
        /// where the list first scrolls to.
        /// </summary>
        TransitStop stop;
        /// <summary>
        /// Supplies the JourneyId passed to HttpRequest.LiveProgress.
        /// </summary>
        Departure departure;
		/// <summary>
		/// One-shot poller from OnCreate. It disposes itself and sets this field to null once the
		/// map is available.
		/// </summary>
		IDisposable timer_map_enabled;
        IDisposable timer_request_live_progress;
        IDisposable timer_request_vehicle_locations;


        FrameLayout frameLoading, frameTable, frameError;
        MapFragment mapFragment;
        GoogleMap map;
        TextView lblRefreshedTime;

        ListView tblStops;

        /// <summary>
        /// Backs tblStops. It keeps the list instance it was built with, and Refill replaces that
        /// list's contents in place rather than swapping the reference.
        /// </summary>
        public class TableAdapter : BaseAdapter<LiveProgressCallingPoint> {
            private List<LiveProgressCallingPoint> items;
            private Activity context;
            public TableAdapter(Activity context, List<LiveProgressCallingPoint> items) {
                this.context = context;
                this.items = items;
            }

            public override long GetItemId (int position){
                return position;
            }
            public override LiveProgressCallingPoint this [int position] {
                get { return this.items[position]; }
            }

            public override int Count {
                get { return this.items.Count; }
            }

            /// <summary>
            /// Clears and re-adds so the adapter keeps its own list object, then
            /// NotifyDataSetChanged makes the ListView redraw its rows.
            /// </summary>
            public void Refill(List<LiveProgressCallingPoint> new_items){
                this.items.Clear();
                this.items.AddRange(new_items);
                this.NotifyDataSetChanged();
            }


            /// <summary>
            /// Inflates a fresh row on every call. It casts context to LiveProgressActivity to read
            /// `stop` and to call HighlightStop, so the adapter only works inside that activity.
            /// </summary>
            public override View GetView (int position, View convertView, ViewGroup parent) {
                LiveProgressCallingPoint point = this.items [position];

                View view = convertView;// re-use an existing view, if one is available
                view = this.context.LayoutInflater.Inflate (Resource.Layout.LiveProgressRow, null);

                // The row for the user's own stop gets a translucent red background.
                if (point.StopId == (this.context as LiveProgressActivity).stop.Id) {
                    view.SetBackgroundColor(this.context.Resources.GetColor(Resource.Color.red_transparent));
                }


                TextView lblTitle = view.FindViewById<TextView> (Resource.Id.Title);
                TextView lblDepTime = view.FindViewById<TextView> (Resource.Id.DepTime);
                ImageView icon = view.FindViewById<ImageView> (Resource.Id.ImageView01);
                // Maps the Type set in RequestLiveProgress to a drawable. crossover-start reuses
                // the start icon and crossover-finish reuses the inactive finish icon. Any other
                // value keeps the layout's default image.
                if (point.Type == "start") {
                    icon.SetImageResource (Resource.Drawable.LiveStart);
                } else if (point.Type == "start_inactive") {
                    icon.SetImageResource (Resource.Drawable.LiveStartInactive);
                } else if (point.Type == "intermediate"){
                    icon.SetImageResource (Resource.Drawable.LiveIntermediate);
                } else if (point.Type == "intermediate_inactive") {
                    icon.SetImageResource (Resource.Drawable.LiveIntermediateInactive);
                } else if (point.Type == "finish") {
                    icon.SetImageResource (Resource.Drawable.LiveFinish);
                } else if (point.Type == "finish_inactive") {
                    icon.SetImageResource (Resource.Drawable.LiveFinishInactive);
                } else if (point.Type == "crossover") {
                    icon.SetImageResource (Resource.Drawable.LiveCrossover);
                } else if (point.Type == "crossover-start") {
                    icon.SetImageResource (Resource.Drawable.LiveStart);
                } else if (point.Type == "crossover-finish") {
                    icon.SetImageResource (Resource.Drawable.LiveFinishInactive);
                }

                // Substring tests, so "crossover", "crossover-start" and "crossover-finish" are
                // all bolded, and every "_inactive" type is greyed in both labels.
                if (point.Type.Contains ("crossover")) {
                    lblTitle.SetTypeface (null, TypefaceStyle.Bold);
                }
                if (point.Type.Contains ("inactive")) {
                    lblTitle.SetTextColor(context.Resources.GetColor(Resource.Color.grey_text));
                    lblDepTime.SetTextColor(context.Resources.GetColor(Resource.Color.grey_text));
                }

                lblTitle.Text = point.Stop.Name;
                lblDepTime.Text = point.DepartureTime.ToString ("HH:mm");


                // The handler captures this row's point. HighlightStop ignores the tap unless a
                // marker exists for that stop id.
                view.Click += delegate {
                    (this.context as LiveProgressActivity).HighlightStop(point.StopId, point.Stop.Coordinate());
                };

                return view;
            }

        }

        /// <summary>
        /// Stop markers keyed by stop id. ShowRouteOnMap rebuilds this map, and HighlightStop looks
        /// markers up in it.
        /// </summary>
        private Dictionary<string, Marker> stop_markers = new Dictionary<string, Marker>();
        private Dictionary<string, Marker> vehicle_markers = new Dictionary<string, Marker>();
        private Dictionary<string, Marker> vehicle_direction_markers = new Dictionary<string, Marker>();
        private List<Polyline> polylines = new List<Polyline> ();
        /// <summary>
        /// A negative value means the list has not yet been scrolled to the user's stop. The first
        /// successful response sets it to zero or more, so later refreshes leave the scroll
        /// position alone.
        /// </summary>
        private int initial_selection_index = -100;

        /// <summary>
        /// When true, every ShowRouteOnMap call refits the camera to the whole route.
        /// </summary>
        private bool show_full_route = false;


        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            TrackView ("Live Progress");


            // New GUID for each activity instance.
            journey_id = Guid.NewGuid ().ToString ();

            // Both extras are required. Later code dereferences `stop` and `departure` without
            // null checks.
            departure = JsonConvert.DeserializeObject<Departure> (this.Intent.GetStringExtra("departure"));
            stop = JsonConvert.DeserializeObject<TransitStop> (this.Intent.GetStringExtra("stop"));


            // Only rail stops start zoomed to the full route. Other modes stay at the stop-level
            // zoom.
            if (this.stop.TransitMode == "rail") {
                this.show_full_route = true;
            }

            SetContentView(Resource.Layout.LiveProgress);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar);

            toolbar.SetBackgroundColor (this.Resources.GetColor (Resource.Color.primary));
            SetSupportActionBar (toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SupportActionBar.SetHomeButtonEnabled (true);


			mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.mapFragment);
			map = mapFragment.Map;

			map.UiSettings.MyLocationButtonEnabled = true;
			map.UiSettings.MapToolbarEnabled = false;
			map.MyLocationEnabled = true;

			map.SetInfoWindowAdapter(new MapCalloutAdapter(this.LayoutInflater));

			frameLoading = FindViewById<FrameLayout> (Resource.Id.frameLoading);
			frameError = FindViewById<FrameLayout> (Resource.Id.frameError);
			frameTable = FindViewById<FrameLayout> (Resource.Id.frameTable);
            frameError.Visibility = ViewStates.Gone;
            frameTable.Visibility = ViewStates.Gone;


			lblRefreshedTime = FindViewById<TextView> (Resource.Id.lblRefreshedTime);
            tblStops = FindViewById<ListView> (Resource.Id.tblStops);
			// Starts centred on the user's stop at zoom 14, the same zoom MoveMap uses.
			LatLng latLng = new LatLng(stop.Latitude, stop.Longitude);
			var builder = CameraPosition.InvokeBuilder();
			builder.Target(latLng);
            builder.Zoom(14);
			CameraPosition cameraPosition = builder.Build();
			CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
			map.MoveCamera(cameraUpdate);


			// Wait until the map has initialised before we try to do anything with it!
			timer_map_enabled = EasyTimer.SetInterval (() => {
				// Polls every 1000 ms until `map` is non-null. It then disposes itself so the
				// first load runs once, with the spinner shown.
				if (this.map != null) {
					if (this.timer_map_enabled != null){
						this.timer_map_enabled.Dispose();
						this.timer_map_enabled = null;
					}
					this.RequestVehicleLocations(true);
					this.RequestLiveProgress(true);
				}
			}, 1000);




        }

        protected override void OnResume ()
        {
            base.OnResume ();
            TrackView("Live progress");

            // Live progress refreshes every 60000 ms on the UI thread without the spinner. Vehicle
            // locations refresh every 10000 ms. OnPause disposes both, so refreshing stops while
            // the activity is not in the foreground.
            timer_request_live_progress = EasyTimer.SetInterval (() => {
                RunOnUiThread(() => {
                    RequestLiveProgress(false);
                });

            }, 60000);
            timer_request_vehicle_locations = EasyTimer.SetInterval (() => {
                RequestVehicleLocations(false);
            }, 10000);
        }

        protected override void OnPause ()
        {
            base.OnPause ();

            if (timer_request_live_progress != null) {
                timer_request_live_progress.Dispose();
                timer_request_live_progress = null;
            }
            if (timer_request_vehicle_locations != null) {
                timer_request_vehicle_locations.Dispose();
                timer_request_vehicle_locations = null;
            }

        }

        public override bool OnCreateOptionsMenu (IMenu menu) {
            return true;
        }


        /// <summary>
        /// Any menu item, including the home/up arrow, closes the activity.
        /// </summary>
        public override bool OnOptionsItemSelected (IMenuItem item) {
            Finish ();

            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Animates over 500 ms to the coordinate at zoom 14.
        /// </summary>
        public void MoveMap(CLLocationCoordinate2D loc) {
			LatLng latLng = new LatLng(loc.Latitude, loc.Longitude);
            var builder = CameraPosition.InvokeBuilder();
            builder.Target(latLng);
            builder.Zoom(14);
            CameraPosition cameraPosition = builder.Build();
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            map.AnimateCamera(cameraUpdate, 500, null);
        }
        /// <summary>
        /// With show_spinner false, only the table and map contents change. Frames switch to
        /// loading only on the first call.
        /// </summary>
        public void RequestLiveProgress(bool show_spinner) {

            if (show_spinner == true) {
                this.frameLoading.Visibility = ViewStates.Visible;
                this.frameError.Visibility = ViewStates.Gone;
                this.frameTable.Visibility = ViewStates.Gone;
            }

			ThreadPool.QueueUserWorkItem(e => {

                // The success callback receives the calling points. The failure callback switches
                // to the error frame.
                HttpRequest.LiveProgress (stop.Id, departure.JourneyId, (LiveProgress live_progress) => {

                    // Index of the first point not yet departed, or -1 while none has been found.
                    int crossover_set = -1;
                    // Base type comes from position: first is start, last is finish, others are
                    // intermediate. A one-point list is "start", because the else-if skips finish.
                    // Points departed before now get "_inactive". The first point at or after now
                    // replaces its type with crossover. Example: times 10:00, 10:10, 10:20, 10:30
                    // at 10:15 give start_inactive, intermediate_inactive, crossover, finish.
                    for (int i=0; i<live_progress.Times.Count; i++) {


						live_progress.Times [i].Type = "intermediate";
						if (i == 0) {
							live_progress.Times [i].Type = "start";
						}
                        else if (i == live_progress.Times.Count-1) {
                            live_progress.Times [i].Type = "finish";
                        }

                        if (live_progress.Times[i].DepartureTime < DateTime.Now) {
                            live_progress.Times [i].Type += "_inactive";
						}

                        // If every point has departed, no crossover is set and the last point
                        // stays finish_inactive.
                        if (crossover_set == -1 && live_progress.Times[i].DepartureTime >= DateTime.Now) { 
                            live_progress.Times[i].Type = "crossover";
                            crossover_set = i;
                            if (i == 0){
                                live_progress.Times [i].Type = "crossover-start";
                            }
                            else if (i == live_progress.Times.Count-1){
                                live_progress.Times [i].Type = "crossover-finish";
                            }
                        }

                    }

                        RunOnUiThread (() => {
                            // Builds the adapter on the first response and refills it on later
                            // ones.
                            if (this.tblStops.Adapter == null) {
                                this.tblStops.Adapter = new TableAdapter (this, live_progress.Times);
                            } else {
                                (this.tblStops.Adapter as TableAdapter).Refill (live_progress.Times);
                            }

                            // Runs once only. If the stop appears more than once, the last
                            // matching index wins, because the loop doesn't break. If it is
                            // absent, the index stays 0, and 0 needs no SetSelection since the
                            // list is already at the top.
                            if (initial_selection_index < 0) {
                                initial_selection_index = 0;
                                for (int i=0; i<live_progress.Times.Count; i++) {
                                    if (live_progress.Times[i].StopId == stop.Id) {
                                        initial_selection_index = i;
                                    }
                                }
                                if (initial_selection_index > 0) {
                                    this.tblStops.SetSelection (initial_selection_index);
                                }
                            }
                            lblRefreshedTime.Text = "Updated at " + DateTime.Now.ToString ("HH:mm");

							// Redraws markers and route from the same list the table shows.
							ShowRouteOnMap(live_progress.Times);

                            this.frameLoading.Visibility = ViewStates.Gone;
                            this.frameError.Visibility = ViewStates.Gone;
                            this.frameTable.Visibility = ViewStates.Visible;

                        });

                }, () => {
					// Failure hides the table even if an earlier refresh had filled it.
					RunOnUiThread (() => {

						this.frameError.Visibility = ViewStates.Visible;
						this.frameLoading.Visibility = ViewStates.Gone;
						this.frameTable.Visibility = ViewStates.Gone;

						});
				});

				});
        }
        /// <summary>
        /// Removes every polyline and stop marker from the previous call, then rebuilds both from
        /// `points`.
        /// </summary>
        public void ShowRouteOnMap(List<LiveProgressCallingPoint> points) {

            foreach (Polyline old_polyline in polylines) {
                old_polyline.Remove();
            }
            polylines = new List<Polyline> ();

            // Iterates a copy of the keys, then replaces the dictionary with an empty one.
            List<string> stop_ids = new List<string> (stop_markers.Keys);
            foreach (string id in stop_ids) {
                stop_markers [id].Remove ();
            }
            stop_markers = new Dictionary<string, Marker> ();


            // Becomes true once the user's stop has been added. It is set after that stop's
            // subtitle is built, so only later stops can read "arrives at".
            bool found = false;
            for (int i=0; i<points.Count; i++) {
                LiveProgressCallingPoint point = points[i];

				int icon = Resource.Drawable.GoogleMapsTransitDot;

                // Subtitle for each point: "departs at" if the time is now or later, "departed at"
                // if earlier, and "arrives at" for future points after the user's stop. Example:
                // A, B (user's stop), C, with C in the future, gives C "arrives at".
                string subTitle = "departs at " + point.DepartureTime.ToString ("HH:mm");
                if (point.DepartureTime < DateTime.Now) {
                    subTitle = "departed at " + point.DepartureTime.ToString ("HH:mm");
                }
                if (found && (point.DepartureTime >= DateTime.Now)) {
                    subTitle = "arrives at " + point.DepartureTime.ToString ("HH:mm");
                }


                if (point.StopId == this.stop.Id) {
                    icon = Resource.Drawable.GoogleMapsMarkerStopOrange;
                }

                var markerOpt = new MarkerOptions();
                markerOpt.SetPosition(new LatLng(point.Stop.Latitude, point.Stop.Longitude));
                markerOpt.SetTitle(point.Stop.Name);
                markerOpt.SetSnippet(subTitle);
                // The icon is centred on the coordinate, and the info window hangs from the icon's
                // top centre.
                markerOpt.Anchor(0.5f, 0.5f);
				markerOpt.InfoWindowAnchor(0.5f, 0.0f);
                markerOpt.InvokeIcon(BitmapDescriptorFactory.FromResource(icon));

                var marker = map.AddMarker(markerOpt);
                if (point.StopId == this.stop.Id) {
                    found = true;
                    // Opens the callout on the user's stop each time the route is redrawn.
                    marker.ShowInfoWindow();
                }

                // A stop that appears twice keeps only its last marker in the dictionary. The
                // earlier marker is removed from the map so none are left untracked.
                if (stop_markers.ContainsKey (point.Stop.Id)) {
                    stop_markers [point.Stop.Id].Remove ();
                }
                stop_markers [point.Stop.Id] = marker;
            }


            // One vertex per calling point, in list order.
            var route_points = new List<LatLng>();
            foreach (LiveProgressCallingPoint point in points) {
                route_points.Add(new LatLng(point.Stop.Latitude, point.Stop.Longitude));
            }

            var polylineOptions = new PolylineOptions();
            foreach (LatLng point in route_points) {
                polylineOptions.Add(point);
            }

            // Two polylines share the same vertices. A 9 dp glow line sits at ZIndex 1000, and a
            // red line is drawn above it at 1001 with the default width.
            Polyline polyline = map.AddPolyline(polylineOptions);
            polyline.Color = this.Resources.GetColor (Resource.Color.map_line_outer_glow);
            polyline.Width = Utils.PixelsFromDP (9, this);
            polyline.ZIndex = 1000;

            // Both lines are tracked so the next call can remove them.
            this.polylines.Add (polyline);

            Polyline polyline2 = map.AddPolyline (polylineOptions);
            polyline2.Color = Color.Rgb (200, 54, 54);
            polyline2.ZIndex = 1001;

            this.polylines.Add (polyline2);

            // For rail routes the camera refits to all points with 90 px padding on every refresh,
            // overriding any pan made since.
            if (this.show_full_route) {
                LatLngBounds.Builder builder = new LatLngBounds.Builder();
                foreach (LatLng point in route_points) {
                    builder.Include (point);
                }
                map.MoveCamera (CameraUpdateFactory.NewLatLngBounds (builder.Build (), 90));
            }

        }


        public void RequestVehicleLocations(bool moveToCurrentVehicle) {
        }

        /// <summary>
		/// Move the map to the specified vehicle/stop/route/etc
		/// </summary>
        public void HighlightStop(string stop_id, CLLocationCoordinate2D coord) {
            // Hides every stop callout, opens the one for stop_id, then animates to `coord` rather
            // than to the marker's position.
            if (stop_markers.ContainsKey (stop_id)) {
                    foreach(KeyValuePair<string, Marker> kvp in stop_markers) {
                        kvp.Value.HideInfoWindow ();
                        if (kvp.Key == stop_id) {
                            kvp.Value.ShowInfoWindow();
                        }
                    }
                this.MoveMap(new CLLocationCoordinate2D (coord.Latitude, coord.Longitude));

            }
        }
        /// <summary>
        /// Same pattern as HighlightStop over vehicle_markers, but it moves to the marker's own
        /// position.
        /// </summary>
        public void HighlightVehicle(string vehicle_id) {
            if (vehicle_markers.ContainsKey (vehicle_id)) {
                foreach(KeyValuePair<string, Marker> kvp in vehicle_markers) {
                    kvp.Value.HideInfoWindow ();
                    if (kvp.Key == vehicle_id) {
                        kvp.Value.ShowInfoWindow();
                    }
                }
                this.MoveMap(new CLLocationCoordinate2D (vehicle_markers[vehicle_id].Position.Latitude, vehicle_markers[vehicle_id].Position.Longitude));
            }
        }

    }

    /// <summary>
    /// Result handed to the success callback of HttpRequest.LiveProgress. Times is relabelled and
    /// displayed by RequestLiveProgress.
    /// </summary>
    public class LiveProgress {
        public LiveProgress(){
        }
        public string JourneyId { get; set; }
        public string LineId { get; set; }
        public string LineName { get; set; }
        public string OperatorName { get; set; }
        public string Destination { get; set; }
        public List<LiveProgressCallingPoint> Times { get; set; }

    }
}

/*
 * Runs the app's three-tab home screen: a map of nearby stops with a distance-sorted list, a list
 * of saved stops, alarms and journeys, and a trip planner. OnCreate binds the views and map
 * events. Each camera move goes to RequestStops, which fetches stops on a worker thread, merges
 * them into currentStops and then hands off to DisplayStops for markers and UpdateTable for the
 * list and address label. OnResume picks up Global.SearchResult left by SearchActivity and uses
 * search_type to route it to the map or to the trip ends. The trip fields jp_start, jp_finish,
 * jp_date and jp_date_mode are shared by the tab buttons, the dialogs and the nested location
 * receiver, which reaches the activity through the static instance. JP_RefreshValues starts a trip
 * search whenever both ends are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Common;
using Android.Support.V7;
using Android.Animation;

using Newtonsoft.Json;
using Android.Locations;
using Android.Support.V4;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Graphics;
using Java.Lang;
using Android.Support.Design.Widget;

namespace ZenviLin
{
    /// <summary>
    /// Launcher activity hosting all three tabs; its fields hold the views of every tab plus the
    /// map, stop caches and trip-planner state they share.
    /// </summary>
    [Activity (MainLauncher = true)]
    public class MainActivity : BaseActivity
    {
        
        /// <summary>
        /// Root layout, used as the Snackbar anchor in DeleteJourney and handed to
        /// AlarmHelper.Deactivate when an alarm is removed.
        /// </summary>
        CoordinatorLayout vwContainer;

        /// <summary>
        /// Tab strip whose titles come from the pager's TabAdapter; TabAdapter.SetPrimaryItem
        /// animates its background colour when the page changes.
        /// </summary>
        TabLayout tabs;
        /// <summary>
        /// Pager over three existing layout views (Nearest, Saved, Plan trip);
        /// PlanJourneyUsingSavedStop jumps it to index 2.
        /// </summary>
        ViewPager pager;

        // First Tab
        TextView lblNearby;
        /// <summary>
        /// List of the closest stops; UpdateTable creates its NearbyTableAdapter on the first call
        /// and refills that same adapter afterwards.
        /// </summary>
        ListView tblNearby;
        /// <summary>
        /// Map fragment found in OnCreate, whose Map property supplies the map field.
        /// </summary>
        MapFragment mapFragment;
        /// <summary>
        /// Map assigned once in OnCreate and then used by the camera handler, MoveMap, DisplayStops
        /// and UpdateTable, which reads its camera target as the point for distances and geocoding.
        /// </summary>
        GoogleMap map;
        /// <summary>
        /// Centre pin, dimmed to 0.4 alpha while a reverse-geocode is pending and restored to 1
        /// when the newest one reports back.
        /// </summary>
        ImageView map_center_image;
        /// <summary>
        /// Button that opens SearchActivity with parent "nearby", so the result recentres the map
        /// in OnResume.
        /// </summary>
        FloatingActionButton fab_nearby;

        // Second Tab
        LinearLayout vwSavedStops;
        /// <summary>
        /// Saved-tab section containers (vw*) and their row holders (tbl*); UpdatedSavedTable hides
        /// them all first and shows each one again only when it has entries.
        /// </summary>
        LinearLayout vwSavedAlarms;
        LinearLayout vwSavedJourneys;
        LinearLayout vwSavedLiveProgress;
        LinearLayout tblSavedStops;
        LinearLayout tblSavedAlarms;
        LinearLayout tblSavedJourneys;
        LinearLayout tblSavedLiveProgress;
        /// <summary>
        /// Placeholder shown on the Saved tab unless at least one section (stops, alarms or
        /// journeys) has entries.
        /// </summary>
        LinearLayout vwNoSaved;

        // Third Tab
        FrameLayout vwPlanTripPlaces;
        /// <summary>
        /// Rows for Home, Work, the custom places and the "+ Add new place" entry, rebuilt by
        /// JP_UpdatePlacesTable.
        /// </summary>
        LinearLayout tblPlaces;
        /// <summary>
        /// Start and destination buttons each open SearchActivity with a parent tag that tells
        /// OnResume which trip end to fill.
        /// </summary>
        LinearLayout btnPlanTripStart;
        TextView lblPlanTripStart;
        LinearLayout btnPlanTripFinish;
        TextView lblPlanTripFinish;
        /// <summary>
        /// Swaps the start and finish placemarks.
        /// </summary>
        LinearLayout btnSwap;
        /// <summary>
        /// Opens the date/time dialog; lblPlanTripDate shows "leave" or "arrive" followed by the
        /// formatted date.
        /// </summary>
        LinearLayout btnDate;
        TextView lblPlanTripDate;
        /// <summary>
        /// Opens the transport mode and route preference dialog.
        /// </summary>
        LinearLayout btnOptions;
        /// <summary>
        /// Loading, error and results panels; DisplayTripResults hides the places panel and keeps
        /// exactly one of these three visible at a time.
        /// </summary>
        FrameLayout vwPlanTripLoading;
        FrameLayout vwPlanTripError;
        TextView lblPlanTripError;
        LinearLayout vwPlanTripTable;
        ListView tblPlanTripResults;

        /// <summary>
        /// Upgrade banner; it opens the upgrade dialog and is hidden when Upgrade.IsPremium is
        /// true.
        /// </summary>
        RelativeLayout btnUpgrade;
        /// <summary>
        /// Stays false until the first GPS_UPDATED broadcast reaches this instance; the receiver
        /// centres the map once, then sets it to true.
        /// </summary>
        private bool app_started = false;

        /// <summary>
        /// True while the map zoom is 14 or more. False hides bus markers and switches the nearby
        /// list to rail-type stops within 3000.
        /// </summary>
        bool show_all_stops = true;
        /// <summary>
        /// Every stop fetched so far, merged without duplicate Ids. DisplayStops draws markers from
        /// it and UpdateTable sorts it by distance.
        /// </summary>
        List<TransitStop> currentStops = new List<TransitStop> ();
        /// <summary>
        /// Map marker Id to stop, for every stop marker now drawn. It lets an info-window tap find
        /// its stop and lets DisplayStops skip stops already on the map. map.Clear must always be
        /// paired with resetting it.
        /// </summary>
        Dictionary<string, TransitStop> currentMarkers = new Dictionary<string, TransitStop> ();

        /// <summary>
        /// Centre of the last stop fetch. Null makes the next RequestStops fetch unconditionally,
        /// because IsMinimumDistanceReached returns true for a null first argument.
        /// </summary>
        CLLocationCoordinate2D lastRequestCoordinate;

        /// <summary>
        /// Which button last opened SearchActivity ("nearby", "jp_start" or "jp_finish"), read in
        /// OnResume to decide where Global.SearchResult goes.
        /// </summary>
        string search_type;
        /// <summary>
        /// Marker for a searched place that is not a stop; it is removed before the next search
        /// result is placed.
        /// </summary>
        Marker purpleMarker;

        /// <summary>
        /// Trip ends; either may be null, and a search runs only when both are set.
        /// </summary>
        Placemark jp_start;
        Placemark jp_finish;
        /// <summary>
        /// Requested trip time. It starts at DateTime's default value and JP_RefreshValues raises
        /// anything earlier than now to now.
        /// </summary>
        DateTime jp_date;
        /// <summary>
        /// "depart" or "arrive"; JP_RefreshValues turns it into the "leave " or "arrive " prefix of
        /// the date label.
        /// </summary>
        string jp_date_mode = "depart";
        /// <summary>
        /// Set in OnCreate so the nested LocationBroadcastReceiver can reach this activity's
        /// private fields and methods.
        /// </summary>
        public static MainActivity instance;
        /// <summary>
        /// Receiver registered in OnResume and unregistered in OnPause, so location updates only
        /// arrive while the screen is in front.
        /// </summary>
        LocationBroadcastReceiver _receiver;

        /// <summary>
        /// Id of the newest nearby-stops request. A response is applied only if its echoed id still
        /// equals this value, so a slow older response cannot overwrite a newer one.
        /// </summary>
        string latest_request_id;
        /// <summary>
        /// Id of the newest reverse-geocode; older lookups that finish later leave the address
        /// label alone.
        /// </summary>
        string geocode_request_id;
        /// <summary>
        /// Leave/arrive choice made inside the open date dialog. It is copied to jp_date_mode only
        /// when Done is pressed, so Cancel discards it.
        /// </summary>
        string temp_time_mode;

        /// <summary>
        /// Drawable per marker key. The keys match TransitStop.TransitMode values and "bus_" plus a
        /// lower-cased direction. DisplayStops indexes it directly, so a mode or direction with no
        /// key makes the lookup throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, int> markerImages = new Dictionary<string, int>();

        /// <summary>
        /// Builds the screen. It checks Play Services, fills the marker table, wires the pager and
        /// map events, centres the map, binds the Saved and Plan trip views and sets the initial
        /// panel states.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            // Set before the Play Services check, so the static reference exists even if this
            // activity finishes early.
            instance = this;

            // A recoverable problem only shows the platform's resolution dialog (request code
            // 1000) and setup continues. Any other error toasts, finishes and returns before the
            // layout is loaded.
            int code = GooglePlayServicesUtil.IsGooglePlayServicesAvailable (this);  
            if (code != ConnectionResult.Success) {
                if (GooglePlayServicesUtil.IsUserRecoverableError (code)) {
                    GooglePlayServicesUtil.GetErrorDialog (code, this, 1000).Show ();
                } else {
                    Toast.MakeText (ApplicationContext, "You need Google Play Services to use this app", ToastLength.Long).Show ();
                    Finish ();
                    return;
                }
            }

            // The layout must be set before any FindViewById call below, or each lookup would
            // return null.
            SetContentView (Resource.Layout.HomeScreen);

            // Keys used by DisplayStops. "metro" reuses the tram drawable, and the eight compass
            // keys are chosen by a bus stop's Direction.
            this.markerImages.Add ("bus_n", Resource.Drawable.marker_bus_n);
            this.markerImages.Add ("bus_ne", Resource.Drawable.marker_bus_ne);
            this.markerImages.Add ("bus_e", Resource.Drawable.marker_bus_e);
            this.markerImages.Add ("bus_se", Resource.Drawable.marker_bus_se);
            this.markerImages.Add ("bus_s", Resource.Drawable.marker_bus_s);
            this.markerImages.Add ("bus_sw", Resource.Drawable.marker_bus_sw);
            this.markerImages.Add ("bus_w", Resource.Drawable.marker_bus_w);
            this.markerImages.Add ("bus_nw", Resource.Drawable.marker_bus_nw);
            this.markerImages.Add ("bus", Resource.Drawable.marker_bus);
            this.markerImages.Add ("bus_identifier", Resource.Drawable.marker_bus_identifier);
            this.markerImages.Add ("bus_tfl", Resource.Drawable.marker_bus_tfl);
            this.markerImages.Add ("tram", Resource.Drawable.marker_tram);
            this.markerImages.Add ("metro", Resource.Drawable.marker_tram);
            this.markerImages.Add ("rail", Resource.Drawable.marker_rail);
            this.markerImages.Add ("londonunderground", Resource.Drawable.marker_londonunderground);
            this.markerImages.Add ("ferry", Resource.Drawable.marker_ferry);
            this.markerImages.Add ("dlr", Resource.Drawable.marker_dlr);
            this.markerImages.Add ("sptsubway", Resource.Drawable.marker_sptsubway);
            this.markerImages.Add ("edinburghtram", Resource.Drawable.marker_edinburghtram);
            this.markerImages.Add ("nottinghamtram", Resource.Drawable.marker_nottinghamtram);
            this.markerImages.Add ("manchestermetro", Resource.Drawable.marker_manchestermetro);
            this.markerImages.Add ("tynewearmetro", Resource.Drawable.marker_tynewearmetro);
            this.markerImages.Add ("midlandmetro", Resource.Drawable.marker_midlandmetro);
            this.markerImages.Add ("blackpooltram", Resource.Drawable.marker_blackpooltram);
            this.markerImages.Add ("sheffieldtram", Resource.Drawable.marker_sheffieldtram);
            this.markerImages.Add ("tramlink", Resource.Drawable.marker_tramlink);

            vwContainer = FindViewById <CoordinatorLayout> (Resource.Id.vwContainer);
            pager = FindViewById<ViewPager> (Resource.Id.pager);
            // With three pages, a limit of 2 keeps every page instantiated, so TabAdapter never
            // has to rebuild a page; its DestroyItem does nothing.
            pager.OffscreenPageLimit = 2;
            pager.Adapter = new TabAdapter(this);

            tabs = FindViewById<TabLayout> (Resource.Id.tabs);
            tabs.SetupWithViewPager (pager);
            // Starts with the colour TabAdapter treats as last used, so selecting the first page
            // causes no colour animation.
            tabs.SetBackgroundColor( Resources.GetColor(Resource.Color.tab_nearest) );

            // Put a pointer to the map in View
            mapFragment = (MapFragment) FragmentManager.FindFragmentById(Resource.Id.map);
            map = mapFragment.Map;

            // Each camera move asks for stops around the new centre. Zoom decides bus visibility:
            // at 13.5 all_stops is false and buses are hidden, at 14 or more they are shown.
            // RequestStops itself skips the fetch unless the centre moved more than 500.
            map.CameraChange += (object sender, GoogleMap.CameraChangeEventArgs e) => {
                CLLocationCoordinate2D coord = new CLLocationCoordinate2D(e.Position.Target.Latitude, e.Position.Target.Longitude);
                
                bool all_stops = true;
                if (map.CameraPosition.Zoom < 14) {
                    all_stops = false;
                }

                RequestStops(coord, all_stops);
            };

            // Opens the departure board for the tapped stop marker. Markers absent from
            // currentMarkers, such as the search-result marker, are ignored. The stop's coordinate
            // becomes lastRequestCoordinate, so the next fetch distance is measured from that
            // stop.
            map.InfoWindowClick += (object sender, GoogleMap.InfoWindowClickEventArgs e) => {
                if (currentMarkers.ContainsKey(e.Marker.Id)) {
                    lastRequestCoordinate = currentMarkers[e.Marker.Id].Coordinate ();
                    ShowDepartureBoard (currentMarkers [e.Marker.Id]);
                }
            };

            // The my-location button and dot are on; the toolbar and zoom buttons are off.
            map.UiSettings.MyLocationButtonEnabled = true;
            map.UiSettings.MapToolbarEnabled = false;
            map.MyLocationEnabled = true;
            map.UiSettings.ZoomControlsEnabled = false;

			// Info windows are drawn by MapCalloutAdapter instead of the default bubble.
			map.SetInfoWindowAdapter(new MapCalloutAdapter(this.LayoutInflater));

            map_center_image = FindViewById<ImageView> (Resource.Id.map_center_image);

            lblNearby = FindViewById<TextView>(Resource.Id.lblNearby);
            tblNearby = FindViewById<ListView> (Resource.Id.tblNearby);

            fab_nearby = FindViewById<FloatingActionButton> (Resource.Id.fab_nearby);

            // Records the search target before leaving, since OnResume relies on search_type to
            // place the result.
            fab_nearby.Click += delegate(object sender, EventArgs e) {
                search_type = "nearby";
                var intent = new Intent(this, typeof(SearchActivity));
                intent.PutExtra("parent", "nearby");
                StartActivity(intent);
            };

            // Centre priority, lowest to highest: Global.DefaultLocation, the saved
            // "last_known_location" JSON, Global.CurrentLocation, then lastRequestCoordinate. Each
            // later non-null source overrides the earlier ones.
            CLLocationCoordinate2D mapCenter = Global.DefaultLocation;
            if (UserSettings.Exists("last_known_location")){
                CLLocationCoordinate2D saved_location = JsonConvert.DeserializeObject<CLLocationCoordinate2D>(UserSettings.Get.String("last_known_location"));
                mapCenter = saved_location;
            }
			if (Global.CurrentLocation != null) {
				mapCenter = Global.CurrentLocation;
			}

            // If a previous fetch centre exists, the map centres there, and clearing the caches
            // and the coordinate forces the following MoveMap to fetch afresh.
            if (lastRequestCoordinate != null) {
                mapCenter = lastRequestCoordinate;
                currentStops = new List<TransitStop>();
                currentMarkers = new Dictionary<string, TransitStop>();
                lastRequestCoordinate = null;
            }
            if (map != null){
                // MoveMap also starts a stop request for the centre with all stops shown.
                MoveMap(mapCenter);
            }
                
                

            // Second Tab

            vwSavedStops = FindViewById<LinearLayout>(Resource.Id.vwSavedStops);
            vwSavedAlarms = FindViewById<LinearLayout>(Resource.Id.vwSavedAlarms);
            vwSavedJourneys = FindViewById<LinearLayout>(Resource.Id.vwSavedJourneys);
            vwSavedLiveProgress = FindViewById<LinearLayout>(Resource.Id.vwSavedLiveProgress);
            tblSavedStops = FindViewById<LinearLayout>(Resource.Id.tblSavedStops);
            tblSavedAlarms = FindViewById<LinearLayout>(Resource.Id.tblSavedAlarms);
            tblSavedJourneys = FindViewById<LinearLayout>(Resource.Id.tblSavedJourneys);
            tblSavedLiveProgress = FindViewById<LinearLayout>(Resource.Id.tblSavedLiveProgress);

            vwNoSaved = FindViewById<LinearLayout>(Resource.Id.vwNoSaved);


            // Third Tab

            vwPlanTripPlaces = FindViewById<FrameLayout>(Resource.Id.vwPlanTripPlaces);
            tblPlaces = FindViewById<LinearLayout>(Resource.Id.tblPlaces);

            btnPlanTripStart = FindViewById<LinearLayout>(Resource.Id.btnPlanTripStart);
            lblPlanTripStart = FindViewById<TextView>(Resource.Id.lblPlanTripStart);

            btnPlanTripFinish = FindViewById<LinearLayout>(Resource.Id.btnPlanTripFinish);
            lblPlanTripFinish = FindViewById<TextView>(Resource.Id.lblPlanTripFinish);

            btnSwap = FindViewById<LinearLayout>(Resource.Id.btnSwap);
            btnDate = FindViewById<LinearLayout>(Resource.Id.btnDate);
            lblPlanTripDate = FindViewById<TextView>(Resource.Id.lblPlanTripDate);

            btnOptions = FindViewById<LinearLayout>(Resource.Id.btnOptions);

            vwPlanTripLoading = FindViewById<FrameLayout>(Resource.Id.vwPlanTripLoading);
            vwPlanTripError = FindViewById<FrameLayout>(Resource.Id.vwPlanTripError);
            lblPlanTripError = FindViewById<TextView>(Resource.Id.lblPlanTripError);
            vwPlanTripTable = FindViewById<LinearLayout>(Resource.Id.vwPlanTripTable);
            tblPlanTripResults = FindViewById<ListView>(Resource.Id.tblPlanTripResults);

            // Both trip-end buttons go through SearchActivity. OnResume turns the result into a
            // Placemark for the end named by search_type.
            btnPlanTripStart.Click += delegate(object sender, EventArgs e) {
                search_type = "jp_start";
                var intent = new Intent(this, typeof(SearchActivity));
                intent.PutExtra("parent", "jp_start");
                StartActivity(intent);
            };
            btnPlanTripFinish.Click += delegate(object sender, EventArgs e) {
                search_type = "jp_finish";
                var intent = new Intent(this, typeof(SearchActivity));
                intent.PutExtra("parent", "jp_finish");
                StartActivity(intent);
            };

            // Exchanges the two ends, carrying a null across. With only a start set, the result is
            // only a finish set, so no search starts.
            btnSwap.Click += delegate(object sender, EventArgs e) {
                Placemark tmp_start = null;
                Placemark tmp_finish = null;

                if (jp_finish != null){
                    tmp_start = jp_finish;
                }
                if (jp_start != null){
                    tmp_finish = jp_start;
                }

                jp_start = tmp_start;
                jp_finish = tmp_finish;

                // Refreshes the labels and, when both ends are set, runs a new search.
                JP_RefreshValues();
            };

            btnDate.Click += delegate(object sender, EventArgs e) {
                JP_ShowDatepicker ();
            };

            btnOptions.Click += delegate(object sender, EventArgs e) {
                JP_ShowOptions ();
            };

            // The Plan trip tab opens on the places list, with loading, error and results hidden
            // until a search runs.
            vwPlanTripPlaces.Visibility = ViewStates.Visible;
            vwPlanTripError.Visibility = ViewStates.Gone;
            vwPlanTripLoading.Visibility = ViewStates.Gone;
            vwPlanTripTable.Visibility = ViewStates.Gone;

            // Upgrade button
            btnUpgrade = FindViewById<RelativeLayout>(Resource.Id.btnUpgrade);
            btnUpgrade.Click += delegate(object sender, EventArgs e) {
                Upgrade.ShowUpgradeDialog(this, "Get more journey options");
            };
            if (Upgrade.IsPremium) {
                btnUpgrade.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// Listens for the GPS_UPDATED action with the default category, so only intents carrying
        /// that action and category reach LocationBroadcastReceiver.
        /// </summary>
        private void RegisterBroadcastReceiver() {
            IntentFilter filter = new IntentFilter (LocationBroadcastReceiver.GPS_UPDATED);
            filter.AddCategory (Android.Content.Intent.CategoryDefault);
            _receiver = new LocationBroadcastReceiver ();
            RegisterReceiver (_receiver, filter);
        }

        /// <summary>
        /// Must pair with one earlier RegisterBroadcastReceiver call; OnResume and OnPause keep
        /// them balanced.
        /// </summary>
        private void UnRegisterBroadcastReceiver() {
            UnregisterReceiver (_receiver);
        }

        /// <summary>
        /// Runs on every return to the screen. It refreshes nearby stops, applies any pending
        /// search result, then rebuilds the Saved tab and the trip labels and places.
        /// JP_RefreshValues here starts a new trip search whenever both ends are set.
        /// </summary>
        protected override void OnResume () {
            base.OnResume ();
            RegisterBroadcastReceiver ();

            // The 500 threshold in RequestStops decides whether this actually fetches or only
            // refreshes the table.
            if (Global.CurrentLocation != null){
                RequestStops (Global.CurrentLocation, true);
            }

            // A search result is consumed once. It is routed by search_type, then cleared below so
            // a later resume does not apply it again.
            if (Global.SearchResult != null) {
                if (search_type == "nearby"){
                    CLLocationCoordinate2D coord = Global.SearchResult.Coordinate();
                    string name = Global.SearchResult.Name;
					string result_type = Global.SearchResult.PlaceType;

                    // Recentres at zoom 16 and requests stops around the result.
                    MoveMap (coord);

                    if (purpleMarker != null) {
                        purpleMarker.Remove ();
                    }

                    // The result marker is added after a 1000 ms timeout. RunOnUiThread puts the
                    // marker work on the UI thread whichever thread the timer fires on. Results of
                    // type "stop" get no marker.
                    Utils.EasyTimer.SetTimeout (() => {
                        RunOnUiThread (() => {
                            if (result_type == "stop"){
								// A stop doesn't need a purple marker, because the stop is already displayed on the map
                            } else {
                                MarkerOptions mo = new MarkerOptions ();
                                mo.SetPosition (new LatLng (coord.Latitude, coord.Longitude));
                                mo.SetTitle (name);
                                // DefaultMarker takes a hue in degrees; this hue gives the marker
                                // kept in purpleMarker.
                                mo.InvokeIcon (BitmapDescriptorFactory.DefaultMarker (300));

                                purpleMarker = map.AddMarker (mo);
                                purpleMarker.ShowInfoWindow ();
                            }

                        });
                    }, 1000);
                }else if (search_type == "jp_start" || search_type == "jp_finish") {
                    // Copies the search result into a Placemark for the trip end. A fresh GUID is
                    // used as Id when the result has none.
                    Placemark result = new Placemark();
                    result.Id = System.Guid.NewGuid().ToString();
                    if (Global.SearchResult.Id != null){
                        result.Id = Global.SearchResult.Id;
                    }

                    result.Name = Global.SearchResult.Name;
                    result.Latitude = Global.SearchResult.Latitude;
                    result.Longitude = Global.SearchResult.Longitude;

                    if (search_type == "jp_start") {
                        jp_start = result;
                    } else if (search_type == "jp_finish") {
                        jp_finish = result;
                    }

                    // With both ends now set, this starts the search; OnResume later calls
                    // JP_RefreshValues again.
                    JP_RefreshValues();
                }
                Global.SearchResult = null;
            }

            // Update Saved table
            UpdatedSavedTable ();

            // JP
            JP_RefreshValues ();
            // Rebuilt on every resume so places added or edited in EditPlaceActivity appear.
            JP_UpdatePlacesTable ();
        }

        protected override void OnPause ()
        {
            base.OnPause ();
            // Stops location broadcasts while the screen is in the background; OnResume registers
            // a new receiver.
            UnRegisterBroadcastReceiver ();
        }

        /// <summary>
        /// Only defers to the base class; none of this activity's state is written to the bundle.
        /// </summary>
        protected override void OnSaveInstanceState (Bundle outState){
            base.OnSaveInstanceState (outState);
        }


        // ------------------------------
        // Map
        //-------------

        public void MoveMap(CLLocationCoordinate2D coord) {
            // Jumps the camera without animation to zoom 16, which is above the bus-hiding
            // threshold of 14. It then requests stops with all_stops true to match that zoom.
            LatLng currentLatLng = new LatLng (coord.Latitude, coord.Longitude);

            var mapPosition = new CameraPosition.Builder ();
            mapPosition.Target (currentLatLng);
            mapPosition.Zoom (16);
            CameraPosition cameraPosition = mapPosition.Build ();

            CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (cameraPosition);

            map.MoveCamera (cameraUpdate);

            RequestStops (coord, true);
        }

        /// <summary>
        /// Returns true when coord1 is null or the distance from Utils.DistanceFrom is strictly
        /// greater than minimumDistance. With a limit of 500, a distance of exactly 500 gives false
        /// and 501 gives true.
        /// </summary>
        public bool IsMinimumDistanceReached(CLLocationCoordinate2D coord1, CLLocationCoordinate2D coord2, double minimumDistance) {
            if (coord1 == null) { return true; }
            double distance = Utils.DistanceFrom (coord1, coord2);
            if (distance > minimumDistance) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two paths. After a move of more than 500, it fetches stops in the background, merges
        /// them and redraws. Otherwise it only redraws when bus visibility changed. Either way it
        /// ends by refreshing the table at once; a fetch refreshes it again when its stops arrive.
        /// </summary>
        public void RequestStops(
            CLLocationCoordinate2D coord,
            bool all_stops
        ) {
            // lastRequestCoordinate is updated before the fetch, so camera moves during a slow
            // request are measured from the new centre.
            if (IsMinimumDistanceReached (lastRequestCoordinate, coord, 500)){
                lastRequestCoordinate = coord;
                // The map is cleared only when bus visibility flips, because stops already drawn
                // in the current mode are skipped by DisplayStops anyway.
                bool clear_map = all_stops != show_all_stops;
                show_all_stops = all_stops;

                // Filled on the UI thread with stops whose Id is not yet in currentStops.
                List<TransitStop> stopsToAdd = new List<TransitStop> ();
                ThreadPool.QueueUserWorkItem (o => {
                    // Each worker stamps a new id before the blocking call, and the last one
                    // started owns latest_request_id. If request A is still loading when B starts,
                    // A's response no longer matches and is dropped.
                    string request_id = System.Guid.NewGuid().ToString();
                    latest_request_id = request_id.Trim();
                    // NearbyStops echoes the request id back with the stops, which lets the check
                    // below detect a superseded response.
                    Tuple<string, List<TransitStop>> request_tuple = HttpRequest.NearbyStops(request_id, coord);

                    Console.WriteLine("Request Id: " + request_tuple.Item1 + " / " + latest_request_id);
                    if (request_tuple.Item1 == latest_request_id) {
                        Console.WriteLine("-----------");
                        Console.WriteLine("Request Id Successful: " + request_tuple.Item1 + " / " + latest_request_id);
                        Console.WriteLine (coord.Latitude + ", " + coord.Longitude);
                        Console.WriteLine("-----------");

                        List<TransitStop> stops = request_tuple.Item2;

                        // Merging happens on the UI thread so currentStops is only changed there.
                        // The nested loop checks each incoming stop against every known Id.
                        RunOnUiThread(() => {
                            foreach(TransitStop stop in stops) {
                                bool is_in_list = false;
                                foreach(TransitStop s in currentStops) {
                                    if (s.Id == stop.Id) {
                                        is_in_list = true;
                                    }
                                }
                                if (!is_in_list){
                                    stopsToAdd.Add(stop);
                                }
                            }

                            // Add new stops
                            currentStops.AddRange(stopsToAdd);

                            // If drawing throws, one retry runs after 1000 ms without clearing the
                            // map; stops already marked are skipped on the retry.
                            try {
                                DisplayStops(clear_map);
                            } catch ( System.Exception ) {
                                Utils.EasyTimer.SetTimeout (() => {
                                    RunOnUiThread(() => {
                                        DisplayStops(false);
                                    });
                                }, 1000);
                            }

                            // Re-sorts the list now that the merged stops include the new ones.
                            UpdateTable();
                        });
                    }
                });
            } else {
                // We haven't moved much. Show/hide bus icons
                if (all_stops != show_all_stops){
                    show_all_stops = all_stops;

                    RunOnUiThread (() => {
                        DisplayStops(true);
                    });
                }
            }

            // But in both cases, update the table list
            UpdateTable();

        }

        /// <summary>
        /// Adds a marker for each cached stop that has none yet. Clearing first empties both the
        /// map and currentMarkers so every stop is redrawn, and the search-result marker is removed
        /// as well.
        /// </summary>
        public void DisplayStops(bool clear_map) {

            if (clear_map) {
                map.Clear();
                currentMarkers = new Dictionary<string, TransitStop>();
            }


            // A stop is skipped if any current marker already maps to its Id, or if it is a bus
            // stop while buses are hidden.
            foreach(TransitStop stop in currentStops) {
                bool isInList = false;
                foreach(KeyValuePair<string, TransitStop> entry in currentMarkers) {
                    if (entry.Value.Id == stop.Id) {
                        isInList =  true;
                    }
                }
                if (!show_all_stops && stop.TransitMode == "bus") {
                    isInList = true;
                }

                if (!isInList){
                    MarkerOptions mo = new MarkerOptions ();
                    mo.SetPosition (new LatLng (stop.Latitude, stop.Longitude));
                    mo.SetTitle ("SHOWINFO_" + stop.Name);
                    string snip = null;

                    if (stop.TransitMode == "bus") {
                        snip = "Bus stop";
                        if (stop.Lines != null && stop.Lines.Count > 0) {
                            List<string> lines = new List<string>();
                            foreach(TransitLine tl in stop.Lines) {
                                lines.Add(tl.LineName);
                            }
                            snip = string.Join(", ", lines);
                        }
                    } else if (stop.TransitMode == "rail") {
                        snip = "National Rail station";
                    } else if (stop.TransitMode == "tram") {
                        snip = "Tram stop";
                    } else if (stop.TransitMode == "metro") {
                        snip = "Subway station";
                    } else if (stop.TransitMode == "tramlink") {
                        snip = "Tramlink stop";
                    } else if (stop.TransitMode == "dlr") {
                        snip = "Docklands Light Railway station";
                    } else if (stop.TransitMode == "londonunderground") {
                        snip = "London Underground station";
                    } else if (stop.TransitMode == "edinburghtram") {
                        snip = "Edinburgh Trams tram stop";
                    } else if (stop.TransitMode == "manchestermetro") {
                        snip = "Metrolink station";
                    } else if (stop.TransitMode == "midlandmetro") {
                        snip = "Midland Metro tram stop";
                    } else if (stop.TransitMode == "nottinghamtram") {
                        snip = "NEX tram stop";
                    } else if (stop.TransitMode == "sheffieldtram") {
                        snip = "Sheffield Supertram stop";
                    } else if (stop.TransitMode == "sptsubway") {
                        snip = "SPT Subway station";
                    } else if (stop.TransitMode == "tynewearmetro") {
                        snip = "Tyne & Wear Metro station";
                    }

                    mo.SetSnippet (snip);
                    // The icon is centred on the stop's position, and the info window opens near
                    // the icon's top centre.
                    mo.Anchor (0.5f, 0.5f);
                    mo.InfoWindowAnchor (0.45f, 0.0f);

                    // Icon choice is layered: the mode's drawable, then the prefixed-Id bus
                    // variant, then a direction arrow, then an identifier badge. A later rule
                    // wins, so a prefixed bus stop with Direction "NE" uses "bus_ne".
                    int imageResource = markerImages [stop.TransitMode];

                    if (stop.TransitMode == "bus" && stop.Id.StartsWith ("4900")) {
                        imageResource = markerImages["bus_tfl"];
                    }

                    if (stop.TransitMode == "bus" && stop.Direction != null) {
                        imageResource = markerImages["bus_" + stop.Direction.ToLower ()];
                    }

                    // Bus stops with an identifier get a rendered badge: the layout is drawn into
                    // a square of 24 density-independent pixels. At density 2.0 that is
                    // Round(48.0), a 48-pixel bitmap.
                    if (stop.TransitMode == "bus" && stop.Identifier != null) {
                        float factor = Resources.DisplayMetrics.Density;
                        var pixels = (int) System.Math.Round(24f * factor);
                        var identifier = LayoutInflater.Inflate(Resource.Layout.MapMarkerIdentifier, null);
                        var identifierText = identifier.FindViewById<TextView>(Resource.Id.identifier);

                        identifierText.Text = stop.Identifier;
                        var bitmap = Utils.BitmapFromView(identifier, pixels, pixels);
                        mo.InvokeIcon(BitmapDescriptorFactory.FromBitmap(bitmap));
                    } else {
                        mo.InvokeIcon (BitmapDescriptorFactory.FromResource (imageResource));
                    }

                    Marker marker = map.AddMarker(mo);

                    // Recorded so info-window taps find the stop and later passes skip it.
                    currentMarkers.Add(marker.Id, stop);
                }
            }
        }

        /// <summary>
        /// Refreshes the Nearby tab from the current camera target. It reverse-geocodes the centre
        /// for the label on a worker thread and, meanwhile, rebuilds the list from cached stops
        /// sorted by distance.
        /// </summary>
        public void UpdateTable() {

            map_center_image.Alpha = 0.4f;
            CLLocationCoordinate2D map_center = new CLLocationCoordinate2D (map.CameraPosition.Target.Latitude, map.CameraPosition.Target.Longitude);
            Geocoder geocoder = new Geocoder (this);


            // A newer call replaces this id, so only the newest lookup may update the label and
            // restore the pin's alpha.
            string new_geocode_request_id = System.Guid.NewGuid().ToString();
            geocode_request_id = new_geocode_request_id.Trim ();

            ThreadPool.QueueUserWorkItem (o => {
                string address_text = "Unknown address";
                try {
                    // Asks for at most one address and uses its first line. Empty results and any
                    // exception leave "Unknown address".
                    IList<Address> address = geocoder.GetFromLocation(map_center.Latitude, map_center.Longitude, 1);
                    if (address != null && address.Count > 0 && address[0].MaxAddressLineIndex >= 0) {
                        address_text = address[0].GetAddressLine(0);
                    }

                } catch (System.Exception) {

                }

                if (new_geocode_request_id == geocode_request_id) {
                    RunOnUiThread(() => {
                        map_center_image.Alpha = 1;
                        lblNearby.Text = "Nearby: " + address_text;
                    });
                }
            });

            // Only show next 3 stops by default

            List<TransitStop> rail_stops = new List<TransitStop>();
            List<TransitStop> bus_stops = new List<TransitStop>();

            // Distances are recomputed from the current centre on each call and stored on the
            // stop, so they are only valid for the latest centre.
            foreach(TransitStop stop in currentStops) {
                stop.Distance = Utils.DistanceFrom(map_center, stop.Coordinate());
                if (stop.TransitMode == "bus") {
                    bus_stops.Add(stop);
                } else {
                    rail_stops.Add(stop);
                }
            }

            List<TransitStop> closest_rail_stops = rail_stops.OrderBy(o => o.Distance).ToList();
            List<TransitStop> closest_bus_stops = bus_stops.OrderBy(o => o.Distance).ToList();
            List<TransitStop> all_closest_stops = new List<TransitStop>();

            // With buses shown, the list takes up to three rail-type stops within 500, nearest
            // first, and then every bus stop within 500. Rail at 120, 300, 450 and 480 with buses
            // at 50 and 600 gives 120, 300, 450, 50.
            if (show_all_stops){
                foreach(TransitStop stop in closest_rail_stops) {
                    if (stop.Distance < 500 && all_closest_stops.Count < 3) {
                        all_closest_stops.Add(stop);
                    }
                }
                foreach(TransitStop stop in closest_bus_stops) {
                    if (stop.Distance < 500) {
                        all_closest_stops.Add(stop);
                    }
                }
            } else {
                // With buses hidden, every rail-type stop under 3000 is listed with no count
                // limit, in distance order.
                foreach(TransitStop stop in closest_rail_stops) {
                    if (stop.Distance < 3000) {// 2 miles
                        all_closest_stops.Add(stop);
                    }
                }
            }

            // The adapter is created once and keeps that first list; later calls refill it in
            // place and notify the ListView.
            if (tblNearby.Adapter == null) {
                this.tblNearby.Adapter = new NearbyTableAdapter(this, all_closest_stops);
            } else {
                (this.tblNearby.Adapter as NearbyTableAdapter).Refill (all_closest_stops);
            }

        }

        // -----------------------
        // Departure Board - Nearby screen

        public void ShowDepartureBoard (TransitStop stop) {

            // Bus stops open the bus board and "rail" stops open the rail board. Every other stop,
            // prefixed or not, opens the metro board. The stop travels as JSON in the "stop"
            // extra.
            Intent departureBoardIntent = null;
            if (stop.TransitMode == "bus") {
                departureBoardIntent = new Intent (this, typeof(BusDepartureBoardActivity));
            } else if (stop.TransitMode == "rail") {
                departureBoardIntent = new Intent (this, typeof(RailDepartureBoardActivity));
            } else if (stop.Id.StartsWith("9400ZZLU")) {
                departureBoardIntent = new Intent (this, typeof(MetroDepartureBoardActivity));
            } else {
                departureBoardIntent = new Intent (this, typeof(MetroDepartureBoardActivity));
            }

            departureBoardIntent.PutExtra ("stop", JsonConvert.SerializeObject(stop));
            StartActivity (departureBoardIntent);

        }


        // -------------------------
        // Saved Table

        public void UpdatedSavedTable() {

            // First we leave all the boxes hidden, depending on what comes along, we show them
            vwNoSaved.Visibility = ViewStates.Visible;
            tblSavedStops.Visibility = ViewStates.Gone;
            vwSavedAlarms.Visibility = ViewStates.Gone;
            vwSavedJourneys.Visibility = ViewStates.Gone;
            vwSavedLiveProgress.Visibility = ViewStates.Gone;



            // Add favourite stops

            List<TransitStop> stops = new List<TransitStop>();

            // Saved stops come keyed by stop Id, and the rows follow the dictionary's enumeration
            // order.
            Dictionary<string, TransitStop> savedStops = FavouritesHelper.Stop.AllStops ();
            foreach(KeyValuePair<string, TransitStop> entry in savedStops) {
                stops.Add (entry.Value);
            }

            if (stops.Count > 0) {

                // Old rows are removed so each rebuild starts from scratch.
                if (tblSavedStops.ChildCount > 0) {
                    tblSavedStops.RemoveAllViews ();
                }

                foreach (TransitStop stop in stops) {

                    // Create the view
                    View saved_stop_row = LayoutInflater.Inflate(Resource.Layout.HomeScreenSavedStopRow, null);

                    RelativeLayout folder_tab = saved_stop_row.FindViewById<RelativeLayout>(Resource.Id.folder_saved_tab);
                    ImageView saved_icon = saved_stop_row.FindViewById<ImageView>(Resource.Id.saved_icon);
                    TextView saved_identifier = saved_stop_row.FindViewById<TextView>(Resource.Id.saved_identifier);
                    TextView saved_name = saved_stop_row.FindViewById<TextView>(Resource.Id.saved_name);
                    TextView saved_lines = saved_stop_row.FindViewById<TextView>(Resource.Id.saved_lines);
                    ImageButton btn_edit = saved_stop_row.FindViewById<ImageButton>(Resource.Id.btnEditSavedStops);
                    LinearLayout line_edit = saved_stop_row.FindViewById<LinearLayout>(Resource.Id.lineEditSavedStops);

                    line_edit.Visibility = ViewStates.Visible;

                    saved_name.Text = stop.Name;

                    // The mode icon is replaced for prefixed Ids by the same variant the map
                    // marker uses.
                    saved_icon.SetImageResource(Utils.TransitModeIcon(stop.TransitMode, null));

                    if (stop.Id.StartsWith ("4900")) {
                        //London
                        saved_icon.SetImageResource(Resource.Drawable.icon_bus_tfl);
                    }

                    // Each row gets its own popup. Every menu action ends by rebuilding the Saved
                    // tab or, for the planning items, filling a trip end and switching tabs.
                    btn_edit.Click += delegate(object sender, EventArgs e) {
                        Android.Support.V7.Widget.PopupMenu popup = new Android.Support.V7.Widget.PopupMenu(this, btn_edit);
                        popup.Inflate (Resource.Menu.SavedStopsMenu);

                        popup.MenuItemClick += (s1, arg1) => {
                            switch (arg1.Item.ItemId){
                                case Resource.Id.save_stops_btn_top:
                                    MoveSavedStopToTop(stop.Id);
                                    break;
                                case Resource.Id.save_stops_btn_delete:
                                    DeleteSavedStop(stop.Id);                          
                                    break;
                                case Resource.Id.btnPlanJourneyStart:
                                    PlanJourneyUsingSavedStop ("start", stop);
                                    break;
                                case Resource.Id.btnPlanJourneyFinish:
                                    PlanJourneyUsingSavedStop ("finish", stop);
                                    break;
                            }
                            Console.WriteLine ("{0} selected", arg1.Item.TitleFormatted);
                        };

                        popup.Show ();
                    };

                    // Tapping a saved stop opens the same departure board as the map and the
                    // Nearby list.
                    saved_stop_row.Click += delegate(object sender, EventArgs e) {
                        ShowDepartureBoard(stop);
                    };

                    // Add it to the view
                    tblSavedStops.AddView(saved_stop_row, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
                }

                tblSavedStops.Visibility = ViewStates.Visible;
                vwNoSaved.Visibility = ViewStates.Gone;
            }

            // Add favourite alarms

            List<Alarm> alarms = AlarmHelper.GetAll();
            // Alarms reuse the saved-stop row layout with a fixed icon; their only action is
            // delete.
            if (alarms.Count > 0) {

                if (tblSavedAlarms.ChildCount > 0) {
                    tblSavedAlarms.RemoveAllViews ();
                }

                foreach (Alarm alarm in alarms) {
                    // The identifier and lines views are looked up but left as the layout defines
                    // them.
                    View saved_alarm_row = LayoutInflater.Inflate(Resource.Layout.HomeScreenSavedStopRow, null);

                    RelativeLayout folder_tab = saved_alarm_row.FindViewById<RelativeLayout>(Resource.Id.folder_saved_tab);
                    ImageView saved_icon = saved_alarm_row.FindViewById<ImageView>(Resource.Id.saved_icon);
                    TextView saved_identifier = saved_alarm_row.FindViewById<TextView>(Resource.Id.saved_identifier);
                    TextView saved_name = saved_alarm_row.FindViewById<TextView>(Resource.Id.saved_name);
                    TextView saved_lines = saved_alarm_row.FindViewById<TextView>(Resource.Id.saved_lines);
                    ImageButton btn_edit = saved_alarm_row.FindViewById<ImageButton>(Resource.Id.btnEditSavedStops);
                    LinearLayout line_edit = saved_alarm_row.FindViewById<LinearLayout>(Resource.Id.lineEditSavedStops);

                    line_edit.Visibility = ViewStates.Visible;

                    saved_icon.SetImageResource(Resource.Drawable.favorites_alert);
                    saved_name.Text = alarm.Name;

                    btn_edit.Click += delegate(object sender, EventArgs e) {
                        Android.Support.V7.Widget.PopupMenu popup = new Android.Support.V7.Widget.PopupMenu(this, btn_edit);
                        popup.Inflate (Resource.Menu.SavedAlarmsMenu);

                        popup.MenuItemClick += (s1, arg1) => {
                            switch (arg1.Item.ItemId){
                                case Resource.Id.save_stops_btn_delete:
                                    DeleteAlarm(alarm.Id);
                                    break;
                            }
                            Console.WriteLine ("{0} selected", arg1.Item.TitleFormatted);
                        };

                        popup.Show ();
                    };

                    tblSavedAlarms.AddView(saved_alarm_row, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
                }

                vwSavedAlarms.Visibility = ViewStates.Visible;
                vwNoSaved.Visibility = ViewStates.Gone;
            }


            // Add saved journeys
            List<Journey> journeys = new List<Journey>();
            // Saved journeys are a JSON list under "fav:journeys"; a missing key leaves the list
            // empty and the section hidden.
            if (UserSettings.Exists ("fav:journeys")){
                journeys = JsonConvert.DeserializeObject<List<Journey>>(UserSettings.Get.String("fav:journeys"));
            }

            if (journeys.Count > 0) {
                if (tblSavedJourneys.ChildCount > 0) {
                    tblSavedJourneys.RemoveAllViews ();
                }

                foreach (Journey journey in journeys) {
                    View saved_journey_row = LayoutInflater.Inflate(Resource.Layout.HomeScreenSavedStopRow, null);

                    RelativeLayout folder_tab = saved_journey_row.FindViewById<RelativeLayout>(Resource.Id.folder_saved_tab);
                    ImageView saved_icon = saved_journey_row.FindViewById<ImageView>(Resource.Id.saved_icon);
                    TextView saved_identifier = saved_journey_row.FindViewById<TextView>(Resource.Id.saved_identifier);
                    TextView saved_name = saved_journey_row.FindViewById<TextView>(Resource.Id.saved_name);
                    TextView saved_lines = saved_journey_row.FindViewById<TextView>(Resource.Id.saved_lines);
                    ImageButton btn_edit = saved_journey_row.FindViewById<ImageButton>(Resource.Id.btnEditSavedStops);
                    LinearLayout line_edit = saved_journey_row.FindViewById<LinearLayout>(Resource.Id.lineEditSavedStops);

                    line_edit.Visibility = ViewStates.Visible;

                    saved_icon.SetImageResource(Resource.Drawable.trip_saved_trip);
                    // The row names the first leg's start and the last leg's finish in bold, so
                    // each stored journey needs at least one leg.
                    saved_name.TextFormatted = Android.Text.Html.FromHtml ("<b>" + journey.Legs [0].Start.Name + "</b> to<br /><b>" + journey.Legs[journey.Legs.Count - 1].Finish.Name + "</b>");
                    saved_lines.Text = Utils.FormatDate (journey.CreateDate);

                    btn_edit.Click += delegate(object sender, EventArgs e) {
                        Android.Support.V7.Widget.PopupMenu popup = new Android.Support.V7.Widget.PopupMenu(this, btn_edit);
                        // Journeys share the alarms menu resource; only its delete item is
                        // handled.
                        popup.Inflate (Resource.Menu.SavedAlarmsMenu);

                        popup.MenuItemClick += (s1, arg1) => {
                            switch (arg1.Item.ItemId){
                                case Resource.Id.save_stops_btn_delete:
                                    DeleteJourney(journey.Id);
                                    break;
                            }
                            Console.WriteLine ("{0} selected", arg1.Item.TitleFormatted);
                        };

                        popup.Show ();
                    };

                    saved_journey_row.Click += delegate(object sender, EventArgs e) {
                        DisplayItinerary(journey);
                    };

                    // Add it to the view
                    tblSavedJourneys.AddView(saved_journey_row, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

                }
                vwSavedJourneys.Visibility = ViewStates.Visible;
                vwNoSaved.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Hands the id and the root view to AlarmHelper.Deactivate, then rebuilds the Saved tab so
        /// the row disappears.
        /// </summary>
        public void DeleteAlarm(string stop_id) {
            AlarmHelper.Deactivate(stop_id, vwContainer);
            UpdatedSavedTable();
        }

        /// <summary>
        /// Reads the stored list, keeps every journey whose Id differs, writes the result back and
        /// rebuilds. An unknown id rewrites the list unchanged, and a missing key stores an empty
        /// list.
        /// </summary>
        public void DeleteJourney(string journey_id) {
            List<Journey> journeys = new List<Journey>();
            if (UserSettings.Exists ("fav:journeys")){
                journeys = JsonConvert.DeserializeObject<List<Journey>>(UserSettings.Get.String("fav:journeys"));
            }

            List<Journey> filtered_journeys = new List<Journey>();
            foreach (Journey stored_journey in journeys) {
                if (stored_journey.Id != journey_id) {
                    filtered_journeys.Add (stored_journey);
                }
            }

            UserSettings.Set.String("fav:journeys", JsonConvert.SerializeObject(filtered_journeys));

            UpdatedSavedTable ();

            Snackbar.Make (vwContainer, "This trip has been removed from the Saved screen", Snackbar.LengthLong).Show ();
        }

        /// <summary>
        /// Builds a new dictionary with the chosen stop inserted first and the rest after it, and
        /// saves it as JSON under "fav:stops". An id that is not saved only triggers the rebuild.
        /// </summary>
        public void MoveSavedStopToTop(string stop_id) {
            TransitStop stop = null;

            Dictionary<string, TransitStop> savedStops = FavouritesHelper.Stop.AllStops ();
            if (savedStops.ContainsKey(stop_id)) {
                stop = savedStops [stop_id];

                savedStops.Remove (stop_id);

                Dictionary<string, TransitStop> new_saved_stops = new Dictionary<string, TransitStop>();
                new_saved_stops.Add(stop.Id, stop);
                foreach(KeyValuePair<string, TransitStop> entry in savedStops) {
                    new_saved_stops.Add(entry.Key, entry.Value);                
                }

                UserSettings.Set.String("fav:stops",JsonConvert.SerializeObject(new_saved_stops));
            }

            UpdatedSavedTable ();
        }

        /// <summary>
        /// Removes the stop from the saved dictionary and stores it again under "fav:stops"; an
        /// unknown id changes nothing but still rebuilds the tab.
        /// </summary>
        public void DeleteSavedStop(string stop_id) {
            Dictionary<string, TransitStop> savedStops = FavouritesHelper.Stop.AllStops ();
            if (savedStops.ContainsKey(stop_id)) {
                savedStops.Remove (stop_id);
                UserSettings.Set.String("fav:stops",JsonConvert.SerializeObject(savedStops));
            }
            UpdatedSavedTable ();
        }


        // ------------------------
        // Plan trip side

        public void PlanJourneyUsingSavedStop(string direction, TransitStop stop) {
            // Only "start" or "finish" set an end; any other direction just refreshes. Page 2 is
            // the Plan trip tab, reached with a smooth scroll.
            if (direction == "start") {
                jp_start = new Placemark (stop.Name, stop.Latitude, stop.Longitude);
            } else if (direction == "finish") {
                jp_finish = new Placemark (stop.Name, stop.Latitude, stop.Longitude);
            }
            JP_RefreshValues ();
            pager.SetCurrentItem (2, true);
        }

        /// <summary>
        /// Rebuilds the places list in a fixed order: Home, Work, any custom places from
        /// "myplaces", then an "+ Add new place" entry. Home and Work placeholders carry the ids
        /// "HOME" and "WORK" until a stored place replaces them.
        /// </summary>
        public void JP_UpdatePlacesTable () {
            // First rebuild the places list from UserSettings

            List<Placemark> places = new List<Placemark> ();

            Placemark home = new Placemark ();
            home.Id = "HOME";
            home.Name = "Home";
            if (UserSettings.Exists ("myplaces_home")){
                home = JsonConvert.DeserializeObject<Placemark>(UserSettings.Get.String("myplaces_home"));
            }
            places.Add (home);

            Placemark work = new Placemark ();
            work.Id = "WORK";
            work.Name = "Work";
            if (UserSettings.Exists ("myplaces_work")){
                work = JsonConvert.DeserializeObject<Placemark>(UserSettings.Get.String("myplaces_work"));
            }
            places.Add (work);

            if (UserSettings.Exists ("myplaces")){
                List<Placemark> added_places = JsonConvert.DeserializeObject<List<Placemark>>(UserSettings.Get.String("myplaces"));
                places.AddRange (added_places);
            }

            Placemark new_place = new Placemark ();
            new_place.Id = "NEW";
            new_place.Name = "+ Add new place";
            places.Add (new_place);



            // Rows are removed first so repeated calls from OnResume and DeletePlace do not stack
            // duplicates.
            if (tblPlaces.ChildCount > 0) {
                tblPlaces.RemoveAllViews ();
            }

            foreach (Placemark p in places) {
                View row = LayoutInflater.Inflate(Resource.Layout.HomeScreenSavedStopRow, null);

                RelativeLayout folder_tab = row.FindViewById<RelativeLayout>(Resource.Id.folder_saved_tab);
                ImageView icon = row.FindViewById<ImageView>(Resource.Id.saved_icon);
                TextView identifier = row.FindViewById<TextView>(Resource.Id.saved_identifier);
                TextView name = row.FindViewById<TextView>(Resource.Id.saved_name);
                TextView lines = row.FindViewById<TextView>(Resource.Id.saved_lines);
                ImageButton btn_edit = row.FindViewById<ImageButton>(Resource.Id.btnEditSavedStops);
                LinearLayout line_edit = row.FindViewById<LinearLayout>(Resource.Id.lineEditSavedStops);

                line_edit.Visibility = ViewStates.Visible;

                icon.SetImageResource (Resource.Drawable.trip_saved_location);
                name.Text = p.Name;

                // HOME and WORK rows get action labels instead of the stored name.
                if (p.Id == "HOME") {
                    name.Text = "Take me home";
                }
                if (p.Id == "WORK") {
                    name.Text = "Take me to work";
                }

                // A latitude of 0 marks a place as not yet set. Its label gets a red "- Set"
                // suffix and its menu button is hidden.
                if (p.Latitude == 0) {
                    name.TextFormatted = Android.Text.Html.FromHtml (name.Text + " <b><font color='red'> - Set</font></b>");
                    btn_edit.Visibility = ViewStates.Invisible;
                }

                // The NEW entry's plain text replaces any "- Set" formatting applied above, and
                // its row is faded to 0.6 alpha.
                if (p.Id == "NEW") {
                    name.Text = "+ Add new place";
                    row.Alpha = 0.6f;
                }

                if (p.Address != null) {
                    lines.Text = p.Address;
                    lines.Visibility = ViewStates.Visible;
                }

                tblPlaces.AddView(row, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

                row.Click += (object sender, EventArgs e) => {
                    // A place with positive latitude plans a trip from "My location" to it, but
                    // only when a current location is known. Any other place opens
                    // EditPlaceActivity with its id and name so it can be filled in.
                    if (p.Latitude > 0) {
                        if (Global.CurrentLocation != null) {
                            Placemark myLocation = new Placemark();
                            myLocation.Id = "MYLOCATION";
                            myLocation.Name = "My location";
                            myLocation.Latitude = Global.CurrentLocation.Latitude;
                            myLocation.Longitude = Global.CurrentLocation.Longitude;

                            jp_start = myLocation;
                            jp_finish = p;

                            JP_RefreshValues();
                        }
                    } else {
                        Intent editPlaceIntent = new Intent (this, typeof(EditPlaceActivity));
                        editPlaceIntent.PutExtra ("id", p.Id);
                        editPlaceIntent.PutExtra ("name", p.Name);
                        StartActivity (editPlaceIntent);
                    }
                };

                // The row menu offers edit, which opens the same editor as an unset row, and
                // delete.
                btn_edit.Click += delegate(object sender, EventArgs e) {
                    Android.Support.V7.Widget.PopupMenu popup = new Android.Support.V7.Widget.PopupMenu(this, btn_edit);
                    popup.Inflate (Resource.Menu.SavedPlacesMenu);

                    popup.MenuItemClick += (s1, arg1) => {
                        switch (arg1.Item.ItemId){
                            case Resource.Id.btnEditSavedPlacesModify:
                                EditPlace(p);
                                break;
                            case Resource.Id.save_stops_btn_delete:
                                DeletePlace(p);
                                break;
                        }
                        Console.WriteLine ("{0} selected", arg1.Item.TitleFormatted);
                    };

                    popup.Show ();
                };
            }
        }

        public void EditPlace(Placemark p) {
            Intent editPlaceIntent = new Intent (this, typeof(EditPlaceActivity));
            editPlaceIntent.PutExtra ("id", p.Id);
            editPlaceIntent.PutExtra ("name", p.Name);
            StartActivity (editPlaceIntent);
        }

        /// <summary>
        /// Home and Work are removed by deleting their own settings keys. Other places are filtered
        /// out of the "myplaces" list by Id and the rest written back. The table is then rebuilt.
        /// </summary>
        public void DeletePlace(Placemark p) {
            if (p.Id == "HOME"){
                UserSettings.Delete("myplaces_home");
            }else if (p.Id == "WORK"){
                UserSettings.Delete("myplaces_work");
            } else {
                List<Placemark> places = new List<Placemark>();
                if (UserSettings.Exists ("myplaces")){
                    places = JsonConvert.DeserializeObject<List<Placemark>>(UserSettings.Get.String("myplaces"));
                }

                List<Placemark> new_places = new List<Placemark>();
                foreach(Placemark pl in places) {
                    if (pl.Id != p.Id) {
                        new_places.Add (pl);
                    }
                }

                UserSettings.Set.String("myplaces", JsonConvert.SerializeObject(new_places));
            }

            JP_UpdatePlacesTable();
        }

        /// <summary>
        /// Resets both labels to their prompts, then shows set ends in bold. It clamps the trip
        /// time to now, writes the date label and starts a search when both ends exist. Since every
        /// caller comes here, any change to an end, the date or the options re-runs the search.
        /// </summary>
        public void JP_RefreshValues () {
            lblPlanTripStart.Text = "Tap to enter start location";
            lblPlanTripStart.SetTypeface(null, TypefaceStyle.Normal);
            lblPlanTripFinish.Text = "Tap to enter destination";
            lblPlanTripFinish.SetTypeface(null, TypefaceStyle.Normal);

            if (jp_start != null) {
                lblPlanTripStart.Text = jp_start.Name;
                lblPlanTripStart.SetTypeface(null, TypefaceStyle.Bold);
            }
            if (jp_finish != null) {
                lblPlanTripFinish.Text = jp_finish.Name;
                lblPlanTripFinish.SetTypeface(null, TypefaceStyle.Bold);
            }
            // A past or default time becomes now, so a trip is never planned for a time already
            // gone.
            if (jp_date < DateTime.Now) {
                jp_date = DateTime.Now;
            }

            string dateText = "leave ";
            if (jp_date_mode == "arrive") {
                dateText = "arrive ";
            }
            lblPlanTripDate.Text = dateText + Utils.FormatDate (jp_date);

            if (jp_start != null && jp_finish != null) {
                DisplayTripResults ();
            }

        }

        /// <summary>
        /// Shows the date, time and leave/arrive dialog. The pickers start from jp_date, and Done
        /// composes the new time from the picked date plus the picked hour and minute.
        /// </summary>
        public void JP_ShowDatepicker () {
            temp_time_mode = null;

            View view = LayoutInflater.Inflate(Resource.Layout.HomeScreenPlanTripDateDialog, null);

            DatePicker datepicker = view.FindViewById<DatePicker> (Resource.Id.datepicker);
            TimePicker timepicker = view.FindViewById<TimePicker> (Resource.Id.timepicker);

            LinearLayout btnLeave = view.FindViewById<LinearLayout> (Resource.Id.btnLeave);
            LinearLayout btnArrive = view.FindViewById<LinearLayout> (Resource.Id.btnArrive);
            LinearLayout indicatorDepart = view.FindViewById<LinearLayout> (Resource.Id.indicatorDepart);
            LinearLayout indicatorArrive = view.FindViewById<LinearLayout> (Resource.Id.indicatorArrive);

            // Only the indicator for the current mode is shown when the dialog opens.
            indicatorDepart.Visibility = ViewStates.Invisible;
            indicatorArrive.Visibility = ViewStates.Invisible;

            if (jp_date_mode == "depart") {
                indicatorDepart.Visibility = ViewStates.Visible;
            } else if (jp_date_mode == "arrive") {
                indicatorArrive.Visibility = ViewStates.Visible;
            }

            // Leave/Arrive taps only move the indicator and set temp_time_mode; nothing is
            // committed before Done.
            btnLeave.Click += (s, ex) => {
                temp_time_mode = "depart";
                indicatorDepart.Visibility = ViewStates.Visible;
                indicatorArrive.Visibility = ViewStates.Invisible;
            };

            btnArrive.Click += (s, ex) => {
                temp_time_mode = "arrive";
                indicatorDepart.Visibility = ViewStates.Invisible;
                indicatorArrive.Visibility = ViewStates.Visible;
            };

            datepicker.DateTime = jp_date.Date;
            // TimePicker uses Java Integer values, hence the boxing here and the parse through
            // ToString on Done.
            timepicker.CurrentHour = new Integer (jp_date.Hour);
            timepicker.CurrentMinute = new Integer (jp_date.Minute);

            AlertDialog.Builder alert = new AlertDialog.Builder (this);
            alert.SetView (view);

            alert.SetPositiveButton ("Done", (senderAlert, args) => {
                // Seconds are dropped: picking 14:05 gives the chosen date at midnight plus 14
                // hours plus 5 minutes.
                jp_date = datepicker.DateTime.Date;

                jp_date = jp_date.AddHours (int.Parse (timepicker.CurrentHour.ToString()));
                jp_date = jp_date.AddMinutes (int.Parse (timepicker.CurrentMinute.ToString()));
                // The mode changes only if Leave or Arrive was tapped during this dialog.
                if (temp_time_mode != null) {
                    jp_date_mode = temp_time_mode;
                    temp_time_mode = null;
                }
                JP_RefreshValues();
            });
            alert.SetNegativeButton ("Cancel", (senderAlert, args) => {

            });

            alert.Show ();
        }

        /// <summary>
        /// Shows the mode switches and route radio buttons, prefilled from the Global preferences.
        /// Done writes them back to Global and re-runs the search.
        /// </summary>
        public void JP_ShowOptions () {
            View view = LayoutInflater.Inflate(Resource.Layout.HomeScreenPlanTripOptions, null);

            SwitchCompat switch_bus = view.FindViewById<SwitchCompat> (Resource.Id.switch_bus);
            SwitchCompat switch_train = view.FindViewById<SwitchCompat> (Resource.Id.switch_train);
            SwitchCompat switch_subway = view.FindViewById<SwitchCompat> (Resource.Id.switch_subway);
            SwitchCompat switch_tram = view.FindViewById<SwitchCompat> (Resource.Id.switch_tram);

            RadioButton rdoLessWalking =view.FindViewById<RadioButton> (Resource.Id.rdoLessWalking);
            RadioButton rdoBestRoute = view.FindViewById<RadioButton> (Resource.Id.rdoBestRoute);
            RadioButton rdoFewerTransfers = view.FindViewById<RadioButton> (Resource.Id.rdoFewerTransfers);

            foreach(string mode in Global.PreferredTransitModes) {
                if (mode == "train") {
                    switch_train.Checked = true;
                }
                if (mode == "bus") {
                    switch_bus.Checked = true;
                }
                if (mode == "subway") {
                    switch_subway.Checked = true;
                }
                if (mode == "tram") {
                    switch_tram.Checked = true;
                }
            }

            // Any route value other than the two named ones shows as best route.
            if (Global.PreferredTransitRoute == "less_walking") {
                rdoLessWalking.Checked = true;
            } else if (Global.PreferredTransitRoute == "fewer_transfers") {
                rdoFewerTransfers.Checked = true;
            } else {
                rdoBestRoute.Checked = true;
            }

            AlertDialog.Builder alert = new AlertDialog.Builder (this);
            alert.SetView (view);
            alert.SetPositiveButton ("Done", (senderAlert, args) => {
                List<string> preferred_modes = new List<string>();
                if (switch_train.Checked) {
                    preferred_modes.Add ("train");
                }
                if (switch_bus.Checked) {
                    preferred_modes.Add ("bus");
                }
                if (switch_subway.Checked) {
                    preferred_modes.Add ("subway");
                }
                if (switch_tram.Checked) {
                    preferred_modes.Add ("tram");
                }
                // Turning every switch off is treated as allowing all four modes.
                if (preferred_modes.Count == 0) {
                    preferred_modes = new List<string>() {"train", "bus", "subway", "tram"};
                }

                Global.PreferredTransitModes = preferred_modes;
                if (rdoBestRoute.Checked) {
                    Global.PreferredTransitRoute = "best";
                } else if (rdoFewerTransfers.Checked) {
                    Global.PreferredTransitRoute = "fewer_transfers";
                } else if (rdoLessWalking.Checked) {
                    Global.PreferredTransitRoute = "less_walking";
                }

                JP_RefreshValues();
            });
            alert.SetNegativeButton ("Cancel", (senderAlert, args) => {
            });

            alert.Show ();
        }

        public void DisplayTripResults () {

            vwPlanTripPlaces.Visibility = ViewStates.Gone;
            vwPlanTripLoading.Visibility = ViewStates.Visible;
            vwPlanTripError.Visibility = ViewStates.Gone;
            vwPlanTripTable.Visibility = ViewStates.Gone;

            // The request runs on a pool thread. PlanTrip gets a result callback and a failure
            // callback, and each moves to the UI thread before touching views.
            ThreadPool.QueueUserWorkItem (o => {
                HttpRequest.PlanTrip (jp_start, jp_finish, jp_date, jp_date_mode,
                    (List<Journey> resp) => {
                        RunOnUiThread (() => {
                            // A non-empty result gets a new adapter and slides in. An empty one
                            // shows the same message as a failed request.
                            if (resp.Count > 0){
                                tblPlanTripResults.Adapter = new JourneyAdapter(this, resp);
                                vwPlanTripLoading.Visibility = ViewStates.Gone;
                                vwPlanTripError.Visibility = ViewStates.Gone;
                                vwPlanTripTable.Visibility = ViewStates.Visible;

                                Animation animation = AnimationUtils.LoadAnimation(this, Resource.Animation.layouttableslide);
                                tblPlanTripResults.StartAnimation(animation);

                            } else {
                                vwPlanTripLoading.Visibility = ViewStates.Gone;
                                vwPlanTripError.Visibility = ViewStates.Visible;
                                vwPlanTripTable.Visibility = ViewStates.Gone;
                                lblPlanTripError.Text = "Sorry, we couldn't find any journeys that match";
                            }
                        });
                    },
                    () => {
                        RunOnUiThread (() => {
                            vwPlanTripLoading.Visibility = ViewStates.Gone;
                            vwPlanTripError.Visibility = ViewStates.Visible;
                            vwPlanTripTable.Visibility = ViewStates.Gone;
                            lblPlanTripError.Text = "Sorry, we couldn't find any journeys that match";
                        });
                    }
                );
            });
		}

        // ---- Display Journey Itinerary
        public void DisplayItinerary (Journey j) {
            // The journey is passed to the itinerary screen as JSON in the "journey" extra.
            Intent itineraryIntent = new Intent (this, typeof(TripItineraryActivity));
            itineraryIntent.PutExtra ("journey", JsonConvert.SerializeObject(j));
            StartActivity (itineraryIntent);
        }

        /// <summary>
        /// Reacts to GPS_UPDATED broadcasts by centring the map once per activity instance and
        /// filling an empty trip start with "My location". It reads Global.CurrentLocation and
        /// reaches the activity only through MainActivity.instance.
        /// </summary>
        [BroadcastReceiver()]
        public class LocationBroadcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Action name shared by the registration IntentFilter and the check in OnReceive.
            /// </summary>
            public static readonly string GPS_UPDATED = "GPS_UPDATED";

            public LocationBroadcastReceiver () {
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == GPS_UPDATED){
                    if (MainActivity.instance != null) {

                        // app_started makes the first update centre the map; later updates leave
                        // the camera where the user put it.
                        if (!MainActivity.instance.app_started){
                            MainActivity.instance.MoveMap(Global.CurrentLocation);
                            MainActivity.instance.app_started = true;
                        }

                        // Fills the start only while it is empty, so a start the user chose stays.
                        // If both ends end up set, the refresh starts a search.
                        if (MainActivity.instance.jp_start == null){
                            Placemark jp_start = new Placemark();
                            jp_start.Id = "MYLOCATION";
                            jp_start.Name = "My location";
                            jp_start.Latitude = Global.CurrentLocation.Latitude;
                            jp_start.Longitude = Global.CurrentLocation.Longitude;
                            MainActivity.instance.jp_start = jp_start;
                            MainActivity.instance.JP_RefreshValues();
                        }

                    }
                }
                
            }
        }

        /// <summary>
        /// ListView adapter over the Nearby stops, with Refill replacing its contents in place.
        /// </summary>
        public class NearbyTableAdapter : BaseAdapter<TransitStop> {

            List<TransitStop> items;
            Activity context;

            public NearbyTableAdapter(Activity context, List<TransitStop> items) : base()
            {
                this.context = context;
                this.items = items;
            }

            /// <summary>
            /// Row ids are list positions, so they have no stable link to a stop.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override TransitStop this[int position] {
                get { return items[position]; }
            }
            public override int Count {
                get { return items.Count; }
            }

            /// <summary>
            /// Empties the held list, copies the new stops into it and tells the ListView to
            /// redraw.
            /// </summary>
            public void Refill(List<TransitStop> new_items){
                items.Clear();
                items.AddRange(new_items);
                NotifyDataSetChanged ();
            }

            public override View GetView(int position, View convertView, ViewGroup parent) {
                
                TransitStop stop = items[position];

                View view = convertView;

                // A new row is inflated for every call, and convertView is not reused.
                view = context.LayoutInflater.Inflate(Resource.Layout.HomeScreenStopRow, null);

                RelativeLayout folder_tab = view.FindViewById<RelativeLayout>(Resource.Id.folder_saved_tab);
                ImageView saved_icon = view.FindViewById<ImageView>(Resource.Id.saved_icon);
                TextView saved_identifier = view.FindViewById<TextView>(Resource.Id.saved_identifier);
                TextView saved_name = view.FindViewById<TextView>(Resource.Id.saved_name);
                TextView saved_lines = view.FindViewById<TextView>(Resource.Id.saved_lines);

                LinearLayout vwDistance = view.FindViewById<LinearLayout>(Resource.Id.vwDistance);
                ImageView imgDistance = view.FindViewById<ImageView>(Resource.Id.imgDistance);
                TextView lblDistance = view.FindViewById<TextView>(Resource.Id.lblDistance);

                saved_name.Text = stop.Name;
                System.String sub_title = null;

                // Icon layering: the mode's icon, then the prefixed-Id bus variant, then the
                // identifier badge if the stop has an identifier.
                saved_icon.SetImageResource(Utils.TransitModeIcon(stop.TransitMode, null));

                if (stop.TransitMode == "bus"){
                    if (stop.Id.StartsWith ("4900")) {
                        //London
                        saved_icon.SetImageResource(Resource.Drawable.icon_bus_tfl);
                    }
                    if (stop.Identifier != null){
                        saved_identifier.Text = stop.Identifier;
                        saved_icon.SetImageResource(Resource.Drawable.icon_bus_identifier);
                    }

                    sub_title = "Bus stop";
                    List<System.String> line_names = new List<System.String>();
                    // Lines is read without a null check. Zero lines give "Bus stop", one gives
                    // "Bus stop for service 7", and two give "Bus stop for services 7, 12".
                    if (stop.Lines.Count > 0) {
                        foreach (TransitLine tl in stop.Lines) {
                            line_names.Add(tl.LineName);
                        }
                    }
                    if (stop.Lines.Count > 1) {
                        sub_title = "Bus stop for services " + System.String.Join (", ", line_names);
                    } else if (stop.Lines.Count == 1) {
                        sub_title = "Bus stop for service " + line_names[0];
                    }

                } else if (stop.TransitMode == "rail") {
                    sub_title = "National Rail station";
                } else if (stop.TransitMode == "tram") {
                    sub_title = "Tram stop";
                } else if (stop.TransitMode == "metro") {
                    sub_title = "Subway station";
                } else if (stop.TransitMode == "tramlink") {
                    sub_title = "Tramlink stop";
                } else if (stop.TransitMode == "dlr") {
                    sub_title = "Docklands Light Railway station";
                } else if (stop.TransitMode == "londonunderground") {
                    sub_title = "London Underground station";
                } else if (stop.TransitMode == "edinburghtram") {
                    sub_title = "Edinburgh Trams tram stop";
                } else if (stop.TransitMode == "manchestermetro") {
                    sub_title = "Metrolink station";
                } else if (stop.TransitMode == "midlandmetro") {
                    sub_title = "Midland Metro tram stop";
                } else if (stop.TransitMode == "nottinghamtram") {
                    sub_title = "NEX tram stop";
                } else if (stop.TransitMode == "sheffieldtram") {
                    sub_title = "Sheffield Supertram stop";
                } else if (stop.TransitMode == "sptsubway") {
                    sub_title = "SPT Subway station";
                } else if (stop.TransitMode == "tynewearmetro") {
                    sub_title = "Tyne & Wear Metro station";
                }

                // Only known modes get a subtitle; other modes keep the line view as the layout
                // defines it.
                if (sub_title != null) {
                    saved_lines.Text = sub_title ;
                    saved_lines.Visibility = ViewStates.Visible;
                }

                // Utils.ShowDistanceIcon fills the distance views from the stop's coordinate.
                Utils.ShowDistanceIcon(stop.Coordinate(), vwDistance, imgDistance, lblDistance);

                // The click handler casts the context to MainActivity, so this adapter must be
                // used from that activity.
                view.Click += delegate(object sender, EventArgs e) {
                    (context as MainActivity).ShowDepartureBoard(stop);
                };

                return view;
            }
        }

        /// <summary>
        /// ListView adapter for trip-plan results. Each row shows times, duration, walking minutes
        /// and one icon per non-walking leg.
        /// </summary>
        public class JourneyAdapter : BaseAdapter<Journey> {

            List<Journey> items;
            Activity context;

            public JourneyAdapter (Activity context, List<Journey> items) : base()
            {
                this.context = context;
                this.items = items;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Journey this [int position] {
                get { return items [position]; }
            }

            public override int Count {
                get { return items.Count; }
            }

            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                Journey journey = items [position];
                View view = convertView;

                // A new row is inflated on every call, so icons are never added to a reused row
                // twice.
                view = context.LayoutInflater.Inflate (Resource.Layout.HomeScreenPlanTripRow, null);

                LinearLayout vwContainer = view.FindViewById<LinearLayout> (Resource.Id.vwContainer);
                TextView lblTripStart = view.FindViewById<TextView> (Resource.Id.lblTripStart);
                TextView lblTripFinish = view.FindViewById<TextView> (Resource.Id.lblTripFinish);
                TextView lblTripDuration = view.FindViewById<TextView> (Resource.Id.lblTripDuration);
                TextView lblTripDurationUnits = view.FindViewById<TextView> (Resource.Id.lblTripDurationUnits);
                TextView lblWalkTime = view.FindViewById<TextView> (Resource.Id.lblWalkTime);
                ViewGroup tblIcons = view.FindViewById<ViewGroup> (Resource.Id.tblIcons);


                double minutes_walking = 0;

                // Times use the 24-hour HH:mm format.
                lblTripStart.Text = journey.StartTime.ToString("HH:mm");
                lblTripFinish.Text = " - " + journey.FinishTime.ToString ("HH:mm");
                lblTripDuration.Text = journey.Duration.ToString ();
                // Durations of 60 or more switch to hours and minutes, so 135 shows "2h 15m" and
                // the separate units label is hidden.
                if (journey.Duration > 59) {
                    lblTripDuration.Text = System.Math.Floor((journey.Duration / 60)).ToString () + "h " + (journey.Duration % 60).ToString () + "m";
                    lblTripDurationUnits.Visibility = ViewStates.Gone;
                }


                // Walking legs add up into minutes_walking and get no icon; every other leg
                // becomes one icon in order.
                List<JourneyLeg> legs = new List<JourneyLeg> ();
                foreach (JourneyLeg jl in journey.Legs) {
                    if (jl.Mode == "walk") {
                        minutes_walking += (jl.Finish.Time - jl.Start.Time).TotalMinutes;
                    } else {
                        legs.Add (jl);
                    }
                }

                for (int i = 0; i < legs.Count; i++) {
                    var leg = legs [i];

                    View table_icon = context.LayoutInflater.Inflate (Resource.Layout.HomeScreenPlanTripIcon, null);

                    ImageView icon = table_icon.FindViewById<ImageView> (Resource.Id.saved_icon);
                    TextView number = table_icon.FindViewById<TextView> (Resource.Id.transport_number);
                    ImageView arrow = table_icon.FindViewById<ImageView> (Resource.Id.trip_icon_right);

                    icon.SetImageResource (Utils.TransitModeIcon (leg.Mode, leg.LineName));
                    number.Visibility = ViewStates.Gone;


                    // Any mode containing "bus" shows its line name beside the icon.
                    if (leg.Mode.Contains ("bus")) {
                        number.Text = leg.LineName;
                        number.Visibility = ViewStates.Visible;
                    }

                    // The arrow after the last icon is hidden, so arrows only appear between legs.
                    if (i == (legs.Count - 1)) {
                        arrow.Visibility = ViewStates.Gone;
                    }

                    tblIcons.AddView (table_icon, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                }

                // Math.Round uses round-half-to-even, so 7.4 shows "7 min" and 4.5 shows "4 min".
                lblWalkTime.Text = System.Math.Round (minutes_walking).ToString () + " min";

                // Opens the itinerary screen for the tapped journey, through the same cast to
                // MainActivity as the Nearby adapter.
                view.Click += delegate(object sender, EventArgs e) {
                    ((context as MainActivity)).DisplayItinerary(journey);
                };

                return view;
            }
        }

        /// <summary>
        /// Pager adapter that hands back the three tab views already in the activity layout instead
        /// of creating pages. It also animates the tab bar colour and calls TrackView when a page
        /// becomes primary.
        /// </summary>
        public class TabAdapter : PagerAdapter {
            MainActivity screen;
            /// <summary>
            /// Titles by page index; Count comes from this array, so the pager has exactly three
            /// pages.
            /// </summary>
            string[] Titles = new string[] { "Nearest", "Saved", "Plan trip" };

            /// <summary>
            /// Colour the tab bar is animating toward, or showing. It starts at the Nearest colour
            /// to match OnCreate.
            /// </summary>
            Android.Graphics.Color last_used_color;

            public TabAdapter(MainActivity s) {
                screen = s;
                last_used_color = screen.Resources.GetColor (Resource.Color.tab_nearest);
            }

            public override ICharSequence GetPageTitleFormatted(int position) {
                return new Java.Lang.String(Titles[position]);
            }

            #region implemented abstract members of PagerAdapter
            public override int Count { get { return Titles.Length; } }
            /// <summary>
            /// Returns the existing view for the position without adding it to the container;
            /// positions beyond 2 return null.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(Android.Views.View container, int position) {
                if (position == 0){
                    return screen.FindViewById<FrameLayout>(Resource.Id.vwNearestTab);
                }else if (position == 1){
                    return screen.FindViewById<FrameLayout>(Resource.Id.vwSavedTab);
                }else if (position == 2){
                    return screen.FindViewById<LinearLayout>(Resource.Id.vwPlanTripTab);
                }
                return null;
            }


            /// <summary>
            /// The pages belong to the activity layout, so there is nothing to finish or destroy
            /// here.
            /// </summary>
            public override void FinishUpdate(View container) {}
            public override void DestroyItem(View container, int position, Java.Lang.Object obj) { }
            /// <summary>
            /// Picks the page's colour and, if it differs from the last one, animates the tab bar
            /// toward it. It calls TrackView on every call, with no check that the page changed.
            /// </summary>
            public override void SetPrimaryItem(View container, int position, Java.Lang.Object obj) {
                Android.Graphics.Color new_color = screen.Resources.GetColor (Resource.Color.tab_nearest);
                if (position == 1) {
                    new_color = screen.Resources.GetColor (Resource.Color.tab_saved);
                } else if (position == 2) {
                    new_color = screen.Resources.GetColor (Resource.Color.tab_plan_trip);
                }
                // last_used_color moves to the target before the animation runs, so a quick second
                // change starts from the new target rather than the colour on screen.
                if (new_color != last_used_color) {
                    float[] from = new float[3], to =  new float[3];
                    Android.Graphics.Color.ColorToHSV(last_used_color, from);
                    Android.Graphics.Color.ColorToHSV(new_color, to);

                    last_used_color = new_color;

                    ValueAnimator anim = ValueAnimator.OfFloat(0, 1);
                    anim.SetDuration(300);

                    float[] hsv  = new float[3];

                    // Hue, saturation and value are each interpolated linearly. A hue moving from
                    // 200 to 40 is at 120 halfway, passing through the hues in between rather than
                    // taking the shorter way round.
                    anim.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) => {
                        hsv[0] = from[0] + (to[0] - from[0])*anim.AnimatedFraction;
                        hsv[1] = from[1] + (to[1] - from[1])*anim.AnimatedFraction;
                        hsv[2] = from[2] + (to[2] - from[2])*anim.AnimatedFraction;
                        screen.tabs.SetBackgroundColor(Android.Graphics.Color.HSVToColor(hsv));
                    };
                    anim.Start();
                }

                if (position == 0) {
                    screen.TrackView ("Nearest");
                } else if (position == 1) {
                    screen.TrackView ("Saved");
                } else if (position == 2) {
                    screen.TrackView ("Plan trip");
                }
            }
            /// <summary>
            /// Pages are the layout views themselves, so a page matches a view by reference.
            /// </summary>
            public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object obj) {
                return view == obj as View;
            }
            #endregion
        }
    }
}

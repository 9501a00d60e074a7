/*
 * Lets the user pick a place, which is returned through Global.SearchResult. The default list
 * shows a current-location row and recent searches. A query of three or more trimmed characters,
 * or a submit, starts two background lookups: the platform Geocoder limited to a bounding box, and
 * a REST station_search. Both append under a lock to nearby_search_results and redraw the list
 * from a snapshot. A GUID stored in geocode_request_id lets a lookup discard its results once a
 * newer search has started or the query has been cleared. Picking a row stores it, saves
 * non-location picks to recent searches in UserSettings, and closes the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using System;
using System.Threading;
using System.Collections.Generic;
using Android.Locations;
using Android.Graphics.Drawables;
using Newtonsoft.Json;
using static ZenviLin.Utils;
using Java.Lang;

namespace ZenviLin
{
    [Activity(Label = "SearchActivity")]
    public class SearchActivity : BaseActivity
    {

        LinearLayout container;

        Android.Support.V7.Widget.SearchView searchbar;

        FrameLayout frameLoading, frameResults;
        ListView tblView;

        /// <summary>
        /// Id of the newest search. Workers compare it with their own copy before using results.
        /// Null means no search is current.
        /// </summary>
        string geocode_request_id;

        /// <summary>
        /// Replaced by each Search call and filled by both background workers. Access is guarded by
        /// locking the list itself.
        /// </summary>
        List<SearchResult> nearby_search_results;

        /// <summary>
        /// Rows whose Id is "HEADER" render as section headers with the upper-cased name. All other
        /// rows are selectable results.
        /// </summary>
        public class TableAdapter : BaseAdapter<SearchResult> {
            private List<SearchResult> items;
            private Activity context;
            public TableAdapter(Activity context, List<SearchResult> items) {
                this.context = context;
                this.items = items;
            }

            public override long GetItemId (int position){
                return position;
            }
            public override SearchResult this [int position] {
                get { return this.items[position]; }
            }
            public override int Count {
                get { return this.items.Count; }
            }

            public override View GetView (int position, View convertView, ViewGroup parent) {
                SearchResult item = this.items [position];

                View view = convertView;// re-use an existing view, if one is available

                if (item.Id == "HEADER") {
                    view = this.context.LayoutInflater.Inflate (Resource.Layout.SearchResultsSectionHeader, null);

                    TextView title = view.FindViewById<TextView> (Resource.Id.lblHeader);
                    title.Text = item.Name.ToUpper();

                } else {
                    view = this.context.LayoutInflater.Inflate (Resource.Layout.SearchResultsRow, null);

                    RelativeLayout container = view.FindViewById<RelativeLayout> (Resource.Id.container);
                    ImageView icon = view.FindViewById<ImageView> (Resource.Id.ImageView01);
                    TextView label = view.FindViewById<TextView> (Resource.Id.textView1);
                    TextView subLabel = view.FindViewById<TextView> (Resource.Id.textView2);
                    TextView transitModeLabel = view.FindViewById<TextView> (Resource.Id.transitModeLabel);

                    LinearLayout badge = view.FindViewById<LinearLayout> (Resource.Id.Badge);
                    ImageView badge_icon = view.FindViewById<ImageView> (Resource.Id.badge_icon);
                    TextView badge_label = view.FindViewById<TextView> (Resource.Id.badge_label);

                    subLabel.Text = item.Name;
                    icon.SetImageResource(Resource.Drawable.ArrowIconGrey);

					// Stop results take their icon drawable (Key) and mode text (Value) from
					// Utils.TransitModeIcon.
					if (item.Id != null && item.PlaceType == "stop") {

						System.Collections.Generic.KeyValuePair<int, string> result = Utils.TransitModeIcon (item.Id);
						icon.SetImageResource (result.Key);
						transitModeLabel.Text = result.Value;
						transitModeLabel.Visibility = ViewStates.Visible;
					}

                    // The current-location row shows a map pin and no distance badge. Every other
                    // row gets a distance badge from its coordinate.
                    if (item.Id == "MYLOCATION") {
                        icon.SetImageResource (Resource.Drawable.MapPinIconGrey);
                    } else {
						Utils.ShowDistanceIcon (item.Coordinate(), badge, badge_icon, badge_label);
                    }
                    

                    // The handler reads this.items at click time, using the row's position.
                    view.Click += delegate {
                        (this.context as SearchActivity).ChooseLocationFromList(this.items[position]);
                    };

				}
				return view;
			}

		}


        /// <summary>
        /// searchbar is created later in OnCreateOptionsMenu, so nothing here touches it.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            TrackView ("Search");
            SetContentView(Resource.Layout.Search);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar);

            SetSupportActionBar (toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SupportActionBar.SetHomeButtonEnabled (true);

            container = FindViewById<LinearLayout>(Resource.Id.container);
            frameLoading = FindViewById<FrameLayout>(Resource.Id.frameLoading);
            frameLoading.Visibility = ViewStates.Gone;

            frameResults = FindViewById<FrameLayout>(Resource.Id.frameResults);
            tblView = FindViewById<ListView>(Resource.Id.tblView);

			
            
        }
        /// <summary>
        /// Depth-first walk that turns every TextView under the search view white, including the
        /// query field. It stops descending at a TextView and ignores null.
        /// </summary>
        private void ChangeSearchViewTextColor(View view){
            if (null != view)
            {
                if (view is TextView)
                {
                    ((TextView)view).SetTextColor(Android.Graphics.Color.White);
                    return;
                }

                if (view is ViewGroup)
                {
                    ViewGroup viewgroup = (ViewGroup)view;
                    int childcount = viewgroup.ChildCount;
                    for (int i = 0; i < childcount; i++)
                    {
                        ChangeSearchViewTextColor(viewgroup.GetChildAt(i));
                    }
                }
            }

        }


        public override bool OnCreateOptionsMenu (IMenu menu) {

            MenuInflater inflater = this.MenuInflater;

            inflater.Inflate(Resource.Menu.SearchBar, menu);

            IMenuItem item = menu.FindItem(Resource.Id.action_search);
            var myView = MenuItemCompat.GetActionView(item);
            // The action view is a Java object, so JavaCast is needed to reach the SearchView
            // type.
            this.searchbar = myView.JavaCast<Android.Support.V7.Widget.SearchView>();
            this.ChangeSearchViewTextColor(searchbar);


            // Opens the search field expanded and focused.
            searchbar.Iconified = false;
            searchbar.RequestFocus();

            searchbar.QueryTextChange += (sender, e) => {
                // Example: "ab " trims to two characters. That clears the request id, so pending
                // lookups drop their results, and the default list is shown instead.
                if (searchbar.Query.Trim().Length >= 3){
					Search();
				}
				else {
					this.geocode_request_id = null;
					frameLoading.Visibility = ViewStates.Gone;
					frameResults.Visibility = ViewStates.Visible;
					ShowDefaultItems();
				}
            };

            // Submitting searches whatever the query length.
            searchbar.QueryTextSubmit += (sender, e) => {

				Search();
            };

            return true;
        }


        /// <summary>
        /// The search item is handled by its action view, so it is ignored here. Any other item,
        /// including home/up, closes the activity.
        /// </summary>
        public override bool OnOptionsItemSelected (IMenuItem item) {
            int id = item.ItemId;
            switch (id) {

            case Resource.Id.action_search:
                break;
            default:
                Finish ();
                break;
            }
            return base.OnOptionsItemSelected(item);
        }


        protected override void OnResume ()
        {
            base.OnResume ();

            TrackView ("Search");
            // Rebuilds the default list every time the activity returns to the foreground.
            ShowDefaultItems ();

        }
        protected override void OnPause ()
        {
            base.OnPause ();
        }

        /// <summary>
        /// The current-location row appears only when Global.CurrentLocation is set. Recents are
        /// reversed so the newest, which ChooseLocationFromList appends last, is shown first.
        /// </summary>
        public void ShowDefaultItems() {

            List<SearchResult> results = new List<SearchResult> ();
            if (Global.CurrentLocation != null) {
                SearchResult my_location = new SearchResult ();
                my_location.Id = "MYLOCATION";
                my_location.Name = "Use my current location";
                my_location.Latitude = Global.CurrentLocation.Latitude;
                my_location.Longitude = Global.CurrentLocation.Longitude;
                results.Add(my_location);
            }

            if (UserSettings.Exists("recent:search")) {
                SearchResult heading = new SearchResult ();
                heading.Id = "HEADER";
                heading.Name = "Recent searches";
                results.Add (heading);

                List<SearchResult> recent_searches = JsonConvert.DeserializeObject<List<SearchResult>> (UserSettings.Get.String ("recent:search"));
                recent_searches.Reverse ();

                results.AddRange (recent_searches);
            }
            this.tblView.Adapter = new TableAdapter (this, results);

        }


		/// <summary>
		/// Resets the shared results, shows the spinner, and stamps a new request id that both
		/// workers capture.
		/// </summary>
		public void Search() {

			nearby_search_results = new List<SearchResult> ();

			string query = searchbar.Query.Trim();

			frameLoading.Visibility = ViewStates.Visible;
			frameResults.Visibility = ViewStates.Gone;

			Geocoder geocoder = new Geocoder(this);

			string new_geocode_request_id = Guid.NewGuid().ToString();
			this.geocode_request_id = new_geocode_request_id.Trim ();

			// Search for Locations
			ThreadPool.QueueUserWorkItem(e => {
                IList<Address> addresses = null;
				try {
					// Adds ", UK" and asks for at most 5 matches inside the box from SeBoundary
					// and NwBoundary, as lower-left then upper-right latitude and longitude. Any
					// exception leaves addresses null, which is handled like no matches.
					addresses = geocoder.GetFromLocationName(query + ", UK", 5, Global.SeBoundary.Latitude, Global.NwBoundary.Longitude, Global.NwBoundary.Latitude, Global.SeBoundary.Longitude);
				} catch (System.Exception) {

				}

				// This is just used to check if a new request has been created since running this one?
				if (new_geocode_request_id == this.geocode_request_id) {

					if (addresses != null && addresses.Count > 0) {

						List<SearchResult> results = new List<SearchResult>();
						foreach (Address address in addresses) {
							List<string> lines = new List<string>();

							// MaxAddressLineIndex is inclusive. Blank lines are skipped, and the
							// rest are trimmed and joined with ", ".
							for (int i=0; i<=address.MaxAddressLineIndex; i++) {
								string line = address.GetAddressLine(i);
								if (line != null && line.Trim ().Length > 0){
									lines.Add (line.Trim ());
								}
							}
							// Addresses with no usable lines, or outside Utils.IsWithinRegion, are
							// dropped.
							if (lines.Count > 0 && Utils.IsWithinRegion(new CLLocationCoordinate2D(address.Latitude, address.Longitude))) {
								SearchResult result = new SearchResult();
								result.PlaceType = "location";
								result.Name = string.Join(", ", lines);
								result.Latitude = address.Latitude;
								result.Longitude = address.Longitude;
						
								results.Add(result);
							}
						}

						if (results.Count > 0) {
							SearchResult heading = new SearchResult();
							heading.Id = "HEADER";
							heading.Name = "Local places";
							lock (nearby_search_results) {
								nearby_search_results.Add(heading);

								nearby_search_results.AddRange (results);
							}
						}

					} else {

					}

					// Runs even when no address matched. The list then shows whatever the station
					// worker has added so far, possibly nothing, and the spinner is hidden.
					RunOnUiThread (() => {
						frameLoading.Visibility = ViewStates.Gone;
						frameResults.Visibility = ViewStates.Visible;
						

						lock (nearby_search_results) {
							// Passes a copy so later appends by the other worker don't change the
							// adapter's list under it.
							this.tblView.Adapter = new TableAdapter(this, new List<SearchResult>(nearby_search_results));
						}


					});
				}


			});

			// Search for stations and stuff
			ThreadPool.QueueUserWorkItem(e => {
				// GET station_search with the query, plus the current coordinates when known, a 15
				// s timeout and gzip accepted.
				RestSharp.RestClient client = new RestSharp.RestClient(Global.RequestUrl);

				RestSharp.RestRequest request = new RestSharp.RestRequest("station_search", RestSharp.Method.GET);
				request.Timeout = 15000;
				request.JsonSerializer = new RestSharpJsonNetSerializer ();
				request.AddHeader ("Accept-Encoding", "gzip,deflate");
				request.AddParameter("query", query);
				if (Global.CurrentLocation != null) {
					request.AddParameter("latitude", Global.CurrentLocation.Latitude);
					request.AddParameter("longitude", Global.CurrentLocation.Longitude);
				}

				RestSharp.IRestResponse<List<TransitStop>> response = client.Execute <List<TransitStop>>(request);
				// Only a completed response for the current request updates the list. Failures and
				// empty results change nothing on screen, so section order depends on which worker
				// finishes first.
				if (response.ResponseStatus == RestSharp.ResponseStatus.Completed) {
					if (new_geocode_request_id == this.geocode_request_id) {
						List<TransitStop> stops = response.Data;
						if (stops != null && stops.Count > 0) {

							SearchResult heading = new SearchResult();
							heading.Id = "HEADER";
							heading.Name = "Stops and stations";
							lock (nearby_search_results) {
								nearby_search_results.Add(heading);



								foreach (TransitStop stop in stops) {
									SearchResult result = new SearchResult ();
									result.Id = stop.Id;

									result.Latitude = stop.Latitude;
									result.Longitude = stop.Longitude;
									result.Name = stop.Name;
									result.PlaceType = "stop";
									nearby_search_results.Add (result);
								}
							}
							RunOnUiThread(() => {
								frameLoading.Visibility = ViewStates.Gone;
								frameResults.Visibility = ViewStates.Visible;
								lock (nearby_search_results) {
									this.tblView.Adapter = new TableAdapter(this, new List<SearchResult>(nearby_search_results));
								}
							});
						}
					}
				}

				});

		}
        /// <summary>
        /// The current-location pick is renamed and returned without being saved to recents.
        /// "SEARCHMAP" does nothing. Any other pick is saved to recents, stored in
        /// Global.SearchResult, and closes the activity.
        /// </summary>
        public void ChooseLocationFromList(SearchResult result) {

            if (result.Id == "MYLOCATION") {
                result.Name = "My location";
                Global.SearchResult = result;
                this.Finish ();
            } else if (result.Id == "SEARCHMAP") {
            }
            else {
                // Save to Recent Searches
                List<SearchResult> searches = new List<SearchResult>();
                if (UserSettings.Exists ("recent:search")) {
                    searches = JsonConvert.DeserializeObject<List<SearchResult>> (UserSettings.Get.String ("recent:search"));
                }
                // Duplicates are matched by Name. An existing entry keeps its place and is not
                // moved to the newest end.
                bool is_new = true;
                foreach (SearchResult s in searches) {
                    if (s.Name == result.Name) {
                        is_new = false;
                    }
                }
                if (is_new) {
                    searches.Add (result);
                }

                // Trim down to 20 items
                if (searches.Count > 20) {
                    // Keeps the last 20 in their original order. Example: 21 entries reverse, take
                    // 20, and reverse back, which drops the oldest at index 0.
                    searches.Reverse ();
                    searches = searches.GetRange (0, 20);
                    searches.Reverse ();
                }


                UserSettings.Set.String ("recent:search", JsonConvert.SerializeObject (searches));
                Global.SearchResult = result;

                this.Finish ();           
            }
            
        }




    }
}

/*
 * Shows the upcoming departures for one transit stop, which arrives as JSON in the launching
 * intent's "stop" extra, and keeps that list fresh. OnResume requests departures if the last
 * request is over 60 seconds old and starts a 60-second repeating timer, which OnPause disposes;
 * swipe-to-refresh and the refresh menu item also call RequestDepartures. Each request runs on a
 * thread-pool thread, then switches to the UI thread to show either the list or an error frame,
 * with ShowLoadingError shared by both failure paths. The nested adapter draws each departure row
 * and sends taps back to the activity, which opens a live-progress screen for that departure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.Gms.Common.Apis;
using Android.Gms.Analytics;
using Android.Support.Design.Widget;

namespace ZenviLin
{
	[ Activity (Label = "BusDepartureBoardActivity")]			
	public class BusDepartureBoardActivity : BaseActivity
	{
		TransitStop stop;
		/// <summary>
		/// Time of the most recent RequestDepartures call; starting at MinValue makes the first
		/// OnResume always request with the loading frame shown.
		/// </summary>
		DateTime timeSinceLastDepartureRequest = DateTime.MinValue;
		/// <summary>
		/// Handle from EasyTimer.SetInterval, kept from OnResume to OnPause so the periodic refresh
		/// stops while the activity is paused.
		/// </summary>
		IDisposable timer;

		CoordinatorLayout vwContainer;
		TextView lblRefreshedTime;
		FrameLayout frameLoading;
		FrameLayout frameError;
		FrameLayout frameBoard;
		TextView lblNextBusError;
		SwipeRefreshLayout refresher;
		ListView tblNextBus;
		RelativeLayout btnUpgrade;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			TrackView ("Bus departure board");

			SetContentView (Resource.Layout.BusDepartureBoard);
			Toolbar toolbar = FindViewById<Toolbar> (Resource.Id.toolbar);
			toolbar.SetBackgroundColor (Resources.GetColor (Resource.Color.primary));
			SetSupportActionBar (toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetHomeButtonEnabled (true);

			// The caller must put the stop as JSON under the "stop" extra; the menu, alarm actions
			// and every departure request read stop.Id.
			stop = JsonConvert.DeserializeObject<TransitStop> (this.Intent.GetStringExtra("stop"));

			vwContainer = FindViewById<CoordinatorLayout>(Resource.Id.layout_stop_info_cont);
			frameLoading = FindViewById<FrameLayout>(Resource.Id.frameNextBusLoading);
			frameError = FindViewById<FrameLayout>(Resource.Id.frameNextBusError);
			frameBoard = FindViewById<FrameLayout>(Resource.Id.frameNextBusBoard);
			lblRefreshedTime = FindViewById<TextView> (Resource.Id.lblRefreshedTime);
			lblNextBusError = FindViewById<TextView>(Resource.Id.lblNextBusError);

			tblNextBus = FindViewById<ListView> (Resource.Id.tblNextBus);

			refresher = FindViewById<SwipeRefreshLayout> (Resource.Id.refresher);
			refresher.SetColorSchemeResources (Resource.Color.accent, Resource.Color.accent, Resource.Color.accent);
			// Swipe refresh passes false because SwipeRefreshLayout shows its own spinner, which
			// both the success and error paths turn off.
			refresher.Refresh += (object sender, EventArgs e) => {
				RequestDepartures(false);
			};

			btnUpgrade = FindViewById<RelativeLayout> (Resource.Id.btn_upgrade);
			btnUpgrade.Click += (object sender, EventArgs e) => {
				Upgrade.ShowUpgradeDialog(this, "Get real-time info");
			};

			if (Upgrade.IsPremium) {
				btnUpgrade.Visibility = ViewStates.Gone;
			}

			SupportActionBar.Title = stop.Name;
		}

		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			bool isFave = false, isAlarmed = false;
			if (FavouritesHelper.Stop.Exists (stop.Id)) {
				isFave = true;
			}
			if (AlarmHelper.Exists (stop.Id)) {
				isAlarmed = true;
			}

			// One of four menu variants is chosen from the two flags; for example, a favourite
			// stop with no alarm inflates bus_stop_faved.
			if (!isFave && !isAlarmed) {
				this.MenuInflater.Inflate (Resource.Menu.bus_stop, menu);
			} else if (isFave && !isAlarmed) {
				this.MenuInflater.Inflate (Resource.Menu.bus_stop_faved, menu);
			} else if (!isFave && isAlarmed) {
				this.MenuInflater.Inflate (Resource.Menu.bus_stop_alarmed, menu);
			} else if (isFave && isAlarmed) {
				this.MenuInflater.Inflate (Resource.Menu.bus_stop_faved_alarmed, menu);
			}

			return true;
		}

		public override bool OnOptionsItemSelected (Android.Views.IMenuItem item)
		{
			switch (item.ItemId)
			{
			case Resource.Id.menu_item_favourite:
				FavouritesHelper.Stop.Save (this, stop, vwContainer);
				break;
			case Resource.Id.menu_item_unfavourite:
				FavouritesHelper.Stop.Save(this, stop, vwContainer);
				break;
			case Resource.Id.menu_item_alarm:
				AlarmHelper.ActivateProximityAlarm (stop.Id, stop.Name, "stop", stop.Coordinate(), vwContainer);
				// Invalidating the menu makes OnCreateOptionsMenu run again, so the inflated
				// variant follows the new alarm state.
				SupportActionBar.InvalidateOptionsMenu ();
				break;
			case Resource.Id.menu_item_stop_alarm:
				AlarmHelper.Deactivate (stop.Id, vwContainer);
				SupportActionBar.InvalidateOptionsMenu ();
				break;
			case Resource.Id.menu_item_refresh:
				RequestDepartures (true);
				break;
			// Any other item, including the home/up button, closes the activity.
			default:
				Finish ();
				break;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (stop != null) {
				// Only a gap of more than 60 seconds triggers an immediate request with the
				// loading frame; returning after 30 seconds keeps the old board. The timer starts
				// either way, so the next automatic refresh comes 60 seconds after resuming.
				if (timeSinceLastDepartureRequest < DateTime.Now.AddSeconds(-60)) {
					RequestDepartures(true);
				}
				timer = Utils.EasyTimer.SetInterval (() => {
					RequestDepartures(false);
				}, 60000);
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
		}

		public void RequestDepartures(bool showLoading)
		{
			// Stamped before the work is queued, so a request that later fails still counts as
			// recent for OnResume.
			timeSinceLastDepartureRequest = DateTime.Now;

			// Resets to the board view; the loading overlay is added only when the caller asks for
			// it.
			RunOnUiThread (() => {
				frameError.Visibility = ViewStates.Gone;
				frameBoard.Visibility = ViewStates.Visible;
				frameLoading.Visibility = ViewStates.Gone;

			    if (showLoading) {
			        frameLoading.Visibility = ViewStates.Visible;
			    }
    		});

			// departures and failed are read as soon as HttpRequest.BusDepartures returns, so the
			// outcome comes from whichever callback has run by then.
			ThreadPool.QueueUserWorkItem (o => {

				var departures = new List<Departure>();
				bool failed = false;
				HttpRequest.BusDepartures(stop.Id, deps => {
					departures = deps;
				}, () => {
					failed = true;
					ShowLoadingError("Could not retrieve departure info");
				});

				// A non-empty list fills the board; an empty list with no failure shows the
				// no-departures message; on failure the error callback has already shown its
				// message, and failed keeps it from being replaced.
				if (departures.Count > 0) {
					RunOnUiThread(() => {

						refresher.Refreshing = false;
						frameLoading.Visibility = ViewStates.Gone;
						frameBoard.Visibility = ViewStates.Visible;
						frameError.Visibility = ViewStates.Gone;

						// set up the list view adapter
						if (tblNextBus.Adapter == null) {
							// The first successful load creates the adapter; later loads reuse it
							// through Refill so the ListView keeps the same adapter.
							tblNextBus.Adapter = new DepartureBoardAdapter(this, departures);
						} else {
							(tblNextBus.Adapter as DepartureBoardAdapter).Refill(departures);
						}
						
						Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.abc_fade_in);
						tblNextBus.StartAnimation(anim);

						lblRefreshedTime.Text = "Updated at " + DateTime.Now.ToString("HH:mm");
					});
				} else if (!failed) {
					ShowLoadingError("We can't find any upcoming departures");
				}
			});
		}

		 /// <summary>
		 /// Safe to call from the worker thread because it switches to the UI thread; it stops the
		 /// refresh spinner and shows msg in place of the board.
		 /// </summary>
		 public void ShowLoadingError(string msg)
		{
			RunOnUiThread(() => {
				refresher.Refreshing = false;
				frameError.Visibility = ViewStates.Visible;
				frameBoard.Visibility = ViewStates.Gone;
				frameLoading.Visibility = ViewStates.Gone;
				lblNextBusError.Text = msg;
			});
		}

		/// <summary>
		/// Passes the stop and the tapped departure to LiveProgressActivity as JSON extras "stop"
		/// and "departure".
		/// </summary>
		public void ShowLiveProgress (Departure dep)
		{
			Intent intent = new Intent(this, typeof(LiveProgressActivity));
			intent.PutExtra ("stop", JsonConvert.SerializeObject (stop));
			intent.PutExtra ("departure", JsonConvert.SerializeObject (dep));
			StartActivity (intent);
		}

		/// <summary>
		/// The context must be a BusDepartureBoardActivity, because GetView casts it both to
		/// inflate rows and to handle row taps.
		/// </summary>
		public class DepartureBoardAdapter : BaseAdapter<Departure> {

			List<Departure> items;
			Context context;

			public DepartureBoardAdapter(Context ctx, List<Departure> items) {
				context = ctx;
				this.items = items;
			}

			public override long GetItemId(int position) {
				return position;
			}

			public override Departure this[int position] {
				get { return items[position]; }
			}

			public override int Count {
				get { return items.Count; }
			}

			/// <summary>
			/// Copies new_items into the existing list instead of swapping the reference, then
			/// NotifyDataSetChanged redraws the rows.
			/// </summary>
			public void Refill(List<Departure> new_items) {
				items.Clear();
				items.AddRange(new_items);
				base.NotifyDataSetChanged();
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				Departure dep = items[position];

				View view = convertView;
				// A fresh row is inflated on every call.
				view = (context as BusDepartureBoardActivity).LayoutInflater.Inflate (Resource.Layout.BusTimeRow, null);
				
				TextView vwLine = view.FindViewById<TextView> (Resource.Id.vwLine);
				TextView vwDestination = view.FindViewById<TextView> (Resource.Id.vwDestination);
				TextView vwTime = view.FindViewById<TextView> (Resource.Id.vwTime);
				TextView vwUnit = view.FindViewById<TextView> (Resource.Id.vwUnit);
				LinearLayout vwAccent = view.FindViewById<LinearLayout> (Resource.Id.vwAccent);
				ImageView vwRadioIcon = view.FindViewById<ImageView> (Resource.Id.vwRadioIcon);
				
				// Defaults are reset before the per-departure state is applied: plain time, with
				// the unit and radio icon hidden.
				vwTime.SetTypeface (null, TypefaceStyle.Normal);
				vwUnit.Visibility = ViewStates.Gone;
				vwRadioIcon.Visibility = ViewStates.Gone;
				
				Typeface fontLight = Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Light.ttf");
				Typeface fontBold = Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Bold.ttf");
				vwLine.SetTypeface(fontBold, TypefaceStyle.Bold);
				vwTime.SetTypeface(fontLight, TypefaceStyle.Normal);
				vwUnit.SetTypeface(fontBold, TypefaceStyle.Bold);
				
				if (dep.LineName != null) {
					vwLine.Text = dep.LineName.ToUpper ();
				}
				vwDestination.Text = dep.Destination;
				// Later rules override the time text: scheduled time, then expected time if it is
				// set, then minutes for real-time departures under 60, then "due" under 2.
				// Real-time with Minutes 15 shows "15" in bold with unit and icon; Minutes 1 shows
				// "due" in the accent colour; Minutes 75 shows the clock time.
				vwTime.Text = dep.ScheduledTime.ToString ("HH:mm");
				if (dep.ExpectedTime > DateTime.MinValue) {
					vwTime.Text = dep.ExpectedTime.ToString ("HH:mm");
				}
				
				if (dep.RealTime && dep.Minutes < 60) {
					vwTime.Text = dep.Minutes.ToString ();
					vwUnit.Visibility = ViewStates.Visible;
					vwTime.SetTypeface(fontBold, TypefaceStyle.Bold);
					vwRadioIcon.Visibility = ViewStates.Visible;
				}
				
				if (dep.RealTime && dep.Minutes < 2) {
					vwTime.Text = "due";
					vwTime.SetTextColor (context.Resources.GetColor (Resource.Color.accent));
					vwUnit.Visibility = ViewStates.Gone;
				}

				// The same line colour tints the line label and the accent bar; Color.ParseColor
				// throws on a string it cannot parse.
				if (dep.LineColor != null) {
					vwLine.SetTextColor (Color.ParseColor (dep.LineColor));
					vwAccent.SetBackgroundColor (Color.ParseColor (dep.LineColor));
				}

				// Each row captures its own dep, so a tap opens live progress for that departure.
				view.Click += (object sender, EventArgs e) => {
					(context as BusDepartureBoardActivity).ShowLiveProgress(dep);
				};

				return view;
			}
		}
	}
}

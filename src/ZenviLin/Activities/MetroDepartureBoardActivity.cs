/*
 * Shows live departures for one metro stop, which arrives as JSON in the intent, optionally
 * narrowed to a single line. OnResume fetches at once if the last request is over a minute old,
 * then polls every minute until OnPause disposes the timer. RequestDepartures calls the HTTP
 * service on a thread-pool thread and flattens line groups into one list, with a sentinel header
 * row before each direction's times. It then switches between the loading, error and board frames
 * on the UI thread and fills the nested adapter. The adapter draws header and departure rows, and
 * tapping a departure opens live progress; the menu toggles favourite and proximity-alarm state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using System.Threading;
using Android.Support.V7.App;
using Android.Net;
using Android.Locations;

namespace ZenviLin
{
    [Activity(Label = "MetroDepartureBoardActivity")]
    public class MetroDepartureBoardActivity : BaseActivity
    {
        /// <summary>
        /// Deserialized from the "stop" extra in OnCreate; read by the menu, every request,
        /// ShowLiveProgress, and the adapter through its context.
        /// </summary>
        TransitStop stop;
        /// <summary>
        /// From the "line_name" extra; null shows every line, otherwise only groups whose LineName
        /// matches exactly.
        /// </summary>
        string filter_to_line_name;

        /// <summary>
        /// Polling handle created in OnResume and disposed in OnPause, so no refreshes run while
        /// the activity is paused.
        /// </summary>
        IDisposable timer;

        CoordinatorLayout vwContainer;
        TextView lblRefreshedTime;
        FrameLayout frameLoading;
        FrameLayout frameError;
        FrameLayout frameBoard;
        TextView lblError;
        SwipeRefreshLayout refresher;
        ListView tblView;

        /// <summary>
        /// Starts at MinValue so the first OnResume always passes the 60-second staleness check and
        /// fetches with the loading overlay.
        /// </summary>
        DateTime timeSinceLastDepartureRequest = DateTime.MinValue;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            TrackView("Metro departure board");
            SetContentView(Resource.Layout.MetroDepartureBoard);

            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.SetBackgroundColor(Resources.GetColor(Resource.Color.brand_blue));
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            stop = JsonConvert.DeserializeObject<TransitStop>(Intent.GetStringExtra("stop"));
            filter_to_line_name = Intent.GetStringExtra("line_name");

            vwContainer = FindViewById<CoordinatorLayout>(Resource.Id.vwContainer);
            lblRefreshedTime = FindViewById<TextView>(Resource.Id.lblRefreshedTime);
            frameLoading = FindViewById<FrameLayout>(Resource.Id.frameLoading);
            frameError = FindViewById<FrameLayout>(Resource.Id.frameError);
            frameBoard = FindViewById<FrameLayout>(Resource.Id.frameBoard);

            lblError = FindViewById<TextView>(Resource.Id.lblError);
            tblView = FindViewById<ListView>(Resource.Id.tblView);
            refresher = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);

            refresher.SetColorSchemeResources(Resource.Color.brand_blue, Resource.Color.brand_blue, Resource.Color.brand_blue);
            // A pull-to-refresh passes false because the swipe spinner already shows progress;
            // ShowLoadingError or the success path clears it.
            refresher.Refresh += delegate
            {
                RequestDepartures(false);
            };

            // Literal suffix removal for the toolbar title, e.g. "X Underground Station" becomes
            // "X"; names without these suffixes are left unchanged.
            string title = System.Text.RegularExpressions.Regex.Replace(stop.Name, " Underground Station", String.Empty);
            title = System.Text.RegularExpressions.Regex.Replace(title, " DLR Station", String.Empty);
            title = System.Text.RegularExpressions.Regex.Replace(title, " Tram Stop", String.Empty);

            SupportActionBar.Title = title;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            bool is_fav = false;
            bool is_alarm = false;

            // The two lookups choose one of four menu resources, so the icons reflect both states
            // at once.
            if (FavouritesHelper.Stop.Exists(stop.Id))
            {
                is_fav = true;
            }

            if (AlarmHelper.Exists(stop.Id))
            {
                is_alarm = true;
            }

            if (!is_fav && !is_alarm)
            {
                MenuInflater.Inflate(Resource.Menu.board, menu);
            }
            else if (is_fav && !is_alarm)
            {
                MenuInflater.Inflate(Resource.Menu.board_unfave, menu);
            }
            else if (!is_fav && is_alarm)
            {
                MenuInflater.Inflate(Resource.Menu.board_unalarm, menu);
            }
            else if (is_fav && is_alarm)
            {
                MenuInflater.Inflate(Resource.Menu.board_unalarm_unfave, menu);
            }

            return true;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Both the outline and filled favourite icons go to the same Save call on the
                // helper.
                case (Resource.Id.action_favourite):
                case (Resource.Id.action_favourite_filled):
                    FavouritesHelper.Stop.Save(this, stop, vwContainer);
                    break;
                case (Resource.Id.action_alarm):
                    AlarmHelper.ActivateProximityAlarm(stop.Id, stop.Name, "stop", stop.Coordinate(), vwContainer);
                    // Invalidating rebuilds the menu through OnCreateOptionsMenu, swapping the
                    // alarm icon to its filled or outline form.
                    SupportActionBar.InvalidateOptionsMenu();
                    break;
                case (Resource.Id.action_alarm_filled):
                    AlarmHelper.Deactivate(stop.Id, vwContainer);
                    SupportActionBar.InvalidateOptionsMenu();
                    break;
                case (Resource.Id.action_refresh):
                    RequestDepartures(true);
                    break;
                default:
                    // Any id not listed, including the home/up button, closes the activity.
                    Finish();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (stop != null)
            {
                // E.g. last request at 10:00:00 and resume at 10:00:45: the threshold is 09:59:45,
                // the last request is not older, so no immediate fetch, only the timer.
                if (timeSinceLastDepartureRequest < DateTime.Now.AddSeconds(-60))
                {
                    RequestDepartures(true);
                }

                // The timer refreshes silently every 60000 ms without the loading overlay; a new
                // handle is made on each resume.
                timer = Utils.EasyTimer.SetInterval(() => RequestDepartures(false), 60000);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        public void RequestDepartures(bool showLoading)
        {
            // Stamped at the start rather than on success, so failed or empty attempts also count
            // as recent for OnResume.
            timeSinceLastDepartureRequest = DateTime.Now;

            // Resets the frames before the fetch so a previous error is hidden; the overlay only
            // shows for explicit refreshes.
            RunOnUiThread(new Action(() =>
            {
                frameError.Visibility = ViewStates.Gone;
                frameBoard.Visibility = ViewStates.Visible;
                if (showLoading)
                {
                    frameLoading.Visibility = ViewStates.Visible;
                }
                else
                {
                    frameLoading.Visibility = ViewStates.Gone;
                }
            }));


            // The network call and list building run off the UI thread; every view change is
            // marshalled back with RunOnUiThread.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                List<Departure> departures = new List<Departure>();
                bool failed = false;

                // The success callback fills departures, and the failure callback sets failed and
                // shows its own message.
                HttpRequest.MetroDepartures(stop.Id, response =>
                {
                    foreach (MetroDepartureGroup group in response)
                    {
                        bool add_batch = true;

                        if (filter_to_line_name != null)
                        {
                            // A group is skipped entirely when a line filter is set and its name
                            // differs.
                            if (filter_to_line_name != group.LineName)
                            {
                                add_batch = false;
                            }
                        }

                        if (add_batch)
                        {
                            foreach (MetroDepartureDirection direction in group.Directions)
                            {
                                // "HEADER" in LineName is the sentinel GetView checks to draw a
                                // section header instead of a departure.
                                Departure groupHeader = new Departure();
                                groupHeader.LineName = "HEADER";
                                groupHeader.LineColor = group.LineColor;
                                // E.g. line "Central" and direction "Eastbound" give "Central -
                                // Eastbound", shown uppercased by the adapter.
                                groupHeader.Destination = group.LineName + " - " + direction.DirectionName;
                                departures.Add(groupHeader);

                                departures.AddRange(direction.Times);
                            }
                        }
                    }


                },
                () =>
                {
                    failed = true;
                    ShowLoadingError("Could not retrieve departure info");
                });

                // Reads the list after MetroDepartures returns, so it only sees rows the success
                // callback has added by then.
                if (departures.Count > 0)
                {

                    RunOnUiThread(delegate
                    {
                        refresher.Refreshing = false;
                        frameLoading.Visibility = ViewStates.Gone;
                        frameBoard.Visibility = ViewStates.Visible;
                        frameError.Visibility = ViewStates.Gone;
                        lblRefreshedTime.Text = "Updated at " + DateTime.Now.ToString("HH:mm");

                        // The adapter is created once; later refreshes copy the new rows into it
                        // so the ListView keeps the same adapter.
                        if (tblView.Adapter == null)
                        {
                            tblView.Adapter = new DepartureBoardAdapter(this, departures);
                        }
                        else
                        {
                            (tblView.Adapter as DepartureBoardAdapter).Refill(departures);
                        }

                        // Replays the fade-in on every successful refresh, timer-driven ones
                        // included.
                        Android.Views.Animations.Animation animation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.expand_fade_in);
                        tblView.StartAnimation(animation);
                    });
                }
                else if (!failed)
                {
                    // The failed flag stops this message from replacing the failure callback's own
                    // text when the list is empty.
                    ShowLoadingError("We can't find any upcoming departures");
                }
            });
        }

        /// <summary>
        /// Callable from any thread; stops the swipe spinner and shows only the error frame with
        /// the given text.
        /// </summary>
        public void ShowLoadingError(String msg)
        {
            RunOnUiThread(new Action(() =>
            {
                refresher.Refreshing = false;
                frameError.Visibility = ViewStates.Visible;
                frameBoard.Visibility = ViewStates.Gone;
                frameLoading.Visibility = ViewStates.Gone;

                lblError.Text = msg;
            }));
        }

        public void ShowLiveProgress(Departure dep)
        {
            Intent intent = new Intent(this, typeof(LiveProgressActivity));
            // Serialized as JSON strings, the same form this activity reads its own "stop" extra
            // in.
            intent.PutExtra("stop", JsonConvert.SerializeObject(stop));
            intent.PutExtra("departure", JsonConvert.SerializeObject(dep));
            StartActivity(intent);
        }

        /// <summary>
        /// Mixes header and departure rows in one list; the context must be a
        /// MetroDepartureBoardActivity because GetView casts it to reach stop, the inflater and
        /// ShowLiveProgress.
        /// </summary>
        public class DepartureBoardAdapter : BaseAdapter<Departure>
        {
            List<Departure> items;
            Context context;

            public DepartureBoardAdapter(Context ctx, List<Departure> items)
            {
                this.context = ctx;
                this.items = items;
            }
            public override long GetItemId(int position)
            {
                // Rows have no stable id, so the position serves as the id.
                return position;
            }
            public override Departure this[int position]
            {
                get { return items[position]; }
            }
            public override int Count
            {
                get { return items.Count; }
            }

            /// <summary>
            /// Clears and refills the list the adapter was built with, then tells the ListView to
            /// redraw.
            /// </summary>
            public void Refill(List<Departure> new_items)
            {
                items.Clear();
                items.AddRange(new_items);
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Inflates a fresh row layout on each call and chooses header or departure layout from
            /// the sentinel LineName.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                Departure dep = items[position];
                TransitStop stop = (context as MetroDepartureBoardActivity).stop;

                View view = convertView;
                if (dep.LineName == "HEADER")
                {
                    view = (context as MetroDepartureBoardActivity).LayoutInflater.Inflate(Resource.Layout.MetroDepartureBoard_Header, null);
                    LinearLayout header = view.FindViewById<LinearLayout>(Resource.Id.panel);
                    TextView txtDestination = view.FindViewById<TextView>(Resource.Id.lblDestination);
                    txtDestination.Text = dep.Destination.ToUpper();
                    // A header with no LineColor keeps the layout's default colours; otherwise the
                    // text colour comes from Utils.ContrastColor of the background.
                    if (dep.LineColor != null)
                    {
                        Color tube_line_color = Color.ParseColor(dep.LineColor);
                        header.SetBackgroundColor(tube_line_color);
                        txtDestination.SetTextColor(Utils.ContrastColor(tube_line_color));
                    }
                }
                else
                {
                    view = (context as MetroDepartureBoardActivity).LayoutInflater.Inflate(
                    Resource.Layout.MetroDepartureBoard_List, null);
                    LinearLayout panel = view.FindViewById<LinearLayout>(Resource.Id.panel);
                    TextView txtDestination = view.FindViewById<TextView>(Resource.Id.lblDestination);
                    TextView txtLocation = view.FindViewById<TextView>(Resource.Id.lblLocation);
                    TextView txtMinutes = view.FindViewById<TextView>(Resource.Id.lblMinutes);
                    TextView txtMins = view.FindViewById<TextView>(Resource.Id.lblMins);
                    ImageView imgTimer = view.FindViewById<ImageView>(Resource.Id.imgTimer);

                    // Every optional element starts hidden and normal weight, and the branches
                    // below reveal only what applies.
                    txtMinutes.SetTypeface(null, TypefaceStyle.Normal);
                    txtMins.Visibility = ViewStates.Gone;
                    imgTimer.Visibility = ViewStates.Gone;
                    txtLocation.Visibility = ViewStates.Gone;

                    // Both typefaces are loaded from assets on each call for the destination,
                    // minutes and "mins" texts.
                    Android.Graphics.Typeface regular = Android.Graphics.Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Light.ttf");
                    Android.Graphics.Typeface bold = Android.Graphics.Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Bold.ttf");
                    txtDestination.SetTypeface(bold, TypefaceStyle.Bold);
                    txtMinutes.SetTypeface(regular, TypefaceStyle.Normal);
                    txtMins.SetTypeface(bold, TypefaceStyle.Bold);

                    // Feed colour first; a stop id with one of the prefixes below then overrides
                    // it with a fixed palette colour.
                    if (dep.LineColor != null)
                    {
                        panel.SetBackgroundColor(Color.ParseColor(dep.LineColor));
                    }

                    if (stop.Id.StartsWith("9400ZZLU"))
                    {
                        // Underground
                        if (dep.LineName.ToLower().Contains("bakerloo"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_bakerloo));
                        }
                        else if (dep.LineName.ToLower().Contains("central"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_central));
                        }
                        else if (dep.LineName.ToLower().Contains("district"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_district));
                        }
                        else if (dep.LineName.ToLower().Contains("circle"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_circle));
                        }
                        else if (dep.LineName.ToLower().Contains("hammersmith"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_hamm_city));
                        }
                        else if (dep.LineName.ToLower().Contains("jubilee"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_jubilee));
                        }
                        else if (dep.LineName.ToLower().Contains("metropolitan"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_metropolitan));
                        }
                        else if (dep.LineName.ToLower().Contains("northern"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_northern));
                        }
                        else if (dep.LineName.ToLower().Contains("picc"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_piccadilly));
                        }
                        else if (dep.LineName.ToLower().Contains("victoria"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_victoria));
                        }
                        else if (dep.LineName.ToLower().Contains("waterloo"))
                        {
                            panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_waterloo));
                        }
                    }
                    else if (stop.Id.StartsWith("9400ZZDL"))
                    {
                        // DLR
                        panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_dlr));
                    }
                    else if (stop.Id.StartsWith("9400ZZCR"))
                    {
                        // London tram
                        panel.SetBackgroundColor(context.Resources.GetColor(Resource.Color.london_tram));
                    }

                    if (dep.Destination != null)
                        txtDestination.Text = dep.Destination;

                    // Precedence, traced: scheduled 10:05, expected 10:07, real-time with 1 minute
                    // gives "10:05", then "10:07", then "1", then "due".
                    txtMinutes.Text = dep.ScheduledTime.ToString("HH:mm");
                    // MinValue is treated as no expected time, leaving the scheduled time shown.
                    if (dep.ExpectedTime > DateTime.MinValue)
                    {
                        txtMinutes.Text = dep.ExpectedTime.ToString("HH:mm");
                    }

                    // Treat as real-time
                    if (dep.RealTime && dep.Minutes < 60)
                    {
                        // Real-time under an hour shows a bold minute count with the "mins" label
                        // and timer icon, e.g. 45 shows "45" plus "mins".
                        txtMinutes.Text = dep.Minutes.ToString();
                        txtMins.Visibility = ViewStates.Visible;
                        txtMinutes.SetTypeface(bold, TypefaceStyle.Bold);
                        imgTimer.Visibility = ViewStates.Visible;
                    }

                    // Arriving imminently
                    if (dep.RealTime && dep.Minutes < 2)
                    {
                        // Under 2 minutes shows red "due" and hides the "mins" label, while the
                        // timer icon set above stays visible.
                        txtMinutes.Text = "due";
                        txtMinutes.SetTextColor(context.Resources.GetColor(Resource.Color.text_red));
                        txtMins.Visibility = ViewStates.Gone;
                    }

                    // The location line only appears when the departure has one.
                    if (dep.Location != null)
                    {
                        txtLocation.Text = dep.Location;
                        txtLocation.Visibility = ViewStates.Visible;
                    }

                    // Only departure rows get a click handler; header rows open nothing.
                    view.Click += delegate
                    {
                        ((context as MetroDepartureBoardActivity)).ShowLiveProgress(dep);
                    };
                }

                return view;
            }
        }
    }

}

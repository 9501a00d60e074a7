/*
 * Shows a rail stop's upcoming departures and arrivals in two swipeable tabs, fetched on a
 * thread-pool thread and re-fetched every 60 seconds while the screen is resumed. The stop comes
 * in as JSON in the launching intent; OnCreate wires the views and handlers, OnResume starts the
 * repeating request and OnPause disposes it. RequestDepartures stores the fetched lists in the
 * departures and arrivals fields on the UI thread and then calls DisplayDeparturesAndArrivals,
 * which filters both by the search text and feeds one DepartureBoardAdapter per list. The toolbar
 * menu variant depends on whether the stop is a favourite and has an alarm, and tapping a row
 * opens a live progress screen for that departure.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Linq;
using Android.Views.Animations;
using System.Globalization;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Graphics;

namespace ZenviLin
{
    [Activity(Label = "RailDepartureBoardActivity")]
    public class RailDepartureBoardActivity : BaseActivity
    {
        /// <summary>
        /// Deserialised from the "stop" intent extra in OnCreate; its Id drives every request and
        /// menu action, and OnResume only starts fetching when it is set.
        /// </summary>
        TransitStop stop;
        /// <summary>
        /// Handle returned by Utils.EasyTimer.SetInterval in OnResume; OnPause disposes and nulls
        /// it so each resume starts with a single running interval.
        /// </summary>
        IDisposable timer;
        CoordinatorLayout vwContainer;
        /// <summary>
        /// Holds the moment of the last request, not an elapsed span; starting at MinValue makes
        /// the first OnResume always fetch with the loading frame shown.
        /// </summary>
        DateTime timeSinceLastDepartureRequest = DateTime.MinValue;
        LinearLayout vwSearchbarBackground;
        Android.Support.V7.Widget.SearchView searchbar;
        FrameLayout frameLoading, frameError;
        LinearLayout frameBoard;
        TextView lblError;
        LinearLayout vwDeparturesFilterMessage;
        TextView lblDeparturesFilterMessage;
        LinearLayout vwArrivalsFilterMessage;
        TextView lblArrivalsFilterMessage;
        SwipeRefreshLayout refresh_departures, refresh_arrivals;
        ListView tblDepartures, tblArrivals;
        RelativeLayout btnUpgrade;
        /// <summary>
        /// Written by TabAdapter.SetPrimaryItem as "departures" or "arrivals" when the visible tab
        /// changes.
        /// </summary>
        string current_screen = "departures";
        /// <summary>
        /// Both lists are replaced as whole objects on the UI thread by RequestDepartures and stay
        /// empty until the first successful fetch.
        /// </summary>
        List<Departure> departures = new List<Departure>();
        List<Departure> arrivals = new List<Departure>();

        /// <summary>
        /// Every view lookup has to happen before the handlers below, because the refresh and
        /// search handlers touch these fields as soon as they fire.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            TrackView("Rail departure board");
            SetContentView(Resource.Layout.activity_rail_departure_board);
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.SetBackgroundColor(this.Resources.GetColor(Resource.Color.maincolor));
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            vwContainer = FindViewById<CoordinatorLayout>(Resource.Id.containerView);
            var tabViewPager = FindViewById<ViewPager>(Resource.Id.tab_viewpager);
            // With exactly two pages, a limit of 2 keeps both tab views attached, so filtering and
            // refreshing can update whichever tab is hidden.
            tabViewPager.OffscreenPageLimit = 2;
            tabViewPager.Adapter = new TabAdapter(this);
            var tabLayout = FindViewById<TabLayout>(Resource.Id.app_bar_tab_layout);
            tabLayout.SetupWithViewPager(tabViewPager);
            // stop.Name is read a few lines below, so the "stop" extra must hold a serialised stop
            // before this activity can build its title.
            stop = JsonConvert.DeserializeObject<TransitStop>(this.Intent.GetStringExtra("stop"));
            vwSearchbarBackground = FindViewById<LinearLayout>(Resource.Id.vwSearchbarBackground);
            searchbar = FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.searchbar);
            frameLoading = FindViewById<FrameLayout>(Resource.Id.frameLoading);
            frameError = FindViewById<FrameLayout>(Resource.Id.frameError);
            frameBoard = FindViewById<LinearLayout>(Resource.Id.frameBoard);
            lblError = FindViewById<TextView>(Resource.Id.lblError);
            vwDeparturesFilterMessage = FindViewById<LinearLayout>(Resource.Id.vwDeparturesFilterMessage);
            lblDeparturesFilterMessage = FindViewById<TextView>(Resource.Id.lblDeparturesFilterMessage);
            vwArrivalsFilterMessage = FindViewById<LinearLayout>(Resource.Id.vwArrivalsFilterMessage);
            lblArrivalsFilterMessage = FindViewById<TextView>(Resource.Id.lblArrivalsFilterMessage);
            tblDepartures = FindViewById<ListView>(Resource.Id.tblDepartures);
            tblArrivals = FindViewById<ListView>(Resource.Id.tblArrivals);
            refresh_departures = FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_departures);
            refresh_departures.SetColorSchemeResources(Resource.Color.maincolor, Resource.Color.maincolor, Resource.Color.maincolor);
            // Pull-to-refresh passes false because the swipe layout shows its own spinner; passing
            // true would swap the board for the loading frame.
            refresh_departures.Refresh += (sender, e) =>
            {
                RequestDepartures(false);
            };
            refresh_arrivals = FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_arrivals);
            refresh_arrivals.SetColorSchemeResources(Resource.Color.maincolor, Resource.Color.maincolor, Resource.Color.maincolor);
            refresh_arrivals.Refresh += (sender, e) =>
            {
                RequestDepartures(false);
            };
            // The patterns hold no regex metacharacters, so they match literally; " Rail Station"
            // does not match inside " Railway Station", so the second pass is needed, e.g. "Leeds
            // Railway Station" becomes "Leeds".
            string heading = Regex.Replace(stop.Name, " Rail Station", string.Empty);
            heading = Regex.Replace(heading, " Railway Station", string.Empty);
            SupportActionBar.Title = heading;
            // Expands the search field at once; every keystroke then re-runs the filter against
            // the lists already held, without a new request.
            searchbar.Iconified = false;
            searchbar.QueryHint = "Find destination";
            searchbar.QueryTextChange += delegate(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
            {
                DisplayDeparturesAndArrivals();
            };
            // Clears focus from whichever view holds it once the search field has been expanded.
            CurrentFocus.ClearFocus();
            // Both filter banners stay hidden until a search matches at least one train.
            vwArrivalsFilterMessage.Visibility = ViewStates.Gone;
            vwDeparturesFilterMessage.Visibility = ViewStates.Gone;
            btnUpgrade = FindViewById<RelativeLayout>(Resource.Id.btnUpgrade);
            btnUpgrade.Click += delegate
            {
                Upgrade.ShowUpgradeDialog(this, "Get predictive platforms");
            };
            if (Upgrade.IsPremium)
            {
                btnUpgrade.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Exactly one of the four branches matches any pair of flags, e.g. favourite but no alarm
        /// inflates the _unfav menu; the chosen resource decides which toggle actions appear.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            bool faved = false;
            bool alarmed = false;
            if (FavouritesHelper.Stop.Exists(stop.Id))
            {
                faved = true;
            }
            if (AlarmHelper.Exists(stop.Id))
            {
                alarmed = true;
            }
            if (!faved && !alarmed)
            {
                MenuInflater.Inflate(Resource.Menu.toolbar_raildeparture, menu);
            }
            else if (faved && !alarmed)
            {
                MenuInflater.Inflate(Resource.Menu.toolbar_raildeparture_unfav, menu);
            }
            else if (!faved && alarmed)
            {
                MenuInflater.Inflate(Resource.Menu.toolbar_raildeparture_unalarm, menu);
            }
            else if (faved && alarmed)
            {
                MenuInflater.Inflate(Resource.Menu.toolbar_raildeparture_unboth, menu);
            }
            return true;
        }

        /// <summary>
        /// Only the alarm actions invalidate the menu, which makes OnCreateOptionsMenu run again
        /// and choose the resource for the new alarm state.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_fav:
                    FavouritesHelper.Stop.Save(this, stop, vwContainer);
                    break;
                case Resource.Id.action_unfav:
                    FavouritesHelper.Stop.Save(this, stop, vwContainer);
                    break;
                case Resource.Id.action_alarm:
                    AlarmHelper.ActivateProximityAlarm(stop.Id, stop.Name, "stop", stop.Coordinate(), vwContainer);
                    SupportActionBar.InvalidateOptionsMenu();
                    break;
                case Resource.Id.action_unalarm:
                    AlarmHelper.Deactivate(stop.Id, vwContainer);
                    SupportActionBar.InvalidateOptionsMenu();
                    break;
                case Resource.Id.action_refresh:
                    RequestDepartures(true);
                    break;
                // Any other id, including the home/up button enabled in OnCreate, closes the
                // activity.
                default:
                    Finish();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Re-fetches immediately only if the last request is more than 60 seconds old, e.g.
        /// returning 30 seconds after a fetch waits for the timer; the interval itself is recreated
        /// on every resume.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (stop != null)
            {
                if (timeSinceLastDepartureRequest < DateTime.Now.AddSeconds(-60))
                {
                    RequestDepartures(true);
                }
                timer = Utils.EasyTimer.SetInterval(() =>
                {
                    RequestDepartures(false);
                }, 60000);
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

        /// <summary>
        /// Stamps the request time first so OnResume's 60-second check counts this call even if it
        /// fails, then resets the frames on the UI thread and fetches on a pool thread.
        /// </summary>
        public void RequestDepartures(bool showLoading)
        {
            timeSinceLastDepartureRequest = DateTime.Now;
            RunOnUiThread(() =>
            {
                frameError.Visibility = ViewStates.Gone;
                frameBoard.Visibility = ViewStates.Visible;
                frameLoading.Visibility = ViewStates.Gone;
                if (showLoading)
                {
                    frameLoading.Visibility = ViewStates.Visible;
                    frameBoard.Visibility = ViewStates.Gone;
                }
            });
            ThreadPool.QueueUserWorkItem(o =>
            {
                var new_departures = new List<Departure>();
                var new_arrivals = new List<Departure>();
                bool failed = false;
                // The checks after this call read locals the callbacks assign, so they only see
                // the result when RailDepartures invokes a callback before it returns.
                HttpRequest.RailDepartures(stop.Id, (group) =>
                {
                    if (group.Departures != null)
                    {
                        new_departures = group.Departures;
                    }
                    if (group.Arrivals != null)
                    {
                        new_arrivals = group.Arrivals;
                    }
                }, () =>
                {
                    failed = true;
                    ShowLoadingError("Could not retrieve departure info");
                });
                // Success is judged by departures alone: arrivals may be empty, but an empty
                // departures list with no failure shows the "can't find" error even when arrivals
                // exist.
                if (new_departures.Count > 0)
                {
                    RunOnUiThread(() =>
                    {
                        // Assigned inside RunOnUiThread so the lists are never swapped while the
                        // search handler or adapters read them.
                        departures = new_departures;
                        arrivals = new_arrivals;
                        refresh_departures.Refreshing = false;
                        refresh_arrivals.Refreshing = false;
                        frameLoading.Visibility = ViewStates.Gone;
                        frameBoard.Visibility = ViewStates.Visible;
                        frameError.Visibility = ViewStates.Gone;
                        DisplayDeparturesAndArrivals();
                        // One Animation instance is started on both lists so they fade in
                        // together.
                        Animation anim = AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in);
                        tblDepartures.StartAnimation(anim);
                        tblArrivals.StartAnimation(anim);
                    });
                }
                else if (!failed)
                {
                    // Runs only when the error callback did not fire, since that callback has
                    // already shown its own message.
                    ShowLoadingError("We can't find any upcoming departures");
                }
            });
        }

        /// <summary>
        /// Safe to call from the pool thread because every view change is posted with
        /// RunOnUiThread; it also stops both swipe spinners so a failed pull does not spin forever.
        /// </summary>
        public void ShowLoadingError(string msg)
        {
            RunOnUiThread(() =>
            {
                refresh_departures.Refreshing = false;
                refresh_arrivals.Refreshing = false;
                frameError.Visibility = ViewStates.Visible;
                frameBoard.Visibility = ViewStates.Gone;
                frameLoading.Visibility = ViewStates.Gone;
                lblError.Text = msg;
            });
        }

        /// <summary>
        /// The receiving activity gets the stop and the tapped departure as JSON strings under
        /// "stop" and "departure".
        /// </summary>
        public void ShowLiveProgress(Departure dep)
        {
            var intent = new Intent(this, typeof(LiveProgressActivity));
            intent.PutExtra("stop", JsonConvert.SerializeObject(stop));
            intent.PutExtra("departure", JsonConvert.SerializeObject(dep));
            StartActivity(intent);
        }

        /// <summary>
        /// A query counts only when its trimmed, lowercased text is longer than two characters,
        /// e.g. "le" shows the full lists while "lee" filters them.
        /// </summary>
        public void DisplayDeparturesAndArrivals()
        {
            string query = null;
            if (searchbar.Query.ToLower().Trim().Length > 2)
            {
                query = searchbar.Query.ToLower().Trim();
            }
            var deps_filtered = new List<Departure>();
            var arrs_filtered = new List<Departure>();
            if (query != null)
            {
                // A train is kept if any calling point's lowercased name contains the query;
                // foundstation ensures it is added once even if several stops match.
                foreach (Departure dep in departures)
                {
                    bool foundstation = false;
                    if (dep.CallingAt != null)
                    {
                        foreach (RailCallingPoint cp in dep.CallingAt)
                        {
                            if (cp.StationName.ToLower().Contains(query) && !foundstation)
                            {
                                foundstation = true;
                                deps_filtered.Add(dep);
                            }
                        }
                    }
                }
                foreach (Departure dep in arrivals)
                {
                    bool foundstation = false;
                    if (dep.CallingAt != null)
                    {
                        foreach (RailCallingPoint cp in dep.CallingAt)
                        {
                            if (cp.StationName.ToLower().Contains(query) && !foundstation)
                            {
                                foundstation = true;
                                arrs_filtered.Add(dep);
                            }
                        }
                    }
                }
            }
            vwSearchbarBackground.SetBackgroundColor(this.Resources.GetColor(Resource.Color.darkmain));
            // ToList copies the fields because Refill clears the adapter's own list before
            // AddRange; if that list were the departures field itself, clearing would empty the
            // source first.
            List<Departure> dep_view = departures.ToList();
            List<Departure> arr_view = arrivals.ToList();
            vwDeparturesFilterMessage.Visibility = ViewStates.Gone;
            vwArrivalsFilterMessage.Visibility = ViewStates.Gone;
            // When a filter matches nothing, the full list stays in view with its banner hidden;
            // the search bar background switches to uiface only when at least one list has a
            // match.
            if (deps_filtered.Count > 0)
            {
                dep_view = deps_filtered;
                vwDeparturesFilterMessage.Visibility = ViewStates.Visible;
                lblDeparturesFilterMessage.Text = "Found " + deps_filtered.Count.ToString() + " departures that match";
                vwSearchbarBackground.SetBackgroundColor(this.Resources.GetColor(Resource.Color.uiface));
            }
            if (arrs_filtered.Count > 0)
            {
                arr_view = arrs_filtered;
                vwArrivalsFilterMessage.Visibility = ViewStates.Visible;
                lblArrivalsFilterMessage.Text = "Found " + arrs_filtered.Count.ToString() + " arrivals that match";
                vwSearchbarBackground.SetBackgroundColor(this.Resources.GetColor(Resource.Color.uiface));
            }
            // The first call creates the adapters; later calls reuse them through Refill so the
            // ListView keeps the same adapter.
            if (tblDepartures.Adapter == null)
            {
                tblDepartures.Adapter = new DepartureBoardAdapter(this, dep_view, "departures", query);
            }
            else
            {
                (tblDepartures.Adapter as DepartureBoardAdapter).Refill(dep_view, query);
            }
            if (tblArrivals.Adapter == null)
            {
                tblArrivals.Adapter = new DepartureBoardAdapter(this, arr_view, "arrivals", query);
            }
            else
            {
                (tblArrivals.Adapter as DepartureBoardAdapter).Refill(arr_view, query);
            }
        }

        /// <summary>
        /// Binds one list of trains to rows; table_type "arrivals" shows the origin instead of the
        /// destination, and "departures" also appends the matching stop's time when a query is
        /// active.
        /// </summary>
        public class DepartureBoardAdapter : BaseAdapter<Departure>
        {
            List<Departure> items;
            Context context;
            string table_type;
            string query;
            public DepartureBoardAdapter(Context ctx, List<Departure> items, string table_type, string query)
            {
                context = ctx;
                this.items = items;
                this.table_type = table_type;
                this.query = query;
            }

            /// <summary>
            /// Positions serve as ids, so ids change whenever Refill replaces the items.
            /// </summary>
            public override long GetItemId(int position)
            {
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
            /// Keeps the same list instance and replaces its contents, then notifies the ListView
            /// so it redraws with the new query highlighting.
            /// </summary>
            public void Refill(List<Departure> new_items, string query)
            {
                this.query = query;
                items.Clear();
                items.AddRange(new_items);
                NotifyDataSetChanged();
            }

            /// <summary>
            /// A fresh row is inflated on every call; defaults are set first and later checks
            /// overwrite them in order, so a cancelled train ends up "Cancelled" even when it is
            /// also delayed.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];
                View view = convertView;
                view = (context as RailDepartureBoardActivity).LayoutInflater.Inflate(Resource.Layout.row_raildepartureboard, null);
                LinearLayout vwNoTime = view.FindViewById<LinearLayout>(Resource.Id.vwNoTime);
                LinearLayout vwExpectedTime = view.FindViewById<LinearLayout>(Resource.Id.vwExpectedTime);
                LinearLayout vwLatetime = view.FindViewById<LinearLayout>(Resource.Id.vwLatetime);
                TextView lblTime = view.FindViewById<TextView>(Resource.Id.lblTime);
                TextView lblMins = view.FindViewById<TextView>(Resource.Id.lblMins);
                TextView lblDestination = view.FindViewById<TextView>(Resource.Id.lblDestination);
                TextView lblStatus = view.FindViewById<TextView>(Resource.Id.lblStatus);
                TextView lblPlatform = view.FindViewById<TextView>(Resource.Id.lblPlatform);
                TextView lblStations = view.FindViewById<TextView>(Resource.Id.lblStations);
                lblStations.Visibility = ViewStates.Gone;
                vwLatetime.Visibility = ViewStates.Gone;
                vwExpectedTime.Visibility = ViewStates.Gone;
                lblTime.Text = item.ScheduledTime.ToString("HH:mm");
                lblDestination.Text = item.Destination;
                lblStatus.Text = "On Time";
                lblStatus.SetTextColor(context.Resources.GetColor(Resource.Color.colorStatusGood));
                lblPlatform.Text = "--";
                if (table_type == "arrivals")
                {
                    lblDestination.Text = item.Origin;
                }
                // Trains within the hour get a countdown, e.g. scheduled 15 minutes ahead but
                // expected 5 minutes late gives 20; trains already past give a negative count,
                // which falls under 2 and shows the expected-time block.
                if ((item.ScheduledTime - DateTime.Now).TotalMinutes < 60)
                {
                    int mins = (item.ScheduledTime - DateTime.Now).Minutes;
                    if (item.ExpectedTime > item.ScheduledTime)
                    {
                        mins = (int)(item.ExpectedTime - DateTime.Now).TotalMinutes;
                    }
                    lblMins.Text = mins.ToString();
                    vwLatetime.Visibility = ViewStates.Visible;
                    if (mins < 2)
                    {
                        vwLatetime.Visibility = ViewStates.Gone;
                        vwExpectedTime.Visibility = ViewStates.Visible;
                    }
                }
                // A train counts as delayed only when its expected time is later than scheduled;
                // an earlier expected time still shows "On Time".
                if (item.ExpectedTime > item.ScheduledTime)
                {
                    lblStatus.Text = "Delayed";
                    lblStatus.SetTextColor(context.Resources.GetColor(Resource.Color.colorStatusBad));
                    vwNoTime.SetBackgroundColor(context.Resources.GetColor(Resource.Color.colorStatusBad));
                }
                if (item.Platform != null)
                {
                    lblPlatform.Text = "Plat. " + item.Platform;
                    // A platform with status "live" is drawn in the darker main colour; any other
                    // status keeps the default text colour.
                    if (item.PlatformStatus == "live")
                    {
                        lblPlatform.SetTextColor(context.Resources.GetColor(Resource.Color.darkmain));
                    }
                }
                if (item.Status == "cancelled")
                {
                    lblStatus.Text = "Cancelled";
                    lblStatus.SetTextColor(context.Resources.GetColor(Resource.Color.colorStatusCancelled));
                    vwNoTime.SetBackgroundColor(context.Resources.GetColor(Resource.Color.colorStatusCancelled));
                }
                if (item.CallingAt != null)
                {
                    var stations = new List<string>();
                    foreach (RailCallingPoint cp in item.CallingAt)
                    {
                        stations.Add(cp.StationName);
                    }
                    // All calling points are joined with ", " and shown for every row that has
                    // them, with or without a query.
                    string fullstops = String.Join(", ", stations);
                    lblStations.Text = fullstops;
                    if (query != null)
                    {
                        TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
                        // The match is case-insensitive with the query escaped, but the red
                        // replacement uses the title-cased query, e.g. "leeds" inside "Wakefield,
                        // Leeds" becomes a red "Leeds".
                        string replace = Regex.Replace(fullstops, Regex.Escape(query), "<font color='red'>" + myTI.ToTitleCase(query) + "</font>", RegexOptions.IgnoreCase);
                        lblStations.TextFormatted = Html.FromHtml(replace);
                        bool foundstation = false;
                        // Only the first matching calling point adds its departure time, e.g.
                        // "10:05 - 10:40" for a train leaving at 10:05 and calling there at 10:40.
                        foreach (RailCallingPoint cp in item.CallingAt)
                        {
                            if (cp.StationName.ToLower().Contains(query) && !foundstation)
                            {
                                if (table_type == "departures")
                                {
                                    lblTime.Text = lblTime.Text + " - " + cp.DepartTime.ToString("HH:mm");
                                }
                                foundstation = true;
                            }
                        }
                    }
                    lblStations.Visibility = ViewStates.Visible;
                }
                // The handler captures this row's item, and context must be the board activity for
                // the cast to reach ShowLiveProgress.
                view.Click += delegate (object sender, EventArgs e)
                {
                    (context as RailDepartureBoardActivity).ShowLiveProgress(item);
                };
                return view;
            }
        }

        /// <summary>
        /// Draws its text over a rounded uiface rectangle with corner radius 4; GetSize and Draw
        /// use the same measurement, so the reserved width matches the painted background.
        /// </summary>
        public class RoundedBackgroundSpan : Android.Text.Style.ReplacementSpan
        {

            public RoundedBackgroundSpan() : base()
            {
            }
            public override void Draw(Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y,
                int bottom, Paint paint)
            {
                var rect = new RectF(x, top, x + MeasureText(paint, text, start, end), bottom);
                // Sets the Paint colour before each fill, and it remains colorTextContent after
                // the text is drawn.
                paint.Color = Android.App.Application.Context.Resources.GetColor(Resource.Color.uiface);
                canvas.DrawRoundRect(rect, 4, 4, paint);

                paint.Color = Android.App.Application.Context.Resources.GetColor(Resource.Color.colorTextContent);
                canvas.DrawText(text, start, end, x, y, paint);
            }
            public override int GetSize(Paint paint, Java.Lang.ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
            {
                return (int)Math.Round(MeasureText(paint, text, start, end));
            }
            private float MeasureText(Paint paint, Java.Lang.ICharSequence text, int start, int end)
            {
                return paint.MeasureText(text, start, end);
            }
        }

        /// <summary>
        /// Serves pages that already exist in the activity layout, found by id, rather than
        /// creating them; InstantiateItem returns them without adding them to the container.
        /// </summary>
        public class TabAdapter : PagerAdapter
        {
            RailDepartureBoardActivity screen;

            public TabAdapter(RailDepartureBoardActivity s) : base()
            {
                screen = s;
            }

            /// <summary>
            /// The title array's length fixes the page count at two, and GetPageTitleFormatted
            /// indexes it by position.
            /// </summary>
            string[] Titles = { "Departures", "Arrivals" };

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                return new Java.Lang.String(Titles[position]);
            }

            public override int Count
            {
                get { return Titles.Length; }
            }

            public override Java.Lang.Object InstantiateItem(View container, int position)
            {
                if (position == 0)
                {
                    return screen.FindViewById<FrameLayout>(Resource.Id.vwDepartureTab);
                }
                return screen.FindViewById<LinearLayout>(Resource.Id.vwArrivalsTab);
            }

            /// <summary>
            /// Any position other than 0 or 1 leaves current_screen unchanged.
            /// </summary>
            public override void SetPrimaryItem(View container, int position, Java.Lang.Object obj)
            {
                if (position == 0)
                {
                    screen.current_screen = "departures";
                }
                else if (position == 1)
                {
                    screen.current_screen = "arrivals";
                }
            }

            /// <summary>
            /// Matches by reference, which works because InstantiateItem returns the page views
            /// themselves.
            /// </summary>
            public override bool IsViewFromObject(View view, Java.Lang.Object obj)
            {
                return view == (obj as View);
            }
        }
    }
}

/*
 * A form for one saved place: the "id" extra picks home, work, a new place or an existing one. The
 * location comes from SearchActivity, which leaves its pick in Global.SearchResult; OnResume takes
 * that pick when this screen returns to the front. Saving builds a Placemark and writes it as JSON
 * to UserSettings. Home and work each get their own key, and other places go into one list under
 * "myplaces".
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace ZenviLin
{
    [Activity (Label = "Edit place")]
    public class EditPlaceActivity : BaseActivity
    {
        /// <summary>
        /// Holds "HOME", "WORK", "NEW" or the Id of an existing entry in the "myplaces" list.
        /// </summary>
        string place_id;
        SearchResult location;

        EditText txtPlaceName;
        LinearLayout btnPlaceLocation;
        TextView lblPlaceLocation;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            TrackView ("Edit place");
            SetContentView (Resource.Layout.EditPlace);

            Toolbar toolbar = FindViewById<Toolbar> (Resource.Id.toolbar);
            SetSupportActionBar (toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SupportActionBar.SetHomeButtonEnabled (true);

            place_id = Intent.GetStringExtra ("id");

            txtPlaceName = FindViewById<EditText> (Resource.Id.txtPlaceName);
            btnPlaceLocation = FindViewById<LinearLayout> (Resource.Id.btnPlaceLocation);
            lblPlaceLocation = FindViewById<TextView> (Resource.Id.lblPlaceLocation);

            // Home and work get fixed names at save time, so their name box is hidden. A new place
            // starts with an empty box.
            if (place_id == "HOME" || place_id == "WORK") {
                txtPlaceName.Visibility = ViewStates.Gone;
            } else if (place_id != "NEW") {
                txtPlaceName.Text = Intent.GetStringExtra ("name");
            }

            btnPlaceLocation.Click += delegate(object sender, EventArgs e) {
                Intent searchIntent = new Intent (this, typeof(SearchActivity));
                searchIntent.PutExtra ("parent", "editplace");
                StartActivity (searchIntent);
            };
        }

        protected override void OnResume ()
        {
            base.OnResume ();

            // The shared result is cleared once it has been read, so a later resume of this or
            // another screen does not apply the same pick again.
            if (Global.SearchResult != null) {
                location = Global.SearchResult;
                Global.SearchResult = null;
                lblPlaceLocation.Text = location.Name;
            }
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            MenuInflater.Inflate (Resource.Menu.EditPlace, menu);
            return true;
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            switch (item.ItemId) {
            case Resource.Id.action_save_place:
                SavePlace ();
                break;
            // Any item other than save, including the up arrow, closes the screen without saving.
            default:
                Finish ();
                break;
            }
            return base.OnOptionsItemSelected (item);
        }

        public void SavePlace ()
        {
            // location starts null on each creation and is only set from a search pick, so even an
            // existing place needs a location chosen again before it can be saved.
            if (location == null) {
                Toast.MakeText (this, "Choose a location first", ToastLength.Short).Show ();
                return;
            }

            // Name comes from the text box, and the search result's name becomes the address; home
            // and work then overwrite the name below.
            Placemark place = new Placemark (txtPlaceName.Text, location.Latitude, location.Longitude);
            place.Id = place_id;
            place.Address = location.Name;

            if (place_id == "HOME") {
                place.Name = "Home";
                UserSettings.Set.String ("myplaces_home", JsonConvert.SerializeObject (place));
            } else if (place_id == "WORK") {
                place.Name = "Work";
                UserSettings.Set.String ("myplaces_work", JsonConvert.SerializeObject (place));
            } else {
                // A fresh GUID never matches a stored Id, so the place is appended rather than
                // replacing anything.
                if (place_id == "NEW") {
                    place.Id = Guid.NewGuid ().ToString ();
                }

                List<Placemark> places = new List<Placemark> ();
                if (UserSettings.Exists ("myplaces")) {
                    places = JsonConvert.DeserializeObject<List<Placemark>> (UserSettings.Get.String ("myplaces"));
                }
                // An entry with the same Id is replaced where it stands, which keeps the order of
                // the list.
                int index = places.FindIndex (p => p.Id == place.Id);
                if (index >= 0) {
                    places [index] = place;
                } else {
                    places.Add (place);
                }
                UserSettings.Set.String ("myplaces", JsonConvert.SerializeObject (places));
            }

            Finish ();
        }
    }
}

/*
 * Supplies the contents of Google Maps marker info windows. Each window shows the marker's title
 * and snippet. A title starting "SHOWINFO_" loses that prefix and reveals an arrow image.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;

namespace ZenviLin
{
    public class MapCalloutAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        LayoutInflater inflater;

        public MapCalloutAdapter (LayoutInflater inflater)
        {
            this.inflater = inflater;
        }

        public View GetInfoWindow (Marker marker)
        {
            // Returning null lets the map draw its default frame and ask GetInfoContents for the
            // inside.
            return null;
        }

        public View GetInfoContents (Marker marker)
        {
            View view = inflater.Inflate (Resource.Layout.MapCallout, null);

            TextView lblTitle = view.FindViewById<TextView> (Resource.Id.lblTitle);
            TextView lblSnippet = view.FindViewById<TextView> (Resource.Id.lblSnippet);
            ImageView imgArrow = view.FindViewById<ImageView> (Resource.Id.imgArrow);

            string title = marker.Title;
            // For example, "SHOWINFO_Bank" shows as "Bank" with the arrow visible. Other titles
            // leave the arrow as the layout sets it.
            if (title.StartsWith ("SHOWINFO_")) {
                title = title.Substring ("SHOWINFO_".Length);
                imgArrow.Visibility = ViewStates.Visible;
            }
            lblTitle.Text = title;
            lblSnippet.Text = marker.Snippet;

            return view;
        }
    }
}

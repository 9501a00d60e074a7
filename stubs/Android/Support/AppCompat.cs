// Stand-in for the Android support libraries' app parts (Android.Support.V7.App,
// Android.Support.V4.App): the AppCompat activity with its action bar, and notifications.
using Android.App;
using Android.Content;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored: only a new ActionBar over the activity's title is made.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(this);
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        internal bool HomeAsUp;

        internal ActionBar(Activity activity)
        {
            this.activity = activity;
        }

        public string Title
        {
            get => activity.Title;
            set => activity.Title = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public bool InvalidateOptionsMenu()
        {
            activity.InvalidateOptionsMenu();
            return true;
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            /// <summary>
            /// Build returns the same Notification each time, so a later setter call changes one
            /// already built.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

// Stands in for Google Play Services' availability check (Android.Gms.Common): the services
// are always there.
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GooglePlayServicesUtil : Java.Lang.Object
    {
        public static int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public static bool IsUserRecoverableError(int errorCode)
        {
            return false;
        }

        // As the library does for an error that the user cannot resolve.
        public static Dialog GetErrorDialog(int errorCode, Activity activity, int requestCode)
        {
            return null;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
    }
}

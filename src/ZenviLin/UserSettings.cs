/*
 * A thin wrapper over the app's private "ZenviLin" shared preferences, holding string values only.
 * Callers store their data as JSON strings and check Exists before reading.
 */
using Android.App;
using Android.Content;

namespace ZenviLin
{
    public static class UserSettings
    {
        static ISharedPreferences Preferences {
            // The preferences object is fetched again on every access.
            get { return Application.Context.GetSharedPreferences ("ZenviLin", FileCreationMode.Private); }
        }

        public static bool Exists (string key)
        {
            return Preferences.Contains (key);
        }

        public static void Delete (string key)
        {
            // Commit writes synchronously before returning.
            Preferences.Edit ().Remove (key).Commit ();
        }

        public static class Get
        {
            public static string String (string key)
            {
                // Gives null for a missing key, which is why callers check Exists before
                // deserializing.
                return Preferences.GetString (key, null);
            }
        }

        public static class Set
        {
            public static void String (string key, string value)
            {
                Preferences.Edit ().PutString (key, value).Commit ();
            }
        }
    }
}

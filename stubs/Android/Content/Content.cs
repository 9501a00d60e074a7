// Stand-in for Android.Content (and its Res and PM parts) of Mono.Android: contexts, intents,
// broadcast receivers, the app's resources and assets.
using System;
using Android.App;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Application.Context;
        public Resources Resources => Resources.Instance;
        public AssetManager Assets => AssetManager.Instance;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LocationService) {
                return Android.Locations.LocationManager.Instance;
            }
            // Only the location and notification services exist here, and any other name gives
            // null; Android returns its own service for many other names.
            return name == NotificationService ? NotificationManager.Instance : null;
        }

        public virtual void StartActivity(Intent intent) => Phone.Start(intent);
        public virtual void SendBroadcast(Intent intent) => Phone.Broadcast(intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Register(this, receiver, filter);
            // This always gives null, as no sticky broadcast is kept; Android returns the last
            // sticky intent that matches the filter.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Unregister(receiver);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
    }

    public class Intent : Java.Lang.Object
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal Type Component;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);

        public string GetStringExtra(string name) => Get<string>(name, null);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);

        Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }

        T Get<T>(string name, T defaultValue) => Extras.Values.TryGetValue(name, out object v) && v is T t ? t : defaultValue;

        internal Intent Merged(Intent fillIn)
        {
            var copy = new Intent(Action) { Component = Component };
            foreach (Intent source in new[] { this, fillIn }) {
                foreach (var extra in source?.Extras.Values ?? new()) {
                    copy.Extras.Values[extra.Key] = extra.Value;
                }
            }
            return copy;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly System.Collections.Generic.List<string> Actions = new System.Collections.Generic.List<string>();

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        /// <summary>
        /// The category is discarded here; Android adds it to the filter's categories.
        /// </summary>
        public void AddCategory(string category)
        {
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public enum FileCreationMode
    {
        Private = 0
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Android.Graphics.Color GetColor(int id) => ResTable.Color(id);
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        internal string PathOf(string fileName) => System.IO.Path.Combine(ResTable.Root, "Assets", fileName);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

// Stand-in for Android's activity manager and broadcast delivery: the activity stack and its
// lifecycle, registered receivers, and what the phone shows besides activities (dialogs,
// popup menus, toasts, snackbars, notifications) kept for the device's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;

namespace Android.Host
{
    static class Phone
    {
        static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly List<string> notes = new List<string>();

        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static Dialog Dialog;
        internal static PopupMenu Popup;

        internal static Activity Top => Stack.LastOrDefault();

        internal static void Boot(Assembly app)
        {
            ResTable.Load(app);
            UiThread.Start();
            Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(new Intent(Application.Context, launcher));
        }

        internal static void Start(Intent intent) => UiThread.Post(() => {
            Activity below = Top;
            below?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            Stack.Add(activity);
            activity.Launch(intent);
        });

        internal static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity)) {
                return;
            }
            bool top = activity == Top;
            Stack.Remove(activity);
            if (top) {
                activity.Pause();
            }
            activity.Destroy();
            if (top) {
                Top?.Resume();
            }
        }

        internal static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter) => receivers.Add((context, receiver, filter));

        internal static void Unregister(BroadcastReceiver receiver) => receivers.RemoveAll(r => r.Receiver == receiver);

        internal static void Broadcast(Intent intent) => UiThread.Post(() => {
            if (intent.Component != null) {
                ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(Application.Context, intent);
                return;
            }
            // Receivers match on the action alone, while Android's IntentFilter also checks
            // categories and data, so an intent Android would reject can still reach a receiver
            // here.
            foreach (var r in receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList()) {
                r.Receiver.OnReceive(r.Context, intent);
            }
        });

        internal static void Note(string line)
        {
            lock (notes) {
                notes.Add(line);
            }
        }

        internal static List<string> TakeNotes()
        {
            lock (notes) {
                var taken = notes.ToList();
                notes.Clear();
                return taken;
            }
        }
    }
}

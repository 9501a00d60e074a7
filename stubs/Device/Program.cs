// Stand-in for the phone: starts ZenviLin's launcher activity on the Android stand-in (and the
// data server stand-in when nothing answers at Global.RequestUrl), then takes the user's
// commands from standard input, one a line, until its end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Gms.Maps;
using Android.Host;
using Android.Locations;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

public static class Program
{
    public static int Main()
    {
        TextWriter output = Console.Out;
        // The app's own console writes go to standard error, so standard output holds only echoed
        // commands and their results.
        Console.SetOut(Console.Error);
        Boot();
        string line;
        while ((line = Console.In.ReadLine()) != null) {
            if (line.Trim().Length > 0) {
                output.Write("> " + line.Trim() + "\n" + Execute(line));
                output.Flush();
            }
        }
        // Exits the process outright, so no thread still running keeps it open.
        Environment.Exit(0);
        return 0;
    }

    // Pool threads already busy before the app starts: a test host's own, when run in-process.
    static int hostBusy;

    public static void Boot()
    {
        // Counted before anything starts, so Settle can ignore pool threads that were busy
        // already.
        hostBusy = BusyPoolThreads();
        var url = new Uri(ZenviLin.Global.RequestUrl);
        using (var client = new TcpClient()) {
            bool answers = false;
            try {
                // Waits at most 1 second. A refused connection throws AggregateException and also
                // counts as no answer.
                answers = client.ConnectAsync(url.Host, url.Port).Wait(1000);
            } catch (AggregateException) {
            }
            if (!answers) {
                TransitApi.TransitServer.Start(ZenviLin.Global.RequestUrl);
            }
        }
        Phone.Boot(typeof(ZenviLin.Global).Assembly);
        Settle(15);
    }

    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var s = new StringBuilder();
        try {
            if (words[0] == "wait") {
                // "wait" sleeps on this thread. All other commands run on the UI thread.
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
            } else {
                UiThread.Invoke(() => s.Append(Run(words)));
            }
        } catch (Exception e) {
            s.AppendLine("error: " + UiThread.Describe(e));
        }
        Settle(15);
        while (UiThread.Crashes.TryDequeue(out string crash)) {
            s.AppendLine("error: " + crash);
        }
        return s.ToString();
    }

    static string Run(string[] w)
    {
        Activity top = Phone.Top;
        string rest = string.Join(" ", w.Skip(1));
        switch (w[0]) {
        case "screen":
            return Screen.Render();
        case "tab":
            Screen.Shown(top.Content).OfType<Android.Support.V4.View.ViewPager>().First().SetCurrentItem(int.Parse(w[1]), true);
            return "";
        case "tap":
            return Tap(Screen.Find(w[1]), w.Length > 2 ? int.Parse(w[2]) : -1);
        case "type":
            View field = One(w[1]);
            if (field is SearchView search) {
                // Sets the query without submitting, so only the text-change handler reacts.
                search.SetQuery(string.Join(" ", w.Skip(2)), false);
            } else {
                ((TextView)field).Text = string.Join(" ", w.Skip(2));
            }
            return "";
        case "submit":
            ((SearchView)One(w[1])).Submit();
            return "";
        case "menu":
            // "home" is built as an item with the platform's Home id, because the options menu
            // does not contain it.
            IMenuItem item = w[1] == "home" ? new MenuItem { ItemId = Android.Resource.Id.Home }
                : top.OptionsMenu?.FindItem(ResTable.Id("Id", w[1])) ?? throw new ArgumentException("no menu item " + w[1]);
            top.OnOptionsItemSelected(item);
            return "";
        case "popup":
            PopupMenu popup = Phone.Popup ?? throw new InvalidOperationException("no popup menu open");
            popup.Choose(popup.Items.FindItem(ResTable.Id("Id", w[1])) ?? throw new ArgumentException("no popup item " + w[1]));
            return "";
        case "dialog":
            ((AlertDialog)Phone.Dialog ?? throw new InvalidOperationException("no dialog open")).Press(w[1] == "ok");
            return "";
        case "check":
            ((CompoundButton)One(w[1])).Checked = w[2] == "on";
            return "";
        case "set":
            View picker = One(w[1]);
            if (picker is DatePicker date) {
                date.DateTime = DateTime.ParseExact(w[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            } else {
                TimeSpan time = TimeSpan.ParseExact(w[2], "hh\\:mm", CultureInfo.InvariantCulture);
                ((TimePicker)picker).CurrentHour = new Java.Lang.Integer(time.Hours);
                ((TimePicker)picker).CurrentMinute = new Java.Lang.Integer(time.Minutes);
            }
            return "";
        case "marker":
            return Map(top).ClickInfoWindow(rest) ? "" : "error: no marker " + rest + "\n";
        case "camera":
            Map(top).MoveByFinger(Number(w[1]), Number(w[2]), (float)Number(w[3]));
            return "";
        case "gps":
            LocationManager.Instance.Fix(Number(w[1]), Number(w[2]));
            return "";
        case "back":
            if (Phone.Popup != null) {
                Phone.Popup.Dismiss();
            } else if (Phone.Dialog != null) {
                Phone.Dialog.Dismiss();
            } else if (Phone.Stack.Count == 1) {
                // The last activity is never closed, so the app stays running.
                return "(the last activity stays open)\n";
            } else {
                top.OnBackPressed();
            }
            return "";
        default:
            return "error: unknown command " + w[0] + "\n";
        }
    }

    static string Tap(List<View> views, int n)
    {
        // With one ListView and an index, the adapter builds row n afresh and that new view is
        // tapped. With one other group, its n-th shown direct child is tapped. Otherwise the n-th
        // match is tapped, defaulting to the first.
        View view = views.Count == 1 && n >= 0 && views[0] is ListView list ? list.Adapter.GetView(n, null, list)
            : views.Count == 1 && n >= 0 && views[0] is ViewGroup group ? Screen.Shown(group).Where(v => v.Parent == group).ElementAt(n)
            : views.ElementAtOrDefault(Math.Max(n, 0)) ?? throw new ArgumentException("nothing shown to tap");
        if (view is CompoundButton button) {
            // Tapping a radio button always checks it. Other compound buttons toggle.
            button.Checked = view is RadioButton || !button.Checked;
        }
        if (view is SwipeRefreshLayout refresh) {
            refresh.Pull();
            return "";
        }
        // The click bubbles up through the parents until one handles it.
        for (View v = view; v != null; v = v.Parent as View) {
            if (v.PerformClick()) {
                return "";
            }
        }
        return view is CompoundButton ? "" : "(nothing happens)\n";
    }

    static View One(string id) => Screen.Find(id).FirstOrDefault() ?? throw new ArgumentException("no shown view " + id);

    static GoogleMap Map(Activity top)
    {
        return top.FragmentManager.Fragments.OfType<MapFragment>().FirstOrDefault()?.Map ?? throw new InvalidOperationException("no map");
    }

    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    static int BusyPoolThreads()
    {
        ThreadPool.GetAvailableThreads(out int free, out _);
        ThreadPool.GetMaxThreads(out int max, out _);
        // Worker threads in use: the maximum minus those still available.
        return max - free;
    }

    // Waits until the app is idle. A test host's pool keeps completing its own work, so there
    // only the app's busy threads count.
    static void Settle(double seconds)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds), quiet = DateTime.UtcNow;
        long done = ThreadPool.CompletedWorkItemCount;
        // Returns after 300 ms with no activity, or after the given seconds in any case. It polls
        // every 20 ms.
        while (DateTime.UtcNow < end && DateTime.UtcNow - quiet < TimeSpan.FromMilliseconds(300)) {
            Thread.Sleep(20);
            if (!UiThread.Idle || ThreadPool.PendingWorkItemCount > 0 || BusyPoolThreads() > hostBusy
                || (hostBusy == 0 && ThreadPool.CompletedWorkItemCount != done)) {
                done = ThreadPool.CompletedWorkItemCount;
                quiet = DateTime.UtcNow;
            }
        }
    }
}

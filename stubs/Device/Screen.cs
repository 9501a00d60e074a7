// Stand-in for the phone's display: what the top activity, an open dialog or popup menu, and
// the notices since the last look show, as lines of text; and the shown views by id.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Gms.Analytics;
using Android.Gms.Maps;
using Android.Host;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

static class Screen
{
    internal static string Render()
    {
        var s = new StringBuilder();
        Activity top = Phone.Top;
        s.AppendLine(top.GetType().Name + " \"" + top.Title + "\"");
        Walk(top.Content, 1, s);
        if (top.OptionsMenu?.Items.Count > 0) {
            s.AppendLine("  menu: " + Items(top.OptionsMenu));
        }
        if (Phone.Dialog is AlertDialog d) {
            s.AppendLine("dialog \"" + d.DialogTitle + "\"" + (d.Message == null ? "" : ": " + d.Message));
            Walk(d.View, 1, s);
            s.AppendLine("  buttons: ok \"" + d.Positive + "\" | cancel \"" + d.Negative + "\"");
        }
        if (Phone.Popup != null) {
            s.AppendLine("popup: " + Items(Phone.Popup.Items));
        }
        foreach (string note in Phone.TakeNotes().Concat(GoogleAnalytics.TakeHits().Select(h => "analytics: " + h))) {
            s.AppendLine(note);
        }
        return s.ToString();
    }

    static string Items(Android.Views.Menu menu)
    {
        return string.Join(" | ", menu.Items.Select(i => i.ActionView != null ? Describe(i.ActionView, i.ItemId)
            : ResTable.Name("Id", i.ItemId) + " \"" + i.Title + "\""));
    }

    static void Walk(View view, int depth, StringBuilder s)
    {
        if (view == null || !IsShown(view)) {
            return;
        }
        string line = Describe(view, view.Id);
        if (line == null && view is ViewGroup && view.Parent is LinearLayout rows && rows.Id != 0) {
            line = "[" + Screen.Shown(rows).Where(v => v.Parent == rows).ToList().IndexOf(view) + "]";
        }
        if (line != null) {
            s.Append(' ', depth * 2).AppendLine(line);
            depth++;
        }
        if (view is ListView list && list.Adapter != null) {
            for (int i = 0; i < list.Adapter.Count; i++) {
                s.Append(' ', depth * 2).AppendLine("[" + i + "] " + string.Join(" | ", RowTexts(list.Adapter.GetView(i, null, list))));
            }
        }
        if (view is FragmentView { Fragment: MapFragment map }) {
            foreach (string mapLine in map.Map.ScreenLines()) {
                s.Append(' ', depth * 2).AppendLine(mapLine);
            }
        }
        if (view is ViewGroup group) {
            foreach (View child in group.Children) {
                Walk(child, depth, s);
            }
        }
    }

    static string Describe(View view, int id)
    {
        string text = view is SearchView search ? search.Query : (view as TextView)?.Text;
        if (id == 0 && string.IsNullOrEmpty(text)) {
            return null;
        }
        var s = new StringBuilder(id == 0 ? "" : ResTable.Name("Id", id) + " ");
        s.Append('[').Append(view is FragmentView f ? f.Fragment.GetType().Name : view.GetType().Name).Append(']');
        if (view is CompoundButton button) {
            s.Append(button.Checked ? " on" : " off");
        }
        if (text != null) {
            s.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
        }
        if (text == "" && (view as TextView)?.Hint != null) {
            s.Append(" hint \"").Append(((TextView)view).Hint).Append('"');
        }
        if (view is ImageView image && image.Image != 0) {
            s.Append(" (").Append(ResTable.Name("Drawable", image.Image)).Append(')');
        }
        if (view is TabLayout tabs && tabs.Pager?.Adapter != null) {
            PagerAdapter adapter = tabs.Pager.Adapter;
            s.Append(' ').Append(string.Join(" | ", Enumerable.Range(0, adapter.Count)
                .Select(i => (i == tabs.Pager.CurrentItem ? "*" : "") + adapter.GetPageTitleFormatted(i))));
        }
        return s.ToString();
    }

    static IEnumerable<string> RowTexts(View view)
    {
        return Shown(view).Select(v => v is TextView t ? t.Text : v is ImageView i && i.Image != 0 ? "(" + ResTable.Name("Drawable", i.Image) + ")" : "")
            .Where(t => t != "").Select(t => t.Replace("\n", "\\n"));
    }

    static bool IsShown(View view)
    {
        return view.Visibility == ViewStates.Visible && !(view.Parent is ViewPager pager && pager.IsHiddenPage(view));
    }

    internal static IEnumerable<View> Shown(View view)
    {
        if (view == null || !IsShown(view)) {
            yield break;
        }
        yield return view;
        if (view is ViewGroup group) {
            foreach (View v in group.Children.SelectMany(Shown)) {
                yield return v;
            }
        }
    }

    internal static List<View> Find(string id)
    {
        int n = ResTable.Id("Id", id);
        Activity top = Phone.Top;
        IEnumerable<View> views = Shown((Phone.Dialog as AlertDialog)?.View).Concat(Shown(top.Content))
            .Concat(top.OptionsMenu?.Items.Select(i => i.ActionView).Where(v => v != null) ?? Enumerable.Empty<View>());
        return views.Where(v => n != 0 && v.Id == n || v.Id == 0 && top.OptionsMenu?.Items.Any(i => i.ItemId == n && i.ActionView == v) == true).ToList();
    }
}

// Stand-in for Android's layout and menu inflation: the app's layout and menu XML become the
// stand-in's views and menu items, Java class names mapped to the stand-in's types.
using System;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    static class Inflater
    {
        internal static View Layout(Context context, int id) => Build(context, XDocument.Load(ResTable.File("layout", "Layout", id)).Root);

        internal static void Menu(Context context, int id, Views.Menu menu)
        {
            // Items inside a nested submenu are added to this one flat list, where Android's
            // MenuInflater would build a submenu for them.
            foreach (XElement item in XDocument.Load(ResTable.File("menu", "Menu", id)).Root.Descendants("item")) {
                string actionView = Attr(item, "actionViewClass");
                menu.Items.Add(new MenuItem {
                    ItemId = IdOf(item),
                    Title = Attr(item, "title"),
                    ActionView = actionView == null ? null : (View)Activator.CreateInstance(TypeOf(actionView), context)
                });
            }
        }

        static View Build(Context context, XElement e)
        {
            string tag = e.Name.LocalName;
            if (tag == "fragment") {
                var fragment = (Fragment)Activator.CreateInstance(TypeOf(Attr(e, "class") ?? Attr(e, "name")));
                fragment.Id = IdOf(e);
                fragment.Activity = (Activity)context;
                fragment.Activity.FragmentManager.Add(fragment);
                return new FragmentView(context, fragment);
            }
            var view = (View)Activator.CreateInstance(TypeOf(tag), context);
            view.Id = IdOf(e);
            view.Visibility = Attr(e, "visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (view is TextView text) {
                text.Text = Attr(e, "text") ?? "";
                text.Hint = Attr(e, "hint");
            }
            if (view is CompoundButton button) {
                button.Checked = Attr(e, "checked") == "true";
            }
            foreach (XElement child in e.Elements()) {
                ((ViewGroup)view).AddView(Build(context, child));
            }
            return view;
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        static int IdOf(XElement e)
        {
            string id = Attr(e, "id");
            // A tag with no id gets 0 here, while Android's View.NO_ID is -1.
            return id == null ? 0 : ResTable.Id("Id", id.Substring(id.IndexOf('/') + 1));
        }

        static Type TypeOf(string tag)
        {
            string name = !tag.Contains('.') ? (tag == "View" ? "Android.Views." : "Android.Widget.") + tag
                : string.Join(".", tag.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
            if (name.StartsWith("Com.Google.")) {
                name = name.Substring("Com.Google.".Length);
            }
            // Android throws InflateException for a class it cannot inflate; this stub throws a
            // plain RuntimeException.
            return typeof(View).Assembly.GetType(name) ?? ResTable.App.GetType(name, false, true)
                ?? throw new Java.Lang.RuntimeException("Error inflating class " + tag);
        }
    }

    sealed class FragmentView : View
    {
        internal readonly Fragment Fragment;

        internal FragmentView(Context context, Fragment fragment) : base(context)
        {
            Fragment = fragment;
            Id = fragment.Id;
        }
    }
}

// Stand-in for Android.Views' menus and inflaters of Mono.Android: layouts and menus are read
// from the app's Resources folder (see Host/Inflater.cs).
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        View ActionView { get; }
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        /// <summary>
        /// Android's FindItem also searches submenus; this looks only at Items, giving null, as
        /// Android does, when none matches.
        /// </summary>
        public IMenuItem FindItem(int id) => Items.Find(i => i.ItemId == id);
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;

        public int ItemId { get; internal set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public View ActionView { get; internal set; }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            View view = Inflater.Layout(context, resource);
            if (root == null) {
                return view;
            }
            root.AddView(view);
            return root;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        internal MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu) => Inflater.Menu(context, menuRes, (Menu)menu);
    }
}

// Stand-in for the Android support libraries' widgets (Android.Support.V7.Widget,
// Android.Support.Design.Widget, Android.Support.V4.View, Android.Support.V4.Widget).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }
    }

    public class SearchView : ViewGroup
    {
        bool iconified = true;

        public SearchView(Context context) : base(context)
        {
        }

        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }

        public bool Iconified
        {
            get => iconified;
            set {
                iconified = value;
                if (!value) {
                    RequestFocus();
                }
            }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
            if (submit) {
                Submit();
            }
        }

        internal void Submit() => QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        readonly Context context;
        internal readonly Views.Menu Items = new Views.Menu();

        public PopupMenu(Context context, View anchor)
        {
            this.context = context;
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => Inflater.Menu(context, menuRes, Items);
        public void Show() => Phone.Popup = this;

        public void Dismiss()
        {
            if (Phone.Popup == this) {
                Phone.Popup = null;
            }
        }

        internal void Choose(IMenuItem item)
        {
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }
    }

    public class TabLayout : ViewGroup
    {
        internal ViewPager Pager;

        public TabLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only the pager is kept; no tabs are made from the adapter's page titles as Android does.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager) => Pager = viewPager;
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        string text;

        /// <summary>
        /// The view and duration are ignored, and Show only notes the text for the device's screen.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar { text = text };

        public void Show() => Phone.Note("snackbar: " + text);
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        /// <summary>
        /// Android's PagerAdapter throws UnsupportedOperationException when InstantiateItem is not
        /// overridden; this stub returns null.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(Android.Views.View container, int position) => null;

        public virtual void DestroyItem(Android.Views.View container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void SetPrimaryItem(Android.Views.View container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void FinishUpdate(Android.Views.View container)
        {
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    public class ViewPager : ViewGroup
    {
        internal readonly List<Java.Lang.Object> Pages = new List<Java.Lang.Object>();
        PagerAdapter adapter;

        public ViewPager(Context context) : base(context)
        {
        }

        public int OffscreenPageLimit { get; set; }
        public int CurrentItem { get; private set; }

        public PagerAdapter Adapter
        {
            get => adapter;
            set {
                adapter = value;
                // Every page is instantiated, later on the UI thread, whatever OffscreenPageLimit
                // says, while Android creates only the current page and its neighbours within that
                // limit.
                UiThread.Post(() => {
                    Pages.Clear();
                    for (int i = 0; i < adapter.Count; i++) {
                        Pages.Add(adapter.InstantiateItem(this, i));
                    }
                    SetCurrentItem(CurrentItem, false);
                });
            }
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // The item is stored unclamped; Android limits it to the range of the adapter's pages.
            CurrentItem = item;
            if (Pages.Count > item) {
                adapter.SetPrimaryItem(this, item, Pages[item]);
                adapter.FinishUpdate(this);
            }
        }

        internal bool IsHiddenPage(Android.Views.View view)
        {
            for (int i = 0; i < Pages.Count; i++) {
                if (i != CurrentItem && adapter.IsViewFromObject(view, Pages[i])) {
                    return true;
                }
            }
            return false;
        }
    }

    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        public void SetColorSchemeResources(params int[] colorResIds)
        {
        }

        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

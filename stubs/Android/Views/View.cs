// Stand-in for Android.Views of Mono.Android: views and view groups keep their state in memory
// (ids, visibility, text, colours) and draw nothing; clicks come from the device.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        internal ViewGroup ParentGroup;
        internal Color? Background;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public IViewParent Parent => ParentGroup;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void SetBackgroundColor(Color color) => Background = color;

        /// <summary>
        /// Measure, Layout and Draw do nothing in this stub, unlike Android, which sizes, positions
        /// and renders the view.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
        }

        public void Draw(Canvas canvas)
        {
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        /// <summary>
        /// This always returns true, even where Android would refuse focus to a view that is not
        /// focusable.
        /// </summary>
        public bool RequestFocus()
        {
            if (Context is Activity activity) {
                activity.Focus = this;
            }
            return true;
        }

        public void ClearFocus()
        {
            if (Context is Activity activity && activity.Focus == this) {
                activity.Focus = null;
            }
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => Children.Count;

        /// <summary>
        /// A negative index throws here, unlike Android, which returns null.
        /// </summary>
        public View GetChildAt(int index) => index < Children.Count ? Children[index] : null;

        /// <summary>
        /// There is no check for a child that already has a parent, which Android rejects with an
        /// exception.
        /// </summary>
        public void AddView(View child)
        {
            Children.Add(child);
            child.ParentGroup = this;
        }

        public void AddView(View child, LayoutParams @params) => AddView(child);

        public void RemoveAllViews()
        {
            Children.ForEach(c => c.ParentGroup = null);
            Children.Clear();
        }

        internal override View Find(int id)
        {
            View found = base.Find(id);
            for (int i = 0; found == null && i < Children.Count; i++) {
                found = Children[i].Find(id);
            }
            return found;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}

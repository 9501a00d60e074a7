// Stand-in for Android.Widget of Mono.Android: the widgets keep what the app sets on them
// (text, colour, typeface, image, checked state, adapter) for the device's screen.
using System;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        internal Color? TextColor;
        internal TypefaceStyle Style;

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";
        public string Hint { get; set; }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(Text);
            set => Text = value?.ToString() ?? "";
        }

        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// The typeface argument is ignored and only the style is kept, unlike Android, which
        /// applies the typeface.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Style = style;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => isChecked;
            set {
                isChecked = value;
                if (value && this is RadioButton && ParentGroup is RadioGroup group) {
                    foreach (View v in group.Children) {
                        if (v != this && v is RadioButton radio) {
                            radio.Checked = false;
                        }
                    }
                }
            }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        internal int Image;

        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageResource(int resId) => Image = resId;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; set; } = DateTime.Today;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public Java.Lang.Integer CurrentHour { get; set; } = new Java.Lang.Integer(DateTime.Now.Hour);
        public Java.Lang.Integer CurrentMinute { get; set; } = new Java.Lang.Integer(DateTime.Now.Minute);
    }

    public interface IListAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Empty in this stub, so no list is refreshed, unlike Android, which tells observing views
        /// to rebuild their rows.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ListView : ViewGroup
    {
        internal int Selection;

        public ListView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting an adapter builds no rows here, whereas Android's ListView calls GetView to
        /// create them.
        /// </summary>
        public IListAdapter Adapter { get; set; }

        public void SetSelection(int position) => Selection = position;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        /// <summary>
        /// Nothing appears on screen here: the text only goes to Phone.Note, and MakeText ignores
        /// the context and duration.
        /// </summary>
        public void Show() => Phone.Note("toast: " + text);
    }
}

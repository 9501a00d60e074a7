// Stand-in for Android.Text of Mono.Android: Html.FromHtml gives the plain text (tags removed,
// <br> as a new line); spans draw nothing.
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class Html : Java.Lang.Object
    {
        public static ISpanned FromHtml(string source)
        {
            // Android also breaks lines at <p> and keeps styles as spans; here every tag but <br>
            // just drops out.
            string text = Regex.Replace(Regex.Replace(source, @"\s+", " "), @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, "<[^>]*>", ""), " {2,}", " ")));
        }

        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Text.Style
{
    public abstract class ReplacementSpan : Java.Lang.Object
    {
        public abstract void Draw(Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint);
        public abstract int GetSize(Paint paint, Java.Lang.ICharSequence text, int start, int end, Paint.FontMetricsInt fm);
    }
}

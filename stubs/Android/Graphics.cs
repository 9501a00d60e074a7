// Stand-in for Android.Graphics of Mono.Android: colours are computed; typefaces, bitmaps,
// canvases and paints hold nothing, as nothing is drawn.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r & 255) << 16 | (g & 255) << 8 | (b & 255))
        {
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color White => new Color(255, 255, 255);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static Color ParseColor(string colorString)
        {
            string hex = colorString.TrimStart('#');
            // Only #RRGGBB and #AARRGGBB are accepted. Android also takes colour names such as red
            // or gray, which throw here.
            if (!colorString.StartsWith("#") || (hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, null, out uint v)) {
                throw new Java.Lang.RuntimeException("Unknown color");
            }
            return new Color(unchecked((int)(hex.Length == 6 ? v | 0xFF000000 : v)));
        }

        public static void ColorToHSV(Color color, float[] hsv)
        {
            float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), d = max - Math.Min(r, Math.Min(g, b));
            float h = d == 0 ? 0 : max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
            hsv[0] = (h * 60 + 360) % 360;
            hsv[1] = max == 0 ? 0 : d / max;
            hsv[2] = max;
        }

        public static Color HSVToColor(float[] hsv)
        {
            float c = hsv[2] * hsv[1], h = hsv[0] / 60 % 6, x = c * (1 - Math.Abs(h % 2 - 1)), m = hsv[2] - c;
            float[] rgb = h < 1 ? new[] { c, x, 0 } : h < 2 ? new[] { x, c, 0 } : h < 3 ? new[] { 0, c, x }
                : h < 4 ? new[] { 0, x, c } : h < 5 ? new[] { x, 0, c } : new[] { c, 0, x };
            return new Color((int)Math.Round((rgb[0] + m) * 255), (int)Math.Round((rgb[1] + m) * 255), (int)Math.Round((rgb[2] + m) * 255));
        }

        public static implicit operator int(Color color) => color.argb;
        public static implicit operator Color(int argb) => new Color(argb);
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;

        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => "#" + (A == 255 ? (argb & 0xFFFFFF).ToString("X6") : argb.ToString("X8"));
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!File.Exists(mgr.PathOf(path))) {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface();
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap();

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawText(Java.Lang.ICharSequence text, int start, int end, float x, float y, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        /// <summary>
        /// This always gives 0 whatever the text; Android returns the text's width in pixels for
        /// the paint's font and size.
        /// </summary>
        public float MeasureText(Java.Lang.ICharSequence text, int start, int end) => 0;

        public class FontMetricsInt : Java.Lang.Object
        {
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}

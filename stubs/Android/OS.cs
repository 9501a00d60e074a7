// Stand-in for Android.OS, Android.Util and Android.Net of Mono.Android: bundles, the main
// looper and its handler, display metrics.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            // The constructor's looper is ignored, and every post runs on the one UI thread.
            UiThread.Post(action);
            return true;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2;
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
    }
}

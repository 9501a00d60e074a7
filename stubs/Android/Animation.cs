// Stand-in for Android.Animation of Mono.Android: an animator runs its updates to the end at
// once, as nothing is drawn.
using System;

namespace Android.Animation
{
    public interface ITypeEvaluator : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue);
    }

    public class ValueAnimator : Java.Lang.Object
    {
        public float AnimatedFraction { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        /// <summary>
        /// Values are ignored here; Android animates between them. Only AnimatedFraction steps 0.1
        /// to 1.
        /// </summary>
        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator();

        public ValueAnimator SetDuration(long duration) => this;

        public void Start()
        {
            for (int i = 1; i <= 10; i++) {
                AnimatedFraction = i / 10f;
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            }
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}

/*
 * Linearly interpolates between two map coordinates so an Android property animator can move a
 * position along a straight latitude/longitude path.
 */
using System;
using Android.Animation;
using Java.Lang;

namespace ZenviLin
{
	class LatLngEvaluator : Java.Lang.Object,ITypeEvaluator
	{
		public LatLngEvaluator ()
		{
		}
		public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue)
		{
			var start = (Android.Gms.Maps.Model.LatLng)startValue;
			var end = (Android.Gms.Maps.Model.LatLng)endValue;
			// Each axis is interpolated separately: fraction 0.25 from (10, 20) to (30, 60) gives
			// (15, 30).
			return new Android.Gms.Maps.Model.LatLng (start.Latitude + fraction * (end.Latitude - start.Latitude),
				start.Longitude + fraction * (end.Longitude - start.Longitude));
		}
	}
}

/*
 * A float tween. Besides the eased form of its base, Tween(target, time, curve) takes a curve
 * that holds the values themselves against the time in seconds (keys from 0 to time), e.g. a
 * hold at the start value for a delay before moving.
 */
using UnityEngine;

public class FloatTween : TypeTween<float>
{
	public FloatTween()
	{
	}

	public FloatTween(float from, float to, float time) : base(from, to, time)
	{
	}

	public FloatTween(float from, float to, float time, AnimationCurve curve) : base(from, to, time, curve)
	{
	}

	public void Tween(float target, float time, AnimationCurve curve)
	{
		Tween(curve.Evaluate(0f), target, time, curve);
		curveHoldsValues = true;
		currentValue = ValueAt(0f);
	}

	protected override float ValueAt(float time)
	{
		if (curveHoldsValues)
			return curve.Evaluate(time);
		return base.ValueAt(time);
	}

	protected override float Lerp(float from, float to, float t)
	{
		return from + (to - from) * t;
	}
}

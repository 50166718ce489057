/*
 * A value tween that its owner steps: Tween starts it from startValue to targetValue over a time,
 * and each Loop advances it by the scaled frame time (or by a given time), sets currentValue,
 * raises OnChange, and at the end raises OnComplete and stops. An optional curve eases the 0..1
 * fraction of the time before it is applied between the two values. targetValue is read on every
 * step, so an owner may move it while the tween runs. tweenTimer is created by the first Tween.
 */
using System;
using UnityEngine;

public abstract class TypeTween<T>
{
	public delegate void OnChangeEvent(T currentValue);

	public event OnChangeEvent OnChange;
	public event Action OnComplete;

	public T currentValue;
	public T startValue;
	public T targetValue;
	public bool tweening { get; private set; }
	public Timer tweenTimer;

	protected AnimationCurve curve;
	/// <summary>
	/// Set by a tween whose curve gives the values against time (FloatTween); cleared by Tween.
	/// </summary>
	protected bool curveHoldsValues;

	// Callbacks for the current run only, given to Tween.
	OnChangeEvent runOnChange;
	Action runOnComplete;
	Action runOnStop;

	protected TypeTween()
	{
	}

	protected TypeTween(T from, T to, float time, AnimationCurve curve = null)
	{
		Tween(from, to, time, curve);
	}

	public void Tween(T from, T to, float time, AnimationCurve curve = null, OnChangeEvent onChange = null, Action onComplete = null, Action onStop = null)
	{
		startValue = from;
		targetValue = to;
		this.curve = curve;
		curveHoldsValues = false;
		runOnChange = onChange;
		runOnComplete = onComplete;
		runOnStop = onStop;
		if (tweenTimer == null)
			tweenTimer = new Timer();
		tweenTimer.Start(time);
		tweening = true;
		currentValue = ValueAt(0f);
	}

	public T Loop()
	{
		return Loop(Time.deltaTime);
	}

	public T Loop(float dt)
	{
		if (!tweening)
			return currentValue;

		bool finished = tweenTimer.Advance(dt);
		currentValue = ValueAt(finished ? tweenTimer.targetTime : tweenTimer.currentTime);
		if (finished)
			tweening = false;

		if (OnChange != null)
			OnChange(currentValue);
		if (runOnChange != null)
			runOnChange(currentValue);

		if (finished)
		{
			if (OnComplete != null)
				OnComplete();
			if (runOnComplete != null)
				runOnComplete();
		}
		return currentValue;
	}

	/// <summary>
	/// Stops where it is, without OnComplete.
	/// </summary>
	public void Stop()
	{
		if (!tweening)
			return;
		tweening = false;
		tweenTimer.timerState = TimerState.Stopped;
		if (runOnStop != null)
			runOnStop();
	}

	protected virtual T ValueAt(float time)
	{
		float fraction = tweenTimer.targetTime > 0f ? Mathf.Clamp01(time / tweenTimer.targetTime) : 1f;
		return Lerp(startValue, targetValue, curve != null ? curve.Evaluate(fraction) : fraction);
	}

	protected abstract T Lerp(T from, T to, float t);

	/// <summary>
	/// Counts the time of a run; with repeats it starts over until they are used up.
	/// </summary>
	public class Timer
	{
		public TimerState timerState;
		public float currentTime;
		public bool useTargetTime;
		public float targetTime;
		public int currentRepeats;
		public int targetRepeats;
		public bool repeatForever;

		public void Start(float time)
		{
			timerState = TimerState.Running;
			currentTime = 0f;
			useTargetTime = true;
			targetTime = time;
			currentRepeats = 0;
		}

		/// <summary>
		/// Returns true when the run has ended.
		/// </summary>
		public bool Advance(float dt)
		{
			currentTime += dt;
			if (!useTargetTime || currentTime < targetTime)
				return false;
			if (repeatForever || currentRepeats < targetRepeats)
			{
				currentRepeats++;
				currentTime = targetTime > 0f ? currentTime - targetTime : 0f;
				return false;
			}
			timerState = TimerState.Stopped;
			return true;
		}
	}
}

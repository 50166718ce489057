/*
 * Moves the player along a polyline of lat/lon points while a float tween runs from the path
 * fraction `from` to `to`. Each tween step moves the map, camera and player marker and advances
 * the game clock. LineSettings holds per-line options parsed from key/value text. PathDesc caches
 * segment lengths so that fractions, distances and positions along the path can be converted into
 * one another. PathMovement.Update drives the tween and fires registered movement events. It also
 * starts coroutines that pull choices and travel text from the ink story, and it schedules nothing
 * new while either coroutine's flag is set. Once completion is flagged, a later Update notifies
 * the story and destroys the component.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drawing and timing options for one path line. The Range limits apply only in the inspector;
/// Parse stores whatever values it is given.
/// </summary>
[Serializable]
public class LineSettings
{
	[Range(0f, 30f)]
	public float duration;

	[Range(0f, 1f)]
	public float arcElevation;

	public ELineStyle style;

	public Color color = Color.white;

	[Range(0f, 0.01f)]
	public float width = 0.001f;

	public LineSettings()
	{
	}

	/// <summary>
	/// Copies all five fields, so changing the copy leaves the source settings object untouched.
	/// </summary>
	public LineSettings(LineSettings _settings)
	{
		color = _settings.color;
		width = _settings.width;
		duration = _settings.duration;
		arcElevation = _settings.arcElevation;
		style = _settings.style;
	}

	/// <summary>
	/// Applies one key/value pair. The key is trimmed and lowercased but the value is not, and
	/// unknown keys are ignored. Numbers use the invariant culture, so "0.5" parses the same under
	/// any locale. The style value must match an ELineStyle name exactly.
	/// </summary>
	public void Parse(string arg, string value)
	{
		arg = arg.Trim().ToLower();
		if (arg == "color")
		{
			color = value.ToColor();
			return;
		}
		if (arg == "width")
		{
			width = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			return;
		}
		if (arg == "arc")
		{
			arcElevation = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			return;
		}
		if (arg == "duration")
		{
			// Takes "a" or "a,b". The second form gives a + b/60, so "2,30" yields 2.5. Three or
			// more parts leave duration unchanged.
			string[] parts = value.Split(new char[]
			{
				','
			});
			if (parts.Length == 1)
			{
				duration = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
				return;
			}
			if (parts.Length == 2)
			{
				duration = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture) + float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) / 60f;
				return;
			}
		}
		else if (arg == "style")
		{
			style = (ELineStyle)Enum.Parse(typeof(ELineStyle), value);
		}
	}
}

/// <summary>
/// A polyline of LatLon points with cached distances between consecutive points. The fraction-based
/// lookups all scale by the total length.
/// </summary>
[Serializable]
public class PathDesc
{
	/// <summary>
	/// segmentDistance gets one entry per point, and the last entry stays 0. For example, points
	/// spaced 5000 and 7000 apart give segmentDistance {5000, 7000, 0} and length 12000, in
	/// whatever units LatLon.Distance returns.
	/// </summary>
	public PathDesc(LineSettings _settings, LatLon[] _latlons, GameObject _object = null)
	{
		settings = _settings;
		latlons = _latlons;
		widgets = new List<DescriptionWidget>();
		length = 0f;
		gameObject = _object;
		segmentDistance = new float[latlons.Length];
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			segmentDistance[i] = LatLon.Distance(latlons[i], latlons[i + 1]);
			length += segmentDistance[i];
		}
	}

	public float GetFractionOfPath(string coords)
	{
		return GetFractionOfPath(GameState.GetLatLonFromString(coords, true));
	}

	/// <summary>
	/// Sampling step for the nearest-point searches: 100 for paths up to 10000 long and 1000 for
	/// longer paths, which keeps the sample count bounded on long routes.
	/// </summary>
	private float GetStep()
	{
		float step = 100f;
		if (length > 10000f)
		{
			step = 1000f;
		}
		return step;
	}

	/// <summary>
	/// Samples every segment at step intervals and includes both ends, because the final increment
	/// is clamped to what remains. It measures planar distance to pos in lat/lon space and returns
	/// the along-path distance of the nearest sample divided by length. Because the comparison is
	/// strict, a tie keeps the earlier sample.
	/// </summary>
	public float GetFractionOfPath(Vector2 pos)
	{
		float minDistance = float.MaxValue;
		float pathDistanceAtMin = 0f;
		float step = GetStep();
		float distanceSoFar = 0f;
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			float segmentLength = segmentDistance[i];
			float segmentEnd = distanceSoFar + segmentLength;
			float j = 0f;
			while (j <= segmentLength)
			{
				float t = j / segmentLength;
				if (Vector2.Distance(latlons[i] + (latlons[i + 1] - latlons[i]) * t, pos) < minDistance)
				{
					minDistance = Vector2.Distance(latlons[i] + (latlons[i + 1] - latlons[i]) * t, pos);
					pathDistanceAtMin = distanceSoFar + j;
				}
				// Once j reaches the segment end, the next increment would be zero, so without
				// this break the loop would never end. A zero-length segment gives NaN for t, so
				// it contributes no sample and exits here.
				if (j == segmentLength)
				{
					break;
				}
				j += Mathf.Min(step, segmentLength - j);
			}
			distanceSoFar = segmentEnd;
		}
		return pathDistanceAtMin / length;
	}

	/// <summary>
	/// Walks the whole path in fixed steps through GetPositionOnPath and returns the distance of
	/// the nearest sample, not a fraction.
	/// </summary>
	public float GetDistanceOnPath(Vector2 pos)
	{
		float minDistance = float.MaxValue;
		float pathDistanceAtMin = 0f;
		float step = GetStep();
		float pathDistance = 0f;
		while (pathDistance <= length)
		{
			float distance = Vector2.Distance(GetPositionOnPath(pathDistance / length), pos);
			if (distance < minDistance)
			{
				minDistance = distance;
				pathDistanceAtMin = pathDistance;
			}
			pathDistance += step;
		}
		return pathDistanceAtMin;
	}

	/// <summary>
	/// Converts a fraction to a distance. segmentStart + segmentLength * segmentFraction reduces to
	/// pos * length, so 0.5 on a 12000 path returns 6000. Fractions above 1 return length.
	/// </summary>
	public float GetDistanceOnPath(float pos)
	{
		if (pos == 0f)
		{
			return 0f;
		}
		if (pos == 1f)
		{
			return length;
		}
		float distanceSoFar = 0f;
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			float segmentStart = distanceSoFar;
			float segmentLength = segmentDistance[i];
			float segmentEnd = distanceSoFar + segmentLength;
			if (pos <= segmentEnd / length)
			{
				float segmentFraction = (pos * length - segmentStart) / segmentLength;
				return segmentStart + segmentLength * segmentFraction;
			}
			distanceSoFar = segmentEnd;
		}
		return length;
	}

	/// <summary>
	/// Linear interpolation in lat/lon space inside the first segment whose cumulative end reaches
	/// the target. Example: segments 5000 and 7000 with perc 0.5 give a target of 6000, which falls
	/// in the second segment at t = 1000/7000 ≈ 0.14. Fractions above 1 clamp to the last point;
	/// negative fractions are not clamped.
	/// </summary>
	public Vector2 GetPositionOnPath(float perc)
	{
		if (latlons.Length == 0)
		{
			return Vector2.zero;
		}
		if (latlons.Length == 1)
		{
			return latlons[0];
		}
		float targetDistance = length * perc;
		float distanceSoFar = 0f;
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			float segmentStart = distanceSoFar;
			float segmentLength = segmentDistance[i];
			float segmentEnd = distanceSoFar + segmentLength;
			if (targetDistance <= segmentEnd)
			{
				float t = (targetDistance - segmentStart) / segmentLength;
				return latlons[i] + (latlons[i + 1] - latlons[i]) * t;
			}
			distanceSoFar = segmentEnd;
		}
		return latlons[latlons.Length - 1];
	}

	/// <summary>
	/// Returns the unit direction of the segment that holds the fraction. At an exact joint, the
	/// earlier segment wins because the test uses &lt;=.
	/// </summary>
	public Vector2 GetDirectionOnPath(float perc)
	{
		if (latlons.Length == 1)
		{
			return new Vector2(1f, 0f);
		}
		float targetDistance = length * perc;
		float distanceSoFar = 0f;
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			float segmentLength = segmentDistance[i];
			float segmentEnd = distanceSoFar + segmentLength;
			if (targetDistance <= segmentEnd)
			{
				return (latlons[i + 1] - latlons[i]).normalized;
			}
			distanceSoFar = segmentEnd;
		}
		return (latlons[latlons.Length - 1] - latlons[latlons.Length - 2]).normalized;
	}

	/// <summary>
	/// Same interpolation as GetPositionOnPath, but it takes an absolute distance instead of a
	/// fraction.
	/// </summary>
	public Vector2 GetPositionOnPathUsingDistance(float myDist)
	{
		WPM.WorldMapCalculator calc = WPM.WorldMapGlobe.instance.calc;
		if (latlons.Length == 1)
		{
			return latlons[0];
		}
		float distanceSoFar = 0f;
		for (int i = 0; i < latlons.Length - 1; i++)
		{
			float segmentStart = distanceSoFar;
			float segmentLength = segmentDistance[i];
			float segmentEnd = distanceSoFar + segmentLength;
			if (myDist <= segmentEnd)
			{
				float t = (myDist - segmentStart) / segmentLength;
				return latlons[i] + (latlons[i + 1] - latlons[i]) * t;
			}
			distanceSoFar = segmentEnd;
		}
		return latlons[latlons.Length - 1];
	}

	public LineSettings settings;

	public LatLon[] latlons;

	public List<DescriptionWidget> widgets;

	public GameObject gameObject;

	/// <summary>
	/// Sum of segmentDistance. Every fraction in this file is a share of this value.
	/// </summary>
	public float length;

	public float[] segmentDistance;
}

/// <summary>
/// One trigger checked by ProcessEvents. CloserThan and FurtherThan read locArg as a centre and
/// floatArg as a radius. MovedPast reads floatArg as a path fraction. WaitForEvent reads stringArg
/// as an ink path. The constructor sets kind to standard and stringArg to null, so callers must set
/// those afterward.
/// </summary>
public struct MovementEventData
{
	public MovementEventData(MovementEventType _type, Vector2 _loc, float _dist, Action _action)
	{
		type = _type;
		locArg = _loc;
		floatArg = _dist;
		action = _action;
		kind = MovementEventKind.standard;
		stringArg = null;
	}

	public MovementEventType type;

	public Vector2 locArg;

	public float floatArg;

	public string stringArg;

	public Action action;

	public MovementEventKind kind;
}

public class PathMovement : MonoBehaviour
{
	public PathDesc path;

	/// <summary>
	/// When positive, Reinit derives speed so that this many travel texts fit in the trip. It is
	/// compared to textsPlayed after truncation to int.
	/// </summary>
	public float numoftexts;

	public string onComplete;

	public string onChoices;

	public string onTravelText;

	/// <summary>
	/// A script pause also pushes the choice and travel-text timers forward. pausedByChevron below
	/// stops Update without touching the timers.
	/// </summary>
	public bool pausedByScript;

	public bool pausedByChevron;

	/// <summary>
	/// While set, the tween keeps advancing but no choices or travel texts are scheduled.
	/// </summary>
	public bool flowPaused;

	/// <summary>
	/// OnChange returns at once when this is set, so it freezes not only the camera but also
	/// events, player position and the game clock.
	/// </summary>
	public bool lockCamera;

	/// <summary>
	/// Start fraction of the path. Together with `to`, it bounds the tween.
	/// </summary>
	public float from;

	private GameState myState;

	private WPM.WorldMapCalculator calc;

	/// <summary>
	/// Game date at which the trip began. Update shifts it by any outside jump of the clock, so
	/// that startTime plus elapsed time in OnChange stays ahead of that jump.
	/// </summary>
	private DateTime startTime;

	/// <summary>
	/// Current path fraction, written in OnChange after events are processed.
	/// </summary>
	private float currentT;

	/// <summary>
	/// Last game date this component saw or set. A difference from the player's date shows the
	/// clock was moved by other code.
	/// </summary>
	private DateTime lastTime;

	public float CurrentPos
	{
		get
		{
			return currentT;
		}
	}

	public float CurrentDist
	{
		get
		{
			return path.length * currentT;
		}
	}

	/// <summary>
	/// The same call list serves saving and loading, so keys and order must stay in step. On load,
	/// OnDeserialize rebuilds widget positions and travel state, and it restarts the local clock.
	/// </summary>
	public void Serialize(Serializer s)
	{
		s.BeginGroup("PathMovement");
		s.Serialize("path", ref path);
		s.Serialize("speed", ref speed);
		s.Serialize("numoftexts", ref numoftexts);
		s.Serialize("onComplete", ref onComplete);
		s.Serialize("onCompleteChoice", ref onCompleteChoice);
		s.Serialize("onChoices", ref onChoices);
		s.Serialize("onTravelText", ref onTravelText);
		s.Serialize("from", ref from);
		s.Serialize("to", ref to);
		s.Serialize("duration", ref duration);
		s.Serialize("startTime", ref startTime);
		s.Serialize("currentT", ref currentT);
		s.Serialize("lastTime", ref lastTime);
		s.Serialize("choicesBlockedUntilTravelText", ref choicesBlockedUntilTravelText);
		s.Serialize("camParams", ref camParams);
		s.Serialize("textsPlayed", ref textsPlayed);
		s.Serialize("pausedByScript", ref pausedByScript);
		s.Serialize("posTween", ref posTween, MonoSingleton<Prefabs>.Instance.movementCurve);
		if (s.IsLoading)
		{
			OnDeserialize();
		}
		s.EndGroup();
	}

	/// <summary>
	/// Subscribes the tween callbacks and caches references. Reinit and Update rely on myState, so
	/// this must run before Init.
	/// </summary>
	private void Awake()
	{
		posTween.OnChange += OnChange;
		posTween.OnComplete += OnComplete;
		myState = MonoSingleton<Main>.Instance.gameState;
		calc = myState.map.calc;
		globeCam = myState.worldCamera.GetComponent<GlobeCamera>();
	}

	/// <summary>
	/// Without a path, the component removes itself. Otherwise both update timers reset to 0, so
	/// the first choice update can fire once currentTime passes 1.33.
	/// </summary>
	public void Init()
	{
		if (path == null)
		{
			Exit();
			return;
		}
		Debug.Log("path init " + from + " " + to);
		Reinit();
		lastChoiceUpdate = 0f;
		lastTravelTextUpdate = 0f;
	}

	public void Reinit()
	{
		posTween.Stop();
		// Example: from 0, to 1 and length 20000 give 20 km. With numoftexts 0 and speed 1, the
		// tween lasts 20 seconds. With numoftexts 3, an interval of 5 and a standard delay of 2,
		// the time is 4 × 5 + 2 = 22, so speed becomes 20/22 ≈ 0.91 km per tween second.
		float distanceKm = (to - from) * path.length / 1000f;
		float time = 0f;
		if (numoftexts > 0f)
		{
			time = (numoftexts + 1f) * travelTextUpdateInterval + myState.pathMovement_standardDelayForTraveltext;
			Debug.Log("Reinit: text2time = " + time);
			speed = distanceKm / time;
		}
		else
		{
			time = distanceKm / speed;
		}
		lastTime = (startTime = MonoSingleton<Player>.Instance.playerState.GetDateTime());
		if (startNow)
		{
			Debug.Log("STARTING MOVEMENT");
			currentTime = Time.time;
			myState.story.EvaluateFunction("ON_START_MOVEMENT", new object[] { });
			// A forward range runs the tween. Otherwise the tween is a zero-length to→to run and
			// completion is flagged immediately. That OnChange call returns at the
			// startValue/targetValue check, so the clock does not move.
			if (from < to)
			{
				InitOverlappingGuard();
				posTween.Tween(from, to, time, MonoSingleton<Prefabs>.Instance.movementCurve, null, null, null);
				currentT = from;
				lastTime = (startTime = MonoSingleton<Player>.Instance.playerState.GetDateTime());
				InitCamParams();
				myState.SetStateOfComponentsInTravel(true);
			}
			else
			{
				posTween.Tween(to, to, 0f, MonoSingleton<Prefabs>.Instance.movementCurve, null, null, null);
				currentT = to;
				lastTime = (startTime = MonoSingleton<Player>.Instance.playerState.GetDateTime());
				InitCamParams();
				OnChange(to);
				OnComplete();
			}
			// The next three OnChange calls update events and currentT but skip moving the map
			// centre, camera and player.
			delayLocChange = 3;
		}
	}

	/// <summary>
	/// Finds every DescriptionWidget under the parent of the map choices manager and stamps each
	/// with its fraction along this path. It then hands them to the optional overlapping guard
	/// together with the start fraction.
	/// </summary>
	internal void InitOverlappingGuard()
	{
		DescriptionWidget[] widgets = myState.mapChoicesManager.transform.parent.GetComponentsInChildren<DescriptionWidget>();
		RecalculatePathPosition(widgets);
		myState.mapChoicesManager.overlappingGuard?.Initialize(widgets, from);
	}

	private void RecalculatePathPosition(DescriptionWidget[] widgets)
	{
		foreach (DescriptionWidget descriptionWidget in widgets)
		{
			descriptionWidget.pathPositionNormalized = path.GetFractionOfPath(descriptionWidget.latlon);
		}
	}

	public void OnDeserialize()
	{
		InitOverlappingGuard();
		myState.SetStateOfComponentsInTravel(true);
		currentTime = Time.time;
	}

	/// <summary>
	/// Keys with a negative t get their fraction from projecting loc onto the path. Sorting by t
	/// lets SetFollowingCamera find the pair of keys around the current position.
	/// </summary>
	private void InitCamParams()
	{
		for (int i = 0; i < camParams.Count; i++)
		{
			CameraKey cameraKey = camParams[i];
			if (cameraKey.t < 0f)
			{
				cameraKey.t = path.GetFractionOfPath(cameraKey.loc);
				camParams[i] = cameraKey;
			}
		}
		camParams = (from v in camParams
		orderby v.t
		select v).ToList<CameraKey>();
	}

	/// <summary>
	/// True only on frames where Update got past all pause checks.
	/// </summary>
	public bool IsRunning { get; private set; }

	/// <summary>
	/// Sets lastTravelTextUpdate so that, at the standard interval, the next text waits until at
	/// least currentTime + delay. Example: currentTime 10, delay 2, interval 5 gives 7, so the next
	/// text comes after 12. Max means an existing longer delay is never shortened.
	/// </summary>
	public void DelayTravelTextAtLeast(float delay)
	{
		lastTravelTextUpdate = Mathf.Max(lastTravelTextUpdate, currentTime + delay - travelTextUpdateInterval);
	}

	private void DelayChoicesAtLeast(float delay)
	{
		lastChoiceUpdate = Mathf.Max(lastChoiceUpdate, currentTime + delay - choiceUpdateInterval);
	}

	/// <summary>
	/// Order of checks: exited, chevron pause, script/UI/fade pause, local clock, outside clock
	/// jumps, tween step, busy coroutines or ink, then completion or scheduling. Each early return
	/// skips everything after it.
	/// </summary>
	private void Update()
	{
		if (exited)
		{
			return;
		}
		IsRunning = false;
		if (pausedByChevron)
		{
			return;
		}
		if (pausedByScript || myState.storyBlockedByUI ||  MonoSingleton<FadePanel>.Instance.IsFadeEnabled)
		{
			DelayChoicesAtLeast(myState.pathMovement_standardDelayForChoices);
			DelayTravelTextAtLeast(myState.pathMovement_standardDelayForTraveltext);
			choicesBlockedUntilTravelText = 0;
			return;
		}
		IsRunning = true;
		float previousTime = currentTime;
		// currentTime is this component's own clock. It advances only on unpaused frames, so
		// paused time does not count toward update intervals.
		currentTime += Time.deltaTime;
		float deltaTime = currentTime - previousTime;
		if (deltaTime == 0f)
		{
			return;
		}
		DateTime dateTime = MonoSingleton<Player>.Instance.playerState.GetDateTime();
		// Clock changes made by OnChange also update lastTime, so only outside jumps reach this
		// branch.
		if (lastTime.Year != 0 && lastTime != dateTime)
		{
			TimeSpan timeSpan = dateTime - lastTime;
			startTime += timeSpan;
			lastTime = dateTime;
			Debug.Log("Moved time forward by " + timeSpan.ToString());
		}
		// Stepping the tween is what invokes OnChange and OnComplete.
		if (posTween.tweening)
		{
			posTween.Loop(deltaTime);
		}
		// While a coroutine or ink runs, movement continues but nothing new is scheduled and
		// completion waits.
		if (updateChoicesCoroutineRunning)
		{
			return;
		}
		if (updateTravelTextCoroutineRunning)
		{
			return;
		}
		if (myState.IsRunningInk)
		{
			return;
		}
		// Passes 0 to ink when onCompleteChoice is set and 1 otherwise. Exit destroys the
		// component, and exited keeps any Update in the remainder of the frame from repeating
		// this.
		if (completed)
		{
			exited = true;
			myState.story.EvaluateFunction("ON_COMPLETE_MOVEMENT", new object[] { onCompleteChoice ? 0 : 1 });
			Exit();
			if (onComplete != null)
			{
				Debug.Log("OnComplete: Advance story to " + onComplete);
				myState.AdvanceStory(onComplete);
				return;
			}
		}
		else
		{
			// Completion is also flagged from position, not only from the tween callback. The
			// teardown itself runs on a later Update.
			if (CurrentPos >= to)
			{
				OnComplete();
				return;
			}
			if (flowPaused)
			{
				DelayChoicesAtLeast(myState.pathMovement_standardDelayForChoices);
				DelayTravelTextAtLeast(myState.pathMovement_standardDelayForTraveltext);
				choicesBlockedUntilTravelText = 0;
				return;
			}
			// Choices wait until enough travel texts have played; see DelayTravelChoices.
			if (choicesBlockedUntilTravelText <= myState.CurrentTravelTextNumber)
			{
				if (currentTime > lastChoiceUpdate + choiceUpdateInterval)
				{
					lastChoiceUpdate = currentTime;
					StartCoroutine(UpdateChoices());
					return;
				}
			}
			else
			{
				// Keeps the next choice update at least one second behind the last blocked frame:
				// it fires when currentTime exceeds this frame's time + 1.
				lastChoiceUpdate = currentTime - choiceUpdateInterval + 1f;
			}
			// With a text quota, the remaining texts are spread over the remaining tween time and
			// capped at the standard interval. Example: 12 s left, quota 3 and 1 played give 12/3
			// = 4. When the quota is used up or there is no timer, the interval is 0 and no text
			// is scheduled.
			float textInterval = travelTextUpdateInterval;
			if (numoftexts > 0f)
			{
				if (posTween.tweenTimer == null)
				{
					textInterval = 0f;
				}
				else if (textsPlayed < (int)numoftexts)
				{
					textInterval = Mathf.Min(travelTextUpdateInterval, (posTween.tweenTimer.targetTime - posTween.tweenTimer.currentTime) / (numoftexts - textsPlayed + 1f));
				}
				else
				{
					textInterval = 0f;
				}
			}
			if (textInterval > 0f && currentTime > lastTravelTextUpdate + textInterval)
			{
				Debug.LogFormat("This is {2} text out of {3}, update interval was {0}, standard is {1}, texts left {4}, time left {5}", new object[]
				{
					textInterval,
					travelTextUpdateInterval,
					1 + textsPlayed,
					numoftexts,
					numoftexts - textsPlayed - 1f,
					posTween.tweenTimer.targetTime - posTween.tweenTimer.currentTime
				});
				lastTravelTextUpdate = currentTime;
				StartCoroutine(UpdateTravelText());
				return;
			}
		}
	}

	/// <summary>
	/// Before the start fraction it returns without calling ink. Past the finish fraction it clears
	/// choices by passing null. Otherwise it waits for other ink users to finish, registers itself
	/// in inkRunningCounter and evaluates onChoices.
	/// </summary>
	private IEnumerator UpdateChoices()
	{
		updateChoicesCoroutineRunning = true;
		if (string.IsNullOrWhiteSpace(onChoices))
		{
			updateChoicesCoroutineRunning = false;
			yield break;
		}
		if (currentT < GetPathStartFraction())
		{
			updateChoicesCoroutineRunning = false;
			yield break;
		}
		if (currentT > GetPathFinishFraction())
		{
			UpdateAllChoices(null);
			updateChoicesCoroutineRunning = false;
			yield break;
		}
		while (myState.inkRunningCounter.Count > 0)
		{
			Debug.Log("UpdateChoices waiting");
			yield return null;
		}
		// The stack-trace string serves as this run's entry in inkRunningCounter and is removed by
		// the same value.
		string stackTrace = Environment.StackTrace;
		myState.inkRunningCounter.Add(stackTrace);
		myState.story.ResetCallstack();
		Ink.Runtime.Choice[] choices = myState.GetChoicesFromDivert(onChoices);
		myState.inkRunningCounter.Remove(stackTrace);
		// A null result becomes an empty array, so UpdateAllChoices receives null only in the
		// past-finish case.
		if (choices == null)
		{
			choices = new Ink.Runtime.Choice[0];
		}
		UpdateAllChoices(choices);
		updateChoicesCoroutineRunning = false;
		yield break;
	}

	/// <summary>
	/// Uses the same guards as UpdateChoices and also stops once the text quota is reached. It
	/// shows each line as a ContentView, then saves the game and holds its flag until typing ends.
	/// </summary>
	private IEnumerator UpdateTravelText()
	{
		updateTravelTextCoroutineRunning = true;
		if (string.IsNullOrWhiteSpace(onTravelText))
		{
			updateTravelTextCoroutineRunning = false;
			yield break;
		}
		if (currentT < GetPathStartFraction())
		{
			updateTravelTextCoroutineRunning = false;
			yield break;
		}
		if (currentT > GetPathFinishFraction())
		{
			updateTravelTextCoroutineRunning = false;
			yield break;
		}
		if (numoftexts > 0f && textsPlayed >= numoftexts)
		{
			updateTravelTextCoroutineRunning = false;
			yield break;
		}
		while (myState.inkRunningCounter.Count > 0)
		{
			Debug.Log("UpdateTravelText waiting");
			yield return null;
		}
		string stackTrace = Environment.StackTrace;
		myState.inkRunningCounter.Add(stackTrace);
		// Counted before evaluation, so a divert that yields empty text still uses up one slot of
		// the quota.
		this.textsPlayed++;
		myState.story.ResetCallstack();
		string text = myState.GetTextFromDivert(onTravelText, false);
		myState.inkRunningCounter.Remove(stackTrace);
		ContentManager contentManager = myState.storyLayout.contentManager;
		ContentView lastContentView = null;
		// CurrentTravelTextNumber rises once per text, however many lines it has. Each view stays
		// blocked while the content thread continues.
		if (text != null && text.Trim() != "")
		{
			DecipheredChoiceOrContent decipheredChoiceOrContent;
			GameState.ParseChoiceOrContent(text, out decipheredChoiceOrContent);
			string[] lines = decipheredChoiceOrContent.content.Split(new char[]
			{
				'\n'
			});
			ContentView cv;
			if (lines.Length == 1)
			{
				myState.CurrentTravelTextNumber++;
				cv = myState.CreateContentView(lines[0], false);
				if (cv)
				{
					cv.blocked = true;
					yield return wait;
					yield return contentManager.ContinueThread(false);
					cv.blocked = false;
					lastContentView = cv;
				}
			}
			else if (lines.Length > 1)
			{
				myState.CurrentTravelTextNumber++;
				cv = myState.CreateContentView(lines[0], false);
				if (cv)
				{
					cv.blocked = true;
					yield return wait;
					yield return contentManager.ContinueThread(false);
					cv.blocked = false;
					lastContentView = cv;
				}
				for (int i = 1; i < lines.Length; i++)
				{
					// Lines after the first are spaced 0.3 seconds apart unless printAllAtOnce is
					// set.
					if (!myState.printAllAtOnce)
					{
						yield return new WaitForSeconds(0.3f);
					}
					cv = myState.CreateContentView(lines[i], false);
					if (cv)
					{
						cv.blocked = true;
						yield return wait;
						yield return contentManager.ContinueThread(false);
						cv.blocked = false;
						lastContentView = cv;
					}
				}
			}
			// Waiters in waitForTraveltextList are released only after the auto-scroll tween has
			// finished.
			yield return wait;
			myState.storyLayout.contentManager.UpdateAutoScroll();
			while (contentManager.tween.tweening)
			{
				yield return wait;
			}
			myState.waitForTraveltextList.ForEach(w => w.waitComplete = true);
		}
		// Saves after every attempt, including when the text was empty.
		MonoSingleton<Main>.Instance.SaveGame("");
		// Holding the flag until typing ends keeps Update from scheduling more text or choices
		// over a line that is still being typed.
		if (lastContentView != null)
		{
			yield return new WaitWhile(() => lastContentView.isTyping);
		}
		updateTravelTextCoroutineRunning = false;
		yield break;
	}

	private void UpdateAllChoices(Ink.Runtime.Choice[] enabledChoices)
	{
		List<ChoiceView> choiceViews = myState.UpdateChoiceGroupViews(enabledChoices);
		myState.RenderChoices(choiceViews);
	}

	/// <summary>
	/// Path fraction covered in 3 tween seconds at the average speed. Example: length 20000 (20 km)
	/// and speed 1 give 3/20 = 0.15, so with from 0 choices and texts start at 0.15. The finish
	/// fraction mirrors this before `to`.
	/// </summary>
	public float GetPathStartFraction()
	{
		return from + speed * 3f / (path.length / 1000f);
	}

	public float GetPathFinishFraction()
	{
		return to - speed * 3f / (path.length / 1000f);
	}

	/// <summary>
	/// Tween callback with the new fraction t.
	/// </summary>
	private void OnChange(float t)
	{
		if (completed)
		{
			return;
		}
		if (!startNow)
		{
			return;
		}
		if (lockCamera)
		{
			return;
		}
		Vector2 positionOnPath = path.GetPositionOnPath(t);
		// Events receive the old player location and old currentT along with the new values, so
		// crossings are judged across this step.
		ProcessEvents((Vector2)myState.playerLocation, currentT, positionOnPath, t);
		currentT = t;
		if (delayLocChange != 0)
		{
			delayLocChange--;
		}
		else
		{
			myState.mapCenter = (LatLon)positionOnPath;
			SetFollowingCamera();
			myState.mapChoicesManager.overlappingGuard?.UpdatePlayerLocation(currentT);
			// The arc raises the radius by sin(t·π) × arcElevation. For a 0→1 trip with arc 0.2, t
			// = 0.5 scales the radius by 1.2, and the ends are not lifted.
			if (path.settings.arcElevation > 0f)
			{
				Vector3 sphereFrom = WPM.Conversion.GetSpherePointFromLatLon(path.GetPositionOnPath(from));
				Vector3 sphereTo = WPM.Conversion.GetSpherePointFromLatLon(path.GetPositionOnPath(to));
				float startElevation = sphereFrom.magnitude;
				float endElevation = sphereTo.magnitude;
				float currentSegmentElevation = Mathf.Sin(t * Mathf.PI) * path.settings.arcElevation;
				float currentEndElevation = Mathf.Lerp(startElevation, endElevation, t);
				Vector3 loc = Vector3.Lerp(sphereFrom, sphereTo, t).normalized * currentEndElevation * (1f + currentSegmentElevation);
				myState.SetPlayerLocation(positionOnPath, loc, true, true);
			}
			else
			{
				myState.SetPlayerLocation(positionOnPath, true, true);
			}
		}
		// Tween progress times duration in hours. Example: start 0, target 1, t 0.25 and duration
		// 8 give 2 h, so the clock goes to startTime + 120 minutes, with minutes floored.
		float elapsedHours = (t - posTween.startValue) / (posTween.targetValue - posTween.startValue) * duration;
		// For a degenerate tween this returns before touching the clock, which is the path
		// Reinit's from >= to branch takes.
		if (posTween.targetValue <= posTween.startValue)
		{
			Debug.LogWarning("Something wrong here with values.");
			elapsedHours = 0f;
			return;
		}
		TimeSpan timeSpan = new TimeSpan(0, Mathf.FloorToInt(elapsedHours * 60f), 0);
		MonoSingleton<Player>.Instance.playerState.AdvanceToTime(startTime + timeSpan);
		lastTime = MonoSingleton<Player>.Instance.playerState.GetDateTime();
	}

	/// <summary>
	/// Skips the first three calls. A single key applies fixed parameters. Otherwise it lerps
	/// between the sorted keys that surround currentT, with auto-correction off. Outside all keys,
	/// the camera is left unchanged.
	/// </summary>
	private void SetFollowingCamera()
	{
		if (lockCamera)
		{
			return;
		}
		if (!startNow)
		{
			return;
		}
		if (delayFollowingCamera > 0)
		{
			delayFollowingCamera--;
			return;
		}
		if (camParams.Count == 1)
		{
			CameraKey cameraKey = camParams[0];
			globeCam.SetParameters(cameraKey.camparams, true, true);
			return;
		}
		if (camParams.Count > 1)
		{
			for (int i = 0; i < camParams.Count - 1; i++)
			{
				CameraKey firstKey = camParams[i];
				CameraKey secondKey = camParams[i + 1];
				debug_key1 = ((firstKey.camparams != null) ? firstKey.camparams.name : "");
				debug_key2 = ((secondKey.camparams != null) ? secondKey.camparams.name : "");
				if (currentT >= firstKey.t && currentT <= secondKey.t)
				{
					float t = (currentT - firstKey.t) / (secondKey.t - firstKey.t);
					NewGlobeCameraParams parameters = NewGlobeCameraParams.Lerp(firstKey.camparams, secondKey.camparams, t);
					parameters.allowAutoCorrection = false;
					globeCam.SetParameters(parameters, true, true);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Only sets a flag, and repeat calls do nothing. Story notification and Exit happen in Update.
	/// </summary>
	private void OnComplete()
	{
		if (completed)
		{
			return;
		}
		completed = true;
		Debug.LogFormat("PathMovement.OnComplete: duration {0} currentdist {1} currentloc {2} from {3} to {4}", new object[]
		{
			duration,
			CurrentDist,
			CurrentPos,
			from,
			to
		});
	}

	/// <summary>
	/// Destroys only this component, not its GameObject. The resulting OnDisable hands camera
	/// management back to the map choices manager.
	/// </summary>
	private void Exit()
	{
		myState.map.GetComponent<Collider>().enabled = true;
		UnityEngine.Object.Destroy(this);
	}

	/// <summary>
	/// Appends without checking for duplicates.
	/// </summary>
	public void RegisterToEvent(MovementEventData eventData)
	{
		events.Add(eventData);
	}

	public void DeleteTravelEvents()
	{
		events.RemoveAll((MovementEventData ev) => ev.kind == MovementEventKind.traveltext);
	}

	/// <summary>
	/// CloserThan fires on every entry into the radius and stays registered; FurtherThan fires on
	/// every exit. MovedPast and WaitForEvent fire once and are removed.
	/// </summary>
	private void ProcessEvents(Vector2 oldPos, float oldT, Vector2 newPos, float newT)
	{
		// Every choice group view gets an events delay of 0.3 on each step.
		foreach (KeyValuePair<string, ChoiceGroupContainerView> keyValuePair in myState.choiceContainerViews)
		{
			ChoiceGroupView groupView = keyValuePair.Value.groupView;
			if (groupView != null)
			{
				groupView.eventsFrameDelay = 0.3f;
			}
		}
		for (int i = 0; i < events.Count; i++)
		{
			if (events[i].type == MovementEventType.CloserThan)
			{
				// Distances come from the map calculator, and floatArg is a radius in its units.
				bool wasInside = calc.Distance(oldPos, events[i].locArg) < events[i].floatArg;
				bool isInside = calc.Distance(newPos, events[i].locArg) < events[i].floatArg;
				if (!wasInside && isInside)
				{
					events[i].action();
				}
			}
			else if (events[i].type == MovementEventType.FurtherThan)
			{
				bool wasInside = calc.Distance(oldPos, events[i].locArg) < events[i].floatArg;
				bool isInside = calc.Distance(newPos, events[i].locArg) < events[i].floatArg;
				if (wasInside && !isInside)
				{
					events[i].action();
				}
			}
			else if (events[i].type == MovementEventType.MovedPast)
			{
				if (newT > events[i].floatArg)
				{
					Action action = events[i].action;
					// The entry is removed before its action runs, and i steps back so the next
					// entry is not skipped. Events the action adds are checked in the same pass
					// because Count is read each time round the loop.
					events.RemoveAt(i);
					i--;
					action();
				}
			}
			else if (events[i].type == MovementEventType.WaitForEvent && myState.story.state.VisitCountAtPathString(events[i].stringArg) > 0)
			{
				Action action = events[i].action;
				events.RemoveAt(i);
				i--;
				action();
			}
		}
	}

	/// <summary>
	/// Example: current number 4 with a skip count of 2 gives 6, so choices resume once two more
	/// travel texts have been shown.
	/// </summary>
	public void DelayTravelChoices()
	{
		choicesBlockedUntilTravelText = myState.CurrentTravelTextNumber + myState.pathMovement_standardTraveltextsSkippedBeforeChoice;
	}

	/// <summary>
	/// Converts the path direction to screen space by projecting pos and pos + direction. It then
	/// turns that direction a quarter turn via (y, −x) and scales each axis by 90% of the content
	/// rect.
	/// </summary>
	public Vector2 GetProperTravelTextOffsetBasedOnPath(Vector2 pos, Rect contentRect)
	{
		Vector2 direction = path.GetDirectionOnPath(CurrentPos);
		Vector2 screenPos = GameState.LatlonToScreenpos(pos);
		Vector2 screenDirection = (GameState.LatlonToScreenpos(pos + direction) - screenPos).normalized;
		// Example: screen direction (1, 0) gives (0, −1), so the offset is (0, −0.9 × height).
		Vector2 perpendicular = new Vector2(screenDirection.y, -screenDirection.x);
		return new Vector2(perpendicular.x * contentRect.width * 0.9f, perpendicular.y * contentRect.height * 0.9f);
	}

	/// <summary>
	/// Integer part of numoftexts minus the texts played so far.
	/// </summary>
	internal int GetTextsLeft()
	{
		return (int)numoftexts - textsPlayed;
	}

	/// <summary>
	/// While this component is enabled, the map choices manager's automatic camera management stays
	/// off.
	/// </summary>
	private void OnEnable()
	{
		myState.mapChoicesManager.ToggleAutoMapCameraManagement(false);
	}

	private void OnDisable()
	{
		myState.mapChoicesManager.ToggleAutoMapCameraManagement(true);
	}

	/// <summary>
	/// Only flags completion. Teardown waits for an Update with no coroutine or ink running.
	/// </summary>
	internal void ForceFinish()
	{
		OnComplete();
	}

	public float speed = 1f;

	public bool onCompleteChoice = true;

	public bool startNow = true;

	public float to = 1f;

	/// <summary>
	/// Game hours spanned by the whole tween. OnChange scales this by the share of the tween
	/// completed.
	/// </summary>
	public float duration = 1f;

	private FloatTween posTween = new FloatTween();

	public List<CameraKey> camParams = new List<CameraKey>();

	private WaitForEndOfFrame wait = new WaitForEndOfFrame();

	private int delayLocChange = 3;

	private int delayFollowingCamera = 3;

	private List<MovementEventData> events = new List<MovementEventData>();

	/// <summary>
	/// In seconds of currentTime.
	/// </summary>
	private const float choiceUpdateInterval = 1.33f;

	private float lastChoiceUpdate;

	private float lastTravelTextUpdate;

	/// <summary>
	/// Static, so changing it affects every PathMovement.
	/// </summary>
	public static float travelTextUpdateInterval = 5f;

	private int textsPlayed;

	public int choicesBlockedUntilTravelText;

	private GlobeCamera globeCam;

	private bool updateChoicesCoroutineRunning;

	private bool updateTravelTextCoroutineRunning;

	private float currentTime;

	private bool exited;

	private const float TIME_WITHOUT_OPTIONS = 3f;

	public string debug_key1;

	public string debug_key2;

	private bool completed;
}

/*
 * Displays one story choice as a button that fades and slides in, grows on hover, charges its
 * costs to the player when picked and is recycled through an object pool. ApplyBehaviour reads the
 * choice's tag arguments first: it fills the cost widgets and cost fields, and it registers show
 * and hide callbacks with PathMovement. MakeChoiceVisible and Render then start FadeIn. Update
 * writes the shared myAlpha and outOfScreenAlpha into the canvas group every frame and advances
 * the tweens. A click, a submit key or a debug digit key reaches MakeChoice. OnSpawn and OnDispose
 * reset the state between pool uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WPM;
using Object = Ink.Runtime.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Implements both the pointer and the selection handlers, so mouse hover and keyboard selection
/// drive the same hover visuals.
/// </summary>
public class ChoiceView : StoryElementView, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPoolable, ISelectHandler, IDeselectHandler
{
	/// <summary>
	/// Written through OutOfScreen, so every change also recomputes whether the button is
	/// interactable.
	/// </summary>
	private bool outOfScreen;
	/// <summary>
	/// When false, being off screen no longer disables the button.
	/// </summary>
	public bool disableIfOutOfScreen = true;

	/// <summary>
	/// Mirrors the canvas group flag; setting it also recomputes the button state and its material.
	/// </summary>
	public bool interactable
	{
		get
		{
			return canvasGroup.interactable;
		}
		set
		{
			canvasGroup.interactable = value;
			UpdateInteractable();
		}
	}

	public bool OutOfScreen
	{
		get
		{
			return outOfScreen;
		}
		set
		{
			outOfScreen = value;
			UpdateInteractable();
		}
	}

	/// <summary>
	/// The button is interactable only if the canvas group allows it and the view is on screen,
	/// unless disableIfOutOfScreen is off. Example: canvas group interactable, outOfScreen true and
	/// disableIfOutOfScreen true give false. The pulse material cached in Awake is shown only while
	/// the button is interactable.
	/// </summary>
	private void UpdateInteractable()
	{
		button.interactable = canvasGroup.interactable && (!disableIfOutOfScreen || !outOfScreen);
		GetComponent<Image>().material = button.interactable ? pulseMaterial : null;
	}

	/// <summary>
	/// Looked up again on every access; nothing is cached.
	/// </summary>
	public Button button
	{
		get
		{
			return GetComponentInChildren<Button>();
		}
	}

	public CanvasGroup canvasGroup { get; private set; }

	public ChoiceGroupView choiceGroupView;

	/// <summary>
	/// These tweens only move when Loop is called, which happens in Update and in the fade
	/// coroutines.
	/// </summary>
	private FloatTween alphaTween = new FloatTween();
	private Vector2Tween positionTween = new Vector2Tween();
	private FloatTween scaleTween = new FloatTween();

	// public vars
	public Choice choice;

	public bool limitTextWidth;

	public RectTransform icon;
	public ChoiceCostWidget costWidget_money;
	public ChoiceCostWidget costWidget_time;
	public ChoiceCostWidget costWidget_stress;
	public ChoiceCostWidget costWidget_energy;

	private Material pulseMaterial;

	// private vars
	private float timeCost;
	private float moneyCost;
	private float stressCost;
	private float energyCost;

	private string timeEvent = "";
	private string moneyEvent = "";
	private string stressEvent = "";
	private string energyEvent = "";

	private bool choiceIsVisible;
	private Coroutine fadeInCoroutine;
	/// <summary>
	/// Render does nothing until this flag is set; choiceIsVisible records that a fade-in has
	/// already started.
	/// </summary>
	internal bool choiceShouldBeVisible;

	/// <summary>
	/// Multiplied by outOfScreenAlpha in Update to give the canvas group alpha.
	/// </summary>
	internal float myAlpha = 1f;
	internal float outOfScreenAlpha = 1f;

	private ContentView margin;

	/// <summary>
	/// Last position this view wrote, so ChangePositionTween can tell when the layout moved the
	/// view.
	/// </summary>
	Vector2 latestPosition = Vector2.zero;

	/// <summary>
	/// Hover grows the view to 1.025 times its size over 0.1 seconds.
	/// </summary>
	const float SCALE_TARGET = 1.025f;
	const float SCALE_TIME = 0.1f;

	/// <summary>
	/// Latch that stops the costs being applied twice for one choice.
	/// </summary>
	internal bool madeChoice;
	private string[] currentParams;

	/// <summary>
	/// Without keyboard control, navigation is switched off so the event system cannot move the
	/// selection between choices.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		if (!WanderlustPlatform.keyboardControl)
		{
			button.navigation = new Navigation
			{
				mode = Navigation.Mode.None
			};
		}
		
		if (!textmp.GetComponent<LayoutElement>() && limitTextWidth)
			textmp.gameObject.AddComponent<LayoutElement>();

		// Must be set before SetInitialSettings, because that calls Update, which writes
		// canvasGroup.alpha.
		canvasGroup = GetComponent<CanvasGroup>();

		alphaTween.OnChange += ChangeAlphaTween;
		positionTween.OnChange += ChangePositionTween;
		positionTween.OnComplete += CompletePositionTween;
		scaleTween.OnChange += ChangeScale;

		SetInitialSettings();

		costWidget_energy.transform.Find("icon").GetComponent<Image>().sprite = MonoSingleton<Prefabs>.Instance.energyIcon;
		costWidget_stress.transform.Find("icon").GetComponent<Image>().sprite = MonoSingleton<Prefabs>.Instance.stressIcon;
		
		// Cached so UpdateInteractable can put the pulse material back after clearing it.
		pulseMaterial = GetComponent<Image>().material;
	}

	/// <summary>
	/// If something other than this tween moved the rect since its last write, the tween's target
	/// becomes the new position. Example: the tween wrote (0,-10) and the layout then moved the
	/// view to (0,30), so the tween now ends at (0,30).
	/// </summary>
	private void ChangePositionTween(Vector2 currentValue)
	{
		// if the view has moved (due to choice views below resizing), recalculate target position
		if (rectTransform.anchoredPosition != latestPosition)
		{
			positionTween.targetValue = rectTransform.anchoredPosition;
		}
		rectTransform.anchoredPosition = currentValue;
		latestPosition = rectTransform.anchoredPosition;
	}

	/// <summary>
	/// Works in two passes. It first allows the maximum width and rebuilds the layout so the text
	/// wraps. It then shrinks the preferred width to the rendered text width plus 5 and the left
	/// and right text margins. Example: maximum 400, rendered 120, margins 10 and 10 give 145, so
	/// short text does not stretch to the limit.
	/// </summary>
	private void EnableWrappingIfNeeded()
	{
		LayoutElement layoutElement = textmp.GetComponent<LayoutElement>();
		if (!layoutElement || !limitTextWidth)
			return;

		// calculate width limit
		float maxTextWidth = CalculateMaxTextWidth();
		if (margin)
			maxTextWidth -= margin.rectTransform.GetWidth();

		textmp.enableWordWrapping = true;

		layoutElement.preferredWidth = maxTextWidth;

		// update this choice's width due to layout updates if necessary
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform.parent);

		textmp.ForceMeshUpdate();

		layoutElement.preferredWidth = textmp.renderedWidth + 5f + textmp.margin[0] + textmp.margin[2];
	}

	/// <summary>
	/// Starts from the width of the choices container after a forced rebuild. It subtracts the
	/// group, choice and text paddings, then the icon width plus spacing, then the cost column
	/// width plus spacing when a cost widget is active. Example: 600 − 20 − 16 − 8 − (32+6) = 518.
	/// </summary>
	float CalculateMaxTextWidth()
	{
		RectTransform choices = (RectTransform)choiceGroupView.rectTransform.parent;
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)choices.parent);
		float maxTextWidth = choices.GetWidth();

		var groupLayout = choiceGroupView.GetComponent<HorizontalOrVerticalLayoutGroup>();
		if (groupLayout)
		{
			maxTextWidth -= groupLayout.padding.left + groupLayout.padding.right;
		}
		var choiceLayout = GetComponent<HorizontalOrVerticalLayoutGroup>();
		if (choiceLayout)
		{
			maxTextWidth -= choiceLayout.padding.left + choiceLayout.padding.right;
		}
		var textLayout = textmp.transform.parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
		maxTextWidth -= textLayout.padding.left + textLayout.padding.right;
		if (icon)
		{
			maxTextWidth -= icon.GetWidth() + textLayout.spacing;
		}
		RectTransform costsLayout = (RectTransform) costWidget_energy.transform.parent;
		if (AnyWidgetVisible())
		{
			maxTextWidth -= costsLayout.GetWidth() + choiceLayout.spacing;
		}

		return maxTextWidth;
	}

	private void ChangeScale(float t)
	{
		transform.localScale = new Vector3(t, t, t);
	}

	private void CompletePositionTween()
	{

	}

	private void ChangeAlphaTween(float currentValue)
	{
		myAlpha = currentValue;
	}

	public override void LayoutText(string content)
	{
		base.LayoutText(content);
	}

	public void LayoutText(Choice choice, string choiceText)
	{
		this.choice = choice;

		LayoutText(choiceText);
	}

	/// <summary>
	/// Only raises the flag; Render does the actual showing.
	/// </summary>
	public void MakeChoiceVisible()
	{
		if (!choiceShouldBeVisible)
		{
			choiceShouldBeVisible = true;
		}
	}

	/// <summary>
	/// Any previous margin is destroyed first, so each choice has at most one. A content of "INV:
	/// rope" uses the trimmed id "rope" to look up an inventory item and shows its name, plus the
	/// current bag's icon if there is one. Any other content is shown in parentheses with the icon
	/// hidden.
	/// </summary>
	public void CreateChoiceMarginTag(string content)
	{
		if (margin != null)
			Destroy(margin.gameObject);

		margin = Instantiate<ContentView>(MonoSingleton<Prefabs>.Instance.choiceMarginViewPrefab);

		if (content.StartsWith("INV:"))
		{
			string id = content.Substring(4).Trim();
			content = MonoSingleton<Player>.Instance.playerState.inventoryList.Find(x => x.id == id).name;
			var icon = margin.transform.Find("icon").GetComponent<Image>();
			if (MonoSingleton<PackingPanel>.Instance.currentInventoryBag != null)
				icon.sprite = MonoSingleton<PackingPanel>.Instance.currentInventoryBag.icon_small;
		}
		else
		{
			content = "(" + content + ")";
			margin.transform.Find("icon").gameObject.SetActive(false);
		}

		margin.LayoutText(content, "");

		// Passing false keeps the prefab's local layout values instead of its world position.
		margin.transform.SetParent(transform, false);
		
		margin.GetComponent<UIAttacher>().attach = rectTransform;

		// update this choice's width due to layout updates if necessary
		EnableWrappingIfNeeded();

	}

	/// <summary>
	/// Returns early if the object is inactive, the choice is already visible or it has not been
	/// flagged, so repeated calls start only one fade-in.
	/// </summary>
	public void Render(float delay = 0)
	{
		if (
			gameObject.activeSelf == false
			|| choiceIsVisible
			|| choiceShouldBeVisible == false
		) return;

		choiceIsVisible = true;

		if (text)
			text.text = content;

		if (textmp)
			textmp.text = content;

		LayoutText(content);

		fadeInCoroutine = StartCoroutine(FadeIn(0.5f, delay));
	}

	/// <summary>
	/// Sets the alpha to 0 and calls Update at once, so the canvas group is transparent before the
	/// first frame renders.
	/// </summary>
	void SetInitialSettings()
	{
		if (text)
			text.color = new Color(1f, 1f, 1f, 1f);

		if (textmp)
			textmp.color = new Color(1f, 1f, 1f, 1f);

		button.interactable = true;

		outOfScreen = false;

		outOfScreenAlpha = 1f;

		myAlpha = 0f;
		Update();
	}

	// object pooling
	public void OnSpawn()
	{
		button.enabled = true;
		madeChoice = false;
		button.interactable = true;

		outOfScreen = false;

		outOfScreenAlpha = 1f;

		myAlpha = 0f;
		Update();

		(button as ButtonEx)?.Init();

		// Fix issue where choice text that carries over from the previous scene, uses the icon as a mask
		TMP_SubMeshUI[] icons = GetComponentsInChildren<TMP_SubMeshUI>();
		foreach (var i in icons)
		{
			DestroyImmediate(i);
		}
	}

	/// <summary>
	/// Removes the view from its group and stops its coroutines and tweens, then clears both
	/// visibility flags so Render works again after the next spawn.
	/// </summary>
	public void OnDispose()
	{
		if (choiceGroupView)
		{
			choiceGroupView.RemoveChoice(this);
			choiceGroupView = null;
		}

		StopAllCoroutines();
		alphaTween.Stop();
		positionTween.Stop();

		ResetCostWidgets();
		ResetTextWrapping();

		choiceIsVisible = false;
		choiceShouldBeVisible = false;

		if (margin != null)
			Destroy(margin.gameObject);
	}

	/// <summary>
	/// Empty event names make MakeChoice apply the costs directly instead of queuing state events.
	/// </summary>
	void ResetCostWidgets()
	{
		costWidget_money.Reset();
		costWidget_time.Reset();
		costWidget_stress.Reset();
		costWidget_energy.Reset();

		timeCost = 0;
		moneyCost = 0;
		stressCost = 0;
		energyCost = 0;

		timeEvent = "";
		moneyEvent = "";
		stressEvent = "";
		energyEvent = "";
	}

	void ResetTextWrapping()
	{
		if (!limitTextWidth)
			return;

		textmp.enableWordWrapping = false;

		var layoutElement = textmp.GetComponent<LayoutElement>();
		if (layoutElement)
			layoutElement.preferredWidth = -1;
	}

	/// <summary>
	/// Waits for the delay, or for two frame ends if there is none, then waits until the content
	/// manager allows typing. It then fades the alpha from its current value to 1 and slides the
	/// view up 20 units into place. The curve starts steep (tangent 3.14) and ends flat.
	/// </summary>
	IEnumerator FadeIn(float fadeTime, float delayTime = 0)
	{


		StopCoroutine("FadeOut");

		WaitForEndOfFrame wait = new WaitForEndOfFrame();

		if (delayTime > 0)
			yield return new WaitForSeconds(delayTime);
		else
		{
			yield return wait;
			yield return wait;
		}

		// wait for content manager to not be busy
		while (MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.typingForbidden)
		{
			yield return wait;
		}

		alphaTween.Tween(myAlpha, 1f, fadeTime); // recalculated per frame

		latestPosition = rectTransform.anchoredPosition;
		positionTween.Tween(rectTransform.anchoredPosition + new Vector2(0, -20), rectTransform.anchoredPosition, fadeTime, new AnimationCurve(new Keyframe(0f, 0f, 3.14f, 3.14f), new Keyframe(1f, 1f, 0f, 0f))); // recalculated per frame

		while (alphaTween.tweening || positionTween.tweening)
		{
			if (alphaTween.tweening)
				alphaTween.Loop();

			if (positionTween.tweening)
				positionTween.Loop();

			yield return wait;
		}

		// The choice only becomes clickable and joins keyboard navigation once its container is
		// fully opaque.
		var choiceContainerCanvasGroup = choiceGroupView.rectTransform.parent.GetComponent<CanvasGroup>();
		while (choiceContainerCanvasGroup.alpha < 1)	// this is controlled by ChoiceGroupView
		{
			yield return wait;
		}

		interactable = true;
		if (WanderlustPlatform.keyboardControl)
			MonoSingleton<KeyboardNavigationManager>.Instance.OnChoiceAdded(this);
	}

	/// <summary>
	/// Tells the game state first, then applies the costs. Time and money are applied only when
	/// positive; stress and energy are applied whenever non-zero. With no event name the player
	/// state changes at once; otherwise a state event with the signed amount is queued.
	/// </summary>
	void MakeChoice()
	{
		if (madeChoice)
			return;

		madeChoice = true;

		interactable = false;

		MonoSingleton<Main>.Instance.gameState.MakeChoice(this);

		if (timeCost > 0)
		{
			if (timeEvent == "")
				MonoSingleton<Player>.Instance.playerState.AddTime(timeCost);
			else
				MonoSingleton<Player>.Instance.playerState.AddStateEvent(timeEvent, StateEventType.ChangeTime, timeCost);
		}

		if (moneyCost > 0)
		{
			if (moneyEvent == "")
				MonoSingleton<Player>.Instance.playerState.Money -= moneyCost;
			else
				MonoSingleton<Player>.Instance.playerState.AddStateEvent(moneyEvent, StateEventType.ChangeMoney, -moneyCost);
		}

		if (stressCost != 0)
		{
			// stressCost holds the negated tag value, so "stress=10" stores -10 and this line adds
			// 10 to Stress.
			if (stressEvent == "")
				MonoSingleton<Player>.Instance.playerState.Stress -= stressCost;
			else
				MonoSingleton<Player>.Instance.playerState.AddStateEvent(stressEvent, StateEventType.ChangeStress, -stressCost);
		}

		if (energyCost != 0)
		{
			if (energyEvent == "")
				MonoSingleton<Player>.Instance.playerState.Energy -= energyCost;
			else
				MonoSingleton<Player>.Instance.playerState.AddStateEvent(energyEvent, StateEventType.ChangeEnergy, -energyCost);
		}
	}

	/// <summary>
	/// Guarded by the button state, so clicks during a fade or after a choice is made do nothing.
	/// </summary>
	public void OnClick()
	{
		// this is called from onclick on the button component
		if (!button.interactable)
			return;


		// play selection sound
		MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/choice", true);
		MakeChoice();
	}

	/// <summary>
	/// Stops the fade-in and disables input before fading, so keyboard navigation cannot land on a
	/// choice that is going away. Once the alpha reaches 0, the view is despawned only when
	/// requested and only if the Unity object still exists.
	/// </summary>
	public IEnumerator FadeOut(float fadeTime, bool destroy = false)
	{
		if (fadeInCoroutine != null)
			StopCoroutine(fadeInCoroutine);

		choiceShouldBeVisible = false;

		interactable = false;

		if (WanderlustPlatform.keyboardControl)
			MonoSingleton<KeyboardNavigationManager>.Instance.OnChoiceRemoved(this);
		
		WaitForEndOfFrame wait = new WaitForEndOfFrame();

		alphaTween.Tween(myAlpha, 0f, fadeTime); // recalculated per frame
		while (alphaTween.tweening)
		{
			alphaTween.Loop();

			yield return wait;
		}

		choiceIsVisible = false;

		// go back to the pool...
		if (destroy && this && gameObject)
			ObjectPool.Despawn(transform);
	}


	protected override void Update()
	{
		// Combines the fade alpha and the off-screen alpha every frame.
		canvasGroup.alpha = myAlpha * outOfScreenAlpha;

		// Check for the keyboard shortcuts only if necessary.
		if (
			choice != null
			&& choiceIsVisible
			&& canvasGroup.alpha == 1
			&& choiceGroupView.rectParent.GetComponent<ChoiceGroupContainerView>().canvasGroup.alpha == 1
			&& button.IsInteractable()
		)
		{
			// Activate the choice on index zero when submit is pressed. NOTE: only when there's only one visible choice (player gets "stuck" due to pathmovement otherwise)
			// Or debug hotkeys are allowed
			if (choice.index == 0 && WanderlustInput.SubmitButtonPressed && MonoSingleton<Main>.Instance.gameState.numVisibleChoices == 1 || Input.GetKey(KeyCode.Alpha1 + choice.index) && MonoSingleton<Main>.Instance.gameState.debugChoicesVisible)
			{
				// Because && binds tighter than ||, either condition alone triggers this call. One
				// is submit on index 0 with exactly one visible choice; the other is digit key 1
				// plus the index, so index 2 uses Alpha3, while debug choices are visible.
				MakeChoice();
			}
		}
		

		// Hides the whole cost column when no cost widget is active.
		if (!AnyWidgetVisible())
			costWidget_money.transform.parent.gameObject.SetActive(false);

		base.Update();

		// Advanced after base.Update; FadeIn and FadeOut may also advance the same tweens.
		if (scaleTween.tweening)
			scaleTween.Loop();
		if (positionTween.tweening)
			positionTween.Loop();
		if (alphaTween.tweening)
			alphaTween.Loop();

	}

	/// <summary>
	/// Checks activeSelf only, so it ignores whether the parents are active.
	/// </summary>
	bool AnyWidgetVisible()
	{
		return costWidget_energy.gameObject.activeSelf || costWidget_money.gameObject.activeSelf || costWidget_stress.gameObject.activeSelf || costWidget_time.gameObject.activeSelf;
	}

	/// <summary>
	/// Each argument has the form key=value!event; for example "price=20!rent" gives key "price",
	/// value "20" and event "rent". Returning false drops the choice. The two ref counters are
	/// shared across the calls for one choice list. A no-money argument therefore only sees the
	/// priced choices handled before it.
	/// </summary>
	public bool ApplyBehaviour(string tag, string[] args, ref int priceChoices, ref int priceChoicesRemoved)
	{
		GameState gameState = MonoSingleton<Main>.Instance.gameState;
		PathMovement pm = gameState.GetComponent<PathMovement>();


		// Drops the tag's first character; the rest names an entry in gameState.Paths.
		string origTag = tag.Substring(1);
		// With the current tag, the choice is hidden once the player passes the path's finish
		// fraction. Unless after, near or showif decide visibility instead, it is also hidden now
		// and shown again at the start fraction.
		if (pm != null && tag.Equals(ChoiceTags.CURRENT))
		{
			pm.RegisterToEvent(new MovementEventData(MovementEventType.MovedPast, Vector2.zero, pm.GetPathFinishFraction(), HideChoice));
			// showif/after/near same means it starts visible, and then disappears
			bool choiceEligible = true;
			foreach (var arg in args)
			{
				if (arg.StartsWith(ChoiceTags.AFTER + "=") || arg.StartsWith(ChoiceTags.NEAR + "=") || arg.StartsWith(ChoiceTags.SHOWIF + "="))
				{
					choiceEligible = false;
					break;
				}
			}
			if (choiceEligible)
			{
				pm.RegisterToEvent(new MovementEventData(MovementEventType.MovedPast, Vector2.zero, pm.GetPathStartFraction(), ShowChoice));
				HideChoiceOnInit(); //hide it by default initially
			}
		}


		for (int i = 0; i < args.Length; i++)
		{
			string arg = args[i];
			string[] split = arg.Split('=');
			string key = split[0];
			string value = "";
			string eventName = "";
			if (split.Length > 1)
			{
				string[] valueAndEvent = split[1].Split('!');
				value = valueAndEvent[0];
				if (valueAndEvent.Length > 1)
					eventName = valueAndEvent[1];
			}
			if (key.Equals(ChoiceTags.NEAR))
			{
				if (pm == null)
				{
					Debug.LogError("Arguments used for choice @tag, but there's no moveplayeronpath active");
					return false;
				}

				string[] nearArgs = value.Split(',');
				// The centre is the first point of the named path, or else the player's location;
				// a second value overrides it. Distances are in kilometres, so "near=2" means
				// 2000. The choice is shown inside that radius, hidden outside it, and hidden now
				// if the player is currently farther away.
				LatLon latlon = (gameState.Paths.ContainsKey(origTag)) ? gameState.Paths[origTag].latlons[0] : gameState.playerLocation;
				float distance = float.Parse(nearArgs[0], CultureInfo.InvariantCulture) * 1000f;
				if (nearArgs.Length > 1)
					latlon = GameState.GetLatLonFromString(nearArgs[1], true);
				pm.RegisterToEvent(new MovementEventData(MovementEventType.CloserThan, latlon, distance, ShowChoice));
				pm.RegisterToEvent(new MovementEventData(MovementEventType.FurtherThan, latlon, distance, HideChoice));

				if (gameState.map.calc.Distance(gameState.playerLocation, latlon) > distance)
					HideChoiceOnInit();//hide it by default initially
			}
			else if (key.Equals(ChoiceTags.BEFORE))
			{
				if (pm == null)
				{
					Debug.LogError("Arguments used for choice @tag, but there's no moveplayeronpath active");
					return false;
				}

				// The fraction is (distance along the path to the point + the given distance) /
				// path length, clamped between the start and finish fractions. Example: a point at
				// 3000 on a 10000 path with "before=2" gives 0.5, after which the choice is
				// hidden.
				string[] beforeArgs = value.Split(',');
				Vector2 latlon = (gameState.Paths.ContainsKey(origTag)) ? gameState.Paths[origTag].latlons[0] : gameState.playerLocation;
				if (beforeArgs.Length > 1)
					latlon = GameState.GetLatLonFromString(beforeArgs[1], true);
				float distanceAlreadyOnThePath = pm.path.GetDistanceOnPath(latlon);
				float distance = float.Parse(beforeArgs[0], CultureInfo.InvariantCulture) * 1000f;
				float newFraction = (distanceAlreadyOnThePath + distance) / pm.path.length;

				newFraction = Mathf.Clamp(newFraction, pm.GetPathStartFraction(), pm.GetPathFinishFraction());

				pm.RegisterToEvent(new MovementEventData(MovementEventType.MovedPast, Vector2.zero, newFraction, HideChoice));
			}
			else if (key.Equals(ChoiceTags.AFTER))
			{
				if (pm == null)
				{
					Debug.LogError("Arguments used for choice @tag, but there's no moveplayeronpath active");
					return false;
				}

				// Same fraction as before, but the choice starts hidden and is shown once the
				// player passes it.
				string[] afterArgs = value.Split(',');
				Vector2 latlon = (gameState.Paths.ContainsKey(origTag)) ? gameState.Paths[origTag].latlons[0] : gameState.playerLocation;
				if (afterArgs.Length > 1)
					latlon = GameState.GetLatLonFromString(afterArgs[1], true);
				float distanceAlreadyOnThePath = pm.path.GetDistanceOnPath(latlon);
				float distance = float.Parse(afterArgs[0], CultureInfo.InvariantCulture) * 1000f;
				float newFraction = (distanceAlreadyOnThePath + distance) / pm.path.length;

				newFraction = Mathf.Clamp(newFraction, pm.GetPathStartFraction(), pm.GetPathFinishFraction());

				pm.RegisterToEvent(new MovementEventData(MovementEventType.MovedPast, Vector2.zero, newFraction, ShowChoice));

				HideChoiceOnInit();//hide it by default initially
			}
			else if (key.Equals(ChoiceTags.PRICE))
			{
				// Counted before the affordability check so no-money can compare the totals.
				// Without credit, a price above the player's money drops the choice and counts it
				// as removed.
				++priceChoices;
				float price = float.Parse(value, CultureInfo.InvariantCulture);

				// Transactions could go over 0 if credit is allowed, so don't mark it as reduce
				if (!MonoSingleton<Player>.Instance.playerState.allowCredit && price > MonoSingleton<Player>.Instance.playerState.Money)
				{
					++priceChoicesRemoved;
					return false;
				}

				costWidget_money.SetText(MonoSingleton<Player>.Instance.playerState.GetMoneyString(price, true));
				costWidget_money.Show();
				moneyCost = price;
				moneyEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.FAKEPRICE))
			{
				// Displayed and gated like price, but moneyCost stays unset, so nothing is
				// charged.
				++priceChoices;
				float price = float.Parse(value, CultureInfo.InvariantCulture);
				
				if (!MonoSingleton<Player>.Instance.playerState.allowCredit && price > MonoSingleton<Player>.Instance.playerState.Money)
				{
					++priceChoicesRemoved;
					return false;
				}

				costWidget_money.SetText(MonoSingleton<Player>.Instance.playerState.GetMoneyString(price, true));
				costWidget_money.Show();
			}
			else if (key.Equals(ChoiceTags.NOMONEY))
			{
				// only show this choice when there were priced choices and all of them were removed
				if (priceChoices == 0 || priceChoices > priceChoicesRemoved)
				{
					// Example: 3 priced choices and 3 removed keeps this choice; 3 and 2, or 0
					// priced choices, drop it.
					return false;
				}
			}
			else if (key.Equals(ChoiceTags.DAYS))
			{
				costWidget_time.SetText("+" + value + " days");
				costWidget_time.Show();
				// Time is kept in hours, so "days=2" gives 48 and "minutes=30" gives 0.5.
				timeCost = float.Parse(value, CultureInfo.InvariantCulture) * 24f;
				timeEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.MINUTES))
			{
				costWidget_time.SetText("+" + value + " min");
				costWidget_time.Show();
				timeCost = (float.Parse(value, CultureInfo.InvariantCulture) / 60f);
				timeEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.HIDDENHOURS))
			{
				// Hidden variants charge time without showing the time widget.
				timeCost = float.Parse(value, CultureInfo.InvariantCulture);
				timeEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.HIDDENMINUTES))
			{
				timeCost = (float.Parse(value, CultureInfo.InvariantCulture) / 60f);
				timeEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.HOURS))
			{
				// Label examples: 0.5 shows "+30 min", 2 shows "+2 hrs", and 1.75 gives 105
				// minutes, shown as "+1 hrs 45 min".
				float f = float.Parse(value, CultureInfo.InvariantCulture);

				if (f < 1)
				{
					float minutes = Mathf.Floor(f * 60);
					costWidget_time.SetText("+" + string.Format("{0:N0}", minutes) + " min");
				}
				else
				{
					float totMinutes = Mathf.Floor(f * 60);
					float hours = Mathf.Floor(totMinutes / 60);
					float minutes = totMinutes - hours * 60;
					if (minutes == 0)
						costWidget_time.SetText("+" + string.Format("{0:N0}", hours) + " hrs");
					else
						costWidget_time.SetText("+" + string.Format("{0:N0}", hours) + " hrs " + string.Format("{0:N0}", minutes) + " min");
				}

				costWidget_time.Show();
				timeCost = f;
				timeEvent = eventName;
			}
			else if (key.Equals(ChoiceTags.STRESS))
			{
				// The widget is skipped when the change cannot take effect: a rise with stress at
				// 0 or a fall with stress at 100 in this stored sign. The cost itself is still
				// set. A negative stored value shows "+", and stressInverted flips the sign.
				stressCost = -(float.Parse(value, CultureInfo.InvariantCulture));
				if ((stressCost <= 0 || MonoSingleton<Player>.Instance.playerState.Stress != 0) &&
					(stressCost >= 0 || MonoSingleton<Player>.Instance.playerState.Stress != 100))
				{
					var prefix = "";
					if (MonoSingleton<Player>.Instance.stressInverted)
					{
						prefix = stressCost < 0 ? "-" : "+";
					}
					else
					{
						prefix = stressCost < 0 ? "+" : "-";
					}

					costWidget_stress.SetText(prefix);
					costWidget_stress.Show();
					stressEvent = eventName;
				}
			}
			else if (key.Equals(ChoiceTags.ENERGY) || key.Equals(ChoiceTags.FATIGUE))
			{
				// Energy is negated and fatigue is not, so "energy=10" raises Energy by 10 and
				// "fatigue=10" lowers it by 10 when the choice is made.
				energyCost = float.Parse(value, CultureInfo.InvariantCulture) * (key.Equals(ChoiceTags.ENERGY) ? -1 : 1);
				if ((energyCost <= 0 || MonoSingleton<Player>.Instance.playerState.Energy != 0) &&
					(energyCost >= 0 || MonoSingleton<Player>.Instance.playerState.Energy != 100))
				{
					var prefix = "";
					if (MonoSingleton<Player>.Instance.energyInverted)
					{
						prefix = energyCost < 0 ? "-" : "+";
					}
					else
					{
						prefix = energyCost < 0 ? "+" : "-";
					}

					costWidget_energy.SetText(prefix);
					costWidget_energy.Show();
					energyEvent = eventName;
				}
			}
			else if (key.Equals(ChoiceTags.HIDDENSTRESS))
			{
				// Same checks as stress, but the widget shows only "±" and never the direction.
				stressCost = -(float.Parse(value, CultureInfo.InvariantCulture));
				if ((stressCost <= 0 || MonoSingleton<Player>.Instance.playerState.Stress != 0) &&
					(stressCost >= 0 || MonoSingleton<Player>.Instance.playerState.Stress != 100))
				{
					costWidget_stress.SetText("±");
					costWidget_stress.Show();
					stressEvent = eventName;
				}
			}
			else if ( key.Equals(ChoiceTags.HIDDENENERGY) || key.Equals(ChoiceTags.HIDDENFATIGUE) )
			{
				energyCost = float.Parse(value, CultureInfo.InvariantCulture) * (key.Equals(ChoiceTags.HIDDENENERGY) ? -1 : 1);
				if ((energyCost <= 0 || MonoSingleton<Player>.Instance.playerState.Energy != 0) &&
					(energyCost >= 0 || MonoSingleton<Player>.Instance.playerState.Energy != 100))
				{
					costWidget_energy.SetText("±");
					costWidget_energy.Show();
					energyEvent = eventName;
				}
			}
			else if (key.Equals(ChoiceTags.SHOWIF))
			{
				// Shows the choice when PathMovement reports the named event; until then it starts
				// hidden.
				if (pm == null)
				{
					Debug.LogError("Arguments used for choice @tag, but there's no moveplayeronpath active");
					return false;
				}

				MovementEventData data = new MovementEventData();
				data.kind = MovementEventKind.standard;
				data.type = MovementEventType.WaitForEvent;
				data.stringArg = value;
				data.action = ShowChoice;
				pm.RegisterToEvent(data);

				HideChoiceOnInit();//hide it by default initially
			}
			else if (key.Equals(ChoiceTags.HIDEIF))
			{
				// Unlike showif, the choice stays visible until the named event fires.
				if (pm == null)
				{
					Debug.LogError("Arguments used for choice @tag, but there's no moveplayeronpath active");
					return false;
				}

				MovementEventData data = new MovementEventData();
				data.kind = MovementEventKind.standard;
				data.type = MovementEventType.WaitForEvent;
				data.stringArg = value;
				data.action = HideChoice;
				pm.RegisterToEvent(data);
			}
		}

		// Runs after the widgets are set, because an active cost column narrows the text width.
		EnableWrappingIfNeeded();

		return true;
	}

	/// <summary>
	/// Each call uses the group's current delay and then adds 0.3, so the choices shown in one pass
	/// appear at 0, 0.3 and 0.6 seconds.
	/// </summary>
	void ShowChoice()
	{
		// choice was destroyed when button pressed but the event might still fire after that...
		if (this == null)
			return;

		gameObject.SetActive(true);
		Render(choiceGroupView.eventsFrameDelay);
		choiceGroupView.eventsFrameDelay += 0.3f; // make the choices pop in one by one
	}

	/// <summary>
	/// Deactivates the choice at once, with no fade.
	/// </summary>
	void HideChoiceOnInit()
	{
		// choice was destroyed when button pressed but the event might still fire after that...
		if (this == null)
			return;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Ignored if the choice is already inactive; otherwise it fades out over 0.5 seconds and goes
	/// back to the pool.
	/// </summary>
	void HideChoice()
	{
		// choice was destroyed when button pressed but the event might still fire after that...
		if (this == null)
			return;

		if (!gameObject.activeSelf)
			return;

		StartCoroutine(FadeOut(0.5f, true));
	}

	/// <summary>
	/// Keyboard selection reuses the hover effect. If the globe camera is interactive, it also pans
	/// over 2 seconds to the map position of the object this choice's grandparent is attached to.
	/// Only the latlon changes from the current camera settings.
	/// </summary>
	public void OnSelect(BaseEventData data)
	{
		if (WanderlustPlatform.keyboardControl)
		{
			// set choice hovered
			OnPointerEnter(null);
		
			MonoSingleton<KeyboardNavigationManager>.Instance.OnChoiceSelected(this);

			// move map camera
			var cam = WorldMapGlobe.instance.mainCamera.GetComponent<GlobeCamera>();
			if (cam.cur.interactive)
			{
				var node = transform.parent.parent.GetComponent<UIAttacher>().attach.GetComponent<MapAttacher>();

				NewGlobeCameraParams gcp = ScriptableObject.CreateInstance<NewGlobeCameraParams>();
				gcp.CopyFrom(cam.cur);
				gcp.latlon = node.latlon;

				cam.AnimateTo(gcp, 2, true);
			}
		}
	}

	public void OnDeselect(BaseEventData data)
	{
		if (WanderlustPlatform.keyboardControl)
		{
			OnPointerExit(null);
		}
	}

	/// <summary>
	/// Tweens from the current scale, so a hover that interrupts a shrink continues smoothly.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!button.interactable)
			return;

		costWidget_money.OnStartMouseOver();
		costWidget_time.OnStartMouseOver();
		costWidget_stress.OnStartMouseOver();
		costWidget_energy.OnStartMouseOver();

		MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/mouseover", true);

		scaleTween.Tween(transform.localScale.x, SCALE_TARGET, SCALE_TIME);
		Main.SetCursor(CursorType.button_over);
	}

	/// <summary>
	/// Has no interactable guard, so the hover state is always undone.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		costWidget_money.OnEndMouseOver();
		costWidget_time.OnEndMouseOver();
		costWidget_stress.OnEndMouseOver();
		costWidget_energy.OnEndMouseOver();

		scaleTween.Tween(transform.localScale.x, 1, SCALE_TIME);
		Main.SetCursor(CursorType.standard);
	}

	/// <summary>
	/// Shows the pressed cursor only on interactable choices; OnPointerUp always restores the
	/// standard one.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (!button.interactable)
			return;
		
		Main.SetCursor(CursorType.button_pressed);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		Main.SetCursor(CursorType.standard);
	}
}

/// <summary>
/// Keys matched against the part of each argument before "=". CURRENT is compared with the whole
/// tag, including its leading "@".
/// </summary>
struct ChoiceTags
{
	public const string PRICE = "price";
	public const string FAKEPRICE = "fakeprice";
	public const string NOMONEY = "no-money";
	public const string DAYS = "days";
	public const string MINUTES = "minutes";
	public const string HIDDENHOURS = "hiddenhours";
	public const string HIDDENMINUTES = "hiddenminutes";
	public const string HOURS = "hours";
	public const string STRESS = "stress";
	public const string ENERGY = "energy";
	public const string FATIGUE = "fatigue";
	public const string HIDDENSTRESS = "hiddenstress";
	public const string HIDDENENERGY = "hiddenenergy";
	public const string HIDDENFATIGUE = "hiddenfatigue";
	public const string SHOWIF = "showif";
	public const string HIDEIF = "hideif";
	public const string NEAR = "near";
	public const string BEFORE = "before";
	public const string AFTER = "after";
	public const string CURRENT = "@current";
}

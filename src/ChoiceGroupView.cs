/*
 * A pooled group of choice buttons inside a ChoiceGroupContainerView (the story column, the
 * horizontal strip or a map label). LayoutChoices makes a ChoiceView for each of the story's
 * choices that is routed to this group by its @tag: the story group takes @story (untagged),
 * @debug and @inventory, the "@choices" group takes @choices, @zoomin and @zoomout, and any
 * other group the choices tagged with its own id. The views come from the pools
 * "<layout id>_<prefab>" (ChoiceViewFactory). Laid out again while travelling, the group keeps
 * the views of choices still offered and fades out the others. FadeOutAndContinue fades the
 * group out, returns it to its pool and, for the picked choice, continues the story with it.
 * On the map, choices out of the map camera's view (or behind the additional choices strip)
 * are dimmed and disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ink.Runtime;
using UnityEngine;
using UnityEngine.UI;

public class ChoiceGroupView : UIMonoBehaviour, IPoolable
{
	public enum ChoiceViewType
	{
		debug,
		inventory,
		small,
		standard,
		zoomin,
		zoomout
	}

	const float FADE_OUT_TIME = .5f;
	const float OUT_OF_SCREEN_ALPHA = .5f;

	public string choiceGroupId;
	public List<ChoiceView> choiceViews = new List<ChoiceView>();
	public HorizontalOrVerticalLayoutGroup layoutGroup;

	public bool disableChoicesIfOutOfScreen;
	public Camera mapCamera;
	public ChoiceGroupContainerView additionalMapChoices;

	/// <summary>
	/// Delay before the next choice shown by a travel event renders, so they pop in one by one.
	/// </summary>
	[HideInInspector]
	public float eventsFrameDelay;

	public bool isBeingDestroyed { get; private set; }

	public event Action<ChoiceView> ChoiceAdded;
	public event Action ChoiceRemoved;

	Vector3[] corners = new Vector3[4];
	Choice chosenChoice;

	void Awake()
	{
		if (!layoutGroup)
			layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
	}

	/// <summary>
	/// Returns the group's views of the given choices, the kept ones and the new ones.
	/// </summary>
	public List<ChoiceView> LayoutChoices(IList<Choice> choices)
	{
		GameState gameState = MonoSingleton<Main>.Instance.gameState;
		var laidOut = new List<ChoiceView>();

		foreach (var cv in choiceViews.ToArray()) {
			var same = choices.FirstOrDefault(c => c.text == cv.choice.text);
			if (same != null) {
				cv.choice = same;
				laidOut.Add(cv);
			} else if (cv.gameObject.activeInHierarchy) {
				cv.StartCoroutine(cv.FadeOut(FADE_OUT_TIME, true));
			} else {
				ObjectPool.Despawn(cv.transform);
			}
		}

		int priceChoices = 0;
		int priceChoicesRemoved = 0;
		foreach (var choice in choices) {
			DecipheredChoiceOrContent parsed;
			GameState.ParseChoiceOrContent(choice.text, out parsed);
			if (!IsRoutedHere(parsed.outputTag) || laidOut.Any(v => v.choice == choice))
				continue;

			int childIndex = laidOut.Count(v => v.choice.index < choice.index);
			var cv = ChoiceViewFactory.Make(gameState.storyLayout.id, choice, parsed.content, transform, childIndex, GetChoiceViewType(parsed.outputTag));
			cv.choiceGroupView = this;
			if (!cv.ApplyBehaviour(parsed.outputTag, parsed.outputTagParams, ref priceChoices, ref priceChoicesRemoved)) {
				ObjectPool.Despawn(cv.transform);
				continue;
			}
			if (!string.IsNullOrEmpty(parsed.marginTag))
				cv.CreateChoiceMarginTag(parsed.marginTag);
			cv.MakeChoiceVisible();
			if (parsed.outputTag == "@debug")
				gameState.debugChoicesVisible = true;

			choiceViews.Add(cv);
			if (ChoiceAdded != null)
				ChoiceAdded(cv);
			laidOut.Add(cv);
		}
		return laidOut;
	}

	/// <summary>
	/// Fades the choices out and gives the group back to its pool; with the picked choice, the
	/// story then goes on from it.
	/// </summary>
	public IEnumerator FadeOutAndContinue(Choice choice)
	{
		isBeingDestroyed = true;
		chosenChoice = choice;
		foreach (var cv in choiceViews.ToArray()) {
			if (cv.gameObject.activeInHierarchy)
				cv.StartCoroutine(cv.FadeOut(FADE_OUT_TIME));
		}
		yield return new WaitForSeconds(FADE_OUT_TIME);

		chosenChoice = null;
		ObjectPool.Despawn(transform);
		if (choice != null)
			MonoSingleton<Main>.Instance.gameState.ChooseChoice(choice);
	}

	/// <summary>
	/// Despawned before its fade ends (a travel text clears the story column), the group ends its
	/// fade's coroutine; the picked choice is still chosen, the next frame.
	/// </summary>
	void OnDisable()
	{
		if (chosenChoice != null)
			MonoSingleton<Main>.Instance.gameState.StartCoroutine(ChooseNextFrame(chosenChoice));
		chosenChoice = null;
	}

	static IEnumerator ChooseNextFrame(Choice choice)
	{
		yield return null;
		MonoSingleton<Main>.Instance.gameState.ChooseChoice(choice);
	}

	public void RemoveChoice(ChoiceView cv)
	{
		if (choiceViews.Remove(cv) && ChoiceRemoved != null)
			ChoiceRemoved();
	}

	void LateUpdate()
	{
		if (!disableChoicesIfOutOfScreen || !mapCamera)
			return;

		float bottom = 0f;
		if (additionalMapChoices && additionalMapChoices.groupView != null && additionalMapChoices.groupView.choiceViews.Count > 0) {
			// The strip of additional choices covers the bottom of the map.
			Rect full = MapIndicatorsManager.fullMapRect;
			bottom = (MapIndicatorsManager.mapWithAdditionalChoicesRect.yMin - full.yMin) / full.height;
		}
		Rect visible = Rect.MinMaxRect(0f, bottom, 1f, 1f);
		foreach (var cv in choiceViews) {
			bool outOfScreen = !cv.rectTransform.IsInViewportRect(mapCamera, visible, corners);
			if (cv.OutOfScreen != outOfScreen)
				cv.OutOfScreen = outOfScreen;
			cv.outOfScreenAlpha = outOfScreen ? OUT_OF_SCREEN_ALPHA : 1f;
		}
	}

	bool IsRoutedHere(string outputTag)
	{
		if (choiceGroupId == "@story")
			return GameState.IsStoryOutputTag(outputTag);
		if (choiceGroupId == "@choices")
			return GameState.IsChoicesOutputTag(outputTag);
		return outputTag == choiceGroupId;
	}

	static ChoiceViewType GetChoiceViewType(string outputTag)
	{
		switch (outputTag) {
			case "@story":
				return ChoiceViewType.standard;
			case "@debug":
				return ChoiceViewType.debug;
			case "@inventory":
				return ChoiceViewType.inventory;
			case "@zoomin":
				return ChoiceViewType.zoomin;
			case "@zoomout":
				return ChoiceViewType.zoomout;
			default:
				return ChoiceViewType.small;
		}
	}

	public void OnSpawn()
	{
		isBeingDestroyed = false;
		eventsFrameDelay = 0f;
	}

	/// <summary>
	/// The choices go back to their pools first, so the container still hears them leave; then
	/// the group forgets its container's settings and listeners before it is reused.
	/// </summary>
	public void OnDispose()
	{
		isBeingDestroyed = true;
		foreach (var cv in choiceViews.ToArray())
			ObjectPool.Despawn(cv.transform);
		choiceViews.Clear();
		choiceGroupId = string.Empty;
		disableChoicesIfOutOfScreen = false;
		mapCamera = null;
		additionalMapChoices = null;
		ChoiceAdded = null;
		ChoiceRemoved = null;
	}
}

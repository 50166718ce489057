/*
 * The scrolling story column of a StoryLayout. It sits on the column's content object (the
 * ScrollRect's content, whose parent is the viewport); the story elements are its children, and
 * the last child is the empty bottom buffer that GameState adds.
 *
 * The "thread" is the order in which the elements of one passage appear. StartThread begins a
 * passage (after a choice or a chevron click): the view scrolls so that it starts at the top of
 * the viewport, the buffer giving the room to do so. GameState adds each line blocked and waits
 * on ContinueThread before unblocking it: the thread holds the line until the line before it
 * has ended (its first text row typed, OnLineEnded, or all of it), then scrolls to show the new
 * element; choices (ContinueThread(true)) wait until the line before them is typed completely.
 * The first line of a passage and a header go on without waiting (EndsWithHeaderOrFirstLine).
 * While the column scrolls or is dragged, typingForbidden holds the typing of lines, choices and
 * chevrons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContentManager : UIMonoBehaviour
{
	public enum StoryElementType
	{
		None,
		Content,
		Choices,
		Chevron
	}

	public float autoScrollTime = .5f;

	[HideInInspector]
	public FloatTween tween = new FloatTween();

	/// <summary>
	/// Raised when a choice is made or a chevron clicked; the lines typed by then count as read.
	/// </summary>
	public event Action onChoiceSelected;
	/// <summary>
	/// Raised when a line has typed its first text row.
	/// </summary>
	public event Action onStoryLineEnd;

	[HideInInspector]
	public StoryElementType lastStoryElement;
	[HideInInspector]
	public StoryElementType oneBeforeLastStoryElement;

	/// <summary>
	/// Set when the column has been restored from a save, until the next choice.
	/// </summary>
	[HideInInspector]
	public bool justLoaded;

	ContentView lineBeforeThread;
	bool lineEnded;
	bool dragging;

	public bool typingForbidden {
		get {
			return tween.tweening || dragging;
		}
	}

	public bool DragAllowed {
		get {
			return !tween.tweening;
		}
	}

	float viewportHeight {
		get {
			return ((RectTransform)transform.parent).rect.height;
		}
	}

	float scrollPosition {
		get {
			return rectTransform.anchoredPosition.y;
		}
		set {
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, value);
		}
	}

	void Awake()
	{
		tween.OnChange += y => scrollPosition = y;
	}

	void Update()
	{
		if (tween.tweening)
			tween.Loop();
	}

	public void StartThread()
	{
		lineBeforeThread = LastLine(transform.childCount - 1);
		lineEnded = false;
	}

	/// <summary>
	/// Holds the newest element of the column until the thread lets it appear.
	/// </summary>
	public IEnumerator ContinueThread(bool choices)
	{
		var previous = LastLine(transform.childCount - 2);
		while (previous && previous.isTyping && !previous.placeUnderHeaderOnNewPage && (choices || !lineEnded))
			yield return null;
		lineEnded = false;

		UpdateAutoScroll();
		while (typingForbidden)
			yield return null;
	}

	public bool EndsWithHeaderOrFirstLine()
	{
		var newest = LastLine(transform.childCount - 1);
		return newest == null || newest.isHeader || LastLine(newest.transform.GetSiblingIndex()) == lineBeforeThread;
	}

	public void OnLineEnded()
	{
		lineEnded = true;
		if (onStoryLineEnd != null)
			onStoryLineEnd();
	}

	/// <summary>
	/// A chevron click (false) dries the lines the same way as a choice (true).
	/// </summary>
	public void OnChoiceSelected(bool byChoice)
	{
		justLoaded = false;
		if (onChoiceSelected != null)
			onChoiceSelected();
	}

	public void SetLastStoryElement(StoryElementType type)
	{
		oneBeforeLastStoryElement = lastStoryElement;
		lastStoryElement = type;
	}

	/// <summary>
	/// Makes the bottom buffer as tall as the viewport, so the newest passage can scroll to the
	/// top however short it is.
	/// </summary>
	public void UpdateTextBuffer()
	{
		if (transform.childCount == 0)
			return;
		var buffer = (RectTransform)transform.GetChild(transform.childCount - 1);
		buffer.sizeDelta = new Vector2(buffer.sizeDelta.x, viewportHeight);
		var bufferLayout = buffer.GetComponent<LayoutElement>();
		if (bufferLayout)
			bufferLayout.preferredHeight = viewportHeight;
	}

	/// <summary>
	/// Scrolls down to the passage's top, or further so that the newest element is in view; never
	/// back up, and not while the player drags.
	/// </summary>
	public void UpdateAutoScroll()
	{
		if (dragging)
			return;
		float top = lineBeforeThread ? Bottom(lineBeforeThread.transform.GetSiblingIndex() + 1) : 0f;
		float target = Mathf.Max(top, Bottom(transform.childCount - 1) - viewportHeight);
		if (target > scrollPosition + 1f)
			ScrollTo(target, autoScrollTime);
	}

	public void ScrollToBottom(bool instant, float time)
	{
		ScrollTo(Bottom(transform.childCount - 1) - viewportHeight, instant ? 0f : time);
	}

	/// <summary>
	/// Scrolls to the bottom of the story at the given speed (points per second).
	/// </summary>
	public void ForceScrollToBottom(float speed)
	{
		dragging = false;
		float target = Bottom(transform.childCount - 1) - viewportHeight;
		ScrollTo(target, Mathf.Abs(target - scrollPosition) / speed);
	}

	/// <summary>
	/// Turns the page: everything so far scrolls up out of view, and the next passage starts at
	/// the top.
	/// </summary>
	public void ScrollToTop(float time)
	{
		StartThread();
		UpdateTextBuffer();
		ScrollTo(lineBeforeThread ? Bottom(lineBeforeThread.transform.GetSiblingIndex() + 1) : 0f, time);
	}

	public void DestroyChevrons()
	{
		foreach (var chevron in GetComponentsInChildren<ChevronButtonView>(true))
			DestroyImmediate(chevron.gameObject);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragging = true;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;
	}

	// The ScrollRect moves the content itself.
	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnScroll(PointerEventData eventData)
	{
	}

	public void Reset()
	{
		tween.Stop();
		scrollPosition = 0f;
		lastStoryElement = oneBeforeLastStoryElement = StoryElementType.None;
		lineBeforeThread = null;
		lineEnded = false;
		dragging = false;
		justLoaded = false;
	}

	/// <summary>
	/// Saves the lines of the column as GameState made them, and on loading lays them out again
	/// at once.
	/// </summary>
	public void Serialize(Serializer s)
	{
		s.BeginGroup("ContentManager");

		var lines = new List<string>();
		if (s.IsSaving) {
			foreach (Transform child in transform) {
				var line = child.GetComponent<ContentView>();
				if (line)
					lines.Add(line.originalContent);
			}
		}
		s.Serialize("lines", ref lines);
		s.Serialize("lastStoryElement", ref lastStoryElement);
		s.Serialize("oneBeforeLastStoryElement", ref oneBeforeLastStoryElement);

		if (s.IsLoading) {
			foreach (var line in lines)
				MonoSingleton<Main>.Instance.gameState.CreateContentView(line, true);
			justLoaded = true;
		}

		s.EndGroup();
	}

	void ScrollTo(float target, float time)
	{
		float bottom = Bottom(transform.childCount) - viewportHeight;
		target = Mathf.Clamp(target, 0f, Mathf.Max(0f, bottom));
		if (time > 0f) {
			tween.Tween(scrollPosition, target, time, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		} else {
			tween.Stop();
			scrollPosition = target;
		}
	}

	/// <summary>
	/// The bottom edge of the first count children, measured down from the top of the column.
	/// </summary>
	float Bottom(int count)
	{
		float height = 0f;
		for (int i = 0; i < count && i < transform.childCount; i++) {
			var child = (RectTransform)transform.GetChild(i);
			if (child.gameObject.activeSelf)
				height += child.rect.height;
		}
		return height;
	}

	/// <summary>
	/// The last line among the first count children.
	/// </summary>
	ContentView LastLine(int count)
	{
		for (int i = Mathf.Min(count, transform.childCount) - 1; i >= 0; i--) {
			var line = transform.GetChild(i).GetComponent<ContentView>();
			if (line)
				return line;
		}
		return null;
	}
}

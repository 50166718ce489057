/*
 * Holds one choice group's view under a string id, registers it in the game state's
 * choiceContainerViews, and fades it in and out with its own alpha. SetGroupView subscribes to the
 * group's add and remove events. It raises BecamePopulated on the first choice, and BecameEmpty
 * when no choices remain or the view is detached. Update holds a fade-in that has not yet moved
 * until the story allows it to run. The final canvas alpha is this alpha multiplied by the map
 * attacher's alpha. As a poolable object, OnSpawn resets the alpha and registers the container,
 * while OnDispose unregisters it and clears its state.
 */
using UnityEngine;
using System.Collections.Generic;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utils;

public class ChoiceGroupContainerView : UIMonoBehaviour, IPoolable {
	public string choiceGroupId;
	public ChoiceGroupView groupView;
	public Vector2 latlon;
	public bool turnedOff;
	public FloatTween alphaTween = new FloatTween();
	/// <summary>
	/// The container's own fade value, from 0 to 1; Update multiplies it by the attacher's alpha to
	/// get the canvas alpha.
	/// </summary>
	public float myAlpha;
	public bool waitForContentManagerTween = true;
	public bool waitForPreviousLine = true;
	public bool disableIfOutOfScreen;
	public bool addToGameStateOnAwake;
	public TextAnchor groupChildAlignment;
	public bool blocked;

	public event System.Action<ChoiceGroupContainerView> Destroyed;
	public event System.Action<ChoiceGroupContainerView> BecameEmpty;
	public event System.Action<ChoiceGroupContainerView> BecamePopulated;
	public event System.Action<ChoiceGroupView> ChoiceGroupViewSet;

	MapAttacher myAttacher;
	float previousLineTypingLastTime;

	public ChoiceGroupContainerView additionalMapChoices;

	internal CanvasGroup canvasGroup { get { return GetComponent<CanvasGroup>(); } }

	public bool HasVisibleChoices() {
		// A fully hidden container reports no visible choices, whatever its children's alpha.
		if (myAlpha == 0)
			return false;
		if (groupView != null) {
			foreach (var cv in groupView.choiceViews) {
				if (cv == null)
					continue;
				if (cv.myAlpha != 0)
					return true;
			}
		}
		return false;
	}

	public void Clear() {
		// Children are despawned from the last index down, so the indices stay valid if despawning
		// detaches them.
		for (int i = transform.childCount - 1; i >= 0; --i) {
			ObjectPool.Despawn(transform.GetChild(i));
		}
		if (BecameEmpty != null)
			BecameEmpty(this);
	}

	public void SetGroupView(ChoiceGroupView groupView) {
		if (this.groupView != null) {
			DetachGroupView();
		}

		this.groupView = groupView;
		if (disableIfOutOfScreen) {
			groupView.disableChoicesIfOutOfScreen = true;
			// This relies on SetMapAttacher having already set myAttacher whenever
			// disableIfOutOfScreen is on.
			groupView.mapCamera = myAttacher.mapUICam;
			groupView.additionalMapChoices = additionalMapChoices;
		}
		groupView.ChoiceRemoved += HandleChoiceRemoved;
		groupView.ChoiceAdded += HandleChoiceAdded;

		if (ChoiceGroupViewSet != null)
			ChoiceGroupViewSet(groupView);
	}

	public void DetachGroupView() {
		if (groupView == null)
			return;
		groupView.ChoiceRemoved -= HandleChoiceRemoved;
		groupView.ChoiceAdded -= HandleChoiceAdded;
		groupView = null;
		OnBecameEmpty();
	}

	void HandleChoiceAdded(ChoiceView choice) {
		// A count of 1 right after an add means the group has just gone from empty to populated.
		if (groupView.choiceViews.Count == 1)
			OnBecamePopulated();
	}

	void HandleChoiceRemoved() {
		if (groupView == null || groupView.choiceViews.Count == 0) {
			OnBecameEmpty();
		}
	}

	void OnDestroy() {
		if (this != null)
			OnDispose();
	}

	void OnBecameEmpty() {
		if (BecameEmpty != null)
			BecameEmpty(this);
	}

	void OnBecamePopulated() {
		if (BecamePopulated != null)
			BecamePopulated(this);
	}

	public void OnDispose() {
		if (Destroyed != null)
			Destroyed(this);

		if (Main.isInitialized && Main.Instance != null && Main.Instance.gameState != null && Main.Instance.gameState.choiceContainerViews != null) {
			Main.Instance.gameState.choiceContainerViews.Remove(choiceGroupId);
		}

		// The "@story" container keeps its id and clears the game state's story container
		// reference; any other id is blanked, so AddToGameState skips it until a new id is set.
		if (choiceGroupId != "@story") {
			choiceGroupId = string.Empty;
		} else {
			if (Main.isInitialized && Main.Instance != null)
				Main.Instance.gameState.storyChoiceGroupContainer = null;
		}
		DetachGroupView();

		latlon = Vector2.zero;
	}

	public void OnSpawn() {
		// When the container must wait for the story, it spawns hidden and relies on FadeIn to
		// raise it.
		if (waitForContentManagerTween || waitForPreviousLine) {
			myAlpha = 0;
		} else {
			myAlpha = 1;
		}
		AddToGameState();
	}

	void AddToGameState() {
		if (!string.IsNullOrEmpty(choiceGroupId) && !Main.Instance.gameState.choiceContainerViews.ContainsKey(choiceGroupId)) {
			Main.Instance.gameState.choiceContainerViews.Add(choiceGroupId, this);
		}
	}

	void Awake() {
		alphaTween.OnChange += OnChangeAlphaTween;
		alphaTween.OnComplete += OnCompleteAlphaTween;
		if (addToGameStateOnAwake) {
			AddToGameState();
		}
	}

	void OnCompleteAlphaTween() {
		if (myAlpha == 0) {
			ToggleChoicesInteractable(false);
		} else {
			ToggleChoicesInteractable(true);
		}
	}

	void OnChangeAlphaTween(float currentValue) {
		myAlpha = currentValue;
	}

	void ToggleChoicesInteractable (bool value) {
		if (groupView == null) {
			return;
		}
		foreach (var choice in groupView.choiceViews) {
			choice.interactable = value;
		}
	}

	void Update() {
		if (alphaTween.tweening) {
			// The gating applies only while the tween has not moved: its value is 0, or it is
			// still at its start value with a target of 1.
			if (alphaTween.currentValue == 0 || (alphaTween.currentValue == alphaTween.startValue && alphaTween.targetValue == 1)) {
				// This branch is empty on purpose: the tween is held for this frame while the
				// container is blocked or typing is forbidden.
				if (blocked || (waitForContentManagerTween && Main.Instance.gameState.storyLayout.contentManager.typingForbidden)) {
					
				} else if (waitForPreviousLine && Main.Instance.gameState.GetComponent<PathMovement>() == null) {
					var contentParent = Main.Instance.gameState.storyLayout.contentParent;
					ContentView previousContentView = null;

					// The loop scans content from the last child back to find the latest
					// ContentView that is not placed under the header; if no child qualifies, the
					// variable is left holding the first child's ContentView, which may be null.
					for (int i = contentParent.childCount - 1; i >= 0; --i) {
						previousContentView = contentParent.GetChild(i).GetComponent<ContentView>();
						if (previousContentView && !previousContentView.placeUnderHeaderOnNewPage) {
							break;
						}
					}

					if (previousContentView != null && previousContentView.isTyping) {
						// The time is stamped while the line is typing, so the fade starts only
						// after the paragraph delay. For example, if typing stops at t=10 and the
						// delay is 0.5, the tween resumes at t of 10.5 or later.
						previousLineTypingLastTime = Time.time;
					} else if (previousContentView != null && Time.time < previousLineTypingLastTime + Main.Instance.gameState.GetTimeBetweenParagraphs(previousContentView)) {

					} else {
						alphaTween.Loop();
					}
				} else {
					// The tween runs freely when the container does not wait for the previous
					// line, or when a PathMovement component is present.
					alphaTween.Loop();
				}
			} else
				alphaTween.Loop();
		}
		if (myAttacher) {
			// For example, a myAlpha of 0.5 with an attacher alpha of 0.8 gives a canvas alpha of
			// 0.4.
			canvasGroup.alpha = myAlpha * myAttacher.GetAlpha();
		} else {
			canvasGroup.alpha = myAlpha;
		}
	}

	public void FadeIn () {
		if (turnedOff)
			return;
		gameObject.SetActive(true);
		var start = 0f;
		// When a PathMovement component is present, the fade continues from the current alpha
		// instead of restarting from 0.
		if (Main.Instance.gameState.GetComponent<PathMovement>()) {
			start = myAlpha;
		}
		myAlpha = start;
		alphaTween.Tween(start, 1, .4f, AnimationCurve.EaseInOut(0, 0, 1, 1));
	}

	public void SetMapAttacher() {
		if (myAttacher == null) {
			var attacher = GetComponent<UIAttacher>();
			if (attacher) {
				// The MapAttacher is looked up only once, on the object that the UIAttacher is
				// attached to.
				var mapAttacher = attacher.attach.GetComponent<MapAttacher>();
				if (mapAttacher) {
					myAttacher = mapAttacher;
				}
			}
		}
	}

	public void FadeOut () {
		alphaTween.Tween(myAlpha, 0, .2f, AnimationCurve.EaseInOut(0, 0, 1, 1));
	}

	public void LayoutGroup() {
		groupView.layoutGroup.childAlignment = groupChildAlignment;
		// For bottom alignments, the anchors and pivot y are set to 0, so the group is pinned to
		// the container's bottom edge.
		if (groupChildAlignment == TextAnchor.LowerCenter || groupChildAlignment == TextAnchor.LowerLeft ||
			groupChildAlignment == TextAnchor.LowerRight) {
			groupView.rectTransform.anchorMin = new Vector2(groupView.rectTransform.anchorMin.x, 0);
			groupView.rectTransform.anchorMax = new Vector2(groupView.rectTransform.anchorMax.x, 0);
			groupView.rectTransform.pivot = new Vector2(groupView.rectTransform.pivot.x, 0);
		}
		if (groupChildAlignment == TextAnchor.LowerLeft || groupChildAlignment == TextAnchor.MiddleLeft ||
			groupChildAlignment == TextAnchor.UpperLeft) {
			foreach (Transform tr in groupView.transform) {
				var t = tr.GetComponentInChildren<UnityEngine.UI.Text>();
				if (t)
					t.alignment = groupChildAlignment;
				var tm = tr.GetComponentInChildren<TMPro.TextMeshProUGUI>();
				// Only the three left alignments reach this code; each maps to the matching
				// TextMeshPro option, and any other value keeps the current alignment.
				if (tm)
					tm.alignment = groupChildAlignment == TextAnchor.LowerLeft
								   ? TMPro.TextAlignmentOptions.BottomLeft
								   : groupChildAlignment == TextAnchor.MiddleLeft
								   ? TMPro.TextAlignmentOptions.MidlineLeft
								   : groupChildAlignment == TextAnchor.UpperLeft
								   ? TMPro.TextAlignmentOptions.TopLeft
								   : tm.alignment;
			}
		}
		if (groupChildAlignment == TextAnchor.LowerCenter || groupChildAlignment == TextAnchor.MiddleCenter ||
			groupChildAlignment == TextAnchor.UpperCenter) {
			foreach (RectTransform child in groupView.transform) {
				// For centred alignments, every child's pivot is moved to its centre.
				child.pivot = new Vector2(.5f, .5f);
			}
		}
	}
}

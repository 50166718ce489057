/*
 * Places choice-group containers on the map beside description widgets, groups them into pages,
 * and switches the map camera, the off-screen indicators and the label visibility when map choices
 * appear or vanish. AddMapChoice reuses or spawns a container, attaches it to a widget and
 * subscribes to its events, so pages grow in AddToPages and shrink in RemoveCGCVFromPages, and the
 * view and optional overlay are told of each change. With divideChoicesIntoPages each container
 * gets a page of its own; otherwise all share page 0. In each LateUpdate, while auto camera
 * management is on, all containers are scanned, and actions run only when the cached tri-state
 * flag flips between True and False.
 */
#define ENABLE_LOGS

using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;


public class MapChoicesManager : MonoBehaviour {
	public bool divideChoicesIntoPages = false;
	public bool hideLabelsIfNoChoicesVisible = false;

	public MapChoicesView view = null;
	public ChoiceGroupContainerView additionalChoices = null;

	[Space]
	public WorldCameraOperator cameraOperator = null;
	public MapIndicatorsManager indicatorsManager = null;
	public PathWidgetsOverlappingGuard overlappingGuard = null;

	// --------------------------------------------------------------

	public class Page : List<ChoiceGroupContainerView> { }
	/// <summary>
	/// In single-page mode only pages[0] is used. A currentPage of -1 means no page is shown, and
	/// AddToPages relies on that to display page 0 for the first container.
	/// </summary>
	private List<Page> pages = new List<Page>();
	private int currentPage = -1;
	private bool autoManageCamera = true;

	private delegate void OnChoiceStateChanged();
	private event OnChoiceStateChanged OnMapChoiceActive;
	private event OnChoiceStateChanged OnMapChoiceInactive;
	/// <summary>
	/// Unknown makes the next RefreshActiveChoices only record the current state, so no show or
	/// hide actions fire for that frame.
	/// </summary>
	private bool3 isAnyMapChoiceActive = bool3.Unknown;
	private GlobeCamera globeCamera;
	/// <summary>
	/// Holds the pending delayed-removal coroutine so that a later add or removal can stop it.
	/// </summary>
	private IEnumerator handleChoiceRemovedCoroutine;

	// --------------------------------------------------------------

	private void Start() {
		SetGlobeCamera();
	}

	/// <summary>
	/// Takes the camera from the Main singleton when it exists, otherwise searches the scene; the
	/// subscription resets the cached choice state whenever the camera settings change.
	/// </summary>
	private void SetGlobeCamera() {
		if (Main.Instance != null) {
			globeCamera = Main.Instance.gameState.worldCamera.GetComponent<GlobeCamera>();
		} else {
			globeCamera = FindObjectOfType<GlobeCamera>();
		}
		globeCamera.SettingsChanged += HandleGlobeCameraSettingsChanged;
	}

	private void OnDestroy() {
		// Unity's null check skips the unsubscription when the camera object is already destroyed.
		if (globeCamera) {
			globeCamera.SettingsChanged -= HandleGlobeCameraSettingsChanged;
		}
	}

	private void HandleGlobeCameraSettingsChanged(NewGlobeCameraParams camparams, bool immediate) {
		isAnyMapChoiceActive = bool3.Unknown;
	}

	// --------------------------------------------------------------

	public void ToggleAutoMapCameraManagement(bool value) {
		autoManageCamera = value;
		// Turning management off shows every description widget, deactivates the operator and
		// despawns all indicators; turning it on only reactivates the operator.
		if (!autoManageCamera) {
			ToggleDescriptionWidgets(true);
		}
		if (cameraOperator) {
			cameraOperator.ToggleActive(value);
		}
		if (indicatorsManager && !value) {
			indicatorsManager.HideAllIndicators();
		}

		// Reset so that the first scan after a toggle records the state instead of treating a
		// stale value as a transition.
		isAnyMapChoiceActive = bool3.Unknown;
	}

	public void AddMapChoice(Vector2 pos, string choiceGroupId, DescriptionWidget widget) {
		var groupViews = Main.Instance.gameState.choiceContainerViews;
		ChoiceGroupContainerView cgcv;
		// A new container is spawned only when the game state has none under this group id;
		// CreateNewChoiceGroupContainerView registers it there.
		if (!groupViews.TryGetValue(choiceGroupId, out cgcv)) {
			cgcv = CreateNewChoiceGroupContainerView(pos, choiceGroupId, widget.transform.parent);
		}
		AttachToWidget(widget, cgcv);

		// When labels are hidden for screens without choices and no page exists yet, the widget
		// starts hidden unless it is flagged to stay visible.
		if (hideLabelsIfNoChoicesVisible && pages.Count == 0 && !widget.showIfNoChoicesOnScreen) {
			widget.HideFast();
		}

		// Populated adds the container to pages, empty removes it, and destroyed drops these
		// handlers and removes it.
		cgcv.BecamePopulated += AddToPages;
		cgcv.Destroyed += HandleChoiceGroupContainerViewDestroyed;
		cgcv.BecameEmpty += RemoveCGCVFromPages;
		cgcv.ChoiceGroupViewSet += HandleChoiceGroupViewSet;
	}

	private void HandleChoiceGroupViewSet(ChoiceGroupView groupView) {
		groupView.ChoiceAdded += HandleChoicesAdded;
		groupView.ChoiceRemoved += HandleChoicesRemoved;
	}

	/// <summary>
	/// A new choice cancels any pending delayed removal handling and handles the change at once.
	/// </summary>
	private void HandleChoicesAdded(ChoiceView obj) {
		if (handleChoiceRemovedCoroutine != null) {
			// Spammy tap? Interrupt remove handling.
			StopCoroutine(handleChoiceRemovedCoroutine);
		}

		HandleChoicesChanged();
	}

	/// <summary>
	/// Removals are debounced: each one restarts a 2-second wait, so a burst of removals leads to
	/// one HandleChoicesChanged call 2 s after the last removal.
	/// </summary>
	private void HandleChoicesRemoved() {
		if (handleChoiceRemovedCoroutine != null) {
			StopCoroutine(handleChoiceRemovedCoroutine);
		}

		handleChoiceRemovedCoroutine = HandleChoicesRemoved_();
		StartCoroutine(handleChoiceRemovedCoroutine);
	}

	private IEnumerator HandleChoicesRemoved_() {
		yield return new WaitForSeconds(2.0f);
		HandleChoicesChanged();
		
		// Cleared so later adds skip StopCoroutine.
		handleChoiceRemovedCoroutine = null;
	}

	private void HandleChoicesChanged() {
	}

	/// <summary>
	/// Empty pages are dropped and the overlay loses one indicator per dropped page. Example: in
	/// divided mode with 3 pages on page 2, removing that page's container leaves 2 pages,
	/// RemoveAll returns 1, and UpdateCurrentPage moves to page 1.
	/// </summary>
	private void RemoveCGCVFromPages(ChoiceGroupContainerView cgcv) {
		if (!divideChoicesIntoPages) {
			if (pages.Count > 0) {
				pages[0].Remove(cgcv);
			}
		} else {
			foreach (Page page in pages) {
				page.Remove(cgcv);
			}
		}

		int removedPagesCount = pages.RemoveAll(page => page.Count == 0);
		for (int i = 0; i < removedPagesCount; i++) {
			if (view.overlay != null) {
				view.overlay.RemovePage();
			}
		}

		UpdateCurrentPage();
	}

	/// <summary>
	/// Sets -1 when no pages remain, and moves to the last page when currentPage has fallen past
	/// the end; otherwise the shown page is left as it is.
	/// </summary>
	private void UpdateCurrentPage() {
		if (pages.Count == 0) {
			currentPage = -1;
			return;
		}

		if (currentPage >= pages.Count) {
			ChangePage(pages.Count - 1);
		}
	}

	private void HandleChoiceGroupContainerViewDestroyed(ChoiceGroupContainerView cgcv) {
		// Drops this manager's handlers so that a pooled container spawned again starts without
		// them; AddMapChoice subscribes afresh.
		cgcv.Destroyed -= HandleChoiceGroupContainerViewDestroyed;
		cgcv.BecamePopulated -= AddToPages;
		cgcv.BecameEmpty -= RemoveCGCVFromPages;
		cgcv.ChoiceGroupViewSet -= HandleChoiceGroupViewSet;

		RemoveCGCVFromPages(cgcv);
 	}

	/// <summary>
	/// NextPage and PreviousPage rely on ChangePage clamping, so stepping past either end stays on
	/// the end page.
	/// </summary>
	public void NextPage() {
		ChangePage(currentPage + 1);
	}

	public void PreviousPage() {
		ChangePage(currentPage - 1);
	}

	public void ChangePage(int newPage) {
		// Requires at least one page, because pages[currentPage] is indexed directly. Example:
		// with 3 pages, ChangePage(5) shows page 2 with the left arrow on and the right arrow off.
		currentPage = Mathf.Clamp(newPage, 0, pages.Count - 1);
		view.DisplayPage(pages[currentPage], currentPage > 0, currentPage < pages.Count - 1);
		if (view.overlay != null) {
			view.overlay.SetPage(currentPage);
		}
	}

	private void ToggleDescriptionWidgets(bool showAll) {
		// Searches all descendants of this manager's parent. With showAll false, only widgets
		// flagged showIfNoChoicesOnScreen stay shown.
		var descriptionWidgets = transform.parent.GetComponentsInChildren<DescriptionWidget>();
		foreach (DescriptionWidget pathWidget in descriptionWidgets) {
			if (showAll || pathWidget.showIfNoChoicesOnScreen) {
				pathWidget.Show();
			} else {
				pathWidget.Hide();
			}
		}
	}

	private void AddToPages(ChoiceGroupContainerView cgcv) {
		// Divided mode appends a new page per container. Otherwise the container joins page 0 and
		// fades in directly, since page 0 may already be displayed.
		if (divideChoicesIntoPages) {
			Page page = new Page();
			page.Add(cgcv);
			AddPage(page);
		} else {
			if (pages.Count == 0) {
				AddPage(new Page());
			}
			pages[0].Add(cgcv);
			
			view.ShowElement(cgcv);
		}

		// The first page shown triggers ChangePage(0); after that only the right arrow is
		// refreshed, because a page may now exist after the current one.
		if (currentPage < 0) {
			ChangePage(0);
		} else {
			view.UpdateRightArrow(currentPage < pages.Count - 1);
		}
	}

	/// <summary>
	/// Keeps the overlay's indicator count in step with pages.
	/// </summary>
	private void AddPage(Page page) {
		pages.Add(page);
		if (view.overlay != null) {
			view.overlay.AddPage();
		}
	}
	
	// --------------------------------------------------------------
	
	private void Awake() {
		// Additional choices count as visible when their group view has at least one choice;
		// indicators use this check to choose their placement rect.
		if (indicatorsManager) {
			indicatorsManager.additionalMapChoicesVisible = () => additionalChoices.groupView != null && additionalChoices.groupView.choiceViews.Count > 0;
		}
	}
	
	private ChoiceGroupContainerView CreateNewChoiceGroupContainerView(Vector2 pos, string choiceGroupId, Transform parent) {
		// Spawned under the widget's parent and made interactive. The position is recorded both on
		// the container and in GameState.locationDict. Dictionary.Add would throw on a duplicate
		// id, but the only caller reaches this after TryGetValue fails.
		ChoiceGroupContainerView cgcv = MonoSingleton<Pools>.Instance.GetPool("mapChoiceContainer").Spawn<ChoiceGroupContainerView>(parent);
		cgcv.gameObject.name = choiceGroupId;
		CanvasGroup canvasGroup = cgcv.GetComponent<CanvasGroup>();
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
		cgcv.latlon = pos;
		GameState.locationDict[choiceGroupId] = (LatLon)pos;
		cgcv.groupChildAlignment = TextAnchor.UpperCenter;
		cgcv.choiceGroupId = choiceGroupId;
		cgcv.additionalMapChoices = additionalChoices;
		Main.Instance.gameState.choiceContainerViews.Add(choiceGroupId, cgcv);

		return cgcv;
	}

	private static void AttachToWidget(DescriptionWidget widget, ChoiceGroupContainerView cgcv) {
		// The container is drawn last among its siblings and starts invisible and turned off until
		// its page is displayed. It is anchored at the widget's lower centre.
		cgcv.transform.SetAsLastSibling();
		cgcv.myAlpha = 0f;
		cgcv.turnedOff = true;
		UIAttacher attacher = cgcv.GetComponent<UIAttacher>();
		attacher.anchor = TextAnchor.LowerCenter;
		attacher.attach = (RectTransform) widget.transform;
		cgcv.SetMapAttacher();
	}

	private void LateUpdate() {
		if (autoManageCamera) {
			RefreshActiveChoices();
		}
	}

	private bool IsAnyMapChoiceActive() {
		bool atLeastOneMapChoiceActive = false;
		foreach (ChoiceGroupContainerView cgcv in Main.Instance.gameState.choiceContainerViews.Values) {
			if (cgcv == null || cgcv.choiceGroupId == "@story" || cgcv.choiceGroupId == "@choices") {
				continue;
			}

			if (cgcv.HasVisibleChoices()) {
				atLeastOneMapChoiceActive = true;
				break;
			}
		}
		return atLeastOneMapChoiceActive;
	}

	private void RefreshActiveChoices() {
		bool atLeastOneMapChoiceActive = IsAnyMapChoiceActive();

		if (cameraOperator) {
			// Updated every frame, while the transition actions below run only on a True to False
			// or False to True flip.
			cameraOperator.choicesVisible = atLeastOneMapChoiceActive;
		}

		if (isAnyMapChoiceActive == bool3.True && !atLeastOneMapChoiceActive) {
			Debug.Log("[mapchoicesmanager] Choices inactive");

			if (hideLabelsIfNoChoicesVisible) {
				ToggleDescriptionWidgets(false);
			}

			if (autoManageCamera && cameraOperator) {
				cameraOperator.SetCamera(false);
			}

			// Indicators are not shown while the operator is in its meta layout.
			if (autoManageCamera && indicatorsManager && cameraOperator && !cameraOperator.isInMetaLayout) {
				indicatorsManager.ShowIndicators();
			}

			if (OnMapChoiceInactive != null) {
				OnMapChoiceInactive();
			}
		} else if (isAnyMapChoiceActive == bool3.False && atLeastOneMapChoiceActive) {
			Debug.Log("[mapchoicesmanager] Choices active");
			
			if (hideLabelsIfNoChoicesVisible) {
				ToggleDescriptionWidgets(true);
			}
			
			if (autoManageCamera && cameraOperator) {
				cameraOperator.SetCamera(false);
			}

			if (autoManageCamera && indicatorsManager && cameraOperator && !cameraOperator.isInMetaLayout) {
				indicatorsManager.ShowIndicators();
			}

			if (OnMapChoiceActive != null) {
				OnMapChoiceActive();
			}
		}

		// Stored for comparison in the next frame.
		isAnyMapChoiceActive = atLeastOneMapChoiceActive ? bool3.True : bool3.False;
	}
}

/*
 * A pooled edge-of-map arrow that points to one choice container whose choices lie outside the
 * placement rect. SetTarget subscribes to the container's events to switch between the active and
 * inactive display objects; OnDispose unsubscribes, and a destroyed target despawns the indicator.
 * In each LateUpdate the indicator picks its placement rect and, when it should show, moves to
 * where the line from the rect centre toward the target meets the border and rotates toward the
 * target.
 */
using System;
using UnityObject = UnityEngine.Object;
using UnityEngine;

public class MapIndicator : MonoBehaviour, IPoolable {
	public GameObject active;
	public GameObject inactive;

	public Vector2 margin;
	public Rect placementBounds;

	public AdditionalMapChoicesVisibleCheck additionalMapChoicesVisible;

	private RectTransform viewport;
	private ChoiceGroupContainerView target;
	private MapElementSizeCalculator sizeCalculator;

	private GameObject currentDisplay;
	private Rect targetRect;
	private Vector2 bottomLeft;
	private Vector2 result;

	public void OnDispose() {
		if (target == null) {
			return;
		}

		target.BecameEmpty -= HandleTargetBecameEmpty;
		target.BecamePopulated -= HandleTargetBecamePopulated;
		target.Destroyed -= HandleTargetDestroyed;
	}
	
	private void OnDestroy() {
		// Unity's overloaded null check.
		if (this != null) {
			OnDispose();
		}
	}

	/// <summary>
	/// Clears the previous target; the inactive display becomes current until SetTarget says
	/// otherwise.
	/// </summary>
	public void OnSpawn() {
		target = null;
		viewport = null;
		active.SetActive(false);
		inactive.SetActive(false);
		ToggleDisplayMode(false);
	}

	public void SetTarget(ChoiceGroupContainerView target, RectTransform viewport) {
		this.viewport = viewport;
		this.target = target;
		sizeCalculator = target.GetComponent<MapElementSizeCalculator>();

		// Active display when the group has at least one choice.
		ToggleDisplayMode(target.groupView != null && target.groupView.choiceViews.Count > 0);

		target.BecameEmpty += HandleTargetBecameEmpty;
		target.BecamePopulated += HandleTargetBecamePopulated;
		target.Destroyed += HandleTargetDestroyed;
	}

	private void HandleTargetDestroyed(ChoiceGroupContainerView obj) {
		if (this != null) {
			ObjectPool.Despawn(transform);
		}
	}

	private void HandleTargetBecamePopulated(ChoiceGroupContainerView obj) {
		DisplayAsActive();
	}

	private void HandleTargetBecameEmpty(ChoiceGroupContainerView obj) {
		DisplayAsInactive();
	}

	private void LateUpdate() {
		// additionalMapChoicesVisible must be set before the first LateUpdate; ShowIndicators
		// assigns it.
		placementBounds = additionalMapChoicesVisible() ? MapIndicatorsManager.mapWithAdditionalChoicesRect : MapIndicatorsManager.fullMapRect;
		if (ShouldShow()) {
			currentDisplay.SetActive(true);
			transform.localPosition = FindPositionOnRect();
			FaceTarget();
		} else {
			currentDisplay.SetActive(false);
		}
	}

	private void ToggleDisplayMode(bool isActive) {
		GameObject previousDisplay = currentDisplay;

		currentDisplay = isActive ? active : inactive;
		
		// Deactivate all not in use
		if (previousDisplay != null && previousDisplay != currentDisplay) {
			previousDisplay.SetActive(false);
		}
	}

	private void DisplayAsActive() {
		ToggleDisplayMode(true);
	}

	private void DisplayAsInactive() {
		ToggleDisplayMode(false);
	}

	private bool ShouldShow() {
		if (target == null || viewport == null || target.myAlpha == 0f) {
			return false;
		}

		if (currentDisplay == inactive) {
			return false;
		}

		targetRect = sizeCalculator.GetChoicesRect();

		// Overlaps with allowInverse true also handles rects with negative sizes.
		return target.gameObject.activeInHierarchy && !placementBounds.Overlaps(targetRect, true);
	}

	private Vector2 FindPositionOnRect() {
		// Each offset is divided by half the rect size; the larger ratio is set to ±1 and the
		// other scaled by the same factor, giving a point on the border. Example: full map rect,
		// target at (1040, 0) with height 0: ratios (2, 0) give result (1, 0), placed at (520, 0).
		Vector2 distanceToCenter = target.rectTransform.anchoredPosition - placementBounds.center;

		// Two unit vectors double length of distanceToCenter and see how close you are to Rect
		float distanceFromCenterRatioX = distanceToCenter.x / placementBounds.width * 2;
		// Two unit vectors double length of distanceToCenter and see how close you are to Rect. This centers ("-size.y * 0.5f") anchored position.
		float distanceFromCenterRatioY = (distanceToCenter.y - target.rectTransform.sizeDelta.y * 0.5f) / placementBounds.height * 2;

		if (Mathf.Abs(distanceFromCenterRatioX) >= Mathf.Abs(distanceFromCenterRatioY)) {
			result.y = Mathf.Sign(distanceFromCenterRatioY) * Mathf.Abs(distanceFromCenterRatioY / distanceFromCenterRatioX);
			result.x = Mathf.Sign(distanceFromCenterRatioX);
		} else {
			result.x = Mathf.Sign(distanceFromCenterRatioX) * Mathf.Abs(distanceFromCenterRatioX / distanceFromCenterRatioY);
			result.y = Mathf.Sign(distanceFromCenterRatioY);
		}

		return 0.5f * result * placementBounds.size + placementBounds.center;
	}

	private void FaceTarget() {
		// Angle from up to the target direction; the added 360 keeps it positive for the z
		// rotation.
		float rotation = Vector3.SignedAngle(Vector3.up, target.rectTransform.anchoredPosition - placementBounds.center, Vector3.forward) + 360f;
		transform.localRotation = Quaternion.Euler(0, 0, rotation);
	}
}

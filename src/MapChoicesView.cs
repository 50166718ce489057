/*
 * Shows one page of choice containers at a time, fading out the previous page's containers and
 * fading in the new page's, and mirrors the arrow state onto an optional overlay HUD.
 */
using UnityEngine;


public class MapChoicesView : MonoBehaviour {
	public MapOverlayHUD overlay { get; private set; }
	private MapChoicesManager.Page currentPage;

	public void DisplayPage(MapChoicesManager.Page page, bool leftArrowActive, bool rightArrowActive) {
		HideCurrentPage();
		currentPage = page;
		foreach (ChoiceGroupContainerView element in page) {
			ShowElement(element);
		}
		UpdateOverlay(leftArrowActive, rightArrowActive);
	}

	public void ShowElement(ChoiceGroupContainerView element) {
		element.turnedOff = false;
		element.FadeIn();
	}

	/// <summary>
	/// The old overlay's arrow states are copied onto the new one before the old one is
	/// deactivated; a null new overlay skips the copy.
	/// </summary>
	public void SetOverlay(MapOverlayHUD newOverlay) {
		MapOverlayHUD oldOverlay = overlay;
		overlay = newOverlay;
		if (oldOverlay != null) {
			UpdateOverlay(oldOverlay.leftArrow.activeSelf, oldOverlay.rightArrow.activeSelf);
			oldOverlay.gameObject.SetActive(false);
		}
		if (overlay != null) {
			overlay.gameObject.SetActive(true);
		}
	}

	public void UpdateRightArrow(bool active) {
		if (overlay == null) {
			return;
		}
		overlay.rightArrow.SetActive(active);
	}

	private void UpdateOverlay(bool leftArrowActive, bool rightArrowActive) {
		if (overlay == null) {
			return;
		}
		overlay.leftArrow.SetActive(leftArrowActive);
		overlay.rightArrow.SetActive(rightArrowActive);
	}

	private void HideCurrentPage() {
		// Null before the first DisplayPage.
		if (currentPage == null) {
			return;
		}
		foreach (ChoiceGroupContainerView element in currentPage) {
			element.turnedOff = true;
			element.FadeOut();
		}
	}
}

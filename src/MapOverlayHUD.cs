/*
 * Page dots and arrows for the map. AddPage and RemovePage track the page count, and SetPage moves
 * the selection. Dot 0 is activated only when a second page arrives and is hidden again, with both
 * arrows, when the count drops to one. When every existing dot is in use, AddPage clones the
 * first.
 */
using System.Collections.Generic;
using UnityEngine;


public class MapOverlayHUD : MonoBehaviour {
	public GameObject leftArrow;
	public GameObject rightArrow;

	public List<PageIndicator> pageIndicators = null;

	private int currentPage;

	private int numberOfPages;

	public void SetPage(int page) {
		if (pageIndicators.Count == 0) {
			return;
		}

		// currentPage becomes -1 after the last page is removed, leaving nothing to deselect.
		if (currentPage >= 0) {
			pageIndicators[currentPage].ToggleSelected(false);
		}
		
		currentPage = page;
		pageIndicators[currentPage].ToggleSelected(true);
	}

	public void AddPage() {
		if (pageIndicators.Count == 0) {
			return;
		}

		if (numberOfPages == pageIndicators.Count) {
			PageIndicator newPageIndicator = Instantiate(pageIndicators[0], pageIndicators[0].transform.parent);
			pageIndicators.Add(newPageIndicator);
		}

		if (numberOfPages > 0) {
			pageIndicators[numberOfPages].gameObject.SetActive(true);
			pageIndicators[numberOfPages].ToggleSelected(false);

			if (numberOfPages == 1) {
				pageIndicators[0].gameObject.SetActive(true);
			}
		}
		
		numberOfPages++;
	}

	public void RemovePage() {
		if (pageIndicators.Count == 0) {
			return;
		}

		pageIndicators[numberOfPages - 1].gameObject.SetActive(false);
		numberOfPages--;
		if (currentPage == numberOfPages) {
			currentPage--;
		}

		if (numberOfPages == 1) {
			pageIndicators[0].gameObject.SetActive(false);
			rightArrow.SetActive(false);
			leftArrow.SetActive(false);
		}
	}
}

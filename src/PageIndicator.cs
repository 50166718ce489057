/*
 * Switches between the selected and unselected objects of one page dot.
 */
using UnityEngine;

public class PageIndicator : MonoBehaviour {

	public GameObject selected;
	public GameObject notSelected;

	public void ToggleSelected(bool value) {
		selected.SetActive(value);
		notSelected.SetActive(!value);
	}
}

/*
 * Gives other code three controls over an attribution UI element: showing its background Image,
 * setting its CanvasGroup alpha, and activating the whole GameObject.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(UnityEngine.UI.Image))]
[RequireComponent(typeof(CanvasGroup))]
public class Attribution : MonoBehaviour {
	public TextMeshProUGUI text;

	UnityEngine.UI.Image image;
	CanvasGroup canvasGroup;

	/// <summary>
	/// The components are cached here, so the public methods below depend on Awake having already
	/// run.
	/// </summary>
	void Awake() {
		image = GetComponent<UnityEngine.UI.Image>();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public void ToggleBackgroundImage(bool value) {
		image.enabled = value;
	}

	public void SetAlpha(float value) {
		canvasGroup.alpha = value;
	}

	public void ToggleActive(bool value) {
		gameObject.SetActive(value);
	}
}
